namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Steps of the key exchange: the client asks with SendKeyData and the server answers with
    /// ReceivedKeyData followed by its public key.
    /// </summary>
    enum SCASKeyExchange : short
    {
        SendKeyData = 0x0001,
        ReceivedKeyData = 0x0002
    }
}
