/*
 * Adapts the library's ArmadilloGatewayClient to IConfigurationGatewayClient. The constructor also
 * writes the URI, normalised version and thumbprint into the shared GlobalVariables, so the most
 * recently constructed client's settings are what other readers of those globals see.
 */
using System;

using SourceCode.Powershell.GatewayMicro;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Sync.Runtime.Cloud.Configuration
{
    internal class GatewayClient : ArmadilloGatewayClient, Interfaces.IConfigurationGatewayClient
    {
        public GatewayClient(Uri armadilloUri, string version, string thumbprint)
            : base(armadilloUri, thumbprint)
        {
            GlobalVariables.ArmadilloUri = armadilloUri;
            // The version is normalised first, so "1.0" is stored as "v1.0".
            GlobalVariables.ArmadilloApiVersion = Config.EnsureVersionFormat(version);
            GlobalVariables.ArmadilloCertThumbprint = thumbprint;
        }

        public bool CheckConnectivity(out string error)
        {
            return ValidateArmadillo(out error);
        }

        /// <summary>
        /// This is an explicit interface implementation that forwards to the base class's
        /// GetPearlConfig, so it can be reached only through an interface reference.
        /// </summary>
        BasicConfigResponse Interfaces.IConfigurationGatewayClient.GetPearlConfig(Guid environmentId)
        {
            return GetPearlConfig(environmentId);
        }
    }
}
