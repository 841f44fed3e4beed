/*
 * Builds default settings for the main form settings plugin from the host's input XML, in two
 * asynchronous steps. Initialize reads the form's id, name, modified date, SmartObject server,
 * document-library flag and secondary SmartObjects, then asks WebServices for the form's
 * SmartObject item reference. The completion handler records a FormSettings block in the shared
 * Settings element and starts a forms web service call for the form's view fields. That second
 * callback adds a Folio expression, and PublishDefaults then raises CallsCompleted and hands the
 * accumulated Settings to the settings control. Caught failures clear the success flag, and the
 * early exits raise CallsCompleted without gathering defaults.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.ComponentModel;
using System.Xml.XPath;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using System.ServiceModel;
using static Sourcecode.WebDesigner.Designer.Page;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.AutoConfigure
{
    public class MainSettingsPluginAutoConfigure : IPluginAutoConfigure
    {
        #region Fields
        
        /// <summary>
        /// Created in Initialize only when a form id is present; its item-reference completion
        /// event drives the rest of the chain.
        /// </summary>
        private WebServices webServices;
        private string formId = string.Empty;
        private string formName = string.Empty;
        private string formModifiedDate = string.Empty;
        private string smoConnection;
        /// <summary>
        /// Picks "LinkFilename" instead of "Title" as the folio field; empty input text counts as
        /// false.
        /// </summary>
        private bool isDocLib;
        /// <summary>
        /// Set from the item reference in the first callback and embedded later in the folio
        /// template string, so the folio step depends on it.
        /// </summary>
        private string itemRefInstanceId = string.Empty;
        /// <summary>
        /// Root that the steps append to: FormSettings from the item-reference step and Folio from
        /// the view-fields step. The same instance is returned by GetDefaultValue and handed to the
        /// settings control.
        /// </summary>
        private XElement _elDefaultValue = new XElement("Settings");
        /// <summary>
        /// Value child of the SecondarySmartObjects input property; stays null when that property
        /// is absent.
        /// </summary>
        private XElement _secondaryItemRefs;
        /// <summary>
        /// Starts true and is only ever cleared, by a caught failure in either step.
        /// </summary>
        private bool _successful = true;

        #endregion
        #region Public Members

        /// <summary>
        /// Raised with a null sender once the configuration finishes or gives up; hosts rely on it
        /// because ContainsAsyncCalls reports true.
        /// </summary>
        public event EventHandler CallsCompleted;

        /// <summary>
        /// Always true, telling the caller to wait for CallsCompleted rather than read the defaults
        /// straight after Initialize.
        /// </summary>
        public bool ContainsAsyncCalls
        {
            get { return true; }
        }

        public bool Succesful
        {
            get { return _successful; }
        }

        /// <summary>
        /// Returns the live Settings element, so its content depends on how far the asynchronous
        /// steps have got.
        /// </summary>
        public XElement GetDefaultValue()
        {
            return _elDefaultValue;
        }

        /// <summary>
        /// Reads InputData outside the try, so malformed input XML propagates to the caller instead
        /// of clearing the success flag.
        /// </summary>
        public void Initialize()
        {
            XElement inputData = XElement.Parse(MainApplicationControl.InputData);

            try
            {
                string settingsData = MainApplicationControl.Process.SettingsData;

                XElement test = XElement.Parse(MainApplicationControl.InputData);
                // Input without a SharePointSiteURL property completes at once, with no defaults
                // and no web service calls.
                XElement xEmpty = test.XPathSelectElement("Property[Name='SharePointSiteURL']"); 
                {
                    if (xEmpty == null)
                    {
                        CallsCompleted.Invoke(null, EventArgs.Empty);
                        return;
                    }
                }
                
                formId = inputData.GetElementValue("Property[Name='ObjectId']/Value");
                formName = inputData.GetElementValue("Property[Name='FormName']/Value");
                formModifiedDate = inputData.GetElementValue("Property[Name='FormModifiedDate']/Value");
                smoConnection = inputData.GetElementValue("Property[Name='SmartObjectServer']/Value");
                // An empty IsDocLib value is treated as "false"; any other text goes to
                // bool.Parse, so "True" gives true while a non-boolean value throws and lands in
                // the catch.
                isDocLib = bool.Parse(string.Equals(inputData.GetElementValue("Property[Name='IsDocLib']/Value"), string.Empty, StringComparison.OrdinalIgnoreCase)
                                                                                                    ? "false"
                                                                                                    : inputData.GetElementValue("Property[Name='IsDocLib']/Value"));
                if (inputData.XPathSelectElement("Property[Name='SecondarySmartObjects']") != null)
                {
                    // Only the Value child is kept; it is later passed to the item reference sync,
                    // and its SecondaryItemRef child is copied into FormSettings.
                    _secondaryItemRefs = inputData.XPathSelectElement("Property[Name='SecondarySmartObjects']").Element("Value");
                }

                // A form without an id has nothing to look up, so completion is signalled without
                // defaults.
                if (string.Equals(formId, string.Empty, StringComparison.OrdinalIgnoreCase) && CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                    return;
                }

                webServices = new WebServices();
                // Subscribed before the call so the completion cannot be missed; the handler
                // unsubscribes itself.
                webServices.GetSmoItemReferenceCompleted += new EventHandler(webServices_GetSmoItemReferenceCompleted);
                webServices.GetFormsSmoItemReference(formId, formName, smoConnection);
            }
            catch 
            {
                _successful = false;
                if (CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                }
            }
        }
        #endregion
        #region Private Members

        /// <summary>
        /// The sender carries the result as a SmartObjectItemReference. Builds the FormSettings
        /// block (Form, mapped ItemReference, State, ModifiedDate, optional SecondaryItemRef) and,
        /// when a reference came back, starts the view-fields lookup whose callback finishes the
        /// chain.
        /// </summary>
        private void webServices_GetSmoItemReferenceCompleted(object sender, EventArgs e)
        {
            // Becomes true once the folio lookup is started; from then on PopulateDefaultFolio
            // raises CallsCompleted, so the catch below must not raise it again.
            bool UpdateFolio = false;
            try
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the earlier subscription.
                webServices.GetSmoItemReferenceCompleted -= new EventHandler(webServices_GetSmoItemReferenceCompleted);

                XElement frm = new XElement("FormSettings");
                frm.Add(new XElement("Form", Helpers.General.FormField(formName, formId).ToString()));
                XElement itemBase = new XElement("ItemReference");
                itemBase.Add(new XAttribute("mapped", true));

                SmartObjectItemReference sir = sender as SmartObjectItemReference;
                if (sir != null)
                {
                    itemRefInstanceId = sir.InstanceID;

                    //Replaced the attribute LinkFilename of Document Library Smartobject with Title
                    string titleField = isDocLib ? "LinkFilename" : "Title";

                    // The service lives under the application root URL; an https root selects
                    // transport security for the binding, anything else uses none.
                    EndpointAddress address = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                    FormsWebServiceSoapClient formWebServiceClient = new FormsWebServiceSoapClient(Helpers.General.GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), address);
                    // Set before the async call is issued, so a throw later in this method leaves
                    // completion to the folio callback.
                    UpdateFolio = true;
                    formWebServiceClient.GetFormViewsFieldsXmlCompleted += new EventHandler<GetFormViewsFieldsXmlCompletedEventArgs>(PopulateDefaultFolio);
                    formWebServiceClient.GetFormViewsFieldsXmlAsync(formId, formName, titleField, sir.ViewID, smoConnection);
                }
                // A null sir also lands in the catch, via the dereference here; the catch then
                // raises CallsCompleted when no folio lookup was started.
                if (!sir.Valid)
                {
                    throw new Exception();
                }

                // Packs the item reference details into one reference element whose serialized
                // text becomes the ItemReference value.
                XElement itemRef = Helpers.General.ReferenceField(formName, formId, sir.SmartObjectName, sir.SmartObjectDisplayName, sir.SmartObjectID, sir.SmartObjectSourceID, sir.ViewName, sir.ViewID,
                    sir.InstanceID, sir.MethodName, sir.MethodDisplayName, sir.MethodType, sir.ViewDisplayName, sir.ViewType);
                itemBase.Value = itemRef.ToString();

                frm.Add(itemBase);
                // The State element asks for a new state named after the form, marked as the
                // default.
                frm.Add(new XElement("State", new XAttribute("createNew", true), new XAttribute("makeDefault", true), new XElement("Name", formName)));
                frm.Add(new XElement("ModifiedDate", formModifiedDate));
                // frm has no parent, so it is attached rather than copied, and the
                // SecondaryItemRef added below still shows up in the defaults.
                _elDefaultValue.Add(frm);

                ItemReferences reference = new ItemReferences();

                reference.SyncProcessItemReferences(sir.SmartObjectName, "SmartObjectItem", sir.SmartObjectDisplayName, isDocLib, sir.MethodName, sir.MethodType, _secondaryItemRefs, null, false);
                if (_secondaryItemRefs != null)
                {
                    // SecondaryItemRef already has a parent, so LINQ to XML adds a copy and the
                    // input XML is left unchanged.
                    frm.Add(_secondaryItemRefs.Element("SecondaryItemRef"));
                }
                Helpers.General.UpdateEventedList(formId);
                if (!UpdateFolio)
                {
                    MainScreenSettingsPluginControl.DefaultValue = _elDefaultValue;
                    MainApplicationControl.ShowStartEvent = true;
                }                
            }
            catch
            {
                // With the folio lookup pending, its callback still raises CallsCompleted; raising
                // it here as well would signal completion twice.
                _successful = false;
                if (!UpdateFolio && CallsCompleted != null)
                {
                    CallsCompleted.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Both the error branch and the parse branch end in PublishDefaults. A result whose root
        /// has no children adds no Folio but still publishes.
        /// </summary>
        private void PopulateDefaultFolio(object sender, GetFormViewsFieldsXmlCompletedEventArgs e)
        {
            // An error result is shown, then the defaults gathered so far are published and
            // CallsCompleted is raised.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string xeMessage = string.Empty;
                if (e.Error != null)
                {
                    xeMessage = e.Error.Message;
                }
                else
                {
                    // A service-side error arrives as an Error element; its inner text is the
                    // message shown.
                    xeMessage = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(xeMessage, false);
                PublishDefaults();
            }
            else
            {
                try
                {
                    // Only the first child of the result's root is used; any further fields are
                    // ignored.
                    XElement xe = XDocument.Parse(e.Result).Elements().First();
                    if (xe.Elements().Count() > 0)
                    {
                        XElement fieldXe = xe.Elements().First();
                        string viewId = fieldXe.Element("ViewId").Value;
                        string viewName = fieldXe.Element("ViewName").Value;
                        string fieldName = fieldXe.Element("FieldName").Value;
                        string fieldId = fieldXe.Element("FieldId").Value;

                        // A simple expression with empty default, name and return type, holding a
                        // single template field.
                        XElement expressionXE = new XElement("Expression");
                        expressionXE.Add(new XElement("Default", ""));
                        expressionXE.Add(new XAttribute("Simple", "true"));
                        expressionXE.Add(new XAttribute("Name", ""));
                        expressionXE.Add(new XAttribute("ReturnType", ""));
                        expressionXE.Add(new XAttribute("RichText", "False"));
                        expressionXE.Add(new XAttribute("MailTemplate", "False"));
                        //Replaced the attribute LinkFilename of Document Library Smartobject with Title
                        string titleField = isDocLib ? "LinkFilename" : "Title";

                        XElement expressionFieldXE = new XElement("ExpressionField");
                        expressionFieldXE.Add(new XAttribute("Type", "template"));
                        expressionFieldXE.Add(new XElement("Text", fieldName));
                        expressionFieldXE.Add(new XElement("TemplateName", titleField));
                        // Pipe-separated template; for example with title field Title, field name
                        // Subject and view name Items it begins
                        // "System.String~Forms~Title~Subject~ViewField|Items - Title|Items|"
                        // followed by the view id, field id, Title, the item reference instance id
                        // and the form id.
                        expressionFieldXE.Add(new XElement("Template", "System.String~Forms~" + titleField + "~" + fieldName + "~ViewField" + "|" + viewName + " - " + titleField + "|" + viewName + "|" + viewId + "|" + fieldId + "|" + titleField + "|" + itemRefInstanceId + "|" + formId));
                        expressionFieldXE.Add(new XElement("ImageName", "Forms/Text16.png"));
                        expressionFieldXE.Add(new XElement("DesigntimeValue", fieldName));
                        expressionXE.Add(expressionFieldXE);

                        // The expression is stored as serialized text inside Folio, not as child
                        // elements.
                        _elDefaultValue.Add(new XElement("Folio", expressionXE.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    // Parse problems are shown to the user; the finally block still publishes
                    // whatever was gathered.
                    MainPage.ShowMessage(ex.Message, false);
                }
                finally
                {
                    PublishDefaults();
                }
            }
        }

        /// <summary>
        /// Raises CallsCompleted before handing the Settings element to the settings control and
        /// enabling the start event, so subscribers run before the control sees the defaults.
        /// </summary>
        private void PublishDefaults()
        {
            if (CallsCompleted != null)
            {
                CallsCompleted.Invoke(null, EventArgs.Empty);
            }
            MainScreenSettingsPluginControl.DefaultValue = _elDefaultValue;
            MainApplicationControl.ShowStartEvent = true;
        }

        #endregion
    }
}
