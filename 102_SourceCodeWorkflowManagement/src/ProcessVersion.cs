namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// Represents a version of a process that is inside a version set.
    /// </summary>
    [Serializable]
    public class ProcessVersion
    {
        /// <summary>
        /// Plain settings holder with no validation; values are stored exactly as set.
        /// </summary>
        private string _businessOwner;
        /// <summary>
        /// Unit of the duration is not fixed by this class; it is kept as whatever the caller
        /// supplies.
        /// </summary>
        private int _expectedDuration;
        private string _exportUser;
        private string _metaData;
        /// <summary>
        /// Any int is accepted, including negatives.
        /// </summary>
        private int _priority;
        private string _technicalOwner;

        /// <summary>
        /// Gets or sets the technical owner.
        /// </summary>
        /// <value>The technical owner.</value>
        public string TechnicalOwner
        {
            get { return _technicalOwner; }
            set { _technicalOwner = value; }
        }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
        public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        /// <summary>
        /// Gets or sets the export user.
        /// </summary>
        /// <value>The export user.</value>
        public string ExportUser
        {
            get { return _exportUser; }
            set { _exportUser = value; }
        }

        /// <summary>
        /// Gets or sets the expected duration.
        /// </summary>
        /// <value>The expected duration.</value>
        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set { _expectedDuration = value; }
        }

        /// <summary>
        /// Gets or sets the business owner.
        /// </summary>
        /// <value>The business owner.</value>
        public string BusinessOwner
        {
            get { return _businessOwner; }
            set { _businessOwner = value; }
        }
    }
}
