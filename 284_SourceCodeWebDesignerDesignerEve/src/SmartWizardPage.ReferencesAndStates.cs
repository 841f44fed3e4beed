/*
 * Handles reference-driven behaviour for the wizard page: filling a reference drop-down with
 * SmartObject types the first time it loads, resolving a named reference into the SmartObject,
 * load method and properties it uses, deciding whether a control is required, and pushing a
 * checked state onto dependent controls across the wizard pages. The methods share page fields:
 * _controlNameMatched is set by GetControlName's out parameter and read straight after each call,
 * while LoadItemReferenceSmartObject fills _referenceLoadMethod, _referenceSmartObject and
 * _referenceProperties. disableControl calls checkIfControlIsRequired and the generic event
 * handlers for each control it changes. ReferenceLoaded passes its result to getSmartObjectTypes,
 * either directly or as an asynchronous web-service callback.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Windows.Browser;
	using System.Xml.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Windows.Documents;
	using System.Text.RegularExpressions;
	using System.Xml.XPath;
	using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
	using SourceCode.WebDesigner.Designer.ObjectModel;
	using Sourcecode.WebDesigner.Designer;
	using Sourcecode.WebDesigner.Designer.MVC;
	using Sourcecode.WebDesigner.Designer.BackgroundWorker;
	using Sourcecode.WebDesigner.Designer.Controls.Text;
	using static Sourcecode.WebDesigner.Designer.MainApplication;
	using SourceCode.WebDesigner.DesignerPlugin.General;
	using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
	using SourceCode.WebDesigner.DesignerPlugin.General.Events;
	using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
	using Sourcecode.WebDesigner.Designer.Controls.Dialog;
	using Sourcecode.WebDesigner.Designer.DragDrop;
	using System.Windows.Media.Effects;
	using Sourcecode.WebDesigner.Designer.PopUp;

	public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop, IDynamicWizardPage
	{
		#region public-events

		/// <summary>
		/// Runs when a reference combo loads. The combo's Tag holds XML with Loaded, Name and
		/// optional ServiceType/ServiceObjectType attributes. The work is done only while Loaded is
		/// false, so the list is filled once per combo.
		/// </summary>
		private void ReferenceLoaded(object sender, EventArgs e)
		{
			DropDownCombo senderCombo = sender as DropDownCombo;
			ArrayOfString smartObjectNames = new ArrayOfString();
			ArrayOfString methodNames = new ArrayOfString();
			// The Tag is parsed again on every call, and its Loaded attribute must read true or
			// false, because Boolean.Parse throws on anything else.
			XElement theTag = XElement.Parse(senderCombo.Tag.ToTrimmedString());
			if (!Boolean.Parse(theTag.Attribute("Loaded").Value))
			{
				//Start animation
				this.LoaderAnimation.StartAnimation();
				string controlName = theTag.Attribute("Name").Value;

				// The Name attribute names a control on this page. If that control is a modal
				// dialog, its breadcrumb popup starts its own loader as well.
				FrameworkElement swizzyControl = this.FindName(controlName) as FrameworkElement;
				//If this control belongs to a ListItemProperty Modal Dialog control change breadcrumb LTIP
				if (swizzyControl is ModalDialogControl)
				{
					ModalDialogControl modalCol = swizzyControl as ModalDialogControl;
					if (modalCol.breadcrumbPopUpControl != null)
						modalCol.breadcrumbPopUpControl.LoaderAnimationStart();
				}
				if (this._wizContainer != null)
				{
					// While the types load, the container's buttons are overridden and
					// disablePanel is shown over the page to block input.
					this._wizContainer.OverrideButtonStates(false, false, false, true);
				}
				this.disablePanel.Visibility = Visibility.Visible;

				// Loaded is set and written back before any lookup starts, so a second load event
				// during the asynchronous call finds true and does nothing.
				theTag.Attribute("Loaded").Value = "true";
				senderCombo.Tag = theTag;

				senderCombo.ClearItems();
				// Object and method names come from each process reference field's enum settings.
				// Object names are added only when non-empty, but method names are added whenever
				// the element exists. The two lists can therefore differ in length, for example
				// three fields with one blank objectName give two object names and three method
				// names.
				foreach (ReferenceField referencedField in MainApplicationControl.Process.ReferenceFields)
				{
					XElement tmpSettings = new XElement("settings");
					XElement settings = referencedField.Settings;
					if (referencedField.EnumSettings != null)
					{
						foreach (XElement enumSetting in referencedField.EnumSettings)
						{
							tmpSettings.Add(enumSetting);
						}
					}
					if (tmpSettings.XPathSelectElement("method/objectName") != null && !String.IsNullOrEmpty(tmpSettings.XPathSelectElement("method/objectName").Value))
					{
						smartObjectNames.Add(tmpSettings.XPathSelectElement("method/objectName").Value);
					}
					if (tmpSettings.XPathSelectElement("method/methodName") != null)
					{
						methodNames.Add(tmpSettings.XPathSelectElement("method/methodName").Value);
					}
				}
				// Both attributes are comma lists with empty entries dropped, so "a,,b" gives [a,
				// b] and a missing attribute gives an empty list.
				string serviceTypes = (theTag.Attribute("ServiceType") == null ? "" : theTag.Attribute("ServiceType").Value);
				string serviceTypeNames = (theTag.Attribute("ServiceObjectType") == null ? "" : theTag.Attribute("ServiceObjectType").Value);
				List<string> types = serviceTypes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
				List<string> typeNames = serviceTypeNames.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
				// With no service types at all, nothing is fetched. A Types document naming this
				// combo, with one Type per collected SmartObject name, is built locally and handed
				// to the same completion handler synchronously. This path leaves _methodsCompleted
				// unchanged.
				if (types.Count == 0 && typeNames.Count == 0)
				{

					//offline
					XElement empty = new XElement("Types");
					empty.Add(new XAttribute("ControlName", senderCombo.Name));

					foreach (string objectName in smartObjectNames)
					{
						XElement currentType = new XElement("Type");
						currentType.Add(new XAttribute("smartObjectName", objectName));
						empty.Add(currentType);
					}

					List<object> results = new List<object>();
					results.Add(empty.ToString());

					// The generated completion args take the results array, no error, not
					// cancelled and no user state, so the handler reads the XML string as its
					// result.
					var args = new SmartWizardWebService.getSmartObjectTypesCompletedEventArgs(results.ToArray(), null, false, null);
					getSmartObjectTypes(null, args);
				}
				else
				{
					// A URL not starting with "http" (checked case-insensitively) is treated as
					// relative and prefixed with RootURL, so "Services/Wizard.asmx" becomes
					// RootURL plus that path.
					string webUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(_wizardEventXml, "Event/EventPageDetails/WebServiceURL").Value.ToTrimmedString();
					// The filter is the Value of the InputData Property whose Name child equals
					// "SmartObjectServer". Single throws if no such property or more than one
					// exists.
					string filter = ((XElement)XDocument.Parse(MainApplicationControl.InputData).Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer")).Parent.Element("Value").Value;
					EndpointAddress address = null;
					string fullUrl = webUrl;
					if (!webUrl.ToLower().StartsWith("http")) fullUrl = MainApplicationControl.RootURL + webUrl;
					address = new EndpointAddress(fullUrl);
					SmartWizardWebService.ServiceSoapClient webService = null;
					// Transport security is used only when the absolute URI is https; plain http
					// gets no security mode.
					BasicHttpSecurityMode secureStatus = address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
					webService = new ServiceSoapClient(GetWebServiceBinding(secureStatus), address);
					// Decremented before the asynchronous call is started.
					this._methodsCompleted--;
					webService.getSmartObjectTypesCompleted += new EventHandler<getSmartObjectTypesCompletedEventArgs>(getSmartObjectTypes);
					// The combo's name travels with the request, as the ControlName attribute does
					// on the offline path.
					webService.getSmartObjectTypesAsync(filter, smartObjectNames, senderCombo.Name, methodNames);
				}
			}
		}

		/// <summary>
		/// Finds the Reference whose Name equals referenceName, with null matched as an empty
		/// string, and returns currentSmartObjectName unless a matching reference field resolves to
		/// that same name. For example, with current "Orders" and a SystemName resolving to
		/// "Orders", the field's method/objectName is returned instead. As side effects it sets
		/// _referenceLoadMethod and _referenceSmartObject and adds default-load property names to
		/// _referenceProperties.
		/// </summary>
		private string LoadItemReferenceSmartObject(string referenceName, string currentSmartObjectName)
		{
			string soName = currentSmartObjectName;
			XElement refNode = _wizardEventXml.XPathSelectElements("EventItemProperties/Property/Value/SmartWizard/References/Reference")
				.FirstOrDefault(reference => reference.Attribute("Name") != null && reference.Attribute("Name").Value == (referenceName ?? ""));
			if (refNode != null)
			{
				// SystemName may point at another control. When GetControlName reports a match,
				// the control's current value replaces the name, and the same two-step resolution
				// is repeated for the method name and property names below.
				string systemReferenceName = GetControlName(refNode.Attribute("SystemName").Value, out _controlNameMatched);
				if (_controlNameMatched)
				{
					systemReferenceName = GetControlValue(systemReferenceName, "");
				}
				// The loop does not stop at the first match, so if several reference fields share
				// the name, the last one sets the fields and soName.
				foreach (ReferenceField referencedField in MainApplicationControl.Process.ReferenceFields)
				{
					if (referencedField.Name == systemReferenceName)
					{
						XElement tmpSettings = new XElement("settings");
						foreach (XElement enumSetting in referencedField.EnumSettings)
						{
							tmpSettings.Add(enumSetting);
						}
						if (currentSmartObjectName.Equals(systemReferenceName))
						{
							soName = tmpSettings.XPathSelectElement("method/objectName").Value;
						}
						else
						{
							//keep the current smartobject
							soName = currentSmartObjectName;
						}

						this._referenceLoadMethod = GetControlName(tmpSettings.XPathSelectElement("method/methodName").Value, out _controlNameMatched);
						if (_controlNameMatched)
						{
							this._referenceLoadMethod = GetControlValue(this._referenceLoadMethod, "");
						}

						this._referenceSmartObject = tmpSettings.XPathSelectElement("method/objectName").Value;
					}
				}
				// DefaultLoad must exist on the reference node, while its Properties child is
				// optional.
				if (refNode.Element("DefaultLoad").Element("Properties") != null)
				{
					foreach (var prop in refNode.Element("DefaultLoad").Element("Properties").Elements())
					{
						if (prop.Attribute("Name") != null)
						{
							string propFileName = prop.Attribute("Name").Value;
							propFileName = GetControlName(propFileName, out _controlNameMatched);
							if (_controlNameMatched)
							{
								propFileName = GetControlValue(propFileName, "");
							}
							// _referenceProperties is never cleared here, and this check keeps
							// repeated calls from adding the same property twice.
							if (!this._referenceProperties.Contains(propFileName))
							{
								this._referenceProperties.Add(propFileName);
							}
						}
					}
				}
			}
			return soName;
		}

		/// <summary>
		/// Checks if the control should be required
		/// </summary>
		/// <param name="wizardControl"></param>
		/// <param name="addRequiredBar"></param>
		private void checkIfControlIsRequired(XElement wizardControl, bool addRequiredBar)
		{
			// Name is required. Required may be a literal boolean, "{ctrl}" to follow another
			// control's value, or "{!ctrl}" to follow its inverse.
			string controlName = wizardControl.Attribute("Name").Value.ToTrimmedString();

			string required = wizardControl.Attribute("Required") == null ? "" : wizardControl.Attribute("Required").Value.ToTrimmedString();

			bool isRequired = false;
			// The lookarounds capture everything between the first "{" and the last "}" greedily,
			// so "{!chkA}" yields "!chkA".
			string regExPattern = "(?<={).*(?=})";
			Match matches = null;
			// Alt* attributes override the plain ones. Missing sizes default to 0 and missing
			// offsets to 15; left and top position the required bar.
			var height = wizardControl.Attribute("altHeight") == null ? (wizardControl.Attribute("Height") == null ? 0 : Double.Parse(wizardControl.Attribute("Height").Value.ToTrimmedString())) : Double.Parse(wizardControl.Attribute("altHeight").Value.ToTrimmedString());
			var width = wizardControl.Attribute("altWidth") == null ? (wizardControl.Attribute("Width") == null ? 0 : Double.Parse(wizardControl.Attribute("Width").Value.ToTrimmedString())) : Double.Parse(wizardControl.Attribute("altWidth").Value.ToTrimmedString());
			var top = wizardControl.Attribute("altTop") == null ? (wizardControl.Attribute("Top") == null ? 15 : Double.Parse(wizardControl.Attribute("Top").Value.ToTrimmedString())) : Double.Parse(wizardControl.Attribute("altTop").Value.ToTrimmedString());
			var left = wizardControl.Attribute("altLeft") == null ? (wizardControl.Attribute("Left") == null ? 15 : Double.Parse(wizardControl.Attribute("Left").Value.ToTrimmedString())) : Double.Parse(wizardControl.Attribute("altLeft").Value.ToTrimmedString());

			// TryParse yields false for non-boolean text. In the inverted form that false is
			// flipped, so "{!ctrl}" with a non-boolean value makes the control required.
			matches = Regex.Match(required, regExPattern);
			if (matches.Success)
			{
				string referencedControl = matches.Value;
				//Gets the referenced controls value and inverse if necessary
				if (referencedControl.StartsWith("!"))
				{
					referencedControl = referencedControl.Remove(0, 1);
					required = GetControlValue(referencedControl, "");
					Boolean.TryParse(required, out isRequired);
					isRequired = !isRequired;
				}
				else
				{
					required = GetControlValue(referencedControl, "");
					Boolean.TryParse(required, out isRequired);
				}
			}
			else
			{
				Boolean.TryParse(required, out isRequired);
			}

			// The bar is 4 by 22, placed 6 right of and 1 below the control, so Left 15 and Top 15
			// give a margin of (21, 16). It is named controlName plus _requiredName and added only
			// if no RequiredField of that name is already present.
			if (isRequired && addRequiredBar)
			{
				RequiredField requiredField = new RequiredField();
				requiredField.Name = controlName + _requiredName;
				requiredField.Height = 22;
				requiredField.Width = 4;
				requiredField.Margin = new Thickness((left + 6), (top + 1), 0, 0);
				requiredField.VerticalAlignment = VerticalAlignment.Top;
				requiredField.HorizontalAlignment = HorizontalAlignment.Left;
				bool barNotPresent = true;
				foreach (FrameworkElement el in this.Controls.Children)
				{
					if (el.GetType() == typeof(RequiredField) && el.Name.Equals(requiredField.Name))
					{
						barNotPresent = false;
						break;
					}
				}
				if (barNotPresent)
					this.Controls.Children.Add(requiredField);
			}
			else
			{
				//Remove required bars
				foreach (IWizardControl page in this._pages)
				{
					if (page is SmartWizardPage)
					{
						FrameworkElement ctrl = (page as SmartWizardPage).FindName(controlName + _requiredName) as FrameworkElement;
						if (ctrl != null)
						{
							this.Controls.Children.Remove(ctrl);
							this.Controls.UpdateLayout();
						}
					}
				}
			}

		}

		/// <summary>
		/// This searches for a platform control and enables/checks or disables/unchecks the control if isChecked == true/false
		/// </summary>
		/// <param name="controlName"></param>
		/// <param name="targetControls"></param>
		/// <param name="isChecked"></param>
		private void disableControl(string controlName, List<string> targetControls, bool isChecked)
		{
			// Pages are visited from last to first, and each target name is looked up on each
			// SmartWizardPage.
			for (int counter = this._pages.Count; counter > 0; counter--)
			{
				SmartWizardPage formWizardPage = null;
				if (this._pages[counter - 1] is SmartWizardPage)
				{
					formWizardPage = (this._pages[counter - 1] as SmartWizardPage);
					foreach (string ctrl in targetControls)
					{
						bool isInverted = false;
						// After GetControlName resolves the name, a leading "!" marks an inverted
						// target that gets the opposite state. With isChecked true, "!txtName" is
						// disabled while "txtName" is enabled.
						string ctrlName = GetControlName(ctrl, out this._controlNameMatched);
						if (ctrlName.StartsWith("!"))
						{
							isInverted = true;
							ctrlName = ctrlName.Remove(0, 1);
						}
						FrameworkElement swizzyControl = formWizardPage.FindName(ctrlName) as FrameworkElement;
						if (swizzyControl != null)
						{
							// Every target's Tag must parse as XML, and it is re-read here for
							// each control.
							var theTag = XElement.Parse(swizzyControl.Tag.ToString());
							if (swizzyControl is WatermarkExpressionBuilder)
							{
								if (isInverted)
								{
									(swizzyControl as WatermarkExpressionBuilder).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as WatermarkExpressionBuilder).IsEnabled = isChecked;
								}
								// The required bar is re-evaluated from the tag. An enabled
								// expression builder fires its event; a disabled one has its text
								// cleared and TextBoxValueSet recorded as "False" on the tag.
								checkIfControlIsRequired(theTag, true);
								//No point in continuing if its not enabled, so just fire OutEvent case
								if ((swizzyControl as WatermarkExpressionBuilder).IsEnabled)
								{
									GenericFireEvent(swizzyControl.Name);
								}
								else
								{
									(swizzyControl as WatermarkExpressionBuilder).SetValue(string.Empty);
									if (theTag.Attribute("TextBoxValueSet") == null)
									{
										theTag.Add(new XAttribute("TextBoxValueSet", "False"));
									}
									else
									{
										theTag.Attribute("TextBoxValueSet").Value = "False";
									}
									(swizzyControl as WatermarkExpressionBuilder).Tag = theTag;
								}
							}
							else if (swizzyControl is Button)
							{
								if (isInverted)
								{
									(swizzyControl as Button).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as Button).IsEnabled = isChecked;
								}

								// An enabled button with a Click attribute is run through the
								// click handler as if clicked.
								if ((swizzyControl as Button).IsEnabled && theTag.Attribute("Click") != null)
								{
									swizzyControl.Tag = theTag;
									GenericItemClicked(swizzyControl, null);
								}
							}
							else if (swizzyControl is CheckBox)
							{
								// A checkbox's IsChecked follows the state only when its Required
								// attribute, resolved and stripped of "!", names controlName;
								// _controlNameMatched is then reset to false.
								CheckBox checkbox = (CheckBox)swizzyControl;
								if (isInverted)
								{
									checkbox.IsEnabled = !isChecked;
									if (theTag.Attribute("Required") != null)
									{
										string requiredCtrl = GetControlName(theTag.Attribute("Required").Value, out this._controlNameMatched);
										if (requiredCtrl.StartsWith("!"))
										{
											requiredCtrl = requiredCtrl.Remove(0, 1);
										}
										if (controlName.Equals(requiredCtrl))
										{
											this._controlNameMatched = false;
											checkbox.IsChecked = !isChecked;
										}
									}
								}
								else
								{
									checkbox.IsEnabled = isChecked;
									if (theTag.Attribute("Required") != null)
									{
										string requiredCtrl = GetControlName(theTag.Attribute("Required").Value, out this._controlNameMatched);
										if (requiredCtrl.StartsWith("!"))
										{
											requiredCtrl = requiredCtrl.Remove(0, 1);
										}
										if (controlName.Equals(requiredCtrl))
										{
											this._controlNameMatched = false;
											checkbox.IsChecked = isChecked;
										}
									}
								}
							}

							else if (swizzyControl is RadioButton)
							{
								// For radio buttons, inversion changes the value applied rather
								// than being applied to IsEnabled separately.
								RadioButton radioButton = (swizzyControl as RadioButton);
								bool radioChecked = isChecked;
								if (isInverted)
								{
									// For radio buttons the inversion is applied to the check
									// value itself rather than to IsEnabled.
									radioChecked = !isChecked;
								}
								// An IsEnabled attribute naming controlName sets IsEnabled to the
								// applied value and resets IsChecked from the tag's Checked
								// attribute, where a missing attribute means unchecked.
								if (theTag.Attribute("IsEnabled") != null)
								{
									string enableCtrl = GetControlName(theTag.Attribute("IsEnabled").Value, out this._controlNameMatched);
									if (enableCtrl.StartsWith("!"))
									{
										enableCtrl = enableCtrl.Remove(0, 1);
									}
									if (controlName.Equals(enableCtrl))
									{
										radioButton.IsEnabled = radioChecked;
										var setChked = (theTag.Attribute("Checked") != null && Boolean.Parse(theTag.Attribute("Checked").Value.ToTrimmedString()));
										radioButton.IsChecked = setChked;
									}
								}
								// A Required attribute naming controlName sets IsChecked to the
								// applied value, and a button checked at the end is passed to
								// GenericControlUnchecked.
								if (theTag.Attribute("Required") != null)
								{
									string requiredCtrl = GetControlName(theTag.Attribute("Required").Value, out this._controlNameMatched);
									if (requiredCtrl.StartsWith("!"))
									{
										requiredCtrl = requiredCtrl.Remove(0, 1);
									}
									if (controlName.Equals(requiredCtrl))
									{
										radioButton.IsChecked = radioChecked;
										this._controlNameMatched = false;
										radioButton.IsChecked = radioChecked;
									}
								}
								if (radioButton.IsChecked.Value)
								{
									GenericControlUnchecked(radioButton, null);
								}
							}
							else if (swizzyControl is ListView)
							{
								if (isInverted)
								{
									(swizzyControl as ListView).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as ListView).IsEnabled = isChecked;
								}
								// List views and breadcrumbs pass false, so they never get a
								// required bar and any existing one is removed. Their click
								// handler reruns only when something is selected.
								checkIfControlIsRequired(theTag, false);
								if ((swizzyControl as ListView).IsEnabled && theTag.Attribute("Click") != null && (swizzyControl as ListView).SelectedItem != null)
								{
									swizzyControl.Tag = theTag;
									GenericItemClicked(swizzyControl, null);
								}
							}
							else if (swizzyControl is BreadCrumbControl)
							{
								if (isInverted)
								{
									(swizzyControl as BreadCrumbControl).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as BreadCrumbControl).IsEnabled = isChecked;
								}
								checkIfControlIsRequired(theTag, false);
								if ((swizzyControl as BreadCrumbControl).IsEnabled && theTag.Attribute("Click") != null && (swizzyControl as BreadCrumbControl).SelectedItemData != null)
								{
									swizzyControl.Tag = theTag;
									GenericItemClicked(swizzyControl, null);
								}
							}
							else if (swizzyControl is ModalDialogControl)
							{
								if (isInverted)
								{
									(swizzyControl as ModalDialogControl).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as ModalDialogControl).IsEnabled = isChecked;
								}
								// Modal dialogs get their required bar refreshed, and only an
								// enabled dialog fires its event.
								checkIfControlIsRequired(theTag, true);
								if ((swizzyControl as ModalDialogControl).IsEnabled)
								{
									GenericFireEvent(swizzyControl.Name);
								}
							}
							else if (swizzyControl is ObjectListBox)
							{
								// Object list boxes only have IsEnabled changed; nothing is fired
								// or re-checked.
								if (isInverted)
								{
									(swizzyControl as ObjectListBox).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as ObjectListBox).IsEnabled = isChecked;
								}
							}
							else if (swizzyControl is DropDownCombo)
							{
								if (isInverted)
								{
									(swizzyControl as DropDownCombo).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as DropDownCombo).IsEnabled = isChecked;
								}
								// Drop-downs refresh their bar, and their click handler reruns
								// only when enabled with a Click attribute and a selected item.
								checkIfControlIsRequired(theTag, true);
								if ((swizzyControl as DropDownCombo).IsEnabled && theTag.Attribute("Click") != null && (swizzyControl as DropDownCombo).SelectedItemData != null)
								{
									swizzyControl.Tag = theTag;
									GenericItemClicked(swizzyControl, null);
								}
							}
							else if (swizzyControl is TextBlock)
							{
								// Text blocks are not disabled. The state is stored on the tag as
								// Enabled "True" or "False", from bool.ToString, and inversion is
								// ignored.
								if (theTag.Attribute("Enabled") != null)
								{
									theTag.Attribute("Enabled").Value = isChecked.ToString();
								}
								else
								{
									theTag.Add(new XAttribute("Enabled", isChecked.ToString()));
								}
								(swizzyControl as TextBlock).Tag = theTag;
							}
							else if (swizzyControl is ToggleButton)
							{
								// Toggle buttons and date pickers only have IsEnabled changed,
								// honouring inversion.
								ToggleButton toggler = (swizzyControl as ToggleButton);
								if (isInverted)
								{
									toggler.IsEnabled = !isChecked;
								}
								else
								{
									toggler.IsEnabled = isChecked;
								}
							}
							else if (swizzyControl is DateTimePickerControl)
							{
								if (isInverted)
								{
									(swizzyControl as DateTimePickerControl).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as DateTimePickerControl).IsEnabled = isChecked;
								}
							}
							else if (swizzyControl is SmartObjectPickerControl)
							{
								// For the SmartObject picker the required check runs before
								// IsEnabled changes. The check reads only the tag, so the order
								// does not change its result.
								checkIfControlIsRequired(theTag, true);
								if (isInverted)
								{
									(swizzyControl as SmartObjectPickerControl).IsEnabled = !isChecked;
								}
								else
								{
									(swizzyControl as SmartObjectPickerControl).IsEnabled = isChecked;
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
