/*
 * Writes one row into a SysLog table and returns its identity value. Add builds the INSERT text,
 * optionally qualified by a database name, and binds the nine model fields as typed parameters. It
 * runs the batch through DbHelperSQL.GetSingle, whose scalar result is the new identity.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace DAL
{
    /// <summary>
    /// AccessLog数据访问类
    /// </summary>
    public partial class AccessLog
    {
        public AccessLog()
        { }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.AccessLog model, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            // An empty dbName targets SysLog in the connection's current database. Any other
            // value, e.g. "LogDb", yields "INSERT INTO [LogDb].dbo.SysLog(" and writes to that
            // database instead.
            if (dbName == "")
                strSql.Append("INSERT INTO SysLog(");
            else
                strSql.AppendFormat("INSERT INTO [{0}].dbo.SysLog(", dbName);

            strSql.Append("Category,UserID,UserName,ClientIP,ClientName,Level,LogDate,Message,LogType");
            strSql.Append(") VALUES (");
            strSql.Append("@Category,@UserID,@UserName,@ClientIP,@ClientName,@Level,@LogDate,@Message,@LogType");
            strSql.Append(") ");
            // The trailing SELECT makes the batch return the identity value generated by the
            // insert, which GetSingle reads as the scalar.
            strSql.Append(";SELECT @@IDENTITY");
            SqlParameter[] parameters = {
					new SqlParameter("@Category", SqlDbType.VarChar,20),
					new SqlParameter("@UserID",SqlDbType.Int,4),
					new SqlParameter("@UserName", SqlDbType.VarChar,20),
					new SqlParameter("@ClientIP", SqlDbType.VarChar,20),
					new SqlParameter("@ClientName", SqlDbType.VarChar,40),
					new SqlParameter("@Level", SqlDbType.VarChar,20),
					new SqlParameter("@LogDate", SqlDbType.DateTime),
					new SqlParameter("@Message", SqlDbType.NVarChar,-1),
					new SqlParameter("@LogType",SqlDbType.VarChar,100)};
            // Values are assigned by array position, so this order must match the parameter array
            // above.
            parameters[0].Value = model.Category;
            parameters[1].Value = model.UserID;
            parameters[2].Value = model.UserName;
            parameters[3].Value = model.ClientIP;
            parameters[4].Value = model.ClientName;
            parameters[5].Value = model.Level;
            parameters[6].Value = model.LogDate;
            parameters[7].Value = model.Message;
            parameters[8].Value = model.LogType;

            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // A null scalar is reported as 0; otherwise the numeric identity is converted to int.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
    }
}
