/*
 * Gathers fixed string names used across the endpoint code into one static class of compile-time
 * constants; nothing here holds state or runs logic.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	/// <summary>
	/// These are const fields, so C# copies each value into every assembly that reads it, and
	/// changing a value needs those assemblies rebuilt as well.
	/// </summary>
	public static class Constants
	{
		public const string Deserialize = @"Deserialize";
		public const string DeserializeArray = @"DeserializeArray";
		public const string DeserializeTypedArray = @"DeserializeTypedArray";
		public const string EndpointMethodType = @"endpointMethodType";
		public const string EndpointPropertyType = @"endpointPropertyType";
		public const string Execute = @"Execute";
		public const string GetEnums = @"GetEnums";
		/// <summary>
		/// Casing differs between entries, lowercase here against PascalCase names such as Execute,
		/// so any case-sensitive lookup must use each value exactly.
		/// </summary>
		public const string IsArray = @"isarray";
		public const string List = @"List";
		public const string ListToSerializedItem = @"ListToSerializedItem";
		public const string MethodInfoName = @"methodInfoName";
		public const string MethodParameters = @"methodparameters";
		public const string ObjectTypesFolder = @"ObjectTypesFolder";
		public const string ParameterInfoName = @"parameterInfoName";
		public const string PropertyInfoName = @"propertyInfoName";
		public const string Read = @"Read";
		public const string ReadToSerializedItem = @"ReadToSerializedItem";
		public const string Serialize = @"Serialize";
		public const string SerializeAddItemToArray = @"SerializeAddItemToArray";
		public const string SerializeItemToArray = @"SerializeItemToArray";
		public const string SerializeListToArray = @"SerializeListToArray";
		public const string ServiceObject = @"serviceobject";
		public const string SystemTypesFolder = @"SystemTypesFolder";
		public const string TypeFullName = @"typeFullName";
		/// <summary>
		/// A single pipe character, held as a string rather than a char.
		/// </summary>
		public const string TypeSeperator = @"|";
	}
}
