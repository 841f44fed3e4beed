/*
 * Pushes values, enabled and required state, and list contents into the wizard's rendered
 * controls. Controls are found by name in the shared _controls map; setControlValue falls back to
 * _wizardpages when the name is not there. The checkbox handlers enable or disable dependent
 * controls, and ApplyNotOperatorToControl also keeps a dependent's text in its SavedValue
 * attribute, using the DataMappings in _xpathnavigator to pick a matching list value when
 * re-enabling. SmartObject results go into fillListControl, which rebuilds Selector items or bread
 * crumbs, and into setReturnControlValues, which sends single property values through
 * setControlValue. setControlValue, fillListControl and setReturnControlValues do their work
 * inside Dispatcher.Invoke so the control changes run on the dispatcher's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using SourceCode.Framework.Runtime;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.SmartWizards.Framework.Controls;
using SourceCode.Workflow.SmartWizards.Runtime;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework.Configuration;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker;
using SourceCode.Hosting.Client.BaseAPI;
using DatePicker = SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker;

namespace SourceCode.Workflow.SmartWizards.Framework
{
    public sealed partial class SmartWizardRendering : IDisposable
    {
        /// <summary>
        /// Change the state of the controls, ie changes there state between enabled and disabled.
        /// </summary>
        /// <param name="checkValue">Checkbox value</param>
        /// <param name="applyNotOperator">Inverts the checkbox value</param>
        /// <param name="dispatcher">Wizard's Dispatcher</param>
        /// <param name="disableControls">contains all the controls to change it's state</param>
        public void DisableControlsOnCheckboxState(bool checkValue, bool applyNotOperator, Dispatcher dispatcher, XPathNodeIterator disableControls)
        {
            // A null iterator means there is nothing to toggle, and the method returns without
            // changes.
            if (disableControls != null)
            {
                // With applyNotOperator the enabled state is the inverse of the checkbox, so a
                // checked box (true) disables the listed controls.
                if (applyNotOperator)
                {
                    checkValue = !(checkValue);
                }
                // Each node names one control through its Name attribute; names missing from
                // _controls, or mapped to null, are skipped without error.
                while (disableControls.MoveNext())
                {
                    string disableControl = disableControls.Current.GetAttribute("Name", String.Empty);
                    if (_controls.ContainsKey(disableControl))
                    {
                        FrameworkElement element = _controls[disableControl];
                        if (element != null)
                        {
                            // IsEnabled is set directly rather than through the dispatcher, so the
                            // caller must already be on the controls' thread.
                            element.IsEnabled = checkValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a CheckBox or RadioButton whose dependent text controls become enabled and
        /// required when the button is unchecked. On enable, the value kept in the control's
        /// SavedValue attribute, or a matching list selection, is written back. On disable, the
        /// current text is stored in SavedValue and the control is cleared, so toggling the button
        /// back and forth keeps the user's entry.
        /// </summary>
        public void ApplyNotOperatorToControl(Object control, Dispatcher dispatcher, XPathNodeIterator applyNotOperatorControl)
        {
            // Reassigned from each dependent control's SavedValue before use, so a value never
            // leaks from one dependent to the next.
            string fieldValue = String.Empty;
            // The flag is the negation of IsChecked: an unchecked button gives true, which means
            // enable and require the dependents.
            bool checkValue = (control is System.Windows.Controls.CheckBox) ? !(control as CheckBox).IsChecked.Value : !(control as RadioButton).IsChecked.Value;
            if (applyNotOperatorControl != null)
            {
                while (applyNotOperatorControl.MoveNext())
                {
                    XPathNavigator NotOperatorControl = applyNotOperatorControl.Current;
                    string notOpControlName = NotOperatorControl.GetAttribute("Name", String.Empty);
                    // Only names found in _controls whose control is a K2TextBox, TextBox or
                    // K2TextBoxEx are processed; other dependents are ignored.
                    if (_controls.ContainsKey(notOpControlName))
                    {
                        if (_controls[notOpControlName] is K2TextBox || _controls[notOpControlName] is TextBox || _controls[notOpControlName] is K2TextBoxEx)
                        {
                            // This is the same element as _controls[notOpControlName]; the Name
                            // attribute is read again to fetch it.
                            FrameworkElement returntoElement = _controls[NotOperatorControl.GetAttribute("Name", String.Empty)];

                            // Going through setControlValue with the IsEnabled property runs the
                            // change on the dispatcher and also through the expected-value check
                            // in that method.
                            setControlValue(notOpControlName, "IsEnabled", checkValue.ToString(), dispatcher);
                            // Read before the control is changed, so the value stored at the last
                            // disable is still available for restoring.
                            fieldValue = GetControlAttribute(returntoElement, "SavedValue");
                            if (checkValue)
                            {
                                // Finds data mappings whose ReturnControl is this control's name
                                // in braces; for a control named Txt the attribute must be
                                // '{Txt}'.
                                XPathNodeIterator MappingItor = _xpathnavigator.Select("/SmartWizard/DataMappings/DataMappingSet/DataMapping[@ReturnControl='{" + returntoElement.Name + "}']");
                                while (MappingItor.MoveNext())
                                {
                                    XPathNavigator mappingXpn = MappingItor.Current;
                                    // InputControl may be tokenized; the resolved name must be a
                                    // key of _controls, and an empty result skips the mapping.
                                    string setReturnControl = ResolveTokenizedControlName(mappingXpn.GetAttribute("InputControl", ""), false, dispatcher);
                                    if (!String.IsNullOrEmpty(setReturnControl))
                                    {
                                        if (_controls.ContainsKey(setReturnControl))
                                        {
                                            FrameworkElement element = _controls[setReturnControl];
                                            // Only ListBox inputs are examined; other input types
                                            // leave fieldValue as it is.
                                            if (element is ListBox)
                                            {
                                                bool foundSelectedItem = false;

                                                foreach (WizardListItem listItem in (element as ListBox).Items)
                                                {
                                                    // A saved value that equals either the id or the
                                                    // value of an item means the list still holds it;
                                                    // fieldValue then becomes the value of the list's
                                                    // current selection, or stays the saved value if
                                                    // nothing is selected. Example: saved '42', item id
                                                    // '42', selected item value 'HR' gives 'HR'.
                                                    if (listItem.id == fieldValue || listItem.value == fieldValue)
                                                    {
                                                        fieldValue = (element as ListBox).SelectedItem != null ? ((element as ListBox).SelectedItem as WizardListItem).value : fieldValue;
                                                        foundSelectedItem = true;
                                                        break;
                                                    }
                                                }

                                                // The first ListBox containing the saved value ends
                                                // the search over the mappings.
                                                if (foundSelectedItem)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // An empty result leaves the re-enabled control untouched instead
                                // of writing an empty string into it.
                                if (!String.IsNullOrEmpty(fieldValue))
                                {
                                    // An empty property name makes setControlValue set the
                                    // control's main value, such as Text or K2Field.
                                    setControlValue(notOpControlName, "", fieldValue, dispatcher);
                                }
                            }
                            else
                            {
                                // On disable the text on screen becomes the saved value; if the
                                // control is empty the older SavedValue read above is kept
                                // instead.
                                string currentValue = getControlValue(notOpControlName, String.Empty, false);

                                if (!String.IsNullOrEmpty(currentValue))
                                {
                                    fieldValue = currentValue;
                                }

                                // The visible value is cleared through the dispatcher after it has
                                // been captured.
                                setControlValue(notOpControlName, "", "", dispatcher);
                            }



                            // The Required and SavedValue attributes written here are what the
                            // next call reads back through GetControlAttribute.
                            if (returntoElement is K2TextBox)
                            {
                                (returntoElement as K2TextBox).IsRequired = checkValue;
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is ListBox)
                            {
                                // ListBox only gets the two attributes; no IsRequired property is
                                // set on it.
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());

                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is K2ReferencesComboBox)
                            {
                                (returntoElement as K2ReferencesComboBox).IsRequired = checkValue;
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is BreadCrumb)
                            {
                                // BreadCrumb likewise only receives the attributes.
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is ModalDialog)
                            {
                                (returntoElement as ModalDialog).IsRequired = checkValue;
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is K2ReferenceList)
                            {
                                (returntoElement as K2ReferenceList).IsRequired = checkValue;
                                (returntoElement as K2ReferenceList).IsEnabled = checkValue;
                                // K2ReferenceList also has its own IsEnabled set to the flag,
                                // directly on the control.
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is Label)
                            {
                                (returntoElement as Label).IsEnabled = false;
                                // The Label was disabled above whatever the flag is, while its
                                // Required attribute still follows the flag.
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker)
                            {
                                (returntoElement as SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls.DatePicker).IsEnabled = checkValue;
                                // DatePicker and TimePicker get IsEnabled set directly plus the
                                // two attributes, but no required flag on the control.
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                            else if (returntoElement is SourceCode.Workflow.WizardFramework.Controls.TimePicker)
                            {
                                (returntoElement as SourceCode.Workflow.WizardFramework.Controls.TimePicker).IsEnabled = checkValue;
                                setControlAttribute(returntoElement, "Required", checkValue.ToString());
                                setControlAttribute(returntoElement, "SavedValue", fieldValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets a control's main value or one named property, all inside dispatcher.Invoke, which
        /// waits until the dispatcher's thread has run the action. First, a control with a
        /// non-empty expected value, fail state and fail message is checked; if the new value
        /// differs from the expected one, the current page shows the fail message, clears its busy
        /// state and then acts on the fail state. The control is then looked up in _controls and,
        /// failing that, among the wizard pages.
        /// </summary>
        public void setControlValue(string controlName, string propertyName, string value, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
           {

               // All three per-control entries must exist and be non-empty, or the check is
               // skipped. The comparison is exact and case-sensitive: with expected value 'True',
               // a value of 'true' counts as a mismatch.
               if (_expectedValueByControl.ContainsKey(controlName) && !String.IsNullOrEmpty(_expectedValueByControl[controlName])
                   && _failStateByControl.ContainsKey(controlName) && !String.IsNullOrEmpty(_failStateByControl[controlName])
                   && _failMessageByControl.ContainsKey(controlName) && !String.IsNullOrEmpty(_failMessageByControl[controlName])
                   && !value.Equals(_expectedValueByControl[controlName]))
               {
                   // Without a current page no warning is shown, but the fail-state switch below
                   // still runs.
                   if (!String.IsNullOrEmpty(_currentPageName))
                   {
                       (_wizardpages[_currentPageName] as ISmartWizardPage).ShowWarningMessage(_failMessageByControl[controlName]);
                       (_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, "");
                   }

                   // Exit cancels the wizard through the current page; None, Next and Disable
                   // clear the selection of listControl; any other state only shows the warning.
                   // The value is still set afterwards in every case.
                   switch (_failStateByControl[controlName])
                   {
                       case "Exit":
                           if (!String.IsNullOrEmpty(_currentPageName))
                           {
                               (_wizardpages[_currentPageName] as ISmartWizardPage).CancelWizard();
                           }
                           break;

                       case "None":
                       case "Next":
                       case "Disable":
                           ResetListControlSelection();
                           break;

                       default:
                           break;
                   }
               }

               // A name found in _controls wins over a wizard page with the same name.
               FrameworkElement element = _controls.ContainsKey(controlName) ? _controls[controlName] : null;

               if (element == null && _wizardpages.ContainsKey(controlName))
               {
                   element = _wizardpages[controlName];
               }
               Type elementType = element.GetType();

               // An empty property name means the main value: text for text controls, Content for
               // labels and buttons, IsChecked for checkboxes, parsed values for date and time
               // pickers. The checks compare exact types, so an unlisted type or a subclass of a
               // listed one is left unchanged here.
               if (String.IsNullOrEmpty(propertyName))
               {
                   if (elementType == typeof(K2TextBoxEx))
                   {
                       (element as K2TextBoxEx).K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(value) });
                   }
                   else if (elementType == typeof(TextBox))
                   {
                       (element as TextBox).Text = value;
                   }
                   else if (elementType == typeof(DatePicker))
                   {
                       // The Now default does not survive a failed parse, because TryParse always
                       // overwrites its out argument; text such as 'abc' sets the picker to
                       // DateTime.MinValue.
                       DateTime val = DateTime.Now;

                       DateTime.TryParse(value, out val);
                       (element as DatePicker).Value = val;
                   }
                   else if (elementType == typeof(TimePicker))
                   {
                       // The same holds here: text that does not parse gives TimeSpan.Zero, not
                       // the current time of day.
                       TimeSpan time = DateTime.Now.TimeOfDay;

                       TimeSpan.TryParse(value, out time);
                       (element as TimePicker).Span = time;
                   }
                   else if (elementType == typeof(Label))
                   {
                       (element as Label).Content = value;
                   }
                   else if (elementType == typeof(TextBlock))
                   {
                       (element as TextBlock).Text = value;
                       (element as TextBlock).ToolTip = value;
                   }
                   else if (elementType == typeof(CheckBox))
                   {
                       // Only 'true' or 'false' in any case, with optional surrounding spaces,
                       // parse; any other text leaves the box unchecked.
                       bool isChecked = false;

                       bool.TryParse(value, out isChecked);

                       (element as CheckBox).IsChecked = isChecked;
                   }
                   else if (elementType == typeof(Button))
                   {
                       (element as Button).Content = value;
                   }
                   else if (elementType == typeof(K2Button))
                   {
                       (element as K2Button).Content = value;
                   }
               }
               else
               {
                   // With a property name, most types pass the element, its exact type, the
                   // property name and the raw string to setValue.
                   if (elementType == typeof(K2TextBoxEx))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(TextBox))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (elementType == typeof(DatePicker))
                   {
                       // Pickers ignore propertyName and always set their value, with the same
                       // parse fallbacks as the branch above.
                       DateTime val = DateTime.Now;

                       DateTime.TryParse(value, out val);
                       (element as DatePicker).Value = val;
                   }
                   else if (elementType == typeof(TimePicker))
                   {
                       TimeSpan time = DateTime.Now.TimeOfDay;

                       TimeSpan.TryParse(value, out time);
                       (element as TimePicker).Span = time;
                   }
                   else if (element.GetType() == typeof(Label))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (elementType == typeof(TextBlock))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(CheckBox))
                   {
                       bool isChecked = false;

                       // CheckBox properties receive a bool rather than the string: the parsed
                       // value, or false when the text does not parse.
                       if (bool.TryParse(value, out isChecked))
                       {
                           setValue(elementType, element, propertyName, isChecked, dispatcher);
                       }
                       else
                       {
                           setValue(elementType, element, propertyName, false, dispatcher);
                       }
                   }
                   else if (element.GetType() == typeof(Button))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(K2Button))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(ListBox))
                   {
                       // List, reference and dialog controls pass the string on unchanged, like
                       // the text controls.
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(K2ReferencesComboBox))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(BreadCrumb))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(ModalDialog))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
                   else if (element.GetType() == typeof(K2ReferenceList))
                   {
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }

                   else if (element != null)
                   {
                       // Every other type, for example a page taken from _wizardpages, also goes
                       // to setValue with the raw string.
                       setValue(elementType, element, propertyName, value, dispatcher);
                   }
               }
           }));

        }

        /// <summary>
        /// Clears the selection of the listControl field; a null field or an unlisted type does
        /// nothing. Indexed controls get SelectedIndex -1, while BreadCrumb and ModalDialog have
        /// SelectedItem cleared. When called from setControlValue it already runs on the
        /// dispatcher's thread.
        /// </summary>
        public void ResetListControlSelection()
        {
            if (listControl != null)
            {
                Type listControlType = listControl.GetType();
                // Types are compared exactly, so a subclass of ListBox or ComboBox keeps its
                // selection.
                if (listControlType == typeof(ListBox))
                {
                    (listControl as ListBox).SelectedIndex = -1;
                }
                else if (listControlType == typeof(ComboBox))
                {
                    (listControl as ComboBox).SelectedIndex = -1;
                }
                else if (listControlType == typeof(K2ReferencesComboBox))
                {
                    (listControl as K2ReferencesComboBox).SelectedIndex = -1;
                }
                else if (listControlType == typeof(BreadCrumb))
                {
                    (listControl as BreadCrumb).SelectedItem = null;
                }
                else if (listControlType == typeof(ModalDialog))
                {
                    (listControl as ModalDialog).SelectedItem = null;
                }
                else if (listControlType == typeof(K2ReferenceList))
                {
                    (listControl as K2ReferenceList).SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Rebuilds a list control from a SmartObject result set on the dispatcher thread.
        /// outValues maps each property name to a role; each row becomes a key/value item for a
        /// Selector, or a crumb for a BreadCrumb or a ModalDialog's bread crumb. controlName must
        /// be a key of _controls, since the indexer is used without a check.
        /// </summary>
        public void fillListControl(string controlName, Dictionary<string, string> outValues, SourceCode.SmartObjects.Client.SmartObjectList smartobjectlist, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
              {
                  FrameworkElement returntoElement = _controls[controlName];
                  BreadCrumb breadCrumbControl = null;

                  // A ModalDialog is filled through the bread crumb it contains, so both types
                  // share the bread crumb path below.
                  if (returntoElement is BreadCrumb)
                  {
                      breadCrumbControl = returntoElement as BreadCrumb;
                  }
                  else if (returntoElement is ModalDialog)
                  {
                      breadCrumbControl = (returntoElement as ModalDialog).BreadCrumbControl;
                  }

                  // The control name is listed in _ignoreClickEventControls only while the old
                  // items are cleared, and removed before new items are added.
                  _ignoreClickEventControls.Add(controlName);
                  if (returntoElement is Selector)
                  {
                      (returntoElement as Selector).Items.Clear();
                  }
                  else if (breadCrumbControl != null)
                  {
                      // Bread crumb events stay disabled for the whole fill and are switched back
                      // on at the end; only the children of the selected crumb are cleared.
                      breadCrumbControl.DisableEvents = true;
                      breadCrumbControl.SelectedCrumb.Items.Clear();
                  }
                  _ignoreClickEventControls.Remove(controlName);

                  // Rows are handled in result order; a row lacking a requested property stops the
                  // fill, keeping the items already added.
                  foreach (SmartObject result in smartobjectlist.SmartObjectsList)
                  {
                      Dictionary<string, string> returns = new Dictionary<string, string>();
                      bool breakoutput = false;

                      foreach (string output in outValues.Keys)
                      {
                          // A requested output must exist on the row, matched by name without
                          // regard to case.
                          bool found = false;

                          foreach (SmartProperty property in result.Properties)
                          {
                              if (property.Name.Equals(output, StringComparison.InvariantCultureIgnoreCase))
                              {
                                  found = true;

                                  break;
                              }
                          }

                          if (found)
                          {
                              // The role picks the key in returns: 'value' in any case becomes
                              // value; a role containing 'id' or 'key', such as 'ItemId' or
                              // 'Keyfield', becomes key (note that 'hidden' also contains 'id');
                              // anything else is stored under the property name, which is what the
                              // bread crumb paths look up.
                              if (outValues[output].ToLower().Equals("value"))
                              {
                                  returns.Add("value", result.Properties[output].Value);
                              }
                              else if (outValues[output].ToLower().Contains("id") || outValues[output].ToLower().Contains("key"))
                              {
                                  returns.Add("key", result.Properties[output].Value);
                              }
                              else
                              {
                                  returns.Add(output, result.Properties[output].Value);
                              }
                          }
                          else
                          {
                              (_wizardpages[_currentPageName] as ISmartWizardPage).ThrowError(string.Format(Resource.PropertyNotFoundErrorNoMethod, output));

                              (_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, "");

                              // After the error is reported and the busy state cleared, the flag
                              // makes the row loop stop too.
                              breakoutput = true;

                              break;
                          }
                      }

                      if (breakoutput)
                      {
                          break;
                      }

                      // Key and value stand in for each other: a row with only value 'Sales' gets
                      // key 'Sales', and a row with neither gets empty strings for both.
                      if (!returns.ContainsKey("key"))
                      {
                          returns.Add("key", returns.ContainsKey("value") ? returns["value"] : "");
                      }

                      if (!returns.ContainsKey("value"))
                      {
                          returns.Add("value", returns.ContainsKey("key") ? returns["key"] : "");
                      }

                      // Selectors get a WizardListItem built from key and value; extra properties
                      // are used only by bread crumbs.
                      if (returntoElement is Selector)
                      {
                          WizardListItem item = new WizardListItem(returns["key"], returns["value"]);

                          (returntoElement as Selector).Items.Add(item);
                      }
                      else if (breadCrumbControl != null)
                      {
                          BreadCrumb breadCrumb = breadCrumbControl;

                          // A SmartObjectValue of 'breadcrumbvalue', in any case, appends crumbs
                          // to the path itself through AddCrumb, skipping ids already on the
                          // selected path.
                          if (returns.ContainsKey("SmartObjectValue") && !String.IsNullOrEmpty(returns["SmartObjectValue"]) && returns["SmartObjectValue"].ToLowerInvariant().Equals("breadcrumbvalue"))
                          {
                              // The id is the first non-empty value among IdValuePaths, and is
                              // compared as-is with the ids on the selected path.
                              string displayVal = FindNonEmptyBreadCrumbItem(returns, breadCrumb.IdValuePaths);
                              bool idExists = true;

                              foreach (BreadCrumbData crumb in breadCrumb.SelectedPath)
                              {
                                  if (crumb != null && crumb.Id.Equals(displayVal))
                                  {
                                      idExists = false;
                                      break;
                                  }
                              }
                              if (idExists)
                              {
                                  // Drill-down is allowed when any AllowDrillDownPaths entry has a
                                  // non-empty value.
                                  Crumb crumb = new Crumb(displayVal, FindNonEmptyBreadCrumbItem(returns, breadCrumb.DisplayValuePaths), FindNonEmptyBreadCrumbItem(returns, breadCrumb.DescriptionValuePaths), !String.IsNullOrEmpty(FindNonEmptyBreadCrumbItem(returns, breadCrumb.AllowDrillDownPaths)));

                                  crumb.SetControllerRecursive(breadCrumb);
                                  breadCrumb.AddCrumb(crumb, true);
                              }
                          }
                          else
                          {
                              // Other rows become children of the selected crumb; a leading
                              // 'root/' in any case is removed, so 'Root/Reports' becomes
                              // 'Reports'.
                              string id = FindNonEmptyBreadCrumbItem(returns, breadCrumb.IdValuePaths);

                              if (id.ToLower().StartsWith("root/"))
                              {
                                  id = id.Substring(5);
                              }
                              // If pending control then want the breadcrumb to position itself in the relevant location.
                              if (String.IsNullOrEmpty(breadCrumb.SelectedItemId) && _currentPageName != null)
                              {
                                  (_wizardpages[_currentPageName] as ISmartWizardPage).OnControlPopulated(breadCrumb);
                              }
                              // Folder bread crumbs always allow drill-down at this point; others
                              // depend on AllowDrillDownPaths, as above.
                              Crumb crumb = new Crumb(id, FindNonEmptyBreadCrumbItem(returns, breadCrumb.DisplayValuePaths), FindNonEmptyBreadCrumbItem(returns, breadCrumb.DescriptionValuePaths), breadCrumb.IsFolderBreadCrumb || !String.IsNullOrEmpty(FindNonEmptyBreadCrumbItem(returns, breadCrumb.AllowDrillDownPaths)));
                              string itemCategoryType = FindNonEmptyBreadCrumbItem(returns, breadCrumb.ItemCategoryTypes);

                              // When both the row and the bread crumb have a category type,
                              // drill-down is allowed only if they match ignoring case, replacing
                              // the value set when the crumb was built.
                              if (!String.IsNullOrEmpty(itemCategoryType))
                              {
                                  crumb.ItemCategoryType = itemCategoryType;

                                  if (!String.IsNullOrEmpty(breadCrumb.CategoryType))
                                  {
                                      crumb.AllowDrillDown = String.Equals(itemCategoryType, breadCrumb.CategoryType, StringComparison.OrdinalIgnoreCase);
                                  }
                              }
                              breadCrumb.SelectedCrumb.Items.Add(crumb);
                          }
                      }
                  }

                  // Only Selectors go through auto-hide, after all rows are added so the item
                  // count is final.
                  if (returntoElement is Selector)
                  {
                      showOrHideControls(returntoElement, dispatcher);
                  }

                  // The page is told about the filled control whenever there is a current page,
                  // even after a fill stopped by a missing property.
                  if (_currentPageName != null)
                  {
                      (_wizardpages[_currentPageName] as ISmartWizardPage).OnControlPopulated(returntoElement);
                  }

                  if (breadCrumbControl != null)
                  {
                      // Events are re-enabled only here, at the very end, after the page has been
                      // notified.
                      breadCrumbControl.DisableEvents = false;
                  }
              }));
        }

        /// <summary>
        /// When the AutoHideIfNoItems attribute parses as true, a Selector with zero or one item is
        /// collapsed and one with more items is shown again. Controls whose LinkedToControl
        /// attribute resolves to this control's name are given the same visibility. Visibility only
        /// moves between Visible and Collapsed, so a Hidden control is left as it is.
        /// </summary>
        public void showOrHideControls(FrameworkElement listControl, Dispatcher dispatcher)
        {
            string AutoHideIfNoItems = GetControlAttribute(listControl, "AutoHideIfNoItems");
            bool AutoHide = false;

            Boolean.TryParse(AutoHideIfNoItems, out AutoHide);
            if (AutoHide)
            {
                // One item counts as empty too: 0 or 1 items collapse the list, 2 or more show it.
                if ((listControl as Selector).Items.Count == 0 || ((listControl as Selector).Items.Count == 1))
                {
                    if ((listControl as Selector).Visibility == System.Windows.Visibility.Visible)
                    {
                        (listControl as Selector).Visibility = System.Windows.Visibility.Collapsed;

                        foreach (string control in _controls.Keys)
                        {
                            // The Invoke callback receives each control as linkedControl; its
                            // LinkedToControl may be tokenized and is resolved before comparing
                            // with the list's Name.
                            _controls[control].Invoke((linkedControl) =>
                                {
                                    string LinkedToControl = GetControlAttribute(linkedControl, "LinkedToControl");

                                    LinkedToControl = ResolveTokenizedControlName(LinkedToControl, false, dispatcher);

                                    if (LinkedToControl == listControl.Name)
                                    {
                                        linkedControl.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                });
                        }
                    }
                }
                else if (((listControl as Selector).Visibility == System.Windows.Visibility.Collapsed))
                {
                    (listControl as Selector).Visibility = System.Windows.Visibility.Visible;

                    foreach (var control in _controls.Keys)
                    {
                        _controls[control].Invoke((linkedControl) =>
                            {
                                string LinkedToControl = GetControlAttribute(linkedControl, "LinkedToControl");

                                LinkedToControl = ResolveTokenizedControlName(LinkedToControl, false, dispatcher);
                                if (LinkedToControl == listControl.Name)
                                {
                                    linkedControl.Visibility = System.Windows.Visibility.Visible;
                                }
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Copies properties of the last row in a result list into controls. Each tuple holds the
        /// property name, the control name and the property name handed to setControlValue. A
        /// property absent from the row is skipped without error, and name matching is
        /// case-sensitive.
        /// </summary>
        public void setReturnControlValues(List<Tuple<string, string, string>> returnProperties, SourceCode.SmartObjects.Client.SmartObjectList smartObjectList, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {

                foreach (Tuple<string, string, string> item in returnProperties)
                {
                    // Hack: Get the last smartobject in the resultset incase of multiple results
                    foreach (SmartProperty property in smartObjectList.SmartObjectsList[smartObjectList.SmartObjectsList.Count - 1].Properties)
                    {
                        if (property.Name.Equals(item.Item1))
                        {
                            // setControlValue calls Invoke again on the same dispatcher;
                            // Dispatcher.Invoke on its own thread runs the nested action
                            // immediately.
                            setControlValue(item.Item2, item.Item3, property.Value, dispatcher);
                            break;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Single-object form: each value is also stored in savedValues under the control name,
        /// replacing any earlier entry, before the control is set. The property indexer is used
        /// directly, so every first tuple item must name a property of the SmartObject.
        /// </summary>
        public void setReturnControlValues(List<Tuple<string, string, string>> returnProperties, SourceCode.SmartObjects.Client.SmartObject smartObject, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
          {

              foreach (Tuple<string, string, string> item in returnProperties)
              {
                  if (!savedValues.ContainsKey(item.Item2))
                  {
                      savedValues.Add(item.Item2, smartObject.Properties[item.Item1].Value);
                  }
                  else
                  {
                      savedValues[item.Item2] = smartObject.Properties[item.Item1].Value;
                  }
                  setControlValue(item.Item2, item.Item3, smartObject.Properties[item.Item1].Value, dispatcher);
              }
          }));
        }

        #region SmartWizardBreadCrumb
        /// <summary>
        /// Finds the first non empty return value in the breadcrumb items from the returns dictionary
        /// </summary>
        private string FindNonEmptyBreadCrumbItem(Dictionary<string, string> returns, List<string> paths)
        {
            // Paths are tried in list order; a path that is missing or maps to an empty string is
            // skipped, and no match gives an empty string. Example: paths Name then Title, with
            // Name '' and Title 'Q1', give 'Q1'.
            foreach (string path in paths)
            {
                if (returns.ContainsKey(path) && !String.IsNullOrEmpty(returns[path]))
                {
                    return returns[path];
                }
            }
            return String.Empty;
        }
        #endregion

        #region Read data from SmartWizards
        /// <summary>
        /// The parameterless form builds the grid with its value column not marked as a mapping.
        /// </summary>
        private K2Grid createDynamicDataGrid()
        {
            return createDynamicDataGrid(false);
        }

        /// <summary>
        /// Builds a three-column grid: read-only labels for field name and type bound to
        /// ColumnFieldFriendlyName and ColumnFieldType, and an editable K2TextBox column bound to
        /// ColumnK2FieldValue whose multi-line and required state come from each row's MultiLine
        /// and Required paths. isReturnMapper only sets IsMapping on that value column.
        /// </summary>
        private K2Grid createDynamicDataGrid(bool isReturnMapper)
        {
            K2Grid grid = new K2Grid() { };
            grid.ColumnDefinitions.Clear();
            grid.ColumnDefinitions.Add(new K2GridColumnDefinition() { ColumnType = K2GridColumnType.Label, Heading = "Field Name", Path = "ColumnFieldFriendlyName", Width = new GridLength(150, GridUnitType.Pixel), });
            grid.ColumnDefinitions.Add(new K2GridColumnDefinition() { ColumnType = K2GridColumnType.Label, Heading = "Field Type", Path = "ColumnFieldType", Width = new GridLength(100, GridUnitType.Pixel), IsMapping = false });
            grid.ColumnDefinitions.Add(new K2GridColumnDefinition() { ColumnType = K2GridColumnType.K2TextBox, Heading = "Field Value", Path = "ColumnK2FieldValue", MultiLinePath = "MultiLine", Width = new GridLength(200, GridUnitType.Pixel), IsMapping = isReturnMapper, RequiredPath = "Required" });
            // Empty field values are accepted, so rows need not all be filled.
            grid.AllowEmptyValues = true;
            return grid;
        }
        #endregion
    }
}
