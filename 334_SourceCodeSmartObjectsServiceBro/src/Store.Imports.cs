using System.Transactions;
using SourceCode.Authorization.Common.API;
using SourceCode.Authorization.Interfaces;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Profile;
using SourceCode.Security.Cryptography;
using SourceCode.SmartObjects.Authorization;
using SourceCode.SmartObjects.Database;
using SourceCode.SmartObjects.Environment;
using SourceCode.SmartObjects.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Exceptions;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Factories;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.Exceptions;
using SourceCode.SmartObjects.Services.Interfaces;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Types.WorkflowEvents;
using SourceCode.Utilities.Encryption;
using SmartObjectDesignerAPI = SourceCode.SmartObjects.SmartObjectDesignerAPI;

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    public partial class Store : IHostableType, ISmartObjectProvider
    {
    }
}
