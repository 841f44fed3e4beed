namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// This type carries no state or behaviour.
	/// </summary>
	public class K2Bytes
	{
		public K2Bytes()
		{
		}
	}
}
