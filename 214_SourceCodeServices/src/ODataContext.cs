using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Diagnostics;
using System.Xml;
using SourceCode.Services.ServiceContracts;
using SourceCode.Services.Support;

namespace SourceCode.Services
{
	/// <summary>
	/// Allows access to the following standard OData request parameters in REST requests:
	/// $skip, $top, $format
	///
	/// In non-REST requests, the following parameters can be easily added if they're not already
	/// present
	/// </summary>
	/// <remarks>
	/// $select isn't supported.
	/// </remarks>
	public class ODataContext
	{
		/// <summary>
		/// Thread-static, so each thread caches its own context together with the operation it was
		/// built for.
		/// </summary>
		[ThreadStatic]
		private static OperationContext _currentOperation;
		[ThreadStatic]
		private static ODataContext _currentContext;

		private Boolean _restOperation;
		/// <summary>
		/// Custom parameter names are matched without regard to case.
		/// </summary>
		private Dictionary<string, string> _customParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		#region Properties
		/// <summary>
		/// Gets a value indicating whether this instance is rest operation.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is rest operation; otherwise, <c>false</c>.
		/// </value>
		public Boolean IsRestOperation
		{
			get { return _restOperation; }
		}

		/// <summary>
		/// Gets the value of the $top parameter or 0 if not used.
		/// </summary>
		public Int64 Top { get; private set; }

		/// <summary>
		/// Gets the value of the $skip parameter or 0 if not used.
		/// </summary>
		public Int64 Skip { get; private set; }

		/// <summary>
		/// Gets the value of the $format parameter or null if not used.
		/// </summary>
		/// <remarks>
		/// Valid values for this parameter are "json" and "xml".
		/// </remarks>
		public String Format { get; private set; }

		#region NavigationService
		Boolean? _isNavigationService;
		/// <summary>
		/// Gets a value indicating whether the API is a navigation service.
		/// </summary>
		public Boolean IsNagivationService
		{
			get
			{
				// While a debugger is attached, the value is recalculated on every read instead of
				// being cached.
				if (!_isNavigationService.HasValue || Debugger.IsAttached)
				{
					_isNavigationService = DetermineIfNavigationService();
				}
				return _isNavigationService.Value;
			}
		}
		#endregion
        #endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the ODataContext class.
		/// </summary>
		private ODataContext()
		{
			// Loads the behavior element type so its assembly is resolved before any parameters
			// are read.
			typeof(JsonOrXmlWebHttpBehaviorElement).AssemblyQualifiedName.ToString();
			GetParameters();
		}
		#endregion

		#region Implementation

		/// <summary>
		/// Gets the current OData context.
		/// </summary>
		public static ODataContext Current
		{
			get
			{
				// One instance per operation, rebuilt the first time it is read in a new
				// operation.
				return Helpers.GetOperationSingleton(ref _currentContext, ref _currentOperation, () => new ODataContext());

			}
		}

		/// <summary>
		/// Parses the operation context to obtain the OData parameters.
		/// </summary>
		private void GetParameters()
		{
			// Outside a service operation, no parameters are read and the context is not REST.
			if (OperationContext.Current == null)
			{
				_restOperation = false;
				return;
			}

			if (OperationContext.Current.IncomingMessageVersion.Addressing == AddressingVersion.None && OperationContext.Current.IncomingMessageVersion.Envelope == EnvelopeVersion.None)
			{
				_restOperation = true;
				var match = WebOperationContext.Current.IncomingRequest.UriTemplateMatch;
                var query = match.QueryParameters;
				foreach (string key in query.AllKeys)
				{
					string value = query[key];
					// Keys starting with '$' are system options; any of them other than $top,
					// $skip and $format causes an error.
					if (key.StartsWith("$")) // System options
					{
						string systemKey = key.Substring(1).ToUpperInvariant();
						Int64 longValue;
						switch (systemKey)
						{
							case "TOP":
								// Values that are not numeric cause an error. Negative values
								// parse and are kept as given.
								if (!Int64.TryParse(value, out longValue)) throw new InvalidOperationException(string.Format(Properties.Resources.QueryParamterNotValid, key));
								Top = longValue;
								break;
							case "SKIP":
								if (!Int64.TryParse(value, out longValue)) throw new InvalidOperationException(string.Format(Properties.Resources.QueryParamterNotValid, key));
								Skip = longValue;
								break;
							case "FORMAT":
								Format = value;
                                break;
							default:
								throw new InvalidOperationException(string.Format(Properties.Resources.QueryParameterNotSupported, key));
						}
					}
					else
					{
						// A custom parameter name may appear only once, ignoring case.
						if (_customParameters.ContainsKey(key)) throw new InvalidOperationException(string.Format(Properties.Resources.QueryParameterTwice, key));
						_customParameters.Add(key, value);
					}
				}

				if (!String.IsNullOrEmpty(Format))
				{
					// Only "json" changes the output. Other values are kept in Format and have no
					// effect here.
					switch (Format.ToUpperInvariant())
					{
						case "JSON":
							// We change the outgoing response content type accordingly
							WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";
                            // Also ensure the format is JSON
                            OperationContext.Current.OutgoingMessageProperties.Remove("WebBodyFormatMessageProperty");
                            // The existing body format property is removed first, because Add
                            // throws on a duplicate name.
                            OperationContext.Current.OutgoingMessageProperties.Add("WebBodyFormatMessageProperty", new WebBodyFormatMessageProperty(WebContentFormat.Json));
							break;
					}
				}
			}
		}

