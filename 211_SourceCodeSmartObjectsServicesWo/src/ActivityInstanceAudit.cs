/*
 * Plain data holder for one activity instance audit entry: process and activity names, their
 * instance IDs, the folio, the user, the date and an audit description.
 * ActivityInstanceAuditCollection creates one per report row and fills every property. Each
 * property is a simple get and set over its private field, with no checks.
 */
using System;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstanceAudit
    {
        // Members.
        private int _procInstID;
        private int _actInstID;
        private String _procName;
        private String _actName;
        /// <summary>
        /// Text form of the Folio column; a DBNull arrives as an empty string.
        /// </summary>
        private String _folio;
        private String _userName;
        /// <summary>
        /// Filled from the Date column after HelperFunctions.CorrectMilliseconds; a null column
        /// never reaches here, because the cast to DateTime fails first.
        /// </summary>
        private DateTime _date;
        private String _auditDescription;

        // Attributes
        public String AuditDescription        
        {
            get
            {
                return this._auditDescription;
            }
            set
            {
                _auditDescription = value;
            }
        }
        public DateTime Date                
        {
            get
            {
                return this._date;
            }
            set
            {
                _date = value;
            }
        }
        public String UserName             
        {
            get
            {
                return this._userName;
            }
            set
            {
                _userName = value;
            }
        }
        public String Folio                
        {
            get
            {
                return this._folio;
            }
            set
            {
                _folio = value;
            }
        }
        public String ActName              
        {
            get
            {
                return this._actName;
            }
            set
            {
                _actName = value;
            }
        }
        public String ProcName             
        {
            get
            {
                return this._procName;
            }
            set
            {
                _procName = value;
            }
        }
        public int ActInstID               
        {
            get
            {
                return this._actInstID;
            }
            set
            {
                _actInstID = value;
            }
        }
        public int ProcInstID              
        {
            get
            {
                return this._procInstID;
            }
            set
            {
                _procInstID = value;
            }
        }
    }
}
