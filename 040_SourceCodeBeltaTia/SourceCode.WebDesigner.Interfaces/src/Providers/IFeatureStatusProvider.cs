using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the feature status provider (FeatureStatusProvider implements it).
    /// </summary>
    public interface IFeatureStatusProvider : IDisposable
    {
        bool IsFeatureEnabled(string featureName);
    }
}
