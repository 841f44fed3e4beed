/*
 * Creates a Krypton ribbon, adds it to the host's main window and lets other code reach and change
 * its contents by tab, group, triple and button names. The constructor sets up the ribbon, a help
 * button and a handler that cancels the ribbon's context menu. BuildQAButtons then fills the quick
 * access toolbar from ApplicationQAButtons, using visibility and placement from the profile
 * configuration that ApplicationManager holds. Clicks on toolbar buttons go back to
 * ApplicationQAButtons through each button's Tag. The lookup methods build on one another, from
 * tab to group to triple to button, and the enable and hide methods walk the ribbon's items.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Ribbon;
using SourceCode.Workflow.Design;
using SourceCode.MelneLin;
using SourceCode.MelneLin.Common;
using RESOURCE = SourceCode.MelneLin.Resources.Resource2;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Owns the KryptonRibbon and its help button spec, and frees them in Dispose; the host form
    /// and application manager come from the caller.
    /// </summary>
    public class K2Ribbon : IRibbon, IDisposable
    {
        public K2Ribbon(KryptonForm KryptonForm, PaletteModeManager CurrentPaletteMode, K2ApplicationManager ApplicationManager )
        {
            // This must run before the K2Host lookup below, because K2Host resolves the panel host
            // through ApplicationManager each time it is read.
            this.ApplicationManager = ApplicationManager;
            _kryptonForm = KryptonForm;

            // Create the application Ribbon
            this.KryptonRibbon = new KryptonRibbon();
            this.KryptonRibbon.ShowMinimizeButton = false;            
            this.KryptonRibbon.Name = RESOURCE.String_Enviroment_KryptonRibbon;
            this.KryptonRibbon.RibbonAppButton.AppButtonToolTipImageTransparentColor = System.Drawing.Color.Empty;            
            this.KryptonRibbon.SelectedTab = null;
            this.KryptonRibbon.Size = new System.Drawing.Size(530, 113);
            this.KryptonRibbon.TabIndex = 1;
            this.KryptonRibbon.AllowButtonSpecToolTips = true;                        
            
            // Help Button
            this._helpButton = new ButtonSpecAny();
            this._helpButton.Text = String.Empty;
            this._helpButton.Image = RESOURCE.Image_Help_16x16;
            this._helpButton.Click += new EventHandler(HelpButton_Click);
            this.KryptonRibbon.ButtonSpecs.Add(this._helpButton);

            // The ribbon is parented to the main window of the IPanelHost service, not to the
            // KryptonForm passed in, which is only kept for showing help.
            this.K2Host.MainWindow.Controls.Add(this.KryptonRibbon);

            // Suppress the default ContextMenu
            this.KryptonRibbon.ShowRibbonContextMenu += new EventHandler<ContextMenuArgs>(KryptonRibbon_ShowRibbonContextMenu);
        }

        #region Events

        /// <summary>
        /// Setting Cancel stops the ribbon from showing its built-in context menu on every
        /// right-click.
        /// </summary>
        private void KryptonRibbon_ShowRibbonContextMenu(object sender, ContextMenuArgs e)
        {
            e.Cancel = true;
        }

        #endregion

        #region Implementation

        #region Ribbon configuration

        /// <summary>
        /// Maps the stored QAT location code to the ribbon enum: 1 gives Above, 2 Below and 3
        /// Hidden. Any other value keeps the Above default, and so does any exception thrown while
        /// reading the configuration, so this never throws.
        /// </summary>
        private QATLocation K2QATLocation()
        {
            try
            {
                QATLocation Location = QATLocation.Above;

                switch (ApplicationManager.MelneLinProfileConfiguration.QATLocation)
                {
                    case 1:
                        Location = QATLocation.Above;
                        break;
                    case 2:
                        Location = QATLocation.Below;
                        break;
                    case 3:
                        Location = QATLocation.Hidden;
                        break;
                }

                return Location;
            }
            catch 
            {
                return QATLocation.Above;
            }
        }

        /// <summary>
        /// Replaces QaButtons with a new ApplicationQAButtons and adds one QAT button per entry, in
        /// list order. It must run before QAButton_Click, UndoButton or RedoButton are used, since
        /// those rely on QaButtons and on the QAT buttons being present.
        /// </summary>
        public void BuildQAButtons()
        {
            QaButtons = new ApplicationQAButtons(ApplicationManager);
            int iCount = 0;
            foreach (QAButton btn in QaButtons.QaButtons)
            {
                KryptonRibbonQATButton QATButton = new KryptonRibbonQATButton();
                QATButton.Image = btn.Image;
                QATButton.Text = btn.Text;
                QATButton.ToolTipBody = btn.ToolTipBody;
                QATButton.ToolTipTitle = btn.ToolTipTitle;
                // The Tag keeps the QAButton behind this toolbar button so QAButton_Click can hand
                // it back to QaButtons.
                QATButton.Tag = btn;
                // iCount goes up from 0 with no gaps, which IsVisible needs to grow the stored
                // visibility list one entry at a time.
                QATButton.Visible = IsVisible(iCount);
                QATButton.Click += new EventHandler(QAButton_Click);
                this.KryptonRibbon.QATButtons.Add(QATButton);
                iCount++;
            }

            this.KryptonRibbon.QATLocation = K2QATLocation();
        }

        /// <summary>
        /// Reads the saved visibility flag for a toolbar button by position, adding a true entry
        /// when the list is too short. Example: with 2 stored flags, button 2 gives 2 + 1 &gt; 2,
        /// so true is appended at index 2 and returned. The append only lands at the right index
        /// when calls come in ascending order from 0, as in BuildQAButtons.
        /// </summary>
        private bool IsVisible(int QATButtonNum)
        {
            if (QATButtonNum + 1 > ApplicationManager.MelneLinProfileConfiguration.QATVisable.Count)
            {
                ApplicationManager.MelneLinProfileConfiguration.QATVisable.Add(true);
                return true;
            }
            else
                return ApplicationManager.MelneLinProfileConfiguration.QATVisable[QATButtonNum];
        }

        /// <summary>
        /// Switches on the palette mode; the colours built in each case are not stored or applied
        /// anywhere.
        /// </summary>
        public void ButtonTheme(PaletteModeManager CurrentPaletteMode)
        {
            switch (CurrentPaletteMode)
            {
                case PaletteModeManager.ProfessionalSystem:
                    break;
                case PaletteModeManager.Office2007Blue:
                    System.Drawing.Color.FromArgb(191, 219, 255);
                    break;
                case PaletteModeManager.Office2007Silver:
                    System.Drawing.Color.FromArgb(208, 212, 221);
                    break;
                case PaletteModeManager.Office2007Black:
                    System.Drawing.Color.FromArgb(83, 83, 83);
                    break;
            }
        }

        /// <summary>
        /// The full path is Application.StartupPath plus ChmLoction by plain concatenation, so
        /// ChmLoction must supply any path separator. When no file exists at that path, nothing is
        /// shown.
        /// </summary>
        public void ShowHelp(string ChmLoction, string HelpStartPage)
        {
            if (File.Exists(Application.StartupPath + ChmLoction))
            {
                Help.ShowHelp(KryptonForm, Application.StartupPath + ChmLoction, HelpNavigator.Topic, HelpStartPage);
            }
        }

	    /// <summary>
	    /// The page and suffix are joined as one string and passed to Help.ShowHelp with the form
	    /// as parent. No check is made that the target exists.
	    /// </summary>
	    public void ShowOnlineHelp(string helpStartPage, string helpTopicSuffix)
        {
		    Help.ShowHelp(this.KryptonForm, helpStartPage + helpTopicSuffix);
	    }

        #endregion

        #region Navigate

        /// <summary>
        /// Throws for a null or empty name, so callers that may pass an empty name have to check it
        /// first, as SetTabButtonEnabled does.
        /// </summary>
        public KryptonRibbonTab K2RibbonTab(string TabName)
        {
            if (String.IsNullOrEmpty(TabName) == true) throw new Exception("Krytpon Ribbon Tab name cannot be empty");
            return this.KryptonRibbon.RibbonTabs[TabName];
        }

        /// <summary>
        /// With a tab name, looks up the group in that tab only. With a null or empty tab name,
        /// searches every tab in order and returns the first group with that name, or null if none
        /// has it.
        /// </summary>
        public KryptonRibbonGroup K2RibbonGroup(string TabName, string GroupName)
        {

            if (!String.IsNullOrEmpty(TabName))
            {
                return this.KryptonRibbon.RibbonTabs[TabName].Groups[GroupName];
            }
            else
            {
                foreach (KryptonRibbonTab Tab in this.KryptonRibbon.RibbonTabs)
                {
                    if (Tab.Groups[GroupName] != null)
                    {
                        return Tab.Groups[GroupName];
                    }
                }
            }

            return null;

        }

        /// <param name="TabName">Cannot be empty</param>
        /// <param name="GroupName">Cannot be empty</param>
        public KryptonRibbonGroupTriple K2RibbonTriple(string TabName, string GroupName, string TripleName)
        {
            // A null or empty tab name makes this return null without searching.
            if (String.IsNullOrEmpty(TabName) == false && K2RibbonTab(TabName) != null)
            {
                foreach (object obj in K2RibbonGroup(TabName, GroupName).Items)
                {
                    if (obj is KryptonRibbonGroupTriple)
                    {
                        // An empty TripleName matches the first triple among the group's items.
                        // Items that are not triples are skipped.
                        if (TripleName.Equals(string.Empty))
                        {
                            return obj as KryptonRibbonGroupTriple;
                        }
                        // A triple is named by its site, as the designer names its components.
                        else if (((KryptonRibbonGroupTriple)obj).Site != null && TripleName.Equals(((KryptonRibbonGroupTriple)obj).Site.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return obj as KryptonRibbonGroupTriple;
                        }
                    }
                }
            }

            return null;
        }
        #region K2RibbonButton
        /// <summary>
        /// Retrieve the ribbon button (KryptonRibbonGroupButton)
        /// </summary>
        /// <param name="TabName">Tab where the button is located. Cannot be Empty.</param>
        /// <param name="GroupName">Group where the button is located. Cannot be Empty.</param>
        /// <param name="TripleName">Tripe where the button is located. Can be Empty</param>
        public KryptonRibbonGroupButton K2RibbonButton(string TabName, string GroupName, string TripleName, string ButtonName)
        {
            // We do not want to misfire...
            if (!string.IsNullOrEmpty(TabName) && !string.IsNullOrEmpty(GroupName))
            {
                // The group is looked up before the branch, but only the no-triple path below uses
                // it; the triple path looks the group up again through K2RibbonTriple.
                KryptonRibbonGroup group = K2RibbonGroup(TabName, GroupName);
                
                if (!string.IsNullOrEmpty(TripleName))
                {
                    foreach (object obj in K2RibbonTriple(TabName, GroupName, TripleName).Items)
                    {
                        if (obj is KryptonRibbonGroupButton)
                        {
                            // Remove WBR chars and trim the whitespaces left at the end due to the replace
                            if (((KryptonRibbonGroupButton)obj).TextLine1.Replace((char)31, ' ').Trim().Equals(ButtonName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return obj as KryptonRibbonGroupButton;
                            }
                        }
                    }
                }
                else
                {
                    // Without a triple name, only buttons inside the group's triples are searched,
                    // in item order, and the first match wins. Buttons in other kinds of group
                    // items are never found, and if nothing matches the method returns null.
                    foreach (var obj in group.Items)
                    {
                        if (obj is KryptonRibbonGroupTriple)
                        {
          
                            foreach (var obj1 in (obj as KryptonRibbonGroupTriple).Items)
                            {
                                if (obj1 is KryptonRibbonGroupButton)
                                {
                                    // Remove WBR chars and trim the whitespaces left at the end due to the replace
                                    if (((KryptonRibbonGroupButton)obj1).TextLine1.Replace((char)31, ' ').Trim().Equals(ButtonName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return obj1 as KryptonRibbonGroupButton;
                                    }
                                }
                            }
                        }
                    }
                }                
            }

            return null;
        }
        #endregion K2RibbonButton

        #endregion

        #region Toggle Buttons

        /// <summary>
        /// Passes each tab's Text as the name for SetTabButtonEnabled, which looks tabs up by that
        /// name; tabs with empty text are skipped by its guard.
        /// </summary>
        public void SetAllTabButtonsEnable(bool value)
        {
            foreach (KryptonRibbonTab tab in this.KryptonRibbon.RibbonTabs)
            {
                this.SetTabButtonEnabled(tab.Text, value);
            }
        }

        /// <summary>
        /// Method to enable and disable Krypton Ribbon Buttons.
        /// </summary>
        /// <param name="TabName">You cannot use this method for QA Button</param>
        public void SetTabButtonEnabled(string TabName, bool value)
        {
            // This guard returns before K2RibbonTab, which would otherwise throw on an empty name.
            if (TabName.Equals(string.Empty)) { return; }
            KryptonRibbonTab ribbonTab = this.K2RibbonTab(TabName);

            // exit out if ribbon tab does not exist
            if (ribbonTab == null) { return; }

            foreach (KryptonRibbonGroup group in ribbonTab.Groups)
            {
                if (group is KryptonRibbonGroup)
                {
                    // Only two layouts are changed: buttons that sit directly in a triple, and
                    // cluster buttons inside clusters inside lines. Other items in the tab keep
                    // their Enabled state.
                    foreach (KryptonRibbonGroupContainer groupContainer in group.Items)
                    {
                        if (groupContainer is KryptonRibbonGroupTriple)
                        {                            
                            foreach (KryptonRibbonGroupItem triple in (groupContainer as KryptonRibbonGroupTriple).Items)
                            {
                                if (triple is KryptonRibbonGroupButton)
                                {
                                    (triple as KryptonRibbonGroupButton).Enabled = value;
                                }
                            }
                        }

                        if (groupContainer is KryptonRibbonGroupLines)
                        {
                            foreach (KryptonRibbonGroupItem groupLines in (groupContainer as KryptonRibbonGroupLines).Items)
                            {
                                if (groupLines is KryptonRibbonGroupCluster)
                                {
                                    foreach (KryptonRibbonGroupItem clusterTriple in (groupLines as KryptonRibbonGroupCluster).Items)
                                    {
                                        if (clusterTriple is KryptonRibbonGroupClusterButton)
                                        {
                                            (clusterTriple as KryptonRibbonGroupClusterButton).Enabled = value;
                                        }
                                    }
                                }                                
                            }                            
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Leaves the tab at index 0 alone and hides every later tab whose ContextName does not
        /// contain "help" in any case. No tab is made visible here, so a later step has to show
        /// tabs again.
        /// </summary>
        public void HideAllTabs()
        {
            // Set all other Tabs Vsiible = false, except the home tab
            for (int iCount = 1; iCount <= this.KryptonRibbon.RibbonTabs.Count - 1; iCount++)
            {
                //We don't want to hide the Help tab
                if (!this.KryptonRibbon.RibbonTabs[iCount].ContextName.ToString().ToLower().Contains("help"))
                {
                    this.KryptonRibbon.RibbonTabs[iCount].Visible = false;
                }                
            }            
        }

        /// <summary>
        /// Home tab is a special tab that has more enable / disable requirements
        /// </summary>
        public void ToggleHomeTab(bool Enabled)
        {
            if (Enabled == true)
            {
                // When enabling, every button that SetTabButtonEnabled reaches on the Home tab is
                // turned on, including New and Open.
                SetTabButtonEnabled("Home", true);
            }
            else
            {
                SetTabButtonEnabled("Home", false);

                // We want to always be able to open or create a project
                this.K2RibbonButton("Home", "Project", string.Empty, "New").Enabled = true;
                this.K2RibbonButton("Home", "Project", string.Empty, "Open").Enabled = true;
            }
        }

        #endregion

        #region public Properties

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }

        public KryptonRibbon KryptonRibbon
        {
            get { return _kryptonRibbon; }
            set { _kryptonRibbon = value; }
        }

        /// <summary>
        /// Read-only; the form is set once in the constructor.
        /// </summary>
        public KryptonForm KryptonForm
        {
            get { return _kryptonForm; }
        }

        public ApplicationQAButtons QaButtons
        {
            get { return _qaButtons; }
            set { _qaButtons = value; }
        }
        /// <summary>
        /// Returns the QAT button at index 2, that is the third button added by BuildQAButtons; the
        /// cast and index assume that many buttons exist.
        /// </summary>
        public KryptonRibbonQATButton UndoButton()
        {
            return (KryptonRibbonQATButton)this.KryptonRibbon.QATButtons[2];
        }
        /// <summary>
        /// Same as UndoButton, but for the QAT button at index 3, the fourth one added.
        /// </summary>
        public KryptonRibbonQATButton RedoButton()
        {
            return (KryptonRibbonQATButton)this.KryptonRibbon.QATButtons[3];
        }
        /// <summary>
        /// Not cached: every read calls GetService and casts the IPanelHost service to K2Host, so a
        /// service of another type makes the cast throw.
        /// </summary>
        public K2Host K2Host
        {
            get
            {
                return (K2Host)ApplicationManager.GetService(typeof(IPanelHost));
            }
        }

        #endregion

        #region Event Handlers
        private void HelpButton_Click(object sender, EventArgs e)
        {
            // An empty suffix opens the online help start page itself.
            this.ShowOnlineHelp(RESOURCE.String_Enviroment_HelpLocationOnline, string.Empty);
        }


        /// <summary>
        /// The sender check ignores any other source wired to this handler. The Tag set in
        /// BuildQAButtons is passed on unchanged, so ApplicationQAButtons decides what the click
        /// does.
        /// </summary>
        private void QAButton_Click(object sender, EventArgs e)
        {
            if (sender is KryptonRibbonQATButton)
            {
                KryptonRibbonQATButton qatsender = sender as KryptonRibbonQATButton;
                object QAButton = qatsender.Tag;
                QaButtons.HandleEvent(QAButton);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Calls Dispose(true) to free the ribbon and help button, then stops the finalizer from
        /// running for this object.
        /// </summary>
        public void Dispose()
        {
            // Dispose of resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; only the managed path frees the ribbon and
        /// help button and detaches the context menu handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing) 
                {
                    if(this._kryptonRibbon != null)
                    {
                        this._kryptonRibbon.Dispose();
                    }
                    if (this._helpButton != null)
                    {
                        this._helpButton.Dispose();
                    }

                    this._kryptonRibbon.ShowRibbonContextMenu -= new EventHandler<ContextMenuArgs>(KryptonRibbon_ShowRibbonContextMenu);
                }
            }
        }
        #endregion


        private KryptonForm _kryptonForm;
        private ButtonSpecAny _helpButton;
        private K2ApplicationManager _applicationManager;
        private KryptonRibbon _kryptonRibbon;
        private ApplicationQAButtons _qaButtons;

        /// <summary>
        /// Checked in Dispose(bool) to decide whether it still needs to run.
        /// </summary>
        private bool _disposed;
        #endregion
    }
}
