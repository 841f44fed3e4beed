/*
 * Defines a design-time preceding rule that terminates with a string reason. It persists the
 * reason only when it is non-empty and deep-copies it on Clone. At build time it passes the reason
 * to the execution-core TerminatePrecedingRule through the AssemblyExtender configuration, and it
 * also disposes the field with the rule.
 */
namespace SourceCode.Workflow.Design
{
    using System;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Shapes.Properties;
    using SourceCode.Workflow.Shapes.Execution.Core;

    public class TerminatePrecedingRule : PrecedingRule
    {
        private K2Field _terminationReason;

        public K2Field TerminationReason
        {
            // The getter lazily creates an empty field typed as string, so callers never get null.
            get { return _terminationReason ?? (_terminationReason = new K2Field() { ValueType = typeof(string) }); }
            set
            {
                // Any assigned field is coerced to a string value type.
                if (value != null)
                { value.ValueType = typeof(string); }
                OnNotifyPropertyChanged("TerminationReason", ref _terminationReason, value);
            }
        }


        public TerminatePrecedingRule()
        {
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.TerminatePrecedingRule));
            // Clears the modified flag after the extender is assigned, so a newly built rule
            // starts out unmodified.
            SetModified(false);
        }

        public override T Clone<T>()
        {
            var copy = base.Clone<T>() as TerminatePrecedingRule;
            // A copy that does not cast to this type ends the method with null.
            if (copy == null)
            { return null; }

            if (_terminationReason != null)
            { copy.TerminationReason = _terminationReason.Clone<K2Field>(); }

            return copy as T;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The getter is used here, so an empty field is created first when none exists, and
            // then disposed.
            TerminationReason.Dispose();
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null or empty reasons are not written; on load the missing entry leaves the field
            // null, and the getter supplies a new empty field.
            if (!K2Field.IsNullOrEmpty(_terminationReason))
            { content.SetProperty("TerminationReason", _terminationReason); }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // The extender is recreated after base.OnLoad, matching the binding set in the
            // constructor.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.TerminatePrecedingRule));

            if (content.HasProperty("TerminationReason"))
            {
                TerminationReason = content.GetPropertyAsPersistableObject("TerminationReason") as K2Field;
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Reading the property here ensures the build always receives a field, even an empty
            // one.
            this.Extender.Configuration["TerminationReason"] = TerminationReason;
        }
    }
}
