/*
 * Collection of K2UserOrGroup objects under a persistable parent, used as the
 * K2UserOrGroupCollection of a SharePointPeopleAndGroupsItem.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public class K2UserOrGroupCollection : SourceCode.Framework.PersistableObjectCollectionBase<SourceCode.Framework.PersistableContainerObject, SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2UserOrGroup>
    {
        public K2UserOrGroupCollection(SourceCode.Framework.PersistableContainerObject Parent) : base(Parent)
        {
        }
        /// <summary>
        /// Always -1, so lookup by name never finds an entry.
        /// </summary>
        protected override int GetItemIndexByName(string Name)
        {
            return -1;
        }
    }
}
