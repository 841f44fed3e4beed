/*
 * Configures a succeeding rule from a single simple rule. At build time the rule is written into
 * the extender's configuration as a boolean field, and code files are loaded from disk when the
 * extender has a process but no files yet. The rule is created on first read, saved when present
 * and deep-copied on clone.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SimpleRules
{         
    public class SimpleSucceedingRule : SucceedingRule
    {
        private SimpleRule _rule;

        public SimpleSucceedingRule()
        {
            Extender = new WindowsWorkflowExtender();
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            // Uses the field rather than the getter, so a rule that was never created is passed as
            // null, which SimpleRuleFactory turns into the literal "true".
            Extender.Configuration["Rule"] = SimpleRuleFactory.CreateSimpleRuleField(_rule);
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            
            // Files load from disk only once a process exists and the code file list is empty, so
            // repeated preparation adds nothing twice.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                var resolver = new CodeFileResolver(Extender, @"SimpleRules.SimpleSucceedingRule\SucceedingRule");

                foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(file);
            }
        }
        
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // A rule with no expressions is still saved here, as long as it exists.
            if (_rule != null)
                content.SetProperty("Rule", _rule);
        }
        
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Rule"))
                Rule = content.GetPropertyAsPersistableObject("Rule") as SimpleRule;
        }

        public override T Clone<T>()
        {
            var rule = base.Clone<T>() as SimpleSucceedingRule;
            // A null rule is copied as null, and the copy's getter then creates an empty one on
            // first read.
            rule.Rule = _rule == null ? null : _rule.Clone<SimpleRule>();
            return rule as T;
        }

        public SimpleRule Rule
        {
            get
            {
                // The first read creates an empty rule and assigns it through the setter.
                if (_rule == null)
                {
                    Rule = new SimpleRule();
                }
                return _rule;
            }
            set { OnNotifyPropertyChanged("Rule", ref _rule, value); }
        }                
    }

    [K2ImageAttribute(typeof(SucceedingRuleImage))]
    public class SimpleSucceedingRulePropertyWizardDefinition : PropertyWizardDefinition
    {
        private K2Image _image;

        public SimpleSucceedingRulePropertyWizardDefinition()
        { }

        public SimpleSucceedingRulePropertyWizardDefinition(SourceCode.Configuration.PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard) { }
    }
}
