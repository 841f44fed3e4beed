/*
 * Defines a design-time line rule for conditional outcomes that adds no settings of its own. Every
 * override simply defers to the LineRule base. The constructor and OnLoad bind it to the
 * execution-core ConditionalOutcomeLineRule type through an AssemblyExtender.
 */
namespace SourceCode.Workflow.Design
{
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Shapes.Execution.Core;

    public class ConditionalOutcomeLineRule : LineRule
    {
        public ConditionalOutcomeLineRule()
        {
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeLineRule));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // The extender is recreated after base.OnLoad, so a loaded rule is bound to the same
            // execution type as a newly constructed one.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeLineRule));
        }

        public override T Clone<T>()
        {
            var copy = base.Clone<T>() as ConditionalOutcomeLineRule;
            return copy as T;
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
        }
    }
}
