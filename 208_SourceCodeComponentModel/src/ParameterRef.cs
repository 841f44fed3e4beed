/*
 * Models a parameter reference whose return type, value and modifier flags are set through
 * ChangeProperty, each with its own association kind. The three members take part together in
 * visiting, cloning, serialization, hashing and equality. Adding a field therefore means updating
 * the serialization constructor, GetObjectData, OnClone, GetHashCode and Equals in step.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A reference to a method parameter, carrying its type, an optional value and its
	/// assignability.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "paramref", Namespace = "urn:SourceCode/ComponentModel")]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ParameterRef : TypedItemRefBase, IValueContainer
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TypeRef _returnType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RefBase _value;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AssignableModifiers _modifierAttributes;

		internal ParameterRef()
		{
			// Marks the item as a parameter association, as the public constructor also does.
			Association = AssociationType.Parameter;
		}

		public ParameterRef(string name, string ns, TypeRef returnType, RefBase value, AssignableModifiers modifierAttributes)
			: base(name, ns)
		{
			ReturnType = returnType;
			Value = value;
			ModifierAttributes = modifierAttributes;
			Association = AssociationType.Parameter;
		}

		protected ParameterRef(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Keys and types must match those written by GetObjectData.
			ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
			Value = (RefBase)info.GetValue("Value", typeof(RefBase));
			ModifierAttributes = (AssignableModifiers)info.GetValue("ModifierAttributes", typeof(AssignableModifiers));
		}

		public TypeRef ReturnType
		{
			get { return _returnType; }
			// Each setter passes the property name and the role the child takes: ReturnType and
			// Value as their own associations, the modifier flags with None.
			set { ChangeProperty("ReturnType", ref _returnType, value, AssociationType.ReturnType); }
		}

		public RefBase Value
		{
			get { return _value; }
			set { ChangeProperty("Value", ref _value, value, AssociationType.Value); }
		}

		public AssignableModifiers ModifierAttributes
		{
			get { return _modifierAttributes; }
			set { ChangeProperty("ModifierAttributes", ref _modifierAttributes, value, AssociationType.None); }
		}

		public override ItemTypes ItemType
		{
			get { return ItemTypes.ParameterReference; }
		}

		protected override void OnAccept(IVisitor visitor)
		{
			// Only non-null children are visited, the return type before the value.
			if (ReturnType != null)
				visitor.Visit(ReturnType);
			if (Value != null)
				visitor.Visit(Value);
		}

		protected override object OnClone()
		{
			// The base makes the copy, and this adds copies of the children made by CreateClone,
			// so the clone does not hold the original's child objects.
			var clone = (ParameterRef)base.OnClone();
			clone.ReturnType = ReturnType.CreateClone();
			clone.Value = Value.CreateClone();
			clone.ModifierAttributes = ModifierAttributes;
			return clone;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ReturnType", _returnType);
			info.AddValue("Value", _value);
			info.AddValue("ModifierAttributes", _modifierAttributes);
		}

		public override int GetHashCode()
		{
			// Combines the base hash with both children and the modifier flags as an int, the same
			// members Equals compares, so equal references hash alike.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), _returnType, _value, (int)_modifierAttributes);
		}

		public override bool Equals(object obj)
		{
			var other = obj as ParameterRef;
			return other != null
				&& base.Equals(other)
				&& _returnType.IsEqual(other._returnType)
				&& _value.IsEqual(other._value)
				&& _modifierAttributes == other._modifierAttributes;
		}
	}
}
