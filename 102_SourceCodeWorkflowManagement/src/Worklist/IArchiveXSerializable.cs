/*
 * Internal contract for types that write themselves to, and read themselves from, an ArchiveX.
 */
using SourceCode.Serialization;

namespace SourceCode.Workflow.Management.Worklist
{
    internal interface IArchiveXSerializable
    {
        void Save(ArchiveX ar);
        void Load(ArchiveX ar);
    }
}
