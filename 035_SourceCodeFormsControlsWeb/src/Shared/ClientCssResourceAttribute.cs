/*
 * Class-level attribute, repeatable on one class, that records the manifest resource path of a
 * stylesheet together with a load order; the path is either given whole or built from a type's
 * namespace and a resource name.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ClientCssResourceAttribute : Attribute
    {
        private string _resourcePath;
        private int _loadOrder;

        public string ResourcePath
        {
            get
            {
                return _resourcePath;
            }
        }

        /// <summary>
        /// Set only through a named argument on the attribute; both constructors leave it at zero.
        /// </summary>
        public int LoadOrder
        {
            get
            {
                return _loadOrder;
            }
            set
            {
                _loadOrder = value;
            }
        }

        /// <summary>
        /// Keeps the type's full name up to its last dot, then appends the resource name; for
        /// example type A.B.Ctrl with "style.css" gives "A.B.style.css", and a type name with no
        /// dot is used whole.
        /// </summary>
        public ClientCssResourceAttribute(Type baseType, string resourceName)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            string fullClassName = baseType.FullName;
            int lastDotIndex = fullClassName.LastIndexOf('.');
            if (lastDotIndex != -1)
            {
                fullClassName = fullClassName.Substring(0, lastDotIndex);
            }
            _resourcePath = fullClassName + "." + resourceName;
        }

        public ClientCssResourceAttribute(string fullResourceName)
        {
            if (fullResourceName == null)
            {
                throw new ArgumentNullException("fullResourceName");
            }
            _resourcePath = fullResourceName;
        }
    }
}
