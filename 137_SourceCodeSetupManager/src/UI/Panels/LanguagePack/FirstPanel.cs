/*
 * Builds the language pack selection page: on first activation it loads every package file, queues
 * configuration packages for install at once, and shows one checkbox and one state label per
 * language pack. Which packs are installed is read from the machine's Uninstall registry entries,
 * and entries from earlier releases are marked with an "_old" suffix. When the page is finished,
 * MakeSelection turns each checkbox into Install or Uninstall actions on the package components
 * and adds the affected packages to InstallState.CurrentPackages. The static lists are shared
 * state, and AllLanguages must be filled by LoadPanel before GetInstalledLanguagePacks can match
 * current-release names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Panels;
using SourceCode.Install;

namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
    public partial class FirstPanel : IntroEndBasePanel
    {
        /// <summary>
        /// Guards LoadPanel so that controls and static lists are filled only once, even when the
        /// panel is activated again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Installed packs whose version is lower than this one get the "_old" suffix in
        /// GetInstalledLanguagePacks.
        /// </summary>
        private const string CurrentVersion = "5.0001.1000.0";

        /// <summary>
        /// Friendly names of every language pack found by LoadPanel; static, so the list outlives
        /// this panel instance and is never cleared here.
        /// </summary>
        public static List<string> AllLanguages = new List<string>();
        /// <summary>
        /// Holds friendly names of packs installed at the current release, and package names plus
        /// "_old" for packs from earlier releases; the checks below test both forms.
        /// </summary>
        public static List<string> InstalledLanguages = new List<string>();

        /// <summary>
        /// Exact registry DisplayName values that count as earlier releases; a match is reported
        /// with an "_old" suffix.
        /// </summary>
        public static List<string> PreviousReleases = new List<string>
        {
            "CALRELIO Language Pack 4.6.9 (4.13500.1.0)",
            "CALRELIO Language Pack 4.6.10 (4.13500.0.1)",
            "CALRELIO Language Pack 4.6.11 (4.13500.0.2)",
            "CALRELIO Language Pack 4.13500.0.3",
            "CALRELIO Language Pack 4.13500.0.4",
        };

        /// <summary>
        /// Rebuilt by each MakeSelection call; an empty list in FinishPanel triggers the
        /// uninstall-all warning.
        /// </summary>
        public static List<string> SelectedLanguages = new List<string>();


        public FirstPanel()
        {
            InitializeComponent();
        }

        public override void ActivatePanel()
        {
            base.ActivatePanel();
            LocalizePanel();
            LoadPanel();
            ((Main)ParentForm).btnBack.Visible = false;
        }

        /// <summary>
        /// Returns false to keep the wizard on this page, either when no component action changed
        /// or when nothing stays selected and the user cancels the warning.
        /// </summary>
        public override bool FinishPanel()
        {
            bool panelok = true;
            // check any changes  were made
            if (!MakeSelection())
            {
                Global.MsgBox(null, Global.GetString("MSGBOX_WARNING"), Global.GetString("CONFIG_COMPONENTS_ACTION"),
                    MessageBoxButtons.OK);
                panelok = false;
            }
            else if (SelectedLanguages.Count < 1)
            {
                var result = Global.MsgBox(ParentForm, Global.GetString("UNINSTALL_ALL_HEADING"),
                    Global.GetString("UNINSTALL_ALL_BODY"), MessageBoxButtons.OKCancel, MsgBoxType.Warning);
                if (result == DialogResult.Cancel || result == DialogResult.No)
                {
                    panelok = false;
                }
            }
            return panelok;
        }

        /// <summary>
        /// Resets every component to None, then sets Install for checked packs whose component
        /// PatchHelper reports and that are not installed at this release or have an old-release
        /// entry, and sets Uninstall for unchecked packs installed in either form. Relies on every
        /// FeaturePanel control being a CheckBox tagged with an InstallPackage.
        /// </summary>
        public bool MakeSelection()
        {
            bool hasChanged = false;
            bool hasCurrentComponents = false;
            // Shared by all packages in the loop, so a display name added once stays in the set
            // for later components too.
            HashSet<string> isPatchInstalled = new HashSet<string>();
            SelectedLanguages = new List<string>();

            foreach (object o in FeaturePanel.Controls)
            {
                var chkbox = o as CheckBox;
                var package = chkbox.Tag as InstallPackage;

                foreach (var component in package.Components)
                {
                    component.ComponentAction = ComponentAction.None;
                    if (PatchHelper.IsInstalled(component.DisplayName, component.Name))
                    {
                        isPatchInstalled.Add(component.DisplayName);
                    }

                    // something is checked, is something installed
                    if (chkbox.Checked)
                    {
                        // Added once per component, so a pack with several components appears
                        // several times.
                        SelectedLanguages.Add(package.FriendlyName);

                        // verify if any of the current options are available
                        if (isPatchInstalled.Contains(component.DisplayName) && (!InstalledLanguages.Contains(package.FriendlyName) || InstalledLanguages.Contains(package.Name.TrimEnd() + "_old")))
                        {
                            // Example: a checked pack, reported by PatchHelper, with only
                            // "Name_old" in InstalledLanguages, gets Install, which acts as the
                            // upgrade.
                            hasCurrentComponents = true;
                            component.ComponentAction = ComponentAction.Install;
                            hasChanged = true;
                        }
                    }
                    else
                    {
                        // package is installed or was installed on an older version
                        if (InstalledLanguages.Contains(package.FriendlyName) ||
                            InstalledLanguages.Contains(package.Name.TrimEnd() + "_old"))
                        {
                            hasCurrentComponents = true;
                            component.ComponentAction = ComponentAction.Uninstall;
                            SelectedLanguages.Remove(package.FriendlyName);
                            hasChanged = true;
                        }
                        else
                        {
                            hasCurrentComponents = false;
                        }
                    }

                    // determines if the required components have been installed
                    if (hasCurrentComponents)
                    {
                        // The Contains check keeps each package in the list once, since one
                        // package can reach here once per component.
                        if (!InstallState.CurrentPackages.Contains(package))
                        {
                            InstallState.CurrentPackages.Add(package);
                        }
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Reads every .kifx file directly inside the relative "Packages" folder, so the result
        /// depends on the working directory; file order is not defined, which is why LoadPanel
        /// sorts.
        /// </summary>
        public List<InstallPackage> LoadPackages()
        {
            var packages = new List<InstallPackage>();
            foreach (string f in Directory.GetFiles("Packages", "*.kifx", SearchOption.TopDirectoryOnly))
            {
                InstallPackage package = PackageFactory.Load(f);
                packages.Add(package);
            }
            return packages;
        }

        public void LoadPanel()
        {
            if (_loaded)
            {
                return;
            }
            // Sorting by NativeName keeps the checkboxes in a stable alphabetical order.
            foreach (var p in LoadPackages().OrderBy((InstallPackage p) => p.NativeName).ToList())
            {
                // Packages whose native name contains "Configuration" get no checkbox; their first
                // component is always queued for install.
                if (p.NativeName.Contains("Configuration"))
                {
                    p.Components[0].ComponentAction = ComponentAction.Install;
                    InstallState.CurrentPackages.Add(p);
                    continue;
                }

                var featureBox = new CheckBox();
                var lblState = new Label();
                featureBox.Text = p.NativeName;
                // Must equal the registry DisplayName of a current-release install for the
                // exact-match check below to find it.
                p.FriendlyName = $"CALRELIO Language Pack {VersionData.ThisRelease.DisplayVersion} {featureBox.Text}";

                AllLanguages.Add(p.FriendlyName);
                // Strips "Language Pack" from the package name and wraps the rest in parentheses,
                // e.g. "Language Pack de_DE" gives "(de_DE)".
                var langId = $"({p.Name.Replace("Language Pack", "").Trim()})";

                // check if pack is installed for old version
                foreach (string language in GetInstalledLanguagePacks())
                {
                    // In the regex the parentheses form a group, so "(de_DE)_old" matches any
                    // entry containing "de_DE_old"; either test marks the pack as installed from
                    // an older release.
                    if (language.Contains(langId.Replace("_", " ") + "_old") ||
                        Regex.IsMatch(language, langId.Trim() + "_old"))
                    {
                        InstalledLanguages.Add(p.Name.TrimEnd() + "_old");
                        featureBox.Checked = true;
                    }
                }

                // An exact match with this release's friendly name means the pack is installed
                // now; in both cases the box starts checked, so clearing it later means Uninstall.
                if (GetInstalledLanguagePacks().Contains(p.FriendlyName))
                {
                    InstalledLanguages.Add(p.FriendlyName.TrimEnd());
                    featureBox.Checked = true;
                }

                // The tag lets MakeSelection recover the package from the checkbox alone.
                featureBox.Tag = p;
                featureBox.Width = 250;

                FeaturePanel.Controls.Add(featureBox);

                // Both panels flow top-down, so the nth label lines up with the nth checkbox; this
                // padding and margin keep the label rows level with the checkbox rows.
                lblState.Padding = new Padding(0, 7, 0, 0);
                lblState.Margin = new Padding(0, 0, 0, 7);
                lblState.BackColor = System.Drawing.Color.Transparent;
                InstallStatePanel.Controls.Add(lblState);
                // Computed after the checked state is set above, so the first label reflects the
                // detected install state.
                lblState.Text = DetermineInstallState(featureBox, p);

                // The lambda captures this iteration's label, checkbox and package, so each box
                // updates only its own label.
                featureBox.CheckedChanged += (sender, e) =>
                {
                    SetLabelValue(lblState, featureBox, p);
                };

            }

            ((Main)ParentForm).InstallHelpButton.Visible = true;
            Global.HelpUrl = "http://help.vendor.example/" + Global.GetString("KBNUMBER");

            _loaded = true;
        }

        /// <summary>
        /// Maps checkbox and install state to label text: checked and current gives "No Action",
        /// checked and old gives "Upgrade", checked and neither gives "Install", unchecked and
        /// either gives "Uninstall", unchecked and neither gives "No Action".
        /// </summary>
        public string DetermineInstallState(CheckBox cb, InstallPackage package)
        {
            string value = "Install";

            // cb is now checked not installed 
            if (cb.Checked)
            {
                // the package is installed with the current version
                if (InstalledLanguages.Contains(package.FriendlyName))
                {
                    value = "No Action";
                }
                // package was installed with an earlier version
                else if (InstalledLanguages.Contains(package.Name.TrimEnd() + "_old"))
                {
                    value = "Upgrade";
                }
            }
            // cb is now unchecked and was either installed or from an older package set
            else
            {
                if (InstalledLanguages.Contains(package.Name.TrimEnd() + "_old") ||
                             InstalledLanguages.Contains(package.FriendlyName))
                {
                    value = "Uninstall";
                }
                else
                {
                    value = "No Action";
                }
            }

            return value;
        }

        public void SetLabelValue(Label label, CheckBox cb, InstallPackage package) => label.Text = DetermineInstallState(cb, package);

        protected override void LocalizePanel()
        {
            lblWelcome.Text = Global.GetString("WELCOME_MSG");
            lblHeading.Text = Global.GetString("WELCOME_HEADING");
            lblInfo.Text = "";
        }

        /// <summary>
        /// Returns known display names as they stand, with "_old" added for earlier releases, and
        /// for other "CALRELIO Language Pack" entries it finds the version and language suffix and
        /// maps them to a current friendly name.
        /// </summary>
        public static List<string> GetInstalledLanguagePacks()
        {
            var installedPackages = new List<string>();
            var allLangs = PreviousReleases.ToList();
            allLangs.AddRange(AllLanguages);

            foreach (string subKeyName in new[]
             {
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                        @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
                    })
            {
                // The 64-bit registry view is requested explicitly, so the first path is read as
                // 64-bit even from a 32-bit process, and the Wow6432Node path covers 32-bit
                // installs.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(subKeyName, true))
                {
                    foreach (var registryKey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        var displayName = (string)registryKey.GetValue("DisplayName");
                        if (displayName != null)
                        {
                            if (allLangs.Contains(displayName))
                            {
                                var val = displayName.Trim();
                                if (PreviousReleases.Contains(displayName))
                                {
                                    val += "_old";
                                }

                                installedPackages.Add(val);
                            }
                            else if (displayName.StartsWith("CALRELIO Language Pack"))
                            {
                                Log.Write($"Checking {displayName}");
                                // Takes the first space-separated token that starts with '4' or
                                // '5' as the version, e.g. "CALRELIO Language Pack 4.13500.0.9
                                // Deutsch" gives "4.13500.0.9".
                                var displayVersion = displayName.Split(' ').FirstOrDefault(p => p[0] == '4' || p[0] == '5');
                                //We found a version, get the language
                                if (!string.IsNullOrEmpty(displayVersion))
                                {
                                    Log.Write($"Found version: {displayVersion}");
                                    //The version should be immediately followed by the suffix
                                    var languageSuffix = displayName.Replace("CALRELIO Language Pack", string.Empty).Trim().Replace(displayVersion, string.Empty).Trim();
                                    Log.Write($"Suffix: {languageSuffix}");
                                    // Matching is by substring against current-release friendly
                                    // names, so the result is always a current name; "_old" is
                                    // added below when the installed version is older.
                                    var ret = AllLanguages.FirstOrDefault(l => l.Contains(languageSuffix));
                                    //We found the language, that we know of
                                    if (ret != null)
                                    {
                                        Log.Write($"Found match: {languageSuffix}");
                                        // For example, 4.13500.0.9 compares below 5.0001.1000.0
                                        // because 4 is less than 5, so the entry becomes "_old"; a
                                        // token that does not parse as a version makes
                                        // System.Version throw.
                                        if (new System.Version(displayVersion) < new System.Version(CurrentVersion))
                                        {
                                            ret += "_old";
                                        }
                                        installedPackages.Add(ret);
                                    }
                                    else
                                    {
                                        Log.Write($"No match found.");
                                    }
                                }
                                else
                                {
                                    Log.Write($"Version not found, skipping check.");
                                }
                            }
                        }
                    }
                }
            }

            // The same pack can be listed under both registry paths, so duplicates are removed.
            return installedPackages.Distinct().ToList();
        }

        private void flowLayoutPanel1_MouseEnter(object sender, System.EventArgs e)
        {
            // Gives the scrolling container focus when the mouse enters, so that mouse-wheel input
            // goes to it.
            flowLayoutPanel1.Focus();
        }

        private void FirstPanel_MouseEnter(object sender, System.EventArgs e)
        {
            flowLayoutPanel1.Focus();
        }
    }
}
