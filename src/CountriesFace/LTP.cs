/*
 * Serves user and device lookups from two shared cache entries, refilling each from the database
 * when a lookup misses. SetUserInformationCache and SetDeviceInformationCache query the tables,
 * convert the rows with ModelConvertHelper, and store each list under a fixed key, for 60 and 120
 * minutes respectively. Each Get method reads its entry and searches it. On a missing entry or a
 * missing match it reloads once and searches again, returning null if the second try also fails.
 * The instance fields only hold intermediate values during a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LTP.Common;
namespace DAL.CountriesFace
{
    public class LTP
    {
        /// <summary>
        /// Fixed cache key shared by every instance, so all of them read and refill one user list.
        /// </summary>
        private static readonly string UserInformationCache = "UserInformationCache";
        List<Model.CountriesFace.UserInformation> UserInformationList = null;
        object ObjectUserInformation = null;
        public void SetUserInformationCache()
        {
            // If the query or conversion throws, the exception is swallowed and the existing cache
            // entry is left unchanged, so callers see the old list or a miss.
            try
            {
                UserInformationList = new List<Model.CountriesFace.UserInformation>();
                // Only rows with DeleteState=1 and UserType=2 are cached, so other users are never
                // found by the lookups below.
                string Sql = "SELECT  Account,Password,Token,CompanyId,CompanyCode  FROM dbo.UserInformation WHERE DeleteState=1 and  UserType=2";
                var ds = DBUtility.DbHelperSQL.Query(Sql);
                var table = ds.Tables[0];
                UserInformationList = DBUtility.Util.ModelConvertHelper<Model.CountriesFace.UserInformation>.ConvertToModel(table);
              
                // global:: is needed because inside this class the name LTP means the class, not
                // the LTP.Common namespace.
                global::LTP.Common.DataCache.SetCache(UserInformationCache, UserInformationList, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
               
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        ///获取缓存中所有用户数据
        /// </summary>
        /// <param name="Account"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public Model.CountriesFace.UserInformation GetUserInformationCache(string Account,string Password)
        {
            // Example: a user absent from the cached list but present in the table misses on the
            // first search. The cache is then reloaded, and the second search returns the user. If
            // the reload fails or the user is not in the table, null is returned.
            Model.CountriesFace.UserInformation UserInformation = null;
            UserInformationList = new List<Model.CountriesFace.UserInformation>();
            ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
            UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
            if (UserInformationList != null)
            {
                // Account and Password are compared with string.Equals, which is ordinal and
                // case-sensitive, so both must match exactly.
                var UserInformation1 = (from user in UserInformationList where user.Account.Equals(Account) && user.Password.Equals(Password) select user).FirstOrDefault();
                if (UserInformation1 != null)
                {
                    UserInformation = UserInformation1;
                }
                else
                {
                    // A miss on a cached list may mean the user was added after the list was
                    // loaded, so the cache is refilled before the final search.
                    SetUserInformationCache();
                    ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
                    UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
                    if (UserInformationList != null)
                    {
                        var UserInformation2 = (from user in UserInformationList where user.Account.Equals(Account) && user.Password.Equals(Password) select user).FirstOrDefault();
                        if (UserInformation2 != null)
                        {
                            UserInformation = UserInformation2;
                        }
                        else
                        {
                            UserInformation = null;
                        }
                    }
                    else
                    {
                        UserInformation = null;
                    }
                }
            }
            else
            {
                // A missing entry, whether expired or never set, also triggers a reload and one
                // more search.
                SetUserInformationCache();
                UserInformationList = new List<Model.CountriesFace.UserInformation>();
                ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
                UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
                if (UserInformationList != null)
                {
                    var UserInformation3 = (from user in UserInformationList where user.Account.Equals(Account) && user.Password.Equals(Password) select user).FirstOrDefault();
                    if (UserInformation3 != null)
                    {
                        UserInformation = UserInformation3;
                    }
                    else
                    {
                        UserInformation = null;
                    }
                }
                else
                {
                    UserInformation = null;
                }
            }
            return UserInformation;
        }
        /// <summary>
        ///获取缓存中所有用户数据
        /// </summary>
        /// <param name="Account"></param>
        /// <returns></returns>
        public Model.CountriesFace.UserInformation GetUserInformationCache(string Account)
        {
            // Same lookup by Account alone; the first user with that Account in list order is
            // returned.
            Model.CountriesFace.UserInformation UserInformation = null;
            UserInformationList = new List<Model.CountriesFace.UserInformation>();
            ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
            UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
            if (UserInformationList != null)
            {
                
                var UserInformation1 = (from user in UserInformationList where user.Account.Equals(Account) select user).FirstOrDefault();
                if (UserInformation1 != null)
                {
                    UserInformation = UserInformation1;
                }
                else
                {
                    // Each lookup of an account that is not in the table reruns the query.
                    SetUserInformationCache();
                    ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
                    UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
                    if (UserInformationList != null)
                    {
                        var UserInformation2 = (from user in UserInformationList where user.Account.Equals(Account) select user).FirstOrDefault();
                        if (UserInformation2 != null)
                        {
                            UserInformation = UserInformation2;
                        }
                        else
                        {
                            UserInformation = null;
                        }
                    }
                    else
                    {
                        UserInformation = null;
                    }
                }
            }
            else
            {
                SetUserInformationCache();
                UserInformationList = new List<Model.CountriesFace.UserInformation>();
                ObjectUserInformation = global::LTP.Common.DataCache.GetCache(UserInformationCache);
                UserInformationList = (List<Model.CountriesFace.UserInformation>)ObjectUserInformation;
                if (UserInformationList != null)
                {
                    var UserInformation3 = (from user in UserInformationList where user.Account.Equals(Account) select user).FirstOrDefault();
                    if (UserInformation3 != null)
                    {
                        UserInformation = UserInformation3;
                    }
                    else
                    {
                        UserInformation = null;
                    }
                }
                else
                {
                    UserInformation = null;
                }
            }
            return UserInformation;
        }
        #region  Device
        /// <summary>
        /// Scratch fields for the device lookup, overwritten at the start of each call.
        /// </summary>
        private List<Model.CountriesFace.Device> DeviceInformationList = null;
        private object ObjectDeviceInformation = null;
        /// <summary>
        /// Fixed cache key shared by every instance for the device list.
        /// </summary>
        private static readonly string DeviceCache = "DeviceCache";
        public void SetDeviceInformationCache()
        {
            try
            {
                DeviceInformationList = new List<Model.CountriesFace.Device>();
                // Joins each device to its ProjectInformation row by CompanyId, adding HttpUrl and
                // UnregisteredUrl, and keeps only rows that pass the DeleteState, DevicState and
                // DeleteFlag filters. The list is cached for 120 minutes, and load errors are
                // swallowed as in SetUserInformationCache.
                string Sql = "select  D.DeviceName,D.DeviceNumber,D.DeviceAreaName,D.CompanyId,D.CompanyCode,P.HttpUrl ,P.UnregisteredUrl\r\nfrom ProjectInformation as P inner join  Device  as d ON P.ID=D.CompanyId\r\nWHERE  DeleteState=1 AND DevicState=1  and d.DeleteFlag=0";
                var ds = DBUtility.DbHelperSQL.Query(Sql);
                var table = ds.Tables[0];
                DeviceInformationList = DBUtility.Util.ModelConvertHelper<Model.CountriesFace.Device>.ConvertToModel(table);
                global::LTP.Common.DataCache.SetCache(DeviceCache, DeviceInformationList, DateTime.Now.AddMinutes(120), TimeSpan.Zero); 
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        ///获取缓存中的设备数据
        /// </summary>
        /// <param name="DeviceNumber"></param>
        /// <returns></returns>
        public Model.CountriesFace.Device GetDeviceInformationCache(string DeviceNumber)
        {
            // Looks up one device by exact DeviceNumber, following the same search, reload and
            // retry pattern as GetUserInformationCache.
            Model.CountriesFace.Device Device = null;
            DeviceInformationList = new List<Model.CountriesFace.Device>();
            ObjectDeviceInformation = global::LTP.Common.DataCache.GetCache(DeviceCache);
            DeviceInformationList = (List<Model.CountriesFace.Device>)ObjectDeviceInformation;
            if (DeviceInformationList != null)
            {
                 
                var Device1 = (from device in DeviceInformationList where device.DeviceNumber.Equals(DeviceNumber) select device).FirstOrDefault();
                if (Device1 != null)
                {
                    Device= Device1;
                }
                else
                {
                    // A number missing from the cached list triggers a reload, so each lookup of a
                    // number not in the table reruns the join query.
                    SetDeviceInformationCache();
                    ObjectDeviceInformation = global::LTP.Common.DataCache.GetCache(DeviceCache);
                    DeviceInformationList = (List<Model.CountriesFace.Device>)ObjectDeviceInformation;
                    if (DeviceInformationList  != null)
                    {
                        var Device2 = (from device in DeviceInformationList where device.DeviceNumber.Equals(DeviceNumber) select device).FirstOrDefault();
                        if (Device2 != null)
                        {
                            Device = Device2;
                        }
                        else
                        {
                            Device = null;
                        }
                    }
                    else
                    {
                        Device = null;
                    }
                }
            }
            else
            {
                // With no cache entry the list is loaded and searched once; if the reload left no
                // entry, Device stays null.
                SetDeviceInformationCache();
                DeviceInformationList = new List<Model.CountriesFace.Device>();
                ObjectDeviceInformation = global::LTP.Common.DataCache.GetCache(DeviceCache);
                DeviceInformationList = (List<Model.CountriesFace.Device>)ObjectDeviceInformation;
                if (DeviceInformationList != null)
                {
                    var Device3 = (from device in DeviceInformationList where device.DeviceNumber.Equals(DeviceNumber) select device).FirstOrDefault();
                    if (Device3 != null)
                    {
                        Device = Device3;
                    }
                    else
                    {
                        Device = null;
                    }
                }
            }
            return Device;
        }
        #endregion
    }
}
