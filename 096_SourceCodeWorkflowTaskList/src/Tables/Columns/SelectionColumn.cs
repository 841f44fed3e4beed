/*
 * Renders the batch-selection checkbox for one work item row. The cell gets a raw checkbox input
 * whose attributes carry the item's serial number, server, batchable action names and original
 * destination. Its onclick calls the client-side SetupBatchActions with the configuration's style
 * classes, platform and folder paths, and with the control's ClientID. No text from the item's
 * column is used; the markup is built entirely from the item and the configuration.
 */
using System;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
	[System.Serializable]
	public class SelectionColumn : ColumnInformation
	{
        public SelectionColumn() { }
        public SelectionColumn(string pName) : base(pName) { }
		public SelectionColumn(string pName, string pFriendlyName) : base(pName, pFriendlyName) { }
        public SelectionColumn(string pName, string pFriendlyName, bool pVisible, string pServerName) : base(pName, pFriendlyName,
                pVisible, pServerName) { }

		public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell, string pColumn
                , string pFilter, string pSelectedColumn, SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem pItem, string ClientID)
		{
			pCell.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;

			// Only batchable actions are collected, trimmed and joined with commas. For example,
			// batchable 'Approve ' and 'Decline' with a non-batchable 'Redirect' give
			// 'Approve,Decline'. TrimEnd drops the trailing comma, and with no batchable action
			// the string stays empty.
			string actions = "";
			foreach (SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem.SerializableAction action in pItem.Actions)
			{
                if (action.Batchable)
                {
                    actions += action.Name.Trim() + ",";
                }
			}
			actions = actions.TrimEnd(",".ToCharArray());

            // The checkbox is disabled only when the item has no actions at all, so an item whose
            // actions are all non-batchable stays enabled with an empty actions attribute. Every
            // checkbox from one control shares the name ClientID_multipleselection. Each id is a
            // new Guid, so it differs on every render.
            pCell.Controls.Add(new System.Web.UI.LiteralControl("<input"
                                                                + (pItem.Actions.Count > 0 ? String.Empty : " disabled")
                                                                + " serial=\"" + pItem.SerialNumber + "\" k2server=\"" + pItem.K2Server
                                                                + "\" actions=\"" + actions
                                                                + "\" name=\"" + ClientID + "_multipleselection"
                                                                + "\" OriginalDestination=\"" + pItem.OriginalDestination
                                                                + "\" type=\"checkbox\" onclick=\"SetupBatchActions(" + "this"
                                                                + ", '" + pConfiguration.Styles.TableHeaderCell + "'"
                                                                + ", '" + pConfiguration.Styles.TableCell + "'"
                                                                + ", '" + pConfiguration.Styles.QuickSearch + "'"
                                                                + ", '" + pConfiguration.Styles.QuickSearchTitle + "'"
                                                                + ", '" + pConfiguration.Styles.Error + "'"
                                                                + ", '" + pConfiguration.Styles.BorderedCell + "'"
                                                                + ", '" + pItem.K2Server + "'"
                                                                + ", '" + pConfiguration.Criteria.Platform + "'"
                                                                + ", '" + pConfiguration.CSSFileRelativePath + "'"
                                                                + ", '" + pConfiguration.ImageFolderRelativePath + "'"                                                             
                                                                + ", '" + pConfiguration.JavascriptFolderRelativePath + "'"
                                                                + ", '" + pConfiguration.ASPFolderRelativePath
                                                                + "','" + ClientID + "');\""
                                                                + " id=\"" + System.Guid.NewGuid() + "\" />"));
            // This is the same row hover handler the other column types add.
            pCell.Attributes.Add("onmouseover", "this.parentNode.className='" + pConfiguration.Styles.HoverOver + " " + pConfiguration.Styles.TableCell + "';");
		}
	}
}
