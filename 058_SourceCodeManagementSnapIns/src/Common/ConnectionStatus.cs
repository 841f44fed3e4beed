namespace SourceCode.Management.SnapIns.Common
{
    /// <summary>
    /// The connection state of a server. The farm's properties dialog and its logging tab name it only through
    /// their using aliases, so it holds no values yet.
    /// </summary>
    public enum ConnectionStatus
    {
    }
}
