namespace SourceCode.SmartObjects.Services.Exchange
{
    /// <summary>
    /// Only 507 is defined here, so code in this namespace that names HttpStatusCode gets this enum
    /// rather than System.Net.HttpStatusCode.
    /// </summary>
    internal enum HttpStatusCode
    {
        //
        // Summary:
        //     Equivalent to HTTP status 507. System.Net.HttpStatusCode.InsufficientStorage
        //     indicates the method could not be performed on the resource because the server
        //     is unable to store the representation needed to successfully complete the request.
        //
        InsufficientStorage = 507
    }
}
