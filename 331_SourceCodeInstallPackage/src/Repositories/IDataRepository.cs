/*
 * Gives disposable access to stored content by path, either as one in-memory stream or as
 * path-stream pairs filtered by whitelist and blacklist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Repositories
{
    public interface IDataRepository : IDisposable
    {
        List<PathStreamPair> GetStreams(string path, bool recursive, string whitelist, string blacklist);
        MemoryStream GetStream(string path);
        bool HasStream(string path);
    }
}
