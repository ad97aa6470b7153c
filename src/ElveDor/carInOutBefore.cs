/*
 * Reads and writes rows of the t_carInOutBefore table through DbHelperSQL, where each row pairs an
 * entry event (inID, lane, time) with an exit event (outID, lane, time) for one plate at one
 * parkingId, along with fee-query, payment and gate-control URLs, JSON and fee amounts. The
 * constructor turns an optional database name into a prefix that every query puts in front of the
 * table name, so one instance always works against one database. Add inserts a row and returns its
 * new identity, Update rewrites a row by its ID, and UpdateImage sets either the entry or the exit
 * image URLs. GetModel and GetLastModel each map a single result row onto a t_carInOutBefore model
 * and return null when nothing matches.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using LTP.Common;
using Model.ElveDor;
namespace DAL.ElveDor
{
    /// <summary>
    /// 数据访问类:t_carInOutBefore
    /// </summary>
    public class carInOutBefore
    {
        /// <summary>
        /// Prefix put before "t_carInOutBefore" in every statement; when it stays empty, the table
        /// name is unqualified and resolves in the connection's current database.
        /// </summary>
        private string ThisDBName = "";
        public carInOutBefore(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // For "Park1" the prefix becomes "[Park1].dbo.", giving
                // "[Park1].dbo.t_carInOutBefore"; for "a]b" it becomes "[a]]b].dbo.", because
                // doubling the closing bracket keeps the name inside one bracketed identifier.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName.Replace("]", "]]"));
            }
        }
        #region  BasicMethod
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool ExistsInID(Int64 inID)
        {
            // Counts rows whose inID equals the given value and returns whatever
            // DbHelperSQL.Exists reports for that count query; the Int64 is sent as a Decimal
            // parameter.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + ThisDBName + "t_carInOutBefore");
            strSql.Append(" where inID=@inID");
            SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal)			};
            parameters[0].Value = inID;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool ExistsOutID(Int64 outID)
        {
            // Same check as ExistsInID, but on the outID column.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from " + ThisDBName + "t_carInOutBefore");
            strSql.Append(" where outID=@outID");
            SqlParameter[] parameters = {
					new SqlParameter("@outID", SqlDbType.Decimal)			};
            parameters[0].Value = outID;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(t_carInOutBefore model)
        {
            // Inserts every column except ID, which the database generates; addtime1 and addtime2
            // are written only here, and Update can later change addtime2 only.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into " + ThisDBName + "t_carInOutBefore(");
            strSql.Append("inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id,addtime1,addtime2)");
            strSql.Append(" values (");
            strSql.Append("@inID,@inLaneId,@inTime,@outID,@outLaneId,@outTime,@parkingId,@plateNumber,@token,@queryFeeUrl,@paySuccessUrl,@gateControlUrl,@queryFeeJson,@paySuccessJson,@gateControlJson,@totalFee,@payFee,@payTime,@order_id,@outer_order_id,@addtime1,@addtime2)");
            // Appending this to the same batch makes the statement return the identity value just
            // generated in the session as a single scalar.
            strSql.Append(";select @@IDENTITY");
            // The position of each parameter in this array is the index used by the assignments
            // below, so adding or reordering a column means changing both lists together.
            SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal),
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@inTime", SqlDbType.DateTime),
					new SqlParameter("@outID", SqlDbType.Decimal),
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@outTime", SqlDbType.DateTime),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50),
					new SqlParameter("@token", SqlDbType.VarChar,50),
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200),
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200),
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200),
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000),
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000),
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000),
					new SqlParameter("@totalFee", SqlDbType.Decimal,5),
					new SqlParameter("@payFee", SqlDbType.Decimal,5),
					new SqlParameter("@payTime", SqlDbType.DateTime),
                    new SqlParameter("@order_id", SqlDbType.VarChar,50),
                    new SqlParameter("@outer_order_id", SqlDbType.VarChar,50),
                    new SqlParameter("@addtime1",SqlDbType.DateTime),
                    new SqlParameter("@addtime2",SqlDbType.DateTime)};
            parameters[0].Value = model.inID;
            parameters[1].Value = model.inLaneId;
            parameters[2].Value = model.inTime;
            parameters[3].Value = model.outID;
            parameters[4].Value = model.outLaneId;
            parameters[5].Value = model.outTime;
            parameters[6].Value = model.parkingId;
            parameters[7].Value = model.plateNumber;
            parameters[8].Value = model.token;
            parameters[9].Value = model.queryFeeUrl;
            parameters[10].Value = model.paySuccessUrl;
            parameters[11].Value = model.gateControlUrl;
            parameters[12].Value = model.queryFeeJson;
            parameters[13].Value = model.paySuccessJson;
            parameters[14].Value = model.gateControlJson;
            parameters[15].Value = model.totalFee;
            parameters[16].Value = model.payFee;
            parameters[17].Value = model.payTime;
            parameters[18].Value = model.order_id;
            parameters[19].Value = model.outer_order_id;
            parameters[20].Value = model.addtime1;
            parameters[21].Value = model.addtime2;

            // A null scalar gives 0; otherwise the identity value (a numeric) is converted to int,
            // so a caller can treat 0 as "no ID returned".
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
        /// 更新一条数据
        /// </summary>
        public bool Update(t_carInOutBefore model)
        {
            // Overwrites the entry, exit, URL and JSON columns and addtime2 for the row with the
            // given ID; totalFee, payFee, payTime, order_id, outer_order_id and addtime1 are not
            // touched.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + ThisDBName + "t_carInOutBefore set ");
            strSql.Append("inID=@inID,");
            strSql.Append("inLaneId=@inLaneId,");
            strSql.Append("inTime=@inTime,");
            strSql.Append("outID=@outID,");
            strSql.Append("outLaneId=@outLaneId,");
            strSql.Append("outTime=@outTime,");
            strSql.Append("parkingId=@parkingId,");
            strSql.Append("plateNumber=@plateNumber,");
            strSql.Append("token=@token,");
            strSql.Append("queryFeeUrl=@queryFeeUrl,");
            strSql.Append("paySuccessUrl=@paySuccessUrl,");
            strSql.Append("gateControlUrl=@gateControlUrl,");
            strSql.Append("queryFeeJson=@queryFeeJson,");
            strSql.Append("paySuccessJson=@paySuccessJson,");
            strSql.Append("gateControlJson=@gateControlJson,");
            strSql.Append("addtime2=@addtime2");
            strSql.Append(" where ID=@ID");
            // @ID sits at index 15, before @addtime2 at index 16; SqlClient binds by parameter
            // name, so only the indices below have to match this array, not the order in the SQL
            // text.
            SqlParameter[] parameters = {
					new SqlParameter("@inID", SqlDbType.Decimal),
					new SqlParameter("@inLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@inTime", SqlDbType.DateTime),
					new SqlParameter("@outID", SqlDbType.Decimal),
					new SqlParameter("@outLaneId", SqlDbType.VarChar,50),
					new SqlParameter("@outTime", SqlDbType.DateTime),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50),
					new SqlParameter("@token", SqlDbType.VarChar,50),
					new SqlParameter("@queryFeeUrl", SqlDbType.VarChar,200),
					new SqlParameter("@paySuccessUrl", SqlDbType.VarChar,200),
					new SqlParameter("@gateControlUrl", SqlDbType.VarChar,200),
					new SqlParameter("@queryFeeJson", SqlDbType.VarChar,2000),
					new SqlParameter("@paySuccessJson", SqlDbType.VarChar,2000),
					new SqlParameter("@gateControlJson", SqlDbType.VarChar,2000),
					new SqlParameter("@ID", SqlDbType.Int,4),
                    new SqlParameter("@addtime2",SqlDbType.DateTime)};
            parameters[0].Value = model.inID;
            parameters[1].Value = model.inLaneId;
            parameters[2].Value = model.inTime;
            parameters[3].Value = model.outID;
            parameters[4].Value = model.outLaneId;
            parameters[5].Value = model.outTime;
            parameters[6].Value = model.parkingId;
            parameters[7].Value = model.plateNumber;
            parameters[8].Value = model.token;
            parameters[9].Value = model.queryFeeUrl;
            parameters[10].Value = model.paySuccessUrl;
            parameters[11].Value = model.gateControlUrl;
            parameters[12].Value = model.queryFeeJson;
            parameters[13].Value = model.paySuccessJson;
            parameters[14].Value = model.gateControlJson;
            parameters[15].Value = model.ID;
            parameters[16].Value = model.addtime2;

            // Returns false when no row has that ID, because zero rows are affected.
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
        /// 更新图片
        /// </summary>
        public bool UpdateImage(get_carInOutBeforePic model)
        {
            // Direction 0 writes the entry image columns and matches model.id against inID; any
            // other value, such as 1 or -1, writes the exit columns and matches model.id against
            // outID. Both branches also require parkingId to match, and model.id is compared with
            // inID or outID, never with the ID key.
            string strSql = "";
            int rows = 0;
            if (model.direction == 0)
            {
                strSql = " UPDATE " + ThisDBName + "t_carInOutBefore SET inImgUrl=@ImgUrl,inPlateImgUrl=@PlateImgUrl WHERE parkingId=@parkingId AND inID=@ID";
                SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Decimal),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,200),
					new SqlParameter("@PlateImgUrl", SqlDbType.VarChar,200)
                };
                parameters[0].Value = model.id;
                parameters[1].Value = model.parkingId;
                parameters[2].Value = model.imgUrl;
                parameters[3].Value = model.plateImgUrl;

                rows = DbHelperSQL.ExecuteSql(strSql, parameters);
            }
            else
            {
                strSql = " UPDATE " + ThisDBName + "t_carInOutBefore SET outImgUrl=@ImgUrl,outPlateImgUrl=@PlateImgUrl WHERE parkingId=@parkingId AND outID=@ID";
                SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Decimal),
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,200),
					new SqlParameter("@PlateImgUrl", SqlDbType.VarChar,200)
                };
                parameters[0].Value = model.id;
                parameters[1].Value = model.parkingId;
                parameters[2].Value = model.imgUrl;
                parameters[3].Value = model.plateImgUrl;

                rows = DbHelperSQL.ExecuteSql(strSql, parameters);
            }

            // True when at least one row changed; if several rows share the same parkingId and
            // inID (or outID), all of them get the same URLs.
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
        public t_carInOutBefore GetModel(int ID)
        {

            // Looks up the row by its ID key. addtime1, addtime2 and the image URL columns are not
            // selected, so those members keep whatever value a new t_carInOutBefore holds.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  top 1 ID,inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id from " + ThisDBName + "t_carInOutBefore ");
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            // The model is created before the query but is only returned when a row comes back;
            // otherwise the method returns null.
            t_carInOutBefore model = new t_carInOutBefore();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // A NULL column reads as DBNull, whose ToString() is "", so numeric and date
                // members skip parsing and keep their default, while string members such as
                // inLaneId receive "".
                if (ds.Tables[0].Rows[0]["ID"].ToString() != "")
                {
                    model.ID = int.Parse(ds.Tables[0].Rows[0]["ID"].ToString());
                }
                if (ds.Tables[0].Rows[0]["inID"].ToString() != "")
                {
                    model.inID = Int64.Parse(ds.Tables[0].Rows[0]["inID"].ToString());
                }
                model.inLaneId = ds.Tables[0].Rows[0]["inLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["inTime"].ToString() != "")
                {
                    // Dates are parsed from their string form under the current culture, so
                    // reading and parsing happen under the same culture settings.
                    model.inTime = DateTime.Parse(ds.Tables[0].Rows[0]["inTime"].ToString());
                }
                if (ds.Tables[0].Rows[0]["outID"].ToString() != "")
                {
                    model.outID = Int64.Parse(ds.Tables[0].Rows[0]["outID"].ToString());
                }
                model.outLaneId = ds.Tables[0].Rows[0]["outLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["outTime"].ToString() != "")
                {
                    model.outTime = DateTime.Parse(ds.Tables[0].Rows[0]["outTime"].ToString());
                }
                model.parkingId = ds.Tables[0].Rows[0]["parkingId"].ToString();
                model.plateNumber = ds.Tables[0].Rows[0]["plateNumber"].ToString();
                model.token = ds.Tables[0].Rows[0]["token"].ToString();
                model.queryFeeUrl = ds.Tables[0].Rows[0]["queryFeeUrl"].ToString();
                model.paySuccessUrl = ds.Tables[0].Rows[0]["paySuccessUrl"].ToString();
                model.gateControlUrl = ds.Tables[0].Rows[0]["gateControlUrl"].ToString();
                model.queryFeeJson = ds.Tables[0].Rows[0]["queryFeeJson"].ToString();
                model.paySuccessJson = ds.Tables[0].Rows[0]["paySuccessJson"].ToString();
                model.gateControlJson = ds.Tables[0].Rows[0]["gateControlJson"].ToString();
                if (ds.Tables[0].Rows[0]["totalFee"].ToString() != "")
                {
                    // The fee columns are parsed from text into decimal; an empty (NULL) fee
                    // leaves the model's default amount.
                    model.totalFee = decimal.Parse(ds.Tables[0].Rows[0]["totalFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payFee"].ToString() != "")
                {
                    model.payFee = decimal.Parse(ds.Tables[0].Rows[0]["payFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payTime"].ToString() != "")
                {
                    model.payTime = DateTime.Parse(ds.Tables[0].Rows[0]["payTime"].ToString());
                }
                model.order_id = ds.Tables[0].Rows[0]["order_id"].ToString();
                model.outer_order_id = ds.Tables[0].Rows[0]["outer_order_id"].ToString();
                // Only the first row of the first table is read; because the query uses top 1, any
                // other rows with the same ID would be ignored anyway.
                return model;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public t_carInOutBefore GetLastModel(string parkingId, string plateNumber)
        {

            // Finds the latest open entry for a plate at a parking site: same parkingId and
            // plateNumber, inID greater than 0, and outID either NULL or 0, newest inTime first.
            // For example, open rows with inTime 08:00 and 09:30 return the 09:30 row, and a row
            // with outID 5 is never returned.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(@"select  top 1 ID,inID,inLaneId,inTime,outID,outLaneId,outTime,parkingId,plateNumber,token,queryFeeUrl,
            paySuccessUrl,gateControlUrl,queryFeeJson,paySuccessJson,gateControlJson,totalFee,payFee,payTime,order_id,outer_order_id FROM {0}t_carInOutBefore
            WHERE parkingId=@parkingId AND plateNumber=@plateNumber and inID>0 and isnull(outID,0)=0
            ORDER BY inTime desc ", ThisDBName);
            // Both values are matched by exact equality, so a plate that differs in any character
            // from the stored plateNumber finds no row.
            SqlParameter[] parameters = {
					new SqlParameter("@parkingId", SqlDbType.VarChar,50),
					new SqlParameter("@plateNumber", SqlDbType.VarChar,50)		};
            parameters[0].Value = parkingId;
            parameters[1].Value = plateNumber;

            t_carInOutBefore model = new t_carInOutBefore();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // No open entry for that plate at that site gives null, which lets callers tell that
            // no entry is waiting for an exit.
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (ds.Tables[0].Rows[0]["ID"].ToString() != "")
                {
                    model.ID = int.Parse(ds.Tables[0].Rows[0]["ID"].ToString());
                }
                if (ds.Tables[0].Rows[0]["inID"].ToString() != "")
                {
                    model.inID = Int64.Parse(ds.Tables[0].Rows[0]["inID"].ToString());
                }
                model.inLaneId = ds.Tables[0].Rows[0]["inLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["inTime"].ToString() != "")
                {
                    model.inTime = DateTime.Parse(ds.Tables[0].Rows[0]["inTime"].ToString());
                }
                // Because of the filter, outID here is always NULL or 0, so model.outID ends up at
                // its default or at 0, and the exit lane and time are normally empty.
                if (ds.Tables[0].Rows[0]["outID"].ToString() != "")
                {
                    model.outID = Int64.Parse(ds.Tables[0].Rows[0]["outID"].ToString());
                }
                model.outLaneId = ds.Tables[0].Rows[0]["outLaneId"].ToString();
                if (ds.Tables[0].Rows[0]["outTime"].ToString() != "")
                {
                    model.outTime = DateTime.Parse(ds.Tables[0].Rows[0]["outTime"].ToString());
                }
                model.parkingId = ds.Tables[0].Rows[0]["parkingId"].ToString();
                model.plateNumber = ds.Tables[0].Rows[0]["plateNumber"].ToString();
                model.token = ds.Tables[0].Rows[0]["token"].ToString();
                model.queryFeeUrl = ds.Tables[0].Rows[0]["queryFeeUrl"].ToString();
                model.paySuccessUrl = ds.Tables[0].Rows[0]["paySuccessUrl"].ToString();
                model.gateControlUrl = ds.Tables[0].Rows[0]["gateControlUrl"].ToString();
                model.queryFeeJson = ds.Tables[0].Rows[0]["queryFeeJson"].ToString();
                model.paySuccessJson = ds.Tables[0].Rows[0]["paySuccessJson"].ToString();
                model.gateControlJson = ds.Tables[0].Rows[0]["gateControlJson"].ToString();
                // The fees and payTime are filled in when the row already holds them, so a caller
                // can see whether an amount or payment was recorded before the exit.
                if (ds.Tables[0].Rows[0]["totalFee"].ToString() != "")
                {
                    model.totalFee = decimal.Parse(ds.Tables[0].Rows[0]["totalFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payFee"].ToString() != "")
                {
                    model.payFee = decimal.Parse(ds.Tables[0].Rows[0]["payFee"].ToString());
                }
                if (ds.Tables[0].Rows[0]["payTime"].ToString() != "")
                {
                    model.payTime = DateTime.Parse(ds.Tables[0].Rows[0]["payTime"].ToString());
                }
                model.order_id = ds.Tables[0].Rows[0]["order_id"].ToString();
                model.outer_order_id = ds.Tables[0].Rows[0]["outer_order_id"].ToString();
                // The model returned here carries the row's ID, which is the key Update needs to
                // write the exit data back to this same row.
                return model;

            }
            else
            {
                return null;
            }

        }
        #endregion  BasicMethod
    }
}
