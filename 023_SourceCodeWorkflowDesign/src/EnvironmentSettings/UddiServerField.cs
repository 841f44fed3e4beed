/*
 * Keeps three UDDI endpoint URLs, publish, inquire and extensions, packed into one XML element
 * that serves as the field's stored value. CreateValueFromCustomProperties writes a UddiServer
 * element carrying the three URLs as attributes, with no XML declaration.
 * InitializeCustomProperties parses that string back and reads each attribute into its property.
 * OnValidate checks the URLs one after another against the listed characters and reports only the
 * first one that fails.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	[Serializable]
	public sealed class UddiServerField : EnvironmentField
	{
		#region Invalid Character List

		/// <summary>
		/// Characters that make OnValidate reject a URL; '/', ':' and '?' are allowed.
		/// </summary>
		private const string _cInvalidChars = @"\*""<>|";
		#endregion

		// Private Data
		private string _publishUrl;
		private string _inquireUrl;
		private string _extensionsUrl;

		//Constructor

		public UddiServerField()
		{
		}

		private UddiServerField(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
			: base(si, context)
		{
		}

		#region Properties
		[FieldDisplayable("PublishUrl", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelPublishUrl",typeof(UddiServerField))]
		public string PublishUrl
		{
			get { return _publishUrl; }
			set { _publishUrl = value; }
		}

		[FieldDisplayable("InquireUrl", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelInquireUrl",typeof(UddiServerField))]
		public string InquireUrl
		{
			get { return _inquireUrl; }
			set { _inquireUrl = value; }
		}

		[FieldDisplayable("ExtensionsUrl", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelExtensionsUrl",typeof(UddiServerField))]
		public string ExtensionsUrl
		{
			get { return _extensionsUrl; }
			set { _extensionsUrl = value; }
		}
		#endregion

		#region Conversion Methods

		public override string CreateValueFromCustomProperties()
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			// Disposing the writer at the end of the using block closes the open element and
			// flushes into sb, so sb is read only after the block.
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				// The end element is never written explicitly; disposing the writer closes it.
				writer.WriteStartElement("UddiServer");
				writer.WriteAttributeString("PublishUrl", _publishUrl);
				writer.WriteAttributeString("InquireUrl", _inquireUrl);
				writer.WriteAttributeString("ExtensionsUrl", _extensionsUrl);
			}
			return sb.ToString();
		}

		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();
			if (!string.IsNullOrEmpty(Value))
			{
				//No need to build the whole XML document, the working values will be available
				//from the attributes pulled from the selection
				XmlTextReader reader = new XmlTextReader(new StringReader(Value));
				// Prohibiting DTDs and clearing the resolver stops the reader from processing DTDs
				// or fetching external resources while parsing the stored value.
				reader.DtdProcessing = DtdProcessing.Prohibit;
				reader.XmlResolver = null;
				XPathDocument doc = new XPathDocument(reader);
				XPathNavigator nav = doc.CreateNavigator();
				// Selects the UddiServer root element; if the value has a different root, parent
				// is null and the following GetAttribute calls throw.
				XPathNavigator parent = nav.SelectSingleNode("UddiServer");
				// GetAttribute returns an empty string for a missing attribute, so an absent URL
				// becomes "" rather than null.
				_publishUrl = parent.GetAttribute("PublishUrl", string.Empty);
				_inquireUrl = parent.GetAttribute("InquireUrl", string.Empty);
				_extensionsUrl = parent.GetAttribute("ExtensionsUrl", string.Empty);
			}
		}
		#endregion
		#region IsValueValid
		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult result = base.OnValidate();
			// The checks run in order publish, inquire, extensions, and the error names the first
			// property that fails.
			if (!string.IsNullOrEmpty(_publishUrl) && _publishUrl.IndexOfAny(_cInvalidChars.ToCharArray()) > 0)
			{
				result = new FieldValidationResult(Resource.errorValidSiteURL, @"PublishUrl");
				return result;
			}
			if (!string.IsNullOrEmpty(_inquireUrl) && _inquireUrl.IndexOfAny(_cInvalidChars.ToCharArray()) > 0)
			{
				result = new FieldValidationResult(Resource.errorValidSiteURL, @"InquireUrl");
				return result;
			}
			if (!string.IsNullOrEmpty(_extensionsUrl) && _extensionsUrl.IndexOfAny(_cInvalidChars.ToCharArray()) > 0)
			{
				result = new FieldValidationResult(Resource.errorValidSiteURL, @"ExtensionsUrl");
				return result;
			}
			return result;
		}
		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			_publishUrl = null;
			_inquireUrl = null;
			_extensionsUrl = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
