/*
 * Lists the user environments for a username through a list method that returns name and baseUrl
 * columns. DescribeServiceObject adds the two text properties before the getUserEnvironments
 * method, whose return properties are looked up from them by name. Execute dispatches on the
 * method name. ExecuteGetUserEnvironments reads the username parameter and asks an
 * AssureSignClient built on a cloned context for the environments. It writes one ResultTable row
 * per environment, then binds the properties to the table.
 */
#region

using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.AssureSign.Clients;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#endregion

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    class UserEnvironment : ServiceObjectBase
    {
        #region Fields

        internal const string ServiceObjectName = "UserEnvironment";
        private const string PropName = "name";
        private const string PropBaseUrl = "baseUrl";

        /// <summary>
        /// This constant, trailing space included, is both the registered parameter name and the
        /// key read in ExecuteGetUserEnvironments, so editing it changes the parameter name callers
        /// see.
        /// </summary>
        private const string ParamUsername = "username ";

        /// <summary>
        /// Execute compares against this value exactly and case-sensitively, so the registered
        /// method name and this constant must stay identical.
        /// </summary>
        private const string MethodGetUserEnvironments = "getUserEnvironments";

        #endregion Fields

        #region Constructors

        public UserEnvironment(ServiceObject svcServiceObject, IServiceContext settings, Hosting.Server.Interfaces.IServiceMarshalling serviceMarshalling, Hosting.Server.Interfaces.IServerMarshaling serverMarshalling) : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        #endregion Constructors

        #region ServiceObject Describing

        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject svcServiceObject = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = Resources.UserEnvironmentObject }
            };
            svcServiceObject.MetaData.ServiceProperties.Add("typeName", typeof(UserEnvironment).FullName);

            // Properties come first because GetReturnProperties indexes svcObj.Properties by these
            // names while the method is built.
            AddProperties(svcServiceObject);
            AddMethods(svcServiceObject);
            svcServiceObject.Version = "2.0";

            return svcServiceObject;
        }

        #region Methods

        static void AddMethods(ServiceObject svcObj)
        {
            //GetUserEnvironments
            svcObj.Methods.Create(new Method(MethodGetUserEnvironments)
            {
                MetaData =
                {
                    DisplayName = Resources.UserEnvironmentMethodGetListLabel,
                    Description = Resources.UserEnvironmentMethodGetListDescription
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodGetUserEnvironments),
                MethodParameters = GetMethodParameters(MethodGetUserEnvironments),
                InputProperties = GetInputProperties(svcObj, MethodGetUserEnvironments),
                ReturnProperties = GetReturnProperties(svcObj, MethodGetUserEnvironments)
            });
        }

        #endregion Methods

        #region Properties

        static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropName, SoType.Text, Resources.UserEnvironmentNameLabel,
                Resources.UserEnvironmentNameDescription);
            svcObj.AddProperty(PropBaseUrl, SoType.Text, Resources.UserEnvironmentBaseUrlLabel,
                Resources.UserEnvironmentBaseUrlDescription);
        }

        #endregion Properties

        #region Parameters

        /// <summary>
        /// Returns name and baseUrl for getUserEnvironments and an empty collection for any other
        /// method name.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            if (methodName == MethodGetUserEnvironments)
            {
                returnProperties.Add(svcObj.Properties[PropName]);
                returnProperties.Add(svcObj.Properties[PropBaseUrl]);
            }

            return returnProperties;
        }

        /// <summary>
        /// No input properties are defined; the username arrives only as a method parameter.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            InputProperties inputProperties = new InputProperties();
            if (methodName == MethodGetUserEnvironments)
            {
            }

            return inputProperties;
        }

        /// <summary>
        /// Adds the single username text parameter for getUserEnvironments.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            MethodParameters methodParameters = new MethodParameters();
            if (methodName == MethodGetUserEnvironments)
            {
                methodParameters.AddParameter(ParamUsername, SoType.Text, false, Resources.UsernameLabel,
                    Resources.UsernameDescription);
            }

            return methodParameters;
        }

        #endregion Parameters

        #region Required

        /// <summary>
        /// Nothing is required, so the Validation carries an empty RequiredProperties.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            RequiredProperties requiredProperties = new RequiredProperties();
            if (methodName == MethodGetUserEnvironments)
            {
            }

            return new Validation { RequiredProperties = requiredProperties };
        }

        #endregion Required

        #endregion ServiceObject Describing

        #region Execute

        /// <summary>
        /// An unmatched method name does no work and returns ResultTable as built from the
        /// properties.
        /// </summary>
        public override DataTable Execute()
        {
            string methodName = ServiceMethodName;

            if (methodName == MethodGetUserEnvironments)
            {
                ExecuteGetUserEnvironments();
            }

            return ResultTable;
        }

        #region Methods

        private void ExecuteGetUserEnvironments()
        {
            // Blank or whitespace-only parameter values are dropped, so an empty username is
            // handled the same way as an absent one.
            var svcMethodParameters = ServiceObject.Methods[0].MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

            // Unlike Signer, the cloned context is used unchanged, with no account override.
            // Settings must be a ServiceContext for this cast.
            IAssureSignClient client = new AssureSignClient(((ServiceContext)Settings).Clone() as IServiceContext);

            string username = svcMethodParameters.TryGetValue<string>(ParamUsername, false);

            // The username is passed on exactly as TryGetValue returned it, even when the
            // parameter was left out above.
            List<Models.UserEnvironment> userEnvironments = client.GetUserEnvironments(username);

            // This runs before the first read of ResultTable on this path, so the cached table is
            // created after InitResultTable.
            ServiceObject.Properties.InitResultTable();

            // Each environment becomes one row. An empty list gives a table with no rows and,
            // unlike Signer, raises no error.
            foreach (Models.UserEnvironment userEnvironment in userEnvironments)
            {
                var dtRow = ResultTable.NewRow();

                dtRow.SetValue(PropBaseUrl, userEnvironment.BaseUrl);
                dtRow.SetValue(PropName, userEnvironment.Name);

                ResultTable.Rows.Add(dtRow);
            }

            // Binding happens once, after every environment row has been added.
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        #endregion Methods

        #endregion Execute
    }
}
