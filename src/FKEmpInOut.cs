/*
 * Inserts one employee check record into FKEmpInOut and returns the new row's identity. The
 * database comes from the LTPCache given to the constructor. Add reads that cache on every call,
 * so a later change to its DBName affects later inserts.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL
{
    /// <summary>
    /// 数据访问类:FK员工记录表
    /// </summary>
    public class FKEmpInOut
    {
        /// <summary>
        /// Source of DBName; Add dereferences it, so the constructor must receive a non-null cache.
        /// </summary>
        Model.LTPCache mac = null;
        public FKEmpInOut(Model.LTPCache _mac)
        {
            mac = _mac;
        }
        #region  BasicMethod

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.FKEmpInOut model)
        {
            StringBuilder strSql = new StringBuilder();
            // A non-empty DBName is bracketed with any "]" doubled and followed by ".dbo.", e.g.
            // "Att" gives "[Att].dbo.FKEmpInOut"; an empty name leaves the table in the
            // connection's current database.
            strSql.Append("insert into "+(mac.DBName==""?"":"["+mac.DBName.Replace("]", "]]")+"].dbo.")+"FKEmpInOut(");
            strSql.Append("Checktime,Photopath,Photoname,EveryDay,MachineID,inout,EmpID,Kaoqinhao,addtime,temperature,JKM)");
            strSql.Append(" values (");
            strSql.Append("@Checktime,@Photopath,@Photoname,@EveryDay,@MachineID,@inout,@EmpID,@Kaoqinhao,@addtime,@temperature,@JKM)");
            // @@IDENTITY is read in the same batch, straight after the insert.
            strSql.Append(";select @@IDENTITY; ");
            SqlParameter[] parameters = {
					new SqlParameter("@Checktime", SqlDbType.DateTime),
					new SqlParameter("@Photopath", SqlDbType.VarChar,300),
					new SqlParameter("@Photoname", SqlDbType.VarChar,250),
					new SqlParameter("@EveryDay", SqlDbType.Int,4),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@inout", SqlDbType.Int,4),
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@Kaoqinhao", SqlDbType.VarChar,50),
					new SqlParameter("@addtime", SqlDbType.DateTime),
                    new SqlParameter("@temperature",SqlDbType.Decimal,5),
                    new SqlParameter("@JKM",SqlDbType.Int,4)};
            // Values are assigned by position, so this order must match the parameter array above.
            parameters[0].Value = model.Checktime;
            parameters[1].Value = model.Photopath;
            parameters[2].Value = model.Photoname;
            parameters[3].Value = model.EveryDay;
            parameters[4].Value = model.MachineID;
            parameters[5].Value = model.inout;
            parameters[6].Value = model.EmpID;
            parameters[7].Value = model.Kaoqinhao;
            parameters[8].Value = model.addtime;
            parameters[9].Value = model.temperature;
            parameters[10].Value = model.JKM;

            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // A null result from the helper yields 0; otherwise the identity value is converted to
            // int.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        #endregion  BasicMethod
    }
}
