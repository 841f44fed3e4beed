namespace SourceCode.MessageBus
{
    /// <summary>
    /// Serialises composition on the bus's shared container.
    /// </summary>
    public static class GlobalLock
    {
        public static readonly object Lock = new object();
    }
}
