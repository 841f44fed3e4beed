using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Helper extensions for SourceCode.ComponentModel.
	/// </summary>
	public static class ComponentModelExtensions
	{
		/// <summary>
		/// Resolves a <see cref="ValueRef"/> from another reference and converts
		/// it to the specified <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">
		/// The type to convert the value to. Must be a value-type.
		/// </typeparam>
		/// <param name="refBase">
		/// An instance of <see cref="RefBase"/> to resolve and convert.
		/// </param>
		/// <returns>
		/// An instance of <typeparamref name="T"/> as converted from the resolved 
		/// value of the specified reference; or a null reference if the original
		/// reference is null, or can otherwise not be resolved or converted.
		/// </returns>
		public static T? GetValueTypeFromReference<T>(this RefBase refBase) where T : struct
		{
			// A null reference yields null rather than throwing, so callers can chain this on
			// optional property values.
			if (refBase == null) return null;

			var vr = refBase.GetValueRefFromReference();
			if (vr == null || vr.Value == null) return null;

			// A boxed Nullable<T> with a value boxes as a plain T, so both checks cover
			// already-typed values before any conversion is tried.
			if (vr.Value is T?)
				return (T?)vr.Value;

			if (vr.Value is T)
				return (T)vr.Value;

			// Convert.ChangeType is tried first with the invariant culture, so stored text such as
			// "1.5" parses the same on every machine.
			try
			{
				return (T)Convert.ChangeType(vr.Value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch { }

			// Fallback for types without IConvertible support, for example a Guid held as a
			// string; each failure is swallowed so the method ends with null instead of throwing.
			try
			{
				return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(vr.Value);
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Resolves a <see cref="ValueRef"/> from another reference and converts
		/// it to the specified <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">
		/// The type to convert the value to. Must be a reference type.
		/// </typeparam>
		/// <param name="refBase">
		/// An instance of <see cref="RefBase"/> to resolve and convert.
		/// </param>
		/// <returns>
		/// An instance of <typeparamref name="T"/> as converted from the resolved 
		/// value of the specified reference; or a null reference if the original
		/// reference is null, or can otherwise not be resolved or converted.
		/// </returns>
		public static T GetRefTypeFromReference<T>(this RefBase refBase) where T : class
		{
			if (refBase == null) return null;

			var vr = refBase.GetValueRefFromReference();
			if (vr == null || vr.Value == null) return null;

			if (vr.Value is T)
				return (T)vr.Value;

			// Same order as the value-type overload: direct cast, then IConvertible, then the
			// type's TypeConverter, and null if all fail.
			try
			{
				return (T)Convert.ChangeType(vr.Value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch { }

			try
			{
				return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(vr.Value);
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Resolves a <see cref="ValueRef"/> from another reference and returns
		/// the result value.
		/// </summary>
		/// <param name="refBase">
		/// An instance of <see cref="RefBase"/> to resolve.
		/// </param>
		/// <returns>
		/// The value of the resolved <see cref="ValueRef"/>; or a null reference
		/// if the specified <paramref name="refBase"/> is null, or if it can not
		/// be resolved.
		/// </returns>
		public static object GetObjectFromReference(this RefBase refBase)
		{
			// Unlike the typed overloads, no conversion is attempted; the resolved value is
			// returned as stored.
			if (refBase == null) return null;
			var vr = refBase.GetValueRefFromReference();
			if (vr == null || vr.Value == null) return null;
			return vr.Value;
		}

		/// <summary>
		/// Creates a dummy property on a specified <see cref="ComplexType"/> that
		/// forces an update to be generated when the type is serialized as an
		/// XML model within a package.
		/// </summary>
		/// <param name="ct">The type to force an update on.</param>
		/// <returns>The original type that was passed to the method.</returns>
		public static ComplexType ForceUpdate(this ComplexType ct)
		{
			// A null type is passed through unchanged, so this can sit in a fluent chain.
			if (ct != null)
			{
				var mems = ct.Members;
				// The name, the Immutable modifier, the non-unique flag, the String type and this
				// fixed value must match what IsForcedUpdate tests, or the marker will not be
				// recognised when the model is saved.
				mems.Add(new Property("ForceUpdate", ct.CreateNamespace(), new TypeRef(DataType.String), AssignableModifiers.Immutable, new ValueRef("urn:SourceCode/PersistableObjects/Internal"), false) { Scope = MemberScope.Private });
			}
			return ct;
		}

		/// <summary>
		/// Gets a value indicating whether the specified <see cref="ModelItemBase"/> 
		/// is a special property that is marked to force an update during an XML 
		/// model serialization operation.
		/// </summary>
		/// <param name="mi">
		/// The model item to evaluate.
		/// </param>
		/// <returns>
		/// True if the specified item was identified as a force update property,
		/// otherwise False.
		/// </returns>
		public static bool IsForcedUpdate(this ModelItemBase mi)
		{
			var prop = mi as Property;
			// Two marker forms are accepted; both need the name "ForceUpdate", a non-unique
			// Immutable property and a return type in the ComponentModel namespace.
			if (prop != null
				&& prop.Name == "ForceUpdate"
				&& !prop.Unique
				&& prop.ModifierAttributes == AssignableModifiers.Immutable
				&& prop.ReturnType != null
				&& "urn:SourceCode/ComponentModel" == prop.ReturnType.Namespace)
			{
				// The form added by ForceUpdate: the property lives in the type's own namespace,
				// is a String, and holds the internal marker value.
				if (prop.Namespace != "urn:SourceCode/ComponentModel"
					&& prop.ReturnType.Name == "String"
					&& prop.Value.GetRefTypeFromReference<string>() == "urn:SourceCode/PersistableObjects/Internal")
				{
					return true;
				}
				else if (prop.Namespace == "urn:SourceCode/ComponentModel"
					&& prop.ReturnType.Name == "Boolean"
					&& prop.Value.GetValueTypeFromReference<Boolean>().GetValueOrDefault())
				{
					return true;
				}
			}
			return false;
		}
	}
}
