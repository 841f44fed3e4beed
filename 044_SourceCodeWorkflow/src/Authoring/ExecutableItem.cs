/*
 * Models an item that runs inside a workflow: it sits in an execution layer of a process and has
 * an optional extender that is given its property name and adds references and validation errors.
 * The static helpers store an item by Guid in the process's default layer and find it again from
 * the current layer down through its base layers, making the owner the item's Parent.
 * SetExecutableItemParent sets the Parent of the item with a given Guid, finding the process from
 * the owner or from the container stack. Code generation uses a generator that the subclass
 * supplies and that is cached. The deployment, packaging and placeholder interface members forward
 * to protected virtual hooks that do nothing by default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using System.CodeDom;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Framework.Design;
using System.ComponentModel;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>This item represents something that can be executed within the Workflow</summary>
    /// <path>Design\Layers</path>
    [Serializable]
    public abstract partial class ExecutableItem : PersistableContainerObject, IRequireReferences, IExtenderConfigProvider, IDeployable, IPlaceHolderContainer
    {
        /// <summary>Gets/Sets the container object</summary>
        public ExecutionLayer ExecutionLayer
        {
            // The explicit cast throws InvalidCastException if the container is any object other
            // than an ExecutionLayer; a null container gives null.
            get { return (ExecutionLayer)this.Container; }
            internal set { Container = value; }
        }

        private string _propertyName;

        /// <summary>Gets/Sets the property name of this executable item</summary>
        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                // Keeps an already assigned extender's PropertyName in step; the Extender setter
                // copies the name the other way when an extender is assigned later.
                _propertyName = value;
                if (Extender != null) 
                    Extender.PropertyName = this.PropertyName;
            }
        }

        /// <summary>
        /// Holds the parent's Guid as read by OnLoad, since only the Guid is stored; Clone uses it
        /// to find the cloned copy of the parent.
        /// </summary>
        private Guid _parentGuid;

        /// <summary>Gets/Sets the parent Guid for this executable item</summary>
        private Guid ParentGuid
        {
            get { return _parentGuid; }
            set { _parentGuid = value; }
        }

        private K2Object _parent;

        /// <summary>Gets the reference of the parent object of this executable item</summary>
        public K2Object Parent
        {
            get { return _parent; }
            internal set { OnNotifyPropertyChanged<K2Object>("Parent", ref _parent, value, true); }
        }

        private Extender _extender;

        /// <summary>Extender object instance this item uses</summary>
        public Extender Extender
        {
            get { return _extender; }
            set
            {
                // The name is copied before the change notification, so listeners see an extender
                // that already carries this item's property name.
                if (value != null)
                    value.PropertyName = this.PropertyName;

                OnNotifyPropertyChanged<Extender>("Extender", ref _extender, value);
            }
        }

        private string _metaData;

        /// <summary>Gets/Sets additional data</summary>
        public string MetaData
        {
            get { return _metaData; }
            set
            {
                OnNotifyPropertyChanged<string>("MetaData", ref _metaData, value);
            }
        }

        /// <summary>Gets the instance of the process that this executable item belongs to</summary>
        protected Process Process
        {
            get
            {
                // Starts from the container and falls back to Parent only when there is no
                // container, then walks up the Container chain. For example, item to layer to
                // process returns that process; a chain that ends without a Process gives null.
                PersistableObject p = null;

                if (this.Container != null)
                    p = this.Container;
                else
                    if (_parent != null) p = this.Parent;

                while (p != null && ((p is Process) == false))
                    p = p.Container;

                return p as Process;
            }
        }

        /// <summary>
        /// Returns process.ExecutionLayer.ExecutableItems.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Null when the item is not reachable from a process or has no layer; the
                // ExecutionLayer getter is cast-based, so any other container type throws here.
                if (this.Process != null && this.ExecutionLayer != null)
                    return this.ExecutionLayer.ExecutableItems;

                return null;
            }
        }

        private SourceCode.Workflow.Authoring.Design.Serialization.ExecutableItemCodeGenerator _codeGenerator;
        /// <summary>
        /// The generator is created once and reused; while the item has no container nothing is
        /// generated and the cached generator is dropped, so a fresh one is made once it is
        /// contained again.
        /// </summary>
        internal void Generate(CodeTypeDeclarationCollection types, GenerationOptions options)
        {
            if (this.Container != null)
            {
                if(_codeGenerator == null)
                    _codeGenerator = CreateGenerator();

                // CreateGenerator may return null, in which case nothing is generated.
                if(_codeGenerator != null)
                    _codeGenerator.Generate(types, options);
            }
            else
                _codeGenerator = null;
        }

        /// <summary>Gets the additional references needed for this executable item to run</summary>
        protected virtual string[] References
        {
            get { return new string[] { }; }
        }

        private string[] references;
        string[] IRequireReferences.References
        {
            get
            {
                // Built on first access: the extender's references first, then this item's own.
                // Within this class only Dispose clears the cache, so later extender changes are
                // not picked up.
                if (references == null)
                {
                    List<string> list = new List<string>();

                    if(this.Extender != null && ((IRequireReferences)this.Extender).References != null)
                        list.AddRange(((IRequireReferences)this.Extender).References);

                    list.AddRange(this.References);

                    references = list.ToArray();
                    list.Clear();
                    list = null;
                }

                return references;
            }
        }

        /// <summary>
        /// Subclasses supply the generator that Generate caches; returning null leaves this item
        /// out of code generation.
        /// </summary>
        internal abstract SourceCode.Workflow.Authoring.Design.Serialization.ExecutableItemCodeGenerator CreateGenerator();

        internal static void SetExecutableItemParent(K2Object owner, Stack containerStack, Guid itemGuid)
        {
            // Does nothing for an empty Guid or an empty stack.
            if (itemGuid.Equals(Guid.Empty) == false && containerStack.Count > 0)
            {
                Process p = owner as Process;
                if (p == null)
                {
                    // Stack.ToArray lists items in pop order, so the most recently pushed Process
                    // is the one used.
                    object[] array = containerStack.ToArray();
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array[i] is Process)
                        {
                            p = array[i] as Process;
                            break;
                        }
                    }
                }

                if (p != null)
                {
                    // Every layer that holds the Guid has its item re-parented, not just the first
                    // match.
                    foreach (ExecutionLayer layer in p.ExecutionLayers)
                    {
                        if (layer.ExecutableItems.Contains(itemGuid))
                        {
                            layer.ExecutableItems[itemGuid].Parent = owner;
                        }
                    }
                }
            }
        }

        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            // A missing extender is reported with a resource message and this item as source;
            // otherwise the extender's own validation errors are merged in.
            if (this.Extender == null)
                errors.Add(new ValidationError(Resources.ValidationWarningExecutableItemHasNoExtenderConfigured, true, this));
            else
                errors.AddRange(((IValidationContainer)this.Extender).Validate());

            return errors;
        }

        internal static Guid SetLayeredExecutableItem(K2Object owner, ExecutableItem newItem, ExecutableItem oldItem)
        {
            // Parent is set even when the owner has no enclosing process.
            if (newItem != null)
            {
                newItem.Parent = owner;
            }

            Process p = owner.FindContainerOfType<Process>();
            if (p != null)
            {
                // let's get the base instances out first
                if (oldItem != null)
                {
                    // The old item is removed from every layer. The new one is then added only to
                    // the default layer, and only if it is not already there. For example,
                    // replacing A with B removes A from all layers, adds B to the default layer
                    // and returns B's Guid for the owner to store.
                    foreach (ExecutionLayer layer in p.ExecutionLayers)
                    {
                        if (layer.ExecutableItems.Contains(oldItem))
                        {
                            layer.ExecutableItems.Remove(oldItem);
                        }
                    }
                }

                // now add the newer instance (as ITEM) to the default worklfow layer (WORKFLOW)
                if (newItem != null && p.DefaultExecutionLayer.ExecutableItems.Contains(newItem) == false)
                {
                    p.DefaultExecutionLayer.ExecutableItems.Add(newItem);
                }
            }

            if (newItem != null)
                return newItem.Guid;

            // Returned when the new item is null, so the owner's stored Guid is cleared.
            return Guid.Empty;
        }

        internal static ExecutableItem GetLayeredExecutableItem(K2Object owner, Guid itemGuid)
        {
            Process p = owner.FindContainerOfType<Process>();
            ExecutableItem item = null;
            if (p != null && itemGuid.Equals(Guid.Empty) == false)
            {
                // Walks from the current layer through each base layer; the first layer holding
                // the Guid wins, so an item in a derived layer shadows one with the same Guid in a
                // base layer. A null from the indexer is treated as not found.
                for (ExecutionLayer elayer = p.CurrentExecutionLayer;
                    elayer != null;
                    elayer = elayer.BaseLayer)
                {
                    item = elayer.ExecutableItems[itemGuid];
                    if (item != null)
                        break;
                }

                // A found item is always re-parented to the owner that asked for it.
                if (item != null)
                    item.Parent = owner;
            }

            return item;
        }

        protected ExecutableItem() : base() 
        {
            // MetaData starts empty rather than null.
            this.MetaData = string.Empty;
        }

        protected override void OnLoad(ISerializationInfo content) 
        {
            base.OnLoad(content);

            this.MetaData = content.GetPropertyAsString("MetaData");

            if (content.HasProperty("Extender"))
                this.Extender = content.GetPropertyAsPersistableObject("Extender") as Extender;

            // Only the parent's Guid is loaded here; the Parent reference itself is not resolved
            // during OnLoad.
            if (content.HasProperty("Parent"))
                this.ParentGuid = content.GetPropertyAsGuid("Parent");
        }
        protected override void OnSave(ISerializationInfo content) 
        {
            base.OnSave(content);

            content.SetProperty("MetaData", this.MetaData);
            content.SetProperty("Extender", this.Extender);
            // Written as a reference, which is the Guid that OnLoad reads back into ParentGuid.
            content.SetPropertyAsReference("Parent", this.Parent);
        }

        public override T Clone<T>()
        {
            // The base clone is extended with MetaData and a clone of the extender, so the copy
            // does not share the original extender.
            ExecutableItem eitem = base.Clone<ExecutableItem>();

            eitem.MetaData = this.MetaData;
            if (this.Extender != null)
                eitem.Extender = this.Extender.Clone<Extender>();

            // Set after the extender so the setter also passes the name to the cloned extender.
            eitem.PropertyName = this.PropertyName;

            // If the parent was cloned in the same operation, the copy points to that clone;
            // otherwise it gets no parent rather than sharing the original's.
            if (base.HasObjectBeenCloned(this._parentGuid))
            {
                eitem.Parent = base.GetClonedInstance<K2Object>(this._parentGuid);
                eitem._parentGuid = eitem.Parent.Guid;
            }
            else
            {
                eitem.Parent = null;
                eitem._parentGuid = Guid.Empty;
            }

            // The 'as' cast yields null when T is not compatible with ExecutableItem.
            return eitem as T;
        }

        internal ExecutableItem Clone(bool preserveGuid)
        {
            ExecutableItem eitem = this.Clone();
            // Without preserveGuid the clone keeps the Guid produced by the base clone. Parent is
            // cleared in both cases, overriding what Clone<T> resolved.
            if (preserveGuid)
                eitem.Guid = this.Guid;

            eitem.Parent = null;

            return eitem;
        }

        public ExecutableItem Clone()
        {
            return Clone<ExecutableItem>();
        }

        protected virtual void PrepareCodeFiles()
        {
        }
        protected virtual string[] PrepareForPackaging()
        {
            return new string[] { };
        }

        protected virtual void OnPrepareForDeployment(DeploymentPackage package)
        {
        }

        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            OnPrepareForDeployment(package);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early.
            if (this.IsDisposed)
                return;

            // The extender is disposed only on the disposing path; the fields are released on both
            // paths.
            if (disposing)
                if (_extender != null)
                    _extender.Dispose();

            references = null;
            _propertyName = null;
            _codeGenerator = null;
            _parent = null;
            _extender = null;
            _metaData = null;

            base.Dispose(disposing);
        }

        void IExtenderConfigProvider.PrepareConfigurationForBuild()
        {
            // The explicit interface members forward to protected virtuals, so subclasses override
            // those rather than re-implementing the interface.
            PrepareConfigurationForBuild();
        }
        void IExtenderConfigProvider.PrepareCodeFiles()
        {
            PrepareCodeFiles();
        }

        string[] IExtenderConfigProvider.PrepareForPackaging()
        {
            return PrepareForPackaging();
        }

        protected virtual void PrepareConfigurationForBuild()
        {
        }

        #region IPlaceHolderContainer Members

        protected virtual PlaceHolderCollection GetPlaceHolders()
        {
            // By default the collection is built from this item alone.
            return new PlaceHolderCollection(this);
        }

        protected virtual void SetPlaceHolders(PlaceHolderCollection items)
        {
        }

        PlaceHolderCollection IPlaceHolderContainer.GetPlaceHolders()
        {
            var pph = this.GetPlaceHolders();
            // Callers going through the interface get a read-only collection; changes must come
            // back through SetPlaceHolders, which ignores them unless a subclass overrides it.
            pph.MakeReadOnly();

            return pph;
        }

        void IPlaceHolderContainer.SetPlaceHolders(PlaceHolderCollection items)
        {
            this.SetPlaceHolders(items);
        }

        #endregion
    }
}
