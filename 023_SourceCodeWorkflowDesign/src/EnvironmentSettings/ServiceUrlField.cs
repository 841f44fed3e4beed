/*
 * Keeps a single URL as an environment field value. InitializeCustomProperties copies a non-empty
 * stored Value into Url, CreateValueFromCustomProperties returns Url as the value, and OnValidate
 * rejects a URL containing a listed character.
 */
using System;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	[Serializable]
	public sealed class ServiceUrlField : EnvironmentField
	{
		/// <summary>
		/// Unlike the connection-string fields, '/', ':' and '?' are not in this list, so ordinary
		/// URLs can pass.
		/// </summary>
		private const string _cInvalidChars = @"\*""<>|";
		private string _url;

		public ServiceUrlField(){}

		private ServiceUrlField(SerializationInfo si, StreamingContext context) : base(si, context){}

		#region Properties

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		#endregion

		#region Conversion Methods
		public override string CreateValueFromCustomProperties()
		{
			return _url;
		}

		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();

			// A null or empty Value leaves the current URL untouched.
			if (!string.IsNullOrEmpty(Value))
			{
				_url = Value;
			}
		}
		#endregion

		#region IsValueValid

		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult result = base.OnValidate();
			// A null or empty URL is not checked and passes with the base result.
			if (!string.IsNullOrEmpty(_url) && _url.IndexOfAny(_cInvalidChars.ToCharArray()) > 0)
			{
				result = new FieldValidationResult(Resource.errorValidSiteURL, @"Url");
				return result;
			}
			return result;
		}
		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			_url = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
