/*
 * Describes one implementation of a control type: its Guid, platform, full name, system flag and
 * an optional file collection. Load and Save share one archive layout, in which the files are
 * preceded by a bool flag. WriteXml writes the scalar fields as elements followed by a Files
 * element.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("{FullName}, Platform={Platform}")]
    public class ControlTypeImplementation
    {
        #region Constants

        internal const string DEFAULT_PLATFORM = "ASP.NET";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Null until Files is read, a setter assigns it, or Load finds the files flag set.
        /// </summary>
        private ControlTypeFileCollection _files = null;

        #endregion Fields

        #region Constructors

        public ControlTypeImplementation()
        {
            this.Guid = Guid.NewGuid();
        }

        #endregion Constructors

        #region Properties

        public Guid Guid { get; internal set; }

        public String Platform { get; set; }

        public String FullName { get; set; }

        public Boolean IsSystem { get; set; }

        /// <summary>
        /// The getter creates an empty collection on first read. Assigning null returns the object
        /// to the state in which Save writes the files flag as false.
        /// </summary>
        public ControlTypeFileCollection Files
        {
            get 
            {
                if (_files == null)
                {
                    _files = new ControlTypeFileCollection();
                }

                return _files;
            }

            set { _files = value; }
        }

        #endregion Properties

        #region Methods

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Guid = ax.GetGuid();
            this.Platform = ax.GetString();
            this.FullName = ax.GetString();
            this.IsSystem = ax.GetBool();

            // True means a file collection follows in the archive. False leaves _files null.
            if (ax.GetBool())
            {
                _files = new ControlTypeFileCollection();
                _files.Load(ax);
            }
            else
            {
                _files = null;
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Platform);
            ax.AddString(this.FullName);
            ax.AddBool(this.IsSystem);

            // Checks the field so that saving does not create an empty collection.
            if ( _files != null )
            {
                ax.AddBool(true);
                _files.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteElementString("Guid", this.Guid.ToString());
            writer.WriteElementString("Platform", this.Platform);
            writer.WriteElementString("FullName", this.FullName);
            // Boolean.ToString writes "True" or "False".
            writer.WriteElementString("IsSystem", this.IsSystem.ToString());

            // Goes through Files, so writing XML creates an empty collection when there was none.
            // After that, Save writes the flag as true with a count of zero.
            this.Files.WriteXml(writer);
        }

        #endregion Methods

    }

}
