using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.ClientAPI;
using SourceCode.Hosting.Client.BaseAPI.Extensions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Runtime.Extensions;
using SourceCode.SmartObjects.Runtime.Properties;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation;
using SourceCode.SmartObjects.Runtime.SmartBox.Management;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using ConverterExtensions = SourceCode.SmartObjects.Runtime.Conversion.ConverterExtensions;
using Policy = SourceCode.SmartObjects.Services.SmartBox.Management.Policy;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
	internal class DataAccessManager
	{
		#region Members

		private const long ViewFlagBit = 2;

		private IServiceMarshalling _serviceMarshalling;
		private ISmartObjectProvider _smartObjectProvider;
		private IDataAccessStore _rowSecurityStore;
		#endregion

		#region Properties

		private IServiceMarshalling ServiceMarshalling
		{
			get
			{
				if (_serviceMarshalling == null)
				{
					throw new NullReferenceException("_serviceMarshalling");
				}

				return _serviceMarshalling;
			}
		}

		private ISmartObjectProvider ServiceBrokerStore
		{
			get
			{
				if (_smartObjectProvider == null)
				{
					throw new NullReferenceException("_smartObjectProvider");
				}

				return _smartObjectProvider;
			}
		}

		private IDataAccessStore Store
		{
			// The store is created on first use when the constructor did not supply one, whereas
			// the other two dependencies throw when absent.
			get { return _rowSecurityStore ?? (_rowSecurityStore = new DataAccessStore()); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessManager"/> class.
		/// </summary>
		public DataAccessManager() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessManager"/> class.
		/// </summary>
		/// <param name="store">The data access store.</param>
		/// <param name="serviceMarshalling">The service marshalling.</param>
		internal DataAccessManager(IDataAccessStore store, IServiceMarshalling serviceMarshalling)
			: this(store, serviceMarshalling, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessManager"/> class.
		/// </summary>
		/// <param name="store">The data access store.</param>
		/// <param name="serviceMarshalling">The service marshalling.</param>
		/// <param name="smartObjectProvider">The service broker store.</param>
		internal DataAccessManager(IDataAccessStore store, IServiceMarshalling serviceMarshalling, ISmartObjectProvider smartObjectProvider)
		{
			_rowSecurityStore = store;
			_serviceMarshalling = serviceMarshalling;
			_smartObjectProvider = smartObjectProvider;
		}

		#endregion

		#region Policies

		/// <summary>
		/// Creates the specified policy.
		/// </summary>
		/// <param name="policy">The policy.</param>
		/// <param name="smartObjectSystemName">Name of the smart object system.</param>
		/// <param name="createdByFqn">The created by FQN.</param>
		/// <returns>Returns the Guid of the policy created</returns>
		/// <exception cref="System.Exception"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal Guid CreatePolicy(Policy policy, string smartObjectSystemName, string createdByFqn)
		{
			if (!IsRowSecuritySupported())
			{
				throw new Exception(Resources.ErrorRowSecurityDBVersion);
			}
			var smartBox = Store.GetSmartBoxInfoByTableName(smartObjectSystemName);
			// An empty SmartBoxObjectGuid counts the same as a missing record, meaning the object
			// is not SmartBox-backed.
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			// Besides having a SmartBox record, the object must be a simple SmartBox object: no
			// outbound mode, and every method executes only against its own SmartBox service
			// object.
			if(!IsSimpleSmartBoxObject(policy.SmartObjectGuid))
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			
			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			var smartBoxObject = new PolicyObject()
			{
				Name = GetSmboSystemName(smartBox.SmartBoxXml),
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields,
				SmartObjectGuid = policy.SmartObjectGuid
			};

			// A new policy starts secured by itself, with the same object on both sides, until
			// SetSecuredByObject replaces that.
			var policyDef = new PolicyDefinition()
			{
				SecuredByObject = smartBoxObject,
				Moniker = Guid.NewGuid().ToString(),
				SecuredObject = smartBoxObject,
				SmartBoxSmartObjectGuid = smartBox.SmartBoxObjectGuid
			};

			return Store.CreatePolicy(policyDef, policy.SmartObjectGuid, createdByFqn);
		}

		/// <summary>
		/// Gets the policy, if any, for the specified smart object.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>Returns the policy (or null) for the specified smart object.</returns>
		internal Policy GetPolicyForSmartObject(Guid smartObjectGuid, string userFqn)
		{
			return Store.GetPolicyForSmartObject(smartObjectGuid, userFqn);
		}

		/// <summary>
		/// Gets the policy for the specified policy GUID.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>Returns the policy for the specified policy GUID.</returns>
		internal Policy GetPolicy(Guid policyGuid, string userFqn)
		{
			return Store.GetPolicy(policyGuid, userFqn);
		}

		/// <summary>
		/// Deletes the specified policy.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="deletedByFqn">The deleted by FQN.</param>
		internal void DeletePolicy(Guid policyGuid, string deletedByFqn)
		{
			List<PolicySmartObject> policySmos = Store.GetPolicySmartObjects(null);
			// Associations referenced by other policies are left alone, so deleting this policy
			// clears protection only on associations that it alone used.
			var associationsInOtherPolicies =
				new HashSet<long>(
					from p in policySmos where p.PolicyGuid != policyGuid && p.AssociationID != 0 select p.AssociationID);

			// Id 0 marks an entry with no association, such as the root object, and is never a
			// protection target.
			var associationProtectedState = from p in policySmos where p.PolicyGuid == policyGuid && p.AssociationID != 0 && !associationsInOtherPolicies.Contains(p.AssociationID) select p.AssociationID;
			var associationProtectedStatedictionary =
				associationProtectedState.Distinct().ToDictionary(a => a, a => SmartObjectAssociationProtectedState.None);

			var associationProtection = GetAssociationProtectAction(associationProtectedStatedictionary);

			Store.DeletePolicy(policyGuid, deletedByFqn, associationProtection);
		}

		/// <summary>
		/// Gets the association protect action.
		/// </summary>
		/// <param name="associationProtectedState">State of the association protected.</param>
		/// <returns>Action.</returns>
		private Action GetAssociationProtectAction(Dictionary<long, SmartObjectAssociationProtectedState> associationProtectedState)
		{
			// An empty action is returned rather than null so the store can always invoke it, even
			// when no association state changes.
			Action associationProtection = null;
			if (associationProtectedState.Any())
			{
				associationProtection = () => ServiceBrokerStore.SetProtectedStateOnAssociations(associationProtectedState);
			}
			else
			{
				associationProtection = () => { };
			}
			return associationProtection;
		}

		/// <summary>
		/// Sets the status of the specified policy to enabled or disabled.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="enabled">If set to <c>true</c> [enabled].</param>
		/// <param name="updatedByFqn">The updated by FQN.</param>
		internal void SetPolicyStatus(Guid policyGuid, bool enabled, string updatedByFqn)
		{
			Store.SetPolicyStatus(policyGuid, enabled, updatedByFqn);
		}

		/// <summary>
		/// Sets the whether the specified policy secures the smart object.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="isSmartObjectSecured">if set to <c>true</c> [is smart object secured].</param>
		/// <param name="updatedByFqn">The updated by FQN.</param>
		/// <exception cref="System.ArgumentException">The policy does not exist.</exception>
		/// <exception cref="System.InvalidOperationException">Object is not a simple SmartBox Object.</exception>
		internal void SetSmartObjectSecured(Guid policyGuid, bool isSmartObjectSecured, string updatedByFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, updatedByFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
				ServiceBrokerStore.GetSmartObjectInfo(policy.SmartObjectGuid);

			var smartBoxInfo = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBoxInfo == null || smartBoxInfo.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException("Object is not a simple SmartBox Object.");
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBoxInfo.SmartBoxXml);

			var smartBoxObject = new PolicyObject()
			{
				Name = GetSmboSystemName(smartBoxInfo.SmartBoxXml),
				Schema = smartBoxInfo.SchemaName,
				PrimaryKeyFields = pkFields,
				SmartObjectGuid = policy.SmartObjectGuid,
			};

			var policyDef = new PolicyDefinition()
			{
				PolicyGuid = policy.PolicyGuid,
				Moniker = policy.Moniker,
				SmartBoxSmartObjectGuid = smartBoxInfo.SmartBoxObjectGuid,
				SecuredObject = smartBoxObject
			};
			// The store is called only when the flag actually changes, so repeated calls do
			// nothing.
			if (policy.IsSmartObjectSecured != isSmartObjectSecured)
			{
				Store.SetSmartObjectSecured(policyDef, policyGuid, isSmartObjectSecured, updatedByFqn);
			}

		}

		/// <summary>
		/// Returns true if the database compatibility level supports row security.
		/// </summary>
		/// <returns></returns>
		public bool IsRowSecuritySupported()
		{
			// Row security needs a database compatibility level of at least 130, and both
			// CreatePolicy and SetSecuredByToNone check this first.
			return Store.GetDatabaseCompatibilityLevel() >= 130;
		}

		#endregion

		#region SecuredBy

		internal bool IsSimpleSmartBoxObject(Guid smartObjectGuid)
		{
		  var s = ServiceBrokerStore.GetSmartObjectInfo(smartObjectGuid);
      if (s == null) return false;
      // Outbound objects are rejected before their methods are inspected.
      if (s.Mode == SmartObjectMode.Outbound) return false;

      const string smartBoxServiceType = "SmartBoxService";
      foreach (var m in s.Methods)
      {
        foreach (var exb in m.ExecutionBlocks)
        {
          // The service instance name is compared using the current culture, ignoring case, while
          // the object name below is compared using the invariant culture.
          if (!exb.ServiceInstanceName.Equals(smartBoxServiceType, StringComparison.CurrentCultureIgnoreCase))
          {
            return false;
          }

          if (!exb.ServiceObjectName.Equals(s.Name, StringComparison.InvariantCultureIgnoreCase))
          {
            return false;
          }
        }
      }

      // All execution blocks passing is not enough; a SmartBox record must also exist under the
      // object's name.
      return Store.GetSmartBoxInfoByTableName(s.Name) != null;
		}
		/// <summary>
		/// Determines whether the specified smart object is extended.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>True if extended, else false.</returns>
		internal Guid IsExtendedObject(Guid smartObjectGuid, string userFqn)
		{
			return Store.IsExtendedObject(smartObjectGuid, userFqn);
		}

		/// <summary>
		/// Gets the smart objects which have Secured By mappings to other smart objects and the default properties for the specified smart object.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>Returns the Secured By Objects for the specified smart object.</returns>
		internal IEnumerable<SecuredByObject> GetSecuredByParents(Guid smartObjectGuid, string userFqn)
		{
			var securablesList = new List<SecuredByObject>();

			var associations = Store.GetSecuredByParents(smartObjectGuid, userFqn);
			var validAssociatedSmartObjects = FilterValidAssociatedSmartObjects(associations).ToList();

			// Only associations leaving this object start a path. Their parents' own parents are
			// then added as second-level entries, so paths are at most two hops deep.
			var associatesForSmartObject = validAssociatedSmartObjects.Where(a => a.SmartObjectGuid == smartObjectGuid).ToList();

			foreach (var parent in associatesForSmartObject)
			{
				var secObj = new SecuredByObject()
				{
					SystemName = parent.RefSmartObjectSystemName,
					SmartObjectGuid = parent.RefSmartObjectGuid,
					SmartObjectDisplayName = parent.RefSmartObjectDisplayName,
					AssociationPath = parent.AssociationName,
					AssociationName = parent.AssociationName,
					DisplayName = parent.AssociationDisplayName
				};
				secObj.AssociationPathIds.Add(parent.AssociationId);

				securablesList.Add(secObj);
				var validChildren = validAssociatedSmartObjects.Where(a => a.SmartObjectGuid == parent.RefSmartObjectGuid).ToList();
				if (validChildren.Count > 0)
				{
					//add these children to the list
					foreach (var child in validChildren)
					{
						var secObj2 = new SecuredByObject()
						{
							SystemName = child.RefSmartObjectSystemName,
							SmartObjectGuid = child.RefSmartObjectGuid,
							SmartObjectDisplayName = child.RefSmartObjectDisplayName,
							AssociationName = child.AssociationName,
							DisplayName = child.AssociationDisplayName,
							AssociationPath = parent.AssociationName + "/" + child.AssociationName,
						};
						secObj2.AssociationPathIds.Add(parent.AssociationId);
						secObj2.AssociationPathIds.Add(child.AssociationId);

						securablesList.Add(secObj2);
					}
				}
			}

			return securablesList;
		}

		/// <summary>
		/// Returns the provided associations after removing any that are definitely invalid, paired with whether each one is already secured or specified in the policy.
		/// </summary>
		/// <param name="policy">The policy.</param>
		/// <param name="associatedSmartObjects"></param>
		/// <param name="policyObjects"></param>
		/// <returns></returns>
		internal List<Tuple<AssociatedSmartObject, bool>> FilterInvalidAssociations(Policy policy, IEnumerable<AssociatedSmartObject> associatedSmartObjects, IEnumerable<PolicySmartObject> policyObjects)
		{
			var associations = new List<Tuple<AssociatedSmartObject, bool>>();

			var localMetadataCache = new SmoSmbCache(ServiceBrokerStore, Store);

			var validAssociationFieldCombos = new List<Tuple<AssociatedSmartObject, bool>>();
			foreach (var association in associatedSmartObjects)
			{
				//Filter out ones with duplicated guids in path.
				var array = association.SmartObjectGuidPath.Split('.');
				// A GUID that appears twice in a dot-separated path means the path loops back
				// through the same object. For example, "A.B.A" has 3 parts but only 2 distinct
				// ones, so it is dropped.
				if (array.Distinct().Count() != array.Length)
				{
					// Discard this association 
					continue;
				}

				// Paths that pass through the policy's own object are excluded, because an object
				// cannot be extended to itself.
				if (association.SmartObjectGuidPath.ToUpper().Contains(policy.SmartObjectGuid.ToString("D").ToUpper()))
				{
					continue;
				}

				bool foundMatch = false;
				bool isSecuredObjectOrIsSpecifiedInNode = false;
				// one direction 
				foreach (var policyObject in policyObjects)
				{
					if (policyObject.SmartObjectGuid == policy.SmartObjectGuid)
					{
						// ignore as we can't secured by or extended to ourselves.
						continue;
					}

					var currentPolicySmoSmoGuid = policyObject.SmartObjectGuid.ToString("D").ToUpper();
					// Both sides are upper-cased in "D" format, so the containment test ignores
					// case differences between the stored path and Guid.ToString.
					if (association.SmartObjectGuidPath.ToUpper().Contains(currentPolicySmoSmoGuid))
					{
						// one of this policy's existing smart objects is in this path and doesn't match itself.
						if (policyObject.IsSecuredObject)
						{
							isSecuredObjectOrIsSpecifiedInNode = true;
							break;
						}

						if (policyObject.IsSecuredByObject &&
							policyObject.PolicyGuid == policy.PolicyGuid)
						{
							isSecuredObjectOrIsSpecifiedInNode = true;
							break;
						}

						if (policyObject.IsExtendedToObject || policyObject.IsExtendedToObject)
						{
							if (association.SmartObjectGuidPath.ToUpper().EndsWith(currentPolicySmoSmoGuid))
							{
								isSecuredObjectOrIsSpecifiedInNode = true;
								break;
							}
						}
					}
				}
				if (!foundMatch)
				{
					validAssociationFieldCombos.Add(new Tuple<AssociatedSmartObject, bool>(association, isSecuredObjectOrIsSpecifiedInNode));
				}
			}
			// now discard anything with a duplicated association path
			var associationPathsMatchedForAssociations = new List<string>();
			// Only the first row for each association path is kept. The index steps back after
			// RemoveAt so the element shifted into slot i is not skipped.
			for (var i = 0; i < validAssociationFieldCombos.Count; i++)
			{
				var ot = validAssociationFieldCombos[i];
				var typeName = ot.Item1.AssociationPath;
				if (!associationPathsMatchedForAssociations.Contains(typeName))
				{
					associationPathsMatchedForAssociations.Add(typeName);
				}
				else
				{
					validAssociationFieldCombos.RemoveAt(i);
					i--;
				}
			}
			// now group distinct field sets and 'test' for mappings in both directions.
			var unresolvedAssociations = new List<AssociatedSmartObject>();
			// Each distinct path is validated on its own. Only Valid results are shown, and key
			// mismatches are remembered so that longer paths through them can be dropped below.
			foreach (string associationPath in associationPathsMatchedForAssociations)
			{
				var pathAssociations = new List<AssociatedSmartObject>();
				foreach (var kvp in validAssociationFieldCombos)
				{
					if (kvp.Item1.AssociationPath == associationPath)
					{
						pathAssociations.Add(kvp.Item1);
					}
				}

				AssociatedSmartObject closeInAssociation;
				var resolution = ValidateAssociation(pathAssociations, localMetadataCache, out closeInAssociation);
				if (resolution == AssociationValidationResult.Valid)
				{
					var asValidation =
					(from o in validAssociationFieldCombos
					 where o.Item1 == closeInAssociation
					 select o.Item2)
						.FirstOrDefault();

					// show results with valid mapping.
					associations.Add(new Tuple<AssociatedSmartObject, bool>(closeInAssociation, asValidation));
				}
				else if (resolution == AssociationValidationResult.KeyTypeOrSizeMismatch)
				{
					unresolvedAssociations.Add(closeInAssociation);
				}
			}

			// The loop walks by index and steps back after RemoveAt so that consecutive matches
			// are all removed.
			for (var i = 0; i < associations.Count; i++)
			{
				var item = associations[i];
				// This is a substring match on the association name. Any path that contains a
				// mismatched association's name is removed, including longer chains built on top
				// of it.
				if (unresolvedAssociations.Any(x => item.Item1.AssociationPath.Contains(x.AssociationName)))
				{
					associations.RemoveAt(i);
					i--;
				}
			}

			return associations;
		}

		/// <summary>
		/// Filters the provided associated smart objects and leaves only the one that can be resolved as valid association (based on foreign field names/data types).
		/// </summary>
		/// <param name="associatedSmartObjects">The associated smart objects.</param>
		/// <returns>Only valid ones</returns>
		internal IEnumerable<AssociatedSmartObject> FilterValidAssociatedSmartObjects(IEnumerable<AssociatedSmartObject> associatedSmartObjects)
		{
			var localMetadataCache = new SmoSmbCache(ServiceBrokerStore, Store);

			// now for each distinct association field list; verify the mappings:
			var validAssociationsToReturn = new List<AssociatedSmartObject>();

			// Rows are grouped by association id because one association can span several key
			// fields, one row per field, and the group is validated as a unit.
			foreach (var associationId in associatedSmartObjects.Select(a => a.AssociationId).Distinct())
			{
				List<AssociatedSmartObject> associationsWithId = associatedSmartObjects.Where(a => a.AssociationId == associationId).ToList();
				// Only the representative row of each valid association is returned, so
				// multi-field associations collapse to a single entry.
				var res = ValidateAssociation(associationsWithId, localMetadataCache, out var association);
				if (res == AssociationValidationResult.Valid)
				{
					validAssociationsToReturn.Add(association);
				}
			}

			return validAssociationsToReturn;
		}

		/// <summary>
		/// Gets the secured by object for the Smart Object.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object GUID.</param>
		/// <returns>See summary</returns>
		internal SecuredByObject GetSecuredByObject(Guid smartObjectGuid)
		{
			return Store.GetSecuredByObject(smartObjectGuid);
		}

		/// <summary>
		/// Gets the secured by object for the policy.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="sessionUserFQN">The session user FQN.</param>
		/// <returns>See summary</returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.Exception"></exception>
		internal SecuredByObject GetSecuredByObjectForPolicy(Guid policyGuid, string sessionUserFQN)
		{
			Policy policy = Store.GetPolicy(policyGuid, sessionUserFQN);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));
			return GetSecuredByObjectForPolicy(policy);
		}

		private SecuredByObject GetSecuredByObjectForPolicy(Policy policy)
		{
			PolicySmartObject policySmartObject =
				Store.GetSecuredByObjectsForPolicy(policy.PolicyGuid).FirstOrDefault(s => s.IsSecuredByObject);

			if (policySmartObject == null)
				return null; //no secured by object

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo = ServiceBrokerStore.GetSmartObjectInfo(policySmartObject.SmartObjectGuid);
			if (secSmo == null)
				throw new Exception(String.Format(Resources.ErrorSmartObjectNotExist, policySmartObject.SmartObjectGuid));

			//Secured By object exists
			var secObject = new SecuredByObject()
			{
				PolicyGuid = policy.PolicyGuid,
				SmartObjectGuid = policySmartObject.SmartObjectGuid,
				SystemName = secSmo.Name,
				SmartObjectDisplayName = !string.IsNullOrWhiteSpace(secSmo.Metadata.DisplayName) ? secSmo.Metadata.DisplayName : secSmo.Name,
				DisplayName = !string.IsNullOrWhiteSpace(secSmo.Metadata.DisplayName) ? secSmo.Metadata.DisplayName : secSmo.Name
			};

			// Check for any packaged display properties.
			if (string.IsNullOrWhiteSpace(policy.AclDisplayTemplate))
				return secObject;

			UnpackageAclPropertyTemplate(policy.AclDisplayTemplate, secObject);
			// The same property chosen twice, ignoring case, is shown once.
			if (string.Compare(secObject.Prop1SysName, secObject.Prop2SysName, true) == 0)
			{
				secObject.Prop2SysName = null;
			}

			if (!string.IsNullOrWhiteSpace(secObject.Prop1SysName))
			{
				// A display property that no longer exists on the object is cleared rather than
				// failing the read.
				SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectProperty prop1 = secSmo.Properties.FirstOrDefault(p => p.Name == secObject.Prop1SysName);
				if (prop1 != null)
				{
					secObject.Prop1DisplayName = !string.IsNullOrWhiteSpace(prop1.Metadata.DisplayName) ? prop1.Metadata.DisplayName : prop1.Name;
				}
				else
				{
					secObject.Prop1SysName = null;
				}
			}
			if (!string.IsNullOrWhiteSpace(secObject.Prop2SysName))
			{
				SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectProperty prop2 = secSmo.Properties.FirstOrDefault(p => p.Name == secObject.Prop2SysName);
				if (prop2 != null)
				{
					secObject.Prop2DisplayName = !string.IsNullOrWhiteSpace(prop2.Metadata.DisplayName) ? prop2.Metadata.DisplayName : prop2.Name;
				}
				else
				{
					secObject.Prop2SysName = null;
				}
			}

			// if only one is specified, store it in prop1 - stops things blowing up
			if (secObject.Prop1SysName == null && secObject.Prop2SysName != null)
			{
				secObject.Prop1SysName = secObject.Prop2SysName;
				secObject.Prop1DisplayName = secObject.Prop2DisplayName;
				secObject.Prop2SysName = null;
				secObject.Prop2DisplayName = null;
			}

			return secObject;
		}

		/// <summary>
		/// Sets the secured by object.
		/// </summary>
		/// <param name="securedByObject">The secured by object.</param>
		/// <param name="updatedByFqn">The updated by FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal void SetSecuredByObject(SecuredByObject securedByObject, string updatedByFqn)
		{
			Policy policy = Store.GetPolicy(securedByObject.PolicyGuid, updatedByFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, securedByObject.PolicyGuid));

			//we need the policy guid to clean up the secured by tables
			var policyDef = new PolicyDefinition()
			{
				PolicyGuid = policy.PolicyGuid,
				Moniker = policy.Moniker
			};

			// check secured by descriptor - this must match the secured by object.
			IEnumerable<AssociatedSmartObject> associatedSmartObjects = Store.GetSecuredByParents(policy.SmartObjectGuid, updatedByFqn);
			var availableAssociationIds =
				new HashSet<long>(from a in FilterValidAssociatedSmartObjects(associatedSmartObjects) select a.AssociationId);

			IEnumerable<AssociatedSmartObject> associations =
				from a in associatedSmartObjects
				where securedByObject.AssociationPathIds.Exists(i => i == a.AssociationId) && availableAssociationIds.Contains(a.AssociationId)
				select a;


			// Ids not in the validated set were dropped above, so an invalid association id from
			// the caller never reaches the chain builder.
			List<PolicySmartObject> securedByListSmartObjects = BuildSecuredByList(associations, policy.SmartObjectGuid, securedByObject.SmartObjectGuid);

			var immediateChildren = new List<PolicyObject>();

			var policySmartObjects = Store.GetPolicySmartObjects(null);

			var associationsInOtherPolicies =
				new HashSet<long>(
					from p in policySmartObjects where p.PolicyGuid != policy.PolicyGuid && p.AssociationID != 0 select p.AssociationID);

			// Associations currently protected only by this policy are reset to None first. Those
			// still used by the new chain are switched to All in the loop below, so shared
			// associations keep their state.
			var associationProtectState = from p in policySmartObjects
										  where p.PolicyGuid == policy.PolicyGuid && p.AssociationID != 0 &&
										  (p.IsSecuredByObject || p.IsIntermediateSecuredByObject) &&
										  !associationsInOtherPolicies.Contains(p.AssociationID)
										  select p.AssociationID;
			var associationProtectStateDictionary =
				associationProtectState.Distinct().ToDictionary(a => a, a => SmartObjectAssociationProtectedState.None);

			foreach (var so in securedByListSmartObjects)
			{
				IEnumerable<string> alternateFkFields = so.ForeignKeyFields;

				var pointer = BuildSecuredByPolicyObject(so.SmartObjectGuid, alternateFkFields);
				pointer.IsExtendedTo = false;
				pointer.IsSecuredBy = so.IsSecuredByObject;
				immediateChildren.Add(pointer);

				// The same chain entry can be both the secured object and the secured-by object
				// when the chain has a single element.
				if (so.SmartObjectGuid == policy.SmartObjectGuid)
				{
					policyDef.SecuredObject = pointer;
					policyDef.SmartBoxSmartObjectGuid = pointer.SmartBoxObjectGuid;
				}

				if (so.SmartObjectGuid == securedByObject.SmartObjectGuid)
				{
					policyDef.SecuredByObject = pointer;
				}
				if (so.AssociationID != 0)
				{
					if (associationProtectStateDictionary.ContainsKey(so.AssociationID))
					{
						associationProtectStateDictionary[so.AssociationID] = SmartObjectAssociationProtectedState.All;
					}
					else
					{
						associationProtectStateDictionary.Add(so.AssociationID, SmartObjectAssociationProtectedState.All);
					}
				}
			}

			// we must end with the secured by descriptor
			immediateChildren.Reverse();
			policyDef.SmartObjectsInChain = immediateChildren;

			//Store package 
			var sbdisplay = PackageAclPropertyTemplate(securedByObject);

			var associationProtection = GetAssociationProtectAction(associationProtectStateDictionary);
			// sets secured by object(s) and optionally secures root object
			Store.SetSecuredByObjects(securedByListSmartObjects, policyDef, sbdisplay, updatedByFqn, policy.IsSmartObjectSecured, associationProtection);
		}

		/// <summary>
		/// Sets the secured by to none.
		/// </summary>
		/// <param name="PolicyGuid">The policy GUID.</param>
		/// <param name="updatedByFqn">The updated by FQN.</param>
		/// <exception cref="System.Exception"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal void SetSecuredByToNone(Guid PolicyGuid, string updatedByFqn)
		{
			Policy policy = Store.GetPolicy(PolicyGuid, updatedByFqn);
			if (policy == null)
				throw new Exception(String.Format(Resources.ErrorPolicyNotExist, PolicyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo = ServiceBrokerStore.GetSmartObjectInfo(policy.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, policy.SmartObjectGuid));


			if (!IsRowSecuritySupported())
			{
				throw new Exception(Resources.ErrorRowSecurityDBVersion);
			}
			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			var smartBoxObject = new PolicyObject()
			{
				Name = secSmo.Name,
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields,
				SmartObjectGuid = policy.SmartObjectGuid
			};

			var policyDef = new PolicyDefinition()
			{
				SecuredByObject = smartBoxObject,
				Moniker = policy.Moniker,
				SecuredObject = smartBoxObject,
				SmartBoxSmartObjectGuid = smartBox.SmartBoxObjectGuid,
				PolicyGuid = PolicyGuid
			};

			var policySmartObjects = Store.GetPolicySmartObjects(null);

			var associationsInOtherPolicies =
				new HashSet<long>(
					from p in policySmartObjects where p.PolicyGuid != PolicyGuid && p.AssociationID != 0 select p.AssociationID);

			var associationProtectState = from psmo in policySmartObjects
										  where psmo.PolicyGuid == PolicyGuid && psmo.AssociationID != 0 &&
										  (psmo.IsSecuredByObject || psmo.IsIntermediateSecuredByObject) &&
										  !associationsInOtherPolicies.Contains(psmo.AssociationID)
										  select psmo.AssociationID;
			var associationProtectStateDictionary =
				associationProtectState.Distinct().ToDictionary(a => a, a => SmartObjectAssociationProtectedState.None);

			var associationProtection = GetAssociationProtectAction(associationProtectStateDictionary);

			Store.SetSecuredByToNone(policyDef, updatedByFqn, policy.IsSmartObjectSecured, associationProtection);
		}


		/// <summary>
		/// Sets the acl display fields.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="prop1SysName">Name of the prop1 SYS.</param>
		/// <param name="prop2SysName">Name of the prop2 SYS.</param>
		/// <param name="updatedByFqn">The updated by FQN.</param>
		/// <exception cref="System.Exception"></exception>
		internal void SetAclDisplayFields(Guid policyGuid, string prop1SysName, string prop2SysName, string updatedByFqn)
		{

			if (Store.GetPolicy(policyGuid, updatedByFqn) == null)
				throw new Exception(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			string sbdisplay = PackageAclPropertyTemplate(prop1SysName, prop2SysName);

			Store.SetAclDisplayFields(policyGuid, sbdisplay, updatedByFqn);
		}

		/// <summary>
		/// Builds the secured by policy object.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object GUID.</param>
		/// <param name="foreignKeyFields">The foreign key fields.</param>
		/// <returns></returns>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		private PolicyObject BuildSecuredByPolicyObject(Guid smartObjectGuid, IEnumerable<string> foreignKeyFields)
		{
			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject securedSmo = ServiceBrokerStore.GetSmartObjectInfo(smartObjectGuid);
			if (securedSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, smartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(securedSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);
			Dictionary<string, PolicyObjectFieldType> fkFields = null;

			// Null, empty or whitespace-only foreign key lists give an empty map rather than the
			// UniqueIdAuto fallback of GetFieldTypes.
			if (foreignKeyFields == null || foreignKeyFields.Count(f => !string.IsNullOrWhiteSpace(f)) == 0)
			{
				fkFields = new Dictionary<string, PolicyObjectFieldType>();
			}
			else
			{
				fkFields = GetFieldTypes(smartBox.SmartBoxXml, foreignKeyFields);
			}
			return new PolicyObject()
			{
				Name = securedSmo.Name,
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields,
				ForeignKeyFields = fkFields,
				SmartObjectGuid = securedSmo.Guid,
				SmartBoxObjectGuid = smartBox.SmartBoxObjectGuid
			};
		}

		/// <summary>
		/// Builds the secured-by chain as a list whose first entry is the secured object and whose
		/// last entry is the secured-by object. Each later entry carries the association that links
		/// it to the previous one.
		/// </summary>
		internal List<PolicySmartObject> BuildSecuredByList(IEnumerable<AssociatedSmartObject> path, Guid securedSmartObjectGuid, Guid securedBySmartObjectGuid)
		{
			var list = new List<PolicySmartObject>();

			PolicySmartObject leaf = new PolicySmartObject()
			{
				SmartObjectGuid = securedSmartObjectGuid,
				IsSecuredObject = true,
				IsExtendedToObject = false,
				IsSecuredByObject = false,
			};
			list.Add(leaf);

			// With no path, the object secures itself. The leaf is then both secured and
			// secured-by, and the two GUIDs must be equal.
			if (path == null || !path.Any())
			{
				//this means direct secured by - "just" ensure passed-in guids match.
				if (securedBySmartObjectGuid != securedSmartObjectGuid)
					throw new ArgumentException(Resources.ErrorUnmatchedSecuredAndSecuredByWithoutPath);

				leaf.IsSecuredByObject = true;
				return list;
			}

			PolicySmartObject currentObject = leaf;
			var resolvedGuids = new HashSet<Guid>();
			// The chain is walked upward from the secured object, taking at each step the rows
			// whose child is the current object, until an object has no parent row in the path.
			List<AssociatedSmartObject> found = path.Where(a => a.SmartObjectGuid == currentObject.SmartObjectGuid).ToList();
			while (found.Count > 0)
			{
				// Seeing an object twice means the supplied association ids form a loop. Without
				// this check the walk would never end.
				if (resolvedGuids.Contains(currentObject.SmartObjectGuid))
					throw new ArgumentException(Resources.ErrorCircularReferenceAssociationPath, "AssociationIds");
				resolvedGuids.Add(currentObject.SmartObjectGuid);

				AssociatedSmartObject f = found.First();
				Guid parentId = f.RefSmartObjectGuid;
				long associationId = f.AssociationId;
				// All rows leaving one object must belong to one association and point to one
				// parent; otherwise the path branches and there is no single chain to follow.
				if (found.Any(l => l.AssociationId != associationId || l.RefSmartObjectGuid != parentId))
					throw new ArgumentException(string.Format(
						Resources.ErrorInconsistantSecuredByAssociationPath,
						string.Join("', '", from fo in found select fo.AssociationDisplayName),
						"AssociationIds"));

				currentObject.IsSecuredByObject = false;
				// Foreign and referenced key field lists keep the row order, so position n in one
				// list pairs with position n in the other.
				currentObject.ForeignKeyFields = (from l in found select l.Property).ToList();
				currentObject.ForeignRefFields = (from l in found select l.RefProperty).ToList();
				currentObject.ParentID = parentId;

				// An empty parent GUID is stored as null rather than Guid.Empty.
				if (parentId == Guid.Empty)
				{
					currentObject.ParentID = null;
				}
				else
				{
					currentObject.ParentID = parentId;
				}

				currentObject = new PolicySmartObject()
				{
					SmartObjectGuid = parentId,
					IsSecuredByObject = true,
					IsExtendedToObject = false,
					IsSecuredObject = false,
					AssociationID = associationId
				};
				list.Add(currentObject);

				found = path.Where(a => a.SmartObjectGuid == currentObject.SmartObjectGuid).ToList();
			}

			// The walk must end exactly at the requested secured-by object. A path that stops
			// short or overshoots is rejected.
			if (list.Last().SmartObjectGuid != securedBySmartObjectGuid)
				throw new ArgumentException(Resources.ErrorUnmatchedSecuredAndSecuredByWithoutPath);

			return list;
		}

		/// <summary>
		/// Gets the display properties for the Smart Object identified by securedBySmartObjectGuid.
		/// </summary>
		/// <param name="securedBySmartObjectGuid">The secured by smart object GUID.</param>
		/// <returns>Returns the display properties for the specified smart object.</returns>
		internal IEnumerable<SecuredByObjectDisplayProperty> GetDisplayProperties(Guid securedBySmartObjectGuid)
		{
			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
				ServiceBrokerStore.GetSmartObjectInfo(securedBySmartObjectGuid);

			if (secSmo == null)
				throw new ArgumentException(String.Format(Resources.ErrorSmartObjectNotExist, securedBySmartObjectGuid));

			return
				secSmo.Properties.Select(
					p => new SecuredByObjectDisplayProperty { SystemName = p.Name, DisplayName = p.Metadata.DisplayName });
		}

		/// <summary>
		/// Gets the secured by items for the specified policy.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userFqn">The host user fqn.</param>
		/// <returns>Returns the rows created in the secured by SmartObject based on display fields.</returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal IEnumerable<SecuredByItem> GetSecuredByItems(Guid policyGuid, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));


			SecuredByObject secured = GetSecuredByObjectForPolicy(policy);
			// A policy without a secured-by object has no items, so an empty list is returned
			// rather than an error.
			if (secured == null)
				return new List<SecuredByItem>();

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secured_smo = ServiceBrokerStore.GetSmartObjectInfo(secured.SmartObjectGuid);
			if (secured_smo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, secured.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secured_smo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			var displayFields = new List<string>();
			if (!string.IsNullOrWhiteSpace(secured.Prop1SysName))
			{
				displayFields.Add(secured.Prop1SysName);
			}
			if (!string.IsNullOrWhiteSpace(secured.Prop2SysName))
			{
				displayFields.Add(secured.Prop2SysName);
			}

			var smartBoxObject = new PolicyObject()
			{
				Name = secured_smo.Name,
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields,
				SmartObjectGuid = secured_smo.Guid,
				IsSecuredBy = true,
				DisplayFields = displayFields
			};

			var policyDef = new PolicyDefinition
			{
				SecuredByObject = smartBoxObject,
				PolicyGuid = policy.PolicyGuid,
				Moniker = policy.Moniker,
				SmartBoxSmartObjectGuid = smartBox.SmartBoxObjectGuid,
				SmartObjectsInChain = new List<PolicyObject> { smartBoxObject }
			};

			return Store.GetSecuredByItems(policyDef, userFqn);
		}

		/// <summary>
		/// Gets the items secured by the specified user.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userId">The user identifier.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>Returns the items secured by the specified user.</returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal IEnumerable<SecuredByItem> GetItemsSecuredBy(Guid policyGuid, int userId, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject secured = GetSecuredByObjectForPolicy(policy);
			if (secured == null)
				return new List<SecuredByItem>();

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secured_smo = ServiceBrokerStore.GetSmartObjectInfo(secured.SmartObjectGuid);
			if (secured_smo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, secured.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secured_smo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			var displayFields = new List<string>();
			if (!string.IsNullOrWhiteSpace(secured.Prop1SysName))
			{
				displayFields.Add(secured.Prop1SysName);
			}
			if (!string.IsNullOrWhiteSpace(secured.Prop2SysName))
			{
				displayFields.Add(secured.Prop2SysName);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);
			var smartBoxObject = new PolicyObject()
			{
				Name = secured_smo.Name,
				SmartObjectGuid = secured_smo.Guid,
				Schema = smartBox.SchemaName,
				DisplayFields = displayFields,
				PrimaryKeyFields = pkFields
			};

			var policyDef = new PolicyDefinition
			{
				SecuredByObject = smartBoxObject,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			return Store.GetItemsSecuredBy(policyDef, userId, userFqn);
		}

		/// <summary>
		/// Gets a collection of users and/or roles that have access to the specified primary key values according to the Secured By Object as defined in the Policy.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="primaryKeyValues">The primary key values.</param>
		/// <param name="sessionUserFQN">The session user FQN.</param>
		/// <returns></returns>
		internal IEnumerable<RowAccess> GetItemAccessList(Guid policyGuid,
			IEnumerable<PrimaryKeyValue> primaryKeyValues, string sessionUserFQN)
		{
			// An empty key list is rejected because the access lookup needs at least one key
			// value.
			if (primaryKeyValues == null || !primaryKeyValues.Any())
				throw new ArgumentException("primaryKeyValues");

			Policy policy = Store.GetPolicy(policyGuid, sessionUserFQN);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				return new List<RowAccess>();

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
				ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);

			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			// Key column names are matched case-sensitively against the parsed key fields, so a
			// name differing only in case is rejected.
			foreach (var pkv in primaryKeyValues)
			{
				if (!pkFields.ContainsKey(pkv.ColumnName))
				{
					throw new InvalidOperationException(String.Format(Resources.ErrorUnrecognizedFieldName, pkv.ColumnName));
				}
			}

			var securedBy = new PolicyObject
			{
				PrimaryKeyFields = pkFields,
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker
			};

			return Store.GetItemAccessList(def, primaryKeyValues);
		}

		/// <summary>
		/// Adds the access of users and /or roles to the specified primary key values for the associated policy.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="primaryKeyValues">The primary key values.</param>
		/// <param name="usersToInsert">The users to insert.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		/// <exception cref="System.Exception"></exception>
		internal void AddRowAccess(Guid policyGuid, IEnumerable<PrimaryKeyValue> primaryKeyValues, IEnumerable<RowAccess> usersToInsert, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			// Changing row access requires a secured-by object, unlike the read methods, which
			// return an empty result.
			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			foreach (var pkv in primaryKeyValues)
			{
				if (!pkFields.ContainsKey(pkv.ColumnName))
				{
					throw new InvalidOperationException(String.Format(Resources.ErrorUnrecognizedFieldName, pkv.ColumnName));
				}
			}

			var securedBy = new PolicyObject
			{
				PrimaryKeyFields = pkFields,
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			//validate that the roles and users exist.
			IAuthorizationService auth =
				(IAuthorizationService)_serviceMarshalling.GetHostedService(typeof(IAuthorizationService));

			// Every identity is checked before anything is stored. An unparsable type throws here,
			// and whatever GetIdentity does for an unknown identifier happens before the write.
			foreach (RowAccess user in usersToInsert)
			{
				IdentityType type;
				if (!Enum.TryParse(user.GroupType, out type))
					throw new Exception(string.Format(Resources.ErrorInvalidIdentityType, user.GroupType));

				auth.GetIdentity(user.Identifier, type);
			}

			Store.AddRowAccess(def, primaryKeyValues, usersToInsert, userFqn);
		}

		/// <summary>
		/// Verifies the GUID's passed in for secured by match the appropriate casing.
		/// </summary>
		/// <param name="securedByItems">The secured by items.</param>
		/// <param name="keyFields">The key fields.</param>
		/// <returns></returns>
		internal IEnumerable<SecuredByItem> VerifySecuredByItems(IEnumerable<SecuredByItem> securedByItems, Dictionary<string, PolicyObjectFieldType> keyFields)
		{
			// Key sets are compared upper-cased, so each row must name exactly the key columns,
			// ignoring case, with none missing and no extras.
			var keys = new HashSet<string>(keyFields.Keys.Select(k => k.ToUpper()));
			foreach (var row in securedByItems)
			{
				if (row.ColumnNameValues == null || !row.ColumnNameValues.Any())
				{
					throw new ArgumentException(Resources.ErrorColumnNameValuesNotSet);
				}

				// A null column name maps to null and fails the set comparison.
				if (!keys.SetEquals(row.ColumnNameValues.Select(k => k?.ColumnName?.ToUpper())))
				{
					throw new ArgumentException(Resources.ErrorIncorrectKeyColumn);
				}

				// GUID key values are lower-cased in place, which changes the caller's items.
				// Equal keys then compare equal in the distinct step.
				foreach (var guidField in keyFields.Where(p => p.Value.SqlType == SqlDbType.UniqueIdentifier))
				{
					foreach (var guid in row.ColumnNameValues.Where(pkv => string.Compare(pkv.ColumnName, guidField.Key, true) == 0))
					{
						// guid values must be lowercase, convert if necessary.
						guid.ColumnValue = guid.ColumnValue.ToLower();
					}
				}
			}
			// Duplicate rows are removed only after normalisation, using
			// SecuredByItemEqualityComparer.
			return securedByItems.Distinct(new SecuredByItemEqualityComparer());
		}

		/// <summary>
		/// Adds the role view access.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userIdToAddAccessTo">The user identifier to add to role view to.</param>
		/// <param name="securedByItemsToAddAccessTo">The secured by items to add access to.</param>
		/// <param name="userFqn">The user FQN.</param>
		internal void AddRowAccessRoleView(Guid policyGuid, int userIdToAddAccessTo, IEnumerable<SecuredByItem> securedByItemsToAddAccessTo, string userFqn)
		{
			IAuthorizationService auth =
				(IAuthorizationService)ServiceMarshalling.GetHostedService(typeof(IAuthorizationService));

			// The target user is resolved before any policy work, so an unknown user fails with
			// IdentityNotFoundException.
			var user = auth.GetIdentity(userIdToAddAccessTo);
			if (user == null)
				throw new IdentityNotFoundException(userIdToAddAccessTo, IdentityType.User);

			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			securedByItemsToAddAccessTo = VerifySecuredByItems(securedByItemsToAddAccessTo, pkFields);

			var securedBy = new PolicyObject
			{
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			// Each row becomes a JSON object keyed by column name. A column name repeated in one
			// row makes JObject.Add throw.
			var jArr = new JArray();
			foreach (var row in securedByItemsToAddAccessTo)
			{
				var rowJobj = new JObject();
				foreach (var cv in row.ColumnNameValues)
				{
					rowJobj.Add(cv.ColumnName, cv.ColumnValue);
				}

				jArr.Add(rowJobj);
			}
			var jsonSecuredByItems = jArr.ToString();
			Store.AddRowAccessRoleView(def, userIdToAddAccessTo, jsonSecuredByItems, userFqn);
		}

		/// <summary>
		/// Removes the row access role view.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userIdToRevokeAccessFrom">The user identifier to revoke access from.</param>
		/// <param name="securedByItemsToRemoveAccessTo">The secured by items to remove access to.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		/// <exception cref="System.Exception"></exception>
		internal void RemoveRowAccessRoleView(Guid policyGuid, int userIdToRevokeAccessFrom, IEnumerable<SecuredByItem> securedByItemsToRemoveAccessTo, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			var securedBy = new PolicyObject
			{
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
				PrimaryKeyFields = pkFields
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			var jArr = new JArray();
			foreach (var row in securedByItemsToRemoveAccessTo)
			{
				var rowJobj = new JObject();
				foreach (var cv in row.ColumnNameValues)
				{
					rowJobj.Add(cv.ColumnName, cv.ColumnValue);
				}

				jArr.Add(rowJobj);
			}

			// An empty removal list is rejected, whereas the add path sends an empty array
			// through.
			if (jArr.Count == 0)
				throw new Exception("SecuredBy items were not provided");

			var jsonSecuredByItems = jArr.ToString();
			Store.RemoveRowAccessRoleView(def, userIdToRevokeAccessFrom, jsonSecuredByItems, userFqn);
		}

		/// <summary>
		/// Deletes all row access for the specified users.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="usersToDelete">The users to delete.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		internal void DeleteAllRowAccessForUsers(Guid policyGuid, IEnumerable<RowAccess> usersToDelete, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			var securedBy = new PolicyObject
			{
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			Store.DeleteAllRowAccessForUsers(def, usersToDelete, userFqn);
		}

		/// <summary>
		/// Deletes the row access.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="primaryKeyValues">The primary key values.</param>
		/// <param name="usersToDelete">The users to delete.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException">
		/// </exception>
		internal void DeleteRowAccess(Guid policyGuid, IEnumerable<PrimaryKeyValue> primaryKeyValues, IEnumerable<RowAccess> usersToDelete, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(smartBox.SmartBoxXml);

			foreach (var pkv in primaryKeyValues)
			{
				if (!pkFields.ContainsKey(pkv.ColumnName))
				{
					throw new InvalidOperationException(String.Format(Resources.ErrorUnrecognizedFieldName, pkv.ColumnName));
				}
			}

			var securedBy = new PolicyObject
			{
				PrimaryKeyFields = pkFields,
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			Store.DeleteRowAccess(def, primaryKeyValues, usersToDelete, userFqn);
		}

		/// <summary>
		/// Gets all row access applicable to the specified policyGuid.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		public IEnumerable<RowAccess> GetPolicyRowAccessList(Guid policyGuid, string userFqn)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));


			SecuredByObject securedByObject = GetSecuredByObjectForPolicy(policy);
			if (securedByObject == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSecuredBySmartObjectNotExist, policyGuid));

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject secSmo =
			ServiceBrokerStore.GetSmartObjectInfo(securedByObject.SmartObjectGuid);
			if (secSmo == null)
				throw new InvalidOperationException(String.Format(Resources.ErrorSmartObjectNotExist, securedByObject.SmartObjectGuid));

			var smartBox = Store.GetSmartBoxInfoByTableName(secSmo.Name);
			if (smartBox == null || smartBox.SmartBoxObjectGuid == Guid.Empty)
			{
				throw new InvalidOperationException(Resources.ErrorObjectNotSmartBoxObject);
			}

			var securedBy = new PolicyObject
			{
				Name = secSmo.Name,
				SmartObjectGuid = secSmo.Guid,
				Schema = smartBox.SchemaName,
			};

			var def = new PolicyDefinition
			{
				SecuredByObject = securedBy,
				Moniker = policy.Moniker,
				PolicyGuid = policy.PolicyGuid
			};

			return Store.GetPolicyRowAccessList(def, userFqn);
		}

		#endregion

		#region Extended Objects

		/// <summary>
		/// Gets the extendable objects.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <param name="level">The level.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.Exception"></exception>
		internal IEnumerable<SecuredObject> GetExtendableObjects(Guid policyGuid, string userFqn, int level = 10)
		{
			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			// The search depth defaults to 10 levels.
			IEnumerable<AssociatedSmartObject> associatedSmartObjects = Store.GetSecureableObjects(policy.SmartObjectGuid, userFqn, level);

			IEnumerable<PolicySmartObject> existingPolicyObjects = Store.GetPolicySmartObjects(null);

			List<Tuple<AssociatedSmartObject, bool>> associations = FilterInvalidAssociations(policy, associatedSmartObjects, existingPolicyObjects);

			var returnObject = new List<SecuredObject>();
			foreach (var association in associations)
			{
				var thisObject = new SecuredObject();
				thisObject.AssociationDisplayName = association.Item1.AssociationDisplayName;
				thisObject.AssociationSystemName = association.Item1.AssociationName;
				thisObject.SmartObjectDisplayName = association.Item1.SmartObjectDisplayName;
				thisObject.SmartObjectGuid = association.Item1.SmartObjectGuid;
				if (!string.IsNullOrWhiteSpace(association.Item1.AssociationIdPath))
				{
					try
					{
						// A path segment that will not parse fails the whole call, with the raw
						// path in the message.
						thisObject.AssociationPathIds.AddRange(from s in association.Item1.AssociationIdPath.Split('.') where !string.IsNullOrWhiteSpace(s) select long.Parse(s));
					}
					catch (Exception ex)
					{
						throw new Exception(string.Format(Resources.ErrorInvalidAssociationPathId, association.Item1.AssociationIdPath), ex);
					}
				}
				if (!string.IsNullOrWhiteSpace(association.Item1.SmartObjectGuidPath))
				{
					try
					{
						thisObject.SmartObjectGuidPath.AddRange(from s in association.Item1.SmartObjectGuidPath.Split('.') where !string.IsNullOrWhiteSpace(s) select Guid.Parse(s));
					}
					catch (Exception ex)
					{
						throw new Exception(string.Format(Resources.ErrorInvalidSmartObjectGUID, association.Item1.SmartObjectGuidPath), ex);
					}
				}
				if (!string.IsNullOrWhiteSpace(association.Item1.SmartObjectDisplayNamePath))
				{
					thisObject.SmartObjectPathDisplayNames.AddRange(from s in association.Item1.SmartObjectDisplayNamePath.Split('.') where !string.IsNullOrWhiteSpace(s) select s);
				}
				if (!string.IsNullOrWhiteSpace(association.Item1.SmartObjectNamePath))
				{
					thisObject.SmartObjectPathNames.AddRange(from s in association.Item1.SmartObjectNamePath.Split('.') where !string.IsNullOrWhiteSpace(s) select s);
				}
				if (!string.IsNullOrWhiteSpace(association.Item1.AssociationPath))
				{
					thisObject.AssociationPath.AddRange(from s in association.Item1.AssociationPath.Split('.') where !string.IsNullOrWhiteSpace(s) select s);
				}
				thisObject.Level = association.Item1.Level;
				thisObject.IsSecured = association.Item2;
				returnObject.Add(thisObject);
			}
			return returnObject;
		}

		/// <summary>
		/// Gets the extended objects.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns>Returns the extended objects for the specified policy.</returns>
		internal IEnumerable<SecuredObject> GetExtendedObjects(Guid policyGuid, string userFqn)
		{
			IEnumerable<SecuredObject> extendableObjects = GetExtendableObjects(policyGuid, userFqn);
			IEnumerable<PolicySmartObject> extendedObjects = Store.GetExtendedToObjectsForPolicy(policyGuid);
			var returnObject = new List<SecuredObject>();
			foreach (var so in extendableObjects)
			{
				// Only entries flagged by FilterInvalidAssociations as touching existing policy
				// objects are candidates.
				if (so.IsSecured)
				{
					var found = new List<long>();
					foreach (var id in so.AssociationPathIds)
					{
						foreach (var extendedObject in extendedObjects)
						{
							if (extendedObject.AssociationID == id) found.Add(id);
						}
					}
					// An object counts as extended only when every association on its path is
					// stored as extended for the policy. For example, a two-hop path with one
					// stored link is not listed.
					if (found.Count == so.AssociationPathIds.Count)
						returnObject.Add(so);
				}
			}
			return returnObject;
		}

		/// <summary>
		/// Adds the extended object.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="securedObjectToAdd">The secured object to add.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		internal IEnumerable<SecuredObject> AddExtendedObject(Guid policyGuid, SecuredObject securedObjectToAdd, string userFqn)
		{
			IEnumerable<SecuredObject> extendableObjects = GetExtendableObjects(policyGuid, userFqn);
			IEnumerable<SecuredObject> extendedObjects = GetExtendedObjects(policyGuid, userFqn);

			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			PolicyDefinition def = CreateExtendedPolicyDefinition(policy, userFqn);

			//Need to build up the 'securedby' objects by examining the Acl Selection (if any)
			//plus any SecuredBy <-> SecuredTo objects beneath the securedObjectToAdd
			IEnumerable<AssociatedSmartObject> associatedPersistedSmartObjects = Store.GetSecuredByParents(securedObjectToAdd.SmartObjectGuid, userFqn);
			var availableAssociationIds =
				new HashSet<long>(from a in FilterValidAssociatedSmartObjects(associatedPersistedSmartObjects) select a.AssociationId);

			//Just build as if this new object is the 'acl secured object'
			var associatedSmartObjects = (from asmo in associatedPersistedSmartObjects
										  where securedObjectToAdd.AssociationPathIds.Exists(i => i == asmo.AssociationId) && availableAssociationIds.Contains(asmo.AssociationId)
										  select asmo).ToList();
			List<PolicySmartObject> securedList = BuildSecuredByList(associatedSmartObjects, securedObjectToAdd.SmartObjectGuid, policy.SmartObjectGuid);

			//In addition, we'll need to build up any existing secured/extended object chains - those which are NOT under
			//the new extended object - we need to ensure those new extended objects are part of a new set of SecuredBy children
			var immediateTypes = new List<PolicyObject>();
			// The new object's path is merged first, then each existing extended path, sharing
			// nodes that are already present.
			GetSecuredChildren(securedList, securedObjectToAdd.SmartObjectGuidPath, null, immediateTypes);

			foreach (SecuredObject securedChild in extendedObjects)
			{
				GetSecuredChildren(securedList, securedChild.SmartObjectGuidPath, null, immediateTypes);
			}

			if (immediateTypes.Count > 0)
			{
				def.SecuredObject.ImmediateChildren = immediateTypes;
			}

			List<PolicySmartObject> chain = new List<PolicySmartObject>();

			// The chain root is the policy object: secured, not extended, with no parent and
			// association 0.
			chain.Add(GetChainObject(Guid.Empty, policy.SmartObjectGuid, 0, true, false));

			//Build up the extendedto chain - its chains of new extended objects
			foreach (SecuredObject existingExtendedObject in extendedObjects)
			{
				GetExtendedObjectChain(policy.SmartObjectGuid, existingExtendedObject, null, chain);
			}

			//now we can process the new object, starting from the secured/existing extended object
			GetExtendedObjectChain(policy.SmartObjectGuid, securedObjectToAdd, null, chain);

			// After an add, every association on an extended link is marked fully protected,
			// including ones already protected. Set to All again, such an association is
			// unchanged.
			var associationProtectedState = from p in chain where p.AssociationID > 0 && p.IsExtendedToObject select p.AssociationID;
			var associationProtectedStateDictionary =
				associationProtectedState.Distinct().ToDictionary(a => a, a => SmartObjectAssociationProtectedState.All);

			Action associationProtect = () => ServiceBrokerStore.SetProtectedStateOnAssociations(associationProtectedStateDictionary);

			try

			{
				Store.SetExtendedObjects(chain, def, userFqn, policy.Enabled, associationProtect, true);
			}
			catch (Exception ex)
			{
				//a sql exception can cause the api to fail in some scenarios, where association is incorrect
				//even with the filtering.  For instance, if you try to extend an object further down the chain than the securedby->secured chain
				if (ex.Message.IndexOf(String.Format(Resources.ErrorCompiledSqlExecution, "CreateExtendedObjects")) >= 0)
				{
					if (GetSecuredByObjectForPolicy(policyGuid, userFqn) == null)
					{
						// Resetting secured-by to none rebuilds the policy's base definition
						// before the same chain is applied a second time.
						SetSecuredByToNone(policyGuid, userFqn);
						//re-run sql after resetting the secured by object
						Store.SetExtendedObjects(chain, def, userFqn, policy.Enabled, associationProtect, true);
					}
					else
					{
						throw;
					}
				}
				else
				{
					throw;
				}
			}

			// The result follows the store's persisted order of extended objects and keeps only
			// those still offered as extendable.
			return from epo in Store.GetExtendedToObjectsForPolicy(policyGuid)
				   let found = extendableObjects.FirstOrDefault(e => e.SmartObjectGuid == epo.SmartObjectGuid)
				   where found != null
				   select found;
		}

		/// <summary>
		/// Deletes the extended object.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="securedObjectToDelete">The secured object to delete.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">
		/// </exception>
		/// <exception cref="System.Exception">
		/// </exception>
		internal IEnumerable<SecuredObject> DeleteExtendedObject(Guid policyGuid, SecuredObject securedObjectToDelete, string userFqn)
		{
			IEnumerable<SecuredObject> extendableObjects = GetExtendableObjects(policyGuid, userFqn);
			IEnumerable<SecuredObject> extendedObjects = GetExtendedObjects(policyGuid, userFqn);
			var associationsInOtherPolicies =
				new HashSet<long>(
					from p in Store.GetPolicySmartObjects(null) where p.PolicyGuid != policyGuid && p.AssociationID != 0 select p.AssociationID);

			// Every association on the current extended paths starts as None unless another policy
			// uses it. Those that remain in the rebuilt chain are set back to All further down.
			var associationProtectedState = (from so in extendedObjects
											 from pathId in so.AssociationPathIds
											 where pathId > 0 && !associationsInOtherPolicies.Contains(pathId)
											 select pathId).Distinct();

			var associationProtectedStateDictionary =
				associationProtectedState.Distinct().ToDictionary(a => a, a => SmartObjectAssociationProtectedState.None);

			Policy policy = Store.GetPolicy(policyGuid, userFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			PolicyDefinition def = CreateExtendedPolicyDefinition(policy, userFqn);

			//Need to build up the 'securedby' objects by examining the Acl Selection (if any), plus any SecuredBy <-> SecuredTo objects beneath the securedObjectToDelete
			IEnumerable<AssociatedSmartObject> associatedPersistedSmartObjects = Store.GetSecuredByParents(securedObjectToDelete.SmartObjectGuid, userFqn);

			var availableAssociationIds =
				new HashSet<long>(from a in FilterValidAssociatedSmartObjects(associatedPersistedSmartObjects) select a.AssociationId);

			//Just build as if this new object is the 'acl secured object'
			var associatedSmartObjects = (from asmo in associatedPersistedSmartObjects
										  where securedObjectToDelete.AssociationPathIds.Exists(i => i == asmo.AssociationId) && availableAssociationIds.Contains(asmo.AssociationId)
										  select asmo).ToList();
			List<PolicySmartObject> securedList = BuildSecuredByList(associatedSmartObjects, securedObjectToDelete.SmartObjectGuid, policy.SmartObjectGuid);

			//In addition, we'll need to build up any existing secured/extended object chains - those which are NOT under the new extended object - we need to ensure those new extended
			//objects are part of a new set of SecuredBy children
			var immediateTypes = new List<PolicyObject>();

			foreach (SecuredObject securedChild in extendedObjects)
			{
				// The path being deleted is passed as the exclusion, so its last object is left
				// out of the rebuilt secured-by children.
				GetSecuredChildren(securedList, securedChild.SmartObjectGuidPath, securedObjectToDelete.SmartObjectGuidPath, immediateTypes);
			}

			if (immediateTypes.Count > 0)
			{
				def.SecuredObject.ImmediateChildren = immediateTypes;
			}

			List<PolicySmartObject> chain = new List<PolicySmartObject>();

			chain.Add(GetChainObject(Guid.Empty, policy.SmartObjectGuid, 0, true, false));

			//Build up the extendedto chain - its chains of new extended objects
			foreach (SecuredObject existingExtendedObject in extendedObjects)
			{
				GetExtendedObjectChain(policy.SmartObjectGuid, existingExtendedObject, securedObjectToDelete.SmartObjectGuidPath, chain);
			}

			// Deleting the last extension from a policy whose own object is unsecured would leave
			// it protecting nothing, so this is refused.
			if (immediateTypes.Count == 0 && !policy.IsSmartObjectSecured)
			{
				throw new Exception(Resources.ErrorPolicyObjectNotSecured);
			}

			foreach (var p in chain.Where(p => p.AssociationID != 0 && p.IsExtendedToObject).Select(p => p.AssociationID).Distinct())
			{
				if (associationProtectedStateDictionary.ContainsKey(p))
				{
					associationProtectedStateDictionary[p] = SmartObjectAssociationProtectedState.All;
				}
				else
				{
					associationProtectedStateDictionary.Add(p, SmartObjectAssociationProtectedState.All);
				}
			}

			var associationProtection = GetAssociationProtectAction(associationProtectedStateDictionary);

			Store.SetExtendedObjects(chain, def, userFqn, policy.Enabled, associationProtection, false);

			return from epo in Store.GetExtendedToObjectsForPolicy(policyGuid)
				   let found = extendableObjects.FirstOrDefault(e => e.SmartObjectGuid == epo.SmartObjectGuid)
				   where found != null
				   select found;
		}

		/// <summary>
		/// Creates the extended policy definition.
		/// </summary>
		/// <param name="policy">The policy.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		internal PolicyDefinition CreateExtendedPolicyDefinition(Policy policy, string userFqn)
		{
			var secObj = new PolicyObject()
			{
				SmartObjectGuid = policy.SmartObjectGuid,
			};

			SecuredByObject secBy = GetSecuredByObjectForPolicy(policy);

			// Without a secured-by object, the policy object itself stands in as secured-by.
			var secBySmo = new PolicyObject()
			{
				SmartObjectGuid = secBy == null ? policy.SmartObjectGuid : secBy.SmartObjectGuid,
			};

			return new PolicyDefinition()
			{
				PolicyGuid = policy.PolicyGuid,
				Moniker = policy.Moniker,
				SecuredObject = secObj,
				SecuredByObject = secBySmo,
			};
		}

		/// <summary>
		/// Gets the secured children.
		/// </summary>
		/// <param name="policySBOs">The policy SBOs.</param>
		/// <param name="association">The association.</param>
		/// <param name="excludedSmOs">The excluded sm os.</param>
		/// <param name="children">The children.</param>
		internal void GetSecuredChildren(List<PolicySmartObject> policySBOs, List<Guid> association, List<Guid> excludedSmOs, List<PolicyObject> children)
		{
			if (association == null || association.Count <= 0)
			{
				return;
			}
			var tmpList = association.ToList();

			// Only the head of the path is resolved here. The rest of the path recurses into a
			// fresh list that becomes this node's children.
			Guid currentGuid = tmpList[0];

			var secoObj = GetSecuredObjectChild(currentGuid, children);

			if (secoObj == null)
			{
				secoObj = GetSecuredChild(policySBOs, currentGuid);

				if (excludedSmOs != null)
				{
					// An exclusion compares only against the final GUID of the excluded path.
					if (!excludedSmOs.LastOrDefault().Equals(secoObj.SmartObjectGuid))
					{
						AddImmediateChild(children, secoObj);
					}
				}
				else
				{
					AddImmediateChild(children, secoObj);
				}
			}

			tmpList.RemoveAt(0);
			if (tmpList.Count != 0)
			{
				var innerChildren = new List<PolicyObject>();
				GetSecuredChildren(policySBOs, tmpList, excludedSmOs, innerChildren);
				secoObj.ImmediateChildren = innerChildren;
			}
		}

		private static void AddImmediateChild(List<PolicyObject> children, PolicyObject child)
		{
			var children1 = children.Where(x => x.SmartObjectGuid.Equals(child.SmartObjectGuid)).FirstOrDefault();
			if (children1 == null)
			{
				children.Add(child);
			}
		}

		/// <summary>
		/// Gets the secured object child.
		/// </summary>
		/// <param name="childGuid">The child GUID.</param>
		/// <param name="children">The children.</param>
		/// <returns></returns>
		internal PolicyObject GetSecuredObjectChild(Guid childGuid, IList<PolicyObject> children)
		{
			if (children == null)
				return null;

			foreach (PolicyObject child in children)
			{
				// The search descends into each branch in turn until a match is found.
				if (child.SmartObjectGuid == childGuid)
					return child;
				else
				{
					var match = GetSecuredObjectChild(childGuid, child.ImmediateChildren);
					if (match != null)
						return match;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the extended object chain.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="securedObject">The secured object.</param>
		/// <param name="excludedSmOs">The excluded sm os.</param>
		/// <param name="chain">The chain.</param>
		internal void GetExtendedObjectChain(Guid parent, SecuredObject securedObject, List<Guid> excludedSmOs, List<PolicySmartObject> chain)
		{
			int count = -1;
			// The count index lines up each path GUID with the association id at the same position
			// in AssociationPathIds, so both lists must have equal length.
			foreach (var extended in securedObject.SmartObjectGuidPath)
			{
				count++;

				Guid guid = extended;
				// Objects already in the chain are not added again, but parent still advances to
				// them so that later hops attach beneath the shared node.
				PolicySmartObject ptoEntry = chain.Where(x => x.SmartObjectGuid == guid).FirstOrDefault();

				if (ptoEntry == null)
				{
					if (excludedSmOs != null)
					{
						//First check if this object in the smartobject path will be considered a secured remnant of a secured
						//by->secured-> (...) secured by chain descendant, and part of the path we want to build.
						if (!excludedSmOs.LastOrDefault().Equals(guid))
						{
							//Top of chain already exists.
							if (parent.Equals(Guid.Empty))
							{
								// When parent is empty, the entry's parent becomes the secured
								// object's own GUID.
								chain.Add(GetChainObject(parent.Equals(Guid.Empty) ? securedObject.SmartObjectGuid : parent, extended, securedObject.AssociationPathIds[count], false, true));
							}
							else if (chain.Where(x => x.SmartObjectGuid.Equals(parent)).FirstOrDefault() != null)
							{
								chain.Add(GetChainObject(parent, extended, securedObject.AssociationPathIds[count], false, true));
							}
						}
					}

					if (excludedSmOs == null)//Not a remnant of a secured by->secured chain, so add it to the extended chain
					{
						chain.Add(GetChainObject(parent.Equals(Guid.Empty) ? securedObject.SmartObjectGuid : parent, extended, securedObject.AssociationPathIds[count], false, true));
					}
				}

				// Each hop becomes the parent of the next, so the path is laid out in order from
				// the root outward.
				parent = extended;
			}
		}

		/// <summary>
		/// Gets the chain object.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="guid">The unique identifier.</param>
		/// <param name="associationID">The association identifier.</param>
		/// <param name="isSecured">if set to <c>true</c> [is secured].</param>
		/// <param name="isExtended">if set to <c>true</c> [is extended].</param>
		/// <returns></returns>
		internal PolicySmartObject GetChainObject(Guid parent, Guid guid, long associationID, bool isSecured, bool isExtended)
		{
			return new PolicySmartObject()
			{
				SmartObjectGuid = guid,
				ParentID = parent,
				IsSecuredObject = isSecured,
				IsExtendedToObject = isExtended,
				AssociationID = associationID,
				ID = Guid.NewGuid()
			};
		}

		/// <summary>
		/// Gets the secured child.
		/// </summary>
		/// <param name="policySBOs">The policy SBOs.</param>
		/// <param name="guid">The unique identifier.</param>
		/// <returns></returns>
		internal PolicyObject GetSecuredChild(List<PolicySmartObject> policySBOs, Guid guid)
		{
			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smo = ServiceBrokerStore.GetSmartObjectInfo(guid);
			// The object must exist and be SmartBox-backed. Unlike the other lookups, nothing here
			// checks for null.
			SmartBoxInfo sbox = Store.GetSmartBoxInfoByTableName(smo.Name);

			PolicySmartObject policySBO = (from p in policySBOs
										   where p.SmartObjectGuid.Equals(smo.Guid)
										   select p).FirstOrDefault();

			Dictionary<string, PolicyObjectFieldType> pkFields = ExtractKeysAndTypes(sbox.SmartBoxXml);
			// Objects outside the secured-by list use their own primary keys as foreign keys;
			// listed objects use the foreign key fields recorded for them in the chain.
			Dictionary<string, PolicyObjectFieldType> fkFields = policySBO == null ? pkFields : GetFieldTypes(sbox.SmartBoxXml, policySBO.ForeignKeyFields);

			return new PolicyObject
			{
				Schema = sbox.SchemaName,
				Name = smo.Name,
				PrimaryKeyFields = pkFields,
				ForeignKeyFields = fkFields,
				SmartObjectGuid = guid,
				IsExtendedTo = true
			};
		}

		/// <summary>
		/// Gets the policy smart object associations.
		/// </summary>
		/// <param name="policySmartObjects">The policy smart objects.</param>
		/// <returns></returns>
		internal Dictionary<List<long>, PolicySmartObject> GetPolicySmartObjectAssociations(IEnumerable<PolicySmartObject> policySmartObjects)
		{
			Dictionary<List<long>, PolicySmartObject> dictPolicySOAssociations = new Dictionary<List<long>, PolicySmartObject>();
			List<PolicySmartObject> leafs = new List<PolicySmartObject>(); //The extended entry point - the 'leaf' on the policy smart object 'tree'

			foreach (PolicySmartObject so in policySmartObjects)
			{
				// A leaf is an entry with a parent and no child entries. Its association ids are
				// gathered from leaf to root and then reversed, so each dictionary key lists the
				// ids from root to leaf.
				if (so.ParentID != Guid.Empty && IsExtended(so, policySmartObjects))
				{
					leafs.Add(so);
				}
			}

			foreach (PolicySmartObject leaf in leafs)
			{
				List<long> associations = new List<long>();
				GetSmartObjectAssociations(leaf, policySmartObjects, associations);

				associations.Reverse();

				// The key is a List reference, so later lookups must use the same list instance.
				dictPolicySOAssociations.Add(associations, leaf);
			}

			return dictPolicySOAssociations;
		}

		/// <summary>
		/// Gets the smart object associations.
		/// </summary>
		/// <param name="policySmartObject">The policy smart object.</param>
		/// <param name="policySmartObjects">The policy smart objects.</param>
		/// <param name="associations">The associations.</param>
		internal void GetSmartObjectAssociations(PolicySmartObject policySmartObject, IEnumerable<PolicySmartObject> policySmartObjects, List<long> associations)
		{
			// Recursion stops at the root, whose parent is empty, or when a parent id has no
			// matching entry.
			if (policySmartObject == null || policySmartObject.ParentID == Guid.Empty)
				return;

			associations.Add(policySmartObject.AssociationID);

			//get parent
			GetSmartObjectAssociations(policySmartObjects.Where(x => x.ID == policySmartObject.ParentID).FirstOrDefault(), policySmartObjects, associations);
		}

		/// <summary>
		/// Determines whether the specified policy object is extended.
		/// </summary>
		/// <param name="policyObject">The policy object.</param>
		/// <param name="smartObjects">The smart objects.</param>
		/// <returns></returns>
		internal bool IsExtended(PolicySmartObject policyObject, IEnumerable<PolicySmartObject> smartObjects)
		{
			// The result is true when no other entry names this one as its parent, meaning it has
			// no children.
			bool found = true;
			foreach (PolicySmartObject child in smartObjects)
			{
				if (child.ID != policyObject.ID)
				{
					if (child.ParentID == policyObject.ID)
						found = false;
				}
			}

			return found;
		}

		#endregion

		#region Policy Access

		/// <summary>
		/// Gets the policy accesses.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="sessionUserFQN">The session user FQN.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException"></exception>
		public IEnumerable<PolicyAccess> GetPolicyAccesses(Guid policyGuid, string sessionUserFQN)
		{
			Policy policy = GetPolicy(policyGuid, sessionUserFQN);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			IIdentityService identService = ServiceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
			IAuthorizationService authService =
				ServiceMarshalling.GetHostedService(typeof(IAuthorizationService)) as IAuthorizationService;
			// Resolve the session user identity.
			identService.GetIdentityFromName(
							new FQName(sessionUserFQN),
							IdentityType.User, null);

			var returnItems = new List<PolicyAccess>();

			//the identity of the acl entry must be resolved, do not rely on the inversion of the acls or info contained within them
			foreach (IAuthorizationAce ace in authService.GetObjectAcl(policy.SmartBoxGuid))
			{
				// A row is listed only when the view bit is granted directly, not inherited, and
				// not denied. For example, Granted 6 with InheritedGranted 0 and Denied 0 gives 6
				// & 2 = 2, so it is listed; if InheritedGranted were 2, the masked value would be
				// 0 and the row is skipped.
				if ((ace.Granted & ~ace.InheritedGranted & ~ace.Denied & ViewFlagBit) == ViewFlagBit)
				{
					//Have some entries with empty displayName
					string displayName = ace.Identity.DisplayName;

					// Some ACL entries carry an empty display name. The name is looked up by id,
					// then falls back to the name part of the FQN.
					if (string.IsNullOrWhiteSpace(displayName))
					{
						var ident = identService.GetIdentityFromId(ace.Identity.ID);
						if (ident != null)
							displayName = ident.DisplayName;
					}
					if (string.IsNullOrWhiteSpace(displayName))
					{
						displayName = ace.Identity.FullyQualifiedName.Name;
					}

					var _ = new PolicyAccess()
					{
						DisplayName = displayName,
						Fqn = ace.Identity.FullyQualifiedName.FQN,
						IdentityType = ace.Identity.Type
					};

					returnItems.Add(_);
				}
			}

			return returnItems;
		}

		/// <summary>
		/// Adds the policy access.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="accesses">The accesses.</param>
		/// <param name="sessionUserFqn">The session user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public void AddPolicyAccess(Guid policyGuid, IEnumerable<PolicyAccess> accesses, string sessionUserFqn)
		{
			Policy policy = GetPolicy(policyGuid, sessionUserFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			IIdentityService identService = ServiceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;

			// The granting session user is resolved once and recorded on every grant in this call.
			ICachedIdentity granterIdent =
				identService.GetIdentityFromName(new FQName(sessionUserFqn), IdentityType.User, null);


			//For rights management, we need to resolve fqn
			IAuthorizationService authService =
				ServiceMarshalling.GetHostedService(typeof(IAuthorizationService)) as IAuthorizationService;

			foreach (PolicyAccess access in accesses)
			{
				// An identity type that is not a user, group or role cannot receive rights and is
				// rejected before any resolution.
				if (!Enum.IsDefined(typeof(IdentityType), access.IdentityType))
					throw new ArgumentException(string.Format(Resources.ErrorInvalidIdentityType, access.IdentityType));

				//Resolve the user ident.
				ICachedIdentity ident = identService.GetIdentityFromName(new FQName(access.Fqn), access.IdentityType, null);

				// Only the view bit is granted on the policy's SmartBox object. Rights granted
				// earlier in the loop stay in place if a later entry fails.
				authService.GrantObjectRights(ident.ID, policy.SmartBoxGuid, ViewFlagBit, granterIdent.ID);
			}
		}

		/// <summary>
		/// Removes the policy access.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="fqn">The FQN.</param>
		/// <param name="identityType">Type of the identity.</param>
		/// <param name="sessionUserFqn">The session user FQN.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public void RemovePolicyAccess(Guid policyGuid, string fqn, IdentityType identityType, string sessionUserFqn)
		{
			Policy policy = GetPolicy(policyGuid, sessionUserFqn);
			if (policy == null)
				throw new ArgumentException(String.Format(Resources.ErrorPolicyNotExist, policyGuid));

			IIdentityService identService = ServiceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;

			ICachedIdentity granterIdent = identService.GetIdentityFromName(new FQName(sessionUserFqn), IdentityType.User, null);

			ICachedIdentity ident = identService.GetIdentityFromName(new FQName(fqn), identityType, null);

			IAuthorizationService authService =
				ServiceMarshalling.GetHostedService(typeof(IAuthorizationService)) as IAuthorizationService;

			// Only the view bit is revoked, and other rights held by the identity are left
			// unchanged.
			authService.RevokeObjectRights(ident.ID, policy.SmartBoxGuid, ViewFlagBit, granterIdent.ID);
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// This retrieves the names and types (as specified by the Runtime Service) for the key fields of the smartobject definition.
		/// </summary>
		/// <param name="smartBoxXml"></param>
		/// <returns></returns>
		internal Dictionary<string, PolicyObjectFieldType> ExtractKeysAndTypes(XElement smartBoxXml)
		{
			// Key field names come from the idprops service key. When that key is absent, the null
			// list makes GetFieldTypes fall back to UniqueIdAuto fields.
			var keyNameStrings = smartBoxXml.Element("metadata").Element("service").Elements().FirstOrDefault(e => e.Name == "key" && e.Attribute("name")?.Value == "idprops")
				?.Element("object")?.Element("ArrayOfString")?.Elements("string").Select(e => e.Value);
			var result = GetFieldTypes(smartBoxXml, keyNameStrings);

			// An object must resolve at least one key field. Every row-level operation depends on
			// the primary key columns.
			if (result.Count == 0)
			{
				throw new InvalidOperationException(Resources.ErrorNoKeySpecificationInSMODefinition);
			}

			return result;
		}

		/// <summary>
		/// Gets the field types.
		/// </summary>
		/// <param name="smartBoxXml">The smart box XML.</param>
		/// <param name="fields">The fields.</param>
		/// <returns></returns>
		internal Dictionary<string, PolicyObjectFieldType> GetFieldTypes(XElement smartBoxXml, IEnumerable<string> fields)
		{
			var result = new Dictionary<string, PolicyObjectFieldType>();

			Predicate<XElement> propertySelector = null;
			// With no usable field names, the selection falls back to properties whose extendtype
			// is UniqueIdAuto.
			if (fields == null || !fields.Where(f => !string.IsNullOrWhiteSpace(f)).Any())
			{
				propertySelector = p => p.Attribute("extendtype")?.Value == "UniqueIdAuto";
			}
			else
			{
				var idPropNames = new HashSet<string>(fields);
				propertySelector = p => idPropNames.Contains(p.Attribute("name").Value);
			}

			// Missing or unparsable metadata values become 0 or false rather than throwing, so a
			// key field without maxsize gets MaxLength 0.
			var parseInt = new Func<string, int>(str =>
			{
				int num = 0;
				int.TryParse(str, out num);
				return num;
			});

			var parseBool = new Func<string, bool>(str =>
			{
				bool opc = false;
				bool.TryParse(str, out opc);
				return opc;
			});

			var properties = from e in smartBoxXml.Element("properties").Elements("property")
							 where propertySelector(e)
							 let metadata = e.Element("metadata")
							 let servicedata = metadata?.Element("service")?.Elements("key")
							 let name = e.Attribute("name").Value
							 let sotype = e.Attribute("sotype").Value
							 let maxsize = (servicedata == null ? 0 : servicedata.Where(k => k.Attribute("name")?.Value == "maxsize").Select(k => parseInt(k?.Value)).FirstOrDefault())
							 let timeprecision = (servicedata == null ? 0 : servicedata.Where(k => k.Attribute("name")?.Value == "timeprecision").Select(k => parseInt(k?.Value)).FirstOrDefault())
							 let decimalplaces = (servicedata == null ? 0 : servicedata.Where(k => k.Attribute("name")?.Value == "decimalplaces").Select(k => parseInt(k?.Value)).FirstOrDefault())
							 let encrypted = (servicedata == null ? false : servicedata.Where(k => k.Attribute("name")?.Value == "encrypted").Select(k => parseBool(k?.Value)).FirstOrDefault())
							 let constantsize = (servicedata == null ? false : servicedata.Where(k => k.Attribute("name")?.Value == "constantsize").Select(k => parseBool(k?.Value)).FirstOrDefault())
							 select new { name, sotype, maxsize, encrypted, constantsize, decimalplaces, timeprecision };

			// A property whose sotype is not listed here is left out of the result. As a key
			// field, that can make ExtractKeysAndTypes fail or validation report NotFound.
			foreach (var p in properties)
			{
				// see table here for type details: http://msdn.microsoft.com/en-us/library/ms379308%28v=vs.80%29.aspx#sqldatatypes_topic02;
				switch (p.sotype)
				{
					case "autonumber":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.BigInt, Encrypted = p.encrypted });
							break;
						}
					case "autoguid":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.UniqueIdentifier, Encrypted = p.encrypted });
							break;
						}
					case "date":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.Date, Encrypted = p.encrypted });
							break;
						}
					case "datetime":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.DateTime, Encrypted = p.encrypted });
							break;
						}
					case "decimal":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.Decimal, Precision = p.decimalplaces, Encrypted = p.encrypted });
							break;
						}
					case "guid":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.UniqueIdentifier, Encrypted = p.encrypted });
							break;
						}
					case "hyperlink":
						{
							// Hyperlinks take a fixed length of 400 regardless of any maxsize
							// metadata.
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.NVarChar, MaxLength = 400, Encrypted = p.encrypted });
							break;
						}
					case "number":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.BigInt, Encrypted = p.encrypted });
							break;
						}
					case "text":
						{
							// The constantsize flag selects fixed-width NChar over NVarChar at the
							// same maximum size, and the choice affects association type matching.
							if (p.constantsize)
								result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.NChar, MaxLength = p.maxsize, Encrypted = p.encrypted });
							else
								result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.NVarChar, MaxLength = p.maxsize, Encrypted = p.encrypted });
							break;
						}
					case "time":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.Time, Precision = p.timeprecision, Encrypted = p.encrypted });
							break;
						}
					case "yesno":
						{
							result.Add(p.name, new PolicyObjectFieldType { SqlType = SqlDbType.Bit, Encrypted = p.encrypted });
							break;
						}
				}
			}
			return result;
		}

		/// <summary>
		/// Packages the acl property template.
		/// </summary>
		/// <param name="securedByObject">The secured by object.</param>
		/// <returns>Packaged display properties for ACL specification from the UI</returns>
		internal string PackageAclPropertyTemplate(SecuredByObject securedByObject)
		{
			return PackageAclPropertyTemplate(securedByObject.Prop1SysName, securedByObject.Prop2SysName);
		}

		/// <summary>
		/// Packages the acl properties that are sent in from the UI.
		/// </summary>
		/// <param name="prop1SysName">Name of the prop1 system.</param>
		/// <param name="prop2SysName">Name of the prop2 system.</param>
		/// <returns>Packaged display properties for ACL specification from the UI</returns>
		internal string PackageAclPropertyTemplate(string prop1SysName, string prop2SysName)
		{
			// One name is stored trimmed with no comma. Two names are joined as "a,b" without
			// trimming, and UnpackageAclPropertyTemplate trims each part when reading.
			if (string.IsNullOrWhiteSpace(prop2SysName))
			{
				return prop1SysName?.Trim();
			}
			if (string.IsNullOrWhiteSpace(prop1SysName))
			{
				return prop2SysName?.Trim();
			}
			return prop1SysName + "," + prop2SysName;
		}

		/// <summary>
		/// Unpackages the name of the ACL property template put into SecuredBy.
		/// </summary>
		/// <param name="aclPropertyTemplate">The acl property template.</param>
		/// <param name="securedByObject">The secured by object.</param>
		internal void UnpackageAclPropertyTemplate(string aclPropertyTemplate, SecuredByObject securedByObject)
		{
			if (string.IsNullOrWhiteSpace(aclPropertyTemplate))
			{
				securedByObject.Prop1SysName = null;
				securedByObject.Prop2SysName = null;
				return;
			}

			// Only the first two comma-separated parts are read, and anything after them is
			// ignored.
			string[] props = aclPropertyTemplate.Split(',');

			securedByObject.Prop1SysName = props[0].Trim();
			// With a single part, Prop2SysName keeps whatever value the object already had.
			if (props.Length > 1)
			{
				securedByObject.Prop2SysName = props[1].Trim();
			}
		}


		/// <summary>
		/// Gets the system name of the SmartBox object from its definition.
		/// </summary>
		/// <param name="smartBoxXml"></param>
		/// <returns></returns>
		private string GetSmboSystemName(XElement smartBoxXml)
		{
			return smartBoxXml.Attribute("name")?.Value;
		}

		#region Association Validation
		/// <summary>
		/// Result of validating an association's key fields.
		/// </summary>
		private enum AssociationValidationResult
		{
			NotFound,
			Valid,
			PrimaryKeysMismatch,
			KeyTypeOrSizeMismatch,
			NotUnique,
			Circular,
			ParentNotFound,
			ChildNotFound
		}

		/// <summary>
		/// Performs basic tests to resolve the type/length of the field and verify it's included in the key fields/proper associaton fields.
		/// </summary>
		/// <param name="associationsFields">List of associations with foreign keys foreignObjectGUID property matches, and parent.guid/associationid matches.</param>
		/// <param name="localCache">The local metadata cache.</param>
		/// <param name="association">The association.</param>
		/// <returns></returns>
		private AssociationValidationResult ValidateAssociation(List<AssociatedSmartObject> associationsFields, SmoSmbCache localCache, out AssociatedSmartObject association)
		{
			// The out value stays null for every early return, so callers must check the result
			// before using it.
			association = null;
			// must have no duplicated fields:
			if (associationsFields.Count != associationsFields.Select(a => a.Property).Distinct().Count())
			{
				return AssociationValidationResult.NotUnique;
			}

			if (associationsFields.Count != associationsFields.Select(a => a.RefProperty).Distinct().Count())
			{
				return AssociationValidationResult.NotUnique;
			}

			// A row whose child and parent are the same object counts as self-referencing, and it
			// ends validation before the key types are loaded.
			if (associationsFields.Any(a => a.SmartObjectGuid == a.RefSmartObjectGuid))
			{
				// circular references are not allowed
				return AssociationValidationResult.Circular;
			}

			// The first row stands for the whole association because every row shares the same
			// child, parent and association. It is also what the caller receives as the
			// representative.
			AssociatedSmartObject foreignSchema = associationsFields.FirstOrDefault();
			if (foreignSchema == null)
			{
				return AssociationValidationResult.NotFound;
			}

			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject parentSmo = localCache.GetSmartObjectInfo(foreignSchema.RefSmartObjectGuid);
			if (parentSmo == null)
			{
				return AssociationValidationResult.ParentNotFound;
			}
			var parentSMBInfo = localCache.GetSmartBoxInfoByTableName(parentSmo.Name);
			if (parentSMBInfo == null || parentSMBInfo.SmartBoxObjectGuid == Guid.Empty)
			{
				return AssociationValidationResult.ParentNotFound;
			}

			var parentTypes = ExtractKeysAndTypes(parentSMBInfo.SmartBoxXml);

			// Every parent key field must be covered by some RefProperty in the association. A
			// partial key mapping such as one of two composite key fields gives
			// PrimaryKeysMismatch.
			if (!parentTypes.All(kvp => associationsFields.Any(a => a.RefProperty == kvp.Key)))
			{
				return AssociationValidationResult.PrimaryKeysMismatch;
			}
			SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject childSmo = localCache.GetSmartObjectInfo(foreignSchema.SmartObjectGuid);
			if (childSmo == null)
			{
				return AssociationValidationResult.ChildNotFound;
			}
			var childSMBInfo = localCache.GetSmartBoxInfoByTableName(childSmo.Name);
			if (childSMBInfo == null || childSMBInfo.SmartBoxObjectGuid == Guid.Empty)
			{
				return AssociationValidationResult.ChildNotFound;
			}

			// Child types are read only for the fields named on the association. A name missing
			// from the child definition therefore surfaces as NotFound in the loop below.
			var childFieldTypes = GetFieldTypes(childSMBInfo.SmartBoxXml, associationsFields.Select(a => a.Property));

			var returnValue = AssociationValidationResult.Valid;
			foreach (var fk in associationsFields)
			{
				PolicyObjectFieldType parentFieldType = null;
				if (!parentTypes.TryGetValue(fk.RefProperty, out parentFieldType))
				{
					returnValue = AssociationValidationResult.NotFound;
					break;
				}

				PolicyObjectFieldType foreignFieldType = null;
				if (!childFieldTypes.TryGetValue(fk.Property, out foreignFieldType))
				{
					returnValue = AssociationValidationResult.NotFound;
					break;
				}

				// Parent key and child foreign key must agree on SQL type, max length and
				// precision, and neither side may be encrypted. For example, an nvarchar(50) key
				// against an nvarchar(100) foreign key fails here.
				if (parentFieldType.SqlType != foreignFieldType.SqlType ||
	parentFieldType.MaxLength != foreignFieldType.MaxLength ||
	parentFieldType.Precision != foreignFieldType.Precision ||
	parentFieldType.Encrypted ||
	foreignFieldType.Encrypted)
				{
					returnValue = AssociationValidationResult.KeyTypeOrSizeMismatch;
					break;
				}
			}

			// The representative is set for every result from here on, including mismatches, so
			// callers can still report which association failed.
			association = foreignSchema;
			return returnValue;
		}

		/// <summary>
		/// This is a per-call memo of object and SmartBox lookups. Only non-null results are
		/// stored, so a missing object is queried again on each request within the same cache.
		/// </summary>
		private class SmoSmbCache
		{
			private readonly ISmartObjectProvider brokerStore;
			private readonly IDataAccessStore dataStore;

			private readonly Dictionary<Guid, SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject> smoCache = new Dictionary<Guid, SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject>();
			private readonly Dictionary<string, SmartBoxInfo> smartBoxCache = new Dictionary<string, SmartBoxInfo>();

			public SmoSmbCache(ISmartObjectProvider smartObjectProvider, IDataAccessStore dataAccessStore)
			{
				if (smartObjectProvider == null)
				{
					throw new ArgumentNullException("smartObjectProvider");
				}
				if (dataAccessStore == null)
				{
					throw new ArgumentNullException("dataAccessStore");
				}
				this.brokerStore = smartObjectProvider;
				this.dataStore = dataAccessStore;
			}

			internal SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject GetSmartObjectInfo(Guid smartObjectGuid)
			{
				SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smo;
				if (!this.smoCache.TryGetValue(smartObjectGuid, out smo))
				{
					smo = this.brokerStore.GetSmartObjectInfo(smartObjectGuid);
					if (smo != null)
					{
						this.smoCache.Add(smartObjectGuid, smo);
					}
				}

				return smo;
			}

			internal SmartBoxInfo GetSmartBoxInfoByTableName(string smartBoxObjectTableName)
			{
				SmartBoxInfo smartBoxInfo;
				// The key is the table name exactly as given, so names that differ only in case
				// are cached separately.
				if (!this.smartBoxCache.TryGetValue(smartBoxObjectTableName, out smartBoxInfo))
				{
					smartBoxInfo = this.dataStore.GetSmartBoxInfoByTableName(smartBoxObjectTableName);
					if (smartBoxInfo != null)
					{
						this.smartBoxCache.Add(smartBoxObjectTableName, smartBoxInfo);
					}
				}

				return smartBoxInfo;
			}
		}

		#endregion
		#endregion
	}
}
