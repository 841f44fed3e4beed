/*
 * Recipient roles, each tagged with a resource key equal to its member name. Values run from 0
 * (InPersonSigner) to 6 (Agent) in declaration order.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public enum RecipientType
    {
        [DsDescription("InPersonSigner")]
        InPersonSigner,
        [DsDescription("Signer")]
        Signer,
        [DsDescription("Intermediary")]
        Intermediary,
        [DsDescription("Editor")]
        Editor,
        [DsDescription("CertifiedDelivery")]
        CertifiedDelivery,
        [DsDescription("CarbonCopy")]
        CarbonCopy,
        [DsDescription("Agent")]
        Agent
    }
}
