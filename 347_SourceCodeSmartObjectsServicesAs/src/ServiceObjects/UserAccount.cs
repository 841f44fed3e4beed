/*
 * Exposes the AssureSign accounts available to a user as a SmartObject service object with a
 * single list method. DescribeServiceObject adds four account properties, then the GetUserAccounts
 * method, whose return columns are looked up by name among those properties and whose only
 * parameter is username. Execute dispatches on ServiceMethodName to ExecuteGetUserAccounts. That
 * handler reads the non-blank username, calls the AssureSign client with a cloned service context,
 * and writes one ResultTable row per returned account.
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
    /// This method defines no input properties or validation, and the handler applies no account
    /// override to the context.
    /// </summary>
    internal class UserAccount : ServiceObjectBase
    {
        #region Constants

        internal const string ServiceObjectName = "UserAccount";
        /// <summary>
        /// Each property name is also a result column name and is used in AddProperty,
        /// GetReturnProperties and the row mapping.
        /// </summary>
        private const string PropAccountId = "accountID";
        private const string PropAccountName = "accountName";
        private const string PropIsDefault = "isDefault";
        private const string PropIsDisabled = "isDisabled";
        /// <summary>
        /// Key read back from the filtered parameter dictionary in ExecuteGetUserAccounts.
        /// </summary>
        private const string ParamUsername = "username";
        private const string MethodGetUserAccounts = "GetUserAccounts";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAccount"/> class.
        /// </summary>
        /// <param name="svcServiceObject">The service object.</param>
        /// <param name="settings">The service context.</param>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="serverMarshalling">The server marshalling.</param>
        public UserAccount(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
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
                MetaData = { DisplayName = Resources.UserAccountObject }
            };
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(UserAccount).FullName);
            // Properties go in before the method so that GetReturnProperties can find them by
            // name.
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
            // A List-type method with one Text parameter and four return columns; neither
            // Validation nor InputProperties is set.
            var get = new Method(
                MethodGetUserAccounts)
            {
                MetaData =
                    {
                        DisplayName = Resources.UserAccountMethodGetUserAccountsLabel,
                        Description = Resources.UserAccountMethodGetUserAccountsDescription
                    },
                Type = MethodType.List,
                MethodParameters = GetMethodParameters(MethodGetUserAccounts),
                ReturnProperties = GetReturnProperties(svcObj, MethodGetUserAccounts)
            };
            svcObj.Methods.Create(get);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Adds the properties.
        /// </summary>
        /// <param name="svcObj">The service object.</param>
        private static void AddProperties(ServiceObject svcObj)
        {
            // accountID and accountName are Text, and isDefault and isDisabled are YesNo flags.
            svcObj.AddProperty(
                PropAccountId,
                SoType.Text,
                Resources.AccountIdLabel,
                Resources.AccountIdDescription);
            svcObj.AddProperty(
                PropAccountName,
                SoType.Text,
                Resources.AccountNameLabel,
                Resources.AccountNameDescription);
            svcObj.AddProperty(
                PropIsDefault,
                SoType.YesNo,
                Resources.UserAccountIsDefaultLabel,
                Resources.UserAccountIsDefaultDescription);
            svcObj.AddProperty(
                PropIsDisabled,
                SoType.YesNo,
                Resources.UserAccountIsDisabledLabel,
                Resources.UserAccountIsDisabledDescription);

        }

        #endregion

        #region Parameters + Returns

        /// <summary>
        /// Returns all four properties for GetUserAccounts and an empty set for any other method
        /// name.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProps = new ReturnProperties();
            if (methodName == MethodGetUserAccounts)
            {
                returnProps.Add(svcObj.Properties[PropAccountId]);
                returnProps.Add(svcObj.Properties[PropAccountName]);
                returnProps.Add(svcObj.Properties[PropIsDefault]);
                returnProps.Add(svcObj.Properties[PropIsDisabled]);
            }

            return returnProps;
        }

        /// <summary>
        /// Needs no service object because it only defines a parameter. username is added with the
        /// third AddParameter argument false.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParams = new MethodParameters();
            if (methodName == MethodGetUserAccounts)
            {
                methodParams.AddParameter(ParamUsername, SoType.Text, false, Resources.UsernameLabel, Resources.UsernameDescription);
            }

            return methodParams;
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
            // Only GetUserAccounts is handled; any other name returns ResultTable without running
            // a handler.
            switch (ServiceMethodName)
            {
                case MethodGetUserAccounts:
                    this.ExecuteGetUserAccounts();
                    break;
            }

            return this.ResultTable;
        }

        /// <summary>
        /// Executes the get user accounts.
        /// </summary>
        private void ExecuteGetUserAccounts()
        {
            // Drops null or whitespace-only parameter values, so a blank username is treated as
            // not supplied.
            var methodParameters = base.ServiceObject
                .Methods[0]
                .MethodParameters
                .Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim()))
                .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
            var username = methodParameters.TryGetValue<string>(ParamUsername, false);
            // The clone is passed to the client unchanged; unlike the placeholder handlers, no
            // account override is applied.
            var context = ((ServiceContext)this.Settings).Clone() as IServiceContext;
            IAssureSignClient client = new AssureSignClient(context);
            var results = client.GetUserAccounts(username);

            // Same order as the placeholder handlers: initialise the result table, add one row per
            // account, then bind the properties once after the loop.
            base.ServiceObject.Properties.InitResultTable();
            foreach (var item in results)
            {
                var row = this.ResultTable.NewRow();
                row.SetValue(PropAccountId, item.AccountID);
                row.SetValue(PropAccountName, item.AccountName);
                // The two boolean flags go into the YesNo columns.
                row.SetValue(PropIsDefault, item.IsDefault);
                row.SetValue(PropIsDisabled, item.IsDisabled);
                this.ResultTable.Rows.Add(row);
            }
            base.ServiceObject.Properties.BindPropertiesToResultTable();
        }

        #endregion
    }
}
