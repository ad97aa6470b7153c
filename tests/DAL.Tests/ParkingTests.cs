/*
 * Exercises the parking code against the test database and a local ParkingCloud.Platform. Cameras
 * and parks are registered through ElveDor.tb_iocar_dev, which fills AllCategory and tb_iocar_dev,
 * and commands are queued in tb_iocar_cmd. The queue classes (ElveDor.GetCmd, GetCmdAI and
 * PkModel.GetCmd) send those commands and write OperSing, remark and HasAdd back. Both MitenixUrl
 * and MitenixUrlAI point at the platform, so requests of either kind land in its Received list and
 * change its Plates, Groups and Gates, which the tests read afterwards. Each test starts from a
 * reset database, cleared platform state and token tok for park P100.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAL.ElveDor;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Parking (ElveDor, PkModel, AllCategory): the camera registry, registration, categories, the
    /// command queues sent to the two parking platforms (the stand-in of stubs/ParkingCloud) and
    /// the in/out journal.
    /// </summary>
    [Collection("db")]
    public class ParkingTests
    {
        /// <summary>
        /// Static, so one platform serves every test in the class; the constructor clears its
        /// collections instead of starting another one.
        /// </summary>
        static readonly ParkingCloud.Platform Cloud = new ParkingCloud.Platform().Start();

        public ParkingTests()
        {
            Database.Reset();
            Database.Set("MitenixUrl", Cloud.Url);
            Database.Set("MitenixUrlAI", Cloud.Url);
            // The collections outlive each test along with the static platform, so they are
            // emptied here before a test seeds what it needs.
            Cloud.Tokens.Clear(); Cloud.Plates.Clear(); Cloud.Groups.Clear(); Cloud.Gates.Clear(); Cloud.Received.Clear();
            Cloud.Tokens["P100"] = "tok";
            // Employee 12 owns every command that Cmd queues; the platform requests take the
            // owner's name and phone from this row.
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Status,ShoujiHaoma,chepaitype) values(12,5,'张三',1,'13800000000','月租车')");
        }

        /// <summary>
        /// The identity is read in the same batch as the insert, so the returned ID belongs to that
        /// insert.
        /// </summary>
        static int Id(string sql, params object[] args) => Convert.ToInt32(Database.Query(sql + ";select @@IDENTITY", args).Rows[0][0]);

        /// <summary>
        /// Joins columns with commas and rows with |; a null column prints as empty, as in the
        /// "P200," entry where M2 has no value.
        /// </summary>
        static string Rows(string sql, params object[] args) =>
            string.Join("|", Database.Query(sql, args).Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));

        /// <summary>
        /// Lists each command's outcome in the order it was queued, which is the order the
        /// assertions spell out.
        /// </summary>
        static string Commands() => Rows("select OperSing,remark,HasAdd from tb_iocar_cmd order by ID");

        /// <summary>Camera CAM01 of park P100 on lane "2", registered as the camera reports itself, the park's token "tok", found as the handlers find it.</summary>
        static Model.ElveDor.tb_iocar_dev Camera(int produceType, string camId = "CAM01")
        {
            // The lane is registered before the device so that laneId "2" resolves to it. M3 of
            // every ParkType category is then set to tok, because the queues read the park token
            // there; clearing it makes a command fail with the empty-token remark.
            var reg = new ElveDor.tb_iocar_dev("HRServer");
            reg.Add(new Model.ElveDor.get_lane.Data { laneId = "2", laneName = "东门入口", parkingId = "P100" });
            reg.Add(new Model.ElveDor.get_device.Data { deviceId = camId, deviceName = "东门", deviceIp = "127.0.0.1", parkingId = "P100", laneId = "2", token = "tk" }, produceType);
            Database.Exec("update AllCategory set M3='tok' where GroupName='ParkType'");
            // Read back by cam_id as the handlers read it, so the object carries what the cache
            // sets, such as DBName.
            return Mac.GetCache(camId, null);
        }

        /// <summary>A pending command of employee 12 for the camera, or for the whole park.</summary>
        static int Cmd(Model.ElveDor.tb_iocar_dev cam, int num, string plate, bool park = false) =>
            Id("insert into tb_iocar_cmd(MachineID,cam_id,park_id,park_code,DoType,EmpID,EmpName,CommandNum,Chepai,Start_date,HasAdd,OperSing) values(@p0,@p1,@p2,'P100',@p3,12,'张三',@p4,@p5,@p6,0,0)",
                park ? 0 : cam.id, park ? "" : cam.cam_id, cam.park_id, park ? 1 : 0, num, plate, new DateTime(2024, 1, 1));

        [Fact]
        public void FindsCameraByIdAndTokenAndRecordsUnknownOnes()
        {
            // Inserted directly, with park and lane values that name no category, so the cached
            // fields come straight from the table.
            Database.Exec("insert into tb_iocar_dev(park_id,lane_id,cam_name,cam_id,produceType,token) values('3','4','东门','CAM01',1,'tk')");

            Model.ElveDor.tb_iocar_dev cam = Mac.GetCache("CAM01", null);

            // DBName is the current database, and DBNameStr is the three-part prefix built from
            // it.
            Assert.Equal("3 4 1 tk HRServer [HRServer].dbo.", string.Join(" ", cam.park_id, cam.lane_id, cam.produceType, cam.token, cam.DBName, cam.DBNameStr));
            // The token lookup returns the very same cached object as the lookup by cam_id.
            Assert.Same(cam, Mac.GetCacheByToken("tk"));
            Assert.Null(Mac.GetCache("XX", null));
            Assert.Null(Mac.GetCache("XX", null));
            // An unknown cam_id returns null each time but is written to tb_iocar_dev_sn only
            // once. A camera inserted later is still found by cam_id, and CAM05 by its token,
            // without a reset; CAM02 is found after ReSetMacCache.
            Assert.Equal("XX", Rows("select cam_id from tb_iocar_dev_sn"));
            Database.Exec("insert into tb_iocar_dev(cam_id,produceType,token) values('CAM03',1,'t3'),('CAM04',1,'t4')");
            Assert.Equal("CAM03", Mac.GetCache("CAM03", null).cam_id);
            Assert.Equal("XX", Rows("select cam_id from tb_iocar_dev_sn"));
            Database.Exec("insert into tb_iocar_dev(cam_id,produceType,token) values('CAM05',1,'t5')");
            Assert.Equal("CAM05", Mac.GetCacheByToken("t5").cam_id);
            Database.Exec("insert into tb_iocar_dev(cam_id,produceType,token) values('CAM02',1,'t2')");
            Mac.ReSetMacCache();
            Assert.Equal("CAM02", Mac.GetCacheByToken("t2").cam_id);
        }

        [Fact]
        public void IniSqlAddsThePassColumnsToAnOlderTable()
        {
            // Created with only an ID column, so IniSql has to add every pass column itself.
            Database.Execute("Upgrade3", "CREATE TABLE dbo.tb_iocar_history (ID int NOT NULL)");

            Mac.IniSql("Upgrade3", "2");

            // The select throws if any of the four columns is missing, so the query is itself the
            // assertion.
            Database.Query("select car_color,vehicle_type,plate_color,is_whitelist from [Upgrade3].dbo.tb_iocar_history");
        }

        [Fact]
        public void PendingFlagCountsLiveCamerasAndParksAndIsHeld()
        {
            // A connTime eight hours back leaves CAM09 out of the count, so its pending command
            // does not raise the flag.
            int stale = Id("insert into tb_iocar_dev(cam_id,produceType,connTime) values('CAM09',1,@p0)", DateTime.Now.AddHours(-8));
            Database.Exec("insert into tb_iocar_cmd(MachineID,DoType,OperSing) values(@p0,0,0)", stale);
            int park = Id("insert into AllCategory(CategoryCode,CategoryName,GroupName,Remark) values('P100','P100','ParkType','')");

            Assert.False(Mac.GetCacheHasCommad("2", 0, "HRServer"));
            Database.Exec("insert into tb_iocar_cmd(park_id,DoType,OperSing) values(@p0,1,0)", park.ToString());
            // The flag stays false after a park-wide command is queued because the first answer is
            // held; RemoveCacheHasCommad with the same arguments drops it, and the next call sees
            // the command.
            Assert.False(Mac.GetCacheHasCommad("2", 0, "HRServer"));
            Mac.RemoveCacheHasCommad("2", 0, "HRServer");
            Assert.True(Mac.GetCacheHasCommad("2", 0, "HRServer"));
        }

        [Fact]
        public void FindsSiteEmployees()
        {
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Status,Kaoqinhao,Gonghao,Shenfenzheng,cardnumber) values(9,5,'李四',1,'K001','G9','440101199001011234','C9')");
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Status,Kaoqinhao) values(10,5,'赵六',0,'K002')");
            int id = 0; string idCard = "", name = "";

            // GetEmpByUserID matches Kaoqinhao; employee 10 has Status 0 and is not returned.
            Assert.Equal("C9", Mac.GetEmpByUserID("K001", "HRServer").cardnumber);
            Assert.Null(Mac.GetEmpByUserID("K002", ""));
            // GetGongDiEmp takes either an ID card or a Kaoqinhao and sets id to -1 when neither
            // matches.
            Mac.GetGongDiEmp(5, "440101199001011234", ref id, ref idCard, ref name);
            Assert.Equal("9 李四", id + " " + name);
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Status,Kaoqinhao) values(11,5,'王五',1,'K003')");
            Mac.GetGongDiEmp(5, "K003", ref id, ref idCard, ref name);
            Assert.Equal("11 王五", id + " " + name);
            Mac.GetGongDiEmp(5, "K999", ref id, ref idCard, ref name);
            Assert.Equal(-1, id);
            // The department-5 list reads 2 (employees 12 and 9) even though the single lookup
            // just found employee 11. It reads 3 only after RemoveGDEmpCache, so the lookup does
            // not refresh the held list.
            Assert.Equal(2, Mac.GetGongDiEmp(5).Count);
            Mac.RemoveGDEmpCache(5);
            Assert.Equal(3, Mac.GetGongDiEmp(5).Count);
        }

        [Fact]
        public void RegistersParkLaneAndCamera()
        {
            var reg = new ElveDor.tb_iocar_dev("HRServer");
            var lot = new Model.ElveDor.get_parkingLot.Data { parkingId = "P100", parkingName = "一号车场", totalParkingNumber = 200, freeSpaces = 50 };

            // Adding the same parking lot twice returns the same category ID, as a string.
            string park = reg.Add(lot);
            Assert.Equal(park, reg.Add(lot));
            string lane = reg.Add(new Model.ElveDor.get_lane.Data { laneId = "L01", laneName = "东门入口", parkingId = "P100", direction = 1 });
            Model.ElveDor.tb_iocar_dev cam = reg.Add(new Model.ElveDor.get_device.Data { deviceId = "CAM01", deviceName = "东门", deviceIp = "127.0.0.1", parkingId = "P100", laneId = "L01", token = "tk" }, 1);
            // A produceType 1 device of an unknown park and lane creates both categories: P200
            // named by its code, and L09 with an empty name that is tied to P200 through M1.
            reg.Add(new Model.ElveDor.get_device.Data { deviceId = "CAM02", parkingId = "P200", laneId = "L09" }, 1);
            // With produceType 2 an unknown lane is not created, and lane_id stays null.
            Model.ElveDor.tb_iocar_dev exit = reg.Add(new Model.ElveDor.get_device.Data { deviceId = "CAM03", parkingId = "P100", laneId = "L77" }, 2);

            Assert.Equal(park + " " + lane, cam.park_id + " " + cam.lane_id);
            Assert.Null(exit.lane_id);
            Assert.Equal("P100,一号车场,车场同步生成|L01,东门入口,车场通道自动生成|P200,P200,车场自动生成|L09,,车场通道自动生成",
                Rows("select CategoryCode,CategoryName,Remark from AllCategory order by CategoryID"));
            // Park M1 and M2 hold the total and free spaces, and lane M1 and M2 hold the park code
            // and direction; L09 has no direction, so its M2 prints empty.
            Assert.Equal("200,50|P100,1|P200,", Rows("select M1,M2 from AllCategory where CategoryID in (@p0,@p1) or CategoryCode='L09' order by CategoryID", int.Parse(park), int.Parse(lane)));
            Assert.True(reg.Update("tk2", "CAM01", "HRServer"));
            Model.ElveDor.tb_iocar_dev read = reg.GetModel(cam.id);
            // The read-back row shows what registration fills in itself: a fixed version text, a
            // remark built from the park code, the produceType and deleted false.
            Assert.Equal("CAM01 东门 127.0.0.1 云相机 车场编号:P100 1 False", string.Join(" ", read.cam_id, read.cam_name, read.cam_ip, read.version, read.remark, read.produceType, read.deleted));
            Assert.Equal("tk2", Rows("select token from tb_iocar_dev where id=@p0", cam.id));
            // Registration works the same way in a second loaded database, through its own
            // tb_iocar_dev instance.
            Database.Load("Site6");
            var site = new ElveDor.tb_iocar_dev("Site6");
            Assert.Equal("CAM06", site.GetModel(site.Add(new Model.ElveDor.get_device.Data { deviceId = "CAM06", parkingId = "P100", laneId = "L01" }, 1).id).cam_id);
        }

        [Fact]
        public void CategoriesAreCachedByGroupUntilReset()
        {
            var cats = new AllCategory("HRServer");
            // The first read caches an empty ParkType list; Add and AddNoHas change the table but
            // not that list until ReSetMacCache reloads it.
            Assert.Empty(cats.GetModelList("ParkType"));

            int id = cats.Add(new Model.AllCategory { CategoryCode = "P1", CategoryName = "一号", GroupName = "ParkType", Remark = "", M3 = "tok" });
            // AddNoHas returns 0 when the group already has a category of that name, even under a
            // new code.
            Assert.Equal(0, cats.AddNoHas(new Model.AllCategory { CategoryCode = "P9", CategoryName = "一号", GroupName = "ParkType", Remark = "" }));
            int p2 = cats.AddNoHas(new Model.AllCategory { CategoryCode = "P2", CategoryName = "二号", GroupName = "ParkType", Remark = "" });

            Assert.True(cats.Exists(id));
            Assert.False(cats.Exists(id + 9));
            Model.AllCategory model = cats.GetModel(id);
            Assert.Equal("P1 一号 ParkType tok", $"{model.CategoryCode} {model.CategoryName} {model.GroupName} {model.M3}");
            Assert.Equal("P2", cats.GetModel(p2)?.CategoryCode);
            Assert.Empty(cats.GetModelList("ParkType"));
            cats.ReSetMacCache("ParkType");
            Assert.Equal("P1 P2", string.Join(" ", cats.GetModelList("ParkType").Select(c => c.CategoryCode)));
            // A park registered through tb_iocar_dev shows up in the list with no explicit reset.
            new ElveDor.tb_iocar_dev("HRServer").Add(new Model.ElveDor.get_parkingLot.Data { parkingId = "P3" });
            Assert.Equal(3, cats.GetModelList("ParkType").Count);
        }

        [Fact]
        public void SendsCommandsToCloudPlatform()
        {
            Model.ElveDor.tb_iocar_dev cam = Camera(1);
            Cloud.Plates.Add("P100/粤B00001");
            Cloud.Groups["P100/[12]粤B00001"] = new List<string> { "粤B00001" };
            // The platform starts with the plate and group the delete commands target and with
            // gate state 2, so each gate change can be seen.
            Cloud.Gates["P100/2"] = 2;
            Cmd(cam, 101, "粤B12345"); Cmd(cam, 103, "粤B00001");
            Cmd(cam, 104, "粤B12345", true); Cmd(cam, 105, "粤B00001", true);
            Cmd(cam, 201, ""); Cmd(cam, 200, "");

            // The second argument sets the queue's scope (camera 0, park 1, lane 2); the park
            // queue is what finds the park-wide group commands.
            var byCamera = new ElveDor.GetCmd(cam, 0);
            byCamera.AddChepai();
            byCamera.DeleteChepai();
            var byPark = new ElveDor.GetCmd(cam, 1);
            byPark.AddChepaiGroup();
            byPark.DeleteChepaiGroup();
            var byLane = new ElveDor.GetCmd(cam, 2);
            byLane.OpenDoor();
            // Open sets the gate to 1, and close puts it back to 2.
            Assert.Equal(1, Cloud.Gates["P100/2"]);
            byLane.CloseDoor();

            Assert.Equal(2, Cloud.Gates["P100/2"]);
            Assert.Equal("P100/粤B12345", string.Join(" ", Cloud.Plates));
            // Group commands name the group [EmpID]plate, so employee 12's group for the added
            // plate replaces the seeded one.
            Assert.Equal("P100/[12]粤B12345:粤B12345", string.Join(" ", Cloud.Groups.Select(g => g.Key + ":" + string.Join(",", g.Value))));
            // Every command ends at OperSing 1 with HasAdd still 0.
            Assert.Equal("1,上传成功,0|1,车牌删除成功,0|1,上传成功,0|1,车牌组删除成功,0|1,远程开闸成功,0|1,远程关闸成功,0", Commands());
            // Received holds the path and body of each request in sending order: 0 is the plate
            // add, 2 the group add and 4 the gate open. The group's startTime is the command's
            // Start_date, and the owner fields come from employee 12.
            Assert.Equal("/insideOpen/api/blackWhiteCar/whiteCar/add {\"parkingId\":\"P100\",\"token\":\"tok\",\"plateNumber\":\"粤B12345\",\"remark\":\"车主:张三\"}", Cloud.Received[0]);
            Assert.Equal("/insideOpen/api/fixedCar/add {\"parkingId\":\"P100\",\"token\":\"tok\",\"laneIds\":\"\",\"chargeTypeId\":\"2\",\"remark\":\"\",\"groupName\":\"[12]粤B12345\",\"startTime\":\"2024-01-01 00:00:00\",\"endTime\":\"2050-01-01 00:00:00\",\"cars\":[{\"plateNumber\":\"粤B12345\",\"ownerPhone\":\"13800000000\",\"ownerName\":\"张三\",\"ownerAddress\":\"\",\"carType\":\"小型车\"}]}", Cloud.Received[2]);
            Assert.Equal("/insideOpen/api/device/gateControl {\"parkingId\":\"P100\",\"laneId\":\"2\",\"operateType\":\"1\",\"token\":\"tok\"}", Cloud.Received[4]);
        }

        [Fact]
        public void CloudRefusalsAreWrittenAsFailures()
        {
            // Three commands fail in three ways: the plate is already on the platform, the park
            // token M3 is empty, and the URL has no server behind it.
            Model.ElveDor.tb_iocar_dev cam = Camera(1);
            Cloud.Plates.Add("P100/粤B12345");
            Cmd(cam, 101, "粤B12345");
            new ElveDor.GetCmd(cam, 0).AddChepai();
            Database.Exec("update AllCategory set M3='' where GroupName='ParkType'");
            Cmd(cam, 103, "粤B12345");
            new ElveDor.GetCmd(cam, 0).DeleteChepai();
            Database.Exec("update AllCategory set M3='tok' where GroupName='ParkType'");
            Database.Set("MitenixUrl", "http://127.0.0.1:1");
            Cmd(cam, 103, "粤B12345");
            new ElveDor.GetCmd(cam, 0).DeleteChepai();

            Assert.Equal("-100,车牌已存在,0|-100,车场Token不能为空,0|-100,对接异常,请查看服务日志,0", Commands());
            // Only the first command reached the platform; the empty-token one is refused before
            // any request is made.
            Assert.Single(Cloud.Received);
            Assert.Equal("P100/粤B12345", string.Join(" ", Cloud.Plates));
        }

        [Fact]
        public void SiteModeOneSendsEachCommandOfTheCamera()
        {
            // In mode 1 the platform expects the camera's registered token tk for P100 rather than
            // tok, and with it every command of both cameras succeeds.
            Database.Set("SiteAndAttendance", "1");
            Cloud.Tokens["P100"] = "tk";
            Cloud.Gates["P100/2"] = 2;
            Model.ElveDor.tb_iocar_dev cam = Camera(1, "1001"), ai = Camera(2, "1002");
            Cmd(cam, 101, "粤B12345"); Cmd(cam, 104, "粤B12345"); Cmd(cam, 201, "");
            Cmd(ai, 101, "粤B54321"); Cmd(ai, 103, "粤B54321"); Cmd(ai, 200, "");

            var cloud = new ElveDor.GetCmd(cam, 0);
            // In this mode the camera-scope queue also carries the group add and the gate open,
            // and each method sends its own command from it.
            cloud.AddChepai(); cloud.AddChepaiGroup(); cloud.OpenDoor();
            var aiQueue = new GetCmdAI(ai, 0);
            aiQueue.AddChepai(); aiQueue.DeleteChepai(); aiQueue.CloseDoor();

            Assert.Equal("1,上传成功,0|1,上传成功,0|1,远程开闸成功,0|1,上传成功,0|1,上传成功,0|1,远程关闸成功,0", Commands());
            // Only the cloud camera's plate is left on the platform, and the gate ends closed at
            // 2.
            Assert.Equal("P100/粤B12345", string.Join(" ", Cloud.Plates));
            Assert.Equal(2, Cloud.Gates["P100/2"]);
        }

        [Fact]
        public void EnterpriseQueuesAreReadAndWrittenInTheirOwnDatabase()
        {
            // In mode 3 the registration, the park token and the queue rows are all written to
            // Site5, and the outcomes are read back from Site5's own tb_iocar_cmd.
            Database.Load("Site5");
            Database.Set("SiteAndAttendance", "3");
            Cloud.Gates["P100/2"] = 2;
            var reg = new ElveDor.tb_iocar_dev("Site5");
            reg.Add(new Model.ElveDor.get_lane.Data { laneId = "2", laneName = "东门入口", parkingId = "P100" });
            var device = new Model.ElveDor.get_device.Data { deviceId = "CAM01", parkingId = "P100", laneId = "2" };
            Model.ElveDor.tb_iocar_dev cam = reg.Add(device, 1);
            // The same device object is reused with a new deviceId to register a second camera of
            // produceType 2.
            device.deviceId = "CAM02";
            Model.ElveDor.tb_iocar_dev ai = reg.Add(device, 2);
            cam.DBName = ai.DBName = "Site5"; // as Mac's cache gives an enterprise camera in modes 3/4
            Database.Execute("Site5", "update AllCategory set M3='tok' where GroupName='ParkType'");
            foreach (var c in new[] { new { cam, num = 101 }, new { cam, num = 201 }, new { cam = ai, num = 101 }, new { cam = ai, num = 201 } })
                Database.Execute("Site5", "insert into tb_iocar_cmd(MachineID,cam_id,park_id,park_code,DoType,EmpID,CommandNum,Chepai,OperSing) values(@p0,@p1,@p2,'P100',0,12,@p3,@p4,0)", c.cam.id, c.cam.cam_id, c.cam.park_id, c.num, "粤B" + c.cam.cam_id);

            new ElveDor.GetCmd(cam, 0).AddChepai();
            new ElveDor.GetCmd(cam, 2).OpenDoor();
            new GetCmdAI(ai, 0).AddChepai();
            new GetCmdAI(ai, 2).OpenDoor();

            Assert.Equal("1,上传成功|1,远程开闸成功|1,上传成功|1,远程开闸成功", Rows("select OperSing,remark from [Site5].dbo.tb_iocar_cmd order by ID"));
        }

        [Fact]
        public void QueueWithoutDatabaseNameWritesTheCurrentOne()
        {
            // A queue row with no camera and no database name; both queue classes, built with null
            // and true, write to the current database.
            int a = Id("insert into tb_iocar_cmd(MachineID,OperSing) values(7,0)");

            Assert.Equal(1, new ElveDor.GetCmd(null, true).Updata(1, a.ToString(), "ok"));
            Assert.Equal(1, new GetCmdAI(null, true).Updata(-100, a.ToString(), "no"));
        }

        [Fact]
        public void WritesCloudCommandOutcomesByIdList()
        {
            string insert = "insert into tb_iocar_cmd(MachineID,Chepai,HasAdd,OperSing) values(7,@p0,1,0)";
            int a = Id(insert, "粤B1"), b = Id(insert, "粤B2"), c = Id(insert, "粤B3");

            // The static form takes a comma-separated ID list and returns the rows written: 2 for
            // a and b.
            Assert.Equal(2, ElveDor.GetCmd.Updata(1, a + "," + b, "ok", "HRServer"));
            // UpdataForAdd also writes HasAdd: c, inserted with 1, ends at 0 after the -100
            // outcome, and the apostrophe is dropped from its remark.
            Assert.Equal(1, ElveDor.GetCmd.UpdataForAdd(-100, c.ToString(), "it's", "HRServer"));
            // An ID list that is not just IDs and commas writes nothing and returns 0.
            Assert.Equal(0, ElveDor.GetCmd.Updata(1, "1;drop table tb_iocar_cmd", "x", "HRServer"));
            // This plate list matches one row, a, whose HasAdd goes to 0; b keeps its 1 because
            // Updata leaves HasAdd alone.
            Assert.Equal(1, ElveDor.GetCmd.UpdataHasAdd(0, 7, "粤B1, '粤B9'", "HRServer"));
            Assert.Equal("1,ok,0|1,ok,1|-100,its,0", Commands());
            // With no database name and an empty plate list, every row of machine 7 is matched: 3.
            Assert.Equal(3, ElveDor.GetCmd.UpdataHasAdd(0, 7, ""));
        }

        [Fact]
        public void SendsSignedCommandsToAiPlatform()
        {
            Model.ElveDor.tb_iocar_dev cam = Camera(2);
            Cloud.Plates.Add("P100/粤B00001");
            Cloud.Gates["P100/2"] = 2;
            Cmd(cam, 101, "粤B12345"); Cmd(cam, 103, "粤B00001", true);
            int open = Cmd(cam, 201, ""); Cmd(cam, 200, "");

            // The AI queues take the same scope values; the park-wide delete is found by the type
            // 1 queue.
            new GetCmdAI(cam, 0).AddChepai();
            new GetCmdAI(cam, 1).DeleteChepai();
            var byLane = new GetCmdAI(cam, 2);
            byLane.OpenDoor();
            Assert.Equal(1, Cloud.Gates["P100/2"]);
            byLane.CloseDoor();

            Assert.Equal(2, Cloud.Gates["P100/2"]);
            Assert.Equal("P100/粤B12345", string.Join(" ", Cloud.Plates));
            Assert.Equal("1,上传成功,0|1,上传成功,0|1,远程开闸成功,0|1,远程关闸成功,0", Commands());
            long from = new DateTimeOffset(new DateTime(2024, 1, 1)).ToUnixTimeSeconds();
            // Each AI request carries a service name, the park, a data object and a sign. card_id
            // is the employee ID, b_time is the command's Start_date as Unix seconds at the local
            // offset, and e_time is a fixed value.
            Assert.StartsWith("/public/vip/white {\"service_name\":\"white_vip\",\"park_id\":\"P100\",\"data\":{\"operate_type\":1,\"card_id\":\"12\",\"car_number\":\"粤B12345\",\"user_name\":\"张三\",\"mobile\":\"13800000000\",\"car_location\":\"\",\"end_type\":1,\"e_time\":2556115140,\"b_time\":" + from + ",\"auth_pass_id\":\"\"},\"sign\":\"", Cloud.Received[0]);
            // The gate request names the lane as the channel with its category name, the camera,
            // operate 1 for open, and the command ID as liftrod_id.
            Assert.StartsWith("/public/gate/liftrod {\"service_name\":\"operate_liftrod\",\"park_id\":\"P100\",\"data\":{\"channel_id\":2,\"channel_name\":\"东门入口\",\"device_id\":\"CAM01\",\"operate\":1,\"liftrod_id\":\"" + open + "\"}", Cloud.Received[2]);
        }

        [Fact]
        public void AiRefusedCloseIsWrittenAsFailure()
        {
            Model.ElveDor.tb_iocar_dev cam = Camera(2);
            Cmd(cam, 200, "");

            // With no gate P100/2 on the platform the close is refused: OperSing becomes -100 with
            // the platform's message, and no gate entry is made.
            new GetCmdAI(cam, 2).CloseDoor();

            Assert.Equal("-100,道闸不存在,0", Commands());
            Assert.Empty(Cloud.Gates);
        }

        [Fact]
        public void KeepsInOutJournalAndPassRecords()
        {
            var journal = new carInOutBefore("HRServer");
            DateTime at = new DateTime(2024, 5, 1, 8, 0, 0);

            // An entry with no out fields is open: ExistsInID finds it by inID, ExistsOutID does
            // not, and GetLastModel returns it for that park and plate.
            int id = journal.Add(new Model.ElveDor.t_carInOutBefore { inID = 1001, inLaneId = "L01", inTime = at, parkingId = "P100", plateNumber = "粤B12345", token = "tk", totalFee = 5.5m });
            Assert.True(journal.ExistsInID(1001));
            Assert.False(journal.ExistsOutID(1001));
            Model.ElveDor.t_carInOutBefore open = journal.GetLastModel("P100", "粤B12345");
            Assert.Equal(id, open.ID);
            open.outID = 2002; open.outLaneId = "L02"; open.outTime = at.AddHours(2);
            // Once the out fields are written, GetLastModel finds no open entry for the plate and
            // returns null.
            Assert.True(journal.Update(open));
            Assert.Null(journal.GetLastModel("P100", "粤B12345"));
            Assert.True(journal.ExistsOutID(2002));
            var pic = new Model.ElveDor.get_carInOutBeforePic { direction = 0, id = 1001, parkingId = "P100", imgUrl = "http://127.0.0.1/a.jpg", plateImgUrl = "http://127.0.0.1/p.jpg" };
            // Direction 0 matches the entry by inID and park and writes the in images, the same id
            // under park P200 matches nothing, and direction 1 matches by outID and writes the out
            // images.
            Assert.True(journal.UpdateImage(pic));
            pic.parkingId = "P200";
            Assert.False(journal.UpdateImage(pic));
            Model.ElveDor.t_carInOutBefore row = journal.GetModel(id);
            Assert.Equal($"1001 L01 {at} 2002 L02 {at.AddHours(2)} tk 5.5", $"{row.inID} {row.inLaneId} {row.inTime} {row.outID} {row.outLaneId} {row.outTime} {row.token} {row.totalFee:0.0}");
            Assert.True(journal.UpdateImage(new Model.ElveDor.get_carInOutBeforePic { direction = 1, id = 2002, parkingId = "P100", imgUrl = "http://127.0.0.1/b.jpg", plateImgUrl = "http://127.0.0.1/q.jpg" }));
            Assert.Equal("http://127.0.0.1/a.jpg,http://127.0.0.1/p.jpg,http://127.0.0.1/b.jpg,http://127.0.0.1/q.jpg", Rows("select inImgUrl,inPlateImgUrl,outImgUrl,outPlateImgUrl from t_carInOutBefore"));

            Database.Load("Site4"); // an enterprise database of modes 3/4, which Mac.IniSql never touches
            var history = new ElveDor.tb_iocar_history("Site4");
            var pass = new Model.ElveDor.tb_iocar_history { ID = 1, nodeName = "东门", nodeflag = "in", nodeaddr = "P100", CarPlate = "粤B12345", ioTime = at, WebSerId = "W-1", car_color = "白", vehicle_type = "小型车", is_whitelist = 1, plate_color = "蓝" };
            // AddByWebSerId returns 1 for a new WebSerId and -1 when one is already stored, and it
            // sets the model's DataID, which the read-back row shows.
            Assert.Equal(1, history.AddByWebSerId(pass));
            Assert.Equal(-1, history.AddByWebSerId(pass));
            Assert.Equal(pass.DataID + ",粤B12345,白,小型车,1,蓝", Rows("select DataID,CarPlate,car_color,vehicle_type,is_whitelist,plate_color from [Site4].dbo.tb_iocar_history"));
        }

        class PkQueue : PkModel.GetCmd
        {
            public PkQueue(Model.ElveDor.tb_iocar_dev cam, int cmdType) : base(cam, cmdType) { }
            public string Loaded => string.Join(" ", dtCommand.Rows.Cast<DataRow>().Select(r => r["comid"] + (dtCommand.Columns.Contains("lane_code") ? "@" + r["lane_code"] : "")));
        }

        [Fact]
        public void PkModelQueueLoadsByCameraParkAndLaneAndWritesOutcomes()
        {
            Model.ElveDor.tb_iocar_dev cam = Camera(1);
            int a = Cmd(cam, 101, "粤B1"), b = Cmd(cam, 105, "粤B2", true);

            // Type 0 loads only the camera command a, type 1 loads both a and the park-wide b, and
            // type 2 loads a with its lane code 2.
            Assert.Equal($"{a}", new PkQueue(cam, 0).Loaded);
            Assert.Equal($"{a} {b}", new PkQueue(cam, 1).Loaded);
            Assert.Equal($"{a}@2", new PkQueue(cam, 2).Loaded);
            // The writers accept the database prefix either as DBNameStr or as [HRServer]. and
            // reach the same table either way.
            Assert.Equal(1, new PkModel.GetCmd(cam.DBNameStr).Updata(1, a.ToString(), "ok"));
            Assert.Equal(1, PkModel.GetCmd.UpdataForAdd(1, b.ToString(), "it's", "[HRServer]."));
            Assert.Equal("1,ok,0|1,its,1", Commands());
            Assert.Equal(2, PkModel.GetCmd.Updata(-100, a + "," + b, "no", cam.DBNameStr));
            // UpdataHasAdd takes plates as ready N'...' literals; with MachineID 0 it matches the
            // park-wide b, and the next call matches a by camera id.
            Assert.Equal(1, PkModel.GetCmd.UpdataHasAdd(0, 0, "N'粤B2'", cam.DBNameStr));
            Assert.Equal(1, PkModel.GetCmd.UpdataHasAdd(0, cam.id, cam.DBNameStr));
            Assert.Equal("-100,no,0|-100,no,0", Commands());
        }

        [Fact]
        public void PkModelQueueReadsAndWritesTheCameraOwnDatabase()
        {
            // The command is inserted only into Park3's queue, so loading and writing it shows
            // that the queue follows the camera's DBName rather than the current database.
            Database.Set("SiteAndAttendance", "3");
            Database.Load("Park3"); // the enterprise database the camera is listed under in modes 3/4
            var reg = new ElveDor.tb_iocar_dev("Park3");
            reg.Add(new Model.ElveDor.get_lane.Data { laneId = "2", laneName = "东门入口", parkingId = "P100" });
            Model.ElveDor.tb_iocar_dev cam = reg.Add(new Model.ElveDor.get_device.Data { deviceId = "CAM01", parkingId = "P100", laneId = "2" }, 1);
            cam.DBName = "Park3";
            int a = Id("insert into [Park3].dbo.tb_iocar_cmd(MachineID,cam_id,park_id,park_code,DoType,CommandNum,Chepai,HasAdd,OperSing) values(@p0,'CAM01',@p1,'P100',0,101,'粤B1',0,0)", cam.id, cam.park_id);

            Assert.Equal($"{a}", new PkQueue(cam, 0).Loaded);
            Assert.Equal($"{a}@2", new PkQueue(cam, 2).Loaded);
            Assert.Equal(1, new PkQueue(cam, 0).Updata(1, a.ToString(), "ok"));
            Assert.Equal("1,ok", Rows("select OperSing,remark from [Park3].dbo.tb_iocar_cmd"));
        }
    }
}
