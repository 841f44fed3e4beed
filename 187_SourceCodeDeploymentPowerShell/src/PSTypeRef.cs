/*
 * Holds a type reference as plain settable name, namespace and base-type properties, and converts
 * explicitly to and from TypeRef.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.PowerShell
{
    /// <summary>
    /// A wrapper around a TypeRef that is Powershell friendly.
    /// </summary>
    public class PSTypeRef
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public PSTypeRef BaseType { get; set; }

        public PSTypeRef() : this(null, null) { }

        public PSTypeRef(string name, string ns)
        {
            this.Name = name;
            this.Namespace = ns;
        }

        public PSTypeRef(string name, string ns, PSTypeRef bt)
        {
            this.Name = name;
            this.Namespace = ns;
            this.BaseType = bt;
        }

        /// <summary>
        /// Only Name and Namespace cross either conversion. BaseType is not passed to TypeRef, and
        /// a PSTypeRef built from a TypeRef has BaseType null.
        /// </summary>
        public static explicit operator TypeRef(PSTypeRef psRef) => new TypeRef(psRef.Name, psRef.Namespace);

        public static explicit operator PSTypeRef(TypeRef tRef) => new PSTypeRef(tRef.Name, tRef.Namespace);
    }
}
