namespace SourceCode.QA.SmartFormsTester.AJAX
{
	/// <summary>
	/// The frame class
	/// </summary>
    public class Frame
    {
	    /// <summary>
	    /// Gets or sets the unique identifier.
	    /// </summary>
	    /// <value>
	    /// The unique identifier.
	    /// </value>
        public string Guid { get; set; }
	    /// <summary>
	    /// Gets or sets the sub identifier.
	    /// </summary>
	    /// <value>
	    /// The sub identifier.
	    /// </value>
        public string SubID { get; set; }
	    /// <summary>
	    /// Gets or sets the state.
	    /// </summary>
	    /// <value>
	    /// The state.
	    /// </value>
        public string State { get; set; }
    }
}
