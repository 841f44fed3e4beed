/*
 * Renders a work item's worklist status as an image with alternate text in a table cell. The
 * seven-argument AddContentToCell takes the item's text for the column and passes it to the
 * six-argument overload, then adds a hover handler. That overload parses the text into
 * WorklistStatus and picks an image through PriorityImageName. It also keeps the raw text in a
 * hidden label and adds a yellow border when the filter matches. The layout follows
 * PriorityColumn, but every choice is keyed on status values instead of numbers.
 */
using System;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
	[System.Serializable]
	public class StatusColumn : ColumnInformation
	{
        public StatusColumn() { }
        public StatusColumn(string pName) : base(pName) { }
		public StatusColumn(string pName, string pFriendlyName) : base(pName, pFriendlyName) { }
        public StatusColumn(string pName, string pFriendlyName, bool pVisible, string pServerName) : base(pName, pFriendlyName, pVisible, pServerName) { }

		public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell, string pColumn
                    , string pFilter, string pSelectedColumn
                    , SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem pItem, string ClientID)
		{
			string tmpValue = pItem.TextForGivenColumn(pColumn, pConfiguration);
			this.AddContentToCell(ref pCell, pConfiguration, pColumn, tmpValue, pFilter, pSelectedColumn);
            pCell.Attributes.Add("onmouseover", "this.parentNode.className='" + pConfiguration.Styles.HoverOver + " " + pConfiguration.Styles.TableCell + "';");
		}

        public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell
                                            , SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, string pColumn
                                            , string pCellText, string pFilter, string pSelectedColumn)
        {
            System.Web.UI.WebControls.Image tmpImage = new System.Web.UI.WebControls.Image();
            // Enum.Parse accepts a member name such as 'Available' or numeric text, with
            // case-sensitive matching; an unknown name throws. Numeric text outside the defined
            // members parses without error and reaches the default branches below.
            SourceCode.Workflow.Client.WorklistStatus tmpStatus = (SourceCode.Workflow.Client.WorklistStatus)Enum.Parse(typeof(SourceCode.Workflow.Client.WorklistStatus), pCellText);
            tmpImage.ImageUrl = pConfiguration.ImageFolderRelativePath + PriorityImageName(tmpStatus);

            // Each of the five listed statuses gets its own alternate text; any other parsed value
            // leaves AlternateText unset.
            if (tmpStatus == SourceCode.Workflow.Client.WorklistStatus.Allocated)
            { 
                tmpImage.AlternateText = "Allocated"; 
            }
            else if (tmpStatus == SourceCode.Workflow.Client.WorklistStatus.Available)
            {
                tmpImage.AlternateText = "Available";
            }
            else if (tmpStatus == SourceCode.Workflow.Client.WorklistStatus.Completed)
            {
                tmpImage.AlternateText = "Completed";
            }
            else if (tmpStatus == SourceCode.Workflow.Client.WorklistStatus.Open)
            {
                tmpImage.AlternateText = "Open";
            }
            else if (tmpStatus == SourceCode.Workflow.Client.WorklistStatus.Sleep)
            {
                tmpImage.AlternateText = "Sleep";
            }
            


            // The label keeps the raw status text among the cell's controls; setting Visible to
            // false stops it from rendering.
            System.Web.UI.WebControls.Label tmpLabel = new System.Web.UI.WebControls.Label();
            tmpLabel.Text = pCellText;
            pCell.Controls.Add(tmpLabel);
            tmpLabel.Visible = false;

            pCell.Controls.Add(tmpImage);
            
            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;

            // The filter is compared with the raw text, so a filter must match the string as
            // stored, for example 'Open'.
            if (TableHelper.FilterMatchesWithCell(pCellText, pFilter) && TableHelper.ColumnIsRelevant(pSelectedColumn, pColumn))
            {
                tmpImage.BorderColor = System.Drawing.Color.Yellow;
                tmpImage.BorderWidth = new System.Web.UI.WebControls.Unit("2px");
            }
            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;
        }

		/// <summary>
		/// Maps a status to one of the priority image files: Allocated to the low image, Available
		/// to the medium image, and Completed, Open and Sleep all to the high image. Any other
		/// value gets the not-available image.
		/// </summary>
		public static string PriorityImageName(SourceCode.Workflow.Client.WorklistStatus pPriority)
		{
			switch (pPriority)
			{
                case SourceCode.Workflow.Client.WorklistStatus.Allocated:
					return "WL_low_priority.gif";
                case SourceCode.Workflow.Client.WorklistStatus.Available:
					return "WL_medium_priority.gif";
                case SourceCode.Workflow.Client.WorklistStatus.Completed:
					return "WL_high_priority.gif";
                case SourceCode.Workflow.Client.WorklistStatus.Open:
                    return "WL_high_priority.gif";
                case SourceCode.Workflow.Client.WorklistStatus.Sleep:
                    return "WL_high_priority.gif";
				default:
					return "WL_na_priority.gif";
			}
		}
	}
}
