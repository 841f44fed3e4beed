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
        /// Tells whether the initial size is set and whether the minimum size is set from it;
        /// repositioning stays off.
        /// </summary>
        public UIResizeOverrideAttribute(bool setInitialSize, bool setMinimumSize, bool allowResize = false)
            : this(allowResize, false)
        {
            SetInitialSize = setInitialSize;
            SetMinimumSize = setMinimumSize;
        }

        public bool SetInitialSize { get; private set; }

        public bool SetMinimumSize { get; private set; }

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
