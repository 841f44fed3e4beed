/*
 * Gathers control types and, for each ControlDataType, a default control, a read-only control and
 * an ordered list of supported controls, plus an optional file collection. Load and Save use the
 * same archive layout: the control types first, then the supported, default and read-only maps as
 * data-type/Guid references, then a flag and the files. Because the maps store only Guids, Load
 * must read ControlTypes before it can resolve them into ControlTypeInfo objects. Merge folds
 * another explorer into this one; entries from the other explorer replace or extend what is
 * already here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    public class ControlTypeExplorer
    {
        #region Fields

        /// <summary>
        /// Stays null until Files is read, a setter assigns it, or Load finds the files flag set.
        /// Save writes the flag as false while it is null.
        /// </summary>
        private FileInfoCollection _files = null;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Only the three constructors' handling of Manager and ControlTypes differs. This one and
        /// the manager one create an empty ControlTypeInfoCollection bound to this explorer; the
        /// next one adopts the caller's collection as given.
        /// </summary>
        internal ControlTypeExplorer()
        {
            this.Manager = null;
            this.ControlTypes = new ControlTypeInfoCollection(this);
            this.DefaultControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.ReadOnlyControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.SupportedControls = new Dictionary<ControlDataType, List<ControlTypeInfo>>();
        }

        internal ControlTypeExplorer(ControlTypeInfoCollection controlTypes)
        {
            this.Manager = null;
            this.ControlTypes = controlTypes;
            this.DefaultControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.ReadOnlyControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.SupportedControls = new Dictionary<ControlDataType, List<ControlTypeInfo>>();
        }

        internal ControlTypeExplorer(IFormsManager manager)
        {
            this.Manager = manager;
            this.ControlTypes = new ControlTypeInfoCollection(this);
            this.DefaultControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.ReadOnlyControls = new Dictionary<ControlDataType, ControlTypeInfo>();
            this.SupportedControls = new Dictionary<ControlDataType, List<ControlTypeInfo>>();
        }

        #endregion Constructors

        #region Properties

        internal IFormsManager Manager { get; private set; }

        /// <summary>
        /// Gets the control types.
        /// </summary>
        public ControlTypeInfoCollection ControlTypes { get; private set; }

        internal Dictionary<ControlDataType, ControlTypeInfo> DefaultControls { get; private set; }

        internal Dictionary<ControlDataType, ControlTypeInfo> ReadOnlyControls { get; private set; }

        internal Dictionary<ControlDataType, List<ControlTypeInfo>> SupportedControls { get; private set; }

        /// <summary>
        /// Reading the getter creates an empty collection. From then on Save writes the flag as
        /// true followed by an empty collection.
        /// </summary>
        public FileInfoCollection Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new FileInfoCollection();
                }

                return _files;
            }

            set { _files = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when no default is registered for the
        /// data type. The same applies to the read-only lookup below.
        /// </summary>
        public ControlTypeInfo GetDefaultControlType(ControlDataType dataType)
        {
            return this.DefaultControls[dataType];
        }

        public ControlTypeInfo GetReadOnlyControlType(ControlDataType dataType)
        {
            return this.ReadOnlyControls[dataType];
        }

        /// <summary>
        /// ReadOnlyCollection wraps the stored list rather than copying it, so later changes to
        /// that list show through. A data type with no entry throws KeyNotFoundException.
        /// </summary>
        public ReadOnlyCollection<ControlTypeInfo> GetSupportedControlTypes(ControlDataType dataType)
        {
            return new ReadOnlyCollection<ControlTypeInfo>(this.SupportedControls[dataType]);
        }

        /// <summary>
        /// The three maps are cleared only after ControlTypes has loaded, since every Guid read
        /// below is resolved against that collection.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.ControlTypes.Load(ax);

            this.DefaultControls.Clear();
            this.ReadOnlyControls.Clear();
            this.SupportedControls.Clear();

            // Supported section: a count of data types, then for each one its value as Int32, an
            // item count and that many Guids. For example, 1, 3, 2, g1, g2 maps data type 3 to the
            // controls with Guids g1 and g2, in that order.
            int counter;
            counter = ax.GetInt32();
            while (counter-- > 0)
            {
                var dataType = (ControlDataType) ax.GetInt32();
                var list = new List<ControlTypeInfo>();
                // Dictionary.Add throws ArgumentException if a data type repeats in this section.
                // The default and read-only sections below assign through the indexer, so a
                // repeated data type there keeps the last entry.
                this.SupportedControls.Add(dataType, list);

                int count = ax.GetInt32();
                while (count-- > 0)
                {
                    var id = ax.GetGuid();
                    ControlTypeInfo controlType = this.ControlTypes[id];
                    list.Add(controlType);
                }
            }

            counter = ax.GetInt32();
            while (counter-- > 0)
            {
                var dataType = (ControlDataType)ax.GetInt32();
                var id = ax.GetGuid();
                ControlTypeInfo controlType = this.ControlTypes[id];
                this.DefaultControls[dataType] = controlType;
            }

            counter = ax.GetInt32();
            while (counter-- > 0)
            {
                var dataType = (ControlDataType)ax.GetInt32();
                var id = ax.GetGuid();
                ControlTypeInfo controlType = this.ControlTypes[id];
                this.ReadOnlyControls[dataType] = controlType;
            }

            // The flag says whether a file collection follows. False leaves _files null, so a
            // later Save writes false again.
            if (ax.GetBool())
            {
                _files = new FileInfoCollection();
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

            this.ControlTypes.Save(ax);

            // Sections must be written in the order Load reads them: supported, then default, then
            // read-only, then files.
            ax.AddInt32(this.SupportedControls.Count);

            foreach (var kvp in this.SupportedControls)
            {
                ax.AddInt32((Int32)kvp.Key);

                ax.AddInt32(kvp.Value.Count);

                foreach (ControlTypeInfo controlType in kvp.Value)
                {
                    ax.AddGuid(controlType.Guid);
                }
            }

            ax.AddInt32(this.DefaultControls.Count);

            foreach (var kvp in this.DefaultControls)
            {
                ax.AddInt32((Int32)kvp.Key);
                ax.AddGuid(kvp.Value.Guid);
            }

            ax.AddInt32(this.ReadOnlyControls.Count);

            foreach (var kvp in this.ReadOnlyControls)
            {
                ax.AddInt32((Int32)kvp.Key);
                ax.AddGuid(kvp.Value.Guid);
            }

            // Tests the field rather than Files so that saving does not create an empty
            // collection.
            if (_files != null)
            {
                ax.AddBool(true);
                _files.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }
        }

        /// <summary>
        /// Control types and files are added only when their Guid is not already here. Default and
        /// read-only entries from the other explorer overwrite entries for the same data type.
        /// Supported lists are combined without repeats. Afterwards both explorers' Files
        /// collections exist, because Files is read on each.
        /// </summary>
        public void Merge(ControlTypeExplorer explorer)
        {
            ThrowHelper.CheckNull("explorer", explorer);

            foreach (ControlTypeInfo controlType in explorer.ControlTypes)
            {
                if (!this.ControlTypes.Contains(controlType.Guid))
                {
                    this.ControlTypes.Add(controlType);
                }
            }

            foreach (var kvp in explorer.DefaultControls)
            {
                this.DefaultControls[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in explorer.ReadOnlyControls)
            {
                this.ReadOnlyControls[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in explorer.SupportedControls)
            {
                if (!this.SupportedControls.ContainsKey(kvp.Key))
                {
                    this.SupportedControls[kvp.Key] = new List<ControlTypeInfo>();
                }

                // For example, this [A, B] merged with the other's [B, C] gives [A, B, C].
                // Contains uses the type's equality, so an equal but distinct instance is not
                // added again.
                var list = this.SupportedControls[kvp.Key];
                foreach (ControlTypeInfo controlType in kvp.Value)
                {
                    if (!list.Contains(controlType))
                    {
                        list.Add(controlType);
                    }
                }
            }

            foreach (FileInfo fi in explorer.Files)
            {
                if (!this.Files.Contains(fi.Guid))
                {
                    this.Files.Add(fi);
                }
            }
        }

        #endregion Methods

    }

}
