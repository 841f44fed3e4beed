/*
 * Edits the timing, type and details of one escalation as a wizard page, and turns the entered
 * values back into a new escalation object. The constructor builds the email and redirect
 * sub-pages, fills the type and time-unit combos, then copies the given escalation into the
 * controls. SetWizardContainer must be called next: it registers both sub-pages and keeps only the
 * one that matches the type, and TypeCombo_Selected swaps them later. Two radio modes share the
 * repeat controls: a delay counted from the start, or a fixed date. The two ChangeEnabledState
 * methods recompute which controls are enabled, IsComplete validates them, and GetResultEscalation
 * reads them into the result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
	public partial class EscalateTime : UserControl, IWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Chooses between the add and edit headings in PageHeading; nothing else reads it.
		/// </summary>
		private bool _isNew;
		/// <summary>
		/// The email and redirect sub-pages are created once here and then added to or removed from
		/// the wizard as the type changes, so their entered data survives switching back and forth.
		/// </summary>
		private EscalationEmail _emailScreen;
		private EscalationRedirect _redirectScreen;
		/// <summary>
		/// Source escalation, read only by PopulateExistingData and SetWizardContainer;
		/// GetResultEscalation builds a fresh object and leaves this one untouched.
		/// </summary>
		private SourceCode.WebDesigner.Designer.ObjectModel.Escalation _escalation;
		/// <summary>
		/// Stays null until SetWizardContainer runs, and the event handlers check for null so that
		/// events raised during construction do nothing.
		/// </summary>
		private WizardContainer _wizardContainer;
		private Panel _dragDropPanel;
		private bool _isDisposed = false;

		#region Constuctors and Destructors
		public EscalateTime(bool isNew, SourceCode.WebDesigner.Designer.ObjectModel.Escalation escalation)
		{
			// Stored before InitializeComponent because PopulateExistingData, called later in this
			// constructor, reads it.
			_escalation = escalation;
			_isNew = isNew;

			InitializeComponent();

			_emailScreen = new EscalationEmail();
			_emailScreen.ShowSendToCheckboxes();
			_emailScreen.RequiresIcon = true;
			// CheckUIStatus runs after ShowSendToCheckboxes and RequiresIcon are set, so the email
			// page's state reflects both settings.
			_emailScreen.CheckUIStatus();
			_emailScreen.SetMainPage(this);
			_redirectScreen = new EscalationRedirect();
			_redirectScreen.SetMainPage(this);

			TypeCombo.AddItem(General.Resources.EscalateType_Email, "email");
			TypeCombo.AddItem(General.Resources.EscalateType_Redirect, "redirect");
			TypeCombo.AddItem(General.Resources.EscalateType_Expire, "expire");
			// Selects the first type as a default; PopulateExistingData then replaces it with the
			// escalation's own type.
			TypeCombo.SelectFirst();

			MainHeading.Text = General.Resources.Escalations_DetailsHeading;
			NameHeading.Text = General.Resources.Escalations_DetailsName;
			InstructionHeading.Text = General.Resources.Escalations_DetailsDescription;
			TypeHeading.Text = General.Resources.Escalations_DetailsType;
			SettingsHeading.Text = General.Resources.Escalations_DetailsSettingsHeading;
			EscalateAfterRadio.Content = General.Resources.Escalations_DetailsEscalateAfterText;
			EscalateAfterRepeat.Content = General.Resources.Escalations_DetailsEscalateAfterToBeRepeated;
			EscalateOnRadio.Content = General.Resources.Escalations_DetailsEscalateOnText;
			EscalateOnRepeatAfter.Content = General.Resources.Escalations_DetailsEscalateOnRepeatAfter;
			EscalateOnRepeat.Content = General.Resources.Escalations_DetailsEscalateOnToBeRepeated;
			EscalateAfterRepeatTimesText.Text = General.Resources.Escalations_DetailsRepeatTimes;
			EscalateOnRepeatTimesText.Text = General.Resources.Escalations_DetailsRepeatTimes;

			EscalateAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Seconds, "seconds");
			EscalateAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Minutes, "minutes");
			EscalateAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Hours, "hours");
			EscalateAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Days, "days");

			EscalateRepeatAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Seconds, "seconds");
			EscalateRepeatAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Minutes, "minutes");
			EscalateRepeatAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Hours, "hours");
			EscalateRepeatAfterTimeUnit.AddItem(General.Resources.Escalation_TimeUnit_Days, "days");

			EscalateAfterTime.EnableSimpleExpressions(false);
			EscalateOnRepeatAfterTime.EnableSimpleExpressions(false);

			// Starts in "escalate after" mode with the "escalate on" controls off;
			// PopulateExistingData then switches the radios to the stored mode.
			ChangeEnabledStateEscalateAfter(true);
			ChangeEnabledStateEscalateOn(false);
			PopulateExistingData();

            // fix textbox readonly issue sof safari
            if ((HtmlPage.BrowserInformation).ProductName == "Safari")
            {
                // Registered with handledEventsToo set to true, so Backspace_KeyUp still runs when
                // the text box has already handled the key.
                NameText.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true);
                DescriptionText.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true);
                EscalateAfterRepeatCount.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true);
                EscalateOnRepeatCount.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true);
            }        
		}

		/// <summary>
		/// Changes the enabled state of the Escalate acfter parts
		/// </summary>
		/// <param name="isEnabled">Indicating wether the controls should be enabled</param>
		private void ChangeEnabledStateEscalateAfter(bool isEnabled)
		{
			// Sets the radio as well as the enabled flags, so calling this with false also
			// unchecks "escalate after".
			EscalateAfterRadio.IsChecked = isEnabled;

			// The repeat count is usable only when the mode is on and its repeat box is checked.
			EscalateAfterRepeatCount.IsEnabled =
				EscalateAfterRepeat.IsChecked.Value && isEnabled;
			EscalateAfterTime.IsEnabled = isEnabled;
			// Expire escalations never repeat, so the repeat checkbox stays disabled for the
			// "expire" type even in an active mode.
			EscalateAfterRepeat.IsEnabled = isEnabled && (string)TypeCombo.SelectedItemData != "expire";
			EscalateAfterTimeUnit.IsEnabled = isEnabled;
		}

		/// <summary>
		/// Changes the enabled state of the Escalate on parts
		/// </summary>
		/// <param name="isEnabled">Indicating wether the controls should be enabled</param>
		private void ChangeEnabledStateEscalateOn(bool isEnabled)
		{
			// Mirrors ChangeEnabledStateEscalateAfter, but the "on" mode has two repeat levels: a
			// repeat-after interval and a repeat count that depends on it.
			EscalateOnRadio.IsChecked = isEnabled;

			EscalateOnDate.IsEnabled = isEnabled;
			EscalateOnRepeatAfter.IsEnabled = isEnabled && (string)TypeCombo.SelectedItemData != "expire";

			// The count needs all three conditions, for example mode on, repeat-after checked and
			// repeat checked; unchecking either box disables the count.
			EscalateOnRepeatCount.IsEnabled =
				EscalateOnRepeatAfter.IsChecked.Value && isEnabled &&
				EscalateOnRepeat.IsChecked.Value;

			// The interval, its unit and the repeat box open only when repeat-after is checked,
			// the mode is on and the type is not "expire"; in every other case all three are
			// disabled.
			if (EscalateOnRepeatAfter.IsChecked.Value && isEnabled && (string)TypeCombo.SelectedItemData != "expire")
			{
				EscalateRepeatAfterTimeUnit.IsEnabled = isEnabled;
				EscalateOnRepeat.IsEnabled = isEnabled;
				EscalateOnRepeatAfterTime.IsEnabled = isEnabled;
			}
			else
			{
				EscalateRepeatAfterTimeUnit.IsEnabled = false;
				EscalateOnRepeat.IsEnabled = false;
				EscalateOnRepeatAfterTime.IsEnabled = false;
			}
		}

		/// <summary>
		/// Copies the stored escalation into the controls, choosing the "after" or "on" branch from
		/// EscalateOn.
		/// </summary>
		private void PopulateExistingData()
		{
			NameText.Text = _escalation.EscalationName;
			DescriptionText.Text = _escalation.EscalationDescription;
			TypeCombo.SelectedItemData = _escalation.EscalationType;
			TypeCombo.Select();

			if (!_escalation.EscalateOn)
			{
				EscalateAfterRadio.IsChecked = true;
				EscalateOnRadio.IsChecked = false;

				// A stored value is tried first as XML for the expression field; if parsing
				// throws, the raw string is shown as plain text.
				if (!string.IsNullOrEmpty(_escalation.EscalateAfterValue))
				{
					try
					{
						EscalateAfterTime.SetValue(XDocument.Parse(_escalation.EscalateAfterValue).Root);
					}
					catch
					{
						EscalateAfterTime.SetValue(_escalation.EscalateAfterValue);
					}
				}

				EscalateAfterTimeUnit.SelectedItemData = _escalation.EscalateAfterValueUnit;
				EscalateAfterTimeUnit.Select();

				// A repeat count of zero or less means no repetition, so the box stays unchecked
				// and the count text is left as it is.
				if (_escalation.EscalateRepeat > 0)
				{
					EscalateAfterRepeat.IsChecked = true;
					EscalateAfterRepeatCount.Text = _escalation.EscalateRepeat.ToString();
				}
				else
				{
					EscalateAfterRepeat.IsChecked = false;
				}
			}
			else
			{
				EscalateAfterRadio.IsChecked = false;
				EscalateOnRadio.IsChecked = true;

				if(!string.IsNullOrEmpty(_escalation.EscalateDate))
				{
					try
					{
						// The date is loaded as XML first; if its text then parses as a date, such
						// as "2/3/2024 10:00", it is set again as plain text.
						EscalateOnDate.SetValue(XDocument.Parse(_escalation.EscalateDate).Root);
						DateTime result = DateTime.MinValue;

						if (DateTime.TryParse(EscalateOnDate.GetText(true), out result))
						{
							EscalateOnDate.SetValue(EscalateOnDate.GetText(true));
						}
					}
					catch
					{
						EscalateOnDate.SetValue(_escalation.EscalateDate);
					}
					// Runs only when a date was stored, so a new escalation still gets the
					// control's default date.
					EscalateOnDate.DontSetDefaultOnLoad();
				}

				if (_escalation.EscalateOnDateAfter)
				{
					EscalateOnRepeatAfter.IsChecked = true;
					if (!string.IsNullOrEmpty(_escalation.EscalateTimeValue))
					{
						try
						{
							EscalateOnRepeatAfterTime.SetValue(XDocument.Parse(_escalation.EscalateTimeValue).Root);
						}
						catch
						{
							EscalateOnRepeatAfterTime.SetValue(_escalation.EscalateTimeValue);
						}
					}
					EscalateRepeatAfterTimeUnit.SelectedItemData = _escalation.EscalateTimeValueUnit;
					EscalateRepeatAfterTimeUnit.Select();

					// In "on" mode the repeat count is restored only under repeat-after, which
					// matches GetResultEscalation, where the count is saved only when both boxes
					// are checked.
					if (_escalation.EscalateRepeat > 0)
					{
						EscalateOnRepeat.IsChecked = true;
						EscalateOnRepeatCount.Text = _escalation.EscalateRepeat.ToString();
					}
					else
					{
						EscalateOnRepeat.IsChecked = false;
					}
				}
				else
				{
					EscalateOnRepeatAfter.IsChecked = false;
					EscalateOnRepeat.IsChecked = false;
				}
			}

			// Only the sub-page for the stored type gets data; the other keeps its empty state.
			if (_escalation.EscalationType == "email")
			{
				_emailScreen.Initialize(string.Empty, _escalation.EscalationMail);
			}
			else if (_escalation.EscalationType == "redirect")
			{
				foreach (SourceCode.WebDesigner.Designer.ObjectModel.Destination destination in _escalation.RedirectDestinations)
				{
					// Each destination is copied into a template with -1 as its first argument,
					// and plugin data is wrapped only when it is not empty.
					_redirectScreen.AddDestination(new DestinationTemplate(-1, destination.Name, destination.DisplayName, destination.Type, destination.DisplayType, destination.DestinationType, 
						destination.Email, destination.Label, destination.Resolver, destination.Data, 
						!string.IsNullOrEmpty(destination.PluginData) ? new ContextTemplatePlugin(destination.PluginData) : null, destination.ImageName), false, false);
				}
			}
		}
		#endregion

		#region IWizardControl Members
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {}

		/// <summary>
		/// The checks run in order and stop at the first failure, so at most one message is shown
		/// per call. With showMessages false the same result comes back without a message.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			//Validate name
			if (string.IsNullOrEmpty(NameText.Text.Trim()))
			{
				if (showMessages)
				{
					Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationName, false);
				}

				return false;
			}

			//Validate Escalation After
			if (EscalateAfterRadio.IsChecked.Value)
			{
				if (string.IsNullOrEmpty(EscalateAfterTime.GetText(true)))
				{
					if (showMessages)
					{
						Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationTime, false);
					}

					return false;
				}
				else if (string.IsNullOrEmpty((string)EscalateAfterTimeUnit.SelectedItemData))
				{
					if (showMessages)
					{
						Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationTimeUnit, false);
					}

					return false;
				}
				else if (EscalateAfterRepeat.IsChecked.Value)
				{
					int val = 0;

					// The repeat count must be a whole number above zero: "0", "-2" and "abc" all
					// fail.
					if (!int.TryParse(EscalateAfterRepeatCount.Text, out val) || val <= 0)
					{
						if (showMessages)
						{
							Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationRepeatCount, false);
						}

						return false;
					}
				}
			}

			//Validate escalation On
			if (EscalateOnRadio.IsChecked.Value)
			{
				// An expression date with no expression fields must still be parsed as a literal
				// date; one with fields is accepted as entered.
				if (EscalateOnDate.IsExpressionVisibile) //If the date is a custom expression
				{
					if (showMessages && string.IsNullOrEmpty(EscalateOnDate.GetText(true)))
					{
						Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationDate, false);
						return false;
					}
					else if (showMessages && XElement.Parse(EscalateOnDate.GetXml()).Elements("ExpressionField").Count() == 0) //It contains no Expression Fields
					{
						DateTime result = DateTime.MinValue;

						if (!DateTime.TryParse(EscalateOnDate.GetText(true), out result)) //If the date can't be parsed
						{
							Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationDate, false);
							return false;
						}
					}
				}
				else if (!EscalateOnDate.IsExpressionVisibile) //If the date is a static date
				{
					if (showMessages)
					{
						if (EscalateOnDate.DatePicker == null || string.IsNullOrEmpty(EscalateOnDate.DatePicker.SelectedDate.ToString()))
						{
							Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationDate, false);
							return false;
						}
					}
				}

				//Validate other details of Escalate On
				if (EscalateOnRepeatAfter.IsChecked.Value)
				{
					if (string.IsNullOrEmpty(EscalateOnRepeatAfterTime.GetText(true)))
					{
						if (showMessages)
						{
							Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationRepeatAfterTime, false);
						}

						return false;
					}
					else if (string.IsNullOrEmpty((string)EscalateRepeatAfterTimeUnit.SelectedItemData))
					{
						if (showMessages)
						{
							Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationRepeatTimeUnit, false);
						}

						return false;
					}
					else if (EscalateOnRepeat.IsChecked.Value)
					{
						int val = 0;

						if (!int.TryParse(EscalateOnRepeatCount.Text, out val) || val <= 0)
						{
							if (showMessages)
							{
								Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.EscalateMessage_InvalidEscalationRepeatCount, false);
							}

							return false;
						}
					}
				}
			}

			return true;
		}

		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity) { }

		/// <summary>
		/// Both sub-pages are added and handed the container, and then the ones that do not match
		/// the stored type are removed. TypeCombo_Selected cannot do this during construction
		/// because the container is still null then.
		/// </summary>
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
			_wizardContainer.AddPage(_emailScreen);
			_emailScreen.SetWizardContainer(_wizardContainer);
			_wizardContainer.AddPage(_redirectScreen);
			_redirectScreen.SetWizardContainer(_wizardContainer);

			switch (_escalation.EscalationType)
			{
				// Email and redirect keep a sub-page, so they share one button state; any other
				// type, such as "expire", has no sub-page and gets the other state.
				case "email":
					_wizardContainer.RemovePage(_redirectScreen);
					_wizardContainer.OverrideButtonStates(false, true, false, true);
					break;
				case "redirect":
					_wizardContainer.RemovePage(_emailScreen);
					_wizardContainer.OverrideButtonStates(false, true, false, true);
					break;
				default:
					_wizardContainer.RemovePage(_redirectScreen);
					_wizardContainer.RemovePage(_emailScreen);
					_wizardContainer.OverrideButtonStates(false, false, true, true);
					break;
			}
		}

		public void OnActivated()
		{
			_wizardContainer.SetIcon(new AddEscalationIcon());
		}

		public void OnDeactivated()
		{
		}

		public string PageTitle
		{
			get { return NameText.Text; }
		}

		public string PageHeading
		{
			get 
			{
				if (!_isNew)
				{
					return General.Resources.Escalations_PageHeadingEdit;
				}
				else
				{
					return General.Resources.Escalations_PageHeadingAdd; 
				}
			}
		}

		public double RequiredHeight
		{
			get { return Height - 5; }
		}

		public double RequiredWidth
		{
			get { return Width + 12; }
		}

		public bool RequiresContextBrowser
		{
			get { return true; }
		}

		public bool RequiresIcon
		{
			get { return true; }
		}

		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		public bool BeforeNext()
		{
			return true;
		}

		public bool BeforeBack()
		{
			return true;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool TryFinish()
		{
			return true;
		}

		public System.Windows.Point Location
		{
			get { return new System.Windows.Point(0, 0); }
			set {  }
		}

		public void OnClose() {}
		#endregion

		#region IContextBrowser Members
		public bool ContextBrowserUsesSilverlightDragDrop { get { return true; } }
		public string ContextBrowserType { get { return "Escalation"; } }
		public string ContextBrowserHeading { get { return General.Resources.Escalations_ContextBrowserHeading; } }
		public bool ShowDataFieldsInContextBrowser { get { return true; } }
		public bool ShowReferenceFieldsInContextBrowser { get { return true; } }

		/// <summary>
		/// The same drag panel is passed to both sub-pages so drags from the context browser work
		/// on whichever page is shown.
		/// </summary>
		public void SetDragPanel(System.Windows.Controls.Panel panel)
		{
			_dragDropPanel = panel;
			_emailScreen.SetDragPanel(panel);
			_redirectScreen.SetDragPanel(panel);
		}
		#endregion

		#region IMinMaxControl Members
		public bool IsMinMaxButtonEnabled { get { return false; } set { } }
		public void OnPageSizeMaximized(System.Windows.Size newSize) { }
		public void OnPageSizeRestored() { }
		#endregion

		#region IWizardControl Members
		public int HelpId { get { return -1; } }
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) { }
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Clears the container and panel references and sets the flag that IsDisposed reports.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;
			_dragDropPanel = null;
			_wizardContainer = null;
		}
		#endregion

		#region Event Handlers
		private void NameText_TextChanged(object sender, TextChangedEventArgs e)
		{
			// The wizard heading shows PageTitle, which is the name text, so each edit refreshes
			// it.
			if (_wizardContainer != null)
			{
				_wizardContainer.UpdateHeading();
			}
		}

		/// <summary>
		/// handler method for redirect option selected
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event arguments</param>
		private void TypeCombo_Selected(object sender, EventArgs e)
		{
			// Both sub-pages are removed first so that only the one for the new type is added and
			// none appears twice.
			if (_wizardContainer != null)
			{
				_wizardContainer.RemovePage(_emailScreen);
				_wizardContainer.RemovePage(_redirectScreen);

				if ((string)TypeCombo.SelectedItemData == "email")
				{
					this.EnableRepeat();
					_wizardContainer.AddPage(_emailScreen);
					_wizardContainer.OverrideButtonStates(false, true, false, true);
				}
				else if ((string)TypeCombo.SelectedItemData == "redirect")
				{
					this.EnableRepeat();
					_wizardContainer.AddPage(_redirectScreen);
					_wizardContainer.OverrideButtonStates(false, true, false, true);
				}
				else
				{
					this.DisableRepeat();
					_wizardContainer.OverrideButtonStates(false, false, true, true);
				}
			}
		}

		/// <summary>
		/// method to enable repeat checkboxes
		/// </summary>
		private void EnableRepeat()
		{
			// The mode flags come from the "after" radio, so exactly one mode stays active and the
			// repeat controls are recomputed for non-expire types.
			this.ChangeEnabledStateEscalateAfter(EscalateAfterRadio.IsChecked.Value);
			this.ChangeEnabledStateEscalateOn(!EscalateAfterRadio.IsChecked.Value);
		}

		/// <summary>
		/// method to disable repeat checkboxes
		/// </summary>
		private void DisableRepeat()
		{
			// Turns off every repeat control in both modes, whichever radio is checked; the time
			// and date fields stay as they were.
			EscalateAfterRepeat.IsEnabled = false;
			EscalateOnRepeatAfter.IsEnabled = false;
			EscalateRepeatAfterTimeUnit.IsEnabled = false;
			EscalateOnRepeat.IsEnabled = false;
			EscalateOnRepeatAfterTime.IsEnabled = false;
			EscalateAfterRepeatCount.IsEnabled = false;
			EscalateOnRepeatCount.IsEnabled = false;
		}

		private void EscalateAfterRadio_Checked(object sender, RoutedEventArgs e)
		{
			// Turning "on" off first and "after" on second leaves the "after" radio checked,
			// because each call sets its own radio.
			ChangeEnabledStateEscalateOn(false);
			ChangeEnabledStateEscalateAfter(true);
		}

		private void EscalateOnRadio_Checked(object sender, RoutedEventArgs e)
		{
			ChangeEnabledStateEscalateAfter(false);
			ChangeEnabledStateEscalateOn(true);
		}

		/// <summary>
		/// Offers the drag to the enabled expression fields in a fixed order: after-time, then
		/// date, then repeat-after time. The first field that returns a target wins, and null means
		/// no field accepts it.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			IDragDrop dragition = null;

			if (EscalateAfterTime.IsEnabled)
			{
				dragition = EscalateAfterTime.OnDragOver(dragData, e);
			}

			if (dragition != null)
			{
				return dragition;
			}

			if (EscalateOnDate.IsEnabled)
			{
				dragition = EscalateOnDate.OnDragOver(dragData, e);
			}

			if (dragition != null)
			{
				return dragition;
			}

			if (EscalateOnRepeatAfterTime.IsEnabled)
			{
				dragition = EscalateOnRepeatAfterTime.OnDragOver(dragData, e);
			}

			if (dragition != null)
			{
				return dragition;
			}

			return null;
		}

		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e) { }

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) { }

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		private void EscalateAfterRepeat_Checked(object sender, RoutedEventArgs e)
		{
			// Both the checked and unchecked events recompute the "after" controls, so the repeat
			// count follows the checkbox.
			ChangeEnabledStateEscalateAfter(true);
		}

		private void EscalateAfterRepeat_Unchecked(object sender, RoutedEventArgs e)
		{
			ChangeEnabledStateEscalateAfter(true);
		}

		private void EscalateOnRepeatAfter_Checked(object sender, RoutedEventArgs e)
		{
			// The "on" repeat handlers all pass true because these boxes can change only while
			// "escalate on" is the active mode.
			ChangeEnabledStateEscalateOn(true);
		}

		private void EscalateOnRepeatAfter_Unchecked(object sender, RoutedEventArgs e)
		{
			ChangeEnabledStateEscalateOn(true);
		}

		private void EscalateOnRepeat_Checked(object sender, RoutedEventArgs e)
		{
			ChangeEnabledStateEscalateOn(true);
		}

		private void EscalateOnRepeat_Unchecked(object sender, RoutedEventArgs e)
		{
			ChangeEnabledStateEscalateOn(true);
		}
		#endregion

		/// <summary>
		/// Builds a new escalation from the controls. int.Parse expects the repeat count to have
		/// passed IsComplete's positive-number check, and throws on text such as "abc".
		/// </summary>
		internal SourceCode.WebDesigner.Designer.ObjectModel.Escalation GetResultEscalation()
		{
			SourceCode.WebDesigner.Designer.ObjectModel.Escalation result =
				new SourceCode.WebDesigner.Designer.ObjectModel.Escalation();

			result.EscalationName = NameText.Text;
			result.EscalationDescription = DescriptionText.Text;
			result.EscalationType = (string)TypeCombo.SelectedItemData;

			if (EscalateAfterRadio.IsChecked.Value)
			{
				// EscalateOnDateAfter is cleared so a result in "after" mode carries no
				// repeat-after flag.
				result.EscalateOnDateAfter = false;
				result.EscalateAfter = true;
				result.EscalateAfterValue = EscalateAfterTime.GetXml();
				result.EscalateAfterValueUnit = (string)EscalateAfterTimeUnit.SelectedItemData;

				if (EscalateAfterRepeat.IsChecked.Value)
				{
					result.EscalateRepeat = int.Parse(EscalateAfterRepeatCount.Text);
				}
				else
				{
					result.EscalateRepeat = 0;
				}
			}
			else
			{
				result.EscalateAfter = false;
				result.EscalateOn = true;
				// The date is always saved as XML, even when it was loaded as plain text.
				result.EscalateDate = EscalateOnDate.GetXml();
				if (EscalateOnRepeatAfter.IsChecked.Value)
				{
					result.EscalateOnDateAfter = true;
					result.EscalateTimeValue = EscalateOnRepeatAfterTime.GetXml();
					result.EscalateTimeValueUnit = (string) EscalateRepeatAfterTimeUnit.SelectedItemData;
				}
				else
				{
					result.EscalateOnDateAfter = false;
				}

				// Here the repeat count is read only when both repeat-after and repeat are checked.
				if (EscalateOnRepeatAfter.IsChecked.Value && EscalateOnRepeat.IsChecked.Value)
				{
					result.EscalateRepeat = int.Parse(EscalateOnRepeatCount.Text);
				}
				else
				{
					result.EscalateRepeat = 0;
				}
			}

			// Mail starts empty and is filled only for the email type; for redirect only the
			// destinations are copied.
			result.EscalationMail = string.Empty;
			if ((string)TypeCombo.SelectedItemData == "email")
			{
				result.EscalationMail = _emailScreen.GetResultXml();
			}
			else if ((string)TypeCombo.SelectedItemData == "redirect")
			{
				// Destinations are added to the result's own list, not to the source escalation's
				// list.
				foreach (SourceCode.WebDesigner.Designer.ObjectModel.Destination destination in _redirectScreen.GetDestinations())
				{
					result.RedirectDestinations.Add(destination);
				}
			}

			return result;
		}

		private void DescriptionText_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void EscalateAfterTimeUnit_Selected(object sender, EventArgs e)
		{

		}

		private void EscalateRepeatAfterTimeUnit_Selected(object sender, EventArgs e)
		{

		}

		private void EscalateAfterRepeatCount_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void EscalateOnRepeatCount_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void EscalateAfterTime_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
		{

		}

		private void EscalateOnRepeatAfterTime_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
		{

		}

		private void EscalateOnDate_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// Silverlight Enable Backspace Foe Safari
		/// </summary>
		private void Backspace_KeyUp(object sender, KeyEventArgs e)
		{
			// The text box is rebuilt by hand on backspace, starting from the caret and the
			// selection.
			TextBox currentTextBox = (TextBox)sender;
			if (e.Key == Key.Back)
			{
				if (currentTextBox.Text.Length > 0)
				{
					int i = currentTextBox.SelectionStart;

					// With no selection the character before the caret is removed: for "abc" with
					// the caret at 2 the text becomes "ac" and the caret moves to 1. A caret at 0
					// with no selection falls to the else branch and removes nothing.
					if (currentTextBox.SelectionLength == 0 && currentTextBox.SelectionStart != 0)
					{
						currentTextBox.Text = currentTextBox.Text.Remove(i - 1, 1);
						currentTextBox.SelectionStart = i - 1;
					}
					else
					{
						// With a selection, for example start 1 and length 2 in "abcd", the
						// selected text is removed to leave "ad", and the caret stays at 1.
						currentTextBox.Text = currentTextBox.Text.Remove(i, currentTextBox.SelectionLength);
						currentTextBox.SelectionStart = i;
					}
				}
			}
		}
	}
}
