/*
 * Design-time succeeding rule for a subprocess step that adds a WaitMode setting to the base rule.
 * It persists the setting, copies it in Clone and passes it to the build as an int-typed field.
 */
using SourceCode.Workflow.Authoring;
using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Shapes
{
    public class SubProcessSucceedingRule : SucceedingRule
    {
        WaitMode _waitMode;

        public SubProcessSucceedingRule()
            : base()
        {
            Extender = new AssemblyExtender(typeof(Workflow.Shapes.Execution.Core.SubProcessSucceedingRule));
        }

        /// <summary>
        /// Changes made through this setter go through OnNotifyPropertyChanged.
        /// </summary>
        public WaitMode WaitMode
        {
            get
            {
                return _waitMode;
            }
            set
            {
                OnNotifyPropertyChanged("WaitMode", ref _waitMode, value);
            }
        }

        /// <summary>
        /// The base clone supplies the copy; only WaitMode is added.
        /// </summary>
        public override T Clone<T>()
        {
            var rule = base.Clone<SubProcessSucceedingRule>();

            rule.WaitMode = WaitMode;

            return rule as T;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("WaitMode"))
                _waitMode = (WaitMode)content.GetPropertyAsEnum("WaitMode", typeof(WaitMode));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // None, the default, is not saved; on load a missing key leaves the field at its
            // default enum value.
            if (_waitMode != WaitMode.None)
                content.SetProperty("WaitMode", _waitMode);
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // The enum is passed as its integer value in an int-typed field.
            Extender.Configuration["WaitMode"] = new K2Field(new ValueTypePart((int)WaitMode)) { ValueType = typeof(int) };
        }


    }
}
