/*
 * A wizard page that chooses what a workflow integration is associated with: a list, a moderation
 * library or a content type. AddActions builds a K2ActionSelector once: one expanded group header
 * with three actions, each tagged with a TargetTypes value. LoadData selects the action that
 * matches Definition.TargetType. Any selection change writes the target type immediately and
 * refreshes the following ConnectionSettingsPage. On deactivation SaveData stores the type and its
 * index, and raises ProcessCommon.ActionSelectionChanged when the index differs from the one
 * already stored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Globalization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Common;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using TargetTypes = SourceCode.Workflow.Common.WorkflowIntegration.TargetTypes;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
	/// <summary>
	/// Interaction logic for ActionSelectionPage.xaml
	/// </summary>
	public partial class ActionSelectionPage : WizardPage
	{
		private ResManager _resMngr;
		/// <summary>
		/// Null until AddActions runs; LoadData returns early while it is null.
		/// </summary>
		private K2ActionSelector actionSelector;
		/// <summary>
		/// The header has no Tag, so selecting it counts as no action in OnValidate and SaveData.
		/// </summary>
		private K2ActionItem groupItem1;
		private K2ActionItem action1, action2, action3;
		
		private WFIntegrationPropertyWizardDefinition Definition
		{
			get { return this.DataObject as WFIntegrationPropertyWizardDefinition; }
		}
		
		public ResManager ResMngr
		{
			get
			{
				if(_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
				return _resMngr;
			}
		}

		public CultureInfo CI
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		public WizardData WizardData
		{
			get
			{
				// Either wizard type exposes WizardData; any other wizard gives null.
				if (this.Wizard is WorkflowIntegrationWizard)
					return (this.Wizard as WorkflowIntegrationWizard).WizardData;
				if (this.Wizard is WorkflowIntegrationPropertyWizard)
					return (this.Wizard as WorkflowIntegrationPropertyWizard).WizardData;

				return null;
			}
		}
		
		public ActionSelectionPage(PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
			this.PageHelpIndex = "04002";
		}
		
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
			this.InitializeResources();
			// InitializeResources builds the action items through AddActions, so it must run
			// before LoadData selects one.
			this.LoadData();
		}
		
		protected override bool OnActivate()
		{
			// Loading happens in OnSetPluginContext and Page_Loaded instead of on activation.
			return true;
		}

		protected override bool OnDeactivate()
		{
			this.SaveData();
			return true;
		}

		protected override bool OnValidate()
		{
			try
			{
				K2ActionItem selectedAction = this.actionSelector.SelectedItem as K2ActionItem;
				// Only the three actions carry a Tag, so choosing the group header fails
				// validation.
				if (selectedAction.Tag == null)
				{
					this.ShowK2Error(actionSelector, "**No action was selected. Cannot continue without selecting an action");
					return false;
				}
			}
			catch (Exception ex) { MessageBox.Show(ex.Message); }

			return true;
		}

		public void InitializeResources()
		{
			this.ResMngr.InitializeResources(this);
			this.AddActions();
		}

		private void AddActions()
		{
			// OnSetPluginContext and Page_Loaded both reach here; the guard stops a second
			// selector and duplicate event handlers from being added.
			if (this.actionSelector == null)
			{
				this.actionSelector = new K2ActionSelector();
				this.actionSelector.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(this.actionSelector_SelectedItemChanged);

				this.groupItem1 = new K2ActionItem();
				this.groupItem1.Text = Resource.actionHeaderAssociateWith;
				this.groupItem1.Header = Resource.actionHeaderAssociateWith;
				this.groupItem1.IsExpanded = true;

				this.action1 = new K2ActionItem();
				this.action1.Text = Resource.actionAssociateWithList;
				// SaveData and OnValidate read the Tag back to tell which action is chosen.
				this.action1.Tag = TargetTypes.List;
				this.action1.DoubleClick += this.action_DoubleClick;
				this.groupItem1.Items.Add(this.action1);

				this.action2 = new K2ActionItem();
				this.action2.Text = Resource.actionAssociateWithModerationLibrary;
				this.action2.Tag = TargetTypes.ModerationLibrary;
				this.action2.DoubleClick += this.action_DoubleClick;
				this.groupItem1.Items.Add(this.action2);

				this.action3 = new K2ActionItem();
				this.action3.Text = Resource.actionAssociateWithContentType;
				this.action3.Tag = TargetTypes.ContentType;
				this.action3.DoubleClick += this.action_DoubleClick;
				this.groupItem1.Items.Add(this.action3);
				this.actionSelector.Items.Add(this.groupItem1);

				this.grdActions.Children.Add(this.actionSelector);
			}
		}

		internal void LoadData()
		{
			try
			{
				if (this.actionSelector == null)
					return;

				this.actionSelector.Focus();

				// A target type outside the three cases leaves the current selection unchanged.
				switch (this.Definition.TargetType)
				{
					case TargetTypes.List:
						this.action1.IsSelected = true;
						break;
					case TargetTypes.ModerationLibrary:
						this.action2.IsSelected = true;
						break;
					case TargetTypes.ContentType:
					{
						this.action3.IsSelected = true;
						break;
					}
				}
			}
			catch
			{
				ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction), ModalWindowButtonTypes.Ok);
				this.Wizard.Host.Close(false);
			}
		}

		private void SaveData()
		{
			try
			{
				// Stays -1 when the header is selected; for example, ContentType sets 2.
				int selectedAction = -1;
				K2ActionItem act = this.actionSelector.SelectedItem as K2ActionItem;
				if (act.Tag != null)
				{
					switch ((TargetTypes)act.Tag)
					{
						case TargetTypes.List:
							this.Definition.TargetType = TargetTypes.List;
							selectedAction = 0;
							break;
						case TargetTypes.ModerationLibrary:
							this.Definition.TargetType = TargetTypes.ModerationLibrary;
							selectedAction = 1;
							break;
						case TargetTypes.ContentType:
						{
							this.Definition.TargetType = TargetTypes.ContentType;
							selectedAction = 2;
							break;
						}
					}
				}
				// The flag is raised only when the index changes. For example, a stored 0 with
				// ModerationLibrary now chosen becomes 1 and sets the flag, while saving the same
				// choice again leaves the flag as it was.
				if (selectedAction != this.Definition.SelectedAction)
				{
					this.Definition.SelectedAction = selectedAction;
					// This shared flag is set here but never cleared by this page.
					ProcessCommon.ActionSelectionChanged = true;
				}
			}
			catch
			{
				ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorSaveAction), ModalWindowButtonTypes.Ok);
				this.Wizard.Host.Close(false);
			}
		}

		#region Events
		protected void Page_Loaded(object sender, EventArgs e)
		{
			this.InitializeResources();
			this.LoadData();
		}

		void actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The target type is updated as soon as the selection moves, before SaveData runs on
			// deactivation.
			if (this.action1.IsSelected)
				this.Definition.TargetType = TargetTypes.List;
			if (this.action2.IsSelected)
				this.Definition.TargetType = TargetTypes.ModerationLibrary;
			if (this.action3.IsSelected)
				this.Definition.TargetType = TargetTypes.ContentType;

			// Only a ConnectionSettingsPage directly after this one is refreshed; for any other
			// page type the as-cast gives null and nothing happens.
			ConnectionSettingsPage nextPage = this.Wizard.Pages[this.Wizard.CurrentPageIndex + 1] as ConnectionSettingsPage;
			if (nextPage != null)
			{
				// Lets the next page switch between its list and content-type settings and reload
				// data for the new target.
				nextPage.ToggleListOrContentType();
				nextPage.LoadData();
			}
		}

		void action_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only the three actions are wired to this handler, so double-clicking one advances
			// without pressing Next.
			this.Wizard.Host.ShowNextPage();
		}
		#endregion
	}
}
