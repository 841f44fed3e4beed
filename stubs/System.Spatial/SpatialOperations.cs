// Stand-in for the OData v3 spatial library (see System.Spatial.csproj).
namespace System.Spatial
{
    /// <summary>
    /// The base of the spatial operations a program registers; this library defines none.
    /// </summary>
    public abstract class SpatialOperations
    {
    }
}
