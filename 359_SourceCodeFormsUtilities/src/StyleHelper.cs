using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Client.Styling;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Maps a background image and its border radius to CSS properties, and writes such a mapping on a control.
    /// </summary>
    public static class StyleHelper
    {
        /// <summary>
        /// Gives the background repeat, size and position of the image, with its border radius; unset values are left out.
        /// </summary>
        public static Dictionary<string, string> CreateCssStylesMapping(BackgroundImage backgroundImage)
        {
            var map = CreateCssStylesMapping(backgroundImage.Radius);
            map["background-repeat"] = backgroundImage.HorizontalRepeat
                ? (backgroundImage.VerticalRepeat ? "repeat" : "repeat-x")
                : (backgroundImage.VerticalRepeat ? "repeat-y" : "no-repeat");
            if (!String.IsNullOrEmpty(backgroundImage.ImageSize))
            {
                map["background-size"] = backgroundImage.ImageSize;
            }
            if (!String.IsNullOrEmpty(backgroundImage.HorizontalPosition) || !String.IsNullOrEmpty(backgroundImage.VerticalPosition))
            {
                map["background-position"] = ((backgroundImage.HorizontalPosition ?? "center") + " " + (backgroundImage.VerticalPosition ?? "center")).Trim();
            }
            return map;
        }

        /// <summary>
        /// Gives the border-radius of the radius, or nothing when it is not set.
        /// </summary>
        public static Dictionary<string, string> CreateCssStylesMapping(BorderRadius radius)
        {
            var map = new Dictionary<string, string>();
            var value = radius == null ? null : radius.Value;
            if (!String.IsNullOrEmpty(value))
            {
                map["border-radius"] = value;
            }
            return map;
        }

        /// <summary>
        /// Sets each mapped property on the control's style, replacing a value already there.
        /// </summary>
        public static void ApplyStyles(HtmlControl control, Dictionary<string, string> map)
        {
            foreach (var style in map)
            {
                control.Style[style.Key] = style.Value;
            }
        }
    }
}
