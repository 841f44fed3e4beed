/*
 * Builds the root node of the environment-settings object browser tree: its context menu, its
 * child nodes and the add-field dialog. QueryMenu rebuilds the connect and switch-template verbs
 * through InitializeMenuItems on every call, and lists the current template's environments as a
 * checkable submenu. OnLoadItems connects through the plugin's NotifyRefresh. On loads after the
 * first it can retry the connection. It then groups the current environment's fields under the
 * root items of the plugins registered for each field type. Adding a field opens a FieldCanvas
 * whose FieldChanged event writes the field, reloads every environment's fields and refreshes the
 * root.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel.Design;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings.Resources;
using SourceCode.Workflow.Plugins.UserBrowser;
using ProjectResources = SourceCode.Workflow.Plugins.Properties.Resources;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
	public class EnvironmentRootItem : ObjectBrowserItem
	{
		ObjectBrowserVerb _connectServerMenuItem;
		ObjectBrowserVerb _switchEnvironmentMenuItem;
		ObjectBrowserVerb _onlineOfflineMenuItem;
		ObjectBrowserVerb _refreshMenuItem;
		ObjectBrowserVerb _addNewFieldMenuItem;
		/// <summary>
		/// The first OnLoadItems call tries to connect once without any retry prompt; after that
		/// this is false and later loads follow the plugin's QueryReconnect flag.
		/// </summary>
		private bool _firstLoad = true;
		/// <summary>
		/// Only the refresh and add-field verbs are built here. The connect and switch-template
		/// verbs are built in InitializeMenuItems because the connect label depends on the current
		/// connection string.
		/// </summary>
		public EnvironmentRootItem(EnvironmentPlugin plugin)
			: base(plugin)
		{
			Image = new ObjectBrowserImage(Properties.Resources.Environment);
			this._refreshMenuItem = new ObjectBrowserVerb(Resources.Resources.labelRefresh, new EventHandler(this.RefreshField_Click));
			this._addNewFieldMenuItem = new ObjectBrowserVerb(Resources.Resources.labelAddField + Resources.Resources.labelEllipses, new EventHandler(this.AddNewServer_Click));
		}

		internal EnvironmentPlugin EnvironmentPlugin
		{
			get { return this.ObjectBrowserPlugin as EnvironmentPlugin; }
		}

		internal EnvironmentInstance CurrentEnvironment
		{
			// Returns null rather than throwing when the plugin or its settings manager is
			// missing, so callers can test for null.
			get
			{
				EnvironmentInstance environment = null;
				if (this.EnvironmentPlugin != null && this.EnvironmentPlugin.EnvironmentSettingsManager != null)
				{
					environment = this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment;
				}
				return environment;
			}
		}

		internal EnvironmentTemplate CurrentTemplate
		{
			get
			{
				EnvironmentInstance environment = this.CurrentEnvironment;
				EnvironmentTemplate template = null;
				if (environment != null)
				{
					template = environment.EnvironmentTemplate;
				}
				return template;
			}
		}

		/// <summary>
		/// Takes the first entry of EnvironmentFieldTypes as the type of the new field; nothing
		/// opens when that list is null or empty. The FieldChanged handler is attached for the
		/// dialog and detached once ShowFieldWindow returns.
		/// </summary>
		void AddNewServer_Click(object sender, EventArgs e)
		{
			if (this.EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes == null)
				return;

			EnvironmentFieldType objFieldType = null;
			if (this.EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes.Count > 0)
			{
				objFieldType = this.EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes[0];
			}

			if (objFieldType != null)
			{
				FieldCanvas fieldCanvas = new FieldCanvas(this.EnvironmentPlugin.EnvironmentSettingsManager, this.EnvironmentPlugin.Context, objFieldType);
				fieldCanvas.FieldChanged += new FieldCanvas.FieldChangedEventHandler(FieldCanvas_FieldChanged);
				ShowFieldWindow(fieldCanvas, false);
				if (fieldCanvas != null)
				{
					fieldCanvas.FieldChanged -= new FieldCanvas.FieldChangedEventHandler(FieldCanvas_FieldChanged);
					fieldCanvas = null;
				}
			}
		}

		/// <summary>
		/// Nothing is shown when the plugin has no site or the site provides no IWizardService. The
		/// isEditing flag only picks the window title, and this class always passes false.
		/// </summary>
		void ShowFieldWindow(FieldCanvas fieldCanvas, bool isEditing)
		{
			if (ObjectBrowserPlugin.Site != null)
			{
				IWizardService wizardService = ObjectBrowserPlugin.Site.GetService(typeof(IWizardService)) as IWizardService;
				if (wizardService != null)
				{
					IModalWindow field = wizardService.CreateModalWindow(this.EnvironmentPlugin.WindowHandle, fieldCanvas);
					((Window)field.AvalonWindowObject).SizeToContent = SizeToContent.WidthAndHeight;
					if (isEditing)
						field.SetTitle(Resources.Resources.labelEditField);
					else
						field.SetTitle(Resources.Resources.labelAddField);
					field.CreateButtonArea(true);
					field.ShowButton(ModalWindowButtonTypes.OK);
					field.ShowButton(ModalWindowButtonTypes.Cancel);
					field.Show();
				}
			}
		}

		/// <summary>
		/// A non-null OriginalField means an edit: the modified data is copied into the stored
		/// field with the same FieldId and saved. Otherwise a non-null ModifiedField is added to
		/// the current environment. Both paths connect first, reload the fields of every
		/// environment in the current template, disconnect, and refresh the root. Nothing happens
		/// when there is no current environment.
		/// </summary>
		void FieldCanvas_FieldChanged(object sender, FieldChangeEventArgs e)
		{
			EnvironmentInstance environment = this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment;
			FieldCanvas fieldCanvas = sender as FieldCanvas;

			try
			{
				if (environment != null)
				{
					fieldCanvas.Cursor = Cursors.Wait;
					if (e.OriginalField != null)
					{
						if (this.EnvironmentPlugin != null)
						{
							if (this.EnvironmentPlugin.EnvironmentSettingsManager != null)
							{
								this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectToServer();
								if (this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment != null)
								{
									var originalObj = this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields[e.OriginalField.FieldId];
									if (originalObj != null)
									{
										originalObj.CopyFieldData(e.ModifiedField, true);
										originalObj.SaveUpdate();
									}
								}

								if (this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentTemplate != null)
								{
									foreach (EnvironmentInstance objEnv in this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentTemplate.Environments)
									{
										this.EnvironmentPlugin.EnvironmentSettingsManager.GetEnvironmentFields(objEnv);
									}
								}

								this.EnvironmentPlugin.EnvironmentSettingsManager.Disconnect();
							}

							// Plugin fields and the cache are cleared before Refresh so the reload
							// does not reuse the field groups built from the old data.
							this.EnvironmentPlugin.ClearPluginFields();
							this.EnvironmentPlugin.ClearCache();

							this.EnvironmentPlugin.RootItem.Refresh();
						}
					}
					else if (e.ModifiedField != null)
					{
						if (this.EnvironmentPlugin != null)
						{
							if (this.EnvironmentPlugin.EnvironmentSettingsManager != null)
							{
								this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectToServer();
								environment.EnvironmentFields.Add(e.ModifiedField);
								if (this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentTemplate != null)
								{
									foreach (EnvironmentInstance objEnv2 in this.EnvironmentPlugin.EnvironmentSettingsManager.CurrentTemplate.Environments)
									{
										this.EnvironmentPlugin.EnvironmentSettingsManager.GetEnvironmentFields(objEnv2);
									}
								}

								this.EnvironmentPlugin.EnvironmentSettingsManager.Disconnect();
							}

							this.EnvironmentPlugin.RootItem.Refresh();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the button click is marked cancelled and the error is shown inside
				// the canvas. The finally block still restores the arrow cursor.
				e.WindowEventArgs.Cancelled = true;
				fieldCanvas.ShowErrorMessage(ex.Message);
			}
			finally
			{
				fieldCanvas.Cursor = Cursors.Arrow;
			}
		}

		private void ChangeEnvironment_Click(object sender, EventArgs e)
		{
			try
			{
				ObjectBrowserVerb verb = sender as ObjectBrowserVerb;
				// The verb's text is the environment name that QueryMenu gave it, so the
				// environment is found by name within the current template.
				EnvironmentInstance environment = this.CurrentTemplate.FindEnvironment(verb.Text);
				if (environment != null)
				{
					this.EnvironmentPlugin.EnvironmentSettingsManager.ChangeEnvironment(environment.EnvironmentId);
					this.EnvironmentPlugin.NotifyEnvironmentChange();

					Refresh();
				}
			}
			catch (Exception ex)
			{
				EnvironmentPluginHelper.ShowEnvironmentError(this.EnvironmentPlugin.WindowHandle, Resources.Resources.lblError, ex);
			}
		}

		void ConnectServer_Click(object sender, EventArgs e)
		{
			ServerCanvas serverCanvas = new ServerCanvas(this.EnvironmentPlugin);
			EnvironmentPluginHelper.ShowConnectServerCanvas(this.EnvironmentPlugin, serverCanvas);
		}

		void RefreshField_Click(object sender, EventArgs e)
		{
			// Setting QueryReconnect lets a failed connection during a following OnLoadItems offer
			// the retry prompt instead of giving up silently.
			this.EnvironmentPlugin.QueryReconnect = true;
			this.EnvironmentPlugin.NotifyRefresh(false);
		}

		private void ChangeTemplate_Click(object sender, EventArgs e)
		{
			TemplateSwitchCanvas template = new TemplateSwitchCanvas(this.EnvironmentPlugin);
			EnvironmentPluginHelper.ShowTemplateSwitchCanvas(this.EnvironmentPlugin, template);
		}
		/// <summary>
		/// An empty connection string gives the "connect to server" label, and any other value
		/// gives "change server". If configuration is not initialised, the method returns and
		/// leaves both verbs as they were. Any other exception is ignored, and isNewConnection
		/// stays false, so the "change server" label is used.
		/// </summary>
		private void InitializeMenuItems()
		{
			bool isNewConnection = false;
			try
			{
				if (this.EnvironmentPlugin.EnvironmentSettingsManager != null)
				{
					isNewConnection = string.IsNullOrEmpty(this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectionString);
				}
			}
			catch (ConfigurationNotInitializedException)
			{
				return;
			}
			catch
			{
			}

			if (isNewConnection)
			{
				this._connectServerMenuItem = new ObjectBrowserVerb(Resources.Resources.actionConnectToServer, new EventHandler(this.ConnectServer_Click));
			}
			else
			{
				this._connectServerMenuItem = new ObjectBrowserVerb(Resources.Resources.actionChangeServer, new EventHandler(this.ConnectServer_Click));
			}

			this._switchEnvironmentMenuItem = new ObjectBrowserVerb(Resources.Resources.labelChangeTemplate, new EventHandler(this.ChangeTemplate_Click));
		}

		/// <summary>
		/// Verbs are added in a fixed order: the environment submenu header and its environments,
		/// then refresh, then add field if the environment is writable, then switch template if
		/// there is more than one template, then connect. Each section has its own guard against
		/// missing configuration, so a failure in one still leaves the others.
		/// </summary>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			base.QueryMenu(e);

			InitializeMenuItems();
			try
			{
				if (this.CurrentTemplate != null)
				{
					e.Verbs.Add(new ObjectBrowserVerb(Resources.Resources.labelEnvironmentMenuGroup, StandardCommandIdentifiers.ObjectBrowserDynamicSubMenu));
					foreach (EnvironmentInstance environment in this.CurrentTemplate.Environments)
					{
						ObjectBrowserVerb verb = new ObjectBrowserVerb(environment.EnvironmentName, new EventHandler(this.ChangeEnvironment_Click), ObjectBrowserVerbGroups.Dynamic);
						// Environments with no fields are left out of the submenu. The current
						// environment is still listed, but checked.
						if (environment.EnvironmentFields.Count > 0)
						{
							if (!environment.Equals(this.CurrentEnvironment))
							{
								e.Verbs.Add(verb);
							}
							else
							{
								verb.Checked = true;
								e.Verbs.Add(verb);
							}
						}
					}
				}
			}
			catch (ConfigurationNotInitializedException)
			{

			}
			// Refresh is added unconditionally, even when configuration is missing.
			e.Verbs.Add(_refreshMenuItem);
			try
			{
				if (this.CurrentEnvironment != null && !this.CurrentEnvironment.ReadOnly)
				{
					e.Verbs.Add(_addNewFieldMenuItem);
				}
			}
			catch (ConfigurationNotInitializedException)
			{

			}
			try
			{

				if (this.EnvironmentPlugin.EnvironmentSettingsManager != null)
				{
					if (this.EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentTemplates.Count > 1)
					{
						e.Verbs.Add(_switchEnvironmentMenuItem);
					}
					e.Verbs.Add(_connectServerMenuItem);
				}
			}
			catch (ConfigurationNotInitializedException)
			{

			}
		}

		protected override void OnLoadItems()
		{
			try
			{
				bool reconnectClicked = false;
				if (this.EnvironmentPlugin.EnvironmentSettingsManager != null)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

					this.InitializeMenuItems();

					// While loading, the node shows "connecting", or "refreshing" with the current
					// environment's name when one is known.
					string fieldName = Resources.Resources.labelConnecting;
					if (this.CurrentEnvironment != null)
                        fieldName = string.Format(Resources.Resources.labelRefreshing, this.CurrentEnvironment.EnvironmentName);
					this.Text = fieldName;

					if (_firstLoad)
					{
						reconnectClicked = EnvironmentPlugin.NotifyRefresh(
							changingServer: false, refresh: false);
						_firstLoad = false;
					}
					else
					{
						// When QueryReconnect is false the loop body never runs, so no connection
						// attempt is made on this load. Otherwise each failed NotifyRefresh shows
						// a message, and the attempt repeats while that message returns Retry.
						// Example: two failures followed by a success make three NotifyRefresh
						// calls. A Close answer also clears QueryReconnect, so later loads skip
						// the attempt.
						var buttons = this.EnvironmentPlugin.QueryReconnect ?
							ModalWindowButtonTypes.Retry :
							ModalWindowButtonTypes.Close;
						while (buttons == ModalWindowButtonTypes.Retry)
						{
							reconnectClicked = EnvironmentPlugin.NotifyRefresh(
								changingServer: false, refresh: false);
							if (reconnectClicked)
							{
								buttons = ModalWindowButtonTypes.Close;
							}
							else
							{
								buttons = EnvironmentPluginHelper.ShowServerConnectionMessage(
									this.ObjectBrowserPlugin.WindowHandle, 
									Resources.Resources.lblErrorGeneric,
									message: Resources.Resources.lblConnectionRetry,
									notifyException: new SocketException(errorCode: 10061),
									isWarning: false,
									okOnly: true);
								if (buttons == ModalWindowButtonTypes.Close)
								{
									this.EnvironmentPlugin.QueryReconnect = false;
								}
							}
						}
					}
					
                    // With no current environment, the helper picks the node name from whether the
                    // connection attempt succeeded.
                    if (this.CurrentEnvironment == null)
                    {
						this.Text = EnvironmentPluginHelper.GetRootItemName(EnvironmentPlugin, currentEnvironment: null, connected: reconnectClicked);
					}
					else
					{
                        this.Text = string.Format(Resources.Resources.labelOnlineEnvironment, 
							this.CurrentEnvironment.EnvironmentName);

                        this.EnvironmentPlugin.ClearPluginFields();
                        this.EnvironmentPlugin.ClearCache();
                        var rootItems = new List<ObjectBrowserItem>();
                        // Each field goes to the root item of the plugin for its FieldTypeId, and
                        // invisible or missing plugins are skipped. rootItems keeps each root from
                        // being added twice. For example, three fields where two share a type give
                        // two child nodes, one of them holding two fields. An exception on one
                        // field is swallowed so the remaining fields still load.
                        foreach (EnvironmentField field in this.CurrentEnvironment.EnvironmentFields)
                        {
                            try
                            {
                                ObjectBrowserPlugin plugin = EnvironmentPlugin.GetPlugin(field.FieldTypeId);
                                if (plugin != null && plugin.IsVisible)
                                {
                                    if (!rootItems.Contains(plugin.RootItem))
                                    {
                                        rootItems.Add(plugin.RootItem);
                                        this.Items.Add(plugin.RootItem, true);
                                    }

                                    if (plugin.RootItem is EnvironmentPluginRoot)
                                    {
                                        (plugin.RootItem as EnvironmentPluginRoot).EnvironmentFields.Add(field);
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					// The base load runs only when a settings manager exists, and only after the
					// child items are in place.
					base.OnLoadItems();
				}
			}
			catch (ConfigurationNotInitializedException ex)
			{
				this.Text = ProjectResources.ExceptionMessage_ConfigurationMissing;
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action<IntPtr, Exception>(UserBrowserHelper.ShowErrorMessage), this.ObjectBrowserPlugin.WindowHandle, ex);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				this.Text = ex.Message;
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action<IntPtr, Exception>(UserBrowserHelper.ShowErrorMessage), this.ObjectBrowserPlugin.WindowHandle, ex);
			}
		}
	}
}
