/*
 * A wizard page where the user picks when a publishing page starts (immediately or from a date)
 * and when it ends (never, after an interval, or at a date), stored in the publishing schedule of
 * the data object's event item. LoadData fills the controls from that schedule and checks the
 * radio buttons to match, defaulting to Immediately and Never. The radio handlers enable or
 * disable the matching inputs. OnValidate checks only the inputs of the checked options and then
 * calls Save. OnDeactivate also calls Save, so the schedule is written back whenever the page
 * validates or is left.
 */
using System;
using System.Text;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Design;
using System.Globalization;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
	/// <summary>
	/// Interaction logic for CMSScheduleTime.xaml
	/// </summary>
	public partial class CMSScheduleTime : WizardPage
	{
		#region Variables

		/// <summary>
		/// Created on first read of ResourceManager and reused until Dispose releases and clears
		/// it.
		/// </summary>
		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;
		/// <summary>
		/// Cached helper built by the SharePointValidation getter; Dispose releases it.
		/// </summary>
		private SharePointValidation _sharePointValidation;

		#endregion

		#region Constructor

		public CMSScheduleTime(PersistableContainerObject dataObj)
			: base(dataObj)
		{
			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(CMSScheduleTime_Loaded);

			// These strings must match eK2IntervalType member names exactly: LoadData selects an
			// item by Enum.GetName and Save turns the selected item back into the enum with
			// Enum.Parse.
			CMBCMSScheduleTimeInterval.Items.Add("Days");
			CMBCMSScheduleTimeInterval.Items.Add("Hours");
			CMBCMSScheduleTimeInterval.Items.Add("Minutes");
		}
		#endregion

		#region Properties

		/// <summary>
		/// Precondition: DataObject must be a PublishingServerEvent; the 'as' cast otherwise yields
		/// null and reading EventItem throws.
		/// </summary>
		private PublishingServerEventItem EventItem
		{
			get
			{
				var publishingServerEvent = base.DataObject as PublishingServerEvent;
				return publishingServerEvent.EventItem;
			}
		}

		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

		public PublishingServerEventWizardDefinition WizardDefinition
		{
			get
			{
				var publishingServerEvent = (PublishingServerEvent)(base.DataObject as PublishingServerEvent);
				return publishingServerEvent.WizardDefinition as PublishingServerEventWizardDefinition;
			}
		}

		/// <summary>
		/// Built on the first read after WizardHost is assigned, using the event item and its
		/// credential cache; before that it returns null unless a value was set.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, this.EventItem, this.EventItem.CredentialCache);
				}
				return _sharePointValidation;
			}
			set { _sharePointValidation = value; }
		}

		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}
				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		#endregion

		#region Overriddes

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Reloads the controls from the schedule every time the page becomes active, replacing
		/// whatever the controls held before.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();
			return base.OnActivate();
		}

		/// <summary>
		/// Save runs here without validation, so leaving the page stores whatever the controls
		/// currently hold.
		/// </summary>
		protected override bool OnDeactivate()
		{
			this.Save();
			return base.OnDeactivate();
		}

		/// <summary>
		/// Only the inputs of checked options are checked; Immediately and Never need none. The
		/// first failure shows an error on its control and returns false, so Save is skipped.
		/// </summary>
		protected override bool OnValidate()
		{
			#region Set Context
			if (this.radCMSScheduleTimeFrom.IsChecked.Value)
			{
				// A null date fails at once. A non-empty string form must pass DateTime.TryParse
				// under the current culture, and an empty one only clears the error.
				if (this.K2TxTCMSScheduleFromDate.Value == null)
				{
					this.ShowK2Error(this.K2TxTCMSScheduleFromDate, ResourceManager.GetString("errorInvalidPublishingScheduleFromDate", this.CultureInfo));
					return false;
				}

				if (this.K2TxTCMSScheduleFromDate.Value.ToString().Length > 0)
				{
					DateTime dtGood;
					var isParsable = DateTime.TryParse(this.K2TxTCMSScheduleFromDate.Value.ToString(), out dtGood);
					if (!isParsable)
					{
						this.ShowK2Error(this.K2TxTCMSScheduleFromDate, ResourceManager.GetString("errorInvalidPublishingScheduleFromDate", this.CultureInfo));
						return false;
					}
				}
				else
				{
					this.HideK2Error(this.K2TxTCMSScheduleFromDate);
				}
			}

			if (this.radCMSScheduleTimeInterval.IsChecked.Value)
			{
				// An empty textbox fails. A non-empty design-time value must parse as Int32: "15"
				// passes, while "1.5" or a number above Int32.MaxValue fails.
				if (this.K2TxTCMSScheduleIntervalPeriod.IsEmpty)
				{
					this.ShowK2Error(this.K2TxTCMSScheduleIntervalPeriod, ResourceManager.GetString("errorInvalidPublishingScheduleIntervalPeriod", this.CultureInfo));
					return false;
				}

				if (this.K2TxTCMSScheduleIntervalPeriod.DesignTimeValue.Length > 0)
				{
					int iGood = -1;
					var isParsable = Int32.TryParse(this.K2TxTCMSScheduleIntervalPeriod.DesignTimeValue, out iGood);
					if (!isParsable)
					{
						this.ShowK2Error(this.K2TxTCMSScheduleIntervalPeriod, ResourceManager.GetString("errorInvalidPublishingScheduleIntervalPeriod", this.CultureInfo));
						return false;
					}
				}
				else
				{
					this.HideK2Error(this.K2TxTCMSScheduleIntervalPeriod);
				}

				// A unit (Days, Hours or Minutes) must also be chosen when the interval option is
				// checked.
				if (this.CMBCMSScheduleTimeInterval.SelectedIndex == -1)
				{
					this.ShowK2Error(this.CMBCMSScheduleTimeInterval, ResourceManager.GetString("errorInvalidPublishingScheduleIntervalTime", this.CultureInfo));
					return false;
				}
				else
					this.HideK2Error(this.CMBCMSScheduleTimeInterval);
			}

			if (this.radCMSScheduleTimeTo.IsChecked.Value)
			{
				if (this.K2TxTCMSScheduleToDate.Value == null)
				{
					this.ShowK2Error(this.K2TxTCMSScheduleToDate, ResourceManager.GetString("errorInvalidPublishingScheduleToDate", this.CultureInfo));
					return false;
				}

				if (this.K2TxTCMSScheduleToDate.Value.ToString().Length > 0)
				{
					DateTime dtGood;
					var isParsable = DateTime.TryParse(this.K2TxTCMSScheduleToDate.Value.ToString(), out dtGood);
					if (!isParsable)
					{
						this.ShowK2Error(this.K2TxTCMSScheduleToDate, ResourceManager.GetString("errorInvalidPublishingScheduleToDate", this.CultureInfo));
						return false;
					}
				}
				else
				{
					this.HideK2Error(this.K2TxTCMSScheduleToDate);
				}
			}
			#endregion
			// Reached only when every checked option passed, so the schedule is written from
			// checked values.
			Save();

			return base.OnValidate();
		}

		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
		}

		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			this.InitializePage();
		}

		/// <summary>
		/// Releases the helpers and the modal window and detaches the Loaded handler. The interval
		/// textbox is disposed, while the two date pickers are only cleared. The field resets after
		/// the if block also run when disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null) _resourceManager.Dispose();
				if (_sharePointValidation != null) _sharePointValidation.Dispose();

				if (_modalWindow != null)
				{
					_modalWindow.Dispose();
					_modalWindow = null;
				}

				if (K2TxTCMSScheduleFromDate != null) K2TxTCMSScheduleFromDate = null;
				if (K2TxTCMSScheduleIntervalPeriod != null)
				{
					K2TxTCMSScheduleIntervalPeriod.Dispose();
					K2TxTCMSScheduleIntervalPeriod = null;
				}
				if (K2TxTCMSScheduleToDate != null) K2TxTCMSScheduleToDate = null;

				this.Loaded -= new RoutedEventHandler(CMSScheduleTime_Loaded);

			}

			this._wizardHostService = null;
			this._resourceManager = null;
			this.txbCMSScheduleTimeFrom = null;
			this.txbCMSScheduleTimeTo = null;
			this._sharePointValidation = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Events

		private void CMSScheduleTime_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Clears all field errors, disables the interval inputs and enables only the end-date
		/// picker.
		/// </summary>
		private void radCMSScheduleTimeTo_Checked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			this.K2TxTCMSScheduleIntervalPeriod.IsEnabled = false;
			this.CMBCMSScheduleTimeInterval.IsEnabled = false;
			this.K2TxTCMSScheduleToDate.IsEnabled = true;

			this.K2TxTCMSScheduleIntervalPeriod.IsRequired = false;
		}

		/// <summary>
		/// With Never, no end input is used, so all of them are disabled and the interval is no
		/// longer required.
		/// </summary>
		private void radCMSScheduleTimeNever_Checked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			this.K2TxTCMSScheduleIntervalPeriod.IsEnabled = false;
			this.CMBCMSScheduleTimeInterval.IsEnabled = false;
			this.K2TxTCMSScheduleToDate.IsEnabled = false;

			this.K2TxTCMSScheduleIntervalPeriod.IsRequired = false;
		}

		/// <summary>
		/// Immediately needs no start date, so the picker is disabled;
		/// radCMSScheduleTimeFrom_Checked turns it back on.
		/// </summary>
		private void radCMSScheduleTimeImmediately_Checked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			this.K2TxTCMSScheduleFromDate.IsEnabled = false;
		}

		private void radCMSScheduleTimeInterval_Checked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			EnableTimeInterval(true);

			this.K2TxTCMSScheduleToDate.IsEnabled = false;
		}

		/// <summary>
		/// Unchecking the interval disables its textbox, unit combo and context button, and drops
		/// the textbox's required flag.
		/// </summary>
		private void radCMSScheduleTimeInterval_Unchecked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			EnableTimeInterval(false);
		}

		private void radCMSScheduleTimeFrom_Checked(object sender, RoutedEventArgs e)
		{
			this.HideK2Error();

			this.K2TxTCMSScheduleFromDate.IsEnabled = true;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Initializes the resources.
		/// </summary>
		private void InitializeResources()
		{
			this.ResourceManager.InitializeResources(this);
		}

		/// <summary>
		/// Initializes the page.
		/// </summary>
		private void InitializePage()
		{
			this.PageHelpIndex = "20029";

			// LoadData runs before the interval textbox is wired to the wizard's context service
			// and before resources are applied to the page.
			this.LoadData();

			this.InitializeK2();

			this.InitializeResources();
		}

		/// <summary>
		/// Bind UI Elements
		/// </summary>
		private void Bind()
		{
			// The start date is restored only when Start has parts. DateTime.Parse throws if the
			// stored design-time string does not parse; Save writes it with DateTime.ToString, and
			// both use the current culture.
			if (EventItem.PublishingPage.PublishingSchedule.Start.Parts.Count > 0)
			{

				this.K2TxTCMSScheduleFromDate.Value = DateTime.Parse((EventItem.PublishingPage.PublishingSchedule.Start).DesignTimeValue);
			}

			// The interval textbox is bound to the schedule's K2Interval field object itself; Save
			// assigns the textbox's field back to it.
			this.K2TxTCMSScheduleIntervalPeriod.K2Field = EventItem.PublishingPage.PublishingSchedule.K2Interval;

			if (EventItem.PublishingPage.PublishingSchedule.End.Parts.Count > 0)
			{
				this.K2TxTCMSScheduleToDate.Value = DateTime.Parse((EventItem.PublishingPage.PublishingSchedule.End).DesignTimeValue);
			}
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
			this.Bind();

			// Checks the start radio buttons to match the stored start mode, one if/else pair per
			// button.
			if (EventItem.PublishingPage.PublishingSchedule.PublishingStart == PublishingSchedule.ePublishingStart.Immediately)
			{
				this.radCMSScheduleTimeImmediately.IsChecked = true;
			}
			else if (EventItem.PublishingPage.PublishingSchedule.PublishingStart != PublishingSchedule.ePublishingStart.Immediately)
			{
				this.radCMSScheduleTimeImmediately.IsChecked = false;
			}

			if (EventItem.PublishingPage.PublishingSchedule.PublishingStart == PublishingSchedule.ePublishingStart.From)
			{
				this.radCMSScheduleTimeFrom.IsChecked = true;
			}
			else if (EventItem.PublishingPage.PublishingSchedule.PublishingStart != PublishingSchedule.ePublishingStart.From)
			{
				this.radCMSScheduleTimeFrom.IsChecked = false;
			}

			// Any other stored start value leaves both buttons unchecked, so Immediately becomes
			// the default.
			if (radCMSScheduleTimeImmediately.IsChecked == false && radCMSScheduleTimeFrom.IsChecked == false)
			{
				this.radCMSScheduleTimeImmediately.IsChecked = true;
			}

			// Interval inputs start disabled and are re-enabled only when the stored end mode is
			// Interval.
			EnableTimeInterval(false);

			if (EventItem.PublishingPage.PublishingSchedule.PublishingEnd == PublishingSchedule.ePublishingEnd.Never)
			{
				this.radCMSScheduleTimeNever.IsChecked = true;
			}
			else if (EventItem.PublishingPage.PublishingSchedule.PublishingEnd != PublishingSchedule.ePublishingEnd.Never)
			{
				this.radCMSScheduleTimeNever.IsChecked = false;
			}

			if (EventItem.PublishingPage.PublishingSchedule.PublishingEnd == PublishingSchedule.ePublishingEnd.Interval)
			{
				this.radCMSScheduleTimeInterval.IsChecked = true;

				EnableTimeInterval(true);

				// Restores the unit by enum name, e.g. eK2IntervalType.Hours selects the "Hours"
				// item.
				this.CMBCMSScheduleTimeInterval.SelectedItem = System.Enum.GetName(typeof(PublishingSchedule.eK2IntervalType), EventItem.PublishingPage.PublishingSchedule.K2IntervalType);
			}

			if (EventItem.PublishingPage.PublishingSchedule.PublishingEnd == PublishingSchedule.ePublishingEnd.DateTimeTo)
			{
				this.radCMSScheduleTimeTo.IsChecked = true;
			}

			// If no end mode matched, Never becomes the default.
			if (radCMSScheduleTimeNever.IsChecked == false && radCMSScheduleTimeInterval.IsChecked == false && radCMSScheduleTimeTo.IsChecked == false)
			{
				this.radCMSScheduleTimeNever.IsChecked = true;
			}
		}


		/// <summary>
		/// Initialize K2 Dynamic UI Elements
		/// </summary>
		private void InitializeK2()
		{
			// Lets the interval textbox use the wizard's context service, with
			// CMDK2CTXCMSScheduleIntervalPeriod as its context browser button.
			Shared.AddContextService(this.K2TxTCMSScheduleIntervalPeriod, this.Wizard);
			Shared.SetK2TextboxProperties(this.K2TxTCMSScheduleIntervalPeriod, false);
			K2TxTCMSScheduleIntervalPeriod.ContextBrowserButton = CMDK2CTXCMSScheduleIntervalPeriod;
		}

		/// <summary>
		/// Enables the time interval.
		/// </summary>
		/// <param name="State">if set to <c>true</c> [state].</param>
		private void EnableTimeInterval(Boolean State)
		{
			// Toggles IsRequired together with IsEnabled, so a disabled interval textbox is never
			// required.
			this.K2TxTCMSScheduleIntervalPeriod.IsEnabled = State;
			this.K2TxTCMSScheduleIntervalPeriod.IsRequired = State;
			this.CMBCMSScheduleTimeInterval.IsEnabled = State;
			this.CMDK2CTXCMSScheduleIntervalPeriod.IsEnabled = State;
		}

		/// <summary>
		/// Hides the K2 error.
		/// </summary>
		private void HideK2Error()
		{
			// Clears error markers on all four inputs; each radio handler calls this before
			// changing which inputs are enabled.
			this.HideK2Error(this.K2TxTCMSScheduleFromDate);
			this.HideK2Error(this.K2TxTCMSScheduleIntervalPeriod);
			this.HideK2Error(this.CMBCMSScheduleTimeInterval);
			this.HideK2Error(this.K2TxTCMSScheduleToDate);
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <returns>True/False</returns>
		private bool Save()
		{
			
			// Immediately only sets the mode and leaves Start's parts as they were. From replaces
			// them with a single part holding the date's string form.
			if (this.radCMSScheduleTimeImmediately.IsChecked.Value)
			{
				EventItem.PublishingPage.PublishingSchedule.PublishingStart = PublishingSchedule.ePublishingStart.Immediately;
			}
			else if (this.radCMSScheduleTimeFrom.IsChecked.Value)
			{
				EventItem.PublishingPage.PublishingSchedule.PublishingStart = PublishingSchedule.ePublishingStart.From;

				EventItem.PublishingPage.PublishingSchedule.Start.Parts.Clear();
				EventItem.PublishingPage.PublishingSchedule.Start.Parts.Add(new ValueTypePart(this.K2TxTCMSScheduleFromDate.Value.ToString()));
			}

			// The end mode follows the checked button in the order Never, Interval, To, and only
			// the chosen mode's value is rewritten.
			if (this.radCMSScheduleTimeNever.IsChecked.Value)
			{
				EventItem.PublishingPage.PublishingSchedule.PublishingEnd = PublishingSchedule.ePublishingEnd.Never;
			}
			else if (this.radCMSScheduleTimeInterval.IsChecked.Value)
			{
				EventItem.PublishingPage.PublishingSchedule.PublishingEnd = PublishingSchedule.ePublishingEnd.Interval;

				EventItem.PublishingPage.PublishingSchedule.K2Interval = this.K2TxTCMSScheduleIntervalPeriod.K2Field;
				// With no unit selected, None is stored. Otherwise the item text is parsed, e.g.
				// "Minutes" becomes eK2IntervalType.Minutes.
				if (this.CMBCMSScheduleTimeInterval.SelectedIndex == -1)
				{
					EventItem.PublishingPage.PublishingSchedule.K2IntervalType = PublishingSchedule.eK2IntervalType.None;
				}
				else
				{
					EventItem.PublishingPage.PublishingSchedule.K2IntervalType = (PublishingSchedule.eK2IntervalType)Enum.Parse(typeof(PublishingSchedule.eK2IntervalType), this.CMBCMSScheduleTimeInterval.SelectedItem.ToString());
				}
			}
			else if (this.radCMSScheduleTimeTo.IsChecked.Value)
			{
				EventItem.PublishingPage.PublishingSchedule.PublishingEnd = PublishingSchedule.ePublishingEnd.DateTimeTo;

				// End's parts are cleared before the new date is added, so End holds one part.
				EventItem.PublishingPage.PublishingSchedule.End.Parts.Clear();
				EventItem.PublishingPage.PublishingSchedule.End.Parts.Add(new ValueTypePart(this.K2TxTCMSScheduleToDate.Value.ToString()));
			}

			// Always returns true; OnValidate and OnDeactivate do not read the result.
			return true;
		}

		#endregion
	}
}
