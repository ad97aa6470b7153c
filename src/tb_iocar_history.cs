/*
 * Inserts rows into tb_iocar_history and later fills in their image fields, with no state kept
 * between calls. The two Add overloads differ in their duplicate key: the plain one skips the
 * insert when a row with the same ID exists, and the one taking dbNameStr checks WebSerId and also
 * writes that column into the prefixed table. Each UpdateImage overload finds its row by the same
 * key that its matching Add checks, so a record created by one Add is later updated by the
 * UpdateImage of the same pair.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL
{
	/// <summary>
	/// 数据访问类:tb_iocar_history
	/// </summary>
	public class tb_iocar_history
	{

		#region  BasicMethod

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_history model)
		{
            // A missing DataID is replaced with a new GUID string on the passed model itself, so
            // the caller can read the generated value after Add returns.
            if (string.IsNullOrEmpty(model.DataID))
            {
                model.DataID = Guid.NewGuid().ToString();
            }
			StringBuilder strSql=new StringBuilder();
			// The existence test and the insert run as one batch, so a repeated ID leaves the
			// stored row as it is while the batch still completes; the caller cannot tell which
			// case happened because the row count is discarded.
			strSql.Append("if not exists (select 8 from tb_iocar_history where ID=@ID) ");
			strSql.Append("begin ");
			strSql.Append("insert into tb_iocar_history(");
			strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID)");
			strSql.Append(" values (");
			strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID)");
			strSql.Append("end ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,32),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@DataID", SqlDbType.VarChar,50)};
			parameters[0].Value = model.ID;
			parameters[1].Value = model.nodeName;
			parameters[2].Value = model.nodeflag;
			parameters[3].Value = model.nodeaddr;
			parameters[4].Value = model.CarPlate;
			parameters[5].Value = model.ioTime;
			parameters[6].Value = model.ImgName;
			parameters[7].Value = model.ImgUrl;
			parameters[8].Value = model.DataID;

			DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
		}
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(Model.tb_iocar_history model)
        {
            // Overwrites every descriptive column, DataID included, with the model's values, so
            // the model must carry all of them and not only the changed ones; the ID=@ID in the
            // SET list assigns the key to itself.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update tb_iocar_history set ");
            strSql.Append("DataID=@DataID,");
            strSql.Append("nodeName=@nodeName,");
            strSql.Append("nodeflag=@nodeflag,");
            strSql.Append("nodeaddr=@nodeaddr,");
            strSql.Append("ImgName=@ImgName,");
            strSql.Append("ImgUrl=@ImgUrl,");
            strSql.Append("ID=@ID");
            // The row is found by ID, as Add and UpdateImage find it; CarPlate and ioTime are bound
            // but not changed.
            strSql.Append(" where ID=@ID ");
            SqlParameter[] parameters = {
					new SqlParameter("@DataID", SqlDbType.VarChar,50),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@ID", SqlDbType.Int,4),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime)};
            parameters[0].Value = model.DataID;
            parameters[1].Value = model.nodeName;
            parameters[2].Value = model.nodeflag;
            parameters[3].Value = model.nodeaddr;
            parameters[4].Value = model.ImgName;
            parameters[5].Value = model.ImgUrl;
            parameters[6].Value = model.ID;
            parameters[7].Value = model.CarPlate;
            parameters[8].Value = model.ioTime;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // True when a row with this ID existed.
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
        public bool UpdateImage(Model.tb_iocar_history model)
        {
            // Touches only ImgName and ImgUrl of the row found by ID and leaves the rest of the
            // record as Add wrote it; the ID=@ID assignment leaves the key unchanged.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update tb_iocar_history set ");
            strSql.Append("ImgName=@ImgName,");
            strSql.Append("ImgUrl=@ImgUrl,");
            strSql.Append("ID=@ID");
            strSql.Append(" where ID=@ID ");
            SqlParameter[] parameters = {
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@ID", SqlDbType.Int,4)};			
            parameters[0].Value = model.ImgName;
            parameters[1].Value = model.ImgUrl;
            parameters[2].Value = model.ID;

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
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_history model, string dbNameStr)
		{
            if (string.IsNullOrEmpty(model.DataID))
            {
                model.DataID = Guid.NewGuid().ToString();
            }
			StringBuilder strSql = new StringBuilder();
			// The duplicate check here uses WebSerId instead of ID, and dbNameStr is prepended
			// verbatim to both table references, e.g. "[Name].dbo." gives
			// [Name].dbo.tb_iocar_history, while an empty prefix uses the current database.
			strSql.Append("if not exists (select 8 from " + dbNameStr + "tb_iocar_history where WebSerId=@WebSerId) ");
			strSql.Append("begin ");
			strSql.Append("insert into " + dbNameStr + "tb_iocar_history(");
            strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID,WebSerId)");
			strSql.Append(" values (");
			strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID,@WebSerId)");
			strSql.Append("end ");
			SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,32),
					new SqlParameter("@nodeName", SqlDbType.VarChar,50),
					new SqlParameter("@nodeflag", SqlDbType.VarChar,50),
					new SqlParameter("@nodeaddr", SqlDbType.VarChar,50),
					new SqlParameter("@CarPlate", SqlDbType.VarChar,50),
					new SqlParameter("@ioTime", SqlDbType.DateTime),
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@DataID", SqlDbType.VarChar,50),
                    new SqlParameter("@WebSerId", SqlDbType.VarChar,50)
            };
			parameters[0].Value = model.ID;
			parameters[1].Value = model.nodeName;
			parameters[2].Value = model.nodeflag;
			parameters[3].Value = model.nodeaddr;
			parameters[4].Value = model.CarPlate;
			parameters[5].Value = model.ioTime;
			parameters[6].Value = model.ImgName;
			parameters[7].Value = model.ImgUrl;
            parameters[8].Value = model.DataID;
            // WebSerId is the one column this overload writes beyond the plain Add, and the
            // prefixed UpdateImage later finds rows by it.
            parameters[9].Value = model.WebSerId;
			
			DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
		}
        /// <summary>
        /// 更新图片
        /// </summary>
        public bool UpdateImage(Model.tb_iocar_history model, string dbNameStr)
        {
            // Finds rows by WebSerId in the prefixed table; a WebSerId that matches no row updates
            // nothing and returns false, and rows inserted only through the prefixed Add hold one
            // row per WebSerId because of its existence check.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update " + dbNameStr + "tb_iocar_history set ");
            strSql.Append("ImgName=@ImgName,");
            strSql.Append("ImgUrl=@ImgUrl");
            strSql.Append(" where WebSerId=@WebSerId ");
            SqlParameter[] parameters = {
					new SqlParameter("@ImgName", SqlDbType.VarChar,500),
					new SqlParameter("@ImgUrl", SqlDbType.VarChar,500),
					new SqlParameter("@WebSerId", SqlDbType.VarChar,500)};
            parameters[0].Value = model.ImgName;
            parameters[1].Value = model.ImgUrl;
            parameters[2].Value = model.WebSerId;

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
		#endregion  BasicMethod
	}
}
