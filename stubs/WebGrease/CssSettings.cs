// Stand-in (see the project file): the settings a style bundle is minified with.
namespace Microsoft.Ajax.Utilities
{
    public class CssSettings
    {
        public CssComment CommentMode { get; set; } = CssComment.Important;
    }
}
