namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// The form a list form is rendered as, by the number RenderListFormData takes.
    /// </summary>
    public enum FormType
    {
        Invalid = 0,
        Display = 1,
        Edit = 2,
        New = 3
    }
}
