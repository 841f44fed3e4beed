/*
 * Execute result: the Layout carries the output property names passed to the constructor, and
 * Properties holds value lists. Events and attachments start empty.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class ExecuteResponseModel : IResponseModelWithEvent
    {
        public Layout Layout { get; }
        public List<List<object>> Properties { get; set; } = [];
        public EventResponseModel EventResponseModel { get; set; } = new EventResponseModel();

        public List<Attachment> Attachments { get; set; } = [];

        public ExecuteResponseModel(IList<string> outputProperties)
        {
            Layout = new Layout { Properties = outputProperties };
        }
    }
}
