/*
 * Holds a log type and a SqlCommand together as one value; the properties read and write the same
 * two fields with no checks, so either one can be replaced at any time.
 */
using System;
using System.Security.Principal;

using SourceCode.Workflow;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using SourceCode.Logging;
using System.Data.SqlClient;

namespace SourceCode.Workflow.Runtime
{
    internal class LogAction
    {
        internal LogExtensions.LogType m_LogType;
        internal SqlCommand m_Command;

        public LogExtensions.LogType Type
        {
            get
            {
                return m_LogType;
            }
            set
            {
                m_LogType = value;
            }
        }

        public SqlCommand Command
        {
            get
            {
                return m_Command;
            }
            set
            {
                m_Command = value;
            }
        }

        internal LogAction(LogExtensions.LogType logType, SqlCommand command)
        {
            m_LogType = logType;
            m_Command = command;
        }

        /// <summary>
        /// Leaves the command null and the type at the enum's zero value until the properties are
        /// assigned.
        /// </summary>
        internal LogAction()
        {
        }
    } 
}
