/*
 * Stores a rule as an ordered list of handlers, each holding its own list of conditions and list
 * of actions, and runs lookups across them. RuleDetails flattens the actions or conditions of
 * every handler in list order. It then returns the first or last item that matches a flag, a
 * method type or a handler id. Handlers themselves are found directly by id. Grouping records an
 * inclusive span of item indexes and whether that group should contain an else handler.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public class RuleDetails
    {
        #region Ctor

        public RuleDetails()
        {
            // Starting with an empty list lets lookups on a new instance return null instead of
            // throwing. The Handlers setter replaces this list outright.
            _handlers = new List<Handler>();
        }

        #endregion

        #region Methods

        public List<Handler> Handlers
        {
            get
            {
                return _handlers;
            }
            set
            {
                _handlers = value;
            }
        }

        public RuleItemControl GetWorkflowAction()
        {
            // Handlers are searched in list order, so the workflow action of the earliest handler
            // wins.
            var actions = Handlers.SelectMany(x => x.Actions);
            return actions == null ? null : actions.FirstOrDefault(y => y.IsWorkflowAction == true);
        }

        public RuleItemControl GetWorkflowAction(RuleItemControl.ActionMethodType methodType)
        {
            var actions = Handlers.SelectMany(x => x.Actions);
            // This is the same search narrowed to one method type. It returns null when nothing
            // matches both tests.
            return actions == null ? null : actions.FirstOrDefault(y => y.IsWorkflowAction == true && y.MethodType == methodType);
        }

        public RuleItemControl GetActionCondition()
        {
            var conditions = Handlers.SelectMany(x => x.Conditions);
            return conditions == null ? null : conditions.FirstOrDefault(y => y.IsActionCondition == true);
        }

        public RuleItemControl GetActionCondition(RuleItemControl.ActionMethodType methodType)
        {
            var conditions = Handlers.SelectMany(x => x.Conditions);
            return conditions == null ? null : conditions.FirstOrDefault(y => y.IsActionCondition == true && y.MethodType == methodType);
        }

        public RuleItemControl GetPreviousItemByHandlerId(string HandlerId)
        {
            var allitems = Handlers.SelectMany(x => x.Actions);
            // Matches on each action's own HandlerId across the actions of all handlers, not only
            // those in the handler that has that id.
            return allitems == null ? null : allitems.FirstOrDefault(y => y.HandlerId == HandlerId);
        }

        public RuleItemControl GetLastActionInPreviousHanlder(string HandlerId)
        {
            var allitems = Handlers.SelectMany(x => x.Actions);
            // LastOrDefault over the same flattened sequence returns the last action tagged with
            // that handler id.
            return allitems == null ? null : allitems.LastOrDefault(y => y.HandlerId == HandlerId);
        }

        public Handler GetActionOrConditionHandlerById(string id)
        {
            // SingleOrDefault returns null when no handler has the id, but throws
            // InvalidOperationException if two handlers share it.
            return _handlers.SingleOrDefault(x => x.Id == id);
        }

        #endregion

        #region Fields

        private List<Handler> _handlers;

        #endregion
    }

    public class Grouping
    {
        public int Order { get; set; }
        public int StartIndex { get; set; } //start item index
        public int EndIndex { get; set; } //end item index

        public int TotalSize
        {
            get
            {
                // Both ends are inclusive, so StartIndex 2 and EndIndex 4 give a size of 3.
                return EndIndex - StartIndex + 1;
            }
        }
        public bool ContainsElse { get; set; } // should this group contain an else  handler.        
    }

    public class Handler
    {
        #region Ctor

        public Handler()
        {
            // Both lists start empty so RuleDetails can flatten a new handler. Setting either one
            // to null would make those lookups throw.
            _conditions = new List<RuleItemControl>();
            _actions = new List<RuleItemControl>();
        }

        #endregion

        #region Properties

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public List<RuleItemControl> Conditions
        {
            get
            {
                return _conditions;
            }
            set
            {
                _conditions = value;
            }
        }

        public List<RuleItemControl> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        public bool IsElseHandler { get; set; }
        public bool IsIfHandler { get; set; }
        public bool IsNewHandler { get; set; }
        public bool IsForeachHandler { get; set; }
        public bool IsErrorHandler { get; set; }
        public Grouping Grouping { get; set; }
        #endregion

        #region Fields

        private List<RuleItemControl> _conditions;
        private List<RuleItemControl> _actions;
        /// <summary>
        /// The id starts as an empty string rather than null.
        /// </summary>
        private string _id = string.Empty;

        #endregion
    }
}
