/*
 * Stores string properties for one environment in a hashtable, where assigning null through the
 * indexer deletes the key instead of storing null.
 */
using System.Collections;

namespace SourceCode.Framework.Deployment
{
    public sealed class DeploymentEnvironmentPropertyCollection : DictionaryBase
    {
        DeploymentEnvironment _environment;

        internal DeploymentEnvironmentPropertyCollection(DeploymentEnvironment environment)
        {
            _environment = environment;
        }

        public string this[string name]
        {
            get
            {
                // A name that was never set reads back as null, the same as a removed one.
                return (string)InnerHashtable[name];
            }
            set
            {
                // For example, setting "Server" to null after it held a value makes
                // Contains("Server") return false.
                if (value != null)
                {
                    InnerHashtable[name] = value;
                }
                else
                {
                    if (InnerHashtable.ContainsKey(name))
                        InnerHashtable.Remove(name);
                }
            }
        }

        public bool Contains(string name)
        {
            if (InnerHashtable.ContainsKey(name))
                return true;

            return false;
        }
    }
}
