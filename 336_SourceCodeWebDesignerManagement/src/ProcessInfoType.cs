namespace SourceCode.WebDesigner.Management
{
    using System;

    /// <summary>
    /// Process type.
    /// </summary>
    [Serializable]
    public enum ProcessInfoType
    {
        /// <summary>
        /// Without explicit values ThickClient is 0, so an unset or defaulted ProcessInfoType reads
        /// as ThickClient.
        /// </summary>
        ThickClient,
        ThinClient        
    }

    /// <summary>
    /// Process sharing type.
    /// </summary>
    [Serializable]
    public enum ShareType
    {
        /// <summary>
        /// No sharing.
        /// </summary>
        None = 0,

        /// <summary>
        /// Copy the process.
        /// </summary>
        Copy = 1,

        /// <summary>
        /// Share the process.
        /// </summary>
        Edit = 2,

        /// <summary>
        /// Share the process both for copy and edit.
        /// </summary>
        Both = Copy | Edit
    }
}
