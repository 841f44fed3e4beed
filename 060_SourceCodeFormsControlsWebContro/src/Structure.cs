using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
	/// <summary>
	/// Serializable icon entry with a path, a display name and an ID value.
	/// </summary>
	[DataContract]
	public class Icon
	{
		[DataMember]
		public string IconPath { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string IdValue { get; set; }
	}

	/// <summary>
	/// Metadata class for storing the parent values of a node
	/// </summary>
	[DataContract]
	internal class Item
	{
		public Item()
		{
			ParentValues = new List<string>();
		}

		[DataMember]
		public List<string> ParentValues { get; set; }
	}
}
