namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// A SharePoint list template the catalog has accelerators for.
    /// </summary>
    public class TemplateType
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
