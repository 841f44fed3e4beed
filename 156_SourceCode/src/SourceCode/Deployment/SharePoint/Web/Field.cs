/*
 * Adds two string properties, Hidden and IsValueColumn, to those inherited from BaseObject.
 */
namespace SourceCode.Deployment.SharePoint.Web
{
    public class Field : BaseObject
    {
        #region Properties
        public string Hidden { get; set; }

        public string IsValueColumn { get; set; }
        #endregion

    }
}
