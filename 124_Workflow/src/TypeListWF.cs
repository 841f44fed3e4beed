using System;

/// <summary>
/// The assembly-qualified names of the types the workflow archive may deserialize when the
/// BinaryFormatterRestrictor setting is on: the values that data fields and worklist filters
/// carry.
/// </summary>
internal class TypeListWF
{
    private static readonly string[] m_TypeArray = new string[]
    {
        typeof(Boolean).AssemblyQualifiedName,
        typeof(Byte).AssemblyQualifiedName,
        typeof(Byte[]).AssemblyQualifiedName,
        typeof(Char).AssemblyQualifiedName,
        typeof(DateTime).AssemblyQualifiedName,
        typeof(Decimal).AssemblyQualifiedName,
        typeof(Double).AssemblyQualifiedName,
        typeof(Guid).AssemblyQualifiedName,
        typeof(Int16).AssemblyQualifiedName,
        typeof(Int32).AssemblyQualifiedName,
        typeof(Int64).AssemblyQualifiedName,
        typeof(String).AssemblyQualifiedName,
    };

    /// <summary>
    /// Returns the shared array itself; treat it as read-only.
    /// </summary>
    public static string[] GetTypeStringArray()
    {
        return m_TypeArray;
    }
}
