namespace SourceCode.Forms.Controls.Web
{
	using System.Web.UI;
	using SourceCode.Forms.Controls.Web.SDK;
	using SourceCode.Forms.Controls.Web.SDK.Attributes;

	[ClientScript("SourceCode.Forms.Controls.Web.RadioButtonGroup.Behavior.js")]
	[ClientResources("SourceCode.Forms.Controls.Web.Properties.RadioButtonGroup")]

	public class RadioButtonGroup : BaseControl
	{
		/// <summary>
		/// The group renders as a div element.
		/// </summary>
		public RadioButtonGroup()
			: base("div")
		{
		}

		/// <summary>
		/// [Client] The tab index.  Use 1 or greater to specify the tab order.  Use -1 to not include the control in the tab order.
		/// </summary>
		public short TabIndex
		{
			get { return this.GetOption<short>("tabIndex", 0); }
			// The third argument matches the getter's fallback, so both sides agree on zero as the
			// default.
			set { this.SetOption<short>("tabIndex", value, 0); }
		}

		/// <summary>
		/// [Client] The value of the selected Radio Button.
		/// </summary>
		public string Value
		{
			get { return this.GetOption<string>("value", string.Empty); }
			set { this.SetOption<string>("value", value, string.Empty); }
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// At run time nothing is written inside the div here, which leaves the content to the
			// client script.
			if (this.State == Shared.ControlState.Runtime)
				return;

			// The name is HTML-encoded before writing, and "RadioButtonGroup" stands in when Name
			// is null.
			writer.Write("[" + (System.Web.HttpUtility.HtmlEncode(this.Name ?? "RadioButtonGroup")) + "]");
		}
	}
}
