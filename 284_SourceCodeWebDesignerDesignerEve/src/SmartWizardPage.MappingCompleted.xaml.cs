/*
 * Handles events raised by the wizard's controls and queues the data mappings they trigger.
 * HandleEvents reads a control's Tag XML and looks up each named event in _wizardEventXml. It adds
 * DataMappingSet children or SmartObjectMapping elements to _synchronousMappingsToExecute,
 * decrementing _methodsCompleted once per queued item. It then runs the queue through
 * ProcessSynchronousMappingsToExecute, or hands that to confirmation handlers. GenericFireEvent
 * queues mapping methods by their ReturnControl, while GetSmartObjectName resolves a SmartObject
 * attribute whose "{name}" placeholders are filled from control values. Smaller helpers validate a
 * control's text against a regex and truncate text to a MaxLength.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.WizardService;
using System.Xml.Linq;
using System.Windows.Documents;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCodeHelpers.ConversionHelpers;
using System.Xml.XPath;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Linq;
using RuntimeConnection = SourceCode.WebDesigner.Designer.Communication.Core;
using RunTime = SourceCode.WebDesigner.Designer.Communication;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Collections;
using System.Windows.Interactivity;


using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.Security;
using System.Collections.Generic;
using System;
namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
   /// <summary>
   /// Smart Wizard
   /// </summary>
   public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop, IDynamicWizardPage
   {
       /// <summary>
       /// Truncates a WatermarkExpressionBuilder's text to the MaxLength in its Tag XML; other
       /// control types are ignored. With MaxLength "5" and text "abcdefg", the value becomes
       /// "abcde".
       /// </summary>
       private void checkTextboxMaxLength(FrameworkElement control)
        {
            if (control is WatermarkExpressionBuilder)
            {
                // The Tag must hold XML; a non-XML Tag makes XElement.Parse throw, and nothing
                // here catches it.
                XElement _tagXml = XElement.Parse((control as WatermarkExpressionBuilder).Tag.ToTrimmedString());
                if (_tagXml.Attribute("MaxLength") != null)
                {
                    int maxlen = 0;
                    // A missing or unparsable number leaves maxlen at 0, which the next check
                    // treats as no limit.
                    Int32.TryParse(_tagXml.Attribute("MaxLength").Value.ToTrimmedString(), out maxlen);
                    if (maxlen != 0)
                    {
                        if ((control as WatermarkExpressionBuilder).GetText().Length > maxlen)
                        {
                            (control as WatermarkExpressionBuilder).SetValue((control as WatermarkExpressionBuilder).GetText().Substring(0, maxlen), false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Queues every mapping method, under any DataMappings child, whose ReturnControl names
        /// controlName. It only fills the queue and does not run it.
        /// </summary>
        public void GenericFireEvent(string controlName)
        {
            try
            {
                // When the wizard XML has no DataMappings node, nothing is queued and no error is
                // raised.
                XElement _eventsMappingXml = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/DataMappings");
                if (_eventsMappingXml != null)
                {
                    foreach (XElement dataMappingSetXml in _eventsMappingXml.Elements())
                    {
                        foreach (XElement methodXml in dataMappingSetXml.Elements())
                        {
                            string _returnControl = methodXml.Attribute("ReturnControl") == null ? string.Empty : methodXml.Attribute("ReturnControl").Value;
                            // The lookaround pattern captures the text between the first "{" and
                            // the last "}", so "{txtName}" yields "txtName". A value without
                            // braces is compared unchanged.
                            string _pattern = @"(?<={).*(?=})";
                            Match _match = Regex.Match(_returnControl, _pattern);

                            if (_match.Success)
                            {
                                _returnControl = _match.Value;
                            }

                            // The comparison is ordinal and case-sensitive, and a method with no
                            // ReturnControl matches only an empty controlName.
                            if (_returnControl.Equals(controlName))
                            {
                                // Each match adds one queued item and lowers _methodsCompleted by
                                // one, the same bookkeeping HandleEvents uses.
                                _synchronousMappingsToExecute.Add(methodXml);
                                _methodsCompleted--;
                            }
                        }
                    }
                }
            }
            catch (Exception il)
            {
                // The message is suppressed once the window is closed, but StopLoading still runs.
                if (!windowClosed)
                MainPage.ShowMessage(il.Message);

                StopLoading();
            }
        }



         #region Data Mapping implementation - mapping completed
       /// <summary>
      /// Handle the first event in the sequence invoked by button of checbox
      /// </summary>
      /// <param name="control"></param>
      /// <param name="eventInvoked"></param>
      private void HandleEvents(FrameworkElement control, String eventInvoked)
      {
            // These are declared outside the try so the catch block can use _controlName to find
            // the same modal dialog and stop its loader.
            string _sequence = string.Empty;
            string _controlName = string.Empty;
        try
        {
            if (_wizardEventXml != null)
            {
                string _tagText = string.Empty;
                _controlName = string.Empty;
                string _eventType = string.Empty;
                string _destination = string.Empty;
                XElement _controlXml = null;
                // Check boxes and radio buttons always proceed; other controls proceed only when
                // checkIsControlEnabled accepts their name, and otherwise nothing happens.
                if (control is CheckBox || control is RadioButton || checkIsControlEnabled(control.Name))
                {
                    // A control with an empty Tag has no event XML, so the method does nothing for
                    // it.
                    if (!string.IsNullOrEmpty(((FrameworkElement)control).Tag.ToTrimmedString()))
                    {
                        _controlXml = XElement.Parse(((FrameworkElement)control).Tag.ToTrimmedString());
                    }

                    if (_controlXml != null)
                    {
                        // The element is looked up by the Name in the tag XML, not by
                        // control.Name. A tag without a Name attribute throws here and ends in the
                        // catch block.
                        _controlName = _controlXml.Attribute("Name").Value;
                        _tagText = _controlXml.Name.LocalName;
                        FrameworkElement fElement = (base.FindName(_controlName) as FrameworkElement);
                     
                        if (fElement is ModalDialogControl)
                        {
                            ModalDialogControl modElement = fElement as ModalDialogControl;
                            if(modElement.breadcrumbPopUpControl != null)
                            {
                                modElement.breadcrumbPopUpControl.LoaderAnimationStart();
                            }                            
                        }

                        // A non-empty SpinnerText replaces the loader text; otherwise the current
                        // text stays.
                        if (_controlXml.Attribute("SpinnerText") != null)
                        {
                            string _spinnerText = _controlXml.Attribute("SpinnerText").Value;
                            if (!string.IsNullOrEmpty(_spinnerText))
                                this.LoaderAnimation.SpinnerText = _spinnerText;
                        }

                        LoaderAnimation.StartAnimation();
                        if (_wizContainer != null)
                            _wizContainer.OverrideButtonStates(false, false, false, true);

                        // The disable panel stays visible until StopLoading is called, either
                        // below, in the catch block, or later by code outside this file.
                        disablePanel.Visibility = Visibility.Visible;

                        // The attribute named by eventInvoked holds a comma-separated list of
                        // event names, for example "Validate,Load". The items are not trimmed, so
                        // "Validate, Load" gives " Load", which fails the lookup below.
                        List<string> eventsToInvoke = _controlXml.Attribute(eventInvoked).Value.ToTrimmedString().Split(',').ToList();

                        bool _firesSmartObjectMapping = false;
                        _errorSet = false; //initialize error false for each method, so that each method can reset it to true if error occured
                        // The list has already been read, so this run still fires it. The Tag is
                        // then replaced by the XElement with the OnToggled attribute removed.
                        if(eventInvoked.Equals("OnToggled", StringComparison.OrdinalIgnoreCase))
                        {
                            _controlXml.Attribute(eventInvoked).Remove();
                            control.Tag = _controlXml;
                        }

                            foreach (string eventName in eventsToInvoke)
                            {
                                // An unknown event name aborts the loop with an error, but items
                                // queued by earlier events stay in _synchronousMappingsToExecute.
                                if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']") == null)
                                    throw new Exception(string.Format(SourceCode.WebDesigner.DesignerPlugin.General.Resources.Resource.EventNotFoundError, eventName, _controlName));

                                // Type picks the switch branch and Target names the mapping to
                                // queue. Types other than the two below are skipped without
                                // effect.
                                _sequence = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Type").Value.ToTrimmedString();
                                _destination = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Target").Value.ToTrimmedString();

                                switch (_sequence)
                                {
                                    case "DataMapping":
                                        // A DataMapping event queues each child of the named
                                        // DataMappingSet in document order, one decrement per
                                        // child.
                                        XContainer _eventsMappingXml = (XContainer)_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/DataMappings/DataMappingSet[@Name='" + _destination + "']");
                                        if (_eventsMappingXml == null)
                                            throw new Exception(string.Format(SourceCode.WebDesigner.DesignerPlugin.General.Resources.Resource.DataMappingNotFoundError, _destination, eventName));
                                        foreach (XElement methodXml in _eventsMappingXml.Elements())
                                        {
                                            _synchronousMappingsToExecute.Add(methodXml);
                                            _methodsCompleted--;
                                        }
                                        _firesSmartObjectMapping = true;
                                        break;
                                    case "SmartObjectMapping":
                                        _firesSmartObjectMapping = true;
                                        // A SmartObjectMapping event queues the mapping element
                                        // itself as a single item.
                                        XElement _smartObjMappingXml = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + _destination + "']");
                                        if (_smartObjMappingXml == null)
                                            throw new Exception(string.Format(SourceCode.WebDesigner.DesignerPlugin.General.Resources.Resource.SmartObjectMappingNotFoundError, _destination, eventName));

                                        _synchronousMappingsToExecute.Add(_smartObjMappingXml);
                                        _methodsCompleted--;
                                        break;
                                }

                            }

                        // Both branches set the flag, so it stays false only when every event had
                        // another type. In that case the loading state started above is undone
                        // right away.
                        if (!_firesSmartObjectMapping)
                        {

                            if (fElement is ModalDialogControl)
                            {
                                ModalDialogControl modElement = fElement as ModalDialogControl;
                                if (modElement.breadcrumbPopUpControl != null)
                                {
                                    modElement.breadcrumbPopUpControl.LoaderAnimationStop();
                                }
                            }

                            StopLoading();
                        }


                        // With ConfirmText, running the queue is left to the Yes and No handlers
                        // of the message box; without it, the queue runs immediately.
                        if (_controlXml.Attribute("ConfirmText") != null)
                        {
                            string _confirmText = _controlXml.Attribute("ConfirmText").Value;
                            MessageBoxControl mesBox = MainPage.ShowMessage(_confirmText, true);
                            mesBox.YesClicked += new EventHandler(mesBox_YesClickedforConfirmation);
                            mesBox.NoClicked += new EventHandler(mesBox_NoClickedforConfirmation);

                        }
                        else
                        {
                            ProcessSynchronousMappingsToExecute();
                        }
                    }
                }
            }
        }
        catch(Exception ex)
        {
            // Any failure in parsing, lookup or queuing ends here: the message is shown while the
            // window is open, and loading is stopped.
            if (!windowClosed)
            MainPage.ShowMessage(ex.Message);

            StopLoading();
            // The dialog's loader was started separately from the page's loader, so it is stopped
            // here as well.
            FrameworkElement fElement = (base.FindName(_controlName) as FrameworkElement);

            if (fElement is ModalDialogControl)
            {
                ModalDialogControl modElement = fElement as ModalDialogControl;
                if (modElement.breadcrumbPopUpControl != null)
                {
                    modElement.breadcrumbPopUpControl.LoaderAnimationStop();
                }
            }
        }
      }

        /// <summary>
        /// Looks up the named Validation under _eventItemXml, not _wizardEventXml, and tests the
        /// control's design-time value against its Expression. An empty value, or one containing
        /// expression fields, passes without testing. The match is unanchored unless the pattern
        /// anchors it, so "\d+" accepts "ab1".
        /// </summary>
        private bool validateControl(string validationName, string controlName)
        {
            XElement _validationXml = _eventItemXml.XPathSelectElement("Property/Value/SmartWizard/Validations");
            string _validationExpression = _validationXml.XPathSelectElement("Validation[@Name='" + validationName + "']").Attribute("Expression").Value;
            string _validationError = _validationXml.XPathSelectElement("Validation[@Name='" + validationName + "']").Attribute("ErrorMessage").Value;
            Regex rgx = new Regex(_validationExpression);
            WatermarkExpressionBuilder control = base.FindName(controlName) as WatermarkExpressionBuilder;

            // A missing validation or a name that is not a WatermarkExpressionBuilder throws, and
            // nothing here catches it.
            if (!string.IsNullOrEmpty(control.GetDesigntimeValue()) && !checkIfControlContainsExpressions(control.GetXml()))
            {
                if (rgx.Match(control.GetDesigntimeValue()).Success)
                {
                    return true;
                }
                else
                {
                    // On a failed match the validation's ErrorMessage is shown, unless the window
                    // is closed, and false is returned.
                    if (!windowClosed)
                        MainPage.ShowMessage(_validationError);

                    return false;
                }
            }
            return true;
        }

        public bool checkIfControlContainsExpressions(string controlValueXml)
        {
            // Returns true only when the root element has an ExpressionField child element. Input
            // that is not XML makes Parse throw.
            XElement controlValueXElement = XElement.Parse(controlValueXml);
            if (controlValueXElement.HasElements && controlValueXElement.Element("ExpressionField") != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The SmartObject attribute may list several comma-separated candidates. For each
        /// candidate, every Method element that passes its Execute checks recomputes the name, so
        /// the last such method wins. The first candidate that yields a non-empty name is returned.
        /// </summary>
        private string GetSmartObjectName(XElement soMappingXml)
       {
            // _isLoadReference is reset only once here, so a method without LoadReference keeps
            // the value set by an earlier method.
            _isLoadReference = false;
            string _pattern = @"(?<={).*(?=})";
            Match _match = null;
        string _smartObjectNames = (soMappingXml.Attribute("SmartObject")==null)? "" : soMappingXml.Attribute("SmartObject").Value;
        string _smartObjectName = string.Empty;
        foreach (string _name in _smartObjectNames.Split(',').ToList())
        {
          foreach (XElement _methodXml in soMappingXml.Elements("Method"))
          {
            string _methodName = _methodXml.Attribute("Execute") == null ? "" : _methodXml.Attribute("Execute").Value.ToTrimmedString();
            // Execute lists method names that must all pass CheckIfMethodMustExecute. The loop
            // stops at the first failure, and a method with no Execute attribute always runs.
            IList<string> _executable = _methodName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            bool _mustExecute = true;
            string _toLoadReference = string.Empty;

                foreach (string _execute in _executable)
                {
                    _methodName = _execute;
                    if (!string.IsNullOrEmpty(_methodName))
                    {
                        _mustExecute = CheckIfMethodMustExecute(_methodName, _mustExecute);
                    }
                    if (!_mustExecute)
                    {
                        break;
                    }

                }

              if (_mustExecute)
              {
                if (_methodXml.Attribute("LoadReference") != null)
                {
                    _toLoadReference = (_methodXml.Attribute("LoadReference") == null) ? "" : _methodXml.Attribute("LoadReference").Value;
                    bool _useForLoad = false;
                    // The presence check and the value both read UseReference from the current
                    // method.
                    if (_methodXml.Attribute("UseReference") != null)
                    {
                        // UseReference is expected as "{control}". The control's value must parse
                        // as a bool, so any text other than true or false, or a value without
                        // braces, leaves _useForLoad false.
                        string _controlValue = string.Empty;
                        _match = Regex.Match(_methodXml.Attribute("UseReference").Value, _pattern);
                        if (_match.Success)
                            _controlValue = GetControlValue(_match.Value);
                        bool.TryParse(_controlValue, out _useForLoad);
                    }
                    else
                        _useForLoad = true;

                    _isLoadReference = _useForLoad;
                }

                // The candidate is trimmed before the brace checks, but the regex matches below
                // run on the untrimmed _name.
                _smartObjectName = _name.ToTrimmedString();
                if (_smartObjectName.Contains("{") | _smartObjectName.Contains("}"))
                {
                  // A candidate that is wholly a placeholder, such as "{txtSO}", becomes that
                  // control's value, optionally passed through LoadItemReferenceSmartObject.
                  if (_smartObjectName.StartsWith("{") & _smartObjectName.EndsWith("}"))
                  {
                    _match = Regex.Match(_name, _pattern);
                    if (_match.Success)
                    {
                        _smartObjectName = GetControlValue(_match.Value);
                        if (_isLoadReference && !string.IsNullOrEmpty(_toLoadReference))
                            _smartObjectName = LoadItemReferenceSmartObject(_toLoadReference, _smartObjectName);
                    }
                  }
                  else
                  {
                    // When the name does not start with "{", the prefix is everything before the
                    // brace; for "ab_{x}" IndexOf("{") is 3, so the prefix is "ab_". A name
                    // without "{" has no prefix.
                    string _prependStr = _smartObjectName.IndexOf("{") <= 0 ? "" : _smartObjectName.Substring(0, _smartObjectName.IndexOf("{"));
                    // The suffix is the text after the first "}", so "ab_{x}_v" gives "_v"; a name
                    // ending in "}" has no suffix.
                    string _appendStr = _smartObjectName.EndsWith("}") ? "" : _smartObjectName.Substring(_smartObjectName.IndexOf("}") + 1);
                    if (!string.IsNullOrEmpty(_prependStr))
                    {
                        // Stripping the prefix and suffix only matters when no placeholder matches
                        // below; a successful match replaces the whole value.
                        _smartObjectName = _smartObjectName.Remove(_smartObjectName.IndexOf(_prependStr), _prependStr.Length);
                    }

                    if (!string.IsNullOrEmpty(_appendStr))
                    {
                        _smartObjectName = _smartObjectName.Remove(_smartObjectName.IndexOf(_appendStr));
                    }
                    _match = Regex.Match(_name, _pattern);
                    if (_match.Success)
                    {
                        // Only the placeholder's control value is used here; the prefix and suffix
                        // are added back by ResolveName.
                        _smartObjectName = GetControlValue(_match.Value, "", true);
                        if (_isLoadReference && !string.IsNullOrEmpty(_toLoadReference))
                            _smartObjectName = LoadItemReferenceSmartObject(_toLoadReference, _smartObjectName);
                    }

                    if (!string.IsNullOrEmpty(_smartObjectName))
                    {
                        // For service-instance results, a value that parses as a GUID is wrapped
                        // in braces before the prefix and suffix are added. With prefix "ab_" and
                        // suffix "_v", a GUID g becomes "ab_{g}_v".
                        if (_resultTypeIsServiceInstance)
                        {
                            try
                            {
                                Guid _repositoryId = Guid.Parse(_smartObjectName);
                                _smartObjectName = "{" + _smartObjectName + "}";
                                _smartObjectName = ResolveName(_prependStr, _appendStr, _smartObjectName);
                            }
                            catch
                            {
                                // A value that is not a GUID makes Guid.Parse throw, and the value
                                // is then resolved without braces.
                                _smartObjectName = ResolveName(_prependStr, _appendStr, _smartObjectName);
                            }
                        }
                        else
                            _smartObjectName = ResolveName(_prependStr, _appendStr, _smartObjectName);

                    }
                  }

                }
                else
                {
                    // A name without braces never matches the pattern, so the trimmed literal name
                    // from above is kept as it is.
                    _match = Regex.Match(_name, _pattern);
                    if (_match.Success)
                        _smartObjectName = GetControlValue(_match.Value);
                }

                // ApplyRegularExpression holds a pattern whose matches are removed, so "_v\d+$"
                // turns "Order_v2" into "Order".
                string _replace = (_methodXml.Attribute("ApplyRegularExpression") == null) ? "" : _methodXml.Attribute("ApplyRegularExpression").Value.ToTrimmedString();
                if (!string.IsNullOrEmpty(_smartObjectName) && !string.IsNullOrEmpty(_replace))
                {
                    _smartObjectName = Regex.Replace(_smartObjectName, _replace, "");
                }
             }
            
          }
          // When no method produced a name for this candidate, the next comma-separated candidate
          // is tried.
          if (!string.IsNullOrEmpty(_smartObjectName))
            break;
        }
        // Returns an empty string when no candidate resolves to a name.
        return _smartObjectName;
       }

        /// <summary>
        /// Adds back the text around a placeholder, each part only when it is non-empty, so "ab_",
        /// "_v" and "x" give "ab_x_v".
        /// </summary>
        private string ResolveName(string prependStr, string appendStr, string smartObjectName)
        {

            if (!string.IsNullOrEmpty(prependStr))
            {
                smartObjectName = prependStr + smartObjectName;
            }

            if (!string.IsNullOrEmpty(appendStr))
            {
                smartObjectName = smartObjectName + appendStr;
            }

            return smartObjectName;

        }
    }

                #endregion Data Mapping implementation - mapping completely


}
