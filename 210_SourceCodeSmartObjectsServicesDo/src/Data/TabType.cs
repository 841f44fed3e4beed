/*
 * Kinds of tab. Each member carries a DsDescription key made of the member name plus "Tab", so
 * Approve looks up "ApproveTab" and SSN looks up "SSNTab". Underlying values follow declaration
 * order, from 0 (Approve) to 19 (Zip).
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public enum TabType
    {
        /// <summary>
        /// Inserting or reordering members shifts the numeric value of every later member, so any
        /// stored numbers would change meaning.
        /// </summary>
        [DsDescription("ApproveTab")]
        Approve,
        [DsDescription("CheckboxTab")]
        Checkbox,
        [DsDescription("CompanyTab")]
        Company,
        [DsDescription("DateTab")]
        Date,
        [DsDescription("DateSignedTab")]
        DateSigned,
        [DsDescription("DeclineTab")]
        Decline,
        [DsDescription("EmailTab")]
        Email,
        [DsDescription("EmailAddressTab")]
        EmailAddress,
        [DsDescription("FirstNameTab")]
        FirstName,
        [DsDescription("FullNameTab")]
        FullName,
        [DsDescription("InitialHereTab")]
        InitialHere,
        [DsDescription("LastNameTab")]
        LastName,
        [DsDescription("NoteTab")]
        Note,
        [DsDescription("NumberTab")]
        Number,
        [DsDescription("SignerAttachmentTab")]
        SignerAttachment,
        [DsDescription("SignHereTab")]
        SignHere,
        [DsDescription("SSNTab")]
        SSN,
        [DsDescription("TextTab")]
        Text,
        [DsDescription("TitleTab")]
        Title,
        [DsDescription("ZipTab")]
        Zip
    }
}
