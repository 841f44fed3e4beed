namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A validation container that a DialogHost shows: it keeps the host it is placed on, and
    /// whether that host has closed.
    /// </summary>
    public class DialogContent : ValidationContainer, IDialogContent
    {
        public IDialogHost Host { get; private set; }

        public bool Closed { get; internal set; }

        public void OnDialogHostSet(IDialogHost host)
        {
            Host = host;
            Closed = false;
        }
    }
}
