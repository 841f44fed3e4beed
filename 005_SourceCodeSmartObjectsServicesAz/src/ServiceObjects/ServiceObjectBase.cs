/*
 * Shared base for the service objects, holding the connector and resolving the currently executing
 * service object and method through the connector's AadServiceBroker. Subclasses implement Execute
 * and use GetMethod to choose a handler.
 */
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    public abstract class ServiceObjectBase
    {
        #region Fields

        private readonly AzureAadConnector _azureAadConnector;

        #endregion Fields

        #region Constructors

        public ServiceObjectBase(AzureAadConnector azureAadConnector)
        {
            _azureAadConnector = azureAadConnector;
        }

        #endregion Constructors

        #region Properties

        public AadServiceBroker AadServiceBroker => _azureAadConnector.AadServiceBroker;
        public AzureAadConnector AzureAadConnector => _azureAadConnector;
        /// <summary>
        /// Takes the first method declared on the executing service object.
        /// </summary>
        public Method Method => ServiceObject.Methods[0];
        /// <summary>
        /// Read again from the broker on each access instead of being stored.
        /// </summary>
        public ServiceObject ServiceObject => AadServiceBroker.Service.GetExecuteServiceObject();

        #endregion Properties

        #region Methods

        public abstract DataTable Execute();

        /// <summary>
        /// The method name must exactly match a member name of TEnum, since Enum.Parse here is
        /// case-sensitive and throws ArgumentException for a name it does not find.
        /// </summary>
        public TEnum GetMethod<TEnum>() where TEnum : struct
        {
            var method = AadServiceBroker.Service.GetExecuteServiceObject().GetExecuteMethod();
            return (TEnum)Enum.Parse(typeof(TEnum), method.Name);
        }

        #endregion Methods
    }
}
