/*
 * Plain data carrying GUIDs for an event's definition, instance, subform, parent, view and itself,
 * plus a subform flag.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.Helpers
{
    public class EventObject
    {
        public Guid DefinitionGuid { get; set; }
        public Guid InstanceGuid { get; set; }
        public Guid SubFormGuid { get; set; }
        public Guid ParentGuid { get; set; }
        public Guid Guid { get; set; }
        public bool IsSubform { get; set; }
        public Guid ViewGuid { get; set; }
    }
}
