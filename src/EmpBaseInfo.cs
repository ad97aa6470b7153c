/*
 * Holds two unrelated classes: a plain property holder for employee data, and a reader that loads
 * one MachinesPsPara row by ID from SQL Server into Model.MachinesPsPara. GetModelCache60 looks in
 * LTP.Common.DataCache first; on a miss it calls GetModel, which runs a parameterized query
 * through DbHelperSQL and hands the first row to RowToModel. The constructor builds a database
 * prefix once, and both the query's table name and the cache key use it, so instances built for
 * different databases never share cached entries.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DBUtility;
using Model;

namespace DAL
{
    /// <summary>
    /// Plain property bag with no validation; every property only stores and returns its backing
    /// field.
    /// </summary>
    public class EmpBaseInfo
    {
        int _empID;
        int _deptID;
        string _gonghao;
        string _kaoqinhao;
        string _cardnumber;
        string _name;
        string _shenfenzheng;
        string _matchRule;
        string _violation;       
        string _UP_GuID_WO;

        /// <summary>
        /// 人员ID
        /// </summary>
        public int EmpID
        {
            set { _empID = value; }
            get { return _empID; }
        }
        /// <summary>
        /// 部门ID
        /// </summary>
        public int DeptID
        {
            set { _deptID = value; }
            get { return _deptID; }
        }
        /// <summary>
        /// 工号
        /// </summary>
        public string Gonghao
        {
            set { _gonghao = value; }
            get { return _gonghao; }
        }
        /// <summary>
        /// 考勤号
        /// </summary>
        public string Kaoqinhao
        {
            set { _kaoqinhao = value; }
            get { return _kaoqinhao; }
        }
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardnumber
        {
            set { _cardnumber = value; }
            get { return _cardnumber; }
        }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        /// <summary>
        /// 身份证
        /// </summary>
        public string Shenfenzheng
        {
            set { _shenfenzheng = value; }
            get { return _shenfenzheng; }
        }
        /// <summary>
        /// 匹配规则
        /// </summary>
        public string matchRule
        {
            set { _matchRule = value; }
            get { return _matchRule; }
        }

        public string violation
        {
            set { _violation = value; }
            get { return _violation; }
        }

        public string UP_GuID_WO
        {
            get { return _UP_GuID_WO; }
            set { _UP_GuID_WO = value; }
        }
    }

    public class MachinesPsPara
    {

        /// <summary>
        /// Either empty, meaning the table name stays unqualified and the connection's default
        /// database is used, or a bracketed "[name].dbo." prefix prepended directly to the table
        /// name.
        /// </summary>
        private string ThisDBName = "";
        /// <summary>
        /// 构造函数 _ThisDBName 为数据库名，为空时使用默认库
        /// </summary>
        /// <param name="_ThisDBName"></param>
        public MachinesPsPara(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // Doubling any closing bracket keeps the name inside one quoted identifier, e.g.
                // "My]DB" becomes "[My]]DB].dbo.".
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName.Replace("]", "]]"));
            }
        }

        #region  BasicMethod

        public Model.MachinesPsPara GetModel(int ID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ID, Name, url, wsurl, txfs, txfsgs, sbjl, gjglypsd, glypsd, mjjspsd, htjc, dbfz, kzfz, htfz, chdfz, zlfz, Modifytime, Deleted, DeleteDate  ");
            // The prefix is concatenated rather than parameterized because SQL Server cannot take
            // object names as parameters; only the ID value goes through a parameter.
            strSql.AppendFormat("  from {0}MachinesPsPara ", ThisDBName);
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // Only the first row is used; if several rows share the ID the rest are ignored, and
            // no row yields null.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return RowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 从数据库中取记录到Model
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public Model.MachinesPsPara RowToModel(DataRow dr)
        {
            Model.MachinesPsPara model = new Model.MachinesPsPara();
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            model.mjjspsd = dr["mjjspsd"].ToString();
            if (dr["htjc"].ToString() != "")
            {
                // Accepts both a numeric bit text ("1") and a bool text ("True", any case); any
                // other non-empty value, such as "0", gives false.
                if ((dr["htjc"].ToString() == "1") || (dr["htjc"].ToString().ToLower() == "true"))
                {
                    model.htjc = true;
                }
                else
                {
                    model.htjc = false;
                }
            }
            if (dr["dbfz"].ToString() != "")
            {
                // Parsing goes through the string form, so the current culture's number and date
                // formats apply, and a non-numeric value throws FormatException.
                model.dbfz = decimal.Parse(dr["dbfz"].ToString());
            }
            if (dr["kzfz"].ToString() != "")
            {
                model.kzfz = decimal.Parse(dr["kzfz"].ToString());
            }
            if (dr["htfz"].ToString() != "")
            {
                model.htfz = decimal.Parse(dr["htfz"].ToString());
            }
            if (dr["chdfz"].ToString() != "")
            {
                model.chdfz = decimal.Parse(dr["chdfz"].ToString());
            }
            if (dr["zlfz"].ToString() != "")
            {
                model.zlfz = decimal.Parse(dr["zlfz"].ToString());
            }
            if (dr["Modifytime"].ToString() != "")
            {
                model.Modifytime = DateTime.Parse(dr["Modifytime"].ToString());
            }
            if (dr["Deleted"].ToString() != "")
            {
                // Same bool rule as htjc: "1" or "true" in any case gives true, any other
                // non-empty text gives false.
                if ((dr["Deleted"].ToString() == "1") || (dr["Deleted"].ToString().ToLower() == "true"))
                {
                    model.Deleted = true;
                }
                else
                {
                    model.Deleted = false;
                }
            }
            if (dr["DeleteDate"].ToString() != "")
            {
                model.DeleteDate = DateTime.Parse(dr["DeleteDate"].ToString());
            }
            model.Name = dr["Name"].ToString();
            model.url = dr["url"].ToString();
            model.wsurl = dr["wsurl"].ToString();
            if (dr["txfs"].ToString() != "")
            {
                model.txfs = int.Parse(dr["txfs"].ToString());
            }
            if (dr["txfsgs"].ToString() != "")
            {
                model.txfsgs = int.Parse(dr["txfsgs"].ToString());
            }
            if (dr["sbjl"].ToString() != "")
            {
                model.sbjl = int.Parse(dr["sbjl"].ToString());
            }
            model.gjglypsd = dr["gjglypsd"].ToString();
            model.glypsd = dr["glypsd"].ToString();


            return model;
        }

        /// <summary>
        /// 获得缓存的实体（缓存90秒）
        /// </summary>
        public Model.MachinesPsPara GetModelCache60(int ID)
        {
            // Including the prefix keeps ID 5 in the default database ("MachinesPsPara_5_") apart
            // from ID 5 in database X ("MachinesPsPara_5_[X].dbo.").
            string cacheKey = string.Format("MachinesPsPara_{0}_{1}", ID, ThisDBName);
            Model.MachinesPsPara model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(cacheKey);
                if (objModel == null)
                {
                    model = GetModel(ID);
                    LTP.Common.DataCache.SetCache(cacheKey, model, DateTime.Now.AddSeconds(60 * 1.5), TimeSpan.Zero);
                }
                else
                {
                    // The cached object itself is returned, so every caller within the 90 seconds
                    // receives that same instance.
                    model = (Model.MachinesPsPara)objModel;
                }
            }
            catch (Exception)
            {
            }
            return model;
        }
        #endregion
    }
}
