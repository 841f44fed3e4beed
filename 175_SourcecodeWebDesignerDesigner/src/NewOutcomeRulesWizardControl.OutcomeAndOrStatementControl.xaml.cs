using System;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// the outcome And - Or logical operator selection control
    /// </summary>
    public partial class OutcomeAndOrStatementControl : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// The rule is held until Dispose so its PropertyChanged subscription can be removed.
        /// </summary>
        Rule _rule;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OutcomeAndOrStatementControl"/> class.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public OutcomeAndOrStatementControl(Rule rule)
        {
            _rule = rule;
            _rule.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_rule_PropertyChanged);

            // Required to initialize variables
            InitializeComponent();

            // The selected text is set before the items are added; 1 maps to And and 2 to Or, and
            // any other value leaves nothing selected.
            switch (_rule.PreceedingOperator)
            {
                case 1:
                    OperatorCombo.SelectedItemText = "And";
                    break;
                case 2:
                    OperatorCombo.SelectedItemText = "Or";
                    break;
            }

            // The item data 1 and 2 must match the PreceedingOperator values used in the switch
            // above.
            OperatorCombo.AddItem(global::Sourcecode.WebDesigner.Designer.Resources.OutcomeOperator_And, 1);
            OperatorCombo.AddItem(global::Sourcecode.WebDesigner.Designer.Resources.OutcomeOperator_Or, 2);

            // Subscribed after the initial selection so setting it does not write back to the
            // rule.
            OperatorCombo.Selected += new EventHandler(OperatorCombo_Selected);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the Selected event of the OperatorCombo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void OperatorCombo_Selected(object sender, EventArgs e)
        {
            // The cast assumes every item's data is a boxed int, as added in the constructor.
            _rule.PreceedingOperator = (int)OperatorCombo.SelectedItemData;
        }
        /// <summary>
        /// Handles the PropertyChanged event of the _rule control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SourceCode.WebDesigner.Designer.ObjectModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void _rule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PreceedingOperator":
                    break;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_rule != null)
            {
                // A new delegate to the same method removes the earlier subscription, because
                // delegates compare by target and method.
                _rule.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_rule_PropertyChanged);
                _rule = null;
            }
        }

        #endregion
    }
}
