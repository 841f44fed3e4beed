/*
 * Collection of web parts for a page or a zone, owned by the object given to the constructor. Name
 * lookups treat each item as a PublishingPageWebPart.
 */
#region using
using SourceCode.Framework;
using SourceCode.Framework.Design;
#endregion
namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class PublishingPageWebParts : PersistableObjectCollectionBase<PersistableContainerObject, PersistableContainerObject>
    {
        #region ctor
        public PublishingPageWebParts(PersistableContainerObject Parent)
            : base(Parent)
        {
        }
        #endregion
        #region GetItemIndexByName
        /// <summary>
        /// Compares each web part's Name ignoring case, returns the first matching index, and
        /// returns -1 when nothing matches.
        /// </summary>
        protected override int GetItemIndexByName(string Name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (string.Compare((InnerList[i] as PublishingPageWebPart).Name, Name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
