namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Marks a parameter that is never null, as newer frameworks declare it; .NET Framework 4.8 lacks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
