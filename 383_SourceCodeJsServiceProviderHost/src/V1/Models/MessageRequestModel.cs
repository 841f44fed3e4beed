/*
 * Message request. MessageDefinition casts AuthDefinition back, which holds because the
 * constructor accepts only a MessageDefinition. AttachmentMap starts null.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MessageRequestModel : ConfiguredRequestModel
{
    public MessageRequestModel(MessageDefinition messageDefinition) : base(messageDefinition)
    {
    }

    public MessageDefinition MessageDefinition => (MessageDefinition)AuthDefinition;

    public MessagePayloadModel? Message { get; set; }

    public Dictionary<string, Attachment> AttachmentMap { get; set; }
}
