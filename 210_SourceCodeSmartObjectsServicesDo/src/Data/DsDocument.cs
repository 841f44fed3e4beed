/*
 * Plain data shapes for envelope documents, layered by inheritance: the base holds order, name and
 * id, the reference adds a URI, and the info type adds type, page count and a form-field flag.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class DsDocument
    {
        public int Order
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string DocumentId
        {
            get;
            set;
        }
    }

    public class DsDocumentReference : DsDocument
    {
        public string Uri
        {
            get;
            set;
        }
    }

    public class DsEnvelopeDocumentInfo : DsDocumentReference
    {
        public string Type { get; set; }
        public string Pages { get; set; }
        public string ContainPdfFormFields { get; set; }
    }
}
