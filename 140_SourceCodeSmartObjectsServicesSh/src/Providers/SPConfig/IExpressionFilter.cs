using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// The key properties of a SharePoint object that the inclusion and exclusion settings are
    /// matched against.
    /// </summary>
    internal interface IExpressionFilter : IEquatable<IExpressionFilter>
    {
    }
}
