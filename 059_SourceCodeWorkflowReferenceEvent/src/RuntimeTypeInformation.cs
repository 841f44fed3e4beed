using System;
using System.IO;
using System.Reflection;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A type of a referenced assembly, kept by name so that it can be created again at design time.
    /// </summary>
    [Serializable]
    public class RuntimeTypeInformation
    {
        /// <summary>
        /// Raised when the assembly of a type cannot be found by the runtime.
        /// </summary>
        public static event ResolveEventHandler ResolveAssembly;

        private readonly string _typeName;
        private readonly string _assemblyName;

        public RuntimeTypeInformation(Type type)
            : this(type.FullName, type.Assembly.FullName)
        {
        }

        public RuntimeTypeInformation(string typeName, string assemblyName)
        {
            _typeName = typeName;
            _assemblyName = assemblyName;
        }

        /// <summary>
        /// Lets a member's declared type stand where its type information is asked for.
        /// </summary>
        public static implicit operator RuntimeTypeInformation(Type type)
        {
            return type == null ? null : new RuntimeTypeInformation(type);
        }

        public string TypeName
        {
            get { return _typeName; }
        }

        public string AssemblyName
        {
            get { return _assemblyName; }
        }

        /// <summary>
        /// Returns the type, or null when neither the runtime nor a ResolveAssembly handler finds it.
        /// </summary>
        public Type CreateType()
        {
            Type type = Type.GetType(_typeName + ", " + _assemblyName, false);
            if (type != null) return type;
            ResolveEventHandler handler = ResolveAssembly;
            if (handler == null) return null;
            foreach (ResolveEventHandler resolve in handler.GetInvocationList())
            {
                Assembly assembly = resolve(this, new ResolveEventArgs(_assemblyName));
                if (assembly != null) return assembly.GetType(_typeName, false);
            }
            return null;
        }

        /// <summary>
        /// Loads the assembly of the given name from the references of the process, or returns null.
        /// </summary>
        public static Assembly TryResolveAssembly(Process process, string name)
        {
            string shortName = new AssemblyName(name).Name;
            foreach (Reference reference in process.References)
            {
                if (!String.Equals(reference.Name, shortName, StringComparison.OrdinalIgnoreCase)
                    && !String.Equals(reference.FullName, name, StringComparison.OrdinalIgnoreCase)) continue;
                if (!String.IsNullOrEmpty(reference.Path) && File.Exists(reference.Path))
                    return Assembly.LoadFrom(reference.Path);
            }
            return null;
        }

        public override string ToString()
        {
            return _typeName;
        }
    }
}
