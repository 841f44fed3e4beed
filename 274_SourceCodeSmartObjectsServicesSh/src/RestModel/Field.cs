/*
 * Describes one list field as it appears in REST JSON, mapping each camel-case JSON name onto a
 * property. It covers identity, names, type, display and output formats as integers, numeric
 * bounds, percentage display and whether multiple values are allowed.
 */
using Newtonsoft.Json;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class Field
	{
		[JsonProperty("id")]
		public Guid Id
		{
			get;

			set;
		}

		[JsonProperty("displayFormat")]
		public int DisplayFormat
		{
			get;

			set;
		}

		[JsonProperty("internalName")]
		public string InternalName
		{
			get;

			set;
		}

		[JsonProperty("entityPropertyName")]
		public string EntityPropertyName
		{
			get;

			set;
		}

		/// <summary>
		/// The bounds are single-precision floats, so very large or very precise JSON numbers lose
		/// precision when read into them.
		/// </summary>
		[JsonProperty("maximumValue")]
		public float MaximumValue
		{
			get;

			set;
		}

		[JsonProperty("minimumValue")]
		public float MinimumValue
		{
			get;

			set;
		}

		[JsonProperty("showAsPercentage")]
		public bool ShowAsPercentage
		{
			get;

			set;
		}

		[JsonProperty("title")]
		public string Title
		{
			get;

			set;
		}

		[JsonProperty("typeAsString")]
		public string TypeAsString
		{
			get;

			set;
		}

		[JsonProperty("typeDisplayName")]
		public string TypeDisplayName
		{
			get;

			set;
		}

		[JsonProperty("outputType")]
		public int OutputType
		{
			get;

			set;
		}

        [JsonProperty("allowMultipleValues")]
        public bool AllowMultipleValues { get; set; }
	}
}
