/*
 * Three values in order: Primary is 0, TlbImp 1, AxImp 2.
 */
namespace SourceCode.ProjectSystem
{
    public enum WrapperToolAttributeValue
    {
        Primary,
        TlbImp,
        AxImp
    }
}
