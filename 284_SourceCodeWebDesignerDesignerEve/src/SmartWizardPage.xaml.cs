/*
 * Builds one page of a data-driven wizard from an XML description of its controls, and restores
 * the values saved for them in the activity's stored wizard XML. InitializeUI first parses the
 * activity's event XML and reads page settings: the service client, the help URL, auto-complete,
 * for-each and the page height. It then walks each child of the Body element and creates, places
 * and wires one control per known element name. Each control gets the saved myfields value with
 * the same name, and its own XML element as Tag, which is also annotated with state attributes.
 * Enable and required links between check boxes, radio buttons and their targets are applied as
 * each control is built and again once all controls exist. Failures while building the body are
 * recorded in _errorOccured and _errorMessage rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Text;

using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {      
        /// <summary>
        /// Parses the stored event XML, sets page-level settings from uiXml and builds every body
        /// control in document order. The shared fields it fills (_wizardEventXml, _myFieldsXml,
        /// _helpUrl, _allowAutoComplete, _isForEach) are read by the per-control code below, so
        /// they are set first. Exceptions raised before the try block, such as bad event XML or a
        /// missing Name attribute on uiXml, propagate to the caller. Exceptions raised while
        /// building controls only set the error fields. In that case the controls already added
        /// stay on the page, and the activity XML is not written back.
        /// </summary>
        public void InitializeUI(XElement uiXml, Activity activity)
        {
            // activity.WizardEventXml must hold well-formed XML; XElement.Parse throws on
            // malformed text, and this line sits outside the try block.
            _wizardEventXml = XElement.Parse(activity.WizardEventXml);   
            // _myFieldsXml holds the saved values, one Property child per control name. Every
            // control case below looks up Property[Name='<control name>'] under it to restore its
            // state.
            _myFieldsXml = _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");

            // When there is no myfields property there are no saved values to restore, and
            // _dragDropped is set to true. Every control then falls back to the defaults given in
            // its own XML attributes.
            if (_myFieldsXml == null)
            {
                _dragDropped = true;
            }

            // The service address is read from the event's page details and trimmed before the
            // SOAP client is configured from it.
            var webServiceUrl = MainApplication.SelectSingleNode(_wizardEventXml, "Event/EventPageDetails/WebServiceURL").Value.ToTrimmedString();

            // The client is built only while the field is still null, so a later call keeps the
            // existing client even if that call's event XML names a different URL.
            if (_soapClient == null)
            {
                _soapClient = ConfigureSoapClient(webServiceUrl);
            }

            // uiXml must carry a Name attribute; Attribute returns null when it is missing, and
            // reading Value from null throws outside the try block.
            this.PageName = uiXml.Attribute("Name").Value.ToTrimmedString();

            // Registers this page in the shared _pages collection and stores the activity before
            // any handler that may need them is attached.
            _pages.Add(this);
            _activity = activity;
            // The page's own HelpURL wins; only when it is absent is the HelpURL of the
            // SmartWizard/WizardPages element used. That element must exist when the page has no
            // HelpURL, because Attribute is called on the XPath result without a null check.
            if (uiXml.Attribute("HelpURL") != null)
            {
                _helpUrl = uiXml.Attribute("HelpURL").Value;
            }
            else if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/WizardPages").Attribute("HelpURL") != null)
            {
                _helpUrl = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/WizardPages").Attribute("HelpURL").Value;
            }
            // AutoComplete and IsForEach are optional. When present, Boolean.TryParse assigns
            // false to the field for any text other than "true" or "false" (case-insensitive), so
            // "yes" turns the setting off. The SmartWizard element itself must exist, since
            // Attribute is called on the XPath result.
            if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard").Attribute("AutoComplete") != null)
            {
                Boolean.TryParse(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard").Attribute("AutoComplete").Value,out _allowAutoComplete);
            }
            if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard").Attribute("IsForEach") != null)
            {
                Boolean.TryParse(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard").Attribute("IsForEach").Value, out _isForEach);
            }

            // A non-empty Load attribute on the page marks the page for load-time processing.
            // uiXml gets Loaded="false" and an empty SmartObject attribute, becomes the page's
            // Tag, and GenericItemLoaded is attached to the page's Loaded event.
            var initialized = (uiXml.Attribute("Load") == null) ? "" : uiXml.Attribute("Load").Value.ToTrimmedString();
            if (!string.IsNullOrEmpty(initialized))
            {
                // XElement.Add throws InvalidOperationException when the element already has an
                // attribute of that name. uiXml must therefore not already carry Loaded or
                // SmartObject, which it would if the same element were initialised twice.
                uiXml.Add(new XAttribute("Loaded", "false"));
                uiXml.Add(new XAttribute("SmartObject", ""));                
                this.Tag = uiXml;
                this.Loaded += GenericItemLoaded;
            }

            // A non-empty Unload attribute adds Unloaded="false" and SmartObjectUnload="" to uiXml
            // and sets the same element as Tag. With both Load and Unload, the Tag is assigned
            // twice with the same element.
            var initializedUnload = (uiXml.Attribute("Unload") == null) ? "" : uiXml.Attribute("Unload").Value.ToTrimmedString();
            if (!string.IsNullOrEmpty(initializedUnload))
            {

                uiXml.Add(new XAttribute("Unloaded", "false"));
                uiXml.Add(new XAttribute("SmartObjectUnload", ""));
                this.Tag = uiXml;
                this.Unloaded += GenericItemLoaded;
            }


            // The page height comes from the Height attribute, or from MinHeight rendered as text
            // when the attribute is absent.
            var uiHeight = (uiXml.Attribute("Height") == null) ? this.MinHeight.ToTrimmedString() : uiXml.Attribute("Height").Value.ToTrimmedString();
            
            double controlHeight = this.MinHeight;
            // Double.TryParse assigns 0 to controlHeight when the text does not parse, replacing
            // the MinHeight set on the line above. For example, Height="abc" gives a page height
            // of 0, while Height="320" gives 320.
            Double.TryParse(uiHeight, out controlHeight);
            this.Height = controlHeight;
            
            // Everything from here on runs inside one try block, so the first failing body element
            // stops the loop. The message goes to _errorMessage, and the caller is expected to
            // read _errorOccured.
            try
            {
                // Both Footer and Header elements with Text attributes are required; a missing one
                // throws and is caught below. The Footer text is what goes into txtHeader, while
                // the Header text is only kept in _wizardHeading.
                var headerText = uiXml.Element("Footer").Attribute("Text").Value.ToTrimmedString();
                _wizardHeading = uiXml.Element("Header").Attribute("Text").Value.ToTrimmedString();
                txtHeader.Text = headerText;

                // Body must exist; if it does not, the foreach below dereferences null and the
                // page ends in the error state.
                XElement bodyXElement = uiXml.XPathSelectElement("Body");

                // Maps each check box or radio button that other controls depend on to the list of
                // those controls' names. Keys are distinct list instances compared by reference,
                // so two controls with identical target lists still get separate entries. The map
                // is replayed after the loop.
                Dictionary<List<string>, FrameworkElement> disableUIElements = new Dictionary<List<string>, FrameworkElement>();
                
                // Each child element of Body becomes at most one control, in document order.
                // Elements whose name matches no case below still have their size, position and
                // Name attributes read, and a missing Name still aborts the page, but no control
                // is created.
                foreach (var uiElement in bodyXElement.Elements())
                {
                    // Each of the four geometry values prefers its "alt" attribute, then the plain
                    // attribute, then a fixed default: height 24, width 2, top 15, left 15. For
                    // example, Height="30" with altHeight="40" gives 40. A value that does not
                    // parse as a double makes double.Parse throw, which ends the build in the
                    // error state.
                    double height;
                    if (uiElement.Attribute("altHeight") == null)
                    {
                        if (uiElement.Attribute("Height") == null)
                        {
                            height = 24;
                        }
                        else
                        {
                            height = double.Parse(uiElement.Attribute("Height").Value.ToTrimmedString());
                        }
                    }
                    else
                    {
                        height = double.Parse(uiElement.Attribute("altHeight").Value.ToTrimmedString());
                    }

                    double width;
                    if (uiElement.Attribute("altWidth") == null)
                    {
                        if (uiElement.Attribute("Width") == null)
                        {
                            width = 2;
                        }
                        else
                        {
                            width = double.Parse(uiElement.Attribute("Width").Value.ToTrimmedString());
                        }
                    }
                    else
                    {
                        width = double.Parse(uiElement.Attribute("altWidth").Value.ToTrimmedString());
                    }

                    double top;
                    if (uiElement.Attribute("altTop") == null)
                    {
                        if (uiElement.Attribute("Top") == null)
                        {
                            top = 15;
                        }
                        else
                        {
                            top = double.Parse(uiElement.Attribute("Top").Value.ToTrimmedString());
                        }
                    }
                    else
                    {
                        top = double.Parse(uiElement.Attribute("altTop").Value.ToTrimmedString());
                    }

                    double left;
                    if (uiElement.Attribute("altLeft") == null)
                    {
                        if (uiElement.Attribute("Left") == null)
                        {
                            left = 15;
                        }
                        else
                        {
                            left = double.Parse(uiElement.Attribute("Left").Value.ToTrimmedString());
                        }
                    }
                    else
                    {
                        left = double.Parse(uiElement.Attribute("altLeft").Value.ToTrimmedString());
                    }

                    // Every body element needs a non-empty Name, even those that produce no
                    // visible control. An absent or blank Name throws with the element's tag name
                    // in the message.
                    var controlName = uiElement.Attribute("Name") == null ? string.Empty : uiElement.Attribute("Name").Value.ToTrimmedString();
                    if (string.IsNullOrEmpty(controlName))
                    {
                        throw new Exception(string.Format(Resource.ControlNameNotFoundError, uiElement.Name));
                    }

                    // spaces not allowed in control names, they need to be replaced.
                    controlName = controlName.Replace(' ', '_');

                    // Each optional attribute is read as trimmed text, with an empty string when
                    // absent. Click, Load and LostFocus are only tested for being non-empty to
                    // decide whether a generic handler is attached; their values are not read
                    // here.
                    var controlText = uiElement.Attribute("Text") == null ? string.Empty : uiElement.Attribute("Text").Value.ToTrimmedString();

                    var controlClick = uiElement.Attribute("Click") == null ? string.Empty : uiElement.Attribute("Click").Value.ToTrimmedString();

                    var controlDoubleClick = uiElement.Attribute("DoubleClick") == null ? string.Empty : uiElement.Attribute("DoubleClick").Value.ToTrimmedString();

                    var controlLoad = uiElement.Attribute("Load") == null ? string.Empty : uiElement.Attribute("Load").Value.ToTrimmedString();

                    var controlLostFocus = uiElement.Attribute("LostFocus") == null ? string.Empty : uiElement.Attribute("LostFocus").Value.ToTrimmedString();

                    var controlIsRequired = uiElement.Attribute("Required") == null ? string.Empty : uiElement.Attribute("Required").Value.ToTrimmedString();

                    var controlIconSrc = uiElement.Attribute("Icon") == null ? string.Empty : uiElement.Attribute("Icon").Value.ToTrimmedString();

                    // Checked is parsed with bool.Parse, so any text other than "true" or "false"
                    // throws and ends the build, whereas an absent attribute means unchecked.
                    var controlIsChecked = uiElement.Attribute("Checked") != null && bool.Parse(uiElement.Attribute("Checked").Value.ToTrimmedString());

                    var controlIsEnabled = uiElement.Attribute("IsEnabled") == null ? string.Empty : uiElement.Attribute("IsEnabled").Value.ToTrimmedString();

                    // AutoHideIfNoItems is not trimmed, so a value with surrounding spaces fails
                    // the later TryParse and leaves hiding off.
                    var controlHideIfNoItems = uiElement.Attribute("AutoHideIfNoItems") == null ? string.Empty : uiElement.Attribute("AutoHideIfNoItems").Value;

                    // If hide if no items is empty we will default it to false
                    var hideIfNoItems = false;
                    var enabledBool = true;
                    // The pattern captures everything between the first "{" and the last "}" on a
                    // line, which lets attributes reference another control as "{name}". For
                    // example, "{chkUse}" yields "chkUse" and "{!radA}" yields "!radA". Text
                    // without braces does not match and is used unchanged where the code falls
                    // back to it.
                    var temp = "(?<={).*(?=})";
                    // These locals are shared scratch values reused by several cases; each case
                    // that uses them assigns them before reading.
                    var disableMatch = (System.Text.RegularExpressions.Match)null;
                    var dbValue = false;
                    XElement controlValues = null;
                    var dropdownKey = string.Empty;
                    var dropdownValue = string.Empty;
                    var dropdownDefault = false;
                    List<string> dropdownTempList = null;
                    // The element's tag name, not an attribute, chooses the control type. Several
                    // tag names share one case and so produce the same kind of control.
                    var elementName = uiElement.Name.ToTrimmedString();

                    // Every case adds the control it creates to the Controls panel. Most cases
                    // also set the control's Tag to the body element, so handlers can read the
                    // element's attributes and the state attributes added here.
                    switch (elementName)
                    {
                        // A K2Data element becomes a collapsed TextBlock that carries data only.
                        // No size or position is applied, and its text is the saved myfields value
                        // when one exists, otherwise the element's Text attribute.
                        case "K2Data":
                            var dataText = new TextBlock();
                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    // When the saved Value has child elements, the first child is
                                    // serialised as XML text, for example "<Item>1</Item>";
                                    // otherwise the Value's plain text is used.
                                    if (newKeyXml.Element("Value").HasElements && newKeyXml.Element("Value").FirstNode != null)
                                    {
                                        controlText = (newKeyXml.Element("Value").FirstNode).ToString();
                                    }
                                    else
                                    {
                                        controlText = newKeyXml.Element("Value").Value;
                                    }
                                }
                            }
                            dataText.Visibility = System.Windows.Visibility.Collapsed;
                            dataText.Name = controlName;
                            dataText.Text = controlText;
                            dataText.Tag = uiElement;
                            Controls.Children.Add(dataText);
                            break;
                        // A Button is sized and placed from the geometry above. Its left margin
                        // adds MARGIN to the element's left value, as most controls here do.
                        case "Button":

                            var button = new Button();
                            button.Height = height;
                            button.Width = width;
                            button.Name = controlName;
                            button.Margin = new Thickness(left + MARGIN, top, 0, 0);


                            // IsEnabled is honoured only when it parses as a boolean; an absent,
                            // empty or unparseable value leaves the button enabled. For example,
                            // "False" disables it, while "no" or "" keeps it enabled.
                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                button.IsEnabled = enabledBool;
                            }
                            else
                            {
                                button.IsEnabled = true;
                            }
                            Controls.Children.Add(button);

                            // With an Icon, the content becomes a horizontal panel holding a 16 by
                            // 16 image, followed by the text with a 10-pixel gap when text is
                            // present. Without an Icon, the text alone is the content.
                            if (!string.IsNullOrEmpty(controlIconSrc))
                            {
                                var buttonStackPanel = new StackPanel();
                                buttonStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

                                // Icon names that do not start with "http" are treated as files
                                // under the application's images folder. For example, "save.png"
                                // becomes RootURL + "/images/save.png".
                                if (!controlIconSrc.StartsWith("http") && !controlIconSrc.StartsWith("https"))
                                {
                                    controlIconSrc = MainApplication.MainApplicationControl.RootURL + "/images/" + controlIconSrc;
                                }

                                var buttonImage = new Image();

                                var buttonImgSrcConverter = new ImageSourceConverter();
                                buttonImage.Source = buttonImgSrcConverter.ConvertFromString(controlIconSrc) as ImageSource;
                                buttonImage.Height = 16;
                                buttonImage.Width = 16;

                                buttonStackPanel.Children.Add(buttonImage);

                                if (!string.IsNullOrEmpty(controlText))
                                {
                                    var buttonTextBlock = new TextBlock();
                                    buttonTextBlock.Text = controlText;
                                    buttonTextBlock.Margin = new Thickness(10, 0, 0, 0);
                                    buttonStackPanel.Children.Add(buttonTextBlock);
                                }

                                button.Content = buttonStackPanel;
                            }
                            else
                            {
                                button.Content = controlText;
                            }

                            // GenericItemClicked is attached only when a Click attribute is given.
                            // The element set as Tag below travels with the button, so the handler
                            // can reach the element's attributes.
                            if (!string.IsNullOrEmpty(controlClick))
                            {
                                button.Click += GenericItemClicked;
                            }
                            // A Load attribute adds an empty SmartObject attribute to the element
                            // and runs GenericItemLoaded when the button loads. The element must
                            // not already carry SmartObject, or Add throws.
                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                button.Loaded += GenericItemLoaded;
                            }

                            button.Tag = uiElement;
                            break;

                        // A ToggleButton always gets the load and click handlers, whatever
                        // attributes the element has. Its state is recorded as XML attributes
                        // rather than read back from the control.
                        case "ToggleButton":
                            var toggleButton = new ToggleButton();
                            toggleButton.Height = height;
                            toggleButton.Width = width;
                            toggleButton.Name = controlName;
                            toggleButton.Margin = new Thickness(left + MARGIN, top, 0, 0);

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                toggleButton.IsEnabled = enabledBool;
                            }
                            else
                            {
                                toggleButton.IsEnabled = true;
                            }
                            Controls.Children.Add(toggleButton);

                            // "Initial" marks a toggle with no saved value; it stays so unless a
                            // myfields Property with this control's name supplies one.
                            var myFieldValue = "Initial"; // for when the fields are loaded.
                            toggleButton.Loaded += ToggleButtonLoadedEvent;

                            toggleButton.Click += ToggleButtonClickedEvent;

                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    // The saved value text replaces "Initial" as the toggle's
                                    // starting state.
                                    myFieldValue = newKeyXml.Element("Value").Value;
                                }
                            }

                            // add the custom attributes to the xml for saving purposes.  When wizard is saved, these are traversed to determine state
                            uiElement.Add(new XAttribute("State", myFieldValue));
                            uiElement.Add(new XAttribute("SavedState", myFieldValue));
                            uiElement.Add(new XAttribute("Loaded", "True"));
                            // State and SavedState start equal, and saving reads them back from
                            // the element. ShowExpression is true only while the value is still
                            // "Initial", so a toggle with any saved value starts with it off.
                            toggleButton.ShowExpression = myFieldValue.Equals("Initial");

                            toggleButton.Tag = uiElement;
                            break;
                        // Labels and TextBlocks prefer the saved myfields text over the Text
                        // attribute. They are drawn 5 pixels lower than their top value and trim
                        // overflowing text with an ellipsis.
                        case "Label":
                        case "TextBlock":
                            var textBlock = new TextBlock();

                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    controlText = newKeyXml.Element("Value").Value;
                                }
                            }
                            textBlock.MinHeight = height;
                            textBlock.Height = height;
                            textBlock.Width = width;
                            textBlock.Name = controlName;
                            textBlock.Margin = new Thickness(left + MARGIN, top + 5, 0, 0);

                            textBlock.Text = controlText;
                            textBlock.Tag = uiElement;
                            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                            Controls.Children.Add(textBlock);
                            break;

                        // Three tag names produce a WatermarkExpressionBuilder. The case sets its
                        // type, multiline mode, saved value, drop rules and required state, and
                        // records LoadValueSet and TextBoxValueSet attributes on the element.
                        case "TextBox":
                        case "K2ReturnMapping":
                        case "K2TextBox":
                            var tb = new WatermarkExpressionBuilder();
                            tb.Tag = uiElement;
                            tb.Height = height;
                            tb.Width = width;
                            tb.Name = controlName;
                            tb.Margin = new Thickness(left + MARGIN, top, 0, 0);

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                tb.IsEnabled = enabledBool;
                            }
                            else
                            {
                                tb.IsEnabled = true;
                            }
                                              
                            // Drops are allowed by default; the references scan further down turns
                            // them off for a box whose name matches a wizard reference.
                            tb.AllowDrop = true;

                            tb.Watermark = (uiElement.Attribute("WatermarkText") == null) ? string.Empty : uiElement.Attribute("WatermarkText").Value.ToTrimmedString();
                            // AllowUserInput defaults to true when absent. When present, TryParse
                            // assigns false for any unparseable text, so "maybe" disables typing
                            // just as "false" does.
                            var userInput = (uiElement.Attribute("AllowUserInput") == null) ? string.Empty : uiElement.Attribute("AllowUserInput").Value.ToTrimmedString();
                            var allowUserStringInput = true;
                            if (!string.IsNullOrEmpty(userInput))
                            {
                                Boolean.TryParse(userInput, out allowUserStringInput);
                            }
                            if (!allowUserStringInput)
                            {
                                tb.DisableUserType();
                            }

                            // Multiline="true" switches the box to multiline expressions; absent
                            // or unparseable text leaves it single-line.
                            var multiline = (uiElement.Attribute("Multiline") == null) ? string.Empty : uiElement.Attribute("Multiline").Value.ToTrimmedString();
                            var disableMultiline = false;

                            if (!string.IsNullOrEmpty(multiline))
                            {
                                Boolean.TryParse(multiline, out disableMultiline);
                            }

                            string dataType = (uiElement.Attribute("DataType") == null) ? string.Empty : uiElement.Attribute("DataType").Value.ToTrimmedString();

                            // Without a DataType, or in multiline mode, the expression type is
                            // fixed to "system.string" and extended string drag-drop is enabled.
                            // Otherwise the DataType is mapped through GetDotNetType; a mapped
                            // result of "text" also enables extended drag-drop, and the mapped
                            // type becomes the parent type.
                            if (String.IsNullOrEmpty(dataType) || disableMultiline)
                            {
                                tb.ExpressionType = "system.string";
                                tb.EnableExtendedStringDragDrop();
                            }
                            else
                            {
                                dataType = this.GetDotNetType(dataType);
                                if (dataType.Equals("text",StringComparison.OrdinalIgnoreCase))
                                {
                                    tb.EnableExtendedStringDragDrop();
                                }
                                tb.ExpressionType = dataType;
                                tb.SetParentType(dataType, false);
                            }

                            // Multiline boxes are at least 72 units tall: a height of 24 becomes
                            // 72, while 100 stays 100.
                            if (disableMultiline)
                            {
                                tb.EnableMultilineExpressions(true);
                                if (height < 72)
                                {
                                    tb.Height = 72;
                                }
                            }


                            // The starting content comes from the saved Property when one exists,
                            // taking its Expression child as XML text if present, otherwise the
                            // Value text. With no saved Property, or no myfields at all, the
                            // element's Text attribute is used.
                            if (_myFieldsXml != null)
                            {                                
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {                    
                                    controlText = (newKeyXml.Element("Value").Element("Expression") == null) ? newKeyXml.Element("Value").Value : newKeyXml.Element("Value").Element("Expression").ToTrimmedString();
                                }
                                else
                                {
                                    controlText = (uiElement.Attribute("Text") == null) ? "" : uiElement.Attribute("Text").Value.ToTrimmedString();
                                }
                            }
                            else
                            {
                                controlText = (uiElement.Attribute("Text") == null) ? "" : uiElement.Attribute("Text").Value.ToTrimmedString();
                            }
                          
                            tb.KeyUp += GenericTextBox_Input;                          

                            // Only a non-empty value is loaded. It is first tried as XML, so a
                            // saved Expression element restores a structured expression; text that
                            // fails to parse is set as a plain string. checkTextboxMaxLength runs
                            // only on the XML path.
                            if (!string.IsNullOrEmpty(controlText))
                            {
                                _loadValueSet = true;
                                uiElement.Add(new XAttribute("LoadValueSet", "True"));
                                try
                                {
                                    tb.SetValue(XElement.Parse(controlText));
                                    checkTextboxMaxLength(tb);
                                }
                                catch (Exception)
                                {
                                    tb.SetValue(controlText);
                                }
                            }

                            tb.VerticalAlignment = VerticalAlignment.Top;
                            Controls.Children.Add(tb);
                            // LostFocus and Load attributes attach the generic handlers only when
                            // non-empty, as for the other controls.
                            if (!string.IsNullOrEmpty(controlLostFocus))
                            {
                                tb.LostFocus += GenericItemLostFocus;
                            }
                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                tb.Loaded += GenericItemLoaded;
                            }

                            // assign the action of the on-load click
                            checkIfControlIsRequired(uiElement, true);

                            // A text box whose name equals a wizard reference's SystemName, braces
                            // stripped, refuses drops. For example, SystemName "{txtTitle}" blocks
                            // drops on txtTitle. Each reference element must have a SystemName
                            // attribute, and the scan stops at the first match.
                            XElement wizardReferencesXElement = _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='WizardXML']/Value/SmartWizard/References");
                            if (wizardReferencesXElement != null)
                            {
                                foreach (var objXml in wizardReferencesXElement.Elements())
                                {
                                    var systemName = objXml.Attribute("SystemName").Value;
                                    disableMatch = Regex.Match(systemName, temp);
                                    if (disableMatch.Success)
                                    {
                                        systemName = disableMatch.Value;
                                    }

                                    if (systemName.Equals(controlName))
                                    {
                                        tb.AllowDrop = false;
                                        break;
                                    }
                                }
                            }

                            // A Required value written as "{name}" ties this box to another
                            // control. GetControlValue's result is parsed as a boolean, and
                            // anything other than "true" disables the box. Required values without
                            // braces do not match and leave it enabled here.
                            disableMatch = Regex.Match(controlIsRequired, temp);
                            if (disableMatch.Success)
                            {
                                controlIsRequired = disableMatch.Value;
                                Boolean.TryParse(GetControlValue(controlIsRequired, ""), out dbValue);
                                if (!dbValue)
                                {
                                    tb.IsEnabled = false;
                                }
                            }

                            // TextBoxValueSet starts as "False" on every text box element; it is
                            // added last, so the Tag set here is the fully annotated element.
                            uiElement.Add(new XAttribute("TextBoxValueSet", "False"));
                            tb.Tag = uiElement;
                            break;

                        // A RadioButton joins the group named by RadioButtonGroup when one is
                        // given. Its checked state comes from the saved value, else from the
                        // Checked attribute, and it can enable or disable the controls that
                        // reference it.
                        case "RadioButton":
                            var radButton = new RadioButton();
                            radButton.Height = height;
                            radButton.Width = width;
                            radButton.Name = controlName;
                            radButton.Margin = new Thickness(left + MARGIN - 1, top, 0, 0);
                            radButton.Content = controlText;
                            radButton.Style = (Style)Application.Current.Resources["BlackPointRadioButton"];
                            radButton.VerticalAlignment = VerticalAlignment.Top;
                            // The same IsEnabled rule is applied twice in this case with the same
                            // input, so the result matches a single application: enabled unless
                            // the value parses as false.
                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                radButton.IsEnabled = enabledBool;
                            }
                            else
                            {
                                radButton.IsEnabled = true;
                            }
                            var assignedGroup = (uiElement.Attribute("RadioButtonGroup") == null) ? string.Empty : uiElement.Attribute("RadioButtonGroup").Value;
                            if (!string.IsNullOrEmpty(assignedGroup))
                            {
                                radButton.GroupName = assignedGroup;       
                            }

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                radButton.IsEnabled = enabledBool;
                            }
                            else
                            {
                                radButton.IsEnabled = true;
                            }
                            Controls.Children.Add(radButton);

                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    // A saved value that is not "true" or "false" makes TryParse
                                    // set controlIsChecked to false, so the radio button starts
                                    // unchecked.
                                    Boolean.TryParse(newKeyXml.Element("Value").Value, out controlIsChecked);
                                    radButton.IsChecked = controlIsChecked;
                                }
                                else
                                {
                                    radButton.IsChecked = controlIsChecked;
                                }
                            }
                            else
                            {
                                radButton.IsChecked = controlIsChecked;
                            }

                            // When the element has a Checked attribute, it is rewritten with the
                            // state actually applied, keeping the XML in step with a restored
                            // saved value.
                            if (uiElement.Attribute("Checked") != null)
                            {
                                uiElement.Attribute("Checked").Value = controlIsChecked.ToString();
                            }
                            // Unchecked is subscribed here; the lines below remove it before
                            // adding it, so GenericControlUnchecked runs once for each uncheck of
                            // a radio button.
                            radButton.Unchecked += GenericControlUnchecked;

                            // disable wizard control if the list is disabled
                            var radTargets = new List<string>();
                            // Scans every body element, including this one, for Required or
                            // IsEnabled attributes that name this control, with or without braces
                            // and an optional leading "!". For example, txtA with
                            // IsEnabled="{!radB}" adds "!txtA" to radB's targets. An element that
                            // names it in both attributes is added twice.
                            foreach (var wizardUI in bodyXElement.Elements())
                            {
                                if (wizardUI.Attribute("Required") != null)
                                {
                                    var negotiatedFalse = false;
                                    var isRequired = wizardUI.Attribute("Required").Value;
                                    disableMatch = Regex.Match(isRequired, temp);
                                    if (disableMatch.Success)
                                    {
                                        isRequired = disableMatch.Value;
                                    }
                                    // A leading "!" marks an inverted link and is removed before
                                    // the name comparison, then kept as a prefix on the stored
                                    // target.
                                    if (isRequired.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        negotiatedFalse = true;
                                        isRequired = isRequired.Remove(0, 1);
                                    }

                                    if (isRequired.Equals(controlName))
                                    {
                                        if (negotiatedFalse)
                                        {
                                            radTargets.Add("!" + wizardUI.Attribute("Name").Value);
                                        }
                                        else
                                        {
                                            radTargets.Add(wizardUI.Attribute("Name").Value);
                                        }
                                    }
                                }

                                // IsEnabled links are collected exactly like Required links, into
                                // the same list.
                                if (wizardUI.Attribute("IsEnabled") != null)
                                {
                                    var negotiatedFalse = false;
                                    var isEnabled = wizardUI.Attribute("IsEnabled").Value;
                                    disableMatch = Regex.Match(isEnabled, temp);
                                    if (disableMatch.Success)
                                    {
                                        isEnabled = disableMatch.Value;
                                    }
                                    if (isEnabled.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        negotiatedFalse = true;
                                        isEnabled = isEnabled.Remove(0, 1);
                                    }

                                    if (isEnabled.Equals(controlName))
                                    {
                                        if (negotiatedFalse)
                                        {
                                            radTargets.Add("!" + wizardUI.Attribute("Name").Value);
                                        }
                                        else
                                        {
                                            radTargets.Add(wizardUI.Attribute("Name").Value);
                                        }
                                    }
                                }
                            }
                            // Targets are joined with a trailing comma, for example "txtA,!txtB,",
                            // and stored in a Target attribute for later reading. disableControl
                            // runs now with the current checked state, and the pair is recorded so
                            // it can be replayed once all controls exist.
                            if (radTargets.Count != 0)
                            {
                                StringBuilder radTempList = new StringBuilder();

                                foreach (var target in radTargets)
                                {
                                    radTempList.Append(target + ",");
                                }

                                // save the target to the uielement for later when we sneak through the attributes.
                                uiElement.Add(new XAttribute("Target", radTempList.ToString()));
                                disableControl(radButton.Name, radTargets, (Boolean)radButton.IsChecked);
                                disableUIElements.Add(radTargets, radButton);
                            }

                            // After these lines, Checked and Unchecked each have one subscription.
                            // The element gets an empty SmartObject attribute and a Loaded handler
                            // whether or not a Load attribute was given.
                            radButton.Checked += GenericControlChecked;
                            radButton.Unchecked -= GenericControlUnchecked;
                            radButton.Unchecked += GenericControlUnchecked;
                            uiElement.Add(new XAttribute("SmartObject", ""));
                            radButton.Loaded += GenericItemLoaded;
                            radButton.Tag = uiElement;
                            break;

                        // A CheckBox follows the radio-button pattern: checked state from the
                        // saved value or the Checked attribute, the same target scan and replay,
                        // and unconditional Checked, Unchecked and Loaded handlers.
                        case "CheckBox":
                            var chkButton = new CheckBox();
                            chkButton.Height = height;
                            chkButton.Width = width;
                            chkButton.Name = controlName;
                            chkButton.Margin = new Thickness(left + MARGIN - 1, top, 0, 0);
                            chkButton.Content = controlText;
                            // This starting state is overwritten below by every path, with the
                            // saved value when one exists, otherwise by the same attribute value
                            // again.
                            chkButton.IsChecked = controlIsChecked;
                            chkButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            chkButton.Style = (Style)Application.Current.Resources["BlackPointCheckBox"];

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                chkButton.IsEnabled = enabledBool;
                            }
                            else
                            {
                                chkButton.IsEnabled = true;
                            }
                            Controls.Children.Add(chkButton);

                            // As with radio buttons, a saved value that is neither "true" nor
                            // "false" unchecks the box.
                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    Boolean.TryParse(newKeyXml.Element("Value").Value, out controlIsChecked);
                                    chkButton.IsChecked = controlIsChecked;
                                }
                                else
                                {
                                    chkButton.IsChecked = controlIsChecked;
                                }
                            }
                            else
                            {
                                chkButton.IsChecked = controlIsChecked;
                            }

                            // disable wizard control if the list is disabled
                            var chkTargets = new List<string>();
                            // Same link scan as for radio buttons: body elements whose Required or
                            // IsEnabled names this check box, optionally inverted with "!", become
                            // its targets.
                            foreach (var wizardUI in bodyXElement.Elements())
                            {
                                if (wizardUI.Attribute("Required") != null)
                                {
                                    var negotiatedFalse = false;
                                    var isRequired = wizardUI.Attribute("Required").Value;
                                    disableMatch = Regex.Match(isRequired, temp);
                                    if (disableMatch.Success)
                                    {
                                        isRequired = disableMatch.Value;
                                    }
                                    if (isRequired.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        negotiatedFalse = true;
                                        isRequired = isRequired.Remove(0, 1);
                                    }

                                    if (isRequired.Equals(controlName))
                                    {
                                        if (negotiatedFalse)
                                        {
                                            chkTargets.Add("!" + wizardUI.Attribute("Name").Value);
                                        }
                                        else
                                        {
                                            chkTargets.Add(wizardUI.Attribute("Name").Value);
                                        }
                                    }
                                }

                                if (wizardUI.Attribute("IsEnabled") != null)
                                {
                                    var negotiatedFalse = false;
                                    var isEnabled = wizardUI.Attribute("IsEnabled").Value;
                                    disableMatch = Regex.Match(isEnabled, temp);
                                    if (disableMatch.Success)
                                    {
                                        isEnabled = disableMatch.Value;
                                    }
                                    if (isEnabled.StartsWith("!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        negotiatedFalse = true;
                                        isEnabled = isEnabled.Remove(0, 1);
                                    }

                                    if (isEnabled.Equals(controlName))
                                    {
                                        if (negotiatedFalse)
                                        {
                                            chkTargets.Add("!" + wizardUI.Attribute("Name").Value);
                                        }
                                        else
                                        {
                                            chkTargets.Add(wizardUI.Attribute("Name").Value);
                                        }
                                    }
                                }
                            }
                            // Targets are stored comma-joined with a trailing comma, applied
                            // immediately, and kept for the replay after the loop.
                            if (chkTargets.Count != 0)
                            {
                                StringBuilder chkTempList = new StringBuilder();

                                foreach (var target in chkTargets)
                                {
                                    chkTempList.Append(target + ",");
                                }

                                // save the target to the uielement for later when we sneak through the attributes.
                                uiElement.Add(new XAttribute("Target", chkTempList.ToString()));
                                disableControl(chkButton.Name, chkTargets, (Boolean)chkButton.IsChecked);
                                disableUIElements.Add(chkTargets, chkButton);
                            }

                            // One Checked and one Unchecked subscription each; the SmartObject
                            // attribute and Loaded handler are added unconditionally.
                            chkButton.Checked += GenericControlChecked;
                            chkButton.Unchecked += GenericControlUnchecked;
                            uiElement.Add(new XAttribute("SmartObject", ""));
                            chkButton.Loaded += GenericItemLoaded;
                            chkButton.Tag = uiElement;
                            break;

                        // A ListBox element produces a two-column ListView with "Name" and
                        // "Description" headers, placed 6 units further left than most controls.
                        case "ListBox":
                            var listBox = new ListView();
                            listBox.Height = height;
                            listBox.Width = width;
                            listBox.Name = controlName;
                            listBox.Margin = new Thickness(left + MARGIN - 6, top, 0, 0);
                            listBox.Column1Header = "Name";
                            listBox.Column2Header = "Description";

                            // The search watermark is replaced only by a non-empty
                            // SearchWatermarkText; otherwise the ListView keeps its own default.
                            if ((uiElement.Attribute("SearchWatermarkText") != null) &&
                                (!string.IsNullOrEmpty(uiElement.Attribute("SearchWatermarkText").Value)) )
                            {
                                listBox.SearchWatermarkText = uiElement.Attribute("SearchWatermarkText").Value;
                            }

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                listBox.IsEnabled = enabledBool;
                            }
                            else
                            {
                                listBox.IsEnabled = true;
                            }
                            Controls.Children.Add(listBox);

                            // A Load attribute adds SmartObject and GenericItemLoaded. The
                            // required check below disables the list when the referenced "{name}"
                            // value does not parse as true.
                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                listBox.Loaded += GenericItemLoaded;
                            }

                            // assign the action of the on-load click                            
                            disableMatch = Regex.Match(controlIsRequired, temp);
                            if (disableMatch.Success)
                            {
                                controlIsRequired = disableMatch.Value;
                                Boolean.TryParse(GetControlValue(controlIsRequired, ""), out dbValue);
                                if (!dbValue)
                                {
                                    listBox.IsEnabled = false;
                                }
                            }

                            // This condition appears twice; the second block removes the handler
                            // before adding it, so GenericRefreshClicked runs once per refresh click.
                            if (uiElement.Attribute("RefreshClick") != null && !string.IsNullOrEmpty(uiElement.Attribute("RefreshClick").Value))
                            {
                                listBox.RefreshClicked += GenericRefreshClicked;
                            }

                            if (uiElement.Attribute("RefreshClick") != null && !string.IsNullOrEmpty(uiElement.Attribute("RefreshClick").Value))
                            {
                                listBox.RefreshClicked -= GenericRefreshClicked;
                                listBox.RefreshClicked += GenericRefreshClicked;
                            }  

                            // Static items come from a Values element. A control that is linked to
                            // a mapping must not also have static values;
                            // checkIfControlIsLinkedToMapping returning true aborts the page with
                            // an error naming the control.
                            controlValues = uiElement.Element("Values");
                            if (controlValues != null)
                            {
                                dropdownTempList = new List<string>();

                                if (checkIfControlIsLinkedToMapping(controlName))
                                {
                                    throw new Exception(String.Format(Resource.ControlLinkedToMappingError, controlName));
                                }

                                foreach (var dropDownUIElement in controlValues.Elements())
                                {                                    
                                    // Each item needs a non-empty Key, and keys must be unique
                                    // within the control; a missing or repeated key throws. An
                                    // empty item text falls back to the key, so <Item Key="A"/>
                                    // shows "A".
                                    dropdownKey = dropDownUIElement.Attribute("Key") == null ? null : dropDownUIElement.Attribute("Key").Value.ToTrimmedString();
                                    dropdownValue = dropDownUIElement.Value;
                                    var dropdownDefaultString = dropDownUIElement.Attribute("Default") == null ? null : dropDownUIElement.Attribute("Default").Value.ToTrimmedString();

                                    var icon = dropDownUIElement.Attribute("Icon") == null ? "" : dropDownUIElement.Attribute("Icon").Value.ToTrimmedString();



                                    var description = dropDownUIElement.Attribute("Description") == null ? null : dropDownUIElement.Attribute("Description").Value.ToTrimmedString();

                                    Boolean.TryParse(dropdownDefaultString, out dropdownDefault);

                                    if (String.IsNullOrEmpty(dropdownKey))
                                    {
                                        throw new Exception(Resource.ListBoxItemError);
                                    }

                                    if (String.IsNullOrEmpty(dropdownValue))
                                    {
                                        dropdownValue = dropdownKey;
                                    }

                                    // cannot have duplicates
                                    if (dropdownTempList.Contains(dropdownKey))
                                    {
                                        throw new Exception(String.Format(Resource.DuplicateStaticKeysError, dropdownKey, controlName));
                                    }
                                    else
                                    {
                                        dropdownTempList.Add(dropdownKey);
                                    }

                                    // Each item keeps its key as SelectedItemData and its display
                                    // text as SelectedItemText. It shares the element Tag, and
                                    // reports selection to GenericItemClicked only when the
                                    // control has a Click attribute.
                                    var item = new ListViewItemControl(dropdownValue, description, listBox, icon);
                                    item.SelectedItemData = dropdownKey;
                                    item.SelectedItemText = dropdownValue;

                                    if (!string.IsNullOrEmpty(controlClick))
                                    {
                                        item.Selected += GenericItemClicked;
                                    }
                                    item.Tag = uiElement;
                                    if (!string.IsNullOrEmpty(description))
                                    {
                                        item.showDescriptionField();
                                    }
                                    listBox.AddItem(item);

                                    // Items marked Default="true" are selected as they are added;
                                    // Default text that does not parse counts as false.
                                    if (dropdownDefault)
                                    {
                                        item.SelectItem();
                                    }
                                }

                                // A saved value is matched against item keys, and each matching
                                // item is selected; items whose key does not match are not changed
                                // here. This runs only when the list has a Values element.
                                if (_myFieldsXml != null)
                                {
                                    var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                    if (newKeyXml != null)
                                    {
                                        // retreive the saved key from the fields.
                                        dropdownValue = newKeyXml.Element("Value").Value;                                       
                                        foreach (ListViewItemControl item in listBox.List.Children)
                                        {
                                            if (item.SelectedItemData == dropdownValue)
                                            {
                                                item.SelectItem();
                                            }
                                        }
                                    }                                    
                                }
                            }

                            
                            listBox.Tag = uiElement;
                            // AutoHideIfNoItems="true" passes the list to ShowOrHideControl when
                            // it holds zero or one item, counted after the static values are
                            // added.
                            Boolean.TryParse(controlHideIfNoItems, out hideIfNoItems);
                            if (hideIfNoItems && (listBox.List.Children.Count == 0 || listBox.List.Children.Count == 1))
                            {
                                ShowOrHideControl(this, listBox, uiElement, hideIfNoItems);
                            }
                            break;

                        // ComboBox and K2ComboBox both produce a DropDownCombo. Static values, a
                        // Default flag, a saved value and auto-hide are applied as for the list
                        // box, but selection is set by key on the combo itself.
                        case "ComboBox":
                        case "K2ComboBox":
                            var comboBox = new DropDownCombo();
                            comboBox.Height = height;
                            comboBox.Width = width;
                            comboBox.Name = controlName;
                            comboBox.Margin = new Thickness(left + MARGIN, top, 0, 0);


                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                comboBox.IsEnabled = enabledBool;
                            }
                            else
                            {
                                comboBox.IsEnabled = true;
                            }
                            Controls.Children.Add(comboBox);

                            // GenericItemClicked runs on selection only when a Click attribute is
                            // given.
                            if (!string.IsNullOrEmpty(controlClick))
                            {
                                comboBox.Selected += GenericItemClicked;
                            }
                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                comboBox.Loaded += GenericItemLoaded;
                            }

                            // assign the action of the on-load click                            
                            checkIfControlIsRequired(uiElement, true);

                            disableMatch = Regex.Match(controlIsRequired, temp);
                            if (disableMatch.Success)
                            {
                                controlIsRequired = disableMatch.Value;
                                Boolean.TryParse(GetControlValue(controlIsRequired, ""), out dbValue);
                                if (!dbValue)
                                {
                                    comboBox.IsEnabled = false;
                                }
                            }

                            // Values are checked with the same rules as the list box: no mapping
                            // link, a non-empty key, unique keys, and the text defaulting to the
                            // key.
                            controlValues = uiElement.Element("Values");
                            if (controlValues != null)
                            {
                                dropdownTempList = new List<string>();

                                if (checkIfControlIsLinkedToMapping(controlName))
                                {
                                    throw new Exception(String.Format(Resource.ControlLinkedToMappingError, controlName));
                                }

                                foreach (var dropDownUIElement in controlValues.Elements())
                                {

                                    dropdownKey = dropDownUIElement.Attribute("Key") == null ? null : dropDownUIElement.Attribute("Key").Value.ToTrimmedString();
                                    dropdownValue = dropDownUIElement.Value;
                                    // When more than one item is marked Default, each one
                                    // overwrites the selected key and text, so the last marked
                                    // item ends up selected.
                                    Boolean.TryParse(dropDownUIElement.Attribute("Default") == null ? null : dropDownUIElement.Attribute("Default").Value.ToTrimmedString(), out dropdownDefault);

                                    if (String.IsNullOrEmpty(dropdownKey))
                                    {
                                        throw new Exception(Resource.ListBoxItemError);
                                    }

                                    if (String.IsNullOrEmpty(dropdownValue))
                                    {
                                        dropdownValue = dropdownKey;
                                    }

                                    // cannot have duplicates
                                    if (dropdownTempList.Contains(dropdownKey))
                                    {
                                        throw new Exception(string.Format(Resource.DuplicateStaticKeysError, dropdownKey, controlName));
                                    }
                                    else
                                    {
                                        dropdownTempList.Add(dropdownKey);
                                    }

                                    comboBox.AddItem(dropdownValue, dropdownKey);

                                    if (dropdownDefault)
                                    {
                                        comboBox.SelectedItemData = dropdownKey;
                                        comboBox.SelectedItemText = dropdownValue;
                                    }
                                }
                            }

                            // _myFieldsXml is looked up again from the event XML before the saved
                            // selection is applied, reassigning the shared field.
                            _myFieldsXml = (_wizardEventXml == null) ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");
                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    // The saved key becomes SelectedItemData, and Select() is then
                                    // called to apply it; this runs after static items and
                                    // defaults, so a saved key replaces a default.
                                    dropdownValue = newKeyXml.Element("Value").Value;
                                    // retreive the saved key from the fields.
                                    comboBox.SelectedItemData = dropdownValue;
                                    comboBox.Select();
                                }                                                                                                      
                            }
                            comboBox.Tag = uiElement;

                            // Auto-hide uses the combo's ItemCount: with AutoHideIfNoItems="true",
                            // zero or one item passes the combo to ShowOrHideControl.
                            Boolean.TryParse(controlHideIfNoItems, out hideIfNoItems);
                            if (hideIfNoItems && (comboBox.ItemCount == 0 || comboBox.ItemCount == 1))
                            {
                                ShowOrHideControl(this, comboBox, uiElement, hideIfNoItems);
                            }

                            break;

                        // A K2ReferenceList produces a DropDownCombo with no static values. It is
                        // tagged Loaded="false" and filled by ReferenceLoaded when the control
                        // loads.
                        case "K2ReferenceList":

                            var dropdownCombo = new DropDownCombo();
                            dropdownCombo.Height = height;
                            dropdownCombo.Width = width;
                            dropdownCombo.Name = controlName;
                            dropdownCombo.Margin = new Thickness(left + MARGIN, top, 0, 0);


                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                dropdownCombo.IsEnabled = enabledBool;
                            }
                            else
                            {
                                dropdownCombo.IsEnabled = true;
                            }
                            Controls.Children.Add(dropdownCombo);

                            // Having a Click handler on a reference list sets _allowAutoComplete
                            // to false for the whole page, overriding an AutoComplete="true" read
                            // earlier.
                            if (!string.IsNullOrEmpty(controlClick))
                            {
                                dropdownCombo.Selected += GenericItemClicked;

                                // disallow this item from autocompleting the wizard
                                _allowAutoComplete = false;
                            }                            

                            uiElement.Add(new XAttribute("Loaded", "false"));
                            dropdownCombo.Loaded += ReferenceLoaded;                           

                            // assign the action of the on-load click                            
                            checkIfControlIsRequired(uiElement, true);

                            disableMatch = Regex.Match(controlIsRequired, temp);
                            if (disableMatch.Success)
                            {
                                controlIsRequired = disableMatch.Value;
                                Boolean.TryParse(GetControlValue(controlIsRequired, ""), out dbValue);
                                if (!dbValue)
                                {
                                    dropdownCombo.IsEnabled = false;
                                }
                            }
                            dropdownCombo.Tag = uiElement;

                            break;

                        // An Image element shows a picture from its Source attribute and gets no
                        // Tag or handlers.
                        case "Image":
                            var img = new Image();
                            img.Height = height;
                            img.Width = width;
                            img.Name = controlName;
                           
                            img.Margin = new Thickness(left + MARGIN, top, 0, 0);

                            // Relative sources are resolved under the application's images folder.
                            // An absent Source becomes the folder path itself.
                            var source = (uiElement.Attribute("Source") == null) ? "" : uiElement.Attribute("Source").Value.ToTrimmedString();
                            if (!source.StartsWith("http") && !source.StartsWith("https"))
                            {
                                source = MainApplication.MainApplicationControl.RootURL + "/images/" + source;
                            }

                            // ConvertFromString's result is cast with "as", so a value that
                            // converts to a non-image type leaves Source null.
                            var imgSrcConverter = new ImageSourceConverter();
                            img.Source = imgSrcConverter.ConvertFromString(source) as ImageSource;
                            Controls.Children.Add(img);
                            break;

                        // A K2FilterGrid creates a FilterControl that stretches horizontally
                        // instead of using the element's width. Its height and position come from
                        // the element, shifted 2 units left.
                        case "K2FilterGrid":
                            var filterGrid = new FilterControl();
                            filterGrid.Name = controlName;                            

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                filterGrid.IsEnabled = enabledBool;
                            }
                            else
                            {
                                filterGrid.IsEnabled = true;
                            }

                            // Height comes from the element; the width attribute is ignored for
                            // this control.
                            filterGrid.Height = height;
                            filterGrid.Margin = new Thickness(left + MARGIN - 2, top, 0, 0);
                            filterGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                filterGrid.Loaded += GenericItemLoaded;
                            }

                            Controls.Children.Add(filterGrid);
                            filterGrid.Tag = uiElement;
                            break;
                        // Both mapping-grid tag names produce an ObjectListBox with a fixed width
                        // of 551, no header, and a filter header chosen by tag name.
                        case "K2InputMappingGrid":
                        case "K2ReturnMappingGrid":
                            var objectListBox = new ObjectListBox();

                            // The outer box is taller than the element's height by
                            // _mappingGridAddHeight, while its scroller is shorter by
                            // _mappingGridRemoveHeight. For a height of h, the gap between box and
                            // scroller is the sum of the two offsets.
                            objectListBox.Height = height + _mappingGridAddHeight;
                            objectListBox.Width = 551;
                            objectListBox.Name = controlName;
                            objectListBox.Margin = new Thickness(left + MARGIN - 2, top, 0, 0);
                            objectListBox.HorizontalAlignment = HorizontalAlignment.Stretch;
                            objectListBox.Scroller.Height = height - _mappingGridRemoveHeight;
                            
                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                objectListBox.IsEnabled = enabledBool;
                            }
                            else
                            {
                                objectListBox.IsEnabled = true;
                            }

                            objectListBox.ShowHeader = false;
                            // The tag name is tested again here because this case serves two tag
                            // names with different filter headers.
                            if(uiElement.Name.ToTrimmedString().Equals("K2InputMappingGrid"))
                            {
                                objectListBox.FilterHeader = Resource.FilterHeaderInputs;
                            }
                            else if (uiElement.Name.ToTrimmedString().Equals("K2ReturnMappingGrid"))
                            {
                                objectListBox.FilterHeader = Resource.FilterHeaderReturns;
                            }
                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                objectListBox.Loaded += GenericItemLoaded;
                            }                                                   

                            Controls.Children.Add(objectListBox);
                            objectListBox.Tag = uiElement;
                            break;

                        // TreeView, BreadCrumb and FolderBreadCrumb all produce a
                        // BreadCrumbControl with a fixed width of 547. An optional InfoBar, link
                        // and selection handlers, and a saved selected item are applied.
                        case "TreeView":
                        case "BreadCrumb":
                        case "FolderBreadCrumb":
                            var breadCrumb = new BreadCrumbControl();

                            breadCrumb.Height = height;
                            breadCrumb.Width = 547;
                            breadCrumb.Name = controlName;
                            breadCrumb.Margin = new Thickness(left + MARGIN - 6, top, 0, 0);
                            breadCrumb.HorizontalAlignment = HorizontalAlignment.Stretch;

                            //grab the Infobar XElement
                            if (uiElement.Element("InfoBar") != null)
                            {
                                // An InfoBar must contain an InfoText element and both
                                // InfoBarHeight and InfoBarWidth attributes; a missing one, or a
                                // size that is not a number, throws and ends the build.
                                XElement infoBar = uiElement.Element("InfoBar");

                                string infoTextValue = infoBar.Element("InfoText").Value;
                                // The two characters backslash and n in the XML text are turned
                                // into real line breaks, so "First\nSecond" shows as two lines.
                                infoTextValue = infoTextValue.Replace("\\n", Environment.NewLine);
                                double infoTextBarHeight = double.Parse(infoBar.Attribute("InfoBarHeight").Value);
                                double infoTextBarWidth = double.Parse(infoBar.Attribute("InfoBarWidth").Value);

                                breadCrumb.InfoPanelEnabled = true;
                                breadCrumb.InfoText = infoTextValue;

                                breadCrumb.InfoControlHeight = infoTextBarHeight;
                                breadCrumb.InfoControlWidth = infoTextBarWidth;

                            }

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                breadCrumb.IsEnabled = enabledBool;
                            }
                            else
                            {
                                breadCrumb.IsEnabled = true;
                            }

                            // Only FolderBreadCrumb (case-insensitive) reads CategoryType,
                            // switches to plain mode and can attach a double-click handler. Both
                            // branches attach the same drill-down handler for link clicks.
                            if (string.Equals(uiElement.Name.ToTrimmedString(), "FolderBreadCrumb", StringComparison.OrdinalIgnoreCase))
                            {
                                var folderType = (uiElement.Attribute("CategoryType") != null) ? uiElement.Attribute("CategoryType").Value : string.Empty;
                                breadCrumb.CategoryType = folderType;
                                breadCrumb.IsPlainBreadCrumbControl = true;
                                breadCrumb.LinkButtonClicked += GenericItemDrillDown;
                                // The double-click handler is attached only when the element has a
                                // non-empty DoubleClick attribute.
                                if (controlDoubleClick.Length > 0)
                                {
                                    breadCrumb.DoubleClicked += this.GenericItemDoubleClicked;
                                }
                            }
                            else
                            {
                                breadCrumb.LinkButtonClicked += GenericItemDrillDown;      
                            }

                            // Every breadcrumb reports selection changes to GenericItemClicked,
                            // regardless of the Click attribute.
                            breadCrumb.SelectedItemChanged += GenericItemClicked;

                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                breadCrumb.Loaded += GenericItemLoaded;
                            }

                            // The saved value for this control name becomes the breadcrumb's
                            // SelectedItemData.
                            _myFieldsXml = (_wizardEventXml == null) ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");
                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    dropdownValue = newKeyXml.Element("Value").Value;
                                    // retreive the saved key from the fields.
                                    breadCrumb.SelectedItemData = dropdownValue;
                                }
                            }
                            breadCrumb.Tag = uiElement;
                            Controls.Children.Add(breadCrumb);
                            break;

                        // A ModalDialogControl combines an inner breadcrumb, an expression builder
                        // and a browse button. BreadCrumbType="FolderBreadCrumb"
                        // (case-insensitive) switches the inner breadcrumb to plain folder mode.
                        case "ModalDialogControl":
                            var smdFolder = (string.Equals(StringFunc.GetWizardAttributeString(uiElement, "BreadCrumbType"), "FolderBreadCrumb", StringComparison.OrdinalIgnoreCase));
                            var dropDown = new ModalDialogControl();

                            dropDown.Width = width;
                            dropDown.Name = controlName;
                            dropDown.Margin = new Thickness(left + MARGIN, top, 0, 0);
                            dropDown.HorizontalAlignment = HorizontalAlignment.Stretch;
                            // The inner breadcrumb is named after the control with "_BreadCrumb"
                            // appended, so its name stays distinct from the dialog's.
                            dropDown.breadCrumbControl.Name = controlName + "_BreadCrumb";

                            //grab the Infobar XElement
                            if (uiElement.Element("InfoBar") != null)
                            {
                                // Unlike the BreadCrumb case, InfoText, InfoBarHeight and
                                // InfoBarWidth are read through StringFunc helpers from the
                                // InfoBar element; the same backslash-n replacement applies.
                                XElement infoBar = uiElement.Element("InfoBar");

                                string infoTextValue = StringFunc.GetWizardAttributeString(infoBar,"InfoText");
                                infoTextValue = infoTextValue.Replace("\\n", Environment.NewLine);
                                double infoTextBarHeight = StringFunc.GetWizardAttributeDouble(infoBar, "InfoBarHeight");
                                double infoTextBarWidth = StringFunc.GetWizardAttributeDouble(infoBar, "InfoBarWidth");

                                dropDown.breadCrumbControl.InfoPanelEnabled = true;
                                dropDown.breadCrumbControl.InfoText = infoTextValue;

                                dropDown.breadCrumbControl.InfoControlHeight = infoTextBarHeight;
                                dropDown.breadCrumbControl.InfoControlWidth = infoTextBarWidth;
                            }

                            // IsEnabled is applied to both the dialog and its inner breadcrumb,
                            // with absent or unparseable text meaning enabled.
                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                dropDown.IsEnabled = enabledBool;
                                dropDown.breadCrumbControl.IsEnabled = enabledBool;
                            }
                            else
                            {
                                dropDown.IsEnabled = true;
                                dropDown.breadCrumbControl.IsEnabled = true;
                            }

                            if (smdFolder)
                            {
                                dropDown.breadCrumbControl.IsPlainBreadCrumbControl = true;
                                // In folder mode GenericItemDrillDown is subscribed here; the lines
                                // below remove it before adding it, so it fires once per link click.
                                dropDown.LinkButtonClicked += GenericItemDrillDown;
                                if (controlDoubleClick.Length > 0)
                                {
                                    dropDown.DoubleClicked += this.GenericItemDoubleClicked;
                                }
                            }

                            // After these lines, exactly one drill-down subscription exists in
                            // both folder and normal mode, and selection changes always reach
                            // GenericItemClicked.
                            dropDown.LinkButtonClicked -= GenericItemDrillDown;
                            dropDown.LinkButtonClicked += GenericItemDrillDown;
                            dropDown.SelectedItemChanged += GenericItemClicked;

                            if (!string.IsNullOrEmpty(controlLoad))
                            {
                                uiElement.Add(new XAttribute("SmartObject", ""));
                                dropDown.Loaded += GenericItemLoaded;
                            }

                            // Two saved properties are read: controlName + "_breadCrumb" gives the
                            // inner breadcrumb's selected item, taken from any Value element below
                            // it, and controlName gives the expression.
                            _myFieldsXml = (_wizardEventXml == null) ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");
                            if (_myFieldsXml != null)
                            {
                                var textSchemaXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");

                                if (_myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "_breadCrumb']") != null && _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "_breadCrumb']//Value").Value != null)
                                {
                                    dropdownValue = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "_breadCrumb']//Value").Value;
                                    // retreive the saved key from the fields.
                                    dropDown.breadCrumbControl.SelectedItemData = dropdownValue;
                                }

                                // The saved expression is extracted by StringFunc.GetContentXml
                                // and parsed as XML before being set. Content that is not
                                // well-formed makes XElement.Parse throw, which ends the build.
                                if (textSchemaXml != null)
                                {
                                    var xElementValue = XElement.Parse(StringFunc.GetContentXml(textSchemaXml.Element("Value")));
                                    dropDown.waterMarkExpressionBuilder.SetValue(xElementValue);                                    
                                }
                            }

                            // The browse button always reports to GenericItemBrowseClicked.
                            dropDown.BrowseClick += GenericItemBrowseClicked;

                            // assign the action of the on-load click                            
                            checkIfControlIsRequired(uiElement, true);

                            // Here the "{name}" Required reference does not disable the control;
                            // its parsed value, false when it does not parse, is stored in
                            // isRequired instead.
                            disableMatch = Regex.Match(controlIsRequired, temp);
                            if (disableMatch.Success)
                            {
                                controlIsRequired = disableMatch.Value;
                                Boolean.TryParse(GetControlValue(controlIsRequired, ""), out dbValue);
                                dropDown.isRequired = dbValue;                            
                            }

                            // The same element is set as Tag on the breadcrumb, the ellipsis
                            // button and the dialog, so a handler raised by any of the three parts
                            // reads the same attributes.
                            dropDown.breadCrumbControl.Tag = uiElement;
                            dropDown.getEllipsesButton.Tag = uiElement;
                            dropDown.Tag = uiElement;

                            Controls.Children.Add(dropDown);
                            break;

                        // A Line is a SolidLineControl placed 1 unit left of its left value
                        // without MARGIN, so it does not line up with the other controls' margins.
                        case "Line":
                            var line = new SolidLineControl();
                            line.Height = height;
                            line.Width = width;
                            line.Name = controlName;
                            line.Margin = new Thickness(left - 1, top, 0, 0);
                            
                            Controls.Children.Add(line);
                            
                            break;

                        // IncludeTime="true" makes the picker show time as well as date. The
                        // attribute is parsed with Boolean.Parse, so text other than "true" or
                        // "false" throws.
                        case "K2DatePicker":
                            var isTimePicker = uiElement.Attribute("IncludeTime") != null && Boolean.Parse(uiElement.Attribute("IncludeTime").Value.ToTrimmedString());

                            var datePicker = new DateTimePickerControl();
                            datePicker.DateOnly = !isTimePicker;

                            datePicker.Height = height;
                            datePicker.Width = width;
                            datePicker.Name = controlName;
                            datePicker.Margin = new Thickness(left + MARGIN, top, 0, 0);

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                datePicker.IsEnabled = enabledBool;
                            }
                            else
                            {
                                datePicker.IsEnabled = true;
                            }

                            checkIfControlIsRequired(uiElement, true);

                            // A saved value is parsed with DateTime.Parse using the current
                            // culture; text that does not parse as a date throws and ends the
                            // build.
                            if (_myFieldsXml != null)
                            {
                                var newKeyXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                if (newKeyXml != null)
                                {
                                    datePicker.SelectedDate = DateTime.Parse(newKeyXml.Element("Value").Value);
                                }
                            }

                            datePicker.Tag = uiElement;
                            Controls.Children.Add(datePicker);
                            break;

                        // A SmartObjectPicker restores a saved object id and display name, and
                        // reports changes to GenericItemClicked.
                        case "SmartObjectPicker":
                            var soPicker = new SmartObjectPickerControl();
                            soPicker.Height = height;
                            soPicker.Width = width;
                            soPicker.Name = controlName;
                            soPicker.Margin = new Thickness(left + MARGIN, top, 0, 0);
                            soPicker.HorizontalAlignment = HorizontalAlignment.Stretch;

                            if (Boolean.TryParse(controlIsEnabled, out enabledBool))
                            {
                                soPicker.IsEnabled = enabledBool;
                            }
                            else
                            {
                                soPicker.IsEnabled = true;
                            }

                            checkIfControlIsRequired(uiElement, true);

                            // The display name is read from a separate property named controlName
                            // + "_DisplayName".
                            if (_myFieldsXml != null)
                            {
                                var idXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "']");
                                var displayXml = _myFieldsXml.XPathSelectElement("Property[Name='" + controlName + "_DisplayName']");                                

                                if (idXml != null)
                                {
                                    soPicker.SmartObjectId = idXml.Element("Value").Value;
                                }

                                // An empty or missing display name falls back to the saved id. For
                                // example, with id "123" and no display entry, "123" is shown.
                                if (displayXml != null && !string.IsNullOrEmpty(displayXml.Element("Value").Value))
                                {
                                    soPicker.SmartObjectDisplayName = displayXml.Element("Value").Value;                                    
                                }
                                else if (idXml != null)
                                {
                                    soPicker.SmartObjectDisplayName = idXml.Element("Value").Value;
                                }

                                // When saved fields exist, GenericItemClicked is also attached to
                                // the picker's Loaded event, independent of any Click attribute.
                                soPicker.Loaded += GenericItemClicked;
                            }

                            // Selection changes reach GenericItemClicked only when a Click
                            // attribute is given.
                            if (!string.IsNullOrEmpty(controlClick))
                            {
                                soPicker.SelectedItemChanged += GenericItemClicked;
                            }

                            soPicker.Tag = uiElement;
                            Controls.Children.Add(soPicker);
                            break;
                    }
                }

                // after wizard values loaded set them all 
                // have to do this here in case a component is loaded after the control it is targeting is loaded.
                foreach (var target in disableUIElements.Keys)
                {
                    // Replays every check box and radio button with targets after all controls
                    // exist, because disableControl applied during the loop may have run before a
                    // target control was created. Any entry that is not a CheckBox is cast to
                    // RadioButton, which holds because only those two cases add entries.
                    if (disableUIElements[target] is CheckBox)
                    {
                        disableControl((disableUIElements[target] as CheckBox).Name, target, (Boolean)(disableUIElements[target] as CheckBox).IsChecked);
                    }
                    else
                    {
                        disableControl((disableUIElements[target] as RadioButton).Name, target, (Boolean)(disableUIElements[target] as RadioButton).IsChecked);
                    }
                }

                // Writes the event XML back to the activity only after every body element was
                // built. After an exception the stored XML is left as it was.
                activity.WizardEventXml = _wizardEventXml.ToString();
            }
            catch (Exception e)
            {
                // The build stops at the first failure and keeps only that exception's message.
                // Controls added before the failure remain on the page.
                _errorOccured = true;
                _errorMessage = e.Message;
            }
        }
    }
}
