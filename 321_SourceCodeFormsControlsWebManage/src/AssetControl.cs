/*
 * Declares a server control that carries the management site's embedded scripts and stylesheets as
 * named bundles, and shows a text placeholder whenever it is not running live. Each ClientScript
 * and ClientCss attribute pairs an embedded resource path with a bundle name and a position within
 * that bundle, so one resource can belong to several bundles. The class adds only an Id option,
 * kept in the base class's option store, and a design-time paragraph built in CreateChildControls.
 * All other rendering is left to ControlPackBase.
 */
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack
{
	// Script bundles are told apart by BundleName, and Order sets a script's position inside its
	// own bundle only. Management.js is Order 1 in each of the four script bundles, so the shared
	// script comes ahead of the page-specific script in each of them. The CSS attributes below
	// follow the same pattern with positional arguments: resource path, scope, order, then bundle
	// name. Common.css and DisableModalizer.css are repeated across several bundles, each time
	// with an order local to that bundle.
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 1)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.LandingPage.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 2)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.Users.Common.SelectUserGroup.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 3)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.Users.OutOfOffice.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 4)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.Users.OutOfOffice.ConfigureException.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 5)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.Users.OutOfOffice.ConfigureException.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 6)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.Workflows.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.Scripts", Order = 7)]

	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesConfig.Scripts", Order = 1)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.WorkspacesConfiguration.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesConfig.Scripts", Order = 2)]

	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesMain.Scripts", Order = 1)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.WorkspacesMain.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesMain.Scripts", Order = 2)]

	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesManagement.Scripts", Order = 1)]
	[ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Script.Management.WorkspacesManagement.js", Scope = ClientScriptAttribute.Scopes.Server, BundleName = "SourceCode.Sites.Management.WorkspacesManagement.Scripts", Order = 2)]


	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.Main")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.DisableModalizer.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.Main")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Main.css", ClientCssAttribute.Scopes.Server, 3, "SourceCode.Sites.Management.Main")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.DisableModalizer.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.LandingPage")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.LandingPage.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.LandingPage")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.Content")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.DisableModalizer.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.Content")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.SharedContent.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.SharedContent")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Popup.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.Popup")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Categories_Select.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.CategorySelect")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.TreeNodeLandingPage.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.TreeNodeLandingPage")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.EnvironmentCommon")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Environment_Common_Styles.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.EnvironmentCommon")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.ServerRights_UserSearch.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.ServerRights_UserSearch")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.GenericList.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.OutOfOffice")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.OutOfOffice.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.OutOfOffice")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.OutOfOffice_ConfigureException.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.OutOfOffice_ConfigureException")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.GenericList.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.Common_SelectUserGroup")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common_SelectUserGroup.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.Common_SelectUserGroup")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.ProcessDetails")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.DisableModalizer.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.ProcessDetails")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.ProcessDetails.css", ClientCssAttribute.Scopes.Server, 3, "SourceCode.Sites.Management.ProcessDetails")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.SecurityView.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.SecurityView")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.AddIdentities.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.AddIdentities")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.SmartObjectServices.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.SmartObjectServices")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.WorkspacesConfiguration.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.WorkspacesConfig")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.WorkspacesMain.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.WorkspacesMain")]

	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.Common.css", ClientCssAttribute.Scopes.Server, 1, "SourceCode.Sites.Management.WorkspacesManagement")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.WorkspacesManagement.css", ClientCssAttribute.Scopes.Server, 2, "SourceCode.Sites.Management.WorkspacesManagement")]
	[ClientCss("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Styles.DisableModalizer.css", ClientCssAttribute.Scopes.Server, 3, "SourceCode.Sites.Management.WorkspacesManagement")]


	[ControlTypeDefinitionAttribute("SourceCode.Forms.Controls.Web.ManagementControlPack.AssetControl.Resources.Install.xml")]
	public class AssetControl : ControlPackBase
	{
		// Passes a fixed control type name and false to ControlPackBase. The type name is used
		// exactly as spelled, so any other code that looks the control up by this string must use
		// the same spelling.
		public AssetControl()
			: base("K2SitesManagemenetAssetControl", false)
		{
		}

		// The value lives in the base option store under the key "Id" rather than in a field, so
		// it is read and written only through GetOption and SetOption. It is separate from the
		// control's own ID. Renaming the key would disconnect values that were stored under the
		// old key.
		public string Id
		{
			// Supplies string.Empty as the fallback, so a control whose option was never set reads
			// back an empty string rather than null.
			get { return this.GetOption("Id", string.Empty); }
			// Passes string.Empty as the default value alongside the new value, the same default
			// the getter uses, so reads and writes agree on what an unset option looks like.
			set { this.SetOption("Id", value, string.Empty); }
		}

		// Child controls are built in two steps: an optional placeholder first, then whatever the
		// base class contributes. At runtime only the second step happens, so the control adds
		// nothing visible of its own.
		protected override void CreateChildControls()
		{
			// Any state other than Runtime gets the placeholder. This covers design-time hosts,
			// where the control would otherwise produce no markup for the author to see or select.
			if (this.State != Shared.ControlState.Runtime)
			{
				// The placeholder is a paragraph holding the literal text "<Management Site
				// Assets/>". It is set through InnerText rather than inner HTML, so the angle
				// brackets are meant as visible text and not as a tag.
				var designerControl = new HtmlGenericControlInternal
				{
					TagName = "p",
					InnerText = "<Management Site Assets/>"
				};
				// An inline monospace style sets the placeholder apart from ordinary content on
				// the design surface, and it needs no stylesheet from the bundles above.
				designerControl.Attributes.Add("style", "font-family: courier;");
				// The placeholder is added before the base call, so it comes ahead of any children
				// that ControlPackBase adds.
				this.Controls.Add(designerControl);
			}

			// Called in every state, after the placeholder, so the base class always builds its
			// children whether or not the placeholder was added. Moving this call above the
			// placeholder block would change the order of the child controls.
			base.CreateChildControls();
		}
	}
}
