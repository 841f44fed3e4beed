/*
 * A serializable dictionary of named values, keyed by string, that adds no behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Utils
{
    /// <summary>
    /// Named parameter values
    /// </summary>
    [Serializable]
    public class Parameters : Dictionary<string, object>
    {
        public Parameters()
        {
        }
    }
}
