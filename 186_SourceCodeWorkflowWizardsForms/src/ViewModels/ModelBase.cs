using System;
using SourceCode.Forms.Utilities;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    /// <summary>
    /// Base of the wizard's item view models (rules, actions, conditions, states and view instances):
    /// the item's ID, the display name each model derives (most of them from a RuleHelper), and a
    /// description shown as the tooltip.
    /// </summary>
    public abstract class ModelBase : ViewModelBase
    {
        private string _displayName;
        private string _description;

        protected ModelBase(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; private set; }

        /// <summary>
        /// The rule helper the display name was taken from, kept by the models that use one.
        /// </summary>
        public RuleHelper RuleHelper { get; protected set; }

        public string DisplayName
        {
            get { return _displayName; }
            protected set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string Description
        {
            get { return _description; }
            protected set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Sets DisplayName (and what else the model shows) for the wrapped item.
        /// </summary>
        protected abstract void InitDisplayName(RuleHelper helper);

        /// <summary>
        /// The rule combo boxes show their items without a display member path, so an item shows as its display name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
