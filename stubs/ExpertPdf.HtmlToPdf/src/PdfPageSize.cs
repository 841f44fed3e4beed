// Stand-in for ExpertPdf.HtmlToPdf: the paper sizes a document can be laid out on.
namespace ExpertPdf.HtmlToPdf
{
    public enum PdfPageSize
    {
        Letter, A0, A1, A2, A3, A4, A5, A6, A7, A8, A9, A10, ArchA, ArchB, ArchC, ArchD, ArchE,
        B0, B1, B2, B3, B4, B5, FLSA, HalfLetter, Ledger, Legal, Letter11x17, Note
    }
}
