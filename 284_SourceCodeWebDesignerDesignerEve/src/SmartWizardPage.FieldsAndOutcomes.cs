/*
 * Resolves process reference fields into item values and method definitions, reads the "Required"
 * rule of controls on any wizard page, and applies an outcome editor's target and rules onto an
 * activity's lines while keeping them in a fixed order. It also maps SmartObject type names to
 * .NET type strings and creates or renames process data fields for expression controls marked
 * CreateField. The results are recorded in the wizard event XML and copied back to the activity.
 * Two web-service callbacks feed returned values into control mappings. They share the
 * _methodsCompleted counter, and only when it reaches 4 do they clear _referenceProperties and
 * hide the loading UI.
 */
using System;
using Messages;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Interfaces;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.AuthenticationService;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.EnvironmentServices;
using System.Xml.XPath;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
using System.Windows.Browser;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard { 
	public partial class SmartWizardPage: UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage {

        /// <summary>
        /// Builds a property-name to value map from the first process reference field whose Name
        /// equals itRefName exactly. Each item's "properties" children are read, and the key comes
        /// from the property's name attribute. On a duplicate key the first value wins: if two
        /// items both carry a property named "Id", the first item's text is kept. An empty
        /// dictionary comes back when no field matches or the matching field has no Items.
        /// </summary>
        private Dictionary<string, string> getItemReferenceItemsValues(string itemRefName) {
            Dictionary<string, string> _itemRefValues = new Dictionary<string, string>();
            foreach (ReferenceField rf in MainApplicationControl.Process.ReferenceFields) {
                if (rf.Name.Equals(itemRefName)) {
                    XElement xeItems = new XElement("items");
                    if (rf.Items == null) {
                        // Stops at the first name match even when it has no items, so a later
                        // field with the same name is never looked at.
                        break;
                    }
                    foreach (XElement xeItem in rf.Items) {
                        xeItems.Add(xeItem);
                    }
                    foreach (XElement xeItem in xeItems.Elements()) {
                        if (xeItem.Element("properties") != null) {
                            foreach (XElement xeProperty in xeItem.Element("properties").Elements()) {
                                // Each property element must carry a name attribute, or reading
                                // Value on the missing attribute throws.
                                string value = xeProperty.Attribute("name").Value;
                                if (!_itemRefValues.ContainsKey(value)) {
                                    _itemRefValues.Add(value, xeProperty.Value);
                                }
                            }
                        }

                    }
                    // Only the first matching reference field is read.
                    break;
                }

            }
            return _itemRefValues;

        }

        /// <summary>
        /// Returns the "methods" element of a reference field's definition, or null. The reference
        /// is found by Name in the wizard event XML. Its SystemName is passed through
        /// GetControlName, and when that reports a control match, the control's current value
        /// becomes the reference field name. As a side effect, _referenceSmartObject and
        /// _referenceLoadMethod are set from the field's EnumSettings, and the shared
        /// _controlNameMatched flag is overwritten.
        /// </summary>
        private XElement GetReferenceDefinition(string referenceMappingName, bool useReference) {
            XElement result = null;

            // Both conditions must hold. Otherwise null is returned and the reference fields and
            // load-method fields are left untouched.
            if (!String.IsNullOrEmpty(referenceMappingName) & useReference) {

                // The mapping name is placed inside the XPath predicate as it is, so the lookup
                // only succeeds when it equals the Name attribute exactly.
                XElement refToUse = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References/Reference[@Name='" + referenceMappingName + "']");

                if (refToUse != null) {

                    // When SystemName is not a control reference, refNameToUse keeps whatever
                    // GetControlName returned and is compared to field names directly.
                    string refNameToUse = this.GetControlName(refToUse.Attribute("SystemName").Value, out _controlNameMatched);
                    if (_controlNameMatched) {
                        refNameToUse = this.GetControlValue(refNameToUse, "");
                    }

                    foreach (ReferenceField rf in MainApplicationControl.Process.ReferenceFields) {
                        if (rf.Name == refNameToUse) {
                            // A matching field with no definition ends the search with a null
                            // result, and the settings are not read.
                            if (rf.Definition == null)
                                break;
                            XElement definition = new XElement("definition");
                            foreach (XElement xeType in rf.Definition) {
                                definition.Add(xeType);
                            }
                            // result is assigned before the settings are read, but an exception
                            // thrown while reading the settings still prevents it from being
                            // returned.
                            if (definition.Element("methods") != null) {
                                result = definition.Element("methods");
                            }

                            XElement xeSettings = new XElement("settings");
                            foreach (XElement xeType in rf.EnumSettings) {
                                xeSettings.Add(xeType);
                            }
                            // The settings must contain method/objectName; if that node is absent,
                            // XPathSelectElement yields null and reading Value throws.
                            _referenceSmartObject = xeSettings.XPathSelectElement("method/objectName").Value;
                            _referenceLoadMethod = GetControlName(xeSettings.XPathSelectElement("method/methodName").Value, out _controlNameMatched);
                            // If the method name is not a control reference, _referenceLoadMethod
                            // keeps the GetControlName output and is not resolved to a control
                            // value.
                            if (!_controlNameMatched)
                                break;
                            _referenceLoadMethod = GetControlValue(_referenceLoadMethod, "");

                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the SmartWizardPages in _pages order for a control with this name and reads the
        /// Required attribute from the XML held in its Tag. A value in braces such as
        /// "{chkMandatory}" is replaced by that control's current value before parsing. So
        /// Required="{chkMandatory}" with the checkbox value "True" gives true, while
        /// Required="yes" fails bool.TryParse and gives false. It returns false when no page has
        /// the control or none of the found controls has a Required attribute.
        /// </summary>
        private bool isControlRequired(string controlName) {

            foreach (IWizardControl page in _pages) {

                if (page is SmartWizardPage) {

                    FrameworkElement child = (page as SmartWizardPage).FindName(controlName) as FrameworkElement;
                    // A control found without a Required attribute does not end the search; later
                    // pages are still checked for a control of the same name.
                    if (child != null) {

                        // The Tag must hold parseable XML, or XElement.Parse throws out of this
                        // method.
                        XElement xeControl = XElement.Parse(StringFunc.ToTrimmedString(child.Tag));
                        if (xeControl.Attribute("Required") != null) {
                            bool checkResult = false;
                            string result = xeControl.Attribute("Required").Value;
                            // The lookbehind/lookahead pair takes everything between the first "{"
                            // and the last "}", greedily. For "{a}{b}" it yields "a}{b".
                            string pattern = @"(?<={).*(?=})";

                            Match match = Regex.Match(result, pattern);
                            if (match.Success) {
                                result = GetControlValue(match.Value, "");
                            }
                            bool.TryParse(result, out checkResult);
                            return checkResult;
                        }
                    }
                }

            }

            return false;
        }
		/// <summary>
		/// Returns the first element with this name found through FindName on any SmartWizardPage
		/// in _pages, in page order, or null if none has it.
		/// </summary>
		private FrameworkElement GetControl(string controlName) {

			foreach ( IWizardControl page in _pages ) {

				if ( page is SmartWizardPage ) {
					FrameworkElement child = ( page as SmartWizardPage ).FindName( controlName ) as FrameworkElement;

					if ( child != null ) {
						return child;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Applies one outcome editor line (aao) to the activity. A Line target gets the outcome's
        /// rules and is linked through an activity line. A named outcome updates every activity
        /// line with the same display name, or the aao.LinkedLine itself, or else adds a new line
        /// to a target activity or to nothing. Afterwards the resolved line is moved to position
        /// index in activity.Lines. The index field is shared across calls and advances once for
        /// each outcome that resolved to a line.
        /// </summary>
        private void AddOutcomes(Activity activity, NewOutcomeWizardLineControl aao, Process process) {
			Line newRuleOutcomeLine = null;
			if ( aao.LinkedObject is Line ) {
				Line linkedObject = aao.LinkedObject as Line;
                newRuleOutcomeLine = linkedObject;
                
                // The outcome's rules are copied into a new list rather than assigned directly;
                // when aao.Rules is null, the linked line ends up with an empty rule list.
                EventedList<Rule> lstRules = new EventedList<Rule>();
                if (aao.Rules != null)
                {
                    foreach (Rule rule in aao.Rules)
                    {
                        lstRules.Add(rule);
                    }
                }
                linkedObject.Rules = lstRules;

				// check this is not already in the activity's lines
				bool bIsActivityLine = false;
				foreach ( Line line in activity.Lines ) {
					if ( line.LinkedLine == linkedObject ) {
						bIsActivityLine = true;
						break;
					}
				}

				// A new activity line is made only when no activity line already links to the
				// target and the editor has no line of its own. The new line is added to the
				// process lines and linked to the target line.
				if ( bIsActivityLine == false && aao.LinkedLine == null ) {
					Line newLine = new Line( activity, null );
				    newRuleOutcomeLine = newLine;
                    newLine.DisplayName = aao.Name;
					MainApplicationControl.Process.Lines.Add( newLine );
					newLine.LinkedLine = linkedObject;
				}
				else {
					// Here either an activity line already links to the target or the editor
					// carries aao.LinkedLine. When aao.LinkedLine exists, it is detached from any
					// activity and linked to the target line. Otherwise the target line's
					// LinkedLine is set from aao.LinkedLine, which is null on that branch.
					if ( aao.LinkedObject != aao.LinkedLine ) {
						if ( aao.LinkedLine != null && aao.LinkedObject is Line ) {
							// then this (aao.LinkedLine) is the Activity line 
                            aao.LinkedLine.To = null;
                            aao.LinkedLine.LinkedLine = aao.LinkedObject as Line;
						}
						else {
							linkedObject.LinkedLine = aao.LinkedLine;
						}
					}
				}
			}

			string name = aao.Name;

			if ( !string.IsNullOrEmpty( name ) ) {
				// A name made only of spaces, CR and LF returns at once, which also skips the
				// reordering and leaves index unchanged. A tab is not trimmed, so "\t" still
				// counts as a name.
				if ( string.IsNullOrEmpty( name.Trim( new char[] { ' ', '\r', '\n' } ) ) ) {
					return;
				}

				bool added = false;
				foreach ( Line line in activity.Lines ) {

                    // Matching ignores case under the current culture, so "Approve" matches an
                    // existing "APPROVE" line, which is then renamed to "Approve". Several lines
                    // can match; each is updated, and the last one becomes the line that gets
                    // reordered.
                    if ( string.Compare( line.DisplayName, name, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase ) == 0 || aao.LinkedLine == line ) {
						line.DisplayName = name;

						// An Activity target turns the line into a direct connection, so any link
						// to another line is dropped.
						if ( aao.LinkedObject is Activity ) {
							line.LinkedLine = null;
							line.To = aao.LinkedObject as Activity;
						}
						// With no target, the line is cut loose. Process lines that pointed to it
						// are relinked: the first one found gets null, and each later one points
						// to that first one. For lines A, B and C linked to it, A ends with null
						// while B and C point to A.
						if ( aao.LinkedObject == null ) {
							Line smaller = null;
							foreach ( Line fl in process.Lines ) {
								if ( fl.LinkedLine == line ) {
									fl.LinkedLine = smaller;
									if ( smaller == null ) {
										smaller = fl;
									}
								}
							}
							line.LinkedLine = null;
							line.To = null;
						}

						// Rules are replaced only when the editor's list is a different instance,
						// and they are copied into a new list again.
						if ( aao.Rules != null && aao.Rules != line.Rules ) {
							EventedList<Rule> newRules = new EventedList<Rule>();
							foreach ( Rule rule in aao.Rules ) {
								newRules.Add( rule );
							}
							line.Rules = newRules;

						}

                        newRuleOutcomeLine = line;
						added = true;
					}
				}

				// An unmatched outcome creates a line only for no target or an Activity target. An
				// unmatched outcome that points to a Line gets no new line here.
				if ( added == false && ( aao.LinkedObject == null || ( aao.LinkedObject is Activity ) ) ) {
					Activity possibleLinkedActivity = null;
					if ( aao.LinkedObject != null ) {
						possibleLinkedActivity = aao.LinkedObject as Activity;
					}
					// A target activity must already belong to process.Activities; otherwise
					// nothing is created and newRuleOutcomeLine keeps any Line set earlier.
					if ( possibleLinkedActivity == null || ( possibleLinkedActivity != null && process.Activities.Contains( possibleLinkedActivity ) ) ) // either no linked object or an activity that has been added to the process
					{
                        Line newLine = new Line(activity, possibleLinkedActivity);
                        newRuleOutcomeLine = newLine;
                        if (possibleLinkedActivity != null) {
                            possibleLinkedActivity.FromLines.Add(newLine);
                        }

                        // The rule list of the new line is cleared first, so only the editor's
                        // rules remain on it.
                        newLine.Rules.Clear();
                        if (aao.Rules != null)
                        {
                            foreach (Rule rule in aao.Rules)
                            {
                                newLine.Rules.Add(rule);
                            }
                        }
                        newLine.DisplayName = name;
					    // The Contains check keeps the line from being added to activity.Lines a
					    // second time.
					    if (!activity.Lines.Contains(newLine)) {
						    activity.Lines.Add( newLine );
					    }
						MainApplicationControl.Process.Lines.Add( newLine );
					}
				}


			}

            if (newRuleOutcomeLine != null) {
                // When the resolved line is not already at index, it is moved there. For example,
                // with index 2 and the line sitting at 0, it is removed and reinserted at 2.
                if (activity.Lines.IndexOf(newRuleOutcomeLine) != index) {
                    
                    activity.Lines.DisableEvents();
                    
                    activity.Lines.Remove(newRuleOutcomeLine);
                    activity.Lines.Insert(index, newRuleOutcomeLine);
                    
                    process.Lines.DisableEvents();
                    
                    // At most one move is made in process.Lines. The code takes the first activity
                    // line, in activity order, that sits after some other activity line in
                    // process.Lines and reinserts it at that other line's position. A line missing
                    // from process.Lines has IndexOf -1, so it is never treated as the later one.
                    foreach (Line l in activity.Lines) {
                        bool found = false;
                        foreach (Line l2 in activity.Lines) {
                            if (l != l2) {
                                int indexinPrL = process.Lines.IndexOf(l);
                                int indexinPrL2 = process.Lines.IndexOf(l2);
                                if (indexinPrL > indexinPrL2) {
                                    process.Lines.Remove(l);
                                    process.Lines.Insert(indexinPrL2, l);
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (found)
                            break;
                    }
                    
                    // Events are re-enabled in the reverse order of disabling, with process.Lines
                    // first and then activity.Lines.
                    process.Lines.EnableEvents();
                    activity.Lines.EnableEvents();
                }
                // index moves forward only when an outcome resolved to a line, so an outcome that
                // produced none does not use up a position.
                index++;
            }
		}

        /// <summary>
        /// Upper-cases the SmartObject type name and maps the five known names to type strings:
        /// "yesno" gives "system.boolean" and "Number" gives "system.int64". Null, empty or unknown
        /// names fall back to "system.string".
        /// </summary>
        internal string GetDotNetType(string SOType) {

                string _type = "system.string";
                if (string.IsNullOrEmpty(SOType)) {
                    return _type;
                }

                switch (SOType.ToUpper()) {
                    case "TEXT":
                        return "system.string";
                    case "NUMBER":
                        return "system.int64";
                    case "DECIMAL":
                        return "system.decimal";
                    case "DATETIME":
                        return "system.dateTime";
                    case "YESNO":
                        return "system.boolean";
                    default:
                        return _type;
                }
        }

        /// <summary>
        /// Walks every control on every SmartWizardPage, looking for WatermarkExpressionBuilder
        /// controls whose Tag XML has CreateField="true". For each, the process data field named by
        /// the control's value is created, or the one recorded earlier is renamed. The mapping from
        /// control name to field name is kept under EventPageDetails/DataFields. For for-each
        /// events, a Boolean "&lt;name&gt; Result" companion field is handled the same way, under
        /// the id "&lt;control&gt;_Result".
        /// </summary>
        private void createDataField() {

            foreach (IWizardControl page in _pages) {

                if (page is SmartWizardPage) {

                    for (int i = 0; i < (page as SmartWizardPage).Controls.Children.Count; i++) {

                        FrameworkElement item = (page as SmartWizardPage).Controls.Children[i] as FrameworkElement;
                        if (item is WatermarkExpressionBuilder) {
                            if (item.Tag != null) {
                                // A control's Tag must be parseable XML, or the pass stops with an
                                // exception.
                                XElement expressionCtrl = XElement.Parse(item.Tag.ToString());

                                if (expressionCtrl.Attribute("CreateField") != null && !String.IsNullOrEmpty(expressionCtrl.Attribute("CreateField").Value)) {

                                    bool createField = false;
                                    // A CreateField value that is not a valid boolean parses as
                                    // false, and the control is skipped.
                                    bool.TryParse(expressionCtrl.Attribute("CreateField").Value, out createField);

                                    if (createField) {

                                        string dataFieldName = String.Empty;
                                        string resultDataFieldName = String.Empty;

                                        // When the DataFields node has to be created, nothing was
                                        // recorded before, so dataFieldName stays empty and the
                                        // field is treated as new.
                                        if (_wizardEventXml.Element("EventPageDetails").Element("DataFields") == null) {
                                            _wizardEventXml.Element("EventPageDetails").Add(new XElement("DataFields"));
                                        }
                                        else {
                                            XElement df = _wizardEventXml.Element("EventPageDetails").Element("DataFields").XPathSelectElement("DataField[@Id='" + item.Name + "']");
                                            if (df != null) {
                                                dataFieldName = df.Element("DataFieldName") == null ? String.Empty : df.Element("DataFieldName").Value;
                                            }
                                            if (_isForEach) {
                                                XElement df2 = _wizardEventXml.Element("EventPageDetails").Element("DataFields").XPathSelectElement("DataField[@Id='" + item.Name + "_Result']");
                                                if (df2 != null) {
                                                    resultDataFieldName = df2.Element("DataFieldName") == null ? String.Empty : df2.Element("DataFieldName").Value;
                                                }
                                            }
                                        }

                                        // The new field name is the current value of the
                                        // expression control, looked up by its own name.
                                        string name = GetControlValue(item.Name, "");
                                        string resultName = String.Empty;
                                        // An empty name, or a name equal to the recorded one, does
                                        // no field work, but the event XML is still written back
                                        // at the end.
                                        if (!String.IsNullOrEmpty(name) && !name.Equals(dataFieldName)) {
                                            for (int j = 0; j < MainApplicationControl.Process.DataFields.Count; j++) {
                                                if (MainApplicationControl.Process.DataFields[j].Name.Equals(name)) {
                                                    // Any existing process field with this name aborts
                                                    // the whole pass with an exception, even if controls
                                                    // handled earlier were already changed.
                                                    throw new Exception(Resource.DataFieldName_Duplicate);
                                                }
                                            }
                                            if (String.IsNullOrEmpty(dataFieldName)) {
                                                DataField _dataField = new DataField();
                                                _dataField.Name = name;
                                                _dataField.Description = name;
                                                // New fields are typed Int32 with the default "0".
                                                _dataField.Type = "System.Int32";
                                                _dataField.DefaultValue = "0";
                                                _dataField.UIType = "System.Int32";
                                                _dataField.DisplayType = "Integer";
                                                MainApplicationControl.Process.DataFields.Add(_dataField);

                                                XElement dataFieldXml = new XElement("DataField");
                                                dataFieldXml.Add(new XAttribute("Id", item.Name));
                                                dataFieldXml.Add(new XElement("DataFieldName", name));
                                                _wizardEventXml.Element("EventPageDetails").Element("DataFields").Add(dataFieldXml);


                                                // A hidden TextBlock named "<control>_DataField"
                                                // carries the field name; for a control "txtCount"
                                                // it is "txtCount_DataField". If no page has one, a
                                                // collapsed TextBlock is added to this page's
                                                // Controls canvas.
                                                string resultName3 = item.Name + "_DataField";
                                                FrameworkElement child3 = null;
                                                foreach (IWizardControl page2 in _pages) {

                                                    if (page2 is SmartWizardPage) {
                                                        child3 = (page2 as SmartWizardPage).FindName(resultName3) as FrameworkElement;

                                                        if (child3 != null) {
                                                            break;
                                                        }
                                                    }

                                                }

                                                if (child3 == null) {
                                                    TextBlock dfSelector = new TextBlock();
                                                    dfSelector.Visibility = Visibility.Collapsed;
                                                    dfSelector.Name = resultName3;
                                                    dfSelector.Text = _dataField.Name;
                                                    (this.Controls as Canvas).Children.Add(dfSelector);
                                                }
                                                else {
                                                    (child3 as TextBlock).Text = _dataField.Name;
                                                }

                                                if (_isForEach) {
                                                    // The result field is named from the value plus "
                                                    // Result". If "Loop Result" is taken,
                                                    // getDataFieldName turns it into "Loop Result 1",
                                                    // then "Loop Result 2", and so on. Its shared
                                                    // counter and name fields are reset here first.
                                                    resultName = name + " Result";
                                                    _dataFieldCounter = 0;
                                                    _originalDataFieldName = resultName;
                                                    _tempDataFieldName = resultName;
                                                    resultName = getDataFieldName();

                                                    _dataField = new DataField();
                                                    _dataField.Name = resultName;
                                                    _dataField.Description = name;
                                                    _dataField.Type = "System.Boolean";
                                                    _dataField.DefaultValue = "True";
                                                    _dataField.UIType = "System.Boolean";
                                                    _dataField.DisplayType = "Boolean";
                                                    MainApplicationControl.Process.DataFields.Add(_dataField);

                                                    dataFieldXml = new XElement("DataField");
                                                    dataFieldXml.Add(new XAttribute("Id", item.Name + "_Result"));
                                                    dataFieldXml.Add(new XElement("DataFieldName", resultName));
                                                    _wizardEventXml.Element("EventPageDetails").Element("DataFields").Add(dataFieldXml);

                                                    _resultDataField = _dataField;

                                                    if (expressionCtrl.Attribute("SaveResultField") != null && !String.IsNullOrEmpty(expressionCtrl.Attribute("SaveResultField").Value)) {
                                                        // When the control names a SaveResultField, the
                                                        // result field's name is mapped into that control.
                                                        // _controlNameMatched is updated by GetControlName
                                                        // but not checked here.
                                                        SetControlValueDataMapping(this.GetControlName(expressionCtrl.Attribute("SaveResultField").Value, out _controlNameMatched), _dataField.Name, "");
                                                    }
                                                }
                                            }
                                            else {
                                                // Rename path: the recorded DataField entry is
                                                // updated to the new name. Only the first process
                                                // field still carrying the old name is renamed, and
                                                // its hidden TextBlock is refreshed.
                                                _wizardEventXml.Element("EventPageDetails").Element("DataFields").XPathSelectElement("DataField[@Id='" + item.Name + "']").Element("DataFieldName").Value = name;
                                                // ToArray iterates over a snapshot of the process
                                                // fields.
                                                foreach (DataField df in MainApplicationControl.Process.DataFields.ToArray()) {
                                                    if (df.Name == dataFieldName) {
                                                        df.Name = name;


                                                        string resultName3 = item.Name + "_DataField";
                                                        FrameworkElement child3 = null;
                                                        foreach (IWizardControl page2 in _pages) {

                                                            if (page2 is SmartWizardPage) {
                                                                child3 = (page2 as SmartWizardPage).FindName(resultName3) as FrameworkElement;

                                                                if (child3 != null) {
                                                                    break;
                                                                }
                                                            }

                                                        }

                                                        if (child3 == null) {
                                                            TextBlock dfSelector = new TextBlock();
                                                            dfSelector.Visibility = Visibility.Collapsed;
                                                            dfSelector.Name = resultName3;
                                                            dfSelector.Text = df.Name;
                                                            (this.Controls as Canvas).Children.Add(dfSelector);
                                                        }
                                                        else {
                                                            (child3 as TextBlock).Text = df.Name;
                                                        }

                                                        break;
                                                    }
                                                }
                                                if (_isForEach) {
                                                    resultName = name + " Result";
                                                    _dataFieldCounter = 0;
                                                    _originalDataFieldName = resultName;
                                                    _tempDataFieldName = resultName;
                                                    resultName = getDataFieldName();

                                                    // The rename path assumes a "<control>_Result" entry
                                                    // exists. The result name is rebuilt from the new
                                                    // value, and the old result field, found by its
                                                    // recorded name, is renamed and flagged through
                                                    // _resultDataFieldRenamed.
                                                    _wizardEventXml.Element("EventPageDetails").Element("DataFields").XPathSelectElement("DataField[@Id='" + item.Name + "_Result']").Element("DataFieldName").Value = resultName;
                                                    foreach (DataField df in MainApplicationControl.Process.DataFields.ToArray()) {
                                                        if (df.Name == resultDataFieldName) {
                                                            df.Name = resultName;
                                                            _resultDataField = df;
                                                            _resultDataFieldRenamed = true;
                                                            if (expressionCtrl.Attribute("SaveResultField") != null && !String.IsNullOrEmpty(expressionCtrl.Attribute("SaveResultField").Value)) {
                                                                SetControlValueDataMapping(this.GetControlName(expressionCtrl.Attribute("SaveResultField").Value, out _controlNameMatched), df.Name, "");
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }

                                            }


                                        }
                                        // The event XML is written to the activity as a string and
                                        // parsed back, so _wizardEventXml is then a fresh parse of
                                        // what the activity stores. This runs once for each
                                        // CreateField control.
                                        _activity.WizardEventXml = _wizardEventXml.ToTrimmedString();
                                        _wizardEventXml = XElement.Parse(_activity.WizardEventXml);
                                    }


                                }


                            }

                        }

                    }

                }

            }

        }


        /// <summary>
        /// Returns a field name not found in the process fields. It relies on
        /// _originalDataFieldName, _tempDataFieldName and _dataFieldCounter being set by the caller
        /// first. On a collision the counter rises, the candidate becomes original + " " + counter,
        /// and a recursive call rescans from the start. With "X Result" and "X Result 1" already
        /// present, it returns "X Result 2".
        /// </summary>
        private string getDataFieldName() {

            for (int j = 0; j < MainApplicationControl.Process.DataFields.Count; j++) {

                if (MainApplicationControl.Process.DataFields[j].Name.Equals(_tempDataFieldName)) {
                    _dataFieldCounter++;
                    _tempDataFieldName = _originalDataFieldName + " " + _dataFieldCounter;
                    getDataFieldName();
                }
            }
            return _tempDataFieldName;
        }

        /// <summary>
        /// Callback for a SmartObject execution. An error, or a result starting with
        /// "&lt;Error&gt;", shows the message. If the error XML carries an OAuthException element,
        /// its text is instead opened as a URL in a new browser window. A success applies the
        /// returned values to the mapped controls, counts the method as done and runs the queued
        /// synchronous mappings. Once 4 methods are done, the loaders are stopped.
        /// </summary>
        private void executeSmartObject(object sender, SmartWizardWebService.executeSmartObjectCompletedEventArgs e) {
            XElement result = null;
            try {
                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string message = String.Empty;
                    string oAuthUrl = String.Empty;
                    if (e.Error != null) {
                        message = e.Error.Message;
                    }
                    else {
                        result = XElement.Parse(e.Result);
                        if (result.Element("OAuthException") != null) {
                            oAuthUrl = result.Element("OAuthException").Value;
                        }
                        else {
                            message = result.Value;
                        }
                    }
                    if (String.IsNullOrEmpty(oAuthUrl)) {
                        if (!windowClosed) {
                            MainPage.ShowMessage(message, false);
                            StopLoading();
                            // Forcing the counter to 4 and clearing the queue means any later
                            // successful callback also takes the finishing branch.
                            _methodsCompleted = 4;
                            _synchronousMappingsToExecute.Clear();
                        }
                    }
                    else {
                        // The authorization page opens in a separate sized popup window, and
                        // loading ends right away instead of waiting for it.
                        HtmlPage.Window.Navigate(new Uri(oAuthUrl), "_blank", "toolbar=no,location=no,status=no,menubar=no,resizable=yes,height=500,width=920");
                        StopLoading();
                        _methodsCompleted = 4;
                        _synchronousMappingsToExecute.Clear();
                    }
                }
                else {
                    XElement outcomes = XElement.Parse(e.Result);
                    SetControlValueSmartObjectMapping(outcomes, false);



                    // The count rises before the queued mappings run, so a mapping started from
                    // ProcessSynchronousMappingsToExecute sees the updated count.
                    _methodsCompleted++;

                    ProcessSynchronousMappingsToExecute();

                    if (_methodsCompleted >= 4) {
                        _referenceProperties.Clear();

                        string pattern = @"(?<={).*(?=})";

                        // The result is parsed again and must carry a ControlName attribute. Its
                        // braced part names the dialog, so ControlName="{dlgLookup}" gives
                        // "dlgLookup". A missing attribute throws and is reported by the catch
                        // below.
                        Match match = Regex.Match(XElement.Parse(e.Result).Attribute("ControlName").Value, pattern);
                        if (match.Success) {
                            FrameworkElement child = base.FindName(match.Value) as FrameworkElement;
                            // Only a ModalDialogControl has its breadcrumb loader stopped; other
                            // controls just get StopLoading.
                            if (child is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl) {
                                SourceCode.WebDesigner.DesignerPlugin.General.Controls.ModalDialogControl parent = child as ModalDialogControl;

                                if (parent.breadcrumbPopUpControl != null) {
                                    parent.breadcrumbPopUpControl.LoaderAnimationStop();
                                }
                            }
                        }
                        StopLoading();
                    }
                }
            }
            catch (System.Exception ex) {
                // Errors are shown only while the window is open. StopLoading is not called on
                // this path.
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally {
                if (result != null) {
                    result = null;
                }
            }
        }

        /// <summary>
        /// Stops the loader animation and hides disablePanel. The wizard buttons are reset only
        /// when a container is present and _canResetButtons allows it.
        /// </summary>
        private void StopLoading() {
            LoaderAnimation.StopAnimation();
            if (_wizContainer != null && _canResetButtons) {
                _wizContainer.ResetButtonStates();
            }
            disablePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Callback for fetching SmartObject inputs, following the same error, counting and
        /// completion rules as executeSmartObject. It has no OAuth redirect and no dialog loader
        /// handling. The error message is the text of the "&lt;Error&gt;" XML or the service
        /// exception message.
        /// </summary>
        private void getSmartObjectInputs(object sender, SmartWizardWebService.getSmartObjectInputsCompletedEventArgs e) {
            XElement xmlErrorResult = null;
            try {
                if (e.Error != null || e.Result.StartsWith("<Error>")) {
                    string message = String.Empty;
                    if (e.Error != null) {
                        message = e.Error.Message;
                    }
                    else {
                        xmlErrorResult = XElement.Parse(e.Result);
                        message = xmlErrorResult.Value;
                    }

                    if (!windowClosed) {

                        MainPage.ShowMessage(message, false);
                        StopLoading();
                        // As in executeSmartObject, forcing the count to 4 makes later successful
                        // callbacks finish the loading state.
                        _methodsCompleted = 4;
                        _synchronousMappingsToExecute.Clear();
                    }
                }
                else {
                    XElement inputs = XElement.Parse(e.Result);
                    SetControlValueSmartObjectMapping(inputs, false);


                    _methodsCompleted++;

                    ProcessSynchronousMappingsToExecute();

                    // The completion threshold of 4 is shared with executeSmartObject, so
                    // callbacks of both kinds add to the same count.
                    if (_methodsCompleted >= 4) {
                        _referenceProperties.Clear();
                        StopLoading();
                    }
                }
            }
            catch (System.Exception ex) {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally {
                if (xmlErrorResult != null) {
                    xmlErrorResult = null;
                }
            }

        }

	}
}
