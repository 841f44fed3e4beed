/*
 * Shows a many-to-many association as two property lists and the composite object that joins them,
 * with key properties marked by an icon. The lists come from the current and associated
 * SmartObject definitions. OnActivate rebuilds all three panels from those definitions and the
 * shared AssociationItem each time the page is shown. OnDeactivate writes the composite name the
 * user may have edited back to that item. On the first leave it also stores a default composite
 * property table, which later activations then display instead of building rows from the key
 * properties.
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
using System.Data;

namespace SourceCode.SmartObjects.Wizards.Pages
{
    public partial class AssociationMapAdvancedManyManyPage : WizardPage
    {
        /// <summary>
        /// Definition the association starts from; its key property is the one whose Name equals
        /// _assocItem.CurrentObjectKey.
        /// </summary>
        private SmartObjectDefinition _currentDef;
        /// <summary>
        /// Definition on the other side of the association; it may arrive null from the constructor
        /// and is then taken from the wizard in OnActivate.
        /// </summary>
        private SmartObjectDefinition _associatedDef;
        /// <summary>
        /// Association state shared with the rest of the wizard: keys and multiplicities are read
        /// from it, and the composite name and table are written back to it.
        /// </summary>
        private AssociationItem _assocItem;

        /// <summary>
        /// Only stores the arguments and sets fixed text; no panel content is built here because
        /// the associated definition may still be unknown.
        /// </summary>
        public AssociationMapAdvancedManyManyPage(AssociationItem assocItem, SmartObjectDefinition currentDef, SmartObjectDefinition associatedDef)
        {
            InitializeComponent();
            this.PageHelpIndex = "24009";

            AssociatedSOs.Text = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.AssociatedSOHeading;
            this.TitleBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.FinishedTitleBarContent;
            this.InfoBarContent = SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.FinishInfoBarContent;

            _assocItem = assocItem;
            _currentDef = currentDef;
            _associatedDef = associatedDef;
        }

        protected override bool OnActivate()
        {
            // Falls back to the associated definition chosen earlier in the wizard when none was
            // passed in.
            if (_associatedDef == null)
            {
                this._associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;
            }

            // With no associated definition there is nothing to map, so the wizard is sent back to
            // its second page; true is still returned.
            if (_associatedDef == null)
            {
                Wizard.CurrentPage = Wizard.Pages[1];
            }
            else
            {
                SmartObject1Name.Text = this._currentDef.Metadata.DisplayName;
                SmartObject2Name.Text = this._associatedDef.Metadata.DisplayName;

                // OnActivate runs on every visit, so the panels are emptied first; without this,
                // rows would pile up each time the user comes back.
                this.CurrentSoStack1.Children.Clear();
                this.CurrentSoStack2.Children.Clear();
                this.CompositeSoStack1.Children.Clear();

                // One row per property: the key property gets the 14-high key icon and every other
                // property a 20-wide blank TextBlock, so all names line up. With properties ID and
                // Name and CurrentObjectKey "ID", only the ID row shows the icon.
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

                // Same row layout for the associated definition, with the key matched against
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
                    this.CurrentSoStack2.Children.Add(sp1);
                }

                // The default composite name joins both display names with a space, so "Customer"
                // and "Order" give "Customer Order"; a name saved by an earlier OnDeactivate takes
                // precedence.
                if (String.IsNullOrEmpty(_assocItem.CompositeObjectDisplayName))
                {
                    SmartObjectCompositeName.Text = this._currentDef.Metadata.DisplayName + " " + this._associatedDef.Metadata.DisplayName;
                }
                else
                {
                    SmartObjectCompositeName.Text = this._assocItem.CompositeObjectDisplayName;
                }

                // A null table means OnDeactivate has not stored one yet, so two key rows are
                // built straight from the key properties. Each row's text is the display name, a
                // space and the key property's display name, the same text OnDeactivate will
                // store.
                if (_assocItem.CompositeProperties == null)
                {
                    StackPanel sp1 = new StackPanel();
                    sp1.Orientation = Orientation.Horizontal;
                    sp1.Margin = new Thickness(2);

                    System.Windows.Controls.Image img1 = new System.Windows.Controls.Image();
                    img1.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.key1, System.Drawing.Imaging.ImageFormat.Gif);
                    img1.Height = 14;
                    sp1.Children.Add(img1);

                    TextBlock t1 = new TextBlock();
                    sp1.Children.Add(t1);
                    t1.Text = this._currentDef.Metadata.DisplayName + " " + this._currentDef.Properties[_assocItem.CurrentObjectKey].Metadata.DisplayName;
                    this.CompositeSoStack1.Children.Add(sp1);

                    sp1 = new StackPanel();
                    sp1.Orientation = Orientation.Horizontal;
                    sp1.Margin = new Thickness(2);

                    img1 = new System.Windows.Controls.Image();
                    img1.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.key1, System.Drawing.Imaging.ImageFormat.Gif);
                    img1.Height = 14;
                    sp1.Children.Add(img1);

                    t1 = new TextBlock();
                    sp1.Children.Add(t1);
                    t1.Text = this._associatedDef.Metadata.DisplayName + " " + this._associatedDef.Properties[_assocItem.AssociatedObjectKey].Metadata.DisplayName;
                    this.CompositeSoStack1.Children.Add(sp1);
                }
                else
                {
                    // Otherwise the stored table is shown row by row: column 0 supplies the text
                    // and column 3 the key flag.
                    DataTable dt = _assocItem.CompositeProperties;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        StackPanel sp1 = new StackPanel();
                        sp1.Orientation = Orientation.Horizontal;
                        sp1.Margin = new Thickness(2);

                        System.Windows.Controls.Image img1 = new System.Windows.Controls.Image();
                        img1.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.SmartObjects.Wizards.Properties.WizardSmartObjectResources.key1, System.Drawing.Imaging.ImageFormat.Gif);
                        img1.Height = 14;
                        // The table's columns are string-typed, so a stored IsUnique of false
                        // reads back as "False". The icon is then Hidden rather than Collapsed, so
                        // it keeps its space and the names stay aligned.
                        if (dt.Rows[i][3].ToString() == bool.FalseString)
                            img1.Visibility = Visibility.Hidden;
                        sp1.Children.Add(img1);

                        TextBlock t1 = new TextBlock();
                        sp1.Children.Add(t1);
                        t1.Text = dt.Rows[i][0].ToString();
                        this.CompositeSoStack1.Children.Add(sp1);
                    }
                }

                if (this._assocItem.IsCurrentObjectManyAssociation == true)
                {
                    obj1A.Text = "1";
                }
                else
                {
                    obj1A.Text = "M";
                }

                if (this._assocItem.IsAssociatedObjectManyAssociation == true)
                {
                    obj2B.Text = "1";
                }
                else
                {
                    obj2B.Text = "M";
                }
            }

            return true;
        }

        protected override bool OnDeactivate()
        {
            // Saved on every leave, so an edited composite name survives moving back and forth
            // through the wizard.
            _assocItem.CompositeObjectDisplayName = SmartObjectCompositeName.Text;

            // The default table is created once and only when an associated definition exists; an
            // existing table is left as it is, so changes made to it are kept.
            if (this._associatedDef != null && _assocItem.CompositeProperties == null)
            {
                // Columns added by name alone hold strings, so the type and IsUnique values below
                // are stored in string form, which is what the key check in OnActivate compares
                // with bool.FalseString.
                DataTable dt1 = new DataTable();
                dt1.Columns.Add("name");
                dt1.Columns.Add("description");
                dt1.Columns.Add("type");
                dt1.Columns.Add("key");

                // First row is the current object's key, for example "Customer ID", with an empty
                // description, the key property's type and its IsUnique flag in the key column.
                DataRow dr = dt1.NewRow();
                dr[0] = this._currentDef.Metadata.DisplayName + " " + _currentDef.Properties[_assocItem.CurrentObjectKey].Metadata.DisplayName;
                dr[1] = "";
                dr[2] = _currentDef.Properties[_assocItem.CurrentObjectKey].Type;
                dr[3] = _currentDef.Properties[_assocItem.CurrentObjectKey].IsUnique;
                dt1.Rows.Add(dr);

                // Second row is built the same way from the associated object's key property.
                dr = dt1.NewRow();
                dr[0] = this._associatedDef.Metadata.DisplayName + " " + _associatedDef.Properties[_assocItem.AssociatedObjectKey].Metadata.DisplayName;
                dr[1] = "";
                dr[2] = _associatedDef.Properties[_assocItem.AssociatedObjectKey].Type;
                dr[3] = _associatedDef.Properties[_assocItem.AssociatedObjectKey].IsUnique;
                dt1.Rows.Add(dr);

                dt1.TableName = "tableName";
                _assocItem.CompositeProperties = dt1;
            }

            return true;
        }

        protected override bool OnValidate()
        {
            // Nothing on this page is checked, so the wizard may always move on.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // The references are dropped before the base dispose so the page no longer holds the
            // definitions or the shared item.
            this._currentDef = null;
            this._associatedDef = null;
            this._assocItem = null;
            base.Dispose(disposing);
        }
    }
}
