/*
 * Adds an internal, settable SharePoint List property to the partial ListItemBaseFunctions class.
 */
using Microsoft.SharePoint.Client;
using SourceCode.Logging.Extension;
using SourceCode.SharePoint15.Client.CSOMFunctions.Extensions;
using SourceCode.SmartObjects.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        internal List List { get; set; }
    }
}
