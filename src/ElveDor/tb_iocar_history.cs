/*
 * Writes vehicle pass records into tb_iocar_history, qualified by an optional database-name
 * prefix, and skips any record whose WebSerId is already stored.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
namespace DAL.ElveDor
{
	/// <summary>
	/// 数据访问类:tb_iocar_history
	/// </summary>
	public class tb_iocar_history
	{
        /// <summary>
        /// Public, so it can be changed after construction; its value is placed before the table
        /// name in both statements of the insert batch.
        /// </summary>
        public string ThisDBName = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_ThisDBName">数据库名称</param>
        public tb_iocar_history(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // A name like Lot]A becomes [Lot]]A].dbo.; a null or empty name leaves tables
            // unqualified.
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName.Replace("]", "]]"));
            }
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int AddByWebSerId(Model.ElveDor.tb_iocar_history model)
        {
            // A record without a DataID gets a new GUID string before the insert.
            if (string.IsNullOrEmpty(model.DataID))
            {
                model.DataID = Guid.NewGuid().ToString();
            }

            StringBuilder strSql = new StringBuilder();
            // select 8 only tests whether a row exists; the constant itself is never read.
            strSql.AppendFormat("if not exists (select 8 from {0}tb_iocar_history where WebSerId=@WebSerId) ", this.ThisDBName);
            strSql.Append("begin ");
            strSql.AppendFormat("insert into {0}tb_iocar_history(", this.ThisDBName);
            strSql.Append("ID,nodeName,nodeflag,nodeaddr,CarPlate,ioTime,ImgName,ImgUrl,DataID,WebSerId,car_color,vehicle_type,is_whitelist,plate_color)");
            strSql.Append(" values (");
            strSql.Append("@ID,@nodeName,@nodeflag,@nodeaddr,@CarPlate,@ioTime,@ImgName,@ImgUrl,@DataID,@WebSerId,@car_color,@vehicle_type,@is_whitelist,@plate_color)");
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
					new SqlParameter("@WebSerId", SqlDbType.VarChar,50),
					new SqlParameter("@car_color", SqlDbType.VarChar,32),
					new SqlParameter("@vehicle_type", SqlDbType.VarChar,32),
					new SqlParameter("@is_whitelist", SqlDbType.Int, 32),
					new SqlParameter("@plate_color", SqlDbType.VarChar, 32)
                    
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
            parameters[9].Value = model.WebSerId;
            parameters[10].Value = model.car_color;
            parameters[11].Value = model.vehicle_type;
            parameters[12].Value = model.is_whitelist;
            parameters[13].Value = model.plate_color;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            return rows;
        }
	}
}
