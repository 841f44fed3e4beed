/*
 * Holds the shared identity fields: an id, FQN, creator, creation time and a parent id.
 */
using System;

namespace SourceCode.KO
{
    public interface IMetaData
    {
        int Id { get; }
        string FQN { get; }
        string CreatedBy { get; }
        DateTime CreatedDate { get; }
        int ParentId { get; }
    }
}
