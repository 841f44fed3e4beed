/*
 * Edits an InfoPath client event in a wizard page: the event name, the form template it uses, the
 * template view, and the form field that holds the task action. LoadData copies the event's values
 * into the controls, and SaveData writes them back when the page is deactivated or passes
 * validation. Choosing a template moves the activity's XML field onto that template and refills
 * the views; choosing a view loads or creates the TaskActionControl for that view. The add and
 * manage modals work on temporary templates held in fields, and ModalClosed reads those fields to
 * refresh the template list. While saving, SetUpdateTaskActionControl may ask the user whether the
 * bound form control should be changed to list the task actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Management.InfoPath;
using SourceCode.Workflow.WizardFramework;
using InfoPathWizardResource = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource;
using Modalwindowicons = SourceCode.Framework.ModalWindowIconTypes;
using Modalwindowbuttons = SourceCode.Framework.ModalWindowButtonTypes;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// Interaction logic for ClientEventGeneralPage.xaml
	/// </summary>
	public partial class ClientEventGeneralPage : WizardPage
	{
		#region Fields

		/// <summary>
		/// View name loaded from the event; SaveData compares it with the current selection to drop
		/// the task action control of a view that is no longer chosen.
		/// </summary>
		private string _view = string.Empty;
		/// <summary>
		/// Set at the end of the base initialization in OnInitialized; both combo selection
		/// handlers ignore events raised before then.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// SaveData renames the activity only when this and _isNewActivity are both true.
		/// </summary>
		private bool _isNewEvent;
		private bool _isNewActivity;
		/// <summary>
		/// Selected template; it is the one that carries the activity's XML field, which is moved
		/// whenever the selection changes.
		/// </summary>
		private FormTemplateItem _formTemplate;
		/// <summary>
		/// Task action control for the selected view, either found on the template or newly
		/// created; SaveData adds it to the template only if that view has none yet.
		/// </summary>
		private TaskActionControl _taskActionControl;
		/// <summary>
		/// Working copies used by the manage modal; ModalClosed clears this only once a matching
		/// selection is found.
		/// </summary>
		private FormTemplateCollection _tempFormTemplates;
		/// <summary>
		/// Template being built in the add modal; cleared by ModalClosed after it has been selected
		/// in the combo.
		/// </summary>
		private FormTemplateItem _tempFormTemplate;
		private CredentialCache _credentials;
		private ManageFormTemplatesPage _listPage;
		private IWizardPage[] _itemPages;
		private System.Drawing.Size _size;
		/// <summary>
		/// Set once the field path textbox gets focus while a valid template is selected; cleared
		/// by ResetObjectBrowserContext.
		/// </summary>
		private bool _hasTaskActionObjectBrowserContext;
		/// <summary>
		/// User's answer from SetUpdateTaskActionControl, copied to the control's UpdateControl
		/// when it is added in SaveData.
		/// </summary>
		private bool _updateTaskActionControl;
		/// <summary>
		/// Prevents asking again on every save; the path's TextChanged handler resets it so a
		/// changed path is asked about again.
		/// </summary>
		private bool _hasUpdatedTaskActionControl;

		#endregion

		#region Constructor

		/// <summary>
		/// Credentials may be null; the template selection handler then leaves the template's own
		/// credentials unchanged.
		/// </summary>
		public ClientEventGeneralPage(InfoPathClientEvent dataObject, CredentialCache credentials, bool isNewEvent, bool isNewActivity)
			: base(dataObject)
		{
			_isNewEvent = isNewEvent;
			_isNewActivity = isNewActivity;
			_credentials = credentials;

			InitializeComponent();
		}

		#endregion

		#region Properties

		private InfoPathClientEvent IpClientEvent
		{
			get
			{
				return DataObject as InfoPathClientEvent;
			}
		}

		private InfoPathProcessPropertyWizardDefinition IpProcess
		{
			get
			{
				// Templates live on the process, so every event of the process sees the same
				// collection.
				return IpClientEvent.EventItem.IpProcess;
			}
		}

		#endregion

		#region Events
		#region WizardPage

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.Enabled = true;
			this.PageHelpIndex = "12002";

			_isInitialized = true;
			// Each dimension passes through Int16, so a value above 32767 throws
			// OverflowException; the size is used for the modal windows opened later.
			_size = new System.Drawing.Size((int)Convert.ToInt16(ActualWidth), (int)Convert.ToInt16(ActualHeight));

			Common.InitializeResources(this);

			btnAdd.Content = InfoPathWizardResource.btnAdd;
			cbiNoFormTemplate.Content = InfoPathWizardResource.cbiNoFormTemplates;
			cbiNoViews.Content = InfoPathWizardResource.cbiNoViews;

			// Both textboxes get fields over the event's template here; LoadData then replaces the
			// event name field with one that holds the current name.
			this.InitializeK2TextboxControls();

			// LoadData also runs on Loaded, so the controls are read from the data object again
			// each time the page loads.
			LoadData();
		}

		protected override bool OnActivate()
		{
			try
			{
				this.txtTaskActionFieldPath.ParentWindowHandle = this.Wizard.Host.WindowHandle;
				this.txtEventName.ParentWindowHandle = this.Wizard.Host.WindowHandle;
				this.txtTaskActionFieldPath.ParentWindowHandle = this.Wizard.Host.WindowHandle;

				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnDeactivate()
		{
			try
			{
				// Saving happens without validation; an exception is shown to the user and false
				// is returned to the wizard.
				SaveData();
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnValidate()
		{
			try
			{
				// Data is written back only when every check passes, so a failed validation leaves
				// the event untouched.
				bool ok = this.ValidatePage();
				if (ok)
				{
					this.SaveData();
				}
				return ok;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
				return false;
			}
		}

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			SharePoint.Common.Shared.AddContextService(txtEventName, this.Wizard);
			SharePoint.Common.Shared.AddContextService(txtTaskActionFieldPath, this.Wizard);
		}

		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.LoadData();
				this.txtEventName.SelectAll();
				this.txtEventName.Focus();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}
		#endregion

		#region pageClientEventGeneral

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.HideK2Errors();
				// Views are reset before the add modal opens; the new template is selected in
				// ModalClosed.
				Common.ResetViews(cboClientEventView);
				this.AddItem();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		private void cboFormTemplates_DropDownClosed(object sender, EventArgs e)
		{
		}

		private void cboFormTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (!_isInitialized) return;

				if (e.AddedItems.Count < 1) return;

				// The old template's XML field is removed before switching, so the field is
				// re-added only to the new template below.
				if (_formTemplate != null)
				{
					_formTemplate.DeleteXmlField(IpClientEvent.Activity);
				}
				// The item's Tag holds the template key; the indexer may return null, which is
				// checked next.
				_formTemplate = IpProcess.FormTemplates[(e.AddedItems[0] as ComboBoxItem).Tag.ToString()];

				if (_formTemplate != null)
				{
					if (_credentials != null)
					{
						_formTemplate.Credentials = _credentials;
					}
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}

			// Runs even when the block above failed; errors here are shown beside the template
			// combo rather than in a message box.
			try
			{
				// Views are refilled from the selected template, which may be null, using the view
				// name last loaded from the event.
				Common.PopulateViews(_formTemplate, cboClientEventView, _view, true);
				if (_formTemplate != null)
				{
					_formTemplate.AddXmlField(IpClientEvent.Activity, true);
				}
			}
			catch (Exception x)
			{
				this.ShowK2Error(cboFormTemplate, x.Message);
			}
		}

		private void cboClientEventView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (!_isInitialized) return;

				// With the "no views" item selected, the path is reset to an empty field on the
				// template and the box is disabled.
				if (cbiNoViews.IsSelected)
				{
					txtTaskActionFieldPath.K2Field = new K2Field(_formTemplate);
					txtTaskActionFieldPath.IsEnabled = false;
					return;
				}

				if (e.AddedItems.Count < 1) return;

				// The view name is the added item's string form.
				LoadTaskActionControlPath(e.AddedItems[0].ToString());
				txtTaskActionFieldPath.IsEnabled = true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		private void txtTaskActionFieldPath_TextChanged(object sender, TextChangedEventArgs e)
		{
			_hasUpdatedTaskActionControl = false;
		}

		private void txtTaskActionFieldPath_GotFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_hasTaskActionObjectBrowserContext) return;

				bool ok = Common.ValidateFormTemplateName(this, cboFormTemplate);
				if (!ok) return;

				_hasTaskActionObjectBrowserContext = true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		private void ResetObjectBrowserContext(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!_hasTaskActionObjectBrowserContext) return;

				_hasTaskActionObjectBrowserContext = false;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		#region ItemModal setups

		private void itemModal_NextClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			try
			{
				// Next switches between the pages of the add template modal.
				Common.ToggleFormTemplatePages(_itemPages);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		private void itemModal_FinishClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			try
			{
				if (_tempFormTemplate == null) return;

				// The template is added to the process and its XML field is added at process
				// level, unlike the activity-level field used in the selection handler.
				IpProcess.FormTemplates.Add(_tempFormTemplate);
				_tempFormTemplate.AddXmlField(IpClientEvent.Activity.Process, true);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		#endregion

		#region ListModal setups

		private void listModal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			try
			{
				// XML fields of the old collection are removed and those of the edited copies are
				// added before the process's collection is replaced.
				Common.DeleteXmlFields(IpProcess.FormTemplates, _tempFormTemplates);
				Common.AddXmlFields(IpProcess.FormTemplates, _tempFormTemplates);
				IpProcess.FormTemplates = _tempFormTemplates;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		#endregion

		#region Modal setups

		private void ModalClosed(object sender, EventArgs e)
		{
			try
			{
				if (_tempFormTemplate != null)
				{
					// Refills the combo and selects the newly added template; the temporary is
					// then cleared so a later close does not repeat this.
					Common.PopulateFormTemplates(IpProcess.FormTemplates, cboFormTemplate, 1, _tempFormTemplate, true);
					_tempFormTemplate = null;
				}

				if (_tempFormTemplates != null)
				{
					// The list page's selected key is reselected only if that template still
					// exists in the process after OK; otherwise the copies are kept.
					bool hasCurrentSelectedItemKey = _listPage != null && !string.IsNullOrEmpty(_listPage.CurrentSelectedItemKey);
					bool formTemplateExists = hasCurrentSelectedItemKey && IpProcess.FormTemplates[_listPage.CurrentSelectedItemKey] != null;
					if (formTemplateExists)
					{
						Common.PopulateFormTemplates(IpProcess.FormTemplates, cboFormTemplate, 1, _tempFormTemplates[_listPage.CurrentSelectedItemKey], true);
						_tempFormTemplates = null;
					}
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Error, ex.Message);
			}
		}

		#endregion
		#endregion
		#endregion

		#region Methods

		private void InitializeK2TextboxControls()
		{
			// The filter limits the field path to XML field parts.
			Type[] filter = new Type[] { typeof(XmlFieldPart) };

			txtEventName.AllowUserInput = true;
			txtEventName.K2Field = new K2Field(IpClientEvent.EventItem.FormTemplate);

			// The path is not typed; it is chosen through the context browser button and must
			// resolve to a single field.
			txtTaskActionFieldPath.AllowUserInput = false;
			txtTaskActionFieldPath.SingleField = true;
			txtTaskActionFieldPath.FieldPartFilter = filter;
			txtTaskActionFieldPath.K2Field = new K2Field(IpClientEvent.EventItem.FormTemplate);
			txtTaskActionFieldPath.TextChanged += new TextChangedEventHandler(txtTaskActionFieldPath_TextChanged);
			this.txtTaskActionFieldPath.GotFocus += new RoutedEventHandler(txtTaskActionFieldPath_GotFocus);
			txtTaskActionFieldPath.ContextBrowserButton = btnTaskActionFieldPathContextBrowser;
		}

		private void HideK2Errors()
		{
			try { this.HideK2Error(cboFormTemplate); }
			catch { }
			try { this.HideK2Error(cboClientEventView); }
			catch { }
		}

		private void AddItem()
		{
			_tempFormTemplate = new FormTemplateItem(IpProcess);
			_tempFormTemplate.Credentials = _credentials;
			// The pages edit the temporary template, which Finish later adds to the process.
			_itemPages = Common.GetFormTemplateItemPages(_tempFormTemplate, this.Wizard);

			// Handlers are attached before Show, and the modal is disposed when the using block
			// ends.
			using (IModalWindow modal = this.Wizard.Host.ShowModalWindow(_itemPages, _size, false))
			{
				modal.EnableStandardWizardBehaviour();

				Common.IModalWindowHandleBinding(modal, _itemPages);
				modal.NextClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_NextClicked);
				modal.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishClicked);
				modal.WindowClosed += new EventHandler(ModalClosed);
				modal.SetTitle(InfoPathWizardResource.labelAddFormTemplateModalTitle);
				modal.EnabledUndoTransaction(IpClientEvent.Activity.Process);
				modal.Show();
			}
		}

		private void ManageItems()
		{
			// Templates are cloned so edits in the manage modal reach the process only through OK.
			_tempFormTemplates = new FormTemplateCollection(IpProcess);
			foreach (FormTemplateItem template in IpProcess.FormTemplates)
			{
				_tempFormTemplates.Add(template.Clone<FormTemplateItem>());
			}

			if (_formTemplate == null)
			{
				_listPage = new ManageFormTemplatesPage(_tempFormTemplates, this.Wizard, _credentials);
			}
			else
			{
				// Credentials are filled only when the template has none, so its own credentials
				// are kept.
				if (_formTemplate.Credentials == null)
				{
					_formTemplate.Credentials = _credentials;
				}
				_listPage = new ManageFormTemplatesPage(_tempFormTemplates, this.Wizard, _formTemplate);
			}

			IModalWindow modal = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _listPage }, _size, false);
			modal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(listModal_OKClicked);
			modal.WindowClosed += new EventHandler(ModalClosed);
			modal.SetTitle(InfoPathWizardResource.labelManageFormTemplatesModalTitle);
			modal.EnabledUndoTransaction(IpClientEvent.Activity.Process);
			modal.Show();
		}

		private void LoadData()
		{
			// The event name is stored as a single value part in a field over the event's
			// template.
			K2Field field = new K2Field(IpClientEvent.EventItem.FormTemplate);
			field.Parts.Add(new ValueTypePart(IpClientEvent.Name));
			txtEventName.K2Field = field;

			_formTemplate = IpClientEvent.EventItem.FormTemplate;
			_view = IpClientEvent.EventItem.FormTemplateView;
			LoadFormTemplatesAndViews();
		}

		private void SaveData()
		{
			IpClientEvent.Name = txtEventName.K2Field.DesignTimeValue;

			// Only a new event in a new activity renames the activity: the event name is formatted
			// with the labelActivityConcat resource, and the name generator makes it unique among
			// the process's activities.
			if (_isNewEvent && _isNewActivity)
			{
				string newActivityName = NameGenerationService.GenerateUniqueName(IpClientEvent.Activity.Process.Activities, string.Format(InfoPathWizardResource.labelActivityConcat, IpClientEvent.Name));
				IpClientEvent.Activity.Name = newActivityName;
			}

			IpClientEvent.EventItem.FormTemplate = _formTemplate;
			// The view comes from the combo text, not from _view.
			IpClientEvent.EventItem.FormTemplateView = cboClientEventView.Text;

			if (_formTemplate != null)
			{
				// Task action controls are changed only while the template's XSN is open.
				if (_formTemplate.HasOpenXsn)
				{
					_formTemplate.RemoveInvalidTaskActionControls();
					// May ask the user about the bound control before the control is added below.
					this.SetUpdateTaskActionControl();

					// If the view has changed since loading, the first control for the old view is
					// removed; the loop stops there so the collection is not enumerated after it
					// has changed.
					if (_view != null)
					{
						if (_view != cboClientEventView.SelectedValue.ToString())
						{
							foreach (TaskActionControl t in _formTemplate.TaskActionControls)
							{
								if (t.View == _view)
								{
									_formTemplate.TaskActionControls.Remove(t);
									break;
								}
							}
						}
					}

					// A control with an empty path is never added, and a view that already has a
					// control keeps it.
					if (_taskActionControl != null && !txtTaskActionFieldPath.IsEmpty)
					{
						if (!TaskActionControl.Contains(_taskActionControl.View, _formTemplate.TaskActionControls))
						{
							_taskActionControl.ClearParent();
							_taskActionControl.UpdateControl = _updateTaskActionControl;
							_formTemplate.TaskActionControls.Add(_taskActionControl);
						}
					}
				}
			}

			IpClientEvent.EventItem.AllowAnyUserToFinishEvent = false;
		}

		private void LoadFormTemplatesAndViews()
		{
			Common.PopulateFormTemplates(IpProcess.FormTemplates, cboFormTemplate, 1, _formTemplate, true);
			Common.PopulateViews(_formTemplate,
				cboClientEventView,
				IpClientEvent.EventItem.FormTemplateView,
				false);
		}

		private void LoadTaskActionControlPath(string view)
		{
			if (_formTemplate != null)
			{
				if (_formTemplate.HasOpenXsn)
				{
					// An existing control for the view is reused with its stored path; otherwise a
					// new one is made for this view with its default path.
					_taskActionControl = TaskActionControl.GetObject(view, _formTemplate.TaskActionControls);
					if (_taskActionControl == null)
					{
						_taskActionControl = new TaskActionControl(_formTemplate);
						_taskActionControl.View = view;

						txtTaskActionFieldPath.K2Field = _taskActionControl.DataSourcePath;
					}
					else
					{
						txtTaskActionFieldPath.K2Field = _taskActionControl.DataSourcePath;
					}
				}
			}
		}

		private void SetUpdateTaskActionControl()
		{
			// Nothing is asked if the user already answered since the path last changed.
			if (_hasUpdatedTaskActionControl) return;

			// An empty path or no control gives false without asking.
			if (this.txtTaskActionFieldPath.IsEmpty || _taskActionControl == null)
			{
				_updateTaskActionControl = false;
				return;
			}

			// The editor is loaded with the control, the XSN's views and the main data source
			// template XML; its flags then decide which question is asked.
			TaskActionControlEditor ctrlEditor = _formTemplate.CtrlEditor;
			_taskActionControl.DataSourcePath = this.txtTaskActionFieldPath.K2Field;
			ctrlEditor.Initialize(new TaskActionControlObject(_taskActionControl), _formTemplate.Xsn.Views, _formTemplate.Xsn.MainDataSource.GetTemplateXml());

			Modalwindowbuttons result;
			Modalwindowbuttons[] buttons = new Modalwindowbuttons[] { Modalwindowbuttons.Yes, Modalwindowbuttons.No };

			// Each question sets the flag to true only on Yes. A drop down that already reads from
			// the workflow's own external source sets it to true without asking; any other
			// DropDownEntries value keeps the previous answer.
			if (!ctrlEditor.FieldBoundToControl)
			{
				result = Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Question, "The field is not bound to a control. Do you want to create a drop down control that lists the possible workflow task actions, and bind it to the field?", buttons);
				if (result == Modalwindowbuttons.Yes)
				{
					_updateTaskActionControl = true;
				}
				else
				{
					_updateTaskActionControl = false;
				}
			}
			else if (!ctrlEditor.FieldBoundToDropDown)
			{
				result = Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Question, "The field is not bound to a drop down control. Do you want to change the control to a drop down that lists the possible workflow task actions?", buttons);
				if (result == Modalwindowbuttons.Yes)
				{
					_updateTaskActionControl = true;
				}
				else
				{
					_updateTaskActionControl = false;
				}
			}
			else
			{
				switch (ctrlEditor.DropDownEntries)
				{
					case FormTemplate.DropDownEntries.Manual:
						result = Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Question, "The drop down control bound to the field is configured to use manual options. Do you want to change the drop down configuration to list the possible workflow task actions instead?", buttons);
						if (result == Modalwindowbuttons.Yes)
						{
							_updateTaskActionControl = true;
						}
						else
						{
							_updateTaskActionControl = false;
						}
						break;

					case FormTemplate.DropDownEntries.MainDataSource:
						result = Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Question, "The drop down control bound to the field is configured to look up values from the main data source. Do you want to change the drop down configuration to list the possible workflow task actions instead?", buttons);
						if (result == Modalwindowbuttons.Yes)
						{
							_updateTaskActionControl = true;
						}
						else
						{
							_updateTaskActionControl = false;
						}
						break;

					case FormTemplate.DropDownEntries.ExternalDataSource:
						if (ctrlEditor.OtherExternalDataSource)
						{
							result = Common.ShowMessage(this.Wizard.Host.WindowHandle, Modalwindowicons.Question, "The drop down control bound to the field is configured to look up values from a different external data source. Do you want to change the drop down configuration to list the possible workflow task actions instead?", buttons);
							if (result == Modalwindowbuttons.Yes)
							{
								_updateTaskActionControl = true;
							}
							else
							{
								_updateTaskActionControl = false;
							}
						}
						else
						{
							_updateTaskActionControl = true;
						}
						break;
				}
			}

			// Marks the answer as current until the path text changes again.
			_hasUpdatedTaskActionControl = true;
		}

		private bool ValidatePage()
		{
			// A hidden page always passes and skips every check.
			if (!this.Visible) return true;
			this.HideK2Errors();

			bool ok = true;

			// An invalid name does not stop validation, but an invalid template returns at once,
			// so both errors can be shown together.
			bool result = this.ValidateEventName();
			if (!result) ok = false;
			result = Common.ValidateFormTemplateName(this, cboFormTemplate);
			if (!result) return false;

			// The XSN is opened only to prove it loads and is closed again in finally; a failure
			// is reported on the template combo.
			if (!_formTemplate.HasOpenXsn)
			{
				try
				{
					_formTemplate.InitializeXsn(true);
				}
				catch (Exception ex)
				{
					this.ShowK2Error(cboFormTemplate, ex.Message);
					return false;
				}
				finally
				{
					_formTemplate.CloseXsn();
				}
			}

			result = Common.ValidateViewName(this, cboClientEventView);
			if (!result) return false;
			// Only after the view check passes is the field path checked.
			result = this.ValidateTaskActionControlPath();
			if (!result) return false;

			return ok;
		}

		private bool ValidateEventName()
		{
			if (string.IsNullOrEmpty(txtEventName.K2Field.DesignTimeValue.Trim()))
			{
				this.ShowK2Error(txtEventName, InfoPathWizardResource.errorEventNameEmpty);
				return false;
			}
			// The untrimmed text is passed; EventNameExists trims it.
			bool exists = this.EventNameExists(txtEventName.K2Field.DesignTimeValue);
			if (exists)
			{
				this.ShowK2Error(txtEventName, InfoPathWizardResource.errorEventNameExists);
				return false;
			}
			return true;
		}

		private bool EventNameExists(string name)
		{
			// Names are trimmed and compared case-insensitively. A match on the event's own
			// current name is ignored: with events "Review" (current) and "Approve", typing "
			// approve " returns true, while "review" returns false.
			foreach (Event _event in IpClientEvent.Activity.Events)
			{
				bool exists = string.Compare(_event.Name.Trim(), name.Trim(), true) == 0;
				bool current = string.Compare(_event.Name.Trim(), IpClientEvent.Name.Trim(), true) == 0;
				if (exists && !current)
				{
					return true;
				}
			}
			return false;
		}

		private bool ValidateTaskActionControlPath()
		{
			// An empty path fails even when the XSN is closed.
			if (this.txtTaskActionFieldPath.IsEmpty)
			{
				this.ShowK2Error(txtTaskActionFieldPath, InfoPathWizardResource.errorFieldEmpty);
				return false;
			}

			// The path is checked against the main data source only while the XSN is open;
			// otherwise, or without a task action control, the check is skipped.
			if (_taskActionControl != null && _taskActionControl.Parent.HasOpenXsn)
			{
				if (!_taskActionControl.Parent.Xsn.MainDataSource.IsValidPath(TaskActionControl.GetDataSourceXpath(this.txtTaskActionFieldPath.K2Field)))
				{
					this.ShowK2Error(txtTaskActionFieldPath, InfoPathWizardResource.errorInvalidDataSourceField);
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
