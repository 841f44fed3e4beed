/*
 * Declares a content type object whose fields are held in a getter-only hash set.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IK2ContentType : IK2Object
    {
        HashSet<IK2Field> Fields { get; }
    }
}
