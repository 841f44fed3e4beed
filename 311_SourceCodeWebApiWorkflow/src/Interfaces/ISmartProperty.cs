using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Interfaces
{

	/// <summary>
	/// Mirrors a SmartObject client property: name, type, value and value behaviour, the array,
	/// system and unique flags, the joined SmartObject and associations, plus clearing, XML output
	/// and disposal. Clone returns the client SmartProperty type, while DeepClone returns object.
	/// </summary>
	public interface ISmartProperty
	{
		List<string> AssociationsTo { get; }
		bool IsArray { get; }
		bool IsSystem { get; }
		bool IsUnique { get; }
		string JoinedSmartObjectGuid { get; }
		string JoinedSmartObjectName { get; }
		SmartObjects.Client.MetaData Metadata { get; }
		string Name { get; }
		string ResultName { get; }
		string ServiceObjectName { get; }
		SmartObjects.Client.SmartObject SmartObject { get; }
		SmartObjects.Client.PropertyType Type { get; }
		string Value { get; set; }
		SmartObjects.Client.ValueBehaviour ValueBehaviour { get; set; }
		void Clear();
		SmartObjects.Client.SmartProperty Clone();
		object DeepClone();
		void Dispose();
		string ToXml();
	}
}
