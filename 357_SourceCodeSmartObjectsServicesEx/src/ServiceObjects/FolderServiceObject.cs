/*
 * Describes a folder service object and runs its methods against a mailbox. Each call goes either
 * to the Graph client or to the Exchange Web Services client, depending on
 * ServiceSettings.IsMSGraph. DescribeSchema declares the properties, methods, inputs and returns,
 * and stores the mapper prefix and this type's full name in the root's metadata. Execute first
 * lets the base class parse the method name into ExecutingMethod, fills the property maps once
 * under a lock, and then dispatches to a private helper. The helpers read inputs from
 * ExecutingServiceObject and write results into the table the base returned, using prefixed map
 * keys to link service object properties with folder schema definitions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    /// <summary>
    /// The generic argument lets the base Execute parse the incoming method name into a
    /// FolderMethod value; a name with no matching member makes it throw a BrokerException before
    /// any folder work starts.
    /// </summary>
    internal class FolderServiceObject : ExchangeServiceObject<FolderServiceObject.FolderMethod>
    {
        /// <summary>
        /// Prepended to every property name to form the keys of both property maps, for example the
        /// prefix followed by PropId. InjectPropertyMap, BuildView and the base helpers must all
        /// use the same prefix, or their lookups find nothing and the property is silently skipped.
        /// </summary>
        private const string MapperPrefix = "fdr";
        /// <summary>
        /// Static, so one successful InjectPropertyMap call marks the maps as filled for every
        /// later instance. Execute checks it before and after taking the lock.
        /// </summary>
        private static bool _isMapPopulated = false;

        public FolderServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        // the possible methods of this SO
        internal enum FolderMethod
        {
            /// <summary>
            /// Incoming method names are parsed against these member names, so renaming a member
            /// changes which method name the service object accepts.
            /// </summary>
            Create,
            Load,
            LoadByPath,
            Rename,
            List,
            Delete
        }

        // service object description
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            // create a root service object for Mailboxes
            ServiceObject root 
                = SoFactory.CreateServiceObject(
                    Constants.ServiceProps.ServiceObjectFolder, 
                    CommonNameOf.ServiceObjectFolder, 
                    true)
                // properties
                .AddProperty(Constants.ServiceProps.PropId, CommonNameOf.PropId, SoType.Text, String.Empty)
                .AddProperty(Constants.ServiceProps.PropName, CommonNameOf.PropName, SoType.Text, String.Empty)
                .AddProperty(Constants.ServiceProps.PropDisplayName, CommonNameOf.PropDisplayName, SoType.Text, String.Empty)
                .AddProperty(Constants.ServiceProps.PropClass, CommonNameOf.PropClass, SoType.Text, String.Empty)
                .AddProperty(Constants.ServiceProps.PropParentId, CommonNameOf.PropParentId, SoType.Text, String.Empty)
                .AddProperty(Constants.ServiceProps.PropTotalItems, CommonNameOf.PropTotalItems, SoType.Number, String.Empty)
                .AddProperty(Constants.ServiceProps.PropTotalUnread, CommonNameOf.PropTotalUnread, SoType.Number, String.Empty)
                .AddProperty(Constants.ServiceProps.PropTotalChildFolders, CommonNameOf.PropTotalChildFolders, SoType.Number, String.Empty);

            // set meta data to allow underlying Stub access
            root.MetaData.SetValue(Constants.Attributes.MapPrefix, MapperPrefix);   
            root.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(FolderServiceObject).FullName);

            // Create a method
            Method m = SoFactory.CreateMethod(
                FolderMethod.Create,
                CommonNameOf.MethodCreate,
                MethodType.Create,
                String.Empty);
            // The same variable m is reused for each method. Each Method is registered on root
            // first and then given its inputs and returns through the fluent calls that follow.
            root.Methods.Create(m);
            // Inputs
            m
                .AddInput(Constants.ServiceProps.PropDisplayName, true)
                .AddInput(Constants.ServiceProps.PropParentId);
            // Returns
            m.AddReturn(Constants.ServiceProps.PropId);

            // List method
            m = SoFactory.CreateMethod(
                FolderMethod.List,
                CommonNameOf.MethodList,
                MethodType.List,
                String.Empty);
            root.Methods.Create(m);
            // Returns
            m
                // Microsoft.Exchange.WebServices.Data.FolderSchema
                .AddReturn(Constants.ServiceProps.PropName)     // WellKnownFolderName
                .AddReturn(Constants.ServiceProps.PropDisplayName)
                .AddReturn(Constants.ServiceProps.PropClass)    // FolderClass
                .AddReturn(Constants.ServiceProps.PropTotalUnread)
                .AddReturn(Constants.ServiceProps.PropTotalItems)
                .AddReturn(Constants.ServiceProps.PropTotalChildFolders)
                .AddReturn(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropParentId)
                // Inputs
                .AddInput(Constants.ServiceProps.PropDisplayName);
            // This YesNo parameter defaults to false and is read only on the Graph path of
            // GetFolders. The Exchange path always searches the whole tree, because BuildView sets
            // deep traversal.
            m.CreateParameter(Constants.ServiceParams.MSGraphSubIncl, Constants.ServiceParams.MSGraphSubInclDisplay, SoType.YesNo, false);

            // Load method
            m = SoFactory.CreateMethod(
                FolderMethod.Load,
                CommonNameOf.MethodLoad,
                MethodType.Read,
                String.Empty);
            root.Methods.Create(m);
            // Inputs
            m.AddInput(Constants.ServiceProps.PropId, true);
            // Returns
            m
                // Microsoft.Exchange.WebServices.Data.FolderSchema
                .AddReturn(Constants.ServiceProps.PropName)     // WellKnownFolderName
                .AddReturn(Constants.ServiceProps.PropDisplayName)
                .AddReturn(Constants.ServiceProps.PropClass)    // FolderClass
                .AddReturn(Constants.ServiceProps.PropTotalUnread)
                .AddReturn(Constants.ServiceProps.PropTotalItems)
                .AddReturn(Constants.ServiceProps.PropTotalChildFolders)
                .AddReturn(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropParentId);

            // Delete method
            m = SoFactory.CreateMethod(
                FolderMethod.Delete,
                CommonNameOf.MethodDelete,
                MethodType.Delete,
                String.Empty);
            root.Methods.Create(m);
            // Inputs
            m.AddInput(Constants.ServiceProps.PropId, true);

            // Rename method
            m = SoFactory.CreateMethod(
                FolderMethod.Rename,
                CommonNameOf.MethodRename,
                MethodType.Update,
                String.Empty);
            root.Methods.Create(m);
            // Inputs
            m
                .AddInput(Constants.ServiceProps.PropId, true)
                .AddInput(Constants.ServiceProps.PropDisplayName, true);

            // The root is added to the instance only after all of its methods are built.
            serviceInstance.ServiceObjects.Create(root);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            // The base call must run first: it sets ExecutingServiceObject and ExecutingMethod,
            // which the switch and every helper read. It also supplies the table that List, Load
            // and Create fill.
            DataTable resultTable = base.Execute(serviceObject);

            // Double-checked test: the common case skips the lock. The second test inside the lock
            // stops a thread that waited on the lock from adding the same map entries again after
            // another thread finished.
            if (!FolderServiceObject._isMapPopulated)
            {
                // load outside the lock to get monitor for the lock in a non locked state
                lock (_lock)
                {
                    if (!FolderServiceObject._isMapPopulated)
                    {
                        InjectPropertyMap();
                    }
                }
            }

            // Delete and Rename add no rows, so the table is returned as the base built it. A
            // member with no case here also returns it without any folder call.
            switch (ExecutingMethod)
            {
                case FolderMethod.List:
                    GetFolders(resultTable);
                    break;
                case FolderMethod.Load:
                    GetFolder(resultTable);
                    break;
                case FolderMethod.Create:
                    CreateFolder(resultTable);
                    break;
                case FolderMethod.Delete:
                    DeleteFolder();
                    break;
                case FolderMethod.Rename:
                    RenameFolder();
                    break;
            }

            return resultTable;
        }

        private void GetFolders(DataTable resultTable)
        {
            if (ServiceSettings.IsMSGraph)
            {
                // get the values for the inputs to the method
                string displayName = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropDisplayName);
                // GetBool yields a nullable value; GetValueOrDefault below turns an unset
                // parameter into false, so subfolders are left out unless asked for.
                bool? includeSubFolders = ExecutingServiceObject.Methods[0].GetBool(Constants.ServiceParams.MSGraphSubIncl);
                int pageSize = (null != ServiceSettings) ? ServiceSettings.PageSize : 1;

                List<Microsoft.Graph.Entity> folders = MSGraphClient.GetFolders(displayName, pageSize, includeSubFolders.GetValueOrDefault());

                if (folders.Any())
                {
                    _mgmapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], folders, false);
                }
            }
            else
            {
                // determine the search filter to use to retrieve items
                // as well as to always remove folders marked as hidden beyond the filters of returned props
                // see: http://msdn.microsoft.com/en-us/library/microsoft.exchange.webservices.data.folderschema.ishidden.aspx
                SearchFilter.SearchFilterCollection filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                // This condition is added before any input filter, so it applies even when the
                // caller supplies no inputs. Because the collection uses And, every input filter
                // further narrows the result.
                ExtendedPropertyDefinition propIsHidden = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
                filter.Add((new SearchFilter.IsEqualTo(propIsHidden, false)));
                // add filters from inputs if any
                List<SearchFilter> inputFilters = _mapper.GetInputFilters(ExecutingServiceObject.Methods[0]);
                if (inputFilters != null && inputFilters.Any())
                {
                    foreach (var sf in inputFilters)
                    {
                        filter.Add(sf);
                    }
                }

                // put together a collection of folder objects
                List<Folder> folders = this.ExchangeClient.GetFolders(filter, BuildView()).ToList();

                // if any folder objects were retreived build up the structure to return them
                if (folders.Any())
                {
                    _mapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], folders);
                }
            }
        }

        private void GetFolder(DataTable resultTable)
        {
            string id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);
            // Null, empty and whitespace-only ids are rejected here, before either client is
            // called.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new BrokerException("Must specify a valid folder id");
            }

            if (ServiceSettings.IsMSGraph)
            {

                Microsoft.Graph.MailFolder folder = MSGraphClient.GetFolder(id);

                if (null != folder)
                {
                    _mgmapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], folder, false);
                }
            }
            else
            {
                // create a propset of the return properties as defined on the service object
                PropertySet folderPropertySet = new PropertySet(BasePropertySet.IdOnly);
                List<PropertyDefinitionBase> definitions = _mapper.GetReturnPropertyDefinitions(ExecutingServiceObject.Methods[0]);
                if (definitions.Any())
                {
                    folderPropertySet.AddRange(definitions);
                }

                // put together a folder object
                Folder folder = this.ExchangeClient.GetFolder(id, folderPropertySet);

                // A null folder leaves the result table without rows instead of raising an error
                // here.
                if (null != folder)
                {
                    _mapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], folder);
                }
            }
        }

        private void CreateFolder(DataTable resultTable)
        {
            // get the values for the inputs to the method
            string id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropParentId);
            string displayName = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropDisplayName);

            string newFolderId;
            if (ServiceSettings.IsMSGraph)
            {
                // Both clients take the display name first and the parent id second and return the
                // new folder's id as a string.
                newFolderId = MSGraphClient.CreateFolder(displayName, id);
            }
            else
            {
                newFolderId = this.ExchangeClient.CreateFolder(displayName, id);
            }

            // Create always yields exactly one row, holding only the new id, which matches the
            // single return declared for Create in DescribeSchema.
            DataRow dr = resultTable.NewRow();
            dr.SetValue(Constants.ServiceProps.PropId, newFolderId);
            resultTable.Rows.Add(dr);
        }

        private void DeleteFolder()
        {
            // get the values for the inputs to the method
            string id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.DeleteFolder(id);
            }
            else
            {
                this.ExchangeClient.DeleteFolder(id);
            }
        }

        private void RenameFolder()
        {
            // get the values for the inputs to the method
            string id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);
            string displayName = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropDisplayName);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.RenameFolder(id, displayName);
            }
            else
            {
                this.ExchangeClient.RenameFolder(id, displayName);
            }
        }

        /// <summary>
        /// Fills the Exchange map and the Graph map with the same prefixed keys, so one service
        /// object definition works with either client. The flag is set only after every entry has
        /// been added.
        /// </summary>
        private void InjectPropertyMap()
        {
            // "Microsoft.Exchange.WebServices.Data.FolderSchema"
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(FolderSchema.Id));
            // The second argument builds a filter from an input value by converting it to text and
            // matching it as a substring of the folder display name, rather than as an exact
            // match.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayName, PropertyMapInfo.Create(FolderSchema.DisplayName, o => new SearchFilter.ContainsSubstring(FolderSchema.DisplayName, o.ToString())));
            _mapper.PropertyMap.Add(
                MapperPrefix + Constants.ServiceProps.PropName,
                PropertyMapInfo.Create(FolderSchema.WellKnownFolderName));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropClass, PropertyMapInfo.Create(FolderSchema.FolderClass));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropParentId, PropertyMapInfo.Create(FolderSchema.ParentFolderId));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalItems, PropertyMapInfo.Create(FolderSchema.TotalCount));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalUnread, PropertyMapInfo.Create(FolderSchema.UnreadCount));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalChildFolders, PropertyMapInfo.Create(FolderSchema.ChildFolderCount));
            // ms graph
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(FolderSchema.Id));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDisplayName, PropertyMapInfo.Create(FolderSchema.DisplayName));
            // In the Graph map, the Name property is produced by passing a string value through
            // GetWellKnownFolderNameFromDisplayName instead of being read directly.
            _mgmapper.PropertyMap.Add(
                MapperPrefix + Constants.ServiceProps.PropName,
                PropertyMapInfo.Create<string>(FolderSchema.WellKnownFolderName, GetWellKnownFolderNameFromDisplayName));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropClass, PropertyMapInfo.Create(FolderSchema.FolderClass));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropParentId, PropertyMapInfo.Create(FolderSchema.ParentFolderId));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalItems, PropertyMapInfo.Create(FolderSchema.TotalCount));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalUnread, PropertyMapInfo.Create(FolderSchema.UnreadCount));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalChildFolders, PropertyMapInfo.Create(FolderSchema.ChildFolderCount));
            
            _isMapPopulated = true;
        }

        /// <summary>
        /// Returns a boxed WellKnownFolderName when the text parses as one, otherwise null.
        /// Enum.TryParse without the ignore-case flag is case-sensitive, so "Inbox" maps to
        /// WellKnownFolderName.Inbox while "inbox" returns null. Null and empty input return null
        /// without parsing.
        /// </summary>
        private static object GetWellKnownFolderNameFromDisplayName(string displayName)
        {
            // try maping the display name to a known folder
            WellKnownFolderName wellKnownFolderName;
            if (!String.IsNullOrEmpty(displayName) && Enum.TryParse(displayName, out wellKnownFolderName))
            {
                return wellKnownFolderName;
            }

            return null;
        }

        /// <summary>
        /// Using the return properties set to build up a folder view to query against
        /// </summary>
        private FolderView BuildView()
        {
            // PageSize caps the number of folders per request; for example, a PageSize of 100
            // returns at most 100 folders from this single view.
            FolderView view = new FolderView(ServiceSettings.PageSize);
            // The property set starts as id-only and then receives only the mapped return
            // definitions, the same way GetFolder builds its set.
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            // Deep traversal includes every descendant folder, not only the direct children of the
            // root being searched.
            view.Traversal = FolderTraversal.Deep;

            // add any requested return properties
            foreach (string p in this.ExecutingServiceObject.Methods[0].ReturnProperties)
            {
                PropertyMapInfo pmi;
                // Return names without an entry under this prefix are skipped, so an unmapped
                // return simply is not requested from the server.
                if (_mapper.PropertyMap.TryGetValue(MapperPrefix + p, out pmi))
                {
                    view.PropertySet.Add(pmi.PropertyDefinition);
                }
            }

            return view;
        }
    }
}
