/*
 * Wraps an EnvDTE80.CodeParameter2 object resolved at run time from ReferencedAssemblies.EnvDTE80
 * and exposes its Name and Type through reflection. The type is resolved on first use and cached
 * in a static field. Type returns the wrapped object's type wrapped in a CodeTypeRef. When Type is
 * set, the Reference held by that CodeTypeRef is passed through to the wrapped object.
 */
using System;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.Shared.Design
{
    internal class CodeParameter2
    {

        private static System.Type _referencedType;

        public static System.Type ReferencedType
        {
            get
            {
                // Resolved once and cached; a missing type throws instead of caching null, so the
                // next read tries the lookup again.
                if ((_referencedType == null))
                {
                    _referencedType = ReferencedAssemblies.EnvDTE80.GetType("EnvDTE80.CodeParameter2");
                    if ((_referencedType == null))
                    {
                        throw new System.InvalidOperationException("Failed to load type \'EnvDTE80.CodeParameter2\' from assembly \'EnvDTE80, Versio" +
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
            set
            {
                _reference = value;
            }
        }

        public CodeParameter2() :
                this(null)
        {
        }

        public CodeParameter2(object reference)
        {
            // Objects of another type, and null, leave the wrapper holding null.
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

        public CodeTypeRef Type
        {
            get
            {
                object retVal = ReferencedType.GetProperty("Type").GetValue(_reference, new object[] {
                        });
                // A null Type stays null rather than being wrapped in a CodeTypeRef around
                // nothing.
                if ((retVal == null))
                {
                    return null;
                }
                return new CodeTypeRef(retVal);
            }
            set
            {
                // Unwraps the CodeTypeRef to its raw object; a null value sets null.
                ReferencedType.GetProperty("Type").SetValue(_reference, ((value == null) ? null : value.Reference), new object[] {
                        });
            }
        }
    }
}
