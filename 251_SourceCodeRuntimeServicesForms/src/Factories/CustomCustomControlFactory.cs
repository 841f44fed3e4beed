/*
 * Finds SmartObject references held in a custom control's properties by handing the control to an
 * analyzer that runs in a separate AppDomain. It then either records those references in an item
 * result or rewrites them from a complex type. The ControlAnalyzerProxy property creates that
 * domain on first use, seeds the analyzer with a serialized snapshot of the session's control type
 * explorer, and keeps the result, even a null one. Generate and ApplyChanges both wrap a clone of
 * the control in a fresh View, send its XML to the analyzer and act only on Object references.
 * ApplyChanges then asks the analyzer to rewrite each matched reference and copies the returned
 * property values back onto the original control. Dispose unloads the domain and releases every
 * held reference.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.IO;
    using System.Security;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.Forms.CustomControls;
    using SourceCode.Serialization;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;
    using ApiVersion = SourceCode.Forms.Management.ApiVersion;
    using Design = SourceCode.Forms.Utilities.Design;
    using FileInfo = System.IO.FileInfo;
    using XmlHelper = SourceCode.Forms.Authoring.XmlHelper;

    /// <summary>
    /// Factory for CustomCustomControl.
    /// </summary>
    internal class CustomCustomControlFactory : ICustomControlFactory, IDisposable
    {
        /// <summary>
        /// Session source for control type definitions and the control type explorer; required by
        /// the constructor and cleared on dispose.
        /// </summary>
        private IFormsSessionData _formsSessionData;
        /// <summary>
        /// Resolves SmartObject, method and property references during generation and matches them
        /// by value during ApplyChanges.
        /// </summary>
        private IFormsFindReference _findReference;
        /// <summary>
        /// May be null; every log call uses a null-conditional, so logging is optional.
        /// </summary>
        private ILogger _logger;
        private bool _disposed;

        /// <summary>
        /// Set after the first read of ControlAnalyzerProxy whether or not setup succeeded, so a
        /// failed setup is not retried and later reads keep returning null.
        /// </summary>
        private bool _appDomainInitialized;
        /// <summary>
        /// Owned by this factory and unloaded in Dispose.
        /// </summary>
        private AppDomain _appDomain;
        private ControlAnalyzerProxy _controlAnalyzerProxy;

        /// <summary>
        /// Gets or sets control analyzer provider type
        /// </summary>
        internal Type ControlAnalyzerProviderType { get; set; }

        /// <summary>
        /// Builds the analyzer domain on first read; callers must check for null because setup
        /// exceptions are logged and swallowed.
        /// </summary>
        private ControlAnalyzerProxy ControlAnalyzerProxy
        {
            get
            {
                if (!_appDomainInitialized)
                {
                    try
                    {
                        // The child domain must be able to load from the directory holding this
                        // assembly; an empty Location gives no directory and ends setup with
                        // FileNotFoundException.
                        Assembly coreAssembly = Assembly.GetExecutingAssembly();
                        string path = coreAssembly.Location;
                        string assemblyPath = null;
                        if (!string.IsNullOrEmpty(path))
                        {
                            var fileInfo = new FileInfo(path);
                            assemblyPath = fileInfo.Directory?.FullName;
                        }

                        if (string.IsNullOrEmpty(assemblyPath))
                        {
                            throw new FileNotFoundException(coreAssembly.FullName);
                        }

                        var setupInformation = AppDomain.CurrentDomain.SetupInformation;
                        // The comparison ignores case, so a directory differing only in letter
                        // case from the application base counts as the same and PrivateBinPath is
                        // left alone; otherwise that directory is added so the child domain can
                        // probe it.
                        if (!string.Equals(setupInformation.ApplicationBase, assemblyPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            setupInformation.PrivateBinPath = assemblyPath;
                        }

                        // A new Guid in the name keeps each factory's domain distinct.
                        _appDomain = AppDomain.CreateDomain(
                            $@"{nameof(CustomCustomControlFactory)}_{Guid.NewGuid()}",
                            null,
                            setupInformation);

                        // Lets the child domain satisfy load requests from assemblies it already
                        // has loaded.
                        _appDomain.AssemblyResolve += CustomCustomControlFactory.ResolveAssembly;

                        var proxyType = typeof(ControlAnalyzerProxy);
                        // Creates the analyzer inside the child domain; calls on the returned
                        // object run there.
                        _controlAnalyzerProxy = (ControlAnalyzerProxy)_appDomain.CreateInstanceAndUnwrap(proxyType.Assembly.FullName, proxyType.FullName);

                        // Initialize receives the explorer snapshot as bytes together with
                        // ControlAnalyzerProviderType, so that property should be assigned before
                        // the first read of the proxy.
                        byte[] controlTypeExplorerAx = this.GetControlTypeExplorerAx();
                        _controlAnalyzerProxy.Initialize(controlTypeExplorerAx, this.ControlAnalyzerProviderType);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogExceptionInfo(ex);
                    }

                    _appDomainInitialized = true;
                    if (_controlAnalyzerProxy != null)
                    {
                        // This step is outside the try, so its exceptions reach the caller. On
                        // first use the snapshot can be serialized twice: once for Initialize and
                        // once here.
                        if (_formsSessionData.IsControlTypesCached() == false)
                        {
                            var controlTypeExplorerAx = this.GetControlTypeExplorerAx();
                            _controlAnalyzerProxy.UpdateControlTypes(controlTypeExplorerAx);
                        }
                    }
                }

                return _controlAnalyzerProxy;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCustomControlFactory"/> class.
        /// </summary>
        /// <param name="formsSessionData">The forms session data.</param>
        /// <param name="formsFindReference">The forms find reference.</param>
        /// <param name="logger">The logger</param>
        internal CustomCustomControlFactory(IFormsSessionData formsSessionData, IFormsFindReference formsFindReference, ILogger logger)
        {
            // The logger is the only optional dependency; the other two are required.
            if (formsSessionData == null)
            {
                throw new ArgumentNullException(nameof(formsSessionData));
            }

            if (formsFindReference == null)
            {
                throw new ArgumentNullException(nameof(formsFindReference));
            }

            _formsSessionData = formsSessionData;
            _findReference = formsFindReference;
            _logger = logger;
        }

        /// <summary>
        /// Generates the control.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="options">The get options.</param>
        /// <param name="itemResult">The item result.</param>
        public void Generate(Control instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }
            if (instance == null) { throw new ArgumentNullException(nameof(instance)); }

            // Controls whose type is unknown to the session or has no analyzer name are skipped,
            // leaving itemResult untouched.
            if (string.IsNullOrEmpty(_formsSessionData.GetControlType(instance.Type)?.AnalyzerFullName))
            {
                return;
            }

            try
            {
                // This read may build the domain; a null proxy means setup failed and nothing is
                // generated.
                if (this.ControlAnalyzerProxy != null)
                {
                    // The clone goes into a throwaway View so the analyzer receives view XML
                    // holding just this control, found again by the clone's Guid; the original is
                    // never added to a view.
                    var clone = instance.Clone<Control>();
                    var view = new View();
                    view.Controls.Add(clone);
                    foreach (Ref smoRef in this.ControlAnalyzerProxy.GetReferences(view.ToXml(), clone.Guid))
                    {
                        // Only top-level Object references are handled here; their method and
                        // property children are processed inside GenerateSmartObjectReference.
                        if (smoRef.ReferenceType == Design.ReferenceType.Object)
                        {
                            this.GenerateSmartObjectReference(smoRef, options, ref itemResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so itemResult may keep references added
                // before the failure.
                _logger?.LogExceptionInfo(ex);
            }
        }

        /// <summary>
        /// Applies the changes.
        /// </summary>
        /// <param name="rootComplexType">Type of the root complex.</param>
        /// <param name="instance">The instance.</param>
        public void ApplyChanges(ComplexType rootComplexType, Control instance)
        {
            if (_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }
            if (rootComplexType == null) { throw new ArgumentNullException(nameof(rootComplexType)); }
            if (instance == null) { throw new ArgumentNullException(nameof(instance)); }

            // Same analyzer-name gate as Generate: no analyzer means the control is left
            // unchanged.
            if (string.IsNullOrEmpty(_formsSessionData.GetControlType(instance.Type)?.AnalyzerFullName))
            {
                return;
            }

            // This read is outside the try, so an exception from the getter's cache-refresh step
            // reaches the caller.
            if (this.ControlAnalyzerProxy != null)
            {
                try
                {
                    var clone = instance.Clone<Control>();
                    var view = new View();
                    view.Controls.Add(clone);
                    foreach (Ref smoRef in this.ControlAnalyzerProxy.GetReferences(view.ToXml(), clone.Guid))
                    {
                        // Reset for each reference; only Object references that matched a
                        // reference in rootComplexType are sent back to the analyzer.
                        bool hasChanges = false;
                        if (smoRef.ReferenceType == Design.ReferenceType.Object)
                        {
                            this.UpdateSmartObjectReference(rootComplexType, instance, smoRef, out hasChanges);
                        }

                        if (hasChanges)
                        {
                            // The analyzer rewrites the clone's reference and returns property
                            // XML; an empty string means there is nothing to copy.
                            string attributeXml = this.ControlAnalyzerProxy.ApplyChanges(clone.Guid, smoRef);
                            if (!string.IsNullOrEmpty(attributeXml))
                            {
                                var properties = CustomCustomControlFactory.LoadPropertiesFromXml(attributeXml);
                                foreach (SourceCode.Forms.Authoring.Property prop in properties)
                                {
                                    // Values are copied onto the original instance, not the clone;
                                    // returned properties the instance lacks are ignored.
                                    var instanceProp = instance.Properties.Get(prop.Name);
                                    if (instanceProp != null)
                                    {
                                        instanceProp.Value = prop.Value;
                                        instanceProp.NameValue = prop.NameValue;
                                        instanceProp.DisplayValue = prop.DisplayValue;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops processing of the remaining references, but properties
                    // already copied stay changed.
                    _logger?.LogExceptionInfo(ex);
                }
            }
        }

        /// <summary>
        /// Resolve the assembly.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The assembly resolve event args.</param>
        /// <returns>The assembly.</returns>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Returns the first assembly already loaded in the requesting domain whose full or
            // simple name equals the requested name, or null when none matches.
            return ((AppDomain)sender)
                .GetAssemblies()
                .FirstOrDefault(x => x.FullName.Equals(args.Name) || x.GetName().Name.Equals(args.Name));
        }

        private byte[] GetControlTypeExplorerAx()
        {
            // Snapshot format: an ArchiveX tagged with the newest API version, filled by the
            // explorer's Save, finalized by Update, then trimmed to its written length.
            var ax = CustomCustomControlFactory.GetAx();
            var controlTypeExplorer = _formsSessionData.GetControlTypeExplorer();
            controlTypeExplorer.Save(ax);
            ax.Update();
            return CustomCustomControlFactory.GetData(ax);
        }

        private static ArchiveX GetAx()
        {
            // Picks the largest numeric member of ApiVersion. First throws if the enum has no
            // members, and in the default unchecked context the sbyte cast keeps only the low
            // byte.
            int version = Enum.GetValues(typeof(ApiVersion)).Cast<int>().OrderByDescending(x => x).First();
            var ax = new ArchiveX();
            ax.AddVersion((sbyte)version);
            return ax;
        }

        /// <summary>
        /// Copies the Position bytes of the ArchiveX into a new array.
        /// </summary>
        /// <param name="ax">The source.</param>
        /// <returns>A byte array containing the data.</returns>
        public static byte[] GetData(ArchiveX ax)
        {
            // Buffer may be larger than the written data, so only Position bytes are copied; for
            // example, Position 40 gives a 40-byte array and Position 0 an empty one.
            byte[] data = new byte[ax.Position];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Position);
            return data;
        }

        /// <summary>
        /// Load Property Collection from a string xml.
        /// </summary>
        /// <param name="propertyXml">The xml of the property collection.</param>
        internal static PropertyCollection LoadPropertiesFromXml(string propertyXml)
        {
            // Null or empty XML is rejected rather than returning an empty collection.
            if (string.IsNullOrEmpty(propertyXml)) { throw new ArgumentOutOfRangeException(nameof(propertyXml)); }

            // The collection needs an owning control, and a new unattached one serves.
            var properties = new PropertyCollection(new Control());
            using (var reader = XmlHelper.CreateXmlReader(propertyXml))
            {
                // If the reader cannot read a first node, the collection is returned empty.
                if (reader.Read())
                {
                    properties.ReadXml(reader);
                }
            }

            return properties;
        }

        /// <summary>
        /// Generate SmartObject reference.
        /// </summary>
        /// <param name="smoReference">The reference.</param>
        /// <param name="options">The generation options.</param>
        /// <param name="itemResult">The generation item result.</param>
        private void GenerateSmartObjectReference(Ref smoReference, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (smoReference == null)
            {
                throw new ArgumentNullException(nameof(smoReference));
            }

            if (smoReference.ReferenceType != Design.ReferenceType.Object)
            {
                throw new ArgumentOutOfRangeException(nameof(smoReference.ReferenceType));
            }

            // An empty Guid means the control holds no SmartObject, so nothing is added.
            if (smoReference.Guid != Guid.Empty)
            {
                // ConstructDummyIfNotFound is passed so that a SmartObject that can't be found
                // still gets a reference to record.
                PropertyRef smoReferenceRef = _findReference.FindReferenceSmartObject(smoReference.Guid, options, FindOptionFlags.ConstructDummyIfNotFound);
                if (smoReferenceRef != null)
                {
                    itemResult.AddReference(smoReferenceRef);

                    // Method and property lookups need the SmartObject's type, taken from the
                    // reference's parent chain; without it, the children are skipped.
                    var smoTypeRef = smoReferenceRef.FindParentTargetOfType<TypeRef>();
                    if (smoTypeRef != null)
                    {
                        // Process the children
                        foreach (Ref childRef in smoReference.Children)
                        {
                            // Unnamed children, and child types other than method or property, are
                            // ignored.
                            if (string.IsNullOrEmpty(childRef.Name) == false)
                            {
                                if (childRef.ReferenceType == Design.ReferenceType.ObjectMethod)
                                {
                                    var methodReferenceRef = _findReference.FindReferenceSmartObjectMethod(smoTypeRef, childRef.Name, options, FindOptionFlags.ConstructDummyIfNotFound);
                                    if (methodReferenceRef != null)
                                    {
                                        itemResult.AddReference(methodReferenceRef);
                                    }
                                }
                                else if (childRef.ReferenceType == Design.ReferenceType.ObjectProperty)
                                {
                                    var propertyReferenceRef = _findReference.FindReferenceSmartObjectProperty(smoTypeRef, childRef.Name, null, options, FindOptionFlags.ConstructDummyIfNotFound);
                                    if (propertyReferenceRef != null)
                                    {
                                        itemResult.AddReference(propertyReferenceRef);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update SmartObject reference.
        /// </summary>
        /// <param name="rootComplexType">The root complex type.</param>
        /// <param name="control">The control.</param>
        /// <param name="smoReference">The smart object reference.</param>
        /// <param name="hasChanges">The has changes out parameter.</param>
        private void UpdateSmartObjectReference(ComplexType rootComplexType, Control control, Ref smoReference, out bool hasChanges)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (smoReference == null)
            {
                throw new ArgumentNullException(nameof(smoReference));
            }

            if (smoReference.ReferenceType != Design.ReferenceType.Object)
            {
                throw new ArgumentOutOfRangeException(nameof(smoReference.ReferenceType));
            }

            // Stays false when rootComplexType has no reference whose value is the current Guid,
            // which tells ApplyChanges to skip the analyzer.
            hasChanges = false;
            PropertyRef smoReferenceRef = _findReference.FindReferenceSmartObjectByValue(rootComplexType.References, smoReference.Guid);

            if (smoReferenceRef != null)
            {
                hasChanges = true;
                // The Ref is rewritten in place with the target's Guid, name and display name.
                smoReference.Guid = (Guid)smoReferenceRef.GetValue<Guid>();
                smoReference.Name = smoReferenceRef.GetTargetName();
                smoReference.DisplayName = smoReferenceRef.GetTargetDisplayName();

                // Process the children
                foreach (Ref childRef in smoReference.Children)
                {
                    if (childRef.ReferenceType == Design.ReferenceType.ObjectProperty)
                    {
                        // Uses smoReference.Guid after it was updated above, so children are
                        // matched under the new SmartObject; moving this before that update would
                        // search under the old one. Method children are left unchanged.
                        PropertyRef childReferenceRef = _findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, childRef.Name, null, smoReference.Guid);
                        if (childReferenceRef != null)
                        {
                            childRef.Guid = (Guid)childReferenceRef.GetValue<Guid>();
                            childRef.Name = childReferenceRef.GetTargetName();
                            childRef.DisplayName = childReferenceRef.GetTargetDisplayName();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">Indicates whether dispose was called explicitly.</param>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Each release step has its own try, so a failure in one still lets the domain be
                // unloaded and the references cleared.
                if (_controlAnalyzerProxy != null)
                {
                    try
                    {
                        _controlAnalyzerProxy.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogExceptionInfo(ex);
                    }

                    _controlAnalyzerProxy = null;
                }

                if (_appDomain != null)
                {
                    try
                    {
                        _appDomain.AssemblyResolve -= CustomCustomControlFactory.ResolveAssembly;
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogExceptionInfo(ex);
                    }

                    try
                    {
                        // Unloading the domain discards the analyzer and the assemblies loaded
                        // there.
                        AppDomain.Unload(_appDomain);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogExceptionInfo(ex);
                    }

                    _appDomain = null;
                }

                // Reset along with the domain fields; _disposed still makes Generate and
                // ApplyChanges throw afterward.
                _appDomainInitialized = false;

                // release references
                _formsSessionData = null;
                _findReference = null;
                _logger = null;

                // Makes repeated Dispose calls no-ops.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Releases the domain and references, then suppresses finalization for this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
