/*
 * Compares member references by name, namespace and item type, then recursively compares the
 * reference each kind carries. That is the return type for properties, methods and variables, and
 * the base type for type references. The recursion goes through the shared Default instance, so
 * two missing related references count as equal, while one missing and one present do not. Hash
 * codes use only name and namespace, which Equals requires to match, so equal references always
 * hash alike.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace SourceCode.ComponentModel
{
    public class MemberReferenceComparer : IEqualityComparer<MemberRefBase>
    {
        public static MemberReferenceComparer Default = new MemberReferenceComparer();

        public bool Equals(MemberRefBase x, MemberRefBase y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null && y != null)
            {
                return false;
            }
            if (x != null && y == null)
            {
                return false;
            }
            // When all three match, the item type picks which related reference must also match;
            // the casts rely on that type.
            if (x.Name.IsEqual(y.Name) && x.Namespace.IsEqual(y.Namespace) && x.ItemType == y.ItemType)
            {
                switch (x.ItemType)
                {
                    case ItemTypes.PropertyReference:
                        PropertyRef xProperty = (PropertyRef)x;
                        PropertyRef yProperty = (PropertyRef)y;
                        return Default.Equals(xProperty.ReturnType, yProperty.ReturnType);
                    case ItemTypes.MethodReference:
                        MethodRef xMethod = (MethodRef)x;
                        MethodRef yMethod = (MethodRef)y;
                        return Default.Equals(xMethod.ReturnType, yMethod.ReturnType);
                    case ItemTypes.TypeReference:
                        TypeRef xType = (TypeRef)x;
                        TypeRef yType = (TypeRef)y;
                        return Default.Equals(xType.BaseType, yType.BaseType);
                    case ItemTypes.VariableReference:
                        VariableRef xVariable = (VariableRef)x;
                        VariableRef yVariable = (VariableRef)y;
                        return Default.Equals(xVariable.ReturnType, yVariable.ReturnType);
                    // Any other item type is equal on name, namespace and item type alone.
                    default:
                        return true;
                }
            }
            return false;
        }

        public int GetHashCode(MemberRefBase obj)
        {
            // Ignores item type and related types, so references differing only there share a hash
            // code and are told apart by Equals.
            return AdvancedMath.CalculateHashCode(obj.Name, obj.Namespace);
        }
    }
}
