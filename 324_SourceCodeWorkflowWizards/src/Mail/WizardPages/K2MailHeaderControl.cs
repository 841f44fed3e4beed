using System;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.Mail.WizardPages
{
    /// <summary>
    /// One address row of the address page: a check box that selects the row, the kind of address
    /// and the text box that holds it. The page keeps the row's AddressItem in its Tag.
    /// </summary>
    public class K2MailHeaderControl : UserControl
    {
        private readonly CheckBox _selected = new CheckBox();

        public K2MailHeaderControl()
        {
            ComboBox = new ComboBox { Width = 80, ItemsSource = Enum.GetNames(typeof(MailEventItem.eAddressType)), SelectedIndex = 0 };
            K2TextBox = new K2TextBox { MinWidth = 200 };
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(_selected);
            row.Children.Add(ComboBox);
            row.Children.Add(K2TextBox);
            Content = row;
        }

        /// <summary>
        /// A row that shows the given address and its kind.
        /// </summary>
        public K2MailHeaderControl(K2Field field, MailEventItem.eAddressType addressType) : this()
        {
            K2TextBox.K2Field = field;
            ComboBox.SelectedItem = addressType.ToString();
        }

        public AddressItem AddressItem { get; set; }

        public ComboBox ComboBox { get; private set; }

        public K2TextBox K2TextBox { get; private set; }

        public bool IsSelected
        {
            get { return _selected.IsChecked == true; }
        }

        public MailEventItem EventItem { get; set; }

        public IWizardHostService WizardHost { get; set; }

        public MailWizardDefinition WizardDefinition { get; set; }

        public PropertyWizard Wizard { get; set; }

        /// <summary>
        /// Gives the text box the context of the wizard it runs in.
        /// </summary>
        public void InitializeK2()
        {
            if (Wizard != null)
                Shared.AddContextService(K2TextBox, Wizard);
            else
                Shared.AddContextService(K2TextBox, WizardHost);
        }
    }
}
