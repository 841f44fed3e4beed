/*
 * Contract for a type that reports its own K2 type name.
 */
namespace SourceCode.MelneLin
{
    public interface IK2Type
    {
        string K2TypeName { get; }
    }
}
