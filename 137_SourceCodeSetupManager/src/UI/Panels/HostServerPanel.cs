/*
 * A setup wizard panel that collects the host server name, the host server and workflow server
 * ports, the discovery service port, and the SPN and start-service choices. The form's Load
 * handler calls LocalizePanel, which fills the boxes from Config variables and records any ports
 * already in use in the three port fields. ActivatePanel decides which controls are shown and
 * enabled from the selected components, farm flags, domain membership and licence. FinishPanel
 * validates the input with ValidatePorts and then PortsOpen, settles the SPN choice, and writes
 * the results into Config variables and Global flags. SetK2HostConnectionVariable runs last and
 * builds connection strings for client-only installs.
 */
#region Namespaces

using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using SourceCode.Configuration.Checklist.Tasks;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.UI.Controls;

#endregion

namespace SourceCode.SetupManager.UI.Panels
{
    public partial class HostServerPanel : ContentBasePanel
    {
        #region Var's
        /// <summary>
        /// Discovery port the box held when LocalizePanel ran, before it was reloaded from
        /// [LBDISCOVERYPORT]. PortsOpen skips the free-port test while the entered discovery port
        /// still equals this value.
        /// </summary>
        int _dsPort;
        /// <summary>
        /// Host server port already owned by this install; 0 means none is recorded. LocalizePanel
        /// sets it only when SERVER is installed and it is still 0, and FinishPanel sets it after
        /// saving. PortsOpen skips the free-port test when the entry equals it.
        /// </summary>
        private int _hssPort;
        private int _wfPort;

        #endregion

        #region Construct

        public HostServerPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returning false keeps the wizard on this panel. [STARTHOSTSERVER], [SERVICE_NAME] and
        /// Global.sHostServer are set before any validation, so they keep their new values even
        /// when a later check returns false.
        /// </summary>
        public override bool FinishPanel()
        {
            Config.SetVariable("[STARTHOSTSERVER]", cbService.Checked);
            Global.bServiceUserChanged = Config.GetBoolVariable("[STARTHOSTSERVER]");
            // An existing service name is kept; the default applies only when the variable is
            // empty.
            Config.SetVariableIfEmpty("[SERVICE_NAME]", "K2 belbera Server");
            if (cbSPN.Visible)
                Global.bSPNShown = true;

            // For NLB the host is the local machine's DNS name, and the typed server name is
            // ignored.
            if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                Global.sHostServer = Dns.GetHostName();
            else
                Global.sHostServer = txtSqlServer.Text;

            // Format, duplicate and upper-range checks run before any port variable is written.
            if (!ValidatePorts())
                return false;

            // Port availability is tested only when SERVER is being newly installed, or when an
            // installed SERVER is being reconfigured. Client-only runs skip it.
            if ((Global.ProductConfig.GetComponent("SERVER").ComponentSelected && !Global.ProductConfig.GetComponent("SERVER").ComponentInstalled) ||
                (Global.bReconfigure && Global.ProductConfig.GetComponent("SERVER").ComponentInstalled))
            {
                if (!PortsOpen())
                    return false;
            }


            // This can still happen, because the Load handler fills an empty box with the machine
            // name but the user may clear it.
            if (Global.sHostServer == string.Empty)
            {
                Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_ERROR"), MsgBoxType.Failure);
                return false;
            }
            // Global.bSetSPN ends up true on one path only: the box is checked, the dialog is
            // Advanced or the box is visible, the box is enabled, the user is in the Domain Admins
            // role (SDDL alias "DA"), and the user answers Yes to the warning. Every other path
            // sets it false.
            if (cbSPN.Checked)
            {

                if (DialogLevel == UILEVEL.Advanced || cbSPN.Visible)
                {

                    if (cbSPN.Enabled == true)
                    {
                        if (!Global.CurrentWindowsPrincipal.IsInRole((new SecurityIdentifier("DA"))))
                        {
                            // A non-admin is told why, the box is unchecked and the panel stays
                            // open. Pressing Next again then passes with no SPN.
                            Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("SPN_NOT_DOMAINUSER"), MessageBoxButtons.OK);
                            cbSPN.Checked = false;
                            Global.bSetSPN = false;
                            return false;
                        }

                        // Answering No does not block the panel; it only drops the SPN step and
                        // lets the panel finish.
                        if (DialogResult.No == Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_SPN_WARN_TITLE"), Global.GetString("HOSTSERVER_SPN_WARN"), MessageBoxButtons.YesNo))
                        {
                            cbSPN.Checked = false;
                            Global.bSetSPN = false;
                        }
                        else
                            Global.bSetSPN = true;
                    }
                    else
                        Global.bSetSPN = false;
                }
                else
                    Global.bSetSPN = false;
            }
            else
                Global.bSetSPN = false;


            SourceCodeLog.LogMsg("HOSTSERVER", "Host Server set to " + Global.sHostServer);
            Config.SetVariable("[HOSTSERVERNAME]", Global.sHostServer);
            // When a saved host port exists and differs from the new entry, the old one goes to
            // [PREV_HOSTPORT]. A first-time value has nothing to back up.
            string currentHostPort = Config.GetVariable("[HOSTSERVERPORT]");
            if (!(string.IsNullOrEmpty(currentHostPort)))
            {
                if (currentHostPort != txtHSP.Text)
                {
                    // If the host port has changed, backup the previous value.
                    Config.SetVariable("[PREV_HOSTPORT]", currentHostPort);
                }
            }
            Config.SetVariable("[HOSTSERVERPORT]", txtHSP.Text);
            Config.SetVariable("[WORKFLOWSERVERPORT]", txtWSP.Text);
            // int.Parse cannot fail here, since ValidatePorts has already parsed both boxes with
            // TryParse. Storing the values means a later visit to this panel will not flag these
            // ports as busy.
            _hssPort = int.Parse(txtHSP.Text);
            _wfPort = int.Parse(txtWSP.Text);
            Config.SetVariable("[LBDISCOVERYPORT]", txtDiscoveryPort.Text);
            // Must follow the writes of the host name and the host and workflow port variables,
            // because the connection string templates refer to those variables.
            SetK2HostConnectionVariable();
            // Sets a default of 24 only when no value is present.
            Config.SetVariableIfEmpty("[OAUTHEXPIRECHECKHOURS]","24");

            return true;
        }

