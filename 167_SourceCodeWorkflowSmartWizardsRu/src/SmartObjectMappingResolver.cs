namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Security.Principal;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;
	using KO;
	using SmartObjects.Client;
	using SmartObjects.Client.Filters;
	using WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
	using WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.References;
	using WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.ItemReferences.Base;
	using SourceCode.Workflow.ItemReferences.SmartObjectItem;

#pragma warning disable 0618

	/// <summary>
	/// Smart Object Mapping
	/// </summary>
	public class SmartObjectMappingResolver
	{
		#region Private Fields
		
		private SourceCode.KO.ActivityInstanceDestination _activityInstanceDestination;
		private Helpers _helpers;
		private XElement _itemReferenceXml;
		
		private SOItemReferenceManager _itemReferencesManager;
		
		private Dictionary<string, System.Boolean> _knownExceptions;
		
		private Dictionary<string, Dictionary<string, SmartProperty>> PropertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>();
		private Dictionary<string, Dictionary<string, SmartProperty>> tempPropertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>();
		private Dictionary<string, string> savedPropertyValues = new Dictionary<string, string>();

		private bool useProperyValues;
		private SmartMethodBase _methodToExecute;
		private string saveMappingName = string.Empty;
		private List<string> _propertiesAdded;
		private int _numberOfPropertiesAdded;
		private Dictionary<string, string> _specifiedInputProperties;

		private List<string> _propertyValuesToClear;

		#endregion

		#region Public Properties

		/// <summary>
		/// The exceptions that should be known by the Host Server Wizard Initialisation process
		/// </summary>
		public Dictionary<string, bool> KnownExceptions
		{
			get { return _knownExceptions; }
			set { _knownExceptions = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartObjectMappingResolver"/> class.
		/// </summary>
		/// <param name="activityInstanceDestination">instanceDest.</param>
		/// <param name="helpers">The helpers.</param>
		/// <param name="itemReferenceXml">The item reference XML.</param>
		/// <param name="itemReferenceManager">The item reference manager.</param>
		public SmartObjectMappingResolver(ActivityInstanceDestination activityInstanceDestination, Helpers helpers, XElement itemReferenceXml, SOItemReferenceManager itemReferenceManager)
		{
			this._activityInstanceDestination = activityInstanceDestination;
			this._helpers = helpers;
			this._itemReferenceXml = itemReferenceXml;

			this._itemReferencesManager = itemReferenceManager;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Resolves the smart object mapping.
		/// </summary>
		/// <param name="smartObjectMapping">The Smart Object Mapping.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when smartObjectMapping is null.</exception>
		public void ResolveSmartObjectMapping(SmartObjectMapping smartObjectMapping)
		{
			// Check the args
			if (smartObjectMapping == null)
			{
				throw new ArgumentNullException("smartObjectMapping");
			}

			// Set the saved property values so they are easily accessible from the Helpers class
			this._helpers.SavedPropertyValues = savedPropertyValues;

			// Process execution of methods
			bool allowMultipleExecution = this._helpers.CanExecute(smartObjectMapping.allowMultipleExecutions);
			foreach (SmartObjectMappingMethod smartObjectMappingMethod in smartObjectMapping.methods)
			{
				// Check for execution
				if (this._helpers.CanExecute(smartObjectMappingMethod.execute))
				{
					// Load reference
					string loadReferenceName = smartObjectMappingMethod.loadReference;
					string loadReferenceSystemName = string.Empty;
					
					bool useReferenceResult = true;
					if (!string.IsNullOrEmpty(smartObjectMappingMethod.useReference))
					{
						if (!this._helpers.CanExecute(smartObjectMappingMethod.useReference))
						{
							useReferenceResult = false;
						}
					}
					
					if (!string.IsNullOrEmpty(loadReferenceName) && useReferenceResult)
					{
						loadReferenceSystemName = this._helpers.GetLoadReferenceSystemName(loadReferenceName, false);
					}

					string smartObjectName = this._helpers.GetSmartObjectName(smartObjectMapping.smartObjectName, loadReferenceSystemName, this._itemReferenceXml);
					string removeExpr = smartObjectMappingMethod.removeExpression;
					if (!string.IsNullOrEmpty(removeExpr))
					{
						// The configured regular expression strips text from the resolved object
						// name. If it removes everything, the branch below treats the step as a
						// static reference population.
						smartObjectName = Regex.Replace(smartObjectName, removeExpr, "");
					}

					if (!string.IsNullOrEmpty(smartObjectName))
					{
						#region Execute Smart Method
						
						// Get the smart object client
						SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
						smartObjectClientServer.CreateConnection();

						// Get the smart object server conn string to open connection
						string smartObjConnString = string.Empty;
						// Impersonating IntPtr.Zero reverts to the process identity for the
						// duration of this block. The connection string is therefore read under
						// the service account rather than the caller's identity.
						using (WindowsImpersonationContext designerService = WindowsIdentity.Impersonate(IntPtr.Zero))
						{
							smartObjConnString = DesignHelper.GetSmartObjectServerConnectionString();
						}

						smartObjectClientServer.Connection.Open(smartObjConnString);
						// The connection is disposed at the end of this block even if execution
						// throws. It is opened before the using, so a failure in Open leaves the
						// connection undisposed.
						using (smartObjectClientServer.Connection)
						{
							// Load property valies
							this.useProperyValues = false;
							// This local shadows the field of the same name. The field is assigned
							// from it further down, before execution starts, because
							// SaveProperties reads the field.
							string saveMappingName = smartObjectMappingMethod.saveMappingName == null ? string.Empty : smartObjectMappingMethod.saveMappingName;
							string loadMappingName = smartObjectMappingMethod.loadMappingName == null ? string.Empty : smartObjectMappingMethod.loadMappingName;
							// Stored property values are used only when at least one mapped
							// property is marked load. Without that, ProcessSmartObjectExecution
							// runs each object once with an empty value set.
							foreach (SmartWizardProperty smartWizardProperty in smartObjectMappingMethod.properties)
							{
								if (smartWizardProperty.load == true)
								{
									this.useProperyValues = true;
									break;
								}
							}

							this.saveMappingName = saveMappingName;

							ProcessSmartObjectExecution(smartObjectName, smartObjectClientServer, smartObjectMappingMethod, loadMappingName, allowMultipleExecution);

							// Assign tempPropertyValues to PropertyValues
							this.PropertyValues = new Dictionary<string, Dictionary<string, SmartProperty>>(this.tempPropertyValues);
						}
						#endregion
					}
					else
					{
						#region Populate Reference Static Items From Control
						
						string saveReferenceSystemName = string.Empty;
						if (!string.IsNullOrEmpty(smartObjectMappingMethod.saveReference))
						{
							saveReferenceSystemName = this._helpers.GetReferenceSystemName(smartObjectMappingMethod.saveReference);
						}

						if (smartObjectMappingMethod.methodType.ToUpperInvariant().Equals("POPULATEREFERENCE"))
						{
							this.PopulateStaticReference(saveReferenceSystemName, smartObjectMappingMethod);
							// Returns from the whole method, so any mapping methods listed after a
							// static populate-reference step are skipped.
							return;
						}
						#endregion
					}
				}
			}
		}

		#endregion

		#region Processes

		/// <summary>
		/// Processes the smart object execution.
		/// </summary>
		/// <param name="smartObjectName">Name of the smart object.</param>
		/// <param name="smartObjectClientServer">The smart object server.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="loadMappingName">The property mapping.</param>
		/// <param name="allowMultipleExecution">if set to <c>true</c> [allow multiple execution].</param>
		private void ProcessSmartObjectExecution(string smartObjectName, SmartObjectClientServer smartObjectClientServer, SmartObjectMappingMethod smartObjectMappingMethod, string loadMappingName, bool allowMultipleExecution)
		{
			Guid smartObjectGUID;
			// The name may list several objects separated by ';', each given either as a GUID or
			// as a system name. When multiple execution is not allowed, only the first entry runs.
			foreach (var smoName in smartObjectName.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				// Check for if it is multiple execution method
				if (this.PropertyValues.Count == 0 || !this.useProperyValues) // If there are no property values or if we are not using them
				{
					// Execute the smart object service
					SmartObject smartObject = Guid.TryParse(smoName, out smartObjectGUID) ? smartObjectClientServer.GetSmartObject(smartObjectGUID) : smartObjectClientServer.GetSmartObject(smoName);
					// Process the different methods of execution for the smart object service
					ProcessExecuteSmartObject(smartObjectClientServer, smartObject, smartObjectMappingMethod, new Dictionary<string, SmartProperty>());
				}
				else // if there are property values and we want to use them
				{
					foreach (string propertyValueMappingName in PropertyValues.Keys)
					{
						// An empty load mapping name matches every stored snapshot. Otherwise it
						// matches by ordinal prefix, so "Map" also picks up the numbered keys
						// "Map1", "Map2" and so on that SaveProperties creates.
						if (string.IsNullOrEmpty(loadMappingName) || propertyValueMappingName.StartsWith(loadMappingName, StringComparison.Ordinal))
						{
							// Execute the smart object service
							SmartObject smartObject = Guid.TryParse(smoName, out smartObjectGUID) ? smartObjectClientServer.GetSmartObject(smartObjectGUID) : smartObjectClientServer.GetSmartObject(smoName);

							// Process the different methods of execution for the smart object service
							ProcessExecuteSmartObject(smartObjectClientServer, smartObject, smartObjectMappingMethod, PropertyValues[propertyValueMappingName]);
						}
					}
				}
				if (!allowMultipleExecution)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Processes the execute smart object.
		/// </summary>
		/// <param name="smartObjectClientServer">The smart object server.</param>
		/// <param name="smartObject">The smart object.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when one of smartObjectClientServer, smartObject, 
		/// smartObjectMappingMethod or propertyValuesToLoad is null.
		/// </exception>
		public void ProcessExecuteSmartObject(SmartObjectClientServer smartObjectClientServer, SmartObject smartObject, SmartObjectMappingMethod smartObjectMappingMethod, Dictionary<string, SmartProperty> propertyValuesToLoad)
		{
			// Check the args
			if (smartObjectClientServer == null)
			{
				throw new ArgumentNullException("smartObjectClientServer");
			}
			if (smartObject == null)
			{
				throw new ArgumentNullException("smartObject");
			}
			if (smartObjectMappingMethod == null)
			{
				throw new ArgumentNullException("smartObjectMappingMethod");
			}
			if (propertyValuesToLoad == null)
			{
				throw new ArgumentNullException("propertyValuesToLoad");
			}
			
			string saveReferenceSystemName = string.Empty;

			string loadReferenceSystemName = string.Empty;

			SOSettings saveReferenceSettings = null;
			
			// Get a list of properties to save
			List<string> saveProperties = null;

			// Get the method to execute
			this._methodToExecute = this._helpers.GetSmartObjectMethod(smartObject, smartObjectMappingMethod.name);

			// Save the previous methodName for comparison in UpdateItemReferenceProperties method
			smartObject.MethodToExecute = this._methodToExecute.Name;

			// Set the specified input property values from a gridview
			SetInputGridValues(smartObjectMappingMethod.inputControl);

			// Set input properties for our smart object method execution
			SetSpecifiedPropertiesValues(smartObjectMappingMethod, propertyValuesToLoad, out saveProperties);

			List<SOItem> loadReferenceItems = new List<SOItem>();
			
			// Counter that counts the number of items in the load Reference
			int referenceItemCounter = 1;

			// See if we should execute the method
			bool useReferenceResult = true;
			if (!string.IsNullOrEmpty(smartObjectMappingMethod.useReference))
			{
				if (!this._helpers.CanExecute(smartObjectMappingMethod.useReference))
				{
					useReferenceResult = false;
				}
			}

			if (!string.IsNullOrEmpty(smartObjectMappingMethod.loadReference) && useReferenceResult)
			{
				loadReferenceSystemName = this._helpers.GetLoadReferenceSystemName(smartObjectMappingMethod.loadReference, true);

				if (!string.IsNullOrEmpty(loadReferenceSystemName))
				{
					loadReferenceItems = this._itemReferencesManager.GetItems(loadReferenceSystemName);
					if (loadReferenceItems != null)
					{
						referenceItemCounter = loadReferenceItems.Count;
					}
				}
			}

			if (!string.IsNullOrEmpty(smartObjectMappingMethod.saveReference))
			{
				saveReferenceSystemName = this._helpers.GetReferenceSystemName(smartObjectMappingMethod.saveReference);

				if (!string.IsNullOrEmpty(saveReferenceSystemName))
				{
					saveReferenceSettings = this._itemReferencesManager.GetSettings(saveReferenceSystemName);
				}
			}

			// A list that stores input property names so we know which input properties were blank for a method
			List<string> requiredPropertyValuesToCheck = new List<string>();
			for (int i = 0; i < referenceItemCounter; i++)
			{
				bool shouldExecute = true;
				if (!string.IsNullOrEmpty(loadReferenceSystemName))
				{
					if (loadReferenceItems != null)
					{
						if (loadReferenceItems.Count > 0)
						{
							// The first argument is indexed by the loop counter, which is bounded
							// by referenceItemCounter. That counter equals the item count here.
							SetReferenceInputValues(loadReferenceItems[i], referenceItemCounter, out shouldExecute);
						}
					}
				}

				SetAutoMapProperties(propertyValuesToLoad, smartObjectMappingMethod.autoMap);

				// populate requiredPropertyValuesToCheck list
				foreach (SmartProperty inputProperty in this._methodToExecute.InputProperties)
				{
					// Input properties still empty after all mappings are remembered across
					// passes. When a later pass does fill a previously empty property, its value
					// is cleared again. This stops a value introduced in one item's pass from
					// being used alongside inputs that were blank at the start.
					if (string.IsNullOrEmpty(this._methodToExecute.InputProperties[inputProperty.Name].Value) && !requiredPropertyValuesToCheck.Contains(inputProperty.Name))
					{
						requiredPropertyValuesToCheck.Add(inputProperty.Name);
					}
					else
					{
						if (requiredPropertyValuesToCheck.Contains(inputProperty.Name) && !string.IsNullOrEmpty(this._methodToExecute.InputProperties[inputProperty.Name].Value))
						{
							this._methodToExecute.InputProperties[inputProperty.Name].Value = null;
						}
					}
				}

				// Change the values of the input parameters if mapped from the load reference
				if (shouldExecute)
				{
					// determine method type
					// POPULATE REFERENCE
					if (smartObjectMappingMethod.methodType.ToUpperInvariant().Equals("POPULATEREFERENCE"))
					{
						SOItem loadReferenceItem = this.PopulateReference(loadReferenceSystemName, saveReferenceSystemName, smartObjectMappingMethod);
						Dictionary<string, SmartProperty> propertiesToFilter = this.GetPropertiesRequiringFilters(loadReferenceItem, loadReferenceSystemName, saveReferenceSystemName);
						if (propertiesToFilter.Count > 0)
						{
							// saveReferenceSettings is null when the method has no save reference.
							// The filter only needs to be built if both references resolved, which
							// GetPropertiesRequiringFilters checks.
							saveReferenceSettings.Method.Filter = BuildFilter(propertiesToFilter);
						}
						// A populate-reference step moves the item list forward by exactly one
						// entry per call and never executes the service method. The loop therefore
						// stops after the first pass.
						break;
					}
					
					// NORMAL EXECUTION
					this.ExecuteSmartObject(smartObjectClientServer, smartObject, smartObjectMappingMethod, propertyValuesToLoad, saveProperties, saveReferenceSystemName, saveReferenceSettings, loadReferenceItems != null && loadReferenceItems.Count > 0 ? loadReferenceItems[i] : null);
				}
				else
				{
					this.ClearReferenceProperties(loadReferenceItems[i]);
				}
			}
			// Runs after every pass, so the saved reference's settings and the ItemReferences
			// process field are written once per call, even when nothing executed.
			this.UpdateItemReferenceXml(saveReferenceSystemName, saveReferenceSettings, this._itemReferencesManager);

			this._methodToExecute = null;
		}

		/// <summary>
		/// Builds the filter from the properties requiring filters.
		/// </summary>
		/// <param name="propertiesRequiringFilters">The properties requiring filters.</param>
		/// <returns>The filter element</returns>
		internal static XElement BuildFilter(Dictionary<string, SmartProperty> propertiesRequiringFilters)
		{
			// An empty dictionary yields <filter><filterexp/></filter>. The caller only builds a
			// filter when the count is above zero.
			XElement filterXml = new XElement("filterexp");
			LogicalFilter combinedFilter = null;
			foreach (string propertyName in propertiesRequiringFilters.Keys)
			{
				PropertyExpression propertyExpression = new PropertyExpression(propertyName, propertiesRequiringFilters[propertyName].Type);
				ValueExpression valueExpression = new ValueExpression(propertiesRequiringFilters[propertyName].Value, propertiesRequiringFilters[propertyName].Type);
				Equals equalsFilter = new Equals(propertyExpression, valueExpression);
				// Each pass joins the new condition to the earlier ones with And, so the returned
				// filter matches on every property in the dictionary.
				combinedFilter = combinedFilter == null ? (LogicalFilter)equalsFilter : new And(combinedFilter, equalsFilter);
			}
			if (combinedFilter != null)
			{
				filterXml = XElement.Parse(new FilterExp(combinedFilter).GetFilterXml().OuterXml);
			}
			return new XElement("filter", filterXml);
		}

		/// <summary>
		/// Gets the properties requiring filters.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="loadReferenceSystemName">Name of the load reference system.</param>
		/// <param name="saveReferenceSystemName">Name of the save reference system.</param>
		/// <returns>The return properties that should be filtered on</returns>
		private Dictionary<string, SmartProperty> GetPropertiesRequiringFilters(SOItem item, string loadReferenceSystemName, string saveReferenceSystemName)
		{
			Dictionary<string, SmartProperty> propertiesRequiringFilters = new Dictionary<string, SmartProperty>();
			if (item == null)
			{
				return propertiesRequiringFilters;
			}

			if (!string.IsNullOrEmpty(loadReferenceSystemName) && !string.IsNullOrEmpty(saveReferenceSystemName))
			{
				foreach (SOProperty property in item.Properties)
				{
					// Only properties that are return values and not inputs of the method become
					// filter conditions. Each one is given the stored item's value.
					if (!this._methodToExecute.InputProperties.Contains(property.Name) && this._methodToExecute.ReturnProperties.Contains(property.Name))
					{
						this._methodToExecute.ReturnProperties[property.Name].Value = property.Value;
						propertiesRequiringFilters.Add(property.Name, this._methodToExecute.ReturnProperties[property.Name]);
					}
				}
			}
			return propertiesRequiringFilters;
		}

		/// <summary>
		/// Resolves tokenized property names.
		/// </summary>
		/// <param name="propName">Name of the property.</param>
		/// <returns>The resolved property name</returns>
		private string ResolveTokenizedPropertyNames(string propName)
		{
			if (Helpers.IsExternalDefinitionToken(propName))
			{
				return this._helpers.ResolveInstanceToken(propName);
			}
			return propName;
		}
		#endregion

		#region Exceute

		/// <summary>
		/// Executes the smart object.
		/// </summary>
		/// <param name="smartObjectClientServer">The smart object client server.</param>
		/// <param name="smartObject">The smart object.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <param name="saveProperties">The save properties.</param>
		/// <param name="saveReferenceSystemName">Name of the save reference system.</param>
		/// <param name="saveReferenceSettings">The save reference settings.</param>
		/// <param name="loadReferenceItem">The load reference item.</param>
		private void ExecuteSmartObject(SmartObjectClientServer smartObjectClientServer, SmartObject smartObject, SmartObjectMappingMethod smartObjectMappingMethod, Dictionary<string, SmartProperty> propertyValuesToLoad, List<string> saveProperties, string saveReferenceSystemName, SOSettings saveReferenceSettings, SOItem loadReferenceItem)
		{
			try
			{
				SmartObjectList smartObjectResultList = null;
				using (smartObjectResultList = new SmartObjectList())
				{
					// List methods
					if (this._methodToExecute.Type == MethodType.list)
					{
						int pageNo = 0;
						int pageSize = 0;
						if (!string.IsNullOrEmpty(smartObjectMappingMethod.filter))
						{
							string filter = this._helpers.ResolveTokenizedControlName(smartObjectMappingMethod.filter, true);
							if (!string.IsNullOrEmpty(filter))
							{
								smartObject.ListMethods[smartObject.MethodToExecute].Filter = FilterObjects.GetLogicalFilter(filter, ResolveTokenizedPropertyNames);
							}
						}
						
						if (!string.IsNullOrEmpty(smartObjectMappingMethod.listOptions))
						{
							string listOptions = this._helpers.ResolveTokenizedControlName(smartObjectMappingMethod.listOptions, true);
							if (!string.IsNullOrEmpty(listOptions))
							{
								XElement listOptionXml = XElement.Parse(listOptions);
								if (listOptionXml.Element("orderby") != null)
								{
									smartObject = this.ResolveListOrderBy(listOptionXml.Element("orderby"), smartObject);
								}

								ResolveListPaging(smartObjectClientServer, listOptionXml, out pageNo, out pageSize, smartObject);
							}
						}

						// Execute the list method
						smartObjectResultList = smartObjectClientServer.ExecuteList(smartObject, pageNo, pageSize);
					}
					else // Execute a scalar method
					{
						// Check if all required input fields are filled
						if (IsAllSmartObjectRequiredPropertiesValid(this._methodToExecute))
						{
							smartObjectResultList.SmartObjectsList.Add(smartObjectClientServer.ExecuteScalar(smartObject));
						}
						else
						{
							ProcessInstance pi = this._activityInstanceDestination.ActivityInstance.ProcessInstance;
							if (pi != null)
							{
								if (_knownExceptions.ContainsKey("requiredFieldsValidation") && _knownExceptions["requiredFieldsValidation"])
								{
									// Whether missing required inputs stop the workflow
									// (ThrowLogMessage) or just produce a warning is controlled by
									// the "requiredFieldsValidation" known exception. When that
									// exception is absent or false, a warning is logged and the
									// empty result list is still processed, so the save reference
									// may be cleared.
									pi.Logger.ThrowLogMessage(_activityInstanceDestination.Activity.Name, 15, new string[] { string.Format(CultureInfo.CurrentCulture, Resource.Required_Inputs_Missing, _methodToExecute.Metadata.DisplayName, _activityInstanceDestination.ActivityInstance.Activity.DisplayName) });
								}
								else
								{
									pi.Logger.LogWarningMessage(this._activityInstanceDestination.Activity.Name, string.Format(CultureInfo.CurrentCulture, Resource.Required_Properties_Not_Populated, this._methodToExecute.Metadata.DisplayName));
								}
							}
						}
					}

					// process results
					this.ProcessExecutionResult(smartObjectResultList, smartObjectMappingMethod, propertyValuesToLoad, saveProperties, saveReferenceSystemName, saveReferenceSettings, smartObject);

					// Clear input values set by the load reference
					if (this._propertyValuesToClear != null && loadReferenceItem != null)
					{
						this.ClearReferenceProperties(loadReferenceItem);
					}
				}

			}
			catch (SmartObjectException soEx)
			{
				// We have encountered an exception in the smart object service server so get the exception message
				StringBuilder exceptionMessage = GetSmartObjectExceptionMessage(soEx);

				ProcessInstance pi = this._activityInstanceDestination.ActivityInstance.ProcessInstance;
				if (pi != null)
				{
					pi.Logger.LogErrorMessage(this._activityInstanceDestination.Activity.Name, exceptionMessage.ToString());
				}

				// Smart object errors are logged to the process (when one exists) and then
				// rethrown as SmartWizardException with the same text. Other exception types
				// propagate unchanged.
				throw new SmartWizardException(exceptionMessage.ToString());
			}
		}

		/// <summary>
		/// Processes the execution result set.
		/// </summary>
		/// <param name="smartObjectResultList">The smart object result.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <param name="saveProperties">The save properties.</param>
		/// <param name="saveReferenceSystemName">Name of the save reference system.</param>
		/// <param name="saveReferenceSettings">The save reference settings.</param>
		/// <param name="smartObject">The smart object.</param>
		private void ProcessExecutionResult(SmartObjectList smartObjectResultList, SmartObjectMappingMethod smartObjectMappingMethod, Dictionary<string, SmartProperty> propertyValuesToLoad, List<string> saveProperties, string saveReferenceSystemName, SOSettings saveReferenceSettings, SmartObject smartObject)
		{
			// The save reference is emptied before new rows are added, unless stored property
			// values are in use. In that case, results from every snapshot pass accumulate in the
			// same reference.
			if (!string.IsNullOrWhiteSpace(saveReferenceSystemName) && !this.useProperyValues)
			{
				this._itemReferencesManager.ClearItems(saveReferenceSystemName);
			}

			// Check results
			for (int j = 0; j < smartObjectResultList.SmartObjectsList.Count; j++)
			{
				SmartObject smartObjectResult = smartObjectResultList.SmartObjectsList[j];
				SmartMethodBase smartObjectHarvestedMethod = null;
				if (this._methodToExecute.Type == MethodType.list)
				{
					smartObjectHarvestedMethod = smartObjectResult.ListMethods[this._methodToExecute.Name];
				}
				else
				{
					smartObjectHarvestedMethod = smartObjectResult.Methods[this._methodToExecute.Name];
				}

				// Passing true only for row 0 makes the first list row overwrite the process
				// field. Later rows are appended with ';'.
				this.SetReturnValues(smartObjectMappingMethod, smartObjectHarvestedMethod, j == 0);
				propertyValuesToLoad = this.SaveProperties(saveProperties, smartObjectHarvestedMethod, propertyValuesToLoad, smartObjectResult);
				this.UpdateItemReferenceProperties(saveReferenceSystemName, saveReferenceSettings, smartObjectMappingMethod.saveReference, smartObject, smartObjectResult, this._itemReferencesManager);
			}
		}


		#endregion

		#region Reference Methods

		/// <summary>
		/// Populates the reference.
		/// </summary>
		/// <param name="loadReferenceName">Name of the load reference.</param>
		/// <param name="saveReferenceName">Name of the save reference.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <returns>The newly created item or null</returns>
		private SOItem PopulateReference(string loadReferenceName, string saveReferenceName, SmartObjectMappingMethod smartObjectMappingMethod)
		{
			List<SOItem> loadReferenceProperties = null;
			SOItem referencedItem = null;
			string indexField = smartObjectMappingMethod.indexField;
			string resultField = smartObjectMappingMethod.resultField;
			string saveReferenceSystemName = string.Empty;
			int count = 0;
			bool indexFieldFound = false;
			bool resultFieldFound = false;

			// Resolve tokenization of data member names
			indexField = this._helpers.GetDataFieldName(indexField);
			resultField = this._helpers.GetDataFieldName(resultField);

			if (!string.IsNullOrEmpty(loadReferenceName))
			{
				loadReferenceProperties = this._itemReferencesManager.GetItems(loadReferenceName);
				// The index field holds the position of the next item to hand out. A missing or
				// non-numeric value starts at 0.
				if (this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields.Contains(indexField))
				{
					// populate count with latest count
					string countStr = this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value == null ? string.Empty : this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value.ToString();
					indexFieldFound = true;
					if (!int.TryParse(countStr, out count))
					{
						count = 0;
					}
				}

				if (this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields.Contains(resultField))
				{
					resultFieldFound = true;
				}

				// When the index is past the last item, the result field is set to "false" and the
				// index wraps back to 0. The index only wraps when a result field exists, so
				// without one it stays at the end. Note the contrast: the static variant below
				// sets true as a boolean here, while this method writes the string "true".
				if (count <= loadReferenceProperties.Count - 1)
				{
					if (resultFieldFound)
					{
						this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "true";
					}

					if (!string.IsNullOrEmpty(saveReferenceName))
					{
						// item reference settings
						var saveName = saveReferenceName;
						SOSettings settings = null;
						
						if (!string.IsNullOrEmpty(saveReferenceName))
						{
							// The settings are taken from the load reference, so the single copied
							// item keeps the source reference's method and object metadata. The
							// settings are applied again after CreateItemReference, because a
							// newly created reference would not have them yet.
							settings = this._itemReferencesManager.GetSettings(loadReferenceName);
							this._itemReferencesManager.UpdateSettings(saveReferenceName, settings);
						}
						// Clear items
						this._itemReferencesManager.ClearItems(saveReferenceName);

						// Add item to save Reference
						this._itemReferencesManager.AddItem(saveReferenceName, loadReferenceProperties[count]);
						referencedItem = loadReferenceProperties[count];

						if (!this._itemReferencesManager.ItemReferenceExists(saveReferenceName))
						{
							this._itemReferencesManager.CreateItemReference(saveReferenceName, saveName);
						}

						// Update reference with name
						this._itemReferencesManager.UpdateSettings(saveReferenceName, settings);

						// Update item reference
						this._itemReferenceXml = XElement.Parse(this._itemReferencesManager.ItemReferencesXml);
						// The updated references are persisted into the ItemReferences XML process
						// field so that later activities can see them.
						this._activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = this._itemReferenceXml.ToString();
					}
					count++;
				}
				else // we got to the end of the reference list
				{
					if (resultFieldFound)
					{
						this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "false";
						if (indexFieldFound)
						{
							count = 0;
						}
					}
				}
			}
			else
			{
				this.PopulateStaticReference(saveReferenceName, smartObjectMappingMethod);
			}

			if (indexFieldFound)
			{
				this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value = count;
			}
			return referencedItem;
		}
		/// <summary>
		/// Populates the static reference.
		/// </summary>
		/// <param name="saveReferenceName">Name of the save reference.</param>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		private void PopulateStaticReference(string saveReferenceName, SmartObjectMappingMethod smartObjectMappingMethod)
		{
			List<SOItem> loadReferenceProperties = null;
			string indexField = smartObjectMappingMethod.indexField;
			string resultField = smartObjectMappingMethod.resultField;
			int count = 0;
			bool indexFieldFound = false;
			bool resultFieldFound = false;

			// Resolve tokenization of data member names
			indexField = this._helpers.GetDataFieldName(indexField);
			resultField = this._helpers.GetDataFieldName(resultField);

			if (!string.IsNullOrEmpty(saveReferenceName))
			{
				// item reference settings
				var saveName = saveReferenceName;
				ItemReference referenceObject = this._itemReferencesManager.GetSmartObjectItemReference(saveReferenceName);

				// Only references of type STATICITEM are advanced. For any other type the method
				// does nothing, apart from rewriting the index field when that field exists.
				if (referenceObject.Type.ToUpperInvariant().Equals("STATICITEM"))
				{
					loadReferenceProperties = this._helpers.GetStaticReferencePropertyValues(referenceObject).ToList();
					if (this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields.Contains(indexField))
					{
						// populate count with latest count
						string countStr = this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value == null ? string.Empty : this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value.ToString();
						indexFieldFound = true;
						if (!int.TryParse(countStr, out count))
						{
							count = 0;
						}
					}

					if (this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields.Contains(resultField))
					{
						resultFieldFound = true;
					}

					if (count <= loadReferenceProperties.Count - 1)
					{
						if (resultFieldFound)
						{
							this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[resultField].Value = true;
						}

						this._itemReferencesManager.ClearItems(saveReferenceName);
						this._itemReferencesManager.AddItem(saveReferenceName, loadReferenceProperties[count]);

						if (!this._itemReferencesManager.ItemReferenceExists(saveReferenceName))
						{
							this._itemReferencesManager.CreateItemReference(saveReferenceName, saveName);
						}
						this._itemReferenceXml = XElement.Parse(this._itemReferencesManager.ItemReferencesXml);
						this._activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = this._itemReferenceXml.ToString();
						count++;
					}
					else // we got to the end of the reference list
					{
						if (resultFieldFound)
						{
							this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[resultField].Value = "false";
							if (indexFieldFound)
							{
								count = 0;
							}
						}
					}
				}
			}
			if (indexFieldFound)
			{
				this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[indexField].Value = count;
			}
		}

		/// <summary>
		/// Updates the item reference properties.
		/// </summary>
		/// <param name="saveReferenceSystemName">Name of the save reference system.</param>
		/// <param name="saveReferenceSettings">The save reference settings.</param>
		/// <param name="saveReferenceName">Name of the save reference.</param>
		/// <param name="smartObject">The smart object.</param>
		/// <param name="smartObjectResult">The smart object result.</param>
		/// <param name="itemReferencesManager">The item references manager.</param>
		private void UpdateItemReferenceProperties(string saveReferenceSystemName, SOSettings saveReferenceSettings, string saveReferenceName, SmartObject smartObject, SmartObject smartObjectResult, SOItemReferenceManager itemReferencesManager)
		{
			if (!string.IsNullOrEmpty(saveReferenceSystemName) && saveReferenceSettings != null)
			{
				Reference reference = this._helpers.GetReference(saveReferenceName);
				if (reference != null)
				{
					// do item reference updates
					SOItem smartObjectItem = new SOItem();
					SmartMethodBase referenceMethod = null;
					
					DefaultLoad referenceDefaultLoad = reference.defaultLoad;
					
					string type = string.Empty;

					// For list methods the reference keeps a filter. It is copied from the
					// executed list method only when that method is the reference's method, and is
					// empty otherwise.
					if (smartObject.ListMethods.Contains(saveReferenceSettings.Method.MethodName))
					{
						referenceMethod = smartObject.ListMethods[saveReferenceSettings.Method.MethodName];
						saveReferenceSettings.Method.Filter = this.GetReferenceFilter(smartObject, saveReferenceSettings);
					}
					else
					{
						referenceMethod = smartObject.Methods[saveReferenceSettings.Method.MethodName];
					}

					if (string.IsNullOrEmpty(saveReferenceSettings.Method.ObjectName))
					{
						saveReferenceSettings.Method.ObjectName = smartObject.Name;
					}
					saveReferenceSettings.Method.MethodType = referenceMethod.Type.ToString();

					// Save Method Parameters
					if (referenceMethod.Parameters != null && referenceMethod.Parameters.Count > 0)
					{
						foreach (SmartParameter parameter in referenceMethod.Parameters)
						{
							smartObjectItem.Parameters.Add(new SOParameter { Name = parameter.Name, Value = parameter.Value });
						}
					}


					// Update For changes
					itemReferencesManager.UpdateSettings(saveReferenceSystemName, saveReferenceSettings);

					// Save Properties
					this._propertiesAdded = new List<string>();
					this._numberOfPropertiesAdded = 0;
					foreach (SmartProperty resultProperty in smartObjectResult.Properties)
					{
						this.AddReferenceMethodProperties(referenceMethod, resultProperty, smartObjectItem);
						this.AddReferenceDefaultLoadProperties(referenceMethod, resultProperty, smartObjectItem, referenceDefaultLoad, smartObject);
					}

					itemReferencesManager.AddItem(saveReferenceSystemName, smartObjectItem);
				}
			}
		}

		/// <summary>
		/// Gets the reference filter.
		/// </summary>
		/// <param name="smartObject">The smart object.</param>
		/// <param name="saveReferenceSettings">The save reference settings.</param>
		/// <returns>The newly created XElement or null</returns>
		private XElement GetReferenceFilter(SmartObject smartObject, SOSettings saveReferenceSettings)
		{
			XElement filter = new XElement("filter");
			if (this._methodToExecute.Name == saveReferenceSettings.Method.MethodName)
			{
				if (smartObject.ListMethods[smartObject.MethodToExecute].Filter != null)
				{
					FilterExp filterExp = new FilterExp(smartObject.ListMethods[smartObject.MethodToExecute].Filter);
					return new XElement("filter", XElement.Parse(filterExp.GetFilterXml().OuterXml));
				}
			}
			return filter;
		}

		/// <summary>
		/// Adds the reference method properties.
		/// </summary>
		/// <param name="referenceMethod">The reference method.</param>
		/// <param name="resultProperty">The result property.</param>
		/// <param name="referenceItem">The reference item.</param>
		private void AddReferenceMethodProperties(SmartMethodBase referenceMethod, SmartProperty resultProperty, SOItem referenceItem)
		{
			foreach (SmartProperty inputProperty in referenceMethod.InputProperties)
			{
				if (inputProperty.Name == resultProperty.Name)
				{
					// A property is stored if it is required by the reference method. It is also
					// stored if it was supplied through the input grid and its metadata has the
					// IncludeInItemReference service element set to true. Grid values take
					// precedence over the result value.
					if (referenceMethod.RequiredProperties.Contains(inputProperty.Name) || (this._specifiedInputProperties != null && this._specifiedInputProperties.ContainsKey(resultProperty.Name) && ShouldBeIncludedForReference(resultProperty)))
					{
						this._propertiesAdded.Add(resultProperty.Name);
						string resultValue = this._specifiedInputProperties != null && this._specifiedInputProperties.ContainsKey(resultProperty.Name) ? this._specifiedInputProperties[resultProperty.Name] : resultProperty.Value;
						referenceItem.Properties.Add(new SOProperty { Name = resultProperty.Name, Value = resultValue });
						this._numberOfPropertiesAdded++;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Determines whether [is property visible for reference] [the specified result property].
		/// </summary>
		/// <param name="resultProperty">The result property.</param>
		/// <returns>
		///   <c>true</c> if [is property visible for reference] [the specified result property]; otherwise, <c>false</c>.
		/// </returns>
		private bool ShouldBeIncludedForReference(SmartProperty resultProperty)
		{
			foreach (ServiceElement serviceElement in resultProperty.Metadata.ServiceElements)
			{
				if (serviceElement.Name.Equals("IncludeInItemReference"))
				{
					// Boolean.Parse throws if the element's value is not "true" or "false"
					// (case-insensitive).
					return Boolean.Parse(serviceElement.Value);
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the reference default load properties.
		/// </summary>
		/// <param name="referenceMethod">The reference method.</param>
		/// <param name="resultProperty">The result property.</param>
		/// <param name="referenceItem">The reference item.</param>
		/// <param name="referenceDefaultLoad">The reference default load.</param>
		/// <param name="smartObject">The smart object.</param>
		private void AddReferenceDefaultLoadProperties(SmartMethodBase referenceMethod, SmartProperty resultProperty, SOItem referenceItem, DefaultLoad referenceDefaultLoad, SmartObject smartObject)
		{
			if (referenceDefaultLoad.properties != null)
			{
				foreach (SmartWizardProperty smartWizardProperty in referenceDefaultLoad.properties)
				{
					if (!string.IsNullOrEmpty(smartWizardProperty.name))
					{
						var resolvedName = this._helpers.ResolveTokenizedControlName(smartWizardProperty.name, true);

						if (!string.IsNullOrEmpty(resolvedName))
						{
							if (resolvedName == resultProperty.Name && !this._propertiesAdded.Contains(resolvedName))
							{
								this._propertiesAdded.Add(resultProperty.Name);
								referenceItem.Properties.Add(new SOProperty { Name = resultProperty.Name, Value = resultProperty.Value });
                                this._numberOfPropertiesAdded++;
							}
						}
					}
				}
				if (!string.IsNullOrEmpty(referenceDefaultLoad.names))
				{
					string defaultLoadNames = this._helpers.ResolveTokenizedControlName(referenceDefaultLoad.names, true);
					if (!string.IsNullOrEmpty(defaultLoadNames))
					{
						foreach (string parameterName in defaultLoadNames.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList())
						{
							var propertyNames = ResolveTokenizedPropertyNames(parameterName);
							if (resultProperty.Name == propertyNames && !this._propertiesAdded.Contains(propertyNames))
							{
								this._propertiesAdded.Add(propertyNames);
								referenceItem.Properties.Add(new SOProperty { Name = resultProperty.Name, Value = resultProperty.Value });
                                this._numberOfPropertiesAdded++;
							}
						}
					}
				}

				// If we haven't added a reference input parameter for a list method and the smart object has a create method
				if (this._propertiesAdded.Count == this._numberOfPropertiesAdded && referenceMethod.Type == MethodType.list && smartObject.Default != null && smartObject.Default.DefaultMethods != null)
				{
					foreach (DefaultMethod defaultmethod in smartObject.Default.DefaultMethods)
					{
						if (defaultmethod.Type == DefaultsMethodType.Create)
						{
							foreach (SmartProperty inputProp in defaultmethod.Method.InputProperties)
							{
								if (inputProp.Name == resultProperty.Name)
								{
									if (defaultmethod.Method.RequiredProperties.Contains(inputProp.Name) && !this._propertiesAdded.Contains(inputProp.Name))
									{
										this._propertiesAdded.Add(inputProp.Name);
										referenceItem.Properties.Add(new SOProperty { Name = resultProperty.Name, Value = resultProperty.Value });
										this._numberOfPropertiesAdded++;
										break;
									}
								}
							}

						}
					}
				}
			}
		}

		#endregion
		#region Set Methods

		/// <summary>
		/// Sets the input grid values.
		/// </summary>
		/// <param name="inputControl">The control containing the inputs.</param>
		private void SetInputGridValues(string inputControl)
		{
			if (!string.IsNullOrEmpty(inputControl))
			{
				string inputControlName = this._helpers.ResolveTokenizedControlName(inputControl, false);
				this._specifiedInputProperties = new System.Collections.Generic.Dictionary<string, string>();
				foreach (SmartProperty inputProperty in this._methodToExecute.InputProperties)
				{
					// Grid values are read from controls named "<control>_<property>". A null
					// value means the control is absent and the property is left untouched.
					// Because the dictionary is only reset when inputControl is set, values from
					// an earlier method can remain.
					string controlName = inputControlName + "_" + inputProperty.Name;
					string inputValue = this._helpers.GetControlValue(controlName, string.Empty);
					if (inputValue != null)
					{
						this._methodToExecute.InputProperties[inputProperty.Name].Value = inputValue;
						this._specifiedInputProperties.Add(inputProperty.Name, inputValue);
					}
				}
			}
		}

		/// <summary>
		/// Sets the specified properties values.
		/// </summary>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <param name="saveProperties">The save properties.</param>
		private void SetSpecifiedPropertiesValues(SmartObjectMappingMethod smartObjectMappingMethod, Dictionary<string, SmartProperty> propertyValuesToLoad, out List<string> saveProperties)
		{
			saveProperties = new List<string>();
			foreach (SmartWizardProperty smartWizardProperty in smartObjectMappingMethod.properties)
			{
				bool save = smartWizardProperty.save;
				bool load = smartWizardProperty.load;

				if (save)
				{
					if (!saveProperties.Contains(smartWizardProperty.name))
					{
						saveProperties.Add(smartWizardProperty.name);
					}
				}

				if (this._methodToExecute.InputProperties.Contains(smartWizardProperty.name))
				{
					if (!string.IsNullOrEmpty(smartWizardProperty.inputControl))
					{
						string multipleValues = string.Empty;
						// A comma-separated list of controls is resolved item by item and then
						// joined with commas. Trimming removes the leading comma that the
						// concatenation adds.
						foreach (string value in smartWizardProperty.inputControl.Split(','))
						{
							multipleValues = multipleValues + "," + this._helpers.ResolveTokenizedControlName(value, true);
						}
						this._methodToExecute.InputProperties[smartWizardProperty.name].Value = multipleValues.Trim(',');
					}
					// Loaded values fill only inputs that are still empty, looked up first by
					// mappingProperty and then by the property's own name. The fallback lookup
					// assumes propertyValuesToLoad is not null.
					if (string.IsNullOrEmpty(this._methodToExecute.InputProperties[smartWizardProperty.name].Value) && load)
					{
						if (!string.IsNullOrEmpty(smartWizardProperty.mappingProperty) && propertyValuesToLoad != null && propertyValuesToLoad.Keys.Contains(smartWizardProperty.mappingProperty))
						{
							this._methodToExecute.InputProperties[smartWizardProperty.name].Value = propertyValuesToLoad[smartWizardProperty.mappingProperty].Value;
						}
						else
						{
							if (propertyValuesToLoad.Keys.Contains(smartWizardProperty.name))
							{
								this._methodToExecute.InputProperties[smartWizardProperty.name].Value = propertyValuesToLoad[smartWizardProperty.name].Value;
							}
						}
					}
				}
				else if (!this._methodToExecute.ReturnProperties.Contains(smartWizardProperty.name))
				{
					ProcessInstance pi = this._activityInstanceDestination.ActivityInstance.ProcessInstance;
					if (pi != null)
					{
						pi.Logger.LogWarningMessage(this._activityInstanceDestination.Activity.Name, string.Format(CultureInfo.CurrentCulture, Resource.Property_Not_Found_Input, smartWizardProperty.name, this._methodToExecute.Metadata.DisplayName));
					}
				}
			}
		}

		/// <summary>
		/// Sets the auto map properties.
		/// </summary>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <param name="autoMapStr">The automatic map STR.</param>
		private void SetAutoMapProperties(Dictionary<string, SmartProperty> propertyValuesToLoad, string autoMapStr)
		{
			if (!string.IsNullOrEmpty(autoMapStr))
			{
				bool result = false;
				// Auto-mapping is enabled only by a value that parses as a boolean and is true.
				// Auto-mapped values never overwrite inputs that already have a value.
				if (bool.TryParse(autoMapStr, out result))
				{
					if (result)
					{
						// Loop through all the input properties and see if we have a value for it in our saved properties
						foreach (SmartProperty inputProperty in this._methodToExecute.InputProperties)
						{
							if (propertyValuesToLoad.ContainsKey(inputProperty.Name))
							{
								if (string.IsNullOrEmpty(this._methodToExecute.InputProperties[inputProperty.Name].Value))
								{
									this._methodToExecute.InputProperties[inputProperty.Name].Value = propertyValuesToLoad[inputProperty.Name].Value;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the reference input values.
		/// </summary>
		/// <param name="loadReferenceItem">The load reference item.</param>
		/// <param name="executeCount">Number of executes.</param>
		/// <param name="canExecute">The can execute.</param>
		private void SetReferenceInputValues(SOItem loadReferenceItem, int executeCount, out bool canExecute)
		{
			canExecute = true;

			if (this._propertyValuesToClear == null)
			{
				this._propertyValuesToClear = new List<string>();
			}

			foreach (SOProperty property in loadReferenceItem.Properties)
			{
				if (!string.IsNullOrEmpty(property.Name) && this._methodToExecute.InputProperties.Contains(property.Name))
				{
					// Check for required property values. Do not execute if item reference has required properties.
					if (this._methodToExecute.RequiredProperties.Contains(property.Name) && string.IsNullOrEmpty(property.Value) && executeCount > 1)
					{
						canExecute = false;
						break;
					}

					if (string.IsNullOrEmpty(this._methodToExecute.InputProperties[property.Name].Value))
					{
						this._propertyValuesToClear.Add(property.Name);
						this._methodToExecute.InputProperties[property.Name].Value = property.Value;
					}
				}
			}
		}

		/// <summary>
		/// Clears the reference properties.
		/// </summary>
		/// <param name="loadReferenceItem">The load reference item.</param>
		private void ClearReferenceProperties(SOItem loadReferenceItem)
		{
			foreach (SOProperty property in loadReferenceItem.Properties)
			{
				if (!string.IsNullOrEmpty(property.Name) && this._methodToExecute.InputProperties.Contains(property.Name))
				{
					if (this._propertyValuesToClear.Contains(property.Name))
					{
						this._methodToExecute.InputProperties[property.Name].Value = null;
					}
				}
			}
			// The list is dropped after clearing, so each item's pass tracks only the inputs it
			// filled itself.
			this._propertyValuesToClear = null;
		}

		/// <summary>
		/// Determines whether [is all smart object required properties valid] [the specified method to execute].
		/// </summary>
		/// <param name="methodToExecute">The method to execute.</param>
		/// <returns>
		///   <c>true</c> if [is all smart object required properties valid] [the specified method to execute]; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsAllSmartObjectRequiredPropertiesValid(SmartMethodBase methodToExecute)
		{
			foreach (SmartProperty reqProperty in methodToExecute.RequiredProperties)
			{
				if (string.IsNullOrEmpty(reqProperty.Value))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Sets the return values.
		/// </summary>
		/// <param name="smartObjectMappingMethod">The smart object mapping method.</param>
		/// <param name="methodToExecute">The method to execute.</param>
		/// <param name="isFirstResult">if set to <c>true</c> [is first result].</param>
		private void SetReturnValues(SmartObjectMappingMethod smartObjectMappingMethod, SmartMethodBase methodToExecute, bool isFirstResult)
		{
			if (!string.IsNullOrEmpty(smartObjectMappingMethod.returnControl))
			{
				string returnControlName = this._helpers.ResolveTokenizedControlName(smartObjectMappingMethod.returnControl, false);
				foreach (SmartProperty returnProperty in methodToExecute.ReturnProperties)
				{
					string controlName = returnControlName + "_" + returnProperty.Name;
					string returnValue = this._helpers.GetControlValue(controlName, string.Empty);
					if (!string.IsNullOrEmpty(returnValue))
					{

						// If this is not the first return value we need to add a semi colon (;)
						// so that list systemName/return values will not be stored as
						// one concatenated string.
						if (methodToExecute.Type == MethodType.list)
						{
							if (isFirstResult)
							{
								this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returnValue].Value = returnProperty.Value;
							}
							else
							{
								this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returnValue].Value = this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returnValue].Value + ";" + returnProperty.Value;
							}
						}
						else
						{
							this._activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returnValue].Value = returnProperty.Value;
						}
					}
				}
			}

			foreach (SmartWizardProperty smartWizardProperty in smartObjectMappingMethod.properties)
			{
				if (methodToExecute.ReturnProperties.Contains(smartWizardProperty.name) && !string.IsNullOrEmpty(smartWizardProperty.returnControl))
				{
					string returnControlName = this._helpers.ResolveTokenizedControlName(smartWizardProperty.returnControl, false);
					if (this.savedPropertyValues.ContainsKey(returnControlName))
					{
						// Values for the same control are accumulated across rows and executions,
						// separated by ';'. They are visible through Helpers.SavedPropertyValues.
						this.savedPropertyValues[returnControlName] = this.savedPropertyValues[returnControlName] + ";" + methodToExecute.ReturnProperties[smartWizardProperty.name].Value;
					}
					else
					{
						this.savedPropertyValues.Add(returnControlName, methodToExecute.ReturnProperties[smartWizardProperty.name].Value);
					}
				}
			}
		}

		/// <summary>
		/// Saves the properties.
		/// </summary>
		/// <param name="saveProperties">The save properties.</param>
		/// <param name="methodToExecute">The method to execute.</param>
		/// <param name="propertyValuesToLoad">The property values to load.</param>
		/// <param name="smartObjectResult">The smart object result.</param>
		/// <returns>A dictionary containing an updated list of properties</returns>
		private Dictionary<string, SmartProperty> SaveProperties(List<string> saveProperties, SmartMethodBase methodToExecute, Dictionary<string, SmartProperty> propertyValuesToLoad, SmartObject smartObjectResult)
		{
			if (saveProperties.Count > 0)
			{
				foreach (SmartProperty returnProperty in methodToExecute.ReturnProperties)
				{
					if (!propertyValuesToLoad.ContainsKey(returnProperty.Name))
					{
						// Reads from the whole result object's Properties by the return property's
						// name. A return property missing from that collection would fail here.
						propertyValuesToLoad.Add(returnProperty.Name, smartObjectResult.Properties[returnProperty.Name]);
					}
					else
					{
						propertyValuesToLoad[returnProperty.Name] = smartObjectResult.Properties[returnProperty.Name];
					}
				}

				if (propertyValuesToLoad.Count > 0)
				{
					Dictionary<string, SmartProperty> deepCloneDic = new Dictionary<string, SmartProperty>();
					foreach (KeyValuePair<string, SmartProperty> kvp in propertyValuesToLoad)
					{
						// Each property is deep-cloned so that the stored snapshot does not change
						// when the live result objects are reused or altered later.
						SmartProperty deepCloneProperty = (SmartProperty)kvp.Value.DeepClone();
						deepCloneDic.Add(kvp.Key, deepCloneProperty);
					}

					// Add collection to our temp dictionary
					if (this.tempPropertyValues.Keys.Contains(this.saveMappingName))
					{
						int count = 0;
						foreach (string key in this.tempPropertyValues.Keys)
						{
							if (key.StartsWith(this.saveMappingName, StringComparison.Ordinal))
							{
								count++;
							}
						}
						// Keeps keys in tempPropertyValues unique. When "Map" already exists along
						// with one more key starting with "Map", the count is 2 and the new key
						// becomes "Map2". Because the field itself is renamed, later saves in the
						// same pass build on "Map2".
						this.saveMappingName = this.saveMappingName + count;
					}
					this.tempPropertyValues.Add(this.saveMappingName, deepCloneDic);
					// After a snapshot is stored, the caller gets an empty dictionary back. That
					// way the next result row starts fresh and does not carry over values from
					// this row.
					propertyValuesToLoad = new Dictionary<string, SmartProperty>();
				}
			}
			return propertyValuesToLoad;
		}

		/// <summary>
		/// Updates the item reference XML.
		/// </summary>
		/// <param name="saveReferenceSystemName">Name of the save reference system.</param>
		/// <param name="saveReferenceSettings">The save reference settings.</param>
		/// <param name="itemReferencesManager">The item references manager.</param>
		private void UpdateItemReferenceXml(string saveReferenceSystemName, SOSettings saveReferenceSettings, SOItemReferenceManager itemReferencesManager)
		{
			if (!string.IsNullOrEmpty(saveReferenceSystemName))
			{
				if (saveReferenceSettings != null)
				{
					if (!itemReferencesManager.ItemReferenceExists(saveReferenceSystemName))
					{
						itemReferencesManager.CreateItemReference(saveReferenceSystemName, saveReferenceSystemName);
					}
					itemReferencesManager.UpdateSettings(saveReferenceSystemName, saveReferenceSettings);
					this._itemReferenceXml = XElement.Parse(itemReferencesManager.ItemReferencesXml);
					this._activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value = this._itemReferenceXml.ToString();
				}
			}
		}

		/// <summary>
		/// Gets the smart object exception message.
		/// </summary>
		/// <param name="smartObjectException">The smart object exception.</param>
		/// <returns>The smart object exception message.</returns>
		private static StringBuilder GetSmartObjectExceptionMessage(SmartObjectException smartObjectException)
		{
			// We have encountered an exception in the smart object service server so get the exception message
			StringBuilder exceptionMessage = new StringBuilder();
			foreach (SmartObjectExceptionData brokerData in smartObjectException.BrokerData)
			{
				string message = brokerData.Message;
				string serviceName = brokerData.ServiceName;
				string exceptionSeverity = brokerData.Severity.ToString();
				string innerExceptionMessage = brokerData.InnerExceptionMessage;

				exceptionMessage.AppendLine(Resource.Exception_Service + serviceName);
				exceptionMessage.AppendLine(Resource.Exception_Severity + exceptionSeverity);
				exceptionMessage.AppendLine(Resource.Exception_Message + message);
				exceptionMessage.AppendLine(Resource.Exception_InnerExceptionMessage + innerExceptionMessage);
				
			}
			return exceptionMessage;
		}

		/// <summary>
		/// Adds one order-by entry to the list method being executed. The property name may be an
		/// external-definition token and is resolved first. Any direction other than "DESCENDING"
		/// (compared case-insensitively) sorts ascending. This line reads the "direction" attribute
		/// without a null check, so an orderby element that has a property but no direction throws.
		/// </summary>
		private SmartObject ResolveListOrderBy(XElement orderByXml, SmartObject smartObject)
		{
			if (orderByXml.Attribute("property") != null && !string.IsNullOrEmpty(orderByXml.Attribute("property").Value))
			{
				string property = orderByXml.Attribute("property").Value;
				if (Helpers.IsExternalDefinitionToken(property))
				{
					property = this._helpers.ResolveInstanceToken(property);
				}
				string direction = orderByXml.Attribute("direction").Value.ToUpperInvariant();
				if (direction == "DESCENDING")
				{
					smartObject.ListMethods[smartObject.MethodToExecute].OrderBy.Add(this._methodToExecute.ReturnProperties[property], OrderByDirection.DESC);
				}
				else
				{
					smartObject.ListMethods[smartObject.MethodToExecute].OrderBy.Add(this._methodToExecute.ReturnProperties[property], OrderByDirection.ASC);
				}
			}
			return smartObject;
		}

		/// <summary>
		/// Turns the list-options element name into paging arguments for ExecuteList. Page size is
		/// always 1 unless the name is unrecognised. FIRST gives page 1. LAST uses the record count
		/// as the page number, so with one row per page it lands on the final record. INDEX uses
		/// the "index" attribute and falls back to 1 when the attribute is missing. Any other
		/// element name leaves page 0 and size 1.
		/// </summary>
		private static void ResolveListPaging(SmartObjectClientServer smoClient, XElement listOptionXml, out int pageNo_Cache, out int pageSize_Cache, SmartObject smartObject)
		{
			string elementName = listOptionXml.Name.ToString();
			pageNo_Cache = 0;
			pageSize_Cache = 1;
			switch (elementName.ToUpperInvariant())
			{
				case "FIRST":
					pageNo_Cache = 1;
					break;
				case "LAST":
					pageNo_Cache = smoClient.GetNumberOfRecords(smartObject);
					break;

				case "INDEX":
					if (listOptionXml.Attribute("index") != null && !string.IsNullOrEmpty(listOptionXml.Attribute("index").Value))
					{
						if (!int.TryParse(listOptionXml.Attribute("index").Value, out pageNo_Cache))
						{
							// A non-numeric index gives page 0, which is not the same as the
							// missing-attribute case (page 1).
							pageNo_Cache = 0;
						}
					}
					else
					{
						pageNo_Cache = 1;
					}
					break;
				default:
					break;
			}
		}

		#endregion
	}

#pragma warning restore 0618
}
