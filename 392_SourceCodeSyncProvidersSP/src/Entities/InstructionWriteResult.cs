namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// Helper class to hold the number of link or property types that are written to SourceCode sync.
    /// </summary>
    internal class InstructionWriteResult
    {
        ///<summary>
        /// Sets the number of links that were written.
        /// </summary>
        internal int LinkCount { get; set; }

        ///<summary>
        /// Sets the number of properties that were written.
        /// </summary>
        internal int PropertyCount { get; set; }

        /// <summary>
        /// Initializes a new instance of the Instruction Write Result Class.
        /// </summary>
        public InstructionWriteResult()
        {
            // Both counts start at zero. The setters let the counts be increased as instructions
            // are written.
            this.LinkCount = 0;
            this.PropertyCount = 0;
        }
    }
}
