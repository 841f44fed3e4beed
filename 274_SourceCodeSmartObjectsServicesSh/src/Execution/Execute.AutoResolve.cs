using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharePoint = SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
	using Core.Factories;
	using Deployment.Management;
	using Description;
	using Authorization.Client;
	using ComponentModel;
	using ComponentModel.Design;
	using Forms.Management;
	using Framework;
	using Logging;
	using Managers;
	using Management;
	using Management.Designer;
	using Management.Sharepoint;
	using Services;
	using Design;
	using Properties;

	public partial class Execute
	{
		/// <summary>
		/// Automatically resolves the item between the source and target systems based on the type of item.
		/// </summary>
		/// <param name="session">The deployment session.</param>
		/// <param name="result">The comparison result for the item including both source and target item parts.</param>
		/// <param name="item">The source item.</param>
		/// <param name="primaryCurrentServiceInstanceName"></param>
		/// <exception cref="Exception">Default Environment Fields item was not found.</exception>
		/// <exception cref="ArgumentNullException">item</exception>
		private static void AutoResolve(Session session, ComparisonResult result, ITypedItem item, string primaryCurrentServiceInstanceName)
		{
			if (item.IsInheritedFrom("Category", "urn:SourceCode/Category") || item.IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
			{
				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					ResolveResultToUseSource(session, result, item);
					changeset.Commit();
				}
			}
			else if (item.IsInheritedFrom("Role", "urn:SourceCode/Identities"))
			{
				// A role with no target copy is not resolved here and only passes through the
				// final step.
				if (result.Target != null)
				{
					ResolveResultToUseTarget(session, result, result.Target);
				}
			}
			else if (item.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
			{
				// Ignore links
				if (item is TypedItemRefBase && (item as TypedItemRefBase).Association == AssociationType.Linked)
				{
					// This return also skips the exclude/resolve step at the end, so linked
					// environment fields are never resolved here.
					return;
				}

				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					if (item.IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings"))
					{
						ResolveResultToUseSource(session, result, item);
					}
					else if (result.Target != null)
					{
						ResolveResultToUseTarget(session, result, result.Target);
					}
					else
					{
						// If it doesn't already exist, create a new one
						if (item is ComplexType)
						{
							// NOTE: This is so that the target won't be of "Type" ComplexType
							item = ((ComplexType)item).GetReference();
						}

						// This throws if the target has no field of this base type marked
						// IsDefault.
						UseDefaultEnvironmentFields(session, result, (TypeRef)item);
					}
					changeset.Commit();
				}
			}
			else if (item.IsInheritedFrom("Theme", "urn:SourceCode/SmartForms"))
			{
				// Themes are resolved only when both sides conflict. The first theme found that
				// matches the fixed reference is used as the target, and nothing changes if none
				// is found.
				if (result.Status == ComparisonResultStatus.Conflict && result.ConflictType == ConflictType.SourceAndTarget)
				{
					// This is a system item so just pick the first one...
					var reqItem = new TypeRef("SharePoint 2013", "urn:SourceCode/SmartForms/Theme", new TypeRef("Theme", "urn:SourceCode/SmartForms"));
					var tr = (TypeRef)session.FindItems(QueryItemOptions.Create(reqItem)).Result.FirstOrDefault();

					if (tr != null)
					{
						using (var changeset = session.Model.CreateChangeset("Update Property"))
						{
							ResolveResultToUseTarget(session, result, tr);
							changeset.Commit();
						}
					}
				}
			}
			else if (item.IsInheritedFrom("View", "urn:SourceCode/SmartForms") || item.IsInheritedFrom("Form", "urn:SourceCode/SmartForms"))
			{
				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					// NOTE: Set the Guid of the Form being imported to that of the target. This will fix issues later in import when resolving references between Views/Forms
					if (result.Target != null && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
					{
						// The Guid is copied from the target only when the names match, ignoring
						// case. Otherwise new Guids are issued if the item is new to the target.
						UpdateSourcePropertyValueUsingTargetValue(session, result, (ComplexType)item, "Guid");
					}
					else
					{
						RefactorItemIdentifiers(session, (ComplexType)item);
					}

					// Usage-type views and forms are not forced to source; they are left to the
					// final resolve step.
					if (item is ComplexType && !((ComplexType)item).Flags.Contains(ComplexTypeFlags.UsageType))
					{
						ResolveResultToUseSource(session, result, item);
					}

					changeset.Commit();
				}
			}
			else if (item.IsInheritedFrom("ValidationPattern", "urn:SourceCode/SmartForms"))
			{
				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					// NOTE: Must import these as is because the we do not store the "Name" of the type, only the Guid. Besides, they are only used as references, so they do not affect "Execution".
					if (result.Target != null)
					{
						// When the target name differs, the validation pattern is left unresolved
						// here and only goes through the final step.
						if (result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
						{
							ResolveResultToUseTarget(session, result, item);
						}
					}
					else
					{
						ResolveResultToUseSource(session, result, item);
					}
					changeset.Commit();
				}
			}
			else if (item.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
			{
				if (item is ComplexType)
				{
					using (var changeset = session.Model.CreateChangeset("Update Property"))
					{
						if (result.Target != null)
						{
							ResolveResultToUseTarget(session, result, result.Target);
						}

						// Every model reference with the same name and namespace is compared
						// separately and pointed at its matching target, so references elsewhere
						// in the package resolve to the same instance.
						foreach (var target in session.Model.GetModelItemsByName<TypedItemRefBase>(item.Name, item.Namespace))
						{
							var compareResults = session.Compare(target);

							if (compareResults.Target != null && compareResults.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase) && compareResults.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
							{
								ResolveResultToUseTarget(session, compareResults, compareResults.Target);
							}
						}
						changeset.Commit();
					}
				}
			}
			else if (item.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
			{
				if (item is ComplexType)
				{
					var smoItem = (ComplexType)item;

					var importOutOfBoxSos = true;
					var importCustomSos = true;
					// Both flags are out parameters, so the true initial values are always
					// overwritten.
					DetermineAllowUseStates(smoItem, out importOutOfBoxSos, out importCustomSos);

					using (var changeset = session.Model.CreateChangeset("Resolve SmartObjects: " + item.Name))
					{
						// Out-of-box (usage type) SmartObjects that exist in the target without a
						// conflict keep the target copy. Non-usage-type items in conflict take the
						// source copy, but only when out-of-box import is allowed.
						if (smoItem.Flags.Contains(ComplexTypeFlags.UsageType) && result.Status != ComparisonResultStatus.Conflict && result.Target != null)
						{
							ResolveResultToUseTarget(session, result, result.Target);
						}
						else if (!smoItem.Flags.Contains(ComplexTypeFlags.UsageType) && result.Status == ComparisonResultStatus.Conflict && importOutOfBoxSos)
						{
							ResolveResultToUseSource(session, result, item);
						}
						else if (importCustomSos && result.Target != null && result.Resolution != ConflictResolution.Ignore)
						{
							//has the smart object previously been a replaced one
							var oldServiceInstances =
								((ComplexType)result.Source).References.Where(
									x => x is TypeRef && (x as TypeRef).IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"));
							if (result.Target is TypeRef)
							{
								var currentTarget = session.GetItem(GetItemOptions.Create((TypeRef) result.Target)).Result as ComplexType;
								if (currentTarget != null)
								{
									var isReplaced = false;
									var currentServiceInstances = currentTarget.References.Where(
										x => x is TypeRef && (x as TypeRef).IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"));
									foreach (var si in currentServiceInstances)
									{
										//if the service instance name was the only change (this is the out of box sos with local instance)
										if (oldServiceInstances.Where(x => x.Name.Equals(si.Name)).Any())
										{
											isReplaced = true;
										}
									}

									//sos has been replaced and the smart object signatures are the same
									if (isReplaced &&
									    CompareSmartObjectSignatures(smoItem, currentTarget))
									{
										ResolveResultToUseTarget(session, result, result.Target);
										//if we are just updating the primary service instance name, on a replace, just update the column names incase any have been changed
										RefactorListColumnsOnSmartObjects(session, result, smoItem);
									}
								}
							}
						}

						changeset.Commit();
					}

					var sendToReference = false;
					using (var changeset = session.Model.CreateChangeset("Update Property"))
					{
						// When the target has the same name and namespace, the source takes the
						// target Guid so that references line up. Otherwise new Guids are
						// generated only for items that are absent from the target. Either way,
						// the item is compared again below.
						if (result.Target != null && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase) && result.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
						{
							UpdateSourcePropertyValueUsingTargetValue(session, result, (ComplexType)item, "Guid");
							sendToReference = true;
						}
						else
						{
							RefactorItemIdentifiers(session, (ComplexType)item);
							sendToReference = true;
						}
						changeset.Commit();
					}
					if (sendToReference)
					{
						// The result is replaced by a fresh comparison taken after the Guid or
						// identifier changes above, so the final step below acts on the
						// re-compared result and not on the one passed in.
						result = session.Compare(item);
						// When exactly one of the two allow flags is set and the new resolution
						// does not match it, the result is reset to a conflict. Custom-only import
						// turns any non-ignored result back into a conflict, and out-of-box-only
						// import does the same to an ignored one.
						if ((importCustomSos && !importOutOfBoxSos && result.Resolution != ConflictResolution.Ignore) ||
							(!importCustomSos && importOutOfBoxSos && result.Resolution == ConflictResolution.Ignore))
						{
							result.ResetAsConflict();
						}
					}
				}
			}
			else if (item.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
			{
				if (result.Status == ComparisonResultStatus.Conflict)
				{
					ResolveResultToUseSource(session, result, item);
				}
			}
			else if (item.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
			{
				if (result.Status == ComparisonResultStatus.SourceOnly)
				{
					ResolveResultToUseSource(session, result, item);
				}
				else if (result.Status == ComparisonResultStatus.Conflict)
				{
					using (var changeset = session.Model.CreateChangeset("Update Property"))
					{
						if (result.Target != null)
						{
							if (result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase) && result.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
							{
								// A matching ServiceObject first takes the target Guid and is then
								// resolved to the target copy.
								UpdateSourcePropertyValueUsingTargetValue(session, result, (ComplexType)item, "Guid");
							}
							ResolveResultToUseTarget(session, result, result.Target);
						}
						else
						{
							ResolveResultToUseSource(session, result, item);
						}
						changeset.Commit();
					}
				}
			}
			else if (item.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") || item.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
			{
				if (item is ComplexType && !((ComplexType)item).Flags.Contains(ComplexTypeFlags.UsageType))
				{
					using (var changeset = session.Model.CreateChangeset("Update Property"))
					{
						ResolveResultToUseSource(session, result, item);
						changeset.Commit();
					}
				}
			}
			else if (item.IsInheritedFrom("SharePoint", "urn:SourceCode/SharePoint") ||
				         item.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint") ||
						 item.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint") || 
						 item.IsInheritedFrom("GeneralSetting","urn:SourceCode/SharePoint") ||
						 item.IsInheritedFrom("Item", "urn:SourceCode/SharePoint") || 
						 item.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") ||
						 item.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint") ||
						 item.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
			{
				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					// SharePoint items use the "Id" property rather than "Guid" to line up with an
					// existing target item.
					if (result.Target != null && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase) && result.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
					{
						UpdateSourcePropertyValueUsingTargetValue(session, result, (ComplexType)item, "Id");
					}
					else
					{
						RefactorSharePointItemIdentifiers(session, (ComplexType)item);
					}
					changeset.Commit();
				}
				// This runs after the identifier changeset has been committed, so the source copy
				// is resolved with its updated Id.
				if (result.Status == ComparisonResultStatus.Conflict)
				{
					ResolveResultToUseSource(session, result, item);
				}
			}
			else
			{
				using (var changeset = session.Model.CreateChangeset("Update Property"))
				{
					ResolveResultToUseSource(session, result, item);
					changeset.Commit();
				}
			}

			// Every branch above ends up here except the linked-field early return. Target-only
			// items cannot be ignored, so they are excluded instead. Equal and source-only results
			// are left as they are, and every other status is committed through ResolveConflict.
			if (result.Status == ComparisonResultStatus.TargetOnly)
			{
				// Can't ignore target items so mark this as excluded...
				session.ExcludeConflict(result);
			}
			else if (result.Status != ComparisonResultStatus.Equal && result.Status != ComparisonResultStatus.SourceOnly)
			{
				session.ResolveConflict(result);
			}
		}

		/////
		//
		//uses existing list columns instead of the new list columns generated when resolving
		//
		//goes through the SPList references of the SmartObject, finds the source property (column reference), then finds the target property for it.
		//if it is different to the old column name, it sets the new column name on the source property.
		//it then loops throug the rest of the properties on the SmartObject and changes the name to the new column name.  This doesnt always work because you can have two properties with the same name
		//
		////
		private static void RefactorListColumnsOnSmartObjects(Session session, ComparisonResult result, ComplexType ct)
		{
			// Column renaming applies only to SmartObjects whose service objects reference a
			// SharePoint list.
			if (isSPSmoType(result.Source))
			{
				foreach (var sPlistReference in
					ct.References.OfType<TypeRef>()
						.Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
				{
					foreach (var PropertyReference in session.Model.GetModelItemsByName<ComplexType>(sPlistReference.Name, sPlistReference.Namespace)
						.FirstOrDefault().References.OfType<PropertyRef>().Where(x => x.IsInheritedFrom("Column", "urn:SourceCode/SharePoint")))
					{
						var oP = session.GetItem(GetItemOptions.Create(PropertyReference)).Result as Property;
						if (oP != null)
						{
							var oldValue = PropertyReference.Value.GetValueRefFromReference().Value.ToString();
							var newValue = oP.Value.GetValueRefFromReference().Value.ToString();
							// The comparison is ordinal and case-sensitive, so a change that only
							// affects case still counts as a rename.
							if (!oldValue.Equals(newValue.ToString()))
							{
								PropertyReference.Value = oP.Value;
								//but then also want to update the names!
								if (ct != null)
								{
									// Every property whose name equals the old column value is
									// renamed, including unrelated properties that happen to share
									// that name.
									foreach (var prop in ct.FindItems<Property>(x => x.Name.Equals(oldValue)))
									{
										prop.Name = newValue;
									}
								}
							}
						}
					}
				}
			}
		}
		/////////
		///
		//Used to determine if a SmartObject is a SharePoint SmartObject based on the presence of a list reference / target
		/// 
		/////////
		private static bool isSPSmoType(ITypedItem smoTypedItem)
		{
			// A null item throws instead of being reported as a non-SharePoint SmartObject.
			if (smoTypedItem == null)
				throw new ArgumentNullException("smoTypedItem");

			ComplexType smo = null;
			if (smoTypedItem is ComplexType)
				smo = (ComplexType)smoTypedItem;
			else if (smoTypedItem.Model != null)
				smo = smoTypedItem.Model.GetModelItemsByName<ComplexType>(smoTypedItem.Name, smoTypedItem.Namespace).FirstOrDefault();

			// The result is true as soon as any referenced service object references a SharePoint
			// list. Service objects not present in the model are skipped.
			foreach (var r in smo.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
			{
				var so = smo.Model.GetModelItemsByName<ComplexType>(r.Name, r.Namespace).FirstOrDefault();
				if (so != null)
				{
					if (((ComplexType)so).References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		private static void UseDefaultEnvironmentFields(Session session, ComparisonResult cr, TypeRef item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (cr == null)
			{
				throw new ArgumentNullException("cr");
			}

			// A TypeRef without a base type is primitive and is returned from unchanged, with no
			// resolution.
			if (item.BaseType == null)
			{
				// NOTE: This is a Primitive TypeRef so we don't do anything...
				return;
			}

			// The "*" name matches any field under the item's base type. The first field found
			// with IsDefault = true becomes the target.
			var query = new PropertyRef(new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(item.BaseType.Name, "urn:SourceCode/EnvironmentSettings", null)), 
				"IsDefault", 
				new TypeRef(DataType.YesNo), 
				new ValueRef(true));
			var realMember = session.FindItems(QueryItemOptions.Create(query)).Result.Cast<PropertyRef>().FirstOrDefault();

			if (realMember != null && realMember.Target != null && realMember.Target is TypeRef)
			{
				var tr = (TypeRef)realMember.Target;
				ResolveResultToUseTarget(session, cr, tr);
				return;
			}

			throw new Exception(string.Format(Resources.error_NoDefaultEnvFieldFound, item.BaseType.Name));
		}

		private static void UpdateSourcePropertyValueUsingTargetValue(Session session, ComparisonResult result, ComplexType sourceItem, string propertyName)
		{
			try
			{
				// NOTE: This logic is so that the Target namespace/name is used instead of Source
				// When the item is in conflict and already exists locally we got some strange behaviour
				var targetItem = (ComplexType)session.GetItem(GetItemOptions.CreateInclude((TypedItemRefBase)sourceItem.GetReference(), GetOptionFlags.TargetInstanceIfExists)).Result;

				if (targetItem != null)
				{
					// Values are copied only for target-side conflicts or usage-type items. In
					// every other case the source keeps its own identifier.
					if (result.ConflictType == ConflictType.Target || sourceItem.Flags.Contains(ComplexTypeFlags.UsageType))
					{
						var sourceItemProp = sourceItem.GetMember<Property>(propertyName);

						if (sourceItemProp != null && sourceItemProp.Unique)
						{
							var targetItemProp = targetItem.Members.OfType<Property>().Where(x => x.Unique && x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

							sourceItemProp.Value = targetItemProp.Value;
						}
						else
						{
							// When the requested property is missing or not unique, the unique
							// "Id" property is tried instead. Nothing changes if the target has
							// none.
							sourceItemProp = sourceItem.GetMember<Property>("Id");

							if (sourceItemProp != null && sourceItemProp.Unique)
							{
								var targetItemProp = targetItem.Members.OfType<Property>().Where(x => x.Unique && x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
								if (targetItemProp != null)
								{
									sourceItemProp.Value = targetItemProp.Value;
								}
							}
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}

		private static void RefactorItemIdentifiers(Session session, ComplexType item)
		{
			// Check to see if the item already exists so that we don't change the GUID...
			var existingItem = (ComplexType)session.GetItem(GetItemOptions.CreateInclude((TypedItemRefBase)item.GetReference(), GetOptionFlags.TargetInstanceIfExists)).Result;

			// Identifiers are regenerated only when the item does not already exist in the target,
			// so existing items keep their Guid.
			if (existingItem == null)
			{
				if (!item.Flags.Contains(ComplexTypeFlags.UsageType))
				{
					// Every unique Guid member gets a fresh value, which breaks any association
					// that relied on the old one. Usage-type items are never changed.
					foreach (var guidProp in item.Members.OfType<Property>().Where(x => x.Unique && x.ReturnType.DataType == DataType.Guid))
					{
						guidProp.Value = new ValueRef(Guid.NewGuid());
					}
				}
			}
		}

		/// <summary>
		/// Refactors the item identifiers by forcing new GUIDs when the item being refactored is new (meaning it will also break associations)
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="item">The item.</param>
		private static void RefactorSharePointItemIdentifiers(Session session, ComplexType item)
		{
			// Check to see if the item already exists so that we don't change the GUID...
			var existingItem = (ComplexType)session.GetItem(GetItemOptions.CreateInclude((TypedItemRefBase)item.GetReference(), GetOptionFlags.TargetInstanceIfExists)).Result;

			if (existingItem == null)
			{
				// Unlike RefactorItemIdentifiers, only the unique Guid property named "Id" is
				// regenerated, and usage-type items are not excluded.
				foreach (var guidProp in item.Members.OfType<Property>().Where(x => x.Unique && x.ReturnType.DataType == DataType.Guid && x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)))
				{
					guidProp.Value = new ValueRef(Guid.NewGuid());
				}
			}
		}

		/// <summary>
		///     Refactors the SmartObject "System" Names and returns a dictionary of old name/new name key/value pairs.
		/// </summary>
		/// <param name="session">The deployment session.</param>
		/// <param name="oldSoName">The old name of the service object.</param>
		/// <param name="newSoName">The new name of the service object.</param>
		/// <returns>The old and new names of the service objects being renamed.</returns>
		private static Dictionary<string, string> RefactorSoSystemNames(Session session, string oldSoName, string newSoName)
		{
			// NOTE: Returns the ServiceObject Method Names that will need to be updated
			var output = new Dictionary<string, string>();

			foreach (var method in session.Model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Specific) && x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
			{
				var name = method.Name;

				// The prefix test is case-sensitive, but the whole-name test ignores case.
				if (name.StartsWith(oldSoName + "_") || name.Equals(oldSoName, StringComparison.OrdinalIgnoreCase))
				{
					if (!output.ContainsKey(name))
					{
						// Every matching method is recorded first with an empty new name. For old
						// names containing "_Attachments" that empty value is what gets returned,
						// because no rename is done for them.
						output.Add(name, "");
					}

					if (!oldSoName.Contains("_Attachments"))
					{
						var index = IndexOf(name, oldSoName, newSoName, 0);

						if (index >= 0)
						{
							// The old name is swapped for the new one at the matched position. For
							// example, if "Orders" is found at index 0 of "Orders_Items" and the
							// new name is "Sales", the method becomes "Sales_Items".
							var newName = name.Remove(index, oldSoName.Length).Insert(index, newSoName);
							method.Name = newName;
							output[name] = newName;
						}
						else
						{
							// When no position is found, the name maps to itself, so callers can
							// tell "unchanged" apart from the empty "_Attachments" entries.
							output[name] = name;
						}
					}
				}
			}

			return output;
		}
	}
}
