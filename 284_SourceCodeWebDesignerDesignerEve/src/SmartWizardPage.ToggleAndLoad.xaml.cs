/*
 * Runs the behaviour of smart wizard page controls whose settings are XML stored in each control's
 * Tag. The behaviour covers toggling two named groups of controls, moving values between them,
 * reacting to check, uncheck and key input, and queuing data or SmartObject mappings when a
 * control loads. Each handler parses the Tag, changes attributes such as State, Required, Checked,
 * Toggled or TextBoxValueSet, and writes the XElement back into Tag, so the next handler sees the
 * change. Toggle targets are looked up by name on every SmartWizardPage in _pages, so a toggle on
 * one page can change controls on another. Load handling fills _synchronousMappingsToExecute and
 * lowers _methodsCompleted once per queued item. ProcessSynchronousMappingsToExecute then takes
 * items off the front, either at once or after Yes on a confirmation box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Browser;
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
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        /// <summary>
        /// Flips a toggle between its two control groups. A click (clicked true) applies the stored
        /// State and then sets State to the opposite value, so the next click shows the other
        /// group. A load call (clicked false) applies SavedState instead, which reapplies the last
        /// shown state without advancing it. Example: with State="Initial" and a click, the initial
        /// group is shown, the toggle group is collapsed, SavedState becomes "Initial" and State
        /// becomes "Toggled", so the next click runs the Toggled case.
        /// </summary>
        private void toggleButtonEvent(object sender, bool clicked)
        {
            FrameworkElement tglSender = sender as FrameworkElement;
            // The Tag must hold toggle XML with State and SavedState attributes, because both are
            // read through .Value with no null check and a missing one throws.
            XElement tglTag = XElement.Parse(tglSender.Tag.ToString());
            // Names are split on commas without trimming, so each raw entry is passed to
            // GetControlName as written; a missing attribute gives an empty list and that group's
            // loop is skipped.
            List<string> tglInitialControls = tglTag.Attribute("InitialControls") != null ? tglTag.Attribute("InitialControls").Value.Split(',').ToList() : new List<string>();
            List<string> tglToggleControls = tglTag.Attribute("ToggleControls") != null ? tglTag.Attribute("ToggleControls").Value.Split(',').ToList() : new List<string>();
            string tglState = tglTag.Attribute("State").Value;
            string tglSavedState = tglTag.Attribute("SavedState").Value;
            Visibility initialControlVisibility = Visibility.Visible;
            Visibility toggleControlVisibility = Visibility.Collapsed;
            bool tglInitialsVisible = true;
            bool tglToggleControlsVisible = true;
            // A missing TransferValue means no transfer; a present value must parse as a bool, or
            // bool.Parse throws.
            bool tglTransferValue = tglTag.Attribute("TransferValue") != null && bool.Parse(tglTag.Attribute("TransferValue").Value.ToTrimmedString());
            string tglTransferValueSeparator = tglTag.Attribute("TransferValueSeparator") == null ? "" : tglTag.Attribute("TransferValueSeparator").Value.ToTrimmedString();
            // firstFE and secondFE collect the controls found for each group, in list and page
            // order, and later serve as the source and target lists for TransferToggleValues.
            List<FrameworkElement> firstFE = new List<FrameworkElement>();
            List<FrameworkElement> secondFE = new List<FrameworkElement>();

            // Loaded="True" blocks the value transfer further down, so reapplying a saved state
            // does not copy values between the groups.
            bool isLoaded = tglTag.Attribute("Loaded") != null && bool.Parse(tglTag.Attribute("Loaded").Value.ToTrimmedString());
            if (!clicked) //Needed for loaded attribute that check loaded value and not clicked
            {
                tglState = tglSavedState;
            }
            // A State value other than "Initial" or "Toggled" matches neither case: both
            // visibility flags stay true, the initial group stays visible, the toggle group stays
            // collapsed, and Tag is not rewritten.
            switch (tglState)
            {
                case "Initial":
                    tglInitialsVisible = true;
                    tglToggleControlsVisible = false;
                    initialControlVisibility = Visibility.Visible;
                    toggleControlVisibility = Visibility.Collapsed;
                    tglTag.Attribute("SavedState").Value = "Initial";
                    tglTag.Attribute("State").Value = "Toggled";
                    // Tag now holds an XElement instead of a string; later readers call ToString
                    // on it, which yields the XML text again for parsing.
                    tglSender.Tag = tglTag;
                    break;
                case "Toggled":
                    tglInitialsVisible = false;
                    tglToggleControlsVisible = true;
                    initialControlVisibility = Visibility.Collapsed;
                    toggleControlVisibility = Visibility.Visible;
                    tglTag.Attribute("SavedState").Value = "Toggled";
                    tglTag.Attribute("State").Value = "Initial";
                    tglSender.Tag = tglTag;
                    break;
            }

            //Toggle Initial Controls
            if (tglInitialControls.Count > 0)
            {
                foreach (string initialControlsName in tglInitialControls)
                {
                    // GetControlName also writes the _controlNameMatched field through its out
                    // parameter; only the returned name is used here.
                    string tglControlName = GetControlName(initialControlsName, out _controlNameMatched);

                    // Every SmartWizardPage in _pages is searched, so a name found on several
                    // pages adds each of those controls to firstFE.
                    foreach (IWizardControl page in _pages)
                    {
                        if (page is SmartWizardPage)
                        {
                            FrameworkElement controlToToggle = (page as SmartWizardPage).FindName(tglControlName) as FrameworkElement;
                            if (controlToToggle != null)
                            {
                                firstFE.Add(controlToToggle);
                                XElement controlToToggleTag = XElement.Parse(controlToToggle.Tag.ToTrimmedString());
                                // Required follows the group's visibility, so a hidden control is
                                // not required; the attribute is only changed where it already
                                // exists.
                                if (controlToToggleTag.Attribute("Required") != null)
                                {
                                    if (!tglInitialsVisible)
                                    {
                                        controlToToggleTag.Attribute("Required").Value = "False";
                                    }
                                    else
                                    {
                                        controlToToggleTag.Attribute("Required").Value = "True";
                                    }
                                }
                                //Transfer Value between control if required
                                if (controlToToggle is CheckBox || controlToToggle is RadioButton)
                                {
                                    // IsChecked must be non-null here, because .Value is read.
                                    bool isChecked = controlToToggle is CheckBox ? (controlToToggle as CheckBox).IsChecked.Value : (controlToToggle as RadioButton).IsChecked.Value;
                                    // The current check state is stored in the Checked attribute
                                    // and added if missing, so it can be read back when the group
                                    // is shown again.
                                    if (isChecked)
                                    {
                                        if (controlToToggleTag.Attribute("Checked") != null)
                                        {
                                            controlToToggleTag.Attribute("Checked").Value = "True";
                                        }
                                        else
                                        {
                                            controlToToggleTag.Add(new XAttribute("Checked", "True"));
                                        }
                                    }
                                    else
                                    {
                                        if (controlToToggleTag.Attribute("Checked") != null)
                                        {
                                            controlToToggleTag.Attribute("Checked").Value = "False";
                                        }
                                        else
                                        {
                                            controlToToggleTag.Add(new XAttribute("Checked", "False"));
                                        }
                                    }
                                    // When this group is the visible one, the box is set from the
                                    // Checked value recorded just above.
                                    if (initialControlVisibility == Visibility.Visible)
                                    {
                                        isChecked = bool.Parse(controlToToggleTag.Attribute("Checked").Value);
                                        if (controlToToggle is CheckBox)
                                        {
                                            (controlToToggle as CheckBox).IsChecked = isChecked;
                                        }
                                        else
                                        {
                                            (controlToToggle as RadioButton).IsChecked = isChecked;
                                        }
                                    }
                                }

                                // Toggled on an initial control records whether the toggle group
                                // is now visible; for example, after the Toggled case the initial
                                // controls get Toggled="True" and are collapsed.
                                controlToToggle.Visibility = initialControlVisibility;
                                if (controlToToggleTag.Attribute("Toggled") != null)
                                {
                                    controlToToggleTag.Attribute("Toggled").Value = tglToggleControlsVisible.ToString();
                                }
                                else
                                {
                                    controlToToggleTag.Add(new XAttribute("Toggled", tglToggleControlsVisible.ToString()));
                                }
                                controlToToggle.Tag = controlToToggleTag;
                            }
                        }
                    }
                }
            }

            //Toggle Toggle Controls
            if (tglToggleControls.Count > 0)
            {
                // Mirrors the initial-group loop with the flags swapped: Required follows the
                // toggle group's visibility, and Toggled records whether the initial group is
                // visible.
                foreach (string toggleControlsName in tglToggleControls)
                {
                    // The matched flag written by GetControlName is overwritten on every name, as
                    // in the loop above.
                    string tglControlName = GetControlName(toggleControlsName, out _controlNameMatched);
                    foreach (IWizardControl page in _pages)
                    {
                        if (page is SmartWizardPage)
                        {
                            FrameworkElement controlToToggle = (page as SmartWizardPage).FindName(tglControlName) as FrameworkElement;
                            if (controlToToggle != null)
                            {
                                // Controls are collected into secondFE before any of their
                                // attributes change, so TransferToggleValues later sees the same
                                // set that was toggled here.
                                secondFE.Add(controlToToggle);

                                // Each target Tag must also be XML text or an XElement, or
                                // XElement.Parse throws.
                                XElement controlToToggleTag = XElement.Parse(controlToToggle.Tag.ToTrimmedString());
                                if (controlToToggleTag.Attribute("Required") != null)
                                {
                                    if (!tglToggleControlsVisible)
                                    {
                                        controlToToggleTag.Attribute("Required").Value = "False";
                                    }
                                    else
                                    {
                                        controlToToggleTag.Attribute("Required").Value = "True";
                                    }
                                }
                                //Transfer Value between control if required
                                if (controlToToggle is CheckBox || controlToToggle is RadioButton)
                                {
                                    bool isChecked = controlToToggle is CheckBox ? (controlToToggle as CheckBox).IsChecked.Value : (controlToToggle as RadioButton).IsChecked.Value;
                                    if (isChecked)
                                    {
                                        if (controlToToggleTag.Attribute("Checked") != null)
                                        {
                                            controlToToggleTag.Attribute("Checked").Value = "True";
                                        }
                                        else
                                        {
                                            controlToToggleTag.Add(new XAttribute("Checked", "True"));
                                        }
                                    }
                                    else
                                    {
                                        if (controlToToggleTag.Attribute("Checked") != null)
                                        {
                                            controlToToggleTag.Attribute("Checked").Value = "False";
                                        }
                                        else
                                        {
                                            controlToToggleTag.Add(new XAttribute("Checked", "False"));
                                        }
                                    }
                                    if (toggleControlVisibility == Visibility.Visible)
                                    {
                                        isChecked = bool.Parse(controlToToggleTag.Attribute("Checked").Value);
                                        if (controlToToggle is CheckBox)
                                        {
                                            (controlToToggle as CheckBox).IsChecked = isChecked;
                                        }
                                        else
                                        {
                                            (controlToToggle as RadioButton).IsChecked = isChecked;
                                        }
                                    }
                                }

                                // Toggle controls take toggleControlVisibility, which is always
                                // the opposite of the initial group's visibility in both switch
                                // cases.
                                controlToToggle.Visibility = toggleControlVisibility;
                                if (controlToToggleTag.Attribute("Toggled") != null)
                                {
                                    controlToToggleTag.Attribute("Toggled").Value = tglInitialsVisible.ToString();
                                }
                                else
                                {
                                    controlToToggleTag.Add(new XAttribute("Toggled", tglInitialsVisible.ToString()));
                                }
                                controlToToggle.Tag = controlToToggleTag;
                            }
                        }
                    }
                }
            }

            //Transfer Value
            if (tglTransferValue && tglInitialsVisible == true && !isLoaded)
            {
                // When the initial group has just become visible, values move from the toggle
                // controls into the initial controls, with disableControl called for each group
                // around the move. Example: a click with State="Initial" and TransferValue="True"
                // disables per initialControls with true, copies secondFE into firstFE, and then
                // calls disableControl for the toggle group with false.
                disableControl(tglSender.Name, tglInitialControls, tglInitialsVisible);
                TransferToggleValues(secondFE, firstFE, tglTransferValueSeparator);
                disableControl(tglSender.Name, tglToggleControls, tglToggleControlsVisible);
            }
            else
            {
                // Without a transfer, only the toggle group's disableControl call runs in this
                // branch; the initial group's call comes from the next if/else.
                disableControl(tglSender.Name, tglToggleControls, tglToggleControlsVisible);
            }
            // The reverse direction copies initial values into the toggle controls. In the default
            // case where both flags stay true and transfer is on, both ifs run and values move
            // each way in turn.
            if (tglTransferValue && tglToggleControlsVisible == true && !isLoaded)
            {
                disableControl(tglSender.Name, tglToggleControls, tglToggleControlsVisible);
                TransferToggleValues(firstFE, secondFE, tglTransferValueSeparator);
                disableControl(tglSender.Name, tglInitialControls, tglInitialsVisible);
            }
            else
            {
                disableControl(tglSender.Name, tglInitialControls, tglInitialsVisible);
            }

            //If second state visible, call OnToggled
            if (tglTag.Attribute("OnToggled") != null && !string.IsNullOrEmpty(tglTag.Attribute("OnToggled").Value) && (clicked | tglToggleControlsVisible))
            {
                // OnToggled runs on every click, but on a load call only when the toggle group is
                // the visible one.
                HandleEvents(tglSender, "OnToggled");
            }

            // Forces a layout pass so the visibility changes just made are measured before the
            // handler returns.
            base.UpdateLayout();

            firstFE = null;
            secondFE = null;
        }

        /// <summary>
        /// Joins the values of fromControls into one separator-joined string, then applies it to
        /// toControls. Text-like targets receive the whole string. Check and radio targets are
        /// checked only if their value is among the split parts. Example: two checked source boxes
        /// with content "A" and "B" and separator ";" give "A;B", split into [A, B]; a target box
        /// "B" ends checked, and a target box "C" ends unchecked with Checked="False".
        /// </summary>
        private void TransferToggleValues(List<FrameworkElement> fromControls, List<FrameworkElement> toControls, string transferSeparator)
        {
            XElement fromControlXml = null;
            XElement toControlXml = null;
            string transField = string.Empty;
            List<string> splitFieldValue = new List<string>();
            foreach (FrameworkElement crtFE in fromControls)
            {
                if (crtFE is CheckBox || crtFE is RadioButton)
                {
                    bool isChecked = crtFE is CheckBox ? (crtFE as CheckBox).IsChecked.Value : (crtFE as RadioButton).IsChecked.Value;
                    // Content must be non-null, since ToString is called on it.
                    string controlValue = crtFE is CheckBox ? (crtFE as CheckBox).Content.ToString() : (crtFE as RadioButton).Content.ToString();
                    if (isChecked)
                    {
                        fromControlXml = XElement.Parse(crtFE.Tag.ToString());
                        // A ValueControl attribute makes another named control supply the value
                        // instead of this control's Content; unchecked sources add nothing.
                        if (fromControlXml.Attribute("ValueControl") != null)
                        {
                            string valueCntrlName = GetControlName(fromControlXml.Attribute("ValueControl").Value, out _controlNameMatched);
                            string valueCntrlVal = GetControlValue(valueCntrlName, "");
                            // The empty check keeps a leading separator off the string; an empty
                            // first value also means the next value is added without a separator.
                            if (string.IsNullOrEmpty(transField))
                            {
                                transField = valueCntrlVal;
                            }
                            else
                            {
                                transField = transField + transferSeparator + valueCntrlVal;
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(transField))
                            {
                                transField = controlValue;
                            }
                            else
                            {
                                transField = transField + transferSeparator + controlValue;
                            }
                        }
                    }
                }
                else
                {
                    // Controls other than check boxes and radio buttons always contribute their
                    // value, looked up by their own Name.
                    string controlValue = GetControlValue(crtFE.Name, "");
                    if (string.IsNullOrEmpty(transField))
                    {
                        transField = controlValue;
                    }
                    else
                    {
                        transField = transField + transferSeparator + controlValue;
                    }
                }
            }
            // String.Split with a char array treats each separator character as its own delimiter,
            // so a separator of ", " splits on both the comma and the space. With no separator the
            // list stays empty, so no check or radio target can end up checked.
            if (!string.IsNullOrEmpty(transferSeparator))
            {
                splitFieldValue = transField.Split(transferSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            foreach (FrameworkElement crtFE in toControls)
            {
                if (crtFE is CheckBox || crtFE is RadioButton)
                {
                    if (crtFE is CheckBox)
                    {
                        (crtFE as CheckBox).IsChecked = true;
                    }
                    else
                    {
                        (crtFE as RadioButton).IsChecked = true;
                    }
                    // The value to match against the split list comes from Content, unless a
                    // ValueControl attribute redirects it below.
                    string controlValue = crtFE is CheckBox ? (crtFE as CheckBox).Content.ToString() : (crtFE as RadioButton).Content.ToString();
                    bool tempChecked = false;
                    toControlXml = XElement.Parse(crtFE.Tag.ToString());

                    // An empty transferred string leaves tempChecked false, so every check or
                    // radio target ends unchecked.
                    if (!string.IsNullOrEmpty(transField))
                    {
                        if (toControlXml.Attribute("ValueControl") != null)
                        {
                            string valueCntrlName = GetControlName(toControlXml.Attribute("ValueControl").Value, out _controlNameMatched);
                            string valueCntrlVal = GetControlValue(valueCntrlName, "");
                            if (splitFieldValue.Count > 0 && splitFieldValue.Contains(valueCntrlVal))
                            {
                                tempChecked = true;
                            }
                        }
                        else
                        {
                            if (splitFieldValue.Count > 0 && splitFieldValue.Contains(controlValue))
                            {
                                tempChecked = true;
                            }
                        }
                    }
                    // This final assignment replaces the IsChecked = true set a few lines above,
                    // so only tempChecked stays on the control.
                    if (crtFE is CheckBox)
                    {
                        (crtFE as CheckBox).IsChecked = tempChecked;
                    }
                    else
                    {
                        (crtFE as RadioButton).IsChecked = tempChecked;
                    }
                    // Only an unchecked result is written to the Checked attribute; a checked
                    // result leaves that attribute as it was.
                    if (!tempChecked)
                    {
                        if (toControlXml.Attribute("Checked") != null)
                        {
                            toControlXml.Attribute("Checked").Value = "False";
                        }
                        else
                        {
                            toControlXml.Add(new XAttribute("Checked", "False"));
                        }
                    }
                    crtFE.Tag = toControlXml;
                }
                else if (!string.IsNullOrEmpty(transField))
                {
                    //Do not clear loadValueSet when transferring values.
                    if (crtFE is WatermarkExpressionBuilder)
                    {
                        // For a WatermarkExpressionBuilder target, LoadValueSet is set to False
                        // when the attribute exists, and the _loadValueSet field is cleared in
                        // both branches before the value is set.
                        toControlXml = XElement.Parse(crtFE.Tag.ToString());
                        if (toControlXml.Attribute("LoadValueSet") != null)
                        {
                            toControlXml.Attribute("LoadValueSet").Value = "False";
                            _loadValueSet = false;
                            crtFE.Tag = toControlXml;
                        }
                        else
                        {
                            _loadValueSet = false;
                        }
                    }
                    // Text-like targets get the full joined string rather than one split part, and
                    // only when it is non-empty, so an empty transfer leaves them unchanged.
                    SetControlValueDataMapping(crtFE.Name, transField, "");
                }
            }
        }

        private void GenericItemDrillDown(object sender, EventArgs e)
        {
            // Drill-down is routed through the shared HandleEvents dispatcher under the
            // "Drilldown" key.
            HandleEvents(sender as FrameworkElement, "Drilldown");
        }

        void mesBox_NoClickedforConfirmation(object sender, System.EventArgs e)
        {
            (sender as MessageBoxControl).NoClicked -= new System.EventHandler(mesBox_NoClickedforConfirmation);
            // Choosing No stops loading without running anything; the queued mappings are not
            // removed from _synchronousMappingsToExecute here.
            StopLoading();
        }

        void mesBox_YesClickedforConfirmation(object sender, System.EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= new System.EventHandler(mesBox_YesClickedforConfirmation);
            // Choosing Yes starts the queue that GenericItemLoaded filled before showing the
            // confirmation.
            ProcessSynchronousMappingsToExecute();
        }

        /// <summary>
        /// Runs at most one queued mapping per call, and only while no data mapping is in progress
        /// (_dataMappingsToExecute is zero). It also requires _methodsCompleted to be at least 4
        /// minus the number still queued. Example: with 2 items left, an item runs only if
        /// _methodsCompleted is 2 or more. If the gate fails, the call returns with the loader
        /// already started and the queue unchanged.
        /// </summary>
        private void ProcessSynchronousMappingsToExecute()
        {
            // _removeSpaces is reset on every call and then set only from the mapping being run,
            // so a value never carries over from an earlier mapping.
            _removeSpaces = false;
            if (_synchronousMappingsToExecute.Count > 0 && _dataMappingsToExecute == 0)
            {
                // The loader, the overridden button states and disablePanel are all set before the
                // completion gate is checked.
                LoaderAnimation.StartAnimation();
                if (_wizContainer != null) { _wizContainer.OverrideButtonStates(false, false, false, true); }
                disablePanel.Visibility = System.Windows.Visibility.Visible;

                if (_methodsCompleted >= (4 - _synchronousMappingsToExecute.Count))
                {
                    // Items run first in, first out, in the order GenericItemLoaded queued them.
                    XElement toExecute = _synchronousMappingsToExecute[0];
                    _synchronousMappingsToExecute.RemoveAt(0);
                    // SmartObjectMapping elements are handed off whole and the method returns;
                    // every other element is read as a data mapping.
                    if (toExecute.Name == "SmartObjectMapping")
                    {
                        ProcessSmartObjectMapping(toExecute);
                        return;
                    }
                    string inputCntrl = toExecute.Attribute("InputControl") == null ? "" : toExecute.Attribute("InputControl").Value.ToTrimmedString();
                    // ReturnControl is the only attribute read without a null check, so each data
                    // mapping must have it.
                    string retCntrl = toExecute.Attribute("ReturnControl").Value.ToTrimmedString();
                    string inputProp = toExecute.Attribute("InputProperty") == null ? "" : toExecute.Attribute("InputProperty").Value.ToTrimmedString();
                    string returnProp = toExecute.Attribute("ReturnProperty") == null ? "" : toExecute.Attribute("ReturnProperty").Value.ToTrimmedString();
                    string separator = toExecute.Attribute("Separator") == null ? "" : toExecute.Attribute("Separator").Value.ToTrimmedString();
                    string appendText = toExecute.Attribute("AppendText") == null ? "" : toExecute.Attribute("AppendText").Value;
                    _removeSpaces = toExecute.Attribute("RemoveSpaces") != null && bool.Parse(toExecute.Attribute("RemoveSpaces").Value.ToTrimmedString());
                    string methodToExecute = toExecute.Attribute("Execute") == null ? "" : toExecute.Attribute("Execute").Value;
                    bool executeOutcome = true;
                    //Only check for executions if check available
                    if (!string.IsNullOrEmpty(methodToExecute))
                    {
                        // Execute holds comma-separated checks. Each check receives the outcome so
                        // far, and the first false result stops the loop, so the mapping runs only
                        // if every check passes.
                        List<string> checkList = methodToExecute.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                        foreach (string clExec in checkList)
                        {
                            executeOutcome = CheckIfMethodMustExecute(clExec, executeOutcome);
                            if (!executeOutcome)
                            {
                                break;
                            }
                        }
                    }
                    if (executeOutcome)
                    {
                        // The mapping is handed to ProcessDataMapping; this call itself does not
                        // advance to the next queued item.
                        ProcessDataMapping(inputCntrl, retCntrl, returnProp, inputProp, separator, appendText);
                    }
                    else
                    {
                        // A skipped mapping is counted as completed and the next one is tried at
                        // once by recursion, one nested call per skipped item in a row.
                        _methodsCompleted++;
                        ProcessSynchronousMappingsToExecute();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the load of a configured control. When its Tag has a Load attribute, it looks up
        /// each listed event in _wizardEventXml and queues the mapping elements those events point
        /// to. It then starts the queue, either directly or after a confirmation box. Any exception
        /// is shown through MainPage.ShowMessage unless windowClosed is set, and loading is then
        /// stopped.
        /// </summary>
        private void GenericItemLoaded(object sender, EventArgs e)
        {
            try
            {
                if (_wizardEventXml != null)
                {
                    string EventType = string.Empty;
                    string EventTarget = string.Empty;
                    XElement ControlXml = null;
                    FrameworkElement senderControl = sender as FrameworkElement;
                    // An empty Tag leaves ControlXml null, so the control is skipped.
                    if (!string.IsNullOrEmpty(senderControl.Tag.ToTrimmedString()))
                    {
                        ControlXml = XElement.Parse(senderControl.Tag.ToTrimmedString());
                    }
                    if (ControlXml != null)
                    {
                        // Check boxes and radio buttons first run the uncheck handler, which
                        // applies their Target state from the current IsChecked and runs any
                        // Uncheck events, before their load events are queued.
                        if (sender is CheckBox || sender is RadioButton)
                        {
                            GenericControlUnchecked(senderControl, null);
                        }
                        if (ControlXml.Attribute("Load") != null)
                        {
                            // Name is required, and the source control is looked up on this page
                            // only, unlike the toggle code, which searches every page in _pages.
                            string SenderControlName = ControlXml.Attribute("Name").Value;
                            FrameworkElement SourceControl = FindName(SenderControlName) as FrameworkElement;

                            if (ControlXml.Attribute("SpinnerText") != null)
                            {
                                string spinnerText = ControlXml.Attribute("SpinnerText").Value;
                                if (!string.IsNullOrEmpty(spinnerText))
                                {
                                    LoaderAnimation.SpinnerText = spinnerText;
                                }
                            }
                            LoaderAnimation.StartAnimation();
                            // A ModalDialogControl source also starts its breadcrumb popup's
                            // loader, and that loader is stopped below if nothing gets queued.
                            if (SourceControl is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl)
                            {
                                SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl mdc = SourceControl as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl;
                                if (mdc.breadcrumbPopUpControl != null)
                                {
                                    mdc.breadcrumbPopUpControl.LoaderAnimationStart();
                                }
                            }
                            if (_wizContainer != null) { _wizContainer.OverrideButtonStates(false, false, false, true); }
                            disablePanel.Visibility = System.Windows.Visibility.Visible;

                            string SmartObjectToLoad = ControlXml.Attribute("SmartObjectUnload") == null ? ControlXml.Attribute("SmartObject").Value : ControlXml.Attribute("SmartObjectUnload").Value;
                            // Unload, when present, replaces Load as the comma-separated list of
                            // event names; Load is trimmed before splitting and Unload is not.
                            List<string> ControlEventList = (ControlXml.Attribute("Unload") != null ? ControlXml.Attribute("Unload").Value : ControlXml.Attribute("Load").Value.ToTrimmedString()).Split(',').ToList();
                            bool synchMethodsFound = false;
                            // _errorSet is cleared before any event of this load is resolved.
                            _errorSet = false;

                            foreach (string CrtControlName in ControlEventList)
                            {
                                // Each event name must exist under SmartWizard/Events in the
                                // wizard XML; a missing name throws a resource-formatted message
                                // that the catch below shows.
                                if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + CrtControlName + "']") == null)
                                {
                                    throw new Exception(String.Format(Resource.EventNotFoundError, CrtControlName, SenderControlName));
                                }
                                else
                                {
                                    // The matched Event element must have both Type and Target
                                    // attributes, since each is read through .Value.
                                    EventType = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + CrtControlName + "']").Attribute("Type").Value.ToTrimmedString();
                                    EventTarget = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + CrtControlName + "']").Attribute("Target").Value.ToTrimmedString();

                                    // For DataMapping, every child of the named DataMappingSet is
                                    // queued in document order, and each lowers _methodsCompleted
                                    // by one. For example, a set with 3 mappings lowers it by 3,
                                    // which the completion gate in
                                    // ProcessSynchronousMappingsToExecute then counts against.
                                    if (EventType == "DataMapping")
                                    {
                                        XContainer SetElements = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/DataMappings/DataMappingSet[@Name='" + EventTarget + "']") as XContainer;
                                        if (SetElements == null)
                                        {
                                            throw new Exception(String.Format(Resource.DataMappingNotFoundError, EventTarget, CrtControlName));
                                        }
                                        foreach (XElement mappingToExec in SetElements.Elements())
                                        {
                                            _synchronousMappingsToExecute.Add(mappingToExec);
                                            _methodsCompleted--;
                                        }
                                        synchMethodsFound = true;
                                    }
                                    else if (EventType == "SmartObjectMapping")
                                    {
                                        // A SmartObjectMapping event queues its single mapping
                                        // element and lowers _methodsCompleted by one; event types
                                        // other than these two queue nothing.
                                        synchMethodsFound = true;
                                        XElement SetElement = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + EventTarget + "']");
                                        if (SetElement == null)
                                        {
                                            throw new Exception(String.Format(Resource.SmartObjectMappingNotFoundError, EventTarget, CrtControlName));
                                        }
                                        senderControl.Tag = ControlXml;
                                        _synchronousMappingsToExecute.Add(SetElement);
                                        _methodsCompleted--;
                                    }
                                }
                            }
                            // When this control queued nothing, the loader started above is
                            // stopped here, including the modal dialog's breadcrumb loader.
                            if (!synchMethodsFound)
                            {
                                if (SourceControl is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl)
                                {
                                    SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl mdc = SourceControl as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl;
                                    if (mdc.breadcrumbPopUpControl != null)
                                    {
                                        mdc.breadcrumbPopUpControl.LoaderAnimationStop();
                                    }
                                }
                                StopLoading();
                            }
                            // With ConfirmText set, the queue waits for the user: Yes runs it and
                            // No stops loading.
                            if (ControlXml.Attribute("ConfirmText") != null)
                            {
                                string confirmText = ControlXml.Attribute("ConfirmText").Value;
                                MessageBoxControl mesBox = Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(confirmText, true);
                                mesBox.YesClicked += new System.EventHandler(mesBox_YesClickedforConfirmation);
                                mesBox.NoClicked += new System.EventHandler(mesBox_NoClickedforConfirmation);
                            }
                            else
                            {
                                ProcessSynchronousMappingsToExecute();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // No error box is shown once windowClosed is set, but loading is always stopped.
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
                StopLoading();
            }
        }

        /// <summary>
        /// Applies the control's Target state from its current check value through
        /// HandleCheckedControlEvent, then runs Uncheck events if that attribute is non-empty.
        /// GenericItemLoaded also calls it with null event args. Errors are shown unless
        /// windowClosed is set; unlike the load handler, this one does not stop loading.
        /// </summary>
        private void GenericControlUnchecked(object sender, EventArgs e)
        {
            try
            {
                XElement ControlXml = XElement.Parse((sender as FrameworkElement).Tag.ToTrimmedString());
                string unCheck = ControlXml.Attribute("Uncheck") == null ? "" : ControlXml.Attribute("Uncheck").Value.ToTrimmedString();
                HandleCheckedControlEvent(sender as FrameworkElement, ControlXml);
                if (!string.IsNullOrEmpty(unCheck))
                {
                    HandleEvents(sender as FrameworkElement, "Uncheck");
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Counterpart of the uncheck handler: it applies the Target state the same way and then
        /// runs Click events when a Click attribute is non-empty.
        /// </summary>
        private void GenericControlChecked(object sender, EventArgs e)
        {
            try
            {
                XElement ControlXml = XElement.Parse((sender as FrameworkElement).Tag.ToTrimmedString());
                string click = ControlXml.Attribute("Click") == null ? "" : ControlXml.Attribute("Click").Value.ToTrimmedString();
                HandleCheckedControlEvent(sender as FrameworkElement, ControlXml);
                if (!string.IsNullOrEmpty(click))
                {
                    HandleEvents(sender as FrameworkElement, "Click");
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Any control that is not a CheckBox is read as a RadioButton, and its IsChecked must be
        /// non-null. Target is split on commas with empty entries removed, so "a,,b" gives [a, b],
        /// and a missing Target passes an empty list. disableControl receives the check state as
        /// its flag.
        /// </summary>
        private void HandleCheckedControlEvent(FrameworkElement control, XElement checkControlXml)
        {
            bool isChecked = false;
            if (control is CheckBox)
            {
                isChecked = (control as CheckBox).IsChecked.Value;
            }
            else
            {
                isChecked = (control as RadioButton).IsChecked.Value;
            }
            // The parsed XElement replaces the string in Tag, so later parses read it back through
            // ToString.
            control.Tag = checkControlXml;
            List<string> ControlEventList = (checkControlXml.Attribute("Target") == null ? "" : checkControlXml.Attribute("Target").Value).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            disableControl(control.Name, ControlEventList, isChecked);
        }

        /// <summary>
        /// Keeps TextBoxValueSet in the builder's Tag in step with whether it holds text. Back and
        /// Delete set the attribute from the text length read when this event runs: empty gives
        /// False, otherwise True. Any other key, including keys that type nothing, runs the
        /// max-length check and sets True. The attribute is added if missing, and the XElement is
        /// written back to Tag.
        /// </summary>
        private void GenericTextBox_Input(object sender, KeyEventArgs e)
        {
            XElement ExpressionTag = XElement.Parse(((sender as WatermarkExpressionBuilder).Tag).ToString());
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                if ((sender as WatermarkExpressionBuilder).GetText().Length == 0)
                {
                    if (ExpressionTag.Attribute("TextBoxValueSet") == null)
                    {
                        ExpressionTag.Add(new XAttribute("TextBoxValueSet", "False"));
                    }
                    else
                    {
                        ExpressionTag.Attribute("TextBoxValueSet").Value = "False";
                    }
                }
                else
                {
                    if (ExpressionTag.Attribute("TextBoxValueSet") == null)
                    {
                        ExpressionTag.Add(new XAttribute("TextBoxValueSet", "True"));
                    }
                    else
                    {
                        ExpressionTag.Attribute("TextBoxValueSet").Value = "True";
                    }
                }
            }
            else
            {
                checkTextboxMaxLength(sender as FrameworkElement);
                if (ExpressionTag.Attribute("TextBoxValueSet") == null)
                {
                    ExpressionTag.Add(new XAttribute("TextBoxValueSet", "True"));
                }
                else
                {
                    ExpressionTag.Attribute("TextBoxValueSet").Value = "True";
                }
            }
            (sender as FrameworkElement).Tag = ExpressionTag;
        }
    }
}
