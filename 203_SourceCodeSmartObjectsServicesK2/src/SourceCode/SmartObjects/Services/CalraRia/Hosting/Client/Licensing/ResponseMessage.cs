/*
 * Pairs a success flag with a free-text message.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client.Licensing
{
    public class ResponseMessage
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
