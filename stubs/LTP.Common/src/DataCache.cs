// Stand-in for the outside library LTP.Common (not served by any registry):
// the data cache the DAL and BLL call, kept in ASP.NET's HttpRuntime.Cache.
using System;
using System.Web;
using System.Web.Caching;

namespace LTP.Common
{
    public static class DataCache
    {
        public static object GetCache(string CacheKey)
        {
            return HttpRuntime.Cache[CacheKey];
        }

        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration)
        {
            SetCache(CacheKey, objObject, absoluteExpiration, Cache.NoSlidingExpiration);
        }

        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            if (objObject == null) { HttpRuntime.Cache.Remove(CacheKey); return; }
            HttpRuntime.Cache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }
    }
}
