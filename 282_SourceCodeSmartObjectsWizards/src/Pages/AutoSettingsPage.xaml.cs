/*
 * Lets the user name the linking service object and the new association property for an
 * association between two SmartObject definitions, and set the extend checkbox. Activate fills
 * both name fields from the association item and the hosting AssociationDefaultWizard's
 * definitions, and sets up the checkbox. Deactivate writes the field texts and checkbox state back
 * to the item and shows or hides the "MapMethods" page. Validate rejects blank names and, in the
 * one-to-many case, may replace the wizard's AssocDef with a local copy. The item passed to the
 * constructor carries the state between visits.
 */
using System;
using System.Windows;
using SourceCode.SmartObjects.Wizards.Associations;
using SourceCode.SmartObjects.Wizards.Associations.Resources;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Windows.Controls;

namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for AutoSettingsPage.xaml
    /// </summary>
    public partial class AutoSettingsPage : SourceCode.Workflow.WizardFramework.WizardPage
	{
		#region Variable and Constants

		/// <summary>
		/// Set from the wizard's AssocDef in Activate; Validate reads its display name, so Validate
		/// relies on Activate having run first.
		/// </summary>
		SmartObjectDefinition _associatedDef;
		/// <summary>
		/// Shared association state; this page disposes it in Dispose.
		/// </summary>
		AssociationItem _assocItem;
        
		#endregion
		#region Constructor / Destructor
		#region Public

		public AutoSettingsPage(AssociationItem theEvent)
		{
			InitializeComponent();
			PageHelpIndex = "24004";

			NewPropHead.Text = Resource.NewPropHead;
			AssocPropText.Text = Resource.AssocPropText;
			NewSvcObjHead.Text = Resource.NewSvcObjHead;
			LinkSvcText.Text = Resource.LinkSvcText;
			TitleBarContent = Resource.AssociationTypeTitleBarContetn;
			InfoBarContent = Resource.AutoSettingsInfoBarContent;
			shouldOnlyExtendText.Text = Resource.ShouldOnlyExtend;
			_assocItem = theEvent;
		}
		#endregion
		#region Protected

		protected override bool OnActivate()
		{
			return this.Activate();
		}
        protected override bool OnDeactivate()
        {
            Deactivate();
            return true;
        }
		protected override bool OnValidate()
		{
			return this.Validate();
		}
		#endregion
		#region Dispose Methods

		/// <summary>
		/// The child field and the association item are disposed only when disposing is true, but
		/// the references are cleared in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (AssocPropName != null)
					AssocPropName.Dispose();
				if (_assocItem != null)
					_assocItem.Dispose();
			}
			AssocPropName = null;
			_associatedDef = null;
			_assocItem = null;
			
			base.Dispose(disposing);
		}
		#endregion 
        #region Friends

		/// <summary>
		/// With no AssociatedObjectKey the wizard jumps to the "ChoiceManualAuto" page, and with no
		/// AssocDef it jumps to page index 1. Otherwise it prefills the names and sets up the
		/// checkbox. It always returns true.
		/// </summary>
		internal bool Activate()
		{
			if (_assocItem.AssociatedObjectKey != null)
			{
				this._associatedDef = ((AssociationDefaultWizard)this.Wizard).AssocDef;
				if (_associatedDef == null)
				{
					Wizard.CurrentPage = Wizard.Pages[1];
					return true;
				}
				// The checkbox is enabled only when the relevant definition is extendible: SoDef
				// when the associated side is not "many", AssocDef when it is.
				if (_assocItem.IsAssociatedObjectManyAssociation == false)
				{
					if (((AssociationDefaultWizard)Wizard).SoDef.IsExtendible == true)
					{
						IsExtendibleExtend.Visibility = Visibility.Visible;
						// Setting true and then false ensures at least one real change of
						// IsChecked, so handlers bound to the checkbox run and the box ends
						// unchecked.
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsChecked = false;
						IsExtendibleExtend.IsEnabled = true;
					}
					else
					{
						IsExtendibleExtend.Visibility = Visibility.Visible;
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsChecked = false;
						// A non-extendible definition ends with the box checked and disabled.
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsEnabled = false;
					}
					TitleBarContent = string.Format(Resource.AutoSettingsHead, ((AssociationDefaultWizard)Wizard).SoDef.Metadata.DisplayName);

					K2Field k2LinkSvcNameField = LinkSvcName.K2Field;
					k2LinkSvcNameField.Parts.Clear();
					// The default link name joins two display names with a space, e.g. "Customer"
					// and "Order" give "Customer Order".
					k2LinkSvcNameField.Parts.Add(((AssociationDefaultWizard)Wizard).SoDef.Metadata.DisplayName + " " + _assocItem.AssociatedSmartObjectDisplayName);
					LinkSvcName.K2Field = k2LinkSvcNameField;
					

					K2Field k2AssocPropNameField = AssocPropName.K2Field;
					k2AssocPropNameField.Parts.Clear();
					// The default property name is the associated definition's name plus the
					// display name of its property under AssociatedObjectKey.
					k2AssocPropNameField.Parts.Add(_associatedDef.Metadata.DisplayName + " " + _associatedDef.Properties[_assocItem.AssociatedObjectKey].Metadata.DisplayName);
					AssocPropName.K2Field = k2AssocPropNameField;
				}
				else
				{
					if (((AssociationDefaultWizard)Wizard).AssocDef.IsExtendible == true)
					{
						IsExtendibleExtend.Visibility = Visibility.Visible;
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsChecked = false;
						IsExtendibleExtend.IsEnabled = true;
					}
					else
					{
						IsExtendibleExtend.Visibility = Visibility.Visible;
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsChecked = false;
						IsExtendibleExtend.IsChecked = true;
						IsExtendibleExtend.IsEnabled = false;
					}

					TitleBarContent = string.Format(Resource.AutoSettingsHead, _assocItem.AssociatedSmartObjectDisplayName);

					K2Field k2LinkSvcNameField = LinkSvcName.K2Field;
					k2LinkSvcNameField.Parts.Clear();
					k2LinkSvcNameField.Parts.Add(((AssociationDefaultWizard)Wizard).SoDef.Metadata.DisplayName + " " + _assocItem.AssociatedSmartObjectDisplayName);
					LinkSvcName.K2Field = k2LinkSvcNameField;
					

					K2Field k2AssocPropNameField = AssocPropName.K2Field;
					k2AssocPropNameField.Parts.Clear();
					// On the "many" side the property comes from SoDef under CurrentObjectKey
					// instead.
					k2AssocPropNameField.Parts.Add(_assocItem.CurrentSmartObjectDisplayName + " " + ((AssociationDefaultWizard)Wizard).SoDef.Properties[_assocItem.CurrentObjectKey].Metadata.DisplayName);
					AssocPropName.K2Field = k2AssocPropNameField;
				}
				// Names saved by an earlier Deactivate replace the defaults, so user edits survive
				// returning to the page.
				if (!string.IsNullOrEmpty(_assocItem.CompositeObjectDisplayName))
				{
					K2Field k2LinkSvcNameField = LinkSvcName.K2Field;
					k2LinkSvcNameField.Parts.Clear();
					k2LinkSvcNameField.Parts.Add(_assocItem.CompositeObjectDisplayName);
					LinkSvcName.K2Field = k2LinkSvcNameField;
				}
				if (!string.IsNullOrEmpty(_assocItem.AssocNewProperty))
				{
					K2Field k2AssocPropNameField = AssocPropName.K2Field;
					k2AssocPropNameField.Parts.Clear();
					k2AssocPropNameField.Parts.Add(_assocItem.AssocNewProperty);
					AssocPropName.K2Field = k2AssocPropNameField;
				}
				// A disabled box keeps its forced value; only an enabled one is restored from the
				// saved flag.
				if (IsExtendibleExtend.IsEnabled)
					IsExtendibleExtend.IsChecked = !_assocItem.IsPropertyJustExtended;
			}
			else
			{
				Wizard.CurrentPage = Wizard.Pages["ChoiceManualAuto"];
			}
			return true;
		}
        internal void Deactivate()
        {
            // Joins each field's parts into plain strings that Activate can put back as a single
            // part.
            _assocItem.CompositeObjectDisplayName = Common.ConcatFieldParts(LinkSvcName.K2Field);
            _assocItem.AssocNewProperty = Common.ConcatFieldParts(AssocPropName.K2Field);
            // IsChecked is nullable, so only an explicit false counts as "just extended" and hides
            // "MapMethods". Null leaves that page visible.
            _assocItem.IsPropertyJustExtended = IsExtendibleExtend.IsChecked == false;
            if(IsExtendibleExtend.IsChecked == false)
                Wizard.Pages["MapMethods"].Visible = false;
            else
                Wizard.Pages["MapMethods"].Visible = true;
        }
		/// <summary>
		/// The blank checks run first, so the one-to-many logic never sees empty names.
		/// </summary>
		internal bool Validate()
		{
			if (LinkSvcName.IsEmpty)
			{
				ShowK2Error(LinkSvcName, Resource.BlankLinkSvcObjError);
				return false;
			}
			if (AssocPropName.IsEmpty)
			{
				ShowK2Error(AssocPropName, Resource.BlankNewPropError);
				return false;
			}

			// Only the current-one / associated-many case places the association on the associated
			// object. Every other combination puts it on the current one.
			if (_assocItem.IsCurrentObjectManyAssociation == false && _assocItem.IsAssociatedObjectManyAssociation == true)
			{
				_assocItem.IsAssocOnCurrent = false;
				// The project lookup is skipped only when the wizard is finishing in New mode.
				if (!((AssociationDefaultWizard)Wizard).OnFinishing || ((AssociationDefaultWizard)Wizard).WizardMode != WizardModes.New)
				{
					bool isDeleteOnClose;
					// Searches SoDef's project for a definition with the associated definition's
					// display name. isDeleteOnClose reports whether the lookup opened a project
					// file that should be closed.
					SmartObjectDefinition associatedDef = ((AssociationDefaultWizard)Wizard).GetDefinitioninProject(((AssociationDefaultWizard)Wizard).SoDef.Project, _associatedDef.Metadata.DisplayName, out isDeleteOnClose);
					if (associatedDef == null)
					{
						ModalWindowButtonTypes res = ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Information, Resource.InformationHead, string.Format(Resource.OnManySOMessage, _associatedDef.Metadata.DisplayName), ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
						// Yes swaps in a local copy and passes validation. No shows an error and
						// blocks the page.
						if (res == ModalWindowButtonTypes.Yes)
						{
							((AssociationDefaultWizard)Wizard).AssocDef = ((AssociationDefaultWizard)Wizard).GetLocalSODefinition(_associatedDef, ((AssociationDefaultWizard)Wizard).SoDef.Project);
							return true;
						}
						else
						{
							ShowK2Error(AssocPropName, string.Format(Resource.HaveToGetLocal, this._associatedDef.Metadata.DisplayName));
							return false;
						}
					}
					else
					{
						// A file opened only for this lookup is closed again before passing.
						if (associatedDef.ProjectFile != null && isDeleteOnClose == true)
							associatedDef.ProjectFile.Close();
						associatedDef = null;
						return true;
					}
				}
			}
			else
			{
				_assocItem.IsAssocOnCurrent = true;
			}
			return true;
		}
        #endregion
		#region Privates

		/// <summary>
		/// Manual mode shows the "ManualMapping" page and collapses the automatic section.
		/// </summary>
		private void Manual_Checked(object sender, EventArgs e)
		{
			_assocItem.IsManualAssociation = true;
			Wizard.Pages["ManualMapping"].Visible = true;
			AssocAuto.Visibility = Visibility.Collapsed;
		}
		private void Automatic_Checked(object sender, EventArgs e)
		{
			_assocItem.IsManualAssociation = false;
			try
			{
				AssocAuto.Visibility = Visibility.Visible;
				Wizard.Pages["ManualMapping"].Visible = false;
			}
			catch { }
		}
		/// <summary>
		/// The link service name, its text and its heading are shown only while the extend checkbox
		/// is checked.
		/// </summary>
		private void Check_IsExtend(object sender, EventArgs e)
		{
			if (IsExtendibleExtend.IsChecked == true)
			{
				LinkSvcName.Visibility = Visibility.Visible;
				LinkSvcText.Visibility = Visibility.Visible;
				NewSvcObjHead.Visibility = Visibility.Visible;
			}
			else
			{
				LinkSvcName.Visibility = Visibility.Collapsed;
				LinkSvcText.Visibility = Visibility.Collapsed;
				NewSvcObjHead.Visibility = Visibility.Collapsed;
			}
		}
		#endregion 
        #endregion
    }
}
