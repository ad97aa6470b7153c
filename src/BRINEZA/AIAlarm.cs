/*
 * Inserts one alarm record into the AIAlarm table named by a caller-supplied prefix, unless a row
 * with the same DataID already exists, and returns the new identity or 0.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL.BRINEZA
{
	/// <summary>
	/// 数据访问类:AIAlarm
	/// </summary>
	public class AIAlarm
	{
		#region  Method

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int Add(Model.BRINEZA.AIAlarm model,string dbNameStr)
		{
			StringBuilder strSql=new StringBuilder();
			// dbNameStr is pasted directly in front of the table name, so it must be empty or end
			// with a separator, e.g. "Site.dbo." gives "Site.dbo.AIAlarm".
			strSql.Append("if not exists (select 8 from "+dbNameStr+"AIAlarm where DataID=@DataID) ");
			strSql.Append("begin ");
			strSql.Append("insert into "+dbNameStr+"AIAlarm(");
			strSql.Append("DataID,MachineID,DeptID,CheckTime,AlarmType,AlarmPicture1,AlarmPicture2) ");
			strSql.Append(" values ( ");
			strSql.Append("@DataID,@MachineID,@DeptID,@CheckTime,@AlarmType,@AlarmPicture1,@AlarmPicture2) ");
			// The identity is selected only inside the begin-end block; when DataID is already
			// present the batch selects nothing and the method yields 0.
			strSql.Append(";select @@IDENTITY; ");
			strSql.Append("end ");
			SqlParameter[] parameters = {
					new SqlParameter("@DataID", SqlDbType.VarChar,50),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@DeptID", SqlDbType.Int,4),
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@AlarmType", SqlDbType.VarChar,100),
					new SqlParameter("@AlarmPicture1", SqlDbType.VarChar,200),
					new SqlParameter("@AlarmPicture2", SqlDbType.VarChar,200)};
			parameters[0].Value = model.DataID;
			parameters[1].Value = model.MachineID;
			parameters[2].Value = model.DeptID;
			parameters[3].Value = model.CheckTime;
			parameters[4].Value = model.AlarmType;
			parameters[5].Value = model.AlarmPicture1;
			parameters[6].Value = model.AlarmPicture2;

			object obj = DbHelperSQL.GetSingle(strSql.ToString(),parameters);
			if (obj == null)
			{
				return 0;
			}
			else
			{
				return Convert.ToInt32(obj);
			}
		}
		#endregion  Method
	}
}
