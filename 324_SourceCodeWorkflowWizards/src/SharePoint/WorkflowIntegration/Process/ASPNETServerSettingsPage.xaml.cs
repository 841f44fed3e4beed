/*
 * A wizard page that edits the form names and assembly paths used for a workflow's association and
 * instantiation forms. OnInitialized builds four K2TextBox controls in code and places them in
 * panels from the XAML, so this must run before activation. On activation the boxes are pointed at
 * the definition's field objects, and on deactivation those fields are written back with both page
 * types forced to qualified-name mode. Validation requires only the two form-name boxes to be
 * non-empty. Any load or save failure shows a modal error and closes the wizard host.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Diagnostics;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common.Discovery;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using ASPXPageTypes = SourceCode.Workflow.Common.WorkflowIntegration.ASPXPageTypes;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
	/// <summary>
	/// Interaction logic for ASPNETServerSettingsPage.xaml
	/// </summary>
	public partial class ASPNETServerSettingsPage : WizardPage
	{
		/// <summary>
		/// Created lazily by ResMngr on first access.
		/// </summary>
		private ResManager _resMngr;
		public IWizardHostService _IWizardHostService;
		/// <summary>
		/// These boxes are not declared in the XAML; they stay null until
		/// InitializeK2TextBoxControls runs from OnInitialized.
		/// </summary>
		private K2TextBox _k2TxtAssociationForm;
		private K2TextBox _k2TxtInstantiationForm;
		private K2TextBox _k2TxtAssociationAssembly;
		private K2TextBox _k2TxtInstantiationAssembly;

		private WFIntegrationPropertyWizardDefinition Definition
		{
			// An as-cast, so a data object of another type yields null and LoadData or SaveData
			// then fail into their error branch.
			get { return this.DataObject as WFIntegrationPropertyWizardDefinition; }
		}

		public ResManager ResMngr
		{
			get
			{
				if (this._resMngr == null)
					this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
				return this._resMngr;
			}
		}

		public CultureInfo CI
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		public ASPNETServerSettingsPage(PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
			this.PageHelpIndex = "06041";
		}

		protected override bool OnActivate()
		{
			this.LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{
			this.SaveData();
			return true;
		}

		protected override bool OnValidate()
		{
			// Both checks run before returning, so when both names are empty each box shows its
			// own error.
			bool invalid = false;

			// Only an exactly empty string fails here; the assembly path boxes are never checked.
			if (this._k2TxtAssociationForm.DesignTimeValue == string.Empty)
			{
				this.ShowK2Error(this._k2TxtAssociationForm, Resource.errorEmptyFieldValue);
				invalid = true;
			}

			if (this._k2TxtInstantiationForm.DesignTimeValue == string.Empty)
			{
				this.ShowK2Error(this._k2TxtInstantiationForm, Resource.errorEmptyFieldValue);
				invalid = true;
			}

			if (invalid)
				return false;

			return true;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Resources are applied before the boxes are added, and the boxes must exist before
			// OnActivate calls LoadData.
			this.InitializeResources();
			this.InitializeK2TextBoxControls();
		}

		#region Load & Save
		internal void LoadData()
		{
			try
			{
				// The CALRELIO fields from the definition are assigned to the boxes as they are, so
				// the boxes and the definition use the same field objects.
				this._k2TxtAssociationForm.K2Field = this.Definition.AssociationForm.Name;
				this._k2TxtAssociationAssembly.K2Field = this.Definition.AssociationForm.AssemblyPath;

				this._k2TxtInstantiationForm.K2Field = this.Definition.InstantiationForm.Name;
				this._k2TxtInstantiationAssembly.K2Field = this.Definition.InstantiationForm.AssemblyPath;
			}
			catch
			{
				// The shared error template has its "{0}" placeholder replaced with the
				// load-action text.
				ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction), ModalWindowButtonTypes.Ok);
				this.Wizard.Host.Close(false);
			}
		}

		private void SaveData()
		{
			try
			{
				// Writes back whichever field objects the boxes hold now.
				this.Definition.AssociationForm.Name = this._k2TxtAssociationForm.K2Field;
				this.Definition.AssociationForm.AssemblyPath = this._k2TxtAssociationAssembly.K2Field;
				// The page type is overwritten on every save, whatever it was before.
				this.Definition.AssociationForm.PageType = ASPXPageTypes.UseQualifiedName;

				this.Definition.InstantiationForm.Name = this._k2TxtInstantiationForm.K2Field;
				this.Definition.InstantiationForm.AssemblyPath = this._k2TxtInstantiationAssembly.K2Field;
				this.Definition.InstantiationForm.PageType = ASPXPageTypes.UseQualifiedName;
			}
			catch
			{
				// Reuses the loading-error template with the save-action text in place of "{0}".
				ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorSaveAction), ModalWindowButtonTypes.Ok);
				this.Wizard.Host.Close(false);
			}
		}
		#endregion

		#region Helper Functions
		private void InitializeResources()
		{
			this.ResMngr.InitializeResources(this);
		}

		/// <summary>
		/// Each box gets a fresh empty K2Field so it holds a value before LoadData swaps in the
		/// definition's fields.
		/// </summary>
		private void InitializeK2TextBoxControls()
		{
			this._k2TxtAssociationForm = new K2TextBox();
			this._k2TxtAssociationForm.K2Field = new K2Field();
			this.txtAssociationName.Children.Add(this._k2TxtAssociationForm);

			this._k2TxtAssociationAssembly = new K2TextBox();
			this._k2TxtAssociationAssembly.K2Field = new K2Field();
			this.txtAssociationAssembly.Children.Add(this._k2TxtAssociationAssembly);

			this._k2TxtInstantiationForm = new K2TextBox();
			this._k2TxtInstantiationForm.K2Field = new K2Field();
			this.txtInstantiationName.Children.Add(this._k2TxtInstantiationForm);

			this._k2TxtInstantiationAssembly = new K2TextBox();
			this._k2TxtInstantiationAssembly.K2Field = new K2Field();
			this.txtInstantiationAssembly.Children.Add(this._k2TxtInstantiationAssembly);
		}

		internal void DisableEnableBrowseButtons(bool enabled)
		{
		}
		#endregion

		#region Events
		void Page_Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion
	}
}
