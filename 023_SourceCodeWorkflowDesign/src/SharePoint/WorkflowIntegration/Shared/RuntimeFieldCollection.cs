using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// The runtime fields of a workflow integration process or task, found by their name.
    /// </summary>
    public class RuntimeFieldCollection : PersistableObjectCollectionBase<PersistableContainerObject, RuntimeField>
    {
        public RuntimeFieldCollection(PersistableContainerObject parent)
            : base(parent)
        {
        }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (((RuntimeField)this.InnerList[i]).Name.DesignTimeValue == name)
                    return i;
            }
            return -1;
        }
    }
}
