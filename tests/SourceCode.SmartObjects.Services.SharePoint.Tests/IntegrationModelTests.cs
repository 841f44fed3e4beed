using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;
using SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The list integration broker's (274) models that are built: the change query it posts for a
    /// list's webhook changes, and the general settings as the table its methods return.
    /// </summary>
    public class IntegrationModelTests
    {
        [Fact]
        public void ChangeQueryAsksForTheRequestedItemChanges()
        {
            var body = JObject.FromObject(new ChangeQueryRequest { Query = new ChangeQuery(ClientRequestedChangeType.AddedOrUpdated) });
            var query = (JObject)body["query"];

            Assert.Equal("SP.ChangeQuery", (string)query["__metadata"]["type"]);
            Assert.True((bool)query["Add"] && (bool)query["Update"] && (bool)query["Item"]);
            Assert.Equal("1000", (string)query["FetchLimit"]);

            var addOnly = new ChangeQuery(ClientRequestedChangeType.Add);
            Assert.True(addOnly.Add);
            Assert.False(addOnly.Update);
        }

        [Fact]
        public void SettingsTableHoldsEachSettingsKey()
        {
            var setting = new Setting { SettingID = Guid.NewGuid(), SiteUrl = "http://sp/sites/a", Key = "AppVersion", Value = "5.4", Type = "General" };

            var row = setting.ToDataTable().Rows[0];
            Assert.Equal("AppVersion", row["Key"]);
            Assert.Equal("http://sp/sites/a", row["SiteUrl"]);

            var table = new SettingList { Settings = new[] { setting, setting } }.ToDataTable();
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("AppVersion", table.Rows[1]["Key"]);
        }

        private class Setting : ISharePointSetting
        {
            public Guid SettingID { get; set; }
            public string SiteUrl { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
            public string Type { get; set; }
        }

        private class SettingList : ISharePointSettingsCollection
        {
            public IEnumerable<ISharePointSetting> Settings { get; set; }
        }
    }
}
