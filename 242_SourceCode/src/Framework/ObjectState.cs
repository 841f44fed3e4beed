using System;

namespace SourceCode.Framework
{
    /// <summary>
    /// Object state management for clones and parent / child persistable objects
    /// </summary>
	internal static class ObjectState
	{
        /// <summary>
        /// Current cloning context
        /// </summary>
        internal static CloningContext CurrentContext;

        /// <summary>
        /// Empty static method with no callers in this class.
        /// </summary>
        static void PersistableObjectState()
        {
        }

        /// <summary>
        /// Clears the current cloning context.
        /// </summary>
	    public static void Dispose()
	    {
            // Only drops the shared reference; the context itself is not disposed here.
            CurrentContext = null;
	    }
	}
}
