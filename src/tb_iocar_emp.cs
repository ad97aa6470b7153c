/*
 * Reads and writes rows of tb_iocar_emp keyed by EmpID through the static DbHelperSQL helper; each
 * method builds one SQL statement and binds its values as SqlParameters. GetModel fetches one row
 * and hands it to RowToModel, which turns database NULLs into model defaults. GetXFData joins
 * these rows to EmpInfo to list plates whose entries are still current and were updated since a
 * given point. The two UpdateStatus overloads set Flag, one in bulk over current entries and one
 * per EmpID; the per-EmpID overload also stamps XFTime with the server time. No state is kept
 * between calls.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL
{
	/// <summary>
	/// 车辆临时授权表
	/// </summary>
	public class tb_iocar_emp
	{
		#region  BasicMethod 基本方法

		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public bool Exists(int EmpID)
		{
			// Counts the rows with the given EmpID; the boolean returned is whatever
			// DbHelperSQL.Exists reports for that count query.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(1) from tb_iocar_emp");
			strSql.Append(" where ");
			strSql.Append(" EmpID = @EmpID   ");
			SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
			parameters[0].Value = EmpID;

			return DbHelperSQL.Exists(strSql.ToString(),parameters);
		}


		/// <summary>
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_emp model)
		{
			// Writes all eight columns, EmpID included, exactly as the model holds them; nothing
			// is generated here, and within this class XFTime is written only by this method, its
			// prefixed twin and UpdateStatus(int, int).
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into tb_iocar_emp(");
			strSql.Append("EmpID,ParkTypeIDS,ParkTypeNames,EndDate,Remark,UpdateTime,Flag,XFTime");
			strSql.Append(") values (");
			strSql.Append("@EmpID,@ParkTypeIDS,@ParkTypeNames,@EndDate,@Remark,@UpdateTime,@Flag,@XFTime");
			strSql.Append(") ");
			SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@XFTime", SqlDbType.DateTime)};
			parameters[0].Value = model.EmpID;
			parameters[1].Value = model.ParkTypeIDS;
			parameters[2].Value = model.ParkTypeNames;
			parameters[3].Value = model.EndDate;
			parameters[4].Value = model.Remark;
			parameters[5].Value = model.UpdateTime;
			parameters[6].Value = model.Flag;
			parameters[7].Value = model.XFTime;

			// The affected-row count is discarded, so the caller gets no row count back from an
			// insert.
			DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
		}
		/// <summary>
		/// 增加一条数据
		/// </summary>
		public void Add(Model.tb_iocar_emp model, string dbNameStr)
		{
			StringBuilder strSql=new StringBuilder();
			// dbNameStr is concatenated directly in front of the table name, so it must end with
			// its own separator: an empty string targets tb_iocar_emp in the connection's current
			// database, while a prefix of the form wmMjHeimindan builds, [Name].dbo., gives
			// [Name].dbo.tb_iocar_emp.
			strSql.Append("insert into "+ dbNameStr + "tb_iocar_emp(");
			strSql.Append("EmpID,ParkTypeIDS,ParkTypeNames,EndDate,Remark,UpdateTime,Flag,XFTime");
			strSql.Append(") values (");
			strSql.Append("@EmpID,@ParkTypeIDS,@ParkTypeNames,@EndDate,@Remark,@UpdateTime,@Flag,@XFTime");
			strSql.Append(") ");
			SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@XFTime", SqlDbType.DateTime)};
			parameters[0].Value = model.EmpID;
			parameters[1].Value = model.ParkTypeIDS;
			parameters[2].Value = model.ParkTypeNames;
			parameters[3].Value = model.EndDate;
			parameters[4].Value = model.Remark;
			parameters[5].Value = model.UpdateTime;
			parameters[6].Value = model.Flag;
			parameters[7].Value = model.XFTime;

			DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
		}
		/// <summary>
		/// 更新一条数据
		/// </summary>
		public bool Update(Model.tb_iocar_emp model)
		{
			// EmpID is only the WHERE key and is never changed, and XFTime is not in the SET list,
			// so a value stamped by UpdateStatus(int, int) survives an edit made here.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update tb_iocar_emp set ");
			strSql.Append(" ParkTypeIDS = @ParkTypeIDS , ");
			strSql.Append(" ParkTypeNames = @ParkTypeNames , ");
			strSql.Append(" EndDate = @EndDate , ");
			strSql.Append(" Remark = @Remark , ");
			strSql.Append(" UpdateTime = @UpdateTime , ");
			strSql.Append(" Flag = @Flag  ");
			strSql.Append(" where EmpID=@EmpID  ");
			// The array order differs from the SQL text; SqlClient matches these parameters by
			// name, so only the Value indices below must line up with this array.
			SqlParameter[] parameters = {
					new SqlParameter("@ParkTypeIDS", SqlDbType.VarChar,200),
					new SqlParameter("@ParkTypeNames", SqlDbType.VarChar,500),
					new SqlParameter("@EndDate", SqlDbType.DateTime),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@UpdateTime", SqlDbType.DateTime),
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@EmpID", SqlDbType.Int,4)};
			parameters[0].Value = model.ParkTypeIDS;
			parameters[1].Value = model.ParkTypeNames;
			parameters[2].Value = model.EndDate;
			parameters[3].Value = model.Remark;
			parameters[4].Value = model.UpdateTime;
			parameters[5].Value = model.Flag;
			parameters[6].Value = model.EmpID;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True when a row had this EmpID; an EmpID with no row returns false rather than
			// throwing.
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
		/// 删除一条数据
		/// </summary>
		public bool Delete(int EmpID,string ParkTypeIDS,string ParkTypeNames,DateTime EndDate,string Remark,DateTime UpdateTime,int Flag,DateTime XFTime)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from tb_iocar_emp ");
			strSql.Append(" where EmpID=@EmpID  ");
			SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
			parameters[0].Value = EmpID;

			// Removes the row keyed by EmpID and reports false when no row matched.
			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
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
		public Model.tb_iocar_emp GetModel(int EmpID)
		{
			
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select EmpID, ParkTypeIDS, ParkTypeNames, EndDate, Remark, UpdateTime, Flag, XFTime  ");
			strSql.Append("  from tb_iocar_emp ");
			strSql.Append(" where EmpID=@EmpID ");
			SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4)			};
			parameters[0].Value = EmpID;

			Model.tb_iocar_emp model=new Model.tb_iocar_emp();
			// An EmpID with no row yields null, so callers must null-check; when rows exist only
			// the first one is converted.
			DataSet ds=DbHelperSQL.Query(strSql.ToString(),parameters);
			if(ds.Tables[0].Rows.Count>0)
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
		public Model.tb_iocar_emp RowToModel(DataRow dr)
		{
			Model.tb_iocar_emp model=new Model.tb_iocar_emp();
			// A database NULL stringifies to an empty string, so each guarded field keeps the
			// model's default when its column is NULL, while the unguarded string columns receive
			// empty strings instead of null.
			if (dr["EmpID"].ToString()!="")
			{
				model.EmpID=int.Parse(dr["EmpID"].ToString());
			}
			model.ParkTypeIDS=dr["ParkTypeIDS"].ToString();
			model.ParkTypeNames=dr["ParkTypeNames"].ToString();
			if (dr["EndDate"].ToString()!="")
			{
				// DateTime.Parse reads back the text that DataRow's value produced under the
				// current culture, so the round-trip depends on formatting and parsing under the
				// same culture.
				model.EndDate=DateTime.Parse(dr["EndDate"].ToString());
			}
			model.Remark=dr["Remark"].ToString();
			if (dr["UpdateTime"].ToString()!="")
			{
				model.UpdateTime=DateTime.Parse(dr["UpdateTime"].ToString());
			}
			if (dr["Flag"].ToString()!="")
			{
				model.Flag=int.Parse(dr["Flag"].ToString());
			}
			if (dr["XFTime"].ToString()!="")
			{
				model.XFTime=DateTime.Parse(dr["XFTime"].ToString());
			}
			return model;
		}

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataSet GetList(string strWhere)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select * ");
			strSql.Append(" FROM tb_iocar_emp ");
			// strWhere is appended as raw SQL after the keyword where, e.g. "Flag=1" gives select
			// * FROM tb_iocar_emp where Flag=1; a blank or whitespace-only value returns every
			// row, and a null value throws at Trim.
			if(strWhere.Trim()!="")
			{
				strSql.Append(" where "+strWhere);
			}
			return DbHelperSQL.Query(strSql.ToString());
		}
		/// <summary>
		/// 获得消费数据
		/// </summary>
		public DataTable GetXFData(string strParkType, string djsj)
		{
			string strSql = "";
            // An empty park type lists every current entry; any other value, including null (which
            // is then bound as an empty string), takes the second branch and filters by park type.
            if (strParkType=="")
            {
                // Each employee can contribute up to two rows, one for each non-empty chepai_1 and
                // chepai_2, and only when ParkTypeIDS is non-empty, EndDate is at or after today's
                // midnight and UpdateTime is at or after @djsj; style 120 cut to ten characters
                // returns EndDate as yyyy-mm-dd text.
                strSql = string.Format(@" 
                SELECT DISTINCT * FROM (
                SELECT A.DataID,A.Name,A.chepai_1 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE   ISNULL(A.chepai_1,'')<>'' AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND B.UpdateTime>=@djsj
                UNION
                SELECT A.DataID,A.Name,A.chepai_2 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_2,'')<>''  AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND B.UpdateTime>=@djsj
                )t
                ", DateTime.Today.ToString("yyyy-MM-dd"));
            }
            else
            {
                // Adds one condition to both halves: the park type must appear among the short_str
                // values that [dbo].[split] returns for the row's ParkTypeIDS with a comma
                // separator.
                strSql = string.Format(@"
                SELECT DISTINCT * FROM (
                SELECT A.DataID,A.Name,A.chepai_1 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_1,'')<>'' AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))  AND B.UpdateTime>=@djsj
                UNION
                SELECT A.DataID,A.Name,A.chepai_2 AS Chepai,B.ParkTypeIDS,
                CONVERT(VARCHAR(10),B.EndDate,120) AS EndDate
                FROM tb_iocar_emp AS B INNER JOIN EmpInfo AS A ON A.EmpId=B.EmpID 
                WHERE  ISNULL(A.chepai_2,'')<>''  AND ISNULL(B.ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))  AND B.UpdateTime>=@djsj
                )t
                ", DateTime.Today.ToString("yyyy-MM-dd"));
            }
			// @djsj is bound as VarChar, so SQL Server converts the text when comparing it with
			// UpdateTime; @ParkType is bound in both branches although only the second query
			// references it.
			SqlParameter[] parameters = {
					new SqlParameter("@ParkType", SqlDbType.VarChar){Value = (object)strParkType ?? ""},
					new SqlParameter("@djsj", SqlDbType.VarChar){Value = (object)djsj ?? ""}};
           
			// Only the first result table is returned.
			return DbHelperSQL.Query(strSql, parameters).Tables[0];
		}
		/// <summary>
		/// 更新状态
		/// </summary>
		public bool UpdateStatus(int flag, string strParkType)
		{
			// Sets Flag to the flag argument for every permit still valid today.
			string strSql = "";
            // Uses the same empty-versus-filtered choice as GetXFData but without the EmpInfo
            // join, the plate test or the UpdateTime bound, so entries with no plate are flagged
            // too.
            if (strParkType=="")
            {
                strSql = string.Format(@" UPDATE tb_iocar_emp SET Flag=@Flag
                 WHERE  ISNULL(ParkTypeIDS,'')<>'' AND EndDate>='{0}' ", DateTime.Today.ToString("yyyy-MM-dd"));
            }
            else
            {
                strSql = string.Format(@" UPDATE tb_iocar_emp SET Flag=@Flag
                 WHERE  ISNULL(ParkTypeIDS,'')<>'' AND EndDate>='{0}' AND @ParkType in (select short_str FROm [dbo].[split](ParkTypeIDS, ','))", DateTime.Today.ToString("yyyy-MM-dd"));
            }
			SqlParameter[] parameters = {
					new SqlParameter("@ParkType", SqlDbType.VarChar){Value = (object)strParkType ?? ""},
					new SqlParameter("@Flag", SqlDbType.Int,4){Value = flag}};
           
			// True when at least one row changed; false when no current entry matched.
			int rows=DbHelperSQL.ExecuteSql(strSql, parameters);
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
		/// 更新一条数据
		/// </summary>
		public bool UpdateStatus(int flag, int EmpID)
		{
			// getdate() is evaluated on the database server, so XFTime records the server clock
			// rather than the caller's.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update tb_iocar_emp set ");
			strSql.Append(" XFTime = getdate() , ");
			strSql.Append(" Flag = @Flag  ");
			strSql.Append(" where EmpID=@EmpID  ");
			SqlParameter[] parameters = {
					new SqlParameter("@Flag", SqlDbType.Int,4),
					new SqlParameter("@EmpID", SqlDbType.Int,4)};
			parameters[0].Value = flag;
			parameters[1].Value = EmpID;
			int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
			// False means no row has this EmpID.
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
