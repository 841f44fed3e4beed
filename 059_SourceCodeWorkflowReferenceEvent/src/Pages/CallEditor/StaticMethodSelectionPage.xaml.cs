/*
 * Lets the user pick a public static method, or a public constructor in constructor mode, from the
 * process's referenced assemblies, and turns the pick into a ReferenceEventStep when the page is
 * left. RefreshTree loads each assembly on the UI thread, then reads its types on a background
 * delegate; results come back through EndLoadTypes and are dispatched to AddTypeToTree on the UI
 * thread. A shared _cookie, advanced by each Clear, tags every load so results from an older
 * refresh are dropped. The tree is built lazily: children wait in ArrayLists and move into a
 * node's Items, with headers, when item_Expanded first fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using System.Windows.Controls;
using SourceCode.Workflow.Design.ReferenceEvent2;
using System.Windows;
using System.Windows.Threading;
using System.Text;
using SourceCode.Workflow;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
	/// <summary>
	/// Gives access to the step built from a page's selection; on this page it is set in
	/// OnDeactivate.
	/// </summary>
	public interface IHasResultStep
	{
		ReferenceEventStep ResultStep { get; }
	}

	/// <summary>
	/// Interaction logic for StaticMethodSelectionPage.xaml
	/// </summary>
	public partial class StaticMethodSelectionPage : SourceCode.Workflow.WizardFramework.WizardPage, IHasResultStep, IPageAwareWizardPage
	{
		#region K2Control Framework

		/// <summary>
		/// Stays null until OnDeactivate leaves the page with a changed selection; otherwise it
		/// keeps the step built on an earlier pass.
		/// </summary>
		public ReferenceEventStep ResultStep
		{
			get;
			private set;
		}

		public IWizardPage[] WizardPages { get; set; }

		public IWizardHostService WizardHost { get; set; }

		public int Index { get; set; }
		#endregion

		#region Types

		/// <summary>
		/// Tag on every real tree node: it holds a method, a type or a namespace segment, plus the
		/// comparer that keeps sibling nodes sorted. Placeholder nodes carry no tag.
		/// </summary>
		private class TreeViewTag
		{
			public TreeViewTag(MethodBase method)
			{
				Method = method;
				Description = method.Name;
			}

			public TreeViewTag(Type type)
			{
				Type = type;
				Description = type.Name;
			}

			public TreeViewTag(string ns, string part)
			{
				Namespace = ns;
				Description = part;
			}

			public static TreeViewTagComparer Comparer = new TreeViewTagComparer();

			public class TreeViewTagComparer : IComparer<TreeViewTag>
			{
				/// <summary>
				/// Sorts methods (0) before types (1) before namespaces (2), then by Description.
				/// Same-named methods then sort by parameter count, so Parse(string) comes before
				/// Parse(string, IFormatProvider).
				/// </summary>
				public int Compare(TreeViewTag x, TreeViewTag y)
				{
					int ret = x.TagType.CompareTo(y.TagType);

					if (ret == 0)
					{
						ret = x.Description.CompareTo(y.Description);

						//the == 0 test is to avoid calling GetParameters on non ctor / methods.
						if (ret == 0 && x.TagType == 0) //order by num params
							return
								x.Method.GetParameters().Length.CompareTo(
									y.Method.GetParameters().Length);
						else
							return ret;
					}
					else
						return ret;
				}
			}

			public MethodBase Method;
			public Type Type;

			public string Namespace;
			/// <summary>
			/// Only type tags use this. It is an ArrayList of pending method nodes until the type
			/// node is first expanded, and that node's Items afterwards.
			/// </summary>
			public IList Items;
			public string Description;

			/// <summary>
			/// NEVER USE DESCRIPTION TO DETERMINE TYPE.
			/// </summary>
			public byte TagType
			{
				// Derived from which field is set, checked in the order Method, Type, Namespace; 3
				// means none is set.
				get
				{
					if (Method != null)
						return 0;

					if (Type != null)
						return 1;

					if (Namespace != null)
						return 2;

					return 3;
				}
			}
		}

		#endregion
		/// <summary>
		/// Height given to the error-link row once ParseLoadingErrors reports a failed load; a
		/// height of zero hides the row.
		/// </summary>
		private const double HyperLinkRowHeight = 20d;

		#region fields
		/// <summary>
		/// Set once at construction; it selects constructors and the constructor cache instead of
		/// static methods.
		/// </summary>
		private bool _constructorMode;
		private Process _process;
		private bool _hasValidSelection;
		/// <summary>
		/// _originalMethod is the selection at activation; OnDeactivate builds a new step only when
		/// _selectedMethod differs from it.
		/// </summary>
		private MethodBase _selectedMethod, _originalMethod;
		/// <summary>
		/// Counts assembly loads started but not yet added to the tree; AddTypeToTree clears the
		/// status text when it reaches zero.
		/// </summary>
		private int _loadCount;
		/// <summary>
		/// Method to reselect after a refresh rebuilds the tree; it is kept across refreshes while
		/// nothing is selected.
		/// </summary>
		private MethodBase _beforeMethod;
		/// <summary>
		/// Error text built by ParseLoadingErrors and shown through the error hyperlink.
		/// </summary>
		private string _fullError;

		//this variable cannot be set to 0, strange things ill happen.
		private volatile int _cookie = int.MinValue;
		#endregion

		/// <summary>
		/// Bitmaps are looked up once per resource key and shared by every header icon.
		/// </summary>
		private Dictionary<string, BitmapImage> _images = new Dictionary<string, BitmapImage>();
		private Dictionary<TreeViewItem, List<object>> _replacementObjects = new Dictionary<TreeViewItem, List<object>>();

		/// <summary>
		/// Both caches are static, so all instances of the page share them; the Cache property
		/// picks one by mode.
		/// </summary>
		private static TypeCache _staticCache;
		private static TypeCache _constructorCache;

		/// <summary>
		/// Both caches filter types with TypeQualifies. Static mode takes public static methods
		/// that are neither special-name (accessors, operators) nor abstract. Constructor mode
		/// takes public instance constructors. Both also require GeneralMethodFilter.
		/// </summary>
		static StaticMethodSelectionPage()
		{
			_staticCache = new TypeCache(TypeQualifies,
			                             x =>
			                             GeneralMethodFilter(x) && !x.IsSpecialName && !x.IsAbstract,
			                             x =>
			                             x.GetMethods(BindingFlags.Public | BindingFlags.Static));

			_constructorCache = new TypeCache(TypeQualifies,
			                                  x => GeneralMethodFilter(x),
			                                  x =>
			                                  x.GetConstructors(BindingFlags.Public | BindingFlags.Instance));
		}

		/// <summary>
		/// Types read from one assembly, stamped with the cookie that was current when the load
		/// began so stale results can be recognised.
		/// </summary>
		private class CookieInfo : List<TypeCache.CachedType>
		{
			public int Cookie;

			public CookieInfo(int cookie, IEnumerable<TypeCache.CachedType> items)
				: base(items)
			{
				Cookie = cookie;
			}
		}

		/// <summary>
		/// The process is looked up once here and supplies the references that RefreshTree loads.
		/// </summary>
		public StaticMethodSelectionPage(ReferenceEvent referenceEvent, bool constructorMode)
			: base(referenceEvent)
		{
			InitializeComponent();

			_constructorMode = constructorMode;
			_process = ReferenceEventWizard.GetProcess(referenceEvent);
			_loadingExceptions = new Dictionary<string, Exception>();

			//setup hyperlink
			linkError.Inlines.Clear();
			linkError.Inlines.Add(new Run(Properties.Resources.StaticMethodSelectionPage_ErrorLink));

			//setup warning logo
			borderIcon.Child = new Resources.WarningIcon();
			borderIcon.Visibility = Visibility.Hidden;
		}

		#region OnEvents
		protected override bool OnActivate()
		{
			// we need to signal that what we have is not the same as what we had. this
			// allows us to revert to an existing selction
			_originalMethod = _selectedMethod;
			// Validity returns only when the user selects a method or AddTypeToTree reselects
			// _beforeMethod in the reloaded tree.
			_hasValidSelection = false;

			if (_constructorMode)
			{
				InfoBarContent = Properties.Resources.ConstructorMethod_InfoBar;
				TitleBarContent = Properties.Resources.ConstructorMethod_TitleBar;
				PageHelpIndex = "57003";
			}
				else
			{
				InfoBarContent = Properties.Resources.StaticMethod_InfoBar;
				TitleBarContent = Properties.Resources.StaticMethod_TitleBar;
				PageHelpIndex = "57010";
			}

			// load our tree
			RefreshTree();
			return true;
		}

		public void OnWizardClosed()
		{
			// Clear advances the cookie, so loads still running are discarded, and unhooks the
			// remaining expansion handlers.
			Clear();
		}

		protected override bool OnDeactivate()
		{
			if (_hasValidSelection)
			{
				// build a new step. notice its set to null
				if (_originalMethod != _selectedMethod)
				{
					// Captured before Clear, which empties the tree and advances the cookie so
					// pending loads stop adding nodes.
					MethodBase info = _selectedMethod;
					Clear();

					RuntimeMethodInformation method = RuntimeMethodInformation.FromMethodBase(info);

					ResultStep = method.CreateStep(null);

				}
				return true;
			}

			return false;
		}

		protected override bool OnValidate()
		{
			if (!_hasValidSelection)
			{
				
				if (_constructorMode)
				{
					ShowK2Error(methodsTreeView, Properties.Resources.Error_NoConstructor);
				}
				else
				{
					ShowK2Error(methodsTreeView, Properties.Resources.Error_NoMethod);
				}
			}
			else
			{
				HideK2Error(methodsTreeView);	
			}

			return _hasValidSelection;
		}

		private void HyperLinkErrors_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Shows _fullError, the per-assembly text from ParseLoadingErrors, in a modal warning
			// box owned by the wizard window.
			var wizardService = (IWizardService)WizardHost.ServiceProvider.GetService(typeof(IWizardService));
			wizardService.ShowMessage(WizardHost.WindowHandle, 
				Properties.Resources.AssemblyErrorTitle, 
				Properties.Resources.AssemblyErrorMessage, 
				_fullError, 
				ModalWindowIconTypes.Warning, 
				ModalWindowButtonTypes.OK);
		}

		private void methodsTreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
		{
			if (methodsTreeView.SelectedItem == null)
			{
				_hasValidSelection = false;
			}
			else
			{
				// Namespace and type nodes carry a null Method, so only method or constructor
				// nodes make the selection valid.
				_selectedMethod = ((TreeViewTag)((TreeViewItem)methodsTreeView.SelectedItem).Tag).Method;
				_hasValidSelection = _selectedMethod != null;
			}
		}

		#endregion

		private void addReferenceButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_cookie++; //ensure threads fail
			Helpers.RunOtherPropertyWizard(this, _process, AddReferenceWizardId);
			// Rebuilds the tree from the process's references as they stand after the
			// add-reference wizard returns.
			RefreshTree();
		}

		private const string AddReferenceWizardId = "FDA04D27-504A-4D24-A5BC-854E8CF395E0";

		private void RefreshTree()
		{

			// Keeps the current selection as the one to restore; if nothing is selected, the last
			// remembered one is kept.
			_beforeMethod = _selectedMethod ?? _beforeMethod;

			// Clear advances _cookie, so every load started below shares the new value and older
			// loads are rejected.
			Clear();

			_loadCount = 0;

			statusTextBlock.Text = Properties.Resources.LoadingAssemblies;
			List<Assembly> loaded = new List<Assembly>();
			foreach (SourceCode.ProjectSystem.Reference item in _process.References)
			{
				// Assemblies are resolved on the UI thread; only reading their types runs in the
				// background.
				loaded.Add(@Cache.LoadAssembly(item));
			}
			foreach (Assembly item in loaded)
			{
				_loadCount++;

				Func<Assembly, int, CookieInfo> func = new Func<Assembly, int, CookieInfo>(LoadTypes);

				// The delegate itself is passed as the async state so that EndLoadTypes can call
				// EndInvoke on it.
				func.BeginInvoke(item, _cookie, EndLoadTypes, func);
			}
		}

		/// <summary>
		/// This function is only called by clientside threads.
		/// </summary>
		private void Clear()
		{
			// Invalidates loads still running, because their cookie no longer matches.
			_cookie++;

			ErrorRow.Height = new GridLength(0);
			borderIcon.Visibility = Visibility.Hidden;
			lock (_loadingExceptions)
			{
				_loadingExceptions.Clear();
			}
			_fullError = null;

			methodsTreeView.Items.Clear();
			_knownNamespaces.Clear();

			// Only nodes never expanded are still in the list; item_Expanded removes the others
			// itself.
			if (_eventClearList != null)
			{
				foreach (TreeViewItem item in _eventClearList)
				{
					item.Expanded -= new RoutedEventHandler(item_Expanded);
				}
			}

			_eventClearList.Clear();
		}

		private void ParseLoadingErrors()
		{
			// Only the first reported error opens the row and shows the icon; later calls just
			// rebuild the text.
			if (ErrorRow.Height.Value == 0d)
			{
				ErrorRow.Height = new GridLength(HyperLinkRowHeight);
				borderIcon.Visibility = Visibility.Visible;
			}

			StringBuilder builder = new StringBuilder();

			// Locked because LoadTypes adds entries from background threads.
			lock (_loadingExceptions)
			{
				foreach (KeyValuePair<string, Exception> pair in _loadingExceptions)
				{
					builder.AppendLine("Assembly:");
					builder.AppendLine(pair.Key);

					// A ReflectionTypeLoadException carries the individual loader failures, so
					// each one is written on its own line.
					if (pair.Value is ReflectionTypeLoadException)
					{
						ReflectionTypeLoadException ex = (ReflectionTypeLoadException)pair.Value;
						builder.AppendLine(@"Error:");
						builder.AppendLine(pair.Value.Message);

						builder.AppendLine(@"Loader exceptions:");
						foreach (Exception exx in ex.LoaderExceptions)
						{
							builder.AppendLine(exx.Message);
						}
					}
					else
					{
						builder.AppendLine(@"Error:");
						builder.AppendLine(pair.Value.Message);
					}

					builder.AppendLine();
				}
			}

			_fullError = builder.ToString();
		}

		private Dictionary<string, Exception> _loadingExceptions;

		/// <summary>
		/// Runs on a thread-pool thread through BeginInvoke; its UI updates go through
		/// Helpers.Dispatch.
		/// </summary>
		private CookieInfo LoadTypes(Assembly asm, int cookie)
		{
			Helpers.Dispatch(this, () =>
			         statusTextBlock.Text =
			         String.Format(Properties.Resources.LoadingAssembly, asm.FullName));

			CookieInfo info = null;

			try
			{
				// The predicate turns true once a later Clear has advanced _cookie; it is handed
				// to GetTypes along with the assembly.
				info = new CookieInfo(cookie, Cache.GetTypes(asm, () => _cookie != cookie));
			}
			catch (Exception ex)
			{
				// Failures whose message names this public key token are not recorded. Any other
				// failure replaces an earlier entry for the same assembly and refreshes the error
				// text. In both cases null is returned.
				if (ex.Message == null || !ex.Message.Contains("PublicKeyToken=16a2c5aaaa1b130d"))
				{
					lock (_loadingExceptions)
					{
						if (_loadingExceptions.ContainsKey(asm.FullName))
							_loadingExceptions.Remove(asm.FullName);

						_loadingExceptions.Add(asm.FullName, ex);
					}
					Helpers.Dispatch(this, ParseLoadingErrors);
				}
			}

			return info;
		}

		/// <summary>
		/// Callback on the background thread. Any exception here is swallowed, so a broken load
		/// simply adds nothing.
		/// </summary>
		private void EndLoadTypes(IAsyncResult result)
		{
			try
			{
				Helpers.Dispatch(this, () => statusTextBlock.Text = String.Empty);
				var ar = (Func<Assembly, int, CookieInfo>)result.AsyncState;
				// Returns what LoadTypes returned, which is null when its load failed.
				CookieInfo types = ar.EndInvoke(result);

				//this can be null in a race condition
				//when we clear, but have loaded a new collection in the interim!
				if (types == null || types.Cookie != _cookie)
					return;

				//remember to tell the UIThread to initialize the namespaces
				Helpers.Dispatch(this, () => AddTypeToTree(types),
				         DispatcherPriority.ApplicationIdle);
			}
			catch { }
		}

		/// <summary>
		/// Checked again on the UI thread because a Clear may have run after EndLoadTypes queued
		/// this call.
		/// </summary>
		private void AddTypeToTree(CookieInfo types)
		{
			//dont add types that are old
			if (types.Cookie != _cookie)
				return;

			_loadCount--;

			if (_loadCount == 0)
				statusTextBlock.Text = "";

			foreach (TypeCache.CachedType type in types)
			{
				// Types with no qualifying methods get no node.
				if (type.Count == 0) continue;

				IList namespaceCollection = GetNamespaceItemCollection(type.Type.Namespace);

				IList beforeCollection = CreateTypeNode(namespaceCollection, type.Type);

				foreach (MethodBase method in type)
				{
					var typeNode = CreateMethodNode(beforeCollection, method);
					// Rebuilds the path to the remembered method. Setting IsExpanded raises
					// Expanded, and item_Expanded moves the pending children into Items, so each
					// next level can be searched there.
					if (method == _beforeMethod)
					{
						ItemCollection lastCollection = methodsTreeView.Items;
						if (type.Type.Namespace != null)
							foreach (
								string part in type.Type.Namespace.Split(new char[] { '.' }))
							{
								var treeItem = lastCollection.Cast<TreeViewItem>().Where(
									x => ((TreeViewTag)x.Tag).TagType == 2 &&
										((TreeViewTag)x.Tag).Description == part).FirstOrDefault();

								if (treeItem == null)
								{
									// A missing level ends the search and nothing is selected.
									lastCollection = null;
									break;
								}
								treeItem.IsExpanded = true;
								lastCollection = treeItem.Items;
							}

						if (lastCollection != null)
						{
							var typeItem = lastCollection.Cast<TreeViewItem>().Where(
								x => ((TreeViewTag)x.Tag).Type == type.Type).FirstOrDefault();

							// Expanding the type moves its method nodes into Items, so the method
							// node can then be selected, which sets _selectedMethod through
							// SelectedItemChanged.
							if (typeItem != null)
							{
								typeItem.IsExpanded = true;
								typeNode.IsSelected = true;
							}
						}
					}
				}
			}
		}
		
		private TypeCache Cache
		{
			get
			{
				if (_constructorMode)
					return _constructorCache;
				else
					return _staticCache;
			}
		}

		/// <summary>
		/// This is used to see if the type is a general type.
		/// Additional checks later on will filter it more.
		/// </summary>
		private static bool TypeQualifies(Type type)
		{
			// Requires the Public bit and rejects special-name types, Delegate and its subclasses,
			// abstract types and open generic definitions.
			return 
				((type.Attributes & TypeAttributes.Public) == TypeAttributes.Public) &&
				!type.IsSpecialName &&
				type != typeof(Delegate) &&
				!type.IsSubclassOf(typeof(Delegate)) &&
				!type.IsAbstract &&
				!(type.IsGenericTypeDefinition);
		}

		internal static bool GeneralMethodFilter(MethodBase method)
		{
			// True only if no parameter type is Delegate or derives from it; for a MethodInfo the
			// return type gets the same test. For example, a method taking an Action fails.
			bool noDelegates = !method.GetParameters()
				.Aggregate(false, (y, z) => y || z.ParameterType.IsSubclassOf(typeof(Delegate)) || z.ParameterType == typeof(Delegate));

			if (method is MethodInfo)
			{
				noDelegates = noDelegates &&
				         !((MethodInfo)method).ReturnType.IsSubclassOf(typeof(Delegate));

				noDelegates = noDelegates &&
				         !(((MethodInfo)method).ReturnType == typeof(Delegate));
			}

			return noDelegates;
		}

		/// <summary>
		/// Workaround to WPF's limitation on inserting items.  Add item to position indicated in the list.
		/// </summary>
		private void AddItemInCorrectLocation(IList list, TreeViewItem value)
		{
			// Binary search over the sorted siblings: an element that compares equal gets the new
			// item inserted right after it, otherwise the item goes at low. Example: inserting D
			// into A, C, E, mid C gives low 2, then mid E gives high 1, so D goes to index 2.
			int low = 0, high = list.Count - 1;
			while (low <= high)
			{
				int mid = ((low + high) / 2);
				TreeViewItem cmp = ((TreeViewItem)list[mid]);
				int result = TreeViewTag.Comparer.Compare((TreeViewTag)value.Tag, (TreeViewTag)cmp.Tag);

				if (result == 0)
				{
					list.Insert(mid + 1, value);
					return;
				}
				else if (result < 0)
				{
					high = mid - 1;
				}
				else
				{
					low = mid + 1;
				}
			}

			list.Insert(low, value);
		}

		/// <summary>
		/// This method must NOT be called asynchronously.
		/// </summary>
		/// <param name="ns"></param>
		/// <returns></returns>
		private IList GetNamespaceItemCollection(string ns)
		{
			IList last = null, current = null;

			// Types without a namespace go straight under the root.
			if (String.IsNullOrEmpty(ns))
			{
				return methodsTreeView.Items;
			}

			if (_knownNamespaces.TryGetValue(ns, out last))
				return last;

			last = methodsTreeView.Items;

			//create branching.
			string[] parts = ns.Split(new char[] { '.' });

			string currentNS = String.Empty;

			// Walks growing prefixes; for example, System.Collections.Generic gives System,
			// System.Collections, System.Collections.Generic. Each missing level is created under
			// the previous one, and the deepest child list is returned.
			foreach (string part in parts)
			{
				if (currentNS.Length == 0)
					currentNS = part;
				else
					currentNS = currentNS + '.' + part;

				if (_knownNamespaces.TryGetValue(currentNS, out current))
				{/*Namespace level already well known*/
					last = current;
				}
				else
				{ /*create new level. . */
					last = CreateNamespaceNode(last, currentNS, part);
				}
			}

			return last;
		}

		/// <summary>
		/// Nodes still subscribed to item_Expanded; Clear unhooks whatever is left.
		/// </summary>
		private List<TreeViewItem> _eventClearList = new List<TreeViewItem>();
		/// <summary>
		/// Maps a full namespace to its child list: an ArrayList of pending nodes until the node is
		/// first expanded, then the node's Items.
		/// </summary>
		private Dictionary<string, IList> _knownNamespaces = new Dictionary<string, IList>();

		/// <summary>
		/// Builds a label such as "Boolean TryParse(String s, ← Int32 result)". Out parameters get
		/// ←, parameters flagged both in and out get ↔, and by-ref types are shown by their element
		/// type.
		/// </summary>
		private static string GetMethodDescription(MethodBase method)
		{
			//consider if argument is a "out" type
			StringBuilder builder = new StringBuilder();

			if (method.IsConstructor)
			{
				builder.Append(Properties.Resources.ConstructorMethodDesc);
				builder.Append(" (");
			}
			else
			{
				builder.Append(((MethodInfo)method).ReturnType.Name);
				builder.Append(" ");
				builder.Append(method.Name);
				builder.Append("(");
			}

			bool edge = false;

			foreach (ParameterInfo info in method.GetParameters())
			{
				if (edge)
					builder.Append(", ");

				edge = true; //always after first argument. garauntee

				bool isIn = info.IsIn;
				bool isOut = info.IsOut || info.IsRetval;

				// A parameter with neither flag set counts as in, so no arrow is written for it.
				if (!isIn && !isOut)
					isIn = true;

				if (isOut && isIn)
				{
					builder.Append("↔ ");
				}
				else if (isOut)
					builder.Append("← ");

				//get out type name: remove "ref" tokens.

				Type realType = info.ParameterType;
				if (realType.IsByRef)
					realType = realType.GetElementType();

				builder.Append(realType.Name);
				builder.Append(" ");
				builder.Append(info.Name);
			}

			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// This method must NOT be called asynchronously.
		/// Returns a list which needs to be populated later.
		/// </summary>
		private IList CreateNamespaceNode(IList collection, string currentNs, string part)
		{
			IList result;
			if (_knownNamespaces.TryGetValue(currentNs, out result))
			{
				return result;
			}

			TreeViewItem namespaceItem = new TreeViewItem();
			TreeViewTag nameSpaceTag = new TreeViewTag(currentNs, part);
			namespaceItem.Tag = nameSpaceTag;

			// Children wait here unshown until item_Expanded moves them into the node's Items.
			ArrayList namespaceList = new ArrayList();
			//namespaces are only cleared upon referesh, so they should always be a place where
			//this can happen
			_knownNamespaces.Add(currentNs, namespaceList);

			namespaceItem.Expanded += new RoutedEventHandler(item_Expanded);
			_eventClearList.Add(namespaceItem);
			AddItemInCorrectLocation(collection, namespaceItem);

			// Only a node placed in a realized ItemCollection needs its header and a placeholder
			// child now. Nodes in an ArrayList get both when their parent expands.
			if (collection is ItemCollection)
			{
				DelegateHeader(namespaceItem, (TreeViewTag)namespaceItem.Tag);
				namespaceItem.Items.Add(new TreeViewItem());
			}

			return namespaceList;
		}

		/// <summary>
		/// This method must NOT be called asynchronously.
		/// </summary>
		private IList CreateTypeNode(IList collection, Type type)
		{
			TreeViewItem typeItem = new TreeViewItem();
			TreeViewTag tag = new TreeViewTag(type);
			typeItem.Tag = tag;
			typeItem.Expanded += new System.Windows.RoutedEventHandler(item_Expanded);

			tag.Items = new ArrayList();
			_eventClearList.Add(typeItem);
			AddItemInCorrectLocation(collection, typeItem);

			// Same rule as for namespace nodes: the header and placeholder are added now only
			// under a realized parent.
			if (collection is ItemCollection)
			{
				DelegateHeader(typeItem, (TreeViewTag)typeItem.Tag);
				typeItem.Items.Add(new TreeViewItem());
			}
			return tag.Items;
		}

		private void item_Expanded(object sender, RoutedEventArgs e)
		{
			//nasty. invalidates held collection for the current collection.
			//if it was an arraylist

			TreeViewItem item = (TreeViewItem)sender;

			TreeViewTag tag = (TreeViewTag)item.Tag;
			// The first expansion swaps the stored ArrayList for the node's Items, so later nodes
			// for this namespace go straight into the visible tree.
			if (tag.TagType == 2) //is namespace item
			{
				IList _knownNamespaceItems = _knownNamespaces[tag.Namespace];

				if (_knownNamespaceItems is ArrayList)
				{

					_knownNamespaces[tag.Namespace] = item.Items;

					// Removes the placeholder child.
					item.Items.Clear();

					foreach (TreeViewItem subItem in _knownNamespaceItems)
					{
						TreeViewTag subTag = (TreeViewTag)subItem.Tag;

						item.Items.Add(subItem);

						// Types and sub-namespaces get a placeholder so they show as expandable;
						// methods are leaves.
						if (subTag.TagType != 0)
							subItem.Items.Add(new TreeViewItem());

						DelegateHeader(subItem, (TreeViewTag)subItem.Tag);
					}
				}
			}
			else if (tag.TagType == 1) // is Type item
			{
				IList subList = tag.Items;

				if (subList is ArrayList)
				{
					item.Items.Clear();
					tag.Items = item.Items;

					foreach (TreeViewItem subItem in subList)
					{
						item.Items.Add(subItem);


						DelegateHeader(subItem, (TreeViewTag)subItem.Tag);
					}
				}
			}

			// Unhooking here means each node does this work only once.
			_eventClearList.Remove(item);
			item.Expanded -= new RoutedEventHandler(item_Expanded);
		}

		private TreeViewItem CreateMethodNode(IList collection, MethodBase method)
		{

			TreeViewItem treeViewItem = new TreeViewItem();
			treeViewItem.Tag = new TreeViewTag(method);

			AddItemInCorrectLocation(collection, treeViewItem);

			// Method nodes are leaves. They get a header now only under a realized parent;
			// otherwise the header is added when the type expands.
			if (collection is ItemCollection)
				DelegateHeader(treeViewItem, (TreeViewTag)treeViewItem.Tag);
			return treeViewItem;
		}

		private void DelegateHeader(TreeViewItem item, TreeViewTag tag)
		{
			// TagType 3 gets no header.
			switch (tag.TagType)
			{
				case 0:
					item.Header = CreateHeader("TreeMethodCall", GetMethodDescription(tag.Method));
					break;
				case 1:
					item.Header = CreateHeader("TreeType", tag.Type.Name);
					break;
				case 2:
					item.Header = CreateHeader("TreeNamespace", tag.Description);
					break;
			}
		}

		private StackPanel CreateHeader(string imageName, string title)
		{
			StackPanel Result = new StackPanel
			{HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				Orientation = System.Windows.Controls.Orientation.Horizontal,
				Children = { GetImage(imageName) }
			};

			TextBlock block = new TextBlock(new Run(title));
			block.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			block.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			Result.Children.Add(block);

			return Result;
		}

		/// <summary>
		/// A new Image is made on each call, since a WPF element can have only one parent, while
		/// the bitmap itself is shared.
		/// </summary>
		private Image GetImage(string imageName)
		{
			BitmapImage image;

			if (!_images.TryGetValue(imageName, out image))
			{
				_images.Add(imageName, image = (BitmapImage)Helpers.SearchKey(Resources, imageName));
			}

			return new Image { Source = image };
		}
	}
}
