/*
 * Represents a reference to a variable that carries its return type, value and modifiers alongside
 * the name and namespace held by MemberRefBase. The public constructor copies these from a
 * Variable and, when that variable sits inside a ComplexType, points Target at that type's
 * reference. Property changes go through ChangeProperty, and visiting, cloning, serialization,
 * hashing and equality all cover the same three fields on top of the base.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A reference to a variable, carrying its type, an optional value and its assignability. A
	/// variable declared in a type is reached through a reference to that type.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "varref", Namespace = "urn:SourceCode/ComponentModel")]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class VariableRef : MemberRefBase, IValueContainer
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TypeRef _returnType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RefBase _value;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AssignableModifiers _modifierAttributes;

		internal VariableRef()
		{
		}

		/// <summary>
		/// A null namespace becomes an empty string. A null variable throws as soon as its Name is
		/// read for the base call.
		/// </summary>
		public VariableRef(Variable variable)
			: base(variable.Name, variable.Namespace ?? string.Empty)
		{
			// With no enclosing ComplexType, Target keeps whatever value the base gave it.
			var declaringType = variable.GetParentOfType<ComplexType>();
			if (declaringType != null)
				Target = declaringType.GetReference();
			ReturnType = variable.ReturnType;
			Value = variable.Value;
			ModifierAttributes = variable.ModifierAttributes;
			Scope = variable.Scope;
			// DisplayName is copied only when it differs from Name; otherwise the base value is
			// left in place.
			if (!variable.Name.Equals(variable.DisplayName))
				DisplayName = variable.DisplayName;
		}

		protected VariableRef(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
			Value = (RefBase)info.GetValue("Value", typeof(RefBase));
			ModifierAttributes = (AssignableModifiers)info.GetValue("ModifierAttributes", typeof(AssignableModifiers));
		}

		public TypeRef ReturnType
		{
			get { return _returnType; }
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
			get { return ItemTypes.VariableReference; }
		}

		protected override void OnAccept(IVisitor visitor)
		{
			// Unlike Variable, the base members are visited first, then the return type and the
			// value.
			base.OnAccept(visitor);
			if (ReturnType != null)
				visitor.Visit(ReturnType);
			if (Value != null)
				visitor.Visit(Value);
		}

		protected override object OnClone()
		{
			var clone = (VariableRef)base.OnClone();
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
			// Hashes the same fields that Equals compares, so equal references give equal hashes.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), _returnType, _value, (int)_modifierAttributes);
		}

		public override bool Equals(object obj)
		{
			var other = obj as VariableRef;
			return other != null
				&& base.Equals(other)
				&& _returnType.IsEqual(other._returnType)
				&& _value.IsEqual(other._value)
				&& _modifierAttributes == other._modifierAttributes;
		}
	}
}
