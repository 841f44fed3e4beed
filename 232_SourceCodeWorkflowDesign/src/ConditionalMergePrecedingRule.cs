/*
 * Defines the design-time rule that makes a step wait on a conditional merge back from a split
 * step. It keeps a boolean merge condition, a reference to the split activity and an
 * expire-active-paths flag. It persists them through OnSave and OnLoad and deep-copies them in
 * Clone. At build time it flattens them into the AssemblyExtender configuration consumed by the
 * execution-side rule of the same name. Validation adds an error when no split activity has been
 * chosen.
 */
namespace SourceCode.Workflow.Design
{
    using System;
    using SourceCode.Framework;
    using SourceCode.Framework.Collections;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Shapes.Properties;
    using SourceCode.Workflow.Shapes.Execution.Core;

    public class ConditionalMergePrecedingRule : PrecedingRule
    {
        /// <summary>
        /// Backing field for MergeRule; it stays null until the getter or setter first touches it,
        /// which lets OnSave and Clone skip an untouched rule.
        /// </summary>
        private K2Field _mergeRule;
        private Activity _splitActivity;
        private bool _expireActivePaths;

        public K2Field MergeRule
        {
            // Lazily creates an empty condition field typed as bool, so callers never see null
            // from this getter.
            get { return _mergeRule ?? (_mergeRule = new K2Field() { ValueType = typeof(bool) }); }
            set
            {
                // Any assigned field is coerced to a bool value type, whatever type it carried
                // before.
                if (value != null)
                { value.ValueType = typeof(bool); }
                OnNotifyPropertyChanged("MergeRule", ref _mergeRule, value);
            }
        }

        public Activity SplitActivity
        {
            get { return _splitActivity; }
            set { OnNotifyPropertyChanged("SplitActivity", ref _splitActivity, value, true); }
        }

        public bool ExpireActivePaths
        {
            get { return _expireActivePaths; }
            set
            {
                OnNotifyPropertyChanged("ExpireActivePaths", ref _expireActivePaths, value);
            }
        }

        public ConditionalMergePrecedingRule()
        {
            // Binds this design-time rule to the execution-core rule type whose configuration is
            // filled in PrepareConfigurationForBuild.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalMergePrecedingRule));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);            
            if (_mergeRule != null)
            { content.SetProperty("MergeRule", _mergeRule); }
            // The split activity is stored as a reference to an existing activity, not as an
            // embedded copy.
            if (_splitActivity != null)
            { content.SetPropertyAsReference("SplitActivity", _splitActivity); }
            content.SetProperty("ExpireActivePaths", _expireActivePaths);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // The extender is rebuilt after base.OnLoad, so a loaded rule points at the execution
            // type just as a newly constructed one does.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalMergePrecedingRule));

            if (content.HasProperty("MergeRule"))
            {
                MergeRule = content.GetPropertyAsPersistableObject("MergeRule") as K2Field;
            }
            if (content.HasProperty("SplitActivity"))
            {
                // Unlike the other properties, SplitActivity is not read into the field here; only
                // its reference is registered with the content.
                content.RegisterReferenceProperty("SplitActivity");
            }
            if (content.HasProperty("ExpireActivePaths"))
            {
                ExpireActivePaths = content.GetPropertyAsBoolean("ExpireActivePaths");
            }
        }

        public override T Clone<T>()
        {
            // base.Clone produces the copy; only MergeRule is deep-cloned and ExpireActivePaths
            // copied here, and a null copy passes straight through as null.
            var copy = base.Clone<T>() as ConditionalMergePrecedingRule;
            if (copy != null)
            {
                if (_mergeRule != null)
                { copy.MergeRule = _mergeRule.Clone<K2Field>(); }
                
                copy.ExpireActivePaths = _expireActivePaths;
            }

            return copy as T;
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            this.Extender.Configuration["MergeRule"] = MergeRule;
            // With no split activity the name is an empty string; otherwise the activity's Name is
            // passed by value.
            this.Extender.Configuration["SplitActivityName"] = SplitActivity == null ? new K2Field(new ValueTypePart(string.Empty)) : new K2Field(new ValueTypePart(SplitActivity.Name)) ;
            // bool.ToString gives "True" or "False", so lower-casing yields "true" or "false"; for
            // example, true becomes the field value "true" typed as bool.
            this.Extender.Configuration["ExpireActivePaths"] = new K2Field(new ValueTypePart(_expireActivePaths.ToString().ToLower())) { ValueType = typeof(bool) };
        }

        protected override ValidationErrorCollection Validate()
        {
            var baseValidationErrors = base.Validate();
            if (SplitActivity == null)
            {
                // The error message is formatted with the DisplayName of the rule's Parent.
                baseValidationErrors.Add(new ValidationError(String.Format(Resources.ex_ConditionalMergePrecedingRule_NoSplitStepConfigured, this.Parent.DisplayName)));
            }
            return baseValidationErrors;
        }
    }
}
