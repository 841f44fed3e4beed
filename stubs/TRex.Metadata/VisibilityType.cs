// Stand-in (see the project file): how prominently a designer shows an action, parameter or
// property; Default writes no visibility.
namespace TRex.Metadata
{
    public enum VisibilityType
    {
        Default,
        Internal,
        Important,
        Advanced,
        Public
    }
}
