/*
 * Describes one task-list column (internal name, display name, visibility and server name) and
 * renders its cells. The item overload looks up the column's text on the work list item. It hands
 * that text to the text overload, which either highlights the filter match or shows plain encoded
 * text. It then adds hover and click script, so clicking any cell opens the item through
 * PerformRowAction. Subclasses override the item overload to render other content in the same
 * cell.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
    /// <summary>
    /// The attribute lets the runtime serializer persist the four private fields declared at the
    /// end of the class.
    /// </summary>
    [Serializable()]
    public class ColumnInformation
    {
        /// <summary>
        /// Gets called when the user wants to build the contents for a cell of this column type
        /// </summary>
        public virtual void AddContentToCell(ref TableCell pCell, string pColumn, string pFilter, string pSelectedColumn, TaskListConfigurationProperties pConfiguration, SerializableWorkListItem pItem, string ClientID)
        {
            // Content comes first: the column's text is resolved from the item, then rendered by
            // the text overload below before the event attributes are attached.
            this.AddContentToCell(ref pCell, pConfiguration, pColumn, pItem.TextForGivenColumn(pColumn, pConfiguration), pFilter, pSelectedColumn);

            // The hover script restyles the whole row, the cell's parent, by giving it both the
            // hover class and the normal cell class.
            pCell.Attributes.Add("onmouseover", "this.parentNode.className='" + pConfiguration.Styles.HoverOver + " " + pConfiguration.Styles.TableCell + "';");
            string sOriginalDestination = "";
            // The original destination is sent to the client only when it differs, ignoring case,
            // from the managed user, or from the current user when no managed user is set.
            // Example: no managed user, current user USER1 and destination user1 give an empty
            // string.
            if (
                (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != pItem.OriginalDestination.ToUpper()) ||
                ((pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") && Utils.GetCurrentUser(pConfiguration).ToUpper() != pItem.OriginalDestination.ToUpper())
               )
            {
                sOriginalDestination = pItem.OriginalDestination;
            }
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again. For example, a\b'c becomes a\\b\'c and stays inside its
            // single-quoted argument. OpenInNewWindow picks the window name, and a run of empty
            // arguments fills the positions before destination and managed user.
            pCell.Attributes.Add("onclick", "PerformRowAction(this, 'Open', " +
                                            (pConfiguration.OpenInNewWindow ?
                                                "'TaskWindow'" :
                                                 "'_self'") +
                                            ",'','','','','','','','','','','','" + sOriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "', '"+ (pConfiguration.Criteria.ManagedUser ?? "").Replace("\\","\\\\").Replace("'","\\'") + "');");
        }

        /// <summary>
        /// Gets called when a cell is going to be built for this column
        /// </summary>
        public virtual void AddContentToCell(ref TableCell pCell, TaskListConfigurationProperties pConfiguration, string pColumn, string pCellText, string pFilter, string pSelectedColumn)
        {
            pCell.Wrap = false;

            // Highlighting is used only when the filter matches the text and this column is the
            // selected one. The early return keeps the plain label from also being added.
            if (TableHelper.FilterMatchesWithCell(pCellText, pFilter) && TableHelper.ColumnIsRelevant(pSelectedColumn, pColumn) == true)
            {
                TableHelper.PopulateCellWithFilter(pCellText, pFilter, true, ref pCell);
                return;
            }
            // No Match setup regular text
            Label lNameLabel = new Label();
            lNameLabel.Style.Add(System.Web.UI.HtmlTextWriterStyle.Padding, "0 5 0");
            // The text is HTML-encoded, so any markup in task data shows as literal characters.
            lNameLabel.Text = HttpUtility.HtmlEncode(pCellText);
            pCell.Controls.Add(lNameLabel);
        }
        
        #region Constructors

        /// <summary>
        /// Leaves the strings null and Visible false, the field defaults.
        /// </summary>
        public ColumnInformation()
        {
        }

        /// <summary>
        /// The friendly name defaults to the name and the column is visible. A null name throws at
        /// ToString.
        /// </summary>
        public ColumnInformation(string pName)
        {
            mName = pName;
            mFriendlyName = pName.ToString();
            mVisible = true;
        }

        public ColumnInformation(string pName, string pFriendlyName)
        {
            mName = pName;
            mFriendlyName = pFriendlyName;
            mVisible = true;
        }

        public ColumnInformation(string pName, string pFriendlyName, bool pVisible)
        {
            mName = pName;
            mFriendlyName = pFriendlyName;
            mVisible = pVisible;
        }

        /// <summary>
        /// Only this constructor sets the server name; the others leave it null.
        /// </summary>
        public ColumnInformation(string pName, string pFriendlyName, bool pVisible, string pServerName)
        {
            mName = pName;
            mFriendlyName = pFriendlyName;
            mVisible = pVisible;
            mServerName = pServerName;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string FriendlyName
        {
            get { return mFriendlyName; }
            set { mFriendlyName = value; }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        public string ServerName
        {
            get { return mServerName; }
            set { mServerName = value; }
        }
        #endregion

        #region Data Members
        private string mName;
        private string mFriendlyName;
        private bool mVisible;
        private string mServerName;
        #endregion
    }
}
