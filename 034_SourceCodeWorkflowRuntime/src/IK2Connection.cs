namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// One client connection as the workflow server sees it: a frame goes back with a target byte,
	/// and per-connection state rides in Data.
	/// </summary>
	public interface IK2Connection
	{
		void Send(byte[] SendBuffer, byte Target, int StartPosition, int Length);
		void Send(byte[] SendBuffer, byte Target);
		SessionData Data { get; }
		object GetConnectionProperty(string propertyName);
	}
}