        /// <summary>
        /// Searches the global catalog of the current user's directory for a container named
        /// Computers. It returns true only when at least one match is found. A null entry, a null
        /// result or any exception gives false, and an exception is also traced with the catalog
        /// path.
        /// </summary>
        bool CheckHasActiveDirectoryCompuretsReadPermission()
        {
            SearchResultCollection computers = null;
            var gcPath = AdTools.GetGcPathForCurrentUser();
            try
            {
                using (var entry = AdTools.GetActiveDirectoryEntryForLDAP(gcPath))
                using (var searcher = new System.DirectoryServices.DirectorySearcher())
                {
                    if (entry == null)
                        return false;
                    searcher.SearchRoot = entry;
                    searcher.Filter = "(&(objectCategory=Container)(Name=Computers))";
                    computers = searcher.FindAll();
                }
            }
            catch (Exception e)
            {
                SourceCode.Install.Common.Classes.SC_Trace.WriteError("Could not query '{0}'. Error: {1}", gcPath, e.Message);
                return false;
            }
            if (computers == null)
                return false;
            return computers.Count > 0;
        }

        /// <summary>
        /// Calling HidePanel does not return early. The control setup below still runs for skipped,
        /// remove and repair installs.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();
            if (Global.SkipPanels || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Remove || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair)
            {
                HidePanel("HOSTSERVER", -1);
            }
            // When the server is installed locally, the remote host name box is replaced by the
            // discovery port box, which sits at the same spot. Extra farm nodes get no SPN option.
            if (Global.ProductConfig.GetComponent("SERVER").ComponentSelected)	//If we install the server component we can not have the option
            {
                //to select a seperate Host Server, so change the controls accordingly
                GrpHostserver(false);
                GrpPorts(true);
                if (Global.bServerFarm && !Global.bFirstNode)
                {
                    cbSPN.Checked = false;
                    cbSPN.Visible = false;
                }
            }
            else          //Show the textbox to enter the Host Server for sending commands
            {
                cbSPN.Checked = false;
                cbSPN.Visible = false;
                // For a client install the user types the host server name. The port boxes appear
                // only if some designer or tool component is selected.
                GrpHostserver(true);
                //###### Look for ANY designer or Helper selected ###
                //###### And then see if any are selected ###
                if (Global.ProductConfig.GetComponent("VISIO").ComponentSelected
                    || Global.ProductConfig.GetComponent("STUDIO").ComponentSelected
                    || Global.ProductConfig.GetComponent("MELNELIN").ComponentSelected
                    || Global.ProductConfig.GetComponent("VS2005").ComponentSelected
                    || Global.ProductConfig.GetComponent("VS2008").ComponentSelected
                    || Global.ProductConfig.GetComponent("VS2010").ComponentSelected
                    || Global.ProductConfig.GetComponent("VS2012").ComponentSelected)
                {
                    GrpPorts(true);
                }
                else
                    GrpPorts(false);
            }

