using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A node of a view model: it wraps one model item, holds its child nodes, and tells the tree
    /// model of the changes the tree shows. A node is registered with its view model while it is
    /// active, and it builds its children when it is first expanded.
    /// </summary>
    public class ViewModelNode : INotifyPropertyChanged, IDisposable
    {
        private INamedItem _underlyingItem;
        private ViewModelNodeCollection _nodes;
        private ViewModelNode _parent;
        private ViewModel _treeModel;
        private bool _active;
        private bool _analysed;
        private bool _visible = true;
        private CheckState _checked = CheckState.Checked;
        private bool _hasCheckbox;
        private bool _isDeployable;
        private bool _linkUnderlyingName = true;
        private string _name;
        private string _type;
        private string _status;
        private string _statusDescription;
        private string _statusDetails;
        private bool _statusIsHyperlink;
        private Image _statusImage;
        private Image _image;
        private Color _statusTextColor = SystemColors.ControlText;

        /// <summary>
        /// A node with no model item, such as a header row.
        /// </summary>
        protected ViewModelNode() : this(null) { }

        public ViewModelNode(INamedItem underlyingItem)
        {
            _underlyingItem = underlyingItem;
            _nodes = new ViewModelNodeCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public uint Id { get; internal set; }

        /// <summary>
        /// Setting it moves the node's model events to the new item.
        /// </summary>
        public INamedItem UnderlyingItem
        {
            get { return _underlyingItem; }
            protected set
            {
                var active = EventsActived;
                if (active)
                    DeactivateModelEvents();
                _underlyingItem = value;
                if (active)
                    ActivateModelEvents();
            }
        }

        /// <summary>
        /// The text the tree shows when the pointer rests on the node.
        /// </summary>
        public string TooltipText { get; set; }

        /// <summary>
        /// True once the node is disposed.
        /// </summary>
        protected bool Disposed { get; private set; }

        public ViewModel TreeModel
        {
            get { return _treeModel; }
            internal set { _treeModel = value; }
        }

        public ViewModel Model
        {
            get { return _treeModel; }
        }

        public ViewModelNode Parent
        {
            get { return _parent; }
        }

        public ViewModelNodeCollection Nodes
        {
            get { return _nodes; }
        }

        public int Index
        {
            get { return _parent == null ? -1 : _parent.Nodes.IndexOf(this); }
        }

        public int Level
        {
            get { return _parent == null ? 0 : _parent.Level + 1; }
        }

        /// <summary>
        /// The nearest ancestor the tree shows; null at the top level.
        /// </summary>
        public ViewModelNode VisibleParent
        {
            get
            {
                for (var parent = _parent; parent != null && parent.Parent != null; parent = parent.Parent)
                {
                    if (parent.Visible)
                        return parent;
                }
                return null;
            }
        }

        /// <summary>
        /// The depth at which the tree shows this node: one below its visible parent.
        /// </summary>
        public int VisibleLevel
        {
            get
            {
                if (_parent == null)
                    return 0;
                var visibleParent = VisibleParent;
                return visibleParent == null ? 1 : visibleParent.VisibleLevel + 1;
            }
        }

        public bool HasExpandedOnce { get; set; }

        public bool EventsActived { get; private set; }

        public bool IsActive
        {
            get { return _active; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                OnPropertyChanged("Visible");
                if (_parent != null && _treeModel != null && _active)
                    _treeModel.OnStructureChanged(new TreePathEventArgs(_parent.GetVisiblePath()));
            }
        }

        public virtual CheckState Checked
        {
            get { return _checked; }
            set { SetField(ref _checked, value, "Checked"); }
        }

        public bool HasCheckbox
        {
            get { return _hasCheckbox; }
            set { SetField(ref _hasCheckbox, value, "HasCheckbox"); }
        }

        public bool IsDeployable
        {
            get { return _isDeployable; }
            set { SetField(ref _isDeployable, value, "IsDeployable"); }
        }

        /// <summary>
        /// While set, the node's name is the underlying item's name.
        /// </summary>
        public bool LinkUnderlyingName
        {
            get { return _linkUnderlyingName; }
            set { SetField(ref _linkUnderlyingName, value, "LinkUnderlyingName"); }
        }

        public string Name
        {
            get { return _linkUnderlyingName && _underlyingItem != null ? _underlyingItem.Name : _name; }
            set { SetField(ref _name, value, "Name"); }
        }

        public string Type
        {
            get { return _type; }
            set { SetField(ref _type, value, "Type"); }
        }

        public string Status
        {
            get { return _status; }
            set { SetField(ref _status, value, "Status"); }
        }

        public string StatusDescription
        {
            get { return _statusDescription; }
            set { SetField(ref _statusDescription, value, "StatusDescription"); }
        }

        public string StatusDetails
        {
            get { return _statusDetails; }
            set { SetField(ref _statusDetails, value, "StatusDetails"); }
        }

        public bool StatusIsHyperlink
        {
            get { return _statusIsHyperlink; }
            set { SetField(ref _statusIsHyperlink, value, "StatusIsHyperlink"); }
        }

        public Image StatusImage
        {
            get { return _statusImage; }
            set { SetField(ref _statusImage, value, "StatusImage"); }
        }

        /// <summary>
        /// The colour of the status text; its change is told as "StatusColor".
        /// </summary>
        public Color StatusTextColor
        {
            get { return _statusTextColor; }
            set { SetField(ref _statusTextColor, value, "StatusColor"); }
        }

        /// <summary>
        /// The path by which the tree finds this node's row.
        /// </summary>
        public TreePath Path
        {
            get { return GetVisiblePath(); }
        }

        public Image Image
        {
            get { return _image; }
            set { SetField(ref _image, value, "Image"); }
        }

        /// <summary>
        /// True when the child stands for an item that one of the given parent's nodes, or the
        /// parent's own ancestors, already stand for; such a child would repeat the tree without end.
        /// </summary>
        public static bool IsRecursiveItem(ViewModelNode parent, ViewModelNode child)
        {
            if (parent == null || child == null || child.UnderlyingItem == null)
                return false;
            for (var node = parent; node != null; node = node.Parent)
            {
                if (node.UnderlyingItem == null)
                    continue;
                if (ReferenceEquals(node.UnderlyingItem, child.UnderlyingItem))
                    return true;
                var ancestor = node.UnderlyingItem as ITypedItem;
                var item = child.UnderlyingItem as ITypedItem;
                if (ancestor != null && item != null && node.Parent != null
                    && string.Equals(ancestor.Name, item.Name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(ancestor.Namespace, item.Namespace, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the node with its view model, listens to its item and runs OnActivate; its
        /// children are activated as they are added.
        /// </summary>
        /// <summary>
        /// Marks the node as waiting for an analysis.
        /// </summary>
        public static void SetStatusToAnalyzeRequired(ViewModelNode node)
        {
            node.Status = Resources.AnalysisRequiredStatus;
            node.StatusImage = UIModelConstants.InfoImage;
        }

        /// <summary>
        /// Every node below this one, depth first.
        /// </summary>
        public IEnumerable<ViewModelNode> GetAllNodesRecursive()
        {
            foreach (var node in _nodes.ToArray())
            {
                yield return node;
                foreach (var below in node.GetAllNodesRecursive())
                    yield return below;
            }
        }

        public void Activate()
        {
            if (_active)
                return;
            _active = true;
            if (_treeModel != null)
                _treeModel.Register(this);
            ActivateModelEvents();
            OnActivate();
        }

        public void Deactivate()
        {
            if (!_active)
                return;
            OnDeactivate();
            foreach (var node in _nodes.ToArray())
                node.Deactivate();
            DeactivateModelEvents();
            if (_treeModel != null)
                _treeModel.UnRegister(this);
            _active = false;
        }

        /// <summary>
        /// Builds the children the first time; later calls leave them as they are.
        /// </summary>
        public void Expand()
        {
            if (HasExpandedOnce)
                return;
            HasExpandedOnce = true;
            OnExpand();
        }

        /// <summary>
        /// Compares the node against the target when the view has one, else validates it. A node
        /// analysed before is analysed again only when forced.
        /// </summary>
        public void Analyse(bool force)
        {
            if (_analysed && !force)
                return;
            _analysed = true;
            if (Model != null && Model.CompareContext != null)
                OnCompare();
            else
                OnValidate();
        }

        public virtual void Refresh()
        {
            ResolveProperties();
            CheckVisibility();
        }

        /// <summary>
        /// Takes the node out of its parent; disposing also releases it for good.
        /// </summary>
        public void Remove(bool dispose)
        {
            if (_parent != null)
                _parent.Nodes.Remove(this);
            if (dispose)
                Dispose();
        }

        public void UpdateParent(ViewModelNode parent)
        {
            _parent = parent;
            if (parent != null && parent.TreeModel != null && _treeModel == null)
                _treeModel = parent.TreeModel;
        }

        public ViewModelNode Clone()
        {
            return OnClone();
        }

        /// <summary>
        /// The path of shown nodes from the top of the tree down to this node.
        /// </summary>
        public TreePath GetVisiblePath()
        {
            if (_parent == null)
                return TreePath.Empty;
            var path = new List<object>();
            if (Visible)
                path.Add(this);
            for (var node = VisibleParent; node != null; node = node.VisibleParent)
                path.Insert(0, node);
            return path.Count == 0 ? TreePath.Empty : new TreePath(path.ToArray());
        }

        public virtual void ActivateModelEvents()
        {
            if (!EventsActived && _underlyingItem != null)
                _underlyingItem.PropertyChanged += OnModelItemPropertyChanged;
            EventsActived = true;
        }

        public virtual void DeactivateModelEvents()
        {
            if (EventsActived && _underlyingItem != null)
                _underlyingItem.PropertyChanged -= OnModelItemPropertyChanged;
            EventsActived = false;
        }

        protected virtual void OnActivate()
        {
            ResolveProperties();
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnExpand()
        {
        }

        protected virtual void OnCompare()
        {
        }

        /// <summary>
        /// Validates the node now.
        /// </summary>
        protected void Validate()
        {
            OnValidate();
        }

        protected virtual void OnValidate()
        {
        }

        protected internal virtual void ResolveProperties()
        {
        }

        protected internal virtual void CheckVisibility()
        {
        }

        protected internal virtual void OnLinkedNodeAdded(ViewModelNode linkedNode)
        {
        }

        protected internal virtual void OnLinkedNodeRemoving(ViewModelNode linkedNode)
        {
        }

        /// <summary>
        /// Orders nodes by name.
        /// </summary>
        protected internal virtual int CompareTo(ViewModelNode node)
        {
            return string.Compare(Name, node == null ? null : node.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        protected virtual ViewModelNode OnClone()
        {
            var node = (ViewModelNode)MemberwiseClone();
            node._nodes = new ViewModelNodeCollection(node);
            node._parent = null;
            node._active = false;
            node.EventsActived = false;
            node.PropertyChanged = null;
            node.Id = 0;
            return node;
        }

        protected virtual void OnModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_linkUnderlyingName && e.PropertyName == "Name")
                OnPropertyChanged("Name");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
            if (_active && _treeModel != null && _parent != null && Visible)
                _treeModel.OnNodesChanged(new TreeModelEventArgs(_parent.GetVisiblePath(), new object[] { this }));
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
            if (disposing)
            {
                Deactivate();
                foreach (var node in _nodes.ToArray())
                    node.Dispose();
                _nodes.ClearItemsQuietly();
                PropertyChanged = null;
            }
        }

        /// <summary>
        /// The children of a node. A node added takes this node as its parent and is activated
        /// when its parent is; a node removed is deactivated. The tree model hears of each change.
        /// </summary>
        public class ViewModelNodeCollection : Collection<ViewModelNode>
        {
            private readonly ViewModelNode _owner;

            public ViewModelNodeCollection(ViewModelNode owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, ViewModelNode item)
            {
                base.InsertItem(index, item);
                Attach(item);
                Changed();
            }

            protected override void SetItem(int index, ViewModelNode item)
            {
                var old = this[index];
                base.SetItem(index, item);
                Detach(old);
                Attach(item);
                Changed();
            }

            protected override void RemoveItem(int index)
            {
                var old = this[index];
                base.RemoveItem(index);
                Detach(old);
                Changed();
            }

            protected override void ClearItems()
            {
                var old = this.ToArray();
                base.ClearItems();
                foreach (var node in old)
                    Detach(node);
                if (old.Length > 0)
                    Changed();
            }

            internal void ClearItemsQuietly()
            {
                base.ClearItems();
            }

            private void Attach(ViewModelNode node)
            {
                if (node == null)
                    return;
                node.UpdateParent(_owner);
                if (_owner._active)
                    node.Activate();
            }

            private void Detach(ViewModelNode node)
            {
                if (node == null || node._parent != _owner)
                    return;
                node.Deactivate();
                node._parent = null;
            }

            private void Changed()
            {
                if (_owner._active && _owner._treeModel != null)
                    _owner._treeModel.OnStructureChanged(new TreePathEventArgs(_owner.GetVisiblePath()));
            }
        }
    }
}
