/*
 * Describes one file by Guid, order, hash and file name. The class saves and loads those four
 * fields in a fixed archive order and writes them as XML elements. A new instance gets a fresh
 * Guid, which Load replaces with the stored one.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("Hash={Hash}, Order={Order}")]
    public class ControlTypeFile
    {
        #region Constructors

        public ControlTypeFile()
        {
            this.Guid = Guid.NewGuid();
        }

        #endregion Constructors

        #region Properties

        public Guid Guid { get; internal set; }

        public Int32 Order { get; set; }

        public String Hash { get; set; }

        public String FileName { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fields are read in exactly the order Save writes them: Guid, Order, Hash, FileName.
        /// Changing one method means changing the other.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Guid = ax.GetGuid();
            this.Order = ax.GetInt32();
            this.Hash = ax.GetString();
            this.FileName = ax.GetString();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddInt32(this.Order);
            ax.AddString(this.Hash);
            ax.AddString(this.FileName);
        }

        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteElementString("Guid", this.Guid.ToString());
            // Invariant culture keeps the Order text independent of the thread's culture. FileName
            // is written under the element name Name.
            writer.WriteElementString("Order", this.Order.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Hash", this.Hash);
            writer.WriteElementString("Name", this.FileName);
        }

        #endregion Methods

    }

}