            //Decide when do we allow the user to start/stop the host service
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                // The service checkbox appears, and [HOSTSERVICENAME] is recorded, when a product
                // service lists SERVER among its component types and SERVER is selected.
                // LocalizePanel repeats this same loop.
                foreach (SC_Services service in Global.ProductConfig.ProductServices)
                {
                    string[] types = service.ComponentType;
                    foreach (string type in types)
                    {
                        if ((type.Equals(comp.ComponentType)) && (comp.ComponentType == "SERVER") && (comp.ComponentSelected))
                        {
                            cbService.Visible = true;
                            Config.SetVariable("[HOSTSERVICENAME]", Config.ReplaceVars(service.ServiceName));
                        }
                    }
                }
            }
            cbService.Text = Global.GetString("THANKS_SERVICE");
            // The checkbox defaults to checked on the first visit and later shows the saved
            // choice.
            if (Config.VariableEmpty("[STARTHOSTSERVER]"))
                cbService.Checked = true;
            else
                cbService.Checked = Config.GetBoolVariable("[STARTHOSTSERVER]");
            // Outside a domain the SPN option is removed. The service checkbox is shown only for a
            // LocalOnly user manager, which overrides the visibility set above.
            if (!Network.IsInDomain())
            {
                cbSPN.Visible = false;
                cbSPN.Checked = false;
                cbService.Visible = Global.UType == Network.UserManagerType.LocalOnly;

            }
            // Developer licences with "0" users, and evaluation or subscription licences, never
            // register or start the service. The checkbox is hidden and unchecked, and
            // Global.bRegisterService is false.
            if ((Config.GetVariable("[LICENSETYPE]") == "DEVELOPER" && Config.GetVariable("[USERS]") == "0") ||
                (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Evaluation)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Subscription))))
            {
                cbService.Checked = false;
                cbService.Visible = false;
                Global.bRegisterService = false;
            }
            else
                Global.bRegisterService = true;
            // A saved port wins; otherwise the default is 49600 when configuring a farm and 49599
            // otherwise. The discovery box is enabled only in the farm case, and ValidatePorts
            // rejects an enabled discovery port of 49599. The farm default therefore avoids that
            // clash.
            if (!Config.VariableEmpty("[LBDISCOVERYPORT]"))
                txtDiscoveryPort.Text = Config.GetVariable("[LBDISCOVERYPORT]");
            else
                if (Global.bServerFarm && Global.bConfigureFarm)
                    txtDiscoveryPort.Text = "49600";
                else
                    txtDiscoveryPort.Text = "49599";


            ContinueIfAuto("Server Panel");
        }

        /// <summary>
        /// Runs from the Load handler. Each font is rebuilt with the FONTTYPE family but keeps its
        /// own size and style.
        /// </summary>
        protected override void LocalizePanel()
        {
            string fontName = Global.GetString("FONTTYPE");
            lblInfo.Font = new Font(fontName, lblInfo.Font.Size, lblInfo.Font.Style);
            lblHeading.Font = new Font(fontName, lblHeading.Font.Size, lblHeading.Font.Style);
            lblHeading.Text = Global.GetString("HOSTSERVER_HEADING");
            lblInfo.Text = Global.GetString("HOSTSERVER_INFO");
            txtSqlServer.Width = txtHSP.Width;
            lblHostServerPort.Font = new Font(fontName, lblHostServerPort.Font.Size, lblHostServerPort.Font.Style);
            lblWorkFlowServerPort.Font = new Font(fontName, lblWorkFlowServerPort.Font.Size, lblWorkFlowServerPort.Font.Style);

            txtHSP.Font = new Font(fontName, txtHSP.Font.Size, txtHSP.Font.Style);
            txtWSP.Font = new Font(fontName, txtWSP.Font.Size, txtWSP.Font.Style);
            lblServerName.Font = new Font(fontName, lblServerName.Font.Size, lblServerName.Font.Style);

            lblHostServerPort.Text = Global.GetString("HOSTSERVER_HSP");
            lblWorkFlowServerPort.Text = Global.GetString("HOSTSERVER_WSP");
            cbSPN.Text = Global.GetString("HOSTSERVER_SPN_CHECKBOX");
            // A farm being configured shows [HOSTSERVERNAME]; every other case shows
            // [LBHOSTSERVERNAME].
            if (Global.bServerFarm && Global.bConfigureFarm)
                txtSqlServer.Text = Config.GetVariable("[HOSTSERVERNAME]");
            else
                txtSqlServer.Text = Config.GetVariable("[LBHOSTSERVERNAME]");
            txtHSP.Text = Config.GetVariable("[HOSTSERVERPORT]");
            txtWSP.Text = Config.GetVariable("[WORKFLOWSERVERPORT]");
            // When SERVER is already installed, the saved ports count as owned. For example, a
            // saved [HOSTSERVERPORT] of 5555 sets _hssPort to 5555, so PortsOpen does not flag the
            // port the installed server itself holds.
            if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
            {
                if ((_wfPort == 0) && (!string.IsNullOrEmpty(txtWSP.Text)))
                    _wfPort = Convert.ToInt32(txtWSP.Text);
                if ((_hssPort == 0) && (!string.IsNullOrEmpty(txtHSP.Text)))
                    _hssPort = Convert.ToInt32(txtHSP.Text);
            }
            // The current box value is captured before the next line replaces it with
            // [LBDISCOVERYPORT].
            if (!(string.IsNullOrEmpty(txtDiscoveryPort.Text)))
                _dsPort = Convert.ToInt32(txtDiscoveryPort.Text);

            txtDiscoveryPort.Text = Config.GetVariable("[LBDISCOVERYPORT]");
            lblServerName.Text = Global.GetString("HOSTSERVER_LBL");
            lblDisc.Text = Global.GetString("HOSTSERVER_DSP");
            _helpIndex = Global.GetString("HOSTSERVER_INDEX");
            _helpTopic = Global.GetString("HOSTSERVER_HELP");

            string notDomainUser = Global.GetString("WELCOME_NOT_ADMIN_HEADING");
            cbSPN.Msg = Global.GetString("SPN_NOT_DOMAINUSER");
            cbSPN.ParentForm = this;
            // The SPN option is allowed for Enterprise and Partner licences or the named licensed
            // product. The checkbox always starts unchecked, whichever branch runs.
            if ((Global.liccenseType.Equals(Global.LICENSETYPE.Enterprise)) || Config.GetVariable("[LICENSEDPRODUCT]").Equals("K2BELBERA") || (Global.liccenseType.Equals(Global.LICENSETYPE.Partner)))
            {
                cbSPN.enabled = true;
            }
            else
            {
                cbSPN.enabled = false;
                cbSPN.Checked = false;
            }
            cbSPN.Checked = false;
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                foreach (SC_Services service in Global.ProductConfig.ProductServices)
                {
                    string[] types = service.ComponentType;
                    foreach (string type in types)
                    {
                        if ((type.Equals(comp.ComponentType)) && (comp.ComponentType == "SERVER") && (comp.ComponentSelected))
                        {
                            cbService.Visible = true;
                            Config.SetVariable("[HOSTSERVICENAME]", Config.ReplaceVars(service.ServiceName));
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods

        private void cbSPN_CheckedChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Wired in the designer to the server name box only. Any edit resets the text to black in
        /// the regular style of the same family and size.
        /// </summary>
        private void ctrl_TextChanged(object sender, EventArgs e)
        {
            Control curControl = (Control)sender;

            curControl.ForeColor = Color.Black;
            curControl.Font = new Font(curControl.Font.FontFamily, curControl.Font.Size);
        }


        /// <summary>
        /// Enables or disables the discovery box together with its label and its red marker bar.
        /// ValidatePorts and PortsOpen test the discovery port only while the box is enabled.
        /// </summary>
        private void GrpDiscoveryPorts(bool bEnabled)
        {
            txtDiscoveryPort.Enabled = bEnabled;
            lblDisc.Enabled = bEnabled;
            lblDP.Enabled = bEnabled;
        }

        /// <summary>
        /// The server name box and the discovery box share one position, so exactly one of them is
        /// shown. The discovery port becomes editable only when a farm is being configured.
        /// </summary>
        private void GrpHostserver(bool isClientOnly)
        {
            lblServerName.Visible = isClientOnly;
            txtSqlServer.Visible = isClientOnly;
            txtDiscoveryPort.Visible = !isClientOnly;
            lblDisc.Visible = !isClientOnly;
            lblDP.Visible = true;
            txtSqlServer.Size = new Size(329, 22);
            if (Global.bServerFarm && Global.bConfigureFarm)
				GrpDiscoveryPorts(true);
			else
			{
				GrpDiscoveryPorts(false);
			}
        }

        /// <summary>
        /// Shows or hides the host and workflow port boxes, their labels and their thin red marker
        /// bars as one group.
        /// </summary>
        private void GrpPorts(bool bPorts)
        {
            lblHostServerPort.Visible = bPorts;
            lblWorkFlowServerPort.Visible = bPorts;
            txtHSP.Visible = bPorts;
            txtWSP.Visible = bPorts;
            lbHP.Visible = bPorts;
            lblWP.Visible = bPorts;
        }

        /// <summary>
        /// LocalizePanel must run first, so the name box is filled from Config before the
        /// machine-name default is applied.
        /// </summary>
        private void HostServerPanel_Load(object sender, EventArgs e)
        {
            LocalizePanel();
            if (!Global.AutoUI)
                BringToFront();
            Focus();
            txtSqlServer.Width = 329;
            if (string.IsNullOrEmpty(txtSqlServer.Text))
                txtSqlServer.Text = Dns.GetHostName();
            // Only an Advanced dialog without the SetSPN tool disables the SPN option, leaving it
            // visible but unchecked. All other cases enable it.
            if ((!File.Exists(SystemTools.GetSetSPNPath())) && (DialogLevel == UILEVEL.Advanced))
            {
                cbSPN.enabled = false;
                cbSPN.Checked = false;
                cbSPN.Visible = true;
            }
            else
                cbSPN.enabled = true;
        }


		/// <summary>
		/// Each port is checked only if it differs from the port already recorded for it and
		/// IsPortFree reports it busy on this machine. The range message is chosen only after that
		/// test fails. A busy host or workflow port in a hidden box does not block the panel. The
		/// discovery port is tested only while its box is enabled.
		/// </summary>
		private bool PortsOpen()
		{
			if ((!Convert.ToInt32(txtHSP.Text).Equals(_hssPort)) && (!Network.IsPortFree(Environment.MachineName, Convert.ToInt32(txtHSP.Text))))
			{
				if (txtHSP.Visible == true)
				{
					if (Convert.ToInt32(txtHSP.Text) > 65535 ||
						Convert.ToInt32(txtHSP.Text) < 1
						)
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtHSP.Text));
						Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtHSP.Text));
					}
					else
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtHSP.Text));
						Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtHSP.Text));
					}
					return false;
				}
			}
			if ((!Convert.ToInt32(txtWSP.Text).Equals(_wfPort)) && (!Network.IsPortFree(Environment.MachineName, Convert.ToInt32(txtWSP.Text))))
			{
				if (txtWSP.Visible == true)
				{
					if (Convert.ToInt32(txtWSP.Text) > 65535 ||
						Convert.ToInt32(txtWSP.Text) < 1)
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtWSP.Text));
						Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtWSP.Text));
					}
					else
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtWSP.Text));
						Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtWSP.Text));
					}
					return false;
				}
			}
			if (txtDiscoveryPort.Enabled)
				if ((!Convert.ToInt32(txtDiscoveryPort.Text).Equals(_dsPort)) && (!Network.IsPortFree(Environment.MachineName, Convert.ToInt32(txtDiscoveryPort.Text))))
				{
					if (Convert.ToInt32(txtDiscoveryPort.Text) > 65535 ||
						Convert.ToInt32(txtDiscoveryPort.Text) < 1)
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtDiscoveryPort.Text));
						Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_RANGE_ERROR"), txtDiscoveryPort.Text));
					}
					else
					{
						SourceCodeLog.LogMsg("" + this.ToString(), "" + string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtDiscoveryPort.Text));
                        Global.MsgBox(ParentForm, string.Format(Global.GetString("HOSTSERVER_AVAILIBLE_ERROR"), txtDiscoveryPort.Text));
                    }
                    return false;
				}
			return true;

		}

		/// <summary>
		/// An install counts as client-only when no selected component has category 1. Only then
		/// are the ClientComponentPanels in the parent Main form's panel list inspected, which
		/// requires the parent form to be a Main.
		/// </summary>
		private void SetK2HostConnectionVariable()
		{
			bool clientInstall = true;
			foreach (var item in Global.ProductConfig.Components)
			{
				if (item.ComponentCategory == 1 && item.ComponentSelected)
				{
					clientInstall = false;
					break;
				}
			}

			if (clientInstall)
			{
				foreach (BasePanel basePanel in (ParentForm as Main)._panels)
				{
					if (basePanel is ClientComponentPanel && ((basePanel as ClientComponentPanel).rbConfigureEnv.Checked))
					{
						// [LBHOSTSERVERNAME] is written before ReplaceVars runs, so the templates
						// below see the host chosen on this panel. Connection strings that already
						// exist are kept unchanged.
						Config.SetVariable("[LBHOSTSERVERNAME]", Global.sHostServer);
						if (string.IsNullOrEmpty(Config.GetVariable("[K2HOSTCONNECTIONSTRING]")))
						{
							Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT]"));
							Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT]"));
						}
					}
				}
			}
		}

        /// <summary>
        /// Slot 0 is the fixed 49599 port, slot 1 the host port and slot 2 the workflow port. Slot
        /// 3 holds the discovery port, or "-1" while its box is disabled, so a disabled box never
        /// clashes and still parses.
        /// </summary>
        private bool ValidatePorts()
        {
            string[] ports = new string[4];
            ports[0] = "49599"; //discovery port
            ports[1] = txtHSP.Text;
            ports[2] = txtWSP.Text;
            if (txtDiscoveryPort.Enabled)
                ports[3] = txtDiscoveryPort.Text;
            else
                ports[3] = "-1";
            int portNumber;
            // This matches only when the discovery box is enabled and holds exactly "49599".
            if (ports[3] == ports[0])
            {
                try
                {
                    Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_DISCERROR") + ports[0]);
                    txtDiscoveryPort.Focus();
                    return false;
                }
                catch
                {
                    Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_DISCERROR") + ports[0]);
                    txtDiscoveryPort.Focus();
                    return false;
                }
            }
            //that each port only occurs once
            for (int i = 0; i < ports.Length; i++)
            {
                // The inner loop starts at i, so every slot is parsed during the first outer pass.
                // Ports are compared as trimmed strings. For example, a host port of "49599"
                // clashes with slot 0, while "05555" and "5555" do not clash.
                for (int j = i; j < ports.Length; j++)
                {
                    try
                    {
                        if (!int.TryParse(ports[j], out portNumber))
                        {
                            Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_PORTERROR"));
                            txtHSP.Focus();
                            return false;
                        }
                    }
                    catch
                    {
                        Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_PORTERROR"));
                        txtHSP.Focus();
                        return false;
                    }

                    try
                    {
                        if (ports[i].Trim() == ports[j].Trim() && j != i)
                        {
                            Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_PORTCLASH"));
                            txtHSP.Focus();
                            return false;
                        }
                    }
                    catch
                    {
                        Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_PORTCLASH"));
                        txtHSP.Focus();
                        return false;
                    }
                }
            }
            //Check for port range
            for (int i = 0; i < 3; i++)
            {
                // Only slots 0 to 2 are range-checked here, and slot 0 is a constant. A value of
                // 65535 or more is rejected; for example, 65535 fails but 65534 passes. Low values
                // are not tested here.
                if (int.TryParse(ports[i], out portNumber)) //ie not equal to -1 and is a number so we can check for port range
                {
                    if (portNumber >= 65535)
                    {
                        Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_RANGE_ERROR"));
                        if (i == 0)
                            txtDiscoveryPort.Focus();
                        else if (i == 1)
                            txtHSP.Focus();
                        else if (i == 2)
                            txtWSP.Focus();
                        return false;
                    }

                }
            }
            return true;
        }

        #endregion
    }
}
