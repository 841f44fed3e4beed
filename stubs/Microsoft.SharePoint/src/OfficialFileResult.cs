// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The outcome of submitting a file to a records center.
    /// </summary>
    public enum OfficialFileResult
    {
        Success,
        MoreInformation,
        InvalidConfiguration,
        InvalidArgument,
        InvalidUser,
        NotFound,
        FileRejected,
        UnknownError
    }
}
