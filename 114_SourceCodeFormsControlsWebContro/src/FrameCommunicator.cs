/*
 * Exposes a text value and a visibility flag stored as named options through the base class's
 * GetOption and SetOption. At design time it adds a fixed label literal. Visibility comes from the
 * "isvisible" option only while attributes render, and is set back to true before prerender and
 * after attributes are written.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Runtime.CompilerServices;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	[DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
	[ClientScript("SourceCode.Forms.Controls.Web.ControlPack.FrameCommunicatorBehavior.js")]
	[ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.FrameCommunicator")]
	[ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.FrameCommunicatorDefinition.xml")]
	public class FrameCommunicator : ControlPackBase
	{
		public FrameCommunicator() : base("SFCFrameCommunicator", false)
		{
		}
		public string Text
		{
			get
			{
				// Returns an empty string when no text option has been stored.
				return base.GetOption<string>("text", "");
			}
			set
			{
				base.SetOption<string>("text", value, "");
			}
		}
		protected override void CreateChildControls()
		{
			// The label literal is added only when State is Design.
			bool state = base.State == ControlState.Designtime;
			if (state)
			{
				LiteralControl literalControl = new LiteralControl("Frame Communicator");
				this.Controls.Add(literalControl);
			}
			base.CreateChildControls();
		}
		protected override void RenderAttributes(HtmlTextWriter writer)
		{
			// Without a stored "isvisible" option this defaults to true.
			this.Visible = base.GetOption<bool>("isvisible", true);
			base.RenderAttributes(writer);
			// Resets Visible so the option's value only applies during the base attribute
			// rendering.
			this.Visible = true;
		}
		protected override void OnPreRender(EventArgs e)
		{
			this.Visible = true;
			base.OnPreRender(e);
		}
	}
}
