using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the feature data provider (FeatureDataProvider implements it).
    /// </summary>
    public interface IFeatureDataProvider : IDisposable
    {
        bool IsActive(string featureName);
    }
}
