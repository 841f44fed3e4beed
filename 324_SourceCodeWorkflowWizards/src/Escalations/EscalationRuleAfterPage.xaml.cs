/*
 * Edits an EscalateAfterRule: its delay split into days, hours, minutes and seconds, plus a repeat
 * flag and a repeat count. The constructor fills each combo box with fixed numeric choices and a
 * zero default. OnActivate copies the rule's stored fields into the boxes, and OnDeactivate writes
 * every box back. OnValidate requires each delay box to hold a number-typed field and rejects a
 * delay made only of literal zeros. Loading and saving do nothing unless the escalation's Rule is
 * an EscalateAfterRule.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Rule;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;

using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using K2ComboBox = SourceCode.Workflow.WizardFramework.Controls.K2ComboBox;
using WizardResources = SourceCode.Workflow.Wizards.Resources;
using EscalationResources = SourceCode.Workflow.Wizards.Escalations.Resources.Resource;

namespace SourceCode.Workflow.Wizards.Escalations
{
	/// <summary>
	/// Interaction logic for EscalationRuleAfterPage.xaml
	/// </summary>
	public partial class EscalationRuleAfterPage : WizardPage
	{
		/// <summary>
		/// Order matters: the controls are built and given zero defaults here, before any
		/// activation, so LoadData later only has to overwrite the boxes whose stored field is
		/// non-empty.
		/// </summary>
		public EscalationRuleAfterPage(Escalation escalation)
			: base(escalation)
		{
			// Required to initialize variables
			InitializeComponent();

			// Initialize resources (All text for this page)
			InitializeResources();

			// Initialize the CALRELIO controls
			InitializeK2Controls();

			PageHelpIndex = "38011";
		}

		/// <summary>
		/// Called when this page becomes the current page
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnActivate()
		{
			// Reloading on every activation shows the rule's current values, including changes
			// made through other pages.
			LoadData();
			return true;
		}

		/// <summary>
		/// Called when another page requests to become the current page
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnDeactivate()
		{
			// Leaving the page always commits the boxes to the rule, whether or not the values
			// passed validation.
			SaveData();
			return true;
		}

		/// <summary>
		/// Called when validate is requested
		/// </summary>
		/// <returns>
		/// 	<value>True</value> if successful, otherwise <value>False</value>
		/// </returns>
		protected override bool OnValidate()
		{
			// ValidateData also shows or hides the error marker on each box, so calling it changes
			// the page as well as returning the result.
			if(ValidateData())
				return true;

			return false;
		}

		/// <summary>
		/// Initializes the resources (All text for this page).
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				// Any failure while loading the page text is reported in a modal message box
				// rather than thrown out of the constructor.
				using(ResManager resource = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
				{
					resource.InitializeResources(this);
				}
			}
			catch(Exception ex)
			{
				WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, WizardResources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
		}

		private void chkEscalationRuleAfterPage_ToBeRepeated_Checked(object sender, RoutedEventArgs e)
		{
			// Ticking the box enables the repeat count and its context button. Otherwise both are
			// disabled and the count returns to the first item, which InitializeK2Controls adds as
			// "0".
			if((bool) chkEscalationRuleAfterPage_ToBeRepeated.IsChecked)
			{
				cbTimesToRepeat.IsEnabled = true;
				btnContext_cbTimesToRepeat.IsEnabled = true;
			}
			else
			{
				cbTimesToRepeat.IsEnabled = false;
				cbTimesToRepeat.SelectedIndex = 0;
				btnContext_cbTimesToRepeat.IsEnabled = false;
			}
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
			// A missing rule, or a rule of another type, leaves the boxes at whatever they already
			// show.
			if(EscItem.Rule == null) return;
			if(!(EscItem.Rule is EscalateAfterRule)) return;

			EscalateAfterRule rule = (EscalateAfterRule)EscItem.Rule;

			// An empty stored field is skipped, so the box keeps its current value (the zero
			// default on first load) instead of being blanked.
			if(!K2Field.IsNullOrEmpty(rule.EscalateDays))
				cbDays.K2Field = rule.EscalateDays;

			if(!K2Field.IsNullOrEmpty(rule.EscalateHours))
				cbHours.K2Field = rule.EscalateHours;

			if(!K2Field.IsNullOrEmpty(rule.EscalateMinutes))
				cbMinutes.K2Field = rule.EscalateMinutes;

			if(!K2Field.IsNullOrEmpty(rule.EscalateSeconds))
				cbSeconds.K2Field = rule.EscalateSeconds;

			// The repeat flag is copied without a check, unlike the field values.
			chkEscalationRuleAfterPage_ToBeRepeated.IsChecked = rule.EscalateRepeated;

			if(!K2Field.IsNullOrEmpty(rule.EscalateRepeatedTimes))
				cbTimesToRepeat.K2Field = rule.EscalateRepeatedTimes;
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		private void SaveData()
		{
			if(EscItem.Rule == null) return;
			if(!(EscItem.Rule is EscalateAfterRule)) return;

			EscalateAfterRule rule = (EscalateAfterRule)EscItem.Rule;

			// Unlike LoadData, every field is written unconditionally, so a box still at its
			// default stores a literal 0 in the rule.
			rule.EscalateDays = cbDays.K2Field;
			rule.EscalateHours = cbHours.K2Field;
			rule.EscalateMinutes = cbMinutes.K2Field;
			rule.EscalateSeconds = cbSeconds.K2Field;
			rule.EscalateRepeated = (bool)chkEscalationRuleAfterPage_ToBeRepeated.IsChecked;
			rule.EscalateRepeatedTimes = cbTimesToRepeat.K2Field;
		}

		/// <summary>
		/// Determines whether <paramref name="k2field"/> contains only <see cref="ValueTypePart"/>.
		/// <para>
		/// Note: It is <see langword="false"/> if <paramref name="k2field"/> has no parts.
		/// </para>
		/// </summary>
		/// <param name="k2field">The CALRELIO field to check.</param>
		/// <returns>
		/// 	<see langword="true"/> if <paramref name="k2field"/> contains only <see cref="ValueTypePart"/>; otherwise, <see langword="false"/>.
		/// </returns>
		private bool IsOnlyValueTypeParts(K2Field k2field)
		{
			// An empty field counts as false, so a blank box never reaches the all-zero check.
			if(k2field.Parts.Count == 0)
				return false;

			foreach(var part in k2field.Parts)
			{
				// Any part that is not a literal value (for example one resolved at run time)
				// makes the field's value unknown at design time.
				if(!(part is ValueTypePart))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Validates the data.
		/// </summary>
		/// <returns><value>True</value> if valid, <value>False</value> if not valid</returns>
		private bool ValidateData()
		{
			// Every box is checked even after one fails, so all the error markers are refreshed in
			// a single pass.
			bool retVal = true;

			if(StandardValidation.IsNumberTypeField(cbDays.K2Field))
				HideK2Error(cbDays);
			else
			{
				ShowK2Error(cbDays, EscalationResources.errEscalationRule_DaysEscalateAfter);
				retVal = false;
			}

			if(StandardValidation.IsNumberTypeField(cbHours.K2Field))
				HideK2Error(cbHours);
			else
			{
				ShowK2Error(cbHours, EscalationResources.errEscalationRule_HoursEscalateAfter);
				retVal = false;
			}

			if(StandardValidation.IsNumberTypeField(cbMinutes.K2Field))
				HideK2Error(cbMinutes);
			else
			{
				ShowK2Error(cbMinutes, EscalationResources.errEscalationRule_MinutesEscalateAfter);
				retVal = false;
			}

			if(StandardValidation.IsNumberTypeField(cbSeconds.K2Field))
				HideK2Error(cbSeconds);
			else
			{
				ShowK2Error(cbSeconds, EscalationResources.errEscalationRule_SecondsEscalateAfter);
				retVal = false;
			}

			// Perform this check only if all of the fields validate.
			if(retVal)
			{
				// The zero-delay test applies only when all four boxes hold literal values. If any
				// box contains another kind of part, its value cannot be known here and the test
				// is skipped.
				if(IsOnlyValueTypeParts(cbDays.K2Field) && IsOnlyValueTypeParts(cbHours.K2Field) && IsOnlyValueTypeParts(cbMinutes.K2Field)
					&& IsOnlyValueTypeParts(cbSeconds.K2Field))
				{
					// Example: days 0, hours 0, minutes 0, seconds 0 marks all four boxes and
					// fails. If hours is 2, the test passes.
					if(Convert.ToInt64(cbDays.DesignTimeValue) == 0 && Convert.ToInt64(cbHours.DesignTimeValue) == 0 && Convert.ToInt64(cbMinutes.DesignTimeValue) == 0
						&& Convert.ToInt64(cbSeconds.DesignTimeValue) == 0)
					{
						ShowK2Error(cbDays, EscalationResources.errEscalationRule_DaysEscalateAfter);
						ShowK2Error(cbHours, EscalationResources.errEscalationRule_HoursEscalateAfter);
						ShowK2Error(cbMinutes, EscalationResources.errEscalationRule_MinutesEscalateAfter);
						ShowK2Error(cbSeconds, EscalationResources.errEscalationRule_SecondsEscalateAfter);
						retVal = false;
					}
				}
			}

			// The repeat count is validated only when repeating is ticked. Otherwise any earlier
			// error on it is cleared.
			if((bool)chkEscalationRuleAfterPage_ToBeRepeated.IsChecked)
			{
				if(StandardValidation.IsNumberTypeField(cbTimesToRepeat.K2Field))
					HideK2Error(cbTimesToRepeat);
				else
				{
					ShowK2Error(cbTimesToRepeat, EscalationResources.errEscalationRule_TimesToRepeat);
					retVal = false;
				}
			}
			else
				HideK2Error(cbTimesToRepeat);

			return retVal;
		}

		/// <summary>
		/// Initializes the CALRELIO controls.
		/// </summary>
		private void InitializeK2Controls()
		{
			// Links each box to its own context browser button.
			cbDays.ContextBrowserButton = btnContext_cbDays;
			cbHours.ContextBrowserButton = btnContext_cbHours;
			cbMinutes.ContextBrowserButton = btnContext_cbMinutes;
			cbSeconds.ContextBrowserButton = btnContext_cbSeconds;
			cbTimesToRepeat.ContextBrowserButton = btnContext_cbTimesToRepeat;

			// When the escalation belongs to an event, the boxes browse in the context of that
			// event's activity. Otherwise they use the escalation's parent directly.
			if(EscItem.Parent is Authoring.Event)
			{
				cbDays.PluginContext = (EscItem.Parent as Authoring.Event).Activity;
				cbHours.PluginContext = (EscItem.Parent as Authoring.Event).Activity;
				cbMinutes.PluginContext = (EscItem.Parent as Authoring.Event).Activity;
				cbSeconds.PluginContext = (EscItem.Parent as Authoring.Event).Activity;
				cbTimesToRepeat.PluginContext = (EscItem.Parent as Authoring.Event).Activity;
			}
			else
			{
				cbDays.PluginContext = EscItem.Parent;
				cbHours.PluginContext = EscItem.Parent;
				cbMinutes.PluginContext = EscItem.Parent;
				cbSeconds.PluginContext = EscItem.Parent;
				cbTimesToRepeat.PluginContext = EscItem.Parent;
			}

			cbDays.Items.Clear();
			// Days offers 0 through 99. Hours (0–23), minutes and seconds (0–59) and the repeat
			// count (0–99) follow the same pattern below.
			for(int i = 0; i < 100; ++i)
			{
				cbDays.AddField(new K2Field(new ValueTypePart(i.ToString())));
			}
			// Each box is reset to a literal zero after being filled, so a new rule starts at 0.
			cbDays.K2Field = new K2Field(new ValueTypePart(0));


			cbHours.Items.Clear();
			for(int i = 0; i < 24; ++i)
			{
				cbHours.AddField(new K2Field(new ValueTypePart(i.ToString())));
			}
			cbHours.K2Field = new K2Field(new ValueTypePart(0));


			cbMinutes.Items.Clear();
			for(int i = 0; i < 60; ++i)
			{
				cbMinutes.AddField(new K2Field(new ValueTypePart(i.ToString())));
			}
			cbMinutes.K2Field = new K2Field(new ValueTypePart(0));

			
			cbSeconds.Items.Clear();
			for(int i = 0; i < 60; ++i)
			{
				cbSeconds.AddField(new K2Field(new ValueTypePart(i.ToString())));
			}
			cbSeconds.K2Field = new K2Field(new ValueTypePart(0));


			cbTimesToRepeat.Items.Clear();
			for(int i = 0; i < 100; ++i)
			{
				cbTimesToRepeat.AddField(new K2Field(new ValueTypePart(i.ToString())));
			}
			cbTimesToRepeat.K2Field = new K2Field(new ValueTypePart(0));
		}

		/// <summary>
		/// Write-only hook through which the host supplies the wizard. The error message in
		/// InitializeResources uses that wizard's host window.
		/// </summary>
		public PropertyWizard baseWizard
		{
			set { Wizard = value; }
		}

		#region Private properties

		/// <summary>
		/// Returns null when the page's data object is not an Escalation.
		/// </summary>
		private Escalation EscItem
		{
			get { return DataObject as Escalation; }
		}
		#endregion
	}
}
