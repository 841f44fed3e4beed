/*
 * Plain data holder for one audit row of activity destination data. ActivityDataAuditList fills it
 * from the report columns ActDestID, ActInstID, ProcInstID, DataName, Destination, CurrentValue
 * and DateChanged. Every property is a simple get and set over its own private field, with no
 * checks.
 */
using System;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityDataAudit
    {
        private int _actDestID;
        private int _actInstID;
        private int _procInstID;
        private String _destination;
        private String _dataName;
        /// <summary>
        /// Holds the column's text form; a DBNull in the database arrives here as an empty string.
        /// </summary>
        private String _currentValue;
        /// <summary>
        /// Set from the DateChanged column after HelperFunctions.CorrectMilliseconds has been
        /// applied.
        /// </summary>
        private DateTime _dateChanged;

        #region Class Properties
        public DateTime DateChanged
        {
            get
            {
                return this._dateChanged;
            }
            set
            {
                _dateChanged = value;
            }
        }
        public String CurrentValue
        {
            get
            {
                return this._currentValue;
            }
            set
            {
                _currentValue = value;
            }
        }

        public String DataName
        {
            get
            {
                return this._dataName;
            }
            set
            {
                _dataName = value;
            }
        }

        public String Destination
        {
            get
            {
                return this._destination;
            }
            set
            {
                _destination = value;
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

        public int ActDestID
        {
            get
            {
                return this._actDestID;
            }
            set
            {
                _actDestID = value;
            }
        }
        #endregion
    }
}
