/*
 * Configures a preceding rule that waits on a set of activities and evaluates a simple rule. At
 * build time it writes three things into the extender's configuration: the rule as a boolean
 * field, the waited-for activity names as a string list, and a WorkflowState XML field. It also
 * loads code files from disk when none are present. The rule and the wait-for list are created on
 * first access, saved only when non-empty and deep-copied on clone, and WaitForActivity entries
 * store their activity as a reference.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SimpleRules
{
    public class SimplePrecedingRule : PrecedingRule
    {
        private SimpleRule _rule;
        private PersistableObjectList<WaitForActivity> _waitForActivities;

        public SimplePrecedingRule()
        {
            // Resets the modified state after the extender is assigned, so a freshly constructed
            // rule starts unmodified.
            Extender = new WindowsWorkflowExtender();
            SetModified(false);
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Rule is read through its getter, so an empty rule is created if none exists, and
            // SimpleRuleFactory turns an empty rule into the literal "true".
            Extender.Configuration["Rule"] = SimpleRuleFactory.CreateSimpleRuleField(Rule);
            Extender.Configuration["WaitForActivities"] = CreateWaitForList();
            Extender.Configuration["WorkflowState"] =
                new K2Field(new XmlFieldPart("Process", "WorkflowState"));
        }

        private K2Field CreateWaitForList()
        {
            // For example, waiting on activities named A and B gives a string list field with two
            // value parts, "A" then "B".
            var k2Field = new K2Field {IsList = true, ValueType = typeof (string)};
            foreach (WaitForActivity waitFor in WaitForActivities)
                k2Field.Parts.Add(new ValueTypePart(waitFor.Activity.Name));

            return k2Field;
        }

        private SimpleRule CreateMergeRule()
        {
            var simpleRule = new SimpleRule();
            
            // Assumes the parent is an Activity, since its Name fills the first predicate of each
            // XPath.
            var activity = Parent as Activity;
            
            for (int i = 0; i < WaitForActivities.Count; i++)
            {
                Activity waitForActivity = WaitForActivities[i].Activity;

                // Selects the names of entries for the waited-for activity, within this activity's
                // finished list, whose FinishCount is above zero.
                string xPath = string.Format(
                                    "WorkflowState/Activities/Activity[@Name='{0}']" +
                                    "/PrecedingRule/FinishedActivities/Activity" +
                                    "[@Name='{1}' and @FinishCount > '0']/@Name",
                                                activity.Name, waitForActivity.Name);

                var xmlPart = new XmlFieldPart("Process", "WorkflowState", xPath) {IsList = true};

                var field = new K2Field(xmlPart) {IsList = true};
                var valueExp = new ValueExpression(field);

                // The count of those matches is compared with 1, so the check passes once the
                // activity has finished at least once.
                var mathExp = new MathimaticalExpression(MathimaticalOperation.Count, valueExp, typeof (int));

                var comparison = new ComparisonExpression(
                                                                    mathExp,
                                                                    ComparisonOperator.GreaterThanOrEqual,
                                                                    new ValueExpression(1));
                simpleRule.Expressions.Add(new ExpressionLevelPair(comparison));
                
                // And is placed only between entries, so two activities give three pairs:
                // comparison, And, comparison, all at level 0.
                if (i < WaitForActivities.Count - 1)
                {
                    simpleRule.Expressions.Add(new ExpressionLevelPair(LogicalOperator.And));
                }                
            }
            
            return simpleRule;
        }
        
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Files are read from disk only once a process is attached and no code files exist, so
            // repeated preparation does not add them twice.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                var resolver = new CodeFileResolver(Extender,
                                        @"SimpleRules.SimplePrecedingRule\PrecedingRule");

                foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(file);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // An empty rule or an empty wait list is not written; after loading, the getters
            // recreate them empty.
            if (_rule != null && _rule.Expressions.Count > 0)
            {
                content.SetProperty("Rule", _rule);
            }

            if (_waitForActivities != null && _waitForActivities.Count > 0)
            {
                content.SetListProperty("WaitForActivities", _waitForActivities);
            }
            // A save clears the modified flag.
            SetModified(false);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Rule"))
            {
                Rule = content.GetPropertyAsPersistableObject("Rule") as SimpleRule;
            }

            if (content.HasProperty("WaitForActivities"))
            {
                // Fills the list created by the getter, which was constructed with this rule as
                // its owner.
                content.GetListProperty("WaitForActivities", WaitForActivities);
            }
        }

        public override T Clone<T>()
        {
            // The rule and every wait-for entry are cloned one by one, so the copy shares none of
            // them.
            var simplePrecedingRule = base.Clone<T>() as SimplePrecedingRule;

            if (_rule != null)
            {
                simplePrecedingRule.Rule = _rule.Clone<SimpleRule>();
            }
            if (_waitForActivities != null)
            {
                foreach (WaitForActivity waitFor in _waitForActivities)
                {
                    simplePrecedingRule.WaitForActivities.Add(waitFor.Clone<WaitForActivity>());
                }
            }
            return simplePrecedingRule as T;
        }

        public SimpleRule Rule
        {
            get
            {
                // The first read of an unset rule assigns through the setter, taking the same path
                // as an explicit assignment.
                if (_rule == null)
                {
                    Rule = new SimpleRule();
                }
                return _rule;
            }
            set { OnNotifyPropertyChanged("Rule", ref _rule, value); }
        }

        public PersistableObjectList<WaitForActivity> WaitForActivities
        {
            get
            {
                if (_waitForActivities == null)
                {
                    _waitForActivities = new PersistableObjectList<WaitForActivity>(this);
                }
                return _waitForActivities;
            }
        }
    }

    /// <summary>
    /// Points at one activity that the preceding rule waits for.
    /// </summary>
    public class WaitForActivity : PersistableContainerObject
    {
        private Activity _activity;

        public WaitForActivity()
        {
        }

        public WaitForActivity(Activity activity)
        {
            Activity = activity;
            SetModified(false);
        }

        public Activity Activity
        {
            get { return _activity; }
            set { OnNotifyPropertyChanged("Activity", ref _activity, value, true); }
        }

        protected override IEnumerable ContainedList
        {
            // Yields the owning rule's wait-for list when contained by a SimplePrecedingRule, and
            // null otherwise.
            get { return Container != null && Container is SimplePrecedingRule ? (Container as SimplePrecedingRule).WaitForActivities : null; }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Written as a reference rather than as an embedded object.
            content.SetPropertyAsReference("Activity", Activity);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Only registers the reference property; this method does not assign Activity.
            if (content.HasProperty("Activity"))
                content.RegisterReferenceProperty("Activity");
        }
    }

    [K2ImageAttribute(typeof(PreceedingRuleImage))]
    public class SimplePrecedingRulePropertyWizardDefinition : PropertyWizardDefinition
    {
        private K2Image _image;

        public SimplePrecedingRulePropertyWizardDefinition()
        { }

        public SimplePrecedingRulePropertyWizardDefinition(SourceCode.Configuration.PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard) { }
    }
}
