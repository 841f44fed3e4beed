namespace SourceCode.KO
{
	/// <summary>
	/// Kind of destination, with the numbers of the client's DestinationType (a queue is a role): users sort below queues.
	/// </summary>
	public enum DestinationType
	{
		User = 1,
		Queue = 2,
		Group = 3
	}
}
