using System;

namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    /// <summary>
    /// Marks a string parameter for authorization granting modify self permission using the FQN value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ModifySelfFQNAttribute : Attribute
    {
    }
}
