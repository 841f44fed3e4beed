using System.Xml;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// A service the workflow server loads by type name from its setup and runs beside it: Start
	/// receives the service's own setup node, Stop is called when the server unloads.
	/// </summary>
	public interface IK2Service
	{
		void Start(XmlNode Setup);
		void Stop();
	}
}
