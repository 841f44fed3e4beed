/*
 * Decides whether the four packaging commands are enabled for the selected tree nodes, and when
 * one runs, either sets or clears each item's IncludeByValue flag or builds a package that
 * includes dependencies. OnQueryCommand keeps only forms, views, style profiles, workflows,
 * processes, categories and SmartObjects, resolves each one to a ComplexType through its model,
 * expands categories recursively and records whether by-value and by-reference items are present.
 * OnExecuteCommand reads the _isAddItem value left by the latest query. That value selects between
 * one model changeset through ExecuteOnItems and direct flag edits on the AddItemView nodes. Flag
 * changes on a workflow or process are copied to its linked process or workflow by
 * SyncWorkflowAndProcess. The tree and the deployable-item count are refreshed at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Command handler for packaging items by value or by reference.
	/// </summary>
	public class PackageByRefCommandHandler : CommandHandlerBase
	{
		/// <summary>
		/// Reset for every item during OnQueryCommand, so it holds the result for the last selected
		/// item only. It is true when that item had no model or could not be resolved to a
		/// ComplexType, and OnExecuteCommand uses it to pick its edit path.
		/// </summary>
		private bool _isAddItem;

		public PackageByRefCommandHandler()
		{
		}

		protected override IEnumerable<DefineCommand> CreateDefinedCommands()
		{
			return new DefineCommand[]
			{
				new DefineCommand(StandardCommandId.PackageItem),
				new DefineCommand(StandardCommandId.PackageItemWithDep),
				new DefineCommand(StandardCommandId.PackageItemWithDepRef),
				new DefineCommand(StandardCommandId.PackageByReference)
			};
		}

		/// <summary>
		/// Each query starts disabled and unhandled, so other command ids and empty filtered
		/// selections fall through unchanged.
		/// </summary>
		protected override void OnQueryCommand(object sender, CommandEventArgs e)
		{
			var command = e.MenuCommand;

			command.Enabled = false;
			e.Handled = false;

			if (command.CommandID.Equals(UICommands.PackageByReference) || command.CommandID.Equals(UICommands.PackageItem) || command.CommandID.Equals(UICommands.PackageItemWithDep) || command.CommandID.Equals(UICommands.PackageItemwithDepRef))
            {
				// Gives null when the selection service has no ViewModelNode items and an empty
				// list when none pass EvaluateItem; both leave the command disabled.
				var items = FilterSelectedNodes(ServiceProvider.GetRequiredService<ISelectionService>());

				if (items != null && items.Any())
				{
					// A mixed selection can set both flags, which enables PackageItem and
					// PackageByReference together.
					var includeByValue = false;
					var includeByRef = false;

					foreach (var item in items)
					{
                        _isAddItem = false;
						ComplexType complexType = null;
						var nodeTypeRef = item.UnderlyingItem as TypeRef;
						// The direct cast requires every filtered item to implement IModelItem.
						var model = ((IModelItem)item.UnderlyingItem).Model;

						if (nodeTypeRef != null && model != null)
						{
							// A TypeRef is loaded through its model so that flags and inheritance
							// are read from the full ComplexType.
							complexType = ((IQueryContext)((IModelItem)item.UnderlyingItem).Model).GetItem(GetItemOptions.CreateInclude(nodeTypeRef)).Result as ComplexType;

                        }
                        else
                        {
							complexType = item.UnderlyingItem as ComplexType;
						}

						// For example, a TypeRef whose model is null ends up with no ComplexType
						// and is treated as an add-item entry.
						if (complexType == null || model == null)
						{
							_isAddItem = true;
						}

						if (((ITypedItem)item.UnderlyingItem).IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
						{
							SmartObjectData(item);
						}

						if (_isAddItem == false)
						{
							// Categories are flattened into their contained items. For example, a
							// category holding a by-value form and a by-reference view sets both
							// includeByValue and includeByRef.
							if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
							{
								var complexTypeList = new List<ComplexType>();
								IncludeCategoryItems(((ModelItemBase)complexType).Model, complexType, complexTypeList);

								foreach (var current in complexTypeList)
								{
									if (current.Flags.Contains(ComplexTypeFlags.IncludeByValue))
									{
										includeByValue = true;
										continue;
									}

									includeByRef = true;
								}
							}
                            else
                            {
								if (complexType.Flags.Contains(ComplexTypeFlags.IncludeByValue))
								{
									includeByValue = true;
									// Nothing more is needed for this item once its flag has been
									// recorded.
									continue;
								}

								includeByRef = true;
								continue;
							}
						}
                        else if (item.UnderlyingItem is TypeRef && ((TypeRef)item.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IncludeByValue))
						{
							// In the add-item path the flag is read from the reference itself;
							// categories are not expanded here and add nothing.
							if (!((TypeRef)item.UnderlyingItem).IsInheritedFrom("Category", "urn:SourceCode/Category"))
							{
								includeByValue = true;
								continue;
							}

						}
						else if (item.UnderlyingItem is TypeRef && !((TypeRef)item.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IncludeByValue))
						{
							if (!((TypeRef)item.UnderlyingItem).IsInheritedFrom("Category", "urn:SourceCode/Category"))
							{
								includeByRef = true;
								continue;
							}
						}
                        else if (item.UnderlyingItem is ComplexType && ((ComplexType)item.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IncludeByValue))
						{
							if (!((ComplexType)item.UnderlyingItem).IsInheritedFrom("Category", "urn:SourceCode/Category"))
							{
								includeByValue = true;
								continue;
							}
						}
                        else if (item.UnderlyingItem is ComplexType && !((ComplexType)item.UnderlyingItem).Flags.Contains(ComplexTypeFlags.IncludeByValue) && !((ComplexType)item.UnderlyingItem).IsInheritedFrom("Category", "urn:SourceCode/Category"))
						{
							// A plain ComplexType without the flag counts as by reference only
							// when it is not a category.
							includeByRef = true;
							continue;
						}
					}

					// Each command is enabled only when it would change something.
					// PackageByReference sets IncludeByValue, so it needs an item that lacks the
					// flag; PackageItem clears it, so it needs an item that has it.
					if (command.CommandID.Equals(UICommands.PackageByReference))
					{
						if (!includeByRef)
						{
							command.Enabled = false;
						}
						else
						{
							command.Enabled = true;
						}
					}

					if (command.CommandID.Equals(UICommands.PackageItem))
					{
						if (!includeByValue)
						{
							command.Enabled = false;
						}
						else
						{
							command.Enabled = true;
						}
					}

					// The dependency variants are hidden when the last item was an add-item entry
					// and are otherwise enabled under the same rule as PackageItem.
					if (command.CommandID.Equals(UICommands.PackageItemWithDep) || command.CommandID.Equals(UICommands.PackageItemwithDepRef))
					{
						if (_isAddItem)
						{
							command.Visible = false;
						}
						else
						{
							command.Visible = true;
						}

						if (!includeByValue)
						{
							command.Enabled = false;
						}
						else
						{
							command.Enabled = true;
						}
					}

					// Marked handled only when at least one selected node passed the filter.
					e.Handled = true;
				}
			}
		}

		protected override void OnExecuteCommand(object sender, CommandEventArgs e)
		{
			e.Handled = false;

			var command = e.MenuCommand;
			var serviceProvider = ServiceProvider;
			var session = serviceProvider.GetRequiredService<Session>();
			var dialogHostService = serviceProvider.GetRequiredService<IDialogHostService>();
			// The dialog page must be a ModelTreeControl whose tree model is a ModelView, because
			// both are used below without checks.
			var modelTreeControl = dialogHostService.Page as ModelTreeControl;
			var modelView = modelTreeControl.TreeView.Model as ModelView;
			// Optional service. When it is missing or unavailable, the dependency commands clear
			// the flags and refresh the tree but do not package.
			var asyncService = serviceProvider.GetService<IAsyncTaskManagerService>();
			var uiFrameworkService = serviceProvider.GetRequiredService<IUIFrameworkService>();
			var items = FilterSelectedNodes(ServiceProvider.GetRequiredService<ISelectionService>());

			if (items != null && items.Any())
			{
                if (command.CommandID.Equals(UICommands.PackageByReference))
				{
					// All items are edited in one changeset. ExecuteOnItems also expands
					// categories and copies flags between workflows and processes.
					if (!_isAddItem)
					{
						ExecuteOnItems(items, delegate (ComplexType x)
						{
							x.Flags |= ComplexTypeFlags.IncludeByValue;
						});
					}
                    else
                    {
						// Add-item nodes are edited one by one. Each node's flag is set, the node
						// is checked, and ResolveProperties is called so the node picks up the
						// change.
						foreach (var item in items)
						{
							if (item.UnderlyingItem is IItemFlags)
							{
								var complexTypeDef = (IItemFlags)item.UnderlyingItem;
								if (complexTypeDef.Flags.Contains(ComplexTypeFlags.IncludeByValue) is false)
								{
									complexTypeDef.Flags |= ComplexTypeFlags.IncludeByValue;
								}
							}

							item.Checked = CheckState.Checked;

							// A reference node also updates the node it links to, so both tree
							// entries show the same flag and check state.
							if (item is AddItemViewComplexTypeNodeRef)
							{
								var addItemNode = (item as AddItemViewComplexTypeNodeRef).LinkedNode;
								(addItemNode.UnderlyingItem as ComplexType).Flags |= ComplexTypeFlags.IncludeByValue;
								addItemNode.Checked = CheckState.Checked;
								(addItemNode as AddItemViewComplexTypeNode).ResolveProperties();
								(item as AddItemViewComplexTypeNodeRef).ResolveProperties();
							}
							else if (item is AddItemViewComplexTypeNode)
							{
								var addItemNode = item as AddItemViewComplexTypeNode;
								(addItemNode.UnderlyingItem as ComplexType).Flags |= ComplexTypeFlags.IncludeByValue;
								addItemNode.Checked = CheckState.Checked;
								addItemNode.ResolveProperties();
								(item as AddItemViewComplexTypeNode).ResolveProperties();
		
							}
						}
					}

					e.Handled = true;
				}

				if (command.CommandID.Equals(UICommands.PackageItem))
				{
					if (!_isAddItem)
					{
						ExecuteOnItems(items, delegate (ComplexType x)
						{
							x.Flags &= ~ComplexTypeFlags.IncludeByValue;
						});
					}
					else
					{
						// Mirrors the PackageByReference add-item path but clears IncludeByValue
						// instead of setting it.
						foreach (var item in items)
						{
							if (item.UnderlyingItem is TypeRef)
							{
								((TypeRef)item.UnderlyingItem).Flags &= ~ComplexTypeFlags.IncludeByValue;
								item.Checked = CheckState.Checked;
							}
							else if (item.UnderlyingItem is ComplexType)
							{
								((ComplexType)item.UnderlyingItem).Flags &= ~ComplexTypeFlags.IncludeByValue;
								item.Checked = CheckState.Checked;
							}

							if (item is AddItemViewComplexTypeNodeRef)
							{
								var addItemNode = (item as AddItemViewComplexTypeNodeRef).LinkedNode;
								(addItemNode.UnderlyingItem as ComplexType).Flags &= ~ComplexTypeFlags.IncludeByValue;
								addItemNode.Checked = CheckState.Checked;
								(addItemNode as AddItemViewComplexTypeNode).ResolveProperties();
								(item as AddItemViewComplexTypeNodeRef).ResolveProperties();
							}
							else if (item is AddItemViewComplexTypeNode)
							{
								var addItemNode = item as AddItemViewComplexTypeNode;
								(addItemNode.UnderlyingItem as ComplexType).Flags &= ~ComplexTypeFlags.IncludeByValue;
								addItemNode.Checked = CheckState.Checked;
								addItemNode.ResolveProperties();
								(item as AddItemViewComplexTypeNode).ResolveProperties();
							}
						}
					}

					e.Handled = true;
				}

				if (command.CommandID.Equals(UICommands.PackageItemWithDep))
				{
					// The flag is cleared on every selected item before the package options are
					// built.
					ExecuteOnItems(items, delegate (ComplexType x)
					{
						x.Flags &= ~ComplexTypeFlags.IncludeByValue;
					});

					if (asyncService != null && asyncService.IsAvailable)
					{
						var busyAdding = true;
						// The queued delegate shares busyAdding with the wait loop below. Its
						// finally block is the only place that ends that loop.
						asyncService.Enqueue(QueuePriority.Normal, Resources.AsyncBuildingPackage, delegate
						{
							modelTreeControl.TreeView.SpinnerActive = true;
							try
							{
								var options = PackageItemOptions.Create();

								foreach (var item in items)
								{
									if (item.UnderlyingItem is ComplexType)
									{
										// ComplexTypes are passed to the options as references;
										// every other item must be a TypedItemRefBase, because it
										// is cast to one directly.
										options.Include(((ComplexType)item.UnderlyingItem).GetReference(), PackageItemMode.WithDependenciesNoRef);
									}
									else
									{
										options.Include((TypedItemRefBase)item.UnderlyingItem, PackageItemMode.WithDependenciesNoRef);
									}
								}
								// The overall mode matches the per-item mode, and SmartObjectData
								// types are excluded from the package.
								options.PackageItemMode = PackageItemMode.WithDependenciesNoRef;
								options.ExcludeBaseType(new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"));

								// Packaging runs inside the view's loading scope, and it only
								// happens when the session is a ClientSession.
								using (modelView.BeginLoadingScope())
								{
									if (session is ClientSession)
									{
										((ClientSession)session).PackageItems(options);
									}
								}

								e.Handled = true;
							}
							finally
							{
								// Runs even when packaging throws, so the spinner stops and the
								// wait loop always ends.
								modelTreeControl.TreeView.SpinnerActive = false;
								busyAdding = false;
							}
						});

						// Pumps Windows messages until the queued task finishes, so the handler
						// does not return before packaging has completed.
						while (busyAdding)
						{
							System.Windows.Forms.Application.DoEvents();
						}
					}

					// Raising a structure change from the empty path refreshes the whole tree. The
					// first root child is then selected, everything is expanded, analysis is
					// scheduled and the UI is marked dirty.
					if (modelTreeControl.ViewModel != null)
					{
						modelTreeControl.ViewModel.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
					}

					if (modelTreeControl.TreeView.Root.Children.Count > 0)
					{
						modelTreeControl.TreeView.Root.Children[0].IsSelected = true;
					}

					modelTreeControl.TreeView.ExpandAll();
					modelTreeControl.SignalAnalyseOnIdle();
					uiFrameworkService.SetUIDirty();
					e.Handled = true;
				}

				if (command.CommandID.Equals(UICommands.PackageItemwithDepRef))
				{
					ExecuteOnItems(items, delegate (ComplexType x)
					{
						x.Flags &= ~ComplexTypeFlags.IncludeByValue;
					});

					if (asyncService != null && asyncService.IsAvailable)
					{
						var busyAdding = true;
						asyncService.Enqueue(QueuePriority.Normal, Resources.AsyncBuildingPackage, delegate
						{
							modelTreeControl.TreeView.SpinnerActive = true;

							try
							{
								var options = PackageItemOptions.Create();

								foreach (var item in items)
								{
									if (item.UnderlyingItem is ComplexType)
									{
										options.Include(((ComplexType)item.UnderlyingItem).GetReference(), PackageItemMode.WithDependenciesNoRef);
									}
									else
									{
										options.Include((TypedItemRefBase)item.UnderlyingItem, PackageItemMode.WithDependenciesNoRef);
									}
								}
								// Differs from PackageItemWithDep only here: the overall mode is
								// WithDependenciesAndRef, while each item is still included as
								// WithDependenciesNoRef.
								options.PackageItemMode = PackageItemMode.WithDependenciesAndRef;
								options.ExcludeBaseType(new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"));

								using (modelView.BeginLoadingScope())
								{
									if (session is ClientSession)
									{
										((ClientSession)session).PackageItems(options);
									}
								}

								e.Handled = true;
							}
							finally
							{
								modelTreeControl.TreeView.SpinnerActive = false;
								busyAdding = false;
							}
						});

						while (busyAdding)
						{
							System.Windows.Forms.Application.DoEvents();
						}
					}

					if (modelTreeControl.ViewModel != null)
					{
						modelTreeControl.ViewModel.OnStructureChanged(new TreePathEventArgs(TreePath.Empty));
					}

					if (modelTreeControl.TreeView.Root.Children.Count > 0)
					{
						modelTreeControl.TreeView.Root.Children[0].IsSelected = true;
					}

					modelTreeControl.TreeView.ExpandAll();
					modelTreeControl.SignalAnalyseOnIdle();
					uiFrameworkService.SetUIDirty();
					e.Handled = true;
				}
			}

			// Updating the solution items count
			CountCommandHandler.SetItemsToBeDeployedCount(modelView);
			// Runs after every execute, even when no packaging command matched or the filtered
			// selection was empty.
			modelTreeControl.Refresh();
		}


		/// <summary>
		/// Keeps a workflow and its processes on the same flags. Each copy is committed in its own
		/// changeset, followed by a session sync and a refresh of the matching tree nodes. From a
		/// process, the method recurses into each owning workflow, which copies the same flags back
		/// onto all of that workflow's processes. The workflow branch returns without recursing,
		/// which ends the chain.
		/// </summary>
		protected void SyncWorkflowAndProcess(ViewModel viewModel, ComplexType complexType)
		{
			var session = ServiceProvider.GetRequiredService<Session>();
			if (complexType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
			{
				foreach (var typeRef in complexType.References.OfType<TypeRef>().Where(y => y.IsInheritedFrom("Process", "urn:SourceCode/Workflow")))
				{
					// The referenced process must resolve to a ComplexType. Its whole flag set is
					// replaced, not merged.
					var localProcess = complexType.Model.GetItem(GetItemOptions.CreateInclude(typeRef)).Result as ComplexType;
					using (var changeset = complexType.Model.CreateChangeset("Package by reference -- workflow process synchronization"))
					{
						localProcess.Flags = complexType.Flags;
						changeset.Commit();
					}

					session.Synchronize();

					// The matching nodes are copied to a list first, so refreshing them and
					// raising structure changes does not happen while the lookup is being
					// enumerated.
					foreach (var viewModelNode in viewModel.FindNodesFromUnderlyingItemId(localProcess.Id).ToList())
					{
						viewModelNode.Refresh();
						viewModel.OnStructureChanged(new TreePathEventArgs(viewModelNode.Path));
					}
				}
				return;
			}

			if (complexType.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
			{
				// Finds every TypeRef that points at this process. The ComplexType that owns each
				// reference is the workflow to update.
				foreach (var item in complexType.Model.GetItemReferences(complexType).OfType<TypeRef>())
				{
					var complexType2 = item.GetParentOfType<ComplexType>();
					if (complexType2 != null && complexType2.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
					{
						using (var changeset = complexType.Model.CreateChangeset("Package by reference -- workflow process synchronization"))
						{
							complexType2.Flags = complexType.Flags;
							changeset.Commit();
						}

						session.Synchronize();

						foreach (var viewModelNode in viewModel.FindNodesFromUnderlyingItemId(complexType2.Id).ToList())
						{
							viewModelNode.Refresh();
							viewModel.OnStructureChanged(new TreePathEventArgs(viewModelNode.Path));
						}

						SyncWorkflowAndProcess(viewModel, complexType2);
					}
				}
			}
		}

		/// <summary>
		/// Throws when the service is null. Callers must handle both a null result and an empty
		/// list.
		/// </summary>
		protected List<ViewModelNode> FilterSelectedNodes(ISelectionService selectionService)
		{
			if (selectionService == null)
			{
				throw new ArgumentNullException("selectionService");
			}
			var enumerable = selectionService.GetSelectedItemsOfType<ViewModelNode>();
			if (enumerable != null)
			{
				return enumerable.Where(new Func<ViewModelNode, bool>(EvaluateViewModelNode)).ToList<ViewModelNode>();
			}
			return null;
		}

		protected bool EvaluateViewModelNode(ViewModelNode node){return EvaluateItem(node.UnderlyingItem);}
		/// <summary>
		/// Normalizes the item to a TypeRef and accepts it only if it inherits from one of seven
		/// base types. Items that are neither a TypeRef nor a ComplexType are rejected.
		/// </summary>
		protected bool EvaluateItem(INamedItem item)
		{
			TypeRef typeRef = null;
			if (item is TypeRef)
			{
				typeRef = item as TypeRef;
			}
			else
			{
				var complexType = item as ComplexType;
				if (complexType != null)
				{
					typeRef = complexType.GetReference();
				}
			}
			if (typeRef != null && (typeRef.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || typeRef.IsInheritedFrom("View", "urn:SourceCode/SmartForms") || typeRef.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms") || typeRef.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") || typeRef.IsInheritedFrom("Process", "urn:SourceCode/Workflow") || typeRef.IsInheritedFrom("Category", "urn:SourceCode/Category") || typeRef.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks the category's references and resolves each TypeRef through the model. Nested
		/// categories are recursed into, so only their non-category contents are added. Items that
		/// fail EvaluateItem or do not resolve are skipped. An item listed in several categories is
		/// added once for each of them.
		/// </summary>
		protected void IncludeCategoryItems(IModel model, ComplexType category, IList<ComplexType> collection)
		{
			foreach (var current in category.References)
			{
				ComplexType complexType = null;
				var typeRef = current as TypeRef;
				if (typeRef != null)
				{
					complexType = ((IQueryContext)model).GetItem(GetItemOptions.CreateInclude(typeRef)).Result as ComplexType;
				}
				if (complexType != null && EvaluateItem(complexType))
				{
					if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
					{
						IncludeCategoryItems(model, complexType, collection);
					}
					else
					{
						collection.Add(complexType);
					}
				}
			}
		}

		/// <summary>
		/// Resolves every item to a ComplexType and expands categories. All changes go into one
		/// changeset against the model of the first item that has a model, so every selected item
		/// is assumed to share that model.
		/// </summary>
		protected void ExecuteOnItems(IList<ViewModelNode> items, Action<ComplexType> operation)
		{
			if (!items.Any())
			{
				return;
			}
			var model = items.Select(x => ((IModelItem)x.UnderlyingItem).Model).FirstOrDefault(x => x != null);
			// When no selected item has a model, nothing is changed, synchronized or refreshed.
			if (model == null)
			{
				return;
			}
			// Items selected directly go into list and items found through categories go into
			// list2. Appending list2 after list and applying Distinct means each type is edited
			// once. For example, selecting form A and a category holding A and B gives [A, A, B],
			// and then [A, B].
			var list = new List<ComplexType>();
			var list2 = new List<ComplexType>();
			foreach (var item in items)
			{
				ComplexType complexType = null;
				var typeRef = item.UnderlyingItem as TypeRef;
				if (typeRef != null && model != null)
				{
					complexType = ((IQueryContext)model).GetItem(GetItemOptions.CreateInclude(typeRef)).Result as ComplexType;
				}
				else
				{
					complexType = (item.UnderlyingItem as ComplexType);
				}
				if (complexType != null && model != null)
				{
					if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
					{
						IncludeCategoryItems(model, complexType, list2);
					}
					else
					{
						list.Add(complexType);
					}
				}
			}
			list.AddRange(list2);
			var enumerable = list.Distinct();
			// All edits are committed together, then the session is synchronized so that the
			// second pass reads the updated items.
			using (var changeset = model.CreateChangeset("Package by reference update."))
			{
				foreach (var complexType2 in enumerable)
				{
					operation(complexType2);
				}
				changeset.Commit();
			}
			var requiredService = ServiceProvider.GetRequiredService<Session>();
			requiredService.Synchronize();
			// The view model of the first item is used for every node lookup during syncing.
			var viewModel = items.First().Model;
			// Only the selected nodes are revisited here. Each node's Type is recomputed, and
			// workflows or processes among them are synced. Items reached only through a category
			// are flagged but not synced.
			foreach (var viewModelNode in items)
			{
				ComplexType complexType3 = null;
				var typeRef2 = viewModelNode.UnderlyingItem as TypeRef;
				if (typeRef2 != null)
				{
					complexType3 = (((IQueryContext)model).GetItem(GetItemOptions.CreateInclude(typeRef2)).Result as ComplexType);
				}
				else
				{
					complexType3 = (viewModelNode.UnderlyingItem as ComplexType);
				}
				if (complexType3 != null)
				{
					viewModelNode.Type = UIModelConstants.GetItemType(viewModelNode);
					SyncWorkflowAndProcess(viewModel, complexType3);
				}
			}
		}

        /// <summary>
        /// Reports whether a SmartObject node has data children. AddItemView SmartObject nodes
        /// count their checked AddItemViewSmoDataNodeRef children. Other nodes count
        /// SmartObjectDataNodeRef children that have a linked node.
        /// </summary>
        protected bool SmartObjectData(ViewModelNode smartObject)
		{
			var containsChildren = false;
			if (smartObject is AddItemViewSmoNode || smartObject is AddItemViewSmoNodeRef)
			{
				containsChildren = smartObject.Nodes.OfType<AddItemViewSmoDataNodeRef>().Where(x => x.Checked == CheckState.Checked).Any();
			}
			else
			{
				containsChildren = smartObject.Nodes.ToList().OfType<SmartObjectDataNodeRef>().Where(x => x.LinkedNode != null).Any();
			}

			return containsChildren;
		}
	}
}
