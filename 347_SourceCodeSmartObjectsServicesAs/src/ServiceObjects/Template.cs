/*
 * Exposes templates from a remote signing service as a service object with two operations: a list
 * of templates and a read of one template by ID. DescribeServiceObject builds the schema. It
 * registers every property first, then the methods, whose validation, parameters, inputs and
 * outputs are looked up by name among those properties. At run time Execute stores the non-blank
 * method parameters in the Parameters field and builds a client from a copy of the service
 * context, with the account ID overridden if one is given. It then dispatches on the method name,
 * and the chosen handler fills ResultTable with one row per template through CreateTemplateRow.
 */
namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using Interfaces;
	using ServiceSDK.Objects;
	using ServiceSDK.Types;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.AssureSign.Clients;
    using SourceCode.SmartObjects.Services.AssureSign.Extensions;
    using SourceCode.SmartObjects.Services.AssureSign.Models;
    using SourceCode.SmartObjects.Services.AssureSign.Properties;
    using Method = ServiceSDK.Objects.Method;

	/// <summary>
	/// Service object for templates, described statically for registration and executed per call
	/// through the base class's Properties, ResultTable and ServiceMethodName.
	/// </summary>
	internal class Template : ServiceObjectBase
	{
		/// <summary>
		/// Name under which the service object is registered.
		/// </summary>
		internal const string ServiceObjectName = "Template";

		/// <summary>
		/// Property names serve both as keys into svcObj.Properties and as result table columns, so
		/// CreateTemplateRow must write to exactly these names.
		/// </summary>
		private const string PropAccountId = "accountID";
		private const string PropAccountName = "accountName";
		private const string PropDescription = "description";
		private const string PropIsLocked = "isLocked";
		private const string PropIsPartial = "isPartial";
		private const string PropIsArchived = "isArchived";
		private const string PropName = "name";
		private const string PropTemplateID = "templateID";
		private const string PropUserAccountID = "userAccountID";
		private const string PropTag = "tag";
		private const string PropOriginalID = "originalID";
		private const string PropPermission = "permission";
		private const string PropOwner = "owner";

        /// <summary>
        /// Parameter names used as keys into the Parameters dictionary that Execute builds.
        /// </summary>
        private const string ParamIncludeArchived = "includeArchived";
        private const string ParamIncludeContent = "includeContent";

		private const string MethodGetTemplates = "GetTemplates";
		private const string MethodGetTemplate = "GetTemplate";

        /// <summary>
        /// Filled by Execute before any handler runs and read by ExecuteGetTemplates; it is null
        /// until Execute has run.
        /// </summary>
        private Dictionary<string, object> Parameters;

		public Template(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
			: base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
		{

		}

		public static ServiceObject DescribeServiceObject()
		{
			var svcObj = new ServiceObject(ServiceObjectName)
			{
				Active = true,
				MetaData =
				{
					DisplayName = Resources.TemplateObject
				}
			};

			// Records the full CLR type name of this class in the service metadata.
			svcObj.MetaData.ServiceProperties.Add("typeName", typeof (Template).FullName);

			// Properties must exist before AddMethods runs, because the method builders index
			// svcObj.Properties by name and would fail on a missing entry.
			AddProperties(svcObj);
			AddMethods(svcObj);

            svcObj.Version = "2.0";
			return svcObj;
		}

		private static void AddMethods(ServiceObject svcObj)
		{
			// The list method has no required or input properties and takes two optional Yes/No
			// parameters.
			svcObj.Methods.Create(new Method(MethodGetTemplates)
			{
				MetaData =
				{
					DisplayName = Resources.TemplateMethodGetTemplatesLabel,
					Description = Resources.TemplateMethodGetTemplatesDescription
				},

				Type = MethodType.List,
				Validation = GetRequiredProperties(svcObj, MethodGetTemplates),
				MethodParameters = GetMethodParameters(MethodGetTemplates),
				InputProperties = GetInputProperties(svcObj, MethodGetTemplates),
				ReturnProperties = GetReturnProperties(svcObj, MethodGetTemplates)
			});

			// The read method takes templateID as both an input and a required property.
			svcObj.Methods.Create(new Method(MethodGetTemplate)
			{
				MetaData =
				{
					DisplayName = Resources.TemplateMethodGetTemplateLabel,
					Description = Resources.TemplateMethodGetTemplateDescription
				},

				Type = MethodType.Read,
				Validation = GetRequiredProperties(svcObj, MethodGetTemplate),
				MethodParameters = GetMethodParameters(MethodGetTemplate),
				InputProperties = GetInputProperties(svcObj, MethodGetTemplate),
				ReturnProperties = GetReturnProperties(svcObj, MethodGetTemplate)
			});
		}

        private static void AddProperties(ServiceObject svcObj)
		{
            svcObj.AddProperty(PropAccountId, SoType.Text, Resources.AccountIdLabel,
                               Resources.TemplateAccountIdDescription);

            svcObj.AddProperty(PropAccountName, SoType.Text, Resources.AccountNameLabel,
                               Resources.TemplateAccountNameDescription);

            svcObj.AddProperty(PropName, SoType.Text, Resources.TemplateNameLabel, Resources.TemplateNameDescription);

			svcObj.AddProperty(PropDescription, SoType.Text, Resources.TemplateDescriptionLabel,
                               Resources.TemplateDescriptionDescription);

		    svcObj.AddProperty(PropIsLocked, SoType.YesNo, Resources.TemplateIsLockedLabel,
                               Resources.TemplateIsLockedDescription);

		    svcObj.AddProperty(PropIsPartial, SoType.YesNo, Resources.TemplateIsPartialLabel,
                               Resources.TemplateIsPartialDescription);

		    svcObj.AddProperty(PropIsArchived, SoType.YesNo, Resources.TemplateIsArchivedLabel,
                               Resources.TemplateIsArchivedDescription);

		    svcObj.AddProperty(PropTemplateID, SoType.Text, Resources.TemplateIdLabel,
                               Resources.TemplateIdDescription);

		    svcObj.AddProperty(PropUserAccountID, SoType.Text, Resources.TemplateUserAccountIdLabel,
                               Resources.TemplateUserAccountIdDescription);

            svcObj.AddProperty(PropOwner, SoType.Text, Resources.TemplateOwnerLabel, Resources.TemplateOwnerDescription);

		    svcObj.AddProperty(PropTag, SoType.Text, Resources.TemplateTagLabel, Resources.TemplateTagDescription);

		    svcObj.AddProperty(PropOriginalID, SoType.Text, Resources.TemplateOriginalIdLabel,
                               Resources.TemplateOriginalIdDescription);

		    svcObj.AddProperty(PropPermission, SoType.Text, Resources.TemplatePermissionLabel,
                               Resources.TemplatePermissionDescription);
		}

		private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
		{
			var returnProperties = new ReturnProperties();

			// Both methods return the same thirteen properties; any other method name gets an
			// empty set.
			if (methodName == MethodGetTemplate || methodName == MethodGetTemplates)
			{
                returnProperties.Add(svcObj.Properties[PropAccountId]);
				returnProperties.Add(svcObj.Properties[PropAccountName]);
                returnProperties.Add(svcObj.Properties[PropUserAccountID]);
				returnProperties.Add(svcObj.Properties[PropName]);
				returnProperties.Add(svcObj.Properties[PropDescription]);
				returnProperties.Add(svcObj.Properties[PropTemplateID]);
				returnProperties.Add(svcObj.Properties[PropIsLocked]);
				returnProperties.Add(svcObj.Properties[PropIsArchived]);
				returnProperties.Add(svcObj.Properties[PropIsPartial]);
				returnProperties.Add(svcObj.Properties[PropOwner]);
				returnProperties.Add(svcObj.Properties[PropTag]);
				returnProperties.Add(svcObj.Properties[PropOriginalID]);
				returnProperties.Add(svcObj.Properties[PropPermission]);
			}

			return returnProperties;
		}

		private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
		{
			var inputProperties = new InputProperties();

		    // Only the read method has an input, the template ID.
		    if (methodName == MethodGetTemplate)
		    {
		        inputProperties.Add(svcObj.Properties[PropTemplateID]);
		    }

		    return inputProperties;
		}

		private static MethodParameters GetMethodParameters(string methodName)
		{
			var parameters = new MethodParameters();

			// Only the list method gets parameters, both optional and both Yes/No flags.
			if (methodName == MethodGetTemplates)
			{
				parameters.AddParameter(ParamIncludeArchived, SoType.YesNo, required:false,
                                        name:Resources.TemplateMethodParamIncludeArchived,
                                        description:Resources.TemplateMethodParamIncludeArchivedDescription);

                parameters.AddParameter(ParamIncludeContent, SoType.YesNo, required: false,
                                        name: Resources.TemplateMethodParamIncludeContent,
                                        description: Resources.TemplateMethodParamIncludeContentDescription);
			}

			return parameters;
		}

		private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
		{
			var requiredProperties = new RequiredProperties();
			var validation = new Validation();

			// GetTemplates, like any unmatched name, ends up with an empty required list, so it
			// validates with no required properties.
			switch (methodName)
			{
                case MethodGetTemplate:
                    requiredProperties.Add(svcObj.Properties[PropTemplateID]);
                    break;
				case MethodGetTemplates:
					break;
			}

			validation.RequiredProperties = requiredProperties;

			return validation;
		}

		public override DataTable Execute()
		{
		    // Reads the parameters of the first method only and keeps those whose value is
		    // non-null and not blank after trimming. For example, a value of " " is dropped, so
		    // the handler sees it as absent. ToDictionary throws if two kept parameters share a
		    // name.
		    Parameters = ServiceObject.Methods[0].MethodParameters
		                              .Where(parameter => parameter.Value != null && !String.IsNullOrEmpty(parameter.Value.ToString().Trim()))
		                              .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

            var accountId = Properties.TryGetValue<string>(PropAccountId);

            // The account override below is applied to the object returned by Clone, not to
            // Settings itself. The cast throws if Settings is not a ServiceContext.
            var serviceContext = ((ServiceContext)Settings).Clone() as IServiceContext;

            // A null or empty accountID leaves the context's own account in effect.
            if (!String.IsNullOrEmpty(accountId))
            {
                serviceContext.AccountID = accountId;
            }
            var client = new AssureSignClient(serviceContext);

		    // An unmatched method name runs no handler, and ResultTable is returned untouched.
		    switch (ServiceMethodName)
			{
                case MethodGetTemplate:
                    ExecuteGetTemplate(client);
					break;
				case MethodGetTemplates:
                    ExecuteGetTemplates(client);
					break;
			}

			return ResultTable;
		}

        private void ExecuteGetTemplate(IAssureSignClient client)
	    {
            // The template ID is required by validation for this method; the account ID may be
            // empty and is passed to the client as read.
            var templateId = Properties.TryGetValue<string>(PropTemplateID);

            var accountId = Properties.TryGetValue<string>(PropAccountId);

            var template = client.GetTemplate(templateId, accountId);

            // A null result is turned into an exception whose message includes the requested
            // template ID, rather than returning an empty table.
            if (template != null)
            {
                // The result table is initialised before rows are added, and the properties are
                // bound after, so the single row appears in the output.
                ServiceObject.Properties.InitResultTable();
                ResultTable.Rows.Add(CreateTemplateRow(template));
                ServiceObject.Properties.BindPropertiesToResultTable();
            }
            else
            {
                ThrowHelper.ThrowGenericException(String.Format(Errors.TemplateNotFoundException,
                                                                 templateId));
            }
	    }
        
        private void ExecuteGetTemplates(IAssureSignClient client)
		{
            // A parameter that was missing or dropped as blank in Execute falls back to false.
            var includeArchived = Parameters.TryGetValue(ParamIncludeArchived,false);

            var includeContent = Parameters.TryGetValue(ParamIncludeContent, false);

		    // The third argument is passed as an empty string on every call.
		    var templates = client.GetTemplates(includeArchived, includeContent, "");

            // The table is still initialised and bound when the client returns no templates,
            // giving a result with zero rows.
            ServiceObject.Properties.InitResultTable();

            foreach (var template in templates)
            {
                ResultTable.Rows.Add(CreateTemplateRow(template));
            }

            ServiceObject.Properties.BindPropertiesToResultTable();
				
		}

        /// <summary>
        /// Maps one template model onto a new row with this object's columns. The row is not yet in
        /// the table; the caller adds it.
        /// </summary>
        private DataRow CreateTemplateRow(Models.Template template)
        {
            var resultRow = ResultTable.NewRow();
            
            resultRow.SetValue(PropAccountId, template.AccountID);
            resultRow.SetValue(PropAccountName,template.AccountName);
            resultRow.SetValue(PropDescription,template.Description);
            resultRow.SetValue(PropIsLocked,template.IsLocked);
            resultRow.SetValue(PropIsPartial,template.IsPartial);
            resultRow.SetValue(PropIsArchived,template.IsArchived);
            resultRow.SetValue(PropName,template.Name);
            resultRow.SetValue(PropTemplateID, template.TemplateID);
            resultRow.SetValue(PropUserAccountID, template.UserAccountID);
            resultRow.SetValue(PropTag, template.Tag);
            resultRow.SetValue(PropOriginalID, template.OriginalID);
            // The "g" format gives the enum member's name, a comma-separated list of names for a
            // flags combination, or the number when no name matches.
            resultRow.SetValue(PropPermission, template.Permission.ToString("g"));
            // With no owner, the owner column stays unset. Otherwise it combines name and address;
            // for example, full name "A B" with address "a@b" gives "A B<a@b>".
            if(template.Owner != null)
            {
                resultRow.SetValue(PropOwner, String.Format("{0}<{1}>", template.Owner.FullName,
                                                            template.Owner.EmailAddress));
            }
            return resultRow;
        }
	}
}
