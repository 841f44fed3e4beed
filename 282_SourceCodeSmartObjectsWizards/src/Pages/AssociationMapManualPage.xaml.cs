/*
 * Shows a manually mapped association. The properties of the two SmartObject definitions appear
 * side by side with their keys marked, along with each side's multiplicity and any new property
 * the association will add. OnActivate takes the associated definition from the wizard each time
 * and rebuilds both panels from it, the current definition and the shared AssociationItem. The
 * page writes nothing back, and its deactivate and validate steps always let navigation proceed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Markup;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.WizardFramework;
using SourceCode.SmartObjects.Wizards.Properties;

namespace SourceCode.SmartObjects.Wizards.Pages
{
    public partial class AssociationMapManualPage : WizardPage
    {
        /// <summary>
        /// Current definition given at construction; its key is the property whose Name equals
        /// _assocItem.CurrentObjectKey.
        /// </summary>
        private SmartObjectDefinition _currentDef;
        /// <summary>
        /// Not passed in: it is read from the wizard on every activation, so a change of associated
        /// object on an earlier page is picked up.
        /// </summary>
        private SmartObjectDefinition _associatedDef;
        /// <summary>
        /// Association state shared with the other wizard pages; this page only reads it.
        /// </summary>
        private AssociationItem _assocItem;

        public AssociationMapManualPage(AssociationItem assocItem, SmartObjectDefinition currentDef)
        {
            InitializeComponent();
            this.PageHelpIndex = "24007";
            this.TitleBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.FinishedTitleBarContent;
            this.InfoBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.FinishInfoBarContent;
            AssociatedSOHeading.Text = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.AssociatedSOHeading;
            _currentDef = currentDef;
            _assocItem = assocItem;

            this.Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.SmartObjectAssociationWizardImage, System.Drawing.Imaging.ImageFormat.Png));
        }

        protected override bool OnActivate()
        {
            // Re-read on each visit; if the wizard has no associated definition yet, the user is
            // sent back to the second page and nothing is drawn.
            _associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;
            if (_associatedDef == null)
            {
                Wizard.CurrentPage = Wizard.Pages[1];
                return true;
            }

            SmartObject1Name.Text = this._currentDef.Metadata.DisplayName;
            SmartObject3Name.Text = this._associatedDef.Metadata.DisplayName;

            // "M" marks a side flagged as many and "1" a single side.
            if (this._assocItem.IsCurrentObjectManyAssociation == true)
            {
                obj1.Text = "M";
            }
            else
            {
                obj1.Text = "1";
            }

            if (this._assocItem.IsAssociatedObjectManyAssociation == true)
            {
                obj2.Text = "M";
            }
            else
            {
                obj2.Text = "1";
            }

            // Both panels are emptied first because this runs on every visit; otherwise rows would
            // be added again.
            CurrentSoStack1.Children.Clear();
            CurrentSoStack3.Children.Clear();

            // Key property rows get the 14-high key icon, and every other row gets a 20-wide
            // spacer so the names stay aligned.
            for (int i = 0; i < _currentDef.Properties.Count; i++)
            {
                StackPanel sp1 = new StackPanel();
                sp1.Orientation = Orientation.Horizontal;
                sp1.Margin = new Thickness(2);

                if (_assocItem.CurrentObjectKey == _currentDef.Properties[i].Name)
                {
                    System.Windows.Controls.Image img1 = new System.Windows.Controls.Image();
                    img1.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.key1, System.Drawing.Imaging.ImageFormat.Gif);
                    img1.Height = 14;
                    sp1.Children.Add(img1);
                }
                else
                {
                    TextBlock spacetb = new TextBlock();
                    spacetb.Width = 20;
                    sp1.Children.Add(spacetb);
                }

                TextBlock t1 = new TextBlock();
                sp1.Children.Add(t1);
                t1.Text = this._currentDef.Properties[i].Metadata.DisplayName;
                this.CurrentSoStack1.Children.Add(sp1);
            }

            // Same layout for the associated definition, with the key matched against
            // AssociatedObjectKey.
            for (int i = 0; i < _associatedDef.Properties.Count; i++)
            {
                StackPanel sp1 = new StackPanel();
                sp1.Orientation = Orientation.Horizontal;
                sp1.Margin = new Thickness(2);

                if (_assocItem.AssociatedObjectKey == _associatedDef.Properties[i].Name)
                {
                    System.Windows.Controls.Image img1 = new System.Windows.Controls.Image();
                    img1.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.key1, System.Drawing.Imaging.ImageFormat.Gif);
                    img1.Height = 14;
                    sp1.Children.Add(img1);
                }
                else
                {
                    TextBlock spacetb = new TextBlock();
                    spacetb.Width = 20;
                    sp1.Children.Add(spacetb);
                }

                TextBlock t1 = new TextBlock();
                sp1.Children.Add(t1);
                t1.Text = this._associatedDef.Properties[i].Metadata.DisplayName;
                this.CurrentSoStack3.Children.Add(sp1);
            }

            // A new property named in the item is previewed in bold, with a spacer because it is
            // not a key. IsAssocOnCurrent chooses which side it is listed under.
            if (!string.IsNullOrEmpty(_assocItem.AssocNewProperty))
            {
                StackPanel sp1 = new StackPanel();
                sp1.Orientation = Orientation.Horizontal;
                sp1.Margin = new Thickness(2);

                TextBlock spacetb = new TextBlock();
                spacetb.Width = 20;
                sp1.Children.Add(spacetb);

                TextBlock t1 = new TextBlock();
                sp1.Children.Add(t1);
                t1.Text = _assocItem.AssocNewProperty;
                t1.FontWeight = FontWeights.Bold;

                // The preview is added only while that definition has no property with the name
                // produced by FormatSystemName, so a property that already exists is not listed
                // twice.
                if (_assocItem.IsAssocOnCurrent)
                {
                    if (!_currentDef.Properties.Contains(SourceCode.Common.FormatSmartObject.FormatSystemName(_assocItem.AssocNewProperty)))
                        this.CurrentSoStack1.Children.Add(sp1);
                }
                else
                {
                    if (!_associatedDef.Properties.Contains(SourceCode.Common.FormatSmartObject.FormatSystemName(_assocItem.AssocNewProperty)))
                        this.CurrentSoStack3.Children.Add(sp1);
                }
            }

            return true;
        }

        /// <summary>
        /// Nothing to save here, so leaving the page is always allowed.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// No checks are made; validation always passes.
        /// </summary>
        protected override bool OnValidate()
        {
            return true;
        }

        /// <summary>
        /// Drops the held references before the base dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._currentDef = null;
            this._associatedDef = null;
            this._assocItem = null;
            base.Dispose(disposing);
        }
    }
}
