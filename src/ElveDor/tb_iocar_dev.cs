/*
 * Finds or creates parking-lot and lane rows in the AllCategory table, and registers camera
 * devices in tb_iocar_dev, all through DbHelperSQL with parameters and an optional database-name
 * prefix. The device Add resolves the park row first, then the lane row, and only then inserts the
 * device, because the device row stores both resulting CategoryIDs. Each find-or-create path looks
 * up a row by GroupName, Deleted=0 and CategoryCode, and inserts one when nothing matches. After
 * an insert it calls AllCategory.ReSetMacCache for the Park or Lane group. Update refreshes a
 * camera's token and connection time, and GetModel with RowToModel reads a device back.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
namespace DAL.ElveDor
{
	/// <summary>
	/// 数据访问类:tb_iocar_dev
	/// </summary>
	public class tb_iocar_dev
	{
        /// <summary>
        /// Schema prefix placed before every table name; when it is empty, tables resolve in the
        /// connection's current database.
        /// </summary>
        private string ThisDBName = "";
        /// <summary>
        /// Unformatted database name, kept for constructing the AllCategory instances whose cache
        /// is reset after inserts.
        /// </summary>
        private string ThisDBNameOld = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_ThisDBName">数据库名称</param>
        public tb_iocar_dev(string _ThisDBName)
        {
            ThisDBNameOld = _ThisDBName;
            ThisDBName = _ThisDBName;
            // A name such as Lot]A becomes [Lot]]A].dbo.: closing brackets are doubled so the name
            // stays one bracketed identifier. A null or empty name leaves the prefix empty.
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName.Replace("]", "]]"));
            }
        }

        /// <summary>
        /// Turns a value into a parameter value: null becomes the empty string and anything else
        /// its ToString text, so a missing id is searched for and stored as an empty CategoryCode.
        /// </summary>
        private static object SqlText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Returns, as text, the CategoryID of the active ParkType category whose code is
        /// parkingInfo.parkingId. When none exists it creates one, with total spaces in M1 and free
        /// spaces in M2. Returns null when the insert yields no identity. An existing row is
        /// returned as found, and its name and counts are left unchanged.
        /// </summary>
        public string Add(Model.ElveDor.get_parkingLot.Data parkingInfo)
        {
            string parkId = "0";
            StringBuilder strSql1 = new StringBuilder();
            strSql1.Append(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted 
                FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkType' and Deleted=0 and CategoryCode=@CategoryCode");
            SqlParameter[] selectParameters = {
                    new SqlParameter("@CategoryCode", SqlText(parkingInfo.parkingId)) };
            DataTable dtPark = DbHelperSQL.Query(strSql1.ToString(), selectParameters).Tables[0];
            // If several active rows share the code, only the first one is used.
            if (dtPark.Rows.Count < 1)
            {
                strSql1.Clear();
                // The insert and select @@IDENTITY run as one batch, so GetSingle returns the new
                // CategoryID.
                strSql1.Append(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName,M1,M2, GroupName, Remark) VALUES(@CategoryCode,@CategoryName,@M1,@M2,'ParkType','车场同步生成');select @@IDENTITY");
                SqlParameter[] insertParameters = {
                        new SqlParameter("@CategoryCode", SqlText(parkingInfo.parkingId)),
                        new SqlParameter("@CategoryName", SqlText(parkingInfo.parkingName)),
                        new SqlParameter("@M1", SqlText(parkingInfo.totalParkingNumber)),
                        new SqlParameter("@M2", SqlText(parkingInfo.freeSpaces)) };
                object objPark = DbHelperSQL.GetSingle(strSql1.ToString(), insertParameters);
                if (objPark == null)
                {
                    return null;
                }
                else
                {
                    // The cache is reset only after a new row is added, so cached Park categories
                    // include it; looking up an existing row leaves the cache alone.
                    new AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.Park.ToString());
                    parkId = objPark.ToString();
                }
            }
            else
            {
                parkId = dtPark.Rows[0]["CategoryID"].ToString();
            }
            return parkId;
        }

        /// <summary>
        /// Same find-or-create as the parking overload, but for the ParkLane group: M1 holds the
        /// lane's parkingId and M2 its direction. Returns the found or new CategoryID as text, or
        /// null when the insert yields no identity.
        /// </summary>
        public string Add(Model.ElveDor.get_lane.Data laneInfo)
        {
            string laneid = "0";
            StringBuilder strSql1 = new StringBuilder();
            strSql1.Append(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkLane' and Deleted=0 and CategoryCode=@CategoryCode ");
            SqlParameter[] selectParameters = {
                    new SqlParameter("@CategoryCode", SqlText(laneInfo.laneId)) };
            DataTable dtLane = DbHelperSQL.Query(strSql1.ToString(), selectParameters).Tables[0];
            if (dtLane.Rows.Count < 1)
            {
                strSql1.Clear();
                strSql1.Append(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName, GroupName, Remark,M1,M2) VALUES(@CategoryCode,@CategoryName,'ParkLane','车场通道自动生成',@M1,@M2);select @@IDENTITY");
                SqlParameter[] insertParameters = {
                        new SqlParameter("@CategoryCode", SqlText(laneInfo.laneId)),
                        new SqlParameter("@CategoryName", SqlText(laneInfo.laneName)),
                        new SqlParameter("@M1", SqlText(laneInfo.parkingId)),
                        new SqlParameter("@M2", SqlText(laneInfo.direction)) };
                object objLane = DbHelperSQL.GetSingle(strSql1.ToString(), insertParameters);
                if (objLane == null)
                {
                    return null;
                }
                else
                {
                    new AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.Lane.ToString());
                    laneid = objLane.ToString();
                }
            }
            else
            {
                laneid = dtLane.Rows[0]["CategoryID"].ToString();
            }
            return laneid;
        }

        /// <summary>
        /// Builds a device model from the registration data, resolves its park and lane
        /// CategoryIDs, inserts it, and returns the model with id set from the insert (0 if no
        /// identity came back). Returns null if a park or lane insert fails; a park created before
        /// a failed lane insert stays in the table.
        /// </summary>
        public Model.ElveDor.tb_iocar_dev Add(Model.ElveDor.get_device.Data DevregInfo, int produceType)
        {
            Model.ElveDor.tb_iocar_dev model = new Model.ElveDor.tb_iocar_dev();
            model.id = 0;
            model.cam_name = DevregInfo.deviceName;
            model.cam_id = DevregInfo.deviceId;
            model.cam_ip = DevregInfo.deviceIp;
            model.version = "云相机";
            // The raw parking id is kept in remark as text after the fixed prefix.
            model.remark = "车场编号:" + DevregInfo.parkingId.ToString();
            model.addtime = DateTime.Now;
            model.produceType = produceType;
            model.token = DevregInfo.token;
            // addtime and ConnTime both take the local time of registration.
            model.ConnTime = DateTime.Now;

            #region 查询车场是否已生成
            StringBuilder strPark = new StringBuilder();
            strPark.Append(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkType' and Deleted=0 and CategoryCode=@CategoryCode");
            SqlParameter[] parkSelectParameters = {
                    new SqlParameter("@CategoryCode", SqlText(DevregInfo.parkingId)) };
            DataTable dtPark = DbHelperSQL.Query(strPark.ToString(), parkSelectParameters).Tables[0];
            if (dtPark.Rows.Count < 1)
            {
                strPark.Clear();
                // A park created here has no name from the device, so CategoryCode is also written
                // as CategoryName, and M1 and M2 are left out.
                strPark.Append(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName, GroupName, Remark) VALUES(@CategoryCode,@CategoryCode,'ParkType','车场自动生成');select @@IDENTITY");
                SqlParameter[] parkInsertParameters = {
                        new SqlParameter("@CategoryCode", SqlText(DevregInfo.parkingId)) };
                object objPark = DbHelperSQL.GetSingle(strPark.ToString(), parkInsertParameters);
                if (objPark == null)
                {
                    return null;
                }
                new AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.Park.ToString());
                model.park_id = objPark.ToString();
            }
            else
            {
                model.park_id = dtPark.Rows[0]["CategoryID"].ToString();
            }
            #endregion

            #region 查询通道是否已生成
            StringBuilder strLane = new StringBuilder();
            strLane.Append(@"SELECT CategoryID, CategoryCode, CategoryName, GroupName, Remark, Deleted FROM " + ThisDBName + "AllCategory WHERE GroupName='ParkLane' and Deleted=0 and CategoryCode=@CategoryCode");
            SqlParameter[] laneSelectParameters = {
                    new SqlParameter("@CategoryCode", SqlText(DevregInfo.laneId)) };
            // This lookup runs for every produceType, so an existing lane is still linked when
            // produceType is 2.
            DataTable dtLane = DbHelperSQL.Query(strLane.ToString(), laneSelectParameters).Tables[0];
            if (dtLane.Rows.Count < 1)
            {
                if (produceType != 2)  //离场相机连接不需要生成通道信息
                {
                    // Reached only when no lane exists and produceType is not 2; with produceType
                    // 2, no row is created and lane_id keeps the model's default.
                    strLane.Clear();
                    strLane.Append(@"INSERT INTO " + ThisDBName + "AllCategory(CategoryCode, CategoryName, GroupName, Remark,M1,M2) VALUES(@CategoryCode,@CategoryName,'ParkLane','车场通道自动生成',@M1,@M2);select @@IDENTITY");
                    // Lane name and direction are unknown at device registration, so both are
                    // stored as empty strings.
                    SqlParameter[] laneInsertParameters = {
                            new SqlParameter("@CategoryCode", SqlText(DevregInfo.laneId)),
                            new SqlParameter("@CategoryName", ""),
                            new SqlParameter("@M1", SqlText(DevregInfo.parkingId)),
                            new SqlParameter("@M2", "") };
                    object objLane = DbHelperSQL.GetSingle(strLane.ToString(), laneInsertParameters);
                    if (objLane == null)
                    {
                        return null;
                    }
                    new AllCategory(ThisDBNameOld).ReSetMacCache(Model.AllCategory.CategoryGroup.Lane.ToString());
                    model.lane_id = objLane.ToString();
                }
            }
            else
            {
                model.lane_id = dtLane.Rows[0]["CategoryID"].ToString();
            }
            #endregion

            #region 最后生成设备
            // The device insert comes last because it writes the park_id and lane_id resolved
            // above.
            model.id = Add(model);
            #endregion
            return model;
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.ElveDor.tb_iocar_dev model)
        {
            // Inserts one device row and returns its new id from select @@IDENTITY via
            // Convert.ToInt32, or 0 when no value comes back. id, deleted and deleteDate are not
            // written here.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into " + ThisDBName + "tb_iocar_dev(");
            strSql.Append("addtime,park_id,cam_name,cam_id,cam_ip,version,remark,produceType,connTime,token,lane_id");
            strSql.Append(") values (");
            strSql.Append("@addtime,@park_id,@cam_name,@cam_id,@cam_ip,@version,@remark,@produceType,@connTime,@token,@lane_id");
            strSql.Append(") ");
            strSql.Append(";select @@IDENTITY");
            SqlParameter[] parameters = {
					new SqlParameter("@addtime", SqlDbType.DateTime),
					new SqlParameter("@park_id", SqlDbType.VarChar,50),
					new SqlParameter("@cam_name", SqlDbType.VarChar,36),
					new SqlParameter("@cam_id", SqlDbType.VarChar,50),
					new SqlParameter("@cam_ip", SqlDbType.VarChar,36),
					new SqlParameter("@version", SqlDbType.VarChar,50),
					new SqlParameter("@remark", SqlDbType.VarChar,100),
					new SqlParameter("@produceType", SqlDbType.Int,4),
					new SqlParameter("@connTime", SqlDbType.DateTime),
					new SqlParameter("@token", SqlDbType.VarChar, 36),
					new SqlParameter("@lane_id", SqlDbType.VarChar, 50)};
            // Values are assigned by index, so their order must match the parameter array above.
            parameters[0].Value = model.addtime;
            parameters[1].Value = model.park_id;
            parameters[2].Value = model.cam_name;
            parameters[3].Value = model.cam_id;
            parameters[4].Value = model.cam_ip;
            parameters[5].Value = model.version;
            parameters[6].Value = model.remark;
            parameters[7].Value = model.produceType;
            parameters[8].Value = model.ConnTime;
            parameters[9].Value = model.token;
            parameters[10].Value = model.lane_id;

            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// 设置相机连接信息
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="cam_id">相机号</param>
        /// <param name="dbName">库名</param>
        /// <returns></returns>
        public bool Update(string token, string cam_id, string dbName)
        {
            // Sets connTime to the server's getdate() and stores the token on every row with the
            // given cam_id. Returns true when at least one row changed, or false when no camera
            // matched.
            StringBuilder strSql = new StringBuilder();
            // dbName is qualified here the same way as in the constructor, independent of this
            // instance's prefix; an empty dbName targets the current database.
            strSql.AppendFormat("update {0}tb_iocar_dev set ", (string.IsNullOrEmpty(dbName) ? "" : "[" + dbName.Replace("]", "]]") + "].dbo."));
            strSql.Append(" connTime = getdate() , ");
            strSql.Append(" token = @token  ");
            strSql.Append(" where cam_id=@cam_id ");

            SqlParameter[] parameters = {
					new SqlParameter("@token", SqlDbType.VarChar, 36){ Value = token },
					new SqlParameter("@cam_id", SqlDbType.VarChar, 36 ){ Value = cam_id },
                    };

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.tb_iocar_dev GetModel(int id)
        {

            // Reads the device with the given id and maps it through RowToModel; returns null when
            // no row matches.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select id, deleteDate, addtime, park_id, cam_name, cam_id, cam_ip, version, remark, produceType, deleted  ");
            strSql.Append("  from " + ThisDBName + "tb_iocar_dev ");
            strSql.Append(" where id=@id");
            SqlParameter[] parameters = {
					new SqlParameter("@id", SqlDbType.Int,4)			};
            parameters[0].Value = id;

            Model.ElveDor.tb_iocar_dev model = new Model.ElveDor.tb_iocar_dev();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return RowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.ElveDor.tb_iocar_dev RowToModel(DataRow dr)
        {
            // A DBNull column turns into an empty string, so id, addtime and produceType keep
            // their defaults when null, while text columns become empty strings.
            Model.ElveDor.tb_iocar_dev model = new Model.ElveDor.tb_iocar_dev();
            if (dr["id"].ToString() != "")
            {
                model.id = int.Parse(dr["id"].ToString());
            }
            if (dr["addtime"].ToString() != "")
            {
                model.addtime = DateTime.Parse(dr["addtime"].ToString());
            }
            model.park_id = dr["park_id"].ToString();
            model.cam_name = dr["cam_name"].ToString();
            model.cam_id = dr["cam_id"].ToString();
            model.cam_ip = dr["cam_ip"].ToString();
            model.version = dr["version"].ToString();
            model.remark = dr["remark"].ToString();
            if (dr["produceType"].ToString() != "")
            {
                model.produceType = int.Parse(dr["produceType"].ToString());
            }
            if (dr["deleted"].ToString() != "")
            {
                // deleted is true for 1 or for true in any letter case (for example True from a
                // bit column); any other non-empty text gives false.
                if ((dr["deleted"].ToString() == "1") || (dr["deleted"].ToString().ToLower() == "true"))
                {
                    model.deleted = true;
                }
                else
                {
                    model.deleted = false;
                }
            }
            return model;
        }
    }
}
