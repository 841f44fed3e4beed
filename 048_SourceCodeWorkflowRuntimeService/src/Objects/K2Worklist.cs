using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// A worklist item as the runtime services hand it to their callers and take it back, as XML:
	/// its process instance, destination, event and actions.
	/// </summary>
	public class K2Worklist
	{
		public K2Worklist()
		{
			Platform = string.Empty;
			Actions = new List<K2Action>();
			ProcessInstance = new K2Process();
			ActivityInstanceDestination = new K2ActivityInstanceDestination();
			EventInstance = new K2EventInstance();
		}

		public int ID { get; set; }

		public string SerialNumber { get; set; }

		public string Platform { get; set; }

		public string Data { get; set; }

		public string AllocatedUser { get; set; }

		public List<K2Action> Actions { get; set; }

		public K2Process ProcessInstance { get; set; }

		public K2ActivityInstanceDestination ActivityInstanceDestination { get; set; }

		public K2EventInstance EventInstance { get; set; }

		public string Serialize()
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(typeof(K2Worklist)).Serialize(writer, this);
				return writer.ToString();
			}
		}

		public K2Worklist DeSerialize(string xml)
		{
			using (StringReader reader = new StringReader(xml))
				return (K2Worklist)new XmlSerializer(typeof(K2Worklist)).Deserialize(reader);
		}
	}
}
