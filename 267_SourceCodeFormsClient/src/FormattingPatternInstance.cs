using System;
using System.Text;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents an FormattingPatternInstance on the management server.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Culture={Culture}, Guid={Guid}, PreviewText={PreviewText}, Pattern={Pattern}")]
    public sealed class FormattingPatternInstance : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        internal FormattingPatternInstance()
        {
        }

        /// <summary>
        /// Gets the unique identifier for this item.
        /// </summary>
        public Guid Guid { get; internal set; }

        /// <summary>
        /// Gets the name for this item.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the PreviewText for this item.
        /// </summary>
        public string PreviewText { get; internal set; }

        /// <summary>
        /// Gets the Culture for this item.
        /// </summary>
        public string Culture { get; internal set; }

        /// <summary>
        /// Gets the Pattern for this item.
        /// </summary>
        public string Pattern { get; internal set; }

        //*************************************
        internal void Load(ArchiveX ax)
        {
            // The read order below must match the order the server writes these fields; swapping
            // any two string reads silently shifts every later value.
            ThrowHelper.CheckNull("ax", ax);
            // Fields are read in sequence: guid, name, preview text, culture, then pattern.
            Guid = ax.GetGuid();
            Name = ax.GetString();
            PreviewText = ax.GetString();
            Culture = ax.GetString();
            Pattern = ax.GetString();
        }
    }
}
