namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Xml;
	using Clients;
	using Extensions;
	using Hosting.Server.Interfaces;
	using Interfaces;
	using Models;
	using Newtonsoft.Json.Linq;
	using Properties;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;

	/// <summary>
	/// The submission service object
	/// </summary>
	/// <seealso cref="SourceCode.SmartObjects.Services.AssureSign.ServiceObjects.ServiceObjectBase" />
	internal class SimpleSubmission : ServiceObjectBase
	{
		/// <summary>
		/// The service object name
		/// </summary>
		internal const string ServiceObjectName = "SimpleSubmission";

		/// <summary>
		/// The property template identifier
		/// </summary>
		private const string PropTemplateID = "templateID";

		/// <summary>
		/// The property values
		/// </summary>
		private const string PropValues = "values";

		/// <summary>
		/// The property envelope identifier
		/// </summary>
		private const string PropEnvelopeID = "envelopeID";

		/// <summary>
		/// The property authentication token
		/// </summary>
		private const string PropAuthToken = "authToken";

		/// <summary>
		/// The parameter account identifier
		/// </summary>
		private const string ParamAccountId = "accountID";

		/// <summary>
		/// The method submit request
		/// </summary>
		private const string MethodSubmitRequest = "Submit";

		/// <summary>
		/// The parameters
		/// </summary>
		private Dictionary<string, object> Parameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleSubmission" /> class.
		/// </summary>
		/// <param name="svcServiceObject">The service object.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="serviceMarshalling">The service marshalling.</param>
		/// <param name="serverMarshalling">The server marshalling.</param>
		public SimpleSubmission(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
			: base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
		{
		}

		/// <summary>
		/// Describes the service object.
		/// </summary>
		/// <returns>Service Object.</returns>
		public static ServiceObject DescribeServiceObject()
		{
			var ServiceObject = new ServiceObject(ServiceObjectName)
			{
				Active = true,
				MetaData = { DisplayName = Resources.SubmissionObject },
			};

			// The type name lets the host map this service object back to this class when it runs.
			ServiceObject.MetaData.ServiceProperties.Add("typeName", typeof(SimpleSubmission).FullName);

			AddProperties(ServiceObject);
			AddMethods(ServiceObject);

			ServiceObject.Version = "2.0";

			return ServiceObject;
		}

		/// <summary>
		/// Adds the methods to the service object.
		/// </summary>
		/// <param name="svcObj">The service object.</param>
		private static void AddMethods(ServiceObject svcObj)
		{
			svcObj.Methods.Create(new Method(MethodSubmitRequest)
			{
				MetaData =
				{
					DisplayName = Resources.SubmissionMethodSubmitLabel,
					Description = Resources.SubmissionMethodSubmitDescription,
				},
				Type = MethodType.Create,
				Validation = GetRequiredProperties(svcObj, MethodSubmitRequest),
				MethodParameters = GetMethodParameters(MethodSubmitRequest),
				InputProperties = GetInputProperties(svcObj, MethodSubmitRequest),
				ReturnProperties = GetReturnProperties(svcObj, MethodSubmitRequest),
			});
		}

		/// <summary>
		/// Adds the properties to the service object.
		/// </summary>
		/// <param name="svcObj">The service object.</param>
		private static void AddProperties(ServiceObject svcObj)
		{
			// submission
			svcObj.AddProperty(PropTemplateID, SoType.Text, Resources.TemplateIdLabel, Resources.TemplateIdDescription);
			svcObj.AddProperty(PropValues, SoType.Memo, Resources.TemplatePlaceholderValuesLabel, Resources.TemplatePlaceholderValuesDescription);
			svcObj.AddProperty(PropEnvelopeID, SoType.Text, Resources.EnvelopeIdLabel, Resources.EnvelopeIdDescription);
			svcObj.AddProperty(PropAuthToken, SoType.Text, Resources.EnvelopeAuthTokenLabel, Resources.EnvelopeAuthTokenDescription);
		}

		/// <summary>
		/// Gets the return properties.
		/// </summary>
		/// <param name="svcObj">The service object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns>Return Properties.</returns>
		private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
		{
			ReturnProperties retProperties = new ReturnProperties();

			// Only Submit has return properties, so any other method name yields an empty
			// collection.
			if (methodName == MethodSubmitRequest)
			{
				retProperties.Add(svcObj.Properties[PropEnvelopeID]);
				retProperties.Add(svcObj.Properties[PropAuthToken]);
			}

			return retProperties;
		}

		/// <summary>
		/// Gets the input properties.
		/// </summary>
		/// <param name="svcObj">The service object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns>Input properties.</returns>
		private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
		{
			InputProperties inProperties = new InputProperties();

			if (methodName == MethodSubmitRequest)
			{
				inProperties.Add(svcObj.Properties[PropTemplateID]);
				inProperties.Add(svcObj.Properties[PropValues]);
			}

			return inProperties;
		}

		/// <summary>
		/// Gets the method parameters.
		/// </summary>
		/// <param name="methodName">Name of the method.</param>
		/// <returns>Method parameters.</returns>
		private static MethodParameters GetMethodParameters(string methodName)
		{
			MethodParameters methodParameters = new MethodParameters();
			if (methodName == MethodSubmitRequest)
			{
				// The account ID is optional, and when it is omitted the configured account is
				// used.
				methodParameters.AddParameter(ParamAccountId, SoType.Text, false, Resources.AccountIdLabel, Resources.AccountIdDescription);
			}

			return methodParameters;
		}

		/// <summary>
		/// Gets the required properties.
		/// </summary>
		/// <param name="svcObj">The service object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns>Validation properties.</returns>
		private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
		{
			RequiredProperties requiredProperties = new RequiredProperties();
			Validation validation = new Validation();

			if (methodName == MethodSubmitRequest)
			{
				// The template ID and values are required for the base object. Generated objects
				// supply the template ID from their service properties instead.
				requiredProperties.Add(svcObj.Properties[PropTemplateID]);
				requiredProperties.Add(svcObj.Properties[PropValues]);
			}

			validation.RequiredProperties = requiredProperties;
			return validation;
		}

		/// <summary>
		/// Executes the specified method based on the metadata in the service instance.
		/// </summary>
		/// <returns>
		/// The execution results as a data table.
		/// </returns>
		public override DataTable Execute()
		{
			var method = ServiceMethodName;
			// Any other method name does nothing and returns the current result table unchanged.
			if (method == MethodSubmitRequest)
			{
				this.ExecuteSubmitRequest();
			}

			return this.ResultTable;
		}

		/// <summary>
		/// Executes the submit request.
		/// </summary>
		/// <exception cref="SourceCode.SmartObjects.Services.AssureSign.Properties.Errors.SubmissionRequestFailedException">Submit request failed.</exception>
		private void ExecuteSubmitRequest()
		{
			// Only parameters with a non-blank value are kept, so a missing or whitespace-only
			// account ID is simply absent from the dictionary. Parameters are always read from the
			// first method, which here is the single Submit method.
			this.Parameters = this.ServiceObject.Methods[0].MethodParameters.Where((parameter) => { return parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()); }).ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
			var accountId = this.Parameters.TryGetValue<string>(ParamAccountId, false);
			var templateId = this.Properties.TryGetValue<string>(PropTemplateID, false);

			// A service object whose name differs from SimpleSubmission is taken to be one
			// generated for a specific template. Its account and template IDs come from its
			// service properties and override any caller input.
			if (ServiceObject.Name != ServiceObjectName)
			{
				accountId = ServiceObject.MetaData.ServiceProperties["AccountID"].ToString();
				templateId = ServiceObject.MetaData.ServiceProperties["TemplateID"].ToString();
			}

			// The settings are cloned so that setting the account ID affects only this call and
			// not the shared service context.
			var svcContext = ((ServiceContext)this.Settings).Clone() as IServiceContext;
			// An empty or missing account ID leaves the account configured in the settings in
			// effect.
			if (!string.IsNullOrEmpty(accountId))
			{
				svcContext.AccountID = accountId;
			}

			var templateParsed = new TemplateParsed
			{
				Templates = new TemplatePlaceholderValues[]
				{
						new TemplatePlaceholderValues() { TemplateID = templateId }
				},
			};

			// Generated objects expose each placeholder as its own input property, while
			// SimpleSubmission takes all placeholders as one JSON array in the values property.
			if (ServiceObject.Name != ServiceObjectName)
			{
				List<Models.PlaceholderValuePair> pairValues = new List<Models.PlaceholderValuePair>();
				// Inputs with no value are skipped, so no empty placeholder pairs are sent.
				foreach (string item in ServiceObject.Methods[0].InputProperties)
				{
					string value = this.Properties.TryGetValue<string>(item, false);
					if (value != null)
					{
						// File inputs arrive as XML holding a file name and base64 content. Each
						// one is turned into a single uploaded file for that placeholder.
						if (ServiceObject.Properties[item].SoType == SoType.File)
						{
							// Setting XmlResolver to null stops the parser from resolving external
							// entities or DTDs in the supplied XML.
							XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
							xmlDoc.LoadXml(value);
							// SelectSingleNode returns null when the name or content element is
							// missing, and reading InnerText then throws.
							string fileName = xmlDoc.SelectSingleNode($"file//name").InnerText;
							string fileContent = xmlDoc.SelectSingleNode($"file//content").InnerText;

							Base64File fileToUpload = new Base64File();
							// A blank name or content leaves that field of the upload unset rather
							// than set to an empty string.
							if (!string.IsNullOrEmpty(fileName))
							{
								fileToUpload.FileName = fileName;
							}

							if (!string.IsNullOrEmpty(fileContent))
							{
								fileToUpload.Data = fileContent;
							}

							var apiFile = new ApiFile
							{
								FileToUpload = fileToUpload,
							};

							pairValues.Add(new Models.PlaceholderValuePair { Name = item, Files = new ApiFile[] { apiFile } });
						}
						else
						{
							pairValues.Add(new Models.PlaceholderValuePair { Name = item, Value = value });
						}
					}
				}

				templateParsed.Templates[0].Values = pairValues.ToArray();
			}
			else
			{
				// The values property must hold a JSON array of placeholder name/value pairs.
				// Invalid JSON or a non-array throws here before anything is submitted.
				templateParsed.Templates[0].Values = JArray.Parse(this.Properties.TryGetValue<string>(PropValues, false)).ToObject<Models.PlaceholderValuePair[]>();
			}

			// The account ID is also passed to the client explicitly, alongside the cloned context
			// that may already carry it.
			var result = ((IAssureSignClient)new AssureSignClient(svcContext)).Submit(templateParsed, accountId);
			// A null result is treated as a failed submission and raised as an error, so the
			// caller never gets an empty result table.
			if (result != null)
			{
				// The result table holds exactly one row with the envelope ID and auth token,
				// which are then bound back to the object's properties.
				this.ServiceObject.Properties.InitResultTable();
				var resultsRow = this.ResultTable.NewRow();
				resultsRow.SetValue(PropEnvelopeID, result.EnvelopeID);
				resultsRow.SetValue(PropAuthToken, result.AuthToken);
				this.ResultTable.Rows.Add(resultsRow);

				this.ServiceObject.Properties.BindPropertiesToResultTable();
			}
			else
			{
				ThrowHelper.ThrowGenericException(Errors.SubmissionRequestFailedException);
			}
		}
	}
}
