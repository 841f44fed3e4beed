using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.ProjectSystem;

namespace SourceCode.Workflow.Design.ReferenceEvent2
{
    /// <summary>
    /// The types of referenced assemblies with the members a step may call, read once per assembly
    /// through the filters it was made with and kept for later look-ups.
    /// </summary>
    public class TypeCache
    {
        /// <summary>
        /// A type with the members of it that passed the filters.
        /// </summary>
        public class CachedType : List<MethodBase>
        {
            private readonly Type _type;

            public CachedType(Type type, IEnumerable<MethodBase> methods)
                : base(methods)
            {
                _type = type;
            }

            public Type Type
            {
                get { return _type; }
            }
        }

        private readonly Func<Type, bool> _typeFilter;
        private readonly Func<MethodBase, bool> _methodFilter;
        private readonly Func<Type, IEnumerable<MethodBase>> _methodGetter;
        private readonly Dictionary<string, List<CachedType>> _types = new Dictionary<string, List<CachedType>>();

        public TypeCache(Func<Type, bool> typeFilter, Func<MethodBase, bool> methodFilter, Func<Type, IEnumerable<MethodBase>> methodGetter)
        {
            _typeFilter = typeFilter;
            _methodFilter = methodFilter;
            _methodGetter = methodGetter;
        }

        /// <summary>
        /// Loads the assembly of a process reference from its path when the file is there, else by name.
        /// </summary>
        public Assembly LoadAssembly(Reference reference)
        {
            if (!String.IsNullOrEmpty(reference.Path) && File.Exists(reference.Path))
                return Assembly.LoadFrom(reference.Path);
            return Assembly.Load(reference.FullName);
        }

        /// <summary>
        /// The qualifying types of the assembly with their qualifying members. A scan that is cancelled
        /// part way is not kept, so a later call reads the assembly again.
        /// </summary>
        public IEnumerable<CachedType> GetTypes(Assembly assembly, Func<bool> cancelled)
        {
            List<CachedType> types;
            lock (_types)
            {
                if (_types.TryGetValue(assembly.FullName, out types)) return types;
            }

            types = new List<CachedType>();
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (cancelled()) return types;
                if (_typeFilter(type))
                    types.Add(new CachedType(type, _methodGetter(type).Where(_methodFilter)));
            }

            lock (_types)
            {
                _types[assembly.FullName] = types;
            }
            return types;
        }
    }
}
