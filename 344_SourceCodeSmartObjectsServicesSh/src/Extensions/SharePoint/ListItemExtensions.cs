namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Data;
    using global::System.Globalization;
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;

    /// <summary>
    /// This class contains extension methods for <see cref="ListItem"/>.
    /// </summary>
    public static class ListItemExtensions
    {
        #region Fields

        internal const string FULLWEBURL = "{FULLWEBURL}";
        internal const string LISTNAME = "{LISTNAME}";
        internal const string LISTURL = "{LISTURL}";
        internal const string LISTID = "{LISTID}";
        internal const string FORMSURL = "{FORMSURL}";
        internal const string CONTENTTYPENAME = "{CONTENTTYPENAME}";
        internal const string CONTENTTYPEURL = "{CONTENTTYPEURL}";
        internal const string CONTENTTYPEID = "{CONTENTTYPEID}";
        internal const string LISTITEMID = "{LISTITEMID}";
        internal const string DOCUMENTURL = "{DOCUMENTURL}";
        internal const string DOCUMENTNAME = "{DOCUMENTNAME}";
        internal const string DOCUMENTSETNAME = "{DOCUMENTSETNAME}";
        internal const string FOLDERURL = "{FOLDERURL}";
        internal const string LinkToItem = FULLWEBURL + @"/" + LISTURL + @"/DispForm.aspx?ID=" + LISTITEMID;
        internal const string LinktoDocument = FULLWEBURL + @"/" + DOCUMENTURL;
        internal const string LinktoDocumentSet = FULLWEBURL + @"/" + LISTNAME + @"/Forms/" + CONTENTTYPENAME + @"/docsethomepage.aspx?ID=" + LISTITEMID + @"&List=" + LISTID + @"&RootFolder=" + FOLDERURL;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the link to item value used for add/update list item operations in SmartForm.
        /// </summary>
        /// <param name="listItem">The list item for which to retrieve the link value to item.</param>
        /// <param name="contextSiteUrl">The context site URL.</param>
        /// <param name="escapeUrl">
        ///     Indicates whether the URL is escaped.
        ///     <para>True</para>
        ///     <para>False</para>
        /// </param>
        /// <returns>A <see cref="System.String"/> representing the link to item value.</returns>
        public static string GetLinkToItemValue(this ListItem listItem, string contextSiteUrl, bool escapeUrl)
        {
            // The two branches differ only in the final step: escaping the whole URL or unescaping
            // it. The web URL is substituted first so its value sits in place before the escape or
            // unescape runs on the full string.
            if (escapeUrl)
            {
                return LinkToItem
                        .Replace(FULLWEBURL, contextSiteUrl)
                        .Replace(LISTURL, listItem.ParentList.RootFolder.ServerRelativeUrl.GetFormattedRelativeUrl(false, false))
                        .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture)).EscapeUrl();
            }

            return LinkToItem
                   .Replace(FULLWEBURL, contextSiteUrl)
                   .Replace(LISTURL, listItem.ParentList.RootFolder.ServerRelativeUrl.GetFormattedRelativeUrl(false, false))
                   .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture)).UnEscapeUrl();
        }

        /// <summary>
        /// Builds the Id and LinkToItem result table based on the specified context site URL and <see cref="ListItem"/>.
        /// </summary>
        /// <param name="item">The list item.</param>
        /// <param name="contextSiteUrl">The context site URL.</param>
        /// <returns>A <see cref="DataTable"/>.</returns>
        public static DataTable BuildIdAndLinkToItemResultTable(this ListItem item, string contextSiteUrl)
        {
            // Disposing the table at the end of the using block does not stop the returned table
            // from being used, since a DataTable holds no unmanaged state.
            using (DataTable table = new DataTable("ResultTable") { Locale = CultureInfo.InvariantCulture })
            {
                // A null item gives a named table with no columns and no rows, not null.
                if (item == null)
                {
                    return table;
                }

                // NewRow is called before the columns are added, yet the indexers below still work
                // on this row because the columns are added while it is detached.
                DataRow row = table.NewRow();

                table.Columns.Add("ID");
                table.Columns.Add("LinkToItem");

                row["ID"] = item.Id.ToString(CultureInfo.InvariantCulture);
                // The link is built unescaped.
                row["LinkToItem"] = GetLinkToItemValue(item, contextSiteUrl, false);

                table.Rows.Add(row);

                return table;
            }
        }

        #endregion
    }
}
