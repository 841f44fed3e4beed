/*
 * Edits the form settings of a process start form or a user task: the chosen form, whether to
 * create a new form state or reuse an existing one, and an optional item reference. The
 * constructor reads the host's InputData XML and builds the SOAP client. Init then restores a
 * saved FormSettings element or prefills from input data, and GetResultXml writes the panel back
 * in the same FormSettings shape. States and the default item reference come from asynchronous
 * service calls, whose completion handlers populateFormStates and GetItemReferences update the
 * combo, radios and reference field when replies arrive. The _isInit and _isLoading flags change
 * how GetFormControlStates enables controls, and a cached parent container decides how expanding
 * the details resizes the host.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Threading;
	using System.Xml.Linq;
	using System.Xml.XPath;
	using C1.Silverlight.RichTextBox;
	using Sourcecode.WebDesigner.Designer;
	using Sourcecode.WebDesigner.Designer.DragDrop;
	using static Sourcecode.WebDesigner.Designer.MainApplication;
	using Sourcecode.WebDesigner.Designer.MVC;
	using SourceCode.WebDesigner.Designer.ObjectModel;
	using static Sourcecode.WebDesigner.Designer.Page;
	using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins;
	using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
	using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
	using SourceCode.WebDesigner.DesignerPlugin.General;
	using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
	using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
	using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
	using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;

	public partial class FormsSubSettingsControl : UserControl, IDragDrop, IDisposable
	{
		/// <summary>
		/// Signature of SetFolio; this control raises it only with an empty string, when the form
		/// field is found empty during init or loading.
		/// </summary>
		internal delegate void SetFolioEventHandler(string value);

		/// <summary>
		/// Value element of the SecondarySmartObjects input property; GetResultXml copies its
		/// SecondaryItemRef child when no form browse has supplied newer references.
		/// </summary>
		private XElement _secondaryItemRefs;

		/// <summary>
		/// Parsed from the IsDocLib input property in the constructor and forwarded to
		/// SyncProcessItemReferences.
		/// </summary>
		private bool _IsDocLib;

		/// <summary>
		/// Parsed once from MainApplicationControl.InputData; Init later reads EditFormGuid and
		/// EditFormName from it for user-task forms.
		/// </summary>
		private XDocument _inputData;

		/// <summary>
		/// State element from a start form's saved settings; GetResultXml reuses it whole when an
		/// existing state is chosen but the combo has no selection yet, for example before the
		/// states reply arrives.
		/// </summary>
		private XElement _elSavedState;

		/// <summary>
		/// Stays null when the saved settings carry no ItemReference or its mapped value is neither
		/// true nor false; Init queries the service for a default item reference only while it is
		/// null.
		/// </summary>
		private bool? _isReferenceMapped;

		/// <summary>
		/// True only while OnProcessCategoryScreenClosed sets a newly browsed form, so
		/// GetFormControlStates re-enables the controls for it.
		/// </summary>
		private bool _isLoading;

		/// <summary>
		/// True for the duration of Init, giving any GetFormControlStates call in that window the
		/// same enable/disable branch as _isLoading.
		/// </summary>
		private bool _isInit;

		/// <summary>
		/// One-shot delay: started after each item-reference reply and stopped in its first tick.
		/// </summary>
		private DispatcherTimer _timer;

		/// <summary>
		/// Chooses between the start-form layout (txtItemRef, make-default checkbox) and the
		/// user-task layout (txtItemRefUserTask).
		/// </summary>
		private bool _isStartForm;

		/// <summary>
		/// Supplied by Init; its ContextBrowser is reloaded after a new form is browsed.
		/// </summary>
		private WizardContainer _wizardContainer;

		/// <summary>
		/// FormSettings element from the document given to Init, null on first configuration; it
		/// has the shape GetResultXml produces.
		/// </summary>
		private XElement _elForms;

		/// <summary>
		/// SmartObjectServer input value passed to both service calls; the constructor reads it
		/// without a null check, so the property must be present.
		/// </summary>
		private string _smoConnection = string.Empty;

		private bool _isReferenceChecked;

		/// <summary>
		/// Prefill for txtForm when no saved settings exist; comes from ObjectId, replaced by
		/// EditFormGuid for user tasks.
		/// </summary>
		private string _currentFormId = string.Empty;

		/// <summary>
		/// Prefill name paired with _currentFormId, from FormName or, for user tasks, EditFormName.
		/// </summary>
		private string _currentFormName = string.Empty;

		/// <summary>
		/// Form modification stamp: restored from saved ModifiedDate, overwritten by each states
		/// reply, and compared in CheckIfWorkflowTaskIsCreatedButNotDeployed.
		/// </summary>
		private string _modifiedDate = string.Empty;

		/// <summary>
		/// Id of the state matched in the last states reply; UserControl_Loaded reselects it.
		/// </summary>
		private string _existingState = string.Empty;

		/// <summary>
		/// Host found by walking up the visual tree, SaveProcessControl first, else
		/// PluginContainer; it picks the sizing branch in OnTwistyStateChanged and the process-name
		/// default for new states.
		/// </summary>
		private FrameworkElement container;

		/// <summary>
		/// Kept so Dispose can unsubscribe the same delegate instance that the constructor
		/// attached.
		/// </summary>
		private EventHandler<Service.GetFormStatesXmlCompletedEventArgs> _getFormStatesXmlCompletedEventArgs;

		/// <summary>
		/// Created per control against RootURL plus EventWeb/FormsWebService.asmx; Dispose aborts
		/// and nulls it.
		/// </summary>
		private Service.FormsWebServiceSoapClient soapClient;

		protected bool _enableUserTaskAdvancedSettings;

		private bool _isDisposed;

		private bool _itemReferencesEnabled = true;

		/// <summary>
		/// Set true whenever the state list or the state choice changes; nothing in this class
		/// resets it.
		/// </summary>
		public bool StateChanged;

		private WizardContainer _categoryWizardContainer;

		private Popup _categoryPopup;

		private BrowseFormsControl _categoryControl;

		/// <summary>
		/// SecondaryItemReferences from the last finished form browse; it takes precedence over
		/// _secondaryItemRefs in GetResultXml and CreateItemReferences.
		/// </summary>
		private XElement _newSecondaryItemReferences;

		internal event SetFolioEventHandler SetFolio;

		public event EventHandler FormChanged;

		private void SetFolioOnFormNameChanged(string value)
		{
			if (this.SetFolio != null)
			{
				this.SetFolio(value);
			}
		}

		public string SelectedStateName { get; set; }

		public string SelectedStateId { get; set; }

		public string PreviousFormId { get; set; }

		/// <summary>
		/// Parsed afresh from the field's XML on every read, so it always reflects the current
		/// drop; empty when the field is empty.
		/// </summary>
		public string FormId
		{
			get
			{
				if (txtForm.IsEmpty())
				{
					return string.Empty;
				}
				return General.GetFormId(XElement.Parse(txtForm.GetXml()));
			}
		}

		public string FormName
		{
			get
			{
				if (txtForm.IsEmpty())
				{
					return string.Empty;
				}
				return General.GetFormName(XElement.Parse(txtForm.GetXml()));
			}
		}

		public string FormModifiedDate
		{
			get
			{
				return _modifiedDate;
			}
			set
			{
				_modifiedDate = value;
			}
		}

		/// <summary>
		/// Typed text when the new-state radio is checked, otherwise the selected combo text.
		/// </summary>
		public string StateName
		{
			get
			{
				if (NewState)
				{
					return txtNewState.GetText();
				}
				return cboStates.SelectedItemText;
			}
		}

		/// <summary>
		/// Empty for a new state or when nothing is selected; otherwise the combo item data, which
		/// populateFormStates fills with the state's id attribute.
		/// </summary>
		public string StateId
		{
			get
			{
				if (NewState)
				{
					return string.Empty;
				}
				if (cboStates.SelectedItemData != null)
				{
					return cboStates.SelectedItemData.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Requires IsChecked to be non-null: ToString of a null bool? is an empty string, which
		/// bool.Parse rejects.
		/// </summary>
		public bool NewState => bool.Parse(rdbNewState.IsChecked.ToString());

		public List<string> FormStates { get; private set; }

		internal bool ItemReferencesEnabled
		{
			get
			{
				return _itemReferencesEnabled;
			}
			set
			{
				_itemReferencesEnabled = value;
			}
		}

		/// <summary>
		/// The setter also shows or collapses the parameter and settings-button stacks, which the
		/// constructor starts collapsed.
		/// </summary>
		public bool EnableUserTaskAdvancedSettings
		{
			get
			{
				return _enableUserTaskAdvancedSettings;
			}
			set
			{
				_enableUserTaskAdvancedSettings = value;
				if (_enableUserTaskAdvancedSettings)
				{
					stackParameters.Visibility = Visibility.Visible;
					stackSettingsButtons.Visibility = Visibility.Visible;
				}
				else
				{
					stackParameters.Visibility = Visibility.Collapsed;
					stackSettingsButtons.Visibility = Visibility.Collapsed;
				}
			}
		}

		public bool IsDisposed => _isDisposed;

		public FormsSubSettingsControl()
		{
			InitializeComponent();
			FormStates = new List<string>();
			cboStates.IsEnabled = false;
			lblForm.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_Form;
			rdbNewState.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_CreateState;
			rdbUseExistingState.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_UseState;
			chkMakeStateDefault.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_DefaultState;
			txtNewState.TypeOnly();
			txtForm.DropOnly();
			txtForm.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.SelectForm;
			twistyControl.AssociatedControls.Add(FormsDetails);
			twistyControl.Collapse();
			stackSettingsButtons.Visibility = Visibility.Collapsed;
			stackParameters.Visibility = Visibility.Collapsed;
			txtItemRef.DisableMultipleDrop();
			txtItemRefUserTask.DisableMultipleDrop();
			// InputData holds Property elements, each with a Name and a Value child; the reads
			// below pick values by Name.
			_inputData = XDocument.Parse(MainApplicationControl.InputData);
			// The required marker is hidden only when FormRequired parses as false; a missing or
			// unparsable value leaves it visible.
			if (bool.TryParse(_inputData.GetElementValue("InputData/Property[Name='FormRequired']/Value"), out var result) && !result)
			{
				txtFormRequired.Opacity = 0.0;
			}
			if (_inputData.XPathSelectElement("InputData/Property[Name='SecondarySmartObjects']") != null)
			{
				_secondaryItemRefs = _inputData.XPathSelectElement("InputData/Property[Name='SecondarySmartObjects']").Element("Value");
			}
			XElement xElement = _inputData.XPathSelectElement("InputData/Property[Name='ObjectId']");
			XElement xElement2 = _inputData.XPathSelectElement("InputData/Property[Name='FormName']");
			if (_inputData.XPathSelectElement("InputData/Property[Name='IsDocLib']") != null)
			{
				// bool.Parse throws if the IsDocLib value is not a boolean literal.
				_IsDocLib = bool.Parse(_inputData.XPathSelectElement("InputData/Property[Name='IsDocLib']").Element("Value").Value);
			}
			if (xElement != null)
			{
				_currentFormId = xElement.Element("Value").Value;
			}
			if (xElement2 != null)
			{
				_currentFormName = xElement2.Element("Value").Value;
			}
			_smoConnection = _inputData.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;
			EndpointAddress endpointAddress = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
			BasicHttpBinding can = General.GetWebServiceBinding(endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
			soapClient = new Service.FormsWebServiceSoapClient(can, endpointAddress);
			// The states handler is stored so Dispose removes the same instance; the
			// item-reference handler is attached per request in InitWebServiceParams.
			_getFormStatesXmlCompletedEventArgs = populateFormStates;
			soapClient.GetFormStatesXmlCompleted += _getFormStatesXmlCompletedEventArgs;
			twistyControl.OnTwistyStateChanged += OnTwistyStateChanged;
			_timer = new DispatcherTimer();
			// 600 ms delay before TimedExpandEvent checks whether to expand the details after an
			// item-reference reply.
			_timer.Interval = new TimeSpan(0, 0, 0, 0, 600);
			_timer.Tick += TimedExpandEvent;
		}

		public void Init(XElement doc, bool isStartForm, WizardContainer wizardContainer)
		{
			// Stays true until just before the final GetFormControlStates call, which therefore
			// takes the non-init branch.
			_isInit = true;
			cboStates.IsEnabled = false;
			_wizardContainer = wizardContainer;
			_elForms = doc.XPathSelectElement("FormSettings");
			_isStartForm = isStartForm;
			if (_elForms != null)
			{
				XElement xElement = _elForms.XPathSelectElement("ModifiedDate");
				if (xElement != null)
				{
					_modifiedDate = xElement.Value;
				}
			}
			// The user-task layout hides the make-default option, and GetResultXml omits
			// makeDefault for non-start forms too.
			if (!_isStartForm)
			{
				chkMakeStateDefault.Visibility = Visibility.Collapsed;
				frameControl.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.UserTaskForm;
			}
			else
			{
				frameControl.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_Header;
			}
			if (ItemReferencesEnabled)
			{
				ShowCorrectItemReferencePanel(_isStartForm);
			}
			if (_elForms != null)
			{
				// Form holds form-field XML stored as text, so it is parsed once for the field and
				// again for PreviousFormId.
				txtForm.SetValue(XElement.Parse(_elForms.Element("Form").Value));
				PreviousFormId = General.GetFormId(XElement.Parse(_elForms.Element("Form").Value));
				if (_isStartForm)
				{
					_elSavedState = _elForms.Element("State");
					// Start-form settings must carry State with a makeDefault attribute;
					// bool.Parse throws otherwise.
					chkMakeStateDefault.IsChecked = bool.Parse(_elForms.Element("State").Attribute("makeDefault").Value);
					if (_elForms.Element("ItemReference") != null)
					{
						// mapped is compared case-insensitively; any value other than true or
						// false leaves _isReferenceMapped null, so the default-reference lookup
						// below can still run.
						if (string.Compare(_elForms.Element("ItemReference").Attribute("mapped").Value, "true", StringComparison.CurrentCultureIgnoreCase) == 0)
						{
							txtItemRef.SetValue(XElement.Parse(_elForms.Element("ItemReference").Value));
							chkCreateReference.IsChecked = true;
							_isReferenceMapped = true;
						}
						else if (string.Compare(_elForms.Element("ItemReference").Attribute("mapped").Value, "false", StringComparison.CurrentCultureIgnoreCase) == 0)
						{
							EnableDisableReferenceControls(Enable: false);
							_isReferenceMapped = false;
						}
					}
				}
				else if (_elForms.Element("ItemReference") != null)
				{
					if (string.Compare(_elForms.Element("ItemReference").Attribute("mapped").Value, "true", StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						txtItemRefUserTask.SetValue(XElement.Parse(_elForms.Element("ItemReference").Value));
						chkCreateReference.IsChecked = true;
						_isReferenceMapped = true;
					}
					else if (string.Compare(_elForms.Element("ItemReference").Attribute("mapped").Value, "false", StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						EnableDisableReferenceControls(Enable: false);
						_isReferenceMapped = false;
					}
				}
				// createNew picks the radio; a new state restores its typed name, while an
				// existing state only remembers its id so populateFormStates can select it once
				// the list arrives.
				bool flag = bool.Parse(_elForms.Element("State").Attribute("createNew").Value);
				rdbNewState.IsChecked = flag;
				rdbUseExistingState.IsChecked = !flag;
				if (flag)
				{
					cboStates.IsEnabled = false;
					reqNewState.Opacity = 1.0;
					txtNewState.SetValue(_elForms.XPathSelectElement("State/Name").Value);
				}
				else
				{
					cboStates.IsEnabled = true;
					reqNewState.Opacity = 0.5;
					SelectedStateId = _elForms.Element("State").Attribute("id").Value;
				}
				// The saved name is remembered in both cases; populateFormStates uses it to match
				// the WorkflowTask state.
				SelectedStateName = _elForms.XPathSelectElement("State/Name").Value;
			}
			else
			{
				if (!_isStartForm)
				{
					// No saved settings: user tasks prefer EditFormGuid and EditFormName,
					// otherwise the constructor's ObjectId and FormName values remain.
					XElement xElement = _inputData.XPathSelectElement("InputData/Property[Name='EditFormGuid']");
					XElement xElement2 = _inputData.XPathSelectElement("InputData/Property[Name='EditFormName']");
					if (xElement != null)
					{
						_currentFormId = xElement.Element("Value").Value;
					}
					if (xElement2 != null)
					{
						_currentFormName = xElement2.Element("Value").Value;
					}
				}
				if (!string.IsNullOrEmpty(_currentFormName))
				{
					txtForm.SetValue(General.FormField(_currentFormName, _currentFormId));
				}
				else
				{
					// Last fallback is the process settings data, wrapped in a Root element so a
					// fragment with sibling elements still parses.
					XElement xElement3 = XElement.Parse("<Root>" + MainApplicationControl.Process.SettingsData + "</Root>").XPathSelectElement("FormSettings/Form");
					if (xElement3 != null)
					{
						txtForm.SetValue(XElement.Parse(xElement3.Value));
					}
				}
			}
			// The default item reference is fetched only for start forms with a filled form and no
			// saved mapped decision.
			if (!txtForm.IsEmpty() && !string.IsNullOrEmpty(FormId) && !string.IsNullOrEmpty(FormName) && !_isReferenceMapped.HasValue && _isStartForm)
			{
				_isReferenceChecked = true;
				InitWebServiceParams(FormId, FormName);
			}
			if (!string.IsNullOrEmpty(FormId))
			{
				General.UpdateEventedList(FormId);
			}
			// Grows the nearest MainScreenSettingsPluginControl, or else Page1, by 55 units on
			// each Init call.
			if (this.FindParent<MainScreenSettingsPluginControl>() != null)
			{
				this.FindParent<MainScreenSettingsPluginControl>().Height += 55.0;
			}
			else if (this.FindParent<Page1>() != null)
			{
				this.FindParent<Page1>().Height += 55.0;
			}
			// States are requested only when the combo is empty and a form is chosen; the reply is
			// handled asynchronously in populateFormStates.
			if (cboStates.ItemCount == 0 && !txtForm.IsEmpty())
			{
				PopulateFormStates();
			}
			_isInit = false;
			GetFormControlStates();
		}

		/// <summary>
		/// Clears the start-form reference box, re-subscribes GetItemReferences (remove then add,
		/// so repeated calls keep one subscription), and starts the lookup only when both id and
		/// name are non-empty.
		/// </summary>
		private void InitWebServiceParams(string FormID, string FormName)
		{
			txtItemRef.Clear();
			soapClient.GetFormSmartObjectForItemReferenceCompleted -= GetItemReferences;
			soapClient.GetFormSmartObjectForItemReferenceCompleted += GetItemReferences;
			if (!string.IsNullOrEmpty(FormID) && !string.IsNullOrEmpty(FormName))
			{
				soapClient.GetFormSmartObjectForItemReferenceAsync(_smoConnection, FormID, FormName);
			}
		}

		/// <summary>
		/// A transport error or a result starting with &lt;Error&gt; is shown as a message;
		/// otherwise the reply's ViewCount drives auto-filling of txtItemRef.
		/// </summary>
		private void GetItemReferences(object sender, Service.GetFormSmartObjectForItemReferenceCompletedEventArgs e)
		{
			if (e.Error != null || e.Result.StartsWith("<Error>"))
			{
				string text = string.Empty;
				if (e.Error != null)
				{
					text = e.Error.Message;
				}
				else
				{
					text = XElement.Parse(e.Result).Value;
				}
				MainPage.ShowMessage(text, false);
			}
			else
			{
				XElement xElement = XElement.Parse(e.Result);
				XElement xElement2 = xElement.XPathSelectElement("ViewCount");
				chkCreateReference.IsEnabled = true;
				txtItemRef.IsEnabled = true;
				requiredFieldReference.Opacity = 1.0;
				if (xElement2 != null)
				{
					// With ViewCount 1 the single SmartObject is used only if it has a Method with
					// a Name; otherwise every reference control is disabled and the box unticked.
					int num = int.Parse(xElement2.Value);
					if (num == 1)
					{
						XElement xElement3 = xElement.XPathSelectElement("SmartObject");
						XElement xElement4 = xElement.XPathSelectElement("SmartObject/Method");
						if (xElement4 != null && xElement4.Element("Name") != null && xElement3 != null)
						{
							// The display text joins view and method display names with " - ",
							// e.g. "Edit" and "Save" give "Edit - Save".
							txtItemRef.SetValue(General.ReferenceField(FormName, FormId, xElement3.Element("SmartObjectName").Value, xElement3.Element("SmartObjectDisplayName").Value, xElement3.Element("SmartObjectID").Value, xElement3.Element("SmartObjectSourceID").Value, xElement3.Element("ViewName").Value, xElement3.Element("ViewID").Value, xElement3.Element("InstanceID").Value, xElement4.Element("Name").Value, xElement4.Element("DisplayName").Value, xElement4.Element("Type").Value, xElement3.Element("ViewDisplayName").Value + " - " + xElement4.Element("DisplayName").Value, xElement3.Element("ViewType").Value));
							chkCreateReference.IsChecked = true;
						}
						else
						{
							EnableDisableAllReferenceControls(Enable: false);
							chkCreateReference.IsChecked = false;
						}
					}
					else
					{
						// Any other count considers only SmartObjects whose ViewType is Capture:
						// exactly one is auto-filled as above, several only tick the box and leave
						// the choice to the user, none changes nothing here.
						int num2 = 0;
						if (xElement.XPathSelectElement("SmartObject[ViewType='Capture']") != null)
						{
							num2 = xElement.XPathSelectElements("SmartObject[ViewType='Capture']").Count();
						}
						if (num2 == 1)
						{
							XElement xElement5 = xElement.XPathSelectElement("SmartObject[ViewType='Capture']");
							if (xElement5 != null)
							{
								XElement xElement6 = xElement5.Element("Method");
								if (xElement6 != null && xElement6.Element("Name") != null)
								{
									txtItemRef.SetValue(General.ReferenceField(FormName, FormId, xElement5.Element("SmartObjectName").Value, xElement5.Element("SmartObjectDisplayName").Value, xElement5.Element("SmartObjectID").Value, xElement5.Element("SmartObjectSourceID").Value, xElement5.Element("ViewName").Value, xElement5.Element("ViewID").Value, xElement5.Element("InstanceID").Value, xElement6.Element("Name").Value, xElement6.Element("DisplayName").Value, xElement6.Element("Type").Value, xElement5.Element("ViewDisplayName").Value + " - " + xElement6.Element("DisplayName").Value, xElement5.Element("ViewType").Value));
									chkCreateReference.IsChecked = true;
								}
								else
								{
									EnableDisableAllReferenceControls(Enable: false);
									chkCreateReference.IsChecked = false;
								}
							}
							else
							{
								EnableDisableAllReferenceControls(Enable: false);
								chkCreateReference.IsChecked = false;
							}
						}
						else if (num2 > 1)
						{
							chkCreateReference.IsChecked = true;
						}
					}
					// ViewCount 0 leaves nothing to reference, so after the Capture branch found
					// none the controls are disabled.
					if (num == 0)
					{
						EnableDisableAllReferenceControls(Enable: false);
					}
				}
			}
			// Runs on success and error alike; TimedExpandEvent fires 600 ms later.
			_timer.Start();
		}

		/// <summary>
		/// Stops the timer so it acts once, then expands the details only when a reference is
		/// wanted but the box is still empty and the details are collapsed.
		/// </summary>
		private void TimedExpandEvent(object sender, EventArgs e)
		{
			_timer.Stop();
			if (chkCreateReference.IsChecked.Value && txtItemRef.IsEmpty() && !twistyControl.Expanded)
			{
				ExpandTwistyControl();
			}
		}

		/// <summary>
		/// Toggles the state controls; the reference box follows only while the checkbox is ticked,
		/// and its marker is set opaque even when disabling. Disabling also locks the combo, while
		/// enabling leaves the combo to the radio handlers. Every call ends with the new-state
		/// radio checked.
		/// </summary>
		private void EnableDisableControls(bool Enable)
		{
			txtNewState.IsEnabled = Enable;
			rdbNewState.IsEnabled = Enable;
			rdbUseExistingState.IsEnabled = Enable;
			chkMakeStateDefault.IsEnabled = Enable;
			if (chkCreateReference.IsChecked.Value)
			{
				txtItemRef.IsEnabled = Enable;
				requiredFieldReference.Opacity = 1.0;
			}
			if (Enable)
			{
				if (rdbNewState.IsChecked.Value)
				{
					rdbNewState.IsEnabled = Enable;
				}
			}
			else
			{
				cboStates.IsEnabled = Enable;
			}
			rdbNewState.IsChecked = true;
		}

		/// <summary>
		/// Unlike EnableDisableReferenceControls, this also locks or unlocks the checkbox itself.
		/// </summary>
		private void EnableDisableAllReferenceControls(bool Enable)
		{
			chkCreateReference.IsEnabled = Enable;
			EnableDisableReferenceControls(Enable);
		}

		/// <summary>
		/// Opacity 1.0 marks the reference as required; 0.5 dims the marker.
		/// </summary>
		private void EnableDisableReferenceControls(bool Enable)
		{
			txtItemRef.IsEnabled = Enable;
			if (Enable)
			{
				requiredFieldReference.Opacity = 1.0;
			}
			else
			{
				requiredFieldReference.Opacity = 0.5;
			}
		}

		/// <summary>
		/// Shows one of two reference panels: start forms use the drop-only txtItemRef, user tasks
		/// use txtItemRefUserTask with typing disabled; the shared checkbox gets matching text.
		/// </summary>
		private void ShowCorrectItemReferencePanel(bool IsStartForm)
		{
			if (IsStartForm)
			{
				stackProcessSettingReferenceItem.Visibility = Visibility.Visible;
				stackUserTaskReferenceItem.Visibility = Visibility.Collapsed;
				txtItemRef.DropOnly();
				txtItemRef.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_CreateItemReferenceWaterMark;
				chkCreateReference.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsProcessSettingsDetails_CreateItemReference;
			}
			else
			{
				stackProcessSettingReferenceItem.Visibility = Visibility.Collapsed;
				stackUserTaskReferenceItem.Visibility = Visibility.Visible;
				txtItemRefUserTask.DisableUserType();
				txtItemRefUserTask.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsUserTask_CreateItemReferenceWaterMark;
				chkCreateReference.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.FormsUserTask_CreateItemReferenceCheckBoxText;
			}
		}

		/// <summary>
		/// Resizes the host when the details expand or collapse: SaveProcessControl hosts and the
		/// MainScreenSettingsPluginControl change by 128, PluginContainer hosts change Page1 by
		/// 220. Each delta is added on expand and subtracted on collapse, so both must stay equal
		/// or repeated toggling drifts the sizes.
		/// </summary>
		private void OnTwistyStateChanged(bool isExpanded)
		{
			// Looked up once and cached; SaveProcessControl is preferred over PluginContainer.
			if (container == null)
			{
				container = this.FindParent<SaveProcessControl>();
			}
			if (container == null)
			{
				container = this.FindParent<PluginContainer>();
			}
			if (isExpanded)
			{
				if (container is SaveProcessControl)
				{
					// On expand, an empty new-state name defaults to the process name.
					if (txtNewState.IsEmpty() && bool.Parse(rdbNewState.IsChecked.ToString()))
					{
						txtNewState.SetValue((container as SaveProcessControl).ProcessName);
					}
					container.Height = container.ActualHeight + 128.0;
					(container as SaveProcessControl)._wizardContainer.RefreshCurrentPageSize();
					this.FindParent<MainScreenSettingsPluginControl>().Height += 128.0;
				}
				else if (container is PluginContainer)
				{
					Page1 page = this.FindParent<Page1>();
					page.Height = page.ActualHeight + 220.0;
					page.UpdateLayout();
					page.RequiresContextBrowser = true;
					// In a Page1 wizard that contains a ClientWizardControl page, the default name
					// is WorkflowTask instead.
					if (txtNewState.IsEmpty() && bool.Parse(rdbNewState.IsChecked.ToString()) && page.AllPages.SingleOrDefault((object x) => x.GetType() == typeof(ClientWizardControl)) != null)
					{
						txtNewState.SetValue(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
					}
					(container as PluginContainer).RefreshHeight();
					this.FindParent<PluginContainer>()._wizardContainer.RefreshCurrentPageSize();
				}
			}
			else if (container is SaveProcessControl)
			{
				container.Height = container.ActualHeight - 128.0;
				(container as SaveProcessControl)._wizardContainer.RefreshCurrentPageSize();
				this.FindParent<MainScreenSettingsPluginControl>().Height -= 128.0;
			}
			else if (container is PluginContainer)
			{
				Page1 page2 = this.FindParent<Page1>();
				page2.Height = page2.ActualHeight - 220.0;
				page2.UpdateLayout();
				// RequiresContextBrowser is set while expanded and cleared on collapse.
				page2.RequiresContextBrowser = false;
				(container as PluginContainer).RefreshHeight();
				this.FindParent<PluginContainer>()._wizardContainer.RefreshCurrentPageSize();
			}
			// Without a chosen form the state controls are disabled whatever the twisty state.
			if (string.IsNullOrEmpty(FormId))
			{
				EnableDisableControls(Enable: false);
			}
		}

		/// <summary>
		/// Clears the selection and items before the asynchronous request so no stale states
		/// remain; id and name are parsed from the field, so callers only run this with a form
		/// chosen.
		/// </summary>
		public void PopulateFormStates()
		{
			StateChanged = true;
			cboStates.SelectedItemData = null;
			cboStates.ClearItems();
			soapClient.GetFormStatesXmlAsync(General.GetFormId(XElement.Parse(txtForm.GetXml())), General.GetFormName(XElement.Parse(txtForm.GetXml())), _smoConnection);
		}

		/// <summary>
		/// The reply is a root carrying a FormModifiedDate attribute with State children, each
		/// having an id attribute and a Name element. The handler rebuilds the combo and
		/// FormStates, selects a matching state if any, and otherwise, with at least one state,
		/// checks the new-state radio and proposes a name.
		/// </summary>
		private void populateFormStates(object sender, Service.GetFormStatesXmlCompletedEventArgs e)
		{
			if (e.Error != null || e.Result.StartsWith("<Error>"))
			{
				string text = string.Empty;
				if (e.Error != null)
				{
					text = e.Error.Message;
				}
				else
				{
					text = XElement.Parse(e.Result).Value;
				}
				MainPage.ShowMessage(text, false);
				return;
			}
			XElement xElement = XElement.Parse(e.Result);
			cboStates.ClearItems();
			FormStates.Clear();
			bool flag = false;
			// Whether the server already lists a state named WorkflowTask for this form.
			bool flag2 = xElement.XPathSelectElements("State/Name").Any((XElement x) => x.Value == SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
			FormModifiedDate = xElement.Attribute("FormModifiedDate").Value;
			// For user tasks, when another activity has a pending WorkflowTask state and the
			// server lists none, a placeholder WorkflowTask item with an empty id is added first
			// and selected, so this task picks that pending state.
			if (!_isStartForm && CheckIfWorkflowTaskIsCreatedButNotDeployed() && !flag2 && (string.IsNullOrEmpty(SelectedStateName) || string.Equals(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask, SelectedStateName, StringComparison.OrdinalIgnoreCase)))
			{
				rdbUseExistingState.IsChecked = true;
				cboStates.AddItem(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask, string.Empty);
				flag = true;
				cboStates.SelectFirst();
				txtNewState.SetValue(string.Empty);
				FormStates.Add(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
			}
			foreach (XElement item in xElement.Elements())
			{
				cboStates.AddItem(item.Element("Name").Value, item.Attribute("id").Value);
				FormStates.Add(item.Element("Name").Value);
				// A state matches by saved id, by name equal to the typed new-state text
				// (case-insensitive), or, for user tasks without a saved id, by the name
				// WorkflowTask when the saved name is WorkflowTask or nothing was saved. Each
				// match overwrites _existingState, so the last matching item wins.
				if (string.Equals(SelectedStateId, item.Attribute("id").Value, StringComparison.OrdinalIgnoreCase) || string.Equals(txtNewState.GetText(), item.Element("Name").Value, StringComparison.OrdinalIgnoreCase) || (!_isStartForm && string.IsNullOrEmpty(SelectedStateId) && string.Equals(SelectedStateName, SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask) && string.Equals(item.Element("Name").Value, SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask)) || (!_isStartForm && SelectedStateId == null && SelectedStateName == null && string.Equals(item.Element("Name").Value, SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask)))
				{
					_existingState = item.Attribute("id").Value;
					rdbUseExistingState.IsChecked = true;
					cboStates.SelectedItemData = _existingState;
					cboStates.Select();
					flag = true;
					txtNewState.SetValue(string.Empty);
				}
			}
			// Stops when there are no states or one was selected; with two unmatched states, for
			// example, it goes on to propose a new one.
			if (cboStates.ItemCount <= 0 || flag)
			{
				return;
			}
			rdbNewState.IsChecked = true;
			cboStates.SelectFirst();
			// Start forms propose the SaveProcessControl's process name; user tasks in a wizard
			// with a ClientWizardControl page propose WorkflowTask.
			if (_isStartForm)
			{
				if (container == null)
				{
					container = this.FindParent<SaveProcessControl>();
				}
				rdbNewState.IsChecked = true;
				if (container is SaveProcessControl)
				{
					txtNewState.SetValue((container as SaveProcessControl).ProcessName);
				}
			}
			else
			{
				Page1 page = this.FindParent<Page1>();
				if (page.AllPages != null && page.AllPages.SingleOrDefault((object x) => x.GetType() == typeof(ClientWizardControl)) != null)
				{
					txtNewState.SetValue(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
				}
			}
		}

		/// <summary>
		/// Scans each activity's FormPluginData, wrapped in a root so the fragment parses, for a
		/// FormSettings state named WorkflowTask with createNew true whose ModifiedDate differs
		/// from _modifiedDate; the first hit returns true. A missing ModifiedDate counts as empty,
		/// so it differs from any non-empty _modifiedDate.
		/// </summary>
		private bool CheckIfWorkflowTaskIsCreatedButNotDeployed()
		{
			foreach (Activity activity in MainApplicationControl.Process.Activities)
			{
				string formPluginData = activity.FormPluginData;
				if (!string.IsNullOrEmpty(formPluginData))
				{
					XElement xElement = XElement.Parse("<FormPluginData>" + formPluginData + "</FormPluginData>");
					XElement xElement2 = xElement.XPathSelectElement("FormSettings/State/Name");
					string text = ((xElement.XPathSelectElement("FormSettings/ModifiedDate") == null) ? string.Empty : xElement.XPathSelectElement("FormSettings/ModifiedDate").Value);
					if (xElement2 != null && xElement2.Parent.Attribute("createNew") != null && bool.Parse(xElement2.Parent.Attribute("createNew").Value) && string.Equals(xElement2.Value, SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask, StringComparison.OrdinalIgnoreCase) && !string.Equals(_modifiedDate, text, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the FormSettings element that Init reads back: Form, an optional ItemReference
		/// with its mapped attribute, optional SecondaryItemRef, State and ModifiedDate.
		/// </summary>
		public XElement GetResultXml()
		{
			XElement xElement = new XElement("FormSettings");
			xElement.Add(new XElement("Form", txtForm.GetXml()));
			if (ItemReferencesEnabled)
			{
				XElement xElement2 = new XElement("ItemReference");
				// Init reads mapped back with a case-insensitive comparison.
				xElement2.Add(new XAttribute("mapped", bool.Parse(chkCreateReference.IsChecked.ToString())));
				if (bool.Parse(chkCreateReference.IsChecked.ToString()))
				{
					if (_isStartForm)
					{
						// Before a start-form reference is stored, CreateItemReferences syncs the
						// referenced SmartObject into the process item references.
						CreateItemReferences(XElement.Parse(txtItemRef.GetXml()), _isStartForm, xElement.Element("SecondaryItemRef"));
						xElement2.Add(txtItemRef.GetXml());
					}
					else
					{
						xElement2.Add(txtItemRefUserTask.GetXml());
					}
				}
				xElement.Add(xElement2);
			}
			// References chosen in the last browse replace those from the input data.
			if (_newSecondaryItemReferences != null)
			{
				xElement.Add(_newSecondaryItemReferences);
			}
			else if (_secondaryItemRefs != null)
			{
				xElement.Add(_secondaryItemRefs.Element("SecondaryItemRef"));
			}
			XElement xElement3 = new XElement("State");
			xElement3.Add(new XAttribute("createNew", rdbNewState.IsChecked));
			if (_isStartForm)
			{
				xElement3.Add(new XAttribute("makeDefault", chkMakeStateDefault.IsChecked));
			}
			if (!bool.Parse(rdbNewState.IsChecked.ToString()))
			{
				// Using an existing state with no combo selection yet reuses the saved State
				// element whole, including its own createNew and makeDefault, and drops the
				// element built above.
				if (cboStates.SelectedItemData == null && _elSavedState != null)
				{
					xElement3 = _elSavedState;
				}
				else
				{
					xElement3.Add(new XAttribute("id", cboStates.SelectedItemData));
					xElement3.Add(new XElement("Name", cboStates.SelectedItemText));
				}
			}
			else if (_isStartForm)
			{
				// A new start-form state with empty text falls back to the SaveProcessControl's
				// process name, or to empty when no such host exists.
				if (container == null)
				{
					container = this.FindParent<SaveProcessControl>();
				}
				string processName = string.Empty;
				if (container != null && container is SaveProcessControl)
				{
					processName = (container as SaveProcessControl).ProcessName;
				}
				XElement xElement4 = new XElement("Name");
				if (txtNewState.GetText().Length > 0)
				{
					xElement4.SetValue(txtNewState.GetText());
				}
				else
				{
					xElement4.SetValue(processName);
				}
				xElement3.Add(xElement4);
			}
			else
			{
				// A new user-task state with an empty box falls back to WorkflowTask.
				XElement xElement5 = new XElement("Name");
				if (!txtNewState.IsEmpty())
				{
					xElement5.SetValue(txtNewState.GetText());
				}
				else
				{
					xElement5.SetValue(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
				}
				xElement3.Add(xElement5);
			}
			if (!string.IsNullOrEmpty(FormId))
			{
				General.UpdateEventedList(FormId);
			}
			xElement.Add(xElement3);
			xElement.Add(new XElement("ModifiedDate", FormModifiedDate));
			return xElement;
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Hit-tests the pointer against txtForm, txtNewState and txtItemRef in that order and
		/// delegates to the first it lies inside; left and top edges are exclusive, the bottom edge
		/// inclusive. Over none of them, for example over txtItemRefUserTask, it returns null.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop result = null;
			Point position = e.GetPosition(txtForm);
			Point position2 = e.GetPosition(txtNewState);
			Point position3 = e.GetPosition(txtItemRef);
			if (position.X > 0.0 && position.X < txtForm.ActualWidth && position.Y > 0.0 && position.Y <= txtForm.ActualHeight)
			{
				return txtForm.OnDragOver(dragData, e);
			}
			if (position2.X > 0.0 && position2.X < txtNewState.ActualWidth && position2.Y > 0.0 && position2.Y <= txtNewState.ActualHeight)
			{
				return txtNewState.OnDragOver(dragData, e);
			}
			if (position3.X > 0.0 && position3.X < txtItemRef.ActualWidth && position3.Y > 0.0 && position3.Y <= txtItemRef.ActualHeight)
			{
				return txtItemRef.OnDragOver(dragData, e);
			}
			return result;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Detaches the states and item-reference handlers and aborts the client so a late reply
		/// cannot reach a disposed panel.
		/// </summary>
		public void Dispose()
		{
			if (soapClient != null)
			{
				if (_getFormStatesXmlCompletedEventArgs != null)
				{
					soapClient.GetFormStatesXmlCompleted -= _getFormStatesXmlCompletedEventArgs;
				}
				soapClient.GetFormSmartObjectForItemReferenceCompleted -= GetItemReferences;
				// Nulling the client afterwards makes a repeated Dispose do nothing.
				soapClient.Abort();
				soapClient = null;
			}
		}

		/// <summary>
		/// Reapplies a state matched by a states reply that arrived before the control was loaded.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(_existingState))
			{
				rdbUseExistingState.IsChecked = true;
				cboStates.SelectedItemData = _existingState;
				cboStates.Select();
			}
		}

		/// <summary>
		/// Switching to an existing state clears the typed name, locks the text box and dims its
		/// required marker.
		/// </summary>
		private void rdbUseExistingState_Checked(object sender, RoutedEventArgs e)
		{
			txtNewState.SetValue(string.Empty);
			StateChanged = true;
			if (cboStates != null)
			{
				cboStates.IsEnabled = true;
				txtNewState.IsEnabled = false;
				reqNewState.Opacity = 0.5;
			}
		}

		/// <summary>
		/// Fills only an empty name: start forms with a cached SaveProcessControl host get the
		/// process name, and user tasks in a wizard with a ClientWizardControl page get
		/// WorkflowTask unless the form already lists a state of that name.
		/// </summary>
		private void rdbNewState_Checked(object sender, RoutedEventArgs e)
		{
			if (_isStartForm && txtNewState != null && string.IsNullOrEmpty(txtNewState.GetText()) && container != null && container is SaveProcessControl)
			{
				txtNewState.SetValue((container as SaveProcessControl).ProcessName);
			}
			else if (!_isStartForm && txtNewState != null && string.IsNullOrEmpty(txtNewState.GetText()) && container != null && this.FindParent<Page1>().AllPages.SingleOrDefault((object x) => x.GetType() == typeof(ClientWizardControl)) != null && !FormStates.Contains(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask))
			{
				txtNewState.SetValue(SourceCode.WebDesigner.DesignerPlugin.Forms.Resources.WorkflowTask);
			}
			StateChanged = true;
			if (cboStates != null)
			{
				cboStates.IsEnabled = false;
				txtNewState.IsEnabled = true;
				reqNewState.Opacity = 1.0;
			}
		}

		private void cboStates_Selected(object sender, EventArgs e)
		{
			StateChanged = true;
		}

		/// <summary>
		/// Opens a BrowseFormsControl for the process category in a popup wizard; if constructing
		/// it throws, the message is shown but the popup still opens. The Closed handler reads the
		/// choice and tears the popup down.
		/// </summary>
		private void SelectCategory_Click(object sender, RoutedEventArgs e)
		{
			_categoryWizardContainer = new WizardContainer();
			try
			{
				_categoryControl = new BrowseFormsControl(MainApplicationControl.Process.CategoryId, FormId);
				_categoryWizardContainer.AddPage(_categoryControl);
			}
			catch (Exception ex)
			{
				MainPage.ShowMessage(ex.Message, false);
			}
			_categoryPopup = MainPage.ShowPopup(_categoryWizardContainer, null, true);
			_categoryWizardContainer.SetIcon(new SaveProcessIcon());
			Panel popupDragPanel = MainPage.GetPopupDragPanel(_categoryPopup);
			_categoryWizardContainer.SetDragPanel(popupDragPanel);
			_categoryWizardContainer.Closed += OnProcessCategoryScreenClosed;
		}

		/// <summary>
		/// A finished browse sets the form with TextChanged detached and _isLoading set, so
		/// GetFormControlStates enables the controls for the new form. It then refreshes the
		/// context browser, the item reference (start forms), the evented list and the states, and
		/// raises FormChanged. Finished or cancelled, the wizard is disposed and the popup closed
		/// and cleared.
		/// </summary>
		private void OnProcessCategoryScreenClosed(object sender, EventArgs e)
		{
			_categoryWizardContainer.Closed -= OnProcessCategoryScreenClosed;
			if (_categoryWizardContainer.Finished)
			{
				_isLoading = true;
				txtForm.TextChanged -= txtForm_TextChanged;
				txtForm.SetValue(General.FormField(_categoryControl.FormName, _categoryControl.FormId));
				GetFormControlStates();
				_isLoading = false;
				txtForm.TextChanged += txtForm_TextChanged;
				_newSecondaryItemReferences = _categoryControl.SecondaryItemReferences;
				if (_isStartForm)
				{
					_wizardContainer.ContextBrowser.LoadContextBrowser("ProcessSettings", false, false, FormId);
					InitWebServiceParams(_categoryControl.FormId, _categoryControl.FormName);
				}
				else if (_wizardContainer.ContextBrowser != null)
				{
					_wizardContainer.ContextBrowser.LoadContextBrowser("FormsUserTask", true, true, "");
				}
				if (!string.IsNullOrEmpty(FormId))
				{
					General.UpdateEventedList(FormId);
					PopulateFormStates();
				}
				if (this.FormChanged != null)
				{
					this.FormChanged(this, EventArgs.Empty);
				}
			}
			_categoryWizardContainer.Dispose();
			_categoryPopup.IsOpen = false;
			_categoryPopup.Child = null;
			_categoryWizardContainer = null;
			_categoryPopup = null;
		}

		/// <summary>
		/// Returns at once when IsSmartObjectReferenceExpressionFieldValid accepts the expression.
		/// Otherwise it takes the first ExpressionField child's Template, splits it on '~', and
		/// splits the fifth part on '|'; e.g. "a~b~c~d~p0|p1|p2|p3|p4|p5|p6|p7" gives p1, p4, p5
		/// and p7, passed as the first, third, fifth and sixth arguments of
		/// SyncProcessItemReferences.
		/// </summary>
		public void CreateItemReferences(XElement ExpressionXML, bool isPrimary, XElement secondaryItemReferences)
		{
			if (General.IsSmartObjectReferenceExpressionFieldValid(ExpressionXML))
			{
				return;
			}
			string text = "";
			string category = "";
			string text2 = "";
			string fieldName = "";
			bool flag = false;
			foreach (XElement item in ExpressionXML.Elements())
			{
				if (item.Name.ToString().ToLowerInvariant() == "expressionfield")
				{
					string[] array = item.Element("Template").Value.Split('~')[4].Split('|');
					text2 = array[1];
					fieldName = array[4];
					text = array[5];
					category = array[7];
					flag = true;
					break;
				}
			}
			if (flag)
			{
				// Secondary references come from the last browse if any, else from the caller; the
				// existing set prefers the process XML's saved SecondaryItemRef over the input
				// data's SecondarySmartObjects value.
				XElement value = XElement.Parse(MainApplicationControl.InputData).XPathSelectElement("Property[Name='SecondarySmartObjects']/Value");
				XElement value2 = XElement.Parse(MainApplicationControl.Process.GetXml()).XPathSelectElement("WebWorkflowView/Settings/FormSettings/SecondaryItemRef");
				new ItemReferences().SyncProcessItemReferences(text2, "SmartObjectItem", fieldName, _IsDocLib, text, category, (_newSecondaryItemReferences != null) ? new XElement("Value", _newSecondaryItemReferences) : secondaryItemReferences, (value2 != null) ? new XElement("Value", value2) : new XElement("Value", value), false);
			}
		}

		private void txtForm_TextChanged(object sender, C1TextChangedEventArgs e)
		{
			GetFormControlStates();
		}

		/// <summary>
		/// While loading or initialising, the controls follow the field: empty disables everything
		/// and raises SetFolio with an empty string, filled enables them. Outside those phases it
		/// only disables on an empty field and never enables.
		/// </summary>
		private void GetFormControlStates()
		{
			if (_isLoading || _isInit)
			{
				if (txtForm.IsEmpty())
				{
					SetFolioOnFormNameChanged(string.Empty);
					EnableDisableControls(Enable: false);
					EnableDisableAllReferenceControls(Enable: false);
				}
				else
				{
					EnableDisableControls(Enable: true);
					EnableDisableAllReferenceControls(Enable: true);
				}
			}
			else if (txtForm.IsEmpty())
			{
				EnableDisableControls(Enable: false);
				EnableDisableAllReferenceControls(Enable: false);
			}
		}

		/// <summary>
		/// Ticking the box on a start form that has a form but no reference fetches the default
		/// reference from the service.
		/// </summary>
		private void chkCreateReference_Checked(object sender, RoutedEventArgs e)
		{
			if (chkCreateReference != null && !txtForm.IsEmpty() && _isStartForm && txtItemRef.IsEmpty())
			{
				_isReferenceChecked = true;
				InitWebServiceParams(FormId, FormName);
			}
		}

		/// <summary>
		/// Unticking clears and dims the start-form reference box but leaves the checkbox itself
		/// enabled.
		/// </summary>
		private void chkCreateReference_Unchecked(object sender, RoutedEventArgs e)
		{
			if (chkCreateReference != null && _isStartForm)
			{
				_isReferenceChecked = false;
				txtItemRef.Clear();
				EnableDisableReferenceControls(Enable: false);
			}
		}

		public void ExpandTwistyControl()
		{
			if (!twistyControl.Expanded)
			{
				twistyControl.Expand();
			}
		}
	}
}
