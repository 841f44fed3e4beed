/*
 * Renders a work item's TrafficLightColor value (Available, Due or Overdue) as an image in a table
 * cell. The text for the column is converted to an int and cast to TrafficLightColor. That value
 * picks the image file and, through the enum's name, the alternate text. The raw text goes into a
 * hidden label, and the image gets a yellow border when the filter matches. The controls created
 * are kept in instance fields.
 */
using System;

namespace SourceCode.Workflow.TaskList.Tables.Columns
{
	[System.Serializable]
	public class TrafficLightColumn : ColumnInformation
	{
        public TrafficLightColumn() { }
        public TrafficLightColumn(string pName) : base(pName) { }
		public TrafficLightColumn(string pName, string pFriendlyName) : base(pName, pFriendlyName) { }
        public TrafficLightColumn(string pName, string pFriendlyName, bool pVisible, string pServerName) : base(pName, pFriendlyName, pVisible, pServerName) { }

        /// <summary>
        /// Each AddContentToCell call replaces these, so after several rows have been filled they
        /// refer only to the controls of the last cell.
        /// </summary>
        private System.Web.UI.WebControls.Image CurrentLight;
        private System.Web.UI.WebControls.Label CurrentLabel;

        public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell, string pColumn, string pFilter
            , string pSelectedColumn
            , SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem pItem, string ClientID)
        {
            string tmpValue = pItem.TextForGivenColumn(pColumn, pConfiguration);
            AddContentToCell(ref pCell, pConfiguration, pColumn, tmpValue, pFilter, pSelectedColumn);

            pCell.Attributes.Add("onmouseover", "this.parentNode.className='" + pConfiguration.Styles.HoverOver + " " + pConfiguration.Styles.TableCell + "';");
        }


        public override void AddContentToCell(ref System.Web.UI.WebControls.TableCell pCell
                                            , SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties pConfiguration, string pColumn
                                            , string pCellText, string pFilter, string pSelectedColumn)
        {
            CurrentLight = new System.Web.UI.WebControls.Image();
            // For example, '1' gives Due, the image ewr208m.gif and the alternate text 'Due'. A
            // number outside 0 to 2 still casts but gets an empty image name, so ImageUrl is just
            // the folder path. Its alternate text is then the number itself, because Enum.ToString
            // returns digits for undefined values.
            CurrentLight.ImageUrl = pConfiguration.ImageFolderRelativePath + TrafficLightImageName((TrafficLightColor)Convert.ToInt32(pCellText));
            CurrentLight.AlternateText = ((TrafficLightColor)Convert.ToInt32(pCellText)).ToString();

            // The label keeps the raw value among the cell's controls; setting Visible to false
            // stops it from rendering.
            CurrentLabel = new System.Web.UI.WebControls.Label();
            CurrentLabel.Text = pCellText;
            pCell.Controls.Add(CurrentLabel);
            CurrentLabel.Visible = false;

            pCell.Controls.Add(CurrentLight);

            // The 2px yellow border is added only when the text matches the filter and this column
            // is the selected one.
            if (TableHelper.FilterMatchesWithCell(pCellText, pFilter) && TableHelper.ColumnIsRelevant(pSelectedColumn, pColumn))
            {
                CurrentLight.BorderColor = System.Drawing.Color.Yellow;
                CurrentLight.BorderWidth = new System.Web.UI.WebControls.Unit("2px");
            }
            pCell.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;

        }

        /// <summary>
        /// These numbers are the integers expected in the cell text, so the conversion above relies
        /// on them.
        /// </summary>
        public enum TrafficLightColor
        {
            Overdue = 2,
            Due = 1,
            Available = 0
        }
		/// <summary>
		/// Maps each defined color to its image file and returns an empty string for any other
		/// value.
		/// </summary>
		public static string TrafficLightImageName(TrafficLightColor pColor)
		{
			switch (pColor)
			{
				case TrafficLightColor.Available:
					return "ewr206m.gif";
				case TrafficLightColor.Due:
					return "ewr208m.gif";
				case TrafficLightColor.Overdue:
					return "ewr207m.gif";
				default:
					return string.Empty;
			}
		}
	}
}
