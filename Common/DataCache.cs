/*
 * Wraps the ASP.NET application cache: reads return whatever is stored under the key, or null, and
 * a write either stores the value with the given expirations or removes the key.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace LTP.Common
{
    /// <summary>
    /// Cache helper over HttpRuntime.Cache.
    /// </summary>
    public static class DataCache
    {
        public static object GetCache(string CacheKey)
        {
            return HttpRuntime.Cache[CacheKey];
        }

        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            // A null value or an expiry that is already past removes the key rather than storing
            // anything. Cache.NoAbsoluteExpiration (DateTime.MaxValue) passes this test, while a
            // time one second ago does not.
            if (objObject == null || absoluteExpiration <= DateTime.Now)
            {
                HttpRuntime.Cache.Remove(CacheKey);
                return;
            }
            HttpRuntime.Cache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }
    }
}
