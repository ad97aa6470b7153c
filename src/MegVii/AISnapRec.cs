/*
 * Inserts one row into the AISnapRec table and returns its new ID. The constructor turns a
 * non-empty database name into a "[name].dbo." prefix on the table. Add binds twelve model fields
 * by array index, including addtime supplied by the caller, then runs the insert together with
 * select @@IDENTITY through DbHelperSQL.GetSingle. It returns the converted ID, or 0 when that
 * call returns null.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using LTP.Common;
using DBUtility;
namespace DAL.MegVii
{
	/// <summary>
	/// 数据访问类:AISnapRec
	/// </summary>
	public class AISnapRec
	{
        string ThisDBName = "";
        public AISnapRec(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // For example, "Main" gives "[Main].dbo.", making the target "[Main].dbo.AISnapRec"; a
            // null or empty name leaves it unqualified.
            if (!string.IsNullOrEmpty(ThisDBName)) { ThisDBName = string.Format("[{0}].dbo.", ThisDBName); }

        }
		#region  BasicMethod
		

		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int Add(Model.MegVii.AISnapRec model)
		{
			StringBuilder strSql=new StringBuilder();
            strSql.AppendFormat("insert into {0}AISnapRec(", ThisDBName);
			strSql.Append("temperature,photoname,photopath,SourceTable,EmpId,Name,CheckTime,ValidStatus,Shenfenzheng,MachineID,AreaID,addtime");
			strSql.Append(") values (");
			strSql.Append("@temperature,@photoname,@photopath,@SourceTable,@EmpId,@Name,@CheckTime,@ValidStatus,@Shenfenzheng,@MachineID,@AreaID,@addtime");
			strSql.Append(") ");
			strSql.Append(";select @@IDENTITY");
			SqlParameter[] parameters = {
					new SqlParameter("@temperature", SqlDbType.Decimal,5),
					new SqlParameter("@photoname", SqlDbType.VarChar,250),
					new SqlParameter("@photopath", SqlDbType.VarChar,300),
					new SqlParameter("@SourceTable", SqlDbType.VarChar,50),
					new SqlParameter("@EmpId", SqlDbType.Int,4),
					new SqlParameter("@Name", SqlDbType.VarChar,50),
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@ValidStatus", SqlDbType.Int,4),
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,18),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@AreaID", SqlDbType.Int,4),
					new SqlParameter("@addtime", SqlDbType.DateTime)};
			// Indices 0 to 11 follow the parameter array above, so reordering that array requires
			// the same change here.
			parameters[0].Value = model.temperature;
			parameters[1].Value = model.photoname;
			parameters[2].Value = model.photopath;
			parameters[3].Value = model.SourceTable;
			parameters[4].Value = model.EmpId;
			parameters[5].Value = model.Name;
			parameters[6].Value = model.CheckTime;
			parameters[7].Value = model.ValidStatus;
			parameters[8].Value = model.Shenfenzheng;
			parameters[9].Value = model.MachineID;
			parameters[10].Value = model.AreaID;
			parameters[11].Value = model.addtime;

			object obj = DbHelperSQL.GetSingle(strSql.ToString(),parameters);
			// A null from GetSingle becomes 0; any other value goes through Convert.ToInt32.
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
