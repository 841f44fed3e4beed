using System;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
    /// <summary>
    /// Holds no state of its own: each property reads or writes the wrapped editor directly, so
    /// changes show up there at once.
    /// </summary>
    public class ComponentProperties
    {
        iNetComponentHeader editor;
        /// <summary>
        /// Constructor: Creates a new instance of ComponentProperties
        /// </summary>
        public ComponentProperties(object Editor)
        {
            // The "as" cast yields null when Editor is not an iNetComponentHeader, with no error
            // here; every property below then throws NullReferenceException on first access.
            editor = Editor as iNetComponentHeader;
        }
        public string Name
        {
            get { return editor.ComponentName; }
            set { editor.ComponentName = value; }
        }
        public string Namespace
        {
            get { return editor.ComponentNamespace; }
            set { editor.ComponentNamespace = value; }
        }

        /// <summary>
        /// (Default Value: Date and time on which file was created)
        /// </summary>
        public DateTime CreatedDate
        {
            // Read-only: no setter, so a property panel cannot edit it.
            get { return editor.CreatedDate; }
        }

        /// <summary>
        /// (Default Value: Date and time on which file was modified)
        /// </summary>
        public DateTime ModifiedDate
        {
            get { return editor.ModifiedDate; }
        }

        /// <summary>
        /// (Default Value: Current User)
        /// </summary>
        public string Author
        {
            get { return editor.Author; }
        }
        public string Version
        {
            get { return editor.Version; }
            set { editor.Version = value; }
        }
    }
}
