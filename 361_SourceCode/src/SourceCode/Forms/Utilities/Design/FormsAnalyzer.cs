/*
 * Finds which forms and views among a requested set have errors and arranges them into a reference
 * tree. Analyze turns each Context into a Form, View or StyleProfile through a lazily created
 * FormsProviderInternal. It then hands the items to FormsAnalyzerInternal, which seeds one
 * Analyzer with the objects cached by AddToCache plus the supplied items and asks it which items
 * contain errors. Forms become root references with their broken views as children, and views not
 * reached from a form stay roots. The outer class owns both helpers and disposes them, and the
 * provider disposes every object it loaded along with itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Utilities.Design
{
    /// <summary>
    /// Class used internally by Designer to locate dependencies and analyze requests.
    /// </summary>
    internal class FormsAnalyzer : IDisposable
    {
        /// <summary>
        /// Both helpers are created on first use by their properties and can be replaced through
        /// the setters. Dispose disposes whichever of them exists.
        /// </summary>
        private IFormsProvider _formsProvider;
        private IFormsAnalyzer _formsAnalyzer;

        #region Properties

        /// <summary>
        /// The connection to CALRELIO.
        /// </summary>
        internal BaseAPIConnection Connection { get; }

        /// <summary>
        /// The provider used to retrieve the forms object from CALRELIO.
        /// </summary>
        internal IFormsProvider FormsProvider
        {
            get { return _formsProvider ?? (_formsProvider = new FormsProviderInternal(Connection)); }
            set { _formsProvider = value; }
        }

        /// <summary>
        /// The analyzer used to retrieve the relationships among all the supplied items.
        /// </summary>
        internal IFormsAnalyzer Analyzer
        {
            // The internal analyzer keeps a reference to this instance so it can read GuidLookup
            // and NameLookup when an analysis runs.
            get { return _formsAnalyzer ?? (_formsAnalyzer = new FormsAnalyzerInternal(this)); }
            set { _formsAnalyzer = value; }
        }

        /// <summary>
        /// Cache filled by AddToCache, keyed by the object's full type name paired with its Guid.
        /// NameLookup pairs the type name with Name instead.
        /// </summary>
        private IDictionary<Key<string, Guid>, object> GuidLookup { get; set; }

        private IDictionary<Key<string, string>, object> NameLookup { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs first from the connection constructor, so both caches are empty dictionaries rather
        /// than null.
        /// </summary>
        private FormsAnalyzer()
        {
            GuidLookup = new Dictionary<Key<string, Guid>, object>();
            NameLookup = new Dictionary<Key<string, string>, object>();
        }

        internal FormsAnalyzer(BaseAPIConnection connection) : this()
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            Connection = connection;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Analyzes the specified contexts.
        /// </summary>
        /// <param name="contexts">The contexts retrieved from Forms Management API that the analysis will be based from.</param>
        /// <returns>The collection of references that contains the dependencies and relationships among the contexts specified.</returns>
        internal ReferenceCollection Analyze(IEnumerable<Context> contexts)
        {
            if (contexts == null)
            {
                throw new ArgumentNullException("contexts");
            }

            ReferenceCollection result = new ReferenceCollection();
            // Contexts that resolve to null, such as a form whose definition comes back empty, are
            // dropped here.
            HashSet<IBaseNamedObject> items = new HashSet<IBaseNamedObject>();

            foreach (Context context in contexts)
            {
                IBaseNamedObject item = FormsProvider.GetItem(context);

                if (item != null)
                {
                    items.Add(item);
                }
            }

            // With nothing to analyze, an empty collection is returned and the Analyzer property
            // is never touched, so FormsAnalyzerInternal is not created.
            if (items.Count == 0)
            {
                return result;
            }

            result = Analyzer.Analyze(items);

            return result;
        }

        /// <summary>
        /// Entries are indexed, not added, so a later item with the same type and Guid or name
        /// replaces the earlier one. The cache persists across Analyze calls and is copied into the
        /// Analyzer on each call.
        /// </summary>
        internal void AddToCache(IEnumerable<IBaseNamedObject> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (IBaseNamedObject item in items)
            {
                Type type = item.GetType();

                GuidLookup[new Key<string, Guid>(type.FullName, item.Guid)] = item;
                NameLookup[new Key<string, string>(type.FullName, item.Name)] = item;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the provider first, which also disposes each Form, View and StyleProfile it
        /// loaded, then the internal analyzer. The caches are dropped by setting them to null.
        /// </summary>
        public void Dispose()
        {
            if (_formsProvider != null)
            {
                _formsProvider.Dispose();
                _formsProvider = null;
            }

            if (_formsAnalyzer != null)
            {
                _formsAnalyzer.Dispose();
                _formsAnalyzer = null;
            }

            GuidLookup = null;
            NameLookup = null;
        }

        #endregion

        /// <summary>
        /// An implementation of IFormsProvider.
        /// </summary>
        internal class FormsProviderInternal : IFormsProvider
        {
            private readonly BaseAPIConnection _connection;
            private FormsManager _formsManager;
            /// <summary>
            /// Each object that GetItem creates is remembered here so Dispose can dispose it. The
            /// caller receives the object but does not own it.
            /// </summary>
            private HashSet<IDisposable> _loaded;

            #region Properties

            private FormsManager FormsManager
            {
                get
                {
                    if (_formsManager == null)
                    {
                        // Created on first request and shares the connection given to the
                        // constructor.
                        _formsManager = new FormsManager {Connection = _connection};
                    }

                    return _formsManager;
                }
            }

            #endregion

            #region Constructors

            internal FormsProviderInternal(BaseAPIConnection connection)
            {
                if (connection == null)
                {
                    throw new ArgumentNullException("connection");
                }

                _connection = connection;
                _loaded = new HashSet<IDisposable>();
            }

            #endregion

            /// <summary>
            /// Retrieves the form/view specified by the context.
            /// </summary>
            /// <param name="context">The context to derive the request from.</param>
            /// <returns>The form/view returned by Forms Management API.</returns>
            public IBaseNamedObject GetItem(Context context)
            {
                if (context == null)
                {
                    throw new ArgumentNullException("context");
                }

                switch (context.ContextType)
                {
                    case ContextType.Form:
                        // A null or empty definition leaves the switch through break, and GetItem
                        // returns null, which Analyze treats as nothing to analyze.
                        string xmlFormDefinition = FormsManager.GetFormDefinition(context.Guid);

                        if (!String.IsNullOrEmpty(xmlFormDefinition))
                        {
                            Form form = new Form(xmlFormDefinition);

                            _loaded.Add(form);

                            return form;
                        }
                        break;
                    case ContextType.View:
                        string xmlViewDefinition = FormsManager.GetViewDefinition(context.Guid);

                        if (!String.IsNullOrEmpty(xmlViewDefinition))
                        {
                            View view = new View(xmlViewDefinition);

                            _loaded.Add(view);

                            return view;
                        }
                        break;
                    case ContextType.StyleProfile:
                        StyleProfile styleProfile = new StyleProfile(FormsManager.GetStyleProfileDefinition(context.Guid), true);

                        if (styleProfile != null)
                        {
                            _loaded.Add(styleProfile);

                            return styleProfile;
                        }
                        break;
                    default:
                        // Any other context type fails with NotSupportedException carrying the
                        // type's name, so one unsupported context aborts the whole Analyze call.
                        throw new NotSupportedException(context.ContextType.ToString());
                }

                return null;
            }

            #region IDisposable

            public void Dispose()
            {
                if (_formsManager != null)
                {
                    _formsManager.Dispose();
                    _formsManager = null;
                }

                if (_loaded != null)
                {
                    foreach (IDisposable item in _loaded)
                    {
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// An implementation of IFormsAnalyzer.
        /// </summary>
        internal class FormsAnalyzerInternal : IFormsAnalyzer
        {
            private readonly FormsAnalyzer _formsAnalyzer;
            /// <summary>
            /// Built lazily from the outer connection and the globally enabled features, then
            /// reused for every Analyze call until Dispose.
            /// </summary>
            private Analyzer _analyzer;

            #region Properties

            internal Analyzer Analyzer
            {
                get
                {
                    if (_analyzer == null)
                    {
                        _analyzer = global::ConnectionClass.GetAnalyzer(_formsAnalyzer.Connection, global::SourceCode.Forms.Global.EnabledFeatures);
                    }

                    return _analyzer;
                }
            }

            #endregion

            #region Constructors

            internal FormsAnalyzerInternal(FormsAnalyzer formsAnalyzer)
            {
                if (formsAnalyzer == null)
                {
                    throw new ArgumentNullException("formsAnalyzer");
                }

                _formsAnalyzer = formsAnalyzer;
            }

            #endregion

            /// <summary>
            /// Works in three passes: copy the outer cache into the Analyzer's lookups, register
            /// each supplied item over those entries, then ask the Analyzer for errors. Items whose
            /// type Name is StyleProfile are neither registered nor checked. They are still passed
            /// to GetResults, where they produce no reference because they are neither Form nor
            /// View.
            /// </summary>
            public ReferenceCollection Analyze(IEnumerable<IBaseNamedObject> items)
            {
                Dictionary<Guid, IBaseNamedObject> itemsWithErrors = new Dictionary<Guid, IBaseNamedObject>();

                // Cached entries go in first, so a supplied item with the same key overrides the
                // cached copy.
                foreach (KeyValuePair<Key<string, Guid>, object> item in _formsAnalyzer.GuidLookup)
                {
                    this.Analyzer.GuidLookup[item.Key] = item.Value;
                }

                foreach (KeyValuePair<Key<string, string>, object> item in _formsAnalyzer.NameLookup)
                {
                    this.Analyzer.NameLookup[item.Key] = item.Value;
                }

                List<IBaseNamedObject> checkedItems = new List<IBaseNamedObject>();
                foreach (IBaseNamedObject item in items)
                {
                    Type type = item.GetType();
                    if (type.Name == "StyleProfile")
                        continue;
                    
                    this.Analyzer.GuidLookup[new Key<string, Guid>(type.FullName, item.Guid)] = item;
                    this.Analyzer.NameLookup[new Key<string, string>(type.FullName, item.Name)] = item;
                    checkedItems.Add(item);
                }

                foreach (IBaseNamedObject item in checkedItems)
                {
                    // Every item is registered in the lookups before any is checked, so an item
                    // can see itself and all the other supplied items.
                    if (this.Analyzer.ContainsErrors(item))
                    {
                        // Keyed by Guid so that GetResults can match the view Guids found in form
                        // area items.
                        itemsWithErrors[item.Guid] = item;
                    }
                }

                ReferenceCollection result;

                // If no item has errors, the result is an empty collection and no tree is built.
                if (itemsWithErrors.Count > 0)
                {
                    result = GetResults(items, itemsWithErrors);
                }
                else
                {
                    result = new ReferenceCollection();
                }

                return result;
            }

            /// <summary>
            /// Builds one root reference per Form or View in originalItems. Each starts at Invalid
            /// and is raised to Broken when its item has errors. Views with errors that a form
            /// places in its areas are attached under that form. Trace with items [V, F], where
            /// view V has errors and form F shows V: V first becomes a Broken root; at F that root
            /// is found, removed from the top level and added as F's child. With [F, V], the child
            /// is created fresh and V is marked processed, so its own turn is skipped.
            /// </summary>
            private ReferenceCollection GetResults(IEnumerable<IBaseNamedObject> originalItems, IDictionary<Guid, IBaseNamedObject> itemsWithErrors)
            {
                HashSet<IBaseNamedObject> itemsProcessed = new HashSet<IBaseNamedObject>();
                ReferenceCollection references = new ReferenceCollection();

                foreach (IBaseNamedObject item in originalItems)
                {
                    // Items already attached as a child of an earlier form are skipped so they do
                    // not appear twice.
                    if (!itemsProcessed.Contains(item))
                    {
                        itemsProcessed.Add(item);

                        // Auto-generate the references view from the forms.
                        if (item is Form)
                        {
                            Form form = (Form)item;
                            Reference parentReference = new Reference 
                            {
                                ReferenceType = ReferenceType.Form,
                                Guid = form.Guid,
                                Name = form.Name,
                                DisplayName = form.DisplayName,
                                ReferenceStatus = ReferenceStatus.Invalid
                            };

                            references.Add(parentReference);

                            // A form becomes Broken only for its own errors. Broken views inside
                            // it appear as children and leave the form's status alone.
                            if (itemsWithErrors.ContainsKey(form.Guid))
                            {
                                parentReference.ReferenceStatus = ReferenceStatus.Broken;
                            }

                            foreach (Panel panel in form.Panels)
                            {
                                foreach (Area area in panel.Areas)
                                {
                                    foreach (AreaItem areaItem in area.Items)
                                    {
                                        // Area items whose ViewGuid is Guid.Empty are ignored.
                                        if (areaItem.ViewGuid != Guid.Empty)
                                        {
                                            IBaseNamedObject viewWithErrors;

                                            if (itemsWithErrors.TryGetValue(areaItem.ViewGuid, out viewWithErrors))
                                            {
                                                Reference referenceFromRoot = null;

                                                // A view handled earlier in originalItems was added
                                                // as its own root. It is looked up among the
                                                // references so it can be moved under this form as
                                                // Broken instead of being duplicated.
                                                if (itemsProcessed.Contains(viewWithErrors))
                                                {
                                                    referenceFromRoot = references.FirstOrDefault(x => x.ReferenceType == ReferenceType.View && x.Guid == viewWithErrors.Guid);

                                                    if (referenceFromRoot != null)
                                                    {
                                                        references.Remove(referenceFromRoot);
                                                        referenceFromRoot.ReferenceStatus = ReferenceStatus.Broken;
                                                    }
                                                }

                                                // When no top-level reference for the view was
                                                // found, a fresh Broken child reference is made.
                                                if (referenceFromRoot == null)
                                                {
                                                    referenceFromRoot = new Reference
                                                    {
                                                        ReferenceType = ReferenceType.View,
                                                        Guid = viewWithErrors.Guid,
                                                        Name = viewWithErrors.Name,
                                                        DisplayName = viewWithErrors.DisplayName,
                                                        ReferenceStatus = ReferenceStatus.Broken
                                                    };
                                                }

                                                parentReference.Children.Add(referenceFromRoot);
                                                // Marking the view processed stops it from also
                                                // becoming a root when its own turn in originalItems
                                                // comes.
                                                itemsProcessed.Add(viewWithErrors);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        else if (item is View)
                        {
                            View view = (View) item;
                            Reference rootReference = new Reference
                            {
                                ReferenceType = ReferenceType.View,
                                Guid = view.Guid,
                                Name = view.Name,
                                DisplayName = view.DisplayName,
                                ReferenceStatus = ReferenceStatus.Invalid
                            };

                            references.Add(rootReference);

                            if (itemsWithErrors.ContainsKey(view.Guid))
                            {
                                rootReference.ReferenceStatus = ReferenceStatus.Broken;
                            }
                        }
                    }
                }

                // Invalid is the status each reference keeps when its item had no errors, and it
                // is what Filter receives here.
                references.Filter(new []{ReferenceStatus.Invalid});

                return references;
            }

            #region IDisposable

            /// <summary>
            /// Disposes the Analyzer only if it was ever created.
            /// </summary>
            public void Dispose()
            {
                if (_analyzer != null)
                {
                    _analyzer.Dispose();
                    _analyzer = null;
                }
            }

            #endregion
        }
    }
}
