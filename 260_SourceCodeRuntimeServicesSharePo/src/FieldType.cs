/*
 * Classifies a field's origin as none, custom, or SharePoint.
 */
namespace SourceCode.Runtime.Services.SharePoint
{
    public enum FieldType
    {
        None,
        Custom,
        SharePoint
    }
}
