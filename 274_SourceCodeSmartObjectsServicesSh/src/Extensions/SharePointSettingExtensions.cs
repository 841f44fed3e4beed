/*
 * Turns one SharePoint setting, or every setting in a collection, into a DataTable with five
 * columns: SettingID as Guid, plus SiteUrl, Key, Value and Type as strings. Both methods build the
 * same schema separately, so a column added or renamed in one must be matched in the other.
 */
using System.Data;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions
{
	public static class SharePointSettingExtensions
	{
		public static DataTable ToDataTable(this ISharePointSetting setting)
		{
			var table = new DataTable
			{
				Columns =
                    {
                        { "SettingID", typeof(System.Guid) },
                        { "SiteUrl", typeof(string) },
                        { "Key", typeof(string) },
                        { "Value", typeof(string) },
                        { "Type", typeof(string) }
                    }
			};

			// NewRow only creates a row with the table's schema; the row belongs to the table only
			// after Rows.Add below.
			var row = table.NewRow();
			row["SettingID"] = setting.SettingID;
			row["SiteUrl"] = setting.SiteUrl;
			row["Key"] = setting.Key;
			row["Value"] = setting.Value;
			row["Type"] = setting.Type;

			table.Rows.Add(row);

			return table;
		}

		/// <summary>
		/// An empty collection yields a table with all five columns and no rows.
		/// </summary>
		public static DataTable ToDataTable(this ISharePointSettingsCollection settings)
		{
			var table = new DataTable();
			table.Columns.Add("SettingID", typeof(System.Guid));
			table.Columns.Add("SiteUrl", typeof(string));
			table.Columns.Add("Key", typeof(string));
			table.Columns.Add("Value", typeof(string));
			table.Columns.Add("Type", typeof(string));

			foreach (var item in settings.Settings)
			{
				var row = table.NewRow();
				row["SettingID"] = item.SettingID;
				row["SiteUrl"] = item.SiteUrl;
				row["Key"] = item.Key;
				row["Value"] = item.Value;
				row["Type"] = item.Type;

				table.Rows.Add(row);
			}

			return table;
		}
	}
}
