using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the inline function data provider (InlineFunctionDataProvider implements it).
    /// </summary>
    public interface IInlineFunctionDataProvider : IDisposable
    {
        string GetInlineFunctions(string user, string host, string hashes);
    }
}
