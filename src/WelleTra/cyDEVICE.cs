/*
 * Loads one device row, matched on its bak column, together with its cyQiYu and cyJG rows, and
 * maps it to a cyDEVICE model with trimmed text fields. GetModel runs the query but is private, so
 * callers reach it only through GetModelCache60. That method keeps the result in
 * LTP.Common.DataCache for five minutes per device number and database. The constructor's prefix
 * qualifies every table in the join, so all three tables are read from the same database.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using Model.WelleTra.DevBack;
using Model;
using Newtonsoft.Json;
namespace DAL.WelleTra
{
    /// <summary>
    /// 数据访问类:cyDEVICE

    /// </summary>
    public class cyDEVICE
    {
        /// <summary>
        /// Either empty, or a prefix such as "[Main].dbo." that is placed before each table name in
        /// the join.
        /// </summary>
        private string ThisDBName = "";
        public cyDEVICE(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }


        #region BasicMethod

        #region  BasicMethod

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        private Model.WelleTra.cyDEVICE GetModel(string DeviceNO)
        {
            StringBuilder strSql = new StringBuilder();
            // The inner joins drop any device whose PZNO has no matching cyQiYu.QyNO, or whose
            // cyQiYu JgNO has no matching cyJG.Jgbh. Such a device yields null.
            strSql.AppendFormat(
                @"select  top 1 a.DeviceNO,a.JH,c.JgName,b.JgNO,a.PZNO,a.DevType,a.XH,a.DevState,a.DNS,a.IP,a.Port,a.CardClass,a.IsBusy,a.PauseUse,a.AutoDE,a.bak,a.XiaoCan,a.sbyt,a.xh2,a.yxClass,MacID from {0}cyDEVICE a
            INNER JOIN {0}cyQiYu b ON a.PZNO=b.QyNO
            INNER JOIN {0}cyJG c ON c.Jgbh=b.JgNO ", ThisDBName);
            // The DeviceNO argument is compared with the bak column, not with a.DeviceNO, and only
            // devices whose MacID is above zero qualify.
            strSql.Append(" where a.MacID>0 and a.bak=@bak ");
            SqlParameter[] parameters = {
					new SqlParameter("@bak", SqlDbType.VarChar,50)			};
            parameters[0].Value = DeviceNO;

            Model.WelleTra.cyDEVICE model = new Model.WelleTra.cyDEVICE();
            DataSet ds = DbHelperSQL.Query(strSql.ToString().Trim(), parameters);
            // Only the first returned row is read, and no rows gives null.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.DeviceNO = ds.Tables[0].Rows[0]["DeviceNO"].ToString().Trim();
                // Numeric columns are parsed only when their trimmed text is non-empty, so a
                // DBNull leaves the model's default. Non-numeric text such as "12.5" makes
                // int.Parse throw FormatException.
                if (ds.Tables[0].Rows[0]["JH"].ToString().Trim() != "")
                {
                    model.JH = int.Parse(ds.Tables[0].Rows[0]["JH"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["MacID"].ToString().Trim() != "")
                {
                    model.MacID = int.Parse(ds.Tables[0].Rows[0]["MacID"].ToString().Trim());
                }
                model.PZNO = ds.Tables[0].Rows[0]["PZNO"].ToString().Trim();
                model.JgNO = ds.Tables[0].Rows[0]["JgNO"].ToString().Trim();
                model.DevType = ds.Tables[0].Rows[0]["DevType"].ToString().Trim();
                model.XH = ds.Tables[0].Rows[0]["XH"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["DevState"].ToString().Trim() != "")
                {
                    model.DevState = int.Parse(ds.Tables[0].Rows[0]["DevState"].ToString().Trim());
                }
                model.DNS = ds.Tables[0].Rows[0]["DNS"].ToString().Trim();
                model.IP = ds.Tables[0].Rows[0]["IP"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["Port"].ToString().Trim() != "")
                {
                    model.Port = int.Parse(ds.Tables[0].Rows[0]["Port"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["CardClass"].ToString().Trim() != "")
                {
                    model.CardClass = int.Parse(ds.Tables[0].Rows[0]["CardClass"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["IsBusy"].ToString().Trim() != "")
                {
                    model.IsBusy = int.Parse(ds.Tables[0].Rows[0]["IsBusy"].ToString().Trim());
                }
                if (ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim() != "")
                {
                    // A bit column arrives as a Boolean whose text is "True", which lowers to
                    // "true". The text "1" also gives true, and any other non-empty text, such as
                    // "0" or "False", gives false.
                    if ((ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["PauseUse"].ToString().Trim().ToLower() == "true"))
                    {
                        model.PauseUse = true;
                    }
                    else
                    {
                        model.PauseUse = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim() != "")
                {
                    if ((ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["AutoDE"].ToString().Trim().ToLower() == "true"))
                    {
                        model.AutoDE = true;
                    }
                    else
                    {
                        model.AutoDE = false;
                    }
                }
                model.bak = ds.Tables[0].Rows[0]["bak"].ToString().Trim();
                if (ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim() != "")
                {
                    if ((ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim() == "1") || (ds.Tables[0].Rows[0]["XiaoCan"].ToString().Trim().ToLower() == "true"))
                    {
                        model.XiaoCan = true;
                    }
                    else
                    {
                        model.XiaoCan = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["sbyt"].ToString().Trim() != "")
                {
                    model.sbyt = int.Parse(ds.Tables[0].Rows[0]["sbyt"].ToString().Trim());
                }
                model.xh2 = ds.Tables[0].Rows[0]["xh2"].ToString().Trim();
                model.yxClass = ds.Tables[0].Rows[0]["yxClass"].ToString().Trim();
                return model;
            }
            else
            {
                return null;
            }
        }

        #endregion  BasicMethod

        #region  神经厂缓存机制

        public Model.WelleTra.cyDEVICE GetModelCache60(string DeviceNO)
        {
            // For example, device "D01" with prefix "[Main].dbo." gives the key
            // "cyDEVICE_D01_[Main].dbo.", so each pairing of device and database has its own
            // entry.
            string ModelKey = string.Format("cyDEVICE_{0}_{1}", DeviceNO, ThisDBName);
            Model.WelleTra.cyDEVICE model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(ModelKey);
                if (objModel == null)
                {
                    // A FormatException from GetModel lands in the catch below, and null is
                    // returned without caching.
                    model = GetModel(DeviceNO);
                    // The result, even when null, is passed to SetCache with an absolute expiry
                    // five minutes from now and a zero TimeSpan.
                    LTP.Common.DataCache.SetCache(ModelKey, model, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.WelleTra.cyDEVICE)objModel;
                }
            }
            catch (Exception e)
            {
            }
            // Returns null when the lookup or the parsing throws, and the exception is discarded.
            return model;
        }

        #endregion  神经厂缓存机制


        #endregion  BasicMethod
    }
}
