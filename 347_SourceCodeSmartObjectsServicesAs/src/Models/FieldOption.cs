/*
 * Describes one selectable choice of a field: its text, its value, whether it is selected and
 * where it is drawn on a page.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class FieldOption
    {
        /// <summary>
        /// The render type is written as its enum member name because of StringEnumConverter.
        /// </summary>
        [JsonProperty("graphicRenderType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GraphicRenderType GraphicRenderType {get;set;}
        [JsonProperty("selected")]
        public bool Selected {get;set;}
        [JsonProperty("text")]
        public string Text {get;set;}
        [JsonProperty("value")]
        public string Value {get;set;}
        [JsonProperty("pageIndex")]
        public int PageIndex {get;set;}
        /// <summary>
        /// Position and Size reuse the same types as Field and stay null unless assigned.
        /// </summary>
        [JsonProperty("position")]
        public Coordinate Position {get;set;}
        [JsonProperty("size")]
        public FieldSize Size {get;set;}
    }
}
