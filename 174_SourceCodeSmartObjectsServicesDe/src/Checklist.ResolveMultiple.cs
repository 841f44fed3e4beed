/*
 * Implements checklist service methods that read inputs from the broker's service object, open the
 * named deployment session and act on its model. GetDefaultForm reports the project's default
 * form. ResolveMultiple parses a packed list of resolutions and hands each one to UseSource,
 * UseExisting or Exclude. It then recompares the changed items and their dependents. Each handler
 * returns a table whose first column holds UInt32 item ids, and that is how ResolveMultiple learns
 * what to recompare. Each broker entry point throws InvalidOperationException when the session
 * name opens no session, and sets DisconnectOnClose before the session is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.AccessControl;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.Model;
using SourceCode.Deployment.Services;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;
using Packager = SourceCode.Deployment.Management;
namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {

		/// <summary>
		/// Writes a one-row table with the default form's escaped name and display name to the
		/// broker's result table.
		/// </summary>
		private static void GetDefaultForm(DeploymentService broker)
		{
			DataTable outputTable = new DataTable();
			outputTable.Columns.Add("DefaultFormName");
			outputTable.Columns.Add("DefaultFormDisplayName");
			
			// The row is added up front, so the result always has exactly one row. It stays blank
			// when the setting is missing, doesn't parse as a UInt32, or names no complex type.
			outputTable.Rows.Add(string.Empty,string.Empty);
			string inputSessionName = broker.Service.ServiceObjects[Name].Properties["SessionName"].Value.ToString();
			using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
			{
				ClientSession session = deploymentManager.OpenSession(inputSessionName, OpenSessionOptions.All);
				if (null == session)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);
				using (session)
				{
					session.DisconnectOnClose = true;

					// ModelProperties is read right after this, so the settings must be loaded
					// first or the DefaultPage lookup would not see the project's value.
					session.Model.LoadSettings();        // loads project settings.
					string defaultid = session.Model.ModelProperties["DefaultPage"];
					UInt32 defaultidvalue = 0;
					if (UInt32.TryParse(defaultid, out defaultidvalue))
					{
						var ct = session.Model.GetModelItem<ModelComplexType>(defaultidvalue);
						if (ct != null)
						{
							outputTable.Rows[0]["DefaultFormName"] = EscapeSmartFormName(ct.Name);
							outputTable.Rows[0]["DefaultFormDisplayName"] = ct.DisplayName;
						}
					}
				}
			}
			broker.ServicePackage.ResultTable = outputTable;
		}

		/// <summary>
		/// Applies the replacements in the order written. Because "/" is replaced after "_" is
		/// doubled, the underscore that the slash step adds is not doubled again. For example,
		/// "My_Form/Sub" becomes "My__Form_2FSub".
		/// </summary>
		static string EscapeSmartFormName(string formName)
		{
			return formName
				.Replace("<", "_3C")
				.Replace(">", "_3E")
				.Replace("_", "__")
				.Replace("/", "_2F");
		}
		/// <summary>
		/// Applies several conflict resolutions in one session, then recompares everything they
		/// touched. The Inputs property holds entries separated by '|'. Each entry has
		/// ';'-separated fields: resolve type, source item id, existing item name and existing item
		/// namespace, and optionally source item name and namespace.
		/// </summary>
		private static void ResolveMultiple(DeploymentService broker)
		{

			// This set is passed by ref to every UseExisting call in the loop, so list refactoring
			// state is shared across all entries of one request.
			HashSet<Tuple<string, string>> listsRefactored = new HashSet<Tuple<string, string>>(StringTupleComparer.OrdinalIgnoreCase);
			ServiceObject sObject = broker.Service.ServiceObjects[Name];
			string InputString = sObject.Properties["Inputs"].Value.ToString();
			string InputSessionName = sObject.Properties["SessionName"].Value.ToString();
			string InputSourceItemName = string.Empty;
			string InputSourceItemNamespace = string.Empty;
			string InputExistingItemName = string.Empty;
			string InputExistingItemNamespace = string.Empty;
			string InputString1 = string.Empty;
			
			using (PackageDeploymentManager deploymentmanager = broker.GetManagerInstance())
			{
				ClientSession clientSession = deploymentmanager.OpenSession(InputSessionName, OpenSessionOptions.All);
				if (null == clientSession)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);
				else
				{
					using (clientSession)
					{
						clientSession.DisconnectOnClose = true;
						// Empty entries are dropped, so "UseSource;5;a;b||" gives one entry and
						// the i == Count check below still matches the last real entry.
						List<string> resolvestrings = InputString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
						int i=0;
						HashSet<ITypedItem> toRecompare = new HashSet<ITypedItem>();
						foreach (string rstr in resolvestrings)
						{
							i++;
							// An entry with fewer than four fields throws IndexOutOfRangeException
							// on the reads below.
							string[] rstrarr = rstr.Split(new char[] { ';' });
							InputString1 = rstrarr[0].ToString();
							string InputSourceItemId = rstrarr[1].ToString();
							UInt32 InputSourceItemIdValue = 0;
							// If the id doesn't parse it stays 0, and each handler then looks the
							// source up by name and namespace instead of by id.
							UInt32.TryParse(InputSourceItemId, out InputSourceItemIdValue);
							InputExistingItemName = rstrarr[2].ToString();
							InputExistingItemNamespace = rstrarr[3].ToString();
							// The source name and namespace fields are read only when the entry
							// has at least six fields.
							if (rstrarr.Length >= 6)
							{
								InputSourceItemName = rstrarr[4].ToString();
								InputSourceItemNamespace = rstrarr[5].ToString();
							}
							ResolveType resolveType;
							DataTable dtChanged = new DataTable();
							// The type name is parsed case-insensitively, for example
							// "useexisting". An unrecognised type skips the entry without changing
							// anything.
							if (Enum.TryParse(InputString1, true, out resolveType))
							{
								if (resolveType == ResolveType.UseSource)
								{
									dtChanged = UseSource(clientSession, InputSessionName, InputSourceItemIdValue, InputSourceItemName, InputSourceItemNamespace, true);
								}
								else if (resolveType == ResolveType.UseExisting)
								{
									// The last argument is true only for the final entry. For
									// example, with three entries it is true when i is 3.
									dtChanged = UseExisting(InputSessionName, InputSourceItemIdValue, InputSourceItemName, InputSourceItemNamespace, InputExistingItemName, InputExistingItemNamespace, clientSession, i == resolvestrings.Count, ref listsRefactored);
								}
								else if (resolveType == ResolveType.Exclude)
								{
									dtChanged = Exclude(clientSession, InputSessionName, InputSourceItemIdValue, InputSourceItemName, InputSourceItemNamespace);
								}


								// Column 0 of every handler's table is a UInt32 id, which the cast
								// below relies on. Ids that match no model item, such as 0, are
								// skipped.
								foreach (DataRow drItem in dtChanged.Rows)
								{
									ITypedItem titem = clientSession.Model.GetModelItem<ITypedItem>((UInt32)drItem[0]);
									if (null != titem)
									{
										toRecompare.Add(titem);
									}
								}
							}
						}
						// Tracks ids already handled so that an item reached both as a dependent
						// and as a changed item is compared at most once.
						HashSet<UInt32> recompareIds = new HashSet<uint>();
						// Dependents of the changed items are compared first.
						foreach (var item in ((Model)clientSession.Model).GetDependentIds(toRecompare, true))
						{
							if(recompareIds.Add(item))
							{ 
								var itemToRecompare = clientSession.Model.GetModelItem<ModelComplexType>(item);
								if (null != itemToRecompare)
								{
									var root = itemToRecompare.GetRootParentOfType<ModelComplexType>();
									// Items whose root parent is a temporary service instance are
									// not compared, but their ids stay in recompareIds, so the
									// loop below won't compare them either.
									if (null == root || (null != root && !root.Flags.Contains(ComplexTypeFlags.TemporaryServiceInstance)))
									{
										clientSession.Compare(itemToRecompare);
									}
								}
							}
						}
						// Then compares the changed items themselves, except those already
						// compared as dependents.
						foreach (var item in toRecompare)
						{
							if (null != item)
							{
								if (recompareIds.Add(item.Id))
								{
									clientSession.Compare(item);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Excludes a single item. The session name, ComplexTypeId, SourceItemName and
		/// SourceItemNamespace are read from the service object's properties.
		/// </summary>
		static void Exclude(DeploymentService broker)
		{
			ServiceObject sObject = broker.Service.ServiceObjects[Name];
			string InputSessionName = sObject.Properties["SessionName"].Value.ToString();
			uint InputComplexTypeIdValue = 0;
			// A ComplexTypeId that doesn't parse leaves the id at 0, which makes
			// ExcludeComplexType look the item up by name.
			UInt32.TryParse((string)sObject.Properties["ComplexTypeId"].Value, out InputComplexTypeIdValue);
			string InputSourceItemName = (string)sObject.Properties["SourceItemName"].Value;
			string InputSourceItemNamespace = (string)sObject.Properties["SourceItemNamespace"].Value;
			CreateDataTableColumns(new DataTable());
			using (PackageDeploymentManager deploymentmanager = broker.GetManagerInstance())
			{
				ClientSession clientSession = deploymentmanager.OpenSession(InputSessionName, OpenSessionOptions.All);
				if (null == clientSession)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);
				else
				{
					using (clientSession)
					{
						clientSession.DisconnectOnClose = true;
						DataTable outputTable = Exclude(clientSession, InputSessionName, InputComplexTypeIdValue, InputSourceItemName, InputSourceItemNamespace);
					}
				}
			}
		}


		/// <summary>
		/// Marks the session to disconnect on close, then delegates to ExcludeComplexType.
		/// </summary>
		static DataTable Exclude(ClientSession clientSession, string inputSessionName, uint inputComplexTypeId, string inputSourceItemName, string inputSourceItemNamespace)
		{
			HashSet<Tuple<string, string>> listsRefactored = new HashSet<Tuple<string, string>>(StringTupleComparer.OrdinalIgnoreCase);
			clientSession.DisconnectOnClose = true;
			return ExcludeComplexType(inputSessionName, inputComplexTypeId, inputSourceItemName, inputSourceItemNamespace, clientSession);
		}
		/// <summary>
		/// Excludes one complex type inside a committed changeset and returns a one-row table of
		/// the id it was given.
		/// </summary>
		static DataTable ExcludeComplexType(string inputSessionName, uint inputComplexTypeId, string inputSourceItemName, string inputSourceItemNamespace, ClientSession clientSession)
		{
			var methodName = (ChecklistMethods.ExcludeComplexType).ToString();

			DataTable outputTable = new DataTable();
			outputTable.Columns.Add("ComplexTypeId",typeof(UInt32));
			ModelComplexType source = null;
			// A nonzero id is looked up directly. With id 0 the first item matching the name and
			// namespace is used, and no match throws InvalidOperationException.
			if (inputComplexTypeId != 0)
				source = clientSession.Model.GetModelItem<ModelComplexType>(inputComplexTypeId);
			else
			{
				source = clientSession.Model.GetModelItemsByName<ModelComplexType>(inputSourceItemName,inputSourceItemNamespace).FirstOrDefault();
				if (null == source)
					throw new InvalidOperationException(Resources.UnableToFindItemError);
			}

			// Reached only when the id lookup finds nothing. The id is put into the
			// ArgumentException message.
			if (null == source)
				throw new ArgumentException(string.Format(Resources.ItemNotFound, inputComplexTypeId));

			using (var changeset = clientSession.Model.CreateChangeset(string.Format("Exclude for {0}", source.Name)))
			{
				// When the item has a comparison result that isn't Unchanged, the conflict is
				// excluded through the session. Otherwise, including when there is no result at
				// all, the item's Exclude flag is set directly.
				var result = (clientSession).ComparisonResults[source.Id];
				if (null != result)
				{
					if (!result.ComparisonStatus.Equals(ComparisonResultStatus.Unchanged))
					{
						clientSession.ExcludeConflict(result);
					}
					else
						source.Exclude = true;
				}
				else
					source.Exclude = true;
				changeset.Commit();
				// Records the id as passed in, so the row holds 0 when the item was found by name.
				outputTable.Rows.Add(inputComplexTypeId);
			}

			return outputTable;
		}

		/// <summary>
		/// Rebinds a source item to an existing item named by inputExistingItemName and
		/// inputExistingItemNamespace. The path taken depends on which base type the source
		/// inherits from: SharePoint List, SharePoint Field, ServiceObject, SharePoint SmartObject,
		/// or any other item.
		/// </summary>
		static DataTable UseExisting(string inputSessionName, uint itemId, string inputSourceItemName, string inputSourceItemNamespace, string inputExistingItemName, string inputExistingItemNamespace, ClientSession clientSession, bool resetErrors, ref HashSet<Tuple<string, string>> listsRefactored)
		{
			var methodName = (ChecklistMethods.UseExisting).ToString();
			DataTable outputTable = new DataTable();
			outputTable.Columns.Add("ComplexTypeId",typeof(UInt32));
			ITypedItem inputType = null;
			if (itemId != 0)
				inputType = clientSession.Model.GetModelItem<ITypedItem>(itemId);
			else
			{
				inputType = clientSession.Model.GetModelItemsByName<ITypedItem>(inputSourceItemName, inputSourceItemNamespace).FirstOrDefault();
				if (null == inputType)
					throw new InvalidOperationException(Resources.UnableToFindItemError);
			}

			if (null == inputType)
				throw new ArgumentException(string.Format(Resources.ItemNotFound, itemId));

			// The existing target must resolve to a complex type. A lookup that returns nothing
			// throws with the target's name and namespace.
			var target = (ModelComplexType)clientSession.GetItem(GetItemOptions.Create(new TypeRef(inputExistingItemName, inputExistingItemNamespace))).Result;
			if (null == target)
				throw new InvalidOperationException(string.Format(Resources.UnableToResolveTarget, inputExistingItemName, inputExistingItemNamespace));

			var csManager = clientSession.Model.GetRequiredService<IChangesetManagerService>();

			var reverseTarget = string.Empty;
			if (inputType.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
			{
				// The list's settings item is looked up by the name "ListSetting" in a namespace
				// built from the list's own namespace and name.
				var listNamespace = new FormalNamespace(inputType.Namespace, inputType.Name);
				var currentList = clientSession.Model.GetModelItemsByName<ModelComplexType>("ListSetting", listNamespace.ToString()).FirstOrDefault();
				UseExistingList(clientSession, inputType, target, csManager, reverseTarget, inputExistingItemName, inputExistingItemNamespace, currentList);
			}
			else if (inputType.IsInheritedFrom("Field", "urn:SourceCode/SharePoint"))
			{
				UseExistingField(clientSession, inputType, target, csManager, inputExistingItemName, inputExistingItemNamespace);
			}
			else if (inputType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
			{
				UseExistingServiceObject(clientSession, inputType, target, csManager, reverseTarget, inputExistingItemName, inputExistingItemNamespace);
			}
			else if (inputType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") &&
				isSPSmoType(inputType) && inputType as ModelComplexType != null &&
				!((inputType as ModelComplexType).Flags.Contains(ComplexTypeFlags.TemporaryServiceInstance)))
			{
				// SharePoint SmartObjects that are complex types and not temporary service
				// instances take this branch. The comparison is resolved to the target only when
				// the item is not App-scoped.
				using (var changeset = csManager.Create(string.Format("UseExisting for {0}", inputType.Name)))
				{
					if (null != target && inputType is ModelComplexType && (inputType as ModelComplexType).Scope != MemberScope.App)
					{
						var resultT = (clientSession).ComparisonResults[inputType.Id];
						if (null != resultT)
						{
							ResolveResultToUseTarget(clientSession, resultT, target);
						}
					}
					changeset.Commit();
				}
				// This runs after the changeset commits and receives the shared listsRefactored
				// set.
				RefactorSmartObjectListDependencies(clientSession, inputType, target, csManager, reverseTarget, ref listsRefactored);
			}
			else
			{
				// Every other item needs an existing comparison result. Without one it throws,
				// because there is nothing to rebind.
				var result = (clientSession).ComparisonResults[inputType.Id];
				if (null == result)
				{
					throw new InvalidOperationException(
						"item must be analyzed to rebind");
				}
				// Captured before any change, so the service-instance rename below uses the name
				// the item had on entry.
				var originalName = inputType.Name;
				using (var changeset = csManager.Create(string.Format("UseExisting for {0}", inputType.Name)))
				{
					if (inputType is ModelComplexType && inputType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
					{
						// For workflows, this finds the referenced item in
						// urn:SourceCode/Workflows with the same name. Its comparison is resolved
						// to the existing workflow that has the target's name, and its id is added
						// to the output so ResolveMultiple recompares it too.
						var sourceReference = ((ModelComplexType)inputType).References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("urn:SourceCode/Workflows") && x.Name.Equals(inputType.Name, StringComparison.Ordinal)).FirstOrDefault();
						if (null != sourceReference)
						{
							var dependentWorkflow = ((Model)((Packager.Session)clientSession).Model).GetItem(GetItemOptions.Create(sourceReference)).Result;
							if (null != dependentWorkflow)
							{
								var wflowResults = ((Packager.Session)clientSession).ComparisonResults[dependentWorkflow.Id];
								var targetType = (ModelComplexType)clientSession.GetItem(GetItemOptions.Create(new TypeRef(inputExistingItemName, "urn:SourceCode/Workflows"))).Result;
								if (null != targetType && null != wflowResults)
								{
									ResolveResultToUseTarget(clientSession, wflowResults, targetType);
									outputTable.Rows.Add(dependentWorkflow.Id);
								}
							}
						}
					}
					// For service instances, system artifacts named with the original prefix are
					// moved to the target's name. When the item is a TypeRef, the service object
					// it points to is also resolved to the target.
					if(inputType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
					{
						RefactorSystemArtifactsToPrefixServiceInstanceName(clientSession, (Model)clientSession.Model, originalName, target.Name);
						if (inputType is TypeRef)
						{
							var serviceObject = ComplexType.GetComplexTypeFromTypeRef(((Packager.Session)clientSession).Model, (inputType as TypeRef));

							if (null != serviceObject)
							{
								var resultSO = ((Packager.Session)clientSession).ComparisonResults[serviceObject.Id];
								if (null != resultSO)
								{
									ResolveResultToUseTarget(clientSession, resultSO, target);
								}
							}

						}
					}
					// The item's own comparison result is resolved to a reference to the target,
					// after the related items above.
					ResolveResultToUseTarget(clientSession, result, target.GetReference());
					
					if (inputType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
					{
						ModelComplexType newSmartObjectType = inputType as ModelComplexType;
						if (newSmartObjectType != null && IsSmartBoxSmartObject(newSmartObjectType))
						{
							// rename the datasource in smartboxobjects
							TypeRef dataSourceRef = newSmartObjectType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")).FirstOrDefault();
							if (dataSourceRef != null)
							{
								var dataSource = clientSession.Model.GetModelItemsByName<ModelComplexType>(dataSourceRef.Name, dataSourceRef.Namespace).FirstOrDefault();
								if (dataSource != null)
								{
									// SmartBox data sources follow the target's name. For example,
									// target "Customer" gives the name "Customer Data", and the
									// namespace keeps its root with "Customer" as the second part.
									dataSource.Name = target.Name + " Data";
									var ns = FormalNamespace.Parse(dataSource.Namespace);
									dataSource.Namespace = new FormalNamespace(ns.RootNamespace,target.Name).ToString();
								}
								
							}
						}
					}
					changeset.Commit();
				}
				// SharePoint-backed SmartObjects on this path also get their list dependencies
				// refactored after the rebinding changeset commits.
				if (inputType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
				{
					var newSmartObjectType = inputType;
					if (isSPSmoType(newSmartObjectType))
					{
						RefactorSmartObjectListDependencies(clientSession, inputType, target, csManager, reverseTarget, ref listsRefactored);
					}
				}
				// A separate changeset copies the resolved property's value into the PropertyRefs
				// that point at the rebound item. The value is copied only when it is a ValueRef.
				using (var changeset = csManager.Create(string.Format("PropertyRef.Value update for {0}", inputType.Name)))
				{
					// For a member reference, only its parent PropertyRef is updated, and only
					// when that PropertyRef's target is this member.
					if (inputType is MemberRefBase)
					{
						var memberRef = inputType as MemberRefBase;
						if (memberRef.ParentItem is PropertyRef && ((PropertyRef)memberRef.ParentItem).Target.Equals(memberRef))
						{
							var pRef = (PropertyRef)memberRef.ParentItem;
							// get property from item using pRef.
							var prop = ((Packager.Session)clientSession).GetItem(GetItemOptions.CreateInclude(pRef, GetOptionFlags.None)).Result as ModelProperty;
							if (null != prop)
							{
								if(null != prop.Value)
								{ 
									if( prop.Value is ValueRef)
									{
										pRef.Value = prop.Value;
									}
								}
							}
						}
					}
					else if (inputType is ModelComplexType)
					{
						// For a complex type, every reference to the target whose parent is a
						// PropertyRef aimed at it gets the same value copy.
						var propertyRefs = ((Model)((Packager.Session)clientSession).Model).GetItemReferences(target);
						foreach (var pRef in propertyRefs)
						{
							if (pRef.ParentItem is PropertyRef && ((PropertyRef)pRef.ParentItem).Target.Equals(pRef))
							{
								var pRefT = (PropertyRef)pRef.ParentItem;
								// get property from item using pRef.
								var prop = ((Packager.Session)clientSession).GetItem(GetItemOptions.CreateInclude(pRefT, GetOptionFlags.None)).Result as ModelProperty;
								if (null != prop)
								{
									if (null != prop.Value)
									{
										if (prop.Value is ValueRef)
										{
											pRefT.Value = prop.Value;
										}
									}
								}
							}
						}

					}
					changeset.Commit();
				}
			}
			// Every path adds the incoming id, so the row holds 0 when the item was found by name.
			outputTable.Rows.Add(itemId);
			clientSession.Synchronize();

			return outputTable;
		}
		
		}
}
