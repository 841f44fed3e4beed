/*
 * Collection of K2SharePointItem objects under a persistable parent, used as the
 * K2SharePointItemCollection of a SharePointPeopleAndGroupsItem.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public class K2SharePointItemCollection : SourceCode.Framework.PersistableObjectCollectionBase<SourceCode.Framework.PersistableContainerObject, SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2SharePointItem>
    {
        public K2SharePointItemCollection(SourceCode.Framework.PersistableContainerObject Parent) : base(Parent)
        {
        }
        /// <summary>
        /// Always -1, so lookup by name never finds an item.
        /// </summary>
        protected override int GetItemIndexByName(string Name)
        {
            return -1;
        }
    }
}
