/*
 * Three property roles with implicit values 0, 1 and 2, in the declared order.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    public enum PropertyType
    {
        Input,

        Required,

        Return
    }
}
