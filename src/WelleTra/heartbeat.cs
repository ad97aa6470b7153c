/*
 * Builds the JSON reply to a device heartbeat. The reply has an empty record list, the current
 * timestamp, an interval of 10000, a 32-length value from Util.GenerateRandomNumber, result
 * "0"/"OK", and the caller's transaction_id echoed back.
 */
using System;
using System.Data.SqlClient;
using Model.WelleTra;
using Model.WelleTra.DevBack;
using DBUtility;
using Newtonsoft.Json;
using System.Collections.Generic;
using Model;
namespace DAL.WelleTra
{
    public class heartbeat
    {
        public static string HetHeart(Model.WelleTra.heartbeat obj, Model.LTPCache mac)
        {
            string json = "";
            heartbeat_EmptyBack newmodel = new heartbeat_EmptyBack();
            newmodel.records = new List<string>();
            newmodel.time = Util.GetTimeStamp(DateTime.Now, false);
            newmodel.api = "heartbeat";
            newmodel.interval = 10000;
            newmodel.noncestr = Util.GenerateRandomNumber(32);
            newmodel.result_code = "0";
            newmodel.result_msg = "OK";
            // The sign is Util.GetMD5LowerCode of time, noncestr and mac.smCyFaceFeeRule.admin_pwd
            // joined with no separator, so "T", "N" and "P" are hashed as "TNP". A null
            // smCyFaceFeeRule throws here.
            newmodel.sign = Util.GetMD5LowerCode(string.Format("{0}{1}{2}", newmodel.time, newmodel.noncestr, mac.smCyFaceFeeRule.admin_pwd));
            newmodel.transaction_id = obj.transaction_id;
            json = Newtonsoft.Json.JsonConvert.SerializeObject(newmodel);
            return json;
        }
    }
}
