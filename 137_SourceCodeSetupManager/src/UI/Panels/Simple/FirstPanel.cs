/*
 * Runs the opening page of a setup wizard. It lists the language packages as checkboxes and turns
 * the user's choices into install, upgrade or uninstall actions. On activation it loads package
 * files from the Packages folder and reads the Windows uninstall registry to find installed
 * language packs, tagging earlier releases with an "_old" suffix. It pre-checks those boxes and
 * shows a state label beside each. When the page finishes, MakeSelection sets each component's
 * ComponentAction from the check state and queues changed packages in
 * InstallState.CurrentPackages, then configuration packages are added. The language lists are
 * static, so they are shared by every instance and nothing in this class clears them.
 */
using Microsoft.Win32;
using SourceCode.Install.DatabaseUpgrade;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Release;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Panels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SourceCode.SetupManager.UI.Panels.Simple
{
    /// <summary>
    /// Wizard page whose lifecycle runs through ActivatePanel, which builds the list, and
    /// FinishPanel, which applies the selection.
    /// </summary>
    public class FirstPanel : IntroEndBasePanel
    {
        /// <summary>
        /// Holds two kinds of entry: a package FriendlyName when the current release is installed,
        /// and package Name plus "_old" when an earlier release is found. The other methods test
        /// for either form.
        /// </summary>
        public static List<string> _installedLanguages = new List<string>();
        /// <summary>
        /// Friendly names gathered in MakeSelection, one add per component of each checked package,
        /// so a name can appear more than once.
        /// </summary>
        private static List<string> _selectedLanguages = new List<string>();
        /// <summary>
        /// Friendly name of every non-configuration package that LoadPanel lists.
        /// </summary>
        private static List<string> _allLanguages = new List<string>();
        /// <summary>
        /// Display names of components that PatchHelper reports as installed. MakeSelection fills
        /// it, and it feeds the Contains test that decides on Update.
        /// </summary>
        public static List<string> InstalledComponents = new List<string>();
        //checks to see if selected language packs are already installed
        public static List<string> PreviousReleases = new List<string>
        {
                "K2 Language Pack 4.6.9 (4.13500.1.0)",
                "K2 Language Pack 4.6.10 (4.13500.0.1)",
                "K2 Language Pack 4.6.11 (4.13500.0.2)"
        };
        /// <summary>
        /// Prefix a registry DisplayName must start with to count as the current release. The
        /// result is kept whole and is only matched later if it equals a package FriendlyName
        /// exactly.
        /// </summary>
        public static string currentRelease = "K2 Language Pack 4.13500.0.3";

        /// <summary>
        /// Set at the end of LoadPanel, so checkboxes and labels are built only once per instance
        /// even though ActivatePanel runs on every visit.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Stops InstallConfigurationComponents from queuing configuration packages a second time
        /// when FinishPanel runs again.
        /// </summary>
        private bool _added;

        private System.ComponentModel.IContainer components;
        public Label lblWelcome;
        public DetailList lstInfo;
        private FlowLayoutPanel FeaturePanel;
        private FlowLayoutPanel InstallStatePanel;
        private Panel panel1;
        private DataGridViewCheckBoxColumn Language;
        private DataGridViewTextBoxColumn Action;
        private FlowLayoutPanel flowLayoutPanel1;

        public List<string> SelectedLanguages { get => _selectedLanguages; set => _selectedLanguages = value; }
        public List<string> InstalledLanguages { get => _installedLanguages; set => _installedLanguages = value; }
        public List<string> AllLanguages { get => _allLanguages; set => _allLanguages = value; }
        public List<string> PrevReleases { get => PreviousReleases; }
        /// <summary>
        /// Each read of this property scans the registry again through IsLanguageInstalled.
        /// </summary>
        public string CurrentRelease { get => currentRelease; }
        //used to check the installed languages
        public List<string> isLanguagesInstalled { get { return IsLanguageInstalled(); } }

        /// <summary>
        /// Designer defined constructor
        /// </summary>
        public FirstPanel()
        {
            // Builds the designer controls. The package checkboxes are added later by LoadPanel,
            // not here.
            InitializeComponent();
        }

        /// <summary>
        /// checks to see if products are installed
        /// Helper function for the <see cref="FirstPanel.ActivatePanel()"/> Function
        /// </summary>
        /// <returns></returns>
        public bool isSFInstalled()
        {
            // Returns true if the Smartforms product entry reports installed in any of the three
            // version-data sets, each tested with its own InstallStateCheck.
            return VersionData.K2_469.Products[ProductType.Smartforms].Installed(VersionData.K2_469.InstallStateCheck) || VersionData.K2_4610.Products[ProductType.Smartforms].Installed(VersionData.K2_4610.InstallStateCheck) || VersionData.K2_4611.Products[ProductType.Smartforms].Installed(VersionData.K2_4611.InstallStateCheck);
        }
        /// <summary>
        /// checks to see if belbera is installed
        /// Helper function for the <see cref="FirstPanel.ActivatePanel()"/> Function
        /// </summary>
        /// <returns></returns>
        public bool isBPInstalled()
        {
            // Same three-version test as isSFInstalled, applied to the ProductType.belbera entry.
            return VersionData.K2_469.Products[ProductType.belbera].Installed(VersionData.K2_469.InstallStateCheck) || VersionData.K2_4610.Products[ProductType.belbera].Installed(VersionData.K2_4610.InstallStateCheck) || VersionData.K2_4611.Products[ProductType.belbera].Installed(VersionData.K2_4611.InstallStateCheck);
        }
        /// <summary>
        /// Seeds the initial panel. Checks for installed K2 products before allowing the user to continue
        /// </summary>
        public override void ActivatePanel()
        {
            // Order matters: LoadPanel must run before the product check so the list and the link
            // handler are ready. The Back button is hidden because this is the first page.
            base.ActivatePanel();
            LocalizePanel();
            LoadPanel();
            ((Main)this.ParentForm).btnBack.Visible = false;

            // The wizard stops only when neither Smartforms nor belbera is found in the 4.6.9,
            // 4.6.10 or 4.6.11 version data.
            if (!isSFInstalled() && !isBPInstalled())
            {
                // Program.Exit is reached only when the dialog returns OK. Any other result leaves
                // the page open.
                var result = Global.MsgBox(ParentForm, Global.GetString("NO_COMPONENTS_HEADING"), Global.GetString("NO_COMPONENTS_BODY"), MessageBoxButtons.OK, MsgBoxType.Warning);
                if (result == DialogResult.OK)
                {
                    Log.WriteError("No K2 products installed. Terminating...");
                    Program.Exit(false);
                }
            }
        }


        /// <summary>
        /// Loops through the end and checks to see if any of the checkboxes have selected packages. Goes on to install if so.
        /// </summary>
        /// <returns></returns>
        public override bool FinishPanel()
        {

            // FinishPanel returns false to keep the wizard on this page. That happens when no
            // component changes, or when the user cancels removal of every language.
            bool result = true;
            if (!MakeSelection())
            {
                // A false result from MakeSelection means no component was marked Update or
                // Uninstall.
                Global.MsgBox(null, Global.GetString("MSGBOX_WARNING"), Global.GetString("CONFIG_COMPONENTS_ACTION"), MessageBoxButtons.OK);
                result = false;
            }
            else if (_selectedLanguages.Count < 1)
            {
                // Zero selected languages means every installed pack will be uninstalled, so the
                // user must confirm with OK.
                var l_result = Global.MsgBox(ParentForm, Global.GetString("UNINSTALL_ALL_HEADING"), Global.GetString("UNINSTALL_ALL_BODY"), MessageBoxButtons.OKCancel, MsgBoxType.Warning);
                if (l_result == DialogResult.Cancel || l_result == DialogResult.No)
                {
                    result = false;
                }
            }
            // MakeSelection runs a second time here, and its result decides whether configuration
            // packages are queued.
            InstallConfigurationComponents(MakeSelection());
            return result;
        }


        /// <summary>
        /// Tabulates all the checkboxes and adds corresponding packages to be installed to the Current Packages to be installed
        /// </summary>
        /// <returns></returns>
        public bool MakeSelection()
        {
            // Becomes true once any component is marked Update or Uninstall. This is what the
            // method returns.
            bool e_empty = false;
            bool update = false;

            // Every control in FeaturePanel is a CheckBox that LoadPanel created, with its
            // InstallPackage stored in Tag.
            foreach (Control cont in FeaturePanel.Controls)
            {
                CheckBox feature = cont as CheckBox;
                InstallPackage package = feature.Tag as InstallPackage;
                foreach (IComponent comp in package.Components)
                {
                    // Each component starts as Skip, so only the branches below can turn it into
                    // Update or Uninstall.
                    comp.ComponentAction = ComponentAction.Skip;

                    //only add the components that are installed
                    if (PatchHelper.IsInstalled(comp.DisplayName))
                    {
                        InstalledComponents.Add(comp.DisplayName);
                    }

                    //if the checkbox is checked
                    if (feature != null && feature.Checked)
                    {
                        //add the feature to the list to eventually be used for Cleanup
                        _selectedLanguages.Add(package.FriendlyName);

                        //check to see if the feature is installed and if not not choose to install it or proper release not in place
                        if (InstalledComponents.Contains(comp.DisplayName) && (!_installedLanguages.Contains(package.FriendlyName) || _installedLanguages.Contains(package.Name.TrimEnd() + "_old")))
                        {
                            // Worked case: checked box, component present, and either the current
                            // release is not recorded or an "_old" marker exists. The component
                            // then becomes Update, which covers both upgrading and refreshing.
                            update = true;
                            InstalledComponents.Add(comp.DisplayName);
                            comp.ComponentAction = ComponentAction.Update;
                            e_empty = true;
                        }

                    }
                    else if ((_installedLanguages.Contains(package.FriendlyName) || _installedLanguages.Contains(package.Name.TrimEnd() + "_old")))
                    {
                        // An unchecked box whose language is installed in either form has its
                        // component marked Uninstall, and the name leaves the selection.
                        update = true;
                        comp.ComponentAction = ComponentAction.Uninstall;
                        _selectedLanguages.Remove(package.FriendlyName);
                        e_empty = true;
                    }
                    else
                    {
                        update = false;
                    }

                    // The Contains check means a package is queued once, even when several of its
                    // components are marked.
                    if (update && !InstallState.CurrentPackages.Contains(package))
                    {
                        InstallState.CurrentPackages.Add(package);
                    }
                }
            }

            return e_empty;

        }

        /// <summary>
        /// Sets CurrentPackages to include the Configuration Components
        /// </summary>
        /// <param name="oneSelected"></param>
        public void InstallConfigurationComponents(bool oneSelected)
        {
            // Configuration packages are looked up by NativeName containing "Configuration". They
            // are queued only when something changed, and every component is forced to Update.
            Log.Write("Start InstallConfigurationComponents");
            if (oneSelected && !_added)
            {
                foreach (InstallPackage package in LoadPackages())
                {
                    if (package.NativeName.Contains("Configuration"))
                    {
                        InstallState.CurrentPackages.Add(package);
                        Log.Write($"Added package: {package.ToString()}");
                        _added = true;
                        foreach (IComponent comp in package.Components)
                        {
                            comp.ComponentAction = ComponentAction.Update;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Loads all packages based on the InstallPackage Class
        /// </summary>
        /// <returns></returns>
        public List<InstallPackage> LoadPackages()
        {
            List<InstallPackage> packages = new List<InstallPackage>();
            // The relative "Packages" path is resolved against the process working directory, and
            // subfolders are searched as well.
            foreach (string filename in Directory.GetFiles("Packages", "*.kifx", SearchOption.AllDirectories))
            {
                // Each .kifx file becomes one InstallPackage, with its data loaded before it is
                // returned.
                var package = PackageFactory.Load(filename);
                package.LoadData(true);
                packages.Add(package);
            }

            return packages;
        }
        /// <summary>
        /// Loads all packages on a panel activation. Tabulates them to be displayed in a list to the user.
        /// </summary>
        public void LoadPanel()
        {
            // Returns at once after the first load, so checkboxes, event handlers and list entries
            // are not duplicated.
            if (_loaded)
                return;

            //sorts the language packages
            foreach (InstallPackage package in LoadPackages().OrderBy(p => p.NativeName).ToList())
            {
                // Configuration packages are hidden from the user. They are only added by
                // InstallConfigurationComponents.
                if (!package.NativeName.Contains("Configuration"))
                {
                    // Replaces package variables with the values read from the database before the
                    // package's text is used.
                    ReplaceVars(package);

                    CheckBox featureBox = new CheckBox();
                    Label lblState = new Label();

                    featureBox.Text = package.NativeName;
                    //Add K2 in front of it to cleanup the name
                    package.FriendlyName = "K2 Language Pack " + package.Version + " " + featureBox.Text;
                    _allLanguages.Add(package.FriendlyName);

                    // Removes the words "Language Pack" from the package Name and wraps what is
                    // left in parentheses, for example a Name of "Language Pack X" gives "(X)".
                    string installCheckString = "(" + package.Name.Replace("Language Pack", "").Trim() + ")";

                    foreach (string lang in IsLanguageInstalled())
                    {
                        //check currently installed packages
                        if (lang.Contains(installCheckString.Replace("_", " ") + "_old") || Regex.IsMatch(lang, installCheckString.Trim() + "_old"))
                        {
                            // Records the earlier release and pre-checks the box.
                            // DetermineInstallState then reports Upgrade for it.
                            _installedLanguages.Add(package.Name.TrimEnd() + "_old");
                            featureBox.Checked = true;
                        }
                    }

                    // Matches only when a registry DisplayName equals the built FriendlyName
                    // exactly.
                    if (IsLanguageInstalled().Contains(package.FriendlyName))
                    {
                        //add properly installed language packs
                        _installedLanguages.Add(package.FriendlyName.TrimEnd());

                        //pre-select already installed features
                        featureBox.Checked = true;
                    }

                    featureBox.Tag = package;
                    featureBox.Width = 250;

                    FeaturePanel.Controls.Add(featureBox);


                    lblState.Padding = new Padding(0, 7, 0, 0);
                    lblState.Margin = new Padding(0, 0, 0, 7);
                    lblState.BackColor = System.Drawing.Color.Transparent;

                    InstallStatePanel.Controls.Add(lblState);

                    // The label is filled only after the checkbox is fully set up, so a
                    // pre-checked box starts with the right state.
                    lblState.Text = DetermineInstallState(featureBox, package);


                    featureBox.CheckedChanged += (sender, e) =>
                    {
                        // Recomputes the label every time the box is toggled. The actions
                        // themselves are set later, in MakeSelection.
                        setLabelValue(lblState, featureBox, package);
                    };
                }
            }

            //When you go back and forth you lose the original link pointer
            ((Main)ParentForm).pictureBox1.Visible = true;
            ((Main)ParentForm).pictureBox1.Click += openKBArticle;

            _loaded = true;
        }
        /// <summary>
        /// Helper function for the <see cref="FirstPanel.LoadPanel"/> Method
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="package"></param>
        /// <returns></returns>
        public string DetermineInstallState(CheckBox cb, InstallPackage package)
        {
            // Results traced: checked and current release → "No Action"; checked and "_old" only →
            // "Upgrade"; checked and neither → "Install"; unchecked and either → "Uninstall";
            // unchecked and neither → "No Action".
            string state = "Install";
            if (cb.Checked)
            {
                if (_installedLanguages.Contains(package.FriendlyName))
                {
                    state = "No Action";
                }
                else if (_installedLanguages.Contains(package.Name.TrimEnd() + "_old"))
                {
                    state = "Upgrade";
                }
            }
            else
            {
                if (_installedLanguages.Contains(package.Name.TrimEnd() + "_old") || _installedLanguages.Contains(package.FriendlyName))
                {
                    state = "Uninstall";
                }
                else
                {
                    state = "No Action";
                }
            }
            return state;
        }
        /// <summary>
        /// Helper function for the <see cref="FirstPanel.LoadPanel"/> Method
        /// </summary>
        /// <param name="label"></param>
        /// <param name="cb"></param>
        /// <param name="package"></param>
        public void setLabelValue(Label label, CheckBox cb, InstallPackage package)
        {
            label.Text = DetermineInstallState(cb, package);
        }

        /// <summary>
        /// Starts a browser process at an address built from the localized KBNUMBER string. The
        /// handler is attached in LoadPanel.
        /// </summary>
        public void openKBArticle(object sender, EventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName = "iexplore.exe";
            string URL = "http://help.vendor.example/" + Global.GetString("KBNUMBER");
            p.StartInfo.Arguments = URL;
            p.Start();


        }

        /// <summary>
        /// Localizes all the text that needs to be present to the user
        /// </summary>
        protected override void LocalizePanel()
        {
            lblWelcome.Text = Global.GetString("WELCOME_MSG");
            lblHeading.Text = Global.GetString("WELCOME_HEADING"); ;
            // The information line is left blank on this page.
            lblInfo.Text = "";
        }

        /// <summary>
        /// Checks and verifies which language packacges are installed
        /// </summary>
        /// <returns></returns>
        public static List<string> IsLanguageInstalled()
        {
            string name;

            List<string> installedPacks = new List<string>();
            // The Uninstall key lists one subkey per installed program, and its DisplayName value
            // is what gets matched.
            string registry_NativeArchKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string registry_AlternateArchKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            using (var nativeKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var Lkey = nativeKey.OpenSubKey(registry_NativeArchKey, true))
                {
                    if (Lkey != null)
                    {
                        // A subkey without a string DisplayName is ignored.
                        foreach (var subKey in Lkey.GetSubKeyNames().Select(keyName => Lkey.OpenSubKey(keyName)))
                        {
                            name = subKey.GetValue("DisplayName") as string;
                            if (name != null)
                            {
                                foreach (string pack in PreviousReleases)
                                {
                                    if (name.StartsWith(pack))
                                    {
                                        // A name that starts with any earlier-release prefix is
                                        // stored with "_old" appended. Only leading whitespace is
                                        // trimmed first.
                                        installedPacks.Add(name.TrimStart().ToString() + "_old");
                                    }
                                    else if (name.StartsWith(currentRelease))
                                    {
                                        // Current-release names are trimmed at both ends so they
                                        // can equal a FriendlyName exactly.
                                        installedPacks.Add(name.Trim());
                                    }
                                }
                            }

                        }
                    }
                    Lkey?.Close();
                }
            }

            //32bit languages 
            if (installedPacks.Count == 0)
            {
                // The Wow6432Node path is read only when the first pass found no language pack.
                using (var alternateKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var altKey = alternateKey.OpenSubKey(registry_AlternateArchKey, true))
                    {
                        if (altKey != null)
                        {
                            foreach (var subKey in altKey.GetSubKeyNames().Select(keyName => altKey.OpenSubKey(keyName)))
                            {
                                name = subKey.GetValue("DisplayName") as string;
                                if (name != null)
                                {
                                    foreach (string pack in PreviousReleases)
                                    {
                                        if (name.StartsWith(pack))
                                        {
                                            installedPacks.Add(name.TrimStart().ToString() + "_old");
                                        }
                                        else if (name.StartsWith(currentRelease))
                                        {
                                            installedPacks.Add(name.Trim());
                                        }
                                    }
                                }
                            }
                        }
                        altKey?.Close();
                    }
                }
            }


            return installedPacks;

        }

        private void flowLayoutPanel1_MouseEnter(object sender, EventArgs e)
        {
            // Gives the auto-scrolling panel focus so it receives mouse-wheel input while the
            // pointer is over it.
            this.flowLayoutPanel1.Focus();
        }

        private void FirstPanel_MouseEnter(object sender, EventArgs e)
        {
            // Same focus move when the pointer enters the page itself.
            this.flowLayoutPanel1.Focus();
        }

        /// <summary>
        /// Replaces variables within the package based on the variables stored in the database
        /// </summary>
        /// <param name="package"></param>
        private void ReplaceVars(InstallPackage package)
        {
            // Reads the stored variables from the host server database on each call, which means
            // once for each listed package.
            VariableCollection userVars = new VariableCollection(DatabaseUpgrade.GetVarsFromDB(DefaultFolderPaths.GetHostServerConnectionString()));

            package.UpdateVariables(userVars);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer-created components before the base control cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid lstInfo supplies only the Language and Action headers. flowLayoutPanel1 sits 18
        /// pixels lower, inside panel1, and is added first so it lies in front, leaving just the
        /// header row of the grid in view. It holds FeaturePanel with the checkboxes and
        /// InstallStatePanel with the state labels side by side.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            this.lblWelcome = new Label();
            this.lstInfo = new DetailList();
            this.Language = new DataGridViewCheckBoxColumn();
            this.Action = new DataGridViewTextBoxColumn();
            this.FeaturePanel = new FlowLayoutPanel();
            this.InstallStatePanel = new FlowLayoutPanel();
            this.panel1 = new Panel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).BeginInit();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new Font("Verdana", 12F);
            this.lblHeading.ForeColor = Color.FromArgb(0, 106, 113);
            this.lblHeading.Location = new Point(21, 23);
            this.lblHeading.Size = new Size(118, 18);
            this.lblHeading.Text = "K2 belbera";
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new Font("Verdana", 8F);
            this.lblInfo.Location = new Point(3, 325);
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.BackColor = Color.Transparent;
            this.lblWelcome.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcome.ForeColor = Color.FromArgb(51, 63, 76);
            this.lblWelcome.Location = new Point(23, 62);
            this.lblWelcome.MaximumSize = new Size(450, 30);
            this.lblWelcome.MinimumSize = new Size(450, 30);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new Size(450, 30);
            this.lblWelcome.TabIndex = 13;
            this.lblWelcome.Text = "Welcome to the K2 belbera Setup Manager";
            // 
            // lstInfo
            // 
            this.lstInfo.AllowUserToAddRows = false;
            this.lstInfo.AllowUserToDeleteRows = false;
            this.lstInfo.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle1.ForeColor = Color.FromArgb(51, 63, 76);
            this.lstInfo.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.lstInfo.BackgroundColor = Color.White;
            this.lstInfo.BorderStyle = BorderStyle.None;
            this.lstInfo.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.lstInfo.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.lstInfo.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Control;
            dataGridViewCellStyle2.Font = new Font("Verdana", 8.25F);
            dataGridViewCellStyle2.ForeColor = Color.FromArgb(51, 63, 76);
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.lstInfo.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.lstInfo.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.lstInfo.Columns.AddRange(new DataGridViewColumn[] {
            this.Language,
            this.Action});
            this.lstInfo.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.lstInfo.Location = new Point(2, 1);
            this.lstInfo.Name = "lstInfo";
            this.lstInfo.ReadOnly = true;
            this.lstInfo.RowHeadersVisible = false;
            this.lstInfo.RowTemplate.Height = 20;
            this.lstInfo.Size = new Size(501, 215);
            this.lstInfo.StandardTab = true;
            this.lstInfo.TabIndex = 21;
            this.lstInfo.TabStop = false;
            // 
            // Language
            // 
            this.Language.HeaderText = "Language";
            this.Language.Name = "Language";
            this.Language.ReadOnly = true;
            this.Language.Resizable = DataGridViewTriState.True;
            this.Language.SortMode = DataGridViewColumnSortMode.Automatic;
            this.Language.Width = 300;
            // 
            // Action
            // 
            this.Action.HeaderText = "Action";
            this.Action.Name = "Action";
            this.Action.ReadOnly = true;
            this.Action.Width = 203;
            // 
            // FeaturePanel
            // 
            this.FeaturePanel.BackColor = Color.White;
            this.FeaturePanel.Dock = DockStyle.Top;
            this.FeaturePanel.FlowDirection = FlowDirection.TopDown;
            this.FeaturePanel.Location = new Point(3, 3);
            this.FeaturePanel.Name = "FeaturePanel";
            this.FeaturePanel.Size = new Size(291, 401);
            this.FeaturePanel.TabIndex = 29;
            // 
            // InstallStatePanel
            // 
            this.InstallStatePanel.BackColor = Color.White;
            this.InstallStatePanel.Dock = DockStyle.Right;
            this.InstallStatePanel.FlowDirection = FlowDirection.TopDown;
            this.InstallStatePanel.Location = new Point(300, 3);
            this.InstallStatePanel.Name = "InstallStatePanel";
            this.InstallStatePanel.Size = new Size(156, 401);
            this.InstallStatePanel.TabIndex = 30;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Silver;
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Controls.Add(this.lstInfo);
            this.panel1.Location = new Point(25, 94);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(505, 219);
            this.panel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.BackColor = Color.White;
            this.flowLayoutPanel1.Controls.Add(this.FeaturePanel);
            this.flowLayoutPanel1.Controls.Add(this.InstallStatePanel);
            this.flowLayoutPanel1.Location = new Point(2, 19);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(503, 199);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.MouseEnter += new EventHandler(this.flowLayoutPanel1_MouseEnter);
            // 
            // FirstPanel
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.lblWelcome);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new Size(554, 376);
            this.MinimumSize = new Size(554, 376);
            this.Name = "FirstPanel";
            this.Size = new Size(554, 376);
            this.MouseEnter += new EventHandler(this.FirstPanel_MouseEnter);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.lblWelcome, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).EndInit();
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
