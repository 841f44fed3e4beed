/*
 * Keeps ASPNETProperty items for one parent container and adds lookup and removal by PropertyName.
 * Both scan the inner list from the start using C# string equality, which is ordinal and
 * case-sensitive.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class ASPNETPropertyCollection : 
        PersistableObjectCollectionBase<PersistableContainerObject, ASPNETProperty>
    {
        public ASPNETPropertyCollection(PersistableContainerObject Parent)
            : base(Parent)
        {
        }

        protected override int GetItemIndexByName(string SourceName)
        {
            // With duplicate names, only the first occurrence is found. A null name matches
            // nothing, because PropertyName substitutes an empty string for null.
            for (int i = 0; i < InnerList.Count; i++)
                if (this[i].PropertyName == SourceName)
                    return i;

            return -1;
        }

        public bool Remove(string Name)
        {
            for (int i = 0; i < InnerList.Count; i++)
                if (this[i].PropertyName == Name)
                {
                    RemoveAt(i);
                    return true;
                }

            return false;
        }
    }
}
