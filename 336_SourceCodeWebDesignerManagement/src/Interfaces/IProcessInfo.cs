namespace SourceCode.WebDesigner.Management.Interfaces
{
    using System;

    /// <summary>
    /// Process info interface.
    /// </summary>
    public interface IProcessInfo
    {
        /// <summary>
        /// Gets or sets created by.
        /// </summary>
        string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets created date.
        /// </summary>
        DateTime CreatedDate { get; set; }
        
        /// <summary>
        /// Gets or sets id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is locked.
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets locked by.
        /// </summary>
        string LockedBy { get; set; }

        /// <summary>
        /// Gets or sets modified by.
        /// </summary>
        string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets modified date.
        /// </summary>
        DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the process name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the share type.
        /// </summary>
        ShareType ShareType { get; set; }

        /// <summary>
        /// Gets or sets the process type.
        /// </summary>
        ProcessInfoType Type { get; set; }

        /// <summary>
        /// Gets or sets version.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// These members have no summaries; Legacy, MajorNo and MinorNo sit alongside the string
        /// Version, and nothing here keeps them in step with it.
        /// </summary>
        string Description { get; set; }
        string Status { get; set; }
        bool Legacy { get; set; }
        int MajorNo { get; set; }
        int MinorNo { get; set; }
    }
}
