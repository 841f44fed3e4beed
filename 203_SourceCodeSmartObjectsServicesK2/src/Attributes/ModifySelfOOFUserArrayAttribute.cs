using System;

namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{ 
    /// <summary>
    /// Marks a parameter for authorization granting modify self permission using the OOFUser property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ModifySelfOOFUserArrayAttribute : Attribute
    {
    }
}
