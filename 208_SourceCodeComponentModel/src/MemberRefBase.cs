using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The base class for model references that refer to named values within another reference value (such as
	/// references to <see cref="IParameterRef"/> and <see cref="IPropertyRef"/>).
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay}")]
	public abstract class MemberRefBase : TypedItemRefBase
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private String _displayName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RefBase _target;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private MemberScope _scope;


		internal override String DebuggerName
		{
			get
			{
				// The scope is put before the base debugger name.
				return String.Format("{0} {1}", _scope, base.DebuggerName);
			}
		}
		
		
		/// <summary>
		/// Constructor that guarantees the <see cref="DisplayName"/> property is always set to the same value as the name of
		/// the reference.
		/// </summary>
		/// <param name="name">The name of the reference.</param>
		/// <param name="ns">The namespace of the reference.</param>
		public MemberRefBase(String name, String ns)
			: base(name, ns)
		{
			_displayName = name;
		}

		/// <summary>
		/// Protected constructor that doesn't automatically initialize anything.
		/// </summary>
		/// <remarks>
		/// Intended for serialization where all members are set implicitly through the serialization process.
		/// </remarks>
		protected MemberRefBase()
		{
			// serialization
		}

		/// <summary>
		/// Initializes the <see cref="MemberRefBase"/> with serialized data.
		/// </summary>
		/// <param name="info">Serialization info object.</param>
		/// <param name="context">Streaming context.</param>
		protected MemberRefBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Entries are matched by name, so unknown or missing keys are skipped rather than
			// throwing.
			foreach (var entry in info)
			{
				switch (entry.Name)
				{
					case "DisplayName":
						DisplayName = (String)entry.Value;
						break;
					
					case "Target":
						Target = (RefBase)entry.Value;
						break;
					
					case "Scope":
						Scope = (MemberScope)entry.Value;
						break;
				}
			}

			// An empty display name falls back to Name, which keeps DisplayName non-blank after
			// deserialization.
			if (String.IsNullOrEmpty(DisplayName)) DisplayName = Name;
		}


		/// <summary>
		/// Gets or sets the product display name. This property is set to the name of the reference by default
		/// through the constructor and will never be blank during the object's lifetime.
		/// </summary>
		public String DisplayName
		{
			get { return _displayName; }
			set { this.ChangeProperty("DisplayName", ref _displayName, value, AssociationType.None); }
		}

		/// <summary>
		/// Gets or sets a reference that points to the object in the namespace described by the <see cref="TargetReference.Namespace"/>
		/// property and the <see cref="RefBase.Name"/> property.
		/// </summary>
		public RefBase Target
		{
			get { return _target; }
			// TargetReference association lets change tracking handle the target as a referenced
			// object rather than a plain value.
			set { this.ChangeProperty("Target", ref _target, value, AssociationType.TargetReference); }
		}

		/// <summary>
		/// Gets or sets the scope of the member (static member for a class or local member for an instance etc.).
		/// </summary>
		public MemberScope Scope
		{
			get { return _scope; }
			set { this.ChangeProperty("Scope", ref _scope, value, AssociationType.None); }
		}


		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">This serialization info to populate with data.</param>
		/// <param name="context">The destination context of the serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("DisplayName", _displayName);
			info.AddValue("Target", _target);
			info.AddValue("Scope", _scope);
		}

		/// <summary>
		/// Accepts a visitor on the object.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <exception cref="ArgumentNullException"><paramref name="visitor"/> is <b>null</b>.</exception>
		protected override void OnAccept(IVisitor visitor)
		{
			// A null target is not visited; only the target reference is visited, not any other
			// members.
			if (Target != null) visitor.Visit(Target);
		}

		/// <summary>
		/// Gets a stable hash code that represents the object.
		/// </summary>
		/// <returns>The stable hash code representing the object.</returns>
		/// <seealso cref="AdvancedMath.CalculateHashCode"/>
		public override Int32 GetHashCode()
		{
			// The combined hash covers the base hash, display name, target and scope, the same
			// members that Equals compares.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), DisplayName, Target, (Int32)Scope);
		}

		/// <summary>
		/// Determines whether two objects are equal or not, calling <see cref="SystemExtensions.IsEqual"/> on each member
		/// in order to compare.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>A value indicating whether the objects are equal or not.</returns>
		public override Boolean Equals(Object obj)
		{
			var other = obj as MemberRefBase;
			return other != null
				&& base.Equals(other)
				&& _displayName.IsEqual(other._displayName)
				&& Target.IsEqual(other.Target)
				&& Scope == other.Scope;
		}


		protected override Object OnClone()
		{
			var clone = (MemberRefBase)base.OnClone();
			clone.DisplayName = DisplayName;
			// The target is cloned deeply, so edits to the clone's target do not reach this
			// instance. A null Target makes this call depend on how CreateClone handles null.
			clone.Target = Target.CreateClone();
			clone.Scope = Scope;
			return clone;
		}
	}
}
