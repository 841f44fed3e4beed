using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Common.Extensions;
using SourceCode.Workflow.Design.Common.ItemReferences;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Common.Extensions;
using System;
using System.Linq;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Common.Controls
{
    /// <summary>
    /// Represents the ItemReferenceCombo control witch consists of a combo box.
    /// </summary>
    public class ItemReferenceComboControl : K2ComboBox, IDataControl
    {
        private XmlFieldCollection _fields;
        
        public ItemReferenceComboControl()
        {
            // The same handler methods are removed in Dispose; removal matches on target and
            // method, so new delegate instances there still unsubscribe.
            SelectionChanged += new SelectionChangedEventHandler(comboValue_SelectionChanged);
            TextChanged += new TextChangedEventHandler(comboValue_TextChanged);
            AddingFieldPart += new AddingPartHandler(comboValue_AddingFieldPart);
        }

        /// <summary>
        /// Gets or sets the item reference type.
        /// </summary>
        public string ItemReferenceType { get; set; }

                /// <summary>
        /// Gets or sets the related IFromReferenceEventItem object.
        /// </summary>
        /// <value>The related IFromReferenceEventItem object</value>
        public IFromReferenceEventItem FromReferenceEventItem { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the displayed value is a item reference.
        /// </summary>
        private bool IsItemReferenceSelected { get; set; }

        /// <summary>
        /// Gets or sets the Fields collection to get the item references based on the process type.
        /// </summary>
        public XmlFieldCollection Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
                // Setting Fields reloads the list immediately, so ItemReferenceType must be set
                // before Fields or the list is built for the wrong type.
                LoadCombo();
            }
        }

        /// <summary>
        /// Gets or sets the allowed field parts witch can be dragged to the control.
        /// </summary>
        public Func<K2FieldPart, bool> AllowedFieldPart { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregister the event handler.
                SelectionChanged -= new SelectionChangedEventHandler(comboValue_SelectionChanged);
                TextChanged -= new TextChangedEventHandler(comboValue_TextChanged);
                AddingFieldPart -= new AddingPartHandler(comboValue_AddingFieldPart);
            }

            base.Dispose(disposing);
        }

        private void comboValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any list selection counts as choosing an item reference.
            IsItemReferenceSelected = true;
        }

        private void comboValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text counts as an item reference only if it exactly equals one of the listed
            // names; anything else is stored as a plain value.
            IsItemReferenceSelected = Items.Cast<string>().Contains(K2Field.DesignTimeValue);
        }

        private bool comboValue_AddingFieldPart(object sender, K2FieldPart part)
        {
            // With no filter set every dragged part is accepted.
            return AllowedFieldPart == null ? true : AllowedFieldPart(part);
        }

        #region IDataControl members

        /// <summary>
        /// Saves the data. This is called when the user clicks Finish.
        /// </summary>
        public void SaveData()
        {
            if (FromReferenceEventItem != null)
            {
                // Set the item reference properties.
                FromReferenceEventItem.UseItemReference = IsItemReferenceSelected;
                // When no item reference is chosen the stored name is cleared so a stale reference
                // is not kept.
                FromReferenceEventItem.ItemReferenceName = IsItemReferenceSelected ? DesignTimeValue : string.Empty;
            }
        }

        /// <summary>
        /// Initializes the data. This is called when the user navigates to the page that the IDataControl is on.
        /// </summary>
        public void InitializeData()
        {
            // A null event item or one not using a reference leaves the displayed value untouched
            // and marks it as not a reference.
            if (FromReferenceEventItem != null && FromReferenceEventItem.UseItemReference)
            {
                IsItemReferenceSelected = true;

                SelectedValue = FromReferenceEventItem.ItemReferenceName;
            }
            else
            {
                IsItemReferenceSelected = false;
            }
        }

        /// <summary>
        /// Carries out final validation when the user clicks Next. 
        /// You should not add messages into ErrorProvider during this event.
        /// </summary>
        public void DoValidation()
        {
            BasePage page = this.GetParent<BasePage>();
            // An empty field fails validation and stops before the character check.
            if (K2Field.Parts.Count == 0)
            {
                page.ShowK2Error(this, Wizards.Resources.errorEmptyValue);
                page.IsValid = false;
                return;
            }

            // Illegal characters are checked only when the field holds literal values only; fields
            // with other part types skip this check.
            if (K2Field.IsOnlyValueTypes())
            {
                char[] illegalChars = { '"', '/', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>' };
                foreach (char c in illegalChars)
                {
                    // The first illegal character found reports a single error and stops.
                    if (K2Field.DesignTimeValue.Contains(c))
                    {
                        page.ShowK2Error(this, Wizards.Resources.errorValueCannotContainIllegalChars);
                        page.IsValid = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the resources of the control.
        /// </summary>
        public void InitializeResources() { }

        /// <summary>
        /// Returns an empty canvas.
        /// </summary>
        public Canvas ResourceCanvas { get { return new Canvas(); } }

        #endregion IDataControl members

        private void LoadCombo()
        {
            DesignTimeItemReferences itemReferences = new DesignTimeItemReferences(_fields);
            
            // Items are the reference names only, which is what TextChanged compares typed text
            // against.
            ItemsSource = itemReferences.GetItemReferences(ItemReferenceType).Select(i => i.ItemReferenceName);
        }

        internal void AddFieldPartFilter(params Type[] types)
        {
            this.AddFieldPartFilters(types);
        }
    }
}
