/*
 * Queries the cyCard table and the related cyCZ, cyBZ, EmpInfo and DeptInfo tables through
 * DbHelperSQL. Every SQL string carries the database prefix that the constructor prepares. The
 * lookup methods join cyCard to EmpInfo, take one row with TOP 1 and hand the DataSet to
 * DsToModel. DsToModel turns the first row into a Model.WelleTra.cyCard, or returns null when
 * nothing matched. The Exists methods and GetEmpCount return flags or counts instead. GetList
 * returns a raw DataSet, narrowed further by the WaiLaiBumenValue setting that each instance reads
 * when it is created.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using System.Configuration;
using Model.WelleTra;
namespace DAL.WelleTra
{
	/// <summary>
	/// 数据库访问类:cyCard
	/// </summary>
	public class cyCard
	{
        /// <summary>
        /// Prefix pasted directly before every table name in the SQL. When it is empty, table names
        /// stay unqualified and resolve in whatever database the DbHelperSQL connection opens.
        /// </summary>
        private string ThisDBName = "";
        /// <summary>
        /// Configured SQL condition used only by GetList, where it becomes the WHERE body of a
        /// DeptInfo subquery. A missing setting becomes an empty string, which switches that filter
        /// off.
        /// </summary>
        private string WaiLaiBumenValue = ConfigurationManager.AppSettings["WaiLaiBumenValue"] == null ? "" : ConfigurationManager.AppSettings["WaiLaiBumenValue"];
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_ThisDBName"></param>
        public cyCard(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // A null or empty name leaves the prefix blank. Formatting a null value into the
            // queries produces no text, so both cases query unqualified tables.
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // For example, "X" becomes "[X].dbo.", so "{0}cyCard" expands to "[X].dbo.cyCard"
                // and the table is reached in that database's dbo schema.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 获取指定卡级别下正常状态的卡数量
        /// </summary>
        /// <param name="CardLevels">以逗号分隔的卡级别</param>
        /// <returns></returns>
        public int GetEmpCount(string CardLevels)
        {
            // CardLevel is matched against the short_str values that the database split function
            // returns for the comma-separated list. For example, "1,2" counts State 0 cards at
            // level 1 or 2.
            string strSql = string.Format("SELECT COUNT(*) FROM {0}cyCard WHERE State=0 AND CardLevel IN(select short_str FROM [dbo].[split](@CardLevels, ','))", ThisDBName);
            SqlParameter[] parameters = {
                    new SqlParameter("@CardLevels", SqlDbType.VarChar,8000)
               };
            // A null list is sent as an empty string rather than as a missing parameter value.
            parameters[0].Value = CardLevels ?? "";
            object query = DbHelperSQL.GetSingle(strSql, parameters);
            // Convert.ToInt32 turns the scalar into the count, and a null scalar would also become
            // 0.
            return Convert.ToInt32(query);
        }

        /// <summary>
        /// 五分钟内是否存在该员工该卡的补助记录
        /// </summary>
        /// <returns></returns>
        public bool ExistsBZ(int rEmpID, string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            // DATEDIFF counts minute boundaries crossed, not elapsed time. A czrq of 10:00:59
            // checked at 10:05:00 gives 5 and counts after about four minutes, and 10:00:00
            // checked at 10:05:59 also gives 5. The clock is the database server's getdate(), and
            // only rows with bzje above zero are considered.
            strSql.AppendFormat(" SELECT count(1) FROM {0}cyBZ WHERE  CardName=@CardName and EmpID=@EmpID  and bzje>0 and DATEDIFF(MINUTE,czrq, getdate())<=5", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
                    new SqlParameter("@CardName", SqlDbType.VarChar,50)
			   };
            parameters[0].Value = rEmpID;
            parameters[1].Value = CardName;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 五分钟内是否存在该员工该卡指定类型的充值记录
        /// </summary>
        /// <returns></returns>
        public bool ExistsCZ(int rEmpID, string CardName,int JyType)
        {
            StringBuilder strSql = new StringBuilder();
            // Uses the same minute-boundary window as ExistsBZ, measured on JyRQ and narrowed to
            // the given JyType, so a row of another type inside the window is not counted.
            strSql.AppendFormat(" SELECT count(1) FROM {0}cyCZ WHERE  CardName=@CardName and EmpID=@EmpID and JyType=@JyType and DATEDIFF(MINUTE,JyRQ, getdate())<=5", ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
                    new SqlParameter("@CardName", SqlDbType.VarChar,50),
                    new SqlParameter("@JyType", SqlDbType.Int,4)
			   };
            parameters[0].Value = rEmpID;
            parameters[1].Value = CardName;
            parameters[2].Value = JyType;
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 员工是否存在正常状态的卡
        /// </summary>
        /// <param name="empid"></param>
        /// <returns></returns>
        public bool ExistsZCK(int empid)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select count(1) from {0}cyCard", ThisDBName);
            // Rows in State 0 and rows in State 1 both count for the employee here.
            strSql.Append(" where empid=@empid and (State=0 or State=1)");
            SqlParameter[] parameters = {
					new SqlParameter("@empid", SqlDbType.Int,4)
			   };
            parameters[0].Value = empid;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// Checks a card name only against rows in State 0 or 1. A name held only by rows in State
        /// 2 or 3, the states GetModel(string) reads, is not found here.
        /// </summary>
        public bool Exists(string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select count(1) from {0}cyCard", ThisDBName);
            strSql.Append(" where State IN (0,1) and CardName=@CardName ");
            SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50)
			   };
            parameters[0].Value = CardName;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        /// <summary>
        /// 根据卡号和状态取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModel(string CardName, int State)
        {
            StringBuilder strSql = new StringBuilder();
            // The inner join drops cards whose empid has no EmpInfo row, so such a card yields
            // null even though it exists in cyCard.
            strSql.AppendFormat("select  top 1 c.empid,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard  c\r\n                  INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  CardName=@CardName");
            strSql.Append(" and  State=@State");
            SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50),
                    new SqlParameter("@State", SqlDbType.Int),
			};
            parameters[0].Value = CardName;
            parameters[1].Value = State;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // This select lists neither Kaoqinhao nor Name, so DsToModel leaves those two model
            // fields unset for this overload.
            return DsToModel(ds);
        }

        /// <summary>
        /// 根据员工ID取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModel(int empid)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select  top 1 c.empid,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c\r\n                  INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // This lookup has no state filter, unlike the other lookups, so a card in any state
            // can come back for the employee.
            strSql.Append(" where  c.empid=@empid ");
            SqlParameter[] parameters = {
					new SqlParameter("@empid", SqlDbType.Int)
			};
            parameters[0].Value = empid;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }

        /// <summary>
        /// 根据卡号取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModel(string CardName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(@"select  top 1 c.empid,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq
            from {0}cyCard  c
            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  CardName=@CardName");
            // Only States 2 and 3 are searched, the opposite set from Exists(string), so any
            // single row matches at most one of the two methods.
            strSql.Append(" and  State in (2,3)");
            SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50)
			};
            parameters[0].Value = CardName;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }


        /// <summary>
        /// 根据考勤号取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModelByKaoqinhao(string Kaoqinhao, int State)
        {
            StringBuilder strSql = new StringBuilder();
            // Name and Kaoqinhao are selected too, so DsToModel fills both fields for this
            // overload.
            strSql.AppendFormat(@"SELECT TOP 1  c.empid,e.Name,e.Kaoqinhao,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c 
            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // Only employees whose EmpInfo Status is 1 are searched.
            strSql.Append(" where  e.Status=1");
            strSql.Append(" and c.State=@State");
            // Matches the stored number either as written or left-padded with zeros to ten
            // characters. A stored "1234" matches input "1234" or "0000001234". A stored value
            // longer than ten characters keeps only its last ten on the padded side.
            strSql.Append(" and  (e.Kaoqinhao=@Kaoqinhao or RIGHT('0000000000'+e.Kaoqinhao,10)=@Kaoqinhao)");
            SqlParameter[] parameters = {
					new SqlParameter("@State", SqlDbType.Int,20),
					new SqlParameter("@Kaoqinhao", SqlDbType.VarChar,20)
			};
            parameters[0].Value = State;
            parameters[1].Value = Kaoqinhao;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);

            return DsToModel(ds);
        }

        /// <summary>
        /// 根据员工ID取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModelByEmpID(int EmpID, int State)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(@"SELECT TOP 1  c.empid,e.Name,e.Kaoqinhao,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq from {0}cyCard c 
            INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            // There is no EmpInfo Status filter here, unlike the Kaoqinhao lookups, so an employee
            // of any status is searched.
            strSql.Append(" where  e.empid=@EmpID");
            strSql.Append(" and c.State=@State");
            SqlParameter[] parameters = {
					new SqlParameter("@State", SqlDbType.Int,20),
					new SqlParameter("@EmpID", SqlDbType.Int,20)
			};
            parameters[0].Value = State;
            parameters[1].Value = EmpID;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);

            return DsToModel(ds);
        }

        /// <summary>
        /// 根据考勤号取实体
        /// </summary>
        /// <returns></returns>
        public Model.WelleTra.cyCard GetModelByKaoqinhao(string Kaoqinhao)
        {
            StringBuilder strSql = new StringBuilder();
            // Name is selected but Kaoqinhao is not, so the returned model's Kaoqinhao stays unset
            // even though the row was found by it.
            strSql.AppendFormat(@"SELECT TOP 1  c.empid,e.Name,e.DeptID,c.KH,c.State,c.YJ,c.CardLevel,c.FKDate,c.yxrq,c.ssje,c.zsje,c.khje,c.SXF,c.Glkh,c.Lsh,c.YE,c.bak,c.yj2,c.id,c.STid,c.BZYE,c.LastJCTime,c.CardName,c.bzyxq 
            from {0}cyCard c INNER JOIN {0}EmpInfo e ON c.empid=e.EmpId", ThisDBName);
            strSql.Append(" where  e.Status=1");
            // Reads States 2 and 3, as GetModel(string) does, with the same Status 1 and
            // ten-character padding rules as the two-argument overload.
            strSql.Append(" and c.State in (2,3)");
            strSql.Append(" and  (e.Kaoqinhao=@Kaoqinhao or RIGHT('0000000000'+e.Kaoqinhao,10)=@Kaoqinhao)");
            SqlParameter[] parameters = {
					new SqlParameter("@Kaoqinhao", SqlDbType.VarChar,20)
			};
            parameters[0].Value = Kaoqinhao;
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            return DsToModel(ds);
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList()
        {
            StringBuilder strSql = new StringBuilder("");
            strSql.Append("select c.id,c.Empid,e.Name,c.CardLevel,c.STid,c.YE,c.BZYE,c.LastJCTime,c.KH ");
            strSql.AppendFormat(" FROM {0}cyCard c", ThisDBName);
            strSql.AppendFormat(" INNER JOIN {0}EmpInfo e ON e.EmpId = c.empid", ThisDBName);
            // LEN ignores trailing spaces, so only card names of exactly ten characters before any
            // trailing blanks are listed. Only State 0 cards of Status 1 employees appear.
            strSql.Append(" WHERE LEN(c.CardName) =10  AND c.State=0  AND e.Status=1 ");
            if (WaiLaiBumenValue != "")
            {
                // The setting is inserted as it stands as the subquery's condition, so it has to
                // be a complete SQL predicate over DeptInfo. Employees in the departments it
                // selects are left out, and this query takes no parameters.
                strSql.AppendFormat(" AND   e.DeptID NOT IN( SELECT DeptID FROM {0}DeptInfo WHERE {1})", ThisDBName, WaiLaiBumenValue);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        private Model.WelleTra.cyCard DsToModel(DataSet ds)
        {
            // Expects the DataSet to hold at least one table, and only the first row of that table
            // is read.
            DataTable dt = ds.Tables[0];
            Model.WelleTra.cyCard model = new Model.WelleTra.cyCard();
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Kaoqinhao and Name are read only when the calling lookup selected them. Every
                // other column is read by name without a check, so each select has to include all
                // of them.
                if (dt.Columns.Contains("Kaoqinhao")) 
                    model.Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                // A database NULL becomes an empty string through ToString, so each check like
                // this keeps the model default instead of parsing. Values pass through strings and
                // are parsed back with the current culture.
                if (ds.Tables[0].Rows[0]["empid"].ToString() != "")
                {
                    model.Empid = int.Parse(ds.Tables[0].Rows[0]["empid"].ToString());
                }
                if (ds.Tables[0].Rows[0]["DeptID"].ToString() != "")
                {
                    model.DeptID = int.Parse(ds.Tables[0].Rows[0]["DeptID"].ToString());
                }
                if (ds.Tables[0].Rows[0]["KH"].ToString() != "")
                {
                    model.KH = int.Parse(ds.Tables[0].Rows[0]["KH"].ToString());
                }
                if (ds.Tables[0].Rows[0]["State"].ToString() != "")
                {
                    model.State = int.Parse(ds.Tables[0].Rows[0]["State"].ToString());
                }
                if (ds.Tables[0].Rows[0]["YJ"].ToString() != "")
                {
                    model.YJ = decimal.Parse(ds.Tables[0].Rows[0]["YJ"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardLevel"].ToString() != "")
                {
                    model.CardLevel = int.Parse(ds.Tables[0].Rows[0]["CardLevel"].ToString());
                }
                if (ds.Tables[0].Rows[0]["FKDate"].ToString() != "")
                {
                    model.FKDate = DateTime.Parse(ds.Tables[0].Rows[0]["FKDate"].ToString());
                }
                if (ds.Tables[0].Rows[0]["yxrq"].ToString() != "")
                {
                    model.yxrq = DateTime.Parse(ds.Tables[0].Rows[0]["yxrq"].ToString());
                }
                if (ds.Tables[0].Rows[0]["ssje"].ToString() != "")
                {
                    model.ssje = decimal.Parse(ds.Tables[0].Rows[0]["ssje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["zsje"].ToString() != "")
                {
                    model.zsje = decimal.Parse(ds.Tables[0].Rows[0]["zsje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["khje"].ToString() != "")
                {
                    model.khje = decimal.Parse(ds.Tables[0].Rows[0]["khje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["SXF"].ToString() != "")
                {
                    model.SXF = decimal.Parse(ds.Tables[0].Rows[0]["SXF"].ToString());
                }
                if (ds.Tables[0].Rows[0]["Glkh"].ToString() != "")
                {
                    model.Glkh = int.Parse(ds.Tables[0].Rows[0]["Glkh"].ToString());
                }
                if (ds.Tables[0].Rows[0]["Lsh"].ToString() != "")
                {
                    model.Lsh = int.Parse(ds.Tables[0].Rows[0]["Lsh"].ToString());
                }
                if (ds.Tables[0].Rows[0]["YE"].ToString() != "")
                {
                    model.YE = decimal.Parse(ds.Tables[0].Rows[0]["YE"].ToString());
                }
                // bak and STid are copied without a check, so a NULL becomes an empty string
                // rather than staying at the model default.
                model.bak = ds.Tables[0].Rows[0]["bak"].ToString();
                if (ds.Tables[0].Rows[0]["yj2"].ToString() != "")
                {
                    model.yj2 = decimal.Parse(ds.Tables[0].Rows[0]["yj2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["id"].ToString() != "")
                {
                    model.id = int.Parse(ds.Tables[0].Rows[0]["id"].ToString());
                }
                model.STid = ds.Tables[0].Rows[0]["STid"].ToString();
                if (ds.Tables[0].Rows[0]["BZYE"].ToString() != "")
                {
                    model.BZYE = decimal.Parse(ds.Tables[0].Rows[0]["BZYE"].ToString());
                }
                if (ds.Tables[0].Rows[0]["LastJCTime"].ToString() != "")
                {
                    model.LastJCTime = DateTime.Parse(ds.Tables[0].Rows[0]["LastJCTime"].ToString());
                }
                // Unlike bak and STid, an empty CardName leaves the model's default in place.
                if (ds.Tables[0].Rows[0]["CardName"].ToString() != "")
                {
                    model.CardName = ds.Tables[0].Rows[0]["CardName"].ToString();
                }
                if (ds.Tables[0].Rows[0]["bzyxq"].ToString() != "")
                {
                    model.bzyxq = DateTime.Parse(ds.Tables[0].Rows[0]["bzyxq"].ToString());
                }
                if (ds.Tables[0].Columns.Contains("Name"))
                {
                    model.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                }
                return model;
            }
            else
            {
                // A query that matched no row gives null, so callers check the result before use.
                return null;
            }
        }
        /// <summary>
        /// 消费记录写入类型
        /// </summary>
        public enum CyBillWirteType
        {
            /// <summary>
            /// Members take values from 0 in declaration order, so cyCZ is 0 and cyBill is 5.
            /// Inserting or reordering members changes the numbers of all the members after that
            /// point.
            /// </summary>
            cyCZ,
            cyCard,
            cyXH,
            cyHK,
            cyBZ,
            cyBill
        }
	}
}
