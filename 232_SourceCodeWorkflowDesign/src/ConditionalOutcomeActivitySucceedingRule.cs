/*
 * Defines a design-time succeeding rule for activities that holds a list-valued Outcomes field. It
 * persists that field, deep-copies it on Clone, and at build time passes it to the execution-core
 * rule through the AssemblyExtender configuration.
 */
namespace SourceCode.Workflow.Design
{
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Shapes.Execution.Core;

    public class ConditionalOutcomeActivitySucceedingRule : SucceedingRule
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

        public ConditionalOutcomeActivitySucceedingRule()
        {
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeActivitySucceedingRule));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Only written once the field exists; a rule whose Outcomes was never read or set
            // saves nothing extra.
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
            var copy = base.Clone<T>() as ConditionalOutcomeActivitySucceedingRule;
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
