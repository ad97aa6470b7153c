/*
 * Reads rows of the SysParam table for one SysType and returns them either as models or as a
 * ParaName-to-ParaValue dictionary. GetModelCache60 keeps that dictionary in LTP.Common.DataCache
 * for ten minutes. The constructor's database prefix goes in front of every table name, so one
 * instance always reads the same database. ReaderToModel is the single mapping shared by both
 * queries.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using System.Collections.Generic;//Please add references
namespace DAL.WelleTra
{
	/// <summary>
	/// 数据访问类:SysParam
	/// </summary>
	public class SysParam
	{
        /// <summary>
        /// Either empty, in which case the table name resolves in the connection's default
        /// database, or a prefix such as "[Main].dbo." built by the constructor.
        /// </summary>
        private string ThisDBName = "";
        public SysParam(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }


        #region  BasicMethod

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.SysParam GetModel(int sysType, string paraName)
        {
            // With the prefix "[Main].dbo." this reads from [Main].dbo.SysParam. Only the first
            // matching row is mapped, and null is returned when no row matches.
            string strSql = string.Format("select top 1 SysType,ParaName,ParaValue,ParaValueNew,Reserver from {0}SysParam where SysType=@SysType AND ParaName=@ParaName",ThisDBName);
            SqlParameter[] parameters = {
					new SqlParameter("@SysType",sysType){Value=sysType},
					new SqlParameter("@ParaName",paraName){Value=paraName}
			};


            Model.WelleTra.SysParam model = null;

            SqlDataReader rdr = DbHelperSQL.ExecuteReader(strSql, parameters);
            using (rdr)
            {
                if (rdr.Read())
                {
                    model = ReaderToModel(rdr);
                }
            }
            return model;
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        /// <returns></returns>
        public List<Model.WelleTra.SysParam> GetModelList(int sysType)
        {

            string strSql = string.Format("select SysType,ParaName,ParaValue,ParaValueNew,Reserver FROM {0}SysParam WHERE SysType=@SysType",ThisDBName);
            SqlParameter parameter = new SqlParameter("@SysType", System.Data.SqlDbType.Int, 4)
            {
                Value=sysType
            };

            List<Model.WelleTra.SysParam> list= new List<Model.WelleTra.SysParam>();
            SqlDataReader rdr = DbHelperSQL.ExecuteReader(strSql, new SqlParameter[] { parameter });
            using (rdr)
            {
                // ReaderToModel reads columns by ordinal, so the select list must keep the order
                // SysType, ParaName, ParaValue, ParaValueNew, Reserver.
                while (rdr.Read())
                {
                    list.Add(ReaderToModel(rdr));
                }
            }
            return list;
        }


        public Dictionary<string, string> GetParaDictionary(int sysType)
        {
            List<Model.WelleTra.SysParam> list = GetModelList(sysType);
            return DataTableToDictionary(list);
        }

        public Dictionary<string, string> DataTableToDictionary(List<Model.WelleTra.SysParam> dt)
        {
            Dictionary<string, string> r = new Dictionary<string, string>();

            foreach (Model.WelleTra.SysParam row in dt)
            {
                // Add throws on a repeated or null ParaName. Keys compare case-sensitively, and a
                // null ParaValue has already become an empty string in ReaderToModel.
                r.Add(row.ParaName, row.ParaValue);
            }
            return r;
        }

        #region  神经厂缓存机制

        public Dictionary<string, string> GetModelCache60(int sysType)
        {
            // The key includes the prefix, so the same SysType read from two databases is cached
            // separately. For example, SysType 3 with "[Main].dbo." gives
            // "SysParam_3_[Main].dbo.".
            string ModelKey = string.Format("SysParam_{0}_{1}", sysType, ThisDBName);
            Dictionary<string, string> model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(ModelKey);
                if (objModel == null)
                {
                    model = GetParaDictionary(sysType);
                    // The dictionary is stored with an absolute expiry ten minutes from now and a
                    // zero TimeSpan.
                    LTP.Common.DataCache.SetCache(ModelKey, model, DateTime.Now.AddMinutes(10), TimeSpan.Zero);
                }
                else
                {
                    model = (Dictionary<string, string>)objModel;
                }
            }
            catch (Exception e)
            {
            }
            // If the query or the dictionary build throws, for example on a duplicate ParaName,
            // the exception is discarded, null is returned, and nothing is written to the cache.
            return model;
        }

        #endregion  神经厂缓存机制

        private Model.WelleTra.SysParam ReaderToModel(SqlDataReader reader)
        {
            // ParaName is read without a DBNull check, so a null name throws here. The three value
            // columns map DBNull to an empty string.
            return new Model.WelleTra.SysParam
            {
                SysType = reader.GetInt32(0),
                ParaName = reader.GetString(1),
                ParaValue = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                ParaValueNew = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                Reserver = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
            };
        }
        #endregion  BasicMethod

	}
}
