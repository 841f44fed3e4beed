/*
 * Provider kinds. Unknown is the zero default, and the Badger URI builder routes it to the spo
 * path.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
    public enum ProviderType
    {
        Unknown,
        Aad,
        Spo,
    }
}
