/*
 * Backs a wizard page that sets the user logon name for an Active Directory update-user event,
 * either as a typed value or as a reference chosen in a combo box, and collects a list of
 * additional directory fields. Initialize parses the activity's wizard event XML into
 * _xDocEventData and fills the combo box. It then starts an asynchronous SOAP call; the call's
 * callback builds the additional-field controls and removes the busy overlay. TryFinish validates
 * the page. ApplyToActivity writes the choices into the same XML elements and serializes the whole
 * document back into the activity. The loading flag is set before the call and cleared in the
 * callback or on failure; OnActivated reads it to decide whether to stop the loader animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Text;
using Sourcecode.WebDesigner.Designer.Loaders;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SourceCode.WebDesigner.Designer.Events.Controls;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateUser
{
	 public partial class Page1 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
		 {
		 /// <summary>
		 /// Set by SetWizardContainer and used by the Enter-key handler, so that handler needs the
		 /// container to have been set first.
		 /// </summary>
		 Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer = null;
		 string activityName = string.Empty;
		 public bool IsBack = false;
		 /// <summary>
		 /// Set by OnClose so that errors, including ones from a SOAP reply that arrives late, are
		 /// not shown after the window has closed.
		 /// </summary>
		 bool windowClosed = false;
		 /// <summary>
		 /// This is a deferred Select over the EventItemProperties children, so each use re-reads
		 /// the current tree. Lookups made after ReplaceWith or Remove see the change. Single
		 /// throws if a named property is missing or appears twice.
		 /// </summary>
		 public IEnumerable<XElement> _propertyList;
		 /// <summary>
		 /// Holds the Value of the SmartObjectServer property from the application input data, and
		 /// is passed to the web service call.
		 /// </summary>
		 string smoConnectionString = string.Empty;
		 public XDocument _xDocEventData;
		 /// <summary>
		 /// Created in Initialize or in its catch block; IsEmpty, GetValue and SetValue are called
		 /// on it elsewhere, so Initialize must run first.
		 /// </summary>
		 ExpressionBuilderComboBoxHelper _txtUserName;
		 /// <summary>
		 /// True only between starting the web service call and the end of its callback.
		 /// </summary>
		 bool loading = false;
		 
		 public Page1()
			 {
			 InitializeComponent();
			 }
		 public bool ShowReferenceFieldsInContextBrowser
			 {
			 get
				 {
				 return true;
				 }
			 }
		 public bool IsComplete(bool showMessages)
			 {
			 return true;
			 }
		 public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
			 {
			 // A typed value is kept only when the combo box is hidden; the reference fields are
			 // then cleared. In every other case the page stores UseItemReference "true" with the
			 // selected item text, and leaves UserLogonName as it was.
			 if (!_txtUserName.IsEmpty() && cboUsers.Visibility != Visibility.Visible)
				 {
				 _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = _txtUserName.GetValue();
				 _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
				 _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
				 }
			 else
				 {
				 _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
				 _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = cboUsers.SelectedItemText;
				 }

			 // The element returned may be null. It replaces an existing AdditionalProperties
			 // element, removes it when null, or is appended when no such element exists.
			 XElement fields = AdditionADFieldsList.getK2FieldResultXML();
			 // The element is counted first because Single would throw when there are zero
			 // matches.
			 if (_propertyList.Count(tmp => tmp.Element("Name").Value == "AdditionalProperties") > 0)
				 {
				 if (fields != null)
					 _propertyList.Single(tmp => tmp.Element("Name").Value == "AdditionalProperties").ReplaceWith(fields);
				 else
					 _propertyList.Single(tmp => tmp.Element("Name").Value == "AdditionalProperties").Remove();
				 }
			 else
				 {
				 // The new element is added to the parent of the first property, which is the
				 // EventItemProperties element; First throws if that element has no children.
				 if (fields != null)
					 _propertyList.First().Parent.Add(fields);
				 }
			 // The elements edited above are nodes of _xDocEventData, so serializing the whole
			 // document carries every change into the activity.
			 activity.WizardEventXml = _xDocEventData.ToString();
			 }

		 public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
			 {
			 _wizContainer = wizardContainer;
			 _wizContainer.SetUserSearchDefaults(false, false, false, false);
			 _wizContainer.SetUserSearchOptions(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.DeployDestinationSearchOptions);

			 }
		 public void OnActivated()
			 {
			 // While a web service call is pending, its callback stops the animation instead.
			 if (loading == false)
				 {
				 loader.StopAnimation();
				 }
			 }
		 public void OnDeactivated()
			 {
			 }

		 public string PageTitle
			 {
			 get { return SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateUserPage1Header; }
			 }
		 public string PageHeading
			 {
			 get { return activityName; }
			 }
		 public double RequiredHeight
			 {
			 get { return 339; }
			 }
		 public double RequiredWidth
			 {
			 get { return 566; }
			 }
		 public bool RequiresContextBrowser
			 {
			 get { return true; }
			 }
		 public bool RequiresIcon
			 {
			 get { return true; }
			 }

		 public bool RequiresUsersSearch
			 {
			 get { return true; }
			 }
		 public bool BeforeNext()
			 {
			 return true;
			 }
		 public bool BeforeBack()
			 {
			 return true;
			 }
		 public bool ForceAllowNextButton()
			 {
			 return false;
			 }
		 public bool ForceAllowBackButton()
			 {
			 return false;
			 }
		 public bool TryFinish()
			 {
			 StringBuilder strError = new StringBuilder();
			 // Any non-empty text returned by the field list counts as a failure, in the same way
			 // as the missing user name below.
			 strError.Append(AdditionADFieldsList.Validate());
			 if (_txtUserName.IsEmpty())
				 {
				 // The {0} placeholder in the RequiredField template is filled with the user-name
				 // label after its colons are removed, so a label ending in ":" appears without
				 // it.
				 strError.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.RequiredField.Replace("{0}", SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateUserPage1UserName.Replace(":", "")) + Environment.NewLine);
				 }

			 // Once the window is closed the message is suppressed, but the method still returns
			 // false.
			 if (strError.Length > 0)
				 {
				 if (!windowClosed)
					 Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strError.ToString(), false);
				 return false;
				 }

			 return true;
			 }

		 #region IWizardControl Members
		 public System.Windows.Point Location
			 {
			 // Always reads as the default point; anything assigned is ignored.
			 get { return default(System.Windows.Point); }
			 set { }
			 }
		 public void OnClose()
			 {
			 windowClosed = true;
			 }

		 public bool ContextBrowserUsesSilverlightDragDrop { get { return true; } }

		 /// <summary>
		 /// The type of context browser that this wizard page expects to use
		 /// </summary>
		 public String ContextBrowserType
			 {
			 get { return "Wizards"; }
			 }

		 /// <summary>
		 /// The heading that will be displayed in the context browser header. This is passed in the SetContextBrowser message but for
		 /// wizards we like to be able to set this as a property.
		 /// </summary>
		 public String ContextBrowserHeading
			 {
			 get { return ""; }
			 }


		 public void SetDragPanel(Panel panel)
			 {
			 }

		 public bool ShowDataFieldsInContextBrowser
			 {
			 get { return true; }
			 }

		 public Boolean IsMinMaxButtonEnabled
			 {
			 get
				 {
				 return false;
				 }
			 set { value = false; }

			 }

		 public void OnPageSizeMaximized(Size newSize)
			 {
			 }

		 public void OnPageSizeRestored()
			 {
			 }

		 public int HelpId
			 {
			 get { return -1; }
			 }

		 #endregion

		 #region IEventWizardControl Members
		 public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
			 {
			 }
		 public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
			 {
			 EndpointAddress endPoint = null;
			 BasicHttpBinding binding = null;
			 string _WebSvcURL = string.Empty;
			 lblHeader.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateUserPage1ControlHeader;
			 lblUser.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateUserPage1UserName;
			 // The animation and the overlay are turned off again by the web service callback, or
			 // by the catch block below when setup fails.
			 loader.StartAnimation();
			 disableRectangle.Visibility = System.Windows.Visibility.Visible;
			 try
				 {
				 activityName = activity.DisplayName;

				 XDocument doc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);  // get the xml holding the property list
				 _xDocEventData = XDocument.Parse(activity.WizardEventXml);
				 _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop); // get a list of all fields defined in the EventItemProperties section (NOT Properties section)
				 _WebSvcURL = (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(_xDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value).ToString();

				 // Among the children of the Property elements, this finds the Name element whose
				 // text is SmartObjectServer and reads its sibling Value. It throws unless exactly
				 // one such element exists.
				 smoConnectionString = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

				 General general = new General();
				 List<string> Reffs = general.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");
				 string reffString = string.Empty;
				 // A saved reference name takes precedence; when it is empty, the saved logon name
				 // is restored instead.
				 if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
					 {
					 reffString = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
					 }
				 else
					 {
					 reffString = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value;
					 }
				 foreach (string val in Reffs)
					 {
					 cboUsers.AddItem(val, val);
					 }
				 // The helper is created after the items are added, so it wraps the filled combo
				 // box.
				 _txtUserName = new ExpressionBuilderComboBoxHelper(cboUsers, grdContentField);

				 // Keeps the label in step with whichever input, typed or reference, the toggle
				 // reveals.
				 _txtUserName.ToggleClicked += new EventHandler(checkUserName);
				 // Restores the saved value; when there is none, the first reference is
				 // preselected if any exist.
				 if (!string.IsNullOrEmpty(reffString))
					 _txtUserName.SetValue(reffString);
				 else
					 if (cboUsers.ItemCount != 0)
						 cboUsers.SelectFirst();
				 // Chooses the label the same way as checkUserName, based on which control is
				 // visible after the restore.
				 if (cboUsers.Visibility == Visibility.Visible)
					 lblUser.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UserReference;
				 else
					 lblUser.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.DisableUserPage1UserName;
				 // Relative URLs are prefixed with RootURL. Because the check is lower-cased,
				 // "HTTP…" and "https…" URLs are both left unchanged.
				 if (!_WebSvcURL.ToLower().StartsWith("http"))
					 _WebSvcURL = Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.RootURL + _WebSvcURL;

				 // Set only once setup has succeeded this far; a failure earlier leaves the flag
				 // false.
				 loading = true;
				 endPoint = new System.ServiceModel.EndpointAddress(_WebSvcURL);
				 // An https address gets Transport security, and any other address gets none.
				 binding = GetWebServiceBinding(endPoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				 ActiveDirectoryWebServiceSoapClient bEventClient = new ActiveDirectoryWebServiceSoapClient(binding, endPoint);
				 bEventClient.getAdditionalADPropertiesCompleted += new EventHandler<getAdditionalADPropertiesCompletedEventArgs>(getAdditionalADFieldsFromSMOServer);
				 // The reply is handled by getAdditionalADFieldsFromSMOServer, which also clears
				 // the busy state.
				 bEventClient.getAdditionalADPropertiesAsync(smoConnectionString, "update");
				 }
			 catch (Exception ex)
				 {
				 // Makes sure the helper exists even when setup failed, so that TryFinish and
				 // ApplyToActivity can use it.
				 if (_txtUserName == null)
					 _txtUserName = new ExpressionBuilderComboBoxHelper(cboUsers, grdContentField);
				 // The failure path clears the busy state itself.
				 loading = false;
				 loader.StopAnimation();
				 disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
				 if (!windowClosed)
					 Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				 }
			 finally
				 {
				 if (endPoint != null)
					 endPoint = null;
				 if (binding != null)
					 binding = null;
				 }
			 }
		 /// <summary>
		 /// Runs when the helper's toggle is clicked.
		 /// </summary>
		 public void checkUserName(object sender, EventArgs e)
			 {
			 if (cboUsers.Visibility == Visibility.Visible)
				 lblUser.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UserReference;
			 else
				 lblUser.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.DisableUserPage1UserName;
			 }
		 #endregion

		 #region IProcessExecutionMonitor Members

		 /// <summary>
		 /// Get the webservice binding from the security mode
		 /// </summary>
		 internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
			 {
			 BasicHttpBinding binding = null;
			 try
				 {
				 binding = new BasicHttpBinding(securityMode);
				 // Both size limits are set to int.MaxValue (2147483647), so large field lists are
				 // not rejected by size.
				 binding.MaxBufferSize = int.MaxValue;
				 binding.MaxReceivedMessageSize = 2147483647;
				 // Timeouts are 59 minutes to close, 53 to open, 30 to receive and 21 to send.
				 binding.CloseTimeout = new TimeSpan(0, 59, 0);
				 binding.OpenTimeout = new TimeSpan(0, 53, 0);
				 binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				 binding.SendTimeout = new TimeSpan(0, 21, 0);
				 binding.Security.Mode = securityMode;

				 return binding;
				 }
			 finally
				 {
				 if (binding != null)
					 binding = null;
				 }
			 }
		 public bool WaitForAsynchronousIsComplete()
			 {
			 // Paired with the empty BeginAsynchronousIsComplete below: this page has no
			 // asynchronous completion check of its own.
			 return false;
			 }
		 public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
			 {
			 }
		 public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
			 {
			 // Reports initialization at once, even while the SOAP call started in Initialize may
			 // still be running.
			 onInitializationCompleted(this);
			 }
		 #endregion
		 #region IDisposable Members
		 bool _isDisposed = false;
		 XDocument _xmlAdditionADFields = null;

		 public bool IsDisposed
			 {
			 get
				 {
				 return _isDisposed;
				 }
			 }
		 public void Dispose()
			 {
			 if (_wizContainer != null)
				 _wizContainer = null;
			 if (_xmlAdditionADFields != null)
				 _xmlAdditionADFields = null;

			 // Releases the additional-fields control along with the references cleared above.
			 AdditionADFieldsList.Dispose();
			 }
		 #endregion
		 #region IDragDrop Members
		 // The page takes the drag itself, as the other Active Directory pages do.
		 public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		 {
		     return this;
		 }

		 public void OnDragLeave(object dragdata, MouseEventArgs e)
			 {

			 }
		 public void OnDrop(object dragData, MouseEventArgs e)
			 {

			 }

		 #endregion

		 private void getAdditionalADFieldsFromSMOServer(object sender, getAdditionalADPropertiesCompletedEventArgs e)
			 {
			 XElement xElem = null;
			 try
				 {
				 // A failure is either a transport error or a result that starts with "<Error>";
				 // in the second case the text of that element is shown.
				 if (e.Error != null || e.Result.StartsWith("<Error>"))
					 {
					 string strError = string.Empty;
					 if (e.Error != null)
						 strError = e.Error.Message;
					 else
						 {
						 xElem = XElement.Parse(e.Result);
						 strError = xElem.Value;
						 }
					 if (!windowClosed)
						 Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strError, false);
					 }
				 else
					 {
					 _xmlAdditionADFields = XDocument.Parse(e.Result);
					 if (_propertyList.Count(tmp => tmp.Element("Name").Value == "AdditionalProperties") > 0)
						 {
						 // Saved field values are loaded before Fields is assigned and the
						 // controls are generated.
						 AdditionADFieldsList.SavedFields = XDocument.Parse(_propertyList.Single(tmp => tmp.Element("Name").Value == "AdditionalProperties").ToString());
						 }
					 // Fields is assigned only when the root Fields element holds at least one
					 // Field element.
					 if (_xmlAdditionADFields.Element("Fields").Elements("Field").Count() > 0)
						 AdditionADFieldsList.Fields = _xmlAdditionADFields;
					 AdditionADFieldsList.GenerateControls(7);
					 }
				 }
			 catch (Exception ex)
				 {
				 if (!windowClosed)
					 Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				 }
			 finally
				 {
				 // Runs on both success and failure, so the overlay is always removed and the
				 // loading flag cleared.
				 xElem = null;
				 loader.StopAnimation();
				 disableRectangle.Visibility = System.Windows.Visibility.Collapsed;

				 loading = false;
				 }
			 }

		 private void UserControl_KeyDown(object sender, KeyEventArgs e)
			 {
			 // Pressing Enter moves to the next page; this uses the container set by
			 // SetWizardContainer.
			 if (e.Key == System.Windows.Input.Key.Enter)
				 _wizContainer.InvokeNext();
			 }
		 }
	}
