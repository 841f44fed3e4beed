/*
 * Gathers the values entered in the smart wizard's dynamic controls for saving, and checks that an
 * item reference name will not clash with those of other activities in the process.
 * saveSmartWizardValues walks every SmartWizardPage in _pages and each child control. It skips
 * controls whose Tag XML marks them as toggled and hands a control name, value and type string to
 * CreateControlXml or CreateGridXml. ItemReferenceNamesUnique reads the event definition in
 * _wizardEventXml, scans every activity's wizard XML and the process reference fields, and reports
 * which kind of clash it found. Shared state read or written here includes _wizardEventXml,
 * _pages, _activity, _returnControl and _controlNameMatched.
 */
namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
  using System;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Browser;
  using System.Windows.Controls;
  using System.Xml.Linq;
  using System.Xml.XPath;
  using Sourcecode.WebDesigner.Designer;
  using Sourcecode.WebDesigner.Designer.DragDrop;
  using Sourcecode.WebDesigner.Designer.MVC;
  using Sourcecode.WebDesigner.Designer.Properties;
  using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
  using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
  using ObjectExplorer = Sourcecode.WebDesigner.Designer.ObjectExplorer;

  /// <summary>
  /// Class to manage the dynamic UI, implements IWizardControl
  /// </summary>
  public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
  {
    /// <summary>
    /// Returns true with both out flags false unless a clash is found. It returns false with
    /// systemNameFound true when the name had to be numbered to become unique but this event stores
    /// no ItemReferenceName. It returns false with displayNameFound true when a process reference
    /// field has the same display name but a different system name. Only mappings reached from
    /// runtime steps whose Method carries a SaveReference are checked.
    /// </summary>
    private bool ItemReferenceNamesUnique(string controlName, string valueToSet, out bool displayNameFound, out bool systemNameFound)
    {
      XElement smartObjectMappings = null;
      string saveField = string.Empty;
      string loadField = string.Empty;

      // Without runtime steps nothing is checked and the method falls through to the success
      // result at the end.
      XElement runtimeEvents = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Runtime/RuntimeSteps");
      if (runtimeEvents != null)
      {
        // For each runtime step, the query finds the event named by its Event attribute, takes
        // that event's Target, and selects the SmartObjectMapping of that name. Only mappings
        // whose Method has a SaveReference attribute are kept. When the event is missing, target
        // is null and the concatenation searches for a mapping named by an empty string.
        foreach (var xElement in from xElement in runtimeEvents.Elements()
                                 let nameMatch = xElement.Attribute("Event").Value
                                 let target = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + nameMatch + "']") == null ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + nameMatch + "']").Attribute("Target").Value
                                 select _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + target + "']")
                                   into smartObjectMapping where smartObjectMapping != null && smartObjectMapping.Element("Method").Attribute("SaveReference") != null select smartObjectMapping)
        {
          // Every kept mapping is examined in turn; only a detected clash leaves the loop early.
          smartObjectMappings = xElement;

          if (smartObjectMappings != null)
          {
            // Missing attributes become empty strings. When SaveReference equals LoadReference,
            // the numbering below never bumps the counter.
            saveField = smartObjectMappings.Element("Method").Attribute("SaveReference") == null ? "" : smartObjectMappings.Element("Method").Attribute("SaveReference").Value.ToString();
            loadField = smartObjectMappings.Element("Method").Attribute("LoadReference") == null ? "" : smartObjectMappings.Element("Method").Attribute("LoadReference").Value.ToString();

            // The reference named by SaveReference is looked up under the Property whose Name
            // child is WizardXML; if none exists this mapping is skipped.
            XElement reference = _wizardEventXml.XPathSelectElement("EventItemProperties/Property[Name='WizardXML']/Value/SmartWizard/References/Reference[@Name='" + saveField + "']");
            if (reference != null)
            {
              string name = reference.Attribute("SystemName").Value;

              //This will remove the square brackets (if applicable) in the Reference System Name
              const string RegexString = "(?<={).*(?=})";
              // The pattern takes the text between the first '{' and the last '}'. For example,
              // "{Order}" becomes "Order". A name without braces is left unchanged.
              Match match = Regex.Match(name, RegexString);
              if (match.Success)
              {
                name = match.Value;
              }

              //Make sure the SystemName of the ItemReference Field that you're checking and the Control's Name are actually the same. Otherwise you might catch a control that has the same DisplayName as the ItemReference Field, but is not the field you're mirroring. (451024)
              if (name.Equals(controlName))
              {
                // The untouched input is kept for the display-name comparison against the process
                // reference fields further down.
                string valueToSetDisplayName = valueToSet;
                //this is the display name
                string valueToSetUpdated = valueToSet;
                int count = 0;
                // The candidate system name swaps spaces for underscores, so "Order Id" becomes
                // "Order_Id".
                string valueToSetSystemName = valueToSet.Replace(' ', '_');
                String displayName = string.Empty;
                //get the system name
                // 452810: ItemRef Field not showing in the Data Collection Tab
                // Check if ItemReferenceName exists in the Event Page Details. If it does, use that as the System Name
                // instead of the stripping out invalid characters in the Display Name.
                if (_wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName") != null)
                {
                  displayName = _wizardEventXml.Element("EventPageDetails").Element("ItemReferenceName").Value;
                }
                else if (_wizardEventXml.Element("EventPageDetails").Element("Reference") != null)
                {
                  foreach (XElement reference1 in _wizardEventXml.Element("EventPageDetails").Elements("Reference"))
                  {
                    if (reference1.Attribute("ID").Value.Equals(controlName))
                    {
                      displayName = reference1.Element("ItemReferenceName") != null ? reference1.Element("ItemReferenceName").Value : string.Empty;
                    }
                  }
                }

                // The activity scan restarts from the first activity after every bump until no
                // other activity holds the current candidate. Example: another activity holds
                // "Order_Id", so count becomes 1 and the candidate becomes "Order_Id_1" / "Order
                // Id 1". If a further activity holds "Order_Id_1", count becomes 2, and so on.
                bool startOver = true;
                while (startOver)
                {
                  startOver = false;
                  foreach (ObjectModel.Activity act in MainApplication.MainApplicationControl.Process.Activities)
                  {
                    // Activities without wizard XML cannot hold an item reference name and are
                    // skipped.
                    if (act.WizardEventXml != string.Empty)
                    {
                      if (MainApplication.SelectSingleNode(XDocument.Parse(act.WizardEventXml).Root, "/Event/EventPageDetails/ItemReferenceName") != null)
                      {
                        // The comparison ignores case using the current culture, so "order_id"
                        // clashes with "Order_Id".
                        if (String.Compare(MainApplication.SelectSingleNode(XDocument.Parse(act.WizardEventXml).Root, "/Event/EventPageDetails/ItemReferenceName").Value, valueToSetSystemName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                          // A match counts as a clash only when the save and load references
                          // differ and the activity is not the one being edited (_activity).
                          if (!saveField.Equals(loadField) && act.Guid != _activity.Guid)
                          {
                            ++count;
                            // The suffix is always built from the original input, not from the
                            // previous candidate, so numbers replace each other rather than
                            // stacking.
                            valueToSetUpdated = valueToSet + " " + count;
                            valueToSetSystemName = valueToSet.Replace(' ', '_') + "_" + count;
                            startOver = true; //start over at the point where we check the system name
                            break;
                          }
                        }
                      }
                      else if (MainApplication.SelectSingleNode(XDocument.Parse(act.WizardEventXml).Root, "/Event/EventPageDetails/Reference") != null)
                      {

                        // Activities that store names per Reference element are checked one
                        // Reference at a time against the same candidate.
                        foreach (XElement reference1 in MainApplication.SelectSingleNode(XDocument.Parse(act.WizardEventXml).Root, "/Event/EventPageDetails").Elements("Reference"))
                        {

                          //compare values in SystemName
                          if (String.Compare(reference1.Element("ItemReferenceName").Value, valueToSetSystemName, StringComparison.CurrentCultureIgnoreCase) == 0)
                          {
                            if (!saveField.Equals(loadField) && act.Guid != _activity.Guid)
                            {
                              ++count;
                              valueToSetUpdated = valueToSet + " " + count;
                              valueToSetSystemName = valueToSet.Replace(' ', '_') + "_" + count;
                              startOver = true; //start over at the point where we check the system name
                              break;
                            }
                          }
                        }

                        // The inner break only leaves the Reference loop; this break also leaves
                        // the activity loop so the while loop can start the scan again.
                        if (startOver)
                        {
                          break;
                        }
                      }
                    }
                  }
                }

                //Now that we have the proper field name we need to check that it exists already
                //check to see if the SystemName has changed. The value of valueToSetDisplayName stays the same.
                if (!valueToSet.Equals(valueToSetUpdated, StringComparison.InvariantCultureIgnoreCase))
                {
                  //tell MainApplication that there is a problem
                  if (string.IsNullOrEmpty(displayName))
                  {
                    // A numbered name without a stored system name to fall back on is reported as
                    // a system-name clash.
                    displayNameFound = false;
                    systemNameFound = true;
                    return false;
                  }
                }
                if (!String.IsNullOrEmpty(displayName))
                {
                  // A stored system name takes precedence over the generated one for the
                  // reference-field comparison below.
                  valueToSetSystemName = displayName;
                }
                // Each reference field whose display name equals the original input, ignoring
                // case, must also carry the expected system name. The first one that does not ends
                // the method with a display-name clash.
                if (MainApplication.MainApplicationControl.Process.ReferenceFields.Count > 0)
                {
                  //Caution: two fields can have the same reference name!
                  for (int i = 0; i < MainApplication.MainApplicationControl.Process.ReferenceFields.Count; i++)
                  {
                    //if we have found that DisplayName
                    if (MainApplication.MainApplicationControl.Process.ReferenceFields[i].DisplayName.Equals(valueToSetDisplayName, StringComparison.InvariantCultureIgnoreCase))
                    {
                      //Now we must check if this is the same referernce as the main Item is. We'll compare the systemName
                      //we've generated in this method (valueToSetSystemName) with the systemName of the reference
                      //(ReferenceFields[i].Name) and it they are out of sync then there is a problem
                      if (!MainApplication.MainApplicationControl.Process.ReferenceFields[i].Name.Equals(valueToSetSystemName, StringComparison.InvariantCultureIgnoreCase))
                      {
                        //tell MainApplication that there is a problem
                        displayNameFound = true;
                        systemNameFound = false;
                        return false;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Reached when no mapping produced a clash, including when no runtime steps or matching
      // mappings exist.
      displayNameFound = false;
      systemNameFound = false;
      return true;
    }

    /// <summary>
    /// Returns true when any SmartObjectMapping's Method has a ListControl attribute whose
    /// brace-stripped value equals controlName exactly (case-sensitive). Mappings without a Method
    /// or with an empty ListControl are ignored. Each GetControlName call overwrites
    /// _controlNameMatched, so after the call it reflects the last ListControl examined.
    /// </summary>
    private bool checkIfControlIsLinkedToMapping(string controlName)
    {
      //checks if the controlName passed in is linked to a SmartObject mapping
      bool linked = false;
      // With no event XML loaded, the control is treated as unlinked.
      if (_wizardEventXml != null)
      {
        XElement smartObjectMappings = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings");
        if (smartObjectMappings != null)
        {
          foreach (XElement smartObjectMapping in smartObjectMappings.Elements())
          {
            if (smartObjectMapping.Element("Method") != null)
            {
              string name = smartObjectMapping.Element("Method").Attribute("ListControl") == null ? null : smartObjectMapping.Element("Method").Attribute("ListControl").Value;
              if (!string.IsNullOrEmpty(name))
              {
                name = GetControlName(name, out _controlNameMatched);
                if (name.Equals(controlName))
                {
                  linked = true;
                  break;
                }
              }
            }
          }
        }
      }
      return linked;
    }

    /// <summary>
    /// Searches the pages in order and lets the first page that has an element with this name
    /// decide. For known control types the result is IsEnabled. A radio button always counts as
    /// enabled, and a breadcrumb item uses its parent breadcrumb's state. A found element of any
    /// other type lets the search continue on later pages, and a name found nowhere counts as
    /// enabled.
    /// </summary>
    private bool checkIsControlEnabled(string controlName)
    {
      foreach (IWizardControl page in _pages)
      {
        if (page is SmartWizardPage)
        {
          FrameworkElement fe = (page as SmartWizardPage).FindName(controlName) as FrameworkElement;
          if (fe != null)
          {
            if (fe is WatermarkExpressionBuilder)
            {
              return (fe as WatermarkExpressionBuilder).IsEnabled;
            }
            if (fe is DropDownCombo)
            {
              return (fe as DropDownCombo).IsEnabled;
            }
            if (fe is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView)
            {
              return (fe as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView).IsEnabled;
            }
            if (fe is CheckBox)
            {
              return (fe as CheckBox).IsEnabled;
            }
            if (fe is RadioButton)
            {
              return true;
            }
            if (fe is BreadCrumbControl)
            {
              return (fe as BreadCrumbControl).IsEnabled;
            }
            if (fe is BreadCrumbItemControl)
            {
              // A breadcrumb item has no enabled state of its own that is consulted; its
              // containing breadcrumb control decides.
              return ((fe as BreadCrumbItemControl).Parent as BreadCrumbControl).IsEnabled;
            }
            if (fe is ModalDialogControl)
            {
              return (fe as ModalDialogControl).IsEnabled;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Strips braces from a reference name and reports whether any were found. "{Txt1}" gives
    /// "Txt1" with matched true; "Txt1" gives "Txt1" with matched false. The match is greedy, so
    /// "{a}{b}" gives "a}{b".
    /// </summary>
    private string GetControlName(string controlName, out bool matched)
    {
      matched = false;

      //This will remove the square brackets (if applicable) in the Reference System Name
      const string RegexString = "(?<={).*(?=})";
      Match match = Regex.Match(controlName, RegexString);
      if (match.Success)
      {
        matched = true;
        controlName = match.Value;
      }

      return controlName;
    }

    /// <summary>
    /// Wraps plain text into the serialized XML of a simple text expression. The attributes are
    /// Simple="True", an empty Name, ReturnType system.string, Type Text, and RichText and
    /// MailTemplate both "False". The text appears in both Default and Text, and DesigntimeValue is
    /// empty. XElement escapes the text, so markup passed in, such as the link-button XML, is
    /// stored as escaped content.
    /// </summary>
    private string buildExpressionField(string textValue)
    {
      XElement expressionField = new XElement("Expression");
      XAttribute fieldType = new XAttribute("Type", "Text");
      XAttribute isSimple = new XAttribute("Simple", "True");
      XAttribute name = new XAttribute("Name", "");
      XAttribute returnType = new XAttribute("ReturnType", "system.string");
      XAttribute richText = new XAttribute("RichText", "False");
      XAttribute template = new XAttribute("MailTemplate", "False");
      expressionField.Add(isSimple);
      expressionField.Add(name);
      expressionField.Add(returnType);
      expressionField.Add(fieldType);
      expressionField.Add(richText);
      expressionField.Add(template);

      XElement defaultexpressionvalue = new XElement("Default", textValue);
      XElement textFieldValue = new XElement("Text", textValue);
      XElement designTimeValue = new XElement("DesigntimeValue", "");
      expressionField.Add(defaultexpressionvalue);
      expressionField.Add(textFieldValue);
      expressionField.Add(designTimeValue);

      return expressionField.ToString();
    }

    /// <summary>
    /// Persists every control on every smart wizard page. Most control types are saved only while
    /// enabled. Labels, filter controls, modal dialogs and toggle buttons are saved without an
    /// enabled check. Each value goes to CreateControlXml under the control's name, or under a name
    /// with a suffix such as _Filter, _Data or _DisplayName, together with a type string describing
    /// the control kind.
    /// </summary>
    private void saveSmartWizardValues()
    {
      foreach (IWizardControl page in _pages)
      {
        if (page is SmartWizardPage)
        {
          foreach (FrameworkElement fe in (page as SmartWizardPage).Controls.Children)
          {
            if (fe != null)
            {
              //Check wheather the control is toggled
              XElement config = null;
              // A non-null Tag must hold well-formed XML, because it is parsed here. The parsed
              // config is reused below for the ReturnsList and Enabled settings.
              if (fe.Tag != null)
              {
                config = XElement.Parse((fe.Tag).ToString());
                if (config.Attribute("Toggled") != null)
                {
                  if (config.Attribute("Toggled").Value == "True")
                  {
                    // A control whose Tag has Toggled="True" is skipped entirely, whatever its
                    // type.
                    continue; //means the control is toggled, not required to save value.
                  }
                }
              }

              if (fe is ObjectListBox)
              {
                ObjectListBox objectListBox = fe as ObjectListBox;
                if (objectListBox.IsEnabled)
                {
                  foreach (IObjectListBoxControl objectListBoxItem in objectListBox.AllItems)
                  {
                    if (objectListBoxItem.IsChecked())
                    {
                      // Each checked item gets its own entry named after the list box and the item
                      // ID, so list "Docs" with item ID 3 yields "Docs_3". Items whose value is
                      // not a string are not saved.
                      string controlName = fe.Name + "_" + objectListBoxItem.ID;
                      string controlValue = objectListBoxItem.Value.Value as string;
                      if (controlValue != null)
                      {
                        CreateGridXml(controlName, controlValue, "ObjectListBox");
                        const string RegexString = "(?<={).*(?=})";
                        // _returnControl is stripped of braces and written back to the field, so
                        // the stripped form persists for later items and calls.
                        Match match = Regex.Match(_returnControl, RegexString);
                        if (match.Success)
                        {
                          _returnControl = match.Value;
                        }
                        if (!string.IsNullOrEmpty(_returnControl) && fe.Name.Equals(_returnControl))
                        {
                          controlName += "_" + "RETURN";
                          // When this list box is the return control, a second entry
                          // "Docs_3_RETURN" is written. Its value is "DF_" followed by the
                          // TemplateName inside the item's ExpressionField XML.
                          controlValue = "DF_" + XElement.Parse(objectListBoxItem.Value.Value as string).Element("ExpressionField").Element("TemplateName").Value;
                          CreateGridXml(controlName, controlValue, "ObjectListBox");
                        }
                      }
                    }
                  }
                }
              }
              else if (fe is WatermarkExpressionBuilder)
              {
                WatermarkExpressionBuilder control = fe as WatermarkExpressionBuilder;
                if (control.IsEnabled)
                {
                  // Item reference name fields are saved as their plain text rather than as
                  // expression XML.
                  if (fe.Name.EndsWith("_ItemRefSystemName") || fe.Name.EndsWith("_ItemRefDisplayName"))
                  {
                    CreateControlXml(fe.Name, control.GetText(), "WatermarkExpressionBuilder");
                  }
                  else if (!string.IsNullOrEmpty(control.GetXml()))
                  {
                    // Other expression builders save their XML, which is skipped when empty. An
                    // IsList="true" attribute is added when the Tag config's ReturnsList parses as
                    // true; an unparsable value counts as false.
                    XElement xml = XElement.Parse(control.GetXml());

                    if (config != null)
                    {
                      if (config.Attribute("ReturnsList") != null)
                      {
                        bool bReturnsList = false;
                        Boolean.TryParse(config.Attribute("ReturnsList").Value, out bReturnsList);
                        if (bReturnsList)
                        {
                          xml.Add(new XAttribute("IsList", true));
                        }
                      }
                    }

                    CreateControlXml(fe.Name, xml.ToString(), "WatermarkExpressionBuilder");
                  }
                }
              }
              else if (fe is TextBlock)
              {
                TextBlock control = fe as TextBlock;
                // A label is saved when its config has no Enabled attribute (or there is no
                // config). With the attribute, it is saved only when the value is "True", ignoring
                // case.
                if (config != null && config.Attribute("Enabled") != null)
                {
                  if (string.Equals(config.Attribute("Enabled").Value, "True", StringComparison.InvariantCultureIgnoreCase))
                  {
                    CreateControlXml(fe.Name, control.Text, "Label");
                  }
                }
                else
                {
                  CreateControlXml(fe.Name, control.Text, "Label");
                }
              }
              else if (fe is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView)
              {
                SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView control = fe as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView;
                if (control.AllowMultipleSelections)
                {
                  if (control.IsEnabled && control.SelectedItems != null)
                  {
                    // Multi-select lists join the selected data with ';' and prepend a space on
                    // every pass. Items "a" and "b" give " a;" and then "  a;b;" before
                    // ToTrimmedString is applied. With no selected data, an empty string is still
                    // saved.
                    string items = string.Empty;                    
                    foreach (ListViewItemControl item in control.SelectedItems)
                    {
                      if (item.SelectedItemData != null)
                      {
                        items = " " + items + item.SelectedItemData + ";";
                      }
                    }
                    CreateControlXml(fe.Name, StringFunc.ToTrimmedString(items), "ListBox");                    
                  }
                }
                else
                {
                  // Single-select lists save only when an item with non-null data is selected.
                  if (control.IsEnabled && control.SelectedItem != null)
                  {
                    if (control.SelectedItem.SelectedItemData != null)
                    {
                      CreateControlXml(fe.Name, StringFunc.ToTrimmedString(control.SelectedItem.SelectedItemData), "ListBox");
                    }
                  }
                }
              }
              else if (fe is DropDownCombo)
              {
                DropDownCombo control = fe as DropDownCombo;
                if (control.IsEnabled && control.SelectedItemData != null)
                {
                  CreateControlXml(fe.Name, StringFunc.ToTrimmedString(control.SelectedItemData), "DropDownCombo");
                }
              }
              else if (fe is CheckBox)
              {
                CheckBox control = fe as CheckBox;
                if (control.IsEnabled)
                {
                  // IsChecked is a nullable bool, so an indeterminate check box passes null to
                  // ToTrimmedString.
                  CreateControlXml(fe.Name, StringFunc.ToTrimmedString(control.IsChecked), "CheckBox");
                }
              }
              else if (fe is RadioButton)
              {
                RadioButton control = fe as RadioButton;
                if (control.IsEnabled)
                {
                  CreateControlXml(fe.Name, StringFunc.ToTrimmedString(control.IsChecked), "RadioButton");
                }
              }
              else if (fe is FilterControl)
              {
                FilterControl control = fe as FilterControl;
                // The filter XML is saved under name_Filter when present. The result is saved
                // under the control name only when non-empty, formatted into the resource
                // template. The template's placeholders take, in order, the name twice, the
                // property name, the property display name, the init data twice and the result.
                string resultValue = (control).GetResultXml();
                XElement filter = (control).GetFilterXml();
                string valueToPast = Resource.FilterControlTemplateXml;
                valueToPast = string.Format(valueToPast, new object[] { control.Name, control.Name, control.PropertyName, control.PropertyDisplayName, control.InitData, control.InitData, resultValue });
                if (filter != null)
                {
                  CreateControlXml(fe.Name + "_Filter", filter.ToString(), "K2FilterGrid");
                }
                if (!string.IsNullOrEmpty(resultValue))
                {
                  CreateControlXml(fe.Name, valueToPast, "K2FilterGrid");
                }
              }
              else if (fe is BreadCrumbControl)
              {
                BreadCrumbControl control = fe as BreadCrumbControl;
                if (control.IsEnabled)
                {
                  // A breadcrumb with a selected item saves that item's data. Otherwise it saves
                  // SelectedCrumbData, which allows link buttons to be cleared when editing.
                  if (control.SelectedItem != null)
                  {
                    //Item should always be added, regardless of whether there are Linkbuttons or not.
                    //That's how the developer knows that he has to select an item before any of the Linkbuttons can be activated.
                    if (control.IsPlainBreadCrumbControl)
                    {
                      // For a plain breadcrumb, the selected item is appended to the control's own
                      // LinkButtonsXml as an Item with drill-down disabled. That makes it part of
                      // the _Data value written below.
                      XElement linkButtonXml = new XElement("Item");
                      XElement linkButtonName = new XElement("Content", control.SelectedItem.SelectedItemText);
                      XElement linkButtonValue = new XElement("Id", control.SelectedItem.SelectedItemData);
                      XElement linkButtonPopupDescription = new XElement("Description", control.SelectedItem.SelectedItemDescription);
                      XElement linkButtonDrillDown = new XElement("AllowDrillDown", "False");
                      linkButtonXml.Add(linkButtonName);
                      linkButtonXml.Add(linkButtonValue);
                      linkButtonXml.Add(linkButtonPopupDescription);
                      linkButtonXml.Add(linkButtonDrillDown);
                      control.LinkButtonsXml.Add(linkButtonXml);
                    }
                    CreateControlXml(fe.Name, control.SelectedItem.SelectedItemData, "BreadCrumb");
                  }

                  //We should still execute it, even if there's no linkbuttons, because it will help to clear out the LinkButtons when updating whilst editing.
                  else if (control.SelectedCrumbData != null)
                  {
                    CreateControlXml(fe.Name, control.SelectedCrumbData, "BreadCrumb");
                  }

                  if (control.LinkButtonsXml != null)
                  {
                    if (control.IsPlainBreadCrumbControl)
                    {
                      // The link-button XML is serialized and wrapped as a text expression under
                      // name_Data, and only for plain breadcrumbs.
                      CreateControlXml(fe.Name + "_Data", buildExpressionField(StringFunc.ToTrimmedString(control.LinkButtonsXml)), "BreadCrumb");
                    }
                  }
                }
              }
              else if (fe is ModalDialogControl)
              {
                // A modal dialog writes three entries: its name for the expression value,
                // name_breadCrumb for the selected crumb, and name_breadCrumbData for the link
                // buttons. All three are written even when a value was never assigned.
                XmlObjects.Property waterMarkControlProperty = new XmlObjects.Property { Name = fe.Name };
                XmlObjects.Property breadCrumbProperty = new XmlObjects.Property { Name = fe.Name + "_breadCrumb" };
                XmlObjects.Property breadCrumbPropertyData = new XmlObjects.Property { Name = fe.Name + "_breadCrumbData" };

                //Item should always be added, regardless of whether there are Linkbuttons or not.
                //That's how the developer knows that he has to select an item before any of the Linkbuttons can be activated.

                //this element is used to store the value of the modal dialog control
                XElement modalDialogXml = new XElement("ModalDialog");

                //Get the value of the watermarkexpressionbuilder
                WatermarkExpressionBuilder control1 = (fe as ModalDialogControl).waterMarkExpressionBuilder;
                // The embedded expression builder follows the same rules as a standalone one,
                // except that no IsList attribute is added.
                if (control1.IsEnabled)
                {
                  if (control1.Name.EndsWith("_ItemRefSystemName") || control1.Name.EndsWith("_ItemRefDisplayName"))
                  {
                    waterMarkControlProperty.Value = control1.GetText();
                  }
                  else if (!string.IsNullOrEmpty(control1.GetXml()))
                  {
                    waterMarkControlProperty.Value = control1.GetXml();
                  }
                }

                //get the breadcrumb values
                BreadCrumbControl control2 = (fe as ModalDialogControl).breadCrumbControl;

                // The embedded breadcrumb is read without an enabled check, and the selected item
                // is always appended as an Item, plain breadcrumb or not.
                if (control2.SelectedItem != null)
                {
                  //Item should always be added, regardless of whether there are Linkbuttons or not.
                  //That's how the developer knows that he has to select an item before any of the Linkbuttons can be activated.
                  XElement linkButtonXml = new XElement("Item");
                  XElement linkButtonName = new XElement("Content", control2.SelectedItem.SelectedItemText);
                  XElement linkButtonValue = new XElement("Id", control2.SelectedItem.SelectedItemData);
                  XElement linkButtonPopupDescription = new XElement("Description", control2.SelectedItem.SelectedItemDescription);
                  XElement linkButtonDrillDown = new XElement("AllowDrillDown", "False");
                  linkButtonXml.Add(linkButtonName);
                  linkButtonXml.Add(linkButtonValue);
                  linkButtonXml.Add(linkButtonPopupDescription);
                  linkButtonXml.Add(linkButtonDrillDown);
                  control2.LinkButtonsXml.Add(linkButtonXml);

                  //save the value of the linkbutton
                  breadCrumbProperty.Value = control2.SelectedItem.SelectedItemData;
                }
                else if (control2.SelectedCrumbData != null)
                {
                  breadCrumbProperty.Value = control2.SelectedCrumbData;
                }

                //save the value of the linkbutton data
                if (control2.LinkButtonsXml != null)
                {
                  // Link buttons are wrapped with buildExpressionField, as for a standalone plain
                  // breadcrumb.
                  breadCrumbPropertyData.Value = buildExpressionField(StringFunc.ToTrimmedString(control2.LinkButtonsXml));
                }

                //set the properties
                CreateControlXml(waterMarkControlProperty.Name, waterMarkControlProperty.Value, "ModalDialogControl");
                CreateControlXml(breadCrumbProperty.Name, breadCrumbProperty.Value, "ModalDialogControl");
                CreateControlXml(breadCrumbPropertyData.Name, breadCrumbPropertyData.Value, "ModalDialogControl");
              }
              else if (fe is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ToggleButton)
              {
                // A toggle button's Tag must hold XML; its SavedState attribute is saved with type
                // "Button" when present.
                XElement toggleButtonStateXml = XElement.Parse(((fe as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ToggleButton).Tag).ToString());
                if (toggleButtonStateXml != null)
                {
                  if (toggleButtonStateXml.Attribute("SavedState") != null)
                  {
                    CreateControlXml(fe.Name, toggleButtonStateXml.Attribute("SavedState").Value, "Button");
                  }
                }
              }
              else if (fe is DateTimePickerControl)
              {
                DateTimePickerControl control = (fe as DateTimePickerControl);
                // A date is saved only when the picker is enabled and valid. A DateFormat
                // attribute in the Tag is used as the format string; without it the default,
                // culture-dependent DateTime text is used.
                if (control.IsEnabled && control.IsValid)
                {
                  XAttribute configurationValue = XElement.Parse(((fe as DateTimePickerControl).Tag).ToString()).Attribute("DateFormat");
                  if (configurationValue != null)
                  {
                    CreateControlXml(fe.Name, control.SelectedDate.ToString(configurationValue.Value), "K2DatePicker");
                  }
                  else
                  {
                    CreateControlXml(fe.Name, control.SelectedDate.ToString(), "K2DatePicker");
                  }
                }
              }
              else if (fe is SourceCode.WebDesigner.DesignerPlugin.General.Controls.SmartObjectPickerControl)
              {
                // An enabled SmartObject picker saves two entries: its SmartObjectId under the
                // control name and the display name under name_DisplayName.
                SourceCode.WebDesigner.DesignerPlugin.General.Controls.SmartObjectPickerControl control = fe as SourceCode.WebDesigner.DesignerPlugin.General.Controls.SmartObjectPickerControl;

                if (control.IsEnabled)
                {
                  //Save SmartObject System Name
                  CreateControlXml(fe.Name, control.SmartObjectId, "SmartObjectPicker");
                  //Save SmartObject Display Name
                  CreateControlXml(fe.Name + "_DisplayName", control.SmartObjectDisplayName, "SmartObjectPicker");
                }
              }
            }
          }
        }
      }
    }

  }
}
