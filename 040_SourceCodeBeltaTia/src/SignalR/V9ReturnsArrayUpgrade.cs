/*
 * Rewrites a saved workflow process's JSON so that SmartObject property references point into a
 * method's returns collection by internalId rather than by input or system name. Upgrade takes the
 * root object from the upgrade context and passes its JSON to UpgradeJson. UpgradeJson first edits
 * the typed K2Process for matching smart wizard events, then serializes it and edits the JSON tree
 * for SmartObject smart fields. Both passes send each property path through GetQuickPath, which
 * resolves it against the same ComponentController and may add a cloned return property.
 * Initialize must run before Upgrade because UpgradeJson reads the serializer settings it stores.
 */
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Interfaces.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Upgrade step tied to VersionManager.Version.V9 through the base constructor; it rewrites a
    /// root object's JSON only when UpgradeJson reports a change.
    /// </summary>
    internal class V9ReturnsArrayUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set to true by UpgradeJson once any matching wizard event, filter or list options
        /// section is found; no shown code sets it back to false, so it stays true for later calls
        /// on the same instance.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// Shared settings from Initialize; UpgradeJson adds a converter to their Converters list,
        /// so the change is visible to every other holder of the same settings object.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;

        public V9ReturnsArrayUpgrade() : base(VersionManager.Version.V9)
        {
        }

        /// <summary>
        /// Each argument is checked before any field is set, so a null argument leaves the instance
        /// uninitialized instead of half-initialized.
        /// </summary>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (jsonSerializerSettings == null)
            {
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            }

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// The data arguments are ignored and every call reports that an upgrade is required;
        /// IsValidUpgrade is the check that depends on the designer version.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// Strict comparison: a designer already at V9 or above gets false, so this step runs only
        /// for content saved by earlier versions.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int) VersionNumber;
        }

        /// <summary>
        /// Replaces rootObject.Json only when UpgradeJson set _upgraded; the OpenProject from the
        /// context is returned unchanged.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (context.OpenProject == null)
                throw new ArgumentNullException(nameof(context.OpenProject));
            if (context.RootObject == null)
                throw new ArgumentNullException(nameof(context.RootObject));

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            var updatedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);

            // If nothing matched, the root object keeps its original JSON text even though
            // UpgradeJson reserialized it.
            if (_upgraded == true)
            {
                rootObject.Json = updatedJson;
            }

            return openProject;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        /// <summary>
        /// First pass edits typed wizard events, second pass edits the serialized JSON; the result
        /// is compact JSON carrying the given object id.
        /// </summary>
        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            if (objectId == null)
            {
                throw new ArgumentNullException(nameof(objectId));
            }

            var updatedJson = json;
            // Checks by exact type so repeated calls add at most one converter of this kind.
            var variantDictionaryCollectionExists = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));
            if (!variantDictionaryCollectionExists)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            // One controller both loads the process and resolves references in GetQuickPath, so
            // any return property cloned there becomes part of this process before serialization.
            var controller = new ComponentController();
            var process = controller.LoadFromJson<K2Process>(json);
            foreach (var node in process.nodes)
            {
                foreach (var child in node.children)
                {
                    if (child is SmartWizardEvent smartWizardEvent)
                    {
                        var controlValues = ((SmartWizardConfiguration)smartWizardEvent.configuration).controlValues;

                        // Matches ids 3175 and 3176, the inclusive range 3100 to 3142, and
                        // anything from 9000 upward.
                        if (_wizardIdInfo.Contains(child.wizardId) || child.wizardId >= 9000 || (child.wizardId >= 3100 && child.wizardId <= 3142))
                        {
                            _upgraded = true;
                            var wizardDefinition = smartWizardEvent.wizardDefinition as SmartWizardDefinition;
                            // Only the first page is searched, and the nested loops stop at the
                            // first control named cbbMethodProperties.
                            var page = wizardDefinition.pages[0];
                            var isParameterFound = false;
                            foreach (var row in page.rows)
                            {
                                foreach (var control in row.controls)
                                {
                                    if (string.Equals(control.name, "cbbMethodProperties"))
                                    {
                                        control.externalReferencePropertyType = "return";
                                        isParameterFound = true;
                                        break;
                                    }
                                }
                                if (isParameterFound)
                                {
                                    break;
                                }
                            }

                            // Only the first smart field is rewritten; both its id and title go
                            // through GetQuickPath, and each keeps its old value if it cannot be
                            // resolved.
                            if (controlValues.ContainsKey("cbbMethodProperties"))
                            {
                                var qp = controlValues["cbbMethodProperties"].value;
                                if (qp.smartFields.Count > 0)
                                {
                                    if (qp.smartFields[0] is SmartWizardField sw)
                                    {
                                        sw.id = GetQuickPath(controller, sw.id);
                                        sw.title = GetQuickPath(controller, sw.title);
                                    }
                                }
                            }

                            // Each of these control values may hold a filter; only
                            // ConfiguredFilterExpression entries have their property path
                            // rewritten.
                            string[] keys = { "pmFilterInputs", "pmInputs", "pmSiteInputs", "pmListInputs" };
                            foreach (var key in keys)
                            {
                                if (controlValues.ContainsKey(key))
                                {
                                    if (controlValues[key].filterValue != null)
                                    {
                                        var configuredFilter = controlValues[key].filterValue;
                                        foreach (var expression in configuredFilter.expressions)
                                        {
                                            if (expression is ConfiguredFilterExpression cf)
                                            {
                                                cf.property = GetQuickPath(controller, cf.property);
                                            }
                                        }
                                    }
                                }
                            }

                            // A sort property is rewritten only when sorting is turned on.
                            if (controlValues.ContainsKey("loOptions"))
                            {
                                var loOptions = controlValues["loOptions"].listOptions;
                                if (loOptions != null && loOptions.orderedBy)
                                {
                                    loOptions.orderedByProperty = GetQuickPath(controller, loOptions.orderedByProperty);
                                }
                            }
                        }
                    }
                }
            }

            // Serializing with the shared settings keeps any returns added by GetQuickPath during
            // the first pass.
            updatedJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);
            var jobj = JObject.Parse(updatedJson);
            // Guid.Parse throws FormatException if objectId is not a GUID, after the process has
            // already been edited.
            jobj.SetId(Guid.Parse(objectId));
            // Recursive JSONPath search that collects every smartFields entry anywhere in the tree
            // whose componentId is 10005.
            var smartObjectComponents = jobj.SelectTokens("$..smartFields[?(@.componentId == 10005)]");
            foreach (var obj in smartObjectComponents)
            {
                //method filter
                var configuredFilterProperty = obj.SelectToken("method.filter.configuredFilter");
                if (configuredFilterProperty != null)
                {
                    _upgraded = true;
                    var expressions = configuredFilterProperty.SelectTokens("expressions[?(@.componentId == 80017)]");
                    foreach (var expression in expressions)
                    {
                        var quickPath = expression["property"].ToString();
                        // A path that does not start at root.externalReferenceDefinitions is
                        // treated as a bare system name and is turned into a returns lookup under
                        // the field's methodReference before it is resolved.
                        if (!quickPath.StartsWith("root.externalReferenceDefinitions"))
                        {
                            // For example, methodReference M and property Name give
                            // M.returns[{"systemName":"Name"}], which FormatQuickPath can turn
                            // into M.returns[{"internalId":n}].
                            expression["property"] = GetQuickPath(controller, obj["methodReference"].ToString() + ".returns[{\"systemName\":\"" + quickPath + "\"}]");
                        }
                        else
                        {
                            expression["property"] = GetQuickPath(controller, quickPath);
                        }
                    }
                }

                //method orderByProperty
                var loOptionsProperty = obj.SelectToken("method.filter.configuredListOptions");
                if (loOptionsProperty != null && loOptionsProperty["orderedBy"] != null)
                {
                    _upgraded = true;
                    bool result;
                    // orderedBy is read as text, so a value that does not parse as a boolean
                    // leaves orderedByProperty untouched.
                    bool isBoolean = Boolean.TryParse(loOptionsProperty["orderedBy"].ToString(), out result);
                    if (isBoolean)
                    {
                        if (result)
                            loOptionsProperty["orderedByProperty"] = GetQuickPath(controller, loOptionsProperty["orderedByProperty"].ToString());
                    }
                }
            }

            // Formatting.None writes the result without indentation, regardless of how the input
            // was laid out.
            return JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Returns the path unchanged unless it resolves to a property whose parent is a
        /// SmartObject method; any exception during resolution is swallowed, with the same result.
        /// </summary>
        private string GetQuickPath(ComponentController componentController, string quickPath)
        {
            SmartObjectPropertyField resolvedProperty = null;
            try
            {
                resolvedProperty = componentController.ResolveReference<SmartObjectPropertyField>(quickPath);
                if (resolvedProperty != null)
                {
                    if (resolvedProperty.parent is SmartObjectMethodField smo)
                    {
                        // Reuses an existing return with the same system name so that repeated
                        // paths do not add duplicate returns.
                        var smoProperty = smo.returns.FirstOrDefault(p => p.systemName == resolvedProperty.systemName);
                        if (smoProperty == null)
                        {
                            // Cloning
                            smoProperty = JsonConvert.DeserializeObject<SmartObjectPropertyField>(JsonConvert.SerializeObject(resolvedProperty));
                            // Picks the smallest positive internalId not in use; with returns 1, 2
                            // and 4 the loop stops at 3, and with no returns it picks 1.
                            var currentInternalIds = smo.returns.Select(r => r.internalId);
                            int internalId = 1;
                            while (currentInternalIds.Contains(internalId))
                            {
                                internalId++;
                            }
                            smoProperty.internalId = internalId;
                            smo.returns.Add(smoProperty);
                        }
                        return FormatQuickPath(quickPath, smoProperty.internalId);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when the path does not resolve, resolves to a property outside a method, or
            // throws.
            return quickPath;
        }

        /// <summary>
        /// Cuts the path at the first .inputs[ or, if there is none, at the first
        /// .returns[{"systemname" in any letter case, and appends a returns selector by internalId.
        /// For example, with internalId 3, A.m.inputs[{"systemName":"X"}] becomes
        /// A.m.returns[{"internalId":3}]. Text after the cut is dropped, and a path containing
        /// neither marker is returned as it is.
        /// </summary>
        private string FormatQuickPath(string originalQuickPath, int internalId)
        {
            if (originalQuickPath.Contains(".inputs["))
            {
                var suffix = ".returns[{\"internalId\":" + internalId + "}]";
                originalQuickPath = originalQuickPath.Substring(0, originalQuickPath.IndexOf(".inputs["));
                originalQuickPath += suffix;
            }
            else if (originalQuickPath.IndexOf(".returns[{\"systemname\"", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                // The case-insensitive search matches systemName as well as systemname.
                var suffix = ".returns[{\"internalId\":" + internalId + "}]";
                originalQuickPath = originalQuickPath.Substring(0, originalQuickPath.IndexOf(".returns[{\"systemname\"", StringComparison.InvariantCultureIgnoreCase));
                originalQuickPath += suffix;
            }
            return originalQuickPath;
        }

        /// <summary>
        /// Wizard ids that need this upgrade in addition to the numeric ranges checked in
        /// UpgradeJson.
        /// </summary>
        private static List<int> _wizardIdInfo = new List<int>
        {
            3175,
            3176
        };
    }
}