		public int GetOptionalInt32(String paramName)
		{
			return GetInt32(paramName, 0, false);
		}

		public int GetOptionalInt32(String paramName, Int32 defaultValue)
		{
			return GetInt32(paramName, defaultValue, false);
		}

		public int GetRequiredInt32(String paramName)
		{
			return GetInt32(paramName, 0, true);
		}

		/// <summary>
		/// A missing or empty value returns the default. Thousands separators are accepted, so
		/// "1,000" reads as 1000.
		/// </summary>
		public int GetInt32(String paramName, Int32 defaultValue, Boolean isRequired)
		{
			string value = GetString(paramName, null, isRequired);
			if (String.IsNullOrEmpty(value)) return defaultValue;

			Int32 intValue;
			if (Int32.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out intValue)) return intValue;
			throw new InvalidOperationException(string.Format(Properties.Resources.QueryParamterNotValid, paramName));
		}

		public String GetOptionalString(String paramName)
		{
			return GetString(paramName, null, false);
		}

		public String GetOptionalString(String paramName, String defaultValue)
		{
			return GetString(paramName, defaultValue, false);
		}

		public String GetRequiredString(String paramName)
		{
			return GetString(paramName, null, true);
		}

		public String GetString(String paramName, String defaultValue, Boolean isRequired = false)
		{
			String value;
			// A value that is present is returned even when it is empty.
			if (_customParameters.TryGetValue(paramName, out value)) return value;

			if (isRequired) throw new InvalidOperationException(string.Format(Properties.Resources.QueryParameterNotProvided, paramName));
			return defaultValue;
		}

		public Boolean GetOptionalBoolean(String paramName)
		{
			return GetOptionalBoolean(paramName, false);
		}

		public Boolean GetOptionalBoolean(String paramName, Boolean defaultValue)
		{
			return GetBoolean(paramName, defaultValue, false);
		}

		public Boolean GetRequiredBoolean(String paramName)
		{
			return GetBoolean(paramName, false, true);
		}

		/// <summary>
		/// Accepts XML boolean forms: "true", "false", "1" and "0".
		/// </summary>
		public Boolean GetBoolean(String paramName, Boolean defaultValue, Boolean isRequired = false)
		{
			String value = GetString(paramName, null, isRequired);
			if (value == null) return defaultValue;

			try { return XmlConvert.ToBoolean(value); }
			catch { throw new InvalidOperationException(string.Format(Properties.Resources.QueryParamterNotValid, paramName)); }
		}

		/// <summary>
		/// Applies $skip and then $top to the list in place. For example, with 10 items, skip 3 and
		/// top 4, items 4 to 7 remain. A value of 0 for either option means no limit is applied.
		/// </summary>
		public void AlterResponseCollection<TValue>(Collection<TValue> values)
		{
			if (Skip != 0)
			{
				Int64 toSkip = Math.Min(Skip, values.Count);
				for (Int32 i = 0; i < toSkip; i++) values.RemoveAt(0);
			}
			if (Top != 0)
			{
				Int64 toLeave = Math.Min(Top, values.Count);
				while (values.Count > toLeave) values.RemoveAt(values.Count - 1);
			}
		}

        /// <summary>
        /// Adds the a boolean parameter to the _customparameters list, if it does not already have a value being passed in.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
		public void AddBoolean(String name, Boolean? value)
		{
			// Adds the value only for non-REST calls, and only when the caller has not already
			// supplied it.
			if (!_restOperation && value.HasValue && !_customParameters.ContainsKey(name))
			{
				_customParameters.Add(name, XmlConvert.ToString(value.Value));
			}
		}

        /// <summary>
        /// Adds the a boolean parameter to the _customparameters list, with the value overriding the passed in value if any.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
		public void ForceBoolean(String name, Boolean value)
		{
            // Replaces any value given by the caller, including one sent in the query string.
            _customParameters.Remove(name);
			_customParameters.Add(name, XmlConvert.ToString(value));
		}

		private Boolean DetermineIfNavigationService()
		{
			var serviceContractType = FindCurrentServiceContract();
			if (serviceContractType != null && serviceContractType.GetCustomAttributes(typeof(NavigationServiceAttribute), true).Length > 0) return true;
			return false;
		}

		private Type FindCurrentServiceContract()
		{
			if (OperationContext.Current == null) return null;

			foreach (var endpoint in OperationContext.Current.Host.Description.Endpoints)
			{
				var contract = endpoint.Contract;
				// The contract type is found by matching the dispatcher's contract name and
				// namespace against the host's endpoints.
				if (contract.Name == OperationContext.Current.EndpointDispatcher.ContractName && contract.Namespace == OperationContext.Current.EndpointDispatcher.ContractNamespace) return contract.ContractType;
			}
			return null;
		}
		#endregion
	}
}
