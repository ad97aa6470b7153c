/*
 * Appends one user execution log row to ExecutiveCondition through DbHelperSQL.GetSingle, with no
 * duplicate check.
 */
using System;
using System.Data.SqlClient;
namespace DAL.CountriesFace
{/// <summary>
 /// 用户执行日志
 /// </summary>
    public class ExecutiveCondition
    {
        /// <summary>
        /// 添加一条用户执行日志
        /// </summary>
        /// <param name="model"></param>
        public void Add(Model.CountriesFace.ExecutiveCondition model)
        {
            string sql = "INSERT INTO ExecutiveCondition (CmdType,DeviceNumber,AddTime\r\n,TaskID,Account)VALUES (@CmdType,@DeviceNumber,@AddTime,@TaskID,@Account)";
            // A null CmdType is sent as DBNull. Convert.ToString makes null strings empty, and
            // AddTime is passed as text for the server to convert into the column type.
            SqlParameter[] parameters = {
                    new SqlParameter("@CmdType", (object)model.ComType ?? DBNull.Value),
                    new SqlParameter("@DeviceNumber", Convert.ToString((object)model.DeviceNumber)),
                    new SqlParameter("@AddTime", Convert.ToString((object)model.AddTime)),
                    new SqlParameter("@TaskID", Convert.ToString((object)model.TaskID)),
                    new SqlParameter("@Account", Convert.ToString((object)model.Account))};
            DBUtility.DbHelperSQL.GetSingle(sql, parameters);
        }

    }
}
