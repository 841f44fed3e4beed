/*
 * Hosts a wizard page that runs a package deployment and shows each item's outcome in a tree with
 * status, duration and retry columns. When the page is activated it waits for the next idle event,
 * builds the SummaryView model, subscribes to the session as an observer and starts deployment on
 * a background delegate. OnNext, OnError and OnCompleted then update nodes, the total duration and
 * the UI state. After deployment the user can double-click a failed node for details, retry failed
 * forms and their dependents, save a log, or launch the default item's runtime URL on Finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using IServiceProvider = System.IServiceProvider;

namespace SourceCode.Management.Controls
{
	public partial class DeploySummary : UserControl, IPage, IServiceProvider, IWizardPage, IObserver<DeploymentResult>, ISpinnerHost
	{
		private IServiceProvider _provider;
		private IDialogHostService _hostService;
		private IUIFrameworkService _uiService;
		private IAsyncTaskManagerService _uiAsyncService;
		private SourceCode.Deployment.Management.Session _session;
		/// <summary>
		/// Subscription handle returned by _session.Subscribe; disposing it stops result
		/// notifications, and several methods test it for null to tell whether a subscription is
		/// still open.
		/// </summary>
		private IDisposable _observerSession;
		private SummaryView _viewModel;
		private bool _hasError;
		/// <summary>
		/// Running sum of the Duration of every result matched to a tree node in OnNext; it becomes
		/// the duration of the root and post-deployment results.
		/// </summary>
		private TimeSpan _totalDuration;
		/// <summary>
		/// Set only once the tree model is built; it gates ValidateAccept and whether SpinnerActive
		/// may be switched off.
		/// </summary>
		private bool _modelLoaded;
		private Action _synchroniseDeployment;
        private DateTime deployedTime = DateTime.Now;

        public DeploySummary()
		{
			InitializeComponent();

			_totalDuration = new TimeSpan();
		}

		/// <summary>
		/// True when at least one visible node has a result that is not Success, which decides
		/// whether the Retry column is shown.
		/// </summary>
		private bool AnyFailedNodesInTree => FailingDeploymentResults.Any();

		/// <summary>
		/// A node counts only if it has an underlying item and a result; any status other than
		/// Success, including None, is treated as failing.
		/// </summary>
		private IEnumerable<DeploymentResult> FailingDeploymentResults => _viewModel.AllVisibleNodes
			.OfType<SummaryViewNodeBase>()
			.Where(x => x.UnderlyingItem != null)
			.Select(x => x.DeploymentResult)
			.Where(x => x != null && x.Result != DeploymentResultStatus.Success);

		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Shows details only for nodes whose result is Fail: the title names the source item and
		/// its type, or uses a fixed text when there is no source, and the exception is shown if
		/// one was recorded, otherwise the message.
		/// </summary>
		private void tvSummary_NodeMouseDoubleClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			if (e.Node != null && e.Node.Tag is SummaryViewNodeBase)
			{
				DeploymentResult dr = ((SummaryViewNodeBase)e.Node.Tag).DeploymentResult;
				if (dr?.Result == DeploymentResultStatus.Fail)
				{
					string title = null;
					if (dr.Source is ComplexType)
						title = String.Format(CultureInfo.CurrentCulture, Resources.DeploySummaryErrorWithoutMessage, SummaryViewComplexTypeNode.GetDisplayNameFromItem((ComplexType)dr.Source), UIModelConstants.GetItemType(dr.Source));
					else if (dr.Source != null)
						title = String.Format(CultureInfo.CurrentCulture, Resources.DeploySummaryErrorWithoutMessage, dr.Source.Name, UIModelConstants.GetItemType(dr.Source));
					else
						title = Resources.DeploymentSummaryDetailsNoTitle;

					if (dr.Exception != null)
						_uiService.ShowError(dr.Exception, title, FindForm());
					else
						_uiService.ShowError(title, dr.Message, string.Empty, FindForm());
				}
			}
			// Marked handled whatever the node, so the tree does not run its own double-click
			// handling.
			e.Handled = true;
		}

		private void btnSaveLog_Click(object sender, EventArgs e)
		{
		    saveLogFileDialog.ShowDialog();
        }

        /// <summary>
        /// Writes the log once the user confirms a file name; a .csv extension, compared
        /// case-insensitively, selects the CSV writer, and any other extension gets the text
        /// writer, which also records the model name, the current Windows user name and the UTC
        /// time.
        /// </summary>
        private void saveFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            var ext = Path.GetExtension(saveLogFileDialog.FileName);
            using (var output = new StreamWriter(saveLogFileDialog.FileName))
            {
                if (ext.Equals(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    (new CSVDeploymentResultWriter()).WriteResults(output, _session.DeploymentResults);
                }
                else
                {
                    using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                    {
                        (new TextDeploymentResultWriter(_session.Model.Name, identity.Name, DateTime.UtcNow)).WriteResults(output, _session.DeploymentResults);
                    }
                }
            }
        }
		/// <summary>
		/// Resolves the services and the deployment session once from the parent provider and
		/// clears the UI dirty flag; passing null drops the host, async and session references.
		/// </summary>
		public void SetProvider(IServiceProvider parentProvider)
		{
			_provider = parentProvider;
			if (_provider != null)
			{
				_hostService = _provider.GetRequiredService<IDialogHostService>();
				_uiService = _provider.GetRequiredService<IUIFrameworkService>();
				_uiAsyncService = _provider.GetService<IAsyncTaskManagerService>();
				_session = _provider.GetRequiredService<SourceCode.Deployment.Management.Session>();
				_uiService.SetUIDirty(false);
			}
			else
			{
				_hostService = null;
				_uiAsyncService = null;
				_session = null;
			}
		}

		/// <summary>
		/// Puts the page title into the deploying state and turns on the wait cursor; the real work
		/// starts later in Application_Idle.
		/// </summary>
		public void Activate()
		{
			_modelLoaded = false;

			Text = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", Resources.DeployPackage, string.Format(CultureInfo.CurrentCulture, Resources.DeployDeploying, _session.Model.Name));
			if (_uiAsyncService != null)
				_uiAsyncService.Activate();
			UseWaitCursor = true;

			// We load the ViewModel on the idle event so the user still sees the spinner, we also then dont have to call Application.DoEvents
			Application.Idle += Application_Idle;
		}

		protected override void OnLoad(EventArgs e)
		{
			// The spinner is turned on before the model exists; SpinnerActive accepts true at any
			// time.
			SpinnerActive = true;
			base.OnLoad(e);
		}

		/// <summary>
		/// Stops the async service, ends the result subscription and detaches the tree model when
		/// the page is left.
		/// </summary>
		public void Deactivate()
		{
			tvSummary.Model = null;
			if (_uiAsyncService != null)
			{
				_uiAsyncService.Deactivate();
			}
			if (_observerSession != null)
				_observerSession.Dispose();
			_observerSession = null;

			var disposableModel = tvSummary.Model as IDisposable;
			tvSummary.Model = null;
			if (disposableModel != null)
				disposableModel.Dispose();
		}

		public bool IsDirty
		{
			get { return false; }
		}

		/// <summary>
		/// Returns false while anything is still running: a deployment in progress is asked to
		/// cancel, and an open subscription is disposed. True is returned only when neither is the
		/// case, so the host may close.
		/// </summary>
		public bool Cancel()
		{
			this.GetRequiredService<IDialogHostService>().SpinnerText = "Cancelling deployment...";

			if (_session.DeploymentInProgress)
			{
				_session.CancelDeploy();
				return false;
			}
			else
			{
				if (_observerSession != null)
				{
					_observerSession.Dispose();
					_observerSession = null;
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// When the launch box is ticked and a default node exists, finds the environment setting
		/// field whose IsDefault value is true and builds the URL from its FieldValue, the path
		/// from GetAppendURL and the escaped item name. Only absolute http or https URLs are
		/// launched; any other URL raises an ArgumentException, which the Win32Exception handler
		/// does not catch. If the launch itself fails with a Win32Exception, explorer.exe is
		/// started with the unescaped name instead.
		/// </summary>
		public bool Finish()
		{
			if (chkBoxLaunchDefault.Checked && _viewModel.DefaultNode != null)
			{
				string RuntimeURL = string.Empty;
				string appendiURL = string.Empty;

				// Get the RuntimeURL from the Envioronment setting
				var _SmartFormRuntimeUrl = _session.FindItems(QueryItemOptions.Create(new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef("SmartForms Runtime URL", "urn:SourceCode/EnvironmentSettings", new TypeRef("Field", "urn:SourceCode/EnvironmentSettings"))))).Result;

				if (_SmartFormRuntimeUrl != null)
					foreach (var smartformURLUsage in _SmartFormRuntimeUrl)
					{
						var isDefault = _session.GetItem(GetItemOptions.Create(new PropertyRef(smartformURLUsage, "IsDefault", new TypeRef(DataType.Bool)))).Result;
						if (isDefault != null && isDefault is Property && (bool)((Property)isDefault).Value.GetValueRefFromReference().Value)
						{
							var runtime = _session.GetItem(GetItemOptions.Create(new PropertyRef(smartformURLUsage, "FieldValue", new TypeRef(DataType.String)))).Result;
							if (runtime != null && runtime is Property)
							{
								RuntimeURL = ((Property)runtime).Value.GetValueRefFromReference().Value.ToString();
								break;
							}
						}
					}

				var dNode = _viewModel.DefaultNode.UnderlyingItem as ComplexType;
				string type = UIModelConstants.GetItemType(dNode);
				appendiURL = GetAppendURL(type, RuntimeURL);
				try
				{
					var FormName = EscapeSmartFormName(dNode.Name);
					var url = (RuntimeURL + appendiURL + FormName).Trim();

					System.Uri uri;
					if (System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)
						&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
					{
						Process.Start(url);
					}
					else
					{
						throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidUrl, url));
					}
				}
				catch (Win32Exception)
				{
					Process.Start(new ProcessStartInfo("explorer.exe", (RuntimeURL + appendiURL + dNode.Name).Trim()));
				}
			}
			return true;
		}
		public string Description
		{
			get { return null; }
			set { }
		}

		public int HelpID { get; set; }

		public bool SetMinimumSizeToInitialSize { get; set; }

		public bool ValidateAccept()
		{
			// Accept is allowed only after the tree is loaded and no deployment is running.
			return !_session.DeploymentInProgress && _modelLoaded;
		}

		public object GetService(Type serviceType)
		{
			if (_provider != null)
				return _provider.GetService(serviceType);
			return null;
		}

		#region IObserver<DeploymentResult> Members
		void IObserver<DeploymentResult>.OnCompleted()
		{
			// Sets one overall result on the first top-level node and the post-deployment node:
			// Fail carrying the message of the first failing node if any exists, otherwise
			// Success, with the accumulated total duration in both cases.
			var rootNode = (SummaryViewNodeBase)_viewModel.RootNode.Nodes[0];

			// Set the root node with the result of the deployment
			var postDeployTreeNode = _viewModel.PostDeploymentNode;
			DeploymentResult result = null;
			DeploymentResult drFail = FailingDeploymentResults.FirstOrDefault();
			if (drFail != null)
			{
				result = new DeploymentResult(DeploymentResultStatus.Fail, drFail.Message);
			}
			else
			{
				result = new DeploymentResult(DeploymentResultStatus.Success);
			}
			result.Duration = _totalDuration;
			rootNode.SetDeploymentResult(result);
			postDeployTreeNode.SetDeploymentResult(result);

			if (_observerSession != null)
			{
				_observerSession.Dispose();
				_observerSession = null;
			}
			SetUIState(true, result.Result);
			SpinnerActive = false;
			UseWaitCursor = false;
			_hostService.RefreshButtonState();
		}

		/// <summary>
		/// Observer callbacks can arrive off the UI thread, so the call is re-posted through
		/// BeginInvoke and the rest runs only on the control's thread.
		/// </summary>
		private void SetUIState(bool enabled, DeploymentResultStatus status)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<bool, DeploymentResultStatus>(SetUIState), enabled, status);
				return;
			}

			// The launch checkbox is shown and ticked only after a successful deployment that has
			// a default node.
			if (_viewModel.DefaultNode != null && status == DeploymentResultStatus.Success)
			{
                chkBoxLaunchDefault.Text = Resources.LaunchDefaultText;
				chkBoxLaunchDefault.Checked = true;
				chkBoxLaunchDefault.Visible = true;
			}

            if (status == DeploymentResultStatus.Fail)
            {
                Text = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", Resources.DeployPackage, string.Format(CultureInfo.CurrentCulture, Resources.DeployDeployedWithErrors, _session.Model.Name));
            }
            else if (status == DeploymentResultStatus.Success)
            {
                Text = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", Resources.DeployPackage, string.Format(CultureInfo.CurrentCulture, Resources.DeployDeployedSuccessfully, _session.Model.Name));
            }

			if (_viewModel.DefaultNode != null && status == DeploymentResultStatus.Fail)
			{
				_viewModel.RootNode.Nodes[0].StatusImage = UIModelConstants.ConflictErrorImage;
			}

			bool anyFailedNodesInTree = AnyFailedNodesInTree;
			// The Retry column appears exactly when some node is failing, and the name column is
			// then resized to fill what is left.
			if (cRetry.IsVisible != anyFailedNodesInTree)
				cRetry.IsVisible = anyFailedNodesInTree;
			ResizeColumns();
			// The save button stays off while a deployment runs, so the log is written only from
			// finished results.
			btnSaveLog.Enabled = enabled && !_session.DeploymentInProgress;
		}

		/// <summary>
		/// Builds a Fail result from the exception for the first top-level node; it is applied when
		/// that node is a complex type and the session halts on error, or when the node is a
		/// SummaryViewComplexTypeNode. _hasError is set in either case, which makes ValidateCancel
		/// return true.
		/// </summary>
		void IObserver<DeploymentResult>.OnError(Exception error)
		{
			var rootNode = (SummaryViewNodeBase)_viewModel.RootNode.Nodes[0];
			var result = new DeploymentResult(DeploymentResultStatus.Fail, error.Message, error);
			result.SourceId = rootNode.UnderlyingItem.Id;
			result.Duration = _totalDuration;
			if (rootNode.UnderlyingItem.ItemType == ItemTypes.ComplexType && _session.HaltOnError)
			{
				rootNode.SetDeploymentResult(result);
            }
			else if (rootNode is SummaryViewComplexTypeNode)
			{
				rootNode.SetDeploymentResult(result);
			}

            _hasError = true;
			SetUIState(true, result.Result);
			SpinnerActive = false;
			_hostService.RefreshButtonState();
		}

		void IObserver<DeploymentResult>.OnNext(DeploymentResult value)
		{
			// Results whose source is not an ITypedItem are matched against the view model's query
			// context when that is a Model, so model-level results land on the model's node.
			var item = value.Source as ITypedItem ?? _viewModel.QueryContext as Model;
            SummaryViewNodeBase treeNodeItem = null;
			if (item != null)
			{
				treeNodeItem = _viewModel.AllVisibleNodes
					.Where(x => x.UnderlyingItem is ITypedItem && ((ITypedItem)x.UnderlyingItem).Id == item.Id)
					.Cast<SummaryViewNodeBase>()
					.FirstOrDefault();
				if (treeNodeItem != null)
				{
					// Only results that match a visible node add to the total duration.
					_totalDuration += value.Duration;
					treeNodeItem.SetDeploymentResult(value);
                    // The next step is marked busy unless this step failed while the session halts
                    // on error. Example: the second of three children succeeds, so the third child
                    // shows busy if it has no result yet; when the last child finishes, the
                    // post-deployment node is marked busy instead.
                    if (value.Result == DeploymentResultStatus.Success || value.Result == DeploymentResultStatus.None || !_session.HaltOnError)
					{
						SummaryViewNodeBase siblingItemTreeNote = null;
						if (treeNodeItem.Index + 1 < treeNodeItem.Parent.Nodes.Count)
							siblingItemTreeNote = (SummaryViewNodeBase)treeNodeItem.Parent.Nodes[treeNodeItem.Index + 1];

						if (siblingItemTreeNote != null && siblingItemTreeNote.DeploymentResult == null)
							siblingItemTreeNote.SetBusyDeployingStatus();
						if (siblingItemTreeNote == null && treeNodeItem.Index + 1 == treeNodeItem.Parent.Nodes.Count && treeNodeItem.Index + 1 > 0)
						{
							siblingItemTreeNote = _viewModel.PostDeploymentNode;
							siblingItemTreeNote.SetBusyDeployingStatus();
						}
					}
                }
            }

            SpinnerActive = false;
		}

		public bool ValidateCancel()
		{
			// Cancel is allowed during a deployment, so it can be stopped, and after an error was
			// reported.
			return _session.DeploymentInProgress || _hasError;
		}

		#endregion

		bool IPage.ValidateClose()
		{
			return !_session.DeploymentInProgress;
		}

		/// <summary>
		/// Runs once: the handler unhooks itself first, so later idle events do nothing. Loading
		/// and expanding the full tree here lets the spinner paint before the slow view-model
		/// build.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			try
			{
				Application.Idle -= Application_Idle;

				tvSummary.LoadOnDemand = false;
				tvSummary.AsyncExpanding = false;

				// Create the ViewModel the heavy lifting. This takes a bit of time to complete..
				_viewModel = new SummaryView(this, _session.Model);

				// Turn various knobs on the ViewModel
				var dictionaryService = _provider.GetService<IDictionaryService>();
				if (dictionaryService != null)
				{
					// When the dictionary service is present, the default node comes from the
					// ModelView stored under "ModelView" and later drives the launch checkbox and
					// Finish.
					var modelView = (ModelView)dictionaryService.GetValue("ModelView");
					_viewModel.DefaultNode = modelView.DefaultNode;
				}

				_viewModel.ExpandAll();

				tvSummary.Model = _viewModel;
				tvSummary.ExpandAll();
				_modelLoaded = true;

				// Deployment starts only after the tree is assigned and _modelLoaded is set, so
				// OnNext always finds a model to search.
				BeginDeploy();

            }
			catch (Exception ex)
			{
				var uiService = this.GetService<IUIFrameworkService>();
				if (uiService != null)
					uiService.ShowError(ex, ex.Message, this);
				// A failed load before the view model exists leaves the page without a state
				// change; otherwise the page is put into the failed state and the first node shows
				// the error image.
				if (_viewModel != null)
				{
					SetUIState(true, DeploymentResultStatus.Fail);
					_viewModel.RootNode.Nodes[0].StatusImage = UIModelConstants.ConflictErrorImage;
				}
			}
			finally
			{
				// The spinner and wait cursor are cleared and the host buttons refreshed whether
				// loading succeeded or failed.
				SpinnerActive = false;
				UseWaitCursor = false;
				_hostService.RefreshButtonState();
			}
		}

		/// <summary>
		/// Subscribes before the session starts deploying so that results from the first item reach
		/// OnNext. The blocking SynchroniseDeployment call then runs on a delegate started with
		/// BeginInvoke, and EndDeployment runs when it returns. Retry calls this again to start a
		/// new deployment.
		/// </summary>
		private void BeginDeploy()
		{
			_totalDuration = TimeSpan.FromSeconds(0);
			UseWaitCursor = true;
			SpinnerActive = true;
			_observerSession = _session.Subscribe(this);
			SetUIState(false, DeploymentResultStatus.None);
			_viewModel.RootNode.Nodes[0].StatusImage = UIModelConstants.BusyDeployingImage;

			_session.BeginDeploy();
			_synchroniseDeployment = SyncDeployment;
			_synchroniseDeployment.BeginInvoke(EndDeployment, null);
		}

		private void SyncDeployment()
		{
			_session.SynchroniseDeployment();
		}

		/// <summary>
		/// Called on the delegate's completion thread, which is why SetUIState marshals itself to
		/// the UI thread.
		/// </summary>
		private void EndDeployment(IAsyncResult asyncResult)
		{
			try
			{
				// This runs in the completion callback of the delegate. Any exception is shown and
				// the page is set to the failed state. The subscription is always released
				// afterwards.
				_synchroniseDeployment.EndInvoke(asyncResult);
				_session.EndDeploy();
			}
			catch (Exception ex)
			{
				var uiService = this.GetService<IUIFrameworkService>();
				if (uiService != null)
					uiService.ShowError(ex, ex.Message, this);
				SetUIState(true, DeploymentResultStatus.Fail);
			}
			finally
			{
				if (_observerSession != null)
					_observerSession.Dispose();
				_observerSession = null;
			}
		}

		public bool ValidateNext()
		{
			return !_session.DeploymentInProgress;
		}

		public string SpinnerText { get { return tvSummary.SpinnerText; } set { tvSummary.SpinnerText = value; } }
		public bool SpinnerActive
		{
			get { return tvSummary.SpinnerActive; }
			set
			{
				// Turning the spinner on always applies; turning it off applies only after the
				// model is loaded, so the spinner started in OnLoad stays visible until the tree
				// exists.
				if ((_modelLoaded && !value) || value)
					tvSummary.SpinnerActive = value;
			}
		}

		/// <summary>
		/// Acts only on clicks in the Retry column while no deployment runs, and only for a failed
		/// form node or for a model node, which retries every form that has not succeeded.
		/// </summary>
		private void tvSummary_NodeMouseClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			if (e.Control == ncRetry && !_session.DeploymentInProgress && e.Node != null && e.Node.Tag is SummaryViewNodeBase)
			{
				var snode = (SummaryViewNodeBase)e.Node.Tag;
				var complexType = snode.UnderlyingItem as ComplexType;
				if ((complexType != null && complexType.Flags.Contains(ComplexTypeFlags.IsForm) && snode.DeploymentResult != null && snode.DeploymentResult.Result == DeploymentResultStatus.Fail)
					|| snode.UnderlyingItem is IModel)
				{
					Retry(complexType, snode);
				}
			}
		}

		/// <summary>
		/// Gathers the ids to redeploy: for a model node, every top-level form with no result or a
		/// failing one; otherwise the clicked form. Each chosen form adds the ids of its forms from
		/// GetDependents, and the HashSet removes duplicates. Inside one changeset the chosen forms
		/// are included and every other top-level form is excluded; their results are reset, the
		/// first chosen one shows as busy, and the deployment is started again. Only direct
		/// children of the first top-level node are changed.
		/// </summary>
		private void Retry(ComplexType complexType, SummaryViewNodeBase complexTypeNode)
		{
			if (_viewModel.RootNode != null && _viewModel.RootNode.Nodes.Count > 0)
			{
				var summaryViewNodeBase = _viewModel.RootNode.Nodes[0] as SummaryViewNodeBase;
				if (summaryViewNodeBase != null)
				{
					var ids = new HashSet<uint>();

					// Build up dependency list
					if (complexType == null)
					{
						// top
						foreach (SummaryViewNodeBase node in summaryViewNodeBase.Nodes.OfType<SummaryViewNodeBase>())
						{
							if (node.UnderlyingItem is ComplexType && ((ComplexType)node.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IsForm) && (node.DeploymentResult == null || node.DeploymentResult.Result == DeploymentResultStatus.Fail))
							{
								var comp = (ComplexType)node.UnderlyingItem;
								if (ids.Add(comp.Id))
								{
									ids.UnionWith(((ComplexType)comp).Model.GetDependents(comp.Name, comp.Namespace, true)
										.OfType<ComplexType>()
										.Where(x => x.Flags.Contains(ComplexTypeFlags.IsForm))
										.Select(x => x.Id));
								}
							}
						}
					}
					else if (complexTypeNode.DeploymentResult == null || complexTypeNode.DeploymentResult.Result == DeploymentResultStatus.Fail)
					{
						ids.Add(complexType.Id);
						ids.UnionWith(complexType.Model.GetDependents(complexType.Name, complexType.Namespace, true)
							.OfType<ComplexType>()
							.Where(x => x.Flags.Contains(ComplexTypeFlags.IsForm))
							.Select(x => x.Id));
					}

					// Set the Exclude property on non-failed ComplexTypes
					if (ids.Count > 0)
					{
						using (var modelUpdate = _session.Model.CreateChangeset("Exclude Successful Items"))
						{
							bool firstFailedItemFound = false;
							foreach (SummaryViewNodeBase node in _viewModel.RootNode.Nodes[0].Nodes.OfType<SummaryViewNodeBase>())
							{
								if (node.UnderlyingItem is ComplexType && ((ComplexType)node.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IsForm))
								{
									var comp = (ComplexType)node.UnderlyingItem;
									if (ids.Contains(node.UnderlyingItem.Id))
									{
										if (comp.Exclude)
											comp.Exclude = false;
										if (firstFailedItemFound)
										{
											node.SetDeploymentResult(null);
										}
										else
										{
											firstFailedItemFound = true;
											node.SetDeploymentResult(null);
											node.SetBusyDeployingStatus();
										}
									}
									else if (!comp.Exclude)
									{
										comp.Exclude = true;
									}
								}
							}
							summaryViewNodeBase.SetDeploymentResult(null);
							// An empty changeset is not committed, which happens when every
							// Exclude flag already had its target value.
							if (!modelUpdate.IsEmpty)
								modelUpdate.Commit();
						}
						BeginDeploy();
					}
				}
			}
		}

		/// <summary>
		/// Gives the name column the client width left after the visible Retry and Duration
		/// columns, but never less than 400. Example: 817 wide with Retry hidden and Duration at 80
		/// gives 737.
		/// </summary>
		private void ResizeColumns()
		{
			int width = tvSummary.ClientSize.Width;
			if (cRetry.IsVisible)
				width -= cRetry.Width;
			if (cDuration.IsVisible)
				width -= cDuration.Width;
			width = Math.Max(width, 400);
			if (cName.Width != width)
				cName.Width = width;
		}

        /// <summary>
        /// Replacement text for each special character in a form name; characters matched by
        /// EscapeSmartFormName but missing here are kept as they are.
        /// </summary>
        private Dictionary<char, string> SmartFormEcapeChar = new Dictionary<char, string>{
            { ' ', "+" },
            { '_', "__" },
            { '\"', "_22" },
            { '#', "_23" },
            { '%', "_25"},
            { '&' , "_26"},
            { '*', "_2A" },
            { '+', "_2B" },
            { '/', "_2F" },
            { ':', "_3A" },
            { '<', "_3C" },
            { '>', "_3E" },
            { '?', "_3F" },
            { '\\', "_5C" },
            { '|', "_7C" },
            { '^', "%5E" },
            { '`', "%60" },
            { '{', "%7B" },
            { '}', "%7D" },
        };

        private string EscapeSmartFormName(string formName)
        {
            // Matches are processed from last to first, because a replacement can change the
            // string's length and would shift the index of every later match. Example: "A B_C"
            // becomes "A B__C" and then "A+B__C".
            var matchesList = Regex.Matches(formName, @"[\s#%&*_<>/+^:""|\\{ }?`]")
                                .OfType<Match>()
                                .Reverse();

            foreach (var match in matchesList)
            {
                formName = formName.Remove(match.Index, 1)
                                .Insert(match.Index, SmartFormEcapeChar.ContainsKey(match.Value[0]) ? SmartFormEcapeChar[match.Value[0]] : match.Value);
            }
            return formName;
        }

        /// <summary>
        /// Counts case-insensitive occurrences of "runtime" in the base URL and appends "/Runtime"
        /// once for each occurrence short of two, then "/Form/" for forms and "/View/" for any
        /// other type. Example: a base ending in "/Runtime" has one match, giving "/Runtime/Form/"
        /// for a form; a base with two or more matches gets only "/Form/" or "/View/".
        /// </summary>
        private string GetAppendURL(string itemType, string runtimeURL)
        {
            string appendURL = string.Empty;
            int count = Regex.Matches(runtimeURL, "runtime", RegexOptions.IgnoreCase).Count;

            for (int i = 2; i > count; i--)
            {
                appendURL += "/Runtime";
            }

            if (itemType.Equals("Form"))
            {
                appendURL += "/Form/";
            }
            else
            {
                appendURL += "/View/";
            }
            return appendURL;
        }
        /// <summary>
        /// Releases the designer components, the tree model and any open subscription, then drops
        /// the service and session references even when not disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				var disposableModel = tvSummary.Model as IDisposable;
				if (disposableModel != null)
				{
					tvSummary.Model = null;
					disposableModel.Dispose();
				}

				if (_observerSession != null)
					_observerSession.Dispose();
			}

			_provider = null;
			_hostService = null;
			_uiAsyncService = null;
			_session = null;

			base.Dispose(disposing);
		}
	}
}
