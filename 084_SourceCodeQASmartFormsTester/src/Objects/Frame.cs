/*
 * Plain data with Guid, SubID and State, all stored as strings.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class Frame
    {
        public string Guid { get; set; }
        public string SubID { get; set; }
        public string State { get; set; }
    }
}
