/*
 * Fills one wizard control with the rows returned by a smart object call.
 * SetControlValueSmartObjectMapping reads the target control's name from the result XML and takes
 * the text between braces when there are braces. It then looks the control up and branches on its
 * runtime type: list view, drop-down, object list box, filter, breadcrumb, or a modal dialog that
 * holds a breadcrumb. Most branches also record the result's ServiceObjectType on the matching
 * Reference in _wizardEventXml and copy the serialized XML back to _activity.WizardEventXml. They
 * then restore an earlier selection from the saved "myfields" or "gridfields" properties. The
 * method shares page fields such as _controlFound, _inputValues, _myFieldsXml,
 * _referenceProperties and _serviceObjectType, and it throws if _controlFound is still false at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.Designer.Events.OfflineWizard.ControlClasses;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        
        /// <summary>
        /// resultXml carries a ControlName attribute and one child element per returned row.
        /// isReturnGrid is used only by the ObjectListBox branch. The method returns early from the
        /// breadcrumb branches when a saved breadcrumb is rebuilt; otherwise it falls through to
        /// the control-found check at the end.
        /// </summary>
        private void SetControlValueSmartObjectMapping(XElement resultXml, bool isReturnGrid)
        {
            // The ControlName attribute must be present, because reading Value from a missing
            // attribute throws. An empty value is allowed and handled below.
            string controlName = resultXml.Attribute("ControlName").Value;

            //This is for mapping Progress Control in SmartWizards
            if (string.IsNullOrEmpty(controlName))
            {
                // With an empty name the return controls are still mapped. Execution then
                // continues with the empty name, so the lookup below runs with it as well.
                SetControlValuesForReturnControls(resultXml);
            }

            //This is for Controls/Mapping Multiple Return controls
            string pattern = "(?<={).*(?=})";
            // The lookbehind and lookahead take everything from the first '{' to the last '}',
            // because ".*" is greedy. For example, "{Grid1}" gives "Grid1", and "a{b}c{d}" gives
            // "b}c{d". A name without braces does not match and stays unchanged.
            Match match = Regex.Match(controlName, pattern);
            if (match.Success)
            {
                // From here on, controlName is the extracted name. The same name appears in the
                // exception message at the end.
                controlName = match.Value;
            }

            // The result bundles the control with the page that hosts it. Both parts must be
            // present for the control to be filled.
            var ctrl = FindFrameWorkControl(controlName, true);

            // If any of the three parts is null, no branch runs, and only the _controlFound check
            // below decides whether the call fails.
            if ((ctrl != null) && (ctrl.FrameworkControlPage != null) && (ctrl.FrameWorkControl != null))
            {
                // The branches below test the concrete type of this element in a fixed order. An
                // element of any other type is still marked as found but is left untouched.
                FrameworkElement control = ctrl.FrameWorkControl;
                // Only the ListView and DropDownCombo branches use this page, when they call
                // ShowOrHideControl.
                SmartWizardPage page = ctrl.FrameworkControlPage;
                // This method sets the flag only to true and never clears it. Whether the
                // exception at the end fires therefore also depends on the flag's value when the
                // call starts.
                _controlFound = true;

                //****************CheckList and Generic*****************
                if (control is ListView)
                {
                    // The is-check above guarantees this cast succeeds.
                    ListView _gridView = control as ListView;
                    // The control's Tag holds its definition as XML text. The attributes read from
                    // it below (ResultType, AllowMultipleSelection, Icon, Click, Type, TypeIcon,
                    // AutoHideIfNoItems) shape how the items are built.
                    var inputXml = XElement.Parse(control.Tag.ToTrimmedString());
                    // This stays false when the attribute is missing or not a valid boolean,
                    // because TryParse writes false on failure.
                    bool multiSelect = false;

                    //Clear the controls first before we start to populate them
                    _gridView.List.Children.Clear();

                    //***Check the controltypes first
                    var controlType = inputXml.Attribute("ResultType") != null ? inputXml.Attribute("ResultType").Value : string.Empty;
                    // The ServiceObjectType attribute of the result is XML text. It is parsed
                    // below whenever _serviceObjectType is set.
                    string inputRefSmartObject = resultXml.Attribute("ServiceObjectType") == null ? string.Empty : resultXml.Attribute("ServiceObjectType").Value;
                    // An empty reference name skips the update of the event XML below.
                    string refName = resultXml.Attribute("ReferenceName") == null ? string.Empty : resultXml.Attribute("ReferenceName").Value;

                    // A missing attribute turns into an empty string, which TryParse rejects, so
                    // multi-select defaults to false.
                    bool.TryParse(inputXml.Attribute("AllowMultipleSelection") == null ? string.Empty : inputXml.Attribute("AllowMultipleSelection").Value, out multiSelect);

                    // The list must know its selection mode before items are added and before the
                    // saved selection is restored, because the restore code branches on this
                    // property.
                    _gridView.AllowMultipleSelections = multiSelect;
                    
                    // This step requires the result's ServiceObjectType attribute to hold parsable
                    // XML. An empty string makes XElement.Parse throw.
                    if (!string.IsNullOrEmpty(_serviceObjectType))
                    {
                        // The parsed copy is enriched with the page's own service object type and
                        // then serialized back into the same local string.
                        XElement refSOXML = XElement.Parse(inputRefSmartObject);

                        XElement serviceObject = new XElement("ServiceObjectType", _serviceObjectType);
                        refSOXML.Add(serviceObject);
                        inputRefSmartObject = refSOXML.ToTrimmedString();
                    }


                    //Add the dynamically generated mappings to the Method References if it doesn't exist already, since during 
                    //the PreDynamicPage event we could have already have generated them

                    if (!string.IsNullOrEmpty(refName) && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']") != null && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Attribute("ServiceObjectType") == null)
                    {
                        // The attribute is added only to the first Reference with this name, and
                        // only when that Reference has no ServiceObjectType yet, so the value
                        // stored first is kept. The whole event XML is then written back to the
                        // activity so the change is kept with it.
                        _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Add(new XAttribute("ServiceObjectType", inputRefSmartObject));
                        _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                    }

                    if (_gridView != null)
                    {
                        // The return controls are mapped before the list is filled, the same as in
                        // the DropDownCombo, ObjectListBox and breadcrumb branches.
                        SetControlValuesForReturnControls(resultXml);

                        // These variables are declared outside the loop on purpose. After the
                        // loop, key and value still hold the last row's data, which the
                        // single-item selection further down reuses.
                        String key = String.Empty;
                        String value = String.Empty;
                          string description = String.Empty;
                          string itemIcon = String.Empty;
                          string itemClick = String.Empty;
                          string categoryType = String.Empty;
                          string categoryIcon = String.Empty;
                          string dataType = String.Empty;

                          // Each child of resultXml becomes one list item. Every child must have
                          // Key and Value elements, or reading Value throws.
                          foreach (var element in resultXml.Elements())
                        {
                            key = element.Element("Key").Value.ToTrimmedString();
                            value = element.Element("Value").Value.ToTrimmedString();
                            description = element.Element("Description") == null ? string.Empty : element.Element("Description").Value.ToTrimmedString();
                            // Icon, Click, Type and TypeIcon are attributes of the control
                            // definition, not of the row, so every iteration reads the same
                            // values.
                            itemIcon = inputXml.Attribute("Icon") == null ? string.Empty : inputXml.Attribute("Icon").Value.ToTrimmedString();
                            itemClick = inputXml.Attribute("Click") == null ? string.Empty : inputXml.Attribute("Click").Value.ToTrimmedString();
                            categoryType = inputXml.Attribute("Type") == null ? string.Empty : inputXml.Attribute("Type").Value.ToTrimmedString();
                            // When TypeIcon is missing, the category icon falls back to the plain
                            // item icon. If Icon is missing too, both are empty.
                            categoryIcon = inputXml.Attribute("TypeIcon") == null ? itemIcon : inputXml.Attribute("TypeIcon").Value.ToTrimmedString();
                            dataType = element.Element("Type") == null ? string.Empty : element.Element("Type").Value.ToTrimmedString();

                            ListViewItemControl _genericItem = null;
                          
                            // The category icon is used only when both types are non-empty and
                            // equal, compared case-sensitively. For example, a control Type of
                            // "Folder" and a row Type of "Folder" give TypeIcon, but a row Type of
                            // "folder" gives Icon.
                            if (!string.IsNullOrEmpty(categoryType) && !string.IsNullOrEmpty(dataType) && categoryType.Equals(dataType))
                            {
                                _genericItem = new ListViewItemControl(value, description, _gridView, categoryIcon, multiSelect);
                            }
                            else
                            {
                                _genericItem = new ListViewItemControl(value, description, _gridView, itemIcon, multiSelect);
                            }

                            if (!string.IsNullOrEmpty(description))
                            {
                                // The description area is shown only for rows that have a
                                // non-empty Description.
                                _genericItem.showDescriptionField();
                            }

                            if (!string.IsNullOrEmpty(itemClick))
                            {
                                // Rows react to selection only when the control definition names a
                                // Click action.
                                _genericItem.Selected += new EventHandler(GenericItemClicked);
                            }

                            // Each item keeps the control's raw definition string as its Tag.
                            _genericItem.Tag = control.Tag;
                            // SelectedItemData holds the row key, and the saved-selection restore
                            // below matches against this value.
                            _genericItem.SelectedItemData = key;
                            _genericItem.SelectedItemText = value;
                            _gridView.AddItem(_genericItem);
                        }
                        //Clear the input values since all controls are set
                        _inputValues.Clear();

                        //If the value was set previously use that value
                        _myFieldsXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");

                        // This block restores the saved selection. The saved value is the Value
                        // element of the property under "myfields" whose Name equals the list's
                        // Name, and that Value element must exist.
                        if (_myFieldsXml != null)
                        {
                            var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + _gridView.Name + "']");
                            if (myField != null)
                            {
                                var fieldValue = myField.Element("Value").Value;
                                var values = new List<string>();
                                if (_gridView.AllowMultipleSelections)
                                {
                                    // In multi-select mode the saved value is a
                                    // semicolon-separated key list, and empty entries are dropped.
                                    // For example, "A;;B" gives ["A","B"].
                                    values = fieldValue.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList<String>();
                                    // Every item whose key appears in the saved list is selected.
                                    // The scan goes over the list's children in display order.
                                    foreach (var item in _gridView.List.Children)
                                    {
                                        var gridItem = item as ListViewItemControl;
                                        if (values.Contains(gridItem.SelectedItemData))
                                        {
                                            gridItem.SelectItem();
                                            // When exactly one key was saved, the scan stops at
                                            // the first match, so a duplicate key is selected only
                                            // once.
                                            if (values.Count == 1)
                                                break;

                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var item in _gridView.List.Children)
                                    {
                                        var gridItem = item as ListViewItemControl;
                                        // In single-select mode only the first item whose key
                                        // equals the saved value exactly is selected.
                                        if (gridItem.SelectedItemData == fieldValue)
                                        {
                                            gridItem.SelectItem();
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A missing attribute gives an empty string, and TryParse then yields
                        // false, so auto-hide is off by default.
                        var hide = inputXml.Attribute("AutoHideIfNoItems") != null ? inputXml.Attribute("AutoHideIfNoItems").Value : string.Empty;
                        bool autoHide = false;
                        bool.TryParse(hide, out autoHide);

                        // Controls with ResultType "Method" (matched case-insensitively), or with
                        // auto-hide enabled, are passed to ShowOrHideControl together with the
                        // auto-hide flag.
                        if ((!string.IsNullOrEmpty(controlType) && controlType.Equals("Method", StringComparison.OrdinalIgnoreCase)) || autoHide)
                        {
                            ShowOrHideControl(page, _gridView, inputXml, autoHide);
                            // When the list holds exactly one item, that item is selected
                            // automatically. Its data and text are reset to key and value, which
                            // still hold the last row's values from the loop above.
                            if (_gridView.List.Children.Count == 1)
                            {
                                var gridItem = _gridView.List.Children.First() as ListViewItemControl;
                                gridItem.SelectedItemData = key;
                                gridItem.SelectedItemText = value;
                                gridItem.SelectItem();
                            }
                        }
                    }
                }
                //****************DropDown*****************
                else if (control is DropDownCombo)
                {
                    // The is-check above guarantees this cast succeeds.
                    DropDownCombo _dropDown = control as DropDownCombo;
                    if (_dropDown != null)
                    {
                        // The drop-down's Tag holds its definition XML. This branch reads
                        // ResultType and AutoHideIfNoItems from it.
                        var inputXml = XElement.Parse(control.Tag.ToTrimmedString());
                        // The old items and selection are cleared first, so a repeated call does
                        // not keep stale rows or a stale selection.
                        _dropDown.ClearItems();
                        _dropDown.SelectedItemData = null;
                        _dropDown.SelectedItemText = string.Empty;

                        //***Check the controltypes first
                        var controlType = inputXml.Attribute("ResultType") != null ? inputXml.Attribute("ResultType").Value : string.Empty;

                        // As in the list branch, this string must be parsable XML whenever
                        // _serviceObjectType is set.
                        string inputRefSmartObject = resultXml.Attribute("ServiceObjectType") == null ? string.Empty : resultXml.Attribute("ServiceObjectType").Value;
                        string refName = resultXml.Attribute("ReferenceName") == null ? string.Empty : resultXml.Attribute("ReferenceName").Value;

                        if (!string.IsNullOrEmpty(_serviceObjectType))
                        {
                            // This is the same enrichment as in the list branch. The page's
                            // service object type is appended as a child element.
                            XElement refSOXML = XElement.Parse(inputRefSmartObject);

                            XElement serviceObject = new XElement("ServiceObjectType", _serviceObjectType);
                            refSOXML.Add(serviceObject);
                            inputRefSmartObject = refSOXML.ToTrimmedString();
                        }

                        //Add the dynamically generated mappings to the Method References if it doesn't exist already, since during 
                        //the PreDynamicPage event we could have already have generated them

                        if (!string.IsNullOrEmpty(refName) && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']") != null && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Attribute("ServiceObjectType") == null)
                        {
                            // The attribute is added only once per Reference name. The activity
                            // then receives the full serialized event XML.
                            _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Add(new XAttribute("ServiceObjectType", inputRefSmartObject));
                            _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                        }

                        // The return controls are mapped before the drop-down is filled.
                        SetControlValuesForReturnControls(resultXml);

                        string key = String.Empty;
                        string value = String.Empty;

                        // Each row must have Key and Value elements. Value becomes the displayed
                        // text and Key becomes the item data.
                        foreach (var element in resultXml.Elements())
                        {
                            key = element.Element("Key").Value.ToTrimmedString();
                            value = element.Element("Value").Value.ToTrimmedString();
                            // Rows are added in document order. Key and value keep the last row's
                            // data after the loop ends.
                            _dropDown.AddItem(value, key);
                        }
                        //Clear the input values since all controls are set
                        _inputValues.Clear();

                        //If there is only 1 item, select it
                        if (_dropDown.ItemCount == 1)
                        {
                            // With a single item, the saved selection is ignored. The item is
                            // selected from the last row's key and value, which belong to that one
                            // item.
                            _dropDown.SelectedItemData = key;
                            _dropDown.SelectedItemText = value;
                            _dropDown.Select();
                        }
                        else
                        {
                            //If the value was set previously use that value
                            _myFieldsXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");

                            if (_myFieldsXml != null)
                            {
                                // The saved value is the property under "myfields" whose Name
                                // equals the drop-down's Name.
                                var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + _dropDown.Name + "']");
                                if (myField != null)
                                {
                                    // Only the item data comes from the saved value. The text is
                                    // left as the empty string set at the start of this branch
                                    // when Select is called.
                                    value = myField.Element("Value").Value;
                                    _dropDown.SelectedItemData = value;
                                    _dropDown.Select();
                                }
                            }
                        }


                        var hide = inputXml.Attribute("AutoHideIfNoItems") != null ? inputXml.Attribute("AutoHideIfNoItems").Value : string.Empty;
                        bool autoHide = false;
                        bool.TryParse(hide, out autoHide);

                        if ((!string.IsNullOrEmpty(controlType) && controlType.Equals("Method", StringComparison.OrdinalIgnoreCase)) || autoHide)
                        {
                            // Unlike the list branch, the drop-down does not select a lone item
                            // after this call, because that already happened above.
                            ShowOrHideControl(page, _dropDown, inputXml, autoHide);
                        }


                    }
                    //****************ObjectListBox*****************
                }
                else if (control is ObjectListBox)
                {
                    // The is-check above guarantees this cast succeeds.
                    ObjectListBox objectListControl = control as ObjectListBox;
                    if (objectListControl != null)
                    {
                        // Delayed loading is switched on before any items are added.
                        objectListControl.DelayedLoadingEnabled = true;
                        if (isReturnGrid)
                        {
                            // Return grids are restricted so that only data fields can be dropped
                            // on them.
                            objectListControl.AllowOnlyDataFieldsToBeDropped();
                        }

                        // Clearing before the reference update and item load means a repeated call
                        // rebuilds the list from scratch.
                        objectListControl.ClearItems();
                        var inputRefSmartObject = resultXml.Attribute("ServiceObjectType") == null ? string.Empty : resultXml.Attribute("ServiceObjectType").Value;
                        string refName = resultXml.Attribute("ReferenceName") == null ? string.Empty : resultXml.Attribute("ReferenceName").Value;

                        if (!string.IsNullOrEmpty(_serviceObjectType))
                        {
                            // As in the other branches, a set _serviceObjectType requires the
                            // result's ServiceObjectType attribute to hold parsable XML.
                            XElement refSOXML = XElement.Parse(inputRefSmartObject);

                            XElement serviceObject = new XElement("ServiceObjectType", _serviceObjectType);
                            refSOXML.Add(serviceObject);
                            inputRefSmartObject = refSOXML.ToTrimmedString();
                        }

                        //Add the dynamically generated mappings to the Method References if it doesn't exist already, since during 
                        //the PreDynamicPage event we could have already have generated them

                        if (!string.IsNullOrEmpty(refName) && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']") != null && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Attribute("ServiceObjectType") == null)
                        {
                            // The ServiceObjectType is written once per Reference name and then
                            // copied into the activity's event XML.
                            _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Add(new XAttribute("ServiceObjectType", inputRefSmartObject));
                            _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                        }

                        // The return controls are mapped before the fields are loaded.
                        SetControlValuesForReturnControls(resultXml);
                        // After the loop this holds only the payload of the last "Return" element,
                        // and the saved-value restore below uses it.
                        XElement newDataItems = null;

                        // Each result child is either a "Return" element whose Value holds nested
                        // field XML, or a field element with an id attribute. Fields whose id is
                        // in _referenceProperties are skipped.
                        foreach (var element in resultXml.Elements())
                        {
                            //if Return then
                            if (element.Name.ToString().Equals("Return"))
                            {
                                // An empty Value gives null and adds nothing. Otherwise the Value
                                // text must be well-formed XML.
                                newDataItems = string.IsNullOrEmpty(element.Element("Value").Value) ? null : XElement.Parse(element.Element("Value").Value);
                                if (newDataItems != null)
                                {
                                    foreach (var newDataItem in newDataItems.Elements())
                                    {
                                        // Every nested field must carry an id attribute, or
                                        // reading its Value throws.
                                        if (!_referenceProperties.Contains(newDataItem.Attribute("id").Value))
                                        {
                                            objectListControl.AddItem(newDataItem, true, true);
                                        }
                                    }
                                }

                                
                            }
                            else if (!_referenceProperties.Contains(element.Attribute("id").Value))
                            {
                                // Direct field elements must also carry an id attribute. Each one
                                // is added with the same two flags used for nested fields.
                                objectListControl.AddItem(element, true, true);
                            }
                        }

                        // The saved values for grid fields live under a separate "gridfields"
                        // property, not under "myfields".
                        _myGridXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='gridfields']");
                        if (_myGridXml != null)
                        {
                            // This collects the fields whose values are restored from saved grid
                            // rows, and the collection is passed to PopulateControls once the loop
                            // ends.
                            XElement webExpressions = new XElement("Fields");
                            foreach (var gridRow in _myGridXml.Elements("Property"))
                            {
                                // Each saved row is processed in its own try block. An exception,
                                // for example when a field id matches neither source, skips only
                                // that row and the loop carries on.
                                try
                                {
                                    // Only rows whose Name starts with the control's name and does
                                    // not contain "RETURN" (case-sensitive) are restored.
                                    if (gridRow.Element("Name").Value.StartsWith(objectListControl.Name) && !gridRow.Element("Name").Value.Contains("RETURN"))
                                    {
                                        string prefix = string.Format("{0}_", objectListControl.Name);
                                        // Every occurrence of "<control name>_" is removed to get
                                        // the field id. For example, for control "Grid1", the row
                                        // "Grid1_Amount" gives "Amount".
                                        string fieldToPopulate = gridRow.Element("Name").Value.Replace(prefix, "");
                                        if (!_referenceProperties.Contains(fieldToPopulate))
                                        {
                                            // A field found directly in resultXml takes priority
                                            // over one inside the last Return payload.
                                            if (resultXml.XPathSelectElement(string.Format("Field[@id='{0}']", fieldToPopulate)) != null)
                                            {
                                                // If the saved Value contains an Expression element,
                                                // that element's serialized XML is stored. Otherwise
                                                // the Value's text is stored.
                                                resultXml.XPathSelectElement(string.Format("Field[@id='{0}']", fieldToPopulate)).Element("Value").Value = gridRow.Element("Value").Element("Expression") == null ? gridRow.Element("Value").Value.ToTrimmedString() : gridRow.Element("Value").Element("Expression").ToTrimmedString();
                                                // The field already belongs to resultXml. LINQ to
                                                // XML clones an element that already has a parent
                                                // when it is added elsewhere, so resultXml keeps its
                                                // own copy.
                                                webExpressions.Add(resultXml.XPathSelectElement(string.Format("Field[@id='{0}']", fieldToPopulate)));
                                            }
                                            else if (newDataItems != null)
                                            {
                                                // The field is searched in the last Return payload.
                                                // If it is not there, the lookup returns null and
                                                // the catch below skips the row.
                                                newDataItems.XPathSelectElement(string.Format("Field[@id='{0}']", fieldToPopulate)).Element("Value").Value = gridRow.Element("Value").Element("Expression") == null ? gridRow.Element("Value").Value.ToTrimmedString() : gridRow.Element("Value").Element("Expression").ToTrimmedString();
                                                webExpressions.Add(newDataItems.XPathSelectElement(string.Format("Field[@id='{0}']", fieldToPopulate)));
                                            }
                                        }
                                        
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            //Clear the input values since all controls are set
                            _inputValues.Clear();
                            // PopulateControls runs only when a "gridfields" property exists, and
                            // it receives just the fields restored above.
                            objectListControl.PopulateControls(webExpressions);
                        }
                        // The textbox layout is refreshed in every case, whether or not saved grid
                        // values were found.
                        objectListControl.UpdateTextboxesLayout();
                    }

                }
                    //****************FilterControl*****************
                else if (control is FilterControl)
                {
                    // This branch parses the result's ServiceObjectType only when
                    // _serviceObjectType is set. It never calls SetControlValuesForReturnControls
                    // or clears _inputValues.
                    var inputRefSmartObject = resultXml.Attribute("ServiceObjectType") == null ? string.Empty : resultXml.Attribute("ServiceObjectType").Value;
                    string refName = resultXml.Attribute("ReferenceName") == null ? string.Empty : resultXml.Attribute("ReferenceName").Value;
                    // The filter's own Tag is parsed here. A Tag that is not valid XML throws
                    // before the filter is initialized.
                    var inputXml = XElement.Parse(control.Tag.ToTrimmedString());
                    // This wrapper element holds the saved filter, so the filter receives it under
                    // a "root" parent.
                    var filterXml = new XElement("root");


                    //Get the initial value of the Root element
                    string initialValue = resultXml.Attribute("InitializeData") == null ? string.Empty : resultXml.Attribute("InitializeData").Value;

                    // The is-check above guarantees this cast succeeds.
                    FilterControl filterControl = control as FilterControl;

                    if (!string.IsNullOrEmpty(_serviceObjectType))
                    {
                        // The enrichment is the same as in the other branches: the page's service
                        // object type is appended to the parsed reference XML.
                        XElement refSOXML = XElement.Parse(inputRefSmartObject);

                        XElement serviceObject = new XElement("ServiceObjectType", _serviceObjectType);
                        refSOXML.Add(serviceObject);
                        inputRefSmartObject = refSOXML.ToTrimmedString();
                    }

                    //Add the dynamically generated mappings to the Method References if it doesn't exist already, since during 
                    //the PreDynamicPage event we could have already have generated them

                    if (!string.IsNullOrEmpty(refName) && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']") != null && _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Attribute("ServiceObjectType") == null)
                    {
                        // The ServiceObjectType is written once per Reference name and then copied
                        // into the activity's event XML.
                        _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + refName + "']").Add(new XAttribute("ServiceObjectType", inputRefSmartObject));
                        _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                    }

                    // The saved filter stays an empty string when no "myfields" property exists or
                    // the expected path is missing.
                    string myfields = string.Empty;
                    _myFieldsXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");
                    if (_myFieldsXml != null)
                    {
                        // The saved filter sits deep inside the property named after the filter,
                        // under
                        // Value/Expression/ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData.
                        var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + filterControl.Name + "']");
                        if (myField != null && myField.XPathSelectElement("Value/Expression/ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData") != null && myField.XPathSelectElement("Value/Expression/ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData").FirstNode != null)
                        {
                            // Only the first node under UserData is taken, serialized to a string.
                            myfields = myField.XPathSelectElement("Value/Expression/ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData").FirstNode.ToTrimmedString();
                        }

                        if (!string.IsNullOrEmpty(myfields))
                        {
                            // The first node must parse as an XML element. For example,
                            // "<Filter/>" becomes "<root><Filter /></root>".
                            filterXml.Add(XElement.Parse(myfields));
                            myfields = filterXml.ToTrimmedString();

                        }
                    }

                    // The filter receives the result's InitializeData text, or an empty string,
                    // plus the wrapped saved filter, or an empty string.
                    filterControl.Initialize(initialValue, myfields);
                }
                    //****************BreadCrumbControl*****************
                else if (control is BreadCrumbControl)
                {
                    // The is-check above guarantees this cast succeeds.
                    BreadCrumbControl _controlBoundUsingcContextMenu = control as BreadCrumbControl;

                    // Items are cleared before any restore or load. On the early-return path
                    // below, only the rebuilt breadcrumb remains.
                    _controlBoundUsingcContextMenu.ClearItems();
                    // This lookup runs before the first-build check because both the rebuild step
                    // and the selection restore read it.
                    _myFieldsXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");



                    //this is for building BreadCrumb control contorl first time  
                    if (!_controlBoundUsingcContextMenu.BreadCrumbBuild && _controlBoundUsingcContextMenu.IsPlainBreadCrumbControl)
                    {
                        // The one-time rebuild needs the property "<name>_Data", whose Expression
                        // holds breadcrumb XML as text.
                        if (_myFieldsXml != null)
                        {
                            XElement breadCrumbData = null;
                            var BreadCrumbExpression = _myFieldsXml.XPathSelectElement("Property[Name='" + _controlBoundUsingcContextMenu.Name + "_Data']");
                            
                            

                            if (BreadCrumbExpression != null)
                            {
                                // The property must have a Value element. Its Expression element,
                                // which may be missing, is wrapped in an ExpressionField so the
                                // stored text can be read.
                                var eField = BreadCrumbExpression.Element("Value").Element("Expression");
                                var brdField = new ExpressionField(eField);

                                String val = brdField.Text;
                                if (!String.IsNullOrEmpty(val))
                                {
                                    // The expression's text must be well-formed XML. An empty text
                                    // leaves breadcrumbData null and skips the rebuild.
                                    breadCrumbData = XElement.Parse(val);
                                }
                                if (breadCrumbData != null && breadCrumbData.HasElements)
                                {
                                    // After the breadcrumb is built, the "<name>_Data" property is
                                    // removed from the saved XML, so a later call finds no data
                                    // and does not rebuild again.
                                    _controlBoundUsingcContextMenu.BuildBreadCrumb(breadCrumbData);
                                    _myFieldsXml.XPathSelectElement("Property[Name='" + _controlBoundUsingcContextMenu.Name + "_Data']").Remove();
                                    // If BuildBreadCrumb leaves BreadCrumbBuild set, the flag is
                                    // reset and the method returns at once. That skips loading the
                                    // result rows, restoring the selection and setting
                                    // ClearBreadCrumb.
                                    if (_controlBoundUsingcContextMenu.BreadCrumbBuild)
                                    {
                                        _controlBoundUsingcContextMenu.BreadCrumbBuild = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // This parse uses Tag.ToString rather than the trimmed form used by the other
                    // branches.
                    var inputXml = XElement.Parse(control.Tag.ToString());
                    if (_controlBoundUsingcContextMenu != null)
                    {
                        var itemList = new List<BreadCrumbItemControl>();
                        BreadCrumbItemControl _genericItem = null;

                        // The return controls are mapped before the breadcrumb items are built.
                        SetControlValuesForReturnControls(resultXml);
                        foreach (var element in resultXml.Elements())
                        {
                            // Without the plain-breadcrumb overrides, the key, text and
                            // description come from the SmartObjectName, SmartObjectDisplayName
                            // and SmartObjectDescription elements, each trimmed, with an empty
                            // default.
                            var itemKey = element.Element("SmartObjectName") == null ? "" : element.Element("SmartObjectName").Value.ToTrimmedString();
                            var itemValue = element.Element("SmartObjectDisplayName") == null ? "" : element.Element("SmartObjectDisplayName").Value.ToTrimmedString();
                            var itemIcon = inputXml.Attribute("Icon") == null ? "" : inputXml.Attribute("Icon").Value.ToTrimmedString();
                            var itemDescription = element.Element("SmartObjectDescription") == null ? "" : element.Element("SmartObjectDescription").Value.ToTrimmedString();
                            var itemClick = inputXml.Attribute("Click") == null ? "" : inputXml.Attribute("Click").Value.ToTrimmedString();
                            var itemCategoryIcon = inputXml.Attribute("CategoryIcon") == null ? "" : inputXml.Attribute("CategoryIcon").Value.ToTrimmedString();
                            var itemParentCategory = element.Element("ParentCategory") != null ? element.Element("ParentCategory").Value.ToTrimmedString() : "";
                            var itemParentCategoryFullPath = element.Element("ParentCategoryFullPath") != null ? element.Element("ParentCategoryFullPath").Value.ToTrimmedString() : "";
                            // The SmartObjectValue element decides below whether a category row
                            // becomes a drill-down item or a breadcrumb button.
                            var itemSOValue = element.Element("SmartObjectValue") != null ? element.Element("SmartObjectValue").Value.ToTrimmedString() : "";
                            var itemCategoryType = element.Element("Type") != null ? element.Element("Type").Value.ToTrimmedString() : "";
                            #region DynamicCategory

                            //***if category, load the parent categories first, then the children
                            if (!string.IsNullOrEmpty(itemParentCategory))
                            {
                                // For category rows the parent category name becomes the display
                                // text, and the category icon replaces the item icon.
                                itemValue = itemParentCategory;
                                itemIcon = itemCategoryIcon;
                            }

                            if (!string.IsNullOrEmpty(itemParentCategoryFullPath))
                            {
                                // A category's full path becomes the item key, so selection and
                                // drill-down use the path rather than the object name.
                                itemKey = itemParentCategoryFullPath;
                            }

                            // Plain breadcrumbs read Key, Value, Description, Category and
                            // FullPath directly and untrimmed. These override the values set above
                            // because they are applied afterwards.
                            if (_controlBoundUsingcContextMenu.IsPlainBreadCrumbControl)
                            {
                                if (element.Element("Key") != null)
                                {
                                    itemKey = element.Element("Key").Value;
                                }

                                if (element.Element("Value") != null)
                                {
                                    itemValue = element.Element("Value").Value;
                                }

                                if (element.Element("Description") != null)
                                {
                                    itemDescription = element.Element("Description").Value;
                                }

                                if (element.Element("Category") != null)
                                {
                                    itemParentCategory = element.Element("Category").Value;
                                }

                                if (element.Element("FullPath") != null)
                                {
                                    itemParentCategoryFullPath = element.Element("FullPath").Value;
                                }

                                // The icon is chosen by type only when the row and the control
                                // both have a category type.
                                if (!string.IsNullOrEmpty(itemCategoryType) && !string.IsNullOrEmpty(_controlBoundUsingcContextMenu.CategoryType))
                                {
                                    // The comparison ignores case. For example, a control
                                    // CategoryType of "Folder" and a row Type of "folder" give the
                                    // category icon.
                                    if (StringComparer.OrdinalIgnoreCase.Equals(itemCategoryType, _controlBoundUsingcContextMenu.CategoryType))
                                    {
                                        itemIcon = itemCategoryIcon;
                                    }
                                    else
                                    {
                                        // A non-matching type uses Icon. When Icon is missing it
                                        // falls back to the category icon.
                                        itemIcon = inputXml.Attribute("Icon") == null ? itemCategoryIcon : inputXml.Attribute("Icon").Value.ToTrimmedString();
                                    }
                                }
                            }
                            #endregion

                            // The fifth argument marks the item as a category whenever a parent
                            // category was found.
                            _genericItem = new BreadCrumbItemControl(itemValue, itemKey, itemDescription, itemIcon, !string.IsNullOrEmpty(itemParentCategory), _controlBoundUsingcContextMenu);

                            if (!string.IsNullOrEmpty(itemCategoryType) && _controlBoundUsingcContextMenu.IsPlainBreadCrumbControl)
                            {
                                // The row's type is recorded on the item only for plain
                                // breadcrumbs.
                                _genericItem.ItemCategoryType = itemCategoryType;
                            }

                            // Here the Tag is the parsed element, whereas list items in the list
                            // branch receive the raw definition string.
                            _genericItem.Tag = inputXml;

                            // Non-category rows, and every row of a plain breadcrumb, are held
                            // back in itemList and added after the loop. Category drill-down items
                            // are therefore added to the control first.
                            if (string.IsNullOrEmpty(itemParentCategory) || _controlBoundUsingcContextMenu.IsPlainBreadCrumbControl)
                            {
                                if (inputXml.Attribute("Click") != null)
                                {
                                    _genericItem.Selected += new EventHandler(GenericItemClicked);
                                }
                                // The item is only collected here. It is added to the control
                                // after the loop.
                                itemList.Add(_genericItem);
                            }
                            else
                            {
                                // A category row whose SmartObjectValue is "breadcrumbvalue"
                                // (matched case-insensitively) becomes a breadcrumb button instead
                                // of a list item.
                                if (itemSOValue.ToLowerInvariant().Equals("breadcrumbvalue"))
                                {
                                    _controlBoundUsingcContextMenu.createButton(itemParentCategory, itemParentCategoryFullPath);
                                }
                                else
                                {
                                    // Other category rows drill down when selected and are added
                                    // to the control straight away.
                                    _genericItem.Selected += new EventHandler(GenericItemDrillDown);
                                    _controlBoundUsingcContextMenu.AddItem(_genericItem);
                                }

                            }
                        }

                        // The held-back items are appended here in their original row order.
                        foreach (BreadCrumbItemControl item in itemList)
                        {
                            _controlBoundUsingcContextMenu.AddItem(item);
                        }

                        if (_myFieldsXml != null)
                        {
                            // The saved selection is the property under "myfields" named after the
                            // breadcrumb. Its Value element must exist.
                            var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + _controlBoundUsingcContextMenu.Name + "']");
                            if (myField != null)
                            {
                                var fieldValue = myField.Element("Value").Value;//This value is not stored in DB, since this value is hard coded, we cannont show teh breadcrum button here
                                foreach (BreadCrumbItemControl item in _controlBoundUsingcContextMenu.Items)
                                {
                                    // Every item whose data equals the saved value is selected,
                                    // with no early exit.
                                    if (item.SelectedItemData == fieldValue)
                                    {
                                        item.SelectItem();
                                    }
                                }
                            }
                        }
                    }
                    // This runs only when the method did not return early after a rebuild.
                    _controlBoundUsingcContextMenu.ClearBreadCrumb = true;
                }
                else if (control is ModalDialogControl)
                {

                    // The is-check above guarantees this cast succeeds. The dialog's breadcrumb
                    // must be non-null for the next lines.
                    var _modalDialog = control as ModalDialogControl;
                    // The dialog branch fills the breadcrumb inside the dialog, using "<dialog
                    // name>_breadCrumb" and "_breadCrumbData" properties in place of the plain
                    // breadcrumb's names.
                    var breadcrumb = _modalDialog.breadCrumbControl;

                    // The items are cleared before the rebuild check, the same as in the plain
                    // breadcrumb branch.
                    breadcrumb.ClearItems();
                    // This lookup runs before the first-build check because both the rebuild step
                    // and the selection restore read it.
                    _myFieldsXml = _wizardEventXml == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='myfields']");



                    //this is for building BreadCrumb control contorl first time  
                    if (!breadcrumb.BreadCrumbBuild)
                    {
                        // Unlike the breadcrumb branch, the rebuild here does not require
                        // IsPlainBreadCrumbControl.
                        if (_myFieldsXml != null)
                        {
                            var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "']");
                            // A missing "<name>", "<name>_breadCrumb" or "<name>_breadCrumbData"
                            // property gives a null value here.
                            var myField1 = myField == null ? null : myField.Element("Value");
                            var myField2 = _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumb']") == null ? null : _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumb']").Element("Value");
                            XElement breadCrumbData = null;
                            // This holds the Value element of "<dialog name>_breadCrumbData", or
                            // null when the property or its Value is missing.
                            var BreadCrumbExpression = _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumbData']") == null ? null : _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumbData']").Element("Value");
                            if (BreadCrumbExpression != null)
                            {
                                // The Value's content is serialized and reparsed as the
                                // expression. This differs from the breadcrumb branch, which
                                // passes the Expression element directly.
                                var brdField = new ExpressionField(XElement.Parse(BreadCrumbExpression.GetContentXml()));

                                String val = brdField.Text;
                                if (!String.IsNullOrEmpty(val))
                                {
                                    // The expression text must be well-formed XML. An empty text
                                    // skips the rebuild.
                                    breadCrumbData = XElement.Parse(val);
                                }
                                if (breadCrumbData != null && breadCrumbData.HasElements)
                                {
                                    breadcrumb.BuildBreadCrumb(breadCrumbData);
                                    // Only the Value element is removed, not the property. A later
                                    // call then finds no Value, gets null, and does not rebuild
                                    // again.
                                    _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumbData']").Element("Value").Remove();
                                    if (breadcrumb.BreadCrumbBuild)
                                    {
                                        // If the flag is still set after the build, it is reset
                                        // and the method returns. That skips loading rows,
                                        // restoring the selection and setting ClearBreadCrumb.
                                        breadcrumb.BreadCrumbBuild = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // The breadcrumb's own Tag, not the dialog's, supplies Icon, CategoryIcon and
                    // Click.
                    var inputXml = XElement.Parse(breadcrumb.Tag.ToString());
                    if (breadcrumb != null)
                    {
                        var itemList = new List<BreadCrumbItemControl>();
                        BreadCrumbItemControl breadcrumbItem = null;

                        // The return controls are mapped before the breadcrumb items are built.
                        SetControlValuesForReturnControls(resultXml);
                        foreach (var element in resultXml.Elements())
                        {
                            // Rows are read the same way as in the breadcrumb branch, but without
                            // the Type-based icon choice.
                            var itemKey = element.Element("SmartObjectName") == null ? "" : element.Element("SmartObjectName").Value.ToTrimmedString();
                            var itemValue = element.Element("SmartObjectDisplayName") == null ? "" : element.Element("SmartObjectDisplayName").Value.ToTrimmedString();
                            var itemIcon = inputXml.Attribute("Icon") == null ? "" : inputXml.Attribute("Icon").Value.ToTrimmedString();
                            var itemDescription = element.Element("SmartObjectDescription") == null ? "" : element.Element("SmartObjectDescription").Value.ToTrimmedString();
                            var itemClick = inputXml.Attribute("Click") == null ? "" : inputXml.Attribute("Click").Value.ToTrimmedString();
                            var itemCategoryIcon = inputXml.Attribute("CategoryIcon") == null ? "" : inputXml.Attribute("CategoryIcon").Value.ToTrimmedString();
                            var itemParentCategory = element.Element("ParentCategory") != null ? element.Element("ParentCategory").Value.ToTrimmedString() : "";
                            var itemParentCategoryFullPath = element.Element("ParentCategoryFullPath") != null ? element.Element("ParentCategoryFullPath").Value.ToTrimmedString() : "";
                            var itemSOValue = element.Element("SmartObjectValue") != null ? element.Element("SmartObjectValue").Value.ToTrimmedString() : "";

                            #region DynamicCategory

                            //***if category, load the parent categories first, then the children
                            if (!string.IsNullOrEmpty(itemParentCategory))
                            {
                                // For category rows the parent category name becomes the display
                                // text, and the category icon replaces the item icon.
                                itemValue = itemParentCategory;
                                itemIcon = itemCategoryIcon;
                            }

                            if (!string.IsNullOrEmpty(itemParentCategoryFullPath))
                            {
                                // A category's full path becomes the item key.
                                itemKey = itemParentCategoryFullPath;
                            }

                            // For plain breadcrumbs the direct Key, Value, Description, Category
                            // and FullPath elements override the values above, untrimmed.
                            if (breadcrumb.IsPlainBreadCrumbControl)
                            {
                                if (element.Element("Key") != null)
                                {
                                    itemKey = element.Element("Key").Value;
                                }

                                if (element.Element("Value") != null)
                                {
                                    itemValue = element.Element("Value").Value;
                                }

                                if (element.Element("Description") != null)
                                {
                                    itemDescription = element.Element("Description").Value;
                                }

                                if (element.Element("Category") != null)
                                {
                                    itemParentCategory = element.Element("Category").Value;
                                }

                                if (element.Element("FullPath") != null)
                                {
                                    itemParentCategoryFullPath = element.Element("FullPath").Value;
                                }
                            }
                            #endregion

                            // The item is marked as a category when a parent category is present.
                            breadcrumbItem = new BreadCrumbItemControl(itemValue, itemKey, itemDescription, itemIcon, !string.IsNullOrEmpty(itemParentCategory), breadcrumb);

                            // The Tag is the parsed breadcrumb definition element.
                            breadcrumbItem.Tag = inputXml;

                            // Non-category rows, and all rows of a plain breadcrumb, are held back
                            // and added after the loop.
                            if (string.IsNullOrEmpty(itemParentCategory) || breadcrumb.IsPlainBreadCrumbControl)
                            {
                                if (inputXml.Attribute("Click") != null)
                                {
                                    breadcrumbItem.Selected += new EventHandler(GenericItemClicked);
                                }
                                itemList.Add(breadcrumbItem);
                            }
                            else
                            {
                                // The "breadcrumbvalue" marker, matched case-insensitively, turns
                                // a category row into a breadcrumb button.
                                if (itemSOValue.ToLowerInvariant().Equals("breadcrumbvalue"))
                                {
                                    breadcrumb.createButton(itemParentCategory, itemParentCategoryFullPath);
                                }
                                else
                                {
                                    // Other category rows drill down when selected and are added
                                    // right away, ahead of the held-back items.
                                    breadcrumbItem.Selected += new EventHandler(GenericItemDrillDown);
                                    breadcrumb.AddItem(breadcrumbItem);
                                }

                            }
                        }

                        // The held-back items are appended in their original row order.
                        foreach (BreadCrumbItemControl item in itemList)
                        {
                            breadcrumb.AddItem(item);
                        }

                        if (_myFieldsXml != null)
                        {
                            // The saved selection comes from "<name>_breadCrumb". A missing
                            // property gives null and no selection.
                            var myField = _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumb']") == null ? null : _myFieldsXml.XPathSelectElement("Property[Name='" + _modalDialog.Name + "_breadCrumb']").Element("Value");
                            if (myField != null)
                            {
                                // Every item whose data equals the saved value is selected.
                                var fieldValue = myField.Value;//This value is not stored in DB, since this value is hard coded, we cannont show teh breadcrum button here
                                foreach (var item in breadcrumb.Items)
                                {
                                    // This cast throws if the breadcrumb holds any item that is
                                    // not a BreadCrumbItemControl.
                                    var breadCrumbItem = (BreadCrumbItemControl)item;
                                    if (breadCrumbItem.SelectedItemData == fieldValue)
                                    {
                                        breadCrumbItem.SelectItem();
                                    }
                                }
                            }
                        }
                    }
                    // This runs only when the method did not return early after a rebuild.
                    breadcrumb.ClearBreadCrumb = true;
                }

                
            }
            // This is reached after any branch that did not return early, and also when the lookup
            // failed.
            if (!_controlFound)
            {
                // The message is formatted with the name after brace extraction, so it shows
                // "Grid1" rather than "{Grid1}".
                throw new Exception(string.Format(Resource.ControlNotFound, controlName));
            }
          
        }
    }
}
