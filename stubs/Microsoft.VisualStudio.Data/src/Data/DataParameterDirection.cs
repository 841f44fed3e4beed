// Stand-in for the data tools' parameter directions, as flags.
namespace Microsoft.VisualStudio.Data
{
    [System.Flags]
    public enum DataParameterDirection
    {
        In = 1,
        Out = 2,
        InOut = 3,
        ReturnValue = 4
    }
}
