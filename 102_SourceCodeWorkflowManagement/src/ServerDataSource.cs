namespace SourceCode.Workflow.Management
{
    using System;

    /// <summary>
    /// Represents a Data Source being hosted by a server inside Workflow.
    /// </summary>
    [Serializable]
    public class ServerDataSource
    {
        /// <summary>
        /// Plain holder; both values are stored as given with no format check.
        /// </summary>
        private string _path;
        private string _netBiosName;

        /// <summary>
        /// Gets or sets the NetBIOS name.
        /// </summary>
        /// <value>The NetBIOS name.</value>
        public string NetBiosName
        {
            get { return _netBiosName; }
            set { _netBiosName = value; }
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
