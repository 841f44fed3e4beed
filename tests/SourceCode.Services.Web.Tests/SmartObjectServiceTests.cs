using System.Collections.Generic;
using SmartObjectService.Web.DataContexts;
using SourceCode.Web.Api.Common.Caching;
using Xunit;

namespace SourceCode.Services.Web.Tests
{
    public class SmartObjectServiceTests
    {
        [Fact]
        public void ASettingsReloadTurnsUnreadableFlagsOffAndKeepsAnUnreadablePageSize()
        {
            var settings = new SmartObjectSettingsContext(null) { PageSize = 50, PagingEnabled = true };
            var cache = new ApplicationCache();
            cache.AddOrUpdate("Settings", new Dictionary<string, string>
            {
                ["odata_ENABLE"] = "true",
                ["odata_PAGING"] = "sometimes",
                ["odata_PAGE_SIZE"] = "many",
            });

            SmartObjectSettingsContext.Reload(cache, settings);

            Assert.True(settings.IsEnabled);
            Assert.False(settings.PagingEnabled);
            Assert.Equal(50, settings.PageSize);
        }
    }
}
