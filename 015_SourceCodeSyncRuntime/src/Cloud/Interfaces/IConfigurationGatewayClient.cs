/*
 * Operations ConfigProvider calls on the gateway: a connectivity check that returns failure text
 * through its out parameter, and a configuration fetch whose null reply means the environment is
 * not configured.
 */
using System;

using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Sync.Runtime.Cloud.Interfaces
{
    internal interface IConfigurationGatewayClient
    {
        BasicConfigResponse GetPearlConfig(Guid environmentId);

        bool CheckConnectivity(out string error);
    }
}
