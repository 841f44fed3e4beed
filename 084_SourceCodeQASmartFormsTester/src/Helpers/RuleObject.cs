/*
 * Describes a rule as a tree of plain data. A rule names its event and location and owns a list of
 * handlers. Each handler owns lists of conditions and actions. Rules, handlers, conditions and
 * actions each carry their own IsEnabled flag, and all but handlers also carry a comment. Nothing
 * here creates the lists, so Handlers, Conditions and HandlerActions stay null until a caller sets
 * them.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.QA.SmartFormsTester.Helpers
{
    public class RuleObject
    {
        public string EventName { get; set; }

        public Guid DefinitionID { get; set; }
        
        public List<HandlerObject> Handlers { get; set; }
        
        public string LocationName { get; set; }
        
        public string LocationContext { get; set; }
        
        public string Comment { get; set; }
        
        public bool IsEnabled { get; set; }
        
        public int Level { get; set; }
    }

    public class HandlerObject
    {
        public bool WriteHandler { get; set; }
        
        public string HandlerText { get; set; }
        
        public List<ConditionObject> Conditions { get; set; }
        
        public List<ActionObject> HandlerActions { get; set; }
        
        public bool IsEnabled { get; set; }
    }

    public class ActionObject
    {
        public string ActionText { get; set; }
        
        public string Comment { get; set; }
        
        public bool IsEnabled { get; set; }
    }

    public class ConditionObject
    {
        public string ConditionText { get; set; }
        
        public string Comment { get; set; }
        
        public bool IsEnabled { get; set; }
    }
}
