namespace SourceCode.Management.Controls.Framework
{
    using System;

    /// <summary>
    /// Attribute to temporarily override resize off settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class UIResizeOverrideAttribute : Attribute
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public UIResizeOverrideAttribute()
        {
            // With no arguments, both resizing and repositioning stay off.
            AllowReposition = false;
            AllowResize = false;
        }

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        /// <param name="allowResize"></param>
        /// <param name="allowReposition"></param>
        public UIResizeOverrideAttribute(bool allowResize, bool allowReposition)
        {
            // Argument order is resize then reposition; swapping them changes which one is
            // allowed.
            AllowReposition = allowReposition;
            AllowResize = allowResize;
        }

        /// <summary>
        /// Getter AllowResize Boolean
        /// </summary>
        public bool AllowResize { get; private set; }

        /// <summary>
        /// Getter AllowReposition Boolean
        /// </summary>
        public bool AllowReposition { get; private set; }
    }
}
