/*
 * Models a declared variable with a return type, an optional value and assignability modifiers,
 * each set through ChangeProperty with its own association kind. GetReference builds a VariableRef
 * from the variable's state at that moment, and both the explicit conversion and OnGetReference go
 * through it. Visiting, cloning, binary serialization, hashing and equality each add the same
 * three fields to the base behaviour, so a new field has to be added to all of them.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A named value of the model, with its type, its value and its assignability.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "var", Namespace = "urn:SourceCode/ComponentModel")]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class Variable : MemberItemBase, IReferableItem<VariableRef>, IValueContainer
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TypeRef _returnType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RefBase _value;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AssignableModifiers _modifierAttributes;

		/// <summary>
		/// Assigns the fields directly rather than through ChangeProperty, so a new variable starts
		/// as a read-write declaration.
		/// </summary>
		internal Variable()
		{
			Association = AssociationType.Declaration;
			_modifierAttributes = AssignableModifiers.ReadWrite;
		}

		public Variable(string name, string ns, TypeRef returnType, RefBase value)
			: base(name, ns)
		{
			ReturnType = returnType;
			Value = value;
			ModifierAttributes = AssignableModifiers.ReadWrite;
			Association = AssociationType.Declaration;
		}

		/// <summary>
		/// Uses the same key names that GetObjectData writes; renaming a key on one side only
		/// breaks the round trip.
		/// </summary>
		protected Variable(SerializationInfo info, StreamingContext context)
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

		/// <summary>
		/// The reference to the variable, as a value container takes it.
		/// </summary>
		public static explicit operator VariableRef(Variable variable)
		{
			// A null variable converts to null instead of throwing.
			return variable == null ? null : variable.GetReference();
		}

		public VariableRef GetReference()
		{
			// The reference holds the values as they are now, so setting a property on this
			// variable later does not change a reference that was already made.
			return new VariableRef(this);
		}

		protected override TypedItemRefBase OnGetReference()
		{
			return GetReference();
		}

		public override ItemTypes ItemType
		{
			get { return ItemTypes.Variable; }
		}

		/// <summary>
		/// Only a non-null return type and value are visited; the modifiers are not.
		/// </summary>
		protected override void OnAccept(IVisitor visitor)
		{
			if (ReturnType != null)
				visitor.Visit(ReturnType);
			if (Value != null)
				visitor.Visit(Value);
		}

		protected override object OnClone()
		{
			// Starts from the base clone, then replaces the type and value with their CreateClone
			// results instead of the original objects.
			var clone = (Variable)base.OnClone();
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
			// Hashes the same fields that Equals compares, so equal variables give equal hashes.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), _returnType, _value, (int)_modifierAttributes);
		}

		public override bool Equals(object obj)
		{
			var other = obj as Variable;
			return other != null
				&& base.Equals(other)
				&& _returnType.IsEqual(other._returnType)
				&& _value.IsEqual(other._value)
				&& _modifierAttributes == other._modifierAttributes;
		}
	}
}
