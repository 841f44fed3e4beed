using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// Represents a task that will be updated.
	/// </summary>
	[XmlRoot(ElementName = "UpdateTask", Namespace = "http://schemas.k2.com/task/d1")]
	[DataContract(Name = "UpdateTask", Namespace = "http://schemas.k2.com/task/d1")]
	public class UpdateTask
	{
		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		/// <value>The ID.</value>
		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		/// <summary>
		/// Gets or sets the task.
		/// </summary>
		/// <value>The task.</value>
		[XmlElement(ElementName = "Task", Namespace = "http://schemas.k2.com/task/d1")]
		[DataMember(Name = "Task")]
		public Task Task { get; set; }

		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		[XmlAttribute(AttributeName = "Action")]
		[DataMember(Name = "Action")]
		public string Action { get; set; }
	}
}
