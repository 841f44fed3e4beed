/*
 * Keeps the single service instance that an execution block of a smart method calls, and replaces
 * it through import from a matching service object. The instance is created the first time the
 * ServiceInstance getter reads it. It is disposed together with the block and is saved through
 * OnSave/OnLoad or through XML. All three Import overloads end in Import(ServiceObject), which
 * checks the source and then builds a fresh instance. The clearing methods and Import only ever
 * touch the first service object and that object's first method.
 */
using System;
using System.Dynamic;

namespace SourceCode.SmartObjects.Authoring {
    public class ExecutionBlock : PersistableContainerObjectXmlTextSerializable {
        /// <summary>
        /// Backing field for the lazily created instance. It stays null until the getter first
        /// runs, so OnSave can skip saving a block whose instance was never touched.
        /// </summary>
        ServiceInstance _serviceInstance;

        internal ExecutionBlock()
        {            
            // Blocks come only from inside this assembly and are marked as not publicly creatable.
            IsPublicCreatable = false;
        }

        /// <summary>
        /// Returns early on a repeated call. The owned instance is disposed only when disposing is
        /// true, but the reference is dropped on both paths before the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(IsDisposed)
                return;
            
            if(disposing) {
                if(_serviceInstance != null)
                    _serviceInstance.Dispose();
            }

            _serviceInstance = null;

            base.Dispose(disposing);
        }

        public ServiceInstance ServiceInstance {
            // The getter never returns null, because the first read creates an instance owned by
            // this block.
            get {
                if(_serviceInstance == null)
                    _serviceInstance = new ServiceInstance(this);

                return _serviceInstance;
            }
            internal set {
                // Goes through OnNotifyPropertyChanged with a ref to the field, so the assignment
                // and change notification happen together.
                OnNotifyPropertyChanged(nameof(ServiceInstance), ref _serviceInstance, value);
            }
        }

        /// <summary>
        /// Null when the container is not a SmartMethodDefinition.
        /// </summary>
        public SmartMethodDefinition SmartMethodDefinition => Container as SmartMethodDefinition;

        /// <summary>
        /// The sibling collection this block belongs to, or null when there is no owning method
        /// definition.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList => SmartMethodDefinition?.ExecutionBlocks;

        public void ClearMappings()
        {
            /// First, make sure the collection is not null.
            if(ServiceInstance.ServiceObjects[0].Properties != null)
            {
                /// Remove all items one by one from the collection.
                int cnt = ServiceInstance.ServiceObjects[0].Properties.Count;

                // The count is read once before the loop because each RemoveAt(0) shrinks the
                // collection. With 3 items, three removals at index 0 empty it.
                for (int i=0; i< cnt; i++)
                {
                    ServiceInstance.ServiceObjects[0].Properties.RemoveAt(0);
                }
                /// Do the same to all other Collections of the SmartObject
                cnt =ServiceInstance.ServiceObjects[0].Methods[0].InputProperties.Count;

                for (int i=0; i<cnt;i++)
                {
                    ServiceInstance.ServiceObjects[0].Methods[0].InputProperties.RemoveAt(0);
                }

                cnt = ServiceInstance.ServiceObjects[0].Methods[0].ReturnProperties.Count;
                for (int i=0; i<cnt;i++)
                {
                    ServiceInstance.ServiceObjects[0].Methods[0].ReturnProperties.RemoveAt(0);
                }

                cnt = ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count;

                for (int i=0; i<cnt;i++)
                {
                    ServiceInstance.ServiceObjects[0].Methods[0].Parameters.RemoveAt(0);
                }

                cnt = ServiceInstance.ServiceObjects[0].Methods[0].Validation.RequiredProperties.Count;

                for (int i=0; i<cnt;i++)
                {
                    ServiceInstance.ServiceObjects[0].Methods[0].Validation.RequiredProperties.RemoveAt(0);
                }
                
            }
        }

