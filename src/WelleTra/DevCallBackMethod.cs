/*
 * Turns a device's callback results into status updates for the command that produced them. Each
 * handler builds a cyDevCmd from the cached device entry and reports through Updata, with status 1
 * for success or -100 for failure plus a message, always keyed by the callback's transaction_id.
 * DealAddperson and DealDeletePerson handle the whitelist entries one at a time, so an exception
 * on one entry is reported as a failure and the loop goes on to the next.
 */
using System;
using System.Data.SqlClient;
using Model.WelleTra;
using Model.WelleTra.DevBack;
using DBUtility;
using Newtonsoft.Json;
using LTP.Common;//请先添加引用
using Model;
namespace DAL.WelleTra
{
    /// <summary>
    /// 处理设备返回
    /// </summary>
    public class DevCallBackMethod
    {
        public static void DealAddperson(Model.WelleTra.DevBack.DevCallBack_Addperson obj, Model.LTPCache mac)
        {
            cyDevCmd devCmd = new cyDevCmd(mac, true);
            try
            {
                Whitelist tmpModel = null;
                // Every entry reports against the same transaction_id, so a callback with three
                // entries makes three Updata calls for one transaction, in list order.
                for (int i = 0; i < obj.whitelist.Count; i++)
                {
                    try
                    {
                        tmpModel = obj.whitelist[i];
                        // Codes missing from CodeEnum.dicError get the generic unknown-error
                        // update. Known codes carry their dictionary text into the message in the
                        // form "[code]:text".
                        if (CodeEnum.dicError.ContainsKey(tmpModel.result_code))
                        {
                            // When adding a person, 400 is the success code.
                            if (tmpModel.result_code == 400)
                            {
                                devCmd.Updata(1, obj.transaction_id, "执行成功");
                            }
                            else
                            {
                                // Code 401 counts as success only while Util.FaceCyMustPhoto is
                                // false. For example, 401 with the flag false gives status 1 with
                                // the no-photo note plus "[401]:" and its text, while with the
                                // flag true it gives -100.
                                if (tmpModel.result_code == 401 && !Util.FaceCyMustPhoto)
                                {
                                    devCmd.Updata(1, obj.transaction_id, "执行成功,但是人员无照片,"+ string.Format("[{0}]:{1}", tmpModel.result_code, CodeEnum.dicError[tmpModel.result_code]));
                                }
                                else
                                {
                                    devCmd.Updata(-100, obj.transaction_id, string.Format("[{0}]:{1}", tmpModel.result_code, CodeEnum.dicError[tmpModel.result_code]));
                                }
                            }
                        }
                        else
                        {
                            devCmd.Updata(-100, obj.transaction_id, "未知错误");
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches a fault on a single entry, such as a null entry in the list, and
                        // records the exception message so the next entry is still processed.
                        devCmd.Updata(-100, obj.transaction_id, string.Format("处理异常:{0}", e.Message));
                    }
                    finally
                    {

                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        public static void DealDeletePerson(Model.WelleTra.DevBack.DevCallBack_Addperson obj, Model.LTPCache mac)
        {
            cyDevCmd devCmd = new cyDevCmd(mac, true);
            try
            {
                Whitelist tmpModel = null;
                for (int i = 0; i < obj.whitelist.Count; i++)
                {
                    try
                    {
                        tmpModel = obj.whitelist[i];
                        // Unlike DealAddperson, deletion treats 0 as success and does not consult
                        // CodeEnum.dicError. Any other code is put into the failure text as a raw
                        // number.
                        if (tmpModel.result_code == 0)
                        {
                            devCmd.Updata(1, obj.transaction_id, "执行成功");
                        }
                        else
                        {
                            devCmd.Updata(-100, obj.transaction_id, "执行失败，错误码:" + tmpModel.result_code);
                        }
                    }
                    catch (Exception e)
                    {
                        devCmd.Updata(-100, obj.transaction_id, string.Format("处理异常:{0}", e.Message));
                    }
                    finally
                    {

                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        public static void DealParam(Model.WelleTra.DevBack.DevCallBack obj, Model.LTPCache mac)
        {
            cyDevCmd devCmd = new cyDevCmd(mac, true);
            try
            {
                // Success is reported as soon as the callback arrives, without checking anything
                // in obj beyond its transaction_id.
                devCmd.Updata(1, obj.transaction_id, "执行成功");
            }
            catch (Exception e)
            {
                // Reached only if the first Updata call throws. This second call reports -100, and
                // if it also throws, the exception leaves the method.
                devCmd.Updata(-100, obj.transaction_id, string.Format("处理异常:{0}", e.Message));
            }
            finally
            {

            }
        }
    }
}
