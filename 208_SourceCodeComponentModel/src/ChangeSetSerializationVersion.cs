namespace SourceCode.ComponentModel
{
    /// <summary>
    /// The Changeset serialization/deserialization mechanism may evolve over time. Therefore this enumeration is provided
    /// to be able to indicate which mechanism to be use in the serialization/deserialization.
    /// </summary>
    public enum ChangesetSerializationVersion
    {
        /// <summary>
        /// Latest aliases RTM_4612, value 1. It must be moved to any newer member that is added.
        /// </summary>
        RTM_4611,
        RTM_4612,
        Latest = RTM_4612
    }
}
