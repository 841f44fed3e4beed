/*
 * Holds the checks cmdlets run before calling a gateway. One check rejects names holding
 * characters that would reshape a URI. Three others each build a fresh gateway client from
 * GlobalVariables and turn a false validation result into an InvalidOperationException carrying
 * the error text. Badger and FireAnt authenticate with the subscription key; Armadillo
 * authenticates with a certificate thumbprint.
 */
using System;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;
using SourceCode.Powershell.GatewayMicro.Net.Badger;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro
{
    /// <summary>
    /// Checks the cmdlets make before they call a gateway.
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Characters that would change the path or query of the URI a name is put into.
        /// </summary>
        private static readonly char[] s_illegalCharacters = { '/', '\\', '?', '#', '%', '&', ':', '*', '<', '>', '|', '"' };

        internal static bool ContainsIllegalCharacter(string value)
        {
            // A null or empty value returns false. A lone '.' is allowed, but "..", as in "a..b",
            // returns true because it could climb a path segment.
            return !string.IsNullOrEmpty(value) && (value.IndexOfAny(s_illegalCharacters) >= 0 || value.Contains(".."));
        }

        internal static void ValidateBadgerConnectivity()
        {
            string error;
            // An HttpException from ValidateBadger is not caught here and reaches the cmdlet
            // unwrapped.
            if (!new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey).ValidateBadger(out error))
            {
                throw new InvalidOperationException("Badger gateway is not reachable: " + error);
            }
        }

        internal static void ValidateFireAntConnectivity()
        {
            string error;
            if (!new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey).ValidateFireAnt(out error))
            {
                throw new InvalidOperationException("FireAnt gateway is not reachable: " + error);
            }
        }

        internal static void ValidateArmadilloConnectivity()
        {
            string error;
            if (!new ArmadilloGatewayClient(GlobalVariables.ArmadilloUri, GlobalVariables.ArmadilloCertThumbprint).ValidateArmadillo(out error))
            {
                throw new InvalidOperationException("Armadillo gateway is not reachable: " + error);
            }
        }
    }
}
