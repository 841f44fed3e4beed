using SourceCode.Designer.Client;
using System;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the shapes data provider (ShapesDataProvider implements it).
    /// </summary>
    public interface IShapesDataProvider : IDisposable
    {
        string GetShapes(string host);
    }
}
