/*
 * Wraps an object of type EnvDTE80.CodeAttribute2, resolved at run time from
 * ReferencedAssemblies.EnvDTE80, and reads or writes its Name by reflection. The type is looked up
 * once and kept in a static field. The constructor keeps an object only if it is an instance of
 * that type.
 */
using System;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.Shared.Design
{
    internal class CodeAttribute2
    {
        private static System.Type _referencedType;

        public static System.Type ReferencedType
        {
            get
            {
                // The first read resolves and caches the type; later reads return the cached
                // value. If the lookup fails, nothing is cached and the next read tries again.
                if ((_referencedType == null))
                {
                    _referencedType = ReferencedAssemblies.EnvDTE80.GetType("EnvDTE80.CodeAttribute2");
                    if ((_referencedType == null))
                    {
                        throw new System.InvalidOperationException("Failed to load type \'EnvDTE80.CodeAttribute2\' from assembly \'EnvDTE80, Version" +
                                "=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\'.");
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
            // Unlike the constructor, the setter stores any object without a type check.
            set
            {
                _reference = value;
            }
        }

        public CodeAttribute2() :
                this(null)
        {
        }

        public CodeAttribute2(object reference)
        {
            // Anything not of the loaded type, null included, is stored as null.
            _reference = (ReferencedType.IsInstanceOfType(reference) ? reference : null);
        }

        public string Name
        {
            get
            {
                return ((string)(ReferencedType.GetProperty("Name").GetValue(_reference, new object[] {
                        })));
            }
            set
            {
                ReferencedType.GetProperty("Name").SetValue(_reference, value, new object[] {
                        });
            }
        }
    }
}
