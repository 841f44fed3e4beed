using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Forms.Properties;

namespace SourceCode.Workflow.Plugins.Forms.Environment
{
	/// <summary>
	/// FormsDesignerUrlField
	/// </summary>
	[Serializable()]
	public class FormsDesignerUrlField : EnvironmentField
	{
		private const string _cInvalidChars = "\\*\"<>|";
		private string _designerUrl;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FormsDesignerUrlField()
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="si">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private FormsDesignerUrlField(SerializationInfo si, StreamingContext context) : base(si, context)
		{
		}

		/// <summary>
		/// The url of the designer
		/// </summary>
		[FieldDisplayable("DesignerURL", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelWebServiceURL", typeof(WebServiceField))]
		public string DesignerURL
		{
			get
			{
				return _designerUrl;
			}
			set
			{
				_designerUrl = value;
			}
		}

		/// <summary>
		/// CreateValueFromCustomProperties
		/// </summary>
		/// <returns>string value from the custom properties.  this will set get/setvalue</returns>
		public override string CreateValueFromCustomProperties()
		{
			// The stored field value comes from this property, so setting DesignerURL only takes
			// effect once the value is rebuilt through this method.
			return _designerUrl;
		}

		/// <summary>
		/// Called after the value property is set.  The derived class
		/// will initialize any custom properties.
		/// </summary>
		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();
			// Runs after Value is set, copying the stored value back into the property so the
			// designer shows what was saved.
			_designerUrl = Value;
		}

		/// <summary>
		/// OnValidate
		/// </summary>
		/// <returns>FieldValidationResult.</returns>
		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult fieldValidationResults = base.OnValidate();

			// A null or empty URL is not checked here; only the base validation result applies to
			// it.
			if (!string.IsNullOrEmpty(DesignerURL))
			{
				// Any one listed character, at any position, fails the whole value; an index of 0
				// counts as found.
				if (DesignerURL.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
				{
					// The result names "DesignerURL" so the error can be tied to that displayed
					// property.
					fieldValidationResults = new FieldValidationResult(Resources.errorInvalidDesignerUrl, "DesignerURL");
					return fieldValidationResults;
				}
			}
			return fieldValidationResults;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">bool</param>
		protected override void Dispose(bool disposing)
		{
			// The reference is cleared before the base class disposes, so the property reads null
			// afterwards.
			_designerUrl = null;
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// FormsRuntimeUrlField
	/// </summary>
	[Serializable()]
	public class FormsRuntimeUrlField : EnvironmentField
	{
		/// <summary>
		/// Same character set as the designer field: slash and colon stay allowed so scheme and
		/// path separators pass validation.
		/// </summary>
		private const string _cInvalidChars = "\\*\"<>|";
		private string _runtimeUrl;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FormsRuntimeUrlField()
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="si">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private FormsRuntimeUrlField(SerializationInfo si, StreamingContext context) : base(si, context)
		{
		}

		/// <summary>
		/// The url of the runtime
		/// </summary>
		[FieldDisplayable("RuntimeURL", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelWebServiceURL", typeof(WebServiceField))]
		public string RuntimeURL
		{
			get
			{
				return _runtimeUrl;
			}
			set
			{
				_runtimeUrl = value;
			}
		}

		/// <summary>
		/// CreateValueFromCustomProperties
		/// </summary>
		/// <returns>string value from the custom properties.  this will set get/setvalue</returns>
		public override string CreateValueFromCustomProperties()
		{
			// The stored field value is built from RuntimeURL, so changes to the property persist
			// only through this method.
			return _runtimeUrl;
		}

		/// <summary>
		/// Called after the value property is set.  The derived class
		/// will initialize any custom properties.
		/// </summary>
		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();
			// Copies the freshly set Value into RuntimeURL after the base class initializes.
			_runtimeUrl = Value;
		}

		/// <summary>
		/// OnValidate
		/// </summary>
		/// <returns>FieldValidationResult.</returns>
		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult fieldValidationResults = base.OnValidate();

			// An empty or null runtime URL skips the character check and returns the base result
			// unchanged.
			if (!string.IsNullOrEmpty(RuntimeURL))
			{
				if (RuntimeURL.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
				{
					fieldValidationResults = new FieldValidationResult(Resources.errorInvalidRuntimeUrl, "RuntimeURL");
					return fieldValidationResults;
				}
			}
			return fieldValidationResults;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">bool</param>
		protected override void Dispose(bool disposing)
		{
			_runtimeUrl = null;
			base.Dispose(disposing);
		}
	}

	///<summary>
	/// Forms context flags.
	///</summary>
	[Flags]
	public enum FormsContextEnum
	{
		/// <summary>
		/// None
		/// </summary>
		None = 0x00,
		/// <summary>
		/// Category
		/// </summary>
		Category = 0x01,
		/// <summary>
		/// Form
		/// </summary>
		Form = 0x02,
		/// <summary>
		/// View
		/// </summary>
		View = 0x04,
		/// <summary>
		/// Parameter
		/// </summary>
		Parameter = 0x08,
		/// <summary>
		/// InputControl
		/// </summary>
		InputControl = 0x10,
		/// <summary>
		/// ListingControl
		/// </summary>
		ListingControl = 0x20,
		/// <summary>
		/// Field
		/// </summary>
		Field = 0x40,
		/// <summary>
		/// Designer view source.
		/// </summary>
		ViewSource = 0x80
	}

	/// <summary>
	/// Forms context
	/// </summary>
	public class FormsServerContext
	{
		/// <summary>
		/// FormsContextEnum
		/// </summary>
		public FormsContextEnum FormsContextEnum { get; set; }

		/// <summary>
		/// LimitTreePath
		/// </summary>
		public List<string> LimitTreePath { get; set; }
	}
}
