/*
 * Wizard page that lets the user pick a display or an edit form and turns that choice into a
 * TaskItem XML result. Initialize(string, string) reads the named Property entries from the host's
 * input data into the private fields and restores an earlier choice from objectData. GetResultXml
 * then builds one of two TaskItem layouts, chosen by the full-rights flag. Validate, reached
 * through BeforeNext and TryFinish, shows a one-time notice when the chosen form is flagged as
 * overridden. Initialize must run before GetResultXml, because until then every field still holds
 * its empty default.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePointClientEvent
{
    using Sourcecode.WebDesigner.Designer.MVC;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using Sourcecode.WebDesigner.Designer;

    public partial class Page1 : UserControl, IExtendedPlugin
    {
        /// <summary>
        /// These string fields start empty and are filled only by Initialize from Property
        /// elements; GetResultXml and the two URL builders read them to build the result.
        /// </summary>
        private string _defaultEditForm = string.Empty;
        private string _defaultDisplayForm = string.Empty;
        private string _sharePointSiteURL = string.Empty;
        private string _SPDefaultRuntimeRelativeUrl = string.Empty;
        private string _listSmartObjectGuid = string.Empty;
        private string _listSmartObjectSystemName = string.Empty;
        private string _listSmartObjectDisplayName = string.Empty;
        private string _currentEnvironmentFieldName = string.Empty;
        private string _currentEnvironmentFieldValue = string.Empty;
        private string _k2ApplicationFormsBaseURL = string.Empty;
        /// <summary>
        /// Stays false unless a K2ApplicationFullControl property is present; it decides which
        /// TaskItem layout GetResultXml produces.
        /// </summary>
        private bool _fullRights = false;
        /// <summary>
        /// A one-shot flag shared by both radio choices: once the override notice has been shown
        /// for either form, it is not shown again by this instance.
        /// </summary>
        private bool _displayWarning = true;
        /// <summary>
        /// Both override flags stay false when their property is absent from the input data.
        /// </summary>
        private bool _displayFormOverridden = false;
        private bool _editFormOverridden = false;
        private string _source = string.Empty;


        public Page1()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Header and radio labels are set from resource strings when the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtPage1Header.Text = Resource.Header;
            rdbDisplayForm.Content = Resource.DisplayForm;
            rdbEditForm.Content = Resource.EditForm;
        }

        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Validate returns true on every path, so moving to the next page is never blocked; the
        /// only effect is the possible notice.
        /// </summary>
        public bool BeforeNext()
        {
            return Validate();
        }

        public void Initialize(Activity activity)
        {

        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {

        }

        #endregion

        #region Customer Code

        /// <summary>
        /// IsChecked is a nullable bool, so .Value throws InvalidOperationException if a radio
        /// button's state is null. Display is tested first, so it takes precedence if both are
        /// checked.
        /// </summary>
        private bool Validate()
        {
            if (rdbDisplayForm.IsChecked.Value)
            {
                // Example: Display is chosen and _displayFormOverridden is true. The first call
                // (BeforeNext) shows the notice and clears _displayWarning; a later TryFinish call
                // then shows nothing.
                if (_displayFormOverridden && _displayWarning)
                {
                    _displayWarning = false;
                    MainPage.ShowMessage(Resource.GenericFormOverriddenMessage, false);
                }
                return true;
            }
            else if (rdbEditForm.IsChecked.Value)
            {
                if (_editFormOverridden && _displayWarning)
                {
                    _displayWarning = false;
                    MainPage.ShowMessage(Resource.GenericFormOverriddenMessage, false);
                }
                return true;
            }
            // Reached when neither option is checked; it still succeeds.
            return true;
        }

        #region Interface Implementations

        /// <summary>
        /// Finishing runs the same check as Next, so the notice can still appear if the user
        /// finishes without pressing Next.
        /// </summary>
        public bool TryFinish()
        {
            return Validate();
        }

        #region IExtendedPlugin Interface

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {

        }

        /// <summary>
        /// Finishing is allowed unconditionally; any check happens in TryFinish.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        public string ContextBrowserType
        {
            get { return "UserForm"; }
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the result of the Designer as an XML string
        /// </summary>
        public string GetResultXml()
        {
            // The result is a TaskItem holding a URL, a Parameters list (mobile, SerialNo, _theme,
            // _url, plus targetUrl in the full-rights case) and a trailing SelectedForm element.
            XElement result = null;

            // Without full rights, the URL comes from GetSmartFormsWorklistURL, which can return
            // null; new XElement("URL", null) then produces an empty URL element. In _url, the
            // runtime relative URL has its "Workflow+Action+Form" segment replaced and "?URL="
            // appended before escaping. _source is percent-encoded with Uri.EscapeDataString.
            // XElement.Parse needs the formatted resource text to be one well-formed element,
            // otherwise it throws XmlException.
            if (!_fullRights)
            {
                // The format arguments are XML-escaped before being inserted into the resource
                // text and passed to XElement.Parse.
                result = new XElement("TaskItem",
                             new XElement("URL", this.GetSmartFormsWorklistURL()),
                             new XElement("Parameters",
                                 new XElement("Parameter",
                                     new XElement("ParameterName", "mobile"),
                                     new XElement("ParameterValue", "0")),
                                 new XElement("Parameter",
                                     new XElement("ParameterName", "SerialNo"),
                                     new XElement("ParameterValue", XElement.Parse(Resource.SNElementValue))),
                                new XElement("Parameter",
                                     new XElement("ParameterName", "_theme"),
                                     new XElement("ParameterValue", Resource.SP2013ThemeName)),
                                new XElement("Parameter",
                                     new XElement("ParameterName", "_url"),
                                     new XElement("ParameterValue", XElement.Parse(String.Format(Resource.SmartFormsIdValue, EscapeXml(rdbDisplayForm.IsChecked.Value ? _defaultDisplayForm : _defaultEditForm), EscapeXml(_listSmartObjectGuid), EscapeXml(_listSmartObjectSystemName), EscapeXml(_listSmartObjectDisplayName), EscapeXml(_SPDefaultRuntimeRelativeUrl.Replace("Workflow+Action+Form", "CALRELIO+User+Task") + "?URL="), EscapeXml(_currentEnvironmentFieldName), Uri.EscapeDataString(_source)))))));
            }
            else
            {
                // With full rights, the URL points at the SharePoint user task page and an extra
                // targetUrl parameter is built from the environment field name and the runtime URL
                // with a different segment replacement. _url uses the SmartFormsIdFullRights
                // resource, which takes five arguments instead of seven.
                result = new XElement("TaskItem",
                             new XElement("URL", this.GetSharePointWorklistURL()),
                             new XElement("Parameters",
                                 new XElement("Parameter",
                                     new XElement("ParameterName", "mobile"),
                                     new XElement("ParameterValue", "0")),
                                 new XElement("Parameter",
                                     new XElement("ParameterName", "targetUrl"),
                                     new XElement("ParameterValue", XElement.Parse(String.Format(Resource.TargetUrl, EscapeXml(_currentEnvironmentFieldName), EscapeXml(_SPDefaultRuntimeRelativeUrl.Replace("Workflow+Action+Form", "CALRELIO+Workflow+Action+Form")))))),
                                 new XElement("Parameter",
                                     new XElement("ParameterName", "SerialNo"),
                                     new XElement("ParameterValue", XElement.Parse(Resource.SNElementValue))),
                                new XElement("Parameter",
                                     new XElement("ParameterName", "_theme"),
                                     new XElement("ParameterValue", Resource.SP2013ThemeName)),
                                new XElement("Parameter",
                                     new XElement("ParameterName", "_url"),
                                     new XElement("ParameterValue", XElement.Parse(String.Format(Resource.SmartFormsIdFullRights, EscapeXml(rdbDisplayForm.IsChecked.Value ? _defaultDisplayForm : _defaultEditForm), EscapeXml(_listSmartObjectGuid), EscapeXml(_listSmartObjectSystemName), EscapeXml(_listSmartObjectDisplayName), Uri.EscapeDataString(_source)))))));
            }

            // Initialize reads this element back through the path TaskItem/SelectedForm when the
            // stored result is passed in again as objectData, so the radio choice survives a
            // reopen.
            result.Add(new XElement("SelectedForm", rdbDisplayForm.IsChecked.Value ? "Display" : "Edit"));

            // ToString uses the default indented formatting of LINQ to XML.
            return result.ToString();
        }

        /// <summary>
        /// The ampersand is replaced first so that the entities added by the later replacements are
        /// not escaped a second time. Example: "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c". The
        /// value must not be null. In practice it never is here, because XElement.Value returns an
        /// empty string rather than null.
        /// </summary>
        private static string EscapeXml(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        public int HelpId
        {
            get { return 10701; }
        }

        /// <summary>
        /// xmlData is not read; settings come from MainApplicationControl.InputData, whose root
        /// must contain Property elements, each with Name and Value children.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            IEnumerable<XElement> source = XElement.Parse(MainApplicationControl.InputData).Elements("Property");

            // Each lookup matches Name without regard to case. SingleOrDefault throws if two
            // properties share a name, and if a property is missing, the null result makes
            // .Element("Value") throw NullReferenceException. So all eleven of these string
            // properties must be present exactly once.
            _defaultEditForm = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "DefaultEditFormUrl", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _defaultDisplayForm = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "DefaultDisplayFormUrl", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _sharePointSiteURL = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SharePointSiteURL", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _SPDefaultRuntimeRelativeUrl = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SPDefaultRelativeRuntimeUrl", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _listSmartObjectGuid = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "ListSmartObjectGuid", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _listSmartObjectSystemName = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "ListSmartObjectSystemName", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _listSmartObjectDisplayName = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "ListSmartObjectDisplayName", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _currentEnvironmentFieldName = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SmartFormsRuntimeSP2013Name", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _currentEnvironmentFieldValue = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SmartFormsRuntimeSP2013Value", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _k2ApplicationFormsBaseURL = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "K2ApplicationFormsBaseURL", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;
            _source = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "Source", StringComparison.OrdinalIgnoreCase))).Element("Value").Value;

            // The three boolean properties are optional. Boolean.Parse accepts "true" or "false"
            // in any letter case and throws FormatException for anything else.
            XElement k2FullControl = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "K2ApplicationFullControl", StringComparison.OrdinalIgnoreCase)));
            if (k2FullControl != null)
                _fullRights = Boolean.Parse(k2FullControl.Element("Value").Value);

            var displayFormproperty = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SPDisplayFormOverridden", StringComparison.OrdinalIgnoreCase)));
            if (displayFormproperty != null)
                _displayFormOverridden = Boolean.Parse(displayFormproperty.Element("Value").Value);

            var editFormProperty = source.SingleOrDefault(x => (string.Equals(x.Element("Name").Value, "SPEditFormOverridden", StringComparison.OrdinalIgnoreCase)));
            if (editFormProperty != null)
                _editFormOverridden = Boolean.Parse(editFormProperty.Element("Value").Value);

            // objectData is wrapped in a Root element so that a stored fragment, even one with
            // several top-level elements, parses, and so that the TaskItem/SelectedForm path is
            // relative to Root. Only the exact, case-sensitive value "Display" selects the display
            // form; any other value selects the edit form.
            if (!String.IsNullOrEmpty(objectData))
            {
                XElement resultSettings = XElement.Parse("<Root>" + objectData + "</Root>");
                if (resultSettings != null)
                {
                    XElement selectedForm = resultSettings.XPathSelectElement("TaskItem/SelectedForm");
                    if (selectedForm != null)
                    {
                        if (String.Equals(selectedForm.Value, "Display"))
                            rdbDisplayForm.IsChecked = true;
                        else
                            rdbEditForm.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a simple expression whose Default and Text are both the site URL, the forms base
        /// URL and the task page path joined with no separator. For example, "S" and "/B" give
        /// "S/B/K2SharePointUserTaskForm.aspx".
        /// </summary>
        private XElement GetSharePointWorklistURL()
        {
            XElement expressionEl = new XElement("Expression");
            expressionEl.Add(new XAttribute("Simple", "True"));
            expressionEl.Add(new XAttribute("Name", ""));
            expressionEl.Add(new XAttribute("ReturnType", ""));
            expressionEl.Add(new XAttribute("RichText", "False"));
            expressionEl.Add(new XAttribute("MailTemplate", "False"));
            expressionEl.Add(new XElement("Default", _sharePointSiteURL + this._k2ApplicationFormsBaseURL + "/K2SharePointUserTaskForm.aspx"));
            expressionEl.Add(new XElement("Text", _sharePointSiteURL + this._k2ApplicationFormsBaseURL + "/K2SharePointUserTaskForm.aspx"));

            return expressionEl;
        }

        /// <summary>
        /// Re-parses the input data and looks up SiteUrl and Scope with Single. Each must appear
        /// exactly once with an exact, case-sensitive Name match, otherwise an exception is thrown,
        /// unlike the case-insensitive lookups in Initialize.
        /// </summary>
        private XElement GetSmartFormsWorklistURL()
        {
            XDocument doc = XDocument.Parse(MainApplicationControl.InputData);
            string sSiteUrl = doc.Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name") && (tmp.Value == "SiteUrl")).Parent.Element("Value").Value;
            string sScope = doc.Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name") && (tmp.Value == "Scope")).Parent.Element("Value").Value;

            XElement expressionEl = null;

            // If either environment field property is empty, no expression is built and null is
            // returned.
            if (!string.IsNullOrEmpty(_currentEnvironmentFieldName) &&
                !string.IsNullOrEmpty(_currentEnvironmentFieldValue))
            {
                expressionEl = new XElement("Expression");
                expressionEl.Add(new XElement("Default", _currentEnvironmentFieldValue));
                expressionEl.Add(new XAttribute("Simple", "True"));
                expressionEl.Add(new XAttribute("Name", ""));
                expressionEl.Add(new XAttribute("ReturnType", ""));
                expressionEl.Add(new XAttribute("RichText", "False"));
                expressionEl.Add(new XAttribute("MailTemplate", "False"));

                // The template field names the environment field by _currentEnvironmentFieldName
                // and carries _currentEnvironmentFieldValue as its design-time value, which is
                // also the expression's Default.
                XElement expressionField = new XElement("ExpressionField");

                expressionField.Add(new XAttribute("Type", "template"));
                expressionField.Add(new XElement("Text", _currentEnvironmentFieldName));
                expressionField.Add(new XElement("TemplateName", _currentEnvironmentFieldName));
                expressionField.Add(new XElement("Template", "System.String~EnvironmentFields~" + _currentEnvironmentFieldName + "~" + _currentEnvironmentFieldName + "~SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField|SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
                expressionField.Add(new XElement("ImageName", "CurrentSite16.png"));
                expressionField.Add(new XElement("DesigntimeValue", _currentEnvironmentFieldValue));
                expressionEl.Add(expressionField);
                // Text holds the runtime relative URL unchanged, unlike the _url parameter, where
                // a path segment is replaced.
                expressionEl.Add(new XElement("Text", _SPDefaultRuntimeRelativeUrl));    
            }

            return expressionEl;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public event EventHandler<System.Windows.Input.KeyEventArgs> KeyDown;

        /// <summary>
        /// The argument is cast with as and invoked directly, so anything other than an
        /// OnPluginInitializationCompleted delegate causes a NullReferenceException. The host is
        /// notified straight away because Initialize has no asynchronous work.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted).Invoke();
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {

        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// No asynchronous completion is awaited, which matches the empty
        /// BeginAsynchronousIsComplete.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion

        #region IPlugin Interface

        private bool _isDisposed;
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Dispose only records the flag that IsDisposed reports; no other state is released.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        #endregion

        #region IDragDrop Interface

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Returning null means this page offers no drop target.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion



        #endregion

        #endregion
    }
}
