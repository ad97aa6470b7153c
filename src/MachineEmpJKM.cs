/*
 * Reads and writes rows of the MachineEmpJKM table. The table can live in another database named
 * at construction; that name becomes a "[name].dbo." prefix on every table reference. A row is
 * found either by its ID column or by the four columns Shenfenzheng, JKCode, EveryDay and
 * SourceType together, which Exists and the second GetModel both match on. Every query goes
 * through DbHelperSQL with typed parameters. Both GetModel overloads map their first result row
 * through RowToModel, and each GetModelByCache puts a LTP.Common.DataCache entry in front of the
 * matching GetModel, keyed on its arguments plus the prefix.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using LTP.Common;
using DBUtility;
using Model.yfCallback;

namespace DAL
{
    /// <summary>
    /// 数据访问类:MachineEmpJKM
    /// </summary>
    public class MachineEmpJKM
    {
        /// <summary>
        /// Holds either the database prefix for the table name or an empty string. A null or empty
        /// name passed to the constructor leaves it unprefixed, so queries hit the table in the
        /// connection's own database.
        /// </summary>
        string ThisDBName = "";
        public MachineEmpJKM(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // For example, "Main" becomes "[Main].dbo.", so the table reference reads
            // "[Main].dbo.MachineEmpJKM".
            if (!string.IsNullOrEmpty(ThisDBName)) { ThisDBName = string.Format("[{0}].dbo.", ThisDBName); }

        }
        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(string Shenfenzheng, string JKCode, int EveryDay, int SourceType)
        {
            StringBuilder strSql = new StringBuilder();
            // Counts rows that match all four key columns at once; a row matching only some of
            // them does not count.
            strSql.AppendFormat("select count(1) from {0}MachineEmpJKM", ThisDBName);
            strSql.Append(" where ");
            strSql.Append(" Shenfenzheng = @Shenfenzheng and  ");
            strSql.Append(" JKCode = @JKCode and  ");
            strSql.Append(" EveryDay = @EveryDay and  ");
            strSql.Append(" SourceType = @SourceType   ");
            SqlParameter[] parameters = {
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = Shenfenzheng},
					new SqlParameter("@JKCode", SqlDbType.VarChar,500){Value = JKCode},
					new SqlParameter("@EveryDay", SqlDbType.Int,4){Value = EveryDay},
					new SqlParameter("@SourceType", SqlDbType.Int,4){Value = SourceType}			};
            // Whether a nonzero count means true is decided inside DbHelperSQL.Exists; this method
            // returns its answer unchanged.
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.yfCallback.MachineEmpJKM model)
        {
            StringBuilder strSql = new StringBuilder();
            // Neither ID nor AddTime is supplied, so the table itself provides both columns for
            // the new row.
            strSql.AppendFormat("insert into  {0}MachineEmpJKM(", ThisDBName);
            strSql.Append("Shenfenzheng,JKCode,EveryDay,PostJB,Response,SourceType");
            strSql.Append(") values (");
            strSql.Append("@Shenfenzheng,@JKCode,@EveryDay,@PostJB,@Response,@SourceType");
            strSql.Append(") ");
            // The trailing select runs in the same batch, so the identity value just generated for
            // this insert comes back as the single result.
            strSql.Append(";select @@IDENTITY");
            SqlParameter[] parameters = {
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = model.Shenfenzheng},
					new SqlParameter("@JKCode", SqlDbType.VarChar,500){Value = model.JKCode},
					new SqlParameter("@EveryDay", SqlDbType.Int,4){Value = model.EveryDay},
					new SqlParameter("@PostJB", SqlDbType.VarChar){Value = model.PostJB},
					new SqlParameter("@Response", SqlDbType.VarChar,4000){Value = model.Response},
					new SqlParameter("@SourceType", SqlDbType.Int,4){Value = model.SourceType}};
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);

            // A null result from GetSingle is reported as 0. Any other value, for example a
            // returned 15, is converted with Convert.ToInt32 and returned as the new ID 15.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(Model.yfCallback.MachineEmpJKM model)
        {
            StringBuilder strSql = new StringBuilder();
            // Every column, including the four key columns and AddTime, is overwritten from the
            // model. A model loaded through GetModel keeps its stored AddTime only because
            // RowToModel copied it in.
            strSql.AppendFormat("update {0}MachineEmpJKM set ", ThisDBName);
            strSql.Append(" Shenfenzheng = @Shenfenzheng , ");
            strSql.Append(" JKCode = @JKCode , ");
            strSql.Append(" EveryDay = @EveryDay , ");
            strSql.Append(" PostJB = @PostJB , ");
            strSql.Append(" Response = @Response , ");
            strSql.Append(" SourceType = @SourceType , ");
            strSql.Append(" AddTime = @AddTime  ");
            // Only the row whose ID equals model.ID is touched; the key columns are treated as
            // ordinary data here.
            strSql.Append(" where ID=@ID ");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4){Value = model.ID},
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = model.Shenfenzheng},
					new SqlParameter("@JKCode", SqlDbType.VarChar,500){Value = model.JKCode},
					new SqlParameter("@EveryDay", SqlDbType.Int,4){Value = model.EveryDay},
					new SqlParameter("@PostJB", SqlDbType.VarChar){Value = model.PostJB},
					new SqlParameter("@Response", SqlDbType.VarChar,4000){Value = model.Response},
					new SqlParameter("@SourceType", SqlDbType.Int,4){Value = model.SourceType},
					new SqlParameter("@AddTime", SqlDbType.DateTime){Value = model.AddTime}};
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // An ID that matches no row affects 0 rows and yields false rather than an exception.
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
        public bool Delete(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            // The delete is by ID alone. Cached copies made by GetModelByCache are not removed and
            // can still be returned until their entry expires.
            strSql.AppendFormat("delete from {0}MachineEmpJKM ", ThisDBName);
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // Returns false when no row had this ID, so deleting the same ID twice gives true and
            // then false.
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
        public Model.yfCallback.MachineEmpJKM GetModelByCache(int ID)
        {

            // The prefix is part of the key, so the same ID in two databases is cached separately.
            // ID 7 with "[Main].dbo." gives "MachineEmpJKM_7_[Main].dbo.".
            string CacheKey = "MachineEmpJKM_" + ID + "_" + ThisDBName;
            Model.yfCallback.MachineEmpJKM model = null;
            // Any exception from the cache or the query is swallowed. The method then returns
            // whatever model held at that point, which is null if the failure came before GetModel
            // returned.
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(CacheKey);
                // A null from GetModel is also stored under the key. Reading it back yields null
                // again, so each later call for a missing ID queries the database anew.
                if (objModel == null)
                {
                    model = GetModel(ID);
                    // The entry is stored with DateTime.Now plus five minutes and TimeSpan.Zero,
                    // so a row changed by Update or removed by Delete can be served stale for up
                    // to that long.
                    LTP.Common.DataCache.SetCache(CacheKey, model, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.yfCallback.MachineEmpJKM)objModel;
                }
            }
            catch (Exception)
            {
            }
            return model;
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.yfCallback.MachineEmpJKM GetModel(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ID, Shenfenzheng, JKCode, EveryDay, PostJB, Response, SourceType, AddTime  ");
            strSql.AppendFormat("  from {0}MachineEmpJKM ", ThisDBName);
            strSql.Append(" where ");
            strSql.Append(" ID = @ID   ");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            Model.yfCallback.MachineEmpJKM model = new Model.yfCallback.MachineEmpJKM();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            // Only the first row of the first table is mapped; an empty result gives null, not an
            // empty model.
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
        /// 得到一个对象实体
        /// </summary>
        public Model.yfCallback.MachineEmpJKM GetModelByCache(string Shenfenzheng, string JKCode, int EveryDay, int SourceType)
        {

            // All four key values appear in the key. For example Shenfenzheng "A1", JKCode "X",
            // EveryDay 20 and SourceType 2 with no prefix give "MachineEmpJKM_A1_X_20_2_".
            string CacheKey = "MachineEmpJKM_" + Shenfenzheng + "_" + JKCode + "_" + EveryDay + "_" + SourceType + "_" + ThisDBName;

            Model.yfCallback.MachineEmpJKM model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(CacheKey);
                if (objModel == null)
                {
                    model = GetModel(Shenfenzheng, JKCode, EveryDay, SourceType);
                    LTP.Common.DataCache.SetCache(CacheKey, model, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.yfCallback.MachineEmpJKM)objModel;
                }
            }
            catch (Exception)
            {
            }
            return model;
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.yfCallback.MachineEmpJKM GetModel(string Shenfenzheng, string JKCode, int EveryDay, int SourceType)
        {

            StringBuilder strSql = new StringBuilder();
            // top 1 without an ORDER BY means that when several rows share the four key values,
            // which one is returned is not fixed.
            strSql.Append("select top 1 ID, Shenfenzheng, JKCode, EveryDay, PostJB, Response, SourceType, AddTime  ");
            strSql.AppendFormat("  from {0}MachineEmpJKM ", ThisDBName);
            strSql.Append(" where Shenfenzheng = @Shenfenzheng and JKCode = @JKCode and EveryDay = @EveryDay and SourceType = @SourceType");
            SqlParameter[] parameters = {
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = Shenfenzheng},
					new SqlParameter("@JKCode", SqlDbType.VarChar,500){Value = JKCode},
					new SqlParameter("@EveryDay", SqlDbType.Int,4){Value = EveryDay},
					new SqlParameter("@SourceType", SqlDbType.Int,4){Value = SourceType}			};

            Model.yfCallback.MachineEmpJKM model = new Model.yfCallback.MachineEmpJKM();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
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
        /// 得到一个对象实体
        /// </summary>
        public Model.yfCallback.MachineEmpJKM RowToModel(DataRow dr)
        {
            Model.yfCallback.MachineEmpJKM model = new Model.yfCallback.MachineEmpJKM();
            // A database NULL turns into an empty string through ToString, so NULL ID, EveryDay,
            // SourceType or AddTime columns leave the model's own defaults in place.
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            // String columns take the text as is; a NULL becomes "" rather than null.
            model.Shenfenzheng = dr["Shenfenzheng"].ToString();
            model.JKCode = dr["JKCode"].ToString();
            if (dr["EveryDay"].ToString() != "")
            {
                model.EveryDay = int.Parse(dr["EveryDay"].ToString());
            }
            model.PostJB = dr["PostJB"].ToString();
            model.Response = dr["Response"].ToString();
            if (dr["SourceType"].ToString() != "")
            {
                model.SourceType = int.Parse(dr["SourceType"].ToString());
            }
            if (dr["AddTime"].ToString() != "")
            {
                // The value goes through ToString and DateTime.Parse, both under the current
                // culture, so the round trip relies on the same culture for the two steps.
                model.AddTime = DateTime.Parse(dr["AddTime"].ToString());
            }
            return model;
        }



        #endregion  BasicMethod
    }
}
