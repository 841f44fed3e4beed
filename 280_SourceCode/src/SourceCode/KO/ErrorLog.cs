/*
 * Holds the details of one error as mutable fields. Either SetError overload fills every field and
 * marks the record initialized. Reset restores the declared defaults and clears that mark, and
 * IsInitialized reports whether an error is currently recorded. One instance can be reused across
 * errors by calling Reset between them.
 */
using System;
using System.Security.Principal;
using System.Resources;

using SourceCode.Logging;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Runtime;
using SourceCode.KO;

namespace SourceCode.KO
{
    internal class ErrorLog
    {
        /* Members ------------------------------------------------------------- */
        internal bool m_Initialized = false;
        internal State m_State = State.Start;
        internal ContextType m_Context = ContextType.PrecedingRule;
        internal int m_ObjectID = 0;
        internal string m_Description = null;
        internal DateTime m_Date = DateTime.MinValue;
        internal Guid m_Code = Guid.Empty;
        internal string m_ItemName = null;
        internal string m_StackTrace = null;


        /* Methods ----------------------------------------------------------------- */
        public ErrorLog()
        {
        }

        public bool IsInitialized()
        {
            return m_Initialized;
        }

        /// <summary>
        /// Puts every field back to its declared default, so IsInitialized returns false until the
        /// next SetError.
        /// </summary>
        public void Reset()
        {
            m_Initialized = false;
            m_State = State.Start;
            m_Context = ContextType.PrecedingRule;
            m_ObjectID = 0;
            m_Description = null;
            m_Date = DateTime.MinValue;
            m_Code = Guid.Empty;
            m_ItemName = null;
            m_StackTrace = null;
        }

        /// <summary>
        /// Reads a positional array: index 0 state, 1 context, 2 object ID, 3 date, 4 code, 5 item
        /// name, 6 stack trace. The array needs at least seven elements in that order. A missing or
        /// wrongly typed element throws partway through, leaving earlier fields set and
        /// m_Initialized unchanged.
        /// </summary>
        internal void SetError(String descr, object[] @params)
        {
            this.m_Description = descr;
            this.m_State = (State)@params[0];
            this.m_Context = (ContextType)@params[1];
            this.m_ObjectID = (int)@params[2];
            this.m_Date = (DateTime)@params[3];
            this.m_Code = (Guid)@params[4];
            this.m_ItemName = (string)@params[5];
            this.m_StackTrace = (string)@params[6];
            this.m_Initialized = true;
        }

        public void SetError(State state, ContextType ctxt, int objid, String descr, DateTime date, Guid code, string itemname, string stackTrace)
        {
            this.m_Description = descr;
            this.m_State = state;
            this.m_Context = ctxt;
            this.m_ObjectID = objid;
            this.m_Date = date;
            this.m_Code = code;
            this.m_ItemName = itemname;
            this.m_StackTrace = stackTrace;
            this.m_Initialized = true;
        }
    }
}
