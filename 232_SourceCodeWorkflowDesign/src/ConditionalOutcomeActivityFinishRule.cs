/*
 * Holds a finish rule's outcomes as one list-valued K2Field and links the rule to its
 * execution-core type through an AssemblyExtender. The field is saved under "Outcomes",
 * deep-copied on clone and written into the extender configuration before a build.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design
{
    public class ConditionalOutcomeActivityFinishRule : ActivityFinishRule
    {
        private K2Field _outcomes;
        
        public K2Field Outcomes
        {
            get
            {
                // The field is created on first read, so this property never returns null.
                if (_outcomes == null)
                    _outcomes = new K2Field { IsList = true }; ;

                return _outcomes;
            }
            set
            {
                // Forces list mode on every field assigned here, including one set by OnLoad.
                if (value != null)
                    value.IsList = true;
                OnNotifyPropertyChanged("Outcomes", ref _outcomes, value);
            }
        }

        #region Constructor

        public ConditionalOutcomeActivityFinishRule()
        {
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeActivityFinishRule));
        }

        #endregion

        #region PersistableObject

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
       
            // Reads the field rather than the property, so saving does not create an empty outcome
            // list.
            if (_outcomes != null)
                content.SetProperty("Outcomes", _outcomes);            
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            // Set again after base.OnLoad so the loaded rule ends up with this extender, whatever
            // the base load left in place.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalOutcomeActivityFinishRule));
            
            if (content.HasProperty("Outcomes"))
                Outcomes = content.GetPropertyAsPersistableObject("Outcomes") as K2Field;
        }


        public override T Clone<T>()
        {
            var clone = base.Clone<T>() as ConditionalOutcomeActivityFinishRule;
            if (clone != null && _outcomes != null)
            {
                // Deep copy, so the clone does not share the original's K2Field.
                clone.Outcomes = _outcomes.Clone<K2Field>();
            }
            return clone as T;
        }

        #endregion
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            Extender.Configuration["Outcomes"] = Outcomes;
        }
    }
}
