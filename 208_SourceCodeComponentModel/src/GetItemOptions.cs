namespace SourceCode.ComponentModel
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Options for the <see cref="IModelService.GetItem"/> operation.
	/// </summary>
	[Serializable]
	public class GetItemOptions : ISerializable
	{
		/// <summary>
		/// Fields, methods and nested complex types plus their references and dependencies, with no
		/// version restriction.
		/// </summary>
		[NonSerialized]
		public static readonly GetOptionFlags Default = 
		  GetOptionFlags.Properties | GetOptionFlags.Methods | 
		  GetOptionFlags.Definition | GetOptionFlags.NestedComplexTypes | 
		  GetOptionFlags.NestedProperties | GetOptionFlags.NestedMethods | 
		  GetOptionFlags.PropertyReferences | GetOptionFlags.MethodReferences | GetOptionFlags.NestedComplexTypeDep
		  | GetOptionFlags.ComplexTypeReferences;

		#region Private constructors
		protected GetItemOptions() { }

		GetItemOptions( TypedItemRefBase itemRef, GetOptionFlags includeflags, Version version )
			: this()
		{
			Item = itemRef;
			IncludeFlags = includeflags;
			Version = version;
		}

		protected GetItemOptions(SerializationInfo info, StreamingContext context)
			: this()
		{
			Item = (TypedItemRefBase) info.GetValue("Item", typeof(TypedItemRefBase));
			// Flags are stored as a long, the same form GetObjectData writes.
			IncludeFlags = (GetOptionFlags) info.GetInt64("Flags");
            Version = (Version)info.GetValue("Version", typeof(Version));
		}
		#endregion

		#region Public properties
		public TypedItemRefBase Item { get; set; }
		public GetOptionFlags IncludeFlags { get; set; }
        /// <summary>
        /// Item version.
        /// </summary>
        public Version Version { get; set; }
		#endregion

		#region Static constructors

        public static GetItemOptions CreateInclude(TypedItemRefBase itemRef, GetOptionFlags includeFlags ,Version version )
        {
            return new GetItemOptions(itemRef, includeFlags, version);
        }

		public static GetItemOptions CreateExclude(TypedItemRefBase itemRef, GetOptionFlags options)
		{
			return CreateExclude(itemRef, options, null);
		}
        public static GetItemOptions CreateInclude(TypedItemRefBase itemRef)
        {
            return Create(itemRef);
        }
        public static GetItemOptions Create(TypedItemRefBase itemRef)
        {
            return CreateInclude(itemRef, GetItemOptions.Default);
        }
        public static GetItemOptions Create(TypedItemRefBase itemRef,Version version)
        {
            return CreateInclude(itemRef, GetItemOptions.Default,version);
        }
		public static GetItemOptions CreateExclude(TypedItemRefBase itemRef, GetOptionFlags options,Version version )
		{
			// Starts from every flag set, then takes away the ones given.
			GetItemOptions result = new GetItemOptions(itemRef, GetOptionFlags.All, version);
			result.Exclude(options);
			return result;
		}
		public void Include(GetOptionFlags options)
		{
			IncludeFlags |= options;
		}
		public void Exclude(GetOptionFlags options)
		{
			// Clears the given bits; a flag that is not set stays off.
			IncludeFlags &= ~options;
		}
		public bool Contains(GetOptionFlags flag)
		{
			// True only when every bit of flag is set; a flag value of zero always returns true.
			return (this.IncludeFlags & flag) == flag;
		}

		public static GetItemOptions CreateInclude(TypedItemRefBase member, GetOptionFlags flags)
		{
			return new GetItemOptions(member, flags, null);
		}
		#endregion

		#region ISerializable Members

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Item", Item, typeof (TypedItemRefBase));
			info.AddValue("Flags", (long)this.IncludeFlags);
            info.AddValue("Version", Version, typeof(Version));
		}

		#endregion

	

		#region object overrides

		/// <summary>
		/// Returns a value that indicates whether the specified object instance
		/// is equal to the current <see cref="GetItemOptions"/>
		/// </summary>
		/// <returns>
		/// True if the specified object instance is equal to the current 
		/// <see cref="GetItemOptions"/>; otherwise false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return obj is GetItemOptions
				&& ((GetItemOptions)obj).Item.IsEqual(this.Item)
				&& ((GetItemOptions)obj).IncludeFlags == this.IncludeFlags
                && ((GetItemOptions)obj).Version.IsEqual(this.Version);
		}

		/// <summary>
		/// Returns a hash code for this object.
		/// </summary>
		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode
			(
				this.Item,
				this.IncludeFlags,
                this.Version
			);
		}
		#endregion
	}
}
