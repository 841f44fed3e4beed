/*
 * Defines a line rule that holds one SimpleRule. At build time the rule becomes the extender's
 * "Rule" configuration entry, and the runtime code files are loaded from disk once. The rule is
 * created lazily, saved only when it has expressions, and deep-copied on clone.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;
using SourceCode.Framework.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SimpleRules
{
    public class SimpleLineRule : LineRule
    {
        #region Fields
        private SimpleRule _rule;
        #endregion

        #region Constructors
        public SimpleLineRule()
            : base()
        {
            //Change the Extender to a WindowsWorkflowExtender
            Extender = new WindowsWorkflowExtender();
        }
        #endregion // Constructors;

        #region Workflow Method Overrides (Protected)
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Reading Rule here creates an empty SimpleRule if none was set, so the "Rule" entry
            // is always written.
            Extender.Configuration["Rule"] = SimpleRuleFactory.CreateSimpleRuleField(Rule);
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Loads code files only when the extender belongs to a process and has none yet, so
            // repeated calls add nothing.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                CodeFileResolver _codeFileResolver = new CodeFileResolver(
                    Extender,
                    "SimpleRules.SimpleLineRule\\LineRule");
                foreach (CodeFile codeFile in _codeFileResolver.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(codeFile);
            }
        }

        #endregion // Workflow Method Overrides (Protected);

        #region PersistableObject Method Overrides (Protected)
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // A rule with no expressions is not saved; after loading, the getter supplies a new
            // empty rule in its place.
            if (_rule != null && _rule.Expressions.Count > 0)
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
            SimpleLineRule clone = base.Clone<T>() as SimpleLineRule;

            if (_rule != null)
                clone.Rule = _rule.Clone<SimpleRule>();

            return clone as T;
        }
        #endregion
        #region Properties
        public SimpleRule Rule
        {
            get
            {
                // Creates the rule through the setter, so the first read raises a change
                // notification for Rule.
                if (_rule == null)
                    Rule = new SimpleRule();

                return _rule;
            }
            set { OnNotifyPropertyChanged<SimpleRule>("Rule", ref _rule, value); }
        }
        #endregion
    }
}
