/*
 * Applies the wizard's data mappings and control auto-hiding on smart wizard pages.
 * ProcessDataMapping takes a target written as a page name or a control name, optionally in
 * braces. It records a matching page in _pagesToHideOrShow, ordered by PageIndex through
 * SortPagesList. It then computes a value from the source, either from a comparison or from a
 * control's value. That value is applied as a page property, as a control property such as
 * IsRequired, Visibility or ObjectListBox height, or as a control value mapping. The counters
 * _dataMappingsToExecute and _methodsCompleted, together with _synchronousMappingsToExecute,
 * decide when the next queued mapping runs and when StopLoading is called. ShowOrHideControl
 * collapses a drop-down or list view that offers no real choice, toggles its required label and
 * linked controls, and shifts the margins and heights of the controls around it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.XML;
using Sourcecode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.Controls;
using System.Text.RegularExpressions;
using SourceCode.WebDesigner.Designer.Events.SmartWizard;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        #region Methods

        /// <summary>
        /// Controls Hide or Show for the specific control
        /// </summary>
        /// <param name="page">Page which the control is on</param>
        /// <param name="control">Control which needs to be hidden or shown</param>
        /// <param name="wizardControl">XElement of the wizard control which contains data about the control</param>
        private void ShowOrHideControl(SmartWizardPage page, FrameworkElement control, XElement wizardControl, bool autoHideIfNoItems)
        {
            // Auto-hide defaults to on, and only an AutoHideControls attribute on the wizard
            // control element can switch it off.
            bool autoHideControls = true;
            if (wizardControl != null && wizardControl.Attribute("AutoHideControls") != null)
            {
                // bool.TryParse writes false when parsing fails, so a present but unparsable value
                // such as "yes" also turns auto-hide off.
                bool.TryParse(wizardControl.Attribute("AutoHideControls").Value, out autoHideControls);
            }

            // With auto-hide off the method leaves before ClearItems or any visibility or layout
            // change runs.
            if (!autoHideControls)
            {
                return;
            }

            // This flag starts true and flips to false once a bread crumb, list view, object list
            // box or filter control is met in the loop, which switches layout handling to the
            // resize branch that ends the loop.
            bool movePropertyAboveControls = true;
            XElement tagElement = null;
            bool hide = false;
            // A drop-down with exactly one item is hidden because there is nothing to choose; with
            // zero items it is hidden only when autoHideIfNoItems is set. For example, ItemCount 0
            // with the flag false leaves hide false, so the control is shown. Controls of any
            // other type also keep hide false and are made visible.
            if (control is DropDownCombo)
            {
                hide = (control as DropDownCombo).ItemCount == 1;

                //hide the controls which are linked to the drop down, when there are no items in it
                if (autoHideIfNoItems && (control as DropDownCombo).ItemCount == 0)
                {
                    hide = true;
                }

            }
            else if (control is ListView)
            {
                // The list view applies the same rule as the drop-down, counting the children of
                // its inner List panel.
                hide = (control as ListView).List.Children.Count == 1;

                //hide the controls which are linked to the list view, when there are no items in it
                if (autoHideIfNoItems && (control as ListView).List.Children.Count == 0)
                {
                    hide = true;
                }
            }

            //Clear any existing linked items if this is a ddlist or list
            ClearItems(control.Tag.ToString(), control.Name);

            // ClearItems has already run at this point. If the visibility already matches the
            // decision, the method stops here so that the margin and height shifts below are not
            // applied a second time.
            if (hide && control.Visibility == Visibility.Collapsed)
            {
                return;
            }
            else if (!hide && control.Visibility == Visibility.Visible)
            {
                return;
            }

            if (hide)
            {
                control.Visibility = Visibility.Collapsed;
            }
            else
            {
                control.Visibility = Visibility.Visible;
            }

            // Walks the page's controls in child order, adjusting labels, linked controls and the
            // layout of neighbours to match the new visibility.
            foreach (FrameworkElement otherControl in page.Controls.Children)
            {
                if (otherControl.Equals(control))
                {
                    continue;
                }

                //Check if this is the "required" label for the current control, and if so - hide it as well. The required labels naming convention is the name of control + "_required"
                if (otherControl.Name.Equals(control.Name + _requiredName))
                {
                    // The required label mirrors the visibility of its control.
                    if (hide)
                    {
                        otherControl.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        otherControl.Visibility = Visibility.Visible;
                    }
                }

                //No need to check of the required label
                if (otherControl.Name.EndsWith(_requiredName))
                {
                    // Required labels are skipped before their Tag is parsed, so they are never
                    // moved or resized.
                    continue;
                }

                // The Tag's string form must be XML, because XElement.Parse throws on other text
                // and ToString throws on a null Tag.
                tagElement = XElement.Parse(otherControl.Tag.ToString());

                // Controls whose LinkedToControl attribute names this control follow its
                // visibility and skip the layout adjustment below.
                if (tagElement.Attribute("LinkedToControl") != null && tagElement.Attribute("LinkedToControl").Value.Equals(control.Name))
                {
                    if (hide)
                    {
                        otherControl.Visibility = Visibility.Collapsed;                        
                    }
                    else
                    {
                        otherControl.Visibility = Visibility.Visible;
                    }

                    continue;
                }

                if (otherControl is BreadCrumbControl || otherControl is ListView || otherControl is ObjectListBox || otherControl is FilterControl)
                {
                    movePropertyAboveControls = false;
                }

                //No need to change the height of the list view control (this has extra functionaltiy we dont want to break)
                if (!autoHideIfNoItems)
                {
                    // Layout is only shifted when autoHideIfNoItems is false; the empty-list case
                    // changes visibility alone.
                    if (!movePropertyAboveControls)
                    {
                        double height = 0;

                        if (hide)
                        {
                            // The list-like control absorbs the freed space plus the 5-unit gap.
                            // For example, hiding a 30-high control beside a 200-high list gives
                            // 200 + 30 + 5 = 235, and showing it again gives 235 - 30 - 5 = 200.
                            height = otherControl.Height + control.Height + 5;
                        }
                        else
                        {
                            height = otherControl.Height - control.Height - 5;
                        }

                        otherControl.Height = height;

                        // The object list box's inner scroller is kept 110 smaller than the new
                        // outer height.
                        if (otherControl is ObjectListBox)
                        {
                            (otherControl as ObjectListBox).Scroller.Height = height - 110;
                        }

                        if (hide)
                        {
                            // When hiding, this control takes the hidden control's top margin and
                            // moves into the vacated slot. When showing, it moves down by the
                            // control's height plus 5; for example, a top of 40 with a 30-high
                            // control becomes 75.
                            otherControl.Margin = new Thickness(otherControl.Margin.Left, control.Margin.Top, otherControl.Margin.Right, otherControl.Margin.Bottom);
                        }
                        else
                        {
                            otherControl.Margin = new Thickness(otherControl.Margin.Left, otherControl.Margin.Top + control.Height + 5, otherControl.Margin.Right, otherControl.Margin.Bottom);
                        }

                        otherControl.UpdateLayout();

                        // Only the first list-like control met is resized, and the break leaves
                        // every later control untouched.
                        break;
                    }
                    else
                    {
                        // Ordinary controls met before any list-like control get only the margin
                        // shift, using the same rule as above.
                        if (hide)
                        {
                            otherControl.Margin = new Thickness(otherControl.Margin.Left, control.Margin.Top, otherControl.Margin.Right, otherControl.Margin.Bottom);
                        }
                        else
                        {
                            otherControl.Margin = new Thickness(otherControl.Margin.Left, otherControl.Margin.Top + control.Height + 5, otherControl.Margin.Right, otherControl.Margin.Bottom);
                        }

                        otherControl.UpdateLayout();
                    }
                }
            }
            // Re-measures this wizard page instance after the child changes.
            UpdateLayout();
        }
        
        /// <summary>
        /// Sets control values for return controls
        /// </summary>
        /// <param name="resultXml">The result XML.</param>
        private void SetControlValuesForReturnControls(XElement resultXml)
        {
            string controlName;

            // Only second-level elements are read, meaning children of the result's top-level
            // elements that carry a ReturnControl attribute. Each one's text becomes the value of
            // the named control.
            foreach (XElement rootElement in resultXml.Elements())
            {
                foreach (XElement element in rootElement.Elements().Where(el => el.Attribute("ReturnControl") != null))
                {
                    // GetControlName writes its match flag into the shared field
                    // _controlNameMatched on every call.
                    controlName = GetControlName(element.Attribute("ReturnControl").Value, out _controlNameMatched);

                    // An empty separator is passed, so the element text is used as one value.
                    SetControlValueDataMapping(controlName, element.Value, "");
                }
            }
        }
        
        /// <summary>
        /// Processes the data mapping.
        /// </summary>
        /// <param name="sourceObject">The source object.</param>
        /// <param name="targetObject">The target object.</param>
        /// <param name="propertyType">Type of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="valueSeparator">The value separator.</param>
        private void ProcessDataMapping(string sourceObject, string targetObject, string propertyType, string propertyValue, string valueSeparator, string appendText)
        {
            // Counts this mapping as in flight; the matching decrement near the end feeds the
            // StopLoading check.
            _dataMappingsToExecute++;
            // The lookbehind and lookahead capture the text between the first "{" and the last "}"
            // without the braces. For example, "{Page2}" yields "Page2", and the greedy ".*" turns
            // "{a}x{b}" into "a}x{b".
            string pattern = @"(?<={).*(?=})";

            Match match = Regex.Match(targetObject, pattern);

            if (match.Success)
            {
                targetObject = match.Value;
            }

            // If the target names a page (case-insensitive), that page is recorded once in
            // _pagesToHideOrShow. The first page is added directly, later ones are placed by
            // PageIndex, and a page already present is left alone.
            foreach (IWizardControl page in _pages)
            {
                if (page is SmartWizardPage)
                {
                    SmartWizardPage currentPage = page as SmartWizardPage;

                    if (currentPage.PageName.Equals(targetObject, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (_pagesToHideOrShow.Contains(currentPage))
                        {
                            break;
                        }

                        if (_pagesToHideOrShow.Count == 0)
                        {
                            _pagesToHideOrShow.Add(currentPage);
                            break;
                        }

                        SortPagesList(currentPage);
                        break;
                    }
                }
            }

            // Becomes true when the property is applied to a recorded page, which skips the
            // control search below.
            bool setByOtherProcess = false;

            string processedValue = string.Empty;

            // Sources containing "==" or "!=" are evaluated as a comparison. Any other source has
            // its braces stripped and is read as a control value, with propertyValue passed along.
            if (sourceObject.Contains("==") || sourceObject.Contains("!="))
            {
                //evaluate any comparison logic
                processedValue = EvaluateComparison(sourceObject, true).ToTrimmedString();
            }
            else
            {
                //process any erroneous values (for some reason, one of the property values returns the {?xxx?} around the control name - unlike any other)
                match = Regex.Match(sourceObject, pattern);
                if (match.Success)
                {
                    sourceObject = match.Value;
                }

                processedValue = GetControlValue(sourceObject, propertyValue);
            }

            // A non-empty propertyType means a property is set on a page or control; otherwise the
            // value is mapped into the target control.
            if (!string.IsNullOrEmpty(propertyType))
            {
                if (_pagesToHideOrShow != null && _pagesToHideOrShow.Count > 0)
                {
                    if (_pagesToHideOrShow != null)
                    {
                        foreach (IWizardControl page in _pagesToHideOrShow)
                        {
                            SmartWizardPage pageToHideOrShow = page as SmartWizardPage;

                            if (pageToHideOrShow.PageName.Equals(targetObject, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The matching page receives this page's _pagesToHideOrShow before
                                // its property is set through SetValue on its runtime type.
                                // appendText is not added on this path.
                                pageToHideOrShow.PagesToHideOrShow = _pagesToHideOrShow;

                                SetValue(page.GetType(), page, propertyType, processedValue);
                                setByOtherProcess = true;
                                break;
                            }
                        }
                    }
                }

                if (!setByOtherProcess)
                {
                    // Every smart wizard page is searched with FindName and the loop does not
                    // break, so each page holding a control with the target name is updated.
                    foreach (IWizardControl page in _pages)
                    {
                        if (page is SmartWizardPage)
                        {
                            SmartWizardPage currentPage = page as SmartWizardPage;

                            FrameworkElement control = currentPage.FindName(targetObject) as FrameworkElement;

                            if (control != null)
                            {
                                // IsRequired acts only when the value parses as a bool; anything
                                // else changes nothing.
                                if (propertyType.ToLower().Equals("isrequired"))
                                {
                                    bool actualValue = false;

                                    if (bool.TryParse(processedValue, out actualValue))
                                    {
                                        if (control.Tag != null)
                                        {
                                            // The Required attribute is updated only if it already
                                            // exists. The parsed XElement is stored back as the
                                            // Tag, and its ToString still yields XML for later Tag
                                            // parsing.
                                            XElement xmlControl = XElement.Parse(control.Tag.ToString());
                                            if (xmlControl.Attribute("Required") != null)
                                            {
                                                xmlControl.Attribute("Required").Value = actualValue.ToString();
                                            }

                                            control.Tag = xmlControl;

                                            checkIfControlIsRequired(xmlControl, true);
                                        }
                                    }
                                }
                                else if (propertyType.ToLower().Equals("visibility"))
                                {
                                    // appendText is added before the comparison. Any value other
                                    // than "collapsed" (case-insensitive) shows the control, so
                                    // "Hidden" makes it Visible.
                                    if (!string.IsNullOrEmpty(appendText))
                                    {
                                        processedValue += appendText;
                                    }

                                    if (processedValue.ToLowerInvariant().Equals("collapsed"))
                                    {
                                        control.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        control.Visibility = Visibility.Visible;
                                    }

                                    //Set the required label visibility as well
                                    FrameworkElement requiredObject = currentPage.FindName(targetObject + _requiredName) as FrameworkElement;
                                    if (requiredObject != null)
                                    {
                                        requiredObject.Visibility = control.Visibility;
                                    }

                                    control.UpdateLayout();
                                    this.UpdateLayout();
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(appendText))
                                    {
                                        processedValue += appendText;
                                    }

                                    // Only controls whose exact type is ObjectListBox take this
                                    // branch. long.Parse throws on text that is not an integer.
                                    // The outer height adds _mappingGridAddHeight and the scroller
                                    // height subtracts _mappingGridRemoveHeight.
                                    if (propertyType.ToLower().Equals("height") && control.GetType() == typeof(ObjectListBox))
                                    {
                                        long height = long.Parse(processedValue);

                                        (control as ObjectListBox).Height = height + _mappingGridAddHeight;
                                        (control as ObjectListBox).Scroller.Height = height - _mappingGridRemoveHeight;
                                        control.UpdateLayout();
                                        this.UpdateLayout();
                                    }
                                    else
                                    {
                                        // Any other property is set by name through SetValue,
                                        // using the control's runtime type.
                                        SetValue(GetControlType(control), control, propertyType, processedValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if(!string.IsNullOrEmpty(sourceObject))
            {
                // With no propertyType and a non-empty source, the value is written into the
                // target control. The separator is passed on for controls that take several
                // values.
                if (!string.IsNullOrEmpty(appendText))
                {
                    processedValue += appendText;
                }

                //matches controls - sets data mapping
                SetControlValueDataMapping(targetObject, processedValue, valueSeparator);
            }
            

            // The mapping is finished: it leaves the in-flight count and adds to the completed
            // count.
            _dataMappingsToExecute--;
            _methodsCompleted++;

            // Queued synchronous mappings run next, and the return skips the StopLoading check.
            // StopLoading can therefore only be reached from a call that finds the queue empty.
            if (_synchronousMappingsToExecute.Count > 0)
            {
                ProcessSynchronousMappingsToExecute();
                return;                
            }

            // Loading ends once at least four methods have completed and no mapping is in flight.
            if (_methodsCompleted >= 4 && _dataMappingsToExecute == 0)
            {
                StopLoading();
            }


        }

        /// <summary>
        /// Sorts the pages list.
        /// </summary>
        /// <param name="pageToInsert">The page to insert.</param>
        private void SortPagesList(SmartWizardPage pageToInsert)
        {
            // Keeps _pagesToHideOrShow ordered by PageIndex. For example, inserting index 4 into
            // [1, 3, 5] places it before 5; an equal index lands after the existing page, and the
            // largest index is appended.
            bool insertedDueToOrder = false;

            foreach (SmartWizardPage page in _pagesToHideOrShow)
            {
                //if the page does not exist in the list - insert it according to its index, so the pages are displayed in the correct order
                if (pageToInsert.PageIndex < page.PageIndex)
                {
                    insertedDueToOrder = true;
                    // The break right after Insert stops the enumeration from continuing over the
                    // changed collection.
                    _pagesToHideOrShow.Insert(_pagesToHideOrShow.IndexOf(page), pageToInsert);
                    break;
                }
            }

            if (!insertedDueToOrder)
            {
                _pagesToHideOrShow.Add(pageToInsert);
            }
        }

        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        private Type GetControlType(FrameworkElement control)
        {
            // Returns the runtime type, which SetValue uses to look up the property by name.
            return control.GetType();
        }

        /// <summary>
        /// Gets the friendly type of the control (eg. Listbox, textbox, label, etc)
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        private string GetControlFriendlyType(FrameworkElement control)
        {
            // "required" is returned when the control is null or its Tag element name matches none
            // of the cases below.
            string type = "required";
    
            if (control != null)
            {
                // The Tag is parsed as XML, and its root element name picks a localized label.
                // Three names map to the textbox label, three to the list box label and three to
                // the drop-down label.
                switch (XElement.Parse(control.Tag.ToTrimmedString()).Name.ToTrimmedString())
                {    
                    case "TextBox":
                        type = Resource.General_Textbox;
                        break;
                    case "K2ReturnMapping":
                        type = Resource.General_Textbox;
                        break;
                    case "K2DatePicker":
                        type = Resource.General_DatePicker;
                        break;
                    case "K2TextBox":
                        type = Resource.General_Textbox;
                        break;
                    case "RadioButton":
                        type = Resource.General_Radiobutton;
                        break;
                    case "CheckBox":
                        type = Resource.General_Checkbox;
                        break;
                    case "ListBox":
                        type = Resource.General_Listbox;
                        break;
                    case "TreeView":
                        type = Resource.General_Listbox;
                        break;
                    case "ComboBox":
                        type = Resource.General_DropDown;
                        break;
                    case "K2ComboBox":
                        type = Resource.General_DropDown;
                        break;
                    case "K2ReferenceList":
                        type = Resource.General_DropDown;
                        break;
                    case "BreadCrumb":
                        type = Resource.General_Listbox;
                        break;
                }
            }
            return type;
        }
        #endregion
    }
}
