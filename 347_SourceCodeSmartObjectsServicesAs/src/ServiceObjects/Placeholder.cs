/*
 * Exposes AssureSign placeholder data as a SmartObject service object with two read methods: one
 * lists a template's placeholders and the other lists its signer placeholders.
 * DescribeServiceObject builds the schema. It adds eleven properties first, then two methods whose
 * return columns are looked up by name among those properties and whose parameters are templateID
 * and accountID. At run time Execute dispatches on ServiceMethodName. Each handler collects the
 * non-blank parameter values, clones the service context and may override its account, calls the
 * AssureSign client, and copies each returned item into a row of ResultTable, which Execute
 * returns.
 */
using System;
using System.Data;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Clients;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    /// <summary>
    /// Both methods return the same eleven columns and fill them in the same order, so adding a
    /// column means changing AddProperties, GetReturnProperties and both row-filling loops
    /// together.
    /// </summary>
    internal class Placeholder : ServiceObjectBase
    {
        #region Constants

        /// <summary>
        /// Name passed to new ServiceObject in DescribeServiceObject.
        /// </summary>
        internal const string ServiceObjectName = "Placeholder";
        /// <summary>
        /// Each property name is also a result column name. The same string is used in AddProperty,
        /// in the return-property lookups and in row.SetValue, so all three must stay in step.
        /// </summary>
        private const string PropName = "name";
        private const string PropDescription = "description";
        private const string PropRegex = "regex";
        private const string PropRequired = "required";
        private const string PropPrompt = "prompt";
        private const string PropErrorMessage = "errorMessage";
        private const string PropType = "type";
        private const string PropDefaultValue = "defaultValue";
        private const string PropDefaultValues = "defaultValues";
        private const string PropTag = "tag";
        private const string PropInherited = "inherited";
        /// <summary>
        /// Parameter names are declared in GetMethodParameters and are also the keys looked up in
        /// the dictionary each Execute handler builds, so renaming one changes both.
        /// </summary>
        private const string ParamTemplateId = "templateID";
        private const string ParamAccountId = "accountID";
        /// <summary>
        /// Method names must match ServiceMethodName exactly for the switch in Execute to reach a
        /// handler.
        /// </summary>
        private const string MethodGetTemplatePlaceholders = "GetTemplatePlaceholders";
        private const string MethodGetSignerPlaceholders = "GetSignerPlaceholders";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Placeholder"/> class.
        /// </summary>
        /// <param name="svcServiceObject">The service object.</param>
        /// <param name="settings">The service context.</param>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="serverMarshalling">The server marshalling.</param>
        public Placeholder(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
            : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        #region Service Object

        /// <summary>
        /// Configures the service object.
        /// </summary>
        /// <returns>ServiceObject.</returns>
        public static ServiceObject DescribeServiceObject()
        {
            var svcObj = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = Resources.PlaceholderObject }
            };
            // Stores the full CLR type name of this class under the key typeName in the object's
            // service metadata.
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(Placeholder).FullName);
            // Properties must be added before methods, because GetReturnProperties reads them back
            // from svcObj.Properties by name and would not find them otherwise.
            AddProperties(svcObj);
            AddMethods(svcObj);
            svcObj.Version = "2.0";
            return svcObj;
        }

        #region Methods

        /// <summary>
        /// Adds the methods.
        /// </summary>
        /// <param name="svcObj">The service object.</param>
        private static void AddMethods(ServiceObject svcObj)
        {
            // Both methods are Read methods built from the same helper calls, so they get
            // identical parameters and return columns and differ only in name, labels and the
            // client call made in Execute.
            var gettemplate = new Method(
                MethodGetTemplatePlaceholders)
            {
                MetaData =
                    {
                        DisplayName = Resources.PlaceholderMethodGetPlaceholdersLabel,
                        Description = Resources.PlaceholderMethodGetPlaceholdersDescription
                    },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodGetTemplatePlaceholders),
                MethodParameters = GetMethodParameters(svcObj, MethodGetTemplatePlaceholders),
                InputProperties = GetInputProperties(svcObj, MethodGetTemplatePlaceholders),
                ReturnProperties = GetReturnProperties(svcObj, MethodGetTemplatePlaceholders)
            };
            svcObj.Methods.Create(gettemplate);

            var getsigner = new Method(
                MethodGetSignerPlaceholders)
            {
                MetaData =
                {
                    DisplayName = Resources.PlaceholderMethodGetSignerPlaceholdersLabel,
                    Description = Resources.PlaceholderMethodGetSignerPlaceholdersDescription
                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodGetSignerPlaceholders),
                MethodParameters = GetMethodParameters(svcObj, MethodGetSignerPlaceholders),
                InputProperties = GetInputProperties(svcObj, MethodGetSignerPlaceholders),
                ReturnProperties = GetReturnProperties(svcObj, MethodGetSignerPlaceholders)
            };
            svcObj.Methods.Create(getsigner);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Adds the properties.
        /// </summary>
        /// <param name="svcObj">The service object.</param>
        private static void AddProperties(ServiceObject svcObj)
        {
            // Nine of the eleven properties are Text, and only required and inherited are YesNo.
            // The first eight pass an empty description, while the last three take theirs from
            // resources.
            svcObj.AddProperty(
                PropName,
                SoType.Text,
                Resources.PlaceholderNameLabel,
                string.Empty);
            svcObj.AddProperty(
                PropDescription,
                SoType.Text,
                Resources.PlaceholderDescriptionLabel,
                string.Empty);
            svcObj.AddProperty(
                PropRegex,
                SoType.Text,
                Resources.PlaceholderRegexLabel,
                string.Empty);
            svcObj.AddProperty(
                PropRequired,
                SoType.YesNo,
                Resources.PlaceholderRequiredLabel,
                string.Empty);
            svcObj.AddProperty(
                PropPrompt,
                SoType.Text,
                Resources.PlaceholderPromptLabel,
                string.Empty);
            svcObj.AddProperty(
                PropErrorMessage,
                SoType.Text,
                Resources.PlaceholderErrorMessageLabel,
                string.Empty);
            svcObj.AddProperty(
                PropType,
                SoType.Text,
                Resources.PlaceholderTypeLabel,
                string.Empty);
            svcObj.AddProperty(
                PropDefaultValue,
                SoType.Text,
                Resources.PlaceholderDefaultValueLabel,
                string.Empty);
            svcObj.AddProperty(
                PropDefaultValues,
                SoType.Text,
                Resources.PlaceholderDefaultValuesLabel,
                Resources.PlaceholderDefaultValuesDescription);
            svcObj.AddProperty(
                PropTag,
                SoType.Text,
                Resources.PlaceholderTagLabel,
                Resources.PlaceholderTagDescription);
            svcObj.AddProperty(
                PropInherited,
                SoType.YesNo,
                Resources.PlaceholderInheritedLabel,
                Resources.PlaceholderInheritedDescription);
        }

        #endregion

        #region Parameters + Returns

        /// <summary>
        /// For either placeholder method this returns all eleven properties in declaration order;
        /// any other method name gets an empty ReturnProperties.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProps = new ReturnProperties();
            if (methodName == MethodGetTemplatePlaceholders || methodName == MethodGetSignerPlaceholders)
            {
                returnProps.Add(svcObj.Properties[PropName]);
                returnProps.Add(svcObj.Properties[PropDescription]);
                returnProps.Add(svcObj.Properties[PropRegex]);
                returnProps.Add(svcObj.Properties[PropRequired]);
                returnProps.Add(svcObj.Properties[PropPrompt]);
                returnProps.Add(svcObj.Properties[PropErrorMessage]);
                returnProps.Add(svcObj.Properties[PropType]);
                returnProps.Add(svcObj.Properties[PropDefaultValue]);
                returnProps.Add(svcObj.Properties[PropDefaultValues]);
                returnProps.Add(svcObj.Properties[PropTag]);
                returnProps.Add(svcObj.Properties[PropInherited]);
            }

            return returnProps;
        }

        /// <summary>
        /// No input properties are added for either method, so an empty collection is returned for
        /// every method name.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();
            if (methodName == MethodGetTemplatePlaceholders || methodName == MethodGetSignerPlaceholders)
            {
            }

            return inputProps;
        }

        /// <summary>
        /// Both placeholder methods get the same two Text parameters: templateID with the third
        /// AddParameter argument true and accountID with it false. Any other method name gets none.
        /// </summary>
        private static MethodParameters GetMethodParameters(ServiceObject svcObj, string methodName)
        {
            var methodParams = new MethodParameters();
            if (methodName == MethodGetTemplatePlaceholders || methodName == MethodGetSignerPlaceholders)
            {
                methodParams.AddParameter(ParamTemplateId, SoType.Text, true, Resources.TemplateIdLabel, Resources.TemplateIdDescription);
                methodParams.AddParameter(ParamAccountId, SoType.Text, false, Resources.AccountIdLabel, Resources.AccountIdDescription);
            }

            return methodParams;
        }

        /// <summary>
        /// Wraps a RequiredProperties collection in a Validation. Nothing is added to it for either
        /// method, so no property is listed as required.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProps = new RequiredProperties();
            if (methodName == MethodGetTemplatePlaceholders || methodName == MethodGetSignerPlaceholders)
            {
            }

            return new Validation
            {
                RequiredProperties = requiredProps
            };
        }
        #endregion

        #endregion
        #region Execute Methods

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns>DataTable.</returns>
        public override DataTable Execute()
        {
            // A method name not covered by the switch runs no handler, and ResultTable is returned
            // as it stands.
            switch (ServiceMethodName)
            {
                case MethodGetTemplatePlaceholders:
                    ExecuteGetTemplatePlaceholders();
                    break;
                case MethodGetSignerPlaceholders:
                    ExecuteGetSignerPlaceholders();
                    break;
            }

            return ResultTable;
        }

        /// <summary>
        /// Executes the get placeholders.
        /// </summary>
        private void ExecuteGetTemplatePlaceholders()
        {
            // Keeps only parameters whose value is non-null and not blank after trimming, keyed by
            // parameter name. For example, an accountID of three spaces is dropped, so the
            // configured account stays in effect. ToDictionary would throw on duplicate names; the
            // two declared parameter names are distinct.
            var methodParameters = ServiceObject
                .Methods[0]
                .MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
            var accountID = methodParameters.TryGetValue<string>(ParamAccountId, false);
            var templateID = methodParameters.TryGetValue<string>(ParamTemplateId, false);
            // Settings is cast to the concrete ServiceContext to call Clone, and the result is
            // used through IServiceContext, so the account override below is applied to the clone.
            var context = ((ServiceContext)Settings).Clone() as IServiceContext;

            // If we have an account id as a parameter, we set it on the cloned context
            // so we can use the correct account and not the one that is defined in the config.
            if (!string.IsNullOrEmpty(accountID))
            {
                context.AccountID = accountID;
            }

            // The client is built from the clone after any override, so its calls use the account
            // chosen here.
            IAssureSignClient client = new AssureSignClient(context);
            // Requests the template's placeholders, passing fixed second and third arguments of
            // false and an empty string.
            var results = client.GetPlaceholders(templateID, false, string.Empty);

            // The result table is initialised before any row is created, and properties are bound
            // only after all rows are added. An empty result yields a table with no rows.
            ServiceObject.Properties.InitResultTable();
            foreach (var item in results)
            {
                var row = ResultTable.NewRow();
                row.SetValue(PropName, item.Name);
                row.SetValue(PropDescription, item.Description);
                row.SetValue(PropRegex, item.Regex);
                row.SetValue(PropRequired, item.Required);
                row.SetValue(PropPrompt, item.Prompt);
                row.SetValue(PropErrorMessage, item.ErrorMessage);
                // Type is written as its string form because the type property is declared as
                // Text.
                row.SetValue(PropType, item.Type.ToString());
                row.SetValue(PropDefaultValue, item.DefaultValue);
                row.SetValue(PropDefaultValues, item.DefaultValues);
                row.SetValue(PropTag, item.Tag);
                row.SetValue(PropInherited, item.Inherited);
                ResultTable.Rows.Add(row);
            }

            // Binding runs once, over the completed table.
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Executes the get signer placeholders.
        /// </summary>
        private void ExecuteGetSignerPlaceholders()
        {
            // Same parameter filtering, context clone and account override as the template
            // handler; only the client call below differs.
            var methodParameters = ServiceObject
                .Methods[0]
                .MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
            var accountID = methodParameters.TryGetValue<string>(ParamAccountId, false);
            var templateID = methodParameters.TryGetValue<string>(ParamTemplateId, false);
            var context = ((ServiceContext)Settings).Clone() as IServiceContext;

            // If we have an account id as a parameter, we set it on the cloned context
            // so we can use the correct account and not the one that is defined in the config.
            if (!string.IsNullOrEmpty(accountID))
            {
                context.AccountID = accountID;
            }

            IAssureSignClient client = new AssureSignClient(context);
            // Requests signer placeholders with an empty string as the second argument. Each item
            // is mapped to the same eleven columns as in the template handler.
            var results = client.GetSignerPlaceholders(templateID, string.Empty);

            ServiceObject.Properties.InitResultTable();
            foreach (var item in results)
            {
                var row = ResultTable.NewRow();
                row.SetValue(PropName, item.Name);
                row.SetValue(PropDescription, item.Description);
                row.SetValue(PropRegex, item.Regex);
                row.SetValue(PropRequired, item.Required);
                row.SetValue(PropPrompt, item.Prompt);
                row.SetValue(PropErrorMessage, item.ErrorMessage);
                row.SetValue(PropType, item.Type.ToString());
                row.SetValue(PropDefaultValue, item.DefaultValue);
                row.SetValue(PropDefaultValues, item.DefaultValues);
                row.SetValue(PropTag, item.Tag);
                row.SetValue(PropInherited, item.Inherited);
                ResultTable.Rows.Add(row);
            }
            ServiceObject.Properties.BindPropertiesToResultTable();
        }
        #endregion
    }
}
