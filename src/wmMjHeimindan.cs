/*
 * Checks for and updates rows of wmMjHeimindan by Shenfenzheng, qualifying the table name with the
 * database held by the LTPCache passed to the constructor. Update also takes its inout value from
 * that same object, so the LTPCache must be ready before either method runs, and a null one fails
 * on first use.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using Model;//Please add references
namespace DAL
{
    public  class wmMjHeimindan
    {
        /// <summary>
        /// The reference is read on every call, so changes to its DBName or inout made after
        /// construction affect later queries.
        /// </summary>
        LTPCache mac = null;
        public wmMjHeimindan(LTPCache _mac)
        {
            mac = _mac;
        }

        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(string Shenfenzheng)
        {
            StringBuilder strSql = new StringBuilder();
            // An empty DBName leaves the table unqualified; a DBName of X gives select count(1)
            // from [X].dbo.wmMjHeimindan.
            strSql.AppendFormat("select count(1) from {0}wmMjHeimindan", mac.DBName == "" ? "" : "[" + mac.DBName + "].dbo.");
            strSql.Append(" where Shenfenzheng = @Shenfenzheng ");
            SqlParameter[] parameters = {
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36)			};
            parameters[0].Value = Shenfenzheng;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(string Shenfenzheng, DateTime dtChecktime)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("update {0}wmMjHeimindan set ", mac.DBName == "" ? "" : "[" + mac.DBName + "].dbo.");
            strSql.Append(" LastTime = @LastTime , ");
            strSql.Append(" inout = @inout  ");
            strSql.Append(" where Shenfenzheng=@Shenfenzheng ");
            SqlParameter[] parameters = {
                    new SqlParameter("@inout", SqlDbType.Int,4){Value = mac.inout},
					new SqlParameter("@LastTime", SqlDbType.DateTime){Value = dtChecktime},
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = Shenfenzheng}};


            // Writes the caller's check time and mac.inout to every row with this Shenfenzheng;
            // false means none matched.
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
