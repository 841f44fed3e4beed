/*
 * Exposes the signers defined in a template through a list method. DescribeServiceObject builds
 * the schema: it adds nine text properties first, then the GetSigners method, whose return
 * properties are looked up from those properties by name. At run time Execute dispatches on the
 * method name. ExecuteGetSigners reads the templateID parameter and, when given, the accountID
 * parameter, then fetches the template through an AssureSignClient built on a cloned context. It
 * writes one ResultTable row per signer and binds the properties to that table. A missing template
 * raises an error instead of returning an empty list.
 */
#region

using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.AssureSign.Clients;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Types;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ReturnProperties = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ReturnProperties;

#endregion

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    class Signer : ServiceObjectBase
    {
        #region Fields

        internal const string ServiceObjectName = "Signer";
        private const string PropEmail = "email";
        private const string PropLabel = "label";
        private const string PropMobilePhone = "mobilePhone";
        private const string PropName = "name";
        private const string PropPassword = "password";
        private const string PropPasswordPrompt = "passwordPrompt";
        private const string PropSignatureStyle = "signatureStyle";
        private const string PropSmsAuthPhone = "smsAuthPhone";
        private const string PropCanDelegateSigning = "canDelegateSigning";

        /// <summary>
        /// Method parameter names. ExecuteGetSigners reads them back with these same constants, so
        /// renaming one changes the parameter name callers must supply.
        /// </summary>
        private const string ParamTemplateID = "templateID";
        private const string ParamAccountID = "accountID";

        private const string MethodGetSigners = "GetSigners";

        #endregion Fields

        #region Constructors

        public Signer(ServiceObject svcServiceObject, IServiceContext settings, Hosting.Server.Interfaces.IServiceMarshalling serviceMarshalling, Hosting.Server.Interfaces.IServerMarshaling serverMarshalling) : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        #endregion Constructors

        #region ServiceObject Describing

        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject svcServiceObject = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = Resources.SignerObject }
            };
            // Records the full CLR type name of Signer under the "typeName" service property.
            svcServiceObject.MetaData.ServiceProperties.Add("typeName", typeof(Signer).FullName);

            // Properties must be added before methods. AddMethods, through GetReturnProperties,
            // indexes svcObj.Properties by name and would not find them otherwise.
            AddProperties(svcServiceObject);
            AddMethods(svcServiceObject);
            svcServiceObject.Version = "2.0";

            return svcServiceObject;
        }

        #region Methods

        /// <summary>
        /// Registers the single GetSigners list method. Its validation, parameters, input
        /// properties and return properties are each built by a helper keyed on the method name.
        /// </summary>
        static void AddMethods(ServiceObject svcObj)
        {
            //GetSigners
            svcObj.Methods.Create(new Method(MethodGetSigners)
            {
                MetaData =
                {
                    DisplayName = Resources.SignerMethodGetSignersLabel,
                    Description = Resources.SignerMethodGetSignersDescription
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodGetSigners),
                MethodParameters = GetMethodParameters(MethodGetSigners),
                InputProperties = GetInputProperties(svcObj, MethodGetSigners),
                ReturnProperties = GetReturnProperties(svcObj, MethodGetSigners)
            });
        }

        #endregion Methods

        #region Properties

        static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropEmail, SoType.Text, Resources.SignerEmailLabel, Resources.SignerEmailDescription);
            svcObj.AddProperty(PropLabel, SoType.Text, Resources.SignerLabelLabel, Resources.SignerLabelDescription);
            svcObj.AddProperty(PropMobilePhone, SoType.Text, Resources.SignerMobilePhoneLabel, Resources.SignerMobilePhoneDescription);
            svcObj.AddProperty(PropName, SoType.Text, Resources.SignerNameLabel, Resources.SignerNameDescription);
            svcObj.AddProperty(PropPassword, SoType.Text, Resources.SignerPasswordLabel, Resources.SignerPasswordDescription);
            svcObj.AddProperty(PropPasswordPrompt, SoType.Text, Resources.SignerPasswordPromptLabel,Resources.SignerPasswordPromptDescription);
            svcObj.AddProperty(PropSignatureStyle, SoType.Text, Resources.SignerSignatureStyleLabel, Resources.SignerSignatureStyleDescription);
            svcObj.AddProperty(PropSmsAuthPhone, SoType.Text, Resources.SignerSmsAuthPhoneLabel, Resources.SignerSmsAuthPhoneDescription);
            svcObj.AddProperty(PropCanDelegateSigning, SoType.Text, Resources.SignerCanDelegateSigningLabel, Resources.SignerCanDelegateSigningDescription);
        }

        #endregion Properties

        #region Parameters

        /// <summary>
        /// Returns all nine signer properties for GetSigners, in the order they were added. Any
        /// other method name gets an empty collection.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            if (methodName == MethodGetSigners)
            {   
                returnProperties.Add(svcObj.Properties[PropEmail]);
                returnProperties.Add(svcObj.Properties[PropLabel]);
                returnProperties.Add(svcObj.Properties[PropMobilePhone]);
                returnProperties.Add(svcObj.Properties[PropName]);
                returnProperties.Add(svcObj.Properties[PropPassword]);
                returnProperties.Add(svcObj.Properties[PropPasswordPrompt]);
                returnProperties.Add(svcObj.Properties[PropSignatureStyle]);
                returnProperties.Add(svcObj.Properties[PropSmsAuthPhone]);
                returnProperties.Add(svcObj.Properties[PropCanDelegateSigning]);
            }

            return returnProperties;
        }

        /// <summary>
        /// GetSigners takes no input properties because its inputs arrive only as method
        /// parameters, so this returns an empty collection.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            InputProperties inputProperties = new InputProperties();
            if (methodName == MethodGetSigners)
            {
            }

            return inputProperties;
        }

        /// <summary>
        /// Only GetSigners gets parameters: templateID and accountID, both text.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            MethodParameters methodParameters = new MethodParameters();
            if (methodName == MethodGetSigners)
            {
                methodParameters.AddParameter(ParamTemplateID, SoType.Text, true, Resources.TemplateIdLabel, Resources.TemplateIdDescription);
                methodParameters.AddParameter(ParamAccountID, SoType.Text, false, Resources.AccountIdLabel, Resources.AccountIdDescription);
            }

            return methodParameters;
        }

        #endregion Parameters

        #region Required

        /// <summary>
        /// No properties are required for GetSigners, so the returned Validation wraps an empty
        /// RequiredProperties.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            RequiredProperties requiredProperties = new RequiredProperties();
            if (methodName == MethodGetSigners)
            {
            }

            return new Validation { RequiredProperties = requiredProperties };
        }

        #endregion Required

        #endregion ServiceObject Describing

        #region Execute

        /// <summary>
        /// The comparison is an exact, case-sensitive match. An unrecognised method name skips all
        /// work and returns ResultTable as built from the properties.
        /// </summary>
        public override DataTable Execute()
        {
            string methodName = ServiceMethodName;

            if (methodName == MethodGetSigners)
            {
                ExecuteGetSigners();
            }

            return ResultTable;
        }

        #region Methods

        private void ExecuteGetSigners()
        {
            // Parameters with null or whitespace-only values are left out, so a blank accountID
            // behaves as if it were not supplied.
            Dictionary<string, object> svcMethodParameters = ServiceObject.Methods[0].MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

            string accountID = svcMethodParameters.TryGetValue<string>(ParamAccountID, false);
            string templateID = svcMethodParameters.TryGetValue<string>(ParamTemplateID, false);

            // Settings must be a ServiceContext for this cast. The account override below is
            // applied to the clone rather than to Settings.
            var context = ((ServiceContext)Settings).Clone() as IServiceContext;
            
            // Only a non-empty accountID replaces the context's account; otherwise the account
            // already in the cloned context is kept.
            if (!string.IsNullOrEmpty(accountID))
            {
                context.AccountID = accountID;
            }

            IAssureSignClient client = new AssureSignClient(context);

            TemplateParsed template = client.GetTemplate(templateID, accountID);

            if (template != null)
            {
                // ResultTable has not been read earlier on this path, so its first read below
                // comes after InitResultTable and creates the cached table at that point.
                ServiceObject.Properties.InitResultTable();

                // Each signer becomes one row. For example, a template with two signers yields two
                // rows, and one with no signers yields a table with no rows.
                foreach (var signer in template.Content.Signers)
                {
                    DataRow dataRow = ResultTable.NewRow();

                    dataRow[PropEmail] = signer.Email;
                    dataRow[PropLabel] = signer.Label;
                    dataRow[PropMobilePhone] = signer.MobilePhone;
                    dataRow[PropName] = signer.Name;
                    dataRow[PropPassword] = signer.Password;
                    dataRow[PropPasswordPrompt] = signer.PasswordPrompt;
                    // SignatureStyle is converted with ToString because the property is declared
                    // as text.
                    dataRow[PropSignatureStyle] = signer.SignatureStyle.ToString();
                    dataRow[PropSmsAuthPhone] = signer.SmsAuthPhone;
                    dataRow[PropCanDelegateSigning] = signer.CanDelegateSigning;

                    ResultTable.Rows.Add(dataRow);
                }

                // Binding runs once, after every signer row has been added.
                ServiceObject.Properties.BindPropertiesToResultTable();
            }
            else
            {
                // A null template is reported as an error that names the requested templateID, not
                // as an empty result.
                ThrowHelper.ThrowGenericException(string.Format(Errors.TemplateNotFoundException, templateID));
            }
        }

        #endregion Methods

        #endregion Execute
    }
}
