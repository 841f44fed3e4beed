using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// SmartMethodDefinition class
    /// </summary>
    public class SmartMethodDefinition : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Fields

        private MethodDefinitionType _type;
        private TransactionType _transaction;
        /// <summary>
        /// Starts at -1 so the first block mapped gets the name "0"; OnSave omits the number while
        /// it is still -1.
        /// </summary>
        private int _lastExecutionBlockNumber = -1;
        private bool _inConsistent;
        private MetaDataDefinition _metadata;
        private ExecutionBlockCollection _executionBlocks;
        private ServiceJoinDetails _joinDetails;
        private SmartMethodParameterDefinitionCollection _parameters;

        #endregion Fields
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartMethodDefinition()
        {
            _type = MethodDefinitionType.create;
            _transaction =TransactionType.Continue;
        }
        #endregion
        #region Disposable
        /// <summary>
        /// Disposes of the resources (other than memory) used by the <see cref="SmartMethodDefinition"/>.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                // dispose managed objects
                if (_metadata != null)
                    _metadata.Dispose();
                if (_executionBlocks != null)
                    _executionBlocks.Dispose();
                if (_joinDetails != null)
                    _joinDetails.Dispose();
                if (_parameters != null)
                    _parameters.Dispose();
            }
            // Explicitly set root references to null to expressly tell the GarbageCollector 
            // that the resources have been disposed of and its ok to release the memory allocated for them. 
            _metadata = null;
            _executionBlocks = null;
            _joinDetails = null;
            _parameters = null;

            // call base dispose
            // let base clean up
            base.Dispose(disposing);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Type
        /// </summary>
        public MethodDefinitionType Type
        {
            get
            {
                return _type;
            }
            set
            {
                OnNotifyPropertyChanged<MethodDefinitionType>("Type", ref _type, value);
            }
        }

        /// <summary>
        /// Transaction
        /// </summary>
        public TransactionType Transaction
        {
            get
            {
                return _transaction;
            }
            set
            {
                OnNotifyPropertyChanged<TransactionType>("Transaction", ref _transaction, value);
            }
        }

        /// <summary>
        /// Inconsistent. Valid TRUE or FALSE.  Default value is False
        /// </summary>
        public bool Inconsistent
        {
            get
            {
                // The getter always recomputes from the execution blocks, so the value stored by
                // the setter is only read back by OnSave, not by this getter.
                foreach (ExecutionBlock block in ExecutionBlocks)
                {
                    if (block.ServiceInstance.Inconsistent)
                    {
                        return true;
                    }
                }

                return false;
            }
            set
            {
                // Setting this stores the flag for persistence only; a block-level inconsistency
                // still makes the getter return true after it is set to false.
                OnNotifyPropertyChanged<bool>("Inconsistent", ref _inConsistent, value);
            }
        }

        /// <summary>
        /// Metadata
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get
            {
                if (_metadata == null)
                    _metadata = new MetaDataDefinition(this);
                return _metadata;
            }
            private set
            {
                OnNotifyPropertyChanged<MetaDataDefinition>("Metadata", ref _metadata, value);
            }
        }

        /// <summary>
        /// ExecutionBlocks
        /// </summary>
        public ExecutionBlockCollection ExecutionBlocks
        {
            get
            {
                if (_executionBlocks == null)
                    _executionBlocks = new ExecutionBlockCollection(this);
                return _executionBlocks;
            }
        }

        /// <summary>
        /// ServiceJoinDetails
        /// </summary>
        public ServiceJoinDetails JoinDetails
        {
            get
            {
                if (_joinDetails == null)
                    _joinDetails = new ServiceJoinDetails(this);
                return _joinDetails;
            }
            private set
            {
                // A join details object built for another method is re-parented here so its back
                // reference always points at the method that owns it.
                if (value != null && value.ParentMethodDefinition != this)
                {
                    value.ParentMethodDefinition = this;
                }
                OnNotifyPropertyChanged<ServiceJoinDetails>("JoinDetails", ref _joinDetails, value);
            }
        }

        /// <summary>
        /// Parameters
        /// </summary>
        public SmartMethodParameterDefinitionCollection Parameters
        {
            get
            {
                if (_parameters == null)
                    _parameters = new SmartMethodParameterDefinitionCollection(this);
                return _parameters;
            }
        }

        /// <summary>
        /// SmartObjectDefinition
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            get
            {
                // Null while the method is not held by a SmartObjectDefinition; the name-clash
                // check and default-method updates are then skipped.
                return Container as SmartObjectDefinition;
            }
        }

        /// <summary>
        /// Last Execution Block Number (for naming purposes)
        /// </summary>
        internal int LastExecutionBlockNumber
        {
            get
            {
                return _lastExecutionBlockNumber;
            }
            set
            {
                OnNotifyPropertyChanged<int>("LastExecutionBlockNumber", ref _lastExecutionBlockNumber, value);
            }
        }

        /// <summary>
        /// Gets an array of service object properties from the execution block collection
        /// </summary>
        internal ServiceObjectProperty[] ServiceObjectProperties
        {
            get
            {
                ArrayList list = new ArrayList();
                foreach (ExecutionBlock exb in ExecutionBlocks)
                {
                    ServiceObjectCollection svos = exb.ServiceInstance.ServiceObjects;
                    foreach (ServiceObject svo in svos)
                    {
                        ServiceObjectPropertyCollection propcol = svo.Properties;
                        foreach (ServiceObjectProperty prop in propcol)
                        {
                            list.Add(prop);
                        }
                    }
                }

                var props = (ServiceObjectProperty[])list.ToArray(typeof(ServiceObjectProperty));
                list = null;
                return props;
            }
        }

        /// <summary>
        /// Gets an array of service object method params from the collection of execution blocks
        /// </summary>
        internal ServiceObjectMethodParameter[] ServiceObjectMethodParameters
        {
            get
            {
                ArrayList list = new ArrayList();
                foreach (ExecutionBlock exb in ExecutionBlocks)
                {
                    ServiceObjectCollection svos = exb.ServiceInstance.ServiceObjects;
                    foreach (ServiceObject svo in svos)
                    {
                        ServiceObjectMethodCollection mc = svo.Methods;
                        foreach (ServiceObjectMethod method in mc)
                        {
                            ServiceObjectMethodParameterCollection pc = method.Parameters;
                            foreach (ServiceObjectMethodParameter param in pc)
                            {
                                list.Add(param);
                            }
                        }
                    }
                }

                var parameters = (ServiceObjectMethodParameter[])list.ToArray(typeof(ServiceObjectMethodParameter));
                list = null;
                return parameters;
            }
        }

        /// <summary>
        /// ContainedList
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Sibling methods of the parent object form the contained list; with no parent
                // there is none.
                if (SmartObjectDefinition != null)
                    return SmartObjectDefinition.Methods;
                return null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Remaps the existing execution blocks ServiceInstance with a different version of ServiceObject. 
        /// Use cautiously only used in the case of upgrades until we have mapping defaults implemented
        /// </summary>
        /// <param name="executionBlock">The execution block which needs to be remapped with a different version of the serviceObject</param>
        /// <param name="serviceObjectVersion">The version of the ServiceObject</param>
        public void Remap(ExecutionBlock executionBlock, string serviceObjectVersion)
        {
            ExecutionBlock exb;
            try
            {
                // Any lookup failure is rethrown as the not-exist error, so the caller never sees
                // the indexer's own exception type.
                exb = ExecutionBlocks[executionBlock.Name];
            }
            catch
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorExecutionBlockNotExist, executionBlock.Name));
            }

            try
            {
                // Only the first service object of the block is re-versioned; each block is built
                // around one service object.
                exb.ServiceInstance.ServiceObjects[0].Version = serviceObjectVersion;
            }
            catch
            {
                // A block with no service objects lands here as well as any failure in the version
                // setter.
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcObjectNotFoundInCollection, "Index 0 "));
            }
        }

        /// <summary>
        /// Maps a service object method to a new execution block
        /// </summary>
        /// <param name="serviceObjectMethod">The source.ServiceObjects.ServiceObjectMethod method to map to</param>
        /// <returns>The name of the execution block created</returns>
        public string Map(ServiceObjectMethod serviceObjectMethod)
        {
            return Map(serviceObjectMethod, string.Empty);
        }

        /// <summary>
        /// Maps a service object method to an execution block
        /// </summary>
        /// <param name="serviceObjectMethod">The ServiceObjectMethod to map to</param>
        /// <param name="executionBlockName">The name of the execution block to create or to map to</param>
        /// <returns>The name of the execution block created</returns>
        public string Map(ServiceObjectMethod serviceObjectMethod, string executionBlockName)
        {
            ExecutionBlock exb;
            ServiceInstance svi = new ServiceInstance();
            // An empty or unknown block name gives -1 here, so a new block is created and the
            // given name is ignored; an existing name returns that block unchanged without mapping
            // the method again.
            int index = ExecutionBlocks.GetIndexByName(executionBlockName);

            if (index == -1)
            {
                ServiceInstance sourceSvc = serviceObjectMethod.ServiceObject.ServiceInstance;

                int temp;
                // The number is bumped before use and never reused, so removing a block leaves a
                // gap rather than handing its name to the next mapped block.
                int name = temp = ++LastExecutionBlockNumber;

                exb = new ExecutionBlock();
                exb.Name = name.ToString();

                svi.Name = sourceSvc.Name;
                svi.Guid = sourceSvc.Guid;
                svi.ServiceType = sourceSvc.ServiceType;


                // Metadata is cloned so the block's copy of the service instance can change
                // without touching the source service instance.
                svi.Metadata = sourceSvc.Metadata.Clone<MetaDataDefinition>();
                exb.ServiceInstance = svi;
                exb.ServiceInstance.AddNewServiceObject(serviceObjectMethod);

                ExecutionBlocks.Add(exb);

            }
            else
            {
                exb = ExecutionBlocks[index];
            }

            return exb.Name;
        }

        /// <summary>
        /// Maps a methods service object property to an execution block parameter
        /// </summary>
        /// <param name="serviceObjectProperty">The service object property to be mapped</param>
        /// <param name="parameter">The execution block parameter to be mapped</param>
        /// <param name="executionBlockName">The execution block name</param>
        public void MapParameter(ServiceObjectProperty serviceObjectProperty, SmartMethodParameterDefinition parameter, string executionBlockName)
        {
            SmartMethodParameterDefinition mtdParam;

            // add parameter to parameters collection
            if (Parameters.Count > 0)
            {
                if (Parameters.GetIndexByName(parameter.Name) != -1)
                {
                    mtdParam = Parameters[parameter.Name];
                }
                else
                {
                    mtdParam = parameter.Clone<SmartMethodParameterDefinition>();
                    Parameters.Add(mtdParam);
                }
            }
            else
            {
                mtdParam = parameter.Clone<SmartMethodParameterDefinition>();
                Parameters.Add(mtdParam);
            }

            // validate mapping
            if (ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
            }
            ServiceObject mappedServiceObject = ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            ServiceObject svoParent = serviceObjectProperty.ServiceObject; // of a svoProp, there can only be one ServiceObject per ServiceObjectProperty
            // Matching is by service object name only, so a property from a different service
            // object with the same name passes this check.
            if (mappedServiceObject.Name != svoParent.Name)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, serviceObjectProperty.Name));
            }

            // clone object (setting mapping provisions an XmlServiceObjectProperty instead of a plain ServiceObjectProperty)
            ServiceObjectProperty sop = (ServiceObjectProperty)serviceObjectProperty.Clone();

            // having to explicitly make it as mapped
            Mapping mapping = new Mapping();
            sop.Map = mapping;
            sop.Map.Name = mtdParam.Name;
            sop.Map.MappingType = PropertyMappingType.Parameter;
            sop.HasMapping = true;
            // Xml properties also carry the mapping in their Mappings list, pointed at the root so
            // the whole value feeds the parameter.
            if (sop is XmlServiceObjectProperty)
            {
                ((XmlServiceObjectProperty)sop).Mappings.Add(mapping);

                // defining the xpath; set to root '.' value
                mapping.XPath = ".";
            }

            // adding the serviceobjectprop to the corresponding process service object
            mappedServiceObject.Properties.Add(sop);

            // getting method (assumes, when dragging (mapping), we drag into the last executionblock dropped
            ServiceObjectMethod mappedServiceObjectMethod = mappedServiceObject.Methods[0];

            ServiceObjectMethod originalServiceObjectMethod = svoParent.Methods[mappedServiceObjectMethod.Name];
            // adding the serviceobjectprop to the method attributes

            // required properties
            if (originalServiceObjectMethod.Validation.RequiredProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.Validation.RequiredProperties.Add(sop);
            }

            // input properties
            if (originalServiceObjectMethod.InputProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.InputProperties.Add(sop);
            }

            // return properties
            if (originalServiceObjectMethod.ReturnProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.ReturnProperties.Add(sop);
            }
        }

        /// <summary>
        ///  Maps a service object property for a specific xmlFragment/executionBlock
        /// </summary>
        /// <param name="serviceObjectProperty">The service object property to be mapped</param>
        /// <param name="xpath">The xpath to the xmlfragment element</param>
        /// <param name="parameter">The parameter to be mapped</param>
        /// <param name="executionBlockName">The name of the execution block this is for</param>
        public void MapXmlParameter(XmlServiceObjectProperty serviceObjectProperty, string xpath, SmartMethodParameterDefinition parameter, string executionBlockName)
        {
            SmartMethodParameterDefinition mtdParam;

            // add parameter to parameters collection
            if (Parameters.Count > 0)
            {
                if (Parameters.GetIndexByName(parameter.Name) != -1)
                {
                    mtdParam = Parameters[parameter.Name];
                }
                else
                {
                    mtdParam = parameter.Clone<SmartMethodParameterDefinition>();
                    Parameters.Add(mtdParam);
                }
            }
            else
            {
                mtdParam = parameter.Clone<SmartMethodParameterDefinition>();
                Parameters.Add(mtdParam);
            }

            // validate mapping
            if (ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
            }

            ServiceObject mappedServiceObject = ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            ServiceObject svoParent = serviceObjectProperty.ServiceObject; // of a svoProp, there can only be one ServiceObject per ServiceObjectProperty

            if (mappedServiceObject.Name != svoParent.Name)
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, serviceObjectProperty.Name));

            // clone object (setting mapping provisions an XmlServiceObjectProperty instead of a plain serviceobjectPro
            XmlServiceObjectProperty sop = (XmlServiceObjectProperty)serviceObjectProperty.Clone();

            // having to explicitly make it as mapped
            Mapping mapping = new Mapping();
            mapping.Name = mtdParam.Name;
            mapping.MappingType = PropertyMappingType.Parameter;
            mapping.XPath = xpath;//direct mapping

            // remove the any existing mappings to the same xpath
            // this is a howto map the same item multiple times to different parameters
            List<Mapping> mToRemove = new List<Mapping>();
            foreach (Mapping mp in sop.Mappings)
            {
                if (mp.XPath == xpath)
                {
                    mToRemove.Add(mp);
                }
            }
            foreach (Mapping mtR in mToRemove)
            {
                sop.Mappings.Remove(mtR);
            }

            sop.Mappings.Add(mapping);
            sop.HasMapping = true;

            // adding the serviceobjectprop to the corresponding process service object
            mappedServiceObject.Properties.Add(sop);

            // getting method (assumes, when dragging (mapping), we drag into the last executionblock dropped
            ServiceObjectMethod mappedServiceObjectMethod = mappedServiceObject.Methods[0];

            ServiceObjectMethod originalServiceObjectMethod = svoParent.Methods[mappedServiceObjectMethod.Name];
            // adding the serviceobjectprop to the method attributes

            // required properties
            if (originalServiceObjectMethod.Validation.RequiredProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.Validation.RequiredProperties.Add(sop);
            }

            // input properties
            if (originalServiceObjectMethod.InputProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.InputProperties.Add(sop);
            }

            // return properties
            if (originalServiceObjectMethod.ReturnProperties.GetItemIndexByName(sop.Name) != -1)
            {
                mappedServiceObjectMethod.ReturnProperties.Add(sop);
            }
        }

        /// <summary>
        /// MapParameter
        /// </summary>
        /// <param name="serviceMethodParameter">The service object method parameter to be mapped</param>
        /// <param name="parameter">The execution block parameter to be mapped</param>
        /// <param name="executionBlockName">The execution block name</param>
        public void MapParameter(ServiceObjectMethodParameter serviceMethodParameter, SmartMethodParameterDefinition parameter, string executionBlockName)
        {
            SmartMethodParameterDefinition mtParam;

            // add parameter to parameters collection of the smart object
            if (Parameters.Count > 0)
            {
                if (Parameters.GetIndexByName(parameter.Name) != -1)
                {
                    mtParam = Parameters[parameter.Name];
                }
                else
                {
                    mtParam = parameter.Clone<SmartMethodParameterDefinition>();
                    Parameters.Add(mtParam);
                }
            }
            else
            {
                mtParam = parameter.Clone<SmartMethodParameterDefinition>();
                Parameters.Add(mtParam);
            }

            // validate mapping
            if (ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
            }
            ServiceObject mappedServiceObject = ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            ServiceObject svoParent = serviceMethodParameter.ServiceObjectMethod.ServiceObject; // of a svoProp, there can only be one ServiceObject per ServiceObjectProperty

            if (mappedServiceObject.Name != svoParent.Name)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, svoParent.Name));
            }

            // there should only be one serviceobjectmethod linked to the processwhere the service is the target
            // To support bigger process services and heterogene targets would have to iterate through Methods in this service object instance
            ServiceObjectMethod mappedServiceObjectMethod = mappedServiceObject.Methods[serviceMethodParameter.ServiceObjectMethod.Name];

            // clone object (setting mapping provisions an XmlServiceObjectMethod instead of a plain serviceobject
            ServiceObjectMethodParameter smParm;
            // An already present parameter is reused, so re-mapping overwrites its Map instead of
            // adding a duplicate.
            if (mappedServiceObjectMethod.Parameters.Contains(serviceMethodParameter.Name))
            {
                smParm = mappedServiceObjectMethod.Parameters[serviceMethodParameter.Name];
            }
            else
            {
                smParm = serviceMethodParameter.Clone<ServiceObjectMethodParameter>();
                mappedServiceObjectMethod.Parameters.Add(smParm);
            }

            // having to explicitly make it as mapped
            Mapping mapping = new Mapping();
            smParm.Map = mapping;
            smParm.Map.Name = mtParam.Name;
            smParm.Map.MappingType = PropertyMappingType.Parameter;
            smParm.HasMapping = true;
            if (smParm is XmlServiceObjectMethodParameter)
            {
                ((XmlServiceObjectMethodParameter)smParm).Mappings.Add(mapping);

                // defining the xpath; set to root '.' value
                mapping.XPath = ".";
            }
        }

        /// <summary>
        /// MapXmlParameter
        /// </summary>
        /// <param name="xmlServiceObjectMethodParameter">The service object method parameter to be mapped</param>
        /// <param name="xpath">xpath to the xml fragment</param>
        /// <param name="parameter">The execution block parameter to be mapped</param>
        /// <param name="executionBlockName">The execution block name</param>
        public void MapXmlParameter(XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter, string xpath, SmartMethodParameterDefinition parameter, string executionBlockName)
        {
            SmartMethodParameterDefinition mtParam;

            // add parameter to parameters collection of the smart object
            if (Parameters.Count > 0)
            {
                if (Parameters.GetIndexByName(parameter.Name) != -1)
                {
                    mtParam = Parameters[parameter.Name];
                }
                else
                {
                    mtParam = parameter.Clone<SmartMethodParameterDefinition>();
                    Parameters.Add(mtParam);
                }
            }
            else
            {
                mtParam = parameter.Clone<SmartMethodParameterDefinition>();
                Parameters.Add(mtParam);
            }

            // validate mapping
            if (ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
            }
            ServiceObject mappedServiceObject = ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            ServiceObject svoParent = xmlServiceObjectMethodParameter.ServiceObjectMethod.ServiceObject; // of a svoProp, there can only be one ServiceObject per ServiceObjectProperty

            if (mappedServiceObject.Name != svoParent.Name)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, svoParent.Name));
            }

            // there should only be one serviceobjectmethod linked to the processwhere the service is the target
            // To support bigger process services and heterogene targets would have to iterate through Methods in this service object instance
            ServiceObjectMethod mappedServiceObjectMethod = mappedServiceObject.Methods[xmlServiceObjectMethodParameter.ServiceObjectMethod.Name];

            // clone object (setting mapping provisions an XmlServiceObjectMethod instead of a plain serviceobject
            XmlServiceObjectMethodParameter smParm;
            if (mappedServiceObjectMethod.Parameters.Contains(xmlServiceObjectMethodParameter.Name))
            {
                smParm = (XmlServiceObjectMethodParameter)mappedServiceObjectMethod.Parameters[xmlServiceObjectMethodParameter.Name];
            }
            else
            {
                smParm = xmlServiceObjectMethodParameter.Clone<XmlServiceObjectMethodParameter>();
                mappedServiceObjectMethod.Parameters.Add(smParm);
            }

            // having to explicitly make it as mapped
            Mapping mapping = new Mapping();
            // This mapping takes the caller's parameter name, which is also the name of the
            // parameter reused or added above.
            mapping.Name = parameter.Name;
            mapping.MappingType = PropertyMappingType.Parameter;

            mapping.XPath = xpath;

            // remove the any existing mappings to the same xpath
            // this is a howto map the same item multiple times to different parameters
            List<Mapping> todelete = new List<Mapping>();
            foreach (Mapping it in smParm.Mappings)
            {
                if (it.XPath == xpath)
                {
                    todelete.Add(it);
                }

            }

            foreach (Mapping d in todelete)
            {
                smParm.Mappings.Remove(d);
            }

            smParm.Mappings.Add(mapping);
            smParm.HasMapping = true;
        }

        /// <summary>
        /// RemoveMapping
        /// </summary>
        /// <param name="serviceObjectMethod">The source.ServiceObjects.ServiceObjectMethod method to map to</param>
        public void RemoveMapping(ServiceObjectMethod serviceObjectMethod)
        {
            try
            {
                // A missing service object or instance also ends in the catch, which replaces
                // every failure with the same not-in-block error.
                var execBlock = serviceObjectMethod.ServiceObject.ServiceInstance.ExecutionBlock;
                if (execBlock != null)
                {
                    ExecutionBlocks.Remove(execBlock);
                }
                else
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, serviceObjectMethod.Name));
                }
            }
            catch
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcMethodNotInExecBlock, serviceObjectMethod.Name));
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return Metadata.DisplayName;
        }

        /// <summary>
        /// Imports this instance.
        /// </summary>
        /// <param name="serviceObject">The source.ServiceObjects.ServiceObject to load into context.</param>
        /// <param name="throwFirstException">
        /// Set to <see langword="true" /> to fail on first field; otherwise <see langword="false" /> to ignore failures.
        /// </param>
        /// <returns>
        /// A List of the imported ExecutionBlock names.
        /// </returns>
        public List<string> Import(ServiceObject serviceObject, bool throwFirstException)
        {
            var importedExecBlocks = new List<string>();
            // Each block imports the same service object; a failing block is left out of the
            // returned names unless throwFirstException rethrows.
            foreach (ExecutionBlock ex in ExecutionBlocks)
            {
                try
                {
                    ex.Import(serviceObject);
                    importedExecBlocks.Add(ex.Name);
                }
                catch
                {
                    if (throwFirstException)
                    {
                        throw;
                    }
                }
            }

            return importedExecBlocks;
        }

        /// <summary>
        /// Imports this method context to load into manager.
        /// </summary>
        /// <param name="serviceInstance">The serviceInstance to load into context.</param>
        /// <param name="throwFirstException">
        /// Set to <see langword="true" /> to fail on first field; otherwise <see langword="false" /> to ignore failures.
        /// </param>
        /// <returns>
        /// A List of the imported ExecutionBlock names.
        /// </returns>
        public List<string> Import(ServiceInstance serviceInstance, bool throwFirstException)
        {
            var importedExecBlocks = new List<string>();

            foreach (ExecutionBlock ex in ExecutionBlocks)
            {
                try
                {
                    // Blocks of another service type are skipped silently and are not reported as
                    // imported.
                    if (serviceInstance.ServiceType == ex.ServiceInstance.ServiceType)
                    {
                        // Blocks are matched to the instance's service objects by the name of the
                        // block's first service object.
                        int index = serviceInstance.ServiceObjects.GetItemIndex(ex.ServiceInstance.ServiceObjects[0].Name);
                        if (index != -1)
                        {
                            ex.Import(serviceInstance.ServiceObjects[index]);
                            importedExecBlocks.Add(ex.Name);
                        }
                        else
                        {
                            // There is no match of the method's input with the serviceObject's input values.
                            if (throwFirstException)
                            {
                                var importErrorData = new ImportExceptionData
                                {
                                    Item = Properties.Resources.InfoServiceObject,
                                    Description = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorServiceObjectNotInContext, serviceInstance.ServiceObjects[0].Name),
                                    Reason = Properties.Resources.errorSvcObjMethodInputMissMatch
                                };

                                throw new ImportException(importErrorData);
                            }
                        }
                    }
                }
                catch (ImportException e)
                {
                    if (throwFirstException)
                    {
                        // Rethrowing with "throw e" resets the stack trace to this frame.
                        throw e;
                    }
                }
            }

            return importedExecBlocks;
        }

        /// <summary>
        /// Creates a new ServiceJoinDetail object when the Service Join Types collection is cleared
        /// </summary>
        public void ClearServiceJoinDetails()
        {
            // Replacing rather than clearing gives the method a fresh join details object parented
            // to this method.
            JoinDetails = new ServiceJoinDetails(this);
        }

        /// <summary>
        /// Gets an execution block collection that have mappings to the specified service object.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns></returns>
        public ExecutionBlock[] GetExecutionBlocksForServiceObject(ServiceObject serviceObject)
        {
            return GetExecutionBlocksForServiceObject(serviceObject.Name);
        }

        /// <summary>
        /// Gets an execution block collection that have mappings to the specified service object
        /// </summary>
        /// <param name="serviceObjectName">Name of the service object.</param>
        /// <returns>An array of execution blocks found</returns>
        public ExecutionBlock[] GetExecutionBlocksForServiceObject(string serviceObjectName)
        {
            ArrayList list = new ArrayList();
            foreach (ExecutionBlock et in ExecutionBlocks)
            {
                // Only the first service object of each block is compared; a block with no service
                // objects throws here.
                if (et.ServiceInstance.ServiceObjects[0].Name == serviceObjectName)
                {
                    list.Add(et);
                }
            }

            return (ExecutionBlock[])list.ToArray(typeof(ExecutionBlock));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="content">The ISerializationInfo with which to populate the data</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each property is read only if present, so missing properties keep their constructor
            // or lazy defaults.
            if (content.HasProperty("Type"))
            {
                this.Type = (MethodDefinitionType)content.GetPropertyAsEnum("Type", typeof(MethodDefinitionType));
            }

            if (content.HasProperty("Transaction"))
            {
                Transaction = (TransactionType)content.GetPropertyAsEnum("Transaction", typeof(TransactionType));
            }

            if (content.HasProperty("Inconsistent"))
            {
                Inconsistent = content.GetPropertyAsBoolean("Inconsistent");
            }

            if (content.HasProperty("Metadata"))
            {
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            }

            if (content.HasProperty("LastExecutionBlockNumber"))
            {
                LastExecutionBlockNumber = content.GetPropertyAsInteger("LastExecutionBlockNumber");
            }

            if (content.HasProperty("ExecutionBlocks"))
            {
                content.GetListProperty("ExecutionBlocks", ExecutionBlocks);
            }

            if (content.HasProperty("JoinDetails"))
            {
                content.GetPropertyAsPersistableObject("JoinDetails", JoinDetails);
            }

            if (content.HasProperty("Parameters"))
            {
                content.GetListProperty("Parameters", Parameters);
            }

            // Loading goes through the change-notifying setters, so the modified flag is reset
            // afterwards.
            SetModified(false);

        }

        /// <summary>
        /// OnSave
        /// </summary>
        /// <param name="content">The ISerializationInfo with which to fill the data</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Always persist Type and Transaction as always have a value
            content.SetProperty("Type", this._type);
            content.SetProperty("Transaction", this._transaction);
            if (_inConsistent)
            {
                content.SetProperty("Inconsistent", _inConsistent);
            }

            if (_metadata != null) content.SetProperty("Metadata", _metadata);
            if (_lastExecutionBlockNumber != -1) content.SetProperty("LastExecutionBlockNumber", _lastExecutionBlockNumber);
            if (_executionBlocks != null && _executionBlocks.Count > 0) content.SetListProperty("ExecutionBlocks", _executionBlocks);
            if (_joinDetails != null) content.SetProperty("JoinDetails", _joinDetails);
            if (_parameters != null && _parameters.Count > 0) content.SetListProperty("Parameters", _parameters);
            SetModified(false);
        }

        /// <summary>
        /// CreateNonPublicInstance
        /// </summary>
        /// <param name="name">The name with which to identify the instance</param>
        /// <returns>The PersistableObject class</returns>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Execution blocks are created here when the persistence layer restores the
            // ExecutionBlocks list.
            if (name == "ExecutionBlock")
            {
                return new ExecutionBlock();
            }
            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// OnPropertyChanged
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // A rename is checked for clashes and pushed to default methods before the base raises
            // the change; on failure the old name is restored and the error rethrown.
            if (e.PropertyName == "Name")
            {
                try
                {
                    CheckDisplayName(e.Item as SmartMethodDefinition);
                    ChangeDefaultMethods(e.Item as SmartMethodDefinition, e.OldValue);
                }
                catch (Exception ex)
                {
                    (e.Item as SmartMethodDefinition).Name = e.OldValue as string;
                    throw ex;
                }
            }

            base.OnPropertyChanged(e);
        }

        private void ChangeDefaultMethods(SmartMethodDefinition item, object oldName)
        {
            if (this.SmartObjectDefinition != null)
            {
                foreach (DefaultMethod m in this.SmartObjectDefinition.Default.DefaultMethods)
                {
                    // Default methods are matched by the old name and pointed at this method
                    // object.
                    if (m.MethodName == oldName as string)
                        m.Method = item;
                }
            }
        }

        /// <summary>
        /// UpdateWithServiceMethod
        /// </summary>
        /// <param name="objMethod">The ServiceObjectMethod object</param>
        /// <param name="smartObjectDefinition">The SmartObjectDefinition object</param>
        internal void UpdateWithServiceMethod(ServiceObjectMethod objMethod, SmartObjectDefinition smartObjectDefinition)
        {
            // The service method's name is turned into a system name through the parent
            // definition's helper.
            Name = SmartObjectDefinition.GetNameFromDisplay(objMethod.Name);
            Type = objMethod.Type;
            Metadata = objMethod.Metadata.Clone<MetaDataDefinition>();

            // Parameters are rebuilt from scratch, so earlier parameters and edits are dropped.
            Parameters.Clear();
            foreach (ServiceObjectMethodParameter param in objMethod.Parameters)
            {
                if (param is XmlServiceObjectMethodParameter)
                {
                    SmartMethodParameterDefinition mParam = new SmartMethodParameterDefinition();
                    mParam.UpdateWithServiceMethodParameter(param as XmlServiceObjectMethodParameter, smartObjectDefinition, this);
                    Parameters.Add(mParam);
                }
                else
                {
                    SmartMethodParameterDefinition mParam = new SmartMethodParameterDefinition();
                    mParam.UpdateWithServiceMethodParameter(param, smartObjectDefinition, this);
                    Parameters.Add(mParam);
                }
            }
        }

        #endregion

        #region Private Methods

        private void CheckDisplayName(SmartMethodDefinition item)
        {
            string name = item.Name;
            if (string.IsNullOrEmpty(name)) return;

            // The clash test runs against the parent's methods with the item itself; an empty name
            // is never checked.
            if (SmartObjectDefinition != null && SmartObjectDefinition.Methods.ContainsName(item))
            {
                throw new Exception(
                                        string.Format(
                                            CultureInfo.CurrentCulture,
                                            Properties.Resources.ErrorMethodNameExists,
                                            SmartObjectDefinition.Metadata.DisplayName,
                                            name));
            }

        }
        #endregion
        #region IXmlSerializable
        /// <summary>
        /// ReadXml
        /// </summary>
        /// <param name="reader">xml reader to read</param>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("method"))
            {
                Name = reader.GetAttribute("name");
                Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);

                //// Transaction can be defined as true-false OR in the Enum format
                var transaction = reader.GetAttribute("transaction");
                // "true" and "false" are accepted as the older boolean form; any other value must
                // parse as an enum name, ignoring case, or Enum.Parse throws.
                if (transaction == "true")
                {
                    Transaction = TransactionType.Rollback;
                }
                else if (transaction == "false")
                {
                    Transaction = TransactionType.Continue;
                }
                else
                {
                    Transaction = (TransactionType)Enum.Parse(typeof(TransactionType), transaction, true);
                }

                // Get last exec block no and add to the serviceobject
                LastExecutionBlockNumber = Convert.ToInt32(reader.GetAttribute("execblockno"));

                if (reader.GetAttribute("inconsistent") != null)
                {
                    Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));
                }

                ReadXmlAttributes(reader);

                #region Metadata
                // Children must appear in this order: metadata, execution blocks, optional join
                // details, then parameters.
                reader.ReadStartElement("method");
                Metadata.ReadXml(reader);
                #endregion

                #region ExecutionBlocks
                ExecutionBlocks.ReadXml(reader);
                #endregion

                #region JoinDetails
                // Join details are read only if that element comes next; a new object replaces any
                // earlier one first.
                if (reader.IsStartElement("servicejoindetails"))
                {
                    JoinDetails = new ServiceJoinDetails(this);
                    JoinDetails.ReadXml(reader);
                }
                #endregion

                #region Parameters
                Parameters.ReadXml(reader);
                #endregion

                // Read the 'method' end element
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        /// <param name="writer">xml writer to write</param>
        public override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("name", Name);
            // Enum names are lowercased; ReadXml parses them ignoring case so they round-trip.
            writer.WriteAttributeString("type", Type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("transaction", Transaction.ToString().ToLowerInvariant());
            writer.WriteAttributeString("execblockno", LastExecutionBlockNumber.ToString());
            if (Inconsistent)
                writer.WriteAttributeString("inconsistent", Inconsistent.ToString().ToLowerInvariant());

            WriteXmlAttributes(writer);
            Metadata.WriteXml(writer);
            ExecutionBlocks.WriteXml(writer);
            // Join details with no From are not written, so they read back as the default empty
            // object.
            if (JoinDetails != null && JoinDetails.From != null)
            {
                JoinDetails.WriteXml(writer);
            }
            if (Parameters.Count > 0)
            {
                Parameters.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
