/*
 * Routes user actions on wizard controls (combo boxes, breadcrumbs, toggles, check boxes, buttons)
 * into named wizard events, and reads and writes control values for those events. Most handlers
 * call HandleGenericEvent, which checks the ignore list and any confirmation text and then calls
 * HandleWizardEvent. HandleWizardEvent looks up the control name plus suffix in _actionMappings,
 * splits the comma-separated event names, finds each one under /SmartWizard/Events and sends it to
 * the SmartObject or data mapping handler. getControlValue and resolveValue read values by control
 * type or by reflection, and setValue writes them on the page dispatcher.
 * DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes carries a check box's state into the
 * controls whose Required or IsEnabled attribute names it. State shared across calls includes the
 * combo box and breadcrumb flags, the per-page last crumb and the sets of toggled-out controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using DatePicker = SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker;

namespace SourceCode.Workflow.SmartWizards.Framework
{
    public sealed partial class SmartWizardRendering : IDisposable
    {
        #region Event Handlers
        /// <summary>
        /// Works together with k2combobox_SelectionChanged. If that handler already ran the mapped
        /// events for this pick, it left _hasFiredSelectionChangedOnComboBox set, so closing the
        /// drop-down only clears the flag and the events do not run twice. Otherwise, for example
        /// when the user closes the list on the item that was already selected, the events run
        /// here, provided an item is selected.
        /// </summary>
        private void k2combobox_DropDownClosed(object sender, EventArgs e)
        {
            if(_hasFiredSelectionChangedOnComboBox)
            {
                _hasFiredSelectionChangedOnComboBox = false;

                return;
            }

            // The sender must be a K2ReferencesComboBox; any other type makes this cast throw
            // InvalidCastException.
            if (((K2ReferencesComboBox)sender).SelectedItem != null)
            {
                HandleGenericEvent((FrameworkElement)sender, "");
            }
        }

        /// <summary>
        /// Runs the "_Drilldown" action mapped to the breadcrumb. _isHandlingBreadcrumb is shared
        /// with breadCrumb_SelectedItemChanged, so while it is set, neither handler acts on change
        /// events raised during this one, including any that follow the SelectedItem reset below.
        /// </summary>
        void breadCrumb_SelectedCrumbChanged(object sender, EventArgs e)
        {
            if (_isHandlingBreadcrumb)
                return;
            _isHandlingBreadcrumb = true;
            HandleGenericEvent((FrameworkElement)sender, "_Drilldown");
            //Nullify so that the crumb doesn't show the Selected Item by default - Resets the crumb
            ((BreadCrumb)sender).SelectedItem = null;
            _isHandlingBreadcrumb = false;
        }

        /// <summary>
        /// Fires the breadcrumb's plain action only when the user picks a different, non-root item
        /// that either cannot be drilled into or sits in a folder breadcrumb. Drill-down items are
        /// left to the "_Drilldown" action. Example: on page "P1" the first call seeds P1 -&gt;
        /// "Root"; picking item "A" with AllowDrillDown false stores P1 -&gt; "A" and runs the
        /// action; picking "A" again does nothing.
        /// </summary>
        void breadCrumb_SelectedItemChanged(object sender, EventArgs e)
        {
            if (_isHandlingBreadcrumb)
                return;
            _isHandlingBreadcrumb = true;
            BreadCrumb breadCrumb = sender as BreadCrumb;

            // Each page name is seeded with "Root", so the first real selection on a page always
            // counts as a change.
            if (!_previouslySelectedCrumbItem.ContainsKey(_currentPageName))
            {
                _previouslySelectedCrumbItem.Add(_currentPageName, "Root");
            }
            // The item's Tag must be a Crumb when it is not null, or the cast throws. Root items
            // are excluded whether they are recognised by the item Id or by the Crumb Id.
            if (breadCrumb.SelectedItem != null
                && _previouslySelectedCrumbItem[_currentPageName] != breadCrumb.SelectedItem.Id
                && breadCrumb.SelectedItem.Id != "Root"
                && breadCrumb.SelectedItem.Tag != null
                && ((Crumb)breadCrumb.SelectedItem.Tag).Id != "Root")
            {
                if (breadCrumb.SelectedItem.AllowDrillDown == false || breadCrumb.IsFolderBreadCrumb)
                {
                    _previouslySelectedCrumbItem[_currentPageName] = breadCrumb.SelectedItem.Id;
                    HandleGenericEvent(sender as FrameworkElement, "");
                }
            }
            _isHandlingBreadcrumb = false;
        }

        /// <summary>
        /// Checks if the list control is being used in a mapping.
        /// This helps determine what the Changed event will do later. 
        /// </summary>
        /// <param name="controlName"></param>
        /// <returns></returns>
        private bool checkIfListControlIsLinkedToSmartObjectMappings(string controlName)
        {
            // Reports true as soon as one child of /SmartWizard/SmartObjectMappings has a Method
            // element whose ListControl attribute, once its tokens are resolved, equals
            // controlName exactly. The comparison is ordinal and case-sensitive. Mappings without
            // a Method or ListControl are skipped, and a missing SmartObjectMappings node gives
            // false.
            bool result = false;
            string xpath = "/SmartWizard/SmartObjectMappings";
            XPathNavigator node = _xpathnavigator.SelectSingleNode(xpath);
            if (node != null)
            {
                // The selected node is parsed again from its OuterXml so its children can be
                // walked with LINQ to XML.
                XElement smartObjectMappings = XElement.Parse(node.OuterXml);
                foreach (var smartObjectMapping in smartObjectMappings.Elements())
                {
                    XElement method = smartObjectMapping.Element("Method");
                    if (method == null)
                        continue;
                    if (method.Attribute("ListControl") != null)
                    {
                        if (ResolveTokenizedControlName(method.Attribute("ListControl").Value, false, null).Equals(controlName))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for whatever parts are pasted.
        /// </summary>
        private K2FieldPart[] k2box_FieldPartsPasted(object sender, K2FieldPart[] parts)
        {
            return null;
        }

        /// <summary>
        /// Rejects every drag over the box. Marking the event handled stops later handlers on the
        /// route, unless they were registered for handled events, from setting another effect.
        /// </summary>
        private void k2box_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Clearing the flag first means that a change that only removes items (AddedItems empty)
        /// leaves it false. The next DropDownClosed then runs the events itself if an item is still
        /// selected.
        /// </summary>
        private void k2combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // reset the negative action taken by K2ComboBox.DroppdownClosed event handler
            //This is so that the single and double click of the combobox is handled properly.
            _hasFiredSelectionChangedOnComboBox = false;

            if (e.AddedItems.Count > 0)
            {
                _hasFiredSelectionChangedOnComboBox = true;
                HandleGenericEvent((FrameworkElement)sender, "");
            }

        }



        /// <summary>
        /// When checked, ToggleControls are shown and InitialControls are hidden; when unchecked,
        /// the reverse. Each hidden control goes into _untoggledControlsToIgnore and its name into
        /// _untoggledControlsToIgnoreNames, and each shown control is taken out of both, so
        /// MustSaveControl skips whatever the toggle has hidden. IsChecked.Value throws
        /// InvalidOperationException if the toggle is in the indeterminate null state.
        /// </summary>
        public void DoControlVisibilityToggles(K2Toggle toggleControl)
        {
            if (toggleControl.IsChecked.Value)
            {
                foreach (FrameworkElement toggledControl in toggleControl.ToggleControls)
                {
                    toggledControl.Visibility = Visibility.Visible;
                    _untoggledControlsToIgnore.Remove(toggledControl);
                    _untoggledControlsToIgnoreNames.Remove(toggledControl.Name);
                }
                foreach (FrameworkElement initialControl in toggleControl.InitialControls)
                {
                    initialControl.Visibility = Visibility.Collapsed;
                    _untoggledControlsToIgnore.Add(initialControl);
                    // InitialControls hidden here are added to both the control set and the
                    // name set, so the two sets match.
                    _untoggledControlsToIgnoreNames.Add(initialControl.Name);
                }
            }
            else
            {
                foreach (FrameworkElement toggledControl in toggleControl.ToggleControls)
                {
                    toggledControl.Visibility = Visibility.Collapsed;
                    _untoggledControlsToIgnore.Add(toggledControl);
                    _untoggledControlsToIgnoreNames.Add(toggledControl.Name);
                }
                foreach (FrameworkElement initialControl in toggleControl.InitialControls)
                {
                    initialControl.Visibility = Visibility.Visible;
                    _untoggledControlsToIgnore.Remove(initialControl);
                    _untoggledControlsToIgnoreNames.Remove(initialControl.Name);
                }
            }

            // Raised only after every visibility change above, so subscribers see the final
            // layout. The null check skips the call when nothing is subscribed.
            if (ControlsToggled != null)
            {
                ControlsToggled(this, new EventArgs());
            }
        }

        /// <summary>
        /// Method to determine whether or not to save the control.
        /// </summary>
        /// <param name="control">Control to determine whether or not to save.</param>
        public bool MustSaveControl(FrameworkElement control)
        {
            // Checks the control's own Visibility property, not IsVisible. A control that is
            // itself Visible but sits inside a collapsed parent, and is not in the ignore set, is
            // still reported as savable.
            if (_untoggledControlsToIgnore.Contains(control) || control.Visibility == Visibility.Collapsed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After updating visibility, runs the toggle's "_OnToggled" action if one is mapped.
        /// HandleWizardEvent removes "_OnToggled" keys from _actionMappings before running them, so
        /// this action runs at most once; later checks find no key and only toggle visibility.
        /// </summary>
        public void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            K2Toggle toggleControl = sender as K2Toggle;
            DoControlVisibilityToggles(toggleControl);

            if (_actionMappings.ContainsKey(toggleControl.Name + "_OnToggled"))
            {
                HandleGenericEvent(toggleControl, "_OnToggled");
            }

        }

        /// <summary>
        /// Unchecking only updates visibility; no action mapping is consulted.
        /// </summary>
        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            K2Toggle toggleControl = sender as K2Toggle;
            DoControlVisibilityToggles(toggleControl);
        }

        /// <summary>
        /// For code that can be moved to javascript in the 
        /// checkbox "Checked" event.
        /// </summary>
        /// <param name="control"></param>
        public void RunCheckboxClick(FrameworkElement control)
        {

            // A check box's checked action is mapped under its bare name, while the unchecked
            // action uses the "_Uncheck" suffix, which also keys the ignore list inside
            // HandleGenericEvent.
            if (_actionMappings.ContainsKey(control.Name))
            {
                HandleGenericEvent(control, "");
            }
        }

        /// <summary>
        /// For code that can be moved to javascript in the 
        /// checkbox "Unchecked" event.
        /// </summary>
        /// <param name="control"></param>
        public void RunCheckboxUncheckClick(FrameworkElement control)
        {
            if (_actionMappings.ContainsKey(control.Name + "_Uncheck"))
            {
                HandleGenericEvent(control, "_Uncheck");
            }
        }

        /// <summary>
        /// When an action is mapped, HandleGenericEvent has already carried the box state into its
        /// linked controls, so the call on the next line runs that propagation a second time. When
        /// no action is mapped, it runs only there.
        /// </summary>
        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            RunCheckboxUncheckClick((sender as FrameworkElement));
            DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(sender, (sender as Control).Dispatcher);
        }

        /// <summary>
        /// Same order as the unchecked handler: mapped action first, then the state propagation to
        /// linked Required and IsEnabled controls.
        /// </summary>
        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            RunCheckboxClick((sender as FrameworkElement));
            DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(sender, (sender as Control).Dispatcher);
        }

        /// <summary>
        /// This is the code that is executed when a K2Button is clicked.
        /// </summary>
        /// <param name="sender">Designer Button</param>
        /// <param name="e">event params</param>
        public void generic_k2buttonHandler(object sender, EventArgs e)
        {
            // Unlike HandleGenericEvent, this handler uses the bare control name, never asks for
            // confirmation text and does not propagate check box state.
            FrameworkElement control = (FrameworkElement)sender;
            // Check if event must be handled, only proceed if not
            if (!_ignoreClickEventControls.Contains(control.Name))
            {
                // Controls without configured busy text pass an empty string.
                string busyText = _controlsWithBusyText.ContainsKey(control) ? _controlsWithBusyText[control] : string.Empty;
                HandleWizardEvent(control.Name, busyText);
            }
        }

        /// <summary>
        /// Default event handler used when a generic K2Button is clicked.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The event argument.</param>
        public void generic_ControlHandler(object sender, RoutedEventArgs e)
        {
            // Uses no suffix, so the action mapped under the control's plain name runs.
            HandleGenericEvent(sender as FrameworkElement, "");
        }

        /// <summary>
        /// Handles an event for a control.
        /// </summary>
        /// <param name="control">The particular control instance.</param>
        /// <param name="eventSuffix">An event handler name specified in XML.</param>
        private void HandleGenericEvent(FrameworkElement control, string eventSuffix)
        {
            // Check if event must be handled, only proceed if not
            if (!_ignoreClickEventControls.Contains(control.Name + eventSuffix))
            {
                // The ignore list was checked with name plus suffix, so one event of a control can
                // be ignored while its others still run, for example "chk1_Uncheck" but not
                // "chk1".
                string busyText = _controlsWithBusyText.ContainsKey(control) ? _controlsWithBusyText[control] : string.Empty;

                // Check if the control is a K2Button with a confirmation message
                if (control is Button && _buttonsWithConfirmText.ContainsKey((Button)control))
                {
                    // Get confirmation
                    bool confirmed = (_wizardpages[_currentPageName] as ISmartWizardPage).GetConfirmation(_buttonsWithConfirmText[(Button)control]);

                    // When confirmed, handle the generic event and exit
                    if (confirmed)
                    {
                        // A confirmed button runs its plain-name action without the suffix. If the
                        // user declines, nothing runs and the method simply ends.
                        HandleWizardEvent(control.Name, busyText);
                        DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(control, (control as Control).Dispatcher);
                        return;
                    }
                }
                // Otherwise handle the event normally
                else
                {
                    // Records the control in the listControl field before handling. Only this
                    // branch does so; the confirmation branch leaves the field as it was.
                    listControl = control;
                    HandleWizardEvent(control.Name + eventSuffix, busyText);
                    DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(control, (control as Control).Dispatcher);
                }
            }
        }

        /// <summary>
        /// Raise relevant events for a wizard event.
        /// </summary>
        /// <param name="eventName">Name of event to handle.</param>
        public void HandleWizardEvent(string eventName, string busyText)
        {
            // The dispatcher of the current page is handed to the SmartObject and data mapping
            // handlers and is used by the catch block to show errors. It stays null when no page
            // is current, and then errors are dropped silently.
            Dispatcher dispatcher = null;
            try
            {
                if (string.IsNullOrEmpty(eventName))
                    return;

                if (!string.IsNullOrEmpty(_currentPageName))
                {
                    dispatcher = (_wizardpages[_currentPageName] as ISmartWizardPage).Dispatcher;
                }

                if (_actionMappings.ContainsKey(eventName))
                {
                    _authErrorThrown = false;
                    _errorOccured = false;
                    // A mapping value is a comma-separated list of event names. For example,
                    // "LoadList, FillText" runs two events in that order, and each name is trimmed
                    // before lookup.
                    string[] events = _actionMappings[eventName].Split(',');
                    // "_OnToggled" mappings are removed before their events run, so later toggles
                    // no longer find them. This is the one-shot behaviour that
                    // toggleButton_Checked relies on.
                    if (eventName.EndsWith("_OnToggled"))
                    {
                        _actionMappings.Remove(eventName);
                    }

                    foreach (string strevent in events)
                    {
                        // Both error flags are reset for each mapped event. If _errorOccured
                        // becomes set while an event runs, the remaining events in the list are
                        // skipped.
                        if (_errorOccured)
                            break;
                        string xpath = "/SmartWizard/Events/Event[@Name='" + strevent.Trim() + "']";
                        XPathNavigator eventToHandle = _xpathnavigator.SelectSingleNode(xpath);

                        if (eventToHandle != null)
                        {
                            string eventType = eventToHandle.GetAttribute("Type", "");
                            string target = eventToHandle.GetAttribute("Target", "");
                            // Event definitions lacking a Type or Target are skipped. The switch
                            // compares lower-cased types, so "SmartObjectMapping" and
                            // "smartobjectmapping" both match, and unknown types are ignored.
                            if (string.IsNullOrEmpty(eventType) || string.IsNullOrEmpty(target))
                                continue;
                            switch (eventType.ToLower())
                            {
                                case "smartobjectmapping":
                                    SmartObjectHandler(target, busyText, dispatcher);
                                    break;
                                case "datamapping":
                                    DataMappingHandler(target, dispatcher);
                                    break;
                            }
                        }
                        else
                        {
                            // A name in the mapping with no matching Event element throws. Events
                            // earlier in the list have already run and are not undone.
                            throw new Exception(string.Format(Resource.EventNotFoundError, strevent.Trim(), eventName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the message on the current page and clears its busy indicator, both
                // through a synchronous Invoke on the page's dispatcher. With no current page or
                // dispatcher, the exception is swallowed.
                if (!string.IsNullOrEmpty(_currentPageName) && dispatcher != null)
                {
                    dispatcher.Invoke(new Action(() =>
                    {
                        (_wizardpages[_currentPageName] as ISmartWizardPage).ThrowError(ex.Message);
                        (_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, "");
                    }));
                }
            }
        }

        public string CreateSOConnection()
        {
            return DesignHelper.GetSmartObjectServerConnectionString();
        }

        /// <summary>
        /// Runs the value lookup on the given dispatcher, synchronously, and returns its result.
        /// Any exception, including the "control not found" error of the inner overload, becomes an
        /// empty string. returnValue is always false here, so list controls report the item id.
        /// </summary>
        public string getControlValue(string controlName, string returnPropery, Dispatcher dispatcher)
        {
            try
            {
                return (string)dispatcher.Invoke(new Func<string, string, string>((controlNameInner, returnPropertyInner) =>
                {
                    return getControlValue(controlNameInner, returnPropertyInner, false);
                }), controlName, returnPropery);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolution order: strip a leading "!", then treat an empty name with a property as a
        /// literal, then read a known control by its type, then read a wizard page by reflection,
        /// and otherwise throw. The result is then negated if it was prefixed and parses as a
        /// boolean. An empty or null result falls back to savedValues.
        /// </summary>
        public string getControlValue(string controlName, string returnPropery, bool returnValue)
        {
            string reInt = "";
            bool prefix = false;

            //Checking if we are evaluating conditional base condition
            //it starts with an "!"
            if (controlName.StartsWith("!"))
            {
                prefix = true;
                controlName = controlName.Remove(0, 1);
            }

            // An empty control name with a property returns the property text itself. For example,
            // ("", "Hello") gives "Hello".
            if (string.IsNullOrEmpty(controlName) && !string.IsNullOrEmpty(returnPropery))
            {
                reInt = returnPropery;
            }
            else if (_controls.ContainsKey(controlName))
            {

                FrameworkElement element = _controls[controlName];
                Type controlType = element.GetType();

                // Matches references whose SystemName is the control name wrapped in braces. The
                // iterator is used only to decide whether a collapsed text box still reports its
                // text.
                XPathNodeIterator itref = _xpathnavigator.Select("/SmartWizard/References/Reference[@SystemName='{" + element.Name + "}']");

                //If Element is collapsed, in most cases we want to return empty string 
                //however in some cases 
                //  a) the element is collapsed because it is enabled on some condition and it has default setting
                //  b) or element is collapsed beacuse its paraent control is collapsed
                //thus we do some processing to resolve the value
                if (element.Visibility == Visibility.Collapsed && controlType != typeof(K2TextBoxEx) && controlType != typeof(TextBox))
                {
                    return string.Empty;
                }
                // With no property name, each control type has a default value. A type that
                // matches no branch leaves reInt as "", which then goes through the savedValues
                // fallback.
                if (string.IsNullOrEmpty(returnPropery))
                {
                    if (controlType == typeof(K2TextBoxEx))
                    {

                        //if element is collapsed just return empty string
                        if (element.Visibility == Visibility.Collapsed)
                        {
                            // A collapsed text box still reports its text when at least one
                            // reference points to it; otherwise it reports "".
                            if (!itref.MoveNext())
                                return string.Empty;
                        }

                        reInt = ((K2FieldPart)((K2TextBoxEx)element).K2Field).Text;

                    }
                    else if (controlType == typeof(TextBox))
                    {

                        //if element is collapsed just return empty string
                        if (element.Visibility == Visibility.Collapsed)
                        {
                            if (!itref.MoveNext())
                                return string.Empty;
                        }

                        reInt = ((TextBox)element).Text;
                    }
                    else if (controlType == typeof(Label))
                    {
                        reInt = ((Label)element).Content.ToString();
                    }
                    else if (controlType == typeof(CheckBox))
                    {
                        bool? check = ((CheckBox)element).IsChecked;
                        // An indeterminate (null) check state is reported as "False", the same as
                        // unchecked.
                        reInt = (check == true) ? "True" : "False";
                    }
                    else if (controlType == typeof(RadioButton))
                    {
                        bool? check = ((RadioButton)element).IsChecked;
                        reInt = (check == true) ? "True" : "False";
                    }
                    else if (controlType == typeof(Button))
                    {
                        reInt = ((Button)element).Content.ToString();
                    }
                    else if (controlType == typeof(K2Button))
                    {
                        reInt = ((K2Button)element).Content.ToString();
                    }
                    else if (controlType == typeof(ListBox))
                    {
                        object itemToRetrun = ((ListBox)element).SelectedItem;
                        // returnValue picks the item's value over its id. With no selection the
                        // result is null, which then triggers the savedValues fallback.
                        if (!returnValue)
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).id : null;
                        else
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).value : null;
                    }
                    else if (controlType == typeof(ComboBox))
                    {
                        object itemToRetrun = ((ComboBox)element).SelectedItem;
                        if (!returnValue)
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).id : null;
                        else
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).value : null;
                    }

                    else if (controlType == typeof(K2ReferencesComboBox))
                    {
                        K2ReferencesComboBox control = element as K2ReferencesComboBox;
                        object itemToRetrun = control.SelectedItem;
                        if (!returnValue)
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).id : control.DesignTimeValue;
                        else
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).value : control.DesignTimeValue;
                    }

                    else if (controlType == typeof(BreadCrumb))
                    {
                        BreadCrumb control = element as BreadCrumb;
                        // SelectedItem takes priority over SelectedCrumb. Without returnValue the
                        // Id is read; with it, the item's Item or the crumb's Text is read.
                        if (!returnValue)
                        {
                            if (control.SelectedItem != null)
                            {
                                reInt = control.SelectedItem.Id;
                            }
                            else if (control.SelectedCrumb != null)
                            {
                                reInt = control.SelectedCrumb.Id;
                            }
                        }
                        else if (control.SelectedItem != null)
                        {
                            reInt = control.SelectedItem.Item;
                        }
                        else if (control.SelectedCrumb != null)
                        {
                            reInt = control.SelectedCrumb.Text;
                        }
                        // A "Root" result is turned into null, so selecting the root counts as no
                        // selection. This comparison is case-sensitive, while the property branch
                        // below ignores case.
                        if (reInt == "Root")
                        {
                            reInt = null;
                        }
                    }
                    else if (controlType == typeof(ModalDialog))
                    {
                        // A modal dialog is read through its inner breadcrumb, with the same rules
                        // as a plain BreadCrumb.
                        BreadCrumb control = ((ModalDialog)element).BreadCrumbControl;
                        if (!returnValue)
                        {
                            if (control.SelectedItem != null)
                            {
                                reInt = control.SelectedItem.Id;
                            }
                            else if (control.SelectedCrumb != null)
                            {
                                reInt = control.SelectedCrumb.Id;
                            }
                        }
                        else if (control.SelectedItem != null)
                        {
                            reInt = control.SelectedItem.Item;
                        }
                        else if (control.SelectedCrumb != null)
                        {
                            reInt = control.SelectedCrumb.Text;
                        }
                        if (reInt == "Root")
                        {
                            reInt = null;
                        }
                    }
                    else if (controlType == typeof(K2ReferenceList) && ((K2ReferenceList)element).IsEnabled)
                    {
                        object itemToRetrun = ((K2ReferenceList)element).SelectedItem;
                        if (!returnValue)
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).id : null;
                        else
                            reInt = (itemToRetrun != null) ? ((WizardListItem)itemToRetrun).value : null;
                    }
                    else if (controlType == typeof(DatePicker))
                    {
                        // When the date is unset, Nullable<DateTime>.ToString returns "".
                        reInt = ((DatePicker)element).Value.ToString();
                    }
                    else if (controlType == typeof(TimePicker))
                    {
                        reInt = ((TimePicker)element).Time.ToString();
                    }
                    else if (controlType == typeof(JalteTecObjectPicker))
                    {
                        // Without returnValue the picker's SmartObjectName is read; with it, its
                        // SmartObjectDisplayName.
                        if (!returnValue)
                        {
                            reInt = ((JalteTecObjectPicker)element).SmartObjectName;
                        }
                        else
                        {
                            reInt = ((JalteTecObjectPicker)element).SmartObjectDisplayName;
                        }
                    }
                }
                else if (controlType == typeof(K2TextBoxEx) ||
                    controlType == typeof(TextBox) ||
                    controlType == typeof(Label) ||
                    controlType == typeof(CheckBox) ||
                    controlType == typeof(Button) ||
                    controlType == typeof(K2Button))
                {
                    // For these simple controls, the named property is read by reflection from the
                    // control itself.
                    reInt = resolveValue(controlType, element, returnPropery);
                }
                else if (controlType == typeof(DatePicker))
                {
                    DateTime? value = ((DatePicker)element).Value;
                    // value.GetType() on a nullable that holds a date reports DateTime, so
                    // returnPropery must name a DateTime property such as Day. An unset date gives
                    // null.
                    reInt = (value != null) ? resolveValue(value.GetType(), value, returnPropery) : null;
                }
                else if (controlType == typeof(ListBox))
                {
                    object selectedItem = ((ListBox)element).SelectedItem;
                    // For list-style controls, the property is read from the selected item object
                    // rather than from the control. With no selection the result is null.
                    reInt = (selectedItem != null) ? resolveValue(selectedItem.GetType(), selectedItem, returnPropery) : null;
                }
                else if (controlType == typeof(BreadCrumb))
                {
                    reInt = resolveValue(element.GetType(), element, returnPropery);
                    if (!string.IsNullOrEmpty(reInt) && reInt.Equals("root", StringComparison.InvariantCultureIgnoreCase))
                    {
                        reInt = null;
                    }
                }
                else if (controlType == typeof(ModalDialog))
                {
                    // Only "SelectedCrumbData", in any case, is supported on a modal dialog, and
                    // it is read from the inner breadcrumb. Any other property leaves reInt as "".
                    if (string.Equals(returnPropery, "SelectedCrumbData", StringComparison.OrdinalIgnoreCase))
                    {
                        reInt = resolveValue(((ModalDialog)element).BreadCrumbControl.GetType(), ((ModalDialog)element).BreadCrumbControl, returnPropery);
                        if (reInt == "Root")
                        {
                            reInt = null;
                        }
                    }
                }
                else if (controlType == typeof(ComboBox))
                {
                    object selectedItem = ((ComboBox)element).SelectedItem;
                    reInt = (selectedItem != null) ? resolveValue(selectedItem.GetType(), selectedItem, returnPropery) : null;
                }
                else if (controlType == typeof(K2ReferencesComboBox))
                {
                    object selectedItem = ((K2ReferencesComboBox)element).SelectedItem;
                    reInt = (selectedItem != null) ? resolveValue(selectedItem.GetType(), selectedItem, returnPropery) : null;
                }
                else if (controlType == typeof(K2ReferenceList) && ((K2ReferenceList)element).IsEnabled)
                {

                    object selectedItem = ((K2ReferenceList)element).SelectedItem;
                    reInt = (selectedItem != null) ? resolveValue(selectedItem.GetType(), selectedItem, returnPropery) : null;
                }
                else if (controlType == typeof(JalteTecObjectPicker))
                {
                    reInt = resolveValue(element.GetType(), element, returnPropery);
                }
                else
                {
                    reInt = resolveValue(element.GetType(), element, returnPropery);
                }
            }
            else if ((_xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage[@Name='" + controlName + "']")) != null)
            {
                FrameworkElement page = _wizardpages[controlName];
                reInt = resolveValue(page.GetType(), page, returnPropery);
            }
            else
            {
                throw new Exception(string.Format("The referenced Control \"{0}\" was not found", controlName));
            }

            if (prefix)
            {
                // Only results that Boolean.TryParse accepts, "true" or "false" in any case, are
                // negated and re-formatted as "True" or "False". Other values pass through
                // unchanged. Example: "!chkA" with chkA checked gives "False".
                bool res = false;
                if (Boolean.TryParse(reInt, out res))
                {
                    res = !res;
                    reInt = res.ToString();
                }
            }

            // The fallback runs after negation and is keyed by the name without "!", so a saved
            // value is returned as stored, never negated.
            if (string.IsNullOrEmpty(reInt) && savedValues.ContainsKey(controlName))
            {
                reInt = savedValues[controlName];
            }

            return reInt;
        }

        public bool controlValueIsFieldPart(string controlName)
        {
            // Returns true when the named control is a K2TextBox, or a subclass, and its field
            // holds at least one part that is not a ValueTypePart. Unknown names, other control
            // types and fields with no parts give false.
            if (_controls.ContainsKey(controlName))
            {
                FrameworkElement element = _controls[controlName];
                if (element is K2TextBox)
                {
                    foreach (K2FieldPart part in ((K2TextBox)element).K2Field.Parts)
                    {
                        if (!(part is ValueTypePart))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logic to retrieve the desired properties of the control.
        /// </summary>
        /// <param name="controlType">Control to retrieve a property from.</param>
        /// <param name="control">The FrameworkElement object specified in the controlType property.</param>
        /// <param name="returnProperty">The string property name to retrieve.</param>
        private string resolveValue(Type controlType, object control, string returnProperty)
        {
            string retValue = null;

            // GetProperty matches the public property name exactly and case-sensitively. A missing
            // property gives null.
            PropertyInfo finfoValue = controlType.GetProperty(returnProperty);

            if (finfoValue != null)
            {
                try
                {
                    // Convert.ChangeType handles IConvertible values, for example a bool gives
                    // "True", and turns a null property value into null. For values it cannot
                    // convert, the inner fallback uses ToString, and any failure there also gives
                    // null.
                    retValue = (string)Convert.ChangeType(finfoValue.GetValue(control, null), typeof(string));
                }
                catch
                {
                    try
                    {
                        retValue = finfoValue.GetValue(control, null).ToString();
                    }
                    catch
                    {
                        retValue = null;
                    }
                }
            }

            return retValue;
        }

        public void setValue(Type controlType, object control, string propertyName, object value, Dispatcher dispatcher)
        {
            // Writes the property synchronously on the dispatcher thread, then propagates check
            // box or radio button state from the changed control. The propagation does nothing for
            // other control types.
            dispatcher.Invoke(new Action<Type, object, string, object>((controlTypeInner, controlInner, propertyNameInner, valueInner) =>
            {
                setValue(controlTypeInner, controlInner, propertyNameInner, valueInner);

                DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(controlInner, dispatcher);

            }), controlType, control, propertyName, value);
        }

        /// <summary>
        /// Because we only want to set visiblity and length.
        /// Don't really want to go sideways with certain properties.
        /// Max length on textbox... don't think this would be used.
        /// Marking a textbox required on a checkbox state change would
        /// make more sense.
        /// </summary>
        /// <param name="controlType"></param>
        /// <param name="control"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        private void setValue(Type controlType, object control, string propertyName, object value)
        {

            PropertyInfo finfoValue = controlType.GetProperty(propertyName);

            if (finfoValue != null)
            {
                try
                {
                    // The value is converted to the property's type first, so a string "True" can
                    // set a bool property and "120" a double Width. A failed conversion or set is
                    // swallowed, leaving the property as it was. An unknown property name is
                    // ignored.
                    finfoValue.SetValue(control, Convert.ChangeType(value, finfoValue.PropertyType), null);
                }
                catch { }
            }
        }

        /// <summary>
        /// Acts only on check boxes and radio buttons. Body controls link to one through
        /// Required="{name}" or IsEnabled="{name}", and "{!name}" makes either link inverted.
        /// Inverted required links are handled first, then enabled links, but only while the box
        /// itself is enabled. Last, each required-linked control is enabled and made required to
        /// match the box; its value is stashed in a SavedValue attribute when unchecked and
        /// restored when checked.
        /// </summary>
        public void DoSillyCheckForCheckBoxesLinkedToItemReferenceTextBoxes(object control, Dispatcher dispatcher)
        {
            if (control is CheckBox || control is RadioButton)
            {
                string lastSavedValue = string.Empty;
                // IsChecked.Value throws InvalidOperationException when the box is in the
                // indeterminate null state.
                bool isChecked = (control is CheckBox) ? ((CheckBox)control).IsChecked.Value : ((RadioButton)control).IsChecked.Value;
                bool isEnabled = (control is CheckBox) ? ((CheckBox)control).IsEnabled : ((RadioButton)control).IsEnabled;

                XPathNodeIterator nodes = _xpathnavigator.Select("/SmartWizard/WizardPages/WizardPage/Body/*[@Required='{" + (control as FrameworkElement).Name + "}']");
                XPathNodeIterator invertedRequiredNodes = _xpathnavigator.Select("/SmartWizard/WizardPages/WizardPage/Body/*[@Required='{!" + (control as FrameworkElement).Name + "}']");
                XPathNodeIterator enabledNodes = _xpathnavigator.Select("/SmartWizard/WizardPages/WizardPage/Body/*[@IsEnabled='{" + (control as FrameworkElement).Name + "}']");

                if (invertedRequiredNodes != null)
                {
                    ApplyNotOperatorToControl(control, dispatcher, invertedRequiredNodes);
                }

                if (enabledNodes != null && isEnabled)
                {
                    // The second argument is false for the plain "{name}" links and true for the
                    // "{!name}" links selected next.
                    DisableControlsOnCheckboxState(isChecked, false, dispatcher, enabledNodes);
                }

                // IsEnabled with "!" not operator - marked as true makes it enabled
                enabledNodes = _xpathnavigator.Select("/SmartWizard/WizardPages/WizardPage/Body/*[@IsEnabled='{!" + (control as FrameworkElement).Name + "}']");

                if (enabledNodes != null && isEnabled)
                {
                    DisableControlsOnCheckboxState(isChecked, true, dispatcher, enabledNodes);
                }

                if (nodes != null)
                {
                    while (nodes.MoveNext())
                    {
                        XPathNavigator nav = nodes.Current;
                        string controlName = nav.GetAttribute("Name", "");

                        if (_controls.ContainsKey(controlName))
                        {
                            FrameworkElement textBox = _controls[nav.GetAttribute("Name", "")];

                            // The linked control is enabled exactly while the box is checked.
                            this.setControlValue(controlName, "IsEnabled", isChecked.ToString(), dispatcher);

                            // The value stashed on the previous uncheck is read back from the
                            // control's SavedValue attribute.
                            lastSavedValue = this.GetControlAttribute(textBox, "SavedValue");

                            if (isChecked)
                            {
                                // Lookup the list controls that feed this control through data mappings
                                XPathNodeIterator serverValues = _xpathnavigator.Select("/SmartWizard/DataMappings/DataMappingSet/DataMapping[@ReturnControl='{" + textBox.Name + "}']");
                                while (serverValues.MoveNext())
                                {
                                    XPathNavigator serverValue = serverValues.Current;
                                    string listBoxName = this.ResolveTokenizedControlName(serverValue.GetAttribute("InputControl", ""), false, dispatcher);

                                    if (!string.IsNullOrEmpty(listBoxName) && _controls.ContainsKey(listBoxName))
                                    {
                                        FrameworkElement listBox = _controls[listBoxName];

                                        if (listBox is ListBox)
                                        {
                                            bool found = false;

                                            // Re-select the original selected item in the list
                                            foreach (WizardListItem item in ((ListBox)listBox).Items)
                                            {
                                                if (item.id == lastSavedValue || item.value == lastSavedValue)
                                                {
                                                    lastSavedValue = ((ListBox)listBox).SelectedItem != null ? ((WizardListItem)((ListBox)listBox).SelectedItem).value : lastSavedValue;

                                                    found = true;
                                                    break;
                                                }
                                            }

                                            if (found)
                                                break;
                                        }
                                    }
                                }

                                // Retain the original saved value - because this IS the value that we want.
                                if (!string.IsNullOrEmpty(lastSavedValue))
                                {
                                    this.setControlValue(controlName, "", lastSavedValue, dispatcher);
                                }
                            }
                            else
                            {
                                // When a field is unchecked clear the content and keep its current value as the saved value
                                string value = this.getControlValue(controlName, "", dispatcher);
                                
                                if(!string.IsNullOrEmpty(value))
                                {
                                    lastSavedValue = value;
                                }

                                this.setControlValue(controlName, "", "", dispatcher);
                            }



                            // Each supported type gets its required flag where the type has one,
                            // plus Required and SavedValue attributes that the next toggle reads
                            // back. Linked controls of other types get no attribute update. These
                            // direct property writes assume the UI thread, which holds for the
                            // event handlers and for the public setValue, which calls this method
                            // inside dispatcher.Invoke.
                            if (textBox is K2TextBox)
                            {
                                ((K2TextBox)textBox).IsRequired = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is ListBox)
                            {
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is K2ReferencesComboBox)
                            {
                                ((K2ReferencesComboBox)textBox).IsRequired = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is BreadCrumb)
                            {
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is ModalDialog)
                            {
                                ((ModalDialog)textBox).IsRequired = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is K2ReferenceList)
                            {
                                ((K2ReferenceList)textBox).IsRequired = isChecked;
                                ((K2ReferenceList)textBox).IsEnabled = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is Label)
                            {
                                ((Label)textBox).IsEnabled = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is DatePicker)
                            {
                                ((DatePicker)textBox).IsEnabled = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                            else if (textBox is TimePicker)
                            {
                                ((TimePicker)textBox).IsEnabled = isChecked;
                                this.setControlAttribute(textBox, "Required", isChecked.ToString());
                                this.setControlAttribute(textBox, "SavedValue", lastSavedValue);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
