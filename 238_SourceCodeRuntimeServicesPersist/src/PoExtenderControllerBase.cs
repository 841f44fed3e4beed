/*
 * Runs persistable-object extenders over a document in two directions. Shred walks the document's
 * object tree depth-first and collects each object's shred result in a PoShredContext, which then
 * resolves them into one model item. Alter maps changed model items back to document objects and
 * lets each matching extender alter or replace them. Extenders come from the composition imports
 * that subclasses supply through ExtenderImports; OnImportsSatisfied rebuilds the type-to-extender
 * map and the type handler collection, so both operations depend on imports having been satisfied
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using Res = SourceCode.Runtime.Services.PersistableObjects.Properties.Resources;

namespace SourceCode.Runtime.Services.PersistableObjects
{
    public abstract class PoExtenderControllerBase : IPartImportsSatisfiedNotification
    {
        #region Fields

        /// <summary>
        /// Maps each object type to the extender that shreds it. It is replaced as a whole on each
        /// import, and Execute only reads it.
        /// </summary>
        private Dictionary<PoType, IPoExtender>       _items              = new Dictionary<PoType, IPoExtender>();
        private TypeHandlerCollection                 _typeHandlerCollection;
        [Import(typeof(IQueryContext))]
        internal IQueryContext                        _query;

        /// <summary>
        /// Overrides the query context only for the duration of a Shred call. Shred restores the
        /// previous value afterwards.
        /// </summary>
        internal IQueryContext                        _primaryQueryContext;

        #endregion

        #region .ctor()
        public PoExtenderControllerBase()
        {
            // The collection keeps a back-reference so it can read this instance's ExtenderImports
            // on demand.
            this._typeHandlerCollection = new TypeHandlerCollection(this);
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Supplied by subclasses. It feeds both the per-type map and the handler collection, and a
        /// null value leaves the map empty.
        /// </summary>
        protected abstract IEnumerable<Lazy<IPoExtender, IHandlesPoTypeMetadata>> ExtenderImports { get; }

        #endregion

        #region Public Methods
        public void Alter(ModelItemBase modelItem, PoDocument document)
        {
            // Works out which model changes must be pushed into the document. Its ForcedChanges
            // feed AssociateChanges below.
            var filter = new ForceUpdateVisitor();
            filter.Begin(modelItem);

            using (var ctx = new PoAlterContext(this))
            {
                // Depth is measured on the deepest document object the item maps to, since
                // Reference is still unset here for fresh items.
                foreach (var item in AssociateChanges(modelItem, document, filter.ForcedChanges, ctx).OrderByDescending(x => GetObject(document, x.AssociatedParent).Select(o => GetDepth(o)).DefaultIfEmpty().Max()))
                {
                    var ct = item.AssociatedParent;
                    foreach (var obj in GetObject(document, ct))
                    {
                        // Each matching document object is handed to the extenders in turn through
                        // the same information object.
                        item.Reference = obj;

                        foreach (var extender in this._typeHandlerCollection.SupportingTypedItemRef(ct, HandlesTypeFlags.Alter))
                        {
                            extender.Alter(item);
                            // The first extender to set a replacement ends extender processing for
                            // that object. The replacement is cleared so it cannot leak into the
                            // next object.
                            if (item.HasReplacement)
                            {
                                // A detached object has no parent to be swapped under, so only
                                // objects still in the tree are replaced.
                                if (item.Reference.Parent != null)
                                {
                                    item.Reference.ReplaceWith(item.Replacement);
                                }
                                item.Replacement = null;
                                break;
                            }
                        }
                    }
                    // Cleared so the information object holds no reference to the document after
                    // it has been processed.
                    item.Reference = null;
                }
            }
        }

        /// <summary>
        /// Lazily pairs each change with the complex type that carries the document link. Changes
        /// whose target resolves to no document objects are dropped.
        /// </summary>
        private static IEnumerable<PoAlterInformation> AssociateChanges(ModelItemBase modelItem, PoDocument document, IEnumerable<IModelChange> changes, PoAlterContext ctx)
        {
            foreach (var x in changes)
            {
                var ch = modelItem.Model.GetModelItem<ModelItemBase>(x.TargetItemId);
                ComplexType ct;
                if (GetObject(document, ch, out ct).Length == 0)
                    continue;

                yield return new PoAlterInformation(ctx, obj: null, associatedParent: ct, change: x, changedItem: ch);
            }
        }

        private static PoObject[] GetObject(PoDocument document, ModelItemBase target)
        {
            ComplexType t;
            return GetObject(document, target, out t);
        }

        /// <summary>
        /// Walks outward from the target through its enclosing complex types. The first type with a
        /// readable OriginalGuid decides the result: its matching descendants, or an empty array if
        /// the document has none. A type with no OriginalGuid property, or no Guid value, passes
        /// the search to its parent type.
        /// </summary>
        private static PoObject[] GetObject(PoDocument document, ModelItemBase target, out ComplexType ct)
        {
            ct = target as ComplexType ?? target.GetParentOfType<ComplexType>();
            while (ct != null)
            {
                // The type's own namespace is tried first, then the shared component-model
                // namespace.
                var originalGuid = ct.GetMember<Property>("OriginalGuid", ct.CreateNamespace()) ?? ct.GetMember<Property>("OriginalGuid", "urn:SourceCode/ComponentModel");
                if (originalGuid != null)
                {
                    var guid = originalGuid.Value.GetValueTypeFromReference<Guid>();
                    if (guid != null)
                    {
                        var objects = document.DescendantObjects(guid).ToArray();
                        if (!objects.Any())
                        {
                            break;
                        }
                        return objects;
                    }
                }

                ct = ct.GetParentOfType<ComplexType>();
            }
            return new PoObject[0];
        }

        /// <summary>
        /// Counts the node itself plus each ancestor, so root → child → grandchild gives 3 for the
        /// grandchild.
        /// </summary>
        private int GetDepth(PoNode node)
        {
            int depth = 0;
            while (node != null)
            {
                depth++;
                node = node.Parent;
            }
            return depth;
        }

        public ModelItemBase Shred(String rootNamespace, PoDocument document, GetItemOptions getOptions)
        {
            var upgradeItemOptions = getOptions as UpgradeItemOptions;
            var oldContext = this._primaryQueryContext;
            try
            {
                // During an upgrade, lookups run against the model of the item being upgraded.
                if (upgradeItemOptions != null && upgradeItemOptions.Item != null && upgradeItemOptions.Item.Model != null)
                {
                    this._primaryQueryContext = upgradeItemOptions.Item.Model;
                }
                using (var ctx = new PoShredContext(this, rootNamespace))
                {
                    this.Execute(document.RootObject, ctx, getOptions);
                    return ctx.Resolve();
                }
            }
            finally
            {
                // Restored even when shredding throws, so a nested or failed Shred cannot leave
                // the override in place.
                this._primaryQueryContext = oldContext;
            }
        }

        /// <summary>
        /// Post-order traversal. The extender's BeforeShredChildren runs before the children, each
        /// child's result is added to the context before its parent's, and the parent's result is
        /// produced last.
        /// </summary>
        private void Execute(PoObject obj, PoShredContext context, GetItemOptions getOptions)
        {
            IPoExtender extender = null;
            // Objects with no type, or a type without a registered extender, fall back to
            // DefaultShred.
            if (obj.ObjectType != null && this._items.TryGetValue(obj.ObjectType, out extender))
            {
                extender.BeforeShredChildren(context, obj, getOptions);
            }

            foreach (var childObject in obj.Objects())
            {
                // Marks where this child's frame starts, so results added while shredding it can
                // be committed as one group.
                context.PushChildren();
                Execute(childObject, context, getOptions);
                context.PopChildren();
            }

            PoShredInformation info = null;
            if (extender != null)
            {
                info = extender.GetShredInformation(context, obj, getOptions);
            }
            else
            {
                info = GetDefaultShredInformation(context, obj, getOptions);
            }

            // Only results that actually produced something join the context and its resolution.
            if (info != null && info.HasResult)
                context.Add(info);
        }

        private PoShredInformation GetDefaultShredInformation(PoShredContext context, PoObject obj, GetItemOptions getOptions)
        {
            var ctstart = new PoShredInformation(context, obj, getOptions);
            DefaultShred(ctstart);
            return ctstart;
        }
        /// <summary>
        /// Does nothing unless a subclass overrides it, so objects without an extender yield no
        /// result by default.
        /// </summary>
        protected virtual void DefaultShred(PoShredInformation info)
        { }
        #endregion

        #region IPartImportsSatisfiedNotification

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            this._typeHandlerCollection.Refresh();
            var temp = new Dictionary<PoType, IPoExtender>();

            var imports = this.ExtenderImports;

            if (imports != null)
            {
                foreach (var extender in imports)
                {
                    var metadata = extender.Metadata;
                    if (metadata != null)
                    {
                        if (metadata.PoTypeName == null || metadata.PoTypeAssembly == null)
                        {
                            continue;
                        }
                        // Names and assemblies are paired by index. The name array drives the
                        // loop, so the assembly array must be at least as long. A later export for
                        // the same type replaces an earlier one.
                        for (int x = 0; x < extender.Metadata.PoTypeName.Length; x++)
                        {
                            var type = PoType.GetType(metadata.PoTypeAssembly[x], metadata.PoTypeName[x]);
                            var value = extender.Value;
                            if (temp.ContainsKey(type))
                            {
                                temp[type] = value;
                            }
                            else
                            {
                                temp.Add(type, value);
                            }
                        }
                    }
                }
            }
            else
            {
                temp.Clear();
            }

            // Swapped in at the end, so readers see either the old map or the complete new one.
            this._items = temp;

            OnImportsSatisfied();
        }
        protected virtual void OnImportsSatisfied()
        { }
        #endregion

        #region TypeHandlerCollection
        /// <summary>
        /// Adapts the Po-specific imports to the generic type handler base class, which Alter
        /// queries by type and flag.
        /// </summary>
        private class TypeHandlerCollection : SourceCode.Runtime.Services.Extensibility.TypeHandlerCollection<IPoExtender>
        {
            PoExtenderControllerBase _container;

            protected override IEnumerable<Lazy<IPoExtender, IHandlesTypeMetadata>> Imports
            {
                get
                {
                    foreach (var import in this._container.ExtenderImports)
                    {
                        // The wrapper defers creating the extender until the base class asks for
                        // its value, and reuses the import's metadata.
                        yield return new Lazy<IPoExtender, IHandlesTypeMetadata>(() => import.Value, import.Metadata);
                    }
                }
            }

            public TypeHandlerCollection(PoExtenderControllerBase container)
            {
                this._container = container;
            }
        }
        #endregion

        #region BaseTypes
        /// <summary>
        /// Yields each base type that an extender declares, followed by its chain of ancestors. The
        /// loop follows BaseType links until a type has none. Each ancestor is rebuilt from the
        /// base type's name and namespace with fixed flags. Enumerating it creates every imported
        /// extender.
        /// </summary>
        public IEnumerable<ComplexType> BaseTypes
        {
            get
            {
                foreach (var ext in this.ExtenderImports)
                {
                    foreach (var baseType1 in ext.Value.BaseTypes)
                    {
                        ComplexType baseType = baseType1;
                        while (baseType != null)
                        {
                            yield return baseType;
                            if (baseType.BaseType != null)
                            {
                                baseType = new ComplexType(baseType.BaseType.Name, baseType.BaseType.Namespace)
                                           {
                                               Flags = ComplexTypeFlags.Structure | ComplexTypeFlags.Type | ComplexTypeFlags.Generic,
                                           };
                            }
                            else
                            {
                                baseType = null;
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
