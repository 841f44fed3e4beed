namespace SourceCode.EventBus.EventAdmin
{
    /// <summary>
    /// A policy mapping's ExecutableTypeID for the mail policy; a static method of an allowed
    /// assembly is SourceCode.EventBus.Common.Enumerators.ExecutableType.Assembly (2).
    /// </summary>
    public enum MethodExecutableType
    {
        Mail = 1
    }
}
