namespace SourceCode.WebDesigner.Deployment.K2Process.Lines.Default
{
	/// <summary>
	/// The different line port states
	/// </summary>
	public enum PortStates
	{
		/// <summary>
		/// The top ports
		/// </summary>
		topPorts_,
		/// <summary>
		/// The bottom ports
		/// </summary>
		bottomPorts_,
		/// <summary>
		/// The left ports
		/// </summary>
		leftPorts_,
		/// <summary>
		/// The right ports
		/// </summary>
		rightPorts_
	}
}
