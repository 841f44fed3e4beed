/*
 * Serves a custom control designer by parsing a view's XML, analyzing one control's references
 * into a serializable Ref tree, and writing renamed or re-identified references back into that
 * view, returning the changed properties as XML. Initialize and UpdateControlTypes load control
 * types and an optional analyzer provider, which reach the shared resolver the next time
 * SfAnalyzer is read. GetReferences keeps the parsed Control and its analyzed ReferenceCollection
 * per control Guid, and ApplyChanges reuses both, so it throws until GetReferences has run for
 * that Guid. Dispose releases the analyzers, cached references and parsed views, after which the
 * internal entry points throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Design;
using Item = SourceCode.Forms.Utilities.Design.Item;
using Property = SourceCode.Forms.Authoring.Property;
using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;
using XmlHelper = SourceCode.Forms.Authoring.XmlHelper;

namespace SourceCode.Runtime.Services.Forms.CustomControls
{
    /// <summary>
    /// Proxy to process requests for Forms custom control designer
    /// </summary>
    class ControlAnalyzerProxy : MarshalByRefObject, IDisposable
    {
        #region Members

        /// <summary>
        /// Indicates whether the object has been disposed
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Replaced by each UpdateControlTypes call and handed to the resolver on the next
        /// SfAnalyzer read while _controlTypesUpdated is set.
        /// </summary>
        private ControlTypeExplorer _controlTypeExplorer;
        /// <summary>
        /// Built once, on the first SfAnalyzer read, over a new connection, and reset on every
        /// later read.
        /// </summary>
        private Analyzer _analyzer;
        private SmartFormsAnalyzerResolver _sfAnalyzer;
        /// <summary>
        /// Applied only when the resolver is first built, so a provider created by Initialize after
        /// that point does not reach the resolver.
        /// </summary>
        private IControlAnalyzerProvider _controlAnalyzerProvider;
        /// <summary>
        /// Set by UpdateControlTypes and cleared by SfAnalyzer once the explorer has been handed
        /// over, so each archive is applied only once.
        /// </summary>
        private bool _controlTypesUpdated;
        /// <summary>
        /// Analyzed references per control Guid; an entry is disposed when GetReferences(string,
        /// Guid) replaces it, and all entries are disposed on Dispose.
        /// </summary>
        private IDictionary<Guid, ReferenceCollection> _controlReferences = new Dictionary<Guid, ReferenceCollection>();
        /// <summary>
        /// Last parsed Control per Guid from GetReferences(string, Guid); ApplyChanges can only
        /// work on controls stored here.
        /// </summary>
        private IDictionary<Guid, Control> _controls = new Dictionary<Guid, Control>();

        #endregion


        #region Accessor

        /// <summary>
        /// SmartFormsAnalyzerResolver
        /// </summary>
        internal SmartFormsAnalyzerResolver SfAnalyzer
        {
            // Every read after the first resets both analyzers, so state left by an earlier
            // analysis is cleared even within one ApplyChanges call.
            get
            {
                if (_sfAnalyzer == null)
                {
                    if (_analyzer == null)
                    {
                        _analyzer = new Analyzer(new SourceCode.Hosting.Client.BaseAPI.BaseAPI().CreateConnection(), null);
                    }

                    _sfAnalyzer = new SmartFormsAnalyzerResolver();
                    _sfAnalyzer.Mode = VisitorMode.DesignTime; //always used at design time
                    if (_controlAnalyzerProvider != null)
                    {
                        _sfAnalyzer.ControlAnalyzerProvider = _controlAnalyzerProvider;
                    }
                    // Initialize runs after the provider is assigned, so the provider is already
                    // in place during initialization.
                    _sfAnalyzer.Initialize(_analyzer);
                }
                else
                {
                    _analyzer?.Reset();
                    _sfAnalyzer?.Reset();
                }

                // This check sits outside the creation branch, so a new archive loaded after the
                // resolver exists still reaches it.
                if (_controlTypesUpdated)
                {
                    _sfAnalyzer.ControlTypeExplorer = _controlTypeExplorer;
                    _controlTypesUpdated = false;
                }
                return _sfAnalyzer;
            }
        }

        #endregion


        #region Methods

        #region private

        /// <summary>
        /// Get all references from the given control
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        private ReferenceCollection GetReferences(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (control.View == null)
            {
                // A control with no View cannot be analyzed, since Analyze works on the whole
                // view.
                throw new ArgumentOutOfRangeException("View");
            }

            ReferenceCollection references;
            // Results are cached per control Guid. Loading new view XML for a Guid drops its
            // cached entry first, so the next call analyzes the new view.
            if (!_controlReferences.TryGetValue(control.Guid, out references))
            {
                // Analysis goes through SfAnalyzer, which resets the resolver first when it
                // already exists.
                references = SfAnalyzer.Analyze(control.View);
                _controlReferences[control.Guid] = references;
            }

            return references;
        }

        /// <summary>
        /// Convert ReferenceCollection to List<Ref>
        /// </summary>
        /// <param name="references"></param>
        /// <returns></returns>
        private List<Ref> ToRefs(ReferenceCollection references)
        {
            // Starts from an empty list and no ancestors, so every top-level reference is
            // eligible.
            var refs = new List<Ref>();
            ToRefs(references, ref refs);
            return refs;
        }

        /// <summary>
        /// Convert ReferenceCollection to List<Ref>
        /// </summary>
        /// <param name="references"></param>
        /// <param name="collection"></param>
        /// <param name="ancestors"></param>
        private void ToRefs(ReferenceCollection references, ref List<Ref> collection, HashSet<Reference> ancestors = null)
        {
            // The list is passed by ref so a null one can be replaced and the caller still
            // receives it.
            if (collection == null)
            {
                collection = new List<Ref>();
            }

            if (ancestors == null)
            {
                ancestors = new HashSet<Reference>();
            }
            var tracked = new HashSet<Reference>();

            // Tracking only prevents the same Reference from being listed twice at one level, so a
            // Reference can appear again under different parents. A Reference found among its own
            // ancestors is skipped, so cycles end.
            foreach (var reference in references)
            {
                // Example: for references A → B → A, A is listed, B is listed under A, and the
                // inner A is skipped because A is still in ancestors.
                if (tracked.Contains(reference) || ancestors.Contains(reference))
                {
                    continue;
                }
                tracked.Add(reference);

                var item = new Ref();
                // The Ref keeps the reference type as a string so the tree can be serialized
                // without the analyzer's types.
                item.ReferenceType = (string)reference.ReferenceType;
                // A fresh Ref starts with default fields, so these setters record PrevGuid as
                // Guid.Empty and PrevName/PrevDisplayName as null; real previous values appear
                // only once the caller changes them.
                item.Guid = reference.Guid;
                item.Name = reference.Name;
                item.DisplayName = reference.DisplayName;
                collection.Add(item);

                var children = item.Children;
                // Added before recursing and removed after, so ancestors holds only the current
                // path and siblings are unaffected.
                ancestors.Add(reference);
                ToRefs(reference.Children, ref children, ancestors);
                ancestors.Remove(reference);
                // Reassigned because the recursive call takes the list by ref.
                item.Children = children;
            }
        }

        /// <summary>
        /// Update targert reference with source reference's Guid or Name changes
        /// </summary>
        /// <param name="control"></param>
        /// <param name="target"></param>
        /// <param name="source"></param>
        /// <param name="tracked"></param>
        /// <returns>List of updated properties</returns>
        private List<Property> ApplyChanges(Control control, Reference target, Ref source, HashSet<Reference> tracked = null)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (tracked == null)
            {
                tracked = new HashSet<Reference>();
            }
            // A target already visited in this pass returns no properties, which stops cycles
            // among references.
            if (tracked.Contains(target))
            {
                return new List<Property>();
            }
            tracked.Add(target);

            // A set, so a property reached through several items is reported once.
            var updatedProperties = new HashSet<Property>();

            foreach (var referenceItem in target.Items.Where(x => x.Item != null))
            {
                // Only items found under a Control item whose name matches this control's name,
                // ignoring case, are rewritten.
                if (IsChildOf(referenceItem.Item, ReferenceType.Control, control.Name))
                {
                    var isUpdateTriggered = false;
                    // Written only when the caller changed the value: with an original Guid G1 set
                    // to G2 on the Ref, PrevGuid is G1 and the item gets G2; an untouched Ref
                    // still has PrevGuid = Guid.Empty and is left alone.
                    if (referenceItem.GuidReference != null && source.PrevGuid != Guid.Empty && source.Guid != Guid.Empty)
                    {
                        referenceItem.GuidReference.Value = source.Guid;
                        isUpdateTriggered = true;
                    }
                    if (referenceItem.NameReference != null && !String.IsNullOrEmpty(source.PrevName) && !String.IsNullOrEmpty(source.Name))
                    {
                        referenceItem.NameReference.Value = source.Name;
                        isUpdateTriggered = true;
                    }
                    if (referenceItem.DisplayNameReference != null && !String.IsNullOrEmpty(source.PrevDisplayName) && !String.IsNullOrEmpty(source.DisplayName))
                    {
                        referenceItem.DisplayNameReference.Value = source.DisplayName;
                        isUpdateTriggered = true;
                    }

                    if (isUpdateTriggered)
                    {
                        // The item content is refreshed first, then the nearest ControlProperty
                        // above the item is reported as changed.
                        UpdatePropertyContent(referenceItem.Item);
                        var parentProperty = GetParentProperty(referenceItem.Item);
                        if (parentProperty != null)
                        {
                            updatedProperties.Add(parentProperty);
                        }
                    }
                }
            }

            foreach (var srcChild in source.Children)
            {
                // A child Ref with neither a previous Guid nor a previous Name matches nothing, so
                // its subtree is not visited.
                var child = FindWithUpdated(target.Children, srcChild);
                if (child != null)
                {
                    // The same tracked set is passed down, so a reference is handled once across
                    // the whole pass.
                    ApplyChanges(control, child, srcChild, tracked).ToList().ForEach(x =>
                    {
                        updatedProperties.Add(x);
                    });
                }
            }

            return updatedProperties.ToList();
        }

        /// <summary>
        /// Determines whether Item is a child of the specificied Item type and parent Item name
        /// </summary>
        /// <param name="childItem">Child</param>
        /// <param name="parentRefType">Parent type for filter</param>
        /// <param name="parentName">Parent Item name</param>
        /// <returns>True if found the parent otherwise false</returns>
        private bool IsChildOf(Item childItem, ReferenceType parentRefType, string parentName)
        {
            if (childItem == null)
            {
                throw new ArgumentNullException("childItem");
            }
            if (parentRefType == null)
            {
                throw new ArgumentNullException("parentRefType");
            }

            // The walk starts at the parent, not the item itself, and continues to the root.
            var parent = childItem.Parent;
            while (parent != null)
            {
                // Type must match exactly; the name is compared ignoring case.
                if (parent.ReferenceType == parentRefType && string.Equals(parent.Name, parentName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                parent = parent.Parent;
            }
            return false;
        }

        /// <summary>
        /// Get closest parent as Property
        /// </summary>
        /// <param name="childItem"></param>
        /// <returns></returns>
        private Property GetParentProperty(Item childItem)
        {
            Property property = null;
            // Unlike IsChildOf, the walk includes the item itself.
            var parent = childItem;
            while (parent != null)
            {
                if (parent.ReferenceType == ReferenceType.ControlProperty)
                {
                    // Returns null if the first ControlProperty item's Target is not a Property;
                    // the walk does not continue past it.
                    property = parent.Target as Property;
                    break;
                }
                parent = parent.Parent;
            }
            return property;
        }

        /// <summary>
        /// Update parent property's content
        /// </summary>
        /// <param name="item"></param>
        private void UpdatePropertyContent(Item item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            Property property = null;
            var current = item;
            // The search goes by Target type rather than ReferenceType, so it can stop at a
            // different item than GetParentProperty.
            while (current != null)
            {
                property = current.Target as Property;
                if (property != null)
                {
                    break;
                }
                current = current.Parent;
            }
            if (property != null)
            {
                // The content is set on the item that holds the property, not on the starting
                // item.
                SfAnalyzer.SetItemContent(current);
            }
        }

        /// <summary>
        /// Write PropertyCollection in XML
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        internal static string WritePropertiesToXml(PropertyCollection properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }
            var builder = new StringBuilder();
            // The writer is disposed before the builder is read, so all buffered output is in the
            // string.
            using (var writer = XmlHelper.CreateXmlWriter(builder))
            {
                // An empty collection still gives an empty Properties element.
                writer.WriteStartElement("Properties");
                properties.WriteXml(writer);
                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Find a Reference wher PrevName or PrevGuid matches with Name or Guid
        /// </summary>
        /// <param name="targetReferences"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        private Reference FindWithUpdated(ReferenceCollection targetReferences, Ref source)
        {
            if (targetReferences == null)
            {
                throw new ArgumentNullException("targetReferences");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // A Ref with no recorded previous Guid or Name was not renamed, so nothing is looked
            // up.
            if (source.PrevGuid == Guid.Empty && String.IsNullOrEmpty(source.PrevName))
            {
                return null;
            }
            // Example: a Ref of type "Control" with PrevGuid G1 matches the first reference of
            // that type, ignoring case, whose Guid is G1 or whose Name equals PrevName.
            return targetReferences.Where(x => String.Equals((string)x.ReferenceType, source.ReferenceType, StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault(x => (source.PrevGuid != Guid.Empty && x.Guid == source.PrevGuid) || (String.Equals(x.Name, source.PrevName, StringComparison.InvariantCultureIgnoreCase)));
        }
        #endregion
        #region interface

        /// <summary>
        /// Initialize proxy
        /// </summary>
        /// <param name="controlTypeExplorerAx"></param>
        /// <param name="controlAnalyzerProviderType"></param>
        internal void Initialize(byte[] controlTypeExplorerAx, Type controlAnalyzerProviderType)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (controlTypeExplorerAx == null || controlTypeExplorerAx.Length == 0)
            {
                // An empty archive is rejected before any state changes.
                throw new ArgumentOutOfRangeException("controlTypeExplorerAx");
            }

            UpdateControlTypes(controlTypeExplorerAx);

            if (controlAnalyzerProviderType != null)
            {
                // Activator needs a parameterless constructor; a type that does not implement
                // IControlAnalyzerProvider leaves the provider null.
                _controlAnalyzerProvider = Activator.CreateInstance(controlAnalyzerProviderType) as IControlAnalyzerProvider;
            }
        }

        /// <summary>
        /// UpdateControlTypes
        /// </summary>
        /// <param name="controlTypeExplorerAx"></param>
        internal void UpdateControlTypes(byte[] controlTypeExplorerAx)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (controlTypeExplorerAx == null || controlTypeExplorerAx.Length == 0)
            {
                throw new ArgumentOutOfRangeException("controlTypeExplorerAx");
            }

            // A new explorer is built each time rather than reloading the old one.
            _controlTypeExplorer = new ControlTypeExplorer();
            _controlTypeExplorer.Load(new SourceCode.Serialization.ArchiveX(controlTypeExplorerAx));
            _controlTypesUpdated = true;
        }

        /// <summary>
        /// Get references found in this custom control
        /// </summary>
        /// <param name="viewXml">View XML</param>
        /// <param name="controlGuid">Control Guid</param>
        /// <returns></returns>
        internal List<Ref> GetReferences(string viewXml, Guid controlGuid)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (String.IsNullOrEmpty(viewXml))
            {
                throw new ArgumentOutOfRangeException("viewXml");
            }
            if (controlGuid == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("controlGuid");
            }

            // Each call parses a new View, so edits made to an earlier parse of the same control
            // are not seen here.
            var view = new View(viewXml);
            var control = view.Controls[controlGuid];
            // A Guid absent from the view is reported against viewXml, as the XML does not contain
            // the control.
            if (control == null)
            {
                throw new ArgumentOutOfRangeException("viewXml");
            }
            // Replaces any control stored earlier for this Guid; ApplyChanges will use this one.
            _controls[control.Guid] = control;
            ReferenceCollection cached;
            if (_controlReferences.TryGetValue(control.Guid, out cached))
            {
                _controlReferences.Remove(control.Guid);
                // The removed collection is disposed here because nothing else holds it once it
                // leaves the cache.
                cached?.Dispose();
            }
            var references = GetReferences(control);

            // The returned Refs carry empty previous values; the caller records changes by setting
            // Guid, Name or DisplayName before calling ApplyChanges.
            return ToRefs(references);
        }

        /// <summary>
        /// Applies the changes back to references, returns updated properties
        /// </summary>
        /// <param name="controlGuid">Control Guid</param>
        /// <param name="updatedRef">Updated Reference</param>
        /// <returns></returns>
        internal string ApplyChanges(Guid controlGuid, Ref updatedRef)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (controlGuid == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("controlGuid");
            }
            if (updatedRef == null)
            {
                throw new ArgumentNullException("updatedRef");
            }

            Control control;
            // GetReferences(string, Guid) must run first for this Guid.
            if (!_controls.TryGetValue(controlGuid, out control))
            {
                throw new InvalidOperationException(String.Format("Control not found. Execute {0}() first", "GetReferences"));
            }
            // Comes from the cache, so edits change the same in-memory objects as earlier
            // ApplyChanges calls on this control.
            var references = GetReferences(control);
            // The top-level Ref is matched only among top-level references; deeper levels are
            // matched during the recursion.
            var targetReference = FindWithUpdated(references, updatedRef);

            // Changed properties are cloned into a collection owned by a new, empty Control; when
            // nothing matches, the XML holds only an empty Properties element.
            var updatedProperties = new PropertyCollection(new Control());
            if (targetReference != null)
            {
                ApplyChanges(control, targetReference, updatedRef).ForEach(x =>
                {
                    updatedProperties.Add(x.Clone<Property>());
                });
            }

            return WritePropertiesToXml(updatedProperties);
        }
        #endregion

        #endregion
        #region IDisposable Members

        protected void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (_analyzer != null)
                {
                    _analyzer.Dispose();
                    _analyzer = null;
                }
                if (_sfAnalyzer != null)
                {
                    _sfAnalyzer.Dispose();
                    _sfAnalyzer = null;
                }
                if (_controlReferences != null)
                {
                    // Cached reference collections are disposed before their fields are nulled.
                    _controlReferences.Values.Where(x => x != null).ToList().ForEach(x => x.Dispose());
                    _controlReferences = null;
                }
                if (_controls != null)
                {
                    // Views of stored controls are disposed unless they already are.
                    _controls.Values.Where(x => x?.View != null && !x.View.IsDisposed).Select(x => x.View).ToList().ForEach(x => x.Dispose());
                    _controls = null;
                }
                _controlTypeExplorer = null;
                _controlAnalyzerProvider = null;
                _controlTypesUpdated = false;
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Reference Data structure for data binding the ReferenceCollection
    /// </summary>
    [Serializable]
    class Ref
    {
        #region Members
        private Guid _guid;
        private string _name;
        private string _displayName;
        #endregion
        #region Accessors
        public string ReferenceType { get; set; }
        /// <summary>
        /// Changes only through the Guid setter and holds the value from before the last real
        /// change.
        /// </summary>
        public Guid PrevGuid { get; private set; }
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                if (_guid != value)
                {
                    // Example: Guid G1 set to G2 leaves PrevGuid = G1; setting G2 again changes
                    // nothing.
                    PrevGuid = _guid;
                }
                _guid = value;
            }
        }
        public string PrevName { get; private set; }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The comparison ignores case, so renaming "abc" to "ABC" updates Name but leaves
                // PrevName as it was.
                if (!String.Equals(_name, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    PrevName = _name;
                }
                _name = value;
            }
        }
        /// <summary>
        /// Unlike PrevGuid and PrevName, this one can also be set directly.
        /// </summary>
        public string PrevDisplayName { get; set; }
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (!String.Equals(_displayName, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    PrevDisplayName = _displayName;
                }
                _displayName = value;
            }
        }

        /// <summary>
        /// Starts empty so ToRefs can fill it without replacing the list.
        /// </summary>
        public List<Ref> Children { get; set; } = new List<Ref>();
        #endregion
    }
}
