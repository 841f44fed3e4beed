/*
 * Abstract layers shared by the tab types. TabControl holds placement, anchoring and ownership,
 * and each subclass adds one concern in turn: conditional display, template flags, text styling
 * and a name. Members other than Type and the private backing field carry JsonProperty names.
 * Nullable members stay null until set.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    /// <summary>
    /// Placement can come from fixed X/Y coordinates on PageNumber or from AnchorString with
    /// offsets; both sets of fields exist side by side, and nothing here chooses between them.
    /// </summary>
    public abstract class TabControl
    {
        [JsonProperty("anchorString")]
        public string AnchorString = null;

        [JsonProperty("anchorIgnoreIfNotPresent")]
        public bool? AnchorIgnoreIfNotPresent = null;

        [JsonProperty("anchorUnits")]
        public string AnchorUnits = null;

        [JsonProperty("anchorYOffSet")]
        public int? AnchorYOffSet = null;

        [JsonProperty("anchorXOffSet")]
        public int? AnchorXOffSet = null;

        [JsonProperty("documentId")]
        public string DocumentId = null;

        /// <summary>
        /// PageNumber, XPosition and YPosition are non-nullable ints, so they are 0 unless set,
        /// whereas the anchor fields can stay null.
        /// </summary>
        [JsonProperty("pageNumber")]
        public int PageNumber;

        [JsonProperty("tabLabel")]
        public string Label = null;

        [JsonProperty("recipientId")]
        public string RecipientId = null;

        [JsonProperty("xPosition")]
        public int XPosition = 0;

        [JsonProperty("yPosition")]
        public int YPosition = 0;

        /// <summary>
        /// Not serialized; it records the kind of tab, which TabConverter fills in from the JSON
        /// property name when reading.
        /// </summary>
        [JsonIgnore]
        public TabType Type;
   }

    public abstract class ConditionalTab : TabControl
    {
        [JsonProperty("conditionalParentLabel")]
        public string ConditionalParentLabel = null;

        [JsonProperty("conditionalParentValue")]
        public string ConditionalParentValue = null;
    }

    public abstract class TemplateTab : ConditionalTab
    {
        [JsonProperty("templateLocked")]
        public bool? TemplateLocked = null;

        [JsonProperty("templateRequired")]
        public bool? TemplateRequired = null;
    }

    public abstract class StyledTab : TemplateTab
    {
        [JsonProperty("bold")]
        public bool? Bold = null;

        [JsonProperty("font")]
        public string Font = null;

        /// <summary>
        /// Backing field for FontColor; starts null.
        /// </summary>
        private string _fontColor = null;
        [JsonProperty("fontColor")]
        public string FontColor
        {
            get => _fontColor;
            set
            {
                // A null or empty value is ignored, so the previous color stays and cannot be
                // cleared this way; otherwise every space is removed, e.g. "0, 128, 255" becomes
                // "0,128,255".
                if (!String.IsNullOrEmpty(value))
                {
                    _fontColor = value.Replace(" ", ""); // DocuSign does not like color values with a space after the comma.
                }
            }
        }

        [JsonProperty("fontSize")]
        public int? FontSize = null;

        [JsonProperty("italic")]
        public bool? Italic = null;

        [JsonProperty("underline")]
        public bool? Underline = null;
    }

    public abstract class NamedTab : StyledTab
    {
        [JsonProperty("name")]
        public string Name = null;
    }
}
