namespace SourceCode.Security.Claims.Web.AppFramework
{
    /// <summary>
    /// A page or master page that takes its style sheets from a style (theme) folder, ~/Styles/{Style}/.
    /// </summary>
    public interface IStyled
    {
        string Style { get; set; }
    }
}
