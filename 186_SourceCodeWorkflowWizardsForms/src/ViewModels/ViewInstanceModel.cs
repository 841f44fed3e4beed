/*
 * Pairs a forms ViewInstance with an ID and a caller-supplied display name. InitDisplayName does
 * nothing, so the name given to the constructor is the one shown.
 */
using System;
using SourceCode.Forms.Client;
using SourceCode.Forms.Utilities;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    public class ViewInstanceModel : ModelBase
    {
        public ViewInstanceModel(Guid id, ViewInstance instance, string displayName)
            : base(id)
        {
            ViewInstance = instance;
            DisplayName = displayName;
        }

        public ViewInstance ViewInstance { get; private set; }

        public Guid InstanceID
        {
            get { return ViewInstance.Guid; }
        }

        protected override void InitDisplayName(RuleHelper helper)
        {
        }
    }
}
