using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// PositioningMode 
    /// </summary>
    public enum PositioningMode : int
    {
        /// <summary>
        /// Explicit int values, so existing members keep their numbers when new ones are added.
        /// </summary>
        Absolute = 0,
        Center = 1,
        BottomLeft = 2,
        BottomRight = 3,
        TopLeft = 4,
        TopRight = 5
    }
    /// <summary>
    /// Direction is a reference for the Rating Control direction when rendering the stars.
    /// </summary>
    public enum RatingDirection : int
    {
        /// <summary>
        /// The stars will be rendered in an orderly manner, first one to the right, etc. When
        /// Wrap reaches its max, it will go down in the axis. Example: Wrap is set to 2, and you have 4
        /// stars, the first two will be rendered first, and the two next ones will be rendered bellow 
        /// the first two.
        /// </summary>
        LeftToRightTopToBottom = 0,
        /// <summary>
        /// The stars will be rendered in an orderly manner, first one to the bottom, etc. When
        /// Wrap reaches its max, it will go to the right in the axis. Example: Wrap is set to 2, and 
        /// you have 4 stars, the first two will be rendered first, and the next two will be rendered 
        /// to the right of the first two.
        /// </summary>
        RightToLeftBottomToTop = 1
    }
}
