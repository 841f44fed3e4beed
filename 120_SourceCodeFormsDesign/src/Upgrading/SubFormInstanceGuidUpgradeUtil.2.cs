/*
 * Rewrites references inside a form or view so that any reference into a sub form's contents
 * carries the sub form instance guid and the instance guid of the action that opened the sub form.
 * Upgrade first scans the item's handler actions for sub form actions. It loads each referenced
 * sub form through the info provider and records every view-hosting area item of that form against
 * the opening action. It then walks states, events, handlers, conditions, actions, mappings,
 * expressions, filter XML and source mapping XML, letting ApplySubFormInstanceGuid rewrite each
 * reference that matches a recorded pair. Loaded definitions are cached by guid, and Dispose
 * releases them, except the item passed to Upgrade.
 */
namespace SourceCode.Forms.Design.Upgrading
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Framework;

    using Action = SourceCode.Forms.Authoring.Eventing.Action;
    using View = SourceCode.Forms.Authoring.View;

    /// <summary>
    /// State is kept across Upgrade calls: the cache and the sub form map are never cleared between
    /// calls, so pairs recorded for an earlier item stay available to later ones.
    /// </summary>
    internal class SubFormInstanceGuidUpgradeUtil : IDisposable
    {
        /// <summary>
        /// Property values and source values are treated as source mapping XML only when they begin
        /// with this prefix, compared case-insensitively.
        /// </summary>
        private const string SOURCE_PROPERTY_START_TAG = "<Source ";
        /// <summary>
        /// Action property holding the guid of the form definition a sub form action opens; it is
        /// used to load the sub form, while the action's SubFormGuid forms the map key.
        /// </summary>
        private const string FORM_ID_PROPERTY_NAME = "FormID";
        private const string FILTER_PROPERTY_NAME = "Filter";
        /// <summary>
        /// Supplies form and view definition XML by guid; when null, GetItem returns null, so no
        /// pairs are recorded and nothing is rewritten.
        /// </summary>
        private IInfoProvider _infoProvider;
        /// <summary>
        /// The item being upgraded, owned by the caller and therefore skipped by Dispose.
        /// </summary>
        private IBaseNamedObject _current;
        // Key: Authoring item guid, the item can be a Form or View; value: Form/View authoring item
        // Note: the a set of authoring objects in the cache, some of them need to be disposed, except the _current one
        private IDictionary<Guid, IBaseNamedObject> _cache;
        // Key: tuple(sub form guid, instance guid), value: tuple(parent instance guid, sub form guid, sub form instance guid)
        private IDictionary<Tuple<Guid, Guid>, Tuple<Guid, Guid, Guid>> _subFormInstances;

        internal SubFormInstanceGuidUpgradeUtil(IInfoProvider infoProvider)
        {
            _infoProvider = infoProvider;
            _cache = new Dictionary<Guid, IBaseNamedObject>();
            _subFormInstances = new Dictionary<Tuple<Guid, Guid>, Tuple<Guid, Guid, Guid>>();
        }

        /// <summary>
        /// The item must implement IStateContainer, or the cast throws InvalidCastException. The
        /// map has to be built before the walk, because ApplySubFormInstanceGuid only consults the
        /// map. Caching the item under its own guid lets a sub form action that names this item
        /// reuse it instead of loading a second copy.
        /// </summary>
        internal void Upgrade(IBaseNamedObject item)
        {
            _current = item;
            _cache[item.Guid] = item;
            var stateContainer = (IStateContainer)item;
            EnsureSubFormInstances(stateContainer);
            foreach (State state in stateContainer.States)
            {
                UpgradeEvents(state.Events);
            }
        }

        /// <summary>
        /// Each non-null expression is upgraded, and whether anything changed is discarded.
        /// </summary>
        private void UpgradeControlExpressions(ControlExpressionCollection controlExpressions)
        {
            foreach (ControlExpression controlExpression in controlExpressions)
            {
                if (controlExpression.Expression != null)
                {
                    UpgradeExpression(controlExpression.Expression);
                }
            }
        }

        /// <summary>
        /// Each expression gets its own flag, which is only ORed into isUpdated, so a true set by
        /// the caller or an earlier sibling is never reset to false.
        /// </summary>
        private void UpgradeExpressions(ExpressionCollection items, ref bool isUpdated)
        {
            foreach (Expression expression in items)
            {
                var flag = false;
                UpgradeExpression(expression, ref flag);
                if (flag)
                {
                    isUpdated = true;
                }
            }
        }

        /// <summary>
        /// Entry point for callers that do not need to know whether a rewrite happened.
        /// </summary>
        private void UpgradeExpression(Expression item)
        {
            if (item == null)
            {
                return;
            }

            var isUpdated = false;
            UpgradeExpression(item, ref isUpdated);
        }

        /// <summary>
        /// Operator, function and value expressions only recurse into their children; a
        /// PropertyExpression is the only type rewritten here, on its Source guids, and any other
        /// expression type is left as is.
        /// </summary>
        private void UpgradeExpression(Expression item, ref bool isUpdated)
        {
            if (item == null)
            {
                return;
            }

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
                // The setters write into the expression object itself, so the change lands in the
                // tree the caller holds, for example a filter that is serialized afterwards.
                var target = propertyExpression;
                if (ApplySubFormInstanceGuid(
                    target.SourceInstanceGuid,
                    target.SourceSubFormGuid,
                    target.SourceSubFormInstanceGuid,
                    i => { target.SourceInstanceGuid = i; },
                    si => { target.SourceSubFormInstanceGuid = si; }))
                {
                    isUpdated = true;
                }
            }
        }

        private void UpgradeEvents(EventCollection items)
        {
            foreach (Event @event in items)
            {
                UpgradeHandlers(@event.Handlers);
            }
        }

        /// <summary>
        /// Conditions, function and actions are visited in that order. UpgradeActions calls back
        /// into this method for handlers nested inside actions, so handlers at any depth are
        /// covered.
        /// </summary>
        private void UpgradeHandlers(HandlerCollection items)
        {
            foreach (Handler handler in items)
            {
                UpgradeConditions(handler.Conditions);
                UpgradeHandlerFunction(handler.Function);
                UpgradeActions(handler.Actions);
            }
        }

        private void UpgradeHandlerFunction(HandlerFunction item)
        {
            if (item == null)
            {
                return;
            }

            // The function's own guids are rewritten first, and then the function is passed on as
            // an expression so any expression content it holds is also visited.
            ApplySubFormInstanceGuid(
                item.InstanceGuid,
                item.SubFormGuid,
                item.SubFormInstanceGuid,
                i => { item.InstanceGuid = i; },
                si => { item.SubFormInstanceGuid = si; });
            UpgradeExpression(item);
        }

        private void UpgradeConditions(ConditionCollection items)
        {
            foreach (Condition item in items)
            {
                // The result is ignored because the setters already update the condition in place.
                ApplySubFormInstanceGuid(
                    item.InstanceGuid,
                    item.SubFormGuid,
                    item.SubFormInstanceGuid,
                    i => { item.InstanceGuid = i; },
                    si => { item.SubFormInstanceGuid = si; });
                foreach (Expression expression in item.Expressions)
                {
                    UpgradeExpression(expression);
                }

                // A property is overwritten only when updatedValue comes back non-empty, which
                // happens only when at least one mapping in its source XML was rewritten.
                foreach (Property property in item.Properties)
                {
                    if (!string.IsNullOrEmpty(property.Value))
                    {
                        string updatedValue = null;
                        if (property.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                        {
                            UpgradeSourceValue(property.Value, xml => { updatedValue = xml; });
                        }

                        if (!string.IsNullOrEmpty(updatedValue))
                        {
                            property.Value = updatedValue;
                        }
                    }
                }
            }
        }

        private void UpgradeActions(ActionCollection items)
        {
            foreach (Action item in items)
            {
                // The action's own guids are rewritten, and then its parameter and result
                // mappings, its nested handlers and its XML-valued properties.
                ApplySubFormInstanceGuid(
                    item.InstanceGuid,
                    item.SubFormGuid,
                    item.SubFormInstanceGuid,
                    i => { item.InstanceGuid = i; },
                    si => { item.SubFormInstanceGuid = si; });

                UpgradeMappings(item.Parameters);
                UpgradeMappings(item.Results);

                UpgradeHandlers(item.Handlers);

                foreach (Property property in item.Properties)
                {
                    if (!string.IsNullOrEmpty(property.Value))
                    {
                        string updatedValue = null;
                        if (property.Value.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
                        {
                            UpgradeSourceValue(property.Value, xml => { updatedValue = xml; });
                        }
                        else if (string.Equals(property.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                        {
                            UpgradeFilter(property.Value, xml => { updatedValue = xml; });
                        }

                        if (!string.IsNullOrEmpty(updatedValue))
                        {
                            property.Value = updatedValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The source and target sides of each mapping are rewritten independently, so either, both
        /// or neither may change.
        /// </summary>
        private void UpgradeMappings(MappingCollection items)
        {
            foreach (Mapping item in items)
            {
                ApplySubFormInstanceGuid(
                    item.SourceInstanceGuid,
                    item.SourceSubFormGuid,
                    item.SourceSubFormInstanceGuid,
                    i => { item.SourceInstanceGuid = i; },
                    si => { item.SourceSubFormInstanceGuid = si; });

                ApplySubFormInstanceGuid(
                    item.TargetInstanceGuid,
                    item.TargetSubFormGuid,
                    item.TargetSubFormInstanceGuid,
                    i => { item.TargetInstanceGuid = i; },
                    si => { item.TargetSubFormInstanceGuid = si; });

                // SourceValue is replaced only with non-empty XML, so a value that needs no
                // rewrite keeps its original text.
                UpgradeSourceValue(item.SourceValue, xml => { if (!string.IsNullOrEmpty(xml)) { item.SourceValue = xml; } });
            }
        }

        /// <summary>
        /// An empty string is ignored. Otherwise the filter is parsed, its expression tree is
        /// upgraded, and XML is serialized back only when a rewrite happened; a null callback
        /// discards the result.
        /// </summary>
        private void UpgradeFilter(string filterXml, Action<string> onUpdatedXml)
        {
            if (string.IsNullOrEmpty(filterXml))
            {
                return;
            }

            var filter = Filter.FromXml(filterXml);

            var isUpdated = false;
            UpgradeExpression(filter.Expression, ref isUpdated);

            if (isUpdated)
            {
                var newFilterXml = filter.ToXml();
                if (onUpdatedXml != null)
                {
                    onUpdatedXml(newFilterXml);
                }
            }
        }

        /// <summary>
        /// Serializes again only when a mapping changed, to avoid rewriting XML that is already
        /// current. An empty value, or a literal one that is not source mapping XML, is a no-op.
        /// </summary>
        private void UpgradeSourceValue(string sourceValueXml, Action<string> onUpdatedXml)
        {
            if (string.IsNullOrEmpty(sourceValueXml) || !sourceValueXml.StartsWith(SOURCE_PROPERTY_START_TAG, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var sourceValue = new SourceMappingCollection();
            sourceValue.FromXml(sourceValueXml);

            var isUpdated = false;
            // isUpdated becomes true as soon as any single mapping is rewritten, and the whole
            // collection is then serialized, including unchanged mappings.
            foreach (SourceMapping mapping in sourceValue)
            {
                if (ApplySubFormInstanceGuid(
                    mapping.SourceInstanceGuid,
                    mapping.SourceSubFormGuid,
                    mapping.SourceSubFormInstanceGuid,
                    i => { mapping.SourceInstanceGuid = i; },
                    si => { mapping.SourceSubFormInstanceGuid = si; }))
                {
                    isUpdated = true;
                }
            }

            if (isUpdated)
            {
                var updatedXml = sourceValue.ToXml();
                if (onUpdatedXml != null)
                {
                    onUpdatedXml(updatedXml);
                }
            }
        }

        private bool ApplySubFormInstanceGuid(Guid instanceGuid, Guid subFormGuid, Guid subFormInstanceGuid, Action<Guid> setInstanceGuid, Action<Guid> setSubFormInstanceGuid)
        {
            // The setters are checked before the guids, so null setters throw even for references
            // that would be skipped.
            if (setInstanceGuid == null)
            {
                throw new ArgumentNullException("setInstanceGuid");
            }

            if (setSubFormInstanceGuid == null)
            {
                throw new ArgumentNullException("setSubFormInstanceGuid");
            }

            // An empty sub form guid means the reference does not point into a sub form.
            if (subFormGuid == Guid.Empty)
            {
                return false;
            }

            // A reference that already has a sub form instance guid is left alone, so running the
            // upgrade again over the same item changes nothing.
            if (subFormInstanceGuid != Guid.Empty)
            {
                return false;
            }

            Tuple<Guid, Guid, Guid> parentInstance;
            // With no recorded pair for this sub form and instance, the reference stays unchanged.
            if (_subFormInstances.TryGetValue(new Tuple<Guid, Guid>(subFormGuid, instanceGuid), out parentInstance))
            {
                var parentInstanceGuid = parentInstance.Item1;
                var subFormInstanceGuidUpdated = parentInstance.Item3;
                setInstanceGuid(parentInstanceGuid);
                setSubFormInstanceGuid(subFormInstanceGuidUpdated);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Actions are collected first and sub forms are loaded afterwards. Only actions held
        /// directly by handlers are collected; handlers nested inside actions are not scanned here.
        /// </summary>
        private void EnsureSubFormInstances(IStateContainer stateContainer)
        {
            var subFormActions = new List<Action>();

            foreach (State state in stateContainer.States)
            {
                foreach (Event @event in state.Events)
                {
                    foreach (Handler handler in @event.Handlers)
                    {
                        foreach (Action action in handler.Actions)
                        {
                            if (action.ActionType == ActionType.SubForm && action.SubFormGuid != Guid.Empty)
                            {
                                subFormActions.Add(action);
                            }
                        }
                    }
                }
            }

            foreach (Action action in subFormActions)
            {
                // A missing FormID yields Guid.Empty, for which GetItem returns null, so the
                // action is skipped.
                var formId = action.Properties.GetGuid(FORM_ID_PROPERTY_NAME, Guid.Empty);
                var subForm = GetItem<Form>(formId);
                if (subForm != null)
                {
                    var instanceGuids = GetInstanceGuids(subForm);
                    if (instanceGuids.Count > 0)
                    {
                        var parentInstanceGuid = action.InstanceGuid;
                        var subFormGuid = action.SubFormGuid;
                        foreach (var instanceGuid in instanceGuids)
                        {
                            var key = new Tuple<Guid, Guid>(subFormGuid, instanceGuid);
                            var value = new Tuple<Guid, Guid, Guid>(parentInstanceGuid, subFormGuid, instanceGuid);
                            // The indexer overwrites, so when two actions record the same key, the
                            // later action's parent instance guid wins.
                            _subFormInstances[key] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the guids of the area items, not of their views, for every item that hosts a
        /// view, in panel, area, item order; the list is empty when none do.
        /// </summary>
        private List<Guid> GetInstanceGuids(IPanelContainer container)
        {
            var instanceGuids = new List<Guid>();
            foreach (Panel panel in container.Panels)
            {
                foreach (Area area in panel.Areas)
                {
                    foreach (AreaItem areaItem in area.Items)
                    {
                        if (areaItem.ViewGuid != Guid.Empty)
                        {
                            instanceGuids.Add(areaItem.Guid);
                        }
                    }
                }
            }

            return instanceGuids;
        }

        /// <summary>
        /// Returns null for an empty guid or a missing provider. T must be Form or View; any other
        /// type throws NotSupportedException before anything is cached.
        /// </summary>
        private T GetItem<T>(Guid guid)
            where T : class, IBaseNamedObject
        {
            if (guid == Guid.Empty)
            {
                return default(T);
            }

            if (_infoProvider == null)
            {
                return default(T);
            }

            IBaseNamedObject item;
            // A missing definition is cached as null too, so the provider is asked for each guid
            // at most once.
            if (!_cache.TryGetValue(guid, out item))
            {
                if (typeof(T) == typeof(Form))
                {
                    var xml = _infoProvider.GetFormDefinition(guid);
                    item = string.IsNullOrEmpty(xml) ? null : new Form(xml);
                }
                else if (typeof(T) == typeof(View))
                {
                    var xml = _infoProvider.GetViewDefinition(guid);
                    item = string.IsNullOrEmpty(xml) ? null : new View(xml);
                }
                else
                {
                    throw new NotSupportedException(typeof(T).FullName);
                }

                _cache[guid] = item;
            }

            return (T)item;
        }

        /// <summary>
        /// Disposes every cached definition except the caller's item, then drops all references, so
        /// a second call skips the loop.
        /// </summary>
        public void Dispose()
        {
            if (_cache != null)
            {
                foreach (IBaseNamedObject item in _cache.Values)
                {
                    if (item != _current)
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
        /// Items that are neither Form nor View, including cached nulls, are ignored, and the
        /// IsDisposed check prevents disposing an item twice.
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

                return;
            }

            var view = item as View;
            if (view != null)
            {
                if (!view.IsDisposed)
                {
                    view.Dispose();
                }
            }
        }
    }
}
