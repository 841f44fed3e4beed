/*
 * Decides, item by item, whether a compared package item is deployed from the package source,
 * mapped onto an item that already exists on the target, or excluded. It also rejects models that
 * contain SharePoint list items. ResolveConflict is the entry point. For external complex types it
 * first tries the config-driven defaults through ResolveDefaultConflict, and only if those leave
 * the item unresolved does it apply built-in rules keyed on the type's base type. Resolution ends
 * in result.UseSource, ResolveResultUseSource, ResolveResultToUseTarget or
 * session.ExcludeConflict. The caller-owned totalDeploymentCounter is decremented by
 * ResolveResultToUseTarget and by the explicit Exclude branches, and targetNotFound is raised for
 * the caller to act on. All output goes through the supplied Logger.
 */
namespace SourceCode.Deployment.PowerShell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;
    using SourceCode.Deployment.Management;

    /// <summary>
    /// Deploy Package Logic
    /// </summary>
    public static class DeployPacakgeLogic
    {
        /// <summary>
        /// Column widths applied with PadRight so verbose messages line up; a 10-character type
        /// label gets 20 trailing spaces, while longer values are left as they are, since PadRight
        /// never truncates.
        /// </summary>
        public const int NamePadding = 73;
        public const int TypePadding = 30;

        /// <summary>
        /// Check for SharePoint Items with Deployment.
        /// </summary>
        /// <param name="model">The Model.</param>
        /// <exception cref="System.Exception"></exception>
        public static void CheckSpPackage(IModel model)
        {
            // Check for type that inherits from "ListSetting" (baseType)
            var spItem = model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"));

            // Any model member whose complex type derives from ListSetting in the SharePoint
            // namespace aborts the whole check; a model with no such members returns silently.
            if (spItem.Any())
            {
                // A plain Exception is thrown, so callers can only tell this case apart by its
                // resource message, not by its type.
                throw new Exception(Resources.SPItemsFound);
            }
        }

        /// <summary>
        /// Resolve Conflict.
        /// </summary>
        /// <param name="item">The Item.</param>
        /// <param name="result">The Result.</param>
        /// <param name="configFileLoaded">Value indicating if the Config file was loaded.</param>
        /// <param name="defaultResolveActions">Default Resolve Action.</param>
        /// <param name="specificResolveActions">Specific Resolve Action.</param>
        /// <param name="session">The Session.</param>
        /// <param name="totalDeploymentCounter">The Total Deployment Counter.</param>
        /// <param name="targetNotFound">Flag if Target was not Found.</param>
        /// <param name="logger">The Logger.</param>
        public static void ResolveConflict(ITypedItem item, ComparisonResult result, bool configFileLoaded, Dictionary<Tuple<string, string>, ResolveAction> defaultResolveActions, Dictionary<Tuple<string, string>, ResolveAction> specificResolveActions, IClientSession session, ref int totalDeploymentCounter, ref bool targetNotFound, Logger logger)
        {
            // The catch block rethrows unchanged, so exceptions from the session, resolvers or
            // logger reach the caller with their original stack.
            try
            {
                // Stays empty on paths that resolve nothing, and the Category branch still logs it
                // at verbose level in that case.
                var message = string.Empty;

                // Only complex types are handled; any other item type returns without touching the
                // result, the counter or the log.
                if (item.ItemType == ItemTypes.ComplexType)
                {
                    var type = (ComplexType)item;
                    // External types without Replace go through config defaults and then built-in
                    // rules; External with Replace only maps to an existing target; types not
                    // flagged External are left untouched here.
                    if (type.Flags.Contains(ComplexTypeFlags.External) && !type.Flags.Contains(ComplexTypeFlags.Replace))
                    {
                        var changesResolved = false;
                        // Config-driven defaults apply only when a config file was loaded;
                        // otherwise the built-in rules below decide straight away.
                        if (configFileLoaded)
                        {
                            changesResolved = ResolveDefaultConflict(type, result, item, defaultResolveActions, specificResolveActions, session, ref totalDeploymentCounter, ref targetNotFound, logger);
                        }

                        // ResolveDefaultConflict returns false when no config default applies to
                        // this base type, handing the decision to the base-type rules that follow.
                        if (!changesResolved)
                        {
                            // Categories consult the Category entry of defaultResolveActions
                            // directly, independent of configFileLoaded, so that entry steers
                            // categories even when ResolveDefaultConflict was skipped.
                            if (type.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                            {
                                // Check result exists
                                if (result != null)
                                {
                                    // Get defaultResolveActions if found for Namespace
                                    var key = defaultResolveActions.Where(x => x.Key.Equals(Tuple.Create("Category", "urn:SourceCode/Category"))).FirstOrDefault();
                                    // FirstOrDefault on no match yields a KeyValuePair with a null
                                    // Key, so a missing entry and an explicit Deploy entry both
                                    // fall through to the use-source branch below.
                                    if (key.Key != null && defaultResolveActions[key.Key] != ResolveAction.Deploy)
                                    {
                                        switch (defaultResolveActions[key.Key])
                                        {
                                            // A Default action deploys the source and also marks
                                            // the conflict resolved in the session, which the
                                            // fallback branch below does not do.
                                            case ResolveAction.Default:
                                                ResolveResultUseSource(result, result.Source, session);
                                                message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                                break;

                                            // Without an existing target nothing is resolved, and
                                            // the message stays empty.
                                            case ResolveAction.UseExisting:
                                                if (result != null && result.Target != null)
                                                {
                                                    ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                                    message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target);
                                                }

                                                break;

                                            // The counter is decremented here because
                                            // session.ExcludeConflict itself does not touch it.
                                            case ResolveAction.Exclude:
                                                totalDeploymentCounter--;
                                                session.ExcludeConflict(result);
                                                message = string.Format(Resources.WarnExclude, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Only sets the source on the result; unlike
                                        // ResolveResultUseSource, session.ResolveConflict is not
                                        // called.
                                        result.UseSource();
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                            else if (type.IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
                            {
                                // An existing event on the target is reused; otherwise the
                                // package's own event is deployed.
                                if (result != null && result.Target != null)
                                {
                                    ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                    message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(type.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), ((INamedItem)result.Target).Name);
                                }
                                else
                                {
                                    result.UseSource(result.Source);
                                    message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(item.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                            else if (type.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
                            {
                                // Miscellaneous fields follow the same reuse-or-deploy rule as
                                // events; every other environment field must end up bound to an
                                // existing field.
                                if (item.IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings"))
                                {
                                    if (result != null && result.Target != null)
                                    {
                                        ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                        message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(type.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), ((INamedItem)result.Target).Name);
                                    }
                                    else
                                    {
                                        result.UseSource(result.Source);
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(item.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                }
                                else
                                {
                                    // Other fields prefer the matched target; without one they
                                    // fall back to the target's default environment field of the
                                    // same base type.
                                    if (result.Target != null)
                                    {
                                        ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                    }
                                    else
                                    {
                                        // When no default field with a value exists,
                                        // UseDefaultEnvironmentField has already logged the
                                        // reason, so the method returns without its own message.
                                        if (!UseDefaultEnvironmentField(result, (ComplexType)item, session, ref totalDeploymentCounter, logger))
                                        {
                                            // Error message already written
                                            return;
                                        }
                                    }

                                    message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(type.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), ((INamedItem)result.Target).Name);
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                            else if (type.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                            {
                                // Check result exists
                                if (result != null && result.Target != null)
                                {
                                    // Service instances are bound to the existing target instance
                                    // when one exists, keeping the target's own instance rather
                                    // than the packaged one.
                                    ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                    message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace("urn:SourceCode/SmartObjects/ServiceInstance").PadRight(TypePadding), item.Name.PadRight(NamePadding), ((INamedItem)result.Target).Name);
                                }
                                else
                                {
                                    result.UseSource(result.Source);
                                    message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(((ComplexType)item).Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                            else if (type.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                            {
                                // A process reuses the target only when the comparison reports the
                                // two as identical; a missing target or any difference deploys the
                                // source.
                                if (result != null && result.Target != null && result.ComparisonStatus == ComparisonStatus.Equals)
                                {
                                    ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                    message = string.Format(Resources.WarnUseTargetIdentical, Utilities.GetTypeFromNamespace(((ComplexType)item).Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }
                                else
                                {
                                    result.UseSource(result.Source);
                                    message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(((ComplexType)item).Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                            else
                            {
                                // All remaining external types follow the same rule: reuse only an
                                // identical target, otherwise deploy the source.
                                if (result != null && result.Target != null && result.ComparisonStatus == ComparisonStatus.Equals)
                                {
                                    ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                                    message = string.Format(Resources.WarnUseTargetIdentical, Utilities.GetTypeFromNamespace(((ComplexType)item).Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }
                                else
                                {
                                    result.UseSource(result.Source);
                                    message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(((ComplexType)item).Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                }

                                logger.LogMessage(MessageType.Verbose, message);
                            }
                        }
                    }
                    else if (type.Flags.Contains(ComplexTypeFlags.External) && type.Flags.Contains(ComplexTypeFlags.Replace))
                    {
                        // Check result exists
                        if (result?.Target != null)
                        {
                            // Replace-flagged external types are mapped to the target only when
                            // one exists; otherwise the result is left as it is and nothing is
                            // logged.
                            ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                            message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(type.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), ((INamedItem)result.Target).Name);
                            logger.LogMessage(MessageType.Verbose, message);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Resolve Exclude.
        /// </summary>
        /// <param name="result">The Result.</param>
        /// <param name="session">The Session.</param>
        public static void ResolveExcludeResult(ComparisonResult result, IClientSession session)
        {
            // Only forwards to the session; unlike the Exclude branches elsewhere, it leaves
            // totalDeploymentCounter unchanged.
            session.ExcludeConflict(result);
        }

        /// <summary>
        /// Resolve Result to Use Target.
        /// </summary>
        /// <param name="result">The Result.</param>
        /// <param name="target">The Target.</param>
        /// <param name="session">The Session.</param>
        /// <param name="totalDeploymentCounter">The Total Deployment Counter.</param>
        /// <param name="logger">The Logger</param>
        public static void ResolveResultToUseTarget(ComparisonResult result, ITypedItem target, IClientSession session, ref int totalDeploymentCounter, Logger logger)
        {
            // A null target degrades to deploying the source, yet the counter is still
            // decremented, exactly as on the target path.
            if (target == null)
            {
                var message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), result.Source.Name.PadRight(NamePadding));
                logger.LogMessage(MessageType.Verbose, message);
                ResolveResultUseSource(result, result.Source, session);
                totalDeploymentCounter--;
                return;
            }

            // The UseTarget mapping and the enum-value repair below run inside one changeset; if
            // anything throws before Commit, the commit and the counter decrement are skipped.
            using (IModelChangeset changeSet = session.Model.CreateChangeset(Resources.ChangesetUseTarget))
            {
                result.UseTarget(target);

                // To fix item Property Enum Value which can be null on new items
                foreach (var enumValue in session.Model.GetModelItemsByName<TypeRef>(target.Name, target.Namespace))
                {
                    // Find all Enum Value
                    if (enumValue.ParentItem is PropertyRef && ((PropertyRef)enumValue.ParentItem).Target.Equals(enumValue))
                    {
                        // Builds a detached PropertyRef with the same target, name, namespace and
                        // return type, so the property can be looked up by identity through the
                        // session.
                        var pref = (PropertyRef)enumValue.ParentItem;
                        var localProp = new PropertyRef(pref.Target, pref.Name, pref.Namespace, pref.ReturnType);

                        // If found in model set the value
                        // This is to solve issue EnumValue being null
                        var fromModel = session.GetItem(GetItemOptions.Create(localProp)).Result as Property;
                        // Only a ValueRef found on the stored property is copied onto the model's
                        // PropertyRef; a missing property, a null value or any other value kind
                        // leaves it unchanged.
                        if (fromModel != null && fromModel.Value != null && fromModel.Value is ValueRef)
                        {
                            pref.Value = fromModel.Value;
                        }
                    }
                }

                // The commit happens before the decrement, so the counter drops only once the
                // mapping has been committed.
                changeSet.Commit();

                totalDeploymentCounter--;
            }
        }

        /// <summary>
        /// Resolve Result Use Source.
        /// </summary>
        /// <param name="result">The Result.</param>
        /// <param name="item">The Item.</param>
        /// <param name="session">The Session.</param>
        public static void ResolveResultUseSource(ComparisonResult result, ITypedItem item, IClientSession session)
        {
            // Sets the given item as the source and then marks the conflict resolved in the
            // session; the counter is left for callers to adjust.
            result.UseSource(item);
            session.ResolveConflict(result);
        }

        /// <summary>
        /// Resolve Default Conflict by Config file.
        /// </summary>
        /// <param name="complexType">The Complex Type.</param>
        /// <param name="result">The Result.</param>
        /// <param name="item">The Item.</param>
        /// <param name="defaultResolveActions">Default Resolve Action.</param>
        /// <param name="specificResolveActions">Specific Resolve Action.</param>
        /// <param name="session">The Session.</param>
        /// <param name="totalDeploymentCounter">The Total Deployment Counter.</param>
        /// <param name="targetNotFound">Flag if Target was not Found.</param>
        /// <param name="logger">The Logger.</param>
        /// <returns>Value indicating if the change was resolved.</returns>
        private static bool ResolveDefaultConflict(ComplexType complexType, ComparisonResult result, ITypedItem item, Dictionary<Tuple<string, string>, ResolveAction> defaultResolveActions, Dictionary<Tuple<string, string>, ResolveAction> specificResolveActions, IClientSession session, ref int totalDeploymentCounter, ref bool targetNotFound, Logger logger)
        {
            try
            {
                var message = string.Empty;
                // The lookup key is the base type's name and namespace, matching the Tuple keys of
                // defaultResolveActions.
                var basetypeTuple = Tuple.Create(complexType.BaseType.Name, complexType.BaseType.Namespace);
                // Instances of a service (base type in the Service namespace, type in the
                // ServiceInstance namespace) all share the key ("Service Instance",
                // ServiceInstance namespace), so a single config entry covers every instance
                // whatever its service.
                if (complexType.BaseType.Namespace.Equals("urn:SourceCode/SmartObjects/Service") && complexType.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance"))
                {
                    basetypeTuple = Tuple.Create("Service Instance", "urn:SourceCode/SmartObjects/ServiceInstance");
                }

                // Get defaultResolveActions if found for Namespace
                var defaultConfigResolveAction = ResolveAction.Default;
                // An entry in specificResolveActions for this type's own name and namespace
                // suppresses every default match; with no match, FirstOrDefault yields a pair
                // whose Value is the enum's zero value.
                defaultConfigResolveAction = defaultResolveActions.Where(x => x.Key.Equals(basetypeTuple) && !specificResolveActions.ContainsKey(Tuple.Create(complexType.Name, complexType.Namespace))).FirstOrDefault().Value;
                // No config decision for this type, so the caller falls back to its built-in
                // rules.
                if (defaultConfigResolveAction == ResolveAction.Default)
                {
                    return false;
                }

                // Every other action counts as resolved, including UseExisting with a missing
                // target and any unrecognised action value, which logs an empty message.
                var changesResolved = true;
                // Deploy only sets the source on the result; the session conflict is not marked
                // resolved here and the counter is unchanged.
                if (defaultConfigResolveAction == ResolveAction.Deploy)
                {
                    // Check result exists
                    if (result != null)
                    {
                        result.UseSource();
                    }

                    message = string.Format(Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                }
                else if (defaultConfigResolveAction == ResolveAction.UseExisting)
                {
                    // Check result exists
                    if (result != null && result.Target != null)
                    {
                        // ResolveResultToUseTarget decrements the counter, so this path does not
                        // decrement it again.
                        ResolveResultToUseTarget(result, result.Target, session, ref totalDeploymentCounter, logger);
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                    }
                    else
                    {
                        // To stop the Deployment
                        targetNotFound = true;

                        // Target not found and conflict found
                        TargetNotFoundException exception = new TargetNotFoundException(((INamedItem)result.Source).Name, result.Source.Namespace);
                        // The exception is reported twice: once as a PowerShell error record with
                        // category InvalidResult, and once to the log-information delegate.
                        var errorrecord = new ErrorRecord(exception, "30002", ErrorCategory.InvalidResult, null);
                        logger.WriteError(errorrecord);
                        logger.WriteLogInformation(exception);

                        if (result != null)
                        {
                            // The unmatched item is excluded so it is not deployed; the counter is
                            // not decremented here, and targetNotFound tells the caller to stop.
                            ResolveExcludeResult(result, session);
                        }
                    }
                }
                else if (defaultConfigResolveAction == ResolveAction.Exclude)
                {
                    // Exclude decrements the counter itself, because ExcludeConflict leaves it
                    // untouched.
                    totalDeploymentCounter--;
                    session.ExcludeConflict(result);
                    message = string.Format(Resources.WarnConfigExclude, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                }

                // Logged on every resolved path, even when the message was never filled, as in the
                // target-not-found case.
                logger.LogMessage(MessageType.Verbose, message);
                return changesResolved;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Use Default Environment Field.
        /// </summary>
        /// <param name="comparisonResult">The Comparison Result.</param>
        /// <param name="item">The Item.</param>
        /// <param name="session">The Session.</param>
        /// <param name="totalDeploymentCounter">The Total Deployment Counter.</param>
        /// <param name="logger">The Logger.</param>
        /// <returns>Value indicating if Environment Field is Found.</returns>
        private static bool UseDefaultEnvironmentField(ComparisonResult comparisonResult, ComplexType item, IClientSession session, ref int totalDeploymentCounter, Logger logger)
        {
            // Queries items in the Fields namespace with name "*" whose base type is the item's
            // base type in the EnvironmentSettings namespace.
            TypeRef queryType = new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(item.BaseType.Name, "urn:SourceCode/EnvironmentSettings", null));
            // Result blocks until the query completes; a null answer skips straight to the
            // not-found message.
            var envFields = session.FindItems(QueryItemOptions.Create(queryType)).Result;
            if (envFields != null)
            {
                // Fields are checked in the order returned, and the first that is marked default
                // and has a non-empty FieldValue wins.
                foreach (TypedItemRefBase field in envFields)
                {
                    // Get Environment Field
                    var retrievedField = (ComplexType)session.GetItem(GetItemOptions.Create(field)).Result;

                    if (retrievedField != null)
                    {
                        // bool.Parse accepts only "True" or "False" (any case, surrounding
                        // whitespace allowed) and throws on any other text or on null, which
                        // escapes this method.
                        var isDefault = retrievedField.GetMember<Property>("IsDefault").GetValue();
                        var isValueSet = retrievedField.GetMember<Property>("FieldValue").GetValue();
                        if (bool.Parse(isDefault) && !string.IsNullOrEmpty(isValueSet))
                        {
                            // Binds the conflict to the chosen field's reference, which also
                            // decrements the counter and commits through a changeset.
                            ResolveResultToUseTarget(comparisonResult, retrievedField.GetReference(), session, ref totalDeploymentCounter, logger);
                            return true;
                        }
                    }
                }
            }

            // Reached when the query returns nothing or no default field has a value; the message
            // is logged at verbose level and false tells the caller to stop handling this item.
            var message = string.Format(Resources.ErrorEnvironmentFieldsNotFound, item.BaseType.Name);
            logger.LogMessage(MessageType.Verbose, message);
            return false;
        }
    }
}
