/*
 * Classifies CodeDOM type references by resolving their base type name through Type.GetType. One
 * check asks whether a reference is an array or enumerable, looking through Nullable. The other
 * asks whether it names a string or a nullable simple type. A base type name that reflection
 * cannot resolve counts as neither.
 */
using System;
using System.CodeDom;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class CodeTypeReferenceExtensions
  {
    public static bool IsNullableArrayType(this CodeTypeReference typeReference)
    {
      if (typeReference == default(CodeTypeReference))
      {
        throw new ArgumentNullException(nameof(typeReference));
      }
            
      // Any array rank counts as an array, with no reflection lookup.
      if (typeReference.ArrayRank > 0)
      {
        return true;
      }

      // A non-array reference without type arguments is reported as not an array before its base
      // type is even resolved.
      if (typeReference.TypeArguments.Count <= 0)
      {
        return false;
      }

      var type = Type.GetType(typeReference.BaseType);
      if (type == default(Type))
      {
        return false;
      }

      // Unwraps Nullable so the enumerable test applies to the wrapped type.
      if (type.IsNullable())
      {
        type = type.GetGenericArguments()[0];
      }

      return type.IsArrayOrEnumerable();
    }

    public static bool IsNullableSimpleType(this CodeTypeReference typeReference)
    {
      if (typeReference == default(CodeTypeReference))
      {
        throw new ArgumentNullException(nameof(typeReference));
      }

      // Strings match by full name before any reflection lookup.
      if (typeReference.BaseType == typeof(string).FullName)
      {
        return true;
      }

      var type = Type.GetType(typeReference.BaseType);
      if (type == default(Type))
      {
        return false;
      }

      // Without type arguments, the resolved type is judged as it is.
      if (typeReference.TypeArguments == null || typeReference.TypeArguments.Count <= 0)
      {
        return type.IsNullableSimpleType();
      }

      if (!type.IsNullable())
      {
        return false;
      }

      var genericArguments = new CodeTypeReference[typeReference.TypeArguments.Count];
      typeReference.TypeArguments.CopyTo(genericArguments, 0);
      // Closes the generic definition with the resolved arguments and tests the constructed type.
      // For example, System.Nullable`1 with System.Int32 becomes int?.
      return type.MakeGenericType(genericArguments.Select(a => Type.GetType(a.BaseType)).ToArray()).IsNullableSimpleType();
    }
  }
}
