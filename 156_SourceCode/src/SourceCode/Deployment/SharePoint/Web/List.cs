/*
 * Extends BaseObject with one string property, ListId, which starts out null.
 */
namespace SourceCode.Deployment.SharePoint.Web
{
    public class List : BaseObject
    {
        #region Properties

        public string ListId { get; set; }
        #endregion
    }
}
