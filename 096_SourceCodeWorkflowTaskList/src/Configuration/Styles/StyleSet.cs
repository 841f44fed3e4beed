using System;

namespace SourceCode.Workflow.TaskList.Configuration.Styles
{
	/// <summary>
	/// StyleSet
	/// Used for describing CSS style classes in different presets
	/// </summary>
	/// 
	[Serializable] public class StyleSet  
	{
		/// <summary>
		/// Presets
		/// </summary>
		public enum StylePreset
		{
			SharePoint,
			Workspace,
			Blank
		}
	
		/// <summary>
		/// TableHeaderCell
		/// </summary>
		public string TableHeaderCell = "";

		/// <summary>
		/// TableCell
		/// </summary>
		public string TableCell = "";
			
		/// <summary>
		/// TableCellAlternate
		/// </summary>
		public string TableCellAlternate = "";

		/// <summary>
		/// Input
		/// </summary>
		public string Input = "";

		/// <summary>
		/// GroupLabel
		/// </summary>
		public string GroupLabel = "";

		/// <summary>
		/// DescriptionText
		/// </summary>
		public string DescriptionText = ""; 

		/// <summary>
		/// Error
		/// </summary>
		public string Error = ""; 

		/// <summary>
		/// HoverOver
		/// </summary>
		public string HoverOver = "";	

		/// <summary>
		/// Divider
		/// </summary>
		public string Divider = "";

		/// <summary>
		/// Quick Search columns.
		/// </summary>
		public string QuickSearch = "";

		/// <summary>
		/// Quick search title
		/// </summary>
		public string QuickSearchTitle = "";

		/// <summary>
		/// Table header div innactive
		/// </summary>
		public string TableHeaderDivInActive = "";

		/// <summary>
		/// Table header div active
		/// </summary>
		public string TableHeaderDivActive = "";
		
		/// <summary>
		/// Table cell div inactive
		/// </summary>
		public string TableCellDivInActive = "";

		/// <summary>
		/// Table cell div active
		/// </summary>
		public string TableCellDivActive = "";

		/// <summary>
		/// MenuDropDownArrow
		/// </summary>
		public string MenuDropDownArrow = "";

		/// <summary>
		/// ItemMenu
		/// </summary>
		public string ItemMenu = "";

		/// <summary>
		/// BorderedCell
		/// </summary>
		public string BorderedCell = "";

		/// <summary>
		/// GroupLabelBig
		/// </summary>
		public string GroupLabelBig = "";

		/// <summary>
		/// TableHeaderCellDivider
		/// </summary>
		public string TableHeaderCellDivider = "";

		/// <summary>
		/// TableHeaderCellDividerCorner
		/// </summary>
		public string TableHeaderCellDividerCorner = "";

		/// <summary>
		/// TableCellDivider
		/// </summary>
		public string TableCellDivider = "";

		/// <summary>
		/// TableLeftBorder
		/// </summary>
		public string TableLeftBorder = "";

		/// <summary>
		/// TableRightBorder
		/// </summary>
		public string TableRightBorder = "";

		/// <summary>
		/// TableLeftBottomBorder
		/// </summary>
		public string TableLeftBottomBorder = "";

		/// <summary>
		/// TableRightBottomBorder
		/// </summary>
		public string TableRightBottomBorder = "";

		/// <summary>
		/// TableBottomBorder
		/// </summary>
		public string TableBottomBorder = "";

		/// <summary>
		/// TableRow Style
		/// </summary>
		public string TableRow="";
		/// <summary>
		/// TableRowAlternate Style
		/// </summary>
		public string TableRowAlternate="";
		/// <summary>
		/// StyleSet
		/// </summary>
		public StyleSet(){}
		/// <summary>
		/// StyleSet
		/// </summary>
		/// <param name="pStylePreset">Style Preset</param>
		public StyleSet(StylePreset pStylePreset)
		{
			// Only this constructor fills the fields; the parameterless one leaves every class
			// empty, which also lets serialization create an instance before setting the fields.
			SetupStyle(pStylePreset);
		}

		/// <summary>
		/// SetupStyle
		/// </summary>
		/// <param name="pStylePreset">Style Preset</param>
		private void SetupStyle(StylePreset pStylePreset)
		{
			// Blank has no case here, so a Blank set keeps every class as an empty string, the
			// same as the parameterless constructor.
			switch (pStylePreset)	
			{
				// The SharePoint preset sets the divider and border classes to empty strings, so
				// renderers must tolerate empty class names.
				case StylePreset.SharePoint : 
				TableHeaderCell = "ms-vh2";
				TableHeaderCellDivider = "";
				TableHeaderCellDividerCorner = "";
				TableCell = "ms-vb";
				TableCellDivider = "";
				TableCellAlternate = "ms-vb ms-authoringcontrols";
				Input = "ms-input";
				GroupLabel = "ms-formlabel";
				DescriptionText = "ms-descriptiontext";
				Error = "ms-error";
				HoverOver = "ms-MenuUIItemTableHover";
				// Workspace uses the same classes as SharePoint, plus the header and cell divider
				// classes, the table border classes, and "ms-alerttext" in place of "ms-error" for
				// errors.
				Divider = "ms-topnav";
				QuickSearch = "ms-authoringcontrols ms-inputformcontrols";
				QuickSearchTitle = "ms-sectionheader";
				TableHeaderDivActive = "ms-selectedtitle";
				TableHeaderDivInActive = "ms-unselectedtitle";
				TableCellDivActive = "ms-selectedtitle";
				TableCellDivInActive = "ms-unselectedtitle";
				MenuDropDownArrow = "ms-menuimagecell";
				ItemMenu = "ms-SrvMenuUI";
				BorderedCell = "ms-actionbar";
				GroupLabelBig = "ms-bold";
				TableLeftBorder = "";
				TableRightBorder = "";
				TableLeftBottomBorder = "";
				TableRightBottomBorder = ""; 
				TableBottomBorder = "";
				break;
				
				case StylePreset.Workspace:
				TableHeaderCell = "ms-vh2";
				TableHeaderCellDivider = "ms-vh-div";
				TableHeaderCellDividerCorner = "ms-vh-div-corner";
				TableCell = "ms-vb";
				TableCellDivider = "ms-vb-div";
				TableCellAlternate = "ms-vb ms-authoringcontrols";
				Input = "ms-input";
				GroupLabel = "ms-formlabel";
				DescriptionText = "ms-descriptiontext";
				Error = "ms-alerttext";
				HoverOver = "ms-MenuUIItemTableHover";
				Divider = "ms-topnav";
				QuickSearch = "ms-authoringcontrols ms-inputformcontrols";
				QuickSearchTitle = "ms-sectionheader";
				TableHeaderDivActive = "ms-selectedtitle";
				TableHeaderDivInActive = "ms-unselectedtitle";
				TableCellDivActive = "ms-selectedtitle";
				TableCellDivInActive = "ms-unselectedtitle";
				MenuDropDownArrow = "ms-menuimagecell";
				ItemMenu = "ms-SrvMenuUI";	
				BorderedCell = "ms-actionbar";
				GroupLabelBig = "ms-bold";
				TableLeftBorder = "ms-vb-left";
				TableRightBorder = "ms-vb-right";
				TableLeftBottomBorder = "ms-vb-left-bottom";
				TableRightBottomBorder = "ms-vb-right-bottom" ;
				TableBottomBorder = "ms-vb-bottom";
				break;


			}


		}
	}
}
