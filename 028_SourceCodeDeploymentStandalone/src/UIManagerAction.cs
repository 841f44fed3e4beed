/*
 * Opens a package wizard against a host server, using a token the caller has already acquired,
 * either to build a package from the server's content or to deploy an existing package. Both
 * public actions run through ExecuteManagerAction. It opens a connection from the stored endpoint
 * and bearer token, and registers that connection in the shared service container while it runs.
 * It then checks user rights and the host version, creates a fresh session and wizard, and hands
 * them to a page-building callback. Dispose only drops the stored references.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.Standalone.Configuration;
using SourceCode.Deployment.Standalone.Exceptions;
using SourceCode.Deployment.Standalone.Objects;
using SourceCode.Deployment.Standalone.Properties;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Management.Controls;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.SnapIns.K2Management.Preferences;
using System;
using System.ComponentModel.Design;
using System.Security.Principal;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace SourceCode.Deployment.Standalone
{
    internal class UIManagerAction: IDisposable
    {
        #region Fields
        private bool disposedValue = false;
        #endregion

        #region Constructors
		private UIManagerAction()
		{
		}
		/// <summary>
		/// The two null checks run before any property is set, so a rejected argument leaves
		/// nothing assigned; the token is kept only in its prefixed AuthData form.
		/// </summary>
		public UIManagerAction(EndPoint endPoint, AuthenticationResult result, string aadSecurityLabel, IServiceContainer serviceContainer, IWin32Window parent): this()
		{
			if (serviceContainer == null)
			{
				throw new ArgumentNullException("serviceContainer");
			}
			if (endPoint == null)
			{
				throw new ArgumentNullException("endPoint");
			}
			ServiceContainer = serviceContainer;
			EndPoint = endPoint;
			UserID = result.UserInfo.DisplayableId;
			// For an access token "abc" this stores "bearer abc", which GetConnectionString passes
			// on unchanged as the builder's AuthData.
			AuthData = "bearer " + result.AccessToken;
			Parent = parent;
            AADSecurityLabel = aadSecurityLabel;
        }
        #endregion

        #region Properties
        public IServiceContainer ServiceContainer { get; private set; }
        public EndPoint EndPoint { get; private set; }
        public string UserID { get; private set; }
        public string AADSecurityLabel { get; private set; }
        public string AuthData { get; private set; }
        public IWin32Window Parent { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a two-page wizard, a start page followed by a content tree over the session's
        /// model, after tagging the model with the package tool marker and the current platform.
        /// </summary>
        public void CreatePackage()
		{
            ExecuteManagerAction((session, service) =>
			{
				Model baseModel = (Model)session.Model;
				baseModel.ModelProperties["PackageTool"] = 1.ToString();
				// The platform is stored as the enum's integer text, taken from the server's
				// environment settings through GetCurrentPlatform.
				baseModel.ModelProperties["PackagePlatform"] = ((int)UIManagerAction.GetCurrentPlatform(session)).ToString();
				using (ModelView modelView = new ModelView(baseModel, baseModel))
				{
					ModelTreeControl packageContentPage = new ModelTreeControl(modelView, UIDisplayOptions.EnableAutoChildCheck | UIDisplayOptions.HideCheckboxes | UIDisplayOptions.HideActionColumn);
					packageContentPage.SetModel(modelView);
					packageContentPage.Text = Resources.CreatePackage;
					packageContentPage.Description = Resources.PackageContentTopDescr;
					packageContentPage.HelpID = 70005;
					// The page can advance only when both async services exist and are available,
					// the tree's model is a ModelView with no errors, neither service is
					// processing, session validation is idle and the tree holds at least one node;
					// a missing service or a non-ModelView model yields false.
					packageContentPage.ValidatetFunc = delegate
					{
						IAsyncTaskManagerService asyncTaskManagerService = packageContentPage.GetService<IAsyncTaskManagerService>();
						IAnalyseAsyncQueueService analyseAsyncQueueService = packageContentPage.GetService<IAnalyseAsyncQueueService>();
						if (asyncTaskManagerService != null && asyncTaskManagerService.IsAvailable && analyseAsyncQueueService != null && analyseAsyncQueueService.IsAvailable)
						{
							ModelView treeModelView = packageContentPage.TreeView.Model as ModelView;
							if (treeModelView != null)
							{
                                return !treeModelView.HasErrors && (!asyncTaskManagerService.IsProcessing && !analyseAsyncQueueService.IsProcessing) && (!session.ValidationInProgress && packageContentPage.TreeView.AllNodes.Any<TreeNodeAdv>());
							}
						}
						return false;
					};
					packageContentPage.RegisterCommandHandlers(new ValidationDetailsCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick));
					packageContentPage.RegisterCommandHandlers(new AddItemCommandHandler());
					packageContentPage.RegisterCommandHandlers(new RemoveCommandHandler());
					packageContentPage.RegisterCommandHandlers(new AnalyseCommandHandler());
					packageContentPage.RegisterCommandHandlers(new VariablesCommandHandler());
					packageContentPage.RegisterCommandHandlers(new SetAsDefaultFormCommandHandler());
					packageContentPage.RegisterCommandHandlers(new CountCommandHandler());
					packageContentPage.RegisterCommandHandlers(new ContentSmartObjectDataCommandHandler());
					packageContentPage.RegisterCommandHandlers(new PackageByRefCommandHandler());
					bool flag = false;
                    // Holding left Shift, K and 2 while the dialog is being built adds a filter
                    // handler and makes the start page offer signing; the keys are read once, not
                    // while the wizard runs.
                    if (Keyboard.IsKeyDown(System.Windows.Forms.Keys.LShiftKey) && Keyboard.IsKeyDown(System.Windows.Forms.Keys.K) && Keyboard.IsKeyDown(System.Windows.Forms.Keys.D2))
					{
						packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(true));
						flag = true;
					}
					packageContentPage.TreeView.AsyncExpanding = false;
					string defaultLocation = ConfigurationManager.DefaultLocation;
					ModelStartPage item = flag ? new ModelStartPage(UIModelStartDisplayOptions.EnableSigning) : new ModelStartPage(UIModelStartDisplayOptions.None);
					item.HelpID = 70005;
					// A blank configured location is ignored, so the start page keeps its own
					// OriginalLocation.
					if (!string.IsNullOrWhiteSpace(defaultLocation))
					{
						item.OriginalLocation = defaultLocation;
					}
					// Pages are added in wizard order, so the start page comes before the content
					// tree.
					service.Pages.Add(item);
					service.Pages.Add(packageContentPage);
					// The dialog is modal and runs inside the using block, so modelView is
					// disposed only after the wizard closes.
					service.GetRequiredService<IUIFrameworkService>().ShowDialog(service, Parent);
				}
			});
		}

		/// <summary>
		/// Builds a three-page deployment wizard: package selection, a content tree that starts
		/// with no model and hides data, then a summary.
		/// </summary>
		public void DeployPackage()
		{
            ExecuteManagerAction((session, service) =>
			{
				ModelTreeControl packageContentPage = new ModelTreeControl((ModelView)null, UIDisplayOptions.HideData);
				packageContentPage.Text = Resources.DeployPackage;
				packageContentPage.Description = Resources.DeployPackageDescr;
				packageContentPage.HelpID = 70007;

				// Returns false while either async service is processing, the tree is still
				// initialising, or a comparison or deployment is running. When analysis is on and
				// the model is a ModelView, it also needs no errors, at least one active item and
				// no pending analysis. Otherwise one active item is enough; for example, with
				// NoAnalyze set and three active items it returns true even if the model has
				// errors.
				packageContentPage.ValidatetFunc = delegate
				{
					IAsyncTaskManagerService asyncTaskManagerService = packageContentPage.GetService<IAsyncTaskManagerService>();
					IAnalyseAsyncQueueService analyseAsyncQueueService = packageContentPage.GetService<IAnalyseAsyncQueueService>();
					if (asyncTaskManagerService != null && asyncTaskManagerService.IsAvailable && analyseAsyncQueueService != null && analyseAsyncQueueService.IsAvailable)
					{
						IPackageInfoService requiredService = packageContentPage.GetRequiredService<IPackageInfoService>();
						ModelView modelView = packageContentPage.TreeView.Model as ModelView;
						if (asyncTaskManagerService.IsProcessing || analyseAsyncQueueService.IsProcessing || !packageContentPage.InitializationComplete || session.ComparisonInProgress || session.DeploymentInProgress)
						{
							return false;
						}
						if (!session.NoAnalyze && modelView != null)
						{
							return !modelView.HasErrors && requiredService.ActiveItemCount > 0 && !modelView.RequireAnalysis;
						}
						if (requiredService.ActiveItemCount > 0)
						{
							return true;
						}
					}
					return false;
				};
				packageContentPage.RegisterCommandHandlers(new ConfigureListSettingCommandHandler());
				packageContentPage.RegisterCommandHandlers(new ConfigureCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick, UICommands.Configure));
				packageContentPage.RegisterCommandHandlers(new AnalyseCommandHandler(true));
				packageContentPage.RegisterCommandHandlers(new VariablesCommandHandler(true));
				packageContentPage.RegisterCommandHandlers(new DeploymentCheckCommandHandler());
				packageContentPage.RegisterCommandHandlers(new ConflictCommandHandler());
				packageContentPage.RegisterCommandHandlers(new ChangeValueCommandHandler());
				packageContentPage.RegisterCommandHandlers(new CountCommandHandler());
				bool flag = false;
                // The same key combination enables both filter options and passes option value 1
                // to the selection page; without it both are off and the value is 0.
                if (Keyboard.IsKeyDown(System.Windows.Forms.Keys.LShiftKey) && Keyboard.IsKeyDown(System.Windows.Forms.Keys.K) && Keyboard.IsKeyDown(System.Windows.Forms.Keys.D2))
				{
					packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(true, true));
					flag = true;
				}
				else
				{
					packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(false, false));
				}
				// Loading on demand and async expanding are switched off, so the tree expands
				// synchronously.
				packageContentPage.TreeView.LoadOnDemand = false;
				packageContentPage.TreeView.AsyncExpanding = false;
				DeploySelectPackage page = new DeploySelectPackage((UIDeploySelectPageOptions)(flag ? 1 : 0))
				{
					Text = Resources.DeploySelectPackage,
					HelpID = 70007
				};
				DeploySummary item = new DeploySummary
				{
					Text = Resources.DeploySummary,
					HelpID = 70007
				};
				service.Pages.Add(page);
				service.Pages.Add(packageContentPage);
				service.Pages.Add(item);
				service.GetRequiredService<IUIFrameworkService>().ShowDialog(service, Parent);
			});
		}
        /// <summary>
        /// Builds a non-integrated, primary-login connection string from the endpoint, bearer
        /// AuthData, user id and security label, with KeepAlive set to 30.
        /// </summary>
        internal string GetConnectionString()
		{
			SCConnectionStringBuilder sCConnectionStringBuilder = new SCConnectionStringBuilder();
			string result;
			try
			{
				sCConnectionStringBuilder.AuthData = AuthData;
				sCConnectionStringBuilder.Host = EndPoint.Host;
				sCConnectionStringBuilder.Port = (uint)EndPoint.Port;
				sCConnectionStringBuilder.IsPrimaryLogin = true;
				sCConnectionStringBuilder.Integrated = false;
				sCConnectionStringBuilder.UserID = UserID;
                sCConnectionStringBuilder.SecurityLabelName = AADSecurityLabel;

                sCConnectionStringBuilder.KeepAlive = 30;
				result = sCConnectionStringBuilder.ToString();
			}
			finally
			{
				sCConnectionStringBuilder.UserID = string.Empty;
				sCConnectionStringBuilder.Password = string.Empty;
				sCConnectionStringBuilder = null;
			}
			return result;
		}
        /// <summary>
        /// Disposal runs in reverse order of creation: wizard, session, connection, then manager.
        /// The connection service is removed in the finally block even when the rights check fails,
        /// the version check throws or the action throws. If the rights check fails, no session is
        /// created; a null action still creates a session and wizard and checks the version, then
        /// returns.
        /// </summary>
        internal void ExecuteManagerAction(Action<ISession, IWizardHostService> action)
		{
			using (PackageDeploymentManager packageDeploymentManager = new PackageDeploymentManager(ServiceContainer))
			{
				using (BaseAPIConnection baseAPIConnection = packageDeploymentManager.CreateConnection())
				{
					baseAPIConnection.Open(GetConnectionString());
					// The connection is registered only after Open succeeds, so a failed Open
					// never adds it and never reaches the removal in the finally block.
					ServiceContainer.AddService(typeof(IHostServerConnectionService), new HostServerConnectionService(baseAPIConnection));
					try
					{
						string sessionUsername = string.Empty;
						using (WindowsIdentity.GetCurrent())
						{
							// This Windows account name is only a starting value;
							// ValidateUserRights replaces it through the ref parameter before the
							// session name is built.
							sessionUsername = WindowsIdentity.GetCurrent().Name;
						}
						if (ValidateUserRights(packageDeploymentManager, ref sessionUsername))
						{
							// The session name is the label:user name, an underscore and the
							// current UTC time, for example "lbl:jo" plus "_" plus the timestamp;
							// any session already using that name is closed first.
							string text = string.Format("{0}_{1}", sessionUsername, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
							packageDeploymentManager.CloseSession(text);
							using (ClientSession clientSession = packageDeploymentManager.CreateSession(text))
							{
								// A host and local version mismatch throws
								// IncorrectVersionException here, before any wizard is created.
								EnsureVersionSupported(clientSession);
								using (IWizardHostService wizardHostService = UIManagerService.CreateWizard(clientSession))
								{
									wizardHostService.CalculateSize = true;
									clientSession.ServiceProvider = wizardHostService;
									// The NoAnalyze option comes from the advanced-mode
									// preference.
									clientSession.SetOption("NoAnalyze", PreferencesContainer.Instance.AdvancedMode);
									if (action == null)
									{
										return;
									}
									action(clientSession, wizardHostService);
								}
							}
						}
					}
					finally
					{
						ServiceContainer.RemoveService(typeof(IHostServerConnectionService));
					}
				}
			}
		}
        internal bool ValidateUserRights(PackageDeploymentManager manager, ref string sessionUsername)
		{
			manager.ValidateUserRights();
			sessionUsername = String.Format(CultureInfo.CurrentCulture, "{0}:{1}", AADSecurityLabel, UserID);
			try
			{
				manager.GetOAuthTokenByFQN(sessionUsername, this.EndPoint.AADResourceID, ConfigurationManager.ADDResourceAudience, false);
			}
			catch (AuthenticationException exception)
			{
                IUIFrameworkService service = ServiceContainer.GetRequiredService<IUIFrameworkService>();
				service.ShowMessage(Resources.error_OAuthAuthRequired, Resources.error_OAuthAuthRequired_Heading, ExtendedMessageBoxButtons.OK, Parent);
				Uri authorizationUri;
				// The exception's CustomData is opened with the default handler only when it
				// parses as an absolute http or https URI; any other value just shows the message.
				if (Uri.TryCreate(exception.CustomData, UriKind.Absolute, out authorizationUri)
					&& (authorizationUri.Scheme == Uri.UriSchemeHttps || authorizationUri.Scheme == Uri.UriSchemeHttp))
				{
					Process.Start(authorizationUri.AbsoluteUri);
				}

				return false;
			}
			catch (NullReferenceException)
            {
                IUIFrameworkService service = ServiceContainer.GetRequiredService<IUIFrameworkService>();

				service.ShowError(Resources.error_UnexpectedError, string.Empty, string.Empty, Parent);

				return false;
			}
			return !CheckAnyDeniedCategoriesAndDataForUser(manager);
		}
        /// <summary>
        /// Returns true after showing a modal dialog that lists the denied items, and false without
        /// any dialog when the list is empty; a null manager throws.
        /// </summary>
        internal static bool CheckAnyDeniedCategoriesAndDataForUser(PackageDeploymentManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}
			var deniedItems = manager.GetCategoriesAndDataWithoutRights(false);
			if (deniedItems.Any<TypeRef>())
			{
				using (IDialogHostService dialogHostService = UIManagerService.CreateDialog())
				{
					dialogHostService.CalculateSize = true;
					dialogHostService.Page = new DeniedCategoriesAndData(deniedItems, "view");
					dialogHostService.DialogButtons = DialogButtons.OK;
					dialogHostService.HelpDirectUrl = "https://docs.example/help/PandD/Rights/Authorization";
					dialogHostService.ShowDialog();
				}
				return true;
			}
			return false;
		}
        /// <summary>
        /// Only major and minor parts are compared. For example, host 5.3.1200 against local
        /// 5.3.1000 reduces to 5.3 on both sides and passes, while host 5.4 against local 5.3
        /// throws with 5.4.
        /// </summary>
        internal static void EnsureVersionSupported(ISession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}
			Version revisedVersion = GetRevisedVersion(session.GetHostVersion());
			Version revisedVersion2 = GetRevisedVersion(ConfigurationManager.LocalVersion);
			if (!revisedVersion.Equals(revisedVersion2))
			{
				throw new IncorrectVersionException(revisedVersion);
			}
		}

		private static Version GetRevisedVersion(Version version)
		{
			// The build and revision parts are dropped, so a version with only major and minor set
			// still reduces cleanly.
			return new Version(version.Major, version.Minor);
		}
		/// <summary>
		/// Reads the Platform property of the Default environment under the environment settings
		/// and returns Online only when its value is exactly "2". A null context, a non-ComplexType
		/// result, a missing property or any other value all give OnPremise.
		/// </summary>
		internal static PackagePlatform GetCurrentPlatform(IQueryContext context)
		{
			if (context != null)
			{
				using (TypeRef typeRef = new TypeRef("Environment", "urn:SourceCode/EnvironmentSettings", null))
				{
					using (TypeRef typeRef2 = new TypeRef("Default", "urn:SourceCode/EnvironmentSettings/Environments", typeRef))
					{
						IResult result = context.GetItem(GetItemOptions.CreateInclude(typeRef2, GetOptionFlags.Properties));
						ComplexType complexType = result.Result as ComplexType;
						if (complexType != null)
						{
							Property member = complexType.GetMember<Property>("Platform", null);
							if (member != null)
							{
								string value = member.GetValue();
								if (!string.IsNullOrEmpty(value) && value.Equals("2"))
								{
									return PackagePlatform.Online;
								}
							}
						}
					}
				}
			}
			return PackagePlatform.OnPremise;
		}
		/// <summary>
		/// The first call clears every stored reference and sets disposedValue, so later calls do
		/// nothing; none of the cleared objects is itself disposed here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                EndPoint = null;
                UserID = null;
                AuthData = null;
                AADSecurityLabel = null;
                ServiceContainer = null;
                Parent = null;
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
