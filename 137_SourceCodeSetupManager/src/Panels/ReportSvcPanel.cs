/*
 * Runs a setup-wizard panel where the user picks or types a Reporting Services web service URL,
 * tests it and, on finishing, stores the host, virtual directory and URL pieces in Config
 * variables. LocalizePanel and RevalidateLayout decide from the selected and installed product
 * components whether integration is required or optional, and whether the checks run locally or
 * remotely. LoadInstances reads report server instances over WMI through ReportingSvc and fills
 * the combo box with ReportServerListItem entries. BtnTestClick and FinishPanel take the local
 * path (EnsureSqlReportingSvcIsRunning, then CheckReportingSvcConnection) or the remote path
 * (CheckReportingSvcConnectionRemote). Those checks set the shared _invalid*, _siteNotConfigured,
 * _isSharepointIntegrated and _userAuthorised flags, which the callers read back to build
 * messages. A successful check writes Config through SetVariables.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SourceCode.Install.Common;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using SourceCode.Install.Common.Classes;
using System.Collections.Generic;
using SourceCode.SetupManager.UI.Common;

namespace SourceCode.SetupManager.Panels
{
	/// <summary>
	/// A wizard panel whose controls are created in InitializeComponent; every other member reads
	/// or writes the same combo box, credential control and flag fields, so the flags always
	/// describe the most recent check.
	/// </summary>
	public class ReportSvcPanel : SourceCode.SetupManager.Panels.ContentBasePanel
	{
		#region Constructor

		/// <summary>
		/// InitializeComponent has to run first because it creates userlogon, which the next call
		/// uses.
		/// </summary>
		public ReportSvcPanel()
		{
			InitializeComponent();
			//Initialize the report_size and carry (security key) if there are not any that can be loaded
			userlogon.reportSizes();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Set by ActivatePanel the first time the panel is not skipped; once true, later
		/// activations always show the panel even when Global.SkipPanels is on.
		/// </summary>
		private bool _doNotSkip;

		#region private Fields

		/// <summary>
		/// Set when the selected instance is SharePoint-integrated; CheckReportingSvcConnection
		/// then fails before probing and the message code reports that reason.
		/// </summary>
		private bool _isSharepointIntegrated;

		/// <summary>
		/// When false, FinishPanel's second failed attempt is accepted without showing the warning
		/// dialog; LocalizePanel clears it in optional mode and RevalidateLayout sets it again.
		/// </summary>
		private bool _validationEnabled = true;
		private bool _invalidSiteName;
		private bool _invalidUrl;
		private bool _invalidVirtualDir;
		/// <summary>
		/// The local and remote flags are meant to be opposites; the LocalSSRS and RemoteSSRS
		/// setters keep them that way, so set them through the properties.
		/// </summary>
		private bool _localSSRS = true;
		private bool _remoteSSRS;
		private bool _reportingInstalled;
		/// <summary>
		/// Exception from the last ReportWebServicesRunning call; when not null, its Message
		/// replaces the generic "user not authorised" text in failure messages.
		/// </summary>
		private System.Exception _reportingSvcException;
		/// <summary>
		/// Two-step guard in FinishPanel: the first failed validation shows a dialog, sets this and
		/// returns false; a later failure goes on and returns true, so the user can continue after
		/// being warned once.
		/// </summary>
		private bool _reportSite;
		/// <summary>
		/// URL taken from Config or from the combo text; LocalizePanel ticks the enable checkbox
		/// only when it is non-empty.
		/// </summary>
		private string _serviceUrl = string.Empty;
		private bool _siteNotConfigured;
		private bool _tested;

		private bool _userAuthorised = true;
		/// <summary>
		/// Backing field for the lazily created WebFunctions property below.
		/// </summary>
		private SourceCode.Install.Common.WebFunctions _webFunctions;
		private bool _workspaceInstalled;

		#region public Fields

		#endregion public Fields

		#endregion private Fields

		#endregion Fields

		/// <summary>
		/// Created on first use with the IIS 7 flag from Global and reused afterwards. FinishPanel
		/// makes its own instance with a different flag source instead.
		/// </summary>
		private SourceCode.Install.Common.WebFunctions WebFunctions
		{
			get
			{
				if (_webFunctions == null)
				{
					_webFunctions = new WebFunctions(Global.bIIS7);
				}
				return _webFunctions;
			}
		}

		#region Properties

		/// <summary>
		/// Setting either property also sets the other to the opposite value, so LocalSSRS = true
		/// implies RemoteSSRS == false.
		/// </summary>
		private bool LocalSSRS
		{
			get { return _localSSRS; }
			set
			{
				_localSSRS = value;
				_remoteSSRS = !value;
			}
		}

		private bool RemoteSSRS
		{
			get { return _remoteSSRS; }
			set
			{
				_remoteSSRS = value;
				_localSSRS = !value;
			}
		}

		/// <summary>
		/// Option for installing WF Components after the Install has completed.
		/// </summary>
		private bool OptionalComponentInstall
		{
			get
			{
				// True only when REPORTS is neither selected nor installed and at least one of
				// RWS, WSS, MOSS, MOSS2010 or WORKSPACE is selected or installed. For example,
				// REPORTS absent and WORKSPACE selected gives true, while REPORTS selected always
				// gives false.
				return !Global.ProductConfig.GetComponent("REPORTS").ComponentSelected &&
					   !Global.ProductConfig.GetComponent("REPORTS").ComponentInstalled &&
						(Global.ProductConfig.GetComponent("RWS").ComponentSelected ||
					   Global.ProductConfig.GetComponent("RWS").ComponentInstalled ||
					   Global.ProductConfig.GetComponent("WSS").ComponentSelected ||
					   Global.ProductConfig.GetComponent("WSS").ComponentInstalled ||
					   Global.ProductConfig.GetComponent("MOSS").ComponentSelected ||
					   Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
					   Global.ProductConfig.GetComponent("MOSS2010").ComponentSelected ||
					   Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled ||
					   Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected ||
					   Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled
					   );
			}
		}

		private bool WorkspaceInstall
		{
			get
			{
				// True when RWS or WORKSPACE is either selected or already installed.
				return (Global.ProductConfig.GetComponent("RWS").ComponentSelected ||
					  Global.ProductConfig.GetComponent("RWS").ComponentInstalled ||
					  Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected ||
					  Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled);
			}

		}

		private bool SharepointInstall
		{
			get
			{
				// Looks only at installed SharePoint components, not selected ones;
				// SharepointSelected covers the selected case.
				return (Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
							Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled ||
							Global.ProductConfig.GetComponent("WSS").ComponentInstalled);
			}
		}

		/// <summary>
		/// Are the OOTB reports set to be installed
		/// </summary>
		private bool ReportsInstalled
		{
			get
			{
				// Counts a selected component as well as an installed one, so this is true during
				// a fresh install that includes REPORTS.
				return (
					Global.ProductConfig.GetComponent("REPORTS").ComponentSelected ||
					Global.ProductConfig.GetComponent("REPORTS").ComponentInstalled);
			}
		}

		private bool WorkspaceSelected
		{
			get
			{
				// Selection only, unlike WorkspaceInstall, which also accepts installed
				// components.
				return (Global.ProductConfig.GetComponent("RWS").ComponentSelected ||
						Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected);
			}
		}
		private bool SharepointSelected
		{
			get
			{
				return (Global.ProductConfig.GetComponent("WSS").ComponentSelected ||
						Global.ProductConfig.GetComponent("MOSS").ComponentSelected ||
						Global.ProductConfig.GetComponent("MOSS2010").ComponentSelected);
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Runs on every ActivatePanel, so it reloads credentials and layout from Config each time
		/// the panel is shown and overrides what LocalizePanel set at load.
		/// </summary>
		private void RevalidateLayout()
		{
			// prepopulate values from Config
			if (string.IsNullOrEmpty(Config.GetVariable("[WORKSUSER]")))
			{
				userlogon.User = Environment.UserDomainName + "\\" + Environment.UserName;
				userlogon.Password = string.Empty;
			}
			else
			{
				userlogon.User = Config.GetVariable("[WORKSUSER]");
				// The stored password may be encrypted or plain; DecryptPass returns plain input
				// unchanged.
				userlogon.Password = DecryptPass(Config.GetVariable("[WORKSPASS]"));
				SC_Trace.Write("Pre-Populated values user: {0}", userlogon.User);
			}

			// Checks over WMI again, so a reporting install made after the panel first loaded is
			// picked up.
			_reportingInstalled = ReportingSvc.WMIIsInstalled(SSRS_WMI_Version.Common);

			lblHeading.Text = Global.GetString("REPORTSITE_HEADING");
			// Optional mode makes the combo editable (DropDown) so a URL can be typed; required
			// mode limits it to the detected instances (DropDownList).
			if (OptionalComponentInstall)
			{
				_validationEnabled = true;
				cbEnableSSRS.Visible = true;
				lblInfo.Text = Global.GetString("REPORTSITE_INFO_OPTIONAL");
				_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
				cbReportURL.DropDownStyle = ComboBoxStyle.DropDown;
			}
			else
			{
				cbEnableSSRS.Visible = false;
				lblInfo.Text = Global.GetString("REPORTSITE_INFO");
				cbReportURL.DropDownStyle = ComboBoxStyle.DropDownList;
			}

			if (WorkspaceInstall)
			{
				// Hiding pnlUser also makes userlogon.Visible report false, which makes the
				// connection checks read [WORKSUSER]/[WORKSPASS] from Config instead of the
				// control.
				pnlUser.Visible = false;
				_workspaceInstalled = true;
			}
			else
			{
				pnlUser.Visible = true;
				_workspaceInstalled = false;
			}
			// Sharepoint ssrs hookup will be done through WebSetup so no need for user and pass
			if (SharepointInstall && !Global.ProductConfig.GetComponent("REPORTS").ComponentInstalled)
			{
				pnlUser.Visible = false;
			}
			bool reportsSelected = Global.ProductConfig.GetComponent("REPORTS").ComponentSelected;

			if (reportsSelected)
			{
				SC_Trace.Write("Out Of The Box Reports installed");
			}
			else if (!_reportingInstalled)
			{
				SC_Trace.Write("SQL Reporting services not installed");
			}

			if (_reportingInstalled)
			{
				// A stored site name means a previous run saved a choice; clearing the selection
				// lets the saved full URL show as free text instead of the first detected
				// instance.
				if (!string.IsNullOrEmpty(Config.GetVariable("[REPORTSITENAME]")))
				{
					cbReportURL.SelectedIndex = -1;
					cbReportURL.Text = Config.GetVariable("[FULLREPORTSITEURL]");
					SC_Trace.Write(cbReportURL.Text);
				}
				else if (!string.IsNullOrEmpty(Config.GetVariable("[REPORTPORTSITEURL]")))
				{
					if (!reportsSelected)
					{
						_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
						SC_Trace.Write(_serviceUrl);
					}
				}
			}
			else
			{
				// No local reporting install: fall back to the stored remote URLs and switch to
				// remote checking.
				_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
				cbReportURL.Text = Config.GetVariable("[FULLREPORTSITEURL]");
				RemoteSSRS = true;
				SC_Trace.Write(_serviceUrl);
			}

			// Fallback when nothing filled the combo text: join the stored base URL and virtual
			// directory. A slash is added only when the base is non-empty and lacks one, so a base
			// ending in "/x" plus vdir "ReportServer" gives "/x/ReportServer", and an empty base
			// leaves just the vdir.
			if (string.IsNullOrEmpty(cbReportURL.Text))
			{
				var url = Config.GetVariable("[REPORTPORTSITEURL]");
				if (!string.IsNullOrEmpty(url))
				{
				    url = url.EndsWith("/") ? url : url + "/";
				}
			    url += Config.GetVariable("[REPORTSERVERVDIR]");

				cbReportURL.Text = url;
			}

			// For this product type the credential panel is always hidden, whatever the component
			// checks above decided.
			if (Global.sProductType.Equals("CALRELIO blackpoint", StringComparison.OrdinalIgnoreCase))
			{
				pnlUser.Visible = false;
			}
		}

		/// <summary>
		/// Called from the Load handler. It sets localized text and fonts, picks required or
		/// optional mode, then fills the instance list through LoadInstances.
		/// </summary>
		protected override void LocalizePanel()
		{
			// Fonts:
			string s = Global.GetString("FONTTYPE");
			// Each label keeps its designer size and style; only the font family is replaced by
			// the localized one.
			lblInfo.Font = new System.Drawing.Font(s, lblInfo.Font.Size, lblInfo.Font.Style);
			lblHeading.Font = new System.Drawing.Font(s, lblHeading.Font.Size, lblHeading.Font.Style);
			lblReportURL.Font = new System.Drawing.Font(s, lblReportURL.Font.Size, lblReportURL.Font.Style);

			// Finish localizing
			lblReportURL.Text = Global.GetString("REPORTSITE_URL");

			userlogon.Title = Global.GetString("WEBSITE_SUBHEADING2");
			userlogon.UserLabel = Global.GetString("WEBSITE_SVCNAME");
			userlogon.PasswordLabel = Global.GetString("WEBSITE_SVCPASS");
			// Seeds the password box from Config; an encrypted value is decrypted and a plain one
			// passes through.
			userlogon.Password = DecryptPass(Config.GetVariable("[WORKSPASS]"));

			btnTest.text = Global.GetString("REPORTSITE_TEST_CONN");
			userlogon.ButtonText = Global.GetString("REPORTSITE_TEST_CONN");
			
			cbEnableSSRS.Text = Global.GetString("REPORTSITE_INTEGRATION");

			_helpIndex = Global.GetString("REPORTSITE_INDEX");
			_helpTopic = Global.GetString("REPORTSITE_HELP");
			_reportingInstalled = ReportingSvc.WMIIsInstalled(SSRS_WMI_Version.Common);

			lblHeading.Text = Global.GetString("REPORTSITE_HEADING");
			// Optional remote mode applies when reports are not wanted but workspace or SharePoint
			// is selected, or during a modify run where WORKSPACE or RWS is installed but not
			// reselected. In that mode validation is off and the combo accepts typed URLs.
			if (!ReportsInstalled)
			{
				if (WorkspaceSelected || SharepointSelected
					|| ((!Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected && Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled && Global_Setup.bModify) || (!Global.ProductConfig.GetComponent("RWS").ComponentSelected && Global.ProductConfig.GetComponent("RWS").ComponentInstalled && Global_Setup.bModify)))
				{
					// Setting RemoteSSRS already clears LocalSSRS; the next line only confirms the
					// same state.
					RemoteSSRS = true;
					LocalSSRS = false;
					_validationEnabled = false;
					lblInfo.Text = Global.GetString("REPORTSITE_INFO_OPTIONAL");
					cbEnableSSRS.Visible = true;
					_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
					cbReportURL.DropDownStyle = ComboBoxStyle.DropDown;
				}
				else
				{
					cbEnableSSRS.Visible = false;
					lblInfo.Text = Global.GetString("REPORTSITE_INFO");
					cbReportURL.DropDownStyle = ComboBoxStyle.DropDownList;
				}
			}
			else
			{
				cbEnableSSRS.Visible = false;
				lblInfo.Text = Global.GetString("REPORTSITE_INFO");
				cbReportURL.DropDownStyle = ComboBoxStyle.DropDownList;
			}

			_workspaceInstalled = WorkspaceSelected;
			if ((WorkspaceSelected || SharepointSelected))
			{
				pnlUser.Visible = false;
			}

			// reporting is now optional
			if (ReportsInstalled)
			{
				SC_Trace.Write("Out Of The Box Reports installed");
				LocalSSRS = true;
			}
			else if (!_reportingInstalled)
			{
				SC_Trace.Write("SQL Reporting services not installed");
				RemoteSSRS = true;
			}

			// The instance list has to be loaded before the checkbox state is set, because
			// LoadInstances can change _serviceUrl and the mode.
			LoadInstances();
			if (cbEnableSSRS.Visible)
			{
				// The checkbox starts ticked only when a service URL is already known, and the URL
				// panel is enabled to match.
				cbEnableSSRS.Checked = !string.IsNullOrEmpty(_serviceUrl);
				pnlLocal.Enabled = cbEnableSSRS.Checked;
			}

			if (Global.sProductType.Equals("CALRELIO blackpoint", StringComparison.OrdinalIgnoreCase))
			{
				pnlUser.Visible = false;
			}
		}

		/// <summary>
		/// Appends entries for each WMI-reported instance to cbReportURL without clearing it first,
		/// so PanelRefresh clears the items before calling it. It then lets stored Config values
		/// override the selection.
		/// </summary>
		private void LoadInstances()
		{
			if (_reportingInstalled)
			{
				SC_Trace.Write("SQL Reporting services installed");
				try
				{
					SC_Trace.Write("Instantiating WMI providers...");
					var r = new ReportingSvc();
					SC_Trace.Write("Finished instantiating WMI providers.");
					// The trace records every property of each instance under an '=' underline as
					// long as its name, with values padded into a column, to help diagnose WMI
					// problems.
					SC_Trace.Write("{0} instances detected.", r.Instances.Count);
					SC_Trace.Write("Additional SSRS WMI Information:");
					SC_Trace.Write("Msg 2005: " + r.Msg2005);
					SC_Trace.Write("Msg 2008: " + r.Msg2008);

					foreach (var Instance in r.Instances.Keys)
					{
						var InstanceData = r.Instances[Instance];
						SC_Trace.Write("{0}", Instance);
						SC_Trace.Write("=".PadRight(Instance.Length, '='));
						foreach (var Value in InstanceData.Keys)
						{
							SC_Trace.Write("{0}", Value + " ".PadRight(35 - Value.Length) + InstanceData[Value]);
						}

						var version = r.GetInstanceProperty(Instance, "Version");

						// A missing Version is treated as major version 9, so that instance takes
						// the website-ID branch below.
						var iVersion = new System.Version("9.0.0.0");
						if (!string.IsNullOrEmpty(version))
						{
							iVersion = new System.Version(version);
						}

						bool isSharepointIntegrated;
						// A missing or unparsable value leaves the flag false.
						bool.TryParse(r.GetInstanceProperty(Instance, "IsSharePointIntegrated"), out isSharepointIntegrated);
						string virtualDir = r.GetInstanceProperty(Instance, "VirtualDirectory");
						string path = r.GetInstanceProperty(Instance, "PathName");
						string winSvcName = r.GetInstanceProperty(Instance, "ServiceName");


						// defaults for sql server 2008
						bool webIsConfigured = true;
						string url = string.Empty;
						string websiteID = string.Empty;

						

						// Major version 9 instances are tied to an IIS website ID; the URL comes
						// from that site's bindings, and the site name is shown in the list.
						if (iVersion.Major == 9)
						{
							websiteID = r.GetInstanceProperty(Instance, "WebSite");
							string websiteName;
							if (!string.IsNullOrEmpty(websiteID))
							{
								websiteName = WebFunctions.GetSiteName(Convert.ToInt32(websiteID));

								int secureConnectionLevel;
								if (int.TryParse(r.GetInstanceProperty(Instance, "SecureConnectionLevel"), out secureConnectionLevel))
								{
									// For a secure instance, an https base URL is built and
									// pointed at the ReportService2005.asmx wsdl under the virtual
									// directory. GetProperSslUrl then swaps the host for the
									// certificate's common name so it matches the certificate.
									if (secureConnectionLevel > 0)
									{
										url = WebFunctions.GetSiteURLfromID(websiteID, true);
										var iUrl = new UriBuilder(url);
										iUrl.Path = string.Format("{0}/{1}", virtualDir, @"ReportService2005.asmx");
										iUrl.Query = "wsdl";
										url = GetProperSslUrl(iUrl.ToString());
									}
									else
									{
										url = WebFunctions.GetSiteURLfromID(websiteID);
									}
								}
								else
								{
									url = WebFunctions.GetSiteURLfromID(websiteID);
								}
							}
							else
							{
								// With no website ID, the instance is still listed with a "not
								// configured" name and an empty URL; CheckReportingSvcConnection
								// rejects it through WebIsConfigured.
								webIsConfigured = false;
								websiteName = Global.GetString("REPORTSITE_NOT_CONFIGURED");
							}

							var item = new ReportServerListItem(url, virtualDir, websiteID, path, websiteName, webIsConfigured, isSharepointIntegrated, winSvcName, iVersion.Major);
							//sql distributed
							cbReportURL.Items.Add(item);
						}
						else // sql server 2012 and greater
						{
							// Newer instances report their URLs directly. Level "0" adds the http
							// URL, or a "not configured" entry, and also the https URL when one
							// exists. Any other level adds only the https URL, so an instance with
							// no SSL URL adds nothing.
							if (r.GetInstanceProperty(Instance, "SecureConnectionLevel").Equals("0"))
							{
								// http, unencrypted
								string webSite = r.GetInstanceProperty(Instance, "ReportServerUrl");
								url = webSite;
								if (string.IsNullOrEmpty(webSite))
								{
									webIsConfigured = false;
									webSite = Global.GetString("REPORTSITE_NOT_CONFIGURED");
								}
								var item1 = new ReportServerListItem(url, virtualDir, websiteID, path, webSite, webIsConfigured, isSharepointIntegrated, winSvcName, iVersion.Major);
								cbReportURL.Items.Add(item1);

								// we only support https. Provide option for http, but don't prompt configuration
								webSite = r.GetInstanceProperty(Instance, "ReportServerSSLUrl");
								if (!string.IsNullOrEmpty(webSite))
								{
									url = webSite;
									// The https entry reuses the webIsConfigured value worked out
									// for the http URL just above.
									var item2 = new ReportServerListItem(url, virtualDir, websiteID, path, webSite, webIsConfigured, isSharepointIntegrated, winSvcName, iVersion.Major);
									cbReportURL.Items.Add(item2);
								}
							}
							else
							{
								// https
								var webSite = r.GetInstanceProperty(Instance, "ReportServerSSLUrl");
								if (!string.IsNullOrEmpty(webSite))
								{
									url = webSite;
									var item = new ReportServerListItem(url, virtualDir, websiteID, path, webSite, true, isSharepointIntegrated, winSvcName, iVersion.Major);
									cbReportURL.Items.Add(item);
								}
							}
						}
					}
					// The first detected entry becomes the default selection.
					cbReportURL.SelectedIndex = 0;
				}
				catch (Exception ex)
				{
					// A failure while reading WMI or probing a certificate stops the whole
					// listing; it is only traced, leaving whatever items were already added.
					SC_Trace.Write("Unable to retrieve information using the MSSRS WMI. Check that the rssrvpolicy.config file is not corrupted. Exception: " + ex.Message + " StackTrace: " + ex.StackTrace);
				}
			}
			else
			{
				SC_Trace.Write("Either SQL Reporting services is not installed or configured correctly");
				RemoteSSRS = true;
			}

			if (_reportingInstalled)
			{
				// Both stored base URL and virtual directory present: the saved full URL replaces
				// the detected selection as free text.
				if (!string.IsNullOrEmpty(Config.GetVariable("[REPORTPORTSITEURL]")) && !string.IsNullOrEmpty(Config.GetVariable("[REPORTSERVERVDIR]")))
				{
					cbReportURL.SelectedIndex = -1;
					cbReportURL.Text = Config.GetVariable("[FULLREPORTSITEURL]");
					SC_Trace.Write(cbReportURL.Text);
				}
				else if (!string.IsNullOrEmpty(Config.GetVariable("[REPORTPORTSITEURL]")) && !ReportsInstalled)
				{
					_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
					RemoteSSRS = true;
					if (string.IsNullOrEmpty(_serviceUrl))
					{
						cbEnableSSRS.Checked = false;
					}
					SC_Trace.Write(_serviceUrl);
				}
			}
			else
			{
				// No local install: remote mode, and the enable checkbox follows whether a stored
				// URL exists.
				_serviceUrl = Config.GetVariable("[REPORTPORTSITEURL]");
				RemoteSSRS = true;
				if (string.IsNullOrEmpty(_serviceUrl))
				{
					cbEnableSSRS.Checked = false;
				}
				else
				{
					cbEnableSSRS.Checked = true;
				}
				SC_Trace.Write(_serviceUrl);
			}
		}

		/// <summary>
		/// given a URL, replace its host with the common name
		/// of the certificate the server presents
		/// </summary>
		/// <param name="initialUrl"></param>
		/// <returns></returns>
		string GetProperSslUrl(string initialUrl)
		{
			// Sends one request with the current Windows credentials only to complete a TLS
			// handshake and capture the certificate the server presents.
			var request = System.Net.WebRequest.Create(initialUrl) as HttpWebRequest;
			X509Certificate presentedCertificate = null;
			var nameMismatch = false;
			// Records the certificate and whether the sole policy error was a name mismatch. Only
			// an error-free certificate is accepted, so a mismatch makes GetResponse throw a trust
			// failure.
			request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
			{
				presentedCertificate = certificate;
				nameMismatch = errors == SslPolicyErrors.RemoteCertificateNameMismatch;
				return errors == SslPolicyErrors.None;
			};
			request.UseDefaultCredentials = true;
			try
			{
				using (var response = request.GetResponse())
				{ }
			}
			catch (WebException ex)
			{
				// Only a trust failure caused by just a name mismatch is swallowed, because the
				// certificate was still captured; any other failure goes up to LoadInstances'
				// catch.
				if (!nameMismatch || ex.Status != WebExceptionStatus.TrustFailure)
				{
					throw;
				}
			}

			// If the callback never ran, the certificate cached on the service point is used
			// instead.
			var serverCertificate = presentedCertificate ?? request.ServicePoint.Certificate;
			if (serverCertificate != null)
			{
				// Splits the subject on commas and uses the first CN= part. If the URL host
				// already equals it (case-insensitive) the URL is returned unchanged; otherwise
				// the host becomes the lowercased CN. For example, a machine-name host and a
				// certificate CN holding a fully qualified name give the fully qualified name.
				foreach (var item in serverCertificate.Subject.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (item.Trim().StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
					{
						var cn = item.Substring(item.IndexOf("=") + 1);
						var uriBuilder = new UriBuilder(initialUrl);
						if (uriBuilder.Host.Equals(cn, StringComparison.OrdinalIgnoreCase))
						{
							break;
						}
						uriBuilder.Host = cn.ToLower();
						initialUrl = uriBuilder.ToString();
						break;
					}
				}
			}
			return initialUrl;
		}

		/// <summary>
		/// Returns false only when the entered credentials fail Global.userIsValid, which blocks
		/// FinishPanel. By &amp;&amp; / || precedence the block runs when WORKSPACE is not
		/// selected, or when this product type has no workspace.
		/// </summary>
		private bool SetWorkspaceUserVariables()
		{
			if (!_workspaceInstalled && Global.sProductType.Equals("CALRELIO Data Migration", StringComparison.OrdinalIgnoreCase) || !Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected)
			{
				// userlogon.Password may hold encrypted or plain text; DecryptPass gives the plain
				// form in both cases.
				var decryptedPassword = DecryptPass(userlogon.Password);
				// An empty password skips the account check, but the user and empty password are
				// still written below.
				if (!string.IsNullOrEmpty(decryptedPassword))
				{
					if (!Global.userIsValid(this.ParentForm, false, userlogon.User, decryptedPassword))
					{
						return false;
					}
				}

				// always set this if its valid
				Config.SetVariable("[WORKSUSER]", userlogon.User);
				// Config receives the decrypted password; readers pass it through DecryptPass
				// again, which returns plain text unchanged when decryption throws.
				Config.SetVariable("[WORKSPASS]", DecryptPass(userlogon.Password));
			}

			return true;
		}

		/// <summary>
		/// Remote check: probes the ReportService2005 wsdl under the typed URL, so a URL ending in
		/// the report server virtual directory gets "/ReportService2005.asmx?wsdl" appended. Flags
		/// are reset first so earlier results do not leak into the message.
		/// </summary>
		private bool CheckReportingSvcConnectionRemote()
		{
			_invalidVirtualDir = false;
			_invalidUrl = false;
			_userAuthorised = true;
			string url = cbReportURL.Text.Trim();
			bool ret;
			// Remote
			if (userlogon.Visible)
			{
                            // The out parameters update _userAuthorised and
                            // _reportingSvcException, which BtnTestClick and FinishPanel read when
                            // ret is false.
                            ret = Global.ReportWebServicesRunning(url + "/ReportService2005.asmx?wsdl", userlogon.User, DecryptPass(userlogon.Password),
								   out _userAuthorised, out _reportingSvcException);
			}
			else
			{
				// With the credential control hidden, the stored service account is used instead.
				string username = Config.GetVariable("[WORKSUSER]");
				string password = Config.GetVariable("[WORKSPASS]");


                ret = Global.ReportWebServicesRunning(url + "/ReportService2005.asmx?wsdl", username,  DecryptPass(password) ,
															   out _userAuthorised, out _reportingSvcException);
			}


			if (ret)
			{
				// Config is written only after a successful probe.
				SetVariables(url);
			}

			return ret;
		}

        private static void SetVariables(string url)
        {
            url = url.TrimEnd('/');
            var host = string.Empty;
            if (url.IndexOf("http://") >= 0)
            {
                host = url.Substring(7, url.Length - 7);
            }
            else if (url.IndexOf("https://") >= 0)
            {
                host = url.Substring(8, url.Length - 8);
            }

            // The virtual directory is taken as the last '/' segment. Trailing slashes are
            // trimmed first, so that segment is a name rather than an empty string.
            var lurl = url.Split('/');
            // url of reportserver instance
            var vdir = lurl[lurl.Length - 1];
            Config.SetVariable("[REPORTPORTSITE]", host);
            // Clears site name and site path; CheckReportingSvcConnection sets [REPORTSITEPATH]
            // again after this call, so that order matters.
            Config.SetVariable("[REPORTSITENAME]", string.Empty);
            Config.SetVariable("[REPORTSERVERVDIR]", vdir);
            Config.SetVariable("[REPORTPORTSITEURL]", url.Replace(vdir, string.Empty));
            Config.SetVariable("[REPORTSITEPATH]", string.Empty);
            Config.SetVariable("[FULLREPORTSITEURL]", url);
        }

		/// <summary>
		/// Load handler: localizes and fills the panel, then turns validation off when RWS is
		/// installed without reports.
		/// </summary>
		private void ReportSvcPanelLoad(object sender, EventArgs e)
		{
			LocalizePanel();
			// In automated UI runs the panel is not brought to the front.
			if (!Global.AutoUI)
			{
				BringToFront();
			}
			this.Focus();

			// if the reports are not installed
			// but we have a workspace install, disable validation
			if (!Global.ProductConfig.GetComponent("REPORTS").ComponentInstalled &&
				Global.ProductConfig.GetComponent("RWS").ComponentInstalled)
			{
				_validationEnabled = false;
			}
           
		}

		/// <summary>
		/// Runs the same checks as FinishPanel but only reports the result, without moving the
		/// wizard on. Messages pick one reason in priority order from the flags the check left
		/// behind.
		/// </summary>
		private void BtnTestClick(object sender, EventArgs e)
		{
			_tested = true;
			
			// if there are no reportserver instances listed, and the
			// reporting service SAYS its installed, then we are misconfigured.
			if (_reportingInstalled && cbReportURL.Items.Count == 0)
			{
				Global.MsgBox(this.ParentForm, Global.GetString("CONFIG_REPORT_SERVICE_HEADING"), Global.GetString("REPORTSITE_NOTRUNNING2"), MessageBoxButtons.OK);
				return;
			}

			if (LocalSSRS)
			{
				// The local check may first offer to start a stopped report server service;
				// declining or failing to start ends the test quietly.
				if (!EnsureSqlReportingSvcIsRunning())
				{
					return;
				}
				if (!CheckReportingSvcConnection())
				{
					var msg = Global.GetString("REPORTSITE_TESTFAIL") + ":" + Environment.NewLine;
					// Reason priority for local failures: bad site name, then authorisation, then
					// virtual directory, then unconfigured site, then SharePoint integration, then
					// the generic text.
					if (_invalidSiteName)
					{
						msg += Global.GetString("REPORTSITE_SITENAME_ERR");
					}
					else if (!_userAuthorised)
					{
						if (_reportingSvcException == null)
						{
							msg += Global.GetString("REPORTSITE_USER_ERR");
						}
						else
						{
							msg += _reportingSvcException.Message;
						}

						// Names the account used: the one typed into the control or, when hidden
						// in a workspace install, the stored service user.
						if (userlogon.Visible)
						{
							msg += " (" + Global.GetString("WEBSITE_SVCNAME") + " " + userlogon.User + ")";
						}
						else if (_workspaceInstalled)
						{
							msg += Environment.NewLine + "(" + Global.GetString("WEBSITE_SVCNAME") + " " + Config.GetVariable("[WORKSUSER]") + ")";
						}
					}
					else if (_invalidVirtualDir)
					{
						msg += Global.GetString("REPORTSITE_VDIR_ERR");
					}
					else if (_siteNotConfigured)
					{
						msg += Global.GetString("REPORTSITE_SITE_CONFIG_ERR");
					}
					else if (_isSharepointIntegrated)
					{
						msg += Global.GetString("REPORTSITE_SP_INTEGRATED_ERR");
					}
					else
					{
						msg += Global.GetString("REPORTSITE_TESTFAILINFO");
					}

					if (!_validationEnabled)
					{
						string type = string.Empty;
						if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
						{
							type += "Workspace";
						}

						if ((Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
							Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled ||
							Global.ProductConfig.GetComponent("WSS").ComponentInstalled))
						{
							if (!string.IsNullOrEmpty(type))
							{
								type += " and ";
							}
						}
					}

					Global.MsgBox(this.ParentForm, msg, MsgBoxType.Failure);
					return;
				}
				Global.MsgBox(this.ParentForm, Global.GetString("REPORTSITE_TESTPASS"), MsgBoxType.Success);
				return;
			}
			else
			{
				// Remote reasons: invalid URL, then authorisation, then virtual directory, then
				// the generic text.
				if (!CheckReportingSvcConnectionRemote())
				{
					var msg = Global.GetString("REPORTSITE_TESTFAIL") + ":" + Environment.NewLine;
					if (_invalidUrl)
					{
						msg += Global.GetString("REPORTSITE_INVALIDURL");
					}
					else if (!_userAuthorised)
					{
						if (_reportingSvcException == null)
						{
							msg += Global.GetString("REPORTSITE_USER_ERR");
						}
						else
						{
							msg += _reportingSvcException.Message;
						}
					}
					else if (_invalidVirtualDir)
					{
						msg += Global.GetString("REPORTSITE_VDIR_ERR");
					}
					else
					{
						msg += Global.GetString("REPORTSITE_TESTFAILINFO");
					}

					if (!_validationEnabled)
					{
						string type = string.Empty;
						if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
						{
							type += "Workspace";
						}

						if ((Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
							Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled ||
							Global.ProductConfig.GetComponent("WSS").ComponentInstalled))
						{
							if (!string.IsNullOrEmpty(type))
							{
								type += " and ";
							}
							type += "CALRELIO worklist webpart";
						}
					}

					Global.MsgBox(this.ParentForm, msg, MsgBoxType.Failure);
					return;
				}
				Global.MsgBox(this.ParentForm, Global.GetString("REPORTSITE_TESTPASS"), MsgBoxType.Success);
				return;
			}
		}

		/// <summary>
		/// Returns true without any check when the combo text is free text rather than a detected
		/// instance. For a listed instance, false means its Windows service is missing, the user
		/// declined to start it, or it is still not running afterwards.
		/// </summary>
		private bool EnsureSqlReportingSvcIsRunning()
		{
			var returnValue = true;

			if (cbReportURL.SelectedItem is SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem)
			{
				SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem selectedInstance = (cbReportURL.SelectedItem as SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem);
				var serviceName = selectedInstance.WinSvcName;
				// Service checks always target the local machine by host name.
				var machine = System.Net.Dns.GetHostName();

				if (Services.Exists(machine, serviceName))
				{
					if (!Services.IsServiceRunning(machine, serviceName))
					{
						if (DialogResult.Yes == Global.MsgBox(this.ParentForm, "",
															  Global.GetString("REPORTSITE_START_SVC"),
															  MessageBoxButtons.YesNo))
						{
							// A progress window is shown while the service starts with a 60-second
							// timeout. Errors from starting are ignored because the running-state
							// check after the finally block decides the outcome.
							var sp = new StartUp();
							try
							{


								sp.lblTitle.Text = Global.GetString("TASKBAR");
								sp.UpdateProgress(120, 0, 0);
								sp.Show();
								sp.Refresh();
								sp.UpdateProgress(Global.GetString("ACTION_SERVICE_START") + serviceName);
								sp.SetText("");
								sp.UpdateProgress();
								Services.StartService(machine, serviceName, new TimeSpan(0, 0, 60));
							}
							catch { }
							finally
							{
								// The finally block always completes and closes the progress
								// window, even when starting failed.
								sp.UpdateProgress(120);
								sp.UpdateProgress("Complete");
								Thread.Sleep(500);
								sp.Close();
								sp.Hide();
								sp.Dispose();
							}
							if (!Services.IsServiceRunning(machine, serviceName))
							{
								Global.MsgBox(this.ParentForm, Global.GetString("REPORTSITE_START_SVC_ERR"),
											  MsgBoxType.Failure);
								returnValue = false;
							}
						}
						else
						{
							returnValue = false;
						}
					}
				}
				else
				{
					returnValue = false;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Local check. It resolves the IIS site URL, virtual directory and physical path either
		/// from the selected instance or from a typed site name, then probes the ReportService2005
		/// wsdl under them. It returns false early for SharePoint-integrated, unconfigured or
		/// unknown sites.
		/// </summary>
		private bool CheckReportingSvcConnection()
		{
			_invalidSiteName = false;
			_invalidVirtualDir = false;
			_siteNotConfigured = false;
			_isSharepointIntegrated = false;
			_userAuthorised = true;
			bool ret;
			string rsSite = String.Empty;
			string _siteID;
			string rsPath = String.Empty;

			
			// The virtual directory is the last '/' segment of the combo text. For a listed item
			// the text is its ToString, "SiteName/VirtualDir", so this yields the item's
			// VirtualDir.
			string[] results = cbReportURL.Text.Split('/');
			string vDir = results[results.Length - 1];
			string siteName;


			// if users have preselected one of the instances
			if (cbReportURL.SelectedItem is SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem)
			{
				SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem selectedInstance = (cbReportURL.SelectedItem as SourceCode.SetupManager.Panels.ReportSvcPanel.ReportServerListItem);

				if (!selectedInstance.IsSharepointIntegrated)
				{
					if (selectedInstance.WebIsConfigured)
					{
						rsSite = selectedInstance.URL;
						// The site path is the folder that holds the instance's service
						// executable.
						rsPath = Path.GetDirectoryName(selectedInstance.Path);
						siteName = selectedInstance.SiteName;

						// IIS site and virtual-directory checks apply only to version 9 instances.
						// These flags only shape the failure message; the probe below still
						// decides the result.
						if (selectedInstance.WMIVersion == 9)
						{
							_siteID = selectedInstance.WebsiteID;
							int siteID = Convert.ToInt32(_siteID);

							_invalidSiteName = !WebFunctions.SiteNameExists(siteName);
							_invalidVirtualDir = !WebFunctions.VirtualDirectoryExists(siteID, vDir);
						}
						else
						{
							_invalidSiteName = false;
							_invalidVirtualDir = false;
						}
					}
					else
					{
						_siteNotConfigured = true;
						return false;
					}
				}
				else
				{
					_isSharepointIntegrated = true;
					return false;
				}
			}
			else if (cbReportURL.SelectedItem == null && !string.IsNullOrEmpty(cbReportURL.Text))
			{
				// validate the user input

				if (WebFunctions.SiteNameExists(cbReportURL.Text))
				{
					_siteID = WebFunctions.GetSiteID(cbReportURL.Text);
					int siteID = Convert.ToInt32(_siteID);

					_invalidVirtualDir = !WebFunctions.VirtualDirectoryExists(siteID, vDir);

					if (!_invalidVirtualDir)
					{
						rsSite = WebFunctions.GetSiteURLfromID(_siteID);
						rsPath = WebFunctions.GetPath(Convert.ToInt32(_siteID), vDir);
					}
					else
					{
						return false;
					}

					siteName = cbReportURL.Text.Trim();
				}
				else
				{
					_invalidSiteName = true;
					return false;
				}
			}

			// Local
			if (userlogon.Visible)
			{
				// The probe URL is site URL + "/" + vDir + "/ReportService2005.asmx?wsdl", using
				// the typed credentials when the control is visible.
				ret = Global.ReportWebServicesRunning(rsSite + "/" + vDir + "/ReportService2005.asmx?wsdl",
															userlogon.User, DecryptPass(userlogon.Password),
															out _userAuthorised, out _reportingSvcException);
			}
			else
			{
				string username = Config.GetVariable("[WORKSUSER]");
				string password = Config.GetVariable("[WORKSPASS]");
				SC_Trace.Write("User: " + username);

				ret = Global.ReportWebServicesRunning(rsSite + "/" + vDir + "/ReportService2005.asmx?wsdl",
															username, DecryptPass(password),
															out _userAuthorised, out _reportingSvcException);
			}

			if (ret)
			{
				// SetVariables clears [REPORTSITEPATH], so the path has to be written after it.
				SetVariables(rsSite + "/" + vDir);
				Config.SetVariable("[REPORTSITEPATH]", rsPath);
			}

			return ret;
		}

		/// <summary>
		/// Decrypts and drops the first 8 characters of the result. Any exception, such as input
		/// that is not encrypted or a result shorter than 8, returns the input unchanged, so plain
		/// and encrypted values are both accepted.
		/// </summary>
		private string DecryptPass(string text)
		{
			string retValue;
			try
			{
				retValue = Encryption.Decrypt(text);
				retValue = retValue.Substring(8);
			}
			catch
			{
				retValue = text;
			}
			return retValue;
		}

		public override void ActivatePanel()
		{
			
			// Skip rule: with SkipPanels on, REPORTS not selected and full URL, base URL and
			// virtual directory all stored, the panel is hidden and RevalidateLayout is not run.
			// If any of the three is missing, _doNotSkip makes later activations show the panel.
			if (!_doNotSkip)
			{
				if (Global.SkipPanels)
				{
					if (!Global.ProductConfig.GetComponent("REPORTS").ComponentSelected)
					{
						if (!Config.VariableEmpty("[FULLREPORTSITEURL]") && !Config.VariableEmpty("[REPORTPORTSITEURL]") &&
						   !Config.VariableEmpty("[REPORTSERVERVDIR]"))
						{
							base.ActivatePanel();
							HidePanel("REPORTS", -1);
							return;
						}
						_doNotSkip = true;
					}
				}
			}
			// Layout is rebuilt before the base activation so the panel appears with current
			// Config values.
			RevalidateLayout();
			base.ActivatePanel();
			PowerShellChecks.WmiWorkingReporting(this.ParentForm);
			// Clears the text selection that the combo would otherwise show highlighted on entry.
			cbReportURL.Select(0, 0);
			cbReportURL.SelectionLength = 0;
			//If the CheckBox is invisible its CheckedChanged event never runs the instance check (delayTick method),
			//so the check is started after a short wait.
			 if (!cbEnableSSRS.Visible)
			 {
			 	// One-shot timer: delayTick stops it on the first tick.
			 	var tick = new System.Windows.Forms.Timer { Interval = 100 };
			 	tick.Tick += delayTick;
			 	tick.Start();
			 }
			ContinueIfAuto(@"SSRS Panel");
		}

		/// <summary>
		/// Warns when WMI reports reporting as installed but no instances were listed, names the
		/// report server services that are not running, and shows the main form's refresh button.
		/// </summary>
		void delayTick(object sender, EventArgs e)
		{
			
			// When called from CbEnableSsrsCheckedChanged the sender is the panel, the cast gives
			// null and the exception is swallowed, so stopping only happens for the timer.
			try
			{
				(sender as System.Windows.Forms.Timer).Stop();
			}
			catch { }
			if (cbReportURL.Items.Count == 0 && _reportingInstalled)
			{
				string sSvcNames = string.Empty;
				foreach (ServiceController sc in Services.GetServices("ReportServer"))
				{
					if (sc.Status != ServiceControllerStatus.Running)
					{
						sSvcNames = sSvcNames + sc.DisplayName + "\n";
					}
				}
				Global.MsgBox(this.ParentForm, string.Format("Could not find any active reportserver instances but found the following inactive services: \n{0} \nStart one of the services and refresh to retry.", sSvcNames));
				((this.ParentForm as Main)).btnRefresh.Visible = true;
			}
		}

		public override void PanelRefresh()
		{
			// LoadInstances only appends, so the old items have to be cleared first or entries
			// would repeat.
			cbReportURL.Items.Clear();
			LoadInstances();
		}

		/// <summary>
		/// Returns whether the wizard may continue. Validation runs when integration is required
		/// (checkbox hidden) or ticked; an unticked box clears all reporting Config variables and
		/// continues.
		/// </summary>
		public override bool FinishPanel()
		{
			var selected = cbReportURL.Text;
			_serviceUrl = selected.Trim('/');

			if ((cbEnableSSRS.Visible && cbEnableSSRS.Checked) || !cbEnableSSRS.Visible)
			{
				if (cbEnableSSRS.Visible && cbEnableSSRS.Checked && string.IsNullOrEmpty(_serviceUrl))
				{
					Global.MsgBox(this.ParentForm,
						  Global.GetString("REPORTSITE_INVALID_INTEGRATION"),
						  MsgBoxType.Warning);
					return false;
				}

				// Same misconfiguration guard as the Test button, applied only in local mode.
				if (_reportingInstalled && cbReportURL.Items.Count == 0 && LocalSSRS)
				{
					Global.MsgBox(this.ParentForm, Global.GetString("CONFIG_REPORT_SERVICE_HEADING"), Global.GetString("REPORTSITE_NOTRUNNING2"), MessageBoxButtons.OK);
					return false;
				}

				bool ok;
				bool canUseReportWebservice = true;
				// Credentials have to pass before any connection check runs.
				if (!SetWorkspaceUserVariables())
				{
					return false;
				}

				//Allow setting the service url even if not pass validation.
				if (LocalSSRS)
				{
					canUseReportWebservice = EnsureSqlReportingSvcIsRunning();

					if (!canUseReportWebservice)
					{
						SC_Trace.Write("Reporting service not started");
						ok = false;
					}
					else
					{
						ok = CheckReportingSvcConnection();
						SC_Trace.Write("Reporting service running");
					}
				}
				else
				{
					ok = CheckReportingSvcConnectionRemote();
					SC_Trace.Write("Reporting remote = " + ok);
				}

				if (!ok)
				{
					SC_Trace.Write("Report site not found");
					string msg = string.Empty;
					// Message parts come from the flags set by the check that just ran; the
					// authorisation or virtual-directory reason is appended after any site or URL
					// reason.
					if (LocalSSRS)
					{
						if (_invalidSiteName)
						{
							msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": " + Global.GetString("REPORTSITE_SITENAME_ERR");
							SourceCode.Install.Common.Classes.SC_Trace.Write(msg);
						}
						else if (_siteNotConfigured)
						{
							msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": " + Global.GetString("REPORTSITE_SITE_CONFIG_ERR");
							SourceCode.Install.Common.Classes.SC_Trace.Write(msg);
						}
						else if (_isSharepointIntegrated)
						{
							msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": " + Global.GetString("REPORTSITE_SP_INTEGRATED_ERR");
							SC_Trace.Write(msg);
						}
					}
					else if (_invalidUrl && RemoteSSRS)
					{
						msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": " + Global.GetString("REPORTSITE_INVALIDURL");
						SC_Trace.Write(msg);
					}

					if (!_userAuthorised)
					{
						msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": ";
						if (_reportingSvcException == null)
						{
							msg += Global.GetString("REPORTSITE_USER_ERR");
						}
						else
						{
							msg += _reportingSvcException.Message;
						}

						if (_workspaceInstalled)
						{
							msg += Environment.NewLine + "(" + Global.GetString("WEBSITE_SVCNAME") + " " + Config.GetVariable("[WORKSUSER]") + ")";
						}

						SC_Trace.Write(msg);
					}
					else if (_invalidVirtualDir)
					{
						SC_Trace.Write("Invalid virtual directory");
						msg = msg + Global.GetString("REPORTSITE_TESTFAIL") + ": " + Global.GetString("REPORTSITE_VDIR_ERR");
						SC_Trace.Write(msg);
					}

					// With no specific reason, the message depends on whether the local service
					// could be used.
					if (string.IsNullOrEmpty(msg))
					{
						if (!canUseReportWebservice)
						{
							msg += Global.GetString("REPORTSITE_SVC_NOT_RUN");
							SourceCode.Install.Common.Classes.SC_Trace.Write(msg);
						}
						else
						{
							msg += Global.GetString("CONFIG_REPORT_SERVICE");
							SourceCode.Install.Common.Classes.SC_Trace.Write(msg);
						}
					}

					// First failure: show the reason (skipped when the service could not be
					// started, since the user already saw that) and stay on the panel.
					if (!_reportSite)
					{
						if (canUseReportWebservice)
						{
							Global.MsgBox(this.ParentForm, Global.GetString("CONFIG_REPORT_SERVICE_HEADING"), msg,
									  MessageBoxButtons.OK);
						}
						
						_reportSite = true;
						this.ParentForm.Cursor = Cursors.WaitCursor;
						SC_Trace.Write("Validation failed: " + msg);
						return false;
					}

					// Second failure: warn once more only if validation is enabled, then store a
					// base URL found by treating the combo text as an IIS site name, and continue.
					msg = msg + Environment.NewLine + Environment.NewLine + Global.GetString("CONFIG_REPORT_SERVICE2");

					if (_validationEnabled)
					{
						Global.MsgBox(this.ParentForm, Global.GetString("CONFIG_REPORT_SERVICE_HEADING"), msg, MessageBoxButtons.OK);
						SC_Trace.Write(msg);
					}
					var webFunctions = new WebFunctions(SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
					var site = webFunctions.GetSiteURLfromID(webFunctions.GetSiteID(cbReportURL.Text));

					Config.SetVariable("[REPORTPORTSITEURL]", site); // assigned above if no error
					return true;
				}

				// The local check already wrote Config through SetVariables; remote mode writes it
				// here from the raw combo text.
				if (RemoteSSRS)
				{
					SetVariables(cbReportURL.Text);
				}
				((this.ParentForm as Main)).btnRefresh.Visible = false;
				return true;
			}
			else if (cbEnableSSRS.Visible && !cbEnableSSRS.Checked)
			{
				// Integration turned off: every reporting variable is cleared, including the
				// reports FQN, so later steps see no report server.
				Config.SetVariable("[REPORTPORTSITE]", string.Empty);
				Config.SetVariable("[REPORTSITENAME]", string.Empty);
				Config.SetVariable("[REPORTSERVERVDIR]", string.Empty);
				Config.SetVariable("[REPORTPORTSITEURL]", string.Empty);
				Config.SetVariable("[REPORTSITEPATH]", string.Empty);
				Config.SetVariable("[FULLREPORTSITEURL]", string.Empty);
				Config.SetVariable("[OOBREPORTSFQN]", string.Empty);

				(this.ParentForm as Main).btnRefresh.Visible = false;
				return true;
			}
			else
			{
				MsgBox.Show("Please fill in valid value or disable with checkbox");
				return false;
			}
		}

		/// <summary>
		/// Enables or disables the URL and credential panels together with the checkbox. Ticking it
		/// runs the instance check at once, because the timer in ActivatePanel is only started when
		/// the box is hidden.
		/// </summary>
		private void CbEnableSsrsCheckedChanged(object sender, EventArgs e)
		{
			pnlLocal.Enabled = cbEnableSSRS.Checked;
			pnlUser.Enabled = cbEnableSSRS.Checked;
			if (cbEnableSSRS.Checked)
			{
				delayTick(this, new EventArgs());
			}
		}


		/// <summary>
		/// Mimic textbox style of enabled/disabled
		/// </summary>
		private void cbReportURL_EnabledChanged_1(object sender, EventArgs e)
		{
			// Enabled: bordered 262x22 frame and white background. Disabled: borderless grey box
			// whose frame grows to 30 pixels high, with the font and docking reset.
			if (cbReportURL.Enabled)
			{
				panel1.BorderStyle = BorderStyle.FixedSingle;
				panel1.Size = new System.Drawing.Size(262, 22);
				cbReportURL.BackColor = System.Drawing.Color.White;
				cbReportURL.SelectionLength = 0;

			}

			else if (cbReportURL.Enabled == false)
			{
				panel1.BorderStyle = BorderStyle.None;
				cbReportURL.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
				panel1.BorderStyle = BorderStyle.None;
				panel1.Size = new System.Drawing.Size(262, 30);
				cbReportURL.Font = new System.Drawing.Font("Verdana", 9.25f);
				cbReportURL.Dock = DockStyle.Fill;
				cbReportURL.SelectionLength = 0;
			}
		}

		#endregion Methods

		#region ReportingServices Related

		/// <summary>
		/// Class to allow Prettifying of the SQLRS Webserver URL List
		/// </summary>
		private class ReportServerListItem
		{
			#region Fields

			/// <summary>
			/// One selectable endpoint built by LoadInstances. Its fields are read back by
			/// EnsureSqlReportingSvcIsRunning (WinSvcName) and CheckReportingSvcConnection (URL,
			/// Path, SiteName, WebsiteID, flags).
			/// </summary>
			public readonly bool IsSharepointIntegrated;
			public readonly string Path;
			public readonly string SiteName;
			public readonly string URL;
			public readonly string VirtualDir;
			public readonly bool WebIsConfigured;
			public readonly string WebsiteID;
			public readonly string WinSvcName;
			/// <summary>
			/// Major version of the instance; 9 selects the website-ID path and the IIS site
			/// checks.
			/// </summary>
			public readonly int WMIVersion;

			#endregion Fields

			#region Constructors

			public ReportServerListItem(string url, string virtualDirectory, string websiteID, string path, string siteName, bool webIsConfigured, bool spIntegrated, string winSvcName, int wmiVersion)
			{
				URL = url;
				VirtualDir = virtualDirectory;
				WebsiteID = websiteID;
				Path = path;
				SiteName = siteName;
				WebIsConfigured = webIsConfigured;
				IsSharepointIntegrated = spIntegrated;
				WinSvcName = winSvcName;
				WMIVersion = wmiVersion;
			}

			#endregion Constructors

			#region Methods

			/// <summary>
			/// Prettified up. Used for the Listbox
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				// The display text is also parsed later: its last '/' segment is taken as the
				// virtual directory. For newer instances SiteName holds the URL itself, so the
				// text is URL + "/" + VirtualDir.
				return SiteName + "/" + VirtualDir;
			}

			#endregion Methods
		}

		#endregion ReportingServices Related

		#region Component Designer generated code

		/// <summary>
		/// Disposes the designer container when present, then the base panel.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: builds the URL row, credential panel and enable checkbox, and wires the
		/// Test button, combo EnabledChanged, checkbox CheckedChanged and Load handlers. The
		/// checkbox starts hidden and the combo starts as a fixed list.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportSvcPanel));
			this.btnTest = new SC_Button.SC_Button();
			this.pnlLocal = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cbReportURL = new System.Windows.Forms.ComboBox();
			this.lblReportURL = new System.Windows.Forms.Label();
			this.lblau = new System.Windows.Forms.Label();
			this.pnlUser = new System.Windows.Forms.Panel();
			this.userlogon = new SourceCode.SetupManager.UI.Controls.UserLogon();
			this.cbEnableSSRS = new System.Windows.Forms.CheckBox();
			this.pnlLocal.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pnlUser.SuspendLayout();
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
			this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.lblInfo.Location = new System.Drawing.Point(22, 318);
			this.lblInfo.MaximumSize = new System.Drawing.Size(520, 51);
			this.lblInfo.MinimumSize = new System.Drawing.Size(500, 51);
			this.lblInfo.Size = new System.Drawing.Size(510, 51);
			// 
			// btnTest
			// 
			this.btnTest.BackColor = System.Drawing.Color.FromArgb(108, 125, 142);
			this.btnTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.btnTest.ButtonBorderMask = null;
			this.btnTest.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnTest.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnTest.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnTest.ButtonFocusImage")));
			this.btnTest.ButtonImage = null;
			this.btnTest.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnTest.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnTest.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnTest.ButtonUpBottomColour = System.Drawing.Color.White;
			this.btnTest.ButtonUpTopColour = System.Drawing.Color.White;
			this.btnTest.cursor = System.Windows.Forms.Cursors.Hand;
			this.btnTest.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnTest.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnTest.disabledFontForeColor = System.Drawing.Color.FromArgb(147, 155, 159);
			this.btnTest.enabled = true;
			this.btnTest.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnTest.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnTest.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnTest.HasBorder = true;
			this.btnTest.imagePadding = new System.Windows.Forms.Padding(0);
			this.btnTest.Location = new System.Drawing.Point(445, 3);
			this.btnTest.Margin = new System.Windows.Forms.Padding(0);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(77, 22);
			this.btnTest.TabIndex = 5;
			this.btnTest.text = "&Test";
			this.btnTest.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.BtnTestClick);
			// 
			// pnlLocal
			// 
			this.pnlLocal.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.pnlLocal.Controls.Add(this.panel1);
			this.pnlLocal.Controls.Add(this.btnTest);
			this.pnlLocal.Controls.Add(this.lblReportURL);
			this.pnlLocal.Controls.Add(this.lblau);
			this.pnlLocal.Location = new System.Drawing.Point(1, 77);
			this.pnlLocal.Name = "pnlLocal";
			this.pnlLocal.Size = new System.Drawing.Size(530, 31);
			this.pnlLocal.TabIndex = 70;
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.cbReportURL);
			this.panel1.Location = new System.Drawing.Point(176, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(264, 22);
			this.panel1.TabIndex = 74;
			// 
			// cbReportURL
			// 
			this.cbReportURL.BackColor = System.Drawing.Color.White;
			this.cbReportURL.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbReportURL.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbReportURL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbReportURL.Font = new System.Drawing.Font("Verdana", 9.25F);
			this.cbReportURL.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.cbReportURL.FormattingEnabled = true;
			this.cbReportURL.Location = new System.Drawing.Point(0, 0);
			this.cbReportURL.Name = "cbReportURL";
			this.cbReportURL.Size = new System.Drawing.Size(262, 22);
			this.cbReportURL.TabIndex = 1;
			this.cbReportURL.EnabledChanged += new System.EventHandler(this.cbReportURL_EnabledChanged_1);
			// 
			// lblReportURL
			// 
			this.lblReportURL.AutoSize = true;
			this.lblReportURL.BackColor = System.Drawing.Color.Transparent;
			this.lblReportURL.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblReportURL.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.lblReportURL.Location = new System.Drawing.Point(21, 6);
			this.lblReportURL.Name = "lblReportURL";
			this.lblReportURL.Size = new System.Drawing.Size(118, 14);
			this.lblReportURL.TabIndex = 58;
			this.lblReportURL.Text = "Web Service URL:";
			// 
			// lblau
			// 
			this.lblau.AutoSize = true;
			this.lblau.BackColor = System.Drawing.Color.Firebrick;
			this.lblau.Location = new System.Drawing.Point(172, 3);
			this.lblau.MaximumSize = new System.Drawing.Size(3, 22);
			this.lblau.MinimumSize = new System.Drawing.Size(3, 22);
			this.lblau.Name = "lblau";
			this.lblau.Size = new System.Drawing.Size(3, 22);
			this.lblau.TabIndex = 61;
			// 
			// pnlUser
			// 
			this.pnlUser.BackColor = System.Drawing.Color.Transparent;
			this.pnlUser.Controls.Add(this.userlogon);
			this.pnlUser.Location = new System.Drawing.Point(21, 112);
			this.pnlUser.Name = "pnlUser";
			this.pnlUser.Size = new System.Drawing.Size(509, 165);
			this.pnlUser.TabIndex = 7;
			// 
			// userlogon
			// 
			this.userlogon.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.userlogon.ButtonText = null;
			this.userlogon.Evaluate = true;
			this.userlogon.ExistingLabel = null;
			this.userlogon.Location = new System.Drawing.Point(-41, -4);
			this.userlogon.Name = "userlogon";
			this.userlogon.Password = "<ENCRYPTED_PASSWORD_PLACEHOLDER>";
			this.userlogon.PasswordLabel = null;
			this.userlogon.PwdLabelLocation = new System.Drawing.Point(42, 72);
			this.userlogon.ShowExistingCheckbox = false;
			this.userlogon.Size = new System.Drawing.Size(543, 96);
			this.userlogon.TabIndex = 0;
			this.userlogon.TestIncorrectPassword = "Incorrect Password, please enter a valid Password.";
			this.userlogon.TestInvalidUser = "Incorrect User Name, please enter a valid User Name.";
			this.userlogon.TestMessageSuccess = "User Name and Password is correct.";
			this.userlogon.Text = "userlogon";
			this.userlogon.Title = null;
			this.userlogon.UseExistingCredentials = false;
			this.userlogon.User = SourceCode.SetupManager.Configs.belbera.belbera.EXCHANGE_INDEX;
			this.userlogon.UserLabel = null;
			this.userlogon.UserLabelLocation = new System.Drawing.Point(42, 40);
			// 
			// cbEnableSSRS
			// 
			this.cbEnableSSRS.AutoSize = true;
			this.cbEnableSSRS.BackColor = System.Drawing.Color.Transparent;
			this.cbEnableSSRS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbEnableSSRS.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cbEnableSSRS.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.cbEnableSSRS.Location = new System.Drawing.Point(24, 53);
			this.cbEnableSSRS.Name = "cbEnableSSRS";
			this.cbEnableSSRS.Size = new System.Drawing.Size(273, 20);
			this.cbEnableSSRS.TabIndex = 73;
			this.cbEnableSSRS.Text = "Enable Reporting Services Integration";
			this.cbEnableSSRS.UseVisualStyleBackColor = false;
			this.cbEnableSSRS.Visible = false;
			this.cbEnableSSRS.CheckedChanged += new System.EventHandler(this.CbEnableSsrsCheckedChanged);
			// 
			// ReportSvcPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.Controls.Add(this.pnlUser);
			this.Controls.Add(this.cbEnableSSRS);
			this.Controls.Add(this.pnlLocal);
			this.Name = "ReportSvcPanel";
			this.Load += new System.EventHandler(this.ReportSvcPanelLoad);
			this.Controls.SetChildIndex(this.pnlLocal, 0);
			this.Controls.SetChildIndex(this.cbEnableSSRS, 0);
			this.Controls.SetChildIndex(this.pnlUser, 0);
			this.Controls.SetChildIndex(this.lblHeading, 0);
			this.Controls.SetChildIndex(this.lblInfo, 0);
			this.pnlLocal.ResumeLayout(false);
			this.pnlLocal.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.pnlUser.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Component Designer generated code


        private System.ComponentModel.IContainer components;
        public SC_Button.SC_Button btnTest;
        private System.Windows.Forms.Panel pnlLocal;
        private System.Windows.Forms.Label lblReportURL;
        private System.Windows.Forms.Label lblau;
        private System.Windows.Forms.Panel pnlUser;
        private System.Windows.Forms.CheckBox cbEnableSSRS;
        /// <summary>
        /// Credential input. Its Password may hold encrypted or plain text, which is why every read
        /// goes through DecryptPass.
        /// </summary>
        private SourceCode.SetupManager.UI.Controls.UserLogon userlogon;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Holds either a selected ReportServerListItem or free text. Code that cares checks
        /// SelectedItem's type, because typed text leaves SelectedItem null.
        /// </summary>
        private System.Windows.Forms.ComboBox cbReportURL;

      
    }
}
