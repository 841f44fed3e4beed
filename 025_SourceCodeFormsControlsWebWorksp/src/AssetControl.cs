/*
 * Declares a web control whose attributes register the workspace site's embedded client assets,
 * and whose own code only keeps an Id option and draws a placeholder. The script attributes all
 * share one bundle name and the Runtime scope. The CSS attributes are spread over seven bundle
 * names (Main, UserSettings, Credentials, Tasks, History, LandingPage and NotFound), each with its
 * own order sequence. Some style files, such as Theme_Workspace.css, appear in several bundles, so
 * each bundle can be loaded on its own. The control type itself is described by an embedded
 * install XML named in ControlTypeDefinition. At build time the control adds a placeholder div
 * unless its state is RenderedHism.
 */
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Controls.Web.WorkspaceControlPack
{
#region Scripts

	// Fourteen script attributes follow, each building its resource path by joining a fixed prefix
	// to a file name. For example, the prefix plus "SourceCode.Workflow.Workspace.js" gives
	// "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script.SourceCode.Workflow.Workspace.js".
	// That joined string must match an embedded resource name exactly, since nothing here checks
	// it. Both parts are constants, so the concatenation is allowed inside an attribute argument.
	// Order sets each script's place within the bundle, so renumbering one entry can move it ahead
	// of scripts it relies on.
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 1)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.AppsTree.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 2)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.EditCredentials.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 3)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.HistoryCard.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 4)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.HistoryItem.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 5)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.HistoryList.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 6)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.InProgress.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 8)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.Reports.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 9)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.TaskCard.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 10)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.TaskCardShared.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 11)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.TaskList.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 12)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.UserSettings.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 13)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.LandingPage.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 14)]
	[ClientScript(
		"SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Script." + "SourceCode.Workflow.Workspace.NotFound.js",
		BundleName = "SourceCode.Sites.Workspace.Scripts",
		Scope = ClientScriptAttribute.Scopes.Runtime,
		Order = 15)]

#endregion Scripts

#region CSS Styles

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "jquery.mCustomScrollbar.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 2,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites@2x.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 3,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites_Positioning.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 4,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 5,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_TaskList.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 6,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_HistoryList.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 7,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_TaskCard.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 8,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_AppsTree.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 9,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_HistoryItem.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 10,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_HistoryCard.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 11,
		bundleName: "SourceCode.Sites.Workspace.Main")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_SearchBar.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 12,
		bundleName: "SourceCode.Sites.Workspace.Main")]

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_UserSettings.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.UserSettings")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_Redirect.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 2,
		bundleName: "SourceCode.Sites.Workspace.UserSettings")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 3,
		bundleName: "SourceCode.Sites.Workspace.UserSettings")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_SearchBar.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 4,
		bundleName: "SourceCode.Sites.Workspace.UserSettings")]

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.Credentials")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_EditCredentials.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 2,
		bundleName: "SourceCode.Sites.Workspace.Credentials")]

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites@2x.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 2,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Workspace_Sprites_Positioning.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 3,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_Redirect.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 4,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_TaskCard.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 5,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_SearchBar.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 6,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 7,
		bundleName: "SourceCode.Sites.Workspace.Tasks")]

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "jquery.mCustomScrollbar.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.History")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_HistoryCard.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.History")]

	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_LandingPage.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.LandingPage")]
	[ClientCss(
		path: "SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Styles." + "Theme_Workspace_NotFound.css",
		scope: ClientCssAttribute.Scopes.Workspace,
		order: 1,
		bundleName: "SourceCode.Sites.Workspace.NotFound")]

#endregion CSS Styles

	/// <summary>
	/// This control gives access to all the client assets
	/// </summary>
	[ControlTypeDefinition("SourceCode.Forms.Controls.Web.WorkspaceControlPack.AssetControl.Resources.Install.xml")]
	public class AssetControl : ControlPackBase
	{
		// Passes a fixed control name, "K2SitesWorkspaceAssetControl", and false to
		// ControlPackBase, so every instance registers under the same name. The boolean is handed
		// on unchanged and is not read anywhere in this class.
		public AssetControl()
			: base("K2SitesWorkspaceAssetControl", false)
		{
		}

		// Id is not held in a field but in the option store shared through ControlPackBase, keyed
		// by the string "Id". Renaming that key would split reads from values already saved under
		// the old key.
		public string Id
		{
			// Passes string.Empty as the fallback, so callers reading an Id that was never set get
			// an empty string, not null. Code that tests for a missing Id should compare against
			// empty.
			get { return GetOption("Id", string.Empty); }
			// Writes through SetOption with string.Empty as the third argument, matching the
			// fallback used by the getter. Keeping the two in step keeps "unset" and "set to
			// empty" reading back alike.
			set { SetOption("Id", value, string.Empty); }
		}

		// This is the standard ASP.NET hook for building child controls, run lazily when the
		// control tree first needs its children. The asset registration above lives in attributes
		// rather than here, so this method only decides whether a visible placeholder appears.
		protected override void CreateChildControls()
		{
			// The placeholder is built only when State is anything other than RenderedHism. In
			// that state the control adds no children and renders nothing of its own. In every
			// other state one placeholder div is added.
			if (State != Shared.ControlState.RenderedHism)
			{
				// An object initializer sets TagName right after construction, so the element is a
				// div before any attributes or text are attached to it.
				var div = new HtmlGenericControlInternal
				{
					TagName = "div"
				};

				// Inline monospace styling sets the placeholder text apart from surrounding page
				// content. This is a literal style attribute, not a CSS class, so none of the
				// registered style bundles affect it.
				div.Attributes.Add("style", "font-family: courier;");
				// The placeholder text is a fixed label whose angle brackets belong to the
				// displayed string. The code produces no real element named Workspace Site Assets.
				div.InnerText = "<Workspace Site Assets/>";
				// Adding the div to Controls makes it this control's only child in that state, so
				// it is what renders in place of the control.
				Controls.Add(div);
			}
		}
	}
}
