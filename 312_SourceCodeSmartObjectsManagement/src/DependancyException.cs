using System;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// Raised when a SmartObject cannot be changed or removed because other objects depend on it.
    /// </summary>
    public class DependancyException : Exception
    {
        public DependancyException(string message)
            : base(message)
        {
        }
    }
}
