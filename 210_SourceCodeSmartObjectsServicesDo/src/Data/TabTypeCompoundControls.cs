/*
 * Concrete tab types, each built on one of the layers in TabPrimitives. Most derive from NamedTab
 * and so carry placement, conditions, template flags, styling and a name; a few stop lower in the
 * chain. Types that add fields bind each one to a JSON name. Most added fields are nullable and
 * stay null until set, but TitleTab, ZipTab and InitialHereTab.ScaleValue use plain bools and ints
 * that always hold a value.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    /// <summary>
    /// Adds nothing, so it has only TabControl's placement and ownership fields, with no
    /// conditions, styling, template flags or name.
    /// </summary>
    public class EnvelopeIdTab : TabControl { }

    /// <summary>
    /// Derives from StyledTab rather than NamedTab, so it has conditions, template flags and
    /// styling but no Name field.
    /// </summary>
    public class ApproveTab : StyledTab
    {
        [JsonProperty("buttonText")]
        public string ButtonText = null;

        [JsonProperty("Height")]
        public int? Height = null;

        [JsonProperty("Width")]
        public int? Width = null;
    }

    public class CheckboxTab : NamedTab
    {
        /// <summary>
        /// The C# name RequireInitialOnSharedTabChange is bound to the shorter JSON name
        /// requireInitialOnSharedChange; search by the JSON name when tracing a payload.
        /// </summary>
        [JsonProperty("requireInitialOnSharedChange")]
        public bool? RequireInitialOnSharedTabChange = null;

        [JsonProperty("selected")]
        public bool? Selected = null;

        [JsonProperty("shared")]
        public bool? Shared = null;
    }

    public class CompanyTab : NamedTab
    {
        [JsonProperty("concealValueOnDocument")]
        public bool? ConcealValueOnDocument = null;

        [JsonProperty("disableAutoSize")]
        public bool? DisableAutoSize = null;

        [JsonProperty("locked")]
        public bool? Locked = null;

        [JsonProperty("required")]
        public bool? Required = null;

        /// <summary>
        /// The value is kept as text; no format is checked here.
        /// </summary>
        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    public class DateSignedTab : NamedTab
    {
        /// <summary>
        /// A DateTime?, so its text form in JSON follows the serializer's date settings rather than
        /// a format fixed here.
        /// </summary>
        [JsonProperty("value")]
        public DateTime? Value = null;
    }

    public class DateTab : NamedTab
    {
        /// <summary>
        /// Typed like DateSignedTab.Value; null leaves the date unset.
        /// </summary>
        [JsonProperty("value")]
        public DateTime? Value = null;
    }

    /// <summary>
    /// Same shape as ApproveTab: conditions, template flags and styling, without a name.
    /// </summary>
    public class DeclineTab : StyledTab
    {
        [JsonProperty("buttonText")]
        public string ButtonText = null;

        [JsonProperty("Height")]
        public int? Height = null;

        /// <summary>
        /// Has no initializer, but as an int? it still starts null like the other optional sizes.
        /// </summary>
        [JsonProperty("Width")]
        public int? Width;
    }

    public class EmailTab : NamedTab
    {
        /// <summary>
        /// Bound to requireInitialOnSharedChange, like the CheckboxTab field of the same C# name.
        /// </summary>
        [JsonProperty("requireInitialOnSharedChange")]
        public bool? RequireInitialOnSharedTabChange = null;

        [JsonProperty("concealValueOnDocument")]
        public bool? ConcealValueOnDocument = null;

        [JsonProperty("disableAutoSize")]
        public bool? DisableAutoSize = null;

        [JsonProperty("height")]
        public int? Height = null;

        [JsonProperty("locked")]
        public bool? Locked = null;

        [JsonProperty("required")]
        public bool? Required = null;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    /// <summary>
    /// EmailAddressTab, FirstNameTab, FullNameTab and LastNameTab add no fields; they share
    /// NamedTab's members and differ only by type.
    /// </summary>
    public class EmailAddressTab : NamedTab { }

    public class FirstNameTab : NamedTab { }

    public class FullNameTab : NamedTab { }

    public class InitialHereTab : NamedTab
    {
        [JsonProperty("optional")]
        public bool? Optional = null;

        /// <summary>
        /// A plain int, so it is 0 unless set, while SignHereTab.ScaleValue is nullable and stays
        /// null.
        /// </summary>
        [JsonProperty("scaleValue")]
        public int ScaleValue;
    }

    public class LastNameTab : NamedTab { }

    /// <summary>
    /// Carries size, sharing and a value, but no locked or required flags.
    /// </summary>
    public class NoteTab : NamedTab
    {
        [JsonProperty("height")]
        public int? Height = null;

        [JsonProperty("shared")]
        public bool? Shared = null;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    public class NumberTab : NamedTab
    {
        [JsonProperty("requireInitialOnSharedChange")]
        public bool? RequireInitialOnSharedTabChange = null;

        [JsonProperty("concealValueOnDocument")]
        public bool? ConcealValueOnDocument = null;

        [JsonProperty("disableAutoSize")]
        public bool? DisableAutoSize = null;

        [JsonProperty("height")]
        public int? Height = null;

        [JsonProperty("locked")]
        public bool? Locked = null;

        [JsonProperty("required")]
        public bool? Required = null;

        /// <summary>
        /// A string even on a number tab, so no numeric check happens here.
        /// </summary>
        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    public class SignHereTab : NamedTab
    {
        [JsonProperty("optional")]
        public bool? Optional = null;

        [JsonProperty("scaleValue")]
        public int? ScaleValue = null;
    }

    /// <summary>
    /// Derives from TemplateTab, so it has placement, conditions and template flags but neither
    /// styling nor a name.
    /// </summary>
    public class SignerAttachmentTab : TemplateTab
    {
        [JsonProperty("optional")]
        public bool? Optional = null;

        [JsonProperty("required")]
        public bool? Required = null;
    }

    public class SSNTab : NamedTab
    {
        [JsonProperty("height")]
        public int? Height = null;

        [JsonProperty("locked")]
        public bool? Locked = null;

        [JsonProperty("required")]
        public bool? Required = null;

        /// <summary>
        /// Here the C# name matches its JSON name, unlike the CheckboxTab, EmailTab and NumberTab
        /// fields bound to the same JSON name.
        /// </summary>
        [JsonProperty("requireInitialOnSharedChange")]
        public bool? RequireInitialOnSharedChange = null;

        [JsonProperty("shared")]
        public bool? Shared = null;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    public class TextTab : NamedTab
    {
        [JsonProperty("height")]
        public int? Height = null;

        [JsonProperty("locked")]
        public bool? Locked = null;

        [JsonProperty("required")]
        public bool? Required = null;

        [JsonProperty("isPaymentAmount")]
        public bool? IsPaymentAmount = null;

        [JsonProperty("requireInitialOnSharedChange")]
        public bool? RequireInitialOnSharedChange = null;

        [JsonProperty("validationMessage")]
        public string ValidationMessage = null;

        /// <summary>
        /// Bound to validationPattern; that JSON name, not the C# spelling, is what appears in the
        /// JSON.
        /// </summary>
        [JsonProperty("validationPattern")]
        public string ValidationPAttern = null;

        [JsonProperty("shared")]
        public bool? Shared = null;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int? Width = null;
    }

    /// <summary>
    /// Locked, Required and Width are non-nullable, so they always hold a value, false or 0 unless
    /// set, and cannot be left unset.
    /// </summary>
    public class TitleTab : NamedTab
    {
        [JsonProperty("locked")]
        public bool Locked = false;

        [JsonProperty("required")]
        public bool Required = false;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int Width = 0;
    }

    /// <summary>
    /// Every flag and size here is a plain bool or int defaulting to false or 0, so an unset ZipTab
    /// still carries those values; only Value can be null.
    /// </summary>
    public class ZipTab : NamedTab
    {
        [JsonProperty("height")]
        public int Height = 0;

        [JsonProperty("locked")]
        public bool Locked = false;

        [JsonProperty("required")]
        public bool Required = false;

        [JsonProperty("requireInitialOnSharedChange")]
        public bool RequireInitialOnSharedChange = false;

        [JsonProperty("shared")]
        public bool Shared = false;

        [JsonProperty("value")]
        public string Value = null;

        [JsonProperty("width")]
        public int Width = 0;
    }
}
