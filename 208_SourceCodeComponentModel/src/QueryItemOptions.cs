/*
 * Holds the settings for a query about one item: a row limit, option flags, a version and a
 * selection mode. Every public factory goes through the single-item constructor, which sets
 * RowCount to -1, IncludeFlags to Default and SelectionMode to MatchingCurrentItem. Include
 * variants replace Default with the given flags, while Exclude variants clear the given bits from
 * Default. Serialization writes five named values, which the private serialization constructor
 * reads back.
 */
namespace SourceCode.ComponentModel
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Options for the <see cref="IModelService.QueryItem"/> operation.
    /// </summary>
    [Serializable()]
    public class QueryItemOptions : ISerializable
    {
        #region Private constructors

        /// <summary>
        /// Each other constructor chains here, so these defaults hold unless they are overwritten
        /// afterwards.
        /// </summary>
        QueryItemOptions(TypedItemRefBase item)
        {
            RowCount = -1;
            this.Item = item;
            this.IncludeFlags = Default;
            this.SelectionMode = QueryItemSelectionMode.MatchingCurrentItem;
        }
        
        /// <summary>
        /// The flags stay at Default; only the row count and version change.
        /// </summary>
        QueryItemOptions(TypedItemRefBase item, int rowCount, Version version)
            : this(item)
        {
            this.RowCount = rowCount;
            Version = version;
        }

        /// <summary>
        /// The given flags replace Default completely.
        /// </summary>
        QueryItemOptions(TypedItemRefBase item, int rowCount, Version version, QueryItemOptionFlags includeFlags)
            :this(item)
        {
            this.RowCount = rowCount;
            Version = version;
            this.IncludeFlags = includeFlags;
        }

        /// <summary>
        /// Starts from the defaults, then overwrites every field with the stored values.
        /// </summary>
        QueryItemOptions(SerializationInfo info, StreamingContext context)
            : this((TypedItemRefBase)null)
        {
            this.Item = (TypedItemRefBase)info.GetValue("Item", typeof(TypedItemRefBase));
            this.RowCount = info.GetInt32("RowCount");
            this.IncludeFlags = (QueryItemOptionFlags)info.GetInt32("Flags");
            this.Version = (Version)info.GetValue("Version", typeof(Version));
            this.SelectionMode = (QueryItemSelectionMode)info.GetInt32("Returns");
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Item version.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Backing field, so the setter check applies to every assignment, including those made in
        /// constructors.
        /// </summary>
        int _rowCount;
        public int RowCount
        {
            get { return _rowCount; }
            set 
            {
                // -1 is the only negative value accepted and is what the constructors use when no
                // count is given; for example -2 throws, while 0 and 5 are stored.
                if (value != -1 && value < 0)
                    throw new InvalidOperationException(Resources.ErrorRowCountNumberShouldBeGreaterThanMinusOne);

                _rowCount = value; 
            }
        }
        public TypedItemRefBase Item { get; set; }
        public QueryItemOptionFlags IncludeFlags { get; set; }
        /// <summary>
        /// Gets or sets selection mode.
        /// </summary>
        public QueryItemSelectionMode SelectionMode { get; set; }
        #endregion

        #region Static constructors
        /// <summary>
        /// Keeps the Default flags and the MatchingCurrentItem selection mode.
        /// </summary>
        public static QueryItemOptions Create(TypedItemRefBase item, int rowCount, Version version)
        {
            return new QueryItemOptions(item, rowCount, version);
        }
        /// <summary>
        /// Creates query options with specific selection mode.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="returns">Selection mode.</param>
        public static QueryItemOptions Create(TypedItemRefBase item, QueryItemSelectionMode returns)
        {
            // Builds the defaults first and then overrides only the selection mode.
            QueryItemOptions options = Create(item);
            options.SelectionMode = returns;
            return options;
        }
        
        /// <summary>
        /// Row count -1 and a null version; References is kept only if it is in flags.
        /// </summary>
        public static QueryItemOptions CreateInclude(TypedItemRefBase item, QueryItemOptionFlags flags)
        {
            return new QueryItemOptions(item, -1, null, flags);
        }
        public static QueryItemOptions CreateInclude(TypedItemRefBase item, QueryItemOptionFlags flags, int rowCount)
        {
            return new QueryItemOptions(item, rowCount, null, flags);
        }
        public static QueryItemOptions CreateExclude(TypedItemRefBase item, QueryItemOptionFlags flags)
        {
            QueryItemOptions options = new QueryItemOptions(item);
            // Clears the given bits from Default (References).
            options.Exclude(flags);
            return options;
        }
        /// <summary>
        /// Same as the other Exclude factory, but with a row count and a null version.
        /// </summary>
        public static QueryItemOptions CreateExclude(TypedItemRefBase item, QueryItemOptionFlags flags, int rowCount)
        {
            QueryItemOptions options = new QueryItemOptions(item, rowCount, null);
            options.Exclude(flags);
            return options;
        }

        public static QueryItemOptions Create(TypedItemRefBase item) { return new QueryItemOptions(item); }
        public static QueryItemOptions CreateInclude(TypedItemRefBase item) { return Create(item); }
        public void Include(QueryItemOptionFlags options)
        {
            this.IncludeFlags |= options;
        }
        public void Exclude(QueryItemOptionFlags options)
        {
            // Clears the given bits; a flag that is not set stays off.
            this.IncludeFlags &= ~options;
        }
        /// <summary>
        /// Default flags and a null version, with the row count checked by the setter.
        /// </summary>
        public static QueryItemOptions Create(TypedItemRefBase item, int rowCount) { return new QueryItemOptions(item, rowCount, null); }
        #endregion

        #region ISerializable Members

        /// <summary>
        /// Flags and SelectionMode are written as ints, and the serialization constructor casts
        /// them back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Item", this.Item, typeof(TypedItemRefBase));
            info.AddValue("RowCount", this.RowCount);
            info.AddValue("Version", Version, typeof(Version));
            info.AddValue("Flags", (int)this.IncludeFlags);
            info.AddValue("Returns", (int)this.SelectionMode);
        }

        #endregion

        #region object overrides

        /// <summary>
        /// Determines if object is equal to this object instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is QueryItemOptions))
                return false;

            QueryItemOptions b = (QueryItemOptions)obj;

            // Item is compared by reference, so two options that point at equal but separate item
            // references are not equal.
            return Object.ReferenceEquals(this.Item, b.Item)
                && this.RowCount == b.RowCount
                && this.Version == b.Version
                && this.IncludeFlags == b.IncludeFlags
                && this.SelectionMode == b.SelectionMode;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Starting flags for every constructor, and the base that the Exclude factories clear bits
        /// from.
        /// </summary>
        [NonSerialized]
        public static readonly QueryItemOptionFlags Default = QueryItemOptionFlags.References;
    }
}
