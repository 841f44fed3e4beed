/*
 * Validates the wizard page's controls before the user moves on, configures the HTTP binding for
 * its web service calls, and clears list controls on other pages that an event refills. Each child
 * control may carry XML in its Tag, and its Required, CheckBoxGroup, Validation, Click and Load
 * attributes drive the checks and clearing. Validation and clearing both read the shared
 * _wizardEventXml, whose References, Events and SmartObjectMappings sections link control names to
 * item references and list targets. The windowClosed flag suppresses messages, and _pages lets
 * clearing reach controls on any page of the wizard.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using DateTimePickerControl = Sourcecode.WebDesigner.Designer.DateTimePickerControl;
#endregion

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
	public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
	{
		/// <summary>
		/// Walks Controls.Children in order and returns false if any check fails. Most failures
		/// show one message, unless windowClosed is set, and then break out of the whole scan, so
		/// only the first problem is reported. Invalid reference characters, ObjectListBox items
		/// and FilterControl failures set the result without ending the scan.
		/// </summary>
		private bool isPageValid()
		{
			bool isValid = true;
			// Refreshes the cached EventItemProperties element from the current event XML before
			// any control is checked.
			_eventItemXml = _wizardEventXml.Element("EventItemProperties");
			foreach (FrameworkElement control in Controls.Children)
			{
				if (control.Tag != null)
				{
					// The Tag holds the control's XML definition, parsed afresh on each pass;
					// controls without a Tag are skipped entirely.
					XElement controlXml = XElement.Parse(control.Tag.ToTrimmedString());
					#region Check if supplied and requried

					// Required is either a literal boolean or a reference in braces to another
					// control whose value decides it. For Required="{chkMore}", the lookaround
					// regex yields chkMore, which is passed to GetControlValue, and the text it
					// returns is parsed below.
					if (controlXml.Attribute("Required") != null)
					{
						bool required = false;
						string requiredString = controlXml.Attribute("Required").Value;
						string requiredRegexString = @"(?<={).*(?=})";
						Match requiredMatch = Regex.Match(requiredString, requiredRegexString);
						if (requiredMatch.Success)
						{
							requiredString = GetControlValue(requiredMatch.Value, "");
						}
						// TryParse leaves required false for any text that is not a boolean, so an
						// unparseable value means the control is not required.
						bool.TryParse(requiredString, out required);
						if (required)
						{
							// Hidden controls pass even when required, so a field shown only
							// conditionally does not block the page while hidden.
							if (control.Visibility == Visibility.Visible)
							{
								if (control is WatermarkExpressionBuilder)
								{
									var textBox = control as WatermarkExpressionBuilder;
									if (textBox.IsEnabled)
									{
										// Each reference whose SystemName matches this text box's
										// name, braces stripped and compared case-insensitively,
										// has its current text checked for characters not allowed
										// in an item reference.
										XElement references = (_wizardEventXml == null) ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References");
										if (references != null)
										{
											foreach (XElement referenceXml in references.Elements())
											{
												var systemName = referenceXml.Attribute("SystemName") == null ? string.Empty : referenceXml.Attribute("SystemName").Value;
												if (!string.IsNullOrEmpty(systemName))
												{
													string systemNameRegexString = @"(?<={).*(?=})";
													Match systemNameMatch = Regex.Match(systemName, systemNameRegexString);
													if (systemNameMatch.Success)
													{
														systemName = systemNameMatch.Value;
													}
													if (systemName.Equals(textBox.Name, StringComparison.InvariantCultureIgnoreCase))
													{
														//validate item reference value
														var invalidValues = MVCBaseObject.GetInvalidChars(ValidationTypes.ItemReference, textBox.GetText());
														if (!string.IsNullOrEmpty(invalidValues))
														{
															// Records TextBoxValueSet="False" in the control's
															// XML and stores that XElement back in the Tag, so
															// later reads of the Tag see the flag.
															if (controlXml.Attribute("TextBoxValueSet") == null)
																controlXml.Add(new XAttribute("TextBoxValueSet",
																														 "False"));
															else
																controlXml.Attribute("TextBoxValueSet").Value = "False";
															textBox.Tag = controlXml;
															// No break here, so the required and uniqueness
															// checks below still run for this control.
															isValid = false;
															if (!windowClosed)
																MainPage.ShowMessage(string.Format(Resource.ReferenceName_InvalidChars,
																																	 invalidValues,
																																	 MVCBaseObject.ModerateInvalidCharacters), false);
														}
													}
												}
											}
										}
										// The field counts as missing only when
										// checkIfControlContainsExpressions returns false for its
										// XML and either the design-time value or the XML is
										// empty.
										if ((!checkIfControlContainsExpressions((control as WatermarkExpressionBuilder).GetXml())) && ((string.IsNullOrEmpty((control as WatermarkExpressionBuilder).GetDesigntimeValue())) || (string.IsNullOrEmpty((control as WatermarkExpressionBuilder).GetXml()))))
										{
											isValid = false;
											// This break, like the others in the branches here,
											// leaves the loop over Controls.Children, not just the
											// current branch.
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField, false);
											break;
										}
										else
										{
											bool duplicateDisplayName = false;
											bool duplicateReferenceName = false;
											// The out flags say which name clashed; a duplicate
											// reference name is reported in preference to a
											// duplicate display name.
											if (!ItemReferenceNamesUnique(((control as WatermarkExpressionBuilder)).Name, (control as WatermarkExpressionBuilder).GetText(), out duplicateDisplayName, out duplicateReferenceName))
											{
												isValid = false;
												if (windowClosed) break;
												if (duplicateReferenceName)
												{
													MainPage.ShowMessage(Resource.ReferenceName_Duplicate, false);
												}
												else if (duplicateDisplayName)
												{
													MainPage.ShowMessage(Resource.ReferenceDisplayName_Duplicate, false);
												}
												break;
											}
										}

									}
								}
								else if (control is DropDownCombo)
								{
									var dropDown = control as DropDownCombo;
									if (dropDown.IsEnabled)
									{
										if (dropDown.SelectedItemData == null)
										{
											isValid = false;
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField_Lists, false);
											break;
										}
									}
								}
								else if (control is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView)
								{
									var listView = control as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView;
									if (listView.IsEnabled)
									{
										// Multi-select lists are judged by SelectedItems and
										// single-select lists by SelectedItem; only null counts as
										// no selection.
										if (listView.AllowMultipleSelections)
										{
											if (listView.SelectedItems == null)
											{
												isValid = false;
												if (windowClosed) break;
												MainPage.ShowMessage(Resource.MessageRequiredField_Lists, false);
												break;
											}
										}
										else
										{
											if (listView.SelectedItem == null)
											{
												isValid = false;
												if (windowClosed) break;
												MainPage.ShowMessage(Resource.MessageRequiredField_Lists, false);
												break;
											}
										}
									}
								}
								else if (control is CheckBox)
								{
									CheckBox checkBox = control as CheckBox;
									if (checkBox.IsEnabled)
									{
										// IsChecked is a nullable bool, so an indeterminate (null)
										// box does not equal false and passes this check.
										if (checkBox.IsChecked == false)
										{
											isValid = false;
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField, false);
											break;
										}
									}
								}
								else if (control is RadioButton)
								{
									RadioButton radio = control as RadioButton;
									if (radio.IsEnabled)
									{
										if (radio.IsChecked == false)
										{
											isValid = false;
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField, false);
											break;
										}
									}
								}
								else if (control is BreadCrumbControl)
								{
									BreadCrumbControl breadCrumb = control as BreadCrumbControl;
									if (breadCrumb.IsEnabled)
									{
										if (breadCrumb.SelectedItem == null)
										{
											isValid = false;
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField_Lists, false);
											break;
										}
									}
								}
								else if (control is ModalDialogControl)
								{
									ModalDialogControl modalDialog = control as ModalDialogControl;
									if (modalDialog.IsEnabled)
									{
										// The dialog wraps an expression builder, and the builder
										// gets the same reference, required and uniqueness checks
										// as a plain text box.
										var modalTextBox = modalDialog.waterMarkExpressionBuilder;
										if (modalTextBox.IsEnabled)
										{
											XElement references = (_wizardEventXml == null) ? null : _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/References");
											if (references != null)
											{
												foreach (XElement referenceXml in references.Elements())
												{
													var systemName = referenceXml.Attribute("SystemName") == null ? string.Empty : referenceXml.Attribute("SystemName").Value;
													if (!string.IsNullOrEmpty(systemName))
													{
														string systemNameRegexString = @"(?<={).*(?=})";
														Match systemNameMatch = Regex.Match(systemName, systemNameRegexString);
														if (systemNameMatch.Success)
														{
															systemName = systemNameMatch.Value;
														}
														if (systemName.Equals(modalTextBox.Name, StringComparison.InvariantCultureIgnoreCase))
														{
															//validate item reference value
															var invalidValues = MVCBaseObject.GetInvalidChars(ValidationTypes.ItemReference, modalTextBox.GetText());
															if (!string.IsNullOrEmpty(invalidValues))
															{
																if (controlXml.Attribute("TextBoxValueSet") == null)
																	controlXml.Add(new XAttribute("TextBoxValueSet",
																															 "False"));
																else
																	controlXml.Attribute("TextBoxValueSet").Value = "False";
																modalTextBox.Tag = controlXml;
																isValid = false;
																if (!windowClosed)
																	MainPage.ShowMessage(string.Format(Resource.ReferenceName_InvalidChars,
																																		 invalidValues,
																																		 MVCBaseObject.ModerateInvalidCharacters), false);
															}
														}
													}
												}
											}
											if ((!checkIfControlContainsExpressions((control as ModalDialogControl).waterMarkExpressionBuilder.GetXml())) && ((string.IsNullOrEmpty((control as ModalDialogControl).waterMarkExpressionBuilder.GetDesigntimeValue())) || (string.IsNullOrEmpty((control as ModalDialogControl).waterMarkExpressionBuilder.GetXml()))))
											{
												isValid = false;
												if (windowClosed) break;
												MainPage.ShowMessage(Resource.MessageRequiredField, false);
												break;
											}
											else
											{
												bool duplicateDisplayName = false;
												bool duplicateReferenceName = false;
												if (!ItemReferenceNamesUnique(((control as ModalDialogControl).waterMarkExpressionBuilder).Name, (control as ModalDialogControl).waterMarkExpressionBuilder.GetText(), out duplicateDisplayName, out duplicateReferenceName))
												{
													isValid = false;
													if (windowClosed) break;
													if (duplicateReferenceName)
													{
														MainPage.ShowMessage(Resource.ReferenceName_Duplicate, false);
													}
													else if (duplicateDisplayName)
													{
														MainPage.ShowMessage(Resource.ReferenceDisplayName_Duplicate, false);
													}
													break;
												}
											}
										}
										// Any false result reaching this point, including the
										// invalid-character case above that did not break, shows
										// the list message and ends the scan.
										if (!isValid)
										{
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredField_Lists, false);
											break;
										}
									}
								}
								else if (control is DateTimePickerControl)
								{
									DateTimePickerControl dateTimePickerControl = control as DateTimePickerControl;
									if (dateTimePickerControl.IsEnabled)
									{
										// The picker decides its own validity through IsValid;
										// this branch only reports the result.
										if (!dateTimePickerControl.IsValid)
										{
											isValid = false;
											if (windowClosed) break;
											MainPage.ShowMessage(Resource.MessageRequiredCheckboxes, false);
											break;
										}
									}
								}


							}
						}
					}
					#endregion
					#region Check required group

					else if (control is ObjectListBox)
					{
						// Reached only for controls whose XML has no Required attribute. An item
						// fails when it is checked, marked required and has an empty value. These
						// breaks leave only the loop over AllItems, so the page scan continues.
						ObjectListBox model = control as ObjectListBox;
						if (model.IsEnabled)
						{
							foreach (IObjectListBoxControl item in model.AllItems)
							{
								if (item.IsChecked() && string.IsNullOrEmpty(item.Value.Value) && item.IsRequired)
								{
									isValid = false;
									if (windowClosed) break;
									MainPage.ShowMessage(Resource.MessageRequiredField, false);
									break;
								}
							}
						}
					}
					else if (control is FilterControl)
					{
						FilterControl filter = control as FilterControl;
						// CanFinish(true) is relied on for its own feedback; no message is shown
						// here and the scan goes on.
						if (filter.IsEnabled && !filter.CanFinish(true))
							isValid = false;
					}
					else if (control is CheckBox && (control as CheckBox).IsEnabled && (control as CheckBox).IsChecked == false && !IsAnyCheckboxesInGroupChecked(control, controlXml))
					{
						// An unchecked, enabled box without Required fails only when
						// IsAnyCheckboxesInGroupChecked finds other members of its CheckBoxGroup
						// and none of them is checked.
						isValid = false;
						if (windowClosed) break;
						MainPage.ShowMessage(Resource.MessageRequiredCheckboxes, false);
						break;
					}


					#endregion

					#region Control mask

					// The Validation mask applies to every tagged control, whatever the branches
					// above decided, and is checked by control name through validateControl.
					if (controlXml.Attribute("Validation") != null)
					{
						string validation = controlXml.Attribute("Validation").Value;
						if (!validateControl(validation, control.Name))
						{
							isValid = false;
							if (windowClosed) break;
							MainPage.ShowMessage(Resource.MessageRequiredField, false);
							break;
						}
					}
					#endregion
				}
			}
			return isValid;
		}

		/// <summary>
		/// Returns true when the box has no group or is the only member of its group. Otherwise it
		/// returns true only if another member is checked. Group names match case-insensitively and
		/// the box itself is excluded by exact name. For example, with A, B and C in group g,
		/// checking A collects B and C and returns true if either is checked.
		/// </summary>
		private bool IsAnyCheckboxesInGroupChecked(FrameworkElement control, XElement controlXml)
		{
			string groupName = (controlXml.Attribute("CheckBoxGroup") == null) ? "" : controlXml.Attribute("CheckBoxGroup").Value;
			if (string.IsNullOrEmpty(groupName))
			{
				return true;
			}
			List<CheckBox> checkboxes = new List<CheckBox>();
			foreach (FrameworkElement item in Controls.Children)
			{
				if (item is CheckBox && item.Tag != null)
				{
					XElement itemXml = XElement.Parse(item.Tag.ToString());
					string gName = (itemXml.Attribute("CheckBoxGroup") == null) ? "" : itemXml.Attribute("CheckBoxGroup").Value;
					if (!string.IsNullOrEmpty(gName))
					{
						if (gName.Equals(groupName, StringComparison.OrdinalIgnoreCase) && !item.Name.Equals((control as CheckBox).Name))
						{
							checkboxes.Add(item as CheckBox);
						}
					}
				}
			}
			if (checkboxes.Count == 0)
			{
				return true;
			}
			foreach (CheckBox item in checkboxes)
			{
				if (item.IsChecked.Value)
				{
					return true;
				}
			}
			return false;
		}

		#region Windows

		/// <summary>
		/// Builds the binding for the wizard's service client with the given security mode, passed
		/// to the constructor and set again on Security.Mode.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding result = new BasicHttpBinding(securityMode);
			try
			{
				// Both limits are raised to int.MaxValue so large service responses are not
				// rejected for size.
				result.MaxBufferSize = int.MaxValue;
				result.MaxReceivedMessageSize = int.MaxValue;
				// TimeSpan(hours, minutes, seconds), so this is a 59-minute close timeout; the
				// others below are 53, 30 and 21 minutes.
				result.CloseTimeout = new TimeSpan(0, 59, 0);
				result.OpenTimeout = new TimeSpan(0, 53, 0);
				result.ReceiveTimeout = new TimeSpan(0, 30, 0);
				result.SendTimeout = new TimeSpan(0, 21, 0);
				result.Security.Mode = securityMode;
				return result;
			}
			finally
			{
				if (result != null)
				{
					result = null;
				}
			}
		}

		#endregion

		#region CreateByWorkflow

		/// <summary>
		/// Clears list controls that an event named in the control's Click or Load attribute will
		/// refill. Each event name is looked up in SmartWizard/Events, and its Target names a
		/// SmartObjectMapping whose Method ListControl is the control to clear. _inputValues is
		/// always cleared first, even when nothing else is.
		/// </summary>
		private void ClearItems(string controlXmlString, string controlName)
		{
			XElement control = XElement.Parse(controlXmlString);
			_inputValues.Clear();
			string forwardType = string.Empty;
			string propertyName = string.Empty;
			try
			{
				#region Click

				// Without the event XML no event can be resolved, so only _inputValues is cleared.
				if (_wizardEventXml != null)
				{
					if (control.Attribute("Click") != null)
					{
						// The attribute is a comma-separated list, so Click="LoadA,LoadB" looks up
						// two events in turn, and names that match no Event element are skipped.
						foreach (string eventName in StringFunc.ToTrimmedString(control.Attribute("Click").Value).Split(',').ToList())
						{
							if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']") != null)
							{
								forwardType = StringFunc.ToTrimmedString(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Type").Value);
								propertyName = StringFunc.ToTrimmedString(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Target").Value);
								XElement smartObjectMapping = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + propertyName + "']");
								if (smartObjectMapping != null)
								{
									// GetControlName also writes the shared _controlNameMatched
									// field through its out parameter. A mapping with no
									// ListControl gives an empty name.
									var listControl = ((smartObjectMapping.Element("Method").Attribute("ListControl") == null) ? "" : GetControlName(StringFunc.ToTrimmedString(smartObjectMapping.Element("Method").Attribute("ListControl").Value), out _controlNameMatched));
									// The control that raised the event is never cleared, so a
									// list that triggers its own reload keeps its items.
									if (listControl != controlName)
									{
										// Each page is searched by FindName until one holds the
										// named control.
										foreach (IWizardControl item in _pages)
										{
											if (item is SmartWizardPage)
											{
												FrameworkElement listViewItem = (item as SmartWizardPage).FindName(listControl) as FrameworkElement;
												if (listViewItem != null)
												{
													if (listViewItem is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView)
													{
														(listViewItem as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView).List.Children.Clear();
														(listViewItem as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView).NoFields.Visibility = Visibility.Visible;
														// Each break stops the page search once a control is
														// cleared, so only the first matching control across
														// _pages is emptied.
														break;
													}
													else if (listViewItem is DropDownCombo)
													{
														(listViewItem as DropDownCombo).ClearItems();
														(listViewItem as DropDownCombo).SelectedItemData = null;
														(listViewItem as DropDownCombo).SelectedItemText = string.Empty;
														break;
													}
													else if (listViewItem is ObjectListBox)
													{
														(listViewItem as ObjectListBox).ClearItems();
														(listViewItem as ObjectListBox).NoFields.Visibility = Visibility.Visible;
														break;
													}
													else if (listViewItem is WatermarkExpressionBuilder)
													{
														(listViewItem as WatermarkExpressionBuilder).Clear();
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					#endregion
					#region Load
					// Load events are handled exactly like Click events. When both attributes are
					// present, Click targets are cleared first.
					if (control.Attribute("Load") != null)
					{
						foreach (string eventName in StringFunc.ToTrimmedString(control.Attribute("Load").Value).Split(',').ToList())
						{
							if (_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']") != null)
							{
								forwardType = StringFunc.ToTrimmedString(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Type").Value);
								propertyName = StringFunc.ToTrimmedString(_wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/Events/Event[@Name='" + eventName + "']").Attribute("Target").Value);
								XElement smartObjectMapping = _wizardEventXml.XPathSelectElement("EventItemProperties/Property/Value/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + propertyName + "']");
								if (smartObjectMapping != null)
								{
									var listControl = ((smartObjectMapping.Element("Method").Attribute("ListControl") == null) ? "" : GetControlName(StringFunc.ToTrimmedString(smartObjectMapping.Element("Method").Attribute("ListControl").Value), out _controlNameMatched));
									if (listControl != controlName)
									{
										foreach (IWizardControl item in _pages)
										{
											if (item is SmartWizardPage)
											{
												FrameworkElement listViewItem = (item as SmartWizardPage).FindName(listControl) as FrameworkElement;
												if (listViewItem != null)
												{
													if (listViewItem is SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView)
													{
														(listViewItem as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView).List.Children.Clear();
														(listViewItem as SourceCode.WebDesigner.DesignerPlugin.General.Controls.ListView).NoFields.Visibility = Visibility.Visible;
														break;
													}
													else if (listViewItem is DropDownCombo)
													{
														(listViewItem as DropDownCombo).ClearItems();
														(listViewItem as DropDownCombo).SelectedItemData = null;
														(listViewItem as DropDownCombo).SelectedItemText = string.Empty;
														break;
													}
													else if (listViewItem is ObjectListBox)
													{
														(listViewItem as ObjectListBox).ClearItems();
														(listViewItem as ObjectListBox).NoFields.Visibility = Visibility.Visible;
														break;
													}
													else if (listViewItem is WatermarkExpressionBuilder)
													{
														(listViewItem as WatermarkExpressionBuilder).Clear();
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					#endregion
				}
			}
			catch (Exception)
			{
				// Exceptions from XML lookups, such as a missing Type, Target or Method, reach the
				// caller unchanged.
				throw;
			}
		}

		#endregion
	}
}
