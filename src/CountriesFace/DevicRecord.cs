/*
 * Stores one device execution record in the DevicRecord table, at most once per TaskID.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace DAL.CountriesFace
{
    public class DevicRecord
    {
        /// <summary>
        /// 添加设备执行记录（同一任务只添加一次）
        /// </summary>
        /// <param name="model"></param>
        public void Add(Model.CountriesFace.DevicRecord model)
        {
            // The existence check and the insert run as one batch, so a second call with an
            // existing TaskID changes nothing.
            string sql = " if not exists(select * from DevicRecord where TaskID=@TaskID) " +
                " begin " +
                " INSERT INTO DevicRecord" +
                " ([CmdType]"+
                "           ,[JsonText]"+
                "           ,[DeviceNumber]"+
                "           ,[AddTime]"+
                "           ,[TaskID]"+
                "           ,[State])"+
     "     VALUES"+
    "           (@CmdType"+
    "           ,@JsonText"+
    "           ,@DeviceNumber"+
    "           ,@AddTime"+
    "           ,@TaskID"+
    "           ,@State)" +
    "end";
            // A null CmdType or State is sent as DBNull. Convert.ToString turns null text fields
            // into empty strings, and AddTime is sent as text for the server to convert. The
            // scalar returned by GetSingle is discarded.
            SqlParameter[] parameters = {
                    new SqlParameter("@CmdType", (object)model.ComType ?? DBNull.Value),
                    new SqlParameter("@JsonText", Convert.ToString((object)model.JsonText)),
                    new SqlParameter("@DeviceNumber", Convert.ToString((object)model.DeviceNumber)),
                    new SqlParameter("@AddTime", Convert.ToString((object)model.AddTime)),
                    new SqlParameter("@TaskID", Convert.ToString((object)model.TaskID)),
                    new SqlParameter("@State", (object)model.State ?? DBNull.Value)};
            DBUtility.DbHelperSQL.GetSingle(sql, parameters);
        }

    }
}
