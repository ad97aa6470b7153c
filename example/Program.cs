using System;
using System.IO;
using System.Text.RegularExpressions;
using DBUtility;

namespace Example
{
    /// <summary>
    /// Registers an attendance terminal and a pending "server time" command, finds the terminal by
    /// its serial as the device handlers do, and prints the reply the terminal would receive.
    /// Run it with the SQL Server stand-in listening on the ConnectionString's port.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            if (DbHelperSQL.GetSingle("select count(*) from sysobjects where name='Machines'").ToString() == "0")
            {
                string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim().Length > 0) DbHelperSQL.ExecuteSql(batch);
            }

            int id = (int)DbHelperSQL.GetSingle("select isnull(max(ID),0)+1 from Machines");
            string sn = "SN" + id.ToString("0000");
            DbHelperSQL.ExecuteSql("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,PZNO,EnableFk,Deleted,CNTTimes,edition) values(@id,@sn,'Gate','1','Head office',103,'1',1,'',0,0,getdate(),'V1')",
                new System.Data.SqlClient.SqlParameter("@id", id), new System.Data.SqlClient.SqlParameter("@sn", sn));
            DbHelperSQL.ExecuteSql("if not exists(select 1 from EmpInfo where EmpID=1) insert into EmpInfo(EmpID,Name,Kaoqinhao,Status,FK) values(1,'Li Lei','1001',1,0)");
            DbHelperSQL.ExecuteSql("insert into MachineOperComm(MachineID,machine_sn,EmpID,EmpName,kaoqinhao,CommandNum,OperSing) values(@id,@sn,1,'Li Lei','1001',100,0)",
                new System.Data.SqlClient.SqlParameter("@id", id), new System.Data.SqlClient.SqlParameter("@sn", sn));

            Model.LTPCache device = DAL.cache.GetCache(sn);
            Console.WriteLine("device {0}: ID {1}, area {2}, type {3}, database {4}", device.machine_sn, device.ID, device.AreaName, device.devType, device.DBName);
            DAL.GetRequest request = new DAL.GetRequest(device);
            Console.WriteLine(request.GetServertime(sn, device.devType));
        }
    }
}
