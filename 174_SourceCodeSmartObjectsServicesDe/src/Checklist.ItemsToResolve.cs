/*
 * Resolves deployment conflicts and lists items that still have problems in a package deployment
 * session. Each method taking a DeploymentService reads its inputs from the Checklist service
 * object's properties and method parameters, opens the named session through the broker's manager,
 * and sets it to disconnect on close. It then either applies a Use Source resolution or fills a
 * DataTable that becomes the service package's result table. The row builders share
 * DetermineAllowUseStates and the recursive GetItemResolved, which tracks visited items in the
 * shared itemsResolved set, so callers clear that set before each top-level check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Projects.SmartObjects.Designers.DeploymentPackage.Resources;
using SourceCode.Projects.SmartObjects.Designers.DeploymentPackage.Service.Objects;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;

namespace SourceCode.SmartObjects.Services.Deployment
{
	internal partial class Checklist
	{
		/// <summary>
		/// Runs Use Source for one item, chosen by ComplexTypeId or, when that is zero, by source
		/// item name and namespace. The one-row table that the inner overload returns is not stored
		/// as the result table.
		/// </summary>
		private static void UseSource(DeploymentService broker)
		{
			var serviceObject = broker.Service.ServiceObjects[Checklist.Name];
			string inputSessionName = serviceObject.Properties["SessionName"].Value.ToString();
			uint inputSourceId;
			// A null or non-numeric ComplexTypeId leaves inputSourceId at 0, which makes the inner
			// overload look the item up by name instead.
			uint.TryParse((string)serviceObject.Properties["ComplexTypeId"].Value, out inputSourceId);
			string inputSourceItemName = (string)serviceObject.Properties["SourceItemName"].Value;
			string inputSourceItemNamespace = (string)serviceObject.Properties["SourceItemNamespace"].Value;
			string inputExistingItemName = (string)serviceObject.Properties["ExistingItemName"].Value;
			string inputExistingItemNamespace = (string)serviceObject.Properties["ExistingItemNamespace"].Value;

			using (var packageDeploymentManager = broker.GetManagerInstance())
			{
				// OpenSession signals a missing session by returning null, so it is checked here
				// before the using block takes ownership.
				var session = packageDeploymentManager.OpenSession(inputSessionName, OpenSessionOptions.All);

				if (session == null)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);

				using (session)
				{
					// DisconnectOnClose ties the connection's lifetime to disposal of the session
					// at the end of the using block.
					session.DisconnectOnClose = true;
					Checklist.UseSource(session, inputSessionName, inputSourceId, inputSourceItemName, inputSourceItemNamespace, true);
				}
			}
		}

		/// <summary>
		/// Looks the item up by Id when it is non-zero, otherwise by name. It applies the source
		/// resolution inside a changeset and returns a table with one ComplexTypeId column. The
		/// table has one row when the item's comparison result exists and is no longer Unresolved,
		/// and no rows otherwise.
		/// </summary>
		private static DataTable UseSource(ClientSession clientSession, string inputSessionName, uint inputSourceId, string inputSourceItemName, string inputSourceItemNamespace, bool resetErrors)
		{
			ITypedItem item = null;
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("ComplexTypeId", typeof(uint));
			if (inputSourceId != 0)
			{
				item = clientSession.Model.GetModelItem<ITypedItem>(inputSourceId);
			}
			else
			{
				// Only the first complex type matching the name and namespace is used. No match is
				// an error here, while a failed lookup by Id falls through to the null check
				// below.
				item = clientSession.Model.GetModelItemsByName<ModelComplexType>(inputSourceItemName, inputSourceItemNamespace).FirstOrDefault();
				if (item == null)
				{
					throw new InvalidOperationException(Resources.UnableToFindItemError);
				}
			}

			if (item != null)
			{
				// Comparison results are indexed by the model item's Id.
				var comparisonResult = clientSession.ComparisonResults[item.Id];

				// An item whose comparison result is still Unresolved is left untouched, and no
				// row is added for it.
				if (comparisonResult != null && comparisonResult.Resolution != ConflictResolution.Unresolved)
				{
					using (clientSession.Model.CreateChangeset(string.Format("Use Source for {0}", item.Name)))
					{
						if (comparisonResult != null)
						{
							// An excluded result is included again first, so that the source
							// resolution applies to an item that takes part in the deployment.
							if (comparisonResult.Status == ComparisonResultStatus.Excluded)
							{
								comparisonResult.Include();
							}

							ResolveResultToUseSource(clientSession, comparisonResult, item);
						}

						// The row records the Id of the item that was switched to its source.
						dataTable.Rows.Add(new object[]
						{
							item.Id
						});
					}
				}

			}
			return dataTable;
		}

		/// <summary>
		/// Retrieves all validation results that are unresolved.
		/// </summary>
		private static void GetItemsToResolve(DeploymentService broker)
		{
			ChecklistMethods method = ChecklistMethods.GetItemsToResolve;
			var methods = broker.Service.ServiceObjects[Checklist.Name].Methods;
			var serviceObject = broker.Service.ServiceObjects[Checklist.Name];
			string inputSessionName = serviceObject.Properties["SessionName"].Value.ToString();
			string inputItemBaseTypeName = (string)serviceObject.Properties["ItemBaseTypeName"].Value;
			string inputItemBaseTypeNamespace = (string)serviceObject.Properties["ItemBaseTypeNamespace"].Value;
			DataTable returnTable = new DataTable();
			// CreateDataTableColumns fixes the column order that the row arrays in this file must
			// follow.
			CreateDataTableColumns(returnTable);

			using (var packageDeploymentManager = broker.GetManagerInstance())
			{
				var session = packageDeploymentManager.OpenSession(inputSessionName, OpenSessionOptions.All);

				if (session == null)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);

				using (session)
				{
					session.DisconnectOnClose = true;
					// Passing false for includeResolvedItems keeps only results that
					// GetItemResolved reports as unresolved, filtered to the given base type when
					// both its name and namespace are set.
					GetComparisonResults(session, returnTable, inputItemBaseTypeName, inputItemBaseTypeNamespace, false);
				}
			}
			// The result table is assigned after the session and manager have been disposed,
			// because every row is already materialised in it.
			broker.ServicePackage.ResultTable = returnTable;
		}

		/// <summary>
		/// Retrieves a list of items that the source item depends on.
		/// </summary>
		private static void FindItemsUsedBy(DeploymentService broker)
		{
			string method = ChecklistMethods.FindItemsUsedBy.ToString();
			var methods = broker.Service.ServiceObjects[Checklist.Name].Methods;
			var serviceObject = broker.Service.ServiceObjects[Checklist.Name];

			string inputSessionName = serviceObject.Properties["SessionName"].Value.ToString();
			string inputItemName = serviceObject.Properties["ItemName"].Value.ToString();
			string inputItemNamespace = serviceObject.Properties["ItemNamespace"].Value.ToString();
			string inputItemBaseTypeName = serviceObject.Properties["ItemBaseTypeName"].Value.ToString();
			string inputItemBaseTypeNamespace = serviceObject.Properties["ItemBaseTypeNamespace"].Value.ToString();
			string filterBaseTypeName = (string)methods[method].MethodParameters["FindItemsUsedByFilterBaseTypeName"].Value;
			string filterBaseTypeNamespace = (string)methods[method].MethodParameters["FindItemsUsedByFilterBaseTypeNamespace"].Value;

			DataTable returnTable = new DataTable();
			CreateDataTableColumns(returnTable);

			using (var packageDeploymentManager = broker.GetManagerInstance())
			{
				var session = packageDeploymentManager.OpenSession(inputSessionName, OpenSessionOptions.All);

				if (session == null)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);

				using (session)
				{
					session.DisconnectOnClose = true;

					// The query names the input item as a TypeRef qualified by its base type and
					// asks for items using it. Distinct collapses repeated TypeRefs so that each
					// one produces at most one row.
					var dependents = session.Model.FindItems(QueryItemOptions.Create(new TypeRef(inputItemName, inputItemNamespace, new TypeRef(inputItemBaseTypeName, inputItemBaseTypeNamespace)), QueryItemSelectionMode.ItemsUsingCurrentItem))
						.Result.OfType<TypeRef>().Distinct();

					foreach (var item in dependents)
					{
						// Each TypeRef is resolved back to a model member by name and namespace,
						// and only the first match is used to find its comparison result.
						var tRef = session.Model.GetModelItemsByName<MemberItemBase>(item.Name, item.Namespace).FirstOrDefault();
						if (tRef != null)
						{
							var itemRef = (ComparisonResult)session.ComparisonResults[tRef.Id];
							if (itemRef != null)
							{
								// The ComplexTypeId column gets the source's Id only when the
								// source is a complex type, and 0 otherwise.
								var item2 = itemRef.Source as ModelComplexType;
								ExtractSourceInformation(session, itemRef.Source, out var displayName, out var source, out var sourcename, out var sourceBaseTypeName, out var sourceBaseTypeNamespace, out var sourceNamespace, out var packageSource, out var packageSourceEqualsTarget);
								ExtractTargetInformation(session, itemRef.Target, out string target, out string targetname, out string targetNamespace, out bool targetRootParent, out string packageTargetDisplayName);
								
								var configureUrl = string.Empty;
								var typedItem = itemRef.Source;
								if (typedItem != null)
								{
									configureUrl = ComplexType.GetConfigureUrl(typedItem, inputSessionName);
								}
								DetermineAllowUseStates(typedItem, out bool allowUseSource, out bool allowUseTarget);

								
								bool resolved = true;
								string message = string.Empty;
								ValidationSection state = ValidationSection.Direct;
								// itemsResolved is the visited set for GetItemResolved's
								// recursion. It is cleared so that each row's check starts fresh
								// and is not cut short by items visited for a previous row.
								itemsResolved.Clear();
								GetItemResolved(session, itemRef, itemRef, out message, ref resolved, ref state);

								string messageSource = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Unresolved);

								returnTable.Rows.Add(new object[]
								{
									inputSessionName,
									(uint)(item2 != null ? item2.Id : 0),
									displayName,
									source,
									sourcename,
									packageSource,
									sourceBaseTypeNamespace,
									sourceNamespace,
									sourceBaseTypeName,
									messageSource,
									message,
									itemRef.Target != null,
									itemRef.Resolution == ConflictResolution.Source,
									allowUseSource,
									allowUseTarget,
									resolved,
									target,
									targetname,
									targetNamespace,
									configureUrl,
									itemRef.Status == SourceCode.ComponentModel.ComparisonResultStatus.Excluded,
									packageSourceEqualsTarget
								});
							}
						}
					}
				}
			}
			broker.ServicePackage.ResultTable = returnTable;
		}

		/// <summary>
		/// Retrieves a list of items that depend on the source item.
		/// </summary>
		private static void FindItemsUsing(DeploymentService broker)
		{
			string method = ChecklistMethods.FindItemsUsing.ToString();
			var methods = broker.Service.ServiceObjects[Checklist.Name].Methods;
			var serviceObject = broker.Service.ServiceObjects[Checklist.Name];

			string inputSessionName = serviceObject.Properties["SessionName"].Value.ToString();
			string inputItemName = serviceObject.Properties["ItemName"].Value.ToString();
			string inputItemNamespace = serviceObject.Properties["ItemNamespace"].Value.ToString();
			string inputItemBaseTypeName = serviceObject.Properties["ItemBaseTypeName"].Value.ToString();
			string inputItemBaseTypeNamespace = serviceObject.Properties["ItemBaseTypeNamespace"].Value.ToString();
			string filterBaseTypeName = (string)methods[method].MethodParameters["FindItemsUsingFilterBaseTypeName"].Value;
			string filterBaseTypeNamespace = (string)methods[method].MethodParameters["FindItemsUsingFilterBaseTypeNamespace"].Value;

			DataTable returnTable = new DataTable();
			CreateDataTableColumns(returnTable);

			using (var packageDeploymentManager = broker.GetManagerInstance())
			{
				var session = packageDeploymentManager.OpenSession(inputSessionName, OpenSessionOptions.All);

				if (session == null)
					throw new InvalidOperationException(Resources.SessionDoesNotExistError);

				using (session)
				{
					session.DisconnectOnClose = true;

					// Each member reference with the input name and namespace is mapped to the
					// complex type that contains it, so one row source is produced per referencing
					// type. A null root parent would make IsSmartBoxSmartObject throw below.
					var dependency = session.Model.GetModelItemsByName<MemberRefBase>(inputItemName, inputItemNamespace)
						.Select(x => x.GetRootParentOfType<ModelComplexType>());

					foreach (var item in dependency)
					{
						// A SmartBox SmartObject also reports the SmartObjectData type it
						// references, filtered to SmartObjectData, before the object itself is
						// added with the caller's filter.
						if (IsSmartBoxSmartObject(item))
						{
							var sbObjectRef = item.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")).FirstOrDefault();

							if (sbObjectRef != null)
							{
								var sbObject = session.Model.GetModelItemsByName<ModelComplexType>(sbObjectRef.Name, sbObjectRef.Namespace).FirstOrDefault();

								if (sbObject != null)
									BuildFindItemsUsingTable(session, sbObject, "SmartObjectData", "urn:SourceCode/SmartObjects", ref returnTable);
							}

							BuildFindItemsUsingTable(session, item, filterBaseTypeName, filterBaseTypeNamespace, ref returnTable);
						}
						else
						{
							BuildFindItemsUsingTable(session, item, filterBaseTypeName, filterBaseTypeNamespace, ref returnTable);
						}
					}
				}
			}
			broker.ServicePackage.ResultTable = returnTable;
		}

		/// <summary>
		/// Adds one row for complexType to returnTable. It adds nothing when the base-type filter
		/// rejects the type, when the type has no comparison result, or when the filter is active
		/// and the type is internal and not custom.
		/// </summary>
		private static void BuildFindItemsUsingTable(ClientSession clientSession, ModelComplexType complexType, string filterBaseTypeName, string filterBaseTypeNamespace, ref DataTable returnTable)
		{
			var check = false;

			// The filter applies only when both the name and the namespace are non-empty; with
			// either one missing, every type passes.
			if (!string.IsNullOrEmpty(filterBaseTypeName) && !string.IsNullOrEmpty(filterBaseTypeNamespace))
				check = true;

			if (check && !complexType.IsInheritedFrom(filterBaseTypeName, filterBaseTypeNamespace))
				return;

			if (complexType == null)
				return;

			var comparisonResult = clientSession.ComparisonResults[complexType.Id];

			if (comparisonResult == null)
				return;

			// With an active filter, internal types are hidden unless they carry the IsCustom
			// flag.
			if (check && complexType.Scope == MemberScope.Internal && !complexType.Flags.Contains(ComplexTypeFlags.IsCustom))
				return;

			ExtractSourceInformation(clientSession, comparisonResult.Source, out var displayName, out var source, out var sourcename, out var sourceBaseTypeName, out var sourceBaseTypeNamespace, out var sourceNamespace, out var packageSource, out var packageSourceEqualsTarget);
			ExtractTargetInformation(clientSession, comparisonResult.Target, out string target, out string targetname, out string targetNamespace, out bool targetRootParent, out string packageTargetDisplayName);

			var configureUrl = string.Empty;
			var typedItem = comparisonResult.Source;
			if (typedItem != null)
			{
				configureUrl = ComplexType.GetConfigureUrl(typedItem, clientSession.Name);
			}
			// The allow flags are computed from the complex type itself, not from the comparison
			// result's source.
			DetermineAllowUseStates(complexType, out bool allowUseSource, out bool allowUseTarget);

			bool resolved = true;
			string message = string.Empty;
			ValidationSection state = ValidationSection.Direct;
			// The shared visited set is reset so that this row's resolution check does not skip
			// items seen for earlier rows.
			itemsResolved.Clear();
			GetItemResolved(clientSession, comparisonResult, comparisonResult, out message, ref resolved, ref state);

			string messageSource = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Unresolved);

			returnTable.Rows.Add(new object[]
			{
				clientSession.Name,
				complexType.Id,
				displayName,
				source,
				sourcename,
				packageSource,
				sourceBaseTypeNamespace,
				sourceNamespace,
				sourceBaseTypeName,
				messageSource,
				message,
				comparisonResult.Target != null,
				comparisonResult.Resolution == ConflictResolution.Source,
				allowUseSource,
				allowUseTarget,
				resolved,
				target,
				targetname,
				targetNamespace,
				configureUrl,
				comparisonResult.Status == SourceCode.ComponentModel.ComparisonResultStatus.Excluded,
				packageSourceEqualsTarget
			});
		}

		/// <summary>
		/// Both flags start true and are narrowed by the first rule that matches. Custom types and
		/// service instances allow only the target. Other non-SmartBox SmartObjects lose the target
		/// when internal and lose the source when external. Any other item keeps both.
		/// </summary>
		private static void DetermineAllowUseStates(ITypedItem sourceAsTypedItem, out bool allowUseSource, out bool allowUseTarget)
		{
			allowUseSource = true;
			allowUseTarget = true;

			ModelComplexType sourceAsComplexType = null;


			// A TypeRef is only a reference, so it is resolved through the model to the complex
			// type it names before flags and scope are checked.
			if (sourceAsTypedItem is TypeRef)
			{
				var result = sourceAsTypedItem.Model.GetItem(
					GetItemOptions.Create((TypeRef)sourceAsTypedItem)
				);

				sourceAsComplexType = result.Result
					as ModelComplexType;
			}
			else
			{
				sourceAsComplexType = sourceAsTypedItem
					as ModelComplexType;
			}

			// Application and package forms
			if (sourceAsComplexType != null && sourceAsComplexType.Flags.Contains(ComplexTypeFlags.IsCustom))
			{
				// The rule for custom types is checked before the service-instance rule and
				// returns at once, so a custom type never reaches the SmartObject scope rules.
				allowUseSource = false;
				allowUseTarget = true;
				return;
			}

			// Service - these cannot be overridden
			if (sourceAsTypedItem.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
			{
				allowUseSource = false;
				allowUseTarget = true;
				return;
			}

			// Smart Object
			if (sourceAsComplexType != null && sourceAsComplexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && !IsSmartBoxSmartObject(sourceAsComplexType))
			{
				// A SmartObject whose scope is neither Internal nor External keeps both flags
				// true.
				if (sourceAsComplexType.Scope == MemberScope.Internal)
				{
					allowUseTarget = false;
				}
				else if (sourceAsComplexType.Scope == MemberScope.External)
				{
					allowUseSource = false;
				}
			}
		}

		/// <summary>
		/// Queries the comparison results, optionally including resolved items.
		/// </summary>
		private static void GetComparisonResults(ClientSession clientSession, DataTable dataTable, string filterBaseName, string filterBaseNamespace, bool includeResolvedItems)
		{
			// Rows are de-duplicated by source name and namespace, so the first result with a
			// given pair wins and later ones are skipped.
			var itemsSeen = new HashSet<Tuple<string, string>>();
			bool check = false;
			if (!string.IsNullOrEmpty(filterBaseName) && !string.IsNullOrEmpty(filterBaseNamespace))
				check = true;

			IEnumerable<ComparisonResult> query = null;

			if (check)
			{
				// The clause below is A or (B and C and D), because && binds tighter than ||.
				// Non-builtin TypeRefs pass regardless of status, while complex types must be
				// neither excluded nor already resolved to Source.
				query = clientSession.ComparisonResults.Where(x => x.Source.IsInheritedFrom(filterBaseName, filterBaseNamespace));
				query = query.Where(x => x.Source is TypeRef && ((TypeRef)x.Source).Association != AssociationType.Builtin || x.Source is ModelComplexType && x.Status != ComparisonResultStatus.Excluded && x.Resolution != ConflictResolution.Source);
				query = query.Where(x => !x.Source.IsInheritedFrom("Category", "urn:SourceCode/Category"));
				// Custom complex types are unioned back in after the base-type and Category
				// filters, so they appear whether or not they match those filters.
				query = query.Union(clientSession.ComparisonResults.Where(x => x.Source is ModelComplexType && ((ModelComplexType)x.Source).Flags.Contains(ComplexTypeFlags.IsCustom)));
				// When a name exists both as a classic workflow and as a web workflow, only one
				// form is kept. For example, if a web workflow named X exists, entries for X that
				// do not inherit from web workflows are removed. If it does not, only entries
				// inheriting from classic workflows remain.
				query = query.Except(query.Where(x =>
				{
					if (x.Source is ModelComplexType)
					{
						if (x.Source.IsInheritedFrom("urn:SourceCode/Workflows") || x.Source.IsInheritedFrom("urn:SourceCode/WebWorkflows"))
						{
							if (!clientSession.Model.GetModelItemsByName<ModelComplexType>(x.Source.Name, "urn:SourceCode/WebWorkflows").Any())
								return !x.Source.IsInheritedFrom("urn:SourceCode/Workflows");
							else
								return !x.Source.IsInheritedFrom("urn:SourceCode/WebWorkflows");
						}
					}
					return false;
				}));
			}
			else
			{
				// Without a filter, already resolved complex types are still listed, which the
				// filtered branch excludes.
				query = clientSession.ComparisonResults.Where(x => (x.Source is TypeRef && ((TypeRef)x.Source).Association != AssociationType.Builtin || x.Source is ModelComplexType && x.Status != ComparisonResultStatus.Excluded) && !x.Source.IsInheritedFrom("Category", "urn:SourceCode/Category"));
			}

			foreach (var itemRef in query)
			{
				if (itemsSeen.Add(Tuple.Create(itemRef.Source.Name, itemRef.Source.Namespace)))
				{
					ExtractSourceInformation(clientSession, itemRef.Source, out var displayName, out var source, out var sourcename, out var sourceBaseTypeName, out var sourceBaseTypeNamespace, out var sourceNamespace, out var packageSource, out var packageSourceEqualsTarget);
					bool allowUseSource = true;
					bool allowUseTarget = true;

					var typedItem = itemRef.Source;
					DetermineAllowUseStates(typedItem, out allowUseSource, out allowUseTarget);

					// Service instances are dropped here, after their allow states have already
					// been computed.
					if (source.Equals("Service Instance") || packageSource.Equals("Service Instance"))
						continue;

					bool resolved = true;
					string message = string.Empty;
					ValidationSection state = ValidationSection.Direct;
					itemsResolved.Clear();
					GetItemResolved(clientSession, itemRef, itemRef, out message, ref resolved, ref state);

					// The resolution check runs before the target details are read, so rows that
					// are skipped never need them.
					if (!includeResolvedItems && resolved)
						continue;

					string _messageSource = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Unresolved);

					ExtractTargetInformation(clientSession, itemRef.Target, out string target, out string targetname, out string targetNamespace, out bool targetRootParent, out string packageTargetDisplayName);
					var configureUrl = string.Empty;
					if (typedItem != null)
					{
						configureUrl = ComplexType.GetConfigureUrl(typedItem, clientSession.Name);
					}

					// This row carries packageTargetDisplayName as a final extra value after
					// packageSourceEqualsTarget.
					dataTable.Rows.Add(new object[]
					{
						clientSession.Name,
						itemRef.Source.Id,
						displayName,
						source,
						sourcename,
						packageSource,
						sourceBaseTypeNamespace,
						sourceNamespace,
						sourceBaseTypeName,
						_messageSource,
						message,
						itemRef.Target != null,
						itemRef.Resolution == ConflictResolution.Source,
						allowUseSource,
						allowUseTarget,
						resolved,
						target,
						targetname,
						targetNamespace,
						configureUrl,
						itemRef.Status == SourceCode.ComponentModel.ComparisonResultStatus.Excluded,
						packageSourceEqualsTarget,
						packageTargetDisplayName
					});
				}
			}
		}

		/// <summary>
		/// Determines if the smartObject is a SmartBox smartObject.
		/// </summary>
		/// <param name="smoComplexType">A ComplexType for the smartObject being evaluated.</param>
		/// <returns>True when an SmartObject has a reference to the SmartBox Service Instance; false otherwise.</returns>
		private static bool IsSmartBoxSmartObject(ModelComplexType smoComplexType)
		{
			if (smoComplexType == null)
			{
				throw new ArgumentNullException("smoComplexType");
			}

			// Only references that are service instances are checked, and the object counts as
			// SmartBox if any one of them inherits from the SmartBox service type.
			foreach (var reference in smoComplexType.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
			{
				if (reference.IsInheritedFrom(SmartBoxServiceType, "urn:SourceCode/SmartObjects/Service"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks from currentItem through related results and same-named member references, and
		/// sets resolved to false when an outstanding error is found before the Indirect depth. The
		/// return value equals the final resolved value. Once resolved is false it stays false,
		/// because the whole traversal block requires it to be true.
		/// </summary>
		private static bool GetItemResolved(ClientSession clientSession, ComparisonResult currentItem, ComparisonResult originalItem, out string message, ref bool resolved, ref ValidationSection state)
		{
			// state is shared by ref with recursive calls, so each frame saves its entry depth and
			// restores it on exit. A frame's increment therefore affects only its own descendants.
			var state2 = state;
			var sourceAsTypedItem = currentItem.Source;
			bool allowUseSource = true;
			bool allowUseTarget = true;

			DetermineAllowUseStates(sourceAsTypedItem, out allowUseSource, out allowUseTarget);

			// Choosing the target for an item whose source may not be used counts as unresolved,
			// and this also prevents any further traversal from this item.
			if (currentItem.Resolution == ConflictResolution.Target && !allowUseSource)
				resolved = false;

			// itemsResolved.Add returns false for a SourceId already visited, which stops cycles
			// between related items. The traversal also runs only while at least one error is
			// neither OK nor Ignored.
			if (clientSession.ComparisonResults.Errors
				.Where(x => x.Status != ComparisonResultStatus.OK && x.Status != ComparisonResultStatus.Ignored)
				.Any() && resolved && currentItem != null && itemsResolved.Add(currentItem.SourceId))
			{
				// When this item may not use its source, the captured allowUseSource is false and
				// the query matches nothing, so the item's own errors are not counted.
				var newQuery = clientSession.ComparisonResults.Errors
					.Where(x => x.Status != ComparisonResultStatus.OK && x.Status != ComparisonResultStatus.Ignored && allowUseSource);

				var items = clientSession.ComparisonResults.GetRelated(currentItem.SourceId).ToList();

				if (newQuery.Where(x => x.SourceId == currentItem.SourceId).Any())
				{
					// When the current item has an outstanding error, it counts as unresolved
					// unless it is a SharePoint field. At the Indirect depth, an error does not
					// make the item unresolved.
					resolved = state == ValidationSection.Indirect || currentItem.Source.IsInheritedFrom("Field", "urn:SourceCode/SharePoint");
				}
				else
				{
					// A clean item moves the check one enum step deeper before it visits
					// neighbours. At Indirect there is no further recursion.
					if (state != ValidationSection.Indirect)
						state++;

					resolved = true;

					// For example, if item A has no error of its own but its related item B has
					// one, A's frame advances the state and calls itself for B. B's frame sets
					// resolved to false unless the state it received is Indirect or B is a
					// SharePoint field.
					if (sourceAsTypedItem is MemberItemBase && state != ValidationSection.Indirect)
					{
						foreach (var item in items)
						{
							GetItemResolved(clientSession, clientSession.ComparisonResults[(uint)item.SourceId], currentItem, out message, ref resolved, ref state);
						}
					}

					if (sourceAsTypedItem is MemberRefBase && state != ValidationSection.Indirect)
					{
						var complexTypes = clientSession.Model.GetModelItemsByName<MemberRefBase>(sourceAsTypedItem.Name, sourceAsTypedItem.Namespace)
							.Select(x => x.GetRootParentOfType<ModelComplexType>());

						foreach (var complexType in complexTypes)
						{
							// The item where this chain began is skipped, so a reference does not
							// lead back into it.
							if (complexType.Id != originalItem.SourceId)
							{
								GetItemResolved(clientSession, clientSession.ComparisonResults[(uint)complexType.Id], originalItem, out message, ref resolved, ref state);
							}
						}
					}
				}

			}

			// Each frame overwrites the message from its recursive calls. A top-level caller
			// therefore receives its own item's Message when a related item caused the failure.
			if (!resolved && currentItem != null)
				message = currentItem.Message;
			else
				message = ComplexTypeResources.OKStatus;

			state = state2;
			return resolved;
		}
	}
}
