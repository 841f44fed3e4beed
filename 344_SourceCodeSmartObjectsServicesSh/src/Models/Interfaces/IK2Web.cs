/*
 * Declares a web that holds its child webs and its lists in getter-only hash sets.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IK2Web : IK2Object
    {
        HashSet<K2Web> Webs { get; }

        HashSet<K2List> Lists { get; }
    }
}
