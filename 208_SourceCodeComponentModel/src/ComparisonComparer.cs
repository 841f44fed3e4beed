/*
 * Decides structural equality and hash codes for model items, references and their sets, so that
 * two models can be matched during synchronization. Every Equals overload except the ModelItemBase
 * one checks its base level first, then its own fields, and stops at the first difference. The
 * matching GetHashCode feeds that base hash plus some of the same fields into
 * AdvancedMath.CalculateHashCode. Polymorphic values and set elements are dispatched on ItemType
 * to the concrete overload, and unknown kinds throw NotSupportedException. Nested IsEqual calls
 * receive this comparer, and the class holds no instance fields, so the shared Default instance
 * can serve every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Compares model items used for model synchronization
    /// </summary>
    public class ComparisonComparer:
        IEqualityComparer<ModelItemBase>,
        IEqualityComparer<Collections.ModelItemSet<MemberItemBase>>,
        IEqualityComparer<Collections.ModelItemSet<RefBase>>,
        IEqualityComparer<Collections.ModelItemSet<ParameterRef>>,
        IEqualityComparer<Collections.ModelItemSet<Parameter>>,
        IEqualityComparer<TypedItemBase>,
        IEqualityComparer<MemberItemBase>,
        IEqualityComparer<ComplexType>,
        IEqualityComparer<Property>,
        IEqualityComparer<Method>,
        IEqualityComparer<Variable>,
        IEqualityComparer<Parameter>,
        IEqualityComparer<FileItem>,
        IEqualityComparer<TypedItemRefBase>,
        IEqualityComparer<MemberRefBase>,
        IEqualityComparer<RefBase>,
        IEqualityComparer<PropertyRef>,
        IEqualityComparer<MethodRef>,
        IEqualityComparer<TypeRef>,
        IEqualityComparer<ListOfTypeRef>,
        IEqualityComparer<VariableRef>,
        IEqualityComparer<FileItemRef>,
        IEqualityComparer<ParameterRef>,
        IEqualityComparer<ValueRef>
    {
        /// <summary>
        /// a default ComparisonComparer
        /// </summary>
        public static readonly ComparisonComparer Default = new ComparisonComparer();

        /// <summary>
        /// Compares two references of unknown concrete type by routing on ItemType. Both null gives
        /// true. One null, or differing ItemType, gives false: a PropertyRef against null, or a
        /// TypeRef against a MethodRef, returns false without reaching the switch. A matching
        /// ItemType outside the eight listed kinds throws.
        /// </summary>
        private bool EqualsRefBaseHelper(RefBase x, RefBase y)
        {
            if ((x == null) && (y == null))
                return true;
            // The ItemType check comes before the switch so both casts below refer to the same
            // kind. Each cast depends on ItemType matching the object's runtime class, and a
            // mismatch makes the cast throw InvalidCastException.
            if ((x != null) && (y != null) && (x.ItemType == y.ItemType))
            {
                switch (x.ItemType)
                {
                    case ItemTypes.FileReference:
                        return ((FileItemRef)x).IsEqual((FileItemRef)y, this);
                    case ItemTypes.PropertyReference:
                        return ((PropertyRef)x).IsEqual((PropertyRef)y, this);
                    case ItemTypes.MethodReference:
                        return ((MethodRef)x).IsEqual((MethodRef)y, this);
                    case ItemTypes.ValueReference:
                        return ((ValueRef)x).IsEqual((ValueRef)y, this);
                    case ItemTypes.ParameterReference:
                        return ((ParameterRef)x).IsEqual((ParameterRef)y, this);
                    // A ListOfTypeRef carries its own ItemType, so it reaches this more specific
                    // overload rather than the TypeRef case. That overload compares the TypeRef
                    // part and the element type as well.
                    case ItemTypes.ListOfTypeReference:
                        return ((ListOfTypeRef)x).IsEqual((ListOfTypeRef)y, this);
                    case ItemTypes.TypeReference:
                        return ((TypeRef)x).IsEqual((TypeRef)y, this);
                    case ItemTypes.VariableReference:
                        return ((VariableRef)x).IsEqual((VariableRef)y, this);
                    default:
                        throw new NotSupportedException("not reference item");
                }
            }
            // Reached when exactly one side is null or when the two kinds differ.
            return false;
        }

        /// <summary>
        /// Hash counterpart of EqualsRefBaseHelper, using the same ItemType switch. Null maps to 0,
        /// which stays consistent with two nulls comparing equal. Keep both switches in step when
        /// adding a reference kind, or equal items could hash differently or throw.
        /// </summary>
        private int GetHashCodeRefBaseHelper(RefBase obj)
        {
            if (obj == null)
                return 0;

            switch (obj.ItemType)
            {
                case ItemTypes.FileReference:
                    return GetHashCode((FileItemRef)obj);
                case ItemTypes.PropertyReference:
                    return GetHashCode((PropertyRef)obj);
                case ItemTypes.MethodReference:
                    return GetHashCode((MethodRef)obj);
                case ItemTypes.ValueReference:
                    return GetHashCode((ValueRef)obj);
                case ItemTypes.ParameterReference:
                    return GetHashCode((ParameterRef)obj);
                case ItemTypes.ListOfTypeReference:
                    return GetHashCode((ListOfTypeRef)obj);
                case ItemTypes.TypeReference:
                    return GetHashCode((TypeRef)obj);
                case ItemTypes.VariableReference:
                    return GetHashCode((VariableRef)obj);
                default:
                    throw new NotSupportedException("not reference item");
            }
        }

        /// <summary>
        /// Two complex types are equal only when their member-item part, base type, members,
        /// references, version and flags all agree. For non-abstract types, the definitions must
        /// also match.
        /// </summary>
        public bool Equals(ComplexType x, ComplexType y)
        {
            // Flags are compared before Definition, so by the last test x and y have the same
            // flags. Definition is therefore compared only when neither side is Abstract, and two
            // abstract types with different definitions still count as equal.
            if (
                (!((MemberItemBase)x).IsEqual((MemberItemBase)y, this)) ||
                (!x.BaseType.IsEqual(y.BaseType, this)) ||
                (!x.Members.IsEqual(y.Members, this)) ||
                (!x.References.IsEqual(y.References, this)) ||
                (!x.Version.IsEqual(y.Version)) ||
                (x.Flags != y.Flags) ||
                ((x.Flags & ComplexTypeFlags.Abstract) == 0 && !x.Definition.IsEqual(y.Definition)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flags and Definition are left out of the hash. Every hashed field is also compared in
        /// Equals, so equal types still produce equal hashes.
        /// </summary>
        public int GetHashCode(ComplexType obj)
        {
            // Version and the MemberItemBase hash (which includes DisplayName) take part in both
            // the hash and Equals.
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberItemBase)obj),
                obj.BaseType,
                obj.Members,
                obj.References,
                obj.Version
            );
        }

        /// <summary>
        /// Compares the member-item part, return type, value reference (null-aware through the
        /// helper), modifier attributes, Unique flag and references. The hash below combines the
        /// same six parts.
        /// </summary>
        public bool Equals(Property x, Property y)
        {
            return
                ((MemberItemBase)x).IsEqual((MemberItemBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                EqualsRefBaseHelper(x.Value, y.Value) &&
                x.ModifierAttributes == y.ModifierAttributes &&
                x.Unique == y.Unique &&
                x.References.IsEqual(y.References, this);
        }

        public int GetHashCode(Property obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberItemBase)obj),
                GetHashCode(obj.ReturnType),
                GetHashCodeRefBaseHelper(obj.Value),
                (int)obj.ModifierAttributes,
                obj.Unique,
                GetHashCode(obj.References)
            );
        }

        /// <summary>
        /// Methods compare by member-item part, return type, parameter set and references.
        /// Parameters are compared in order, so a reordered signature is not equal.
        /// </summary>
        public bool Equals(Method x, Method y)
        {
            return
                ((MemberItemBase)x).IsEqual((MemberItemBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                x.Parameters.IsEqual(y.Parameters, this) &&
                x.References.IsEqual(y.References, this);
        }

        public int GetHashCode(Method obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberItemBase)obj),
                GetHashCode(obj.ReturnType),
                GetHashCode(obj.Parameters),
                GetHashCode(obj.References)
            );
        }

        /// <summary>
        /// Like the Property comparison, but without Unique and References.
        /// </summary>
        public bool Equals(Variable x, Variable y)
        {
            return
                ((MemberItemBase)x).IsEqual((MemberItemBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                EqualsRefBaseHelper(x.Value, y.Value) &&
                x.ModifierAttributes == y.ModifierAttributes;
        }

        public int GetHashCode(Variable obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberItemBase)obj),
                GetHashCode(obj.ReturnType),
                GetHashCodeRefBaseHelper(obj.Value),
                (int)obj.ModifierAttributes
            );
        }

        /// <summary>
        /// Root of every comparison chain: only item kind and name are compared. Items of different
        /// kinds never match, even when their names are the same.
        /// </summary>
        public bool Equals(ModelItemBase x, ModelItemBase y)
        {
            return (
                    x.ItemType == y.ItemType &&
                    x.Name.IsEqual(y.Name)
                   );
        }

        public int GetHashCode(ModelItemBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                obj.Name,
                obj.ItemType
            );
        }

        /// <summary>
        /// File references compare the typed-reference part plus ContentSHA, using a case-sensitive
        /// ordinal comparison. The same name with different content is therefore unequal.
        /// </summary>
        public bool Equals(FileItemRef x, FileItemRef y)
        {
            return
                ((TypedItemRefBase)x).IsEqual((TypedItemRefBase)y, this) &&
                StringComparer.Ordinal.Equals(x.ContentSHA, y.ContentSHA);
        }

        public int GetHashCode(FileItemRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypedItemRefBase)obj),
                obj.ContentSHA
            );
        }

        /// <summary>
        /// Parameter references add return type, modifier attributes and an optional value to the
        /// typed-reference part. The value goes through the null-aware helper, so two missing
        /// values are equal.
        /// </summary>
        public bool Equals(ParameterRef x, ParameterRef y)
        {
            return
                ((TypedItemRefBase)x).IsEqual((TypedItemRefBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                x.ModifierAttributes == y.ModifierAttributes &&
                EqualsRefBaseHelper(x.Value, y.Value);
        }

        public int GetHashCode(ParameterRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypedItemRefBase)obj),
                GetHashCode(obj.ReturnType),
                obj.ModifierAttributes,
                GetHashCodeRefBaseHelper(obj.Value)
            );
        }

        /// <summary>
        /// Value references build on the RefBase part, which holds kind, name and Required, then
        /// compare data type and value.
        /// </summary>
        public bool Equals(ValueRef x, ValueRef y)
        {
            return
                ((RefBase)x).IsEqual((RefBase)y, this) &&
                x.DataType.IsEqual(y.DataType) &&
                x.Value.IsEqual(y.Value);
        }

        public int GetHashCode(ValueRef obj)
        {
            return AdvancedMath.CalculateHashCode(GetHashCode((RefBase)obj), obj.DataType, obj.Value);
        }

        /// <summary>
        /// Ordered set comparison: the set-level item part and Count must match, then elements are
        /// compared pairwise by index. Two empty sets with equal item parts are equal because the
        /// loop never runs. The same items in a different order are not equal.
        /// </summary>
        public bool Equals(Collections.ModelItemSet<ParameterRef> x, Collections.ModelItemSet<ParameterRef> y)
        {
            if (((ModelItemBase)x).IsEqual((ModelItemBase)y, this) && x.Count == y.Count)
            {
                for (int i = 0; i < x.Count; i++)
                {
                    if (!x[i].IsEqual(y[i], this))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Set hash combines the set's own item hash, the count and one hash per element in index
        /// order. For example, two elements with hashes h1 and h2 give CalculateHashCode(baseHash,
        /// 2, [h1, h2]), so the order of elements matters here as in Equals.
        /// </summary>
        public int GetHashCode(Collections.ModelItemSet<ParameterRef> obj)
        {
            int[] hashcodes = new int[obj.Count];

            for (int i = 0; i < obj.Count; i++)
            {
                int hashcode1 = GetHashCode(obj[i]);
                hashcodes[i] = hashcode1;
            }

            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Count,
                hashcodes
            );
        }

        /// <summary>
        /// Same ordered, index-by-index scheme as the ParameterRef set, applied to parameter
        /// definitions.
        /// </summary>
        public bool Equals(Collections.ModelItemSet<Parameter> x, Collections.ModelItemSet<Parameter> y)
        {
            if (((ModelItemBase)x).IsEqual((ModelItemBase)y, this) && x.Count == y.Count)
            {
                for (int i = 0; i < x.Count; i++)
                {
                    if (!x[i].IsEqual(y[i], this))
                        return false;
                }

                return true;
            }

            return false;
        }

        public int GetHashCode(Collections.ModelItemSet<Parameter> obj)
        {
            int[] hashcodes = new int[obj.Count];

            for (int i = 0; i < obj.Count; i++)
            {
                int hashcode1 = GetHashCode(obj[i]);
                hashcodes[i] = hashcode1;
            }

            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Count,
                hashcodes
            );
        }

        /// <summary>
        /// Parameters are built on TypedItemBase, not MemberItemBase, so display name and scope do
        /// not take part. Return type, modifiers and the optional value do.
        /// </summary>
        public bool Equals(Parameter x, Parameter y)
        {
            return
                ((TypedItemBase)x).IsEqual((TypedItemBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                x.ModifierAttributes == y.ModifierAttributes &&
                EqualsRefBaseHelper(x.Value, y.Value);
        }

        public int GetHashCode(Parameter obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypedItemBase)obj),
                GetHashCode(obj.ReturnType),
                (int)obj.ModifierAttributes,
                GetHashCodeRefBaseHelper(obj.Value)
            );
        }

        /// <summary>
        /// File items add an ordinal file-name comparison and a content-hash comparison to the
        /// member-item part. Renaming a file or changing its content both make it unequal.
        /// </summary>
        public bool Equals(FileItem x, FileItem y)
        {
            return
                ((MemberItemBase)x).IsEqual((MemberItemBase)y, this) &&
                StringComparer.Ordinal.Equals(x.FileName, y.FileName) &&
                x.ContentSHA.IsEqual(y.ContentSHA);
        }

        public int GetHashCode(FileItem obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberItemBase)obj),
                obj.FileName,
                obj.ContentSHA
            );
        }

        /// <summary>
        /// Member sets can mix kinds, so each position first checks that both elements have the
        /// same ItemType. It then casts both to that kind and uses the concrete overload, returning
        /// false at the first mismatched kind or value.
        /// </summary>
        public bool Equals(Collections.ModelItemSet<MemberItemBase> x, Collections.ModelItemSet<MemberItemBase> y)
        {
            if (((ModelItemBase)x).IsEqual((ModelItemBase)y, this) && x.Count == y.Count)
            {
                for (int i = 0; i < x.Count; i++)
                {
                    if (x[i].ItemType.IsEqual(y[i].ItemType) == false)
                        return false;

                    // Five kinds are supported here: ComplexType, Method, Property, Variable and
                    // File. A nested ComplexType recurses through its own Members set, so
                    // comparison depth follows the model's nesting.
                    switch (x[i].ItemType)
                    {
                        case ItemTypes.ComplexType:
                            if (((ComplexType)x[i]).IsEqual((ComplexType)y[i], this) == false)
                                return false;
                            break;
                        case ItemTypes.Method:
                            if (((Method)x[i]).IsEqual((Method)y[i], this) == false)
                                return false;
                            break;
                        case ItemTypes.Property:
                            if (((Property)x[i]).IsEqual((Property)y[i], this) == false)
                                return false;
                            break;
                        case ItemTypes.Variable:
                            if (((Variable)x[i]).IsEqual((Variable)y[i], this) == false)
                                return false;
                            break;
                        case ItemTypes.File:
                            if (((FileItem)x[i]).IsEqual((FileItem)y[i], this) == false)
                                return false;
                            break;
                        // Reached only when both elements share a kind that is not a member kind;
                        // this throws instead of returning false.
                        default:
                            throw new NotSupportedException("not member item");
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hash counterpart of the member-set Equals. It dispatches each element on ItemType to its
        /// concrete hash, then combines the set hash, the count and the per-element hashes in
        /// order.
        /// </summary>
        public int GetHashCode(Collections.ModelItemSet<MemberItemBase> obj)
        {
            int[] hashcodes = new int[obj.Count];

            for (int i = 0; i < obj.Count; i++)
            {
                int hashcode;
                // Same cases as the Equals overload above.
                switch (obj[i].ItemType)
                {
                    case ItemTypes.File:
                        hashcode = GetHashCode((FileItem)obj[i]);
                        hashcodes[i] = hashcode;
                        break;
                    case ItemTypes.ComplexType:
                        hashcode = GetHashCode((ComplexType)obj[i]);
                        hashcodes[i] = hashcode;
                        break;
                    case ItemTypes.Method:
                        hashcode = GetHashCode((Method)obj[i]);
                        hashcodes[i] = hashcode;
                        break;
                    case ItemTypes.Property:
                        hashcode = GetHashCode((Property)obj[i]);
                        hashcodes[i] = hashcode;
                        break;
                    case ItemTypes.Variable:
                        hashcode = GetHashCode((Variable)obj[i]);
                        hashcodes[i] = hashcode;
                        break;
                    default:
                        throw new NotSupportedException("not member item");
                }
            }

            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Count,
                hashcodes
            );
        }

        /// <summary>
        /// Reference sets delegate each pair to EqualsRefBaseHelper. A null element on both sides
        /// at the same index counts as equal, while null against non-null returns false.
        /// </summary>
        public bool Equals(Collections.ModelItemSet<RefBase> x, Collections.ModelItemSet<RefBase> y)
        {
            if (((ModelItemBase)x).IsEqual((ModelItemBase)y, this) && x.Count == y.Count)
            {
                for (int i = 0; i < x.Count; i++)
                {
                    if (!EqualsRefBaseHelper(x[i], y[i]))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null elements contribute 0 through the helper, so sets containing nulls can still be
        /// hashed.
        /// </summary>
        public int GetHashCode(Collections.ModelItemSet<RefBase> obj)
        {
            var hashCodes = new int[obj.Count];

            for (int i = 0; i < obj.Count; i++)
            {
                int hashcode = GetHashCodeRefBaseHelper(obj[i]);
                hashCodes[i] = hashcode;
            }

            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Count,
                hashCodes
            );
        }

        /// <summary>
        /// Adds namespace, Exclude and description to the kind-and-name check. Strings are compared
        /// ordinally, so case differences make items unequal.
        /// </summary>
        public bool Equals(TypedItemBase x, TypedItemBase y)
        {
            return ((ModelItemBase)x).IsEqual((ModelItemBase)y, this) &&
                StringComparer.Ordinal.Equals(x.Namespace, y.Namespace) &&
                x.Exclude == y.Exclude &&
                StringComparer.Ordinal.Equals(x.Description, y.Description);
        }

        public int GetHashCode(TypedItemBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Namespace,
                obj.Exclude,
                obj.Description
            );
        }

        /// <summary>
        /// Typed references add only the namespace to the kind-and-name check. Exclude and
        /// Description, which typed items compare, do not apply to references.
        /// </summary>
        public bool Equals(TypedItemRefBase x, TypedItemRefBase y)
        {
            return
                ((ModelItemBase)x).IsEqual((ModelItemBase)y, this) &&
                StringComparer.Ordinal.Equals(x.Namespace, y.Namespace);
        }

        public int GetHashCode(TypedItemRefBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Namespace
            );
        }

        /// <summary>
        /// Member items layer display name and scope over the typed-item comparison. Most model
        /// members pass through this level first.
        /// </summary>
        public bool Equals(MemberItemBase x, MemberItemBase y)
        {
            // DisplayName is compared here as it is included in the matching GetHashCode.
            return ((TypedItemBase)x).IsEqual((TypedItemBase)y, this) &&
                StringComparer.Ordinal.Equals(x.DisplayName, y.DisplayName) &&
                x.Scope == y.Scope;
        }

        public int GetHashCode(MemberItemBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypedItemBase)obj),
                obj.DisplayName,
                (int)obj.Scope
            );
        }

        /// <summary>
        /// Member references compare their typed-reference part, then their target through the
        /// null-aware helper, then scope. A missing target on both sides is equal.
        /// </summary>
        public bool Equals(MemberRefBase x, MemberRefBase y)
        {
            return ((TypedItemRefBase)x).IsEqual((TypedItemRefBase)y, this) &&
                EqualsRefBaseHelper(x.Target, y.Target) &&
                x.Scope == y.Scope;
        }

        public int GetHashCode(MemberRefBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypedItemRefBase)obj),
                GetHashCodeRefBaseHelper(obj.Target),
                (int)obj.Scope
            );
        }

        /// <summary>
        /// Base check for reference kinds that are not typed: kind, name and the Required flag.
        /// </summary>
        public bool Equals(RefBase x, RefBase y)
        {
            return ((ModelItemBase)x).IsEqual((ModelItemBase)y, this) &&
                x.Required == y.Required;
        }

        public int GetHashCode(RefBase obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((ModelItemBase)obj),
                obj.Required
            );
        }

        /// <summary>
        /// Property references add return type, optional value and modifier attributes to the
        /// member-reference part.
        /// </summary>
        public bool Equals(PropertyRef x, PropertyRef y)
        {
            return ((MemberRefBase)x).IsEqual((MemberRefBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                EqualsRefBaseHelper(x.Value, y.Value) &&
                x.ModifierAttributes == y.ModifierAttributes;
        }

        public int GetHashCode(PropertyRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberRefBase)obj),
                GetHashCode(obj.ReturnType),
                obj.ModifierAttributes,
                GetHashCodeRefBaseHelper(obj.Value)
            );
        }

        /// <summary>
        /// The ItemType comparison repeats the one already made at the ModelItemBase level.
        /// Parameters are compared as an ordered set, so argument order matters.
        /// </summary>
        public bool Equals(MethodRef x, MethodRef y)
        {
            // Return type is compared, as the hash includes it.
            return ((MemberRefBase)x).IsEqual((MemberRefBase)y, this) &&
                x.ItemType == y.ItemType &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                x.Parameters.IsEqual(y.Parameters, this);
        }

        public int GetHashCode(MethodRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberRefBase)obj),
                obj.ReturnType,
                GetHashCode(obj.Parameters)
            );
        }

        /// <summary>
        /// Type references compare the member-reference part, base type, version and data type.
        /// Version and DataType use IsEqual without this comparer.
        /// </summary>
        public bool Equals(TypeRef x, TypeRef y)
        {
            return ((MemberRefBase)x).IsEqual((MemberRefBase)y, this) &&
                x.BaseType.IsEqual(y.BaseType, this) &&
                x.Version.IsEqual(y.Version) &&
                x.DataType.IsEqual(y.DataType);
        }

        public int GetHashCode(TypeRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberRefBase)obj),
                GetHashCode(obj.BaseType),
                obj.Version,
                obj.DataType
            );
        }

        /// <summary>
        /// Extends the TypeRef comparison with the element type, so two lists over different
        /// element types are unequal even when everything else matches.
        /// </summary>
        public bool Equals(ListOfTypeRef x, ListOfTypeRef y)
        {
            return ((TypeRef)x).IsEqual((TypeRef)y, this) &&
                x.ElementType.IsEqual(y.ElementType, this) &&
                x.ItemType == y.ItemType;
        }

        public int GetHashCode(ListOfTypeRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((TypeRef)obj),
                GetHashCode(obj.ElementType),
                (int)obj.ItemType
            );
        }

        /// <summary>
        /// Variable references compare the same four aspects as property references: the
        /// member-reference part, return type, optional value and modifiers.
        /// </summary>
        public bool Equals(VariableRef x, VariableRef y)
        {
            return ((MemberRefBase)x).IsEqual((MemberRefBase)y, this) &&
                x.ReturnType.IsEqual(y.ReturnType, this) &&
                EqualsRefBaseHelper(x.Value, y.Value) &&
                x.ModifierAttributes == y.ModifierAttributes;
        }

        public int GetHashCode(VariableRef obj)
        {
            return AdvancedMath.CalculateHashCode
            (
                GetHashCode((MemberRefBase)obj),
                GetHashCode(obj.ReturnType),
                obj.ModifierAttributes,
                GetHashCodeRefBaseHelper(obj.Value)
            );
        }
    }
}
