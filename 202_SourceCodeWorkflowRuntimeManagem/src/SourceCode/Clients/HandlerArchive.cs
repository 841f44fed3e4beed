namespace SourceCode.Clients
{
    /// <summary>
    /// The archive versions the management server writes at the head of its replies to the
    /// management client.
    /// </summary>
    internal static class HandlerArchive
    {
        internal const sbyte Version13 = 13;
        internal const sbyte Version16 = 16;
        internal const sbyte Version31 = 31;
    }
}