        /// <summary>
        /// First checks that the source has a typed instance of the same service type, then checks
        /// that its signature fits the current object, and only then rebuilds.
        /// </summary>
        public void Import(ServiceObject serviceObject) {
            //Validation
            //The Source Service Object for the import must be valid
            if(serviceObject.ServiceInstance == null)
                throw new Exception(Properties.Resources.ErrorCannotImportServiceObject);
            if(string.IsNullOrEmpty(serviceObject.ServiceInstance.ServiceType))
                throw new Exception(Properties.Resources.ErrorTypeNotSet);

            //The source Service Object must be the same type as the one currently being used
            if(ServiceInstance.ServiceType != serviceObject.ServiceInstance.ServiceType)
                throw new ImportException(new ImportExceptionData { Item = Properties.Resources.InfoServiceInstance, Description = string.Format(Properties.Resources.ErrorServiceInstanceMisMatch, serviceObject.ServiceInstance.ServiceType, ServiceInstance.ServiceType), Reason = Properties.Resources.InfoServiceInstanceMisMatch });

            var importExceptionData = new ImportExceptionData();
            var sourceServiceObject = ServiceInstance.ServiceObjects[0];
            // CompareLeastFit fills importExceptionData with the details of any mismatch, and
            // those details are thrown when the check fails.
            if(!sourceServiceObject.CompareLeastFit(serviceObject, importExceptionData))
                throw new ImportException(Properties.Resources.ErrorCannotImportObjSignitureNoMatch, importExceptionData);

            //Import Action
            //Perform import action

            var index = SmartMethodDefinition.ExecutionBlocks.GetIndexByName(Name);

            // The new instance takes the source's name, guid, service type and cloned metadata,
            // but its owner is this block.
            var repairedServiceInstance = new ServiceInstance(this) {
                Name = serviceObject.ServiceInstance.Name
            };

            repairedServiceInstance.SetGuid(serviceObject.ServiceInstance.Guid);
            repairedServiceInstance.ServiceType = serviceObject.ServiceInstance.ServiceType;
            repairedServiceInstance.Metadata = serviceObject.ServiceInstance.Metadata.Clone<MetaDataDefinition>();

            var sourceMethod = sourceServiceObject.Methods[0];

            // Seeds the new instance with one service object whose method comes from the current
            // block's first method.
            repairedServiceInstance.AddNewServiceObject(sourceMethod);

            var repairedMethod = repairedServiceInstance.ServiceObjects[0].Methods[0];
            
            // Loops over the current block's properties, not the incoming ones. A name that the
            // incoming object lacks is skipped. A property is kept only if it already had a map,
            // with its definition cloned from the incoming object and its map cloned from the
            // current one.
            foreach (ServiceObjectProperty property in sourceServiceObject.Properties)
            {
                var indx = serviceObject.Properties.GetIndexByName(property.Name);

                if (indx == -1) continue;

                var repairedProperty = (ServiceObjectProperty)serviceObject.Properties[indx].Clone();

                if (property.Map != null)
                {
                    var repairedmap = property.Map.Clone<Mapping>();

                    repairedProperty.Map = repairedmap;

                    repairedServiceInstance.ServiceObjects[0].Properties.Add(repairedProperty);

                    // Membership in the required, input and return lists is copied by name from
                    // the current method.
                    if (sourceMethod.Validation.RequiredProperties.GetItemIndexByName(repairedProperty.Name) != -1)
                        repairedMethod.Validation.RequiredProperties.Add(repairedProperty);
                    if (sourceMethod.InputProperties.GetItemIndexByName(repairedProperty.Name) != -1)
                        repairedMethod.InputProperties.Add(repairedProperty);
                    if (sourceMethod.ReturnProperties.GetItemIndexByName(repairedProperty.Name) != -1)
                        repairedMethod.ReturnProperties.Add(repairedProperty);

                    // Clones the incoming method's parameters. This sits inside the
                    // mapped-property branch, so it runs only when at least one mapped property
                    // matched.
                    if (serviceObject.Methods[0].Parameters.Count > 0)
                        foreach (ServiceObjectMethodParameter item in serviceObject.Methods[0].Parameters)
                            repairedMethod.Parameters.Add(item.Clone<ServiceObjectMethodParameter>());
                }
            }

            // Assigned through the setter so the replacement raises the property-change
            // notification.
            ServiceInstance = repairedServiceInstance;
        }

