/*
 * Rewrites sub-form references in an authoring item's event handlers so that each carries a
 * sub-form instance GUID. Upgrade first scans the item's call-sub-form-function actions, loads
 * each called form through the info provider, and records every area item of that form that has a
 * view as a possible instance. It then walks states, events, handlers, conditions, actions,
 * mappings, expressions and embedded Source or Filter XML. Each reference that names a sub-form
 * but has no instance GUID is matched against those records and has its GUIDs rewritten. Loaded
 * items are cached until Dispose releases them, except the item passed to Upgrade.
 */
namespace SourceCode.Forms.Design.Upgrading
{
    #region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

using Action = SourceCode.Forms.Authoring.Eventing.Action;

    #endregion

    internal class SubFormInstanceGuidUpgradeUtil
        : IDisposable
    {
        /// <summary>
        /// Property values starting with this prefix, compared ignoring case, are parsed as source
        /// mapping XML.
        /// </summary>
        private const string SOURCE_PROPERTY_START_TAG = "<Source ";
        private const string FORM_ID_PROPERTY_NAME = "FormID";
        private const string FILTER_PROPERTY_NAME = "Filter";

        private IInfoProvider _infoProvider;
        /// <summary>
        /// The item being upgraded, which belongs to the caller, so Dispose skips it.
        /// </summary>
        private IBaseNamedObject _current;
        /// <summary>
        /// Holds the current item and every form or view loaded by GetItem, including null results,
        /// so a GUID that failed to load is not fetched again.
        /// </summary>
        private IDictionary<Guid, IBaseNamedObject> _cache;
        /// <summary>
        /// Keyed by (sub-form GUID, area item GUID); the value is (calling action's InstanceGuid,
        /// sub-form GUID, area item GUID), filled by EnsureSubFormInstances before any rewriting.
        /// </summary>
        private IDictionary<Tuple<Guid, Guid>, Tuple<Guid, Guid, Guid>> _subFormInstances;

        internal SubFormInstanceGuidUpgradeUtil(IInfoProvider infoProvider)
        {
            _infoProvider = infoProvider;
            _cache = new Dictionary<Guid, IBaseNamedObject>();
            _subFormInstances = new Dictionary<Tuple<Guid, Guid>, Tuple<Guid, Guid, Guid>>();
        }

        /// <summary>
        /// Casting to IStateContainer throws if the item has no states. The lookup table must be
        /// built before the event walk, because ApplySubFormInstanceGuid only rewrites references
        /// found in it.
        /// </summary>
        internal void Upgrade(IBaseNamedObject item)
        {
            _current = item;
            // Caching the item lets GetItem return it rather than reload it if an action calls the
            // item's own GUID.
            _cache[item.Guid] = item;

            var sc = (IStateContainer)item;

            EnsureSubFormInstances(sc);

            foreach (State state in sc.States)
            {
                UpgradeEvents(state.Events);
            }
        }

        private void UpgradeControlExpressions(ControlExpressionCollection controlExpressions)
        {
            foreach (ControlExpression ce in controlExpressions)
            {
                if (ce.Expression != null)
                {
                    UpgradeExpression(ce.Expression);
                }
            }
        }

        /// <summary>
        /// Each item's result goes into its own local flag, and the shared flag is only ever set to
        /// true, so one changed operand marks the whole collection as changed.
        /// </summary>
        private void UpgradeExpressions(ExpressionCollection items, ref bool isUpdated)
        {
            foreach (Expression item in items)
            {
                var u = false;

                UpgradeExpression(item, ref u);

                if (u)
                {
                    isUpdated = true;
                }
            }
        }

        /// <summary>
        /// For callers that do not need to know whether anything changed.
        /// </summary>
        private void UpgradeExpression(Expression item)
        {
            if (item == null) return;

            var u = false;

            UpgradeExpression(item, ref u);
        }

        /// <summary>
        /// Operator, function and value expressions recurse into their children, and property
        /// expressions are rewritten in place. Any other expression kind is left alone and does not
        /// set the flag.
        /// </summary>
        private void UpgradeExpression(Expression item, ref bool isUpdated)
        {
            if (item == null) return;

            var operatorExpression = item as OperatorExpression;

            if (operatorExpression != null)
            {
                UpgradeExpressions(operatorExpression.Operands, ref isUpdated);

                return;
            }

            var functionExpression = item as FunctionExpression;

            if (functionExpression != null)
            {
                UpgradeExpressions(functionExpression.Parameters, ref isUpdated);

                return;
            }

            var valueExpression = item as ValueExpression;

            if (valueExpression != null)
            {
                UpgradeExpressions(valueExpression.Items, ref isUpdated);

                return;
            }

            var propertyExpression = item as PropertyExpression;

            if (propertyExpression != null)
            {
                var pe = propertyExpression;

                // The setters write through to the expression, so a match changes the object that
                // its owner holds.
                var updated = ApplySubFormInstanceGuid(pe.SourceInstanceGuid, pe.SourceSubFormGuid, pe.SourceSubFormInstanceGuid, (i) =>
                {
                    pe.SourceInstanceGuid = i;
                }, (si) =>
                {
                    pe.SourceSubFormInstanceGuid = si;
                });

                if (updated)
                {
                    isUpdated = true;
                }
            }
        }

        private void UpgradeEvents(EventCollection items)
        {
            foreach (Event item in items)
            {
                UpgradeHandlers(item.Handlers);
            }
        }

        /// <summary>
        /// Handlers nested inside actions come back here through UpgradeActions, so handlers at
        /// every depth are visited.
        /// </summary>
        private void UpgradeHandlers(HandlerCollection items)
        {
            foreach (Handler item in items)
            {
                UpgradeConditions(item.Conditions);
                UpgradeHandlerFunction(item.Function);
                UpgradeActions(item.Actions);
            }
        }

        private void UpgradeHandlerFunction(HandlerFunction item)
        {
            if (item == null) return;

            // The function's own GUIDs are rewritten before it goes through the expression walk,
            // which finds any property expressions it contains.
            ApplySubFormInstanceGuid(item.InstanceGuid, item.SubFormGuid, item.SubFormInstanceGuid, (i) =>
            {
                item.InstanceGuid = i;
            }, (si) =>
            {
                item.SubFormInstanceGuid = si;
            });

            UpgradeExpression(item);
        }

        private void UpgradeConditions(ConditionCollection items)
        {
            foreach (Condition item in items)
            {
                ApplySubFormInstanceGuid(item.InstanceGuid, item.SubFormGuid, item.SubFormInstanceGuid, (i) =>
                {
                    item.InstanceGuid = i;
                }, (si) =>
                {
                    item.SubFormInstanceGuid = si;
                });

                foreach (Expression ex in item.Expressions)
                {
                    UpgradeExpression(ex);
                }

                foreach (Property p in item.Properties)
                {
                    string updatedValue;

                    // The value is only replaced when the upgrade hands back non-empty XML;
                    // UpgradeSourceValue calls back only when a mapping changed, so values it
                    // leaves unchanged keep their original text.
                    if (!String.IsNullOrEmpty(p.Value))
                    {
                        updatedValue = null;

                        if (p.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                        {
                            UpgradeSourceValue(p.Value, (xml) => updatedValue = xml);
                        }

                        if (!String.IsNullOrEmpty(updatedValue))
                        {
                            p.Value = updatedValue;
                        }
                    }
                }
            }
        }

        private void UpgradeActions(ActionCollection items)
        {
            foreach (Action item in items)
            {
                ApplySubFormInstanceGuid(item.InstanceGuid, item.SubFormGuid, item.SubFormInstanceGuid, (i) =>
                {
                    item.InstanceGuid = i;
                }, (si) =>
                {
                    item.SubFormInstanceGuid = si;
                });

                // Parameters and results are mappings, which have both source and target GUID
                // sets.
                UpgradeMappings(item.Parameters);
                UpgradeMappings(item.Results);
                UpgradeHandlers(item.Handlers);

                foreach (Property p in item.Properties)
                {
                    string updatedValue;

                    if (!String.IsNullOrEmpty(p.Value))
                    {
                        updatedValue = null;

                        if (p.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                        {
                            UpgradeSourceValue(p.Value, (xml) => updatedValue = xml);
                        }
                        else if (p.Name == FILTER_PROPERTY_NAME)
                        {
                            UpgradeFilter(p.Value, (xml) => updatedValue = xml);
                        }

                        if (!String.IsNullOrEmpty(updatedValue))
                        {
                            p.Value = updatedValue;
                        }
                    }
                }
            }
        }

        private void UpgradeMappings(MappingCollection items)
        {
            foreach (Mapping item in items)
            {
                ApplySubFormInstanceGuid(item.SourceInstanceGuid, item.SourceSubFormGuid, item.SourceSubFormInstanceGuid, (i) =>
                {
                    item.SourceInstanceGuid = i;
                }, (si) =>
                {
                    item.SourceSubFormInstanceGuid = si;
                });

                ApplySubFormInstanceGuid(item.TargetInstanceGuid, item.TargetSubFormGuid, item.TargetSubFormInstanceGuid, (i) =>
                {
                    item.TargetInstanceGuid = i;
                }, (si) =>
                {
                    item.TargetSubFormInstanceGuid = si;
                });

                // Unlike the property loops, the empty-XML guard sits inside the callback here.
                UpgradeSourceValue(item.SourceValue, (xml) =>
                {
                    if (!String.IsNullOrEmpty(xml)) item.SourceValue = xml;
                });
            }
        }

        /// <summary>
        /// Returns without calling back when nothing changed, so unchanged filters are not
        /// reserialized. A filter without an expression passes null, which UpgradeExpression
        /// ignores.
        /// </summary>
        private void UpgradeFilter(string filterXml, Action<string> onUpdatedXml)
        {
            if (String.IsNullOrEmpty(filterXml)) return;

            var filter = Filter.FromXml(filterXml);

            var isUpdated = false;

            UpgradeExpression(filter.Expression, ref isUpdated);

            if (isUpdated)
            {
                var updatedFilterXml = filter.ToXml();

                if (onUpdatedXml != null)
                {
                    onUpdatedXml(updatedFilterXml);
                }
            }
        }

        private void UpgradeSourceValue(string sourceValueXml, Action<string> onUpdatedXml)
        {
            // This check repeats the prefix test because mapping source values arrive here without
            // one.
            if (String.IsNullOrEmpty(sourceValueXml) || !sourceValueXml.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase)) return;

            var source = new SourceMappingCollection();

            source.FromXml(sourceValueXml);

            var isUpdated = false;

            foreach (SourceMapping mapping in source)
            {
                var updated = ApplySubFormInstanceGuid(mapping.SourceInstanceGuid, mapping.SourceSubFormGuid, mapping.SourceSubFormInstanceGuid, (i) =>
                {
                    mapping.SourceInstanceGuid = i;
                }, (si) =>
                {
                    mapping.SourceSubFormInstanceGuid = si;
                });

                if (updated)
                {
                    isUpdated = true;
                }
            }

            // Serializes the whole collection once, after all mappings are processed, and only if
            // at least one was rewritten.
            if (isUpdated)
            {
                var updatedSourceXml = source.ToXml();

                if (onUpdatedXml != null)
                {
                    onUpdatedXml(updatedSourceXml);
                }
            }
        }

        /// <summary>
        /// Returns true only when a reference was rewritten. For example, if action A has
        /// SubFormGuid S and InstanceGuid I0, and its form has area item G1, the table holds
        /// (S,G1)-&gt;(I0,S,G1). A reference with sub-form S, instance G1 and no sub-form instance
        /// becomes instance I0 with sub-form instance G1.
        /// </summary>
        private bool ApplySubFormInstanceGuid(Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid, Action<Guid> setInstanceGuid, Action<Guid> setSubFormInstanceGuid)
        {
            if (setInstanceGuid == null) throw new ArgumentNullException("setInstanceGuid");
            if (setSubFormInstanceGuid == null) throw new ArgumentNullException("setSubFormInstanceGuid");

            // Ignore references to the form alone (avoid false positives)
            if (subFormGuid == Guid.Empty) return false;

            // Ignore references to the form that are already upgraded
            if (subFormInstanceGuid != Guid.Empty) return false;

            Tuple<Guid, Guid, Guid> subFormInstance;

            // The incoming instance GUID is treated as an area item GUID, which is why the key
            // pairs it with the sub-form GUID.
            var key = new Tuple<Guid, Guid>(subFormGuid, instanceGuid);

            if (_subFormInstances.TryGetValue(key, out subFormInstance))
            {
                var u_instanceGuid = subFormInstance.Item1;
                // Item3 equals the original instanceGuid, so the old value moves into the sub-form
                // instance slot.
                var u_subFormInstanceGuid = subFormInstance.Item3;

                setInstanceGuid(u_instanceGuid);
                setSubFormInstanceGuid(u_subFormInstanceGuid);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only actions directly under each state's event handlers are scanned; handlers nested
        /// inside actions are not. Matching actions are collected first, and their forms are looked
        /// up in a second pass.
        /// </summary>
        private void EnsureSubFormInstances(IStateContainer stateContainer)
        {
            var actions = new List<Action>();

            foreach (State state in stateContainer.States)
            {
                foreach (Event evt in state.Events)
                {
                    foreach (Handler handler in evt.Handlers)
                    {
                        foreach (Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.CallSubFormFunction && action.SubFormGuid != Guid.Empty)
                            {
                                actions.Add(action);
                            }
                        }
                    }
                }
            }

            foreach (var action in actions)
            {
                // The called form comes from the action's FormID property; an empty or missing
                // value makes GetItem return null, and the action is skipped.
                var formID = action.Properties.GetGuid(FORM_ID_PROPERTY_NAME, Guid.Empty);

                var form = GetItem<Form>(formID);

                if (form != null)
                {
                    var instanceGuids = GetInstanceGuids(form);

                    if (instanceGuids.Count > 0)
                    {
                        var instanceGuid = action.InstanceGuid;
                        var subFormGuid = action.SubFormGuid;

                        foreach (var subFormInstanceGuid in instanceGuids)
                        {
                            var key = new Tuple<Guid, Guid>(subFormGuid, subFormInstanceGuid);
                            var value = new Tuple<Guid, Guid, Guid>(instanceGuid, subFormGuid, subFormInstanceGuid);

                            // The indexer overwrites, so when two actions share a sub-form GUID
                            // and the same form, the later action's InstanceGuid wins.
                            _subFormInstances[key] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only area items with a non-empty ViewGuid count as instances. The list keeps the area
        /// items' own GUIDs, not the view GUIDs, in panel, area and item order.
        /// </summary>
        private List<Guid> GetInstanceGuids(IPanelContainer container)
        {
            var guids = new List<Guid>();

            foreach (Panel panel in container.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem item in area.Items)
                    {
                        if (item.ViewGuid != Guid.Empty)
                        {
                            guids.Add(item.Guid);
                        }
                    }
                }
            }

            return guids;
        }

        /// <summary>
        /// Returns null for an empty GUID or a missing provider, without caching anything. The
        /// first lookup of a GUID caches its result, which may be null when the provider returns no
        /// definition, so later calls skip the provider.
        /// </summary>
        private T GetItem<T>(Guid guid)
            where T : class, IBaseNamedObject
        {
            if (guid == Guid.Empty) return null;
            if (_infoProvider == null) return null;

            IBaseNamedObject item;

            if (!_cache.TryGetValue(guid, out item))
            {
                if (typeof(T) == typeof(Form))
                {
                    var formXml = _infoProvider.GetFormDefinition(guid);

                    item = String.IsNullOrEmpty(formXml) ? null : new Form(formXml);
                }
                else if (typeof(T) == typeof(View))
                {
                    var viewXml = _infoProvider.GetViewDefinition(guid);

                    item = String.IsNullOrEmpty(viewXml) ? null : new View(viewXml);
                }
                else
                {
                    // Only Form and View can be loaded; any other type throws before anything is
                    // cached.
                    throw new NotSupportedException(typeof(T).FullName);
                }

                _cache[guid] = item;
            }

            return (T)item;
        }

        /// <summary>
        /// Releases every cached form or view except the caller's item, then clears all fields; the
        /// instance cannot be used for another Upgrade afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_cache != null)
            {
                foreach (var item in _cache.Values)
                {
                    // Reference comparison keeps the item passed to Upgrade alive, since the
                    // caller still owns it.
                    if (!Object.ReferenceEquals(item, _current))
                    {
                        DisposeAuthoringItem(item);
                    }
                }
            }

            _infoProvider = null;
            _current = null;
            _cache = null;
            _subFormInstances = null;
        }

        /// <summary>
        /// Checks IsDisposed first so an item that was already disposed is not disposed twice. Null
        /// entries and items that are neither Form nor View are skipped.
        /// </summary>
        private static void DisposeAuthoringItem(IBaseNamedObject item)
        {
            var form = item as Form;

            if (form != null)
            {
                if (!form.IsDisposed)
                {
                    form.Dispose();
                }
            }
            else
            {
                var view = item as View;

                if (view != null && !view.IsDisposed)
                {
                    view.Dispose();
                }
            }
        }
    }
}
