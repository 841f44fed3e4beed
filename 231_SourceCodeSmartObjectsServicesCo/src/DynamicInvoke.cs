/*
 * Runs one proxy method for a service call and copies its results back into the service object.
 * GetServiceItem supplies a ConnectServiceItem, either new or taken from a static cache shared by
 * all instances. CallWithObject finds the service property and method on the gateway by
 * reflection, builds the argument array from service properties and method parameters, and invokes
 * the method over a held connection with commit or rollback. It then writes ref, out, collection
 * and structure values into properties and binds the result table. The gateway is cleared after
 * every call, so a cached item reloads it on next use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using SourceCode.ServiceObjectModel.Client.Runtime;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    public class DynamicInvoke
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Static cache shared by all DynamicInvoke instances. It is created on the first cached
        /// call, and its reads and writes take _lock.
        /// </summary>
        private static Dictionary<string, ConnectServiceItem> svcItems;
        private string RealBECodeBase = string.Empty;

        public DynamicInvoke()
        {
        }

        private ConnectServiceItem GetServiceItem(ConnectConnectionInfo ConnectConnectionInfo, bool useCache, bool invalidate)
        {
            ConnectServiceItem connectserviceitem;

            if (useCache)
            {
                if (svcItems == null)
                {
                    svcItems = new Dictionary<string, ConnectServiceItem>();
                }

                // The key joins entity, service and method names with the connection string's
                // hash, e.g. Order_Orders_Create_12345. The same method under other credentials or
                // another destination therefore gets a separate item.
                var key = string.Format("{0}_{1}_{2}_{3}", ConnectConnectionInfo.BusinessEntityName, ConnectConnectionInfo.ServiceName,
                        ConnectConnectionInfo.MethodName, ConnectConnectionInfo.ConnectionString.GetHashCode());

                lock (_lock)
                {
                    // Invalidation removes the entry so the branch below builds a fresh item, with
                    // a new gateway and remoting client, within the same locked step.
                    if (invalidate && svcItems.ContainsKey(key))
                    {
                        svcItems.Remove(key);
                    }

                    if (svcItems.ContainsKey(key))
                    {
                        connectserviceitem = svcItems[key];
                    }
                    else
                    {
                        connectserviceitem = new ConnectServiceItem(ConnectConnectionInfo);
                        svcItems.Add(key, connectserviceitem);
                    }
                }
            }
            else
            {
                // Without caching each call gets its own item, built from this connection info.
                connectserviceitem = new ConnectServiceItem(ConnectConnectionInfo);
            }

            return connectserviceitem;
        }
        
        /// <summary>
        /// Synchronized locks on this instance, so it only serializes calls made through the same
        /// DynamicInvoke object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CallWithObject(ConnectConnectionInfo ConnectConnectionInfo, ServiceInstance svc, ServicePackage pkg, bool useCache, bool invalidateCache = false)
        {
            ConnectServiceItem connectserviceitem = GetServiceItem(ConnectConnectionInfo, useCache, invalidateCache);

            ServiceObjectModelComponent gw = connectserviceitem.Gateway;
            // The service is a gateway property, public or not, named by ServiceName; its declared
            // type supplies the method.
            PropertyInfo service = gw.GetType().GetProperty(ConnectConnectionInfo.ServiceName, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (service == null)
                throw new Exception("Service with name : '" + ConnectConnectionInfo.ServiceName + "' not found.");

            // GetMethod by name alone throws AmbiguousMatchException when the type has overloads
            // with that name.
            MethodInfo MI = service.PropertyType.GetMethod(ConnectConnectionInfo.MethodName);

            if (MI == null)
                throw new Exception("Method with name : '" + ConnectConnectionInfo.MethodName + "' not found.");

            var parms = MI.GetParameters();

            object[] Parameters = new object[parms.Length];

            int i = 0;

            foreach (ParameterInfo item in parms)
            {
                // GetElementType gives the underlying type for ref, out and array parameters and
                // null otherwise, so xtype is the type the converters work with.
                Type xtype = item.ParameterType.GetElementType();
                if (xtype == null)
                {
                    xtype = item.ParameterType;
                }

                // Types whose direct base is the collection or structure class are filled from
                // both properties and method parameters. The checks compare BaseType, so deeper
                // subclasses fall through to the flat cases.
                if (xtype.BaseType == typeof(ServiceObjectModelCollection))
                {
                    Parameters[i] = ConvertingHandlers.FillCollectionHybridWithObject(item.Name, xtype, svc.ServiceObjects[0].Properties, svc.ServiceObjects[0].Methods[0].MethodParameters);
                }
                else if (xtype.BaseType == typeof(ServiceObjectModelStructure))
                {
                    Parameters[i] = ConvertingHandlers.FillStructureHybridWithObject(item.Name, xtype, svc.ServiceObjects[0].Properties, svc.ServiceObjects[0].Methods[0].MethodParameters);
                }
                else if (item.IsOut)
                {
                    Parameters[i] = ConvertingHandlers.FillFlatParameterWithObject(item.Name, xtype, svc.ServiceObjects[0].Properties);
                }
                else
                {
                    //Parameter is byref therefore needs to be on the properties.
                    bool isbyref = false;
                    if( item.ParameterType != null)
                    {
                        isbyref = item.ParameterType.IsByRef;
                    }

                    // Out parameters are tested first because they are also by-ref. Ref and out
                    // parameters take their starting values from properties, where their results
                    // are written back later; plain in parameters come from the method parameters.
                    if (isbyref)
                    {
                        Parameters[i] = ConvertingHandlers.FillFlatParameterWithObject(item.Name, xtype, svc.ServiceObjects[0].Properties);
                    }
                    else
                    {
                        //Parameter is an in parameter on the method
                        Parameters[i] = ConvertingHandlers.FillFlatParameterParamWithObject(item.Name, xtype, svc.ServiceObjects[0].Methods[0].MethodParameters);
                    }
                }

                i++;
            }

            try
            {
                // If hooking the sponsor fails, a fresh item is fetched with invalidation and its
                // client is hooked on the same gateway gw. A second failure propagates to the
                // caller.
                gw.HookSponsor(connectserviceitem.ServiceItem);
            }
            catch (Exception ex)
            {
                connectserviceitem = GetServiceItem(ConnectConnectionInfo, useCache, true);
                gw.HookSponsor(connectserviceitem.ServiceItem);
            }

            try
            {
                // The SSO ticket is set before the connection is held and the method invoked.
                if (ConnectConnectionInfo.useSAPSSO)
                {
                    connectserviceitem.ServiceItem.SetSSOTicket(ConnectConnectionInfo.LoginTicket);
                }
                connectserviceitem.ServiceItem.HoldConnection();

                try
                {
                    // Parameters is passed by ref, so out and ref values come back in the same
                    // array that the write-back loops read.
                    connectserviceitem.ServiceItem.InvokeMethod(ConnectConnectionInfo.MethodName, ref Parameters);
                    connectserviceitem.ServiceItem.CommitWork();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Rollback errors are swallowed so the call's own failure surfaces. Its
                        // inner exception is thrown when present, otherwise the exception itself.
                        connectserviceitem.ServiceItem.Rollback();
                    }
                    catch
                    { }

                    if (ex.InnerException != null)
                        throw ex.InnerException;
                    else
                        throw ex;
                }
            }
            finally
            {
                // The connection is released only for uncached items; a cached item keeps its
                // client for later calls. Gateway is set to null on every path, so its next read
                // loads the proxy assembly again.
                if (!useCache)
                {
                    connectserviceitem.ServiceItem.ReleaseConnection();
                }
                connectserviceitem.Gateway = null;
                connectserviceitem = null;
            }

            var boGUID = ConnectConnectionInfo.BusinessEntityGUID;
            // Results go to the service object found by the name saved in BusinessEntityGUID.
            var sobject = svc.ServiceObjects[boGUID];

            i = 0;

            //check for collections
            //check for structures
            //check for flats on patameter and set bindings

            var countCollections = 0;
            var countStructures = 0;
            var countProperties = 0;

            var propList = new Dictionary<string, string>();

            // First pass: collection and structure results are turned into property name and value
            // pairs in propList and counted. Flat values are written in a later pass.
            foreach (ParameterInfo item in parms)
            {
                Type xtype = item.ParameterType.GetElementType();
                if (xtype == null)
                {
                    xtype = item.ParameterType;
                }
                
                if (xtype.BaseType == typeof(ServiceObjectModelCollection))
                {
                    if (ConvertingHandlers.SetCollectionWithObject(parms.Length, item.Name, Parameters[i] as ServiceObjectModelCollection, ConnectConnectionInfo.BusinessEntityName, sobject, propList))
                        countCollections++;
                }
                if (xtype.BaseType == typeof(ServiceObjectModelStructure))
                {
                    if (ConvertingHandlers.SetStructureWithObject(item.Name, Parameters[i] as ServiceObjectModelStructure, sobject, propList))
                        countStructures++;
                }

                i++;
            }

            if (propList.Count > 0)
            {
                // When a collection produced values, every property is cleared first, so values
                // left from before the call are not kept beside the collection's values.
                if (countCollections > 0)
                {
                    //reset properties and remove recordsets!
                    for (int x = 0; x < sobject.Properties.Count; x++)
                    {
                        sobject.Properties[x].Value = null;
                    }
                }

                foreach (var property in propList)
                {
                    sobject.Properties[property.Key].Value = property.Value;
                }
            }
            
            
            i = 0;

            // Second pass writes the remaining flat values, including ref and out results,
            // directly onto the service object and counts those that were set.
            foreach (ParameterInfo item in parms)
            {
                Type xtype = item.ParameterType.GetElementType();
                if (xtype == null)
                {
                    xtype = item.ParameterType;
                }

                if (xtype.BaseType != typeof(ServiceObjectModelCollection) && xtype.BaseType != typeof(ServiceObjectModelStructure))
                {
                    if(ConvertingHandlers.SetFlatParameterWithObject(item.Name, Parameters[i], sobject))
                        countProperties++;
                }

                i++;
            }

            //set resulttable
            if (sobject.Parent.Parent.Parent.ServicePackage.ResultTable == null)
            {
                // The result table is created only when the package has none yet.
                sobject.Properties.InitResultTable();
            }

            // Properties are bound to the result table when propList has entries, or when any flat
            // or structure value was set. For example, a call whose only output is one flat value
            // still binds, while a call that sets nothing leaves the table unbound.
            if (propList.Count > 0)
            {
                sobject.Properties.BindPropertiesToResultTable();
            }
            else if(countProperties > 0 || countStructures > 0)
            {
                sobject.Properties.BindPropertiesToResultTable();
            }

            //cleanup
            parms = null;
            // The package is marked successful before the filter runs, and any error from
            // ApplyFilter is ignored.
            pkg.IsSuccessful = true;

            try
            {
                svc.ServiceObjects[0].Methods.ApplyFilter();
            }
            catch
            { }


        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // the collection does not contain the assembly, not sure if this can happen, but just look to the base path to find the gateway
            string RealDllName = Path.GetFileNameWithoutExtension(RealBECodeBase);
            if (args.Name.IndexOf(RealDllName) > -1)
            {
                return Assembly.Load(ProxyAssemblies.GetBinaryFromFile(RealBECodeBase));
            }
            else
            {
                return null;
            }
        }
    }
}
