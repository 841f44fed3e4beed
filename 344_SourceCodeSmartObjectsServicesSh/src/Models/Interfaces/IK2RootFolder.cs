/*
 * Declares a root folder with two settable string lists. Under the opt-in JSON setting, only
 * ContentTypeOrder carries a JsonProperty mark.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    [JsonObject(MemberSerialization.OptIn)]
    public interface IK2RootFolder : IK2Object
    {
        [JsonProperty]
        IList<string> ContentTypeOrder { get; set; }

        IList<string> SubFolderNames { get; set; }
    }
}
