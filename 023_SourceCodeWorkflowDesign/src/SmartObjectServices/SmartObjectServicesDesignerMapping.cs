/*
 * Holds one persisted link between a designer item's guid and the guids of the workflow and
 * workflow reporting SmartObjects generated for it. Each guid is loaded only when the serialized
 * content has it and saved only when it is non-empty, so an unset guid is left out and reads back
 * as Guid.Empty. Cloning points the copy at the cloned designer item when there is one, and gives
 * the copy new SmartObject guids.
 */
namespace SourceCode.Workflow.Design.SmartObjectServices
{
    using SourceCode.Framework;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class SmartObjectServicesDesignerMapping : PersistableObject
    {
        /// <summary>
        /// All three guids start as Guid.Empty, which OnSave treats as unset and does not write.
        /// </summary>
        private Guid _designerGuid = Guid.Empty;
        private Guid _workflowSmartObjectGuid = Guid.Empty;
        private Guid _workflowReportingSmartObjectGuid = Guid.Empty;

        public SmartObjectServicesDesignerMapping()
        {
            // do nuthin
        }

        public SmartObjectServicesDesignerMapping(PersistableContainerObject container)
            : this()
        {
            Container = container;
        }

        // designer guid, generated guid
        public Guid DesignerGuid { get { return _designerGuid; } set { base.OnNotifyPropertyChanged<Guid>("DesignerGuid", ref this._designerGuid, value); } }
        public Guid WorkflowSmartObjectGuid { get { return _workflowSmartObjectGuid; } set { base.OnNotifyPropertyChanged<Guid>("WorkflowSmartObjectGuid", ref this._workflowSmartObjectGuid, value); } }
        public Guid WorkflowReportingSmartObjectGuid { get { return _workflowReportingSmartObjectGuid; } set { base.OnNotifyPropertyChanged<Guid>("WorkflowReportingSmartObjectGuid", ref this._workflowReportingSmartObjectGuid, value); } }

        protected override IEnumerable ContainedList
        {
            // A mapping holds no child objects, so it reports no contained list.
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("DesignerGuid")) DesignerGuid = content.GetPropertyAsGuid("DesignerGuid");
            if (content.HasProperty("WorkflowSmartObjectGuid")) WorkflowSmartObjectGuid = content.GetPropertyAsGuid("WorkflowSmartObjectGuid");
            if (content.HasProperty("WorkflowReportingSmartObjectGuid")) WorkflowReportingSmartObjectGuid = content.GetPropertyAsGuid("WorkflowReportingSmartObjectGuid");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Guids are written as strings here and turned back into guids by GetPropertyAsGuid in
            // OnLoad.
            if (this._designerGuid != Guid.Empty) content.SetProperty("DesignerGuid", this._designerGuid.ToString());
            if (this._workflowSmartObjectGuid != Guid.Empty) content.SetProperty("WorkflowSmartObjectGuid", this._workflowSmartObjectGuid.ToString());
            if (this._workflowReportingSmartObjectGuid != Guid.Empty) content.SetProperty("WorkflowReportingSmartObjectGuid", this._workflowReportingSmartObjectGuid.ToString());
        }

        public override T Clone<T>()
        {
            // The base clone makes the copy; its guid fields are then overwritten below.
            SmartObjectServicesDesignerMapping c = base.Clone<SmartObjectServicesDesignerMapping>();

            // based on the clone guide lines
            // IF the designer item has been cloned, use the cloned instance's guid
            // IF not, keep the current designer guid
            if (base.HasObjectBeenCloned(_designerGuid)) c.DesignerGuid = base.GetClonedInstance<PersistableObject>(_designerGuid).Guid;
            else c.DesignerGuid = _designerGuid;

            // New guids here keep a copy from sharing SmartObject identities with its source, even
            // when its designer guid stays the same.
            c.WorkflowReportingSmartObjectGuid = Guid.NewGuid();
            c.WorkflowSmartObjectGuid = Guid.NewGuid();

            return c as T;
        }
    }
}
