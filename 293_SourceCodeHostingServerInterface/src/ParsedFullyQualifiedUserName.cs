namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Class that represents the Fully Qualified UserName: LabelName:UserName.
    /// </summary>
    public sealed class ParsedFullyQualifiedUserName
    {
        /// <summary>
        /// Gets or sets the LabelName of the UserName.
        /// </summary>
        public string LabelName { get; set; }

        /// <summary>
        /// Gets or sets the UserName.
        /// </summary>
        public string UserName { get; set; }

        public ParsedFullyQualifiedUserName() { }

        ///<summary>
        /// Returns the FQN in LabelName:UserName format.
        ///</summary>
        ///<returns>The FQN string.</returns>
        public override string ToString()
        {
            // Neither part is escaped, so a colon inside the label makes the result ambiguous. A
            // null part becomes empty: LabelName "AD" with UserName null gives "AD:".
            return LabelName + ":" + UserName;
        }
    }
}
