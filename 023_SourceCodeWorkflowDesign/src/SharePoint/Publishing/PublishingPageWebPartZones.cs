/*
 * Collection of zones for a publishing page, owned by the object passed to the constructor. Name
 * lookups match on each zone's Zone value.
 */
#region using
using SourceCode.Framework;
using SourceCode.Framework.Design;
#endregion
namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class PublishingPageWebPartZones : PersistableObjectCollectionBase<PersistableContainerObject, PublishingPageWebPartZone>
    {
        #region ctor
        public PublishingPageWebPartZones(PersistableContainerObject Parent)
            : base(Parent)
        {
        }
        #endregion
        #region GetItemIndexByName
        /// <summary>
        /// Linear scan that ignores case, so "Header" finds a zone named "header". The first match
        /// wins, and -1 means no zone has that name.
        /// </summary>
        protected override int GetItemIndexByName(string Name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (string.Compare((InnerList[i] as PublishingPageWebPartZone).Zone, Name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
