/*
 * Represents a state as a view model whose display name is fixed at construction. The base state
 * shows a resource string, a default state formats its name into another resource string, and any
 * other state shows its name unchanged.
 */
using System;
using SourceCode.Forms.Utilities;
using SourceCode.Workflow.Wizards.Forms.Resources;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    public class StateModel : ModelBase
    {
        public StateModel(Guid id, string name, bool isDefault, bool isBase)
            : base(id)
        {
            // Only the base state may have a null or empty name, because its display text never
            // uses the name.
            if (!isBase && string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            IsDefault = isDefault;
            IsBase = isBase;

            // Passes null because this override never touches the helper. It must run after the
            // properties are assigned, since it reads them.
            InitDisplayName(null);
        }

        public string Name { get; private set; }
        public bool IsDefault { get; private set; }
        private bool IsBase { get; set; }

        protected override void InitDisplayName(RuleHelper helper)
        {
            // Base is checked first, so a state flagged as both base and default shows the base
            // text.
            if (IsBase)
            {
                DisplayName = Strings.strBaseState;
            }
            else if (IsDefault)
            {
                DisplayName = string.Format(Strings.strDefaultState, Name);
            }
            else
                DisplayName = Name;
        }
    }
}
