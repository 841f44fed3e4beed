/*
 * Sets up the App Studio landing and grid page: it shows designer options in the intro panel
 * according to application settings, then restores the current user's layout from stored settings.
 * The grid column widths come from a manager that Page_Load opens and disposes itself. The
 * navigation pane width and tree sort order are read through the cached SettingsCollection
 * property. That property relies on the page-lifetime FormsManager, which OnUnload disposes, so
 * the settings property must be used before the page unloads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.AppStudio
{
  /// <summary>
  /// Fields for controls nested inside panes or panels are reassigned with FindControl in Page_Load
  /// before use, so code that adds a new nested control should look it up the same way.
  /// </summary>
  [ValidateAntiXSRFToken]
  public class PartialGrid : Page
    {

        /// <summary>
        /// Backing store for SettingsCollection; it stays null until the property is first read.
        /// </summary>
        private SettingCollection _settingsCollection;

        protected PaneContainer AppStudioLandingPC;
        protected Pane AppStudioIntroPane;
        protected Panel AppStudioIntroPanel;
        protected HtmlGenericControl NewHeaderDesigners;
        protected HtmlGenericControl NewDesignerOptionsA;
        protected OptionSelectBox AppStudioIntroOSB;
        protected OptionSelect SmartObjectOptionSelect;
        protected OptionSelect ViewOptionSelect;
        protected OptionSelect FormOptionSelect;
        protected OptionSelect ProcessOptionSelect;
        protected HtmlGenericControl HeaderBarDesigners;
        protected HtmlGenericControl RecentObjects;
        protected HtmlGenericControl RecentFolders;
        protected PaneContainer AppStudioGridPC;
        protected Pane MainNavigationPane;
        protected SourceCode.Forms.UserControls.WebUserControl1 CategoryExplorerPanel;
        protected Pane MainGridPane;
        protected Grid AppStudioGrid;
        protected ToolbarGroup AppStudioGridToolbars;
        protected Toolbar AppStudioToolbar;
        protected ToolbarButton AppStudioGridOverflowButton;
        protected ToolbarDropDownButton AppStudioGridDropDownNewButton;
        protected ToolbarDivider AppStudioGridToolbarDivider1;
        protected ToolbarButton AppStudioGridEditButton;
        protected ToolbarDivider AppStudioGridToolbarDivider2;
        protected ToolbarButton AppStudioGridDeleteButton;
        protected ToolbarDivider AppStudioGridToolbarDivider3;
        protected ToolbarButton AppStudioGridSaveAsButton;
        protected ToolbarDivider AppStudioGridToolbarDivider4;
        protected ToolbarButton AppStudioGridSecurityButton;
        protected ToolbarDivider AppStudioGridToolbarDivider18;
        protected ToolbarDropDownButton AppStudioGridRunDropDownButton;
        protected ToolbarDivider AppStudioGridToolbarDivider5;
        protected ToolbarButton AppStudioGridDesignViewButton;
        protected ToolbarDivider AppStudioGridToolbarDivider6;
        protected ToolbarButton AppStudioGridDesignFormButton;
        protected ToolbarDivider AppStudioGridToolbarDivider7;
        protected ToolbarButton AppStudioGridDesignProcessButton;
        protected ToolbarDivider AppStudioGridToolbarDivider8;
        protected ToolbarButton AppStudioGridGenerateViewButton;
        protected ToolbarDivider AppStudioGridToolbarDivider9;
        protected ToolbarButton AppStudioGridGenerateFormButton;
        protected ToolbarDivider AppStudioGridToolbarDivider10;
        protected ToolbarButton AppStudioGridCheckInButton;
        protected ToolbarDivider AppStudioGridToolbarDivider11;
        protected ToolbarButton AppStudioGridCheckOutButton;
        protected ToolbarDivider AppStudioGridToolbarDivider12;
        protected ToolbarButton AppStudioGridUndoCheckOutButton;
        protected ToolbarDivider AppStudioGridToolbarDivider13;
        protected ToolbarButton AppStudioGridRenameButton;
        protected ToolbarDivider AppStudioGridToolbarDivider14;
        protected ToolbarButton AppStudioGridShowCategoryButton;
        protected ToolbarDivider AppStudioGridToolbarDivider15;
        protected ToolbarButton AppStudioGridMoveToButton;
        protected ToolbarDivider AppStudioGridToolbarDivider16;
        protected ToolbarButton AppStudioGridRefreshButton;
        protected ToolbarGroup AppStudioFooterToolbarGroup;
        protected Toolbar AppStudioFooterToolbar;

        /// <summary>
        /// Fetches the user's settings through FormsManager on the first read, and later reads
        /// return the same object without another call. Reading this creates the page-lifetime
        /// manager as a side effect, which OnUnload later disposes.
        /// </summary>
        public SettingCollection SettingsCollection
        {
            get
            {
                if (_settingsCollection == null)
                {
                    _settingsCollection = FormsManager.User.Settings;
                }
                return _settingsCollection;
            }
        }

        /// <summary>
        /// Manager behind the FormsManager property; it is null until first use and is null again
        /// after OnUnload.
        /// </summary>
        private FormsManager _formsManager;

        // ReSharper disable once InconsistentNaming
        public FormsManager FormsManager
        {
            get
            {
                if (_formsManager == null)
                {
                    // Created once per page instance and reused; it is disposed when the page
                    // unloads, separately from the manager opened in Page_Load.
                    _formsManager = ConnectionClass.GetFormsManager();
                }
                return _formsManager;
            }
        }

        /// <summary>
        /// Disposes only a manager that was actually created. Nulling the field means any later
        /// access to FormsManager builds a new manager instead of handing back a disposed one.
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            _formsManager?.Dispose();
            _formsManager = null;
            base.OnUnload(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The intro panel is nested inside AppStudioIntroPane, so the field is reassigned by
            // looking it up there.
            AppStudioIntroPanel = (Panel)AppStudioIntroPane.FindControl("AppStudioIntroPanel");
            // Show Feature Buttons in New Menu Depending on EnableFeature flag: Object, View, Form and Process Designer
            // Object Designer Enabled
            if (System.Configuration.ConfigurationManager.AppSettings["ObjectDesignerEnabled"].ToLower() == "true")
            {
                // Visibility is only ever switched on here; a setting other than "true" (compared
                // case-insensitively) leaves the option as the markup declares it.
                SmartObjectOptionSelect = (OptionSelect)AppStudioIntroPanel.FindControl("SmartObjectOptionSelect");
                SmartObjectOptionSelect.Visible = true;
            }
            // View Designer Enabled
            if (System.Configuration.ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true")
            {
                ViewOptionSelect = (OptionSelect)AppStudioIntroPanel.FindControl("ViewOptionSelect");
                ViewOptionSelect.Visible = true;
            }
            // Form Designer Enabled
            if (System.Configuration.ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true")
            {
                FormOptionSelect = (OptionSelect)AppStudioIntroPanel.FindControl("FormOptionSelect");
                FormOptionSelect.Visible = true;
            }
            // Process Designer Enabled
            if (System.Configuration.ConfigurationManager.AppSettings["WebWorkflowEnabled"].ToLower() == "true")
            {
                ProcessOptionSelect = (OptionSelect)AppStudioIntroPanel.FindControl("ProcessOptionSelect");
                ProcessOptionSelect.Visible = true;
            }

            // The grid sits inside MainGridPane and is looked up there, because its columns are
            // needed below.
            AppStudioGrid = (Grid) MainGridPane.FindControl("AppStudioGrid");

            SettingCollection settings;
            // A separate manager just for reading the grid settings; the finally block disposes it
            // even when parsing the stored XML throws.
            var manager = ConnectionClass.GetFormsManager();
            try
            {
                settings = manager.User.Settings;

                // Widths are applied only when a non-empty AppStudioGridConfig value exists. For
                // example, a column element with name "Name" and width "300px" sets the grid's
                // Name column to 300px. Columns with no matching element, or with no width
                // attribute, keep the width set in markup.
                if (settings.Count > 0 && settings["AppStudioGridConfig"] != null && settings["AppStudioGridConfig"].Value != null && settings["AppStudioGridConfig"].Value != "")
                {
                    var xDoc = XmlHelper.CreateXmlDocument(settings["AppStudioGridConfig"].Value);
                    foreach (GridColumn column in AppStudioGrid.Columns)
                    {
                        // The column name is encoded before being joined into the expression,
                        // because it is inserted without surrounding quotes.
                        var xNode = xDoc.SelectSingleNode("//column[@name=" + XmlHelper.XPathParameterEncode(column.Name) + "]");
                        if (xNode != null && xNode.Attributes["width"] != null)
                        {
                            column.Width = xNode.Attributes["width"].Value;
                        }
                    }
                }
                bool showSystemObjects;
                // bool.TryParse yields true only for "true" (case-insensitive); any other value,
                // including an empty one, leaves the result false.
                var systemObjectsEnabled = settings["SystemObjectsEnabled"].Value;

                bool.TryParse(systemObjectsEnabled, out showSystemObjects);
            }
            finally
            {
                manager?.Dispose();
            }

            // The navigation pane is looked up inside AppStudioGridPC.
            MainNavigationPane = (Pane) AppStudioGridPC.FindControl("MainNavigationPane");

            // A missing or empty stored width falls back to a fixed 250px.
            if (SettingsCollectionValueExists("AppStudioNavPaneWidth"))
            {
                MainNavigationPane.Width = SettingsCollection["AppStudioNavPaneWidth"].Value;
            }
            else
            {
                MainNavigationPane.Width = "250px";
            }

            // Renders a hidden input that carries the stored tree sort key, or "name" when none is
            // stored.
            AppStudioGridPC.Controls.Add(new System.Web.UI.HtmlControls.HtmlInputHidden
            {
                ID = "AppStudioTreeSortBy",
                Value = SettingsCollectionValueExists("AppStudioTreeSortBy") ? SettingsCollection["AppStudioTreeSortBy"].Value : "name"
            });

        }

        /// <summary>
        /// HTML-encodes the localized module title so the markup can output it directly.
        /// </summary>
        public string SetHTMLEncodedModuleTitle()
        {
            string moduleTitle = Resources.AppStudio.ModuleTitle;
            return Context.Server.HtmlEncode(moduleTitle);
        }

        #region helper methods

        /// <summary>
        /// helper method to determine if a value exists in the settingscollection
        /// </summary>
        /// <param name="key">setting key</param>
        /// <returns>bool</returns>
        private bool SettingsCollectionValueExists(string key)
        {
            // Returns false, rather than throwing, when the collection is null or the key is
            // absent. An empty value also counts as absent, so callers fall back to their
            // defaults.
            return SettingsCollection != null &&
                   SettingsCollection.ContainsKey(key) &&
                   !string.IsNullOrEmpty(SettingsCollection[key].Value);
        }

        #endregion
    }
}
