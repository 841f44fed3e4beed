/*
 * Supplies an upgrade process with view and form definitions, SmartObject complex types and
 * control type descriptions, found mainly by querying a model and remembered per instance. Every
 * lookup funnels into GetComplexTypes, which asks the model once for the complex types of a
 * namespace/type pair and caches the list. GetComplexType then picks the entry whose Guid property
 * matches. GetDefinition turns a match into definition text through the definition provider and
 * falls back to the forms session data for forms and views. Results are cached even when null, so
 * a failed lookup is not retried, and Dispose only drops references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Forms.Design.Upgrading;
using SourceCode.Forms.Management;
using SourceCode.Serialization;
using Tuple = System.Tuple<string, string, string>;

namespace SourceCode.Runtime.Services.Forms
{
    internal class UpgradeInfoProvider : IInfoProvider, IDisposable
    {
        private IModel _model;
        private IDefinitionProvider _definitionProvider;
        private IFormsSessionData _formsSessionData;
        /// <summary>
        /// Holds complex-type lists per (namespace, type name, base namespace) triple. System.Tuple
        /// compares by value, so a newly built tuple finds an earlier entry.
        /// </summary>
        private Dictionary<Tuple, List<ComplexType>> _ctCache;
        /// <summary>
        /// Holds definition text keyed by guid alone, shared by view and form lookups. Entries may
        /// be null.
        /// </summary>
        private Dictionary<Guid, string> _definitions;
        private Dictionary<Guid, ComplexType> _smartObjectComplexTypes;
        /// <summary>
        /// Created on the first GetControlType call with case-insensitive keys, so "Button" and
        /// "button" share one entry.
        /// </summary>
        private Dictionary<string, ControlTypeInfo> _controlTypes;

        /// <summary>
        /// Creates only the two dictionaries that are used without null checks; the other caches
        /// are built on first use.
        /// </summary>
        private UpgradeInfoProvider()
        {
            _definitions = new Dictionary<Guid, string>();
            _smartObjectComplexTypes = new Dictionary<Guid, ComplexType>();
        }

        /// <summary>
        /// Rejects null for each dependency before storing it, so later lookups call them without
        /// checks.
        /// </summary>
        public UpgradeInfoProvider(IModel model, IDefinitionProvider definitionProvider, IFormsSessionData formsSessionData) : this()
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (definitionProvider == null)
                throw new ArgumentNullException("definitionProvider");

            if (formsSessionData == null)
                throw new ArgumentNullException("formsSessionData");

            _model = model;
            _definitionProvider = definitionProvider;
            _formsSessionData = formsSessionData;
        }

        #region IInfoProvider implementation

        public string GetViewDefinition(Guid guid)
        {
            return GetDefinition(guid, "urn:SourceCode/SmartForms/View", "View", "urn:SourceCode/SmartForms");
        }

        public string GetFormDefinition(Guid guid)
        {
            return GetDefinition(guid, "urn:SourceCode/SmartForms/Form", "Form", "urn:SourceCode/SmartForms");
        }

        public ComplexType GetSmartObjectComplexType(Guid guid)
        {
            ComplexType complexType;

            // Caches the result even when GetComplexType returns null, so an unknown guid is
            // searched only once.
            if (!_smartObjectComplexTypes.TryGetValue(guid, out complexType))
            {
                complexType = GetComplexType(guid, "urn:SourceCode/SmartObjects/SmartObject", "SmartObject", "urn:SourceCode/SmartObjects");

                _smartObjectComplexTypes[guid] = complexType;
            }

            return complexType;
        }

        public ControlTypeInfo GetControlType(string name)
        {
            // Null or empty names are rejected with ArgumentOutOfRangeException rather than
            // ArgumentNullException.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentOutOfRangeException("name");

            if (_controlTypes == null)
                _controlTypes = new Dictionary<string, ControlTypeInfo>(StringComparer.OrdinalIgnoreCase);

            ControlTypeInfo controlTypeInfo;

            if (!_controlTypes.TryGetValue(name, out controlTypeInfo))
            {
                // Matches the control name case-insensitively against the cached list of control
                // complex types and takes the first hit.
                ComplexType ct = GetComplexTypes("urn:SourceCode/SmartForms/Control", "Control", "urn:SourceCode/SmartForms").FirstOrDefault(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (ct != null && ct.Definition != null)
                {
                    using (var s = ct.Definition.OpenRead())
                    {
                        // Reads the definition stream whole into bytes and loads them as an
                        // archive. A result that is empty or not a byte array leaves the info
                        // null.
                        byte[] buffer = s.ConvertToByteArray() as byte[];
                        if (buffer != null && buffer.Length > 0)
                        {
                            ArchiveX archive = new ArchiveX(buffer);
                            controlTypeInfo = new ControlTypeInfo();
                            controlTypeInfo.Load(archive);
                        }
                    }
                }
            }

            // Stored even when null, so a missing or empty control is not looked up again.
            _controlTypes[name] = controlTypeInfo;

            return controlTypeInfo;
        }

        #endregion

        #region GetDefinition

        private string GetDefinition(Guid guid, string ns, string typeRefName, string baseNs)
        {
            string definition;

            if (!_definitions.TryGetValue(guid, out definition))
            {
                ComplexType complexType = GetComplexType(guid, ns, typeRefName, baseNs);

                if (complexType != null)
                    definition = _definitionProvider.GetDefinition(complexType);

                // Falls back only when no complex type matched or the provider returned null.
                // Namespaces other than form and view keep the null.
                if (definition == null)
                {
                    // The forms session data is used when the model holds no definition.
                    if (String.Equals(ns, "urn:SourceCode/SmartForms/Form", StringComparison.OrdinalIgnoreCase))
                        definition = _formsSessionData.GetFormDefinition(guid, null, -1);
                    else if (String.Equals(ns, "urn:SourceCode/SmartForms/View", StringComparison.OrdinalIgnoreCase))
                        definition = _formsSessionData.GetViewDefinition(guid, null, -1);
                }

                // Null results are cached too, so a guid with no definition anywhere returns null
                // without another query.
                _definitions[guid] = definition;
            }

            return definition;
        }

        #endregion

        #region GetComplexType

        private ComplexType GetComplexType(Guid guid, string ns, string typeRefName, string baseNs)
        {
            foreach (ComplexType complexType in GetComplexTypes(ns, typeRefName, baseNs))
            {
                Guid ctGuid = GetGuid(complexType);

                // Types without a Guid property yield Guid.Empty and are skipped, so a request for
                // Guid.Empty never matches.
                if (ctGuid != Guid.Empty && ctGuid == guid)
                    return complexType;
            }

            return null;
        }

        private static Property GetGuidProperty(ComplexType complexType)
        {
            if (complexType == null)
                throw new ArgumentNullException("complexType");

            // Looks up the member named Guid inside the type's own child namespace.
            return complexType.GetMember<Property>("Guid", complexType.CreateChildNamespace());
        }

        private static Guid GetGuid(ComplexType complexType)
        {
            Property guidProperty = GetGuidProperty(complexType);
            if (guidProperty != null)
            {
                // Guid.Parse throws if the stored value is not a well-formed GUID, and the
                // exception reaches the caller.
                return Guid.Parse(guidProperty.GetValue());
            }

            return Guid.Empty;
        }

        #endregion

        #region GetComplexTypes

        private List<ComplexType> GetComplexTypes(string ns, string typeRefName, string baseNs)
        {
            if (_ctCache == null)
            {
                _ctCache = new Dictionary<Tuple, List<ComplexType>>();
            }

            List<ComplexType> ctList;

            if (!_ctCache.TryGetValue(new Tuple(ns, typeRefName, baseNs), out ctList))
            {
                ctList = new List<ComplexType>();

                // Queries with a wildcard name in ns and a nested type reference built from
                // typeRefName and baseNs. Each reference found is then resolved to model items by
                // its name and namespace.
                QueryItemOptions options = QueryItemOptions.Create(new TypeRef("*", ns, new TypeRef(typeRefName, baseNs)));
                foreach (TypedItemRefBase ctRef in _model.FindItems(options).Result)
                {
                    IEnumerable<ComplexType> complexTypes = _model.GetModelItemsByName<ComplexType>(ctRef.Name, ctRef.Namespace);
                    ctList.AddRange(complexTypes);
                }

                // The list is cached even when empty, so an empty query is not repeated.
                _ctCache[new Tuple(ns, typeRefName, baseNs)] = ctList;
            }

            return ctList;
        }

        #endregion

        #region Dispose

        /// <summary>Releases resources held by this object.</summary>
        public void Dispose()
        {
            // Only references are dropped; nothing is disposed here. A later call that reaches a
            // cleared field throws NullReferenceException.
            _model = null;
            _definitionProvider = null;
            _formsSessionData = null;
            _ctCache = null;
            _definitions = null;
            _smartObjectComplexTypes = null;
        }

        #endregion
    }
}
