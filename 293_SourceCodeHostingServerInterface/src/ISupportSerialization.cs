/*
 * Declares paired Save and Load methods, each taking an ArchiveX to write or read state.
 */
using SourceCode.Hosting;
using SrcSerialization = SourceCode.Serialization;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ISupportSerialization
    {
        void Save( SrcSerialization.ArchiveX ar );
        void Load(SrcSerialization.ArchiveX ar);
    }
}
