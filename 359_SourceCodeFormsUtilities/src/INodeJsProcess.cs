using System.Linq;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Sends one request at a time to a Node.js child and returns its answer.
	/// </summary>
	public interface INodeJsProcess
	{
		/// <summary>
		/// Sends a request to the Node.js process and returns the response.
		/// </summary>
		/// <param name="request"> The request object, sent as JSON. </param>
		/// <returns> The response from the Node.js process. </returns>
		string ExecuteRequest(object request);
	}
}
