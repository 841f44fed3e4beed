namespace SourceCode.PdfConverter.Api.Converter;

/// <summary>
/// Implemented by request handler classes that carry an <see cref="ImageRequestTracker"/>.
/// </summary>
internal interface IImageTrackingRequestHandler
{
    /// <summary>
    /// One tracker per handler, so waits cover only that handler's requests.
    /// </summary>
    ImageRequestTracker ImageTracker { get; }
}
