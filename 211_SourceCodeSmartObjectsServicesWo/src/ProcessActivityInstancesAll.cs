/*
 * Holds one process activity row with the same ten fields as ProcessActivityInstances, as a plain
 * get/set object with no loading, validation or collection logic of its own.
 */
using System;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region ProcessActivityInstancesAll

    /// <summary>
    /// Each property passes straight through to its private field, so values stay exactly as
    /// assigned, including null strings.
    /// </summary>
    public class ProcessActivityInstancesAll
    {
        #region Properties
        private int _procID;
        private int _procInstID;
        private string _processName;
        private string _fullName;
        private string _folio;
        private int _duration;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _actName;
        private string _status;

        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        /// <summary>
        /// An int, so a fractional source value has to be converted before assignment.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// StartDate and EndDate read as DateTime.MinValue until they are assigned.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string ActName
        {
            get { return _actName; }
            set { _actName = value; }
        }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        public ProcessActivityInstancesAll()
        {

        }

        #endregion
    }

    #endregion

}
