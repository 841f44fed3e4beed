/*
 * Adapts a query context into a tree model for a tree view: it builds a root node from the
 * context, activates it with events held back, and answers child, leaf and expansion queries
 * through ITreeModel. Nodes register with numeric ids in three dictionaries that map ids to nodes,
 * underlying item ids to the nodes showing them, and each node to the nodes linked to it through a
 * shared or referenced item. The dependency queries (FindNodesUsing, FindNodesUsedBy) combine
 * these maps with the underlying Model. Change events pass through a per-thread stack of update
 * scopes that queues and de-duplicates them until each scope closes. When async eventing is on, a
 * background thread and queue hand each handler to the dialog host control's UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SourceCode.Collections.Concurrent;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Derived classes customise behaviour through OnCreateNode, IsHiddenItem, IsLeafNode,
    /// IsExpanded, FindNode and the OnRegister and OnUnRegister hooks.
    /// </summary>
    public abstract class ViewModel : IViewModel, ITreeModel, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Register takes ids from this counter with a pre-increment, so the first id handed out is
        /// 1 and 0 keeps meaning "not yet registered", which FindNode relies on through its Id &gt;
        /// 0 test.
        /// </summary>
        private uint _nextId = 0;
        //Services
        IUIFrameworkService _uiService;
        /// <summary>
        /// Set only by the four-argument constructor and exposed as CompareContext; it stays null
        /// when the other constructor is used, and Dispose clears it.
        /// </summary>
        IQueryContext _compareQueryContext;

        // Data structures used to model the hierarchical tree structure
        private IQueryContext _queryContext;

        private ViewModelNode _rootNode;
        private IServiceProvider _provider;
        /// <summary>
        /// True while a LoadingScope is open; the four On* event methods return at once while it is
        /// set, so nothing reaches subscribers during bulk loads.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Node id to node. All three dictionaries are read and written under a lock on
        /// _nodeSubscriptions.
        /// </summary>
        private System.Collections.Generic.Dictionary<uint, ViewModelNode> _modelNodes = new System.Collections.Generic.Dictionary<uint, ViewModelNode>();
        /// <summary>
        /// Node id to the ids of the nodes linked to it. SubscribleNodes writes every link in both
        /// directions, and UnsubscribleNode relies on that to remove both sides.
        /// </summary>
        private System.Collections.Generic.Dictionary<uint, System.Collections.Generic.IList<uint>> _nodeSubscriptions = new System.Collections.Generic.Dictionary<uint, System.Collections.Generic.IList<uint>>();
        /// <summary>
        /// Underlying item id to the ids of the nodes showing that item; UnRegister drops an entry
        /// once its list becomes empty.
        /// </summary>
        private System.Collections.Generic.Dictionary<uint, System.Collections.Generic.IList<uint>> _underlingItemsUsedByNodes = new System.Collections.Generic.Dictionary<uint, System.Collections.Generic.IList<uint>>();

        /// <summary>
        /// Validates the arguments, resolves the UI service used for error dialogs, builds the root
        /// node and activates it. With async eventing, the worker thread is started before
        /// activation so events enqueued later have a consumer.
        /// </summary>
        public ViewModel(IServiceProvider provider, IQueryContext queryContext, bool supportsAsyncEventing)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (queryContext == null)
            {
                throw new ArgumentNullException("context");
            }
            _provider = provider;

            _supportsAsyncEventing = supportsAsyncEventing;
            _queryContext = queryContext;


            _uiService = _provider.GetService<IUIFrameworkService>();




            // OnCreateNode is virtual and is reached here from the base constructor, so an
            // override runs before the derived class's own constructor body has set its fields.
            _rootNode = OnCreateRootNode(_queryContext);
            if (supportsAsyncEventing)
            {
                InitAsyncUIThread();
            }
            // The loading scope is opened outermost and closed last, so _loading is still set
            // while the inner update scope flushes its queue on disposal, and the On* methods keep
            // dropping events during activation.
            using (BeginLoadingScope())
            {
                using (BeginUpdateScope())
                {
                    using (ExecuteScope.Open())
                    {
                        _rootNode.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// The _active guard means at most one worker thread is started per instance. The event
        /// starts unsignalled, so the worker sleeps until Enqueue or Dispose sets it, or its
        /// timeout expires.
        /// </summary>
        private void InitAsyncUIThread()
        {
            if (!_active)
            {
                _active = true;
                _outgoingQueue = new ConcurrentQueue<Action>();
                _processSendThread = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessOutgoingQueue));
                _processSendThread.Name = "ViewModel UI Tasker";
                _sendWaitHandle = new System.Threading.ManualResetEvent(false);
                _processSendThread.Start();
            }
        }

        /// <summary>
        /// Worker loop: each pass resets the event, takes one action from the queue and runs it on
        /// the dialog host control's thread, or waits for a signal when the queue is empty. The
        /// loop ends once Dispose clears _active. An action is discarded when there is no dialog
        /// host, the host is unavailable, or its control is disposed or has no handle yet.
        /// </summary>
        private void ProcessOutgoingQueue()
        {
            Action item = null;
            TimeSpan span = TimeSpan.Zero;

            while (_active)
            {
                try
                {
                    // The one-minute timeout only bounds an idle wait; Enqueue and Dispose set the
                    // event, so in normal use the wait ends as soon as work arrives.
                    span = new System.TimeSpan(0, 1, 0);

                    if (_active && _sendWaitHandle != null && !_sendWaitHandle.SafeWaitHandle.IsClosed)
                    {
                        // Resetting before TryDequeue closes a gap: an Enqueue that lands after
                        // this Reset either shows up in the dequeue or leaves the event set, so
                        // the following WaitOne returns at once instead of sleeping a full minute.
                        _sendWaitHandle.Reset();
                    }
                    if (_outgoingQueue.TryDequeue(out item))
                    {
                        // The host is looked up for every action, so a host that becomes available
                        // after startup is picked up without restarting the thread.
                        IDialogHostService dialogHost = this.GetService<IDialogHostService>();
                        if (dialogHost != null && dialogHost.Available)
                        {
                            var control = (Control)dialogHost;
                            if (control.InvokeRequired)
                            {
                                if (!control.IsDisposed && control.IsHandleCreated)
                                {
                                    // Invoke blocks the worker until the UI thread has run the
                                    // action, so queued actions run one at a time in the order
                                    // they were enqueued.
                                    control.Invoke((Delegate)item);
                                }
                            }
                            else
                            {
                                item();
                            }
                        }
                    }
                    else
                    {
                        if (_active && _sendWaitHandle != null && !_sendWaitHandle.SafeWaitHandle.IsClosed)
                        {
                            _sendWaitHandle.WaitOne(span);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, from an action or from a wait handle closed by Dispose, is
                    // dropped and the loop rechecks _active, so one failing handler does not stop
                    // later ones.
                    continue;
                }
            }
        }

        /// <summary>
        /// Same start-up sequence as the other constructor, with the additional compare context
        /// stored for CompareContext.
        /// </summary>
        public ViewModel(IServiceProvider provider, IQueryContext queryContext, IQueryContext compareContext, bool supportsAsyncEventing)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (queryContext == null)
            {
                throw new ArgumentNullException("context");
            }

            if (compareContext == null)
            {
                throw new ArgumentNullException("compareContext");
            }

            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (queryContext == null)
            {
                throw new ArgumentNullException("context");
            }
            _supportsAsyncEventing = supportsAsyncEventing;
            _provider = provider;
            _queryContext = queryContext;
            _compareQueryContext = compareContext;


            _uiService = _provider.GetService<IUIFrameworkService>();
            _rootNode = OnCreateRootNode(_queryContext);

            if (_supportsAsyncEventing)
            {
                InitAsyncUIThread();
            }
            using (BeginLoadingScope())
            {
                using (BeginUpdateScope())
                {
                    using (ExecuteScope.Open())
                    {
                        _rootNode.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when the state is unchanged. When CheckNodeBehaviour is set it decides
        /// what checking means and receives a one-element array. Before a never-expanded node of
        /// one of the four AddItemView reference types is checked, it is expanded first, so the
        /// behaviour sees a node that has already been expanded once. Without a behaviour, Checked
        /// is simply assigned.
        /// </summary>
        public void SetNodeCheckState(ViewModelNode node, CheckState state)
        {
            if (node.Checked == state)
            {
                return;
            }

            if (CheckNodeBehaviour != null)
            {
                if (state == CheckState.Checked && !node.HasExpandedOnce)
                {
                    if (node is AddItemViewSmoNodeRef || node is AddItemViewWorkflowSettingNodeRef || node is AddItemViewListSettingNodeRef || node is AddItemViewServiceObjectNodeRef)
                    {
                        node.Expand();
                    }
                }
                CheckNodeBehaviour(new ViewModelNode[] { node }, state);
            }
            else
            {
                node.Checked = state;
            }
        }

        /// <summary>
        /// Overrides behaviour for checking or unchecking nodes.
        /// </summary>
        public Action<IEnumerable<ViewModelNode>, CheckState> CheckNodeBehaviour
        {
            get
            {
                return _checkNodesBehaviourAction;
            }
            set
            {
                _checkNodesBehaviourAction = value;
            }
        }
        /// <summary>
        /// Backing field for CheckNodeBehaviour; null makes SetNodeCheckState assign Checked
        /// itself.
        /// </summary>
        Action<IEnumerable<ViewModelNode>, CheckState> _checkNodesBehaviourAction;

        /// <summary>
        /// The context doubles as the root's underlying item through an "as" cast, so a context
        /// that is not an INamedItem gives a root with a null underlying item. CreateNode also sets
        /// the root's TreeModel back-reference.
        /// </summary>
        private ViewModelNode OnCreateRootNode(IQueryContext context)
        {
            ViewModelNode rootNode = this.CreateNode(null, context as INamedItem);

            rootNode.UpdateParent(null);

            return rootNode;
        }

        /// <summary>
        /// The default hides nothing. GetChildren, IsLeafNode, AllVisibleNodes, OnNodeInserted and
        /// OnNodeRemoved all consult this, so an override changes what the tree shows and which
        /// events are raised.
        /// </summary>
        public virtual bool IsHiddenItem(ViewModelNode node)
        {
            return false;
        }

        public bool IsLoading
        {
            get { return _loading; }
        }

        /// <summary>
        /// Opens a scope on the calling thread only. Events raised on that thread are queued until
        /// the scope is disposed. Scopes must be disposed on the same thread, in reverse order of
        /// opening, because Dispose restores the parent only while this scope is still the current
        /// one.
        /// </summary>
        public IDisposable BeginUpdateScope()
        {
            return ViewModel.UpdateScope.Open(this);
        }

        public IDisposable BeginLoadingScope()
        {
            return new LoadingScope(this);
        }

        /// <summary>
        /// Gets the root node of the model.
        /// </summary>
        public ViewModelNode RootNode
        {
            get
            {
                return _rootNode;
            }
        }

        /// <summary>
        /// Gets the collection of top most <see cref="ViewModelNode"/> objects of the model.
        /// </summary>
        public ViewModelNode.ViewModelNodeCollection Nodes
        {
            get
            {
                return _rootNode.Nodes;
            }
        }

        public IQueryContext QueryContext
        {
            get { return _queryContext; }
        }

        public IQueryContext CompareContext
        {
            get { return _compareQueryContext; }
        }

        public Func<ViewModelNode, CheckState> CheckedStateFunction { get; set; }

        /// <summary>
        /// Finds the <see cref="ViewModelNode"/> defined by given <see cref="TreePath"/> to locate.
        /// </summary>
        /// <param name="path">The tree path of <see cref="ViewModelNode"/> objects to locate.</param>
        /// <returns>Returns a <see cref="ViewModelNode"/> if succeeds or locating target node; Otherwise
        /// <c>null</c> if it cannot be located.</returns>
        public virtual ViewModelNode FindNode(TreePath path)
        {
            // An empty path means the root. Otherwise the last node of the path is resolved
            // through the registry when it has an id, so this returns the registered instance for
            // that id, or null if it has been unregistered; unregistered id-0 nodes come back as
            // given.
            if (path.IsEmpty())
                return _rootNode;
            ViewModelNode theNode = path.LastNode as ViewModelNode;
            if (theNode.Id > 0)
                return this.GetNodeFromId(theNode.Id);
            else
                return theNode;

        }

        /// <summary>
        /// The service of the given type; throws when the view's provider has none.
        /// </summary>
        protected T GetRequiredService<T>() where T : class
        {
            // The cast routes the extension call through this class's GetService, so the lookup
            // goes to the provider passed to the constructor.
            return ((IServiceProvider)this).GetRequiredService<T>();
        }

        public object GetService(Type serviceType)
        {
            // After Dispose the provider is null, so every lookup returns null from then on.
            if (_provider != null)
            {
                return _provider.GetService(serviceType);
            }
            return null;
        }

        /// <summary>
        /// Sets the event before closing it so a worker blocked in WaitOne wakes up, then disposes
        /// the node tree. Clearing _active, which happens even when disposing is false, ends the
        /// worker loop at its next check and makes Enqueue and the async event paths return early.
        /// Nulling the four backing events drops every subscriber.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sendWaitHandle != null)
                {
                    _sendWaitHandle.Set();
                    _sendWaitHandle.Close();
                }
                if (_rootNode != null)
                {
                    _rootNode.Dispose();
                }
            }
            _active = false;
            _compareQueryContext = null;
            _sendWaitHandle = null;
            _queryContext = null;
            _rootNode = null;
            _provider = null;
            _structureChanged = null;
            _nodesChanged = null;
            _nodesInserted = null;
            _nodesRemoved = null;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private ViewModelNode FindNode(ViewModelNode root, TreePath path, int level)
        {
            foreach (ViewModelNode currNode in root.Nodes)
            {
                if (ReferenceEquals(currNode, path.FullPath[level]))
                {
                    if (level == path.FullPath.Length - 1)
                        return currNode;
                    else
                        return FindNode(currNode, path, level + 1);
                }
            }

            return null;
        }

        /// <summary>
        /// The default ignores the parent and wraps the item in a plain ViewModelNode; derived
        /// models override this to create specialised node types.
        /// </summary>
        protected virtual ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            return new ViewModelNode(underlyingItem);
        }

        /// <summary>
        /// Sets the TreeModel back-reference on every node this creates; a null returned by an
        /// override is passed straight back to the caller.
        /// </summary>
        public ViewModelNode CreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            var result = OnCreateNode(parentNode, underlyingItem);

            if (result != null)
            {
                result.TreeModel = this;
            }

            return result;
        }

        /// <summary>
        /// Expands the whole tree inside loading and update scopes, so no change events escape
        /// during the walk. On failure the error is shown with the dialog host as owner window and
        /// then rethrown to the caller.
        /// </summary>
        public void ExpandAll()
        {
            var node = RootNode;
            try
            {
                if (node == null)
                    return;
                using (BeginLoadingScope())
                {
                    using (BeginUpdateScope())
                    {
                        ExpandAll(node);
                    }
                }

            }
            catch (Exception ex)
            {
                if (_uiService != null)
                {
                    _uiService.ShowError(ex, ex.Message, (IWin32Window)this.GetService<IDialogHostService>());
                }
                throw;
            }
        }

        /// <summary>
        /// Depth-first expansion. Each node is expanded before its children are read, so children
        /// created by Expand are walked too. Count is re-read on every iteration.
        /// </summary>
        private void ExpandAll(ViewModelNode node)
        {
            node.Expand();
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                //Recursive model, need to avoid infinite loop
                ViewModelNode currentNode = node.Nodes[i];
                if (ViewModelNode.IsRecursiveItem(node, currentNode))
                    continue;

                ExpandAll(currentNode);
            }
        }


        /// <summary>
        /// Gets the children of an <c>ModelNode</c> defined by the given tree path to locate.
        /// </summary>
        /// <param name="treePath">The tree path of the parent node.</param>
        /// <returns>Returns the collection of the child nodes if succeeds; Otherwise no nodes if
        /// the parent node cannot be located.</returns>
        public virtual IEnumerable<ViewModelNode> GetChildren(TreePath treePath)
        {
            var node = this.FindNode(treePath);
            try
            {
                if (node == null)
                    yield break;

                using (BeginLoadingScope())
                {
                    using (BeginUpdateScope())
                    {
                        node.Expand();
                    }
                }

            }
            catch (Exception ex)
            {
                if (_uiService != null)
                {
                    _uiService.ShowError(ex, ex.Message, (IWin32Window)this.GetService<IDialogHostService>());
                }
                throw;
            }

            //Only have Visible nodes in the tree                       
            if (ViewFilter != null)
            {
                // With a view filter only direct, non-hidden children are returned; the explicit
                // ITreeModel.GetChildren applies the filter predicate itself.
                foreach (var item in node.Nodes)
                    if (!IsHiddenItem(item))
                        yield return item;
            }
            else
            {
                // Without a filter, a non-root node returns every descendant one visible level
                // below it, not just its direct children. Example: a node at VisibleLevel 1 asks
                // for level 2; a child at level 1 is not returned, but its own children at level 2
                // are.
                if (node != this.RootNode)
                {
                    var level = node.VisibleLevel + 1;
                    // Distinct removes nodes reached more than once, and hidden items are still
                    // skipped.
                    foreach (var item in this.GetAllNodes(node, level, null).Distinct())
                    {
                        if (!IsHiddenItem(item))
                            yield return item;
                    }
                    yield break;
                }
                else
                {
                    foreach (var item in node.Nodes)
                        if (!IsHiddenItem(item))
                            yield return item;
                }

            }
        }

        /// <summary>
        /// When non-null, GetChildren switches to direct children only and ITreeModel.GetChildren
        /// yields only the items the predicate accepts.
        /// </summary>
        public System.Func<ViewModelNode, bool> ViewFilter { get; set; }

        /// <summary>
        /// Gets all visible ViewModelNodes
        /// </summary>
        public IEnumerable<ViewModelNode> AllVisibleNodes
        {
            // The lock on this is held from the first MoveNext until enumeration ends or the
            // enumerator is disposed. Monitor locks belong to a thread, so the enumerator must be
            // finished or disposed on the thread that started it.
            get
            {
                lock (this)
                {
                    foreach (var item in this.AllNodes)
                    {
                        if (!IsHiddenItem(item))
                            yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Gets all ViewModelNodes
        /// </summary>
        public IEnumerable<ViewModelNode> AllNodes
        {
            get
            {
                lock (this)
                {
                    // Passing Int32.MaxValue switches off the level test in GetAllNodes, so every
                    // descendant of the root is yielded in pre-order.
                    foreach (var item in this.GetAllNodes(this.RootNode, Int32.MaxValue, null))
                        yield return item;
                }
            }
        }

        /// <summary>
        /// Pre-order walk that yields descendants at the requested visible level and descends only
        /// through nodes whose VisibleLevel is at most that level. Each child list is copied with
        /// ToList first, so the caller can change the tree between yields without breaking this
        /// loop.
        /// </summary>
        private IEnumerable<ViewModelNode> GetAllNodes(ViewModelNode parent, int level, ViewModelNode visibleParent)
        {
            lock (this)
            {
                if ((parent.VisibleLevel <= level || level == Int32.MaxValue) && parent.Nodes != null)
                {
                    foreach (var item in parent.Nodes.ToList())
                    {
                        if ((item.VisibleLevel == level || level == Int32.MaxValue) && ((visibleParent == null) || (visibleParent == item.VisibleParent)))
                            yield return item;
                        foreach (var subItem in this.GetAllNodes(item, level, visibleParent))
                            yield return subItem;
                    }
                }

            }
        }


        /// <summary>
        /// Each child is returned once even when GetChildren reaches it by more than one route; the
        /// filter predicate is applied only when one is set.
        /// </summary>
        IEnumerable ITreeModel.GetChildren(TreePath treePath)
        {
            //Only have Visible nodes in the tree

            if (ViewFilter != null)
            {
                foreach (var item in this.GetChildren(treePath).Distinct())
                {
                    if (ViewFilter == null || ViewFilter(item))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                foreach (var item in this.GetChildren(treePath).Distinct())
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Actions waiting for the worker thread to run them on the UI thread; created only by
        /// InitAsyncUIThread.
        /// </summary>
        private ConcurrentQueue<Action> _outgoingQueue;
        /// <summary>
        /// Volatile because the worker thread reads it in its loop while InitAsyncUIThread and
        /// Dispose write it from other threads.
        /// </summary>
        private volatile bool _active;
        private System.Threading.Thread _processSendThread;
        /// <summary>
        /// Set by Enqueue and Dispose to wake the worker; Dispose closes it and then nulls it.
        /// </summary>
        private System.Threading.ManualResetEvent _sendWaitHandle;
        private bool _supportsAsyncEventing;

        /// <summary>
        /// Items are discarded when no worker is running, either because async eventing is off or
        /// because Dispose has run. Setting the event wakes a worker that is idling in WaitOne.
        /// </summary>
        protected void Enqueue(Action item)
        {
            if (!_active) return;

            _outgoingQueue.Enqueue(item);
            _sendWaitHandle.Set();
        }

        /// <summary>
        /// All four On* methods share this pattern: drop the event while loading, else raise it
        /// through UpdateScope. In async mode inside an open update scope, the queued handler only
        /// enqueues the real handler for the UI thread. With no scope open on the calling thread,
        /// RaiseAsync installs no wrapper and subscribers run directly on the caller's thread.
        /// </summary>
        public virtual void OnNodesChanged(TreeModelEventArgs args)
        {
            if (_loading)
                return;
            if (!_supportsAsyncEventing)
            {
                if (this._nodesChanged != null && !_active)
                {
                    UpdateScope.Raise(_nodesChanged, this, args, TreeModelEventArgsEqualityComparer.Default);
                }
            }
            else
            {
                if (!_active) return;
                UpdateScope.RaiseAsync(_nodesChanged, this, args, TreeModelEventArgsEqualityComparer.Default);
            }
        }
        public virtual void OnStructureChanged(TreePathEventArgs args)
        {
            if (_loading)
                return;
            if (!_supportsAsyncEventing)
            {
                if (this._structureChanged != null && !_active)
                {
                    UpdateScope.Raise(_structureChanged, this, args, TreePathEventArgsEqualityComparer.Default);
                }
            }
            else
            {
                if (!_active) return;
                UpdateScope.RaiseAsync(_structureChanged, this, args, TreePathEventArgsEqualityComparer.Default);
            }

        }


        /// <summary>
        /// Insertions are also dropped unless args.Path resolves to a registered node that
        /// IsHiddenItem does not hide.
        /// </summary>
        public virtual void OnNodeInserted(TreeModelEventArgs args)
        {
            if (_loading)
                return;

            var node = this.FindNode(args.Path);
            if (node == null || IsHiddenItem(node))
                return;

            if (!_supportsAsyncEventing)
            {
                if (this._nodesInserted != null && !_active)
                {
                    UpdateScope.Raise(_nodesInserted, this, args, TreeModelEventArgsEqualityComparer.Default);
                }
            }
            else
            {
                if (!_active) return;
                UpdateScope.RaiseAsync(_nodesInserted, this, args, TreeModelEventArgsEqualityComparer.Default);
            }
        }

        /// <summary>
        /// The same path check as for insertions: if the node at args.Path has an id and has
        /// already been unregistered, FindNode returns null and the event is dropped, so the call
        /// order against UnRegister matters.
        /// </summary>
        public virtual void OnNodeRemoved(TreeModelEventArgs args)
        {
            if (_loading)
                return;

            var node = this.FindNode(args.Path);
            if (node == null || IsHiddenItem(node))
                return;

            if (!_supportsAsyncEventing)
            {
                if (this._nodesRemoved != null && !_active)
                {
                    UpdateScope.Raise(_nodesRemoved, this, args, TreeModelEventArgsEqualityComparer.Default);
                }
            }
            else
            {
                if (!_active) return;
                UpdateScope.RaiseAsync(_nodesRemoved, this, args, TreeModelEventArgsEqualityComparer.Default);
            }
        }

        bool ITreeModel.IsLeaf(TreePath treePath)
        {
            return IsLeafNode(treePath);
        }

        /// <summary>
        /// A node that was not found or never expanded reports false, so the tree keeps offering an
        /// expander until the first expansion. After that the node is a leaf only when none of its
        /// children is visible.
        /// </summary>
        protected virtual bool IsLeafNode(TreePath treePath)
        {
            var node = FindNode(treePath);

            if (node == null || !node.HasExpandedOnce)
            {
                return false;
            }

            if (node.Nodes.Where(x => !IsHiddenItem(x)).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The public events forward to private backing events so that Dispose can null the backing
        /// fields and detach every subscriber at once.
        /// </summary>
        public event EventHandler<TreeModelEventArgs> NodesChanged
        {
            add { this._nodesChanged += value; }
            remove { this._nodesChanged -= value; }
        }
        private event EventHandler<TreeModelEventArgs> _nodesChanged;


        public event EventHandler<TreePathEventArgs> StructureChanged
        {
            add { this._structureChanged += value; }
            remove { this._structureChanged -= value; }
        }

        private event EventHandler<TreePathEventArgs> _structureChanged;

        public event EventHandler<TreeModelEventArgs> NodesRemoved
        {
            add { this._nodesRemoved += value; }
            remove { this._nodesRemoved -= value; }
        }

        /// <summary>
        /// Occures when a <c>ModelNode</c> has been removed from the model.
        /// </summary>

        private event EventHandler<TreeModelEventArgs> _nodesRemoved;

        public event EventHandler<TreeModelEventArgs> NodesInserted
        {
            add { this._nodesInserted += value; }
            remove { this._nodesInserted -= value; }
        }

        /// <summary>
        /// Occures when a <c>ModelNode</c> has been inserted to the model.
        /// </summary>
        private event EventHandler<TreeModelEventArgs> _nodesInserted;



        /// <summary>
        /// The default reports every path as expanded; derived models override this to change it.
        /// </summary>
        public virtual bool IsExpanded(TreePath treePath)
        {
            return true;
        }

        /// <summary>
        /// Only derived classes can set this.
        /// </summary>
        public bool BusyAnalysing
        {
            get;
            protected set;
        }

        /// <summary>
        /// Builds an array under the lock, so the caller holds a snapshot that later Register and
        /// UnRegister calls do not change.
        /// </summary>
        public IEnumerable<ViewModelNode> FindNodesFromUnderlyingItemId(uint itemId)
        {
            lock (_nodeSubscriptions)
            {
                if (_underlingItemsUsedByNodes.ContainsKey(itemId))
                    return _underlingItemsUsedByNodes[itemId].Select(x => _modelNodes[x]).ToArray();
                else
                    return Enumerable.Empty<ViewModelNode>();
            }
        }

        public IEnumerable<uint> FindNodeIdsFromUnderlyingItemId(uint itemId)
        {
            lock (_nodeSubscriptions)
            {
                if (_underlingItemsUsedByNodes.ContainsKey(itemId))
                    return _underlingItemsUsedByNodes[itemId].Select(x => _modelNodes[x].Id).ToArray();
                else
                    return Enumerable.Empty<uint>();
            }
        }

        /// <summary>
        /// Assigns an id if the node has none and records the node. Adding an id or link that
        /// already exists is skipped, so registering twice does not duplicate entries. For an item
        /// with an id above zero, it records which nodes show the item and links the node to
        /// related nodes. OnLinkedNodeAdded and the OnRegister hook run after the lock is released,
        /// so node code does not run while the registry lock is held.
        /// </summary>
        protected internal void Register(ViewModelNode node)
        {
            // Example: on a fresh model the first node registered with Id 0 receives 1 and the
            // next receives 2; a node that already carries an id keeps it.
            if (node.Id == 0)
                node.Id = ++_nextId;
            var nodeId = node.Id;

            List<ViewModelNode> nodesSubscribledTo = new List<ViewModelNode>();

            Model model = this.QueryContext as Model;

            lock (_nodeSubscriptions)
            {
                if (!_modelNodes.ContainsKey(nodeId))
                    _modelNodes.Add(nodeId, node);

                if (!_nodeSubscriptions.ContainsKey(nodeId))
                    _nodeSubscriptions.Add(nodeId, new List<uint>());

                if (node.UnderlyingItem != null && node.UnderlyingItem.Id > 0)
                {
                    var item = node.UnderlyingItem;
                    var itemId = item.Id;

                    if (_underlingItemsUsedByNodes.ContainsKey(itemId))
                    {
                        if (!_underlingItemsUsedByNodes[itemId].Contains(nodeId))
                            _underlingItemsUsedByNodes[itemId].Add(nodeId);
                    }
                    else
                        _underlingItemsUsedByNodes.Add(itemId, new List<uint>(new[] { nodeId }));

                    // For an item, every model item with the same name and namespace is looked up,
                    // and the node is linked with each other node showing any of them.
                    // SubscribleNodes skips the node itself, whose own item is usually among the
                    // matches.
                    if (item is MemberItemBase)
                    {
                        foreach (var globalModelItemId in model.GetModelItemIdsByName(node.UnderlyingItem.Name, ((ITypedItem)node.UnderlyingItem).Namespace))
                        {
                            nodesSubscribledTo.AddRange(SubscribleNodes(node, globalModelItemId));
                        }
                    }
                    else if (item is MemberRefBase)
                    {
                        var referencedItem = model.GetItemFromReference(itemId);
                        if (referencedItem != null)
                        {
                            nodesSubscribledTo.AddRange(SubscribleNodes(node, referencedItem.Id));
                        }
                    }
                }
            }

            foreach (var nodeSubscribedTo in nodesSubscribledTo)
            {
                nodeSubscribedTo.OnLinkedNodeAdded(node);
            }

            OnRegister(node);
        }

        internal virtual void OnRegister(ViewModelNode node)
        {

        }

        /// <summary>
        /// Does nothing to the maps for an id that is not registered. Links and the item-usage
        /// entry are removed only when the node has an underlying item. Linked nodes are told
        /// through OnLinkedNodeRemoving after the lock is released, and the OnUnRegister hook runs
        /// last.
        /// </summary>
        protected internal void UnRegister(ViewModelNode node)
        {
            uint nodeId = node.Id;
            List<ViewModelNode> nodesUnsubscribledFrom = null;

            lock (_nodeSubscriptions)
            {
                if (_modelNodes.ContainsKey(nodeId))
                {
                    if (node.UnderlyingItem != null)
                    {
                        nodesUnsubscribledFrom = UnsubscribleNode(node);

                        uint itemId = node.UnderlyingItem.Id;
                        if (_underlingItemsUsedByNodes.ContainsKey(itemId))
                        {
                            _underlingItemsUsedByNodes[itemId].Remove(nodeId);

                            if (_underlingItemsUsedByNodes[itemId].Count == 0)
                                _underlingItemsUsedByNodes.Remove(itemId);
                        }
                    }
                    _modelNodes.Remove(nodeId);
                }
            }

            if (nodesUnsubscribledFrom != null)
            {
                foreach (var nodeUnsubscribledFrom in nodesUnsubscribledFrom)
                {
                    nodeUnsubscribledFrom.OnLinkedNodeRemoving(node);
                }
            }

            OnUnRegister(node);
        }

        internal virtual void OnUnRegister(ViewModelNode node)
        {

        }

        /// <summary>
        /// Removes this node id from the linked lists
        /// </summary>
        /// <param name="node"></param>
        private List<ViewModelNode> UnsubscribleNode(ViewModelNode node)
        {
            uint nodeId = node.Id;
            List<ViewModelNode> modelNodeSubscribers = new List<ViewModelNode>();

            if (_nodeSubscriptions.ContainsKey(nodeId))
            {
                for (int i = 0; i < _nodeSubscriptions[nodeId].Count; i++)
                {
                    _nodeSubscriptions[_nodeSubscriptions[nodeId][i]].Remove(nodeId);
                    modelNodeSubscribers.Add(_modelNodes[_nodeSubscriptions[nodeId][i]]);
                }
                _nodeSubscriptions.Remove(nodeId);
            }
            return modelNodeSubscribers;
        }

        /// <summary>
        /// The caller must hold the lock, and both ids must already have entries in
        /// _nodeSubscriptions; Register creates the new node's entry before calling this. Every
        /// other node showing the item is returned, whether or not it was linked before, so
        /// OnLinkedNodeAdded can fire again for an existing link.
        /// </summary>
        private List<ViewModelNode> SubscribleNodes(ViewModelNode node, uint refItemId)
        {
            uint nodeId = node.Id;
            List<ViewModelNode> modelNodeSubscribers = new List<ViewModelNode>();

            var referencers = FindNodeIdsFromUnderlyingItemId(refItemId);

            foreach (var referencerId in referencers)
            {
                if (referencerId != node.Id)
                {
                    ViewModelNode referencer = null;
                    if (!_nodeSubscriptions[referencerId].Contains(nodeId))
                        _nodeSubscriptions[referencerId].Add(nodeId);
                    if (!_nodeSubscriptions[nodeId].Contains(referencerId))
                        _nodeSubscriptions[nodeId].Add(referencerId);
                    referencer = _modelNodes[referencerId];
                    modelNodeSubscribers.Add(referencer);
                }
            }
            return modelNodeSubscribers;
        }

        /// <summary>
        /// Ids are mapped to nodes lazily; an id unregistered before enumeration maps to null.
        /// </summary>
        internal IEnumerable<ViewModelNode> GetNodesSubscribedToNodeId(uint nodeId)
        {
            return GetNodeIdsSubscribedToNodeId(nodeId).Select(x => this.GetNodeFromId(x));
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so its contents reflect later
        /// Register and UnRegister calls made after the lock is released.
        /// </summary>
        internal IEnumerable<uint> GetNodeIdsSubscribedToNodeId(uint nodeId)
        {
            lock (_nodeSubscriptions)
            {
                IList<uint> subscribersNodeIds;
                if (_nodeSubscriptions.TryGetValue(nodeId, out subscribersNodeIds))
                    return subscribersNodeIds;
                else
                    return Enumerable.Empty<uint>();
            }
        }

        /// <summary>
        /// The Select and Distinct run when the result is enumerated, after the lock has been
        /// released, not while this method holds it.
        /// </summary>
        private IEnumerable<ViewModelNode> GetNodesForItemId(uint itemId)
        {
            lock (_nodeSubscriptions)
            {
                IList<uint> nodeIds;
                if (_underlingItemsUsedByNodes.TryGetValue(itemId, out nodeIds))
                {
                    return nodeIds.Select(x => _modelNodes[x]).Distinct();
                }
                else
                    return Enumerable.Empty<ViewModelNode>();
            }
        }

        private IEnumerable<uint> GetNodeIdsForItemId(uint itemId)
        {
            lock (_nodeSubscriptions)
            {
                IList<uint> nodeIds;
                if (_underlingItemsUsedByNodes.TryGetValue(itemId, out nodeIds))
                {
                    return nodeIds.Distinct();
                }
                else
                    return Enumerable.Empty<uint>();
            }
        }

        /// <summary>
        /// Returns null for an id that is not registered, or no longer is.
        /// </summary>
        internal ViewModelNode GetNodeFromId(uint id)
        {
            lock (_nodeSubscriptions)
            {
                ViewModelNode node;

                if (_modelNodes.TryGetValue(id, out node))
                {
                    return node;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the ids of the deployable nodes that contain references to this node's item,
        /// each id at most once.
        /// </summary>
        public IEnumerable<uint> FindNodeIdsUsing(ViewModelNode node, bool recursive)
        {
            return FindNodeIdsUsingRecursive(node, recursive, null).Distinct();
        }

        /// <summary>
        /// Requires node.UnderlyingItem to be non-null, and yields nothing unless the item's model
        /// is a Model and the node's model is a ModelView. The set carries the ids already returned
        /// through the whole recursion, so shared or cyclic dependencies end the walk instead of
        /// repeating it.
        /// </summary>
        private IEnumerable<uint> FindNodeIdsUsingRecursive(ViewModelNode node, bool recursive, HashSet<uint> set)
        {
            Model model = node.UnderlyingItem.Model as Model;
            ModelView view = node.Model as ModelView;
            if (set == null)
            {
                set = new HashSet<uint>();
            }

            if (model != null && view != null)
            {
                var item = node.UnderlyingItem as ITypedItem;
                if (item == null) yield break;

                // Every MemberRefBase in the model with the same name and namespace as the item
                // counts as a use; each is mapped to the view nodes showing it.
                var nodesUsing = model.GetModelItemsByName<MemberRefBase>(item.Name, item.Namespace)
                        .Select<MemberRefBase, uint>(i => i.Id)
                        .SelectMany<uint, ViewModelNode>(x => view.GetNodesForItemId(x))
                        .Cast<ViewModelNode>().ToList();

                foreach (var usingNode in nodesUsing)
                {
                    if (usingNode != null)
                    {
                        // The climb starts at the using node's parent and stops at the first
                        // deployable ancestor; a use with no deployable ancestor yields nothing.
                        var parentNode = usingNode.Parent;
                        while (parentNode != null && !parentNode.IsDeployable)
                        {
                            parentNode = parentNode.Parent;
                        }

                        if (parentNode != null)
                        {
                            // A process reference sitting directly under a web process node is
                            // reported as that web process node.
                            if ((parentNode is ProcessNodeRef) && (parentNode.Parent is WebProcessNode))
                            {
                                parentNode = parentNode.Parent;
                            }

                            // When the use sits inside a process, and is not itself a process or
                            // process reference, the report moves to the first web process node
                            // that uses that process, if there is one. The inner lookup is
                            // non-recursive and starts its own set.
                            if ((parentNode is ProcessNode) && !(usingNode is ProcessNode) && !(usingNode is ProcessNodeRef))
                            {
                                var webNodes = FindNodeIdsUsing(parentNode, false).Select(x => GetNodeFromId(x)).Where(n => n is WebProcessNode || n is WebProcessNodeRef);
                                if (webNodes.Any())
                                {
                                    parentNode = webNodes.First();
                                }
                            }

                            // Example: a reference R inside deployable D yields D's id. With
                            // recursive set, the walk then asks what uses D, and D is never
                            // yielded again because its id is now in the set.
                            if (!set.Contains(parentNode.Id))
                            {
                                set.Add(parentNode.Id);
                                yield return parentNode.Id;
                                if (recursive)
                                {
                                    foreach (var recursiveNodeId in FindNodeIdsUsingRecursive(parentNode, recursive, set))
                                    {
                                        yield return recursiveNodeId;
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Ids are mapped to nodes lazily; any id unregistered before enumeration comes back as
        /// null.
        /// </summary>
        public IEnumerable<ViewModelNode> FindNodesUsing(ViewModelNode node, bool recursive)
        {
            return FindNodeIdsUsing(node, recursive).Select(x => this.GetNodeFromId(x));
        }

        public IEnumerable<ViewModelNode> FindNodesUsedBy(ViewModelNode node, bool recursive)
        {
            return FindNodeIdsUsedBy(node, recursive).Select(x => this.GetNodeFromId(x));
        }

        public IEnumerable<uint> FindNodeIdsUsedBy(ViewModelNode node, bool recursive)
        {
            return FindNodeIdsUsedByRecursive(node, recursive, null).Distinct();
        }

        /// <summary>
        /// Returns ids of nodes showing the items that this node's item references. A reference
        /// node is first resolved to the item it points at, and its own id is put in the set so it
        /// is not reported.
        /// </summary>
        private IEnumerable<uint> FindNodeIdsUsedByRecursive(ViewModelNode node, bool recursive, HashSet<uint> set)
        {
            Model model = node.UnderlyingItem.Model as Model;
            ModelView view = node.Model as ModelView;
            if (set == null)
            {
                set = new HashSet<uint>();
            }

            if (model != null && view != null)
            {
                var item = node.UnderlyingItem;
                MemberItemBase depItem = item as MemberItemBase;
                if (depItem == null && item is MemberRefBase)
                {
                    depItem = (MemberItemBase)model.GetItemFromReference(item.Id);
                    set.Add(node.Id);
                }
                if (depItem == null) yield break; // item isnt a ref nor an item... it cannot occur...
                using (var depVisitor = new GenericVisitor<INamedItem>(depItem))
                {
                    // The visitor collects only non-null MemberRefBase items whose ids are not
                    // already in the set.
                    depVisitor.Filter = x => x != null && x is MemberRefBase && !set.Contains(x.Id);
                    depVisitor.Execute();

                    // Each reference found is resolved to its target item, and the first node
                    // showing that target is taken. An unresolved reference falls back to the
                    // nodes showing the reference itself. When no node shows either,
                    // FirstOrDefault gives 0, which the test below skips.
                    foreach (var depObjectId in depVisitor.Results.Select(x => x.Id).Distinct())
                    {
                        var depItemId = (uint)0;
                        var objects = model.GetItemFromReference(depObjectId);
                        if (objects == null)
                        {
                            depItemId = view.GetNodeIdsForItemId(depObjectId).FirstOrDefault();
                        }
                        else
                        {
                            depItemId = view.GetNodeIdsForItemId(objects.Id).FirstOrDefault();
                        }
                        if (!set.Contains(depItemId) && depItemId > 0)
                        {
                            set.Add(depItemId);
                            yield return depItemId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the model's _loading flag while the scope is open; the On* event methods check that
        /// flag and return without raising anything.
        /// </summary>
        private class LoadingScope : IDisposable
        {
            protected ViewModel _model;
            private long _previousValue;
            public LoadingScope(ViewModel model)
            {
                _model = model;
                Interlocked.Exchange(ref _previousValue, _model._loading ? 1 : 0);
                _model._loading = true;

            }

            public virtual void Dispose()
            {
                Interlocked.Exchange(ref _previousValue, _model._loading ? 0 : 1);
                _model._loading = _previousValue == 1;
                _model = null;
            }
        }

        /// <summary>
        /// The scopes on one thread form a stack through _parent, with the innermost in the
        /// thread-static _current, so threads never see each other's scopes. Raise queues events in
        /// the innermost scope, de-duplicates them, and disables equal entries in outer scopes so
        /// each event fires once. A scope runs its queue when disposed.
        /// </summary>
        private class UpdateScope : IDisposable
        {
            [ThreadStatic]
            private static UpdateScope _current;

            private volatile int _isClosed;
            private ViewModel _model;
            private volatile System.Collections.Generic.Queue<UpdateInfo> _pending = new System.Collections.Generic.Queue<UpdateInfo>();
            private UpdateScope _parent;

            private UpdateScope(ViewModel model) { _model = model; }

            public static System.IDisposable Open(ViewModel model)
            {
                var result = new UpdateScope(model);

                // Pushes the new scope: the previous current scope on this thread becomes its
                // parent.
                result._parent = Interlocked.Exchange(ref _current, result);

                return result;
            }

            /// <summary>
            /// Inside a scope, the handler is wrapped so that, when the scope flushes, it only
            /// enqueues the real call for the model's UI worker. The wrapper is queued and
            /// de-duplicated through Raise like any other handler. The wrapper also checks _active
            /// at flush time, so nothing is enqueued after Dispose.
            /// </summary>
            public static void RaiseAsync<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs args, IEqualityComparer<TEventArgs> comparer)
                where TEventArgs : EventArgs
            {
                if (handler == null) return;
                if (args == null) throw new ArgumentNullException("args");

                var current = _current;

                if (current != null)
                {
                    var origHandler = handler;

                    handler = (s, e) =>
                    {
                        if (!current._model._active)
                            return;
                        current._model.Enqueue(delegate { origHandler(s, e); });
                        current._model._sendWaitHandle.Set();
                    };
                }

                Raise(handler, sender, args, comparer);
            }

            /// <summary>
            /// Null handlers are ignored and null args throw. Outside any scope, or once the
            /// current scope has started closing, the handler runs at once on the calling thread.
            /// </summary>
            public static void Raise<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs args, IEqualityComparer<TEventArgs> comparer)
                where TEventArgs : EventArgs
            {
                if (handler == null) return;
                if (args == null) throw new ArgumentNullException("args");

                var current = _current;

                if (current != null)
                {
                    var pending = current._pending;
                    if (pending != null)
                    {
                        lock (pending)
                        {
                            if (current._isClosed == 0)
                            {
                                // A linear search of the pending queue, using the caller's
                                // comparer; entries whose args are of another type are skipped by
                                // the type test.
                                var existing = pending.Where(x => x.Args is TEventArgs && comparer.Equals(args, (TEventArgs)x.Args)).FirstOrDefault();

                                if (existing != null)
                                {
                                    // An equal event is already queued, so this one is merged into
                                    // it; the earlier sender and args are kept. A disabled entry
                                    // is re-armed with the new handler.
                                    if (existing.Handler == null)
                                    {
                                        existing.Handler = (s, e) => handler(s, (TEventArgs)e);
                                    }

                                    return;
                                }

                                pending.Enqueue(new UpdateInfo((s, e) => handler(s, (TEventArgs)e), sender, args));
                                // Example: with Outer open and then Inner, raising E in Outer
                                // queues it there. Raising E again in Inner queues it in Inner and
                                // disables Outer's entry. Disposing Inner fires E, and disposing
                                // Outer skips the disabled entry, so subscribers see E once.
                                DisableOnParents(current, args, comparer);
                                return;
                            }
                        }
                    }
                }

                handler(sender, args);
            }

            private static void DisableOnParents<TEventArgs>(UpdateScope current, TEventArgs args, IEqualityComparer<TEventArgs> comparer)
                where TEventArgs : EventArgs
            {
                for (var parent = current._parent; parent != null; parent = parent._parent)
                {
                    var pending = parent._pending;
                    if (pending != null)
                    {
                        lock (pending)
                        {
                            if (parent._isClosed == 0)
                            {
                                foreach (var info in pending.Where(x => x.Args is TEventArgs && comparer.Equals(args, (TEventArgs)x.Args)))
                                {
                                    info.Disable();
                                }
                            }
                        }
                    }
                }
            }

            public void Dispose()
            {
#pragma warning disable 168
                var recurrent = _current;
#pragma warning restore 168

                // Restores the parent only if this scope is still current. Events raised by
                // handlers during the flush below therefore land in the parent scope, or fire at
                // once at the top level, rather than in this closing scope.
                Interlocked.CompareExchange(ref _current, _parent, this);
                var pending = _pending;
                if (pending != null)
                {
                    lock (pending)
                    {
                        // After this, Raise and DisableOnParents ignore the scope. Queued handlers
                        // then run in first-queued order while the lock on the old queue is held.
                        _pending = null;
                        _isClosed = 1;

                        while (pending.Count > 0)
                        {
                            pending.Dequeue().Invoke();
                        }
                    }
                }
            }

            /// <summary>
            /// One queued event. A null Handler marks the entry disabled, so Invoke skips it, and
            /// Raise can re-arm it with a new handler.
            /// </summary>
            private class UpdateInfo
            {
                public volatile EventHandler<EventArgs> Handler;
                public EventArgs Args;
                public object Sender;

                public UpdateInfo(EventHandler<EventArgs> handler, object sender, EventArgs args)
                {
                    Handler = handler;
                    Sender = sender;
                    Args = args;
                }

                public void Disable()
                {
                    Handler = null;
                }

                public void Invoke()
                {
                    if (Handler != null)
                    {
                        Handler(Sender, Args);
                    }
                }
            }
        }
    }


}
