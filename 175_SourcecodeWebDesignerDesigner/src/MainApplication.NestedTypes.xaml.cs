/*
 * Holds nested helpers of MainApplication plus two small types: a plugin wizard popup that gathers
 * plugin results and reports them through finish delegates, a one-shot delayed call on the UI
 * dispatcher, a holder for pending save requests, a blocking SOAP caller built on the browser's
 * XMLHttpRequest, and a min/max toggle button. ShowPlugin wraps each plugin page in a
 * PluginContainer and shows them all in a WizardContainer popup. When the popup closes, it either
 * merges the results into XML, display text and return types, or reports a cancel, and then clears
 * its fields. CallMethodWithDelayParameter runs its callback once on a DispatcherTimer tick and
 * then hands itself back to MainApplication for removal. XmlHttpRequestWrapper must be used in
 * order: construct it, call AddArgument once per parameter, then call Send once.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin;
using Timer = System.Threading.Timer;

#endregion

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        #region Delegates

        public delegate void OnPluginLoaded();

        public delegate void OnPluginInitializationCompleted();

        public delegate void OnValidateExpressionFinished(string result);

        /// <summary>
        /// Reports a context-rule plugin result. ShowPlugin passes isCancelled true, with empty
        /// display text, no return types and an empty design-time value, when the wizard closes
        /// without finishing.
        /// </summary>
        public delegate void OnContextRulePluginFinished(
            ContextTemplatePlugin plugin, ContextRuleTemplate template, string updatedDisplayValue,
            string[] updatedReturnTypes, string designTimeValue, bool isCancelled);

        /// <summary>
        /// Same contract as the context-rule callback, but for destination templates and without a
        /// design-time value.
        /// </summary>
        public delegate void OnDestinationPluginFinished(
            ContextTemplatePlugin plugin, DestinationTemplate template, string updatedDisplayValue,
            string[] updatedReturnTypes, bool isCancelled);

        /// <summary>
        /// Callback types held by SaveObjectForLaterUseData; which of the two is set depends on the
        /// constructor used.
        /// </summary>
        public delegate void OnFinishTrySaveObjectFunctionForLaterUse(bool successful);

        public delegate void OnFinishTrySaveObjectFunctionResultToDataField(string functionXml);

        public delegate void OnUnhighlighBegin();

        #endregion

        #region Nested classes

        partial class PluginContent
        {
            #region Private Methods

            /// <summary>
            /// Builds and opens the wizard for the current _pluginTemplate and _pluginData. The
            /// result is not returned; it is delivered later from the popup's Closed handler
            /// through whichever finish delegate is set.
            /// </summary>
            void ShowPlugin(List<UserControl> pages)
            {
                // Raised before any page is built, so listeners see it even if page setup fails
                // afterwards.
                if (Loaded != null)
                {
                    Loaded(this, EventArgs.Empty);
                }

                WizardContainer popContainer = new WizardContainer();
                popContainer.SetPluginInformation(_pluginTemplate, _pluginData);

                bool hasDesigntimeValue = false;

                try
                {
                    List<PluginContainer> pluginContainers = new List<PluginContainer>();

                    if (pages != null)
                    {
                        foreach (UserControl uc in pages)
                        {
                            // Each page is set up in its own try, so one failing page shows its
                            // message and the loop continues with the remaining pages.
                            try
                            {
                                PluginContainer pluginContainer = new PluginContainer("Plugin", uc as IPlugin);
                                pluginContainers.Add(pluginContainer);
                                (uc as IPlugin).SetParentType(
                                    _parentType, _parentExtendedStringDragDrop);

                                // The heading comes from the template kind: Title for context
                                // rules, DisplayName for destinations; other template types leave
                                // the heading unset.
                                if (_pluginTemplate is ContextRuleTemplate)
                                {
                                    pluginContainer.SetHeading(
                                        (_pluginTemplate as ContextRuleTemplate).Title);
                                }
                                else if (_pluginTemplate is DestinationTemplate)
                                {
                                    pluginContainer.SetHeading(
                                        (_pluginTemplate as DestinationTemplate).DisplayName);
                                }

                                pluginContainer.IsDesignTimeValueOptional = _isDesignTimeValueOptional;
                                pluginContainer.RequiresIcon = false;

                                // Sticky OR: once any container reports a design-time value, the
                                // separate design-time page below is left out.
                                hasDesigntimeValue = hasDesigntimeValue || pluginContainer.PluginsHasDesignTimeValue;

                                popContainer.AddPage(pluginContainer);
                            }
                            catch (Exception exc)
                            {
                                Page.MainPage.ShowMessage(exc.Message, false);
                            }
                        }
                    }

                    DesigntimeValueControl dvc = null;

                    // The extra DesigntimeValueControl page appears only when no plugin supplies a
                    // design-time value and _showDesigntimeValuePage is set. Otherwise dvc stays
                    // null and contributes nothing at completion.
                    if (!hasDesigntimeValue)
                    {
                        dvc = _showDesigntimeValuePage
                                  ? new DesigntimeValueControl(
                                        _designTimeType, _designTimeValue, _isDesignTimeValueOptional)
                                  : null;

                        if (_showDesigntimeValuePage)
                        {
                            popContainer.AddPage(dvc);
                        }
                    }

                    Popup popup = Page.MainPage.ShowPopup(
                        popContainer, null, true);

                    System.Windows.Controls.Panel popupDragPanel = Page.MainPage.GetPopupDragPanel(popup);
                    popContainer.SetDragPanel(popupDragPanel);

                    // Declared before it is assigned so the lambda can detach itself from Closed
                    // during tear-down.
                    EventHandler closedDel = null;

                    // Runs after the popup is already shown, unlike the Loaded event raised at the
                    // start.
                    if (_loadedDelegate != null)
                    {
                        _loadedDelegate();
                    }

                    // Closed handler: Finished decides between collecting results and reporting a
                    // cancel; both paths end by clearing the fields, disposing the container and
                    // closing the popup.
                    closedDel = (a, b) =>
                    {
                        if (popContainer.Finished)
                        {
                            string xml = "";
                            string displayValue = string.Empty;
                            string returnType = string.Empty;
                            bool complete = true;

                            // With more than one container the results are wrapped in a root
                            // element, e.g. two plugins returning A and B give <root>AB</root>. A
                            // single container's XML is stored unwrapped.
                            if (pluginContainers.Count > 1)
                            {
                                xml = "<root>";
                            }

                            string pluginDesigntimeValue = string.Empty;

                            foreach (PluginContainer pluginContainer in pluginContainers)
                            {
                                // The first incomplete container stops collection and leaves
                                // complete false; the top plugin's output is appended before the
                                // bottom plugin's.
                                if (pluginContainer.IsComplete(true))
                                {
                                    if (pluginContainer.TopPlugin != null)
                                    {
                                        xml += pluginContainer.TopPlugin.GetResultXml();
                                        // Display texts are concatenated with no separator between
                                        // plugins.
                                        displayValue += pluginContainer.TopPlugin.GetResultDisplayText();
                                        // Each return type gets a trailing comma, e.g. "String," +
                                        // "Number," = "String,Number,". The Split with
                                        // RemoveEmptyEntries below turns that into two entries,
                                        // dropping the trailing empty part and any empty type.
                                        returnType += pluginContainer.TopPlugin.GetResultReturnType() + ",";
                                    }

                                    if (pluginContainer.BottomPlugin != null)
                                    {
                                        xml += pluginContainer.BottomPlugin.GetResultXml();
                                        displayValue += pluginContainer.BottomPlugin.GetResultDisplayText();
                                        returnType += pluginContainer.BottomPlugin.GetResultReturnType() + ",";
                                    }

                                    if (pluginContainer.PluginsHasDesignTimeValue)
                                    {
                                        pluginDesigntimeValue += pluginContainer.PluginsDesignTimeValue;
                                    }
                                }
                                else
                                {
                                    complete = false;
                                    break;
                                }
                            }

                            if (pluginContainers.Count > 1)
                            {
                                xml += "</root>";
                            }

                            // If any page was incomplete, nothing is reported or torn down here
                            // and the handler stays attached, so a later close runs this check
                            // again.
                            if (complete)
                            {
                                if (_pluginData != null)
                                {
                                    // The combined XML becomes the plugin data's stored UserData.
                                    _pluginData.UserData = xml;
                                }

                                if (dvc != null)
                                {
                                    // The design-time page's value is appended after any values
                                    // collected from the plugins.
                                    pluginDesigntimeValue += dvc.GetDesigntimeValue();
                                }

                                // Both delegates are checked independently; the template is cast
                                // to the kind each delegate expects, so a mismatched template
                                // arrives as null.
                                if (_onContextRulePluginFinishedDelegate != null)
                                {
                                    _onContextRulePluginFinishedDelegate(
                                        _pluginData, _pluginTemplate as ContextRuleTemplate, displayValue, returnType.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries), pluginDesigntimeValue,
                                        false);
                                }

                                if (_onDestinationPluginFinishedDelegate != null)
                                {
                                    _onDestinationPluginFinishedDelegate(
                                        _pluginData, _pluginTemplate as DestinationTemplate, displayValue, returnType.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries), false);
                                }

                                // Fields are cleared after the callbacks, so any later run of this
                                // handler reports nothing through the old delegates.
                                _pluginData = null;
                                _pluginTemplate = null;

                                _onContextRulePluginFinishedDelegate = null;
                                _onDestinationPluginFinishedDelegate = null;

                                // Tear-down order: dispose the container, close the popup and
                                // detach its child, then unhook this handler so the closure
                                // releases the container and popup.
                                popContainer.Dispose();

                                popup.IsOpen = false;
                                popup.Child = null;
                                popContainer.Closed -= closedDel;
                                closedDel = null;
                                popContainer = null;
                                popup = null;
                            }
                        }
                        else
                        {
                            // Closing without finishing counts as a cancel. Each delegate that is
                            // set gets empty values and isCancelled true, then the same tear-down
                            // runs.
                            if (_onContextRulePluginFinishedDelegate != null)
                            {
                                _onContextRulePluginFinishedDelegate(
                                    _pluginData, _pluginTemplate as ContextRuleTemplate, string.Empty, new string[] {},
                                    string.Empty, true);
                            }

                            if (_onDestinationPluginFinishedDelegate != null)
                            {
                                _onDestinationPluginFinishedDelegate(
                                    _pluginData, _pluginTemplate as DestinationTemplate, string.Empty, new string[] {},
                                    true);
                            }

                            _pluginData = null;
                            _pluginTemplate = null;

                            _onContextRulePluginFinishedDelegate = null;
                            _onDestinationPluginFinishedDelegate = null;

                            popContainer.Dispose();

                            popup.IsOpen = false;
                            popup.Child = null;
                            popContainer.Closed -= closedDel;
                            closedDel = null;
                            popContainer = null;
                            popup = null;
                        }
                    };

                    popContainer.Closed += closedDel;
                }
                catch (Exception exc)
                {
                    // Catches failures while building or showing the popup. No finish delegate is
                    // called on this path.
                    Page.MainPage.ShowMessage(exc.Message, false);
                }
            }

            #endregion
        }

        #endregion
    }

    public class AutoConfigPluginData
    {
        #region Properties

        public bool Succesful { get; set; }

        public XElement DefaultData { get; set; }

        public string Name { get; set; }

        #endregion
    }

    public partial class MainApplication
    {
        #region Delegates

        /// <summary>
        /// Callback invoked by CallMethodWithDelayParameter with the parameters captured at
        /// construction.
        /// </summary>
        public delegate void CallMethodWithDelayCallback(params object[] parameters);

        #endregion

        #region Nested classes

        /// <summary>
        /// One-shot deferred call: it captures a callback and its arguments, fires them on the UI
        /// dispatcher after a delay, then asks its MainApplication to remove it.
        /// </summary>
        class CallMethodWithDelayParameter
        {
            #region Private fields

            CallMethodWithDelayCallback _callMethodWithDelayName;
            object[] _callMethodWithDelayParameters;
            MainApplication _mainApplication;

            #endregion

            #region Constructors and destructors

            /// <summary>
            /// Starts the timer immediately. The milliseconds value is used directly as the
            /// interval, e.g. 500 fires about half a second later on the UI thread.
            /// </summary>
            public CallMethodWithDelayParameter(
                MainApplication mainApplication, int milliseconds, CallMethodWithDelayCallback callback, params object[] parameters)
            {
                _mainApplication = mainApplication;
                _callMethodWithDelayName = callback;
                _callMethodWithDelayParameters = parameters;

                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
                timer.Tick += CallMethodWithDelayTick;
                timer.Start();
            }

            #endregion

            #region Private Methods and Eventhandlers

            /// <summary>
            /// The timer is stopped and unsubscribed first, so the callback runs only once even
            /// though a DispatcherTimer repeats by default. RemoveDelayedCallbackMethod is called
            /// after the callback returns.
            /// </summary>
            void CallMethodWithDelayTick(object sender, EventArgs e)
            {
                (sender as DispatcherTimer).Stop();
                (sender as DispatcherTimer).Tick -= CallMethodWithDelayTick;

                _callMethodWithDelayName(_callMethodWithDelayParameters);

                _mainApplication.RemoveDelayedCallbackMethod(this);
            }

            #endregion
        }

        #endregion
    }

    public partial class MainApplication
    {
        #region Nested classes

        /// <summary>
        /// Immutable record of one save request: function name, XML, client, icon and return type,
        /// plus one of two completion callbacks.
        /// </summary>
        class SaveObjectForLaterUseData
        {
            #region Private fields

            SaveObjectsForLaterUseTypes _type;
            string _functionName;
            string _xml;
            OnFinishTrySaveObjectFunctionForLaterUse _callbackForLaterUse;
            OnFinishTrySaveObjectFunctionResultToDataField _callbackForDataField;
            DataField _dataField;
            string _client;
            string _icon;
            string _returnType;

            #endregion

            #region Constructors and destructors

            /// <summary>
            /// Request whose completion is reported as a success flag; the data-field callback and
            /// the data field stay null.
            /// </summary>
            public SaveObjectForLaterUseData(
                SaveObjectsForLaterUseTypes type, string functionName, string xml, string client, string icon, string returnType, OnFinishTrySaveObjectFunctionForLaterUse callback)
            {
                _type = type;
                _functionName = functionName;
                _xml = xml;
                _client = client;
                _icon = icon;
                _returnType = returnType;
                _callbackForLaterUse = callback;
                _callbackForDataField = null;
                _dataField = null;
            }

            /// <summary>
            /// Request whose result XML goes to a data field; the later-use callback stays null.
            /// </summary>
            public SaveObjectForLaterUseData(
                SaveObjectsForLaterUseTypes type,
                string functionName,
                string xml,
                string client,
                string icon,
                string returnType,
                DataField dataField,
                OnFinishTrySaveObjectFunctionResultToDataField callback)
            {
                _type = type;
                _functionName = functionName;
                _xml = xml;
                _client = client;
                _icon = icon;
                _returnType = returnType;
                _callbackForLaterUse = null;
                _callbackForDataField = callback;
                _dataField = dataField;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Numeric form of the save type: InlineFunction gives 1, every other value gives 2.
            /// </summary>
            public int Type
            {
                get { return _type == SaveObjectsForLaterUseTypes.InlineFunction ? 1 : 2; }
            }

            public SaveObjectsForLaterUseTypes SaveType
            {
                get { return _type; }
            }

            public string FunctionName
            {
                get { return _functionName; }
            }

            public string Xml
            {
                get { return _xml; }
            }

            public string Client
            {
                get { return _client; }
            }

            public string Icon
            {
                get { return _icon; }
            }

            public string ReturnType
            {
                get { return _returnType; }
            }

            public DataField DataField
            {
                get { return _dataField; }
            }

            public OnFinishTrySaveObjectFunctionForLaterUse CallbackForLaterUse
            {
                get { return _callbackForLaterUse; }
            }

            public OnFinishTrySaveObjectFunctionResultToDataField CallbackForDataField
            {
                get { return _callbackForDataField; }
            }

            #endregion
        }

        #endregion
    }

    public partial class MainApplication
    {
        #region Nested classes

        /// <summary>
        /// Builds a SOAP request body with an XmlWriter and posts it through the browser's
        /// XMLHttpRequest, returning the response XML text.
        /// </summary>
        class XmlHttpRequestWrapper
        {
            #region Private fields

            ScriptObject _xmlHttpRequest;
            StringBuilder _result = new StringBuilder();
            StringBuilder _body;

            XmlWriter _writer;

            #endregion

            #region Constructors and destructors

            public XmlHttpRequestWrapper(string url, string nspace, string method)
            {
                try
                {
                    try
                    {
                        // First tries to construct XMLHttpRequest from the browser window; if that
                        // throws, it falls back to the page script function GetXmlHttpRequest.
                        _xmlHttpRequest = HtmlPage.Window.CreateInstance(
                            "XMLHttpRequest", new object[] { });
                    }
                    catch
                    {
                        _xmlHttpRequest = (ScriptObject)((ScriptObject)HtmlPage.Window).Invoke("GetXmlHttpRequest");
                    }

                    if (_xmlHttpRequest == null)
                    {
                        throw new Exception(Sourcecode.WebDesigner.Designer.Resources.XmlHttpRequestFailed);
                    }

                    _body = new StringBuilder();
                    _writer = XmlWriter.Create(_result);

                    // The false argument opens the request synchronously, so send blocks until the
                    // reply arrives and Send can read responseXML straight afterwards.
                    _xmlHttpRequest.Invoke("open", "POST", url, false);
                    _xmlHttpRequest.Invoke("setRequestHeader", "Content-Type", "text/xml; charset=utf-8");
                    // SOAPAction is the namespace and method joined with no separator, so nspace
                    // must already end with whatever separator the service expects, e.g. a
                    // namespace ending in "/" followed by Save.
                    _xmlHttpRequest.Invoke("setRequestHeader", "SOAPAction", nspace + method);

                    _writer = XmlWriter.Create(_result);

                    // Writes the envelope with xsi and xsd declarations. Body reuses the soap
                    // prefix already in scope, and the method element is in nspace and is left
                    // open for AddArgument.
                    _writer.WriteStartDocument();
                    _writer.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                    _writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                    _writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");

                    _writer.WriteStartElement("Body", "http://schemas.xmlsoap.org/soap/envelope/");
                    _writer.WriteStartElement(null, method, nspace);
                }
                catch (Exception exception)
                {
                    // The error is shown only once across instances via
                    // HasDisplayedHttpXmlException; closing that message calls
                    // LoadErrorLocjaldaVex.
                    if (!MainApplicationControl.HasDisplayedHttpXmlException)
                    {
                        MainApplicationControl.HasDisplayedHttpXmlException = true;

                        Page.MainPage.ShowMessage(exception.Message, false).Closed += (sender, e) =>
                                                                                          {
                                                                                              MainApplicationControl.LoadErrorLocjaldaVex();
                                                                                          };
                    }
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Appends one child element under the open method element, e.g. AddArgument("id", "5")
            /// writes &lt;id&gt;5&lt;/id&gt;. Nothing is written when the writer was never created.
            /// </summary>
            public void AddArgument(string arg, string val)
            {
                if (_writer != null)
                {
                    _writer.WriteStartElement(arg);
                    _writer.WriteValue(val);
                    _writer.WriteEndElement();
                }
            }

            /// <summary>
            /// WriteEndDocument closes every open element (the method element, Body and Envelope)
            /// before the text is sent. Returns an empty string when there is no writer or no
            /// parsed response.
            /// </summary>
            public string Send()
            {
                if (_writer != null)
                {
                    _writer.WriteEndDocument();
                    _writer.Flush();

                    _xmlHttpRequest.Invoke("send", _result.ToString());

                    // responseXML is null when the reply could not be parsed as XML; its xml
                    // property holds the serialized document text.
                    ScriptObject responseXml = (ScriptObject)_xmlHttpRequest.GetProperty("responseXML");
                    if (responseXml != null)
                    {
                        return (string)responseXml.GetProperty("xml");
                    }
                }

                return string.Empty;
            }

            #endregion
        }

        #endregion
    }

    public partial class MinMaxButtonControl : UserControl
    {
        #region Events

        /// <summary>
        /// When anything is subscribed, the event replaces the default action; with no subscriber,
        /// a click calls the page script function MaximizeMinimize.
        /// </summary>
        public event EventHandler Click;

        #endregion

        #region Private fields

        /// <summary>
        /// Tracks which storyboard ran last; it starts true to match the Min.Begin call in the
        /// constructor.
        /// </summary>
        bool _isMin = true;

        #endregion

        #region Constructors and destructors

        public MinMaxButtonControl()
        {
            InitializeComponent();
            Min.Begin();
        }

        #endregion

        #region Private Methods and Eventhandlers

        /// <summary>
        /// Each click plays the opposite storyboard and flips _isMin, so Max and Min alternate
        /// starting with Max.
        /// </summary>
        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isMin)
            {
                Max.Begin();
            }
            else
            {
                Min.Begin();
            }

            _isMin = !_isMin;

            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
            else
            {
                // If the script call fails, a message is shown and _isMin stays flipped, so the
                // next click still plays the other storyboard.
                try
                {
                    HtmlPage.Window.Invoke("MaximizeMinimize");
                }
                catch
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToMaximizeMinimize, false);
                }
            }
        }

        #endregion
    }
}
