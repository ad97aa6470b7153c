using System.Data;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The device registry and site settings of cache.cs.
    /// </summary>
    [Collection("db")]
    public class CacheTests
    {
        public CacheTests()
        {
            Database.Reset();
        }

        [Fact]
        public void FindsKnownDeviceAndRecordsUnknownSerial()
        {
            Database.Exec("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,PZNO,EnableFk,Deleted) values(5,'SN001','Gate','12','Hall',103,'1',1,'Q1',1,0)");
            Database.Exec("insert into wmMjDevice(ID,MachineNumber,MachineAlias,Area_bh,DeviceName,devType,EnableFk) values(9,77,'Door','3','Side door',150,0)");

            Model.LTPCache device = cache.GetCache("SN001");

            Assert.Equal(5, device.ID);
            Assert.Equal("HRServer", device.DBName);
            Assert.Equal("[HRServer].dbo.", device.DBNameStr);
            Assert.Equal("12", device.Area);
            Assert.Equal(103, device.devType);
            Assert.Equal("machines", device.FromTable);
            Model.LTPCache door = cache.GetCache("77");
            Assert.Equal("wmMjDevice", door.FromTable);
            Assert.Equal("Side door", door.AreaName);

            Assert.Null(cache.GetCache("XYZ"));
            Assert.Null(cache.GetCache("XYZ"));
            Assert.Equal(1, Database.Query("select * from Machines_sn where machine_sn='XYZ'").Rows.Count);
        }
    }
}
