/*
 * Shows a package item next to its server counterpart and lets the user choose how the deployment
 * conflict for that item is resolved: create new, overwrite or new version, or use an existing
 * server item. The constructor fixes the item to configure and a default existing target.
 * SetProvider must run before the Load event, which queues LoadData on the host's task manager.
 * LoadData marshals back to the UI thread, fills the target tree, the source tree and then the
 * action list. Changing the action rebuilds the target pane. Each rebuild disposes and recreates
 * the temporary model, and SelectTarget or PopulateUseExistingItem also reset _useExistingItem.
 * When the host accepts, ValidateAccept marks conflicting properties and decides whether to
 * accept, and Finish applies the chosen action to the node through UseSource, UseTarget or Reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree.NodeControls;
using SourceCode.Management.Controls.Tree;
using SourceCode.Deployment.Management;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// A dialog host drives this control through IPage. Service requests are forwarded to the
	/// parent provider. INotifyParentShown lets it open the target picker once the host is shown.
	/// </summary>
	[Framework.UIResizeOverride]
	public class DeployConfigure : UserControl, IPage, IServiceProvider, INotifyParentShown
	{
		private bool _rebindCategory = false;
		private IServiceProvider _provider;
		private IDialogHostService _hostService;
		/// <summary>
		/// Query context used to fetch target items by reference; it is set once in the
		/// constructor.
		/// </summary>
		private IQueryContext _compareContext;
		/// <summary>
		/// The node being configured: a ComplexTypeNode, a MemberRefNode's linked node, or the
		/// MemberRefNode itself. It stays null for any other node type, and LoadData then does
		/// nothing.
		/// </summary>
		private ModelViewNodeBase _itemToConfigure;
		/// <summary>
		/// Temporary model holding only the fetched target item; it is disposed and recreated
		/// whenever the target pane is rebuilt.
		/// </summary>
		private Model _targetModel;
		private ModelView _targetModelView;
		/// <summary>
		/// Conflicts found by the last HighlightInConflict run; that method clears the list before
		/// refilling it.
		/// </summary>
		private List<ConflictItem> _conflicts = new List<ConflictItem>();
		/// <summary>
		/// ComplexTypes already resolved from TypeRefs by GetComplexTypeFromTypeRef; only non-null
		/// results are stored, so a failed lookup is retried next time.
		/// </summary>
		private Dictionary<TypeRef, ComplexType> _targetCache = new Dictionary<TypeRef, ComplexType>();
		/// <summary>
		/// Server item used by the UseExisting action. The constructor seeds it from the comparison
		/// result, and SelectTarget replaces it.
		/// </summary>
		private MemberRefBase _useExistingItem;
		/// <summary>
		/// Set by PopulateActionViews for a UniqueConflict so that ParentShown opens the target
		/// picker straight away.
		/// </summary>
		private bool _showSelectTargetOnShown;

		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Resolves which node to configure and pre-selects the comparison target as the existing
		/// item. Any other node type leaves both fields null.
		/// </summary>
		public DeployConfigure(ModelViewNodeBase itemToConfigure, IQueryContext compareContext)
		{
			InitializeComponent();

			_compareContext = compareContext;
			if (itemToConfigure is ComplexTypeNode)
				_itemToConfigure = itemToConfigure;
			else if (itemToConfigure is MemberRefNode)
			{
				// A reference node with a linked node is configured through that linked node, so
				// its comparison result is the one used.
				if (((MemberRefNode)itemToConfigure).LinkedNode != null)
					_itemToConfigure = ((MemberRefNode)itemToConfigure).LinkedNode;
				else
					_itemToConfigure = itemToConfigure;
			}

			// A ComplexType target is stored by its reference and a MemberRefBase target as it is.
			// Any other target leaves _useExistingItem null until the user picks one.
			if (_itemToConfigure != null && _itemToConfigure.ComparisonResult != null)
			{
				var result = _itemToConfigure.ComparisonResult;
				if (result != null && result.Target is ComplexType)
				{
					_useExistingItem = ((ComplexType)result.Target).GetReference();
				}
				else if (_itemToConfigure.ComparisonResult != null && result.Target is MemberRefBase)
					_useExistingItem = result.Target as MemberRefBase;
			}

			HelpID = 70008;
		}

		public bool RebindCategory
		{
			get { return _rebindCategory; }
		}

		public MemberRefBase UseExistingItem
		{
			get { return _useExistingItem; }
		}

		public SourceCode.ComponentModel.ComplexType SelectedCategory { get; set; }

		#region event handlers

		/// <summary>
		/// Together with MouseMove and MouseUp this drags the splitter by hand. Pressing fixes the
		/// built-in splitter, moving with the left button sets SplitterDistance from the cursor,
		/// and releasing frees the splitter again.
		/// </summary>
		private void splitCont_MouseDown(object sender, MouseEventArgs e)
		{
			var splitCont = (SplitContainer)sender;
			splitCont.IsSplitterFixed = true;
		}

		private void splitCont_MouseUp(object sender, MouseEventArgs e)
		{
			var splitCont = (SplitContainer)sender;
			splitCont.IsSplitterFixed = false;
		}

		private void splitCont_MouseMove(object sender, MouseEventArgs e)
		{
			var splitCont = (SplitContainer)sender;
			if (splitCont.IsSplitterFixed)
			{
				if (e.Button.Equals(MouseButtons.Left))
				{
					if (splitCont.Orientation.Equals(Orientation.Vertical))
					{
						// Cursor positions at or beyond either edge are ignored, so the distance
						// stays between 1 and Width - 1.
						if (e.X > 0 && e.X < splitCont.Width)
						{
							splitCont.SplitterDistance = e.X;
							// Refresh repaints at once so the panes follow the cursor during the
							// drag.
							splitCont.Refresh();
						}
					}
					else
					{
						if (e.Y > 0 && e.Y < splitCont.Height)
						{
							splitCont.SplitterDistance = e.Y;
							splitCont.Refresh();
						}
					}
				}
				else
				{
					// A move with any button other than the left one ends the manual drag.
					splitCont.IsSplitterFixed = false;
				}
			}
		}

		/// <summary>
		/// Builds the red status line under the source tree from the conflict names. The filter
		/// applied depends on the selected action. The label is cleared first and gets text only
		/// when at least one name passes the filter.
		/// </summary>
		private void SetConfigureStatusConflict(List<ConflictItem> conflicts)
		{
			lblBottomDescr.Text = String.Empty;
			var strB = new StringBuilder();
			// With action value 0, only conflicts whose RequiredReference is false are listed;
			// with OverwriteOrNewVersion, only those where it is true.
			if ((int)((ComboBoxItem)cboAction.SelectedItem).Value == 0)
			{
				var message = conflicts.Where(x => !x.RequiredReference).Select(x => x.ItemName).ToList();
				if (message.Count > 0)
				{
					strB.Append("Conflicts: ");
					strB.Append(String.Format("{0}", message[0]));
					if (message.Count > 1)
					{
						// Names are joined as a sentence: ["A"] gives "Conflicts: A", ["A","B"]
						// gives "Conflicts: A and B", and ["A","B","C"] gives "Conflicts: A, B and
						// C".
						for (int i = 1; i < message.Count - 1; ++i)
						{
							strB.Append(String.Format(", {0}", message[i]));
						}
						strB.Append(String.Format(" and {0}", message[message.Count - 1]));
					}
				}
			}
			else if (((ComboBoxItem)cboAction.SelectedItem).Value == ConflictAction.OverwriteOrNewVersion)
			{
				var message = conflicts.Where(x => x.RequiredReference).Select(x => x.ItemName).ToList();
				if (message.Count > 0)
				{
					strB.Append("Missing Items: ");
					strB.Append(String.Format("{0}", message[0]));
					if (message.Count > 1)
					{
						for (int i = 1; i < message.Count - 1; ++i)
						{
							strB.Append(String.Format(", {0}", message[i]));
						}
						strB.Append(String.Format(" and {0}", message[message.Count - 1]));
					}
				}
			}
			if (!String.IsNullOrEmpty(strB.ToString()))
			{
				lblBottomDescr.Text = strB.ToString();
				lblBottomDescr.ForeColor = System.Drawing.Color.Red;
			}
		}

		/// <summary>
		/// Shows the picker row with a placeholder such as "&lt;type&gt;", built from the item's
		/// type name, until a target is chosen.
		/// </summary>
		private void ShowTargetPickerOptions()
		{
			lblTarget.Visible = true;
			txtTarget.Text = String.Format("<{0}>", UIModelConstants.GetItemType(_itemToConfigure.UnderlyingItem));
			txtTarget.Visible = true;
			btnSelectTarget.Visible = true;
		}

		private void HideTargetPickerOptions()
		{
			lblTarget.Visible = false;
			txtTarget.Visible = false;
			btnSelectTarget.Visible = false;
		}

		/// <summary>
		/// Opens the target picker scoped to the source item's model and namespace. If the user
		/// picks a MemberRefBase that still resolves, the method loads it into the target pane and
		/// returns true. Any other outcome returns false. Cancelling or picking a non-reference
		/// leaves the existing choice and pane untouched.
		/// </summary>
		private bool SelectTarget()
		{
			bool result = false;
			using (IDialogHostService dialog = UIManagerService.CreateDialog(_provider))
			{
				dialog.CalculateSize = true;
				var view = new SelectTargetView(dialog,
					_itemToConfigure.UnderlyingItem.Model,
					_compareContext,
					_itemToConfigure.ComparisonResult.Source.Namespace);
				dialog.Page = new SelectTarget(_itemToConfigure.ComparisonResult, _compareContext, view);
				if (dialog.Page.HelpID == 0) dialog.Page.HelpID = HelpID;
				dialog.BorderStyle = FormBorderStyle.FixedDialog;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					var selected = ((SelectTarget)dialog.Page).ItemSelected;

					if (selected != null && selected is MemberRefBase)
					{
						// Any earlier temporary model is disposed before a new one is created for
						// the chosen item.
						if (_targetModel != null)
							_targetModel.Dispose();
						_targetModel = Model.Create(this, "SelectTarget", "urn:TempModels");

						_useExistingItem = (MemberRefBase)selected;

						// The session's cached copy of the chosen item is expired before it is
						// fetched through the compare context.
						var session = _provider.GetService<Session>();
						if (session != null)
							session.ExpireItemCache(_useExistingItem);

						var cat = (ComplexType)_compareContext.GetItem(GetItemOptions.Create(_useExistingItem)).Result;
						if (cat != null)
						{
							_targetModel.Members.Add(cat);

							_targetModelView = new ModelView(_targetModel, _targetModel);
							// The PropertyView follows the ModelView's selection, so the target's
							// own node is selected first. First throws if no node has the target's
							// id.
							_targetModelView.GetRequiredService<ISelectionService>().SetSelectedComponents(new object[] { _targetModelView.FindNodesFromUnderlyingItemId(cat.Id).First() });
							TargetPropertiesTreeview.Model = new PropertyView(_targetModelView, _targetModel);

							if (((PropertyView)TargetPropertiesTreeview.Model).GetChildren(TreePath.Empty).ToList().Count > 0)
							{
								TargetPropertiesTreeview.ExpandAll();
								// Header rows are set to 18 pixels, while other rows keep the
								// 17-pixel RowHeight from the designer. The same adjustment is
								// repeated wherever a tree is rebuilt.
								foreach (var child in TargetPropertiesTreeview.Root.Children)
								{
									if (child.Tag is PropertyViewHeaderNode)
										child.Height = 18;
								}
								targetTreePanel.Visible = true;
							}
							else
							{
								targetTreePanel.Visible = false;
							}

							result = true;
						}
						else
						{
							// A chosen reference that no longer resolves clears the choice, so
							// ValidateAccept rejects UseExisting until another target is picked.
							_useExistingItem = null;
							targetTreePanel.Visible = false;
						}
					}
				}
			}

			// Button state is refreshed whatever the dialog outcome, because _useExistingItem may
			// have changed.
			_hostService.RefreshButtonState();

			return result;
		}

		/// <summary>
		/// Rebuilds the target pane from _useExistingItem, using the same steps as SelectTarget but
		/// without a dialog. The temporary model is always recreated. With no existing item, the
		/// pane's visibility is left as it was.
		/// </summary>
		public void PopulateUseExistingItem()
		{
			if (_targetModel != null)
				_targetModel.Dispose();
			_targetModel = Model.Create(this, "TempModel", "urn:TempModels");
			if (_useExistingItem != null)
			{
				var cat = (ComplexType)_compareContext.GetItem(GetItemOptions.Create(_useExistingItem)).Result;
				if (cat != null)
				{
					_targetModel.Members.Add(cat);

					_targetModelView = new ModelView(_targetModel, _targetModel);
					_targetModelView.GetRequiredService<ISelectionService>().SetSelectedComponents(new object[] { _targetModelView.FindNodesFromUnderlyingItemId(cat.Id).First() });
					TargetPropertiesTreeview.Model = new PropertyView(_targetModelView, _targetModel);
					if (((PropertyView)TargetPropertiesTreeview.Model).GetChildren(TreePath.Empty).ToList().Count > 0)
					{
						TargetPropertiesTreeview.ExpandAll();
						foreach (var child in TargetPropertiesTreeview.Root.Children)
						{
							if (child.Tag is PropertyViewHeaderNode)
								child.Height = 18;
						}
						targetTreePanel.Visible = true;
					}
					else
					{
						targetTreePanel.Visible = false;
					}
				}
				else
				{
					targetTreePanel.Visible = false;
				}
			}
		}

		/// <summary>
		/// Lazily resolves a typed item to at most one ComplexType. A TypeRef is fetched through
		/// the provider's IQueryContext and cached, and a ComplexType is returned as is. Other
		/// items, or a null item, yield nothing. Nothing runs until the result is enumerated.
		/// </summary>
		private IEnumerable<INamedItem> GetComplexTypeFromTypeRef(ITypedItem item)
		{
			if (item != null)
			{
				//if the item is a typeref then find the complex type this belongs to.
				if (item is TypeRef && !_targetCache.ContainsKey(item as TypeRef))
				{
					var context = _provider.GetService<IQueryContext>();
					if (context == null)
						yield break;

					// The include is fetched with the Recursive flag, which differs from the plain
					// Create lookups used elsewhere in this class.
					var category = (ComplexType)context.GetItem(GetItemOptions.CreateInclude((TypeRef)item, GetOptionFlags.Recursive)).Result;
					if (category != null)
						_targetCache.Add(item as TypeRef, category);
					// A TypeRef that does not resolve still yields one element, null, so
					// FirstOrDefault callers get null either way.
					yield return category;
				}
				else if (item is TypeRef && _targetCache.ContainsKey(item as TypeRef))
					yield return _targetCache[item as TypeRef];
				else if (item is ComplexType)
					yield return (ComplexType)item;
			}
		}

		/// <summary>
		/// Fills the action combo from the handler's action names, each a name/value pair, then
		/// chooses the initial entry. Selecting an entry raises cboAction_SelectedIndexChanged,
		/// which shows the matching target pane.
		/// </summary>
		private void PopulateActionViews()
		{
			cboAction.Items.Clear();
			if (_itemToConfigure.ComparisonResult != null)
			{
				var result = _itemToConfigure.ComparisonResult;
				var type = UIModelConstants.GetItemType(_itemToConfigure.UnderlyingItem);

				// The target is passed as a resolved ComplexType, or as null when it is not one
				// and cannot be resolved.
				foreach (var role in ConflictCommandHandler.GetActionNames(_provider, _itemToConfigure.UnderlyingItem, result, (ComplexType)GetComplexTypeFromTypeRef(result.Target).FirstOrDefault(), _itemToConfigure))
				{
					cboAction.Items.Add(new ComboBoxItem(role.Item1, role.Item2));
				}

				if (result != null)
				{
					// A unique conflict leaves the choice to the picker opened by ParentShown.
					// Selection here falls through to the first entry.
					if (result.ConflictType == ConflictType.UniqueConflict)
						_showSelectTargetOnShown = true;
					else if (result.Resolution != ConflictResolution.Ignore)
					{
						for (int index = 0; index < cboAction.Items.Count; index++)
						{
							var item = (ComboBoxItem)cboAction.Items[index];
							// Since && binds tighter than ||, an entry matches when it is
							// OverwriteOrNewVersion and the resolution is UpgradeOrAdd, or when it
							// is UseExisting and the resolution is UseExisting.
							if (item.Value == ConflictAction.OverwriteOrNewVersion &&
							result.Resolution == ConflictResolution.UpgradeOrAdd ||
							item.Value == ConflictAction.UseExisting &&
							result.Resolution == ConflictResolution.UseExisting)
							{
								// Returning here skips the fallback below, so an earlier
								// resolution wins over the first entry.
								cboAction.SelectedIndex = index;
								return;
							}
						}
					}
				}

				// With no matching entry, or an Ignore resolution, the first action is chosen; an
				// empty list leaves nothing selected.
				if (cboAction.Items.Count > 0)
					cboAction.SelectedIndex = 0;
			}
		}
		#endregion

		private static void RecurseRenameChildCategories(ComplexType ct)
		{
			var categoryName = FormalNamespace.Parse(ct.Namespace)[0].ItemName;
			var catRefs = ct.References.Where(x => x is TypeRef && ((TypeRef)x).Namespace.
			StartsWith("urn:SourceCode/Categories", StringComparison.Ordinal)).Cast<TypeRef>();
			if (catRefs.Any())
			{
				ComplexType cat = null;
				foreach (TypeRef typeRef in catRefs)
				{
					var catPath = categoryName + ct.Name + "/";
					cat = (ComplexType)ct.Model.GetItem(GetItemOptions.CreateInclude(typeRef)).Result;
					if (cat != null)
					{
						cat.Namespace = new FormalNamespace("urn:SourceCode/Categories", cat.Name, new FormalNamespaceAtom("Path", catPath)).ToString();
						RecurseRenameChildCategories(cat);
					}
					typeRef.Namespace = new FormalNamespace("urn:SourceCode/Categories", typeRef.Name, new FormalNamespaceAtom("Path", catPath)).ToString();
				}
			}
		}

		private void btnSelectTarget_Click(object sender, EventArgs e)
		{
			SelectTarget();
		}

		/// <summary>
		/// Switches the right-hand pane to suit the chosen action and refreshes the host's buttons.
		/// </summary>
		private void cboAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Update 'Action' values
			var action = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Value;
			ComparisonResult result = _itemToConfigure.ComparisonResult;

			// The change-value menu is enabled only for CreateNew, and the bottom status line is
			// shown only for CreateNew and OverwriteOrNewVersion.
			cmsChangeValue.Enabled = false;

			lblBottomDescr.Visible = false;
			switch (action)
			{
				case ConflictAction.OverwriteOrNewVersion:
					lblBottomDescr.Visible = true;
					HideTargetPickerOptions();
					if (result.Target is ComplexType)
					{
						PopulateTargetTreeWithComplexType((ComplexType)result.Target);
					}
					break;
				case ConflictAction.UseExisting:
					// For UseExisting the pane shows the current existing item, if there is one.
					// Otherwise it keeps whatever the previous action showed until a target is
					// picked.
					ShowTargetPickerOptions();
					if (_useExistingItem != null)
					{
						PopulateUseExistingItem();
					}
					break;
				case ConflictAction.CreateNew:
					cmsChangeValue.Enabled = true;
					lblBottomDescr.Visible = true;
					HideTargetPickerOptions();
					if (result.Target is ComplexType)
					{
						PopulateTargetTreeWithComplexType((ComplexType)result.Target);
					}
					break;
			}
			_hostService.RefreshButtonState();
		}

		#region Highlighting
		/// <summary>
		/// Resets the status icon of every visible method and property node in both trees. Nothing
		/// is reset while the target tree has no model.
		/// </summary>
		private void ClearHighlights()
		{
			if (TargetPropertiesTreeview.Model != null)
			{
				var sourceNodeList = ((PropertyView)SourcePropertiesTreeview.Model).AllVisibleNodes.Where(x => x is PropertyViewMethodNode || x is PropertyViewPropertyNode).ToList();
				var targetNodeList = ((PropertyView)TargetPropertiesTreeview.Model).AllVisibleNodes.Where(x => x is PropertyViewMethodNode || x is PropertyViewPropertyNode).ToList();

				sourceNodeList.ForEach(x => { var _ = ((PropertyViewNodeBase)x).StatusImage; if (x is PropertyViewNodeBase) ((PropertyViewNodeBase)x).StatusImage = UIModelConstants.ClearImage; });
				targetNodeList.ForEach(x => { var _ = ((PropertyViewNodeBase)x).StatusImage; if (x is PropertyViewNodeBase) ((PropertyViewNodeBase)x).StatusImage = UIModelConstants.ClearImage; });
			}
		}

		/// <summary>
		/// Recomputes _conflicts and paints status icons by comparing visible source and target
		/// nodes. Which comparison runs depends on the selected action.
		/// </summary>
		private void HighlightInConflict()
		{
			_conflicts.Clear();
			ClearHighlights();

			if (TargetPropertiesTreeview.Model != null)
			{
				var sourceNodeList = ((PropertyView)SourcePropertiesTreeview.Model).AllVisibleNodes.Where(x => x is PropertyViewMethodNode || x is PropertyViewPropertyNode).ToList();
				var targetNodeList = ((PropertyView)TargetPropertiesTreeview.Model).AllVisibleNodes.Where(x => x is PropertyViewMethodNode || x is PropertyViewPropertyNode).ToList();

				// With action value 0, only unique properties readable through Get or ReadWrite
				// are checked. Such a property present in both trees is marked as an error on both
				// sides. Otherwise it is marked ready, along with any target node of the same
				// name.
				if ((int)((ComboBoxItem)cboAction.SelectedItem).Value == 0)
				{
					foreach (var sourceNode in sourceNodeList)
					{
						if (sourceNode is PropertyViewPropertyNode)
						{
							var prop = (Property)((PropertyViewPropertyNode)sourceNode).UnderlyingItem;
							// Set Unique Status Images
							if (prop.Unique)
							{
								if (prop.ModifierAttributes == AssignableModifiers.Get || prop.ModifierAttributes == AssignableModifiers.ReadWrite)
								{
									var p = (PropertyViewPropertyNode)sourceNode;
									// Contains and Find use the nodes' Equals across the two
									// trees, whereas the ready branch matches by name.
									if (targetNodeList.Contains(sourceNode))
									{
										p.StatusImage = UIModelConstants.ConflictErrorImage;
										((PropertyViewPropertyNode)targetNodeList.Find(x => x.Equals(sourceNode))).StatusImage = UIModelConstants.ConflictErrorImage;
										_conflicts.Add(new ConflictItem(p.Name, false));
									}
									else
									{
										p.StatusImage = UIModelConstants.ConflictReadyImage;
										var x = targetNodeList.Find(y => y.Name.Equals(sourceNode.Name));
										if (x != null)
											((PropertyViewPropertyNode)x).StatusImage = UIModelConstants.ConflictReadyImage;
									}
								}
							}
						}
					}

				}
				else if (((ComboBoxItem)cboAction.SelectedItem).Value == ConflictAction.OverwriteOrNewVersion)
				{
					// For OverwriteOrNewVersion, each target node with no source node of the same
					// name, compared ordinally, is marked as an error and recorded with flag true.
					foreach (var targetNode in targetNodeList)
					{
						if (!sourceNodeList.Where(x => x.Name.Equals(targetNode.Name, StringComparison.Ordinal)).Any())
						{
							((PropertyViewNodeBase)targetNode).StatusImage = UIModelConstants.ConflictErrorImage;
							_conflicts.Add(new ConflictItem(targetNode.Name, true));
						}
					}
				}
			}
		}
		#endregion
		#region IPage
		/// <summary>
		/// Must be called before the control loads, because Load, LoadData, SelectTarget and the
		/// button refreshes all go through _provider and _hostService.
		/// </summary>
		public void SetProvider(IServiceProvider parentProvider)
		{
			_provider = parentProvider;
			if (_provider != null)
			{
				_hostService = _provider.GetRequiredService<IDialogHostService>();
			}
			else
			{
				_hostService = null;
			}
		}

		public void Activate()
		{
		}

		#region Data Loading
		/// <summary>
		/// Hands data loading to the host's async task manager at normal priority. If no manager is
		/// registered or it is unavailable, LoadData never runs and the trees stay empty.
		/// </summary>
		private void DeployConfigure_Load(object sender, EventArgs e)
		{
			//Start data loading.
			var queue = _provider.GetService<IAsyncTaskManagerService>();
			try
			{
				// Get UI Framework
				_provider.GetRequiredService<SourceCode.Management.Controls.Framework.IUIFrameworkService>();
				if (queue != null && queue.IsAvailable)
				{
					queue.Enqueue(Framework.QueuePriority.Normal, Resources.AsyncBuildingPackage, () =>
					{
						//Load data.
						LoadData();
					});
				}
			}
			catch
			{
				throw;
			}
		}

		//Loading data thread.
		private void LoadData()
		{
			// LoadData may run on a task-manager thread. It re-posts itself to the UI thread with
			// BeginInvoke and returns, so all control updates happen on the UI thread.
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)(LoadData));
				return;
			}
			if (_itemToConfigure != null)
			{
				// The title's format comes from resources and is filled with the configured item's
				// type name.
				this.Text = String.Format(Resources.DeployConfigureFormTitle, UIModelConstants.GetItemType(_itemToConfigure.UnderlyingItem));
				MemberRefBase dest = null;
				var result = _itemToConfigure.ComparisonResult;
				if (result != null)
				{
					if (result.Target is ComplexType)
					{
						// A ComplexType target is shown directly.
						PopulateTargetTreeWithComplexType((ComplexType)result.Target);
					}
					else
					{
						if (result.Target is MemberRefBase)
							dest = (MemberRefBase)result.Target;

						// A MemberRefBase target is fetched into a fresh temporary model. If it is
						// missing or does not resolve to a ComplexType, the target pane is hidden.
						if (dest != null)
						{
							if (_targetModel != null)
								_targetModel.Dispose();

							_targetModel = Model.Create(this, "SelectTarget", "urn:TempModels");
							var destCat = _compareContext.GetItem(GetItemOptions.Create(dest)).Result;
							if (destCat != null && destCat is ComplexType)
							{
								_targetModel.Members.Add((ComplexType)destCat);

								_targetModelView = new ModelView(_targetModel, _targetModel);
								_targetModelView.GetRequiredService<ISelectionService>().SetSelectedComponents(new object[] { _targetModelView.FindNodesFromUnderlyingItemId(destCat.Id).FirstOrDefault() });
								TargetPropertiesTreeview.Model = new PropertyView(_targetModelView, _targetModel);

								if (((PropertyView)TargetPropertiesTreeview.Model).GetChildren(TreePath.Empty).ToList().Count > 0)
								{
									TargetPropertiesTreeview.ExpandAll();
									foreach (var child in TargetPropertiesTreeview.Root.Children)
									{
										if (child.Tag is PropertyViewHeaderNode)
											child.Height = 18;
									}
									targetTreePanel.Visible = true;
								}
								else
								{
									targetTreePanel.Visible = false;
								}
							}
							else
							{
								targetTreePanel.Visible = false;
							}
						}
						else
						{
							targetTreePanel.Visible = false;
						}
					}
				}
				// The action list is filled last. Its initial selection raises
				// cboAction_SelectedIndexChanged, which may rebuild the target pane built just
				// above.
				RefreshSourceTree();
				PopulateActionViews();
			}
		}

		/// <summary>
		/// Shows a ComplexType in the target pane. The item is fetched again from the compare
		/// context by its reference, and that fetched copy is the one placed in the temporary
		/// model. If the fetch returns null, the pane is hidden.
		/// </summary>
		private void PopulateTargetTreeWithComplexType(ComplexType complexType)
		{
			if (_targetModel != null)
				_targetModel.Dispose();

			_targetModel = Model.Create(this, "SelectTarget", "urn:TempModels");
			var destCat = (ComplexType)_compareContext.GetItem(GetItemOptions.Create(complexType.GetReference())).Result;
			if (destCat != null)
			{
				_targetModel.Members.Add(destCat);
				_targetModelView = new ModelView(_targetModel, _targetModel);
				_targetModelView.GetRequiredService<ISelectionService>().SetSelectedComponents(new object[] { _targetModelView.FindNodesFromUnderlyingItemId(destCat.Id).FirstOrDefault() });
				// The previous PropertyView is disposed before being replaced, unlike the other
				// rebuild paths, which overwrite the model directly.
				if (TargetPropertiesTreeview.Model != null)
					((IDisposable)TargetPropertiesTreeview.Model).Dispose();
				TargetPropertiesTreeview.Model = new PropertyView(_targetModelView, _targetModel);

				if (((PropertyView)TargetPropertiesTreeview.Model).GetChildren(TreePath.Empty).ToList().Count > 0)
				{
					TargetPropertiesTreeview.ExpandAll();
					foreach (var child in TargetPropertiesTreeview.Root.Children)
					{
						if (child.Tag is PropertyViewHeaderNode)
							child.Height = 18;
					}
					targetTreePanel.Visible = true;
				}
				else
				{
					targetTreePanel.Visible = false;
				}
			}
			else
				targetTreePanel.Visible = false;
		}

		/// <summary>
		/// The source PropertyView is created on the first call only. Later calls reselect the
		/// configured node and refresh the root, so values edited through EditValue show up.
		/// </summary>
		private void RefreshSourceTree()
		{
			if (SourcePropertiesTreeview.Model == null)
				SourcePropertiesTreeview.Model = new PropertyView(_provider, _itemToConfigure.UnderlyingItem.Model, _compareContext, true);
			((PropertyView)SourcePropertiesTreeview.Model).GetRequiredService<ISelectionService>().SetSelectedComponents(new object[] { _itemToConfigure });
			((PropertyView)SourcePropertiesTreeview.Model).RootNode.Refresh();
			SourcePropertiesTreeview.ExpandAll();
			foreach (var child in SourcePropertiesTreeview.Root.Children)
			{
				if (child.Tag is PropertyViewHeaderNode)
					child.Height = 18;
			}
		}
		#endregion

		/// <summary>
		/// Picks the menu icon for the selected source node: the variable icon for a single
		/// ReadWrite property whose value is a VariableRef, and the change-value icon in every
		/// other case.
		/// </summary>
		private void SourcePropertiesTreeview_SelectionChanged(object sender, EventArgs e)
		{
			if (SourcePropertiesTreeview.SelectedNodes.Count == 1)
			{
				var node = SourcePropertiesTreeview.SelectedNode.Tag;
				if (node is PropertyViewPropertyNode)
				{
					var prop = (Property)((PropertyViewNodeBase)node).UnderlyingItem;
					// Bitwise test: any modifier that contains all the ReadWrite bits passes.
					if ((prop.ModifierAttributes & AssignableModifiers.ReadWrite) == AssignableModifiers.ReadWrite)
					{
						if (prop.Value is VariableRef)
							tsmChangeValue.Image = Resources.EditVariable16;
						else
							tsmChangeValue.Image = Resources.ChangeValue16;
					}
					else
					{
						tsmChangeValue.Image = Resources.ChangeValue16;
					}
				}
				else
				{
					tsmChangeValue.Image = Resources.ChangeValue16;
				}
			}
			else
			{
				tsmChangeValue.Image = Resources.ChangeValue16;
			}
		}

		/// <summary>
		/// Handles the menu item for the selected source node, then reloads the source tree and
		/// button state so the new value and the dialog's accept state show.
		/// </summary>
		private void tsmChangeValue_Click(object sender, EventArgs e)
		{
			PropertyViewNodeBase node = (PropertyViewNodeBase)SourcePropertiesTreeview.SelectedNode.Tag;
			EditValue(node);
			RefreshSourceTree();
			_hostService.RefreshButtonState();
		}
		/// <summary>
		/// Edits one property node in a modal dialog. A value bound to a VariableRef is edited
		/// through the variable editor, and any other value through the plain value editor.
		/// Non-property nodes are ignored.
		/// </summary>
		private void EditValue(PropertyViewNodeBase node)
		{
			if (node is PropertyViewPropertyNode)
			{
				var inode = (PropertyViewPropertyNode)node;
				var prop = (Property)inode.UnderlyingItem;
				using (IDialogHostService dialog = UIManagerService.CreateDialog(_provider))
				{
					dialog.CalculateSize = true;
					if (prop.Value is VariableRef)
					{
						var existingVariable = (Variable)prop.Model.GetItem(GetItemOptions.Create((VariableRef)prop.Value)).Result;
						if (existingVariable != null)
						{
							dialog.Page = new NewEditVariable(existingVariable, prop.Model, true, true);
						};
					}
					else
					{
						dialog.Page = new DeployEditValue(inode);
					}
					dialog.BorderStyle = FormBorderStyle.FixedDialog;
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						if (prop.Value is VariableRef)
						{
							// A variable edit is applied to every matching VariableRef in the
							// model, not just this property.
							UpdateVariable((VariableRef)prop.Value, ((NewEditVariable)dialog.Page).Variable);
						}
						else
						{
							inode.Value = ((DeployEditValue)dialog.Page).NewValue;
						}

						// After an accepted edit the node is marked ready.
						node.StatusImage = UIModelConstants.ConflictReadyImage;
					}
				}
			}
		}

		/// <summary>
		/// Copies the edited variable's value into each VariableRef in oldVariable's model that
		/// equals oldVariable. The matches are collected into a list before any value is assigned.
		/// </summary>
		private void UpdateVariable(VariableRef oldVariable, Variable newVariable)
		{
			foreach (var item in oldVariable.Model.Where(x => x is VariableRef && x.Equals(oldVariable)).Cast<VariableRef>().ToList())
			{
				item.Value = newVariable.Value;
			}
		}
		#region IPage
		public void Deactivate()
		{
		}

		public bool IsDirty
		{
			get { return false; }
		}

		/// <summary>
		/// Set by Finish when the chosen action differs from the comparison result's existing
		/// resolution, and exposed through ResolutionChanged.
		/// </summary>
		private bool _resolutionChanged = false;

		public bool Cancel()
		{
			return true;
		}

		/// <summary>
		/// Applies the selected action to the configured node and returns true, or returns false
		/// for an unknown action. The wait cursor is shown for the duration.
		/// </summary>
		public bool Finish()
		{
			UseWaitCursor = true;
			try
			{
				var action = ((ComboBoxItem)cboAction.SelectedItem).Value;
				var result = _itemToConfigure.ComparisonResult;

				switch (action)
				{
					case ConflictAction.CreateNew:
						if (_itemToConfigure.ComparisonResult.Status != ComparisonResultStatus.Equal)
						{
							if (result.Target != null)
							{
								// With && binding tighter than ||, this flags a change when the
								// resolution is not UpgradeOrAdd, or when it is not Ignore and the
								// status is Exists.
								if (result.Resolution != ConflictResolution.UpgradeOrAdd ||
								result.Resolution != ConflictResolution.Ignore &&
								result.Status == ComparisonResultStatus.Exists)
								{
									_resolutionChanged = true;
								}
								_itemToConfigure.UseSource(result.Source);
							}
							// Reset runs for every non-Equal result, even when there is no target
							// and UseSource was skipped.
							_itemToConfigure.Reset();
						}

						return true;

					case ConflictAction.OverwriteOrNewVersion:
						if (result.Resolution != ConflictResolution.UpgradeOrAdd ||
						result.Resolution != ConflictResolution.Ignore &&
						result.Status == ComparisonResultStatus.Exists)
						{
							_resolutionChanged = true;
						}
						_itemToConfigure.UseSource(result.Source);
						return true;

					case ConflictAction.UseExisting:
						if (result.Resolution != ConflictResolution.UseExisting)
						{
							_resolutionChanged = true;
						}
						// The node switches to the target chosen through the picker or seeded by
						// the constructor.
						_itemToConfigure.UseTarget(_useExistingItem);
						return true;

					default:
						return false;
				}
			}
			finally
			{
				// The cursor is restored even if applying the action throws.
				UseWaitCursor = false;
			}
		}

		public string Description
		{
			get { return string.Empty; }
			set { }
		}

		public int HelpID { get; set; }

		public bool SetMinimumSizeToInitialSize { get; set; }

		public bool ResolutionChanged
		{
			get { return _resolutionChanged; }
		}

		/// <summary>
		/// Decides whether the host may accept. Nothing selected is rejected. CreateNew is accepted
		/// only when highlighting leaves no conflict with flag false. OverwriteOrNewVersion always
		/// passes, but it still marks and lists missing target items. UseExisting is accepted only
		/// once an existing item is set.
		/// </summary>
		bool IPage.ValidateAccept()
		{
			var value = ((ComboBoxItem)cboAction.SelectedItem);
			if (value != null)
			{
				switch (value.Value)
				{
					case ConflictAction.CreateNew:
						ClearHighlights();
						HighlightInConflict();
						SetConfigureStatusConflict(_conflicts.Where(x => !x.RequiredReference).ToList());
						if (_conflicts.Where(x => !x.RequiredReference).Count() == 0)
							return true;
						break;
					case ConflictAction.OverwriteOrNewVersion:
						ClearHighlights();
						HighlightInConflict();
						SetConfigureStatusConflict(_conflicts.Where(x => x.RequiredReference).ToList());
						// The missing-items list is only informational; it never blocks accepting.
						return true;
					case ConflictAction.UseExisting:
						ClearHighlights();
						if (_useExistingItem != null)
							return true;
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// Closing follows the cancel rule, which always allows it.
		/// </summary>
		bool IPage.ValidateClose()
		{
			return ((IPage)this).ValidateCancel();
		}

		/// <summary>
		/// Forwards every request to the parent provider, so this throws before SetProvider has
		/// supplied one.
		/// </summary>
		public Object GetService(System.Type serviceType)
		{
			return _provider.GetService(serviceType);
		}
		#endregion
		#endregion

		#region SourceTreeView
		/// <summary>
		/// Double-clicking a source property edits it in place. This happens only when the action
		/// value is 0 and the property can be read through Get or ReadWrite. It is refused for
		/// items inheriting from Category, ServiceObject, Workflow or Process, and for properties
		/// that are Readable only, unique, or named after the system-name resource.
		/// </summary>
		private void SourcePropertiesTreeview_NodeMouseDoubleClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			if (SourcePropertiesTreeview.SelectedNodes.Count == 1)
			{
				if (SourcePropertiesTreeview.SelectedNode.Tag is PropertyViewPropertyNode)
				{
					// Edits are only allowed while the action value is 0; otherwise the
					// double-click does nothing.
					if ((int)((ComboBoxItem)cboAction.SelectedItem).Value == 0)
					{
						var node = (PropertyViewNodeBase)SourcePropertiesTreeview.SelectedNode.Tag;
						if (node != null)
						{
							var model = node.UnderlyingItem as IValueContainer;
							var ct = _itemToConfigure.UnderlyingItem as ITypedItem;
							if (model != null)
							{
								if (model.ModifierAttributes == AssignableModifiers.Get ||
									model.ModifierAttributes == AssignableModifiers.ReadWrite)
								{
									if (ct != null)
									{
										if (!ct.IsInheritedFrom("Category", "urn:SourceCode/Category") &&
									!ct.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") &&
									!ct.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") &&
									!ct.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
										{
											var prop = node.UnderlyingItem as Property;
											//Check if Unique First. 
											if (prop != null)
											{
												if (prop.ModifierAttributes == AssignableModifiers.Readable || prop.Unique || prop.Name == Resources.SystemName)
													return;
											}

											EditValue(node);
											RefreshSourceTree();
											_hostService.RefreshButtonState();
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the change-value menu as a child of the source tree at the right-click point. A
		/// menu already open is hidden first when the click lands outside its last recorded bounds.
		/// </summary>
		private void SourcePropertiesTreeview_NodeMouseClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (cmsChangeValue.Visible)
				{
					if (!(e.X >= _contextMenu.X && e.X <= _contextMenu.X + _contextMenu.Width &&
					e.Y >= _contextMenu.Y && e.Y <= _contextMenu.Y + _contextMenu.Height))
					{
						cmsChangeValue.Hide();
					}
				}
				// On first use the menu is made non-top-level and parented to the tree, so Show
				// positions it in tree coordinates.
				if (cmsChangeValue.Parent == null)
				{
					cmsChangeValue.TopLevel = false;
					var control = (Control)SourcePropertiesTreeview;
					cmsChangeValue.Parent = control;
				}
				var point = new System.Drawing.Point(e.X, e.Y);

				// Keeps the menu inside the tree's right edge. For example, X = 350, menu width
				// 153 and tree width 394 give an overflow of 109, so the menu opens at X = 241 and
				// ends at 394. On the first right-click _contextMenu is still an empty rectangle,
				// so no shift is applied.
				if (point.X + _contextMenu.Width > cmsChangeValue.Parent.Width)
				{
					var offset = (point.X + _contextMenu.Width) - cmsChangeValue.Parent.Width;
					offset = point.X - offset;
					cmsChangeValue.Show(new System.Drawing.Point(offset, point.Y));
				}
				else
				{
					cmsChangeValue.Show(point);
				}

				//Need to set the actual available space to the bounds of the context menu
				// so it will only close when outside the control the user intended it to do.
				_contextMenu = cmsChangeValue.Bounds;
			}
		}

		/// <summary>
		/// Last bounds of the change-value menu in source-tree coordinates, used for the
		/// outside-click tests.
		/// </summary>
		private System.Drawing.Rectangle _contextMenu;

		/// <summary>
		/// A left or other click in the source tree outside the menu's recorded bounds closes it.
		/// </summary>
		private void SourcePropertiesTreeview_MouseClick(object sender, MouseEventArgs e)
		{
			if (cmsChangeValue.Visible)
			{
				if (!(e.X >= _contextMenu.X && e.X <= _contextMenu.X + _contextMenu.Width &&
				e.Y >= _contextMenu.Y && e.Y <= _contextMenu.Y + _contextMenu.Height))
				{
					cmsChangeValue.Hide();
				}
			}
		}
		#endregion

		public bool ValidateCancel()
		{
			return true;
		}

		/// <summary>
		/// Enables the menu item under the same type and modifier rules as the double-click editor,
		/// but without the action check or the Readable-only test. Unique properties and the
		/// system-name property are always disabled. A node that is not a PropertyViewNodeBase also
		/// disables it.
		/// </summary>
		private void cmsChangeValue_Opening(object sender, CancelEventArgs e)
		{
			var aNode = SourcePropertiesTreeview.SelectedNode.Tag;
			if (aNode is PropertyViewNodeBase)
			{
				var node = (PropertyViewNodeBase)aNode;
				var PropertyModel = node.UnderlyingItem as IValueContainer;
				var CTModel = _itemToConfigure.UnderlyingItem as ITypedItem;
				if (PropertyModel != null && CTModel != null)
				{
					if (PropertyModel.ModifierAttributes == AssignableModifiers.Get ||
					PropertyModel.ModifierAttributes == AssignableModifiers.ReadWrite)
					{
						if (!CTModel.IsInheritedFrom("Category", "urn:SourceCode/Category") &&
						!CTModel.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") &&
						!CTModel.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") &&
						!CTModel.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
						{
							tsmChangeValue.Enabled = true;
						}
						else
							tsmChangeValue.Enabled = false;
					}
					else
						tsmChangeValue.Enabled = false;
				}
				else
					tsmChangeValue.Enabled = false;

				var prop = node.UnderlyingItem as Property;
				if (prop != null)
				{
					if (prop.Unique || prop.Name == Resources.SystemName)
					{
						tsmChangeValue.Enabled = false;
						return;
					}
				}
			}
			else
			{
				tsmChangeValue.Enabled = false;
			}
		}

		/// <summary>
		/// Managed members are disposed only when called from Dispose with designer components
		/// present. The references are dropped in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				if (_targetModelView != null)
					_targetModelView.Dispose();
				if (_targetModel != null)
					_targetModel.Dispose();
				if (_conflicts != null)
					_conflicts.Clear();
				components.Dispose();
			}
			// Fields are nulled even on finalizer-style calls, so any later use of this control
			// fails fast on a null reference.
			_targetModel = null;
			_targetModelView = null;
			_provider = null;
			_hostService = null;
			_compareContext = null;
			_itemToConfigure = null;
			_conflicts = null;
			_useExistingItem = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// For a unique conflict the picker opens as soon as the host is shown. Picking a valid
		/// target finishes the host dialog directly.
		/// </summary>
		public void ParentShown()
		{
			if (_showSelectTargetOnShown)
			{
				//fire off the select target.
				if (SelectTarget())
					_hostService.Finish();
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer layout: two group boxes in a split container, each holding a five-column
		/// property tree (icon, name, type, status icon, display value). It also creates the action
		/// combo, the target picker row and the change-value context menu, and wires their event
		/// handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grpServer = new System.Windows.Forms.GroupBox();
			this.targetTreePanel = new System.Windows.Forms.Panel();
			this.TargetPropertiesTreeview = new SourceCode.Management.Controls.Tree.TreeViewAdv();
			this.tcTargetPropName = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.tcTargetPropType = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.tcTargetPropValue = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.ncTargetPropIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
			this.ncTargetPropName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncTargetPropType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncTargetPropStatusImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
			this.ncTargetPropValue = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.lblServerCategory = new System.Windows.Forms.Label();
			this.lblServerCategoryName = new System.Windows.Forms.Label();
			this.btnPackageCategory = new System.Windows.Forms.Button();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.lblBottomDescr = new System.Windows.Forms.Label();
			this.grpPackage = new System.Windows.Forms.GroupBox();
			this.sourceTreePanel = new System.Windows.Forms.Panel();
			this.SourcePropertiesTreeview = new SourceCode.Management.Controls.Tree.TreeViewAdv();
			this.tcSourcePropName = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.tcSourcePropType = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.tcSourcePropValue = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.ncSourcePropIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
			this.ncSourcePropName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncSourcePropType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncSourcePropStatusImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
			this.ncSourcePropValue = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.lblPackageCategory = new System.Windows.Forms.Label();
			this.lblPackageCategoryName = new System.Windows.Forms.Label();
			this.cboAction = new System.Windows.Forms.ComboBox();
			this.lblAction = new System.Windows.Forms.Label();
			this.btnSelectTarget = new System.Windows.Forms.Button();
			this.lblTarget = new System.Windows.Forms.Label();
			this.txtTarget = new System.Windows.Forms.TextBox();
			this.cmsChangeValue = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmChangeValue = new System.Windows.Forms.ToolStripMenuItem();
			this.grpServer.SuspendLayout();
			this.targetTreePanel.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.grpPackage.SuspendLayout();
			this.sourceTreePanel.SuspendLayout();
			this.cmsChangeValue.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpServer
			// 
			this.grpServer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpServer.Controls.Add(this.targetTreePanel);
			this.grpServer.Controls.Add(this.lblServerCategory);
			this.grpServer.Controls.Add(this.lblServerCategoryName);
			this.grpServer.Location = new System.Drawing.Point(2, 27);
			this.grpServer.Name = "grpServer";
			this.grpServer.Size = new System.Drawing.Size(404, 467);
			this.grpServer.TabIndex = 3;
			this.grpServer.TabStop = false;
			this.grpServer.Text = "Server";
			// 
			// targetTreePanel
			// 
			this.targetTreePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.targetTreePanel.Controls.Add(this.TargetPropertiesTreeview);
			this.targetTreePanel.Location = new System.Drawing.Point(6, 35);
			this.targetTreePanel.Name = "targetTreePanel";
			this.targetTreePanel.Size = new System.Drawing.Size(392, 424);
			this.targetTreePanel.TabIndex = 2;
			// 
			// TargetPropertiesTreeview
			// 
			this.TargetPropertiesTreeview.AllowDrop = true;
			this.TargetPropertiesTreeview.AutoRowHeight = true;
			this.TargetPropertiesTreeview.BackColor = System.Drawing.SystemColors.Window;
			this.TargetPropertiesTreeview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.TargetPropertiesTreeview.Columns.Add(this.tcTargetPropName);
			this.TargetPropertiesTreeview.Columns.Add(this.tcTargetPropType);
			this.TargetPropertiesTreeview.Columns.Add(this.tcTargetPropValue);
			this.TargetPropertiesTreeview.DefaultToolTipProvider = null;
			this.TargetPropertiesTreeview.DisplayDraggingNodes = true;
			this.TargetPropertiesTreeview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TargetPropertiesTreeview.DragDropMarkColor = System.Drawing.Color.Black;
			this.TargetPropertiesTreeview.EnableWaitSpinner = false;
			this.TargetPropertiesTreeview.FullRowSelect = true;
			this.TargetPropertiesTreeview.Indent = 15;
			this.TargetPropertiesTreeview.LineColor = System.Drawing.SystemColors.ControlDark;
			this.TargetPropertiesTreeview.Location = new System.Drawing.Point(0, 0);
			this.TargetPropertiesTreeview.Name = "TargetPropertiesTreeview";
			this.TargetPropertiesTreeview.NodeControls.Add(this.ncTargetPropIcon);
			this.TargetPropertiesTreeview.NodeControls.Add(this.ncTargetPropName);
			this.TargetPropertiesTreeview.NodeControls.Add(this.ncTargetPropType);
			this.TargetPropertiesTreeview.NodeControls.Add(this.ncTargetPropStatusImage);
			this.TargetPropertiesTreeview.NodeControls.Add(this.ncTargetPropValue);
			this.TargetPropertiesTreeview.RowHeight = 17;
			this.TargetPropertiesTreeview.SelectedNode = null;
			this.TargetPropertiesTreeview.ShowLines = false;
			this.TargetPropertiesTreeview.ShowNodeToolTips = true;
			this.TargetPropertiesTreeview.ShowPlusMinus = false;
			this.TargetPropertiesTreeview.Size = new System.Drawing.Size(392, 424);
			this.TargetPropertiesTreeview.SpinnerActive = false;
			this.TargetPropertiesTreeview.SpinnerText = null;
			this.TargetPropertiesTreeview.TabIndex = 8;
			this.TargetPropertiesTreeview.UseColumns = true;
			// 
			// tcTargetPropName
			// 
			this.tcTargetPropName.Header = "Name";
			this.tcTargetPropName.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcTargetPropName.TooltipText = null;
			this.tcTargetPropName.Width = 150;
			// 
			// tcTargetPropType
			// 
			this.tcTargetPropType.Header = "Type";
			this.tcTargetPropType.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcTargetPropType.TooltipText = null;
			// 
			// tcTargetPropValue
			// 
			this.tcTargetPropValue.Header = "Value";
			this.tcTargetPropValue.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcTargetPropValue.TooltipText = null;
			this.tcTargetPropValue.Width = 100;
			// 
			// ncTargetPropIcon
			// 
			this.ncTargetPropIcon.DataPropertyName = "Image";
			this.ncTargetPropIcon.LeftMargin = 1;
			this.ncTargetPropIcon.ParentColumn = this.tcTargetPropName;
			this.ncTargetPropIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
			// 
			// ncTargetPropName
			// 
			this.ncTargetPropName.DataPropertyName = "Name";
			this.ncTargetPropName.IncrementalSearchEnabled = true;
			this.ncTargetPropName.LeftMargin = 3;
			this.ncTargetPropName.ParentColumn = this.tcTargetPropName;
			// 
			// ncTargetPropType
			// 
			this.ncTargetPropType.DataPropertyName = "Type";
			this.ncTargetPropType.IncrementalSearchEnabled = true;
			this.ncTargetPropType.LeftMargin = 3;
			this.ncTargetPropType.ParentColumn = this.tcTargetPropType;
			// 
			// ncTargetPropStatusImage
			// 
			this.ncTargetPropStatusImage.DataPropertyName = "StatusImage";
			this.ncTargetPropStatusImage.LeftMargin = 1;
			this.ncTargetPropStatusImage.ParentColumn = this.tcTargetPropValue;
			this.ncTargetPropStatusImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.AlwaysScale;
			// 
			// ncTargetPropValue
			// 
			this.ncTargetPropValue.DataPropertyName = "DisplayValue";
			this.ncTargetPropValue.IncrementalSearchEnabled = true;
			this.ncTargetPropValue.LeftMargin = 3;
			this.ncTargetPropValue.ParentColumn = this.tcTargetPropValue;
			// 
			// lblServerCategory
			// 
			this.lblServerCategory.AutoSize = true;
			this.lblServerCategory.Location = new System.Drawing.Point(61, 16);
			this.lblServerCategory.Name = "lblServerCategory";
			this.lblServerCategory.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.lblServerCategory.Size = new System.Drawing.Size(0, 16);
			this.lblServerCategory.TabIndex = 1;
			this.lblServerCategory.Visible = false;
			// 
			// lblServerCategoryName
			// 
			this.lblServerCategoryName.AutoSize = true;
			this.lblServerCategoryName.Location = new System.Drawing.Point(3, 16);
			this.lblServerCategoryName.Margin = new System.Windows.Forms.Padding(3);
			this.lblServerCategoryName.Name = "lblServerCategoryName";
			this.lblServerCategoryName.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.lblServerCategoryName.Size = new System.Drawing.Size(56, 16);
			this.lblServerCategoryName.TabIndex = 0;
			this.lblServerCategoryName.Text = "Category:";
			this.lblServerCategoryName.Visible = false;
			// 
			// btnPackageCategory
			// 
			this.btnPackageCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPackageCategory.Enabled = false;
			this.btnPackageCategory.Location = new System.Drawing.Point(371, 12);
			this.btnPackageCategory.Name = "btnPackageCategory";
			this.btnPackageCategory.Size = new System.Drawing.Size(29, 21);
			this.btnPackageCategory.TabIndex = 7;
			this.btnPackageCategory.Text = "...";
			this.btnPackageCategory.UseVisualStyleBackColor = true;
			this.btnPackageCategory.Visible = false;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.lblBottomDescr);
			this.splitContainer1.Panel1.Controls.Add(this.grpPackage);
			this.splitContainer1.Panel1.Controls.Add(this.cboAction);
			this.splitContainer1.Panel1.Controls.Add(this.lblAction);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.grpServer);
			this.splitContainer1.Panel2.Controls.Add(this.btnSelectTarget);
			this.splitContainer1.Panel2.Controls.Add(this.lblTarget);
			this.splitContainer1.Panel2.Controls.Add(this.txtTarget);
			this.splitContainer1.Size = new System.Drawing.Size(821, 513);
			this.splitContainer1.SplitterDistance = 411;
			this.splitContainer1.TabIndex = 4;
			this.splitContainer1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitCont_MouseDown);
			this.splitContainer1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.splitCont_MouseMove);
			this.splitContainer1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitCont_MouseUp);
			// 
			// lblBottomDescr
			// 
			this.lblBottomDescr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblBottomDescr.AutoSize = true;
			this.lblBottomDescr.Location = new System.Drawing.Point(3, 497);
			this.lblBottomDescr.MinimumSize = new System.Drawing.Size(100, 13);
			this.lblBottomDescr.Name = "lblBottomDescr";
			this.lblBottomDescr.Size = new System.Drawing.Size(100, 13);
			this.lblBottomDescr.TabIndex = 40;
			// 
			// grpPackage
			// 
			this.grpPackage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpPackage.Controls.Add(this.sourceTreePanel);
			this.grpPackage.Controls.Add(this.btnPackageCategory);
			this.grpPackage.Controls.Add(this.lblPackageCategory);
			this.grpPackage.Controls.Add(this.lblPackageCategoryName);
			this.grpPackage.Location = new System.Drawing.Point(2, 27);
			this.grpPackage.Name = "grpPackage";
			this.grpPackage.Size = new System.Drawing.Size(406, 467);
			this.grpPackage.TabIndex = 5;
			this.grpPackage.TabStop = false;
			this.grpPackage.Text = "Package Details";
			// 
			// sourceTreePanel
			// 
			this.sourceTreePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.sourceTreePanel.Controls.Add(this.SourcePropertiesTreeview);
			this.sourceTreePanel.Location = new System.Drawing.Point(6, 35);
			this.sourceTreePanel.Name = "sourceTreePanel";
			this.sourceTreePanel.Size = new System.Drawing.Size(394, 424);
			this.sourceTreePanel.TabIndex = 9;
			// 
			// SourcePropertiesTreeview
			// 
			this.SourcePropertiesTreeview.AllowDrop = true;
			this.SourcePropertiesTreeview.AutoRowHeight = true;
			this.SourcePropertiesTreeview.BackColor = System.Drawing.SystemColors.Window;
			this.SourcePropertiesTreeview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.SourcePropertiesTreeview.Columns.Add(this.tcSourcePropName);
			this.SourcePropertiesTreeview.Columns.Add(this.tcSourcePropType);
			this.SourcePropertiesTreeview.Columns.Add(this.tcSourcePropValue);
			this.SourcePropertiesTreeview.DefaultToolTipProvider = null;
			this.SourcePropertiesTreeview.DisplayDraggingNodes = true;
			this.SourcePropertiesTreeview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SourcePropertiesTreeview.DragDropMarkColor = System.Drawing.Color.Black;
			this.SourcePropertiesTreeview.EnableWaitSpinner = false;
			this.SourcePropertiesTreeview.FullRowSelect = true;
			this.SourcePropertiesTreeview.Indent = 15;
			this.SourcePropertiesTreeview.LineColor = System.Drawing.SystemColors.ControlDark;
			this.SourcePropertiesTreeview.Location = new System.Drawing.Point(0, 0);
			this.SourcePropertiesTreeview.Name = "SourcePropertiesTreeview";
			this.SourcePropertiesTreeview.NodeControls.Add(this.ncSourcePropIcon);
			this.SourcePropertiesTreeview.NodeControls.Add(this.ncSourcePropName);
			this.SourcePropertiesTreeview.NodeControls.Add(this.ncSourcePropType);
			this.SourcePropertiesTreeview.NodeControls.Add(this.ncSourcePropStatusImage);
			this.SourcePropertiesTreeview.NodeControls.Add(this.ncSourcePropValue);
			this.SourcePropertiesTreeview.RowHeight = 17;
			this.SourcePropertiesTreeview.SelectedNode = null;
			this.SourcePropertiesTreeview.ShowLines = false;
			this.SourcePropertiesTreeview.ShowNodeToolTips = true;
			this.SourcePropertiesTreeview.ShowPlusMinus = false;
			this.SourcePropertiesTreeview.Size = new System.Drawing.Size(394, 424);
			this.SourcePropertiesTreeview.SpinnerActive = false;
			this.SourcePropertiesTreeview.SpinnerText = null;
			this.SourcePropertiesTreeview.TabIndex = 8;
			this.SourcePropertiesTreeview.UseColumns = true;
			this.SourcePropertiesTreeview.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SourcePropertiesTreeview_NodeMouseClick);
			this.SourcePropertiesTreeview.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SourcePropertiesTreeview_NodeMouseDoubleClick);
			this.SourcePropertiesTreeview.SelectionChanged += new System.EventHandler(this.SourcePropertiesTreeview_SelectionChanged);
			this.SourcePropertiesTreeview.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SourcePropertiesTreeview_MouseClick);
			// 
			// tcSourcePropName
			// 
			this.tcSourcePropName.Header = "Name";
			this.tcSourcePropName.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcSourcePropName.TooltipText = null;
			this.tcSourcePropName.Width = 150;
			// 
			// tcSourcePropType
			// 
			this.tcSourcePropType.Header = "Type";
			this.tcSourcePropType.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcSourcePropType.TooltipText = null;
			// 
			// tcSourcePropValue
			// 
			this.tcSourcePropValue.Header = "Value";
			this.tcSourcePropValue.SortOrder = System.Windows.Forms.SortOrder.None;
			this.tcSourcePropValue.TooltipText = null;
			this.tcSourcePropValue.Width = 100;
			// 
			// ncSourcePropIcon
			// 
			this.ncSourcePropIcon.DataPropertyName = "Image";
			this.ncSourcePropIcon.LeftMargin = 1;
			this.ncSourcePropIcon.ParentColumn = this.tcSourcePropName;
			this.ncSourcePropIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
			// 
			// ncSourcePropName
			// 
			this.ncSourcePropName.DataPropertyName = "Name";
			this.ncSourcePropName.IncrementalSearchEnabled = true;
			this.ncSourcePropName.LeftMargin = 3;
			this.ncSourcePropName.ParentColumn = this.tcSourcePropName;
			// 
			// ncSourcePropType
			// 
			this.ncSourcePropType.DataPropertyName = "Type";
			this.ncSourcePropType.IncrementalSearchEnabled = true;
			this.ncSourcePropType.LeftMargin = 3;
			this.ncSourcePropType.ParentColumn = this.tcSourcePropType;
			// 
			// ncSourcePropStatusImage
			// 
			this.ncSourcePropStatusImage.DataPropertyName = "StatusImage";
			this.ncSourcePropStatusImage.LeftMargin = 1;
			this.ncSourcePropStatusImage.ParentColumn = this.tcSourcePropValue;
			this.ncSourcePropStatusImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.AlwaysScale;
			// 
			// ncSourcePropValue
			// 
			this.ncSourcePropValue.DataPropertyName = "DisplayValue";
			this.ncSourcePropValue.IncrementalSearchEnabled = true;
			this.ncSourcePropValue.LeftMargin = 3;
			this.ncSourcePropValue.ParentColumn = this.tcSourcePropValue;
			// 
			// lblPackageCategory
			// 
			this.lblPackageCategory.AutoSize = true;
			this.lblPackageCategory.Location = new System.Drawing.Point(64, 16);
			this.lblPackageCategory.Name = "lblPackageCategory";
			this.lblPackageCategory.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.lblPackageCategory.Size = new System.Drawing.Size(129, 16);
			this.lblPackageCategory.TabIndex = 1;
			this.lblPackageCategory.Text = "No Categories in Package";
			this.lblPackageCategory.Visible = false;
			// 
			// lblPackageCategoryName
			// 
			this.lblPackageCategoryName.AutoSize = true;
			this.lblPackageCategoryName.Location = new System.Drawing.Point(6, 16);
			this.lblPackageCategoryName.Name = "lblPackageCategoryName";
			this.lblPackageCategoryName.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.lblPackageCategoryName.Size = new System.Drawing.Size(56, 16);
			this.lblPackageCategoryName.TabIndex = 1;
			this.lblPackageCategoryName.Text = "Category:";
			this.lblPackageCategoryName.Visible = false;
			// 
			// cboAction
			// 
			this.cboAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.cboAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAction.FormattingEnabled = true;
			this.cboAction.Location = new System.Drawing.Point(51, 1);
			this.cboAction.Name = "cboAction";
			this.cboAction.Size = new System.Drawing.Size(350, 21);
			this.cboAction.TabIndex = 4;
			this.cboAction.SelectedIndexChanged += new System.EventHandler(this.cboAction_SelectedIndexChanged);
			// 
			// lblAction
			// 
			this.lblAction.AutoSize = true;
			this.lblAction.Location = new System.Drawing.Point(8, 4);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new System.Drawing.Size(37, 13);
			this.lblAction.TabIndex = 3;
			this.lblAction.Text = "Action";
			// 
			// btnSelectTarget
			// 
			this.btnSelectTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSelectTarget.Location = new System.Drawing.Point(377, 0);
			this.btnSelectTarget.Name = "btnSelectTarget";
			this.btnSelectTarget.Size = new System.Drawing.Size(29, 21);
			this.btnSelectTarget.TabIndex = 7;
			this.btnSelectTarget.Text = "...";
			this.btnSelectTarget.UseVisualStyleBackColor = true;
			this.btnSelectTarget.Visible = false;
			this.btnSelectTarget.Click += new System.EventHandler(this.btnSelectTarget_Click);
			// 
			// lblTarget
			// 
			this.lblTarget.AutoSize = true;
			this.lblTarget.Location = new System.Drawing.Point(5, 4);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.Size = new System.Drawing.Size(36, 13);
			this.lblTarget.TabIndex = 3;
			this.lblTarget.Text = "Select";
			this.lblTarget.Visible = false;
			// 
			// txtTarget
			// 
			this.txtTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtTarget.Enabled = false;
			this.txtTarget.Location = new System.Drawing.Point(47, 1);
			this.txtTarget.Name = "txtTarget";
			this.txtTarget.Size = new System.Drawing.Size(324, 21);
			this.txtTarget.TabIndex = 2;
			this.txtTarget.Visible = false;
			// 
			// cmsChangeValue
			// 
			this.cmsChangeValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmChangeValue});
			this.cmsChangeValue.Name = "cmsChangeValue";
			this.cmsChangeValue.Size = new System.Drawing.Size(153, 48);
			this.cmsChangeValue.Text = "Change Value";
			this.cmsChangeValue.Opening += new System.ComponentModel.CancelEventHandler(this.cmsChangeValue_Opening);
			// 
			// tsmChangeValue
			// 
			this.tsmChangeValue.Enabled = false;
			this.tsmChangeValue.Name = "tsmChangeValue";
			this.tsmChangeValue.Size = new System.Drawing.Size(152, 22);
			this.tsmChangeValue.Text = "Change Value";
			this.tsmChangeValue.ToolTipText = Resources.ToolTipChangeValue;
			this.tsmChangeValue.Click += new System.EventHandler(this.tsmChangeValue_Click);
			// 
			// DeployConfigure
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "DeployConfigure";
			this.Size = new System.Drawing.Size(821, 513);
			this.Load += new System.EventHandler(this.DeployConfigure_Load);
			this.grpServer.ResumeLayout(false);
			this.grpServer.PerformLayout();
			this.targetTreePanel.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.grpPackage.ResumeLayout(false);
			this.grpPackage.PerformLayout();
			this.sourceTreePanel.ResumeLayout(false);
			this.cmsChangeValue.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox grpServer;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.GroupBox grpPackage;
		private System.Windows.Forms.ComboBox cboAction;
		private System.Windows.Forms.Label lblAction;
		private System.Windows.Forms.Label lblBottomDescr;
		private System.Windows.Forms.Label lblServerCategoryName;
		private System.Windows.Forms.Button btnPackageCategory;
		private System.Windows.Forms.Label lblPackageCategoryName;
		private System.Windows.Forms.Button btnSelectTarget;
		private System.Windows.Forms.Label lblTarget;
		private System.Windows.Forms.TextBox txtTarget;
		private System.Windows.Forms.Label lblPackageCategory;
		private System.Windows.Forms.Label lblServerCategory;
		private System.Windows.Forms.ContextMenuStrip cmsChangeValue;
		private System.Windows.Forms.ToolStripMenuItem tsmChangeValue;
		/// <summary>
		/// The two property trees are public; every other designer control is private.
		/// </summary>
		public SourceCode.Management.Controls.Tree.TreeViewAdv SourcePropertiesTreeview;
		private SourceCode.Management.Controls.Tree.TreeColumn tcSourcePropName;
		private SourceCode.Management.Controls.Tree.TreeColumn tcSourcePropType;
		private SourceCode.Management.Controls.Tree.TreeColumn tcSourcePropValue;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeIcon ncSourcePropIcon;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncSourcePropName;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncSourcePropType;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncSourcePropValue;
		public SourceCode.Management.Controls.Tree.TreeViewAdv TargetPropertiesTreeview;
		private SourceCode.Management.Controls.Tree.TreeColumn tcTargetPropName;
		private SourceCode.Management.Controls.Tree.TreeColumn tcTargetPropType;
		private SourceCode.Management.Controls.Tree.TreeColumn tcTargetPropValue;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeIcon ncTargetPropIcon;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncTargetPropName;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncTargetPropType;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncTargetPropValue;
		private System.Windows.Forms.Panel targetTreePanel;
		private System.Windows.Forms.Panel sourceTreePanel;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeIcon ncSourcePropStatusImage;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeIcon ncTargetPropStatusImage;
	}
}
