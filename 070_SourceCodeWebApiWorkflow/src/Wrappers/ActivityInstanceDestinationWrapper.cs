/*
 * Exposes a client ActivityInstanceDestination through IActivityInstanceDestination, forwarding
 * each property read to the wrapped object. Data and XML fields come back in fresh wrappers.
 * ExpectedDuration and Priority can also be set through to the client object.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using SMO = SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    /// <summary>
    /// Wrapper class for SourceCode.Workflow.Client
    /// </summary>
    public class ActivityInstanceDestinationWrapper : IActivityInstanceDestination
    {
        #region Properties

        /// <summary>
        /// Private, so only the constructor sets it. The default constructor leaves it null, and
        /// every member then throws NullReferenceException.
        /// </summary>
        private SMO.ActivityInstanceDestination ActivityInstanceDestination { get; set; }

        #endregion Properties

        #region Constructors

        public ActivityInstanceDestinationWrapper()
        { }

        public ActivityInstanceDestinationWrapper(SMO.ActivityInstanceDestination aid)
        {
            this.ActivityInstanceDestination = aid;
        }

        #endregion Constructors

        public int ActID
        {
            get
            {
                return ActivityInstanceDestination.ActID;
            }
        }

        public int ActInstID
        {
            get
            {
                return ActivityInstanceDestination.ActInstID;
            }
        }

        /// <summary>
        /// Builds a new DataFieldsWrapper on each read, which fixes the set of client fields at
        /// that moment. Keep one result rather than reading the property again inside a loop.
        /// </summary>
        public IDataFields DataFields
        {
            get
            {
                return new DataFieldsWrapper(ActivityInstanceDestination.DataFields);
            }
        }

        public string Description
        {
            get
            {
                return ActivityInstanceDestination.Description;
            }
        }

        public string DisplayName
        {
            get
            {
                return ActivityInstanceDestination.DisplayName;
            }
        }

        /// <summary>
        /// The setter writes straight to the client object; this wrapper has no save step of its
        /// own.
        /// </summary>
        public int ExpectedDuration
        {
            get
            {
                return ActivityInstanceDestination.ExpectedDuration;
            }
            set
            {
                ActivityInstanceDestination.ExpectedDuration = value;
            }
        }

        public int ID
        {
            get
            {
                return ActivityInstanceDestination.ID;
            }
        }

        public string MetaData
        {
            get
            {
                return ActivityInstanceDestination.MetaData;
            }
        }

        public string Name
        {
            get
            {
                return ActivityInstanceDestination.Name;
            }
        }

        /// <summary>
        /// Writes through to the client object the same way as ExpectedDuration.
        /// </summary>
        public int Priority
        {
            get
            {
                return ActivityInstanceDestination.Priority;
            }
            set
            {
                ActivityInstanceDestination.Priority = value;
            }
        }

        public int ProcInstID
        {
            get
            {
                return ActivityInstanceDestination.ProcInstID;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return ActivityInstanceDestination.StartDate;
            }
        }

        /// <summary>
        /// Like DataFields, returns a new wrapper on every read.
        /// </summary>
        public IXmlFields XmlFields
        {
            get
            {
                return new XmlFieldsWrapper(ActivityInstanceDestination.XmlFields);
            }
        }
    }
}
