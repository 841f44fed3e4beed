/*
 * Runs the installer's destination step: it shows install-type radio buttons, an install folder
 * box and, off a domain, a user-manager list, then turns those choices into shared setup state.
 * ActivatePanel calls LocalizePanel on the first showing only, which seeds the controls from
 * Global.ProductConfig, Global_Setup and domain membership. Folder edits go through InstallPath
 * and btnChange_Click into Global_Setup.sPath and ProductConfig.InstallDir. FinishPanel validates
 * the drive, normalizes the path, records the install type, selects components and their backend
 * actions, checks disk space and sets the user-manager variables. It returns false to keep the
 * wizard on this panel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Permissions;
using SourceCode.Install.Common;
using SourceCode.Install;
using SourceCode.Install.Validation;
using SourceCode.Install.Logging;
using SourceCode.Install.IO;
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Windows;
using SourceCode.Install.Package;
using System.Runtime.InteropServices;

namespace SourceCode.SetupManager.UI.Panels
{
    public class DestinationPanel : ContentBasePanel
    {
        /// <summary>
        /// Set after the first ActivatePanel, so LocalizePanel does not run again when the panel is
        /// reshown. Without it, every visit would reset the user's choices from configuration.
        /// </summary>
        bool bHasShownOnce = false;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
    out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// rbCustom and rbSimple sit directly on the panel and form one radio group. rbFull and
        /// rbClient live in pnlSimple and form a second, independent group, so one button from each
        /// group can be checked at the same time.
        /// </summary>
        private System.Windows.Forms.RadioButton rbCustom;
        private System.Windows.Forms.RadioButton rbSimple;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Panel pnlSimple;
        private System.Windows.Forms.RadioButton rbFull;
        private System.Windows.Forms.RadioButton rbClient;
        private System.Windows.Forms.TextBox lblDir;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblDestination;
        /// <summary>
        /// rbALL and rbUSR share panel_Directory and are hidden by the designer. LocalizePanel
        /// still checks one of them from Global_Setup.sUsers.
        /// </summary>
        private System.Windows.Forms.RadioButton rbALL;
        protected SC_Button.SC_Button btnChange;
        private System.Windows.Forms.RadioButton rbUSR;
        private System.Windows.Forms.Panel pnlUser;
        private System.Windows.Forms.Label lblUsrMgr;
        private System.Windows.Forms.ComboBox cbMgr;
        private System.Windows.Forms.Panel panel_Directory;
        private System.Windows.Forms.Panel panel1;



        public DestinationPanel()
        {
            InitializeComponent();
        }

        public override void LocalizePanel()
        {
            Config.setMachineSpecificVariables();
            lblHeading.Text = Global.Language.GetVariable("DESTINATION_TYPE");
            lblType.Text = Global.Language.GetVariable("DESTINATION_HEADING");
            lblDestination.Text = Global.Language.GetVariable("DESTINATION_LOCATION_HEADING");
            lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO");
            rbALL.Text = Global.Language.GetVariable("DESTINATION_ALL");
            rbUSR.Text = Global.Language.GetVariable("DESTINATION_USR");
            btnChange.text = Global.Language.GetVariable("DESTINATION_CHANGE");
            
            // Expands placeholders in the configured default path and collapses doubled
            // backslashes, so "C:\\Apps\\Product" becomes "C:\Apps\Product". Assigning Text raises
            // lblDir_TextChanged, which clears [MACHINEKEY].
            lblDir.Text = Config.ReplaceVars(Global.ProductConfig.DefaultPath).Replace("\\\\", @"\");

            // "1" selects all users; any other value, including null, selects the current user
            // only.
            if (Global_Setup.sUsers == "1")
            {
                rbALL.Checked = true;
            }
            else
            {
                rbUSR.Checked = true;
            }

            // A preset custom install hides the whole simple/custom choice and moves the
            // destination heading into lblHeading.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.CUSTOM)
            {
                rbCustom.Checked = true;
                pnlSimple.Visible = false;
                rbSimple.Visible = false;
                rbCustom.Visible = false;                
                lblType.Text = string.Empty;
                lblHeading.Text = Global.Language.GetVariable("DESTINATION_HEADING");
            }
            else
            {
                rbSimple.Checked = true;
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FULL)
                {
                    rbFull.Checked = true;
                }
                else
                {
                    rbClient.Checked = true;
                }
            }

            // Off a domain the simple options are removed. Custom is forced, the user-manager row
            // takes rbSimple's position, and help points at the SQL user manager topic.
            if (!Network.IsInDomain())
            {
                if (!Global.ProductConfig.HideUserManager)
                {
                    // Moves the directory block up to sit below the user-manager row. The list
                    // starts on its first item, "SQL User Manager".
                    panel_Directory.Location = new Point(0, 95);
                    cbMgr.Text = cbMgr.Items[0].ToString();
                    lblUsrMgr.Text = Global.Language.GetVariable("DESTINATION_MGR");
                }
                else
                {
                    cbMgr.Visible = false;
                    lblUsrMgr.Visible = false;
                }
                rbCustom.Checked = true;
                rbCustom.Visible = false;
                rbSimple.Visible = false;
                pnlSimple.Visible = false;
                pnlUser.Visible = true;
                pnlUser.Top = rbSimple.Top;
                lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO2");
                lblHeading.Text = Global.Language.GetVariable("DESTINATION_MGR_TITLE");
                _helpIndex = Global.Language.GetVariable("SQLUM_INDEX");
                _helpTopic = Global.Language.GetVariable("SQLUM_HELP");
            }
            else
            {
                // In a domain no manager list is shown, and FinishPanel falls through to the
                // Active Directory user manager.
                cbMgr.Visible = false;
                _helpIndex = Global.Language.GetVariable("DESTINATION_INDEX");
                _helpTopic = Global.Language.GetVariable("DESTINATION_HELP");
            }

            // Only update the text if we will see this value...
            if (pnlSimple.Visible)
            {
                string simpleText = rbSimple.Text;
                string fullText = rbFull.Text;
                string missingDependency = Global.GetString("DESTINATION_MISSING_DEPENDENCY");
                // Any non-upgrade component with unmet dependencies disables Full, falls back to
                // Client inside the simple group and checks Custom overall. If that component is
                // an executable or client tool, Simple itself is disabled and the scan stops.
                // Suffixes are appended to texts captured before the loop, so several hits never
                // stack suffixes.
                foreach (KeyValuePair<Component, SC_Component> componentPair in ComponentManager.InstallPackageComponents)
                {
                    Component component = componentPair.Key;
                    SC_Component uiComponent = componentPair.Value;
                    if (!uiComponent.UpgradeOnlyComponent)
                    {
                        if (!component.DependenciesMet)
                        {
                            rbFull.Enabled = false;
                            rbFull.Text = $"{fullText} {missingDependency}";
                            rbCustom.Checked = true;
                            rbClient.Checked = true;
                            if (uiComponent.ComponentCategory == ComponentCategory.EXECUTABLE ||
                                uiComponent.ComponentCategory == ComponentCategory.CLIENT_TOOL)
                            {
                                rbSimple.Enabled = false;
                                rbSimple.Text = $"{simpleText} {missingDependency}";
                                // The simple branch is now unavailable, so Full's label is
                                // restored and both of its sub-options are cleared.
                                rbFull.Text = fullText;
                                rbFull.Checked = false;
                                rbClient.Checked = false;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the folder box loses focus. A non-empty path is stored without decoration in
        /// ProductConfig.InstallDir and with a trailing backslash in Global_Setup.sPath, and the
        /// box is rewritten to the latter, so "D:\Apps" becomes "D:\Apps\". An empty box leaves
        /// both values unchanged.
        /// </summary>
        private void InstallPath()
        {
            string installPath = lblDir.Text;

            if (!string.IsNullOrEmpty(installPath))
            {
                Global_Setup.sPath = installPath.ToString();
                Global.ProductConfig.InstallDir = installPath.ToString();
                if (!Global_Setup.sPath.EndsWith(@"\"))
                {
                    Global_Setup.sPath += @"\";
                }
                lblDir.Text = Global_Setup.sPath;
            }
        }

        /// <summary>
        /// Loads a folder-browser assembly from embedded resource bytes, creates the type at index
        /// 5 of its GetTypes array and invokes its FolderPath method with the window handle, a
        /// caption and the current folder. A non-empty result updates sPath and InstallDir as
        /// InstallPath does. In every case the box is then reset to sPath, so an empty result shows
        /// the previous path again.
        /// </summary>
        private void btnChange_Click(object sender, EventArgs e)
        {
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.UnmanagedMemoryStream stream = (UnmanagedMemoryStream)thisExe.GetManifestResourceStream("SourceCode.SetupManager.Resources.Browser.dll");
            byte[] buffer = new byte[(int)stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            Assembly assembly = Assembly.Load(buffer);
            Type type = assembly.GetTypes()[5];
            object classObject = Activator.CreateInstance(type);
            object returnObject = classObject.GetType().GetMethod("FolderPath").Invoke(classObject, new object[] { this.Handle, "Select install path", lblDir.Text });

            if (!string.IsNullOrEmpty(returnObject.ToString()))
            {
                Global_Setup.sPath = returnObject.ToString();
                Global.ProductConfig.InstallDir = returnObject.ToString();
                if (!Global_Setup.sPath.EndsWith(@"\"))
                {
                    Global_Setup.sPath += @"\";
                }

            }
            lblDir.Text = Global_Setup.sPath;
        }
    
        /// <summary>
        /// Acts only for the button that became checked, so the unchecking event of its partner
        /// cannot overwrite sUsers.
        /// </summary>
        private void rbALL_CheckedChanged(object sender, EventArgs e)
        {
            if (rbALL.Checked)
                Global_Setup.sUsers = "1";
        }

        private void rbUSR_CheckedChanged(object sender, EventArgs e)
        {
            if (rbUSR.Checked)
                Global_Setup.sUsers = "0";
        }

        /// <summary>
        /// ContinueIfAuto is called last, so auto mode advances only after the one-time
        /// localization and the forced custom choice are in place.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();
            if(!bHasShownOnce)
            {
                LocalizePanel();
                bHasShownOnce = true;
            }

            // If this is in auto run mode, check the custom radio button which will show the
            // install folder on the panel, otherwise it will only show if we didn't add any remote components
            if (Global.AutoUI)
                rbCustom.Checked = true;

            ContinueIfAuto("Destination Panel", false);
        }

        /// <summary>
        /// Returns false and stays on the panel when the drive is invalid, when a needed server
        /// port is busy in a simple full install, or when disk space is short. The path is
        /// normalized and the config paths are updated before the install type and component
        /// selection are set. Disk space is checked only after selection, and the user-manager
        /// variables only after that.
        /// </summary>
        public override bool FinishPanel()
        {
            // Saved so the text can be restored after the component pass. The drive-failure branch
            // replaces it with a hint and returns without restoring it.
            string infoText = lblInfo.Text;
            if (!ValidateDrive())
            {
                if (Network.IsInDomain())
                {
                    lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO2");
                }
                else
                {
                    lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO");
                }
                Global_Setup.MsgBox(InstallForm, Global.Language.GetVariable("DESTINATION_FOLDER"), Global.Language.GetVariable("DESTINATION_FOLDER_HEADING"), MessageBoxButtons.OK);
                return false;
            }
            
            // Adds a separator and then collapses any doubled ones, so both "C:\App" and "C:\App\"
            // become "C:\App\".
            Global_Setup.sPath = lblDir.Text + @"\";
            Global_Setup.sPath = Global_Setup.sPath.Replace(@"\\", @"\");
            string programFilesDir = Environment.GetEnvironmentVariable("ProgramFiles") + @"\".Replace(@"\\", @"\");

            string programFilesX86Dir = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + @"\".Replace(@"\\", @"\");

            string commonProgramFilesDir = Environment.GetEnvironmentVariable("CommonProgramFiles") + @"\".Replace(@"\\", @"\");

            string windowsDir = Environment.GetEnvironmentVariable("windir") + @"\";

            //Ensure that the install drive is not part of a default destination - avoids adding components to the default setup directory when they were not part of the actual install 
            if (Global_Setup.sPath.Equals(programFilesDir, StringComparison.OrdinalIgnoreCase) ||
                Global_Setup.sPath.Equals(programFilesX86Dir, StringComparison.OrdinalIgnoreCase) ||
                Global_Setup.sPath.Equals(commonProgramFilesDir, StringComparison.OrdinalIgnoreCase) ||
                Global_Setup.sPath.Equals(Path.GetPathRoot(Global_Setup.sPath), StringComparison.OrdinalIgnoreCase) ||
                Global_Setup.sPath.Equals(windowsDir, StringComparison.OrdinalIgnoreCase))
            {
                // A bare drive root, a Program Files folder or the Windows folder gets a fixed
                // subfolder appended, so "D:\" becomes "D:\" plus that folder and a trailing
                // backslash. The box is updated to match.
                Global_Setup.sPath += @"CALRELIO\";
                lblDir.Text = Global_Setup.sPath;
            }

            // Runs only in a 64-bit process. It passes the path through ProductConfig.InstallDir
            // and back, so sPath, InstallDir and the box all hold the value InstallDir returns.
            if (IntPtr.Size == 8)
            {
                Global.ProductConfig.InstallDir = Global_Setup.sPath;
                Global_Setup.sPath = Global.ProductConfig.InstallDir;
                lblDir.Text = Global.ProductConfig.InstallDir;
            }

            // The placeholders are derived from InstallDir. For "D:\App\", Path.Combine gives
            // "D:\App\Configuration".
            Global.ProductConfig.UpdateConfigPaths(Global_Setup.sPath);
            Config.SetVariable("[INSTALLDIR]", Global.ProductConfig.InstallDir);
            Config.SetVariable("[CONFIGURATIONFOLDER]", Path.Combine(Global.ProductConfig.InstallDir, "Configuration"));

            
            if (rbCustom.Checked)
            {
                Log.Write("Custom install selected");
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.CUSTOM;
                Config.SetVariable("[SIMPLEINSTALL]", "false");
            }
            else
            {
                Config.SetVariable("[SIMPLEINSTALL]", "true");
                //Only check the port when we need to install the server...
                if (rbClient.Checked)
                {
                    Log.Write("Simple Client install selected");
                    Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.SIMPLE_CLIENT;
                }
                else
                {
                    // The port check runs only when the server is selected and not already
                    // installed. Both port variables must parse as integers, or Convert.ToInt32
                    // throws. Both ports must be free on this machine.
                    if (Global.ProductConfig.GetComponent("SERVER").ComponentSelected && !Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
                    {
                        if (!PortHelper.IsPortFree(Environment.MachineName, Convert.ToInt32(Config.GetVariable("[HOSTSERVERPORT]"))) || !PortHelper.IsPortFree(Environment.MachineName, Convert.ToInt32(Config.GetVariable("[WORKFLOWSERVERPORT]"))))
                        {
                            Global_Setup.MsgBox(InstallForm, Global.Language.GetVariable("DESTINATION_PORT_MSG"), Global.Language.GetVariable("DESTINATION_PORT_HEADING"), MessageBoxButtons.OK);
                            return false;
                        }
                        Log.Write("Simple full install selected");
                    }
                    // Full is recorded even when the port check was skipped. Load-balancing and
                    // report settings are then reset for the simple full layout.
                    Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FULL;

                    SetSimpleFullVariables();
                }
            }
            

            // For each component: a custom install selects it when its SetupType has CUSTOM. Full
            // or full-on-premise needs FULL plus CUSTOM, and the client types need CLIENT plus
            // CUSTOM. Upgrade-only components are not selected on that path. Otherwise a REMOTE
            // component is deselected. A component without OneChildRequired is selected unless it
            // is upgrade-only. A OneChildRequired component is selected only when some component's
            // DependantType equals its ComponentType.
            foreach (SC_Component uiComponent in Global.ProductConfig.Components)
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.CUSTOM && AinB(SetupTypes.CUSTOM, uiComponent.SetupType)
                    ||
                    (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FULL ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FULL_ON_PREMISE) && AinB(SetupTypes.FULL, uiComponent.SetupType) && AinB(SetupTypes.CUSTOM, uiComponent.SetupType)
                    ||
                    (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.SIMPLE_CLIENT ||
                    Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.CLIENT_ONLY) && AinB(SetupTypes.CLIENT, uiComponent.SetupType) && AinB(SetupTypes.CUSTOM, uiComponent.SetupType))
                {
                    uiComponent.ComponentSelected = !uiComponent.UpgradeOnlyComponent;
                }
                else if (AinB(SetupTypes.REMOTE, uiComponent.SetupType))
                {
                    uiComponent.ComponentSelected = false;
                }
                else if (!uiComponent.OneChildRequired)
                {
                    uiComponent.ComponentSelected = !uiComponent.UpgradeOnlyComponent;
                }
                else
                {
                    bool parentComponent = false;
                    // Scans every component, including this one; the first match is enough.
                    foreach (SC_Component component in Global.ProductConfig.Components)
                    {
                        if (component.DependantType.Equals(uiComponent.ComponentType))
                        {
                            parentComponent = true;
                            break;
                        }
                    }

                    if (parentComponent)
                    {
                        uiComponent.ComponentSelected = true;
                    }
                    else
                    {
                        uiComponent.ComponentSelected = false;
                    }
                }

                var backendComponent = ComponentManager.GetComponentForUIComponent(uiComponent);
                // The backend action follows the UI selection: selected means INSTALL, otherwise
                // UNKNOWN.
                backendComponent.ComponentAction = uiComponent.ComponentSelected ? ComponentAction.INSTALL : ComponentAction.UNKNOWN;
            }

            // Client installs then drop every package component that is neither a client tool nor
            // an executable. This overrides any selection the loop above made.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.SIMPLE_CLIENT ||
                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.CLIENT_ONLY)
            {
                foreach (KeyValuePair<Component, SC_Component> componentPair in ComponentManager.InstallPackageComponents)
                {
                    if (componentPair.Value.ComponentCategory != ComponentCategory.CLIENT_TOOL && componentPair.Value.ComponentCategory != ComponentCategory.EXECUTABLE)
                    {
                        componentPair.Value.ComponentSelected = false;
                        componentPair.Key.ComponentAction = ComponentAction.UNKNOWN;
                    }
                }
            }

            lblInfo.Text = infoText;
            
            // ValidDiskSpace has already shown its own message, so this returns before any
            // user-manager variable is set.
            if (!ValidDiskSpace())
            {
                return false;
            }

            // These branches match the exact item texts of cbMgr. "SQL User Manager" takes the
            // middle branch. When pnlUser is hidden, as in a domain or when Simple is chosen, the
            // result is always Active Directory.
            if (pnlUser.Visible && cbMgr.Text == "None")
            {
                Global.UType = Network.UserManagerType.UMTYPE_NONE;
                Config.SetVariable("[INST_Label]", "CALRELIO");
                Global_Setup.MsgBox(InstallForm, Global.Language.GetVariable("DESTINATION_MGR_MESSAGE"), Global.Language.GetVariable("HOSTSERVER_SPN_WARN_TITLE"), MessageBoxButtons.OK);
                Log.Write("No user manager selected");
            }
            else if (pnlUser.Visible && cbMgr.Text != "Active Directory User Manager")
            {
                Global.UType = Network.UserManagerType.UMTYPE_SQLUM;
                Config.SetVariable("[INST_Label]", "K2SQL");
                Log.Write("SQL manager selected");
            }
            else
            {
                Global.UType = Network.UserManagerType.UMTYPE_ADUM;
                Config.SetVariable("[INST_Label]", "CALRELIO");
                Log.Write("User manager defaulted to UMTYPE_ADUM");
            }
            // Stores the enum name of the chosen manager type for later use through the
            // placeholder.
            Config.SetVariable("[USRMGRTYPE]", Global.UType.ToString());

            Log.Write("There is enough disk space");
            SetWorkgroupVariables();
            return true;
        }

        /// <summary>
        /// Runs last in FinishPanel and changes a variable only on a machine outside a domain.
        /// </summary>
        private void SetWorkgroupVariables()
        {
            if (!Network.IsInDomain())
            {
                Config.SetVariable("[SMARTACTIONSENABLED]", "true");
            }
        }

        /// <summary>
        /// Simple full installs turn load balancing off and empty every report server and report
        /// client setting.
        /// </summary>
        private void SetSimpleFullVariables()
        {
            Config.SetVariable("[ISNLB]", "false");
            //Report Server
            Config.SetVariable("[REPORTPORTSITE]", string.Empty);
            Config.SetVariable("[REPORTSITENAME]", string.Empty);
            Config.SetVariable("[REPORTSERVERVDIR]", string.Empty);
            Config.SetVariable("[REPORTPORTSITEURL]", string.Empty);
            Config.SetVariable("[REPORTSITEPATH]", string.Empty);
            //Report Client
            Config.SetVariable("[FULLREPORTSITEURL]", string.Empty);
            Config.SetVariable("[OOBREPORTSFQN]", string.Empty);
        }

        /// <summary>
        /// Returns true when every bit set in A is also set in B. For example, A = CUSTOM and B =
        /// CUSTOM | FULL gives (A &amp; B) == A, so true. A = REMOTE against the same B gives
        /// false. An A of zero is contained in any B.
        /// </summary>
        public bool AinB(SetupTypes A, SetupTypes B)
        {
            if (A.GetType() != B.GetType())
            {
                return false;
            }
            return (A & B) == A;
        }

        /// <summary>
        /// Always passes while a silent file is being generated. On a shortage, the message shows
        /// the required space and the extra space rounded up, so 2.1 extra displays as 3. The
        /// message box is owned by ParentForm.
        /// </summary>
        private bool ValidDiskSpace()
        {
            // do not perform this check for generation...
            if (Global.GeneratingSilentFile) return true;

            var diskSpace = Config.GetDiskSpace();
            if (diskSpace.IsAvailable)
            {
                Log.Write($"Space required:{diskSpace.Required}. Space available:{diskSpace.Available}");
                return true;
            }

            string noSpace = string.Format(Global.Language.GetVariable("CONFIG_NO_SPACE"), diskSpace.Required, Math.Ceiling(diskSpace.AdditionalSpaceRequired));
            Log.Write(noSpace);
            Global_Setup.MsgBox(ParentForm, noSpace, Global.Language.GetVariable("CONFIG_NO_SPACE_HEADING"), MessageBoxButtons.OK);
            return false;
        }

        /// <summary>
        /// Accepts only a rooted path on a fixed drive. The text after the root must contain none
        /// of : | &lt; &gt; / " * ?, and the whole text none of Path.GetInvalidPathChars. "C:\A\b"
        /// passes, while "C:\A:b" fails on the colon. "App" has an empty root, so DriveInfo throws
        /// and the catch returns false. Removable and network drives fail the DriveType test.
        /// </summary>
        private bool ValidateDrive()
        {
            try
            {
                string drive = Path.GetPathRoot(lblDir.Text);
                int position = lblDir.Text.IndexOf(drive) + drive.Length;
                int positionInvalid = lblDir.Text.Substring(position).IndexOfAny(new char[] { ':', '|', '<', '>', '/', '"', '*', '?' });
                if (lblDir.Text.IndexOfAny(Path.GetInvalidPathChars()) > -1 || positionInvalid > -1)
                {
                    return false;
                }

                DriveInfo driveInfo = new DriveInfo(drive);
                if (driveInfo.DriveType != DriveType.Fixed)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shared handler for rbCustom, rbSimple and rbClient; it runs for both unchecking and
        /// checking. The Full/Client options are enabled only under Simple. Leaving Simple off a
        /// domain shows the user-manager row. In a domain it re-enables Next unless the program is
        /// in test mode.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            pnlSimple.Enabled = rbSimple.Checked;
            if (rbSimple.Checked)
            {
                pnlUser.Visible = false;
                lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO");
            }
            else
            {
                if(!Network.IsInDomain())
                {
                    pnlUser.Visible = true;
                    lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO2");
                }
                else
                {
                    lblInfo.Text = Global.Language.GetVariable("DESTINATION_INFO1");
                    if (!Program.InTestMode)
                    {
                        InstallForm.btnNext.enabled = true;
                    }
                }
            }
        }

        private void pnlSimple_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Every change to the folder text clears [MACHINEKEY], including assignments made by this
        /// class.
        /// </summary>
        private void lblDir_TextChanged(object sender, EventArgs e)
        {
            Config.SetVariable("[MACHINEKEY]", string.Empty);
        }

        private void DestinationPanel_Load(object sender, EventArgs e)
        {

        }

        private void lblDir_Leave_1(object sender, EventArgs e)
        {
            InstallPath();
        }

        /// <summary>
        /// Keeps the combo box's surrounding border in step with its enabled state.
        /// </summary>
        private void cbMgr_EnabledChanged(object sender, EventArgs e)
        {
            if (cbMgr.Enabled)
            {
                panel1.BorderStyle = BorderStyle.FixedSingle;
            }
            else if (!cbMgr.Enabled)
            {
                panel1.BorderStyle = BorderStyle.None;
                
            }
        }
        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer container only when disposing is true, then lets the base panel
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //NOTE: The following procedure is required by the Component Designer
        //It can be modified using the Component Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DestinationPanel));
            this.rbCustom = new System.Windows.Forms.RadioButton();
            this.rbSimple = new System.Windows.Forms.RadioButton();
            this.lblType = new System.Windows.Forms.Label();
            this.pnlSimple = new System.Windows.Forms.Panel();
            this.rbFull = new System.Windows.Forms.RadioButton();
            this.rbClient = new System.Windows.Forms.RadioButton();
            this.lblDir = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblDestination = new System.Windows.Forms.Label();
            this.rbALL = new System.Windows.Forms.RadioButton();
            this.btnChange = new SC_Button.SC_Button();
            this.rbUSR = new System.Windows.Forms.RadioButton();
            this.pnlUser = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbMgr = new System.Windows.Forms.ComboBox();
            this.lblUsrMgr = new System.Windows.Forms.Label();
            this.panel_Directory = new System.Windows.Forms.Panel();
            this.pnlSimple.SuspendLayout();
            this.pnlUser.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel_Directory.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(21, 21);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(22, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.MinimumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.Size = new System.Drawing.Size(510, 51);
            // 
            // rbCustom
            // 
            this.rbCustom.AutoSize = true;
            this.rbCustom.BackColor = System.Drawing.Color.Transparent;
            this.rbCustom.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbCustom.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbCustom.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbCustom.Location = new System.Drawing.Point(25, 117);
            this.rbCustom.Name = "rbCustom";
            this.rbCustom.Size = new System.Drawing.Size(147, 18);
            this.rbCustom.TabIndex = 3;
            this.rbCustom.Text = "Custom Installation";
            this.rbCustom.UseVisualStyleBackColor = false;
            this.rbCustom.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbSimple
            // 
            this.rbSimple.AutoSize = true;
            this.rbSimple.BackColor = System.Drawing.Color.Transparent;
            this.rbSimple.Checked = true;
            this.rbSimple.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbSimple.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbSimple.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbSimple.Location = new System.Drawing.Point(25, 53);
            this.rbSimple.Name = "rbSimple";
            this.rbSimple.Size = new System.Drawing.Size(140, 18);
            this.rbSimple.TabIndex = 1;
            this.rbSimple.TabStop = true;
            this.rbSimple.Text = "Simple Installation";
            this.rbSimple.UseVisualStyleBackColor = false;
            this.rbSimple.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.BackColor = System.Drawing.Color.Transparent;
            this.lblType.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblType.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(113)))));
            this.lblType.Location = new System.Drawing.Point(21, 1);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(146, 18);
            this.lblType.TabIndex = 24;
            this.lblType.Text = "Installation Type";
            // 
            // pnlSimple
            // 
            this.pnlSimple.BackColor = System.Drawing.Color.Transparent;
            this.pnlSimple.Controls.Add(this.rbFull);
            this.pnlSimple.Controls.Add(this.rbClient);
            this.pnlSimple.ForeColor = System.Drawing.Color.Transparent;
            this.pnlSimple.Location = new System.Drawing.Point(16, 75);
            this.pnlSimple.Margin = new System.Windows.Forms.Padding(0);
            this.pnlSimple.Name = "pnlSimple";
            this.pnlSimple.Size = new System.Drawing.Size(428, 39);
            this.pnlSimple.TabIndex = 2;
            this.pnlSimple.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlSimple_Paint);
            // 
            // rbFull
            // 
            this.rbFull.AutoSize = true;
            this.rbFull.BackColor = System.Drawing.Color.Transparent;
            this.rbFull.Checked = true;
            this.rbFull.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbFull.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbFull.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbFull.Location = new System.Drawing.Point(25, 0);
            this.rbFull.Name = "rbFull";
            this.rbFull.Size = new System.Drawing.Size(120, 18);
            this.rbFull.TabIndex = 25;
            this.rbFull.TabStop = true;
            this.rbFull.Text = "Full Installation";
            this.rbFull.UseVisualStyleBackColor = false;
            // 
            // rbClient
            // 
            this.rbClient.AutoSize = true;
            this.rbClient.BackColor = System.Drawing.Color.Transparent;
            this.rbClient.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbClient.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbClient.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbClient.Location = new System.Drawing.Point(25, 21);
            this.rbClient.Name = "rbClient";
            this.rbClient.Size = new System.Drawing.Size(128, 18);
            this.rbClient.TabIndex = 24;
            this.rbClient.Text = "Client Tools Only";
            this.rbClient.UseVisualStyleBackColor = false;
            this.rbClient.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblDir
            // 
            this.lblDir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblDir.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDir.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblDir.Location = new System.Drawing.Point(158, 37);
            this.lblDir.MaximumSize = new System.Drawing.Size(273, 22);
            this.lblDir.Name = "lblDir";
            this.lblDir.Size = new System.Drawing.Size(271, 22);
            this.lblDir.TabIndex = 6;
            this.lblDir.TextChanged += new System.EventHandler(this.lblDir_TextChanged);
            this.lblDir.Leave += new System.EventHandler(this.lblDir_Leave_1);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Maroon;
            this.label1.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.label1.Location = new System.Drawing.Point(154, 37);
            this.label1.MaximumSize = new System.Drawing.Size(3, 22);
            this.label1.MinimumSize = new System.Drawing.Size(3, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(3, 22);
            this.label1.TabIndex = 30;
            // 
            // lblDestination
            // 
            this.lblDestination.AutoSize = true;
            this.lblDestination.BackColor = System.Drawing.Color.Transparent;
            this.lblDestination.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDestination.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblDestination.Location = new System.Drawing.Point(23, 41);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(106, 14);
            this.lblDestination.TabIndex = 29;
            this.lblDestination.Text = "Install Directory";
            // 
            // rbALL
            // 
            this.rbALL.AutoSize = true;
            this.rbALL.BackColor = System.Drawing.Color.Transparent;
            this.rbALL.Checked = true;
            this.rbALL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbALL.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbALL.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbALL.Location = new System.Drawing.Point(146, 59);
            this.rbALL.Name = "rbALL";
            this.rbALL.Size = new System.Drawing.Size(141, 18);
            this.rbALL.TabIndex = 8;
            this.rbALL.TabStop = true;
            this.rbALL.Text = "Install for all users";
            this.rbALL.UseVisualStyleBackColor = false;
            this.rbALL.Visible = false;
            // 
            // btnChange
            // 
            this.btnChange.BackColor = System.Drawing.Color.White;
            this.btnChange.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnChange.ButtonBorderMask = null;
            this.btnChange.ButtonDownBottomColour = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.btnChange.ButtonDownTopColour = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.btnChange.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnChange.ButtonFocusImage")));
            this.btnChange.ButtonImage = null;
            this.btnChange.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChange.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.btnChange.ButtonPressedTopColour = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.btnChange.ButtonUpBottomColour = System.Drawing.Color.White;
            this.btnChange.ButtonUpTopColour = System.Drawing.Color.White;
            this.btnChange.cursor = System.Windows.Forms.Cursors.Hand;
            this.btnChange.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnChange.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnChange.disabledFontForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(147)))), ((int)(((byte)(155)))), ((int)(((byte)(159)))));
            this.btnChange.enabled = true;
            this.btnChange.enabledFontForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.btnChange.Font = new System.Drawing.Font("Verdana", 9F);
            this.btnChange.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.btnChange.HasBorder = true;
            this.btnChange.imagePadding = new System.Windows.Forms.Padding(0);
            this.btnChange.Location = new System.Drawing.Point(434, 37);
            this.btnChange.Margin = new System.Windows.Forms.Padding(0);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(77, 22);
            this.btnChange.TabIndex = 7;
            this.btnChange.text = "";
            this.btnChange.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.btnChange_Click);
            // 
            // rbUSR
            // 
            this.rbUSR.AutoSize = true;
            this.rbUSR.BackColor = System.Drawing.Color.Transparent;
            this.rbUSR.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbUSR.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbUSR.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbUSR.Location = new System.Drawing.Point(321, 59);
            this.rbUSR.Name = "rbUSR";
            this.rbUSR.Size = new System.Drawing.Size(195, 18);
            this.rbUSR.TabIndex = 9;
            this.rbUSR.Text = "Install for current user only";
            this.rbUSR.UseVisualStyleBackColor = false;
            this.rbUSR.Visible = false;
            // 
            // pnlUser
            // 
            this.pnlUser.BackColor = System.Drawing.Color.Transparent;
            this.pnlUser.Controls.Add(this.panel1);
            this.pnlUser.Controls.Add(this.lblUsrMgr);
            this.pnlUser.Location = new System.Drawing.Point(0, 67);
            this.pnlUser.Name = "pnlUser";
            this.pnlUser.Size = new System.Drawing.Size(551, 43);
            this.pnlUser.TabIndex = 4;
            this.pnlUser.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.cbMgr);
            this.panel1.Location = new System.Drawing.Point(157, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(272, 22);
            this.panel1.TabIndex = 32;
            // 
            // cbMgr
            // 
            this.cbMgr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbMgr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMgr.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbMgr.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbMgr.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.cbMgr.FormattingEnabled = true;
            this.cbMgr.Items.AddRange(new object[] {
            "SQL User Manager",
            "Active Directory User Manager",
            "None"});
            this.cbMgr.Location = new System.Drawing.Point(0, 0);
            this.cbMgr.Name = "cbMgr";
            this.cbMgr.Size = new System.Drawing.Size(270, 22);
            this.cbMgr.TabIndex = 5;
            this.cbMgr.EnabledChanged += new System.EventHandler(this.cbMgr_EnabledChanged);
            // 
            // lblUsrMgr
            // 
            this.lblUsrMgr.AutoSize = true;
            this.lblUsrMgr.BackColor = System.Drawing.Color.Transparent;
            this.lblUsrMgr.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsrMgr.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblUsrMgr.Location = new System.Drawing.Point(23, 8);
            this.lblUsrMgr.Name = "lblUsrMgr";
            this.lblUsrMgr.Size = new System.Drawing.Size(106, 14);
            this.lblUsrMgr.TabIndex = 32;
            this.lblUsrMgr.Text = "Install Directory";
            // 
            // panel_Directory
            // 
            this.panel_Directory.Controls.Add(this.lblDir);
            this.panel_Directory.Controls.Add(this.label1);
            this.panel_Directory.Controls.Add(this.lblDestination);
            this.panel_Directory.Controls.Add(this.rbALL);
            this.panel_Directory.Controls.Add(this.btnChange);
            this.panel_Directory.Controls.Add(this.rbUSR);
            this.panel_Directory.Controls.Add(this.lblType);
            this.panel_Directory.Location = new System.Drawing.Point(0, 147);
            this.panel_Directory.Name = "panel_Directory";
            this.panel_Directory.Size = new System.Drawing.Size(550, 106);
            this.panel_Directory.TabIndex = 31;
            // 
            // DestinationPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.panel_Directory);
            this.Controls.Add(this.pnlUser);
            this.Controls.Add(this.pnlSimple);
            this.Controls.Add(this.rbSimple);
            this.Controls.Add(this.rbCustom);
            this.Name = "DestinationPanel";
            this.Load += new System.EventHandler(this.DestinationPanel_Load);
            this.Controls.SetChildIndex(this.rbCustom, 0);
            this.Controls.SetChildIndex(this.rbSimple, 0);
            this.Controls.SetChildIndex(this.pnlSimple, 0);
            this.Controls.SetChildIndex(this.pnlUser, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.panel_Directory, 0);
            this.pnlSimple.ResumeLayout(false);
            this.pnlSimple.PerformLayout();
            this.pnlUser.ResumeLayout(false);
            this.pnlUser.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel_Directory.ResumeLayout(false);
            this.panel_Directory.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
