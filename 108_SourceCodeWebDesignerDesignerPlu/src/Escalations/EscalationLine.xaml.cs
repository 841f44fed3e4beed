/*
 * Displays one escalation as a list row showing its name, its rule ("on" or "after") and its
 * action text, with a selection rectangle and hover animations. Update copies the Escalation's
 * fields into the text blocks. It runs in the constructor and whenever the Escalation property is
 * replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
    using StringResources = Resources;

    public partial class EscalationLine : UserControl
    {
        private Escalation _escalation;
        private bool _isSelected;

        public EscalationLine(Escalation escalation)
        {
            _escalation = escalation;
            // Update must follow InitializeComponent, because the named text blocks it writes are
            // only created there.
            InitializeComponent();
            this.Update();
            // Setting the property, not just the field, also collapses the selection rectangle
            // initially.
            this.IsSelected = false;
        }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                if (this._isSelected)
                {
                    this.SelectionRectangle.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SelectionRectangle.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ShowHover.Begin();
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            this.HideHover.Begin();
        }

        /// <summary>
        /// The check box drives IsSelected, but setting IsSelected in code does not change the
        /// check box.
        /// </summary>
        private void SelectedCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;
        }

        private void SelectedCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = false;
        }

        private void Update()
        {
            this.EscalationName.Text = _escalation.EscalationName;
            // An EscalateOn value of true shows Escalation_RuleOn; otherwise Escalation_RuleAfter
            // is shown.
            this.EscalationRule.Text = _escalation.EscalateOn ? StringResources.Escalation_RuleOn : StringResources.Escalation_RuleAfter;
            // The comparisons are case-sensitive. Any other type, including null, leaves the
            // action text empty.
            if (_escalation.EscalationType == "email")
            {
                this.EscalationAction.Text = StringResources.Escalation_ActionEmail;
            }
            else if (_escalation.EscalationType == "redirect")
            {
                this.EscalationAction.Text = StringResources.Escalation_ActionRedirect;
            }
            else if (_escalation.EscalationType == "expire")
            {
                this.EscalationAction.Text = StringResources.Escalation_ActionExpire;
            }
            else
            {
                this.EscalationAction.Text = string.Empty;
            }
        }

        public Escalation Escalation
        {
            get
            {
                return this._escalation;
            }
            set
            {
                // Only replacing the object refreshes the row; changes to fields of the same
                // Escalation instance stay invisible until this setter runs.
                this._escalation = value;
                this.Update();
            }
        }
    }
}
