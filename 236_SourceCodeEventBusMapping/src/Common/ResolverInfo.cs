/*
 * Carries three strings: an ID, an assembly and a type within that assembly. The single
 * constructor sets all three together, and the properties let each change afterward.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EventBus.Mapping.Common
{
    [Serializable]
    public class ResolverInfo
    {
        private string _id;
        private string _assembly;
        private string _assemblyType;

        /// <summary>
        /// Stores each argument unchanged, with no check for null or empty values.
        /// </summary>
        public ResolverInfo(string id, string assembly, string assemblyType)
        {
            _id = id;
            _assembly = assembly;
            _assemblyType = assemblyType;
        }

        public String ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public String Assembly
        {
            get { return _assembly; }
            set { _assembly = value; }
        }

        public String AssemblyType
        {
            get { return _assemblyType; }
            set { _assemblyType = value; }
        }
    }
}
