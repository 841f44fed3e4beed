/*
 * Defines the event counterpart of the conditional-outcome succeeding rule, built on
 * EventSucceedingRule. It holds a list-valued Outcomes field. That field is persisted and
 * deep-copied on Clone, then handed to the execution-core rule through the AssemblyExtender
 * configuration at build time.
 */
namespace SourceCode.Workflow.Design
{
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Shapes.Execution.Core;

    public class ConditionalOutcomeEventSucceedingRule : EventSucceedingRule
    {
        private K2Field _outcomes;

        public K2Field Outcomes
        {
            // The getter lazily creates an empty list field, so Outcomes is never null to callers.
            get { return _outcomes ?? (_outcomes = new K2Field() { IsList = true }); }
            set
            {
                // Any assigned field is forced into list mode before being stored.
                if (value != null)
                { value.IsList = true; }
                OnNotifyPropertyChanged("Outcomes", ref _outcomes, value);
            }
        }

        public ConditionalOutcomeEventSucceedingRule()
        {
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeEventSucceedingRule));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (_outcomes != null)
            { content.SetProperty("Outcomes", _outcomes); }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Outcomes"))
            {
                Outcomes = content.GetPropertyAsPersistableObject("Outcomes") as K2Field;
            }
        }

        public override T Clone<T>()
        {
            var copy = base.Clone<T>() as ConditionalOutcomeEventSucceedingRule;
            // When the source has no Outcomes yet, the copy keeps whatever base.Clone produced.
            if (copy != null && _outcomes != null)
            { copy.Outcomes = _outcomes.Clone<K2Field>(); }

            return copy as T;
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // The getter runs here, so an untouched rule still hands an empty list field to the
            // build.
            this.Extender.Configuration["Outcomes"] = Outcomes;
        }
    }
}
