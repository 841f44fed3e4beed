/*
 * Declares a list object that holds its content types and fields in getter-only hash sets, with
 * settable links to its parent web and root folder.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IK2List : IK2Object
    {
        HashSet<K2ContentType> ContentTypes { get; }

        HashSet<K2Field> Fields { get; }

        K2Web ParentWeb { get; set; }

        K2RootFolder RootFolder { get; set; }
    }
}
