namespace SourceCode.SharePoint15.Client.CSOMFunctions {
    /// <summary>Content type functions implementation.</summary>
    public partial class ContentTypeFunctions {
    }
}
