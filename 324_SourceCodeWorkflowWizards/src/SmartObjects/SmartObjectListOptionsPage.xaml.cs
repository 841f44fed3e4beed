/*
 * Wizard page where the user chooses whether a SmartObject return yields one item or the whole
 * collection. For a single item the choices are first, last, an index, or max/min for sortable
 * types, and an optional sort direction and property can also be set. OnSetPluginContext fills the
 * sort-property list from the returns, and OnActivate rebuilds the single-item choices and
 * restores saved settings from the wizard's SmartObjectFieldPart. OnValidate checks the index
 * entry, and OnDeactivate writes the control state back into that same field part. Radio, check
 * box and combo box handlers enable or disable the dependent controls so they follow the chosen
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Controls.Workflow;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
    /// <summary>
    /// Interaction logic for SmartObjectListOptionsPage.xaml
    /// </summary>
    public partial class SmartObjectListOptionsPage
    {

        /// <summary>
        /// Set on the first OnActivate; OnValidate refuses a page that was never shown when no list
        /// options have been stored yet.
        /// </summary>
        private bool _hasActivated;

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartObjectListOptionsPage()
        {
            InitializeComponent();

            //
            // Set up Titlebar and Infobar texts
            //
            TitleBarContent = Resource.SmartObjectListOptionsPageHeader;
            InfoBarContent = Resource.SmartObjectListOptionsPageDescription;
        }

        /// <summary>
        /// executed before a page is displayed
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Everything below reads the wizard's SmartObjectFieldPart, so nothing is restored
            // when the wizard is another type or has no field part.
            if (SmartObjectWizard != null && SmartObjectWizard.SmartObjectFieldPart != null)
            {


                // The choices are rebuilt on each activation because Max and Min depend on the
                // currently selected return; the fixed order First, Last, Index puts Index at
                // position 2, which ToggleSingleItems relies on.
                cboSingleItem.Items.Clear();
                cboSingleItem.Items.Add(Resource.SingleItemFirstOption);
                cboSingleItem.Items.Add(Resource.SingleItemLastOption);
                cboSingleItem.Items.Add(Resource.SingleItemIndexOption);

                Return selectedReturn = GetSelectedReturn();
                if (selectedReturn != null)
                {
                    // Only DateTime, Decimal, Number and Time returns get Max and Min, so the list
                    // holds either 3 or 5 entries; a Memo return, or a type text that does not
                    // parse, gets 3.
                    if (IsMinMaxType(GetPropertyType(selectedReturn.Type)))
                    {
                        cboSingleItem.Items.Add(Resource.SingleItemMax);
                        cboSingleItem.Items.Add(Resource.SingleItemMin);
                    }
                }

                //
                // Set the selected option
                //
                cboSingleItem.SelectedIndex = 0;

                // Index 0 selected just above makes First the fallback whenever SetOption below
                // gets an option it has no case for.
                var singleItemFieldPart = SmartObjectWizard.SmartObjectFieldPart;

                //
                // OrderBy
                //
                if (singleItemFieldPart.OrderBy.HasValue)
                {
                    // A stored direction re-enables and checks the order box; the matching radio
                    // is set, and the property is found by comparing each item's Tag, the property
                    // Name, with the saved name.
                    chkOrder.IsEnabled = true;
                    chkOrder.IsChecked = true;
                    if (singleItemFieldPart.OrderBy.Value == OrderByDirection.ASC)
                    {
                        radAscending.IsChecked = true;
                    }
                    else if (singleItemFieldPart.OrderBy.Value == OrderByDirection.DESC)
                    {
                        radDescending.IsChecked = true;
                    }
                    foreach (ComboBoxItem item in cboProperty.Items)
                    {
                        // Items get their Tag in OnSetPluginContext; if the list is empty or no
                        // Tag matches, the property selection is left unchanged.
                        if (item.Tag != null && item.Tag.ToString().Equals(singleItemFieldPart.OrderByPropertyName, StringComparison.CurrentCulture))
                        {
                            cboProperty.SelectedItem = item;
                            break;
                        }

                    }
                }

                //
                // ListOptions
                //
                if (singleItemFieldPart.IsListOptionsSet == false || singleItemFieldPart.SingleItemOption != SingleItemOption.Collection)
                {
                    //
                    // Set up Single item option
                    //
                    radSingle.IsChecked = true;
                    // A stored Max or Min cannot be shown while the current return offers only 3
                    // choices, so First is selected instead; for example, a saved Max with a Memo
                    // return becomes First.
                    if ((singleItemFieldPart.SingleItemOption == SingleItemOption.Max ||
                        singleItemFieldPart.SingleItemOption == SingleItemOption.Min) && cboSingleItem.Items.Count < 5)
                    {
                        SetOption(SingleItemOption.First);
                    }
                    else
                    {
                        // When no options were stored yet, the option is passed as is; Collection
                        // has no case in SetOption, so First stays selected.
                        SetOption(singleItemFieldPart.SingleItemOption);
                    }
                    if (singleItemFieldPart.SingleItemOption == SingleItemOption.Index)
                    {
                        // The saved index field, typed text or a context field, is restored only
                        // for the Index option.
                        txtIndex.K2Field = singleItemFieldPart.SingleItemIndex;
                    }
                }
                else
                {
                    // Reached only when options were stored and the stored option is Collection.
                    radReturnAll.IsChecked = true;
                }
            }

            if (!_hasActivated)
            {
                _hasActivated = true;
            }

            return true;
        }

        /// <summary>
        /// executed before the next page is displayed
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            // A page that was never activated has unrestored controls, so it fails validation
            // unless options were stored earlier.
            if (!_hasActivated && SmartObjectWizard.SmartObjectFieldPart.IsListOptionsSet == false)
            {
                return false;
            }

            bool valid = true;
            // Index checks run only in single-item mode with an entry chosen; every other state is
            // valid.
            if (radSingle.IsChecked == true && cboSingleItem.SelectedIndex > -1)
            {
                SingleItemOption option = GetOption(cboSingleItem.SelectedItem.ToString());
                if (option == SingleItemOption.Index)
                {
                    if (txtIndex.IsEmpty)
                    {
                        //
                        // We need a value
                        //
                        ShowK2Error(txtIndex, Resource.ErrorMessageSpecifyIndexValue);
                        valid = false;
                    }
                    else if (txtIndex.K2Field != null)
                    {
                        // With no field parts the entry is typed text: the text of each
                        // ValueTypePart is joined and must parse as a 64-bit integer, so "12"
                        // passes while "1.5" or "abc" fails.
                        if (txtIndex.FieldPartCount == 0)
                        {
                            //
                            // Need to check if this value is supported in the index of the SmartObject
                            // Loop through the text parts
                            // Consolidate all of the content into a string to check against the value
                            //
                            StringBuilder text = new StringBuilder();
                            foreach (K2FieldPart part in txtIndex.K2Field.Parts)
                            {
                                if (part is ValueTypePart)
                                {
                                    text.Append(part.Text);
                                }
                            }
                            //
                            // Validate the string
                            //
                            long temp = 0;
                            if (!Int64.TryParse(text.ToString(), out temp))
                            {
                                ShowK2Error(txtIndex, "Please enter a whole number for the index value");
                                valid = false;
                            }
                        }
                        else if (txtIndex.FieldPartCount == 1)
                        {
                            //
                            // Check to see if this is a number type data field
                            //
                            Type type = txtIndex.K2Field.Parts[0].ValueType;
                            // A single field part is accepted only when its value type is Int32 or
                            // Int64.
                            if (type != typeof(Int32) && type != typeof(Int64))
                            {
                                ShowK2Error(txtIndex, "Please add a Number type field");
                                valid = false;
                            }
                        }
                        else
                        {
                            //
                            // Need to check if this value is supported in the index of the SmartObject
                            // Can't support mixed fields
                            //
                            ShowK2Error(txtIndex, "Index cannot be mixed fields.  Please type a number value or select a Number type field");
                            // Two or more parts mean fields and text are mixed, which is always
                            // rejected.
                            valid = false;
                        }
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// executed to notify that page is switching and needs to be NoActive
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // Copies the control state into the shared field part and returns true in all cases,
            // so no input is checked here.
            SmartObjectFieldPart singleItemFieldPart = SmartObjectWizard.SmartObjectFieldPart;
            if (chkOrder.IsChecked == true)
            {
                if (radAscending.IsChecked == true)
                {
                    singleItemFieldPart.OrderBy = OrderByDirection.ASC;
                }
                else if (radDescending.IsChecked == true)
                {
                    singleItemFieldPart.OrderBy = OrderByDirection.DESC;
                }
                if (cboProperty.SelectedIndex > -1)
                {
                    ComboBoxItem item = (ComboBoxItem)cboProperty.SelectedItem;
                    // The property Name kept in Tag is saved; Content, the display name, is used
                    // only when an item has no Tag.
                    singleItemFieldPart.OrderByPropertyName = item.Tag != null ? item.Tag.ToString() : item.Content.ToString();
                }
            }
            else
            {
                // Turning sorting off clears the direction but leaves OrderByPropertyName as it
                // was.
                singleItemFieldPart.OrderBy = null;
            }

            //
            // ListOptions
            //
            if (radSingle.IsChecked == true)
            {
                // Single mode marks options as set and not a list; the option, read back from the
                // combo box text, is stored only while cboProperty has a selection, and the index
                // field only for Index.
                singleItemFieldPart.IsListOptionsSet = true;
                singleItemFieldPart.IsList = false;

                if (cboProperty.SelectedIndex > -1)
                {
                    singleItemFieldPart.SingleItemOption = GetOption(cboSingleItem.SelectedItem.ToString());

                    if (singleItemFieldPart.SingleItemOption == SingleItemOption.Index)
                    {
                        singleItemFieldPart.SingleItemIndex = txtIndex.K2Field;
                    }
                }
            }
            // Return all stores Collection and clears any saved index, so the next activation
            // checks the return-all radio.
            if (radReturnAll.IsChecked == true)
            {
                singleItemFieldPart.IsList = true;

                singleItemFieldPart.SingleItemOption = SingleItemOption.Collection;
                singleItemFieldPart.SingleItemIndex = null;
                singleItemFieldPart.IsListOptionsSet = true;
            }
            return true;
        }

        /// <summary>
        /// Selects the combo entry whose text matches the option; Collection has no case and leaves
        /// the selection unchanged.
        /// </summary>
        private void SetOption(SingleItemOption option)
        {
            switch (option)
            {
                case SingleItemOption.First:
                    cboSingleItem.SelectedValue = Resource.SingleItemFirstOption;
                    break;
                case SingleItemOption.Index:
                    cboSingleItem.SelectedValue = Resource.SingleItemIndexOption;
                    break;
                case SingleItemOption.Last:
                    cboSingleItem.SelectedValue = Resource.SingleItemLastOption;
                    break;
                case SingleItemOption.Max:
                    cboSingleItem.SelectedValue = Resource.SingleItemMax;
                    break;
                case SingleItemOption.Min:
                    cboSingleItem.SelectedValue = Resource.SingleItemMin;
                    break;
            }
        }

        /// <summary>
        /// Maps the displayed text back to an option by comparing it with the same resource strings
        /// used to fill the list; any unmatched text becomes Collection.
        /// </summary>
        private SingleItemOption GetOption(string text)
        {
            if (text == Resource.SingleItemFirstOption) return SingleItemOption.First;
            if (text == Resource.SingleItemIndexOption) return SingleItemOption.Index;
            if (text == Resource.SingleItemLastOption) return SingleItemOption.Last;
            if (text == Resource.SingleItemMax) return SingleItemOption.Max;
            if (text == Resource.SingleItemMin) return SingleItemOption.Min;
            return SingleItemOption.Collection;
        }

        /// <summary>
        /// on initialize
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            //
            // Hook up the list options events
            //
            radSingle.Checked += new RoutedEventHandler(radSingle_Checked);
            radSingle.Unchecked += new RoutedEventHandler(radSingle_Unchecked);
            radReturnAll.Checked += new RoutedEventHandler(radReturnAll_Checked);
            chkOrder.Checked += new RoutedEventHandler(chkOrder_Checked);
            chkOrder.Unchecked += new RoutedEventHandler(chkOrder_Unchecked);

            //
            // Hook up the add Context button
            //
            txtIndex.ContextBrowserButton = btnContext;
            // txtIndex starts disabled; ToggleSingleItems changes it only while the Index entry is
            // selected.
            txtIndex.IsEnabled = false;
            chkOrder.IsChecked = false;
            // The handlers are already hooked, so if this changes the state, radSingle_Checked
            // runs, enabling the single-item controls and clearing radReturnAll.
            radSingle.IsChecked = true;
            // Called directly so the order-by controls start disabled even if setting IsChecked to
            // false raised no Unchecked event.
            ToggleOrderByElements(false);
            // The selection handler is attached last, after the initial control states are set.
            cboSingleItem.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cboSingleItem_SelectionChanged);
            base.OnInitialized(e);
        }

        /// <summary>
        /// Returns the first return marked IsSelected, in the dictionary's key order, or null when
        /// none is selected.
        /// </summary>
        private Return GetSelectedReturn()
        {
            foreach (string key in SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Keys)
            {
                var returnProp = SmartObjectWizard.SmartObjectFieldPart.Properties.Returns[key];
                if (returnProp.IsSelected)
                {
                    return returnProp;
                }
            }
            return null;
        }

        private PropertyType GetPropertyType(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Enum.Parse here is case-sensitive: "Number" gives Number, while "number",
                    // unknown text, or an empty or null string gives Unknown, since the parse
                    // exception is swallowed.
                    PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), value);
                    return type;
                }
                catch
                {
                }
            }

            return PropertyType.Unknown;
        }

        private bool IsMinMaxType(PropertyType type)
        {
            // True only for DateTime, Decimal, Number and Time, whose values Max and Min can
            // compare; every other value, listed or not, gives false.
            switch (type)
            {
                case PropertyType.DateTime:
                case PropertyType.Decimal:
                case PropertyType.Number:
                case PropertyType.Time:
                    return true;
                case PropertyType.Memo:
                case PropertyType.File:
                case PropertyType.YesNo:
                case PropertyType.Image:
                case PropertyType.Guid:
                case PropertyType.HyperLink:
                case PropertyType.Hyperlink:
                case PropertyType.MultiValue:
                case PropertyType.Structure:
                case PropertyType.Unknown:
                default:
                    return false;
            }
        }

        protected override void OnSetPluginContext()
        {
            // Gives txtIndex the host's object browser context when a host exists. It then adds
            // one cboProperty item per return, showing DisplayName and keeping Name in Tag, and
            // selects the first item when any exist.
            if (Wizard != null && Wizard.Host != null)
            {
                txtIndex.PluginContext = Wizard.Host.GetObjectBrowserContext();
            }
            foreach (string key in SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Keys)
            {
                var returnProp = SmartObjectWizard.SmartObjectFieldPart.Properties.Returns[key];
                var item = new ComboBoxItem();
                item.Content = returnProp.DisplayName;
                item.Tag = returnProp.Name;
                cboProperty.Items.Add(item);
            }
            if (cboProperty.Items.Count > 0)
            {
                cboProperty.SelectedIndex = 0;
            }
            base.OnSetPluginContext();
        }

        private void ToggleSingleItems(bool enabled)
        {
            cboSingleItem.IsEnabled = enabled;
            // Index 2 is the Index entry in the order OnActivate adds items, so txtIndex is
            // toggled only while Index is chosen; btnContext is toggled in every case.
            if (cboSingleItem.SelectedIndex == 2)
            {
                txtIndex.IsEnabled = enabled;
            }
            btnContext.IsEnabled = enabled;
        }

        private void ToggleOrderByElements(bool enabled)
        {
            radAscending.IsEnabled = enabled;
            radDescending.IsEnabled = enabled;
            cboProperty.IsEnabled = enabled;
            if (enabled)
            {
                // The required marker is dimmed to half opacity while sorting is off.
                requiredVisual.Opacity = 1;
            }
            else
            {
                requiredVisual.Opacity = .5;
            }
        }

        private void cboSingleItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSingleItem.SelectedIndex > -1)
            {
                // The index text box and its context button are usable only while the Index entry
                // is selected.
                if (cboSingleItem.SelectedItem.ToString().Equals(Resource.SingleItemIndexOption))
                {
                    txtIndex.IsEnabled = true;
                    btnContext.IsEnabled = true;
                }
                else
                {
                    txtIndex.IsEnabled = false;
                    btnContext.IsEnabled = false;
                }
            }
        }
        private void radSingle_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleSingleItems(false);
        }

        private void radSingle_Checked(object sender, RoutedEventArgs e)
        {
            ToggleSingleItems(true);
            // radSingle and radReturnAll clear each other through these handlers, so checking one
            // unchecks the other.
            radReturnAll.IsChecked = false;
        }

        private void radReturnAll_Checked(object sender, RoutedEventArgs e)
        {
            radSingle.IsChecked = false;
        }

        private void chkOrder_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleOrderByElements(false);
        }

        private void chkOrder_Checked(object sender, RoutedEventArgs e)
        {
            ToggleOrderByElements(true);
        }

        private SmartObjectEventWizard SmartObjectWizard
        {
            // Null when Wizard is not a SmartObjectEventWizard; OnActivate checks for that, the
            // other overrides do not.
            get { return Wizard as SmartObjectEventWizard; }
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (radSingle != null)
                {
                    // Removing a new delegate instance detaches the handler hooked in
                    // OnInitialized, since delegates compare equal by target and method.
                    radSingle.Checked -= new RoutedEventHandler(radSingle_Checked);
                    radSingle.Unchecked -= new RoutedEventHandler(radSingle_Unchecked);
                }

                if (radReturnAll != null)
                {
                    radReturnAll.Checked -= new RoutedEventHandler(radReturnAll_Checked);
                }

                if (chkOrder != null)
                {
                    chkOrder.Checked -= new RoutedEventHandler(chkOrder_Checked);
                    chkOrder.Unchecked -= new RoutedEventHandler(chkOrder_Unchecked);
                }

                if (txtIndex != null)
                {
                    // The index text box is disposed together with the page.
                    txtIndex.Dispose();
                }

            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
