/*
 * Pre-encoded camelCase JSON property names, each built once with JsonEncodedText so
 * Utf8JsonWriter calls can reuse them without escaping the text again. Every value is a static
 * get-only property created when the class is first used and shared by all callers.
 */
using System.Text.Json;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	internal static class JsonProperties
	{
		public static JsonEncodedText Metadata { get; } = JsonEncodedText.Encode("metadata");
		public static JsonEncodedText SystemName { get; } = JsonEncodedText.Encode("systemName");
		public static JsonEncodedText Objects { get; } = JsonEncodedText.Encode("objects");
		/// <summary>
		/// MetadataModel.Converter writes these two keys but reads the literal strings
		/// "displayName" and "description", so a spelling change here must be matched there.
		/// </summary>
		public static JsonEncodedText DisplayName { get; } = JsonEncodedText.Encode("displayName");
		public static JsonEncodedText Description { get; } = JsonEncodedText.Encode("description");
		public static JsonEncodedText Inputs { get; } = JsonEncodedText.Encode("inputs");
		public static JsonEncodedText RequiredInputs { get; } = JsonEncodedText.Encode("requiredInputs");
		public static JsonEncodedText Outputs { get; } = JsonEncodedText.Encode("outputs");
		public static JsonEncodedText Parameters { get; } = JsonEncodedText.Encode("parameters");
		public static JsonEncodedText RequiredParameters { get; } = JsonEncodedText.Encode("requiredParameters");
		public static JsonEncodedText Type { get; } = JsonEncodedText.Encode("type");
		public static JsonEncodedText Version { get; } = JsonEncodedText.Encode("version");
		public static JsonEncodedText IsActive { get; } = JsonEncodedText.Encode("isActive");
		public static JsonEncodedText Properties { get; } = JsonEncodedText.Encode("properties");
		public static JsonEncodedText Methods { get; } = JsonEncodedText.Encode("methods");
		public static JsonEncodedText ExtendedType { get; } = JsonEncodedText.Encode("extendedType");
		public static JsonEncodedText ServiceConfiguration { get; } = JsonEncodedText.Encode("serviceConfiguration");
		/// <summary>
		/// The member is named VerbatimSchema, but the key it writes is "schema".
		/// </summary>
		public static JsonEncodedText VerbatimSchema { get; } = JsonEncodedText.Encode("schema");
		public static JsonEncodedText Events { get; } = JsonEncodedText.Encode("events");
		public static JsonEncodedText Inboxes { get; } = JsonEncodedText.Encode("inboxes");
		public static JsonEncodedText AssociatedMethod { get; } = JsonEncodedText.Encode("associatedMethod");
	}
}
