// Stand-in for the arguments of a stream's DataAdded event: where the item went.
namespace System.Management.Automation
{
    public sealed class DataAddedEventArgs : EventArgs
    {
        internal DataAddedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
