/*
 * Holds the settings for building a package: which items go in, each paired with a
 * PackageItemMode, which base types to leave out, and whether parent categories are included and
 * the package validated. Callers start from one of the Create factories, which fill in defaults,
 * and then adjust the settings through the Include and ExcludeBaseType methods and the property
 * setters. Every constructor chains to the parameterless one, so both lists always exist before
 * anything is added. The object is serialized by hand through ISerializable under fixed key names,
 * which the deserializing constructor reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.ComponentModel
{
    [Serializable]
    public class PackageItemOptions : ISerializable
    {
        #region Private Members

        /// <summary>
        /// Mode that Include(item) pairs with an item when no mode is given; it is read at the time
        /// of each call.
        /// </summary>
        private PackageItemMode _packageItemMode;
        private bool _includeParentCategories;
        private bool _validatePackage;
        #endregion

        #region ctor

        /// <summary>
        /// Creates the two empty lists. Every other constructor chains here, so Items and
        /// ExcludedBaseTypes are never null after construction.
        /// </summary>
        private PackageItemOptions()
        {
            this.Items = new List<Tuple<TypedItemRefBase, PackageItemMode>>();
            this.ExcludedBaseTypes = new List<TypedItemRefBase>();
        }

        /// <summary>
        /// Each incoming pair keeps its own mode; packageItemMode here only sets the default for
        /// later Include(item) calls.
        /// </summary>
        private PackageItemOptions(IEnumerable<Tuple<TypedItemRefBase, PackageItemMode>> items, PackageItemMode packageItemMode, bool includeParentCategories, IEnumerable<TypedItemRefBase> excludeBaseTypes) : this()
        {
            _packageItemMode = packageItemMode;
            _includeParentCategories = includeParentCategories;

            foreach (var item in items)
                this.Items.Add(item);

            foreach (var basetype in excludeBaseTypes)
                this.ExcludedBaseTypes.Add(basetype);
        }

        private PackageItemOptions(IEnumerable<TypedItemRefBase> items, PackageItemMode packageItemMode, bool includeParentCategories, IEnumerable<TypedItemRefBase> excludeBaseTypes) : this()
        {
            _packageItemMode = packageItemMode;
            _includeParentCategories = includeParentCategories;
            // this.PackageItemMode reads _packageItemMode, so the assignment above must come
            // before this loop or every item would get the enum's default value.
            foreach (var item in items)
                this.Items.Add(new Tuple<TypedItemRefBase, PackageItemMode>(item, this.PackageItemMode));

            foreach (var basetype in excludeBaseTypes)
                this.ExcludedBaseTypes.Add(basetype);
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected PackageItemOptions(SerializationInfo info, StreamingContext context) : this()
        {
            // Replaces the empty list created by this() with the deserialized one; the key names
            // must stay the same as in GetObjectData.
            this.Items = (IList<Tuple<TypedItemRefBase, PackageItemMode>>)info.GetValue("Items", typeof(List<Tuple<TypedItemRefBase, PackageItemMode>>));

            var pmint = info.GetInt32("PackageItemMode");
            // An int that is not a defined PackageItemMode value falls back to IncludeDependencies
            // instead of being cast through; for example, a stored 99 with no matching member
            // becomes IncludeDependencies.
            if (Enum.IsDefined(typeof(PackageItemMode), pmint))
                _packageItemMode = (PackageItemMode)pmint;
            else
                _packageItemMode = PackageItemMode.IncludeDependencies;

            _includeParentCategories = info.GetBoolean("IncludeParentCategories");
            this.ExcludedBaseTypes = (IList<TypedItemRefBase>)info.GetValue("ExcludeBaseTypes", typeof(List<TypedItemRefBase>));
            // ValidatePackage is stored under the key "PrevalidatePackage", so renaming either
            // side breaks round-tripping.
            this.ValidatePackage = info.GetBoolean("PrevalidatePackage");
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Defaults for every Create overload: IncludeDependencies, parent categories included, no
        /// excluded base types, and ValidatePackage left false.
        /// </summary>
        public static PackageItemOptions Create(List<Tuple<TypedItemRefBase, PackageItemMode>> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            return new PackageItemOptions(items, PackageItemMode.IncludeDependencies, true, Enumerable.Empty<TypedItemRefBase>());
        }

        /// <summary>
        /// Each item is paired with IncludeDependencies, the default mode set by the constructor.
        /// </summary>
        public static PackageItemOptions Create(IEnumerable<TypedItemRefBase> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            return new PackageItemOptions(items, PackageItemMode.IncludeDependencies, true, Enumerable.Empty<TypedItemRefBase>());
        }
        /// <summary>
        /// Starts with no items; they are added afterwards through Include.
        /// </summary>
        public static PackageItemOptions Create()
        {
            return new PackageItemOptions(Enumerable.Empty<TypedItemRefBase>(), PackageItemMode.IncludeDependencies, true, Enumerable.Empty<TypedItemRefBase>());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Entries are (item, mode) tuples, so the same item may appear once for each distinct
        /// mode.
        /// </summary>
        public IList<Tuple<TypedItemRefBase, PackageItemMode>> Items { get; private set; }

        public PackageItemMode PackageItemMode
        {
            get { return _packageItemMode; }
            set { _packageItemMode = value; }
        }

        public bool IncludeParentCategories
        {
            get { return _includeParentCategories; }
            set { _includeParentCategories = value; }
        }

        public bool ValidatePackage
        {
            get { return _validatePackage; }
            set { _validatePackage = value; }
        }
        public IList<TypedItemRefBase> ExcludedBaseTypes { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Duplicate base types are ignored; the list check uses the item type's own equality.
        /// </summary>
        public void ExcludeBaseType(TypedItemRefBase baseType)
        {
            if (baseType == null)
                throw new ArgumentNullException("baseType");

            if (!this.ExcludedBaseTypes.Contains(baseType))
                this.ExcludedBaseTypes.Add(baseType);
        }

        public void Include(TypedItemRefBase item, PackageItemMode packageItemMode)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Tuple equality compares both components, so a duplicate is only skipped when both
            // the item and the mode match.
            var pi = new Tuple<TypedItemRefBase, PackageItemMode>(item, packageItemMode);

            if (!this.Items.Contains(pi))
                this.Items.Add(pi);
        }

        /// <summary>
        /// Uses whatever PackageItemMode holds now; changing the mode later does not touch items
        /// already added.
        /// </summary>
        public void Include(TypedItemRefBase item)
        {
            this.Include(item, this.PackageItemMode);
        }

        public void ExcludeBaseTypes(IEnumerable<TypedItemRefBase> baseTypes)
        {
            if (baseTypes == null)
                throw new ArgumentNullException("baseTypes");

            // Adds items one by one and skips any already present, including repeats within
            // baseTypes itself.
            foreach (var basetype in baseTypes)
            {
                if (!this.ExcludedBaseTypes.Contains(basetype))
                    this.ExcludedBaseTypes.Add(basetype);
            }
        }
        #endregion

        #region ISerializable Members

        /// <summary>
        /// The key strings here must match those read in the protected constructor. The enum is
        /// written as an int.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Items", this.Items, typeof(List<Tuple<TypedItemRefBase, PackageItemMode>>));
            info.AddValue("PackageItemMode", (int)_packageItemMode);
            info.AddValue("IncludeParentCategories", _includeParentCategories);
            info.AddValue("ExcludeBaseTypes", this.ExcludedBaseTypes, typeof(List<TypedItemRefBase>));
            info.AddValue("PrevalidatePackage", this.ValidatePackage);
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Compares Items, PackageItemMode and ExcludedBaseTypes through IsEqual;
        /// IncludeParentCategories and ValidatePackage take no part in equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PackageItemOptions;
            return other != null && other.Items.IsEqual(this.Items) && other.PackageItemMode == this.PackageItemMode && other.ExcludedBaseTypes.IsEqual(this.ExcludedBaseTypes);
        }

        /// <summary>
        /// Hashes the same three values that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(this.Items, this.PackageItemMode, this.ExcludedBaseTypes);
        }
        #endregion
    }
}
