/*
 * Reads a type reference's full name without a compile-time EnvDTE reference. The EnvDTE type is
 * looked up once and cached in a static field, the constructor keeps an object only if it is of
 * that type, and AsFullName reads the property by reflection.
 */
using System;

namespace SourceCode.Forms.Controls.Web.Shared.Design
{
    /// <summary>
    /// Late-bound wrapper over an EnvDTE code-model type reference, reached through reflection
    /// like <see cref="CodeParameter2"/>.
    /// </summary>
    internal class CodeTypeRef
    {
        private static System.Type _referencedType;

        public static System.Type ReferencedType
        {
            get
            {
                // Resolved on first use and reused after that; while the type cannot be found,
                // every access throws InvalidOperationException.
                if ((_referencedType == null))
                {
                    _referencedType = ReferencedAssemblies.EnvDTE.GetType("EnvDTE.CodeTypeRef");
                    if ((_referencedType == null))
                    {
                        throw new System.InvalidOperationException("Failed to load type \'EnvDTE.CodeTypeRef\' from assembly \'EnvDTE, Versio" +
                                "n=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\'.");
                    }
                }
                return _referencedType;
            }
        }

        private object _reference;

        public object Reference
        {
            get
            {
                return _reference;
            }
            // Unlike the constructor, the setter stores any object without checking its type.
            set
            {
                _reference = value;
            }
        }

        public CodeTypeRef(object reference)
        {
            // An object of another type is stored as null, so AsFullName then has no instance to
            // read from.
            _reference = (ReferencedType.IsInstanceOfType(reference) ? reference : null);
        }

        public string AsFullName
        {
            get
            {
                return ((string)(ReferencedType.GetProperty("AsFullName").GetValue(_reference, new object[] {
                        })));
            }
        }
    }
}
