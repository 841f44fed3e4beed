/*
 * Wraps a named type descriptor (name, type name, assembly) handed to TypeElementBase, keeping its
 * own copies for the read-only properties. Instance creates the described object through the base
 * class on first read and caches it. Dispose blanks the strings and disposes that object when it
 * is disposable, and the finalizer calls Dispose as well.
 */
using System;
namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// 
    /// </summary>
    public class EnvironmentFieldElement : TypeElementBase, IDisposable
    {
        //instance
        private object _instance = null;

        //name.
        private String _fieldElementName;
        //type name.
        private String _fieldElementType;
        //assembly name.
        private String _fieldElementAssembly;

        /// <summary>
        /// 
        /// </summary>
        public EnvironmentFieldElement() 
        { }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="assembly"></param>
        public EnvironmentFieldElement(string name, string type, string assembly)
            : base(name, type, assembly)
        {
            // The parameterless constructor leaves these copies null.
            _fieldElementName = name;
            _fieldElementType = type;
            _fieldElementAssembly = assembly;
        }

        /// <summary>
        /// 
        /// </summary>
        ~EnvironmentFieldElement()
        {
            Dispose();
        }
        /// <summary>
        /// 
        /// </summary>
        public object Instance
        {
            get 
            { 
                // Created on first read; if CreateInstance returns null, the next read tries
                // again.
                if(_instance==null)
                    _instance = base.CreateInstance();
                return _instance;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public String FieldElementName
        {
            get { return _fieldElementName; }
        }

        /// <summary>
        /// 
        /// </summary>
        public String FieldElementType
        {
            get { return _fieldElementType; }
        }

        /// <summary>
        /// 
        /// </summary>
        public String FieldElementAssembly
        {
            get { return _fieldElementAssembly; }
        }

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            _fieldElementName = String.Empty;
            _fieldElementType = String.Empty;
            _fieldElementAssembly = String.Empty;
            // Only a disposable instance is disposed, and the reference stays in _instance
            // afterwards.
            if (_instance != null && _instance is IDisposable)
            {
                ((IDisposable)_instance).Dispose();
            }
        }
    }
}
