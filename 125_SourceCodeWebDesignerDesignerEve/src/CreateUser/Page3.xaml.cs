/*
 * Loads a set of extra Active Directory fields from a web service, shows them in a field list
 * control, and writes the user's entries back into the property list held by the first wizard
 * page. SetPages has to run before Initialize, because Initialize reads the event data of _page1
 * and the callback uses _page1 and _wizContainer. Initialize builds the endpoint and binding and
 * starts an asynchronous call. The callback fills the field list, restores any saved values, and
 * then marks the page complete and re-enables the wizard buttons. Leaving the page in either
 * direction first validates the fields. ApplyToActivity then replaces, removes or appends the
 * AdditionalProperties element in the shared property list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateUser
{
    /// <summary>
    /// Page3 of the Event Wizard. This is responsible for allowing the user to set additional Active Directory properties.
    /// </summary>
    public partial class Page3 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region Variables
        /// <summary>
        /// Starts false and is set to true only in the finally block of the web service callback,
        /// so IsComplete reports the page incomplete until that call has returned, whether it
        /// succeeded or failed.
        /// </summary>
        private bool _lastPage;
        WizardContainer _wizContainer;
        private string activityName = string.Empty;
        private string smoConnectionString = string.Empty;
        public bool contentTypeChanged = false;

        public bool IsBack;
        /// <summary>
        /// Set by OnClose. Error messages from Initialize, the callback and TryFinish are
        /// suppressed once it is true, so a late asynchronous reply gives no popup after the wizard
        /// has closed.
        /// </summary>
        bool windowClosed;
        /// <summary>
        /// Assigned by SetPages from the first wizard page. This page reads and changes that page's
        /// _propertyList, and Dispose also disposes that page.
        /// </summary>
        private Page1 _page1 = null;
        bool _isDisposed;
        /// <summary>
        /// Holds the parsed Fields response from the web service. It is only cleared in Dispose.
        /// </summary>
        private XDocument _xmlAdditionADFields;

        #endregion

        /// <summary>
        /// Initializes the page
        /// </summary>
        public Page3()
        {
            InitializeComponent();
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #region IActivityWizardControl Implementations

        /// <summary>
        /// The showMessages argument is ignored. Completion depends only on whether the field load
        /// has returned.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return _lastPage;
        }

        /// <summary>
        /// The activity argument is not used; the change is made on _page1._propertyList instead.
        /// If an AdditionalProperties element exists, it is replaced by a non-null result or
        /// removed when the result is null. If none exists, a non-null result is added to the
        /// parent of the first property element, and First throws on an empty list. Single throws
        /// if two elements share that name.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XElement _xmlFieldResult = AdditionADFieldsList.getK2FieldResultXML();

            if (_page1._propertyList.Count(tmp => tmp.Element("Name").Value == "AdditionalProperties") > 0)
            {
                if (_xmlFieldResult != null)
                    (from tmp in _page1._propertyList
                     where tmp.Element("Name").Value == "AdditionalProperties"
                     select tmp).Single().ReplaceWith(_xmlFieldResult);
                else
                    (from tmp in _page1._propertyList
                     where tmp.Element("Name").Value == "AdditionalProperties"
                     select tmp).Single().Remove();
            }
            else
            {
                if (_xmlFieldResult != null)
                    _page1._propertyList.First().Parent.Add(_xmlFieldResult);
            }
        }
        #endregion

        #region IWizardPageControl Implementations

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public void OnActivated()
        {

        }
        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.CreateUserPage3WizardHeader; }
        }

        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        /// <summary>
        /// Fixed page size of 566 by 299, reported to the wizard host.
        /// </summary>
        public double RequiredHeight
        {
            get { return 299; }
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

        /// <summary>
        /// The Page3 Class does not require user search
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// BeforeNext and BeforeBack both call TryFinish, so invalid field values block navigation
        /// both forward and back.
        /// </summary>
        public bool BeforeNext()
        {
            return TryFinish();
        }

        public bool BeforeBack()
        {
            return TryFinish();
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// The getter always returns the origin (0,0) and the setter discards its value, so this
        /// page has no position of its own.
        /// </summary>
        public System.Windows.Point Location
        {
            get
            {
                return new System.Windows.Point();
            }
            set { }
        }

        #endregion

        #region IContextBrowserControl Implementations
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {

        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region IWizardScreen2 Members
        /// <summary>
        /// Sets if the minimize / maximize button is enabled or disabled
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
                return;
            }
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

        public void OnClose()
        {
            windowClosed = true;
        }
        #endregion

        /// <summary>
        /// At the time of wizard creation, we get the reference of the wizard pages. This method captures the page references  
        /// </summary>
        /// <param name="eventWizardPages">Wizard Control Pages List</param>
        public void SetPages(System.Collections.Generic.List<IWizardControl> eventWizardPages)
        {
            // Index 0 must hold a Page1. Any other type throws InvalidCastException, and an empty
            // list throws ArgumentOutOfRangeException.
            _page1 = (Page1)eventWizardPages[0];
        }

        #region IEventWizardControl Implementation
        /// <summary>
        /// Initializes the page and requests the additional Active Directory properties from the web service.
        /// </summary>
        /// <param name="process">The selected process</param>
        /// <param name="activity">The selected activity</param>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
        {
            // Locals are declared before the try block so the finally block can see them.
            EndpointAddress endpoint = null;
            BasicHttpBinding binding = null;
            string url = string.Empty;
            System.Xml.Linq.XDocument _xmlInput = null;
            string _strWebServiceURL = string.Empty;

            try
            {
                //Read page title from the activity
                activityName = activity.DisplayName;

                //Read page header from resource file
                txtScreenHeader.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.CreateUserPage3Header;
                // The SmartObjectServer connection string is found among the children of the
                // Property elements in the input data. The code looks for a Name element whose
                // value is SmartObjectServer and then takes its sibling Value element. Single
                // throws if there is no match or more than one, and the catch block shows that as
                // a message.
                _xmlInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                _strWebServiceURL = MainApplication.SelectSingleNode(_page1._xDocEventData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                smoConnectionString = (from tmp in _xmlInput.Root.Elements("Property").Elements()
                                       where tmp.Name == "Name" && tmp.Value == "SmartObjectServer"
                                       select tmp).Single().Parent.Element("Value").Value;

                if (_strWebServiceURL.ToLower().StartsWith("http") == false)
                {
                    url = MainApplication.MainApplicationControl.RootURL + _strWebServiceURL;
                }
                else
                {
                    url = _strWebServiceURL;
                }

                endpoint = new EndpointAddress(url);
                // Transport security is chosen when the final URI uses https, and no security
                // otherwise. This keeps the binding in line with the scheme picked above.
                binding = GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);
                ActiveDirectoryWebServiceSoapClient _objWebService = new ActiveDirectoryWebServiceSoapClient(binding, endpoint);

                // The completion handler is attached before the asynchronous call starts, so the
                // reply cannot arrive before anything is listening.
                _objWebService.getAdditionalADPropertiesCompleted += new EventHandler<getAdditionalADPropertiesCompletedEventArgs>(getAdditionalADFieldsFromSMOServer);

                // The connection string is passed along with the operation name "create", which is
                // sent to the getAdditionalADProperties operation.
                _objWebService.getAdditionalADPropertiesAsync(smoConnectionString, "create");

            }
            catch (Exception ex)
            {
                // When an exception is thrown before the asynchronous call starts, the callback
                // never runs. _lastPage then stays false and the loader on page 1 is not stopped
                // here.
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (endpoint != null)
                    endpoint = null;

                if (binding != null)
                    binding = null;
            }
        }

        /// <summary>
        /// Initializes the Web Service Binding
        /// </summary>
        /// <returns>Basic HTTP Binding for the Web Request</returns>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding _binding = null;
            try
            {
                // The security mode is given to the constructor and set again below. Both buffer
                // limits are int.MaxValue (2147483647). The timeouts are 59 minutes to close, 53
                // to open, 30 to receive and 21 to send.
                _binding = new System.ServiceModel.BasicHttpBinding(securityMode);

                _binding.MaxBufferSize = int.MaxValue;
                _binding.MaxReceivedMessageSize = 2147483647;
                _binding.CloseTimeout = new System.TimeSpan(0, 59, 0);
                _binding.OpenTimeout = new System.TimeSpan(0, 53, 0);
                _binding.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
                _binding.SendTimeout = new System.TimeSpan(0, 21, 0);
                _binding.Security.Mode = securityMode;
                return _binding;
            }
            finally
            {
                if (_binding != null)
                    _binding = null;
            }
        }

        /// <summary>
        /// This page does not wait for an asynchronous completeness check
        /// </summary>
        /// <returns>Always false</returns>
        public bool WaitForAsynchronousIsComplete()
        {
            // BeginAsynchronousIsComplete below has an empty body, which matches this false
            // result.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// This method is invoked by the wizard collection.
        /// It receives the delegate pointing at back to wizard collection for notification on page is loaded.
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The host is notified at once, even though the field list is still loading.
            // IsComplete covers that gap by returning false until the callback finishes.
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Gets whether the page has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// The first wizard page is disposed along with this one, because this page holds that
        /// reference.
        /// </summary>
        public void Dispose()
        {
            if (_page1 != null)
            {
                _page1.Dispose();
                _page1 = null;
            }
            if (_wizContainer != null)
                _wizContainer = null;
            if (_xmlAdditionADFields != null)
                _xmlAdditionADFields = null;

            // Called even when the other fields are already null, so the field list control is
            // always disposed.
            AdditionADFieldsList.Dispose();
        }
        #endregion

        #region IDragDrop Implementations
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Drag-over is passed to the field list control, which decides whether it accepts the
            // dragged context item.
            return AdditionADFieldsList.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// This is the callback for getting the additional Active Directory properties
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Additional properties response from the web service</param>
        private void getAdditionalADFieldsFromSMOServer(object sender, getAdditionalADPropertiesCompletedEventArgs e)
        {
            XElement function = null;
            try
            {
                // There are two kinds of failure: a transport error in e.Error, or a result string
                // that begins with "<Error>". Because of short-circuit evaluation, e.Result is
                // only read when e.Error is null. For the "<Error>" case, the element is parsed
                // and its text is shown.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string msg = string.Empty;

                    if (e.Error != null)
                    {
                        msg = e.Error.Message;
                    }
                    else
                    {
                        function = XElement.Parse(e.Result);
                        msg = function.Value;
                    }

                    if (!windowClosed)
                        MainPage.ShowMessage(msg, false);
                }
                else
                {
                    _xmlAdditionADFields = XDocument.Parse(e.Result);

                    // Previously saved AdditionalProperties are turned into a string and parsed
                    // again, so the field list works on its own copy and not on the element inside
                    // _page1._propertyList.
                    if (_page1._propertyList.Count(tmp => tmp.Element("Name").Value == "AdditionalProperties") > 0)
                    {
                        this.AdditionADFieldsList.SavedFields =
                        XDocument.Parse((from tmp in _page1._propertyList
                                         where tmp.Element("Name").Value == "AdditionalProperties"
                                         select tmp).Single().ToString());
                    }

                    // Fields is only assigned when the response has at least one Field element.
                    // Otherwise the control keeps whatever Fields it already held.
                    if (_xmlAdditionADFields.Element("Fields").Elements("Field").Count() > 0)
                    {
                        this.AdditionADFieldsList.Fields = _xmlAdditionADFields;
                    }

                    // Runs after SavedFields and Fields are set, so the generated controls reflect
                    // both the available fields and the saved values.
                    this.AdditionADFieldsList.GenerateControls(8);
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (function != null)
                    function = null;

                // This block runs after success, a reported error or an exception. It marks the
                // page complete, refreshes the wizard buttons, stops the loader animation on page
                // 1 and puts focus on its user reference field.
                if (_page1 != null)
                {
                    _lastPage = true;
                    _wizContainer.ResetButtonStates();
                    _page1.loader.StopAnimation();
                    _page1.txtUserReference.SetFocus();
                }
            }
        }

        /// <summary>
        /// Validates the additional fields when the user leaves page 3
        /// </summary>
        public bool TryFinish()
        {
            // Validate returns the collected messages. An empty string means the fields are valid
            // and navigation may go ahead.
            string messages = AdditionADFieldsList.Validate();
            if (messages.Length > 0)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(messages, false);

                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
