/*
 * Reads one cyFaceFeeRule row by ID and maps each of its columns into a cyFaceFeeRule model.
 * GetModelCache60 keeps that model in LTP.Common.DataCache for five minutes. GetModel supplies the
 * DataRow, RowToModel converts it field by field, and the cache method wraps both. RowToModel is
 * public and takes any DataRow, so it also works on rows from other queries, provided they carry
 * every column it reads. Unlike cyDEVICE, text values are not trimmed here.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
namespace DAL.WelleTra
{
    public class cyFaceFeeRule
    {
        /// <summary>
        /// Either empty, or a prefix such as "[Main].dbo." from the constructor, which is put
        /// before the table name in the from clause.
        /// </summary>
        private string ThisDBName = "";
        public cyFaceFeeRule(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.cyFaceFeeRule GetModel(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            // The embedded line breaks and spaces are only whitespace to SQL. Every column that
            // RowToModel reads must appear in this list, because a missing one makes the DataRow
            // indexer throw ArgumentException.
            strSql.Append("select ID, disp_holding, repeat_face_time, free_card, qrcode_passtime,admin_id, admin_card, off_line_consum_enable, face_pay_enable, cloud_card_enable, \r\n            card_enable, wx_enable, Name, zfb_enable, enable_consume_password, restart_type, restart_time, realtime_to_offline_out_time, consume_communication_out_time, cosine_default, live_test,\r\n            sys_dormancy_time, depth_perception, title, qrcode_switch, pot_test, qr_code_pass, CCLimit1, CCLimit2, CCLimit3, CCLimit4, CCDE1, CCDE2, CCDE3, admin_pwd, CCDE4, CCXFTye1, CCXFTye2, CCXFTye3,\r\n            CCXFTye4, Modifytime, Deleted, DeleteDate, consume_type, fix_money, groups, groupNameS, per_maxconsume  ");

            strSql.AppendFormat("  from {0}cyFaceFeeRule ",ThisDBName);
            // ID is the lookup key. If several rows share an ID, only the first is mapped, and no
            // match gives null.
            strSql.Append(" where ID=@ID");
            SqlParameter[] parameters = {
					new SqlParameter("@ID", SqlDbType.Int,4)			};
            parameters[0].Value = ID;

            Model.WelleTra.cyFaceFeeRule model = new Model.WelleTra.cyFaceFeeRule();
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
        /// Each column follows one of four patterns. Text columns are copied as they are, with
        /// DBNull becoming an empty string. Integer, decimal and date columns are parsed only when
        /// their text is non-empty. Flag columns become true for "1" or any casing of "true", and
        /// false for any other non-empty text. A DBNull in a parsed or flag column leaves the
        /// model's default value.
        /// </summary>
        public Model.WelleTra.cyFaceFeeRule RowToModel(DataRow dr)
        {
            Model.WelleTra.cyFaceFeeRule model = new Model.WelleTra.cyFaceFeeRule();
            // DBNull.ToString returns an empty string, which is what this check catches. A value
            // such as "abc" would still reach int.Parse and throw FormatException.
            if (dr["ID"].ToString() != "")
            {
                model.ID = int.Parse(dr["ID"].ToString());
            }
            if (dr["disp_holding"].ToString() != "")
            {
                model.disp_holding = int.Parse(dr["disp_holding"].ToString());
            }
            if (dr["repeat_face_time"].ToString() != "")
            {
                model.repeat_face_time = int.Parse(dr["repeat_face_time"].ToString());
            }
            if (dr["free_card"].ToString() != "")
            {
                model.free_card = int.Parse(dr["free_card"].ToString());
            }
            if (dr["qrcode_passtime"].ToString() != "")
            {
                model.qrcode_passtime = int.Parse(dr["qrcode_passtime"].ToString());
            }
            // admin_id and admin_card are kept as text, so a DBNull becomes "" rather than null.
            model.admin_id = dr["admin_id"].ToString();
            model.admin_card = dr["admin_card"].ToString();
            if (dr["off_line_consum_enable"].ToString() != "")
            {
                // For a bit column the text is "True" or "False". Lowering "True" matches "true",
                // so a set bit gives true and a cleared one gives false.
                if ((dr["off_line_consum_enable"].ToString() == "1") || (dr["off_line_consum_enable"].ToString().ToLower() == "true"))
                {
                    model.off_line_consum_enable = true;
                }
                else
                {
                    model.off_line_consum_enable = false;
                }
            }
            if (dr["face_pay_enable"].ToString() != "")
            {
                if ((dr["face_pay_enable"].ToString() == "1") || (dr["face_pay_enable"].ToString().ToLower() == "true"))
                {
                    model.face_pay_enable = true;
                }
                else
                {
                    model.face_pay_enable = false;
                }
            }
            if (dr["cloud_card_enable"].ToString() != "")
            {
                if ((dr["cloud_card_enable"].ToString() == "1") || (dr["cloud_card_enable"].ToString().ToLower() == "true"))
                {
                    model.cloud_card_enable = true;
                }
                else
                {
                    model.cloud_card_enable = false;
                }
            }
            if (dr["card_enable"].ToString() != "")
            {
                if ((dr["card_enable"].ToString() == "1") || (dr["card_enable"].ToString().ToLower() == "true"))
                {
                    model.card_enable = true;
                }
                else
                {
                    model.card_enable = false;
                }
            }
            if (dr["wx_enable"].ToString() != "")
            {
                if ((dr["wx_enable"].ToString() == "1") || (dr["wx_enable"].ToString().ToLower() == "true"))
                {
                    model.wx_enable = true;
                }
                else
                {
                    model.wx_enable = false;
                }
            }
            model.Name = dr["Name"].ToString();
            if (dr["zfb_enable"].ToString() != "")
            {
                if ((dr["zfb_enable"].ToString() == "1") || (dr["zfb_enable"].ToString().ToLower() == "true"))
                {
                    model.zfb_enable = true;
                }
                else
                {
                    model.zfb_enable = false;
                }
            }
            if (dr["enable_consume_password"].ToString() != "")
            {
                model.enable_consume_password = int.Parse(dr["enable_consume_password"].ToString());
            }
            if (dr["restart_type"].ToString() != "")
            {
                // restart_type is read as a flag, so a stored 2 gives the text "2" and therefore
                // false; only 1 or true gives true.
                if ((dr["restart_type"].ToString() == "1") || (dr["restart_type"].ToString().ToLower() == "true"))
                {
                    model.restart_type = true;
                }
                else
                {
                    model.restart_type = false;
                }
            }
            // restart_time is copied as text, with no time parsing.
            model.restart_time = dr["restart_time"].ToString();
            if (dr["realtime_to_offline_out_time"].ToString() != "")
            {
                model.realtime_to_offline_out_time = int.Parse(dr["realtime_to_offline_out_time"].ToString());
            }
            if (dr["consume_communication_out_time"].ToString() != "")
            {
                model.consume_communication_out_time = int.Parse(dr["consume_communication_out_time"].ToString());
            }
            if (dr["cosine_default"].ToString() != "")
            {
                // decimal.Parse uses the current culture, as does the ToString that produced the
                // text. A value of 0.85 therefore round-trips under a culture with either a dot or
                // a comma as decimal separator.
                model.cosine_default = decimal.Parse(dr["cosine_default"].ToString());
            }
            if (dr["live_test"].ToString() != "")
            {
                if ((dr["live_test"].ToString() == "1") || (dr["live_test"].ToString().ToLower() == "true"))
                {
                    model.live_test = true;
                }
                else
                {
                    model.live_test = false;
                }
            }
            if (dr["sys_dormancy_time"].ToString() != "")
            {
                model.sys_dormancy_time = int.Parse(dr["sys_dormancy_time"].ToString());
            }
            if (dr["depth_perception"].ToString() != "")
            {
                model.depth_perception = int.Parse(dr["depth_perception"].ToString());
            }
            model.title = dr["title"].ToString();
            if (dr["qrcode_switch"].ToString() != "")
            {
                if ((dr["qrcode_switch"].ToString() == "1") || (dr["qrcode_switch"].ToString().ToLower() == "true"))
                {
                    model.qrcode_switch = true;
                }
                else
                {
                    model.qrcode_switch = false;
                }
            }
            if (dr["pot_test"].ToString() != "")
            {
                if ((dr["pot_test"].ToString() == "1") || (dr["pot_test"].ToString().ToLower() == "true"))
                {
                    model.pot_test = true;
                }
                else
                {
                    model.pot_test = false;
                }
            }
            if (dr["qr_code_pass"].ToString() != "")
            {
                if ((dr["qr_code_pass"].ToString() == "1") || (dr["qr_code_pass"].ToString().ToLower() == "true"))
                {
                    model.qr_code_pass = true;
                }
                else
                {
                    model.qr_code_pass = false;
                }
            }
            // CCLimit1 to CCLimit4 and CCXFTye1 to CCXFTye4 are parsed as int, and CCDE1 to CCDE4
            // as decimal. Text with a fraction in one of the int columns, such as "3.0", makes
            // int.Parse throw.
            if (dr["CCLimit1"].ToString() != "")
            {
                model.CCLimit1 = int.Parse(dr["CCLimit1"].ToString());
            }
            if (dr["CCLimit2"].ToString() != "")
            {
                model.CCLimit2 = int.Parse(dr["CCLimit2"].ToString());
            }
            if (dr["CCLimit3"].ToString() != "")
            {
                model.CCLimit3 = int.Parse(dr["CCLimit3"].ToString());
            }
            if (dr["CCLimit4"].ToString() != "")
            {
                model.CCLimit4 = int.Parse(dr["CCLimit4"].ToString());
            }
            if (dr["CCDE1"].ToString() != "")
            {
                model.CCDE1 = decimal.Parse(dr["CCDE1"].ToString());
            }
            if (dr["CCDE2"].ToString() != "")
            {
                model.CCDE2 = decimal.Parse(dr["CCDE2"].ToString());
            }
            if (dr["CCDE3"].ToString() != "")
            {
                model.CCDE3 = decimal.Parse(dr["CCDE3"].ToString());
            }
            // admin_pwd is copied as text, so a DBNull becomes an empty string.
            model.admin_pwd = dr["admin_pwd"].ToString();
            if (dr["CCDE4"].ToString() != "")
            {
                model.CCDE4 = decimal.Parse(dr["CCDE4"].ToString());
            }
            if (dr["CCXFTye1"].ToString() != "")
            {
                model.CCXFTye1 = int.Parse(dr["CCXFTye1"].ToString());
            }
            if (dr["CCXFTye2"].ToString() != "")
            {
                model.CCXFTye2 = int.Parse(dr["CCXFTye2"].ToString());
            }
            if (dr["CCXFTye3"].ToString() != "")
            {
                model.CCXFTye3 = int.Parse(dr["CCXFTye3"].ToString());
            }
            if (dr["CCXFTye4"].ToString() != "")
            {
                model.CCXFTye4 = int.Parse(dr["CCXFTye4"].ToString());
            }
            if (dr["Modifytime"].ToString() != "")
            {
                // DateTime.Parse reads back the current-culture text of the date. The default
                // DateTime text has no fractional seconds, so Modifytime keeps whole seconds and
                // loses milliseconds. The same applies to DeleteDate.
                model.Modifytime = DateTime.Parse(dr["Modifytime"].ToString());
            }
            if (dr["Deleted"].ToString() != "")
            {
                // Deleted is mapped like the other flags. GetModel does not filter on it, so a row
                // with Deleted set is still returned by ID.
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
                // A DBNull DeleteDate leaves the model's default value.
                model.DeleteDate = DateTime.Parse(dr["DeleteDate"].ToString());
            }
            if (dr["consume_type"].ToString() != "")
            {
                model.consume_type = int.Parse(dr["consume_type"].ToString());
            }
            if (dr["fix_money"].ToString() != "")
            {
                model.fix_money = decimal.Parse(dr["fix_money"].ToString());
            }
            // groups and groupNameS are copied as plain text, with no splitting.
            model.groups = dr["groups"].ToString();
            model.groupNameS = dr["groupNameS"].ToString();
            if (dr["per_maxconsume"].ToString() != "")
            {
                // per_maxconsume, like fix_money, goes through the same culture-dependent
                // decimal.Parse as cosine_default.
                model.per_maxconsume = decimal.Parse(dr["per_maxconsume"].ToString());
            }
            return model;
        }

        #region  神经厂缓存机制

        public Model.WelleTra.cyFaceFeeRule GetModelCache60(int ID)
        {
            // For example, ID 7 with prefix "[Main].dbo." gives the key
            // "cyFaceFeeRule_7_[Main].dbo.".
            string ModelKey = string.Format("cyFaceFeeRule_{0}_{1}", ID, ThisDBName);
            Model.WelleTra.cyFaceFeeRule model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(ModelKey);
                if (objModel == null)
                {
                    // The caller gets null either when GetModel returns null or when the parsing
                    // throws and the exception is caught below.
                    model = GetModel(ID);
                    // The model is stored with an absolute expiry five minutes from now and a zero
                    // TimeSpan.
                    LTP.Common.DataCache.SetCache(ModelKey, model, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.WelleTra.cyFaceFeeRule)objModel;
                }
            }
            catch (Exception e)
            {
            }
            // Exceptions from the query or from RowToModel are discarded, null is returned, and
            // nothing is cached.
            return model;
        }

        #endregion  神经厂缓存机制
    }
}
