namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    /// <summary>
    /// Untyped response; the body stays as text in ContentString.
    /// </summary>
    public interface IRestResponse : IHttpResponse
    {
    }
}
