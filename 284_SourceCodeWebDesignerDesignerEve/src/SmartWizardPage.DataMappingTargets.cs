/*
 * Writes a mapped value into a named control on one of the wizard's pages and checks that value
 * against an expected one. SetControlValueDataMapping resolves the name through
 * FindFrameWorkControl, which searches the pages newest first and can store each hit in
 * _frameWorkElementCache. When the target is the expected-value control, the first such mapping
 * either finishes the wizard, resets its buttons, or applies the _failedState reaction. Otherwise
 * the value may be appended to the current one and have its spaces stripped, then is written
 * according to the control's type. Per-control load flags live as XML in the control's Tag, and
 * SetValue assigns a converted value to a property found by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ComponentModel;
using Sourcecode.WebDesigner.Designer.Validation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using System.Reflection;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
    {
        private void SetControlValueDataMapping(string targetControl, string value, string valueSeparator)
        {
            PageControl node = FindFrameWorkControl(targetControl, true);
            FrameworkElement control = null;
            if (node != null)
            {
                control = node.FrameWorkControl;
            }
            
            if (control != null)
            {
                _controlFound = true;
                // Tag must hold XML text or an XElement. After the write at the end of the
                // expression-builder branch, Tag is an XElement, and its ToString yields XML that
                // parses again here.
                XElement dataMapping = XElement.Parse(control.Tag.ToString());
                // _errorSet lets this check run only once, on the first mapping that targets
                // _expectedValueControl. Later mappings to that control skip straight to writing
                // the value.
                if (!String.IsNullOrEmpty(_expectedValueControl) && targetControl.Equals(_expectedValueControl) && !_errorSet)
                {
                    _errorSet = true;
                    if (value.Equals(_expectedValue))
                    {
                        // Auto-completion needs both the page setting and a completed drag-drop.
                        // Without both, the buttons are reset and _canResetButtons allows later
                        // resets.
                        if (_allowAutoComplete && _dragDropped)
                        {
                            _finishedInvoked = true;
                            this._isComplete = true;
                            _wizContainer.InvokeFinish();
                        }
                        else
                        {
                            _wizContainer.ResetButtonStates();
                            _canResetButtons = true;
                        }
                    }
                    else
                    {
                        // On a mismatch with auto-completion, the wizard is cancelled here, and
                        // the _failedState switch below still runs afterwards.
                        if (_allowAutoComplete && _dragDropped)
                        {
                            this._isComplete = true;
                            _wizContainer.InvokeCancel();
                        }
                        switch (this._failedState)
	                    {
                            case "Exit":
                                this._isComplete = true;
                                _wizContainer.InvokeCancel();
                                break;
                            case "Next":
                                // "Next" only advances when the wizard holds more than one page.
                                // Any unlisted state behaves like "None".
                                if (this._pages.Count > 1)
                                {
                                    _wizContainer.InvokeNext();
                                }
                                break;
                            case "Disable":
                                _wizContainer.OverrideButtonStates(false,false,false,true);
                                // Clearing _canResetButtons keeps the overridden button states
                                // from being reset.
                                _canResetButtons = false;
                                break;
                            case "None":
                                break;
	                    }
                        MainPage.ShowMessage(_failMessage, false);
                        // Returning here skips writing the value, the not-found check,
                        // UpdateLayout and StopLoading.
                        return;
                    }
                }

                if (!String.IsNullOrEmpty(valueSeparator))
                {
                    // Appends to the control's current value. For example, current "a", separator
                    // ";" and value "b" give "a;b" before ToTrimmedString is applied.
                    value = GetControlValue(control.Name, "") + valueSeparator + value;
                    value = value.ToTrimmedString();
                }

                if (_removeSpaces)
                {
                    // Only the plain space character is removed; tabs and other whitespace stay.
                    value = value.Replace(" ", "");
                }

                if (control is SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder && ((control as SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder) as SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder).IsEnabled)
                {
                    if (dataMapping.Attribute("LoadValueSet") != null)
                    {
                        // A missing attribute leaves the flag false. TryParse also leaves it false
                        // when the text is not "true" or "false", ignoring case.
                        bool.TryParse(dataMapping.Attribute("LoadValueSet").Value, out _loadValueSet);
                    }
                    else
                    {
                        _loadValueSet = false;
                    }

                    if (dataMapping.Attribute("TextBoxValueSet") != null)
                    {
                        bool.TryParse(dataMapping.Attribute("TextBoxValueSet").Value, out _textBoxValueSet);
                    }
                    else
                    {
                        _textBoxValueSet = false;
                    }

                    // With neither flag set, the value is written. With only TextBoxValueSet set,
                    // nothing is written, so a value typed earlier is kept.
                    if (!_loadValueSet)
                    {
                        if (!_textBoxValueSet)
                        {
                            (control as SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder).SetValue(value);
                            checkTextboxMaxLength(control);
                        }
                    }
                    else
                    {
                        // While LoadValueSet is true, the value is not written. A value that
                        // differs from the design-time value marks TextBoxValueSet, and
                        // LoadValueSet is then cleared, so later mappings fall into the
                        // write-or-skip path above.
                        if (!(control as SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder).GetDesigntimeValue().Equals(value))
                        {
                            if (dataMapping.Attribute("TextBoxValueSet") == null)
                            {
                                dataMapping.Add(new XAttribute("TextBoxValueSet","True"));
                            }
                            else
                            {
                                dataMapping.Attribute("TextBoxValueSet").Value = "True";
                            }

                            checkTextboxMaxLength(control);
                        }

                        if (dataMapping.Attribute("LoadValueSet") == null)
                        {
                            dataMapping.Add(new XAttribute("LoadValueSet", "False"));
                        }
                        else
                        {
                            dataMapping.Attribute("LoadValueSet").Value = "False";
                        }
                    }
                    
                    // Stores the changed XElement back so the flags persist for the next mapping
                    // to this control.
                    control.Tag = dataMapping;
                }
                else if (control is Sourcecode.WebDesigner.Designer.DropDownCombo && ((control as Sourcecode.WebDesigner.Designer.DropDownCombo) as Sourcecode.WebDesigner.Designer.DropDownCombo).IsEnabled)
                {
                    Sourcecode.WebDesigner.Designer.DropDownCombo ddCombo = control as Sourcecode.WebDesigner.Designer.DropDownCombo;
                    Dictionary<string, List<Sourcecode.WebDesigner.Designer.DropDownCombo.DropDownData>> itemSources = ddCombo.GetItems();

                    foreach (string type in itemSources.Keys)
                    {
                        // Only the first entry of each item group is compared with value. Every
                        // matching group selects the value again.
                        if (itemSources[type][0].Data.Equals(value))
                        {
                            ddCombo.SelectedItemData = value;
                            ddCombo.Select();
                        }
                    }
                }
                else if (control is TextBlock)
                {
                    (control as TextBlock).Text = value;
                    // The tooltip repeats the text that was set.
                    ToolTipService.SetToolTip(control as TextBlock, value);
                }
                else if (control is CheckBox)
                {
                    bool isChecked = false;
                    // A value that does not parse as a boolean leaves the check state unchanged.
                    // The radio button branch below follows the same rule.
                    if (bool.TryParse(value, out isChecked))
                    {
                        (control as CheckBox).IsChecked = isChecked;
                    }
                }
                else if (control is RadioButton)
                {
                    bool isChecked = false;
                    if (bool.TryParse(value, out isChecked))
                    {
                        (control as RadioButton).IsChecked = isChecked;
                    }
                }
            }

            if (!_controlFound)
            {
                // _controlFound is a field that is not reset here. Once any call has found a
                // control, later misses no longer throw and only skip the write.
                throw new Exception(string.Format(Resource.ControlNotFound, targetControl));
            }

            // Runs after every mapping that did not return early on a failed expected value.
            this.UpdateLayout();
            this.StopLoading();
        }

        /// <summary>
        /// Returns a PageControl pairing the page with the named element, or null when no
        /// SmartWizardPage in _pages contains that name.
        /// </summary>
        private PageControl FindFrameWorkControl(string targetControl, bool cache = false)
        {
            PageControl node = null;
            FrameworkElement control = null;
            // A cached node whose FrameWorkControl is null is searched for again. A fresh find then
            // replaces any existing cache entry for that name.
            if (cache && _frameWorkElementCache != null && _frameWorkElementCache.Count > 0 && _frameWorkElementCache.ContainsKey(targetControl))
            {
                node = _frameWorkElementCache[targetControl];
            }

            if (node != null)
            {
                control = node.FrameWorkControl;
            }

            if (control == null)
            {
                // Searches from the last page to the first, so when two pages share a name, the
                // later page's control wins. Entries that are not SmartWizardPage are skipped.
                for (int i = _pages.Count; i > 0; i--)
                {
                    if (_pages[i - 1] is SmartWizardPage)
                    {
                        SmartWizardPage wizardPage = _pages[i - 1] as SmartWizardPage;
                        control = wizardPage.FindName(targetControl) as FrameworkElement;

                        if (control != null)
                        {
                            node = new PageControl(wizardPage, control);
                            if (cache)
                            {
                                // Caching happens only when requested, and only for nodes that
                                // were found; misses are never cached.
                                _frameWorkElementCache[targetControl] = node;
                            }
                            break;
                        }
                    }
                }
            }
            

            return node; 
        }

        /// <summary>
        /// Sets an object value using reflection
        /// </summary>
        /// <param name="controlType">The control type</param>
        /// <param name="control">The control object</param>
        /// <param name="propertyName">The control object property name to change</param>
        /// <param name="value">The value to set</param>
        private void SetValue(Type controlType, object control, String propertyName, object value)
        {
            // GetProperty finds only public properties, by exact name.
            PropertyInfo pi = controlType.GetProperty(propertyName);
            if (pi != null)
            {
                try
                {
                    // Converts using the current culture, so "12" becomes 12 for an int property.
                    // Conversion or setter exceptions are caught and ignored, leaving the property
                    // unchanged.
                    pi.SetValue(control, Convert.ChangeType(value, pi.PropertyType, System.Globalization.CultureInfo.CurrentCulture), null);
                }
                catch
                {
                }
            }
            else
            {
                // An unknown property name is reported with the property name and the type's text.
                throw new Exception(string.Format(Resource.PropertyNotFound, propertyName, controlType.ToTrimmedString()));
            }
        }
    }
}
