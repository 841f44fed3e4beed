/*
 * Runs a SmartObject method on a server at resolve time and returns one property of the result.
 * The server, object name, method and property name come from the Properties dictionary, and
 * method arguments come from Inputs. In single-value mode the result properties named in Returns
 * are filled in as well. Connections and single-value results are kept in the shared
 * ResolverManager cache, keyed by server and by the whole call, while list results are fetched
 * again on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Data.Resolvers
{
    public class SmartObjectResolver : RuntimeDataResolverBase, IResolvedComplexProperties, IResolvedSimpleProperties, IDisposable
    {
        /// <summary>
        /// The same value is returned by Id and by SmartObjectResolverData.ResolverId, which ties
        /// the data class to this resolver.
        /// </summary>
        public static string SmartObjectResolverGuid = "66F48A37-7CC5-49ca-985E-E9B58E0C9C86";
        /// <summary>
        /// Each dictionary is created on first access through its property, so the properties never
        /// return null.
        /// </summary>
        private Dictionary<string, IResolvedValue> _locals;
        private Dictionary<string, IResolvedValue> _inputs;
        private Dictionary<string, IResolvedValue> _returns;
        private Dictionary<string, IResolvedValue> _properties;

        public override string Id
        {
            get { return SmartObjectResolverGuid; }
        }

        public override object OnGetValue(string data)
        {
            string server = null;
            string smartObjectName = null;
            string methodName = null;

            // Each lookup throws KeyNotFoundException if its key is absent; these are keys that
            // SmartObjectResolverData.GetGetRuntimeData writes.
            server = Properties["Server"].Value.ToString();

            smartObjectName = Properties["SmartObjectName"].Value.ToString();

            methodName = Properties["MethodName"].Value.ToString();

            if (!IsList)
            {
                SmartObject smartObject = GetSmartObject(server, smartObjectName, methodName);

                // The keys are copied first so entries can be replaced while looping over the copy
                // instead of the dictionary itself. Each entry keeps its value type and list
                // settings and takes the value of the result property with the same name.
                string[] keys = new string[Returns.Keys.Count];
                Returns.Keys.CopyTo(keys, 0);

                foreach (string key in keys)
                {
                    Returns[key] = new ResolvedValue(smartObject.Properties[key].Value, Returns[key].ValueType, Returns[key].IsList, Returns[key].ListType);
                }

                //get the value of the actual property
                string propertyName = Properties["PropertyName"].Value.ToString();
                // Only the PropertyName value is returned, and Returns has been updated along the
                // way for callers that read it.
                return smartObject.Properties[propertyName].Value;
            }
            else
            {
                // Each result row adds its property's value as a string, so the caller gets an
                // object array of strings, and a null collection gives an empty array.
                ArrayList values = new ArrayList();

                SmartObjectCollection smartObjects = GetSmartObjects(server, smartObjectName, methodName);

                if (smartObjects != null)
                {
                    //get the value or values of the actual property
                    string propertyName = Properties["PropertyName"].Value.ToString();

                    for (int i = 0; i < smartObjects.Count; i++)
                    {
                        string val = smartObjects[i].Properties[propertyName].Value.ToString();
                        values.Add(val);
                    }
                }

                return values.ToArray();
            }
        }

        #region Implementation

        /// <summary>
        /// Executes the method as a list call with every Inputs value passed as a string. Unlike
        /// GetSmartObject, nothing is cached here, so each call goes to the server.
        /// </summary>
        public SmartObjectCollection GetSmartObjects(string server, string smartObjectName, string methodName)
        {
            SmartObjectCollection soList = null;

            SmartObjectClientServer smoServer = EnsureConnection(server);
            SmartObject so = smoServer.GetSmartObject(smartObjectName);
            so.MethodToExecute = methodName;

            foreach (KeyValuePair<string, IResolvedValue> pair in Inputs)
            {
                so.Properties[pair.Key].Value = pair.Value.Value.ToString();
            }

            soList = smoServer.ExecuteList(so).SmartObjectsList;

            return soList;
        }

        private SmartObject GetSmartObject(string server, string smartObjectName, string methodName)
        {
            // The scalar result is cached by server, object, method and input values, so a later
            // call with different Inputs executes again.
            string hashCode = string.Format("SOSCALAR_{0}:{1}|{2}:{3}|{4}:{5}", server.Length, server, smartObjectName.Length, smartObjectName, methodName.Length, methodName);
            // Each part is prefixed with its length so separators inside names cannot make two
            // different calls share a key. For example, server "srv", object "Emp", method "Load"
            // and input ID=5 give SOSCALAR_3:srv|3:Emp|4:Load|2:ID=1:5.
            foreach (KeyValuePair<string, IResolvedValue> pair in Inputs)
            {
                string inputValue = pair.Value.Value.ToString();
                hashCode += string.Format("|{0}:{1}={2}:{3}", pair.Key.Length, pair.Key, inputValue.Length, inputValue);
            }
            SmartObject so = null;

            // A cache hit returns the same SmartObject instance that the earlier call stored, so
            // changes made to it are seen by later callers.
            if (ResolverManager.Cache.ContainsKey(hashCode))
            {
                so = ResolverManager.Cache[hashCode] as SmartObject;
            }
            else
            {
                SmartObjectClientServer smoServer = EnsureConnection(server);
                so = smoServer.GetSmartObject(smartObjectName);
                so.MethodToExecute = methodName;
                so.ExecutionData = "<metadata>ExecutionData</metadata>";

                //go and get the values for the Properties
                foreach (KeyValuePair<string, IResolvedValue> pair in Inputs)
                {
                    so.Properties[pair.Key].Value = pair.Value.Value.ToString();
                }

                so = smoServer.ExecuteScalar(so);
                ResolverManager.Cache[hashCode] = so;
            }

            return so;
        }

        /// <summary>
        /// Keeps one SmartObjectClientServer per server name in the shared cache, under a key built
        /// from the name's hash code, and replaces a missing or non-matching entry with a new
        /// instance. It then creates a connection if there is none and opens it against the server
        /// if it is closed, so callers get an opened connection unless Open throws.
        /// </summary>
        private SmartObjectClientServer EnsureConnection(string server)
        {
            SmartObjectClientServer smoServer = null;

            string hashCode = string.Format("SOCONNECTION_{0}", server.GetHashCode());

            if (ResolverManager.Cache.ContainsKey(hashCode))
            {
                smoServer = ResolverManager.Cache[hashCode] as SmartObjectClientServer;
            }

            if (smoServer == null)
            {
                smoServer = new SmartObjectClientServer();
                ResolverManager.Cache[hashCode] = smoServer;
            }

            if (smoServer.Connection == null)
                smoServer.CreateConnection();

            if (!smoServer.Connection.IsConnected)
                smoServer.Connection.Open(server);

            return smoServer;
        }
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            //the cached connections are kept open for reuse and are not disposed here
        }

        #endregion

        #region IResolvedComplexProperties Members

        public Dictionary<string, IResolvedValue> Locals
        {
            get
            {
                if (_locals == null)
                    _locals = new Dictionary<string, IResolvedValue>();

                return _locals;
            }
        }

        public Dictionary<string, IResolvedValue> Inputs
        {
            get
            {
                if (_inputs == null)
                    _inputs = new Dictionary<string, IResolvedValue>();

                return _inputs;
            }
        }

        public Dictionary<string, IResolvedValue> Returns
        {
            get
            {
                if (_returns == null)
                    _returns = new Dictionary<string, IResolvedValue>();

                return _returns;
            }
        }

        #endregion

        #region IResolvedSimpleProperties Members

        public Dictionary<string, IResolvedValue> Properties
        {
            get
            {
                if (_properties == null)
                    _properties = new Dictionary<string, IResolvedValue>();

                return _properties;
            }
        }
        #endregion
    }
}
