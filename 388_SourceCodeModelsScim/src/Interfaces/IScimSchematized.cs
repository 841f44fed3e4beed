/*
 * Exposes the list of schema identifiers a resource declares.
 */
using System.Collections.Generic;

namespace SourceCode.Models.Scim.Interfaces
{
    public interface IScimSchematized
    {
        IList<string> Schemas { get; }
    }
}
