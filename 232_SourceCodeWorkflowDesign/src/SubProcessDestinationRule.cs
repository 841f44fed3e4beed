/*
 * A destination rule for sub-process shapes that holds one K2Field of slot instance data and is
 * tied to its execution-core type through an AssemblyExtender. The field is saved only when it has
 * content and is deep-copied on clone. In the build configuration it is replaced by an empty
 * string list when missing, and it is disposed with the rule.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;
using DestinationRule = SourceCode.Workflow.Authoring.DestinationRule;

namespace SourceCode.Workflow.Design
{
    public class SubProcessDestinationRule : DestinationRule
    {
        private K2Field _slotInstanceData;
        public K2Field SlotInstanceData
        {
            get { return _slotInstanceData; }
            set { OnNotifyPropertyChanged("SlotInstanceData", ref _slotInstanceData, value); }
        }

        public SubProcessDestinationRule()
        {
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SubProcessDestinationRule));
        }

        public override T Clone<T>()
        {
            var clone = base.Clone<T>() as SubProcessDestinationRule;
            // Only a field with content gets its own deep copy.
            if (!K2Field.IsNullOrEmpty(this.SlotInstanceData))
            {
                clone.SlotInstanceData = this.SlotInstanceData.Clone<K2Field>();
            }
            return clone as T;
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            // Reassigned after base.OnLoad so the loaded rule ends up with this extender.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SubProcessDestinationRule));
            if (content.HasProperty("SlotInstanceData"))
            {
                this.SlotInstanceData = (K2Field)content.GetPropertyAsPersistableObject("SlotInstanceData");
            }
        }
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(this.SlotInstanceData))
            {
                content.SetProperty("SlotInstanceData", this.SlotInstanceData);
            }
        }
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Builds always receive a list of strings here, even when no data was set.
            this.Extender.Configuration["SlotInstanceData"] = (K2Field.IsNullOrEmpty(SlotInstanceData) ? new K2Field { ValueType = typeof(string), IsList = true } : SlotInstanceData);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed only on explicit disposal, before the base class cleans up.
                _slotInstanceData?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
