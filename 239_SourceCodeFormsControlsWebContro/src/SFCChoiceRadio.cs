/*
 * Builds the radio-button markup for a Choice control inside the supplied wrapper element.
 * Generate picks a path from the data source type (empty, static or SmartObject), and any other
 * type adds no items; it then may append an own-value row. Each option becomes a div row with
 * class "choice-control-item-row" holding one RadioButton, and the rows are added to Wrapper in
 * order. Preview state disables the inputs, and Runtime state suppresses the dummy rows. All
 * methods read the fields that the constructor sets.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Web.Script.Serialization;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using SourceCode.Forms.Controls.Web.ControlPack.Properties;
	using SourceCode.Forms.Web.Controls.Input;

	/// <summary>
	/// Defines methods for generating RadioButtons
	/// </summary>
	internal class SFCChoiceRadio : SFCChoiceBase, ISFCChoice
	{
		private SourceCode.Forms.Controls.Web.Shared.ControlState State;
		private string DataSourceType = string.Empty;
		private SourceCode.Forms.Controls.Web.HtmlGenericControlInternal Wrapper;
		private Choice Choice;

		public SFCChoiceRadio(SourceCode.Forms.Controls.Web.Shared.ControlState ControlState, string DataSourceType, SourceCode.Forms.Controls.Web.HtmlGenericControlInternal Wrapper,
			SourceCode.Forms.Controls.Web.Shared.IControl Choice)
		{
			this.State = ControlState;
			this.DataSourceType = DataSourceType;
			this.Wrapper = Wrapper;
			// The explicit cast throws InvalidCastException if the IControl passed in is not a
			// Choice.
			this.Choice = (Choice)Choice;
		}

		/// <summary>
		/// Main entry point to create the Choice control
		/// </summary>
		public void Generate()
		{
			// Which Data source type was selected?
			switch (this.DataSourceType.ToUpper())
			{
				// ToUpper makes the match case-insensitive, so "Static" and "static" both select
				// the static path. An unmatched type generates no items, but the own-value row may
				// still be added.
				case "":
					this.GenerateWithEmptyDataSource(); // Modeling mode, adding dummy elements
					break;
				case "STATIC":
					this.GenerateWithStaticItems(); // Generate with static items
					break;
				case "SMARTOBJECT":
					this.GenerateWithSmartObject(); // Generate with SmartObject data source
					break;
			}

			// Should own value be allowed?
			if (this.Choice.AllowOwnValue)
			{
				// This row is added after all item rows, so it always appears last in the wrapper.
				this.GenerateOwnValue();
			}
		}

		/// <summary>
		/// Generate when no data source is selected, return wrapper control
		/// </summary>
		/// <returns></returns>
		internal SourceCode.Forms.Controls.Web.Shared.IControlInternal GenerateWithEmptyDataSource()
		{
			// At Runtime an empty data source leaves the wrapper without option rows, while other
			// states show three placeholders. Generate ignores the returned wrapper, because the
			// rows are already in it.
			if (this.State != SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
			{
				this.AddDummy();
			}

			return this.Wrapper;
		}

		/// <summary>
		/// Process and add static item definitions
		/// </summary>
		internal void GenerateWithStaticItems()
		{
			// String is either XML or JSON, which?
			if (this.Choice.FixedListItems.Length > 0)
			{
				// A null result sends the text to the JSON path; a non-null result is the parsed
				// XML. An empty FixedListItems adds nothing at all.
				XmlDocument xmlDoc = this.CheckLegacyData(this.Choice.FixedListItems);

				if (xmlDoc == null) // JSON 
				{
					this.ProcessJSON();
				}
				else
				{
					this.ProcessXml(xmlDoc);
				}
			}
		}

		/// <summary>
		/// Process static xml items
		/// </summary>
		/// <param name="xmlDoc"></param>
		internal void ProcessXml(XmlDocument xmlDoc)
		{
			// Only Item elements directly under an Items root are read, so any other shape yields
			// no rows.
			XmlNodeList nodes = xmlDoc.SelectNodes("/Items/Item");

			for (int i = 0; i < nodes.Count; i++)
			{
				HtmlGenericControlInternal literalWrapper = new HtmlGenericControlInternal();
				literalWrapper.TagName = "div";
				literalWrapper.Attributes.Add("class", "choice-control-item-row");
				RadioButton control = new RadioButton();
				// Every item row of this control gets the same Name, which ties the rows together
				// as one group.
				control.Name = "radio_" + this.Choice.ID;
				control.ReadOnly = this.Choice.ReadOnly;
				// Each item's inner text serves as value, label and description. Unlike the JSON
				// path, no default checked state is applied.
				control.Value = nodes[i].InnerText;
				control.Label = nodes[i].InnerText;
				control.Description = nodes[i].InnerText;

				if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
				{
					control.Disabled = true;
				}

				literalWrapper.Controls.Add(control);

				this.Wrapper.Controls.Add(literalWrapper);
			}
		}

		/// <summary>
		/// Add JSON items
		/// </summary>
		internal void ProcessJSON()
		{
			JavaScriptSerializer ser = new JavaScriptSerializer();
			// The text must deserialize as a list of StaticItem. Value becomes the radio value,
			// and Display becomes both label and description.
			List<SourceCode.Forms.Utilities.StaticItem> fixedItems = ser.Deserialize<List<SourceCode.Forms.Utilities.StaticItem>>(this.Choice.FixedListItems);

			for (int i = 0; i < fixedItems.Count; i++)
			{
				HtmlGenericControlInternal literalWrapper = new HtmlGenericControlInternal();
				literalWrapper.TagName = "div";
				literalWrapper.Attributes.Add("class", "choice-control-item-row");
				RadioButton control = new RadioButton();
				control.Name = "radio_" + this.Choice.ID;
				control.ReadOnly = this.Choice.ReadOnly;
				control.Value = fixedItems[i].Value;
				control.Label = fixedItems[i].Display;
				control.Description = fixedItems[i].Display;

				if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
				{
					control.Disabled = true;
				}

				if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Runtime)
				{
					// IsDefault is applied only at Runtime, so modeling and preview show every
					// option unchecked.
					control.Checked = fixedItems[i].IsDefault;
				}

				literalWrapper.Controls.Add(control);

				this.Wrapper.Controls.Add(literalWrapper);
			}
		}

		/// <summary>
		/// Add dummy controls if in Modeling or Preview, do nothing otherwise
		/// </summary>
		internal void GenerateWithSmartObject()
		{
			// At Runtime nothing is generated here, so only an own-value row can appear.
			if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Modeling ||
				this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
			{
				this.AddDummy();
			}
		}

		/// <summary>
		/// Adds a closing row that pairs a radio with a textbox for a user-typed value. The extra
		/// "ownoption" row class marks it apart from the item rows.
		/// </summary>
		internal void GenerateOwnValue()
		{
			HtmlGenericControlInternal literalWrapper = new HtmlGenericControlInternal();
			literalWrapper.TagName = "div";
			literalWrapper.Attributes.Add("class", "choice-control-item-row ownoption");
			RadioButton control = new RadioButton();
			control.Label = Properties.Choice.SpecifyOwnValueMessage;
			control.Description = Properties.Choice.SpecifyOwnValueMessage;
			control.ReadOnly = this.Choice.ReadOnly;
			Textbox ownValue = new Textbox();
			ownValue.Watermark = this.Choice.WatermarkText;
			// The class is appended rather than assigned, so the Textbox keeps its existing CSS
			// classes.
			ownValue.CssClass = ownValue.CssClass + " ownvalue";
			ownValue.ReadOnly = this.Choice.ReadOnly;

			if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
			{
				ownValue.Disabled = true;
				control.Disabled = true;
			}

			literalWrapper.Controls.Add(control);
			literalWrapper.Controls.Add(ownValue);

			this.Wrapper.Controls.Add(literalWrapper);
		}

		/// <summary>
		/// Add dummy data options for populating the control for later
		/// </summary>
		internal void AddDummy()
		{
			// Creates three placeholder rows, with i = 1, 2, 3 passed to DummyOptionTextFormat for
			// the labels. Name and Value are left unset.
			int maxDummyValues = 3;

			for (int i = 1; i <= maxDummyValues; i++)
			{
				HtmlGenericControlInternal literalWrapper = new HtmlGenericControlInternal();
				literalWrapper.TagName = "div";
				literalWrapper.Attributes.Add("class", "choice-control-item-row");
				RadioButton control = new RadioButton();
				control.Label = string.Format(Properties.Choice.DummyOptionTextFormat, i);
				control.Checked = false;
				control.ReadOnly = this.Choice.ReadOnly;

				// Pin to disabled if preview
				if (this.State == SourceCode.Forms.Controls.Web.Shared.ControlState.Preview)
				{
					control.Disabled = true;
				}

				literalWrapper.Controls.Add(control);

				this.Wrapper.Controls.Add(literalWrapper);
			}
		}
	}
}
