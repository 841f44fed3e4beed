/*
 * Plain data pairing a ContextType value with a GUID.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.Helpers
{
    public class MappingInfo
    {
        public ContextType Context { get; set; }

        public Guid Guid { get; set; }
    }
}
