/*
 * Renders a work item's priority as an image in a table cell. The seven-argument AddContentToCell
 * gets the item's text for the column, passes it to the six-argument overload, then adds a hover
 * handler. That overload turns the text into a number, picks the image file through
 * PriorityImageName and sets matching alternate text. It also keeps the raw text in a hidden label
 * and borders the image in yellow when the cell matches the active filter.
 */
using System;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
	[System.Serializable]
	public class PriorityColumn : ColumnInformation
	{
        public PriorityColumn() { }
        public PriorityColumn(string pName) : base(pName) { }
		public PriorityColumn(string pName, string pFriendlyName) : base(pName, pFriendlyName) { }
        public PriorityColumn(string pName, string pFriendlyName, bool pVisible, string pServerName) : base(pName, pFriendlyName, pVisible, pServerName) { }

		public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell, string pColumn
            , string pFilter, string pSelectedColumn, SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem pItem, string ClientID)
		{
			string tmpValue = pItem.TextForGivenColumn(pColumn, pConfiguration);
            this.AddContentToCell(ref pCell, pConfiguration, pColumn, tmpValue, pFilter, pSelectedColumn);

            // On mouse-over, the row's class becomes the hover style followed by the normal cell
            // style, both taken from the configuration.
            pCell.Attributes.Add("onmouseover", "this.parentNode.className='" + pConfiguration.Styles.HoverOver + " " + pConfiguration.Styles.TableCell + "';");

        }

        public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell
                                            , SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, string pColumn
                                            , string pCellText, string pFilter, string pSelectedColumn)
        {
            System.Web.UI.WebControls.Image tmpImage = new System.Web.UI.WebControls.Image();
            // Convert.ToInt32 needs numeric text, and non-numeric text throws before any control
            // is added. For example, '1' gives WL_medium_priority.gif.
            tmpImage.ImageUrl = pConfiguration.ImageFolderRelativePath + Tables.Columns.PriorityColumn.PriorityImageName(Convert.ToInt32(pCellText));

            // The alternate text is chosen by exact string comparison with '2', '1' and '0', while
            // the image was chosen by the converted number.
            switch (pCellText)
            { 
                case "2":
                    tmpImage.AlternateText = "Low Priority"; break;
                case "1":
                    tmpImage.AlternateText = "Normal Priority"; break;
                case "0":
                    tmpImage.AlternateText = "High Priority"; break;                
                default:
                    tmpImage.AlternateText = "Priority Not Available"; break;

            }
            
            // The label keeps the raw value among the cell's controls; setting Visible to false
            // stops it from rendering.
            System.Web.UI.WebControls.Label tmpLabel = new System.Web.UI.WebControls.Label();
            tmpLabel.Text = pCellText;
            pCell.Controls.Add(tmpLabel);
            tmpLabel.Visible = false;

            pCell.Controls.Add(tmpImage);

            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;

            // The 2px yellow border is added only when TableHelper reports that the text matches
            // the filter and that this column is the selected one.
            if (TableHelper.FilterMatchesWithCell(pCellText, pFilter) && TableHelper.ColumnIsRelevant(pSelectedColumn, pColumn))
            {
                tmpImage.BorderColor = System.Drawing.Color.Yellow;
                tmpImage.BorderWidth = new System.Web.UI.WebControls.Unit("2px");
            }
            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;
        }
		
		/// <summary>
		/// Maps 0, 1 and 2 to the high, medium and low priority images, and any other number to the
		/// not-available image.
		/// </summary>
		public static string PriorityImageName(int pPriority)
		{
			switch (pPriority)
			{
				case 2:
					return "WL_low_priority.gif";
				case 1:
					return "WL_medium_priority.gif";
				case 0:
					return "WL_high_priority.gif";
				default:
					return "WL_na_priority.gif";
			}
		}
	}
}
