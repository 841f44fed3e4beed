// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Workflow
{
    public class WorkflowAssociationCollection : ClientObjectCollection<WorkflowAssociation>
    {
        public WorkflowAssociationCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
