using System;
using System.Threading;
using System.Web;
using System.Web.Caching;
using SourceCode.Forms.Caching;
using Xunit;

namespace SourceCode.Forms.Site.Tests
{
    public class CacheTests
    {
        private static CacheConfiguration SlidingConfiguration(TimeSpan initialDuration)
            => new CacheConfiguration("H6Test_{0}", "H6Test.Cache", true, initialDuration, TimeSpan.FromMinutes(5), CacheItemPriority.Normal, HttpCacheability.Server, true, false);

        /// <summary>
        /// A single-value cache read after its expiry, before the timer drops it, gives no value; the read does not
        /// revive it through the sliding expiry.
        /// </summary>
        [Fact]
        public void ExpiredValueIsNotRevivedByARead()
        {
            using (var cache = new Cache<string>(SlidingConfiguration(TimeSpan.FromMinutes(1)), "value"))
            {
                cache.Expires = DateTime.Now;

                Assert.Null(cache.Item);
            }
        }

        /// <summary>
        /// A keyed cache's entry read after its own expiry, before the timer removes it, gives no value.
        /// </summary>
        [Fact]
        public void ExpiredEntryIsNotRevivedByARead()
        {
            using (var cache = new Cache<string, string>(SlidingConfiguration(TimeSpan.FromMilliseconds(1))))
            {
                cache["key"] = "value";
                Thread.Sleep(20);

                Assert.Null(cache["key"]);
            }
        }
    }
}
