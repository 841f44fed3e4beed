/*
 * Writes control values into the event item's XML and reads values back out of named controls
 * spread across all wizard pages. Three writers each make sure a named container Property
 * (myfields, gridfields or filterfields) exists under _eventItemXml, keep it in a field, and then
 * replace or add one keyed entry inside it. The reader walks _pages, looks a control up by name on
 * each SmartWizardPage and turns its state into a string according to its control type, inverting
 * booleans when the name starts with "!". Along the way it sets _controlFound and
 * _resultTypeIsServiceInstance, and it throws when _controlFound is still false after the walk.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.XPath;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Controls.Primitives;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IEventWizardControl, IDynamicWizardPage
    {
        /// <summary>
        /// Stores one keyed value under the myfields container, creating the container on first use
        /// and replacing any earlier entry with the same key.
        /// </summary>
        private void CreateControlXml(String key, String value, String controlType)
        {
            // Only Property children of the event item whose Name child is myfields match. The
            // field is reassigned on every call, so it always points at the container in the
            // current _eventItemXml.
            _myFieldsXml = _eventItemXml.XPathSelectElement("Property[Name='myfields']");

            // When absent, the container is built with children in the order Name, Assembly,
            // Object, Type, Method, Parts, Value. The local variable names differ from the element
            // names; the element names are what gets written.
            if (_myFieldsXml == null)
            {
                _myFieldsXml = new XElement("Property");
                XElement Name = new XElement("Name");
                Name.Value = "myfields";

                XElement Description = new XElement("Assembly");
                Description.Value = "SourceCode.WebDesigner.DynamicProperty, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";

                XElement Type = new XElement("Object");
                Type.Value = "SourceCode.WebDesigner.DynamicProperty.Methods";

                XElement Parts = new XElement("Type");
                Parts.Value = "Custom";

                XElement Value = new XElement("Method");
                Value.Value = "CreateDynamicMyFields";

                XElement PartsElement = new XElement("Parts");

                XElement ValueElement = new XElement("Value");

                _myFieldsXml.Add(Name);
                _myFieldsXml.Add(Description);
                _myFieldsXml.Add(Type);
                _myFieldsXml.Add(Parts);
                _myFieldsXml.Add(Value);
                _myFieldsXml.Add(PartsElement);
                _myFieldsXml.Add(ValueElement);
                // Attaching the container to the event item lets the XPath lookup on the next call
                // find it, so only one myfields container is ever created by this method.
                _eventItemXml.Add(_myFieldsXml);
            }

            // Each entry carries its key in Name and an empty Description, Type and Parts; only
            // Value is filled.
            XElement property = new XElement("Property");
            XElement key1 = new XElement("Name");
            key1.Value = key;

            XElement Description2 = new XElement("Description");

            XElement Type2 = new XElement("Type");

            XElement Parts2 = new XElement("Parts");

            XElement Value2 = new XElement("Value");
            // Text that parses as XML is stored as a child element, so "<a>1</a>" becomes an
            // element inside Value. Anything else, such as "abc" or "5 < 6", is stored as escaped
            // text. A null value makes Parse throw and then adds nothing, which leaves Value
            // empty.
            try
            {
                Value2.Add(XElement.Parse(value));
            }
            catch (Exception ex)
            {
                Value2.Add(value);
            }

            property.Add(key1);
            property.Add(Description2);
            property.Add(Type2);
            property.Add(Parts2);
            property.Add(Value2);

            // Only the first entry whose Name equals the key is removed, and the new entry is then
            // appended. Updating A in the entry order A, B therefore yields B, A.
            XElement Property = _myFieldsXml.Elements("Property").FirstOrDefault(p => p.Elements("Name").Any(n => n.Value == key));
            if (Property != null)
            {
                Property.Remove();
            }
            // Entries sit as direct children of the container, as siblings of its Name through
            // Value children, and not inside its Value element.
            _myFieldsXml.Add(property);
        }

        /// <summary>
        /// Same pattern as CreateControlXml, but for the gridfields container, which is kept in
        /// _myGridXml and whose Method text is CreateDynamicGridFields.
        /// </summary>
        private void CreateGridXml(String key, String value, String controlType)
        {
            _myGridXml = _eventItemXml.XPathSelectElement("Property[Name='gridfields']");

            if (_myGridXml == null)
            {
                _myGridXml = new XElement("Property");
                XElement Name = new XElement("Name");
                Name.Value = "gridfields";

                XElement Description = new XElement("Assembly");
                Description.Value = "SourceCode.WebDesigner.DynamicProperty, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";

                XElement Type = new XElement("Object");
                Type.Value = "SourceCode.WebDesigner.DynamicProperty.Methods";

                XElement Parts = new XElement("Type");
                Parts.Value = "Custom";

                XElement Value = new XElement("Method");
                Value.Value = "CreateDynamicGridFields";

                XElement PartsElement = new XElement("Parts");

                XElement ValueElement = new XElement("Value");

                _myGridXml.Add(Name);
                _myGridXml.Add(Description);
                _myGridXml.Add(Type);
                _myGridXml.Add(Parts);
                _myGridXml.Add(Value);
                _myGridXml.Add(PartsElement);
                _myGridXml.Add(ValueElement);
                _eventItemXml.Add(_myGridXml);
            }

            XElement property = new XElement("Property");
            XElement key1 = new XElement("Name");
            key1.Value = key;

            XElement Description2 = new XElement("Description");

            XElement Type2 = new XElement("Type");

            XElement Parts2 = new XElement("Parts");

            XElement Value2 = new XElement("Value");
            try
            {
                // XML-looking text becomes a child element and other text stays plain, exactly as
                // in the myfields writer.
                Value2.Add(XElement.Parse(value));
            }
            catch (Exception ex)
            {
                Value2.Add(value);
            }

            property.Add(key1);
            property.Add(Description2);
            property.Add(Type2);
            property.Add(Parts2);
            property.Add(Value2);

            // The replacement is keyed on Name, so saving the same key again moves that entry to
            // the end of the container.
            XElement Property = _myGridXml.Elements("Property").FirstOrDefault(p => p.Elements("Name").Any(n => n.Value == key));
            if (Property != null)
            {
                Property.Remove();
            }
            _myGridXml.Add(property);
        }

        /// <summary>
        /// Filter counterpart that takes the value as an XElement instead of a string, so no
        /// parsing step is needed. The container is kept in _myFilterXml.
        /// </summary>
        private void CreateFilterXml(String key, XElement value, String controlType)
        {
            _myFilterXml = _eventItemXml.XPathSelectElement("Property[Name='filterfields']");

            if (_myFilterXml == null)
            {
                _myFilterXml = new XElement("Property");
                XElement Name = new XElement("Name");
                Name.Value = "filterfields";

                XElement Description = new XElement("Assembly");
                Description.Value = "SourceCode.WebDesigner.DynamicProperty, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";

                XElement Type = new XElement("Object");
                Type.Value = "SourceCode.WebDesigner.DynamicProperty.Methods";

                XElement Parts = new XElement("Type");
                Parts.Value = "Custom";

                XElement Value = new XElement("Method");
                Value.Value = "CreateDynamicFilterFields";

                XElement PartsElement = new XElement("Parts");

                XElement ValueElement = new XElement("Value");

                _myFilterXml.Add(Name);
                _myFilterXml.Add(Description);
                _myFilterXml.Add(Type);
                _myFilterXml.Add(Parts);
                _myFilterXml.Add(Value);
                _myFilterXml.Add(PartsElement);
                _myFilterXml.Add(ValueElement);
                _eventItemXml.Add(_myFilterXml);
            }

            XElement property = new XElement("Property");
            XElement key1 = new XElement("Name");
            key1.Value = key;

            XElement Description2 = new XElement("Description");

            XElement Type2 = new XElement("Type");

            XElement Parts2 = new XElement("Parts");

            XElement Value2 = new XElement("Value");
            try
            {
                // In LINQ to XML an element that already has a parent is cloned when added. An
                // element without a parent is attached itself, so later changes the caller makes
                // to it show up in this tree. A null value adds nothing.
                Value2.Add(value);
            }
            catch (Exception ex)
            {
                Value2.Add(value);
            }

            property.Add(key1);
            property.Add(Description2);
            property.Add(Type2);
            property.Add(Parts2);
            property.Add(Value2);

            // The old entry with the same key is dropped before the new one is appended, which
            // keeps at most one entry per key for entries written here.
            XElement Property = _myFilterXml.Elements("Property").FirstOrDefault(p => p.Elements("Name").Any(n => n.Value == key));
            if (Property != null)
            {
                Property.Remove();
            }

            _myFilterXml.Add(property);
        }

        /// <summary>
        /// Convenience overload that reads a value without recording the control's ResultType.
        /// </summary>
        private string GetControlValue(string sourceControl, string value)
        {
            return GetControlValue(sourceControl, value, false);
        }

        /// <summary>
        /// Returns the string for the control named sourceControl. Each page's lookup either
        /// returns, or uses continue to skip to the next page, so a disabled or empty control on
        /// one page lets a control with the same name on a later page answer.
        /// </summary>
        private string GetControlValue(string sourceControl, string propertyValue, bool checkResultType)
        {
            // Pages that are not SmartWizardPage instances are ignored.
            foreach (IWizardControl item in _pages)
            {
                if (item is SmartWizardPage)
                {
                    bool negate = false;
                    String control = sourceControl;
                    // A leading "!" asks for the boolean opposite. It is stripped before the name
                    // lookup, so "!chkAll" looks up chkAll.
                    if (sourceControl.StartsWith("!"))
                    {
                        negate = true;
                        control = sourceControl.Remove(0, 1);
                    }
                    // FindName searches that page's name scope, and only FrameworkElements are
                    // considered.
                    FrameworkElement e = (item as SmartWizardPage).FindName(control) as FrameworkElement;
                    if (e != null)
                    {
                        // Reflection is tried first. Only string-typed properties can give a
                        // result here, because GetValue casts with as string. A "Text" property
                        // yields its text, while a bool? property such as "IsChecked" yields null
                        // and falls through to the type-specific branches.
                        String textToReturn = GetValue(e.GetType(), e, propertyValue);
                        if (!string.IsNullOrEmpty(textToReturn))
                        {
                            bool value = true;
                            // Inversion applies only when the reflected text parses as a boolean.
                            // "True" becomes "False", while "abc" is returned unchanged.
                            if (negate && bool.TryParse(textToReturn, out value))
                            {
                                value = !value;
                                textToReturn = value.ToString();
                            }
                            return textToReturn;
                        }
                        XElement xml = null;
                        // A non-null Tag must hold XML text, because it is parsed with
                        // XElement.Parse.
                        if (e.Tag != null)
                        {
                            xml = XElement.Parse(e.Tag.ToString());
                        }
                        if (checkResultType == true)
                        {
                            // The flag is only ever set to true here, never cleared.
                            if (xml != null && xml.Attribute("ResultType") != null && xml.Attribute("ResultType").Value.Equals("ServiceInstance"))
                                _resultTypeIsServiceInstance = true;
                        }

                        // This is set as soon as a control is found, even if that control later
                        // yields no value.
                        _controlFound = true;
                        if (e is TextBlock)
                        {
                            // An Enabled attribute decides whether a TextBlock may answer. It
                            // holds either a literal or a reference in braces to another control.
                            if (xml != null && xml.Attribute("Enabled") != null)
                            {
                                // The lookarounds capture everything from the first "{" to the
                                // last "}", so "{chkFilter}" gives "chkFilter". Text without
                                // braces is compared as it is.
                                string reg = @"(?<={).*(?=})";
                                string input = xml.Attribute("Enabled").Value;

                                Match receivedMatch = Regex.Match(input, reg);
                                if (receivedMatch.Success)
                                {
                                    input = receivedMatch.Value;
                                    // The nested call passes an empty property name, so
                                    // dropdown-style controls take their data branch rather than
                                    // "value". Because _controlFound is already true, a missing
                                    // referenced control yields "" instead of an exception.
                                    input = GetControlValue(input, "");
                                }

                                // The comparison ignores case, so "true" and "TRUE" both enable
                                // the TextBlock; any other result moves on to the next page.
                                if (!input.Equals("True", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    continue;
                                }
                                return (e as TextBlock).Text;
                            }
                            // Without an Enabled attribute the text is returned unconditionally.
                            return (e as TextBlock).Text;
                        }

                        // A disabled expression builder is skipped.
                        if (e is WatermarkExpressionBuilder)
                        {
                            WatermarkExpressionBuilder ctrl = (e as WatermarkExpressionBuilder);
                            if (!ctrl.IsEnabled)
                                continue;

                            // When ReturnDroppedFieldTitle is present, it must be "true" or
                            // "false", because bool.Parse throws on any other text. "false" skips
                            // this page.
                            if (xml != null && xml.Attribute("ReturnDroppedFieldTitle") != null)
                            {
                                if (!bool.Parse(xml.Attribute("ReturnDroppedFieldTitle").Value))
                                    continue;
                                XElement xmlElement = XElement.Parse(ctrl.GetXml().ToString());
                                string returnValue = string.Empty;
                                // The result is built from the builder's XML parts in order. Given
                                // <Text>Hi
                                // </Text><ExpressionField><Text>Name</Text></ExpressionField>, the
                                // result is "Hi [Name]". Child names are matched
                                // case-insensitively, and other children are ignored.
                                foreach (XElement property in xmlElement.Elements())
                                {
                                    switch (property.Name.ToString().ToUpperInvariant())
                                    {
                                        // A non-empty DesigntimeValue is used as it is. An empty
                                        // DesigntimeValue, or none at all, falls back to the
                                        // field's Text in brackets. Each continue here resumes the
                                        // foreach over the parts.
                                        case "EXPRESSIONFIELD":
                                            if (property.Element("DesigntimeValue") != null)
                                            {
                                                if (!string.IsNullOrEmpty(property.Element("DesigntimeValue").Value))
                                                {
                                                    returnValue += property.Element("DesigntimeValue").Value;
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                if (property.Element("Text") != null)
                                                    returnValue += "[" + property.Element("Text").Value + "]";
                                                continue;
                                            }

                                            if (property.Element("Text") != null)
                                                returnValue += "[" + property.Element("Text").Value + "]";
                                            continue;
                                        case "TEXT":
                                            returnValue += property.Value;
                                            break;
                                    }
                                }
                                return returnValue;
                            }

                            // Without ReturnDroppedFieldTitle, the builder's design-time value is
                            // returned.
                            return ctrl.GetDesigntimeValue();
                        }

                        // For this and the following list-like controls, "value" selects the
                        // display text and any other property name selects the item data. A null
                        // selection skips to the next page.
                        if (e is DropDownCombo)
                        {
                            if (!(e as DropDownCombo).IsEnabled)
                                continue;

                            if (propertyValue == "value")
                            {
                                if ((e as DropDownCombo).SelectedItemText == null)
                                    continue;

                                return StringFunc.ToTrimmedString((e as DropDownCombo).SelectedItemText);
                            }
                            else
                            {
                                if ((e as DropDownCombo).SelectedItemData == null)
                                    continue;

                                return StringFunc.ToTrimmedString((e as DropDownCombo).SelectedItemData);
                            }
                        }

                        if (e is ListView)
                        {
                            ListView list = (e as ListView);
                            if (!list.IsEnabled)
                                continue;

                            // With multiple selections allowed, every selected item is joined,
                            // each followed by ";".
                            if (list.AllowMultipleSelections == true)
                            {
                                if (propertyValue == "value")
                                {
                                    if (list.SelectedItems == null)
                                        continue;

                                    string value2 = string.Empty;
                                    foreach (ListViewItemControl item2 in list.SelectedItems)
                                    {
                                        // The space is put in front of the whole accumulated
                                        // string. For items A and B the raw string is " A;" and
                                        // then "  A;B;", which is passed to
                                        // StringFunc.ToTrimmedString.
                                        value2 = " " + value2 + item2.SelectedItemText + ";";
                                    }

                                    return StringFunc.ToTrimmedString(value2);
                                }
                                else
                                {
                                    if (list.SelectedItems == null)
                                        continue;

                                    string data = string.Empty;
                                    foreach (ListViewItemControl item2 in list.SelectedItems)
                                    {
                                        data = " " + data + item2.SelectedItemData + ";";
                                    }
                                    return StringFunc.ToTrimmedString(data);
                                }
                            }
                            else
                            {
                                // With single selection, SelectedItem gives the text or the data.
                                if (propertyValue == "value")
                                {
                                    if ((list as ListView).SelectedItem == null)
                                        continue;
                                    return StringFunc.ToTrimmedString(list.SelectedItem.SelectedItemText);
                                }
                                else
                                {
                                    if ((list as ListView).SelectedItem == null)
                                        continue;
                                    return StringFunc.ToTrimmedString(list.SelectedItem.SelectedItemData);
                                }
                            }
                        }
                        // Check boxes are read even when disabled. With "!", the nullable is
                        // inverted through the lifted ! operator, so an indeterminate null stays
                        // null.
                        if (e is CheckBox)
                        {
                            if (negate == true)
                            {
                                bool? checkBoxValue = (bool?)(e as CheckBox).IsChecked;
                                return StringFunc.ToTrimmedString(!checkBoxValue);
                            }
                            else
                            {
                                return StringFunc.ToTrimmedString((e as CheckBox).IsChecked);
                            }
                        }
                        // Radio buttons follow the same rules as check boxes, including reading
                        // disabled ones.
                        if (e is RadioButton)
                        {
                            if (negate == true)
                            {
                                bool? radioValue = (bool?)(e as RadioButton).IsChecked;
                                return StringFunc.ToTrimmedString(!radioValue);
                            }
                            else
                            {
                                return StringFunc.ToTrimmedString((e as RadioButton).IsChecked);
                            }
                        }
                        // A tree answers with the selected node's Heading for "value", and with
                        // its Data otherwise.
                        if (e is TreeViewControl)
                        {
                            if (!(e as TreeViewControl).IsEnabled)
                                continue;

                            if (propertyValue == "value")
                            {
                                if ((e as TreeViewControl).SelectedItem == null)
                                    continue;

                                return StringFunc.ToTrimmedString((e as TreeViewControl).SelectedItem.Heading);
                            }
                            else
                            {
                                // A selected node whose Data is null also skips to the next page.
                                if ((e as TreeViewControl).SelectedItem == null || (e as TreeViewControl).SelectedItem.Data == null)
                                    continue;

                                return StringFunc.ToTrimmedString((e as TreeViewControl).SelectedItem.Data);
                            }
                        }
                        // When the named element is a single tree item, its own Heading or Data is
                        // used.
                        if (e is TreeViewItemControl)
                        {
                            if (!(e as TreeViewItemControl).IsEnabled)
                                continue;

                            if (propertyValue == "value")
                            {
                                if (!(e is TreeViewItemControl))
                                    continue;
                                return StringFunc.ToTrimmedString((e as TreeViewItemControl).Heading);
                            }
                            else
                            {
                                if (!(e is TreeViewItemControl))
                                    continue;
                                return StringFunc.ToTrimmedString((e as TreeViewItemControl).Data);
                            }
                        }
                        // Breadcrumbs follow the same text-or-data rule as the dropdown.
                        if (e is BreadCrumbControl)
                        {
                            if (!(e as BreadCrumbControl).IsEnabled)
                                continue;

                            if (propertyValue == "value")
                            {
                                if ((e as BreadCrumbControl).SelectedItemText == null)
                                    continue;
                                return StringFunc.ToTrimmedString((e as BreadCrumbControl).SelectedItemText);
                            }
                            else
                            {
                                if ((e as BreadCrumbControl).SelectedItemData == null)
                                    continue;
                                return StringFunc.ToTrimmedString((e as BreadCrumbControl).SelectedItemData);
                            }
                        }
                        // The modal dialog is read through its embedded
                        // waterMarkExpressionBuilder, with the same ReturnDroppedFieldTitle
                        // handling as the standalone builder.
                        if (e is ModalDialogControl)
                        {
                            if (!(e as ModalDialogControl).IsEnabled)
                                continue;

                            if (xml != null && xml.Attribute("ReturnDroppedFieldTitle") != null)
                            {
                                if (!bool.Parse(xml.Attribute("ReturnDroppedFieldTitle").Value))
                                    continue;
                                XElement xmlElement = XElement.Parse((e as ModalDialogControl).waterMarkExpressionBuilder.GetXml().ToString());
                                string returnValue = string.Empty;
                                foreach (XElement property in xmlElement.Elements())
                                {
                                    switch (property.Name.ToString().ToUpperInvariant())
                                    {
                                        case "EXPRESSIONFIELD":
                                            if (property.Element("DesigntimeValue") != null)
                                            {
                                                if (!string.IsNullOrEmpty(property.Element("DesigntimeValue").Value))
                                                {
                                                    returnValue += property.Element("DesigntimeValue").Value;
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                if (property.Element("Text") != null)
                                                    returnValue += "[" + property.Element("Text").Value + "]";
                                                continue;
                                            }

                                            if (property.Element("Text") != null)
                                                returnValue += "[" + property.Element("Text").Value + "]";
                                            continue;
                                        case "TEXT":
                                            returnValue += property.Value;
                                            break;
                                    }
                                }
                                return returnValue;
                            }

                            return (e as ModalDialogControl).waterMarkExpressionBuilder.GetDesigntimeValue();
                        }

                        // The selected date is returned whatever property name was passed.
                        if (e is DateTimePickerControl)
                        {
                            DateTimePickerControl datePicker = (e as DateTimePickerControl);
                            if (!datePicker.IsEnabled)
                                continue;

                            if (propertyValue == "value")
                            {
                                return StringFunc.ToTrimmedString(datePicker.SelectedDate);
                            }
                            else
                            {
                                return StringFunc.ToTrimmedString(datePicker.SelectedDate);
                            }
                        }

                        // The picker is read without any IsEnabled check. For a non-"value"
                        // request with an empty SmartObjectId nothing is returned, so the loop
                        // moves on to the next page.
                        if (e is SourceCode.WebDesigner.DesignerPlugin.General.Controls.SmartObjectPickerControl)
                        {
                            SourceCode.WebDesigner.DesignerPlugin.General.Controls.SmartObjectPickerControl ctrl = e as SmartObjectPickerControl;
                            if (propertyValue == "value")
                            {
                                if (string.IsNullOrEmpty(ctrl.SmartObjectDisplayName))
                                    continue;

                                return StringFunc.ToTrimmedString((ctrl as SmartObjectPickerControl).SmartObjectDisplayName);
                            }
                            else if (!string.IsNullOrEmpty(ctrl.SmartObjectId))
                            {
                                return StringFunc.ToTrimmedString((ctrl as SmartObjectPickerControl).SmartObjectId);
                            }
                        }
                    }
                }

            }
            // The exception is thrown only while _controlFound is false, and this method never
            // resets it. Its message is formatted with sourceControl, including any "!".
            if (!_controlFound)
                throw new Exception(string.Format(Resource.ControlNotFound, sourceControl));
            // A control was found somewhere but none of them yielded a value.
            return "";
        }

        /// <summary>
        /// Reads a string property by name through reflection. The result is empty when the
        /// property does not exist or its getter throws, and null when the property is not a
        /// string.
        /// </summary>
        private string GetValue(Type controlType, object control, string propertyValue)
        {
            var processedValue = string.Empty;
            // The name lookup is case-sensitive and covers public properties only.
            PropertyInfo propInfo = controlType.GetProperty(propertyValue);
            if (propInfo != null)
            {
                try
                {
                    // as string turns any non-string result into null, and the empty catch turns
                    // getter exceptions into the empty result.
                    processedValue = propInfo.GetValue(control, null) as string;
                }
                catch
                {
                }
            }
            return processedValue;
        }
    }
}
