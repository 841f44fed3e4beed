using SourceCode.ComponentModel;
using System.Collections.Generic;

namespace SourceCode.Deployment.Runtime
{
    /// <summary>
    /// Dictionary implementation of the NamespaceToServices, to allow for the lookup into the dictionary, based
    /// on any level of the namespace, because the runtime service use the root namespace, where the model provider will be
    /// participating in in the model will be based on the runtime service implementation.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NamespacesToServicesCollection<T> : Dictionary<string, T>
    {
        /// <summary>
        /// Keys are reduced to the root namespace on read and write, so every child namespace maps
        /// to the same entry and setting one replaces it for all.
        /// </summary>
        public new T this[string ns]
        {
            get
            {
                //GI 694911 Parse the ns down to the root namespace and use that to lookup into the dictionary
                var formalNamespace = FormalNamespace.Parse(ns);
                // Throws KeyNotFoundException when the root namespace has no entry; check
                // ContainsKey first.
                return base[formalNamespace.RootNamespace];
            }
            set
            {
                //GI 694911 Parse the ns down to the root namespace and use that to lookup into the dictionary
                var formalNamespace = FormalNamespace.Parse(ns);
                base[formalNamespace.RootNamespace] = value;
            }
        }

        /// <summary>
        /// Hides the base ContainsKey only when called through this type; via a Dictionary or
        /// IDictionary reference the raw key is used.
        /// </summary>
        public new bool ContainsKey(string ns)
        {
            //GI 694911 Parse the ns down to the root namespace and use that to lookup into the dictionary
            var formalNamespace = FormalNamespace.Parse(ns);
            return base.ContainsKey(formalNamespace.RootNamespace);
        }
    }
}