        public void Import(ServiceInstance serviceInstance) {
            // Finds the incoming object with the same name as the current first service object. A
            // result of -1 means there is no counterpart, and an error is thrown.
            var index = serviceInstance.ServiceObjects.GetItemIndex(ServiceInstance.ServiceObjects[0].Name);
            if(index == -1)
                throw new ImportException(new ImportExceptionData
                {
                    Item = Properties.Resources.InfoServiceObject,
                    Description = string.Format(Properties.Resources.ErrorSvcObjectNotFoundInCollection, ServiceInstance.ServiceObjects[0].Name),
                    Reason = Properties.Resources.InfoServiceObjectMisMatch
                });

            Import(serviceInstance.ServiceObjects[index]);
        }

        public void Import(ServiceExplorer serviceExplorer) {
            foreach (Service service in serviceExplorer.Services) {
                foreach (ServiceInstance serviceInstance in service.ServiceInstances) {
                    // Only instances whose service type equals the current one are searched.
                    if (serviceInstance.ServiceType == ServiceInstance.ServiceType) {
                        foreach (ServiceObject serviceObject in serviceInstance.ServiceObjects) {
                            try
                            {
                                if (serviceObject.Name == ServiceInstance.ServiceObjects[0].Name)
                                {
                                    // The first object with the same name that imports without
                                    // error ends the search.
                                    Import(serviceObject);
                                    return;
                                }
                            }
                            // ReSharper disable once EmptyGeneralCatchClause
                            catch
                            { }
                        }
                    }
                }
            }
            throw new ImportException(new ImportExceptionData
            {
                Item = Properties.Resources.CategoryServiceExplorer,
                Description = Properties.Resources.ErrorMapServiceObjectMethodParameter,
                Reason = Properties.Resources.ReasonServiceObjectMatch
            });
        }

        /// <summary>
        /// Removes the whole property by name from the first service object. A name that is not
        /// found is ignored.
        /// </summary>
        public void ClearPropertyMapping(string propertyName) {
            if (ServiceInstance != null && ServiceInstance.ServiceObjects[0] != null) {
                var propertyCollection = ServiceInstance.ServiceObjects[0].Properties;
                if (propertyCollection != null) {
                    var index = propertyCollection.GetIndexByName(propertyName);
                    if (index != -1)
                    {
                        propertyCollection.RemoveAt(index);
                    }
                }
            }
        }

        public void ClearParameterMapping(string parameterName) {
            if (ServiceInstance == null)
                return;

            // Works on the first method only and removes the named parameter from it.
            var method = ServiceInstance.ServiceObjects[0].Methods[0];
            if (method != null) {
                method.Parameters.Remove(parameterName);
            }
        }

        /// <summary>
        /// Writes the instance only if it was created, then marks the block as unmodified after
        /// saving.
        /// </summary>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            
            if(_serviceInstance != null)
                content.SetProperty(nameof(ServiceInstance), _serviceInstance);
            
            SetModified(false);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            // Loads into the instance returned by the getter, which creates one if needed.
            if(content.HasProperty(nameof(ServiceInstance)))
                content.GetPropertyAsPersistableObject(nameof(ServiceInstance), ServiceInstance);
            
            SetModified(false);
        }

        #region IXmlTextSerializable Members

        public override void ReadXml(System.Xml.XmlTextReader reader) {
            // Reads only when the reader is at a "serviceinstance" element. The block name comes
            // from its "execblock" attribute, and anything else leaves the block unchanged.
            if (reader.IsStartElement("serviceinstance"))
            {
                Name = reader.GetAttribute("execblock");
                ServiceInstance.ReadXml(reader);
            }
        }

        public override void WriteXml(System.Xml.XmlTextWriter writer) {
            // Delegates entirely to the instance, which the getter creates if it does not exist
            // yet.
            ServiceInstance.WriteXml(writer);
        }

        #endregion IXmlTextSerializable Members
    }
}
