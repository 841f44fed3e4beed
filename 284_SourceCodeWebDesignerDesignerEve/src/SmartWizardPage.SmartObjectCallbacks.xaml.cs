/*
 * Handles the asynchronous web-service callbacks of a wizard page and the page's cleanup. One
 * callback takes a SmartObject method result and pushes it into page controls. Another takes a
 * list of SmartObject references, filters them against a drop-down combo's service filters and the
 * process reference fields, and fills that combo. Both callbacks share the _methodsCompleted
 * counter: each success adds one and stops the loading indicator once it reaches 4, and an error
 * forces it to 4 and empties _synchronousMappingsToExecute. Errors are shown through
 * MainPage.ShowMessage only while windowClosed is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
using SourceCode.WebDesigner.Designer.WebService;
using SourceCode.WebDesigner.Designer.Processes;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.Events.SmartWizard;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.Windows.Markup;
using Sourcecode.WebDesigner.Designer.BuildingLibraries80;
using SourceCode.WebDesigner.Designer.Utilities;


namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    /// <summary>
    ///     The base class for pages of the generic <see cref="SmartWizard" />.<br/>
    ///     Provides basic functionality and a frame that can be applied to both local and project resources.
    /// </summary>
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        /// <summary>
        /// A helper class to associate an IWizardControl with a UIElement in the Page's children controls.
        /// </summary>
        class PageControl
        {
            /// <summary>
            /// Stores the page and the control exactly as passed, with no null checks, so either
            /// property can be null if the caller passes null.
            /// </summary>
            public PageControl(SmartWizardPage page, FrameworkElement control)
            {
                this.FrameworkControlPage = page;
                this.FrameWorkControl = control;
            }

            public SmartWizardPage FrameworkControlPage
            { get; set; }

            public FrameworkElement FrameWorkControl
            { get; set; }
        }

        /// <summary>
        /// code-behind for when the SmartObject has returned.
        /// </summary>
        /// <param name="sender"><see cref="SmartWizardWebServiceClient"/></param>
        /// <param name="e"><see cref="SmartWizardWebService.getSmartObjectReturnsCompletedEventArgs"/></param>
        private void getSmartObjectReturns(object sender, SmartWizardWebService.getSmartObjectReturnsCompletedEventArgs e)
        {
            XElement xml = null;
            try
            {
                //Web-Service connection error handling
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    // The check above reads e.Result only when e.Error is null, because the ||
                    // stops at the first true operand. A transport failure therefore takes its
                    // text from the exception, and a service-side failure takes it from the
                    // returned <Error> document.
                    string error = string.Empty;

                    //Web-Service connection error handling
                    if (e.Error != null)
                    {
                        error = e.Error.Message;
                    }
                    //SmartObject error handling
                    else
                    {
                        // XElement.Value joins all descendant text, so a result of
                        // <Error>Timeout</Error> yields the message "Timeout".
                        xml = XElement.Parse(e.Result);
                        error = xml.Value;
                    }

                    // When the window is already closed, the error is dropped silently: no message
                    // is shown, and the counter and the pending mappings are left as they are.
                    if (windowClosed == false)
                    {
                        MainPage.ShowMessage(error, newmessage: false);

                        StopLoading();
                        // Forcing the counter to the same threshold tested on success treats every
                        // expected callback as done, so the loading indicator stays off; clearing
                        // the queue stops mappings that depended on this call from running.
                        _methodsCompleted = 4;
                        _synchronousMappingsToExecute.Clear();
                    }
                }
                else
                {
                    // The root must carry a ControlName attribute; without it, Attribute returns
                    // null, .Value throws, and the catch below reports the exception message
                    // instead.
                    XElement result = XElement.Parse(e.Result);

                    string childControl = result.Attribute("ControlName").Value;

                    this._returnControl = childControl;

                    this.SetControlValueSmartObjectMapping(result, true);

                    // Each successful return counts once toward the threshold of 4. For example,
                    // with three callbacks already counted, this one brings the total to 4, which
                    // clears _referenceProperties and stops loading.
                    _methodsCompleted += 1;

                    if (_methodsCompleted >= 4)
                    {
                        _referenceProperties.Clear();
                        StopLoading();
                    }

                    // Queued mappings run after every successful return, whether or not the
                    // threshold has been reached.
                    ProcessSynchronousMappingsToExecute();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or mapping are only reported. The counter is not
                // advanced and StopLoading is not called on this path, so the loading indicator
                // stays until another callback stops it.
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(ex.Message, newmessage: false);
                }
            }
            finally
            {
                if (xml != null)
                {
                    xml = null;
                }
            }
        }

        /// <summary>
        /// Gets the smart object types.
        /// </summary>
        /// <param name="sender"><see cref="SmartWizardWebServiceClient"/></param>
        /// <param name="e"><see cref="SmartWizardWebService.getSmartObjectTypesCompletedEventArgs"/></param>
        private void getSmartObjectTypes(object sender, SmartWizardWebService.getSmartObjectTypesCompletedEventArgs e)
        {
            // Follows the same error and counter protocol as getSmartObjectReturns, but the
            // payload here is a set of reference definitions that fill a DropDownCombo.
            XElement xml = null;
            try
            {
                //Web-Service connection error handling
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string error = string.Empty;

                    //Web-Service connection error handling
                    if (e.Error != null)
                    {
                        // A transport exception supplies the message directly; e.Result is not
                        // read in that case.
                        error = e.Error.Message;
                    }
                    //SmartObject error handling
                    else
                    {
                        xml = XElement.Parse(e.Result);
                        error = xml.Value;
                    }
                    if (windowClosed == false)
                    {
                        MainPage.ShowMessage(error, newmessage: false);

                        //Hide loading and don't add any items.
                        StopLoading();
                        // Uses the same reset as the other callback, so a failure here also ends
                        // loading for any callbacks still outstanding.
                        _methodsCompleted = 4;
                        _synchronousMappingsToExecute.Clear();
                    }
                }
                else
                {
                    // The root needs a ControlName attribute. Its children are reference
                    // definitions, each read later for ServiceTypes and ServiceObjectTypes child
                    // lists and a smartObjectName attribute.
                    XElement result = XElement.Parse(e.Result);

                    // Records reference-field names already placed in the combo, so a field
                    // matched by several reference definitions is added only once.
                    List<string> addedItemsRefNameList = new List<string>();

                    //This will be set in the loop
                    Sourcecode.WebDesigner.Designer.DropDownCombo ddcRef = null;
                    // Collects the item reference names already set in the event XML; those fields
                    // are excluded from the combo. EventPageDetails must exist, or the lookup
                    // below throws and the catch reports it.
                    List<string> xmlItemRefNameList = new List<string>();
                    string itemRefName = string.Empty;
                    // A direct ItemReferenceName takes precedence. Reference children are read
                    // only when it is absent, and empty names are skipped in both cases.
                    if (_wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName") != null)
                    {
                        itemRefName = _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName").Value;
                        if (!string.IsNullOrEmpty(itemRefName))
                        {
                            xmlItemRefNameList.Add(itemRefName);
                        }
                    }
                    else if (_wizardEventXml.Element("EventPageDetails").Element("Reference") != null)
                    {
                        foreach (XElement reference in _wizardEventXml.Element("EventPageDetails").Elements("Reference"))
                        {
                            itemRefName = reference.Element("ItemReferenceName") != null ? reference.Element("ItemReferenceName").Value : string.Empty;
                            if (!string.IsNullOrEmpty(itemRefName))
                            {
                                xmlItemRefNameList.Add(itemRefName);
                            }
                        }
                    }

                    string controlName = result.Attribute("ControlName").Value;
                    //loop through all the pages
                    for (int i = _pages.Count; i > 0; i--)
                    {
                        // Pages are walked from last to first, with i running from Count down to 1
                        // and indexing i - 1. Every SmartWizardPage that contains a control with
                        // this name is processed in turn.
                        IWizardControl page = _pages[i - 1];

                        if (page is SmartWizardPage)
                        {
                            //Look for the control in the page
                            FrameworkElement control = (page as SmartWizardPage).FindName(controlName) as FrameworkElement;
                            if (control != null)
                            {
                                //If we found the control, cast it to a DropDownCombo.
                                ddcRef = control as Sourcecode.WebDesigner.Designer.DropDownCombo;

                                // The control must be a DropDownCombo whose Tag holds an XML
                                // element. Its optional ServiceType and ServiceObjectType
                                // attributes are comma-separated filter lists, and a missing
                                // attribute becomes an empty string.
                                XElement xmlTag = XElement.Parse(ddcRef.Tag.ToTrimmedString());
                                string serviceType = xmlTag.Attribute("ServiceType") == null ? "" : xmlTag.Attribute("ServiceType").Value;
                                string serviceObjectType = xmlTag.Attribute("ServiceObjectType") == null ? "" : xmlTag.Attribute("ServiceObjectType").Value;

                                // Empty entries are dropped, so "A,,B" becomes [A, B] and an empty
                                // attribute gives an empty list.
                                List<string> serviceTypes = serviceType.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                                List<string> ServiceObjectTypes = serviceObjectType.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

                                // Gathers the reference definitions that pass both filters, plus
                                // any synthetic Type entries added from reference fields below.
                                XElement dvr = new XElement("References");

                                //non-repeating
                                bool typeFound = false;

                                // typeFound becomes true when any of the reference's ServiceTypes
                                // is in the filter, or when the filter is empty. It is then reset
                                // if any of the reference's ServiceObjectTypes is missing from the
                                // object-type filter. With filters A and X,Y, a reference of types
                                // [A, B] and object types [X] passes, while object types [X, Z]
                                // fail. typeFound is false again at the start of each iteration.
                                foreach (XElement xRef in result.Elements())
                                {
                                    //Filtering by serviceTypes
                                    if (serviceTypes.Count > 0)
                                    {
                                        foreach (XElement st in xRef.Element("ServiceTypes").Elements())
                                        {
                                            //search for the serviceType to match input
                                            if (serviceTypes.Contains(st.Value))
                                            {
                                                typeFound = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        typeFound = true;
                                    }

                                    //Filtering by serviceObjectType
                                    //Must find all serviceObjectTypes from the input in the definition or will not be shown
                                    if (ServiceObjectTypes.Count > 0)
                                    {
                                        foreach (XElement sot in xRef.Element("ServiceObjectTypes").Elements())
                                        {
                                            if (!ServiceObjectTypes.Contains(sot.Value))
                                            {
                                                typeFound = false;
                                            }
                                        }
                                    }

                                    if (typeFound)
                                    {
                                        dvr.Add(xRef);
                                        typeFound = false;
                                    }
                                }

                                // Each reference field of the current process is tested against
                                // the matching definitions. Its EnumSettings are wrapped in a
                                // settings element so that method/objectName can be read with a
                                // relative XPath.
                                foreach (ReferenceField referenceField in MainApplicationControl.Process.ReferenceFields)
                                {
                                    XElement settings = new XElement("settings");
                                    string smartObjectName = string.Empty;

                                    if (referenceField.EnumSettings != null)
                                    {
                                        foreach (XElement e1 in referenceField.EnumSettings)
                                        {
                                            settings.Add(e1);
                                        }
                                    }

                                    if (settings.XPathSelectElement("method/objectName") != null)
                                    {
                                        smartObjectName = settings.XPathSelectElement("method/objectName").Value;
                                    }

                                    // When objectName exists but is empty, the field's Definition
                                    // is checked instead. Unlike the loop above, this needs both
                                    // filter lists to be non-empty and to contain the methods
                                    // element's serviceType and objectType. A match adds a Type
                                    // entry with an empty smartObjectName, which the comparison
                                    // below can then pair with the field's empty object name.
                                    if (settings.XPathSelectElement("method/objectName") != null && String.IsNullOrEmpty(settings.XPathSelectElement("method/objectName").Value))
                                    {

                                        if (referenceField.Definition != null)
                                        {
                                            XElement definition = new XElement("definition");

                                            foreach (XElement definitionElement in referenceField.Definition)
                                            {
                                                definition.Add(definitionElement);
                                            }

                                            if (definition.Element("methods") != null)
                                            {
                                                string smoType = definition.Element("methods").Attribute("serviceType").Value;
                                                string smoObType = definition.Element("methods").Attribute("objectType").Value;

                                                if (serviceTypes.Contains(smoType))
                                                {
                                                    typeFound = true;
                                                }
                                                if (!ServiceObjectTypes.Contains(smoObType))
                                                {
                                                    typeFound = false;
                                                }
                                                if (typeFound)
                                                {
                                                    XElement newEl = new XElement("Type");
                                                    newEl.Add(new XAttribute("smartObjectName", string.Empty));
                                                    dvr.Add(newEl);
                                                    typeFound = false;
                                                }
                                            }
                                        }
                                    }

                                    // A field is added when four conditions hold: its Type is
                                    // SmartObjectItem (ignoring case), a definition's
                                    // smartObjectName equals the field's object name, it is not
                                    // already referenced in the event XML, and it was not added
                                    // earlier. Every element in dvr must carry the smartObjectName
                                    // attribute. The combo shows DisplayName and stores Name as
                                    // the item data.
                                    foreach (XElement r in dvr.Elements())
                                    {
                                        if (referenceField.Type.Equals("SmartObjectItem", StringComparison.InvariantCultureIgnoreCase) && r.Attribute("smartObjectName").Value.Equals(smartObjectName) && !xmlItemRefNameList.Contains(referenceField.Name) && !addedItemsRefNameList.Contains(referenceField.Name))
                                        {
                                            addedItemsRefNameList.Add(referenceField.Name);
                                            ddcRef.AddItem(referenceField.DisplayName, referenceField.Name);

                                            // The myfields property may hold a sub-property named
                                            // after the combo. When its Value equals this field's
                                            // Name, that item is preselected. The XPath is built
                                            // by concatenating the combo's Name.
                                            _myFieldsXml = _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");
                                            if (_myFieldsXml != null)
                                            {
                                                XElement myField = _myFieldsXml.XPathSelectElement("Property[Name='" + ddcRef.Name + "']");
                                                if (myField != null)
                                                {
                                                    string myFieldValue = myField.Element("Value").Value;
                                                    if (referenceField.Name.Equals(myFieldValue))
                                                    {
                                                        ddcRef.SelectedItemData = myFieldValue;
                                                        ddcRef.Select();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //Select item
                                if (ddcRef != null && ddcRef.IsEnabled)
                                {
                                    // A single candidate is selected automatically. When this page
                                    // is the first page, auto-complete is still allowed and the
                                    // event came from a drag-drop, the wizard is also marked
                                    // finished and complete. InvokeFinish is then called unless
                                    // the combo's Tag has a Click attribute.
                                    if (ddcRef.ItemCount == 1)
                                    {
                                        ddcRef.SelectFirst();
                                        ddcRef.Select();

                                        if (this._pages.First().Equals(this) && this._allowAutoComplete && this._dragDropped)
                                        {
                                            this._finishedInvoked = true;
                                            //For plugin method, it need to set to IsComplete before InvokeFinish
                                            _isComplete = true;
                                            if (this._wizContainer != null && xmlTag.Attribute("Click") == null)
                                            {
                                                this._wizContainer.InvokeFinish();
                                            }
                                        }
                                    }
                                    else if (ddcRef.SelectedItemData == null && ddcRef.ItemCount == 0)
                                    {
                                        // With no items and no selection, any gridfields property
                                        // is removed from the event item XML, but only when the
                                        // wizard event XML also defines gridfields.
                                        _myGridXml = _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='gridfields']");
                                        if (_myGridXml != null && _eventItemXml != null)
                                        {
                                            _eventItemXml.XPathSelectElement("Property[Name='gridfields']").Remove();
                                        }

                                        if (ddcRef.ItemCount == 0)
                                        {
                                            // The workflow is hidden by default. A Required
                                            // attribute such as "{chkUseRef}" is reduced by the
                                            // lookbehind and lookahead regex to "chkUseRef". The
                                            // pages are then searched in order, and the first
                                            // CheckBox or RadioButton with that name is unchecked
                                            // and its unchecked handler run. In that case the
                                            // wizard stays open and the combo shows the
                                            // no-reference text.
                                            bool hideWorkflow = true;
                                            if (xmlTag.Attribute("Required") != null)
                                            {
                                                string requireControl = xmlTag.Attribute("Required").Value;
                                                string pattern = @"(?<={).*(?=})";
                                                Match result2 = Regex.Match(requireControl, pattern);
                                                if (result2.Success)
                                                {
                                                    requireControl = result2.Value;
                                                    foreach (IWizardControl wizPage in _pages)
                                                    {
                                                        if (wizPage is SmartWizardPage)
                                                        {
                                                            //Look for the control in the page
                                                            FrameworkElement control2 = (wizPage as SmartWizardPage).FindName(requireControl) as FrameworkElement;
                                                            if (control2 is CheckBox)
                                                            {
                                                                hideWorkflow = false;
                                                                (control2 as CheckBox).IsChecked = false;
                                                                this.GenericControlUnchecked(control2 as CheckBox, null);
                                                                ddcRef.SetDefaultText(Resource.NoReference_ItemReferenceList.ToString());
                                                                break;
                                                            }
                                                            else if (control2 is RadioButton)
                                                            {
                                                                hideWorkflow = false;
                                                                (control2 as RadioButton).IsChecked = false;
                                                                this.GenericControlUnchecked(control2 as RadioButton, null);
                                                                ddcRef.SetDefaultText(Resource.NoReference_ItemReferenceList.ToString());
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // In for-each mode an empty list never cancels the
                                            // wizard; it only shows the no-reference default text.
                                            if (_isForEach)
                                            {
                                                hideWorkflow = false;
                                                ddcRef.SetDefaultText(Resource.NoReference_ItemReferenceList.ToString());
                                            }

                                            // Cancelling and reporting happen only for the first
                                            // page, so an empty list on a later page leaves the
                                            // wizard open. There, a collapsed popup is revealed
                                            // and its loading overlay hidden.
                                            if (hideWorkflow && this._pages.First().Equals(this))
                                            {
                                                if (this._wizContainer != null)
                                                {
                                                    this._wizContainer.InvokeCancel();
                                                }
                                                MainPage.ShowMessage(Resource.NoReferencesLoaded, newmessage: false);
                                            }
                                            else
                                            {
                                                if (this._wizContainer.GetPopup() != null && this._wizContainer.GetPopup().Visibility == System.Windows.Visibility.Collapsed)
                                                {
                                                    this._wizContainer.GetPopup().Visibility = System.Windows.Visibility.Visible;
                                                    this._wizContainer.HideLoading();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            ddcRef.SetDefaultText(Resource.NoReference_ItemReferenceList.ToString());
                                        }
                                    }
                                    else
                                    {
                                        // With several items, or with a selection already made,
                                        // the popup is revealed if it was collapsed, so the user
                                        // can choose.
                                        if (this._wizContainer.GetPopup() != null && this._wizContainer.GetPopup().Visibility == System.Windows.Visibility.Collapsed)
                                        {
                                            this._wizContainer.GetPopup().Visibility = System.Windows.Visibility.Visible;
                                            this._wizContainer.HideLoading();
                                        }
                                    }

                                    // Unless finish was invoked above, auto-complete is switched
                                    // off, so later runs of this callback will not finish the
                                    // wizard automatically.
                                    if (!this._finishedInvoked)
                                    {
                                        this._allowAutoComplete = false;
                                    }
                                }
                            }
                        }
                    }

                    // Unlike getSmartObjectReturns, queued mappings run before the threshold check
                    // here, and _referenceProperties is not cleared when the threshold is reached.
                    _methodsCompleted += 1;

                    ProcessSynchronousMappingsToExecute();

                    if (_methodsCompleted >= 4)
                    {
                        StopLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other callback, an exception leaves the counter and the loading state
                // unchanged and is shown only while the window is open.
                if (windowClosed == false)
                {
                    MainPage.ShowMessage(ex.Message, newmessage: false);
                }
            }
            finally
            {
                if (xml != null)
                {
                    xml = null;
                }
            }
        }

        /// <summary>
        ///     Cleans up any resources being used.
        /// </summary>
        /// <param name="isDisposing"><c>true</c> to release managed resources.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Releases the page's references to its layout root and to the wizard XML state. The
            // isDisposing argument does not change what is released.
            if (this.LayoutRoot != null)
            {
                this.LayoutRoot = null;
            }
            _wizardEventXml = null;
            _eventItemXml = null;
            _myFieldsXml = null;
            _myGridXml = null;
            _pagesToHideOrShow = null;

            // Set last, after all references have been dropped, so that code testing _isDisposed
            // sees the page fully released.
            _isDisposed = true;
        }
        #region XAML

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.Designer.Events.SmartWizard;component/SmartWizardPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_2Top = ((SourceCode.WebDesigner.DesignerPlugin.General.Controls.ContentPanel)(this.FindName("Layer_2Top")));
            this.txtHeader = ((System.Windows.Controls.TextBlock)(this.FindName("txtHeader")));
            this.GridTop = ((System.Windows.Controls.Grid)(this.FindName("GridTop")));
            this.Controls = ((System.Windows.Controls.Canvas)(this.FindName("Controls")));
            this.disablePanel = ((System.Windows.Shapes.Rectangle)(this.FindName("disablePanel")));
            this.LoaderAnimation = ((Sourcecode.WebDesigner.Designer.Loaders.Loader24)(this.FindName("LoaderAnimation")));
        }
        #endregion
    }

}
