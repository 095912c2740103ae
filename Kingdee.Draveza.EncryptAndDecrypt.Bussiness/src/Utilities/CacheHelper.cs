/*
 * Wraps the process-wide default MemoryCache with a lookup and a store whose expiry policy is
 * chosen from the optional arguments. Set drops null values, and an absolute lifetime wins over a
 * sliding one when both are given.
 */
using System;
using System.Runtime.Caching;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// 缓存操作类
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// 内存缓存
        /// </summary>
        private static MemoryCache _memoryCache = MemoryCache.Default;

        /// <summary>
        /// 判断缓存是否存在
        /// </summary>
        /// <param name="key">缓存Key</param>
        /// <returns></returns>
        public static object GetOrDefault(string key)
        {
            // Returns null when the key is absent or its entry has expired.
            return _memoryCache.Get(key);
        }


        /// <summary>
        /// 设置缓存
        /// </summary>
        /// <param name="key">缓存Key</param>
        /// <param name="value">缓存Value</param>
        /// <param name="slidingExpireTime">相对过期时间</param>
        /// <param name="absoluteExpiration">绝对过期时间</param>
        public static void Set(string key, object value, TimeSpan? slidingExpireTime = null, TimeSpan? absoluteExpiration = null)
        {
            // MemoryCache does not store null values, so they are skipped here; any earlier entry
            // under the same key stays as it was.
            if (value == null)
            {
                return;
            }
            CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
            if (absoluteExpiration != null)
            {
                var absExpireTIme = DateTimeOffset.Now.Add(absoluteExpiration.Value);
                cacheItemPolicy.AbsoluteExpiration = absExpireTIme;
            }
            else
            {
                // With neither lifetime given, the entry expires a fixed 60 seconds after it is
                // set: set at 10:00:00, it is gone at 10:01:00 however often it is read.
                if (slidingExpireTime == null)
                {
                    var absExpireTIme = DateTimeOffset.Now.Add(System.TimeSpan.FromSeconds(60d));
                    cacheItemPolicy.AbsoluteExpiration = absExpireTIme;
                }
                else
                {
                    // A sliding lifetime restarts on each access, so an entry that is read often
                    // enough never expires.
                    cacheItemPolicy.SlidingExpiration = slidingExpireTime.Value;
                }
            }
            _memoryCache.Set(key, value, cacheItemPolicy);
        }
    }

}
