namespace SourceCode.MessageBus
{
    /// <summary>
    /// What a listener tells the bus after a message: go on to the next listener, or stop the chain
    /// (Break, Stop and Halt are one value).
    /// </summary>
    public enum ContinuationAction
    {
        Continue = 0,
        Break = 1,
        Stop = Break,
        Halt = Break,
    }
}
