/*
 * Describes one field placed on a document page: its type, its position and size, how it looks and
 * which signer fills it. Most enums are written as member names through StringEnumConverter.
 * Position, size, border sides and font decoration are nested objects that stay null unless
 * assigned. Options and default values are arrays for multiple-choice fields.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class Field
    {
        /// <summary>
        /// Each nested class property is a reference, so an unset one serializes as null rather
        /// than as an object with default members.
        /// </summary>
        [JsonProperty("borderSides")]
        public FieldBorderSides BorderSides {get;set;}
        [JsonProperty("certified")]
        public bool Certified {get;set;}
        /// <summary>
        /// An unset enum holds its zero value, and that value is still written by name. The
        /// converter is what keeps these enums as text on the wire.
        /// </summary>
        [JsonProperty("fieldType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FieldType FieldType {get;set;}
        [JsonProperty("inputType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public InputType InputType {get;set;}
        [JsonProperty("instructions")]
        public string Instructions {get;set;}
        [JsonProperty("name")]
        public string Name {get;set;}
        /// <summary>
        /// PageIndex defaults to 0 when unset, so a field built without it lands on whichever page
        /// index 0 refers to. Position gives the coordinates on that page.
        /// </summary>
        [JsonProperty("pageIndex")]
        public int PageIndex {get;set;}
        [JsonProperty("position")]
        public Coordinate Position {get;set;}
        /// <summary>
        /// DefaultValue(false) is honoured only when the serializer's DefaultValueHandling setting
        /// uses it. Under default settings, false is still written.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("required")]
        public bool Required {get;set;}
        [DefaultValue(false)]
        [JsonProperty("hidden")]
        public bool Hidden {get;set;}
        [JsonProperty("signer")]
        public string Signer {get;set;}
        [JsonProperty("size")]
        public FieldSize Size {get;set;}
        [JsonProperty("sourceGroup")]
        public string SourceGroup {get;set;}
        [JsonProperty("tag")]
        public string Tag {get;set;}
        [JsonProperty("fixedText")]
        public string FixedText {get;set;}
        [JsonProperty("timing")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Timing Timing {get;set;}
        /// <summary>
        /// Each option carries its own page, position and size, so the choices of one field can be
        /// placed independently of the field itself.
        /// </summary>
        [JsonProperty("options")]
        public FieldOption[] Options {get;set;}
        /// <summary>
        /// Holds option values as strings. Nothing here checks that they match any Options entry.
        /// </summary>
        [JsonProperty("multipleChoiceDefaultValues")]
        public string[] MultipleChoiceDefaultValues {get;set;}
        [JsonProperty("penColor")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PenColor PenColor {get;set;}
        [JsonProperty("signatureType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureType SignatureType {get;set;}
        [JsonProperty("signatureStyle")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureStyle SignatureStyle {get;set;}
        /// <summary>
        /// FontDecoration has no converter: it serializes as a nested object with three bools, not
        /// as an enum.
        /// </summary>
        [JsonProperty("fontDecoration")]
        public FontDecoration FontDecoration {get;set;}
        [JsonProperty("fontName")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FontName FontName {get;set;}
        /// <summary>
        /// A non-nullable int, so an unset font size is sent as 0.
        /// </summary>
        [JsonProperty("fontSize")]
        public int FontSize {get;set;}
        [JsonProperty("horizontalAlignment")]
        [JsonConverter(typeof(StringEnumConverter))]
        public HorizontalAlignment HorizontalAlignment {get;set;}
        [JsonProperty("signerInputType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SignerInputType SignerInputType {get;set;}
        [JsonProperty("verticalAlignment")]
        [JsonConverter(typeof(StringEnumConverter))]
        public VerticalAlignment VerticalAlignment {get;set;}
        [JsonProperty("wordWrap")]
        public bool WordWrap {get;set;}
        /// <summary>
        /// The formatter type is written by name, and FormatterCode is passed as free text
        /// alongside it.
        /// </summary>
        [JsonProperty("formatterType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FormatterType FormatterType {get;set;}
        [JsonProperty("formatterCode")]
        public string FormatterCode {get;set;}
    }
}
