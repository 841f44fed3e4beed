using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SourceCode.SmartObjects.Services.SmartBox.Management
{
    #region RowAccess

    /// <summary>
    /// ACL for a row
    /// </summary>
    public class RowAccess
    {
        /// <summary>
        /// The unique id for the acl
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Type in group
        /// </summary>
        public string GroupType { get; set; }

        /// <summary>
        /// The display name for the acl
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The identifier for the acl
        /// </summary>
        public string Identifier { get; set; }
        
        /// <summary>
        /// The number of secured items by the acl
        /// </summary>
        public int SecuredItemCount { get; set; }

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer, so callers must handle a null result. An empty
        /// array from SerializeAx is not expected, because Save always writes five fields.
        /// </summary>
        internal static RowAccess DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new RowAccess();
            instance.Load(ax);
            return instance;
        }

        /// <summary>
        /// Reads an Int32 count and then that many records. The layout must match SerializeArray:
        /// count first, then each item's Save output in sequence.
        /// </summary>
        internal static IEnumerable<RowAccess> DeserializeArray(byte[] axArray)
        {
            var list = new List<RowAccess>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            // This count comes from SerializeArray's AddInt32. A zero or negative value leaves the
            // list empty.
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new RowAccess();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            // Only the first ax.Size bytes of ax.Buffer are copied into the returned array.
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// Null or empty input gives a zero-length array, and DeserializeArray turns that back into
        /// an empty list. The round trip therefore yields an empty list, never null.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<RowAccess> rows)
        {
            if (rows == null)
                return new byte[0];

            // Count() and the foreach below each enumerate the sequence. A lazy source must return
            // the same items both times, or the written count will not match the records that
            // follow.
            var count = rows.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in rows)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// Fields are read in the same order Save writes them. Reordering, adding or removing a
        /// field in one method without the other misaligns every later read, including later items
        /// in an array.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            Id = ax.GetString();
            GroupType = ax.GetString();
            DisplayName = ax.GetString();
            Identifier = ax.GetString();
            SecuredItemCount = ax.GetInt32();
        }

        /// <summary>
        /// The write order here is the wire format that Load reads back: Id, GroupType,
        /// DisplayName, Identifier, SecuredItemCount.
        /// </summary>
        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddString(Id);
            ax.AddString(GroupType);
            ax.AddString(DisplayName);
            ax.AddString(Identifier);
            ax.AddInt32(SecuredItemCount);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// represents the primary keys that identify a row
    /// </summary>
    public class PrimaryKeyValue
    {
        /// <summary>
        /// the column name of the key
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// The value of the key
        /// </summary>
        public string ColumnValue { get; set; }

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it reads exactly two strings,
        /// ColumnName then ColumnValue.
        /// </summary>
        internal static PrimaryKeyValue DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new PrimaryKeyValue();
            instance.Load(ax);
            return instance;
        }

        internal static IEnumerable<PrimaryKeyValue> DeserializeArray(byte[] axArray)
        {
            var list = new List<PrimaryKeyValue>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new PrimaryKeyValue();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// Same framing as the other SerializeArray methods: an Int32 count followed by the items.
        /// Null or empty input gives a zero-length array.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<PrimaryKeyValue> pkFields)
        {
            if (pkFields == null)
                return new byte[0];

            var count = pkFields.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in pkFields)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// The order must match Save: ColumnName first, then ColumnValue. SecuredByItem.Load reads
        /// the same two-string layout inline.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ColumnName = ax.GetString();
            ColumnValue = ax.GetString();
        }

        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddString(ColumnName);
            ax.AddString(ColumnValue);
        }
        #endregion
    }

    /// <summary>
    /// Equality comparer for Primary key fields
    /// </summary>
    public class PrimaryKeyValueEqualityComparer : IEqualityComparer<PrimaryKeyValue>
    {
        /// <summary>
        /// if 2 composite keys are equal to each other
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(PrimaryKeyValue x, PrimaryKeyValue y)
        {
            // Two nulls count as equal, and exactly one null counts as unequal. Both checks are
            // needed before members are read.
            if (x == null && y == null)
                return true;
            if (x == null | y == null)
                return false;
            // Column names match ignoring case with the invariant culture, so "Id" and "ID" are
            // the same column. Values must match exactly and ordinally, so "abc" and "ABC" differ.
            if (string.Compare(x.ColumnName, y.ColumnName, true, System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                string.CompareOrdinal(x.ColumnValue, y.ColumnValue) == 0)
                return true;

            return false;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the hash code for a composite key field
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(PrimaryKeyValue obj)
        {
            // The name is upper-cased before hashing so that names differing only in case, which
            // Equals treats as equal, give the same hash. The value is hashed as is because Equals
            // compares it ordinally.
            return obj.ColumnName.ToUpper().GetHashCode() ^ obj.ColumnValue.GetHashCode();
        }
    }

    /// <summary>
    /// Used to see if one secured item is the same as another
    /// </summary>
    public class SecuredByItemEqualityComparer : IEqualityComparer<SecuredByItem>
    {
        /// <inheritdoc />
        /// <summary>
        /// determins if 2 items are considered equal
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(SecuredByItem x, SecuredByItem y)
        {
            if (x == null && y == null)
                return true;
            if (x == null | y == null)
                return false;

            //only one does not have display props
            if ((x.DisplayProperties == null || !x.DisplayProperties.Any()) ^ (y.DisplayProperties == null || !y.DisplayProperties.Any()))
                return false;
            //only one does not have IDs
            if ((x.ColumnNameValues == null || !x.ColumnNameValues.Any()) ^ (y.ColumnNameValues == null || !y.ColumnNameValues.Any()))
                return false;

            // Membership count and the secured flag must match no matter what the lists contain.
            bool retval = x.MembershipCount == y.MembershipCount && x.IsSecured == y.IsSecured;

            // if both not empty then compare lists
            if (x.DisplayProperties != null && y.DisplayProperties != null)
                retval = retval && x.DisplayProperties.OrderBy(p => p).SequenceEqual(y.DisplayProperties.OrderBy(p => p), new DisplayPropertiesEqualityComparer());

            if (x.ColumnNameValues != null && y.ColumnNameValues != null)
                retval = retval && x.ColumnNameValues.OrderBy(k => k.ColumnName).SequenceEqual(y.ColumnNameValues.OrderBy(k => k.ColumnName), new PrimaryKeyValueEqualityComparer());

            return retval;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets a hash id for the item so that it can be more easily compared
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(SecuredByItem obj)
        {
            // A null item hashes to 0, which matches Equals treating two nulls as equal.
            if (obj == null)
                return 0;

            // XOR folding is order-independent, so items whose lists differ only in order hash the
            // same. That is required because Equals sorts before comparing. For example,
            // MembershipCount 4 with IsSecured true starts the hash at 4 ^ 1 = 5.
            int retval = obj.MembershipCount ^ (obj.IsSecured ? 1 : 0);

            if (obj.ColumnNameValues != null && obj.ColumnNameValues.Count > 0)
            {
                var keycomp = new PrimaryKeyValueEqualityComparer();
                // Each key contributes through the same comparer that Equals uses, which keeps the
                // hash consistent with case-insensitive column names.
                retval = obj.ColumnNameValues.Aggregate(retval, (h, pkv) => h ^ keycomp.GetHashCode(pkv));
            }

            if (obj.DisplayProperties != null && obj.DisplayProperties.Count > 0)
            {
                var dispComp = new DisplayPropertiesEqualityComparer();
                // The display property hashes are folded in the same order-independent way.
                retval = obj.DisplayProperties.Aggregate(retval, (h, dp) => h ^ dispComp.GetHashCode(dp));
            }

            return retval;
        }
    }

    /// <summary>
    /// An item in a row that is secured
    /// </summary>
    public class SecuredByItem
    {
        /// <summary>
        /// Gets or sets the collection of primary keys
        /// </summary>
        public IList<PrimaryKeyValue> ColumnNameValues { get; set; }

        /// <summary>
        /// The column names required to show in the drilldown in the ui
        /// </summary>
        public IList<string> DisplayProperties { get; set; }

        /// <summary>
        /// The membership count of the.  the number of roles or users that belong to the group for this member id.
        /// </summary>
        public int MembershipCount { get; set; }

        /// <summary>
        /// Is this value secured by the current filter
        /// </summary>
        public bool IsSecured { get; set; }

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it reads the nested key and property
        /// lists written by Save.
        /// </summary>
        internal static SecuredByItem DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new SecuredByItem();
            instance.Load(ax);
            return instance;
        }

        internal static IEnumerable<SecuredByItem> DeserializeArray(byte[] axArray)
        {
            var list = new List<SecuredByItem>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new SecuredByItem();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// Same framing as the other array serializers: an Int32 count, then each item's full
        /// record. Null or empty input gives a zero-length array.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<SecuredByItem> rows)
        {
            if (rows == null)
                return new byte[0];

            var count = rows.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in rows)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// Load always produces non-null lists, which may be empty, even if the saved item had null
        /// lists. A round trip therefore turns null into empty. The equality comparer treats those
        /// two states as equal.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            //pull primarykeyvalue in
            ColumnNameValues = new List<PrimaryKeyValue>();
            // This count is followed by that many pairs of strings, name then value, matching the
            // pairs Save writes.
            var l = ax.GetInt32();
            for (var i = 0; i < l; i++)
            {
                ColumnNameValues.Add(
                    new PrimaryKeyValue
                    {
                        ColumnName = ax.GetString(),
                        ColumnValue = ax.GetString()
                    });
            }

            //and the display properties
            DisplayProperties = new List<string>();
            // A count followed by that many strings. This block must be read after the keys and
            // before MembershipCount and IsSecured.
            var c = ax.GetInt32();
            for (var i = 0; i < c; i++)
            {
                DisplayProperties.Add(ax.GetString());
            }

            // The two trailing scalars come last, matching the end of Save.
            MembershipCount = ax.GetInt32();
            IsSecured = ax.GetBool();
        }

        /// <summary>
        /// Layout: key count, key pairs, property count, property strings, MembershipCount,
        /// IsSecured. Load depends on exactly this order.
        /// </summary>
        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            //store collection of primarykeyvalue
            if (ColumnNameValues == null || ColumnNameValues.Count == 0)
            {
                // A null list and an empty list are both written as a zero count, so they cannot
                // be told apart after loading.
                ax.AddInt32(0);
            }
            else
            {
                ax.AddInt32(ColumnNameValues.Count);

                foreach (var pk in ColumnNameValues)
                {
                    // Null names and values are written as empty strings, so they load back as ""
                    // rather than null.
                    ax.AddString(pk.ColumnName == null ? string.Empty : pk.ColumnName);
                    ax.AddString(pk.ColumnValue == null ? string.Empty : pk.ColumnValue);
                }
            }

            //store collection of display properties
            if (DisplayProperties == null || DisplayProperties.Count == 0)
            {
                ax.AddInt32(0);
            }
            else
            {
                ax.AddInt32(DisplayProperties.Count);

                foreach (var s in DisplayProperties)
                {
                    ax.AddString(s);
                }
            }

            ax.AddInt32(MembershipCount);
            ax.AddBool(IsSecured);
        }
        #endregion
    }

    /// <summary>
    /// Represents a property and a display name for that property.  Used to show a deatiled table of the underlaying SO data.
    /// </summary>
    public class SecuredByObjectDisplayProperty
    {
        /// <summary>
        /// The system name of the property on the smartobject
        /// </summary>
        public string SystemName { get; set; }
        /// <summary>
        /// The display name of the type of smartobject and property
        /// </summary>
        public string DisplayName { get; set; }

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it reads SystemName and then
        /// DisplayName.
        /// </summary>
        internal static SecuredByObjectDisplayProperty DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new SecuredByObjectDisplayProperty();
            instance.Load(ax);
            return instance;
        }

        internal static IEnumerable<SecuredByObjectDisplayProperty> DeserializeArray(byte[] axArray)
        {
            var list = new List<SecuredByObjectDisplayProperty>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new SecuredByObjectDisplayProperty();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// An Int32 count followed by the items. Null or empty input gives a zero-length array.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<SecuredByObjectDisplayProperty> properties)
        {
            if (properties == null)
                return new byte[0];

            var count = properties.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in properties)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// The read order must match Save: SystemName, then DisplayName.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            SystemName = ax.GetString();
            DisplayName = ax.GetString();
        }

        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddString(SystemName);
            ax.AddString(DisplayName);
        }
        #endregion
    }

    /// <summary>
    /// Represents displays names and filters for a secured smartobject.  Usefull for creating a secured list in the ui.
    /// </summary>
    public class SecuredByObject
    {
        /// <summary>
        /// The unique identifier of the access control entry
        /// </summary>
        public Guid PolicyGuid { get; set; }
        /// <summary>
        /// The unique identifier of the smartobject displayed in the ACL list
        /// </summary>
        public Guid SmartObjectGuid { get; set; }
        /// <summary>
        /// The display name of the smartobject displayed in the ACL list.  The display name for the underlying smartobject may be the same if this is an assocuation path.
        /// </summary>
        public string SmartObjectDisplayName { get; set; }
        /// <summary>
        /// The system name of the smartobject displayed
        /// </summary>
        public string SystemName { get; set; }
        /// <summary>
        /// The display name of the smartobject as a friendly name
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// The association name for the smartobject
        /// </summary>
        public string AssociationName { get; set; }
        /// <summary>
        /// The name of the id column for the smartobjet
        /// </summary>
        public string IdColumnName { get; set; }
        /// <summary>
        /// If multiple properties are defined by the ACL, the first property system name
        /// </summary>
        public string Prop1SysName { get; set; }
        /// <summary>
        /// If multiple properties are defined by the ACL.  the first property display names
        /// </summary>
        public string Prop1DisplayName { get; set; }
        /// <summary>
        /// If multiple properties are defined by the ACL.  the secode property system name
        /// </summary>
        public string Prop2SysName { get; set; }
        /// <summary>
        /// If multiple properties are defined by the ACL.  the second property display name.
        /// </summary>
        public string Prop2DisplayName { get; set; }
        /// <summary>
        /// If an association, what the assocuation path is.
        /// </summary>
        public string AssociationPath { get; set; }
        /// <summary>
        /// If an association path, the unique identifier of the parent smartobject.
        /// </summary>
        public Guid ParentSmartObjectGuid { get; set; }
        /// <summary>
        /// If an association path, the collection of unique integers that locates the parent association smartobject in the SmartObjectGuidPath
        /// </summary>
        public List<long> AssociationPathIds { get; set; } = new List<long>();

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it loads two Guids, ten strings and
        /// the id list in Save's order.
        /// </summary>
        internal static SecuredByObject DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new SecuredByObject();
            instance.Load(ax);
            return instance;
        }

        internal static IEnumerable<SecuredByObject> DeserializeArray(byte[] axArray)
        {
            var list = new List<SecuredByObject>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new SecuredByObject();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// An Int32 count followed by the items. Null or empty input gives a zero-length array.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<SecuredByObject> securedByObjects)
        {
            if (securedByObjects == null)
                return new byte[0];

            var count = securedByObjects.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in securedByObjects)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// The field order must match Save exactly: two Guids, ten strings, then AssociationPathIds
        /// as one object.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            PolicyGuid = ax.GetGuid();
            SmartObjectGuid = ax.GetGuid();
            SmartObjectDisplayName = ax.GetString();
            SystemName = ax.GetString();
            DisplayName = ax.GetString();
            AssociationName = ax.GetString();
            IdColumnName = ax.GetString();
            Prop1SysName = ax.GetString();
            Prop1DisplayName = ax.GetString();
            Prop2SysName = ax.GetString();
            Prop2DisplayName = ax.GetString();
            AssociationPath = ax.GetString();
            // The list is cleared before loading so that reloading an existing instance replaces
            // the ids instead of appending to them.
            AssociationPathIds.Clear();
            // If the stored object does not come back as a List<long>, the list is left empty
            // rather than failing.
            var obj = ax.GetObject() as List<long>;
            if (obj != null)
                AssociationPathIds.AddRange(obj);
        }

        /// <summary>
        /// The write order here is the format Load expects. The id list goes last, as a single
        /// object.
        /// </summary>
        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddGuid(PolicyGuid);
            ax.AddGuid(SmartObjectGuid);
            ax.AddString(SmartObjectDisplayName);
            ax.AddString(SystemName);
            ax.AddString(DisplayName);
            ax.AddString(AssociationName);
            ax.AddString(IdColumnName);
            ax.AddString(Prop1SysName);
            ax.AddString(Prop1DisplayName);
            ax.AddString(Prop2SysName);
            ax.AddString(Prop2DisplayName);
            ax.AddString(AssociationPath);
            ax.AddObject(AssociationPathIds);
        }
        #endregion
    }

    /// <summary>
    /// a smart object in the path to the secured item
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugPath}, {SmartObjectDisplayName}")]
    public class SecuredObject
    {
        /// <summary>
        /// The guid of the SO at the end of the path.
        /// </summary>
        public Guid SmartObjectGuid { get; set; }
        /// <summary>
        /// the collection of SO guids leading to the leaf node.
        /// </summary>
        public List<Guid> SmartObjectGuidPath { get; set; } = new List<Guid>();
        /// <summary>
        /// The collection of SO display names leading to the leaf node.
        /// </summary>
        public List<string> SmartObjectPathDisplayNames { get; internal set; } = new List<string>();
        /// <summary>
        /// The collection of SO system names leading to the leaf node.
        /// </summary>
        public List<string> SmartObjectPathNames { get; internal set; } = new List<string>();
        /// <summary>
        /// The collection of path names used to earch the associations leading to the furthest association.
        /// </summary>
        public List<string> AssociationPath { get; internal set; } = new List<string>();
        /// <summary>
        /// The collection of path idsused to search the associations leading to the furthest associations
        /// </summary>
        public List<long> AssociationPathIds { get; set; } = new List<long>();
        /// <summary>
        /// The display name of the end SO
        /// </summary>
        public string SmartObjectDisplayName { get; set; }
        /// <summary>
        /// The display name of the association that leads to the end node.
        /// </summary>
        public string AssociationDisplayName { get; set; }
        /// <summary>
        /// The system name of the association leading to the last node
        /// </summary>
        public string AssociationSystemName { get; set; }
        /// <summary>
        /// Whether or not the access control entry is secured at this level
        /// </summary>
        public bool IsSecured { get; set; }
        /// <summary>
        /// The level in the object path the specified obect is located at.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Used only by DebuggerDisplay. Display names ["Orders", "Lines"] at Level 2 render as
        /// "Orders\Lines, 2".
        /// </summary>
        internal string DebugPath
        {
            get { return string.Join("\\", SmartObjectPathDisplayNames.ToArray()) + ", " + Level; }
        }

        #region Serialization
        /// <summary>
        /// Returns null for a null or empty buffer. Otherwise it reads the Guid, three path lists,
        /// three strings, the id list, Level and IsSecured, in that order.
        /// </summary>
        internal static SecuredObject DeserializeAx(byte[] serAx)
        {
            if (serAx == null || serAx.Length == 0)
                return null;

            var ax = new SourceCode.Serialization.ArchiveX(serAx);
            ax.Update();
            var instance = new SecuredObject();
            instance.Load(ax);
            return instance;
        }

        internal static IEnumerable<SecuredObject> DeserializeArray(byte[] axArray)
        {
            var list = new List<SecuredObject>();
            if (axArray == null || axArray.Length == 0)
                return list;

            var ax = new SourceCode.Serialization.ArchiveX(axArray);
            ax.Update();
            var size = ax.GetInt32();
            for (var i = 0; i < size; i++)
            {
                var item = new SecuredObject();
                item.Load(ax);
                list.Add( item );
            }
            return list;
        }

        internal byte[] SerializeAx()
        {
            var ax = new SourceCode.Serialization.ArchiveX();
            Save(ax);
            ax.Update();
            var data = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
            return data;
        }

        /// <summary>
        /// An Int32 count followed by the items. Null or empty input gives a zero-length array.
        /// </summary>
        internal static byte[] SerializeArray(IEnumerable<SecuredObject> securedObjects)
        {
            if (securedObjects == null)
                return new byte[0];

            var count = securedObjects.Count();
            if (count == 0)
                return new byte[0];

            var ax = new SourceCode.Serialization.ArchiveX();
            ax.AddInt32(count);
            foreach (var item in securedObjects)
            {
                item.Save(ax);
            }
            ax.Update();
            var buffer = new byte[ax.Size];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Size);
            return buffer;
        }

        /// <summary>
        /// Each list is cleared and then refilled, so loading into an existing instance does not
        /// append to it. A stored object of the wrong type leaves that list empty. The read order
        /// must match Save exactly.
        /// </summary>
        private void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            SmartObjectGuid = ax.GetGuid();
            SmartObjectGuidPath.Clear();
            var pathobj = ax.GetObject() as List<Guid>;
            if (pathobj != null)
                SmartObjectGuidPath.AddRange(pathobj);
            SmartObjectPathDisplayNames.Clear();
            var dispobj = ax.GetObject() as List<string>;
            if (dispobj != null)
                SmartObjectPathDisplayNames.AddRange(dispobj);
            SmartObjectPathNames.Clear();
            var namesobj = ax.GetObject() as List<string>;
            if (namesobj != null)
                SmartObjectPathNames.AddRange(namesobj);
            SmartObjectDisplayName = ax.GetString();
            AssociationDisplayName = ax.GetString();
            AssociationSystemName = ax.GetString();
            AssociationPathIds.Clear();
            var pathidobj = ax.GetObject() as List<long>;
            if (pathidobj != null)
                AssociationPathIds.AddRange(pathidobj);
            Level = ax.GetInt32();
            IsSecured = ax.GetBool();
        }

        /// <summary>
        /// The wire order is: Guid, Guid path, display names, system names, three strings, path
        /// ids, Level, IsSecured.
        /// </summary>
        private void Save(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddGuid(SmartObjectGuid);
            ax.AddObject(SmartObjectGuidPath);
            ax.AddObject(SmartObjectPathDisplayNames);
            ax.AddObject(SmartObjectPathNames);
            ax.AddString(SmartObjectDisplayName);
            ax.AddString(AssociationDisplayName);
            ax.AddString(AssociationSystemName);
            ax.AddObject(AssociationPathIds);
            ax.AddInt32(Level);
            ax.AddBool(IsSecured);
        }
        #endregion
    }

    /// <summary>
    /// Key value for data security Mapping
    /// </summary>
    public class DataSecurityMapping
    {

        string _user;
        string _role;
        string _systemObjectName;
        string _propertyName;
        List<string> _securityIds;

        /// <summary>
        /// Constructor for the data security mapping
        /// </summary>
        public DataSecurityMapping()
        {
            _securityIds = new List<string>();
        }

        /// <summary>
        /// User name for Data Mapping
        /// </summary>
		public string User
		{
			get { return _user; }
            // A non-empty user clears Role, so at most one of User and Role is non-empty. Setting
            // null or "" leaves Role unchanged.
            set
            {
                _user = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Make sure we are empty for the Role
                    _role = string.Empty;
                }
            }
		}

        /// <summary>
        /// Role name for Data Mapping
        /// </summary>
        public string Role
		{
            get { return _role; }
            // A non-empty role clears User, mirroring the User setter. Setting null or "" leaves
            // User unchanged.
            set 
            { 
                _role = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Make sure we are empty for the User
                    _user = string.Empty;
                }
            }
		}

        /// <summary>
        /// System Name of the SmartObject
        /// </summary>
        public string SystemObjectName
		{
            get { return _systemObjectName; }
            set { _systemObjectName = value; }
		}

        /// <summary>
        /// Name of the SmartObject Property
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        /// <summary>
        /// Property is a collection of Unique Identifiers to be used for Secured Operation
        /// </summary>
        public List<string> SecurityIds
        {
            get { return _securityIds; }
            set { _securityIds = value; }
        }

        #region internal methods
        /// <summary>
        /// Builds a dsm element with the children user, role, systemobjectname, propertyname and
        /// ids, and no XML declaration. LoadData finds these children by name.
        /// </summary>
        internal string GetData()
        {
            var output = new System.Text.StringBuilder();
            var xmlWriterSettings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true
            };
            var writer = XmlWriter.Create(output, xmlWriterSettings);
            writer.WriteStartElement("dsm");
            writer.WriteStartElement("user");
            // A null value writes an empty element, which LoadData reads back as "".
            writer.WriteString(_user);
            writer.WriteEndElement();
            writer.WriteStartElement("role");
            writer.WriteString(_role);
            writer.WriteEndElement();
            writer.WriteStartElement("systemobjectname");
            writer.WriteString(_systemObjectName);
            writer.WriteEndElement();
            writer.WriteStartElement("propertyname");
            writer.WriteString(_propertyName);
            writer.WriteEndElement();
            writer.WriteStartElement("ids");
            // Every id becomes its own id element inside ids. An empty list gives an empty ids
            // element.
            foreach (var p in _securityIds)
            {
                writer.WriteStartElement("id");
                writer.WriteString(p);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            // Flushing before Close makes sure all output has reached the StringBuilder before it
            // is read.
            writer.Flush();
            writer.Close();
            return output.ToString();
        }

        /// <summary>
        /// Fields are replaced, but the ids are appended to the existing SecurityIds, so loading
        /// twice accumulates ids. A missing dsm, user, role, systemobjectname or propertyname
        /// element leaves a null navigator and throws.
        /// </summary>
        internal void LoadData(string data)
        {
            System.IO.StringReader sr = null;
            try
            {
                sr = new System.IO.StringReader(data);
                // A DTD in the input makes the reader throw, and no external resources are
                // resolved.
                var readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                var doc = new System.Xml.XPath.XPathDocument(XmlReader.Create(sr, readerSettings));
                System.Xml.XPath.XPathNavigator dsmEle = doc.CreateNavigator().SelectSingleNode("dsm");
                _user = dsmEle.SelectSingleNode("user").Value;
                _role = dsmEle.SelectSingleNode("role").Value;
                _systemObjectName = dsmEle.SelectSingleNode("systemobjectname").Value;
                _propertyName = dsmEle.SelectSingleNode("propertyname").Value;

                // Each ids/id element adds one entry in document order. Duplicates are kept.
                foreach (System.Xml.XPath.XPathNavigator ele in dsmEle.Select("ids/id"))
                {
                    _securityIds.Add(ele.Value);
                }

            }
            finally
            {
                // The reader is released even when parsing throws.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }
        #endregion
    }
}
