using SourceCode.PdfConverter.Api.Controllers.ValidationAttributes;
using SourceCode.PdfConverter.Api.Converter;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SourceCode.PdfConverter.Api.Controllers.Models
{
    /// <summary>
    /// Convert Request
    /// </summary>
    public class ConvertRequest
    {
        /// <summary>
        /// Required. The content to convert.
        /// If the requestType is HTML this should be full html.
        /// If the requestType is URL this should be a Base64 encoded valid URL.
        /// </summary>
        [Required]
        [JsonPropertyName("content")]
        public string Content { get; set; }

        /// <summary>
        /// Required. Valid values are HTML or URL.
        /// </summary>
        [Required]
        [JsonPropertyName("requestType")]
        public RequestType RequestType { get; set; }

        /// <summary>
        /// When using the HTML requestType this optional value can be used to set the base URL for a HTML page.
        /// If ommitted the base URL will be "http" protocol suffixed with the client host and path.
        /// </summary>
        /// <example>http://localhost/api/v1/convert/</example>
        [JsonPropertyName("urlBase")]
        [HttpScheme(ErrorMessage = "Invalid Base Url format")]
        public string URLBase { get; set; }

        /// <summary>
        /// Optional.
        /// One of: A0, A1, A2, A3, A4, A5, A6, A7, A8, A9, A10 ARCHA, ARCHB, ARCHC, ARCHD, ARCHE, B0, B1, B2, B3, B4, B5, FLSA, HALFLETTER, LEDGER, LEGAL, LETTER, LETTER11X17, NOTE
        /// </summary>
        [JsonPropertyName("pageSize")]
        [EnumDataType(typeof(PrintPageSize), ErrorMessage = "Unsupported page size")]
        public string PageSize { get; set; }

        /// <summary>
        /// Optional.
        /// One of: Landscape, Portrait
        /// </summary>
        [JsonPropertyName("pageOrientation")]
        [EnumDataType(typeof(PrintPageOrientation), ErrorMessage = "Unsupported page orientation")]
        public string PageOrientation { get; set; }

        /// <summary>
        /// Required. Indicates the delay, in milliseconds, in which the the PDF converter will inject a window.callPhantom object into the page.
        /// A value of 0 means convert immediately after the window.onload event triggers.
        /// A value of 200 will wait 200ms after the window.onload event triggers before converting.
        /// If your HTML content generates a blank PDF page then there may be an issue completing processing before the conversion occurs and adjusting this value may resolve the issue
        /// </summary>
        [Required]
        [JsonPropertyName("conversionDelay")]
        public int ConversionDelay { get; set; }

        /// <summary>
        /// Required. When set to true, any iframes will be removed before generating the pdf.
        /// NOTE: This includes iframes referenced via tags like &lt;iframe id="myFrame" src="..."/&gt;, as well as iframes referenced dynamically.
        /// (e.g. &lt;script&gt;window.document.createElement("iframe"), ...&lt;/script&gt;)
        /// </summary>
        [Required]
        [JsonPropertyName("cleanIFrames")]
        public bool CleanIFrames { get; set; }

        /// <summary>
        /// Required. Left Margin in points (1/72nd of an inch)
        /// </summary>
        [Required]
        [JsonPropertyName("leftMargin")]
        public int LeftMargin { get; set; }

        /// <summary>
        /// Required. Right Margin in points (1/72nd of an inch)
        /// </summary>
        [Required]
        [JsonPropertyName("rightMargin")]
        public int RightMargin { get; set; }

        /// <summary>
        /// Required. Top Margin in points (1/72nd of an inch)
        /// </summary>
        [Required]
        [JsonPropertyName("topMargin")]
        public int TopMargin { get; set; }

        /// <summary>
        /// Required. Bottom Margin in points (1/72nd of an inch)
        /// </summary>
        [Required]
        [JsonPropertyName("bottomMargin")]
        public int BottomMargin { get; set; }

        /// <summary>
        /// Like the other bool and int members, this cannot be absent in a way Required detects. A
        /// missing JSON property deserializes to false or 0, which is non-null and passes
        /// validation.
        /// </summary>
        [Required]
        [JsonPropertyName("warmUp")]
        public bool WarmUp { get; set; }
    }
}
