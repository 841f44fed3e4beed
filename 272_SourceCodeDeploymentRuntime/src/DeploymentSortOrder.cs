/*
 * Turns a model's dependency graph into an ordered deployment plan. CreatePlan walks the model's
 * graph groups in the order the model returns them. It keeps included, non-excluded complex types
 * whose ids are not in the conflict set built from the comparison results, and adds at most one
 * step per group. Cyclic groups are ranked with GetPriorityByNamespace and visited one item at a
 * time. Category types and SmartObject association or data types are pulled out of their groups
 * and added as two closing steps, categories first and sorted by GetDeploymentItemPriority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Deployment.Runtime
{
    /// <summary>
    /// Holds the model and comparison results fixed at construction; each CreatePlan call builds a
    /// new plan from them.
    /// </summary>
    [Serializable]
    public class DeploymentSortOrder
    {
        private const int DeployBeforeItem = 1;
        private const int DeployAfterItem = -1;
        private const string FormNamespace = "urn:SourceCode/SmartForms/Form";
        private const string WorkflowNamespace = "urn:SourceCode/Workflows";
        private const string WebWorkflowNamespace = "urn:SourceCode/WebWorkflows";

        /// <summary>
        /// Required; the constructor rejects null, so CreatePlan can read it without a check.
        /// </summary>
        private SourceCode.ComponentModel.Model _model;

        /// <summary>
        /// Optional; when null, CreatePlan builds an empty conflict set and holds no item back on
        /// its account.
        /// </summary>
        private IComparisonResults _comparisonResults;

        /// <summary>
        /// Only the model is checked; a null results argument is accepted and handled later in
        /// CreatePlan.
        /// </summary>
        public DeploymentSortOrder(SourceCode.ComponentModel.Model model, IComparisonResults results)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof (model));
            }
            this._comparisonResults = results;
            this._model = model;
        }

        /// <summary>
        /// lookupService may be null, which gives each item a null deployment service.
        /// lookupResults and setResults are not called here: they are wrapped in lambdas and run
        /// only when the DeploymentItem invokes them.
        /// </summary>
        public DeploymentPlan CreatePlan(IQueryContext queryContext, Func<ITypedItem, ISupportDeployment> lookupService, Func<ITypedItem, DeploymentResult> lookupResults, Action<ITypedItem, DeploymentResult> setResults)
        {
            var steps = new List<DeploymentStep>();
            var Event = new List<DeploymentItem>();
            var categories = new List<DeploymentItem>();
            // Source ids of results marked to update the target or missing in the target; any type
            // whose id is in this set is left out of every step built below.
            var conflictIds = new HashSet<uint>();
            if (this._comparisonResults != null)
            {
                // Either condition is enough for a result's source id to be collected; duplicate
                // ids collapse in the set.
                foreach (var item in this._comparisonResults.Where(x => x.Resolution == ConflictResolution.UpdateTarget || x.Status == ComparisonResultStatus.MissingInTarget))
                {
                    conflictIds.Add(item.SourceId);
                }
            }
            // Each group adds at most one step, and steps follow the order in which the model
            // yields the groups.
            foreach (var element in this._model.GetGraphIdGroups())
            {
                // Keys that do not resolve to a ComplexType are dropped by OfType. Of the rest,
                // only types flagged Include and not marked Exclude go on.
                var cts = from x in element.Keys.Select(x => this._model.GetModelItem<ComplexType>(x)).OfType<ComplexType>()
                          where (x.Flags).Contains(ComplexTypeFlags.Include) && !x.Exclude
                          select x;
                // Only cyclic groups are reordered, because their dependencies give no usable
                // order; acyclic groups keep the order the model gave.
                if (element.IsCyclic)
                {
                    cts = cts.Sort(this.GetPriorityByNamespace);
                }
                var currValues = new List<DeploymentItem>();
                foreach (var ct in cts)
                {
                    // The callbacks below capture this per-item copy, so each item reads and
                    // writes results for its own type.
                    var localCt = ct;
                    // A null lookupService gives a null service rather than an exception.
                    var supportDeployment = lookupService?.Invoke(ct);
                    var deploymentItem = new DeploymentItem(ct, supportDeployment, x => setResults(localCt, x), () => lookupResults(localCt));
                    // This is a prefix match, so deeper namespaces under these roots also match.
                    // Such types leave their group for the shared Event list, and the continue
                    // keeps them out of the group's own step.
                    if (ct.Namespace.StartsWith("urn:SourceCode/SmartObjects/Association") || ct.Namespace.StartsWith("urn:SourceCode/SmartObjects/SmartObjectData"))
                    {
                        if (!conflictIds.Contains(ct.Id) && !ct.Exclude)
                        {
                            Event.Add(deploymentItem);
                        }
                        continue;
                    }
                    // Category types are collected the same way from every group and deployed
                    // together after all group steps.
                    if (ct.Namespace.StartsWith("urn:SourceCode/Categories"))
                    {
                        if (!conflictIds.Contains(ct.Id) && !ct.Exclude)
                        {
                            categories.Add(deploymentItem);
                        }
                        continue;
                    }
                    // All other types stay in their group's step unless they are conflicts or
                    // excluded.
                    if (!conflictIds.Contains(ct.Id))
                    {
                        if (!ct.Exclude)
                        {
                            currValues.Add(deploymentItem);
                        }
                    }
                }
                // A group whose types were all filtered or moved out adds no step; for example, a
                // group holding only category types leaves an empty list here.
                if (currValues.Count > 0)
                {
                    // Cyclic groups are visited one by one in the ranked order; acyclic groups are
                    // handed over as a single batch.
                    steps.Add(new DeploymentStep(element.IsCyclic ? DeploymentStepType.VisitItemsOneByOne : DeploymentStepType.VisitItemsTogether, currValues));
                }
            }
            // Categories come after every group step, ordered by namespace key rather than by
            // graph position.
            if (categories.Count > 0)
            {
                categories.Sort(this.GetDeploymentItemPriority);
                steps.Add(new DeploymentStep(DeploymentStepType.VisitItemsOneByOne, categories));
            }
            // Association and SmartObject data types form the last step, after categories, as one
            // batch.
            if (Event.Count > 0)
            {
                steps.Add(new DeploymentStep(DeploymentStepType.VisitItemsTogether, Event));
            }
            return new DeploymentPlan(this._model, queryContext, steps);
        }

        /// <summary>
        /// Ranks two types by a key. The key is the base type name for SharePoint roots and the
        /// root namespace otherwise, with SmartForms roots merged into one. A fixed table gives -1
        /// or 1 for listed key pairs, and 0 for any pair it does not list.
        /// </summary>
        private int GetPriorityByNamespace(ComplexType depX, ComplexType depY)
        {
            FormalNamespace fn = FormalNamespace.Parse(depX.Namespace);
            FormalNamespace fN = FormalNamespace.Parse(depY.Namespace);
            // Base type names, or null when a type has no base type; they are used only to break
            // the View against Form tie inside SmartForms.
            string @objectName = (depX.BaseType == null) ? null : depX.BaseType.Name;
            string nameY = (depY.BaseType == null) ? null : depY.BaseType.Name;

            var nameX = string.Empty;
            var nameYPrime = string.Empty;
            // Substring match on the root. SharePoint types are keyed by their base type name,
            // such as ListSetting or WorkflowSetting, so they can be ranked against plain
            // namespaces in the table.
            if (fn.RootNamespace.Contains("urn:SourceCode/SharePoint"))
                nameX = depX.BaseType.Name;
            else
                nameX = fn.RootNamespace;

            if (fN.RootNamespace.Contains("urn:SourceCode/SharePoint"))
                nameYPrime = depY.BaseType.Name;
            else
                nameYPrime = fN.RootNamespace;

            // Because SmartFormsV1 objects all have a single namespace.
            switch (nameX)
            {
                // For example, urn:SourceCode/SmartForms/View becomes urn:SourceCode/SmartForms.
                // Any SmartForms root not listed keeps its full name, which matches no table entry
                // and so ranks 0 against everything.
                case "urn:SourceCode/SmartForms/ValidationPattern":
                case "urn:SourceCode/SmartForms/Font":
                case "urn:SourceCode/SmartForms/Image":
                case "urn:SourceCode/SmartForms/View":
                case "urn:SourceCode/SmartForms/Control":
                case "urn:SourceCode/SmartForms/Theme":
                case "urn:SourceCode/SmartForms/Form":
                    nameX = "urn:SourceCode/SmartForms";
                    break;
            }

            // Because SmartForms V1 objects all have a single namespace.
            switch (nameYPrime)
            {
                case "urn:SourceCode/SmartForms/ValidationPattern":
                case "urn:SourceCode/SmartForms/Font":
                case "urn:SourceCode/SmartForms/Image":
                case "urn:SourceCode/SmartForms/View":
                case "urn:SourceCode/SmartForms/Control":
                case "urn:SourceCode/SmartForms/Theme":
                case "urn:SourceCode/SmartForms/Form":
                    nameYPrime = "urn:SourceCode/SmartForms";
                    break;
            }

            // Example: X keyed WorkflowSetting against Y rooted at
            // urn:SourceCode/SmartObjects/SmartObject returns 1. Swapping them reaches the
            // SmartObject branch and returns -1, so the two calls agree.
            switch (nameX)
            {
                case "urn:SourceCode/SmartForms":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                            // Within SmartForms, only View against Form is decided: a View
                            // compared with a Form gives -1, and the reverse gives 1. Two views,
                            // or a form with a null base type, fall through to 0.
                            switch (@objectName)
                            {
                                case "View":
                                    if (nameY == "Form")
                                        return -1;
                                    break;
                                case "Form":
                                    if (nameY == "View")
                                        return 1;
                                    break;
                            }
                            break;
                        case "urn:SourceCode/Categories":
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "ListSetting":
                            return 1;
                    }
                    break;
                // A List key is ranked only against SmartForms and Categories; every other pairing
                // gives 0.
                case "List":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                // A ListSetting key returns -1 against every key listed under it, including all
                // SmartObject roots.
                case "ListSetting":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/Categories":
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/SmartForms":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                        case "urn:SourceCode/SmartObjects/Association":
                            return -1;
                    }
                    break;
                case "WorkflowSetting":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                        case "urn:SourceCode/Categories":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "ListSetting":
                            return 1;
                    }
                    break;
                case "EventReceiver":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                        case "urn:SourceCode/Categories":
                        case "WorkflowEvent":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "ListSetting":
                        case "WorkflowSetting":
                            return 1;
                    }
                    break;
                case "WorkflowEvent":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "ListSetting":
                        case "WorkflowSetting":
                        case "EventReceiver":
                            return 1;
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/Categories":
                        case "ConditionalStartRule":
                            return -1;
                    }
                    break;
                case "ConditionalStartRule":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartForms":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "ListSetting":
                        case "WorkflowSetting":
                        case "EventReceiver":
                        case "WorkflowEvent":
                            return 1;
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                // WebWorkflows returns 1 against every listed key except Categories, which gives
                // -1.
                case "urn:SourceCode/WebWorkflows":
                    switch (nameYPrime)
                    {
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "ListSetting":
                            return 1;
                        case "urn:SourceCode/Workflows":
                            return 1;
                        case "urn:SourceCode/SmartForms":
                            return 1;
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                            return 1;
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                case "urn:SourceCode/Workflows":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/Categories":
                            return -1;
                        case "urn:SourceCode/SmartForms":
                            return 1;
                        case "ListSetting":
                            return 1;
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                            return 1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                            return 1;
                    }
                    break;
                case "urn:SourceCode/SmartObjects/SmartObjectData":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/Association":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                            return 1;
                        case "urn:SourceCode/SmartForms":
                            return -1;
                        case "ListSetting":
                            return 1;
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                // EventBus events are ranked only against SmartObject, ServiceObject and
                // Categories.
                case "urn:SourceCode/EventBus/Events":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                            return 1;
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                case "urn:SourceCode/SmartObjects/SmartObject":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                            return 1;
                        case "urn:SourceCode/SmartForms":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                        case "urn:SourceCode/SmartObjects/Association":
                            return -1;
                        case "ListSetting":
                            return 1;
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/EventBus/Events":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                case "urn:SourceCode/SmartObjects/Association":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                            return -1;
                        case "urn:SourceCode/SmartObjects/SmartObject":
                            return -1;
                        case "urn:SourceCode/SmartForms":
                            return -1;
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                            return 1;
                        case "ListSetting":
                            return 1;
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                case "urn:SourceCode/SmartObjects/ServiceObject":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/Association":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                            return -1;
                        case "urn:SourceCode/SmartForms":
                            return -1;
                        case "List":
                            return -1;
                        case "ListSetting":
                            return 1;
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/EventBus/Events":
                        case "urn:SourceCode/Categories":
                            return -1;
                    }
                    break;
                // Categories returns 1 against every key listed under it.
                case "urn:SourceCode/Categories":
                    switch (nameYPrime)
                    {
                        case "urn:SourceCode/SmartObjects/ServiceObject":
                        case "urn:SourceCode/SmartObjects/Association":
                        case "urn:SourceCode/SmartObjects/SmartObject":
                        case "urn:SourceCode/SmartObjects/SmartObjectData":
                        case "urn:SourceCode/SmartForms":
                        case "ListSetting":
                        case "WorkflowSetting":
                        case "WorkflowEvent":
                        case "EventReceiver":
                        case "ConditionalStartRule":
                        case "urn:SourceCode/Workflows":
                        case "urn:SourceCode/WebWorkflows":
                        case "urn:SourceCode/EventBus/Events":
                            return 1;
                    }
                    break;
            }

            // Reached for equal keys, such as two workflows, and for any pair the table does not
            // list.
            return 0;
        }

        /// <summary>
        /// Comparison for List.Sort on the category items. The key is the namespace's first segment
        /// joined with its object name, compared ordinally. It never returns 0, so two items with
        /// equal keys each compare as 1 against the other.
        /// </summary>
        private int GetDeploymentItemPriority(DeploymentItem itemX, DeploymentItem itemY)
        {
            if (itemX == null)
            {
                throw new ArgumentNullException(nameof(itemX));
            }
            if (itemY == null)
            {
                throw new ArgumentNullException(nameof(itemY));
            }
            // The casts assume each Item is a ComplexType, as it is for the items CreatePlan
            // builds from the model's complex types.
            var itemXNspace = FormalNamespace.Parse(((ComplexType)itemX.Item).Namespace);
            var itemYNspace = FormalNamespace.Parse(((ComplexType)itemY.Item).Namespace);
            // Example: keys "abc" and "abd" give a negative ordinal result, so the method returns
            // -1. Identical keys give 0, which the >= test turns into 1.
            if (string.CompareOrdinal(itemXNspace[0] + itemXNspace.ObjectName, itemYNspace[0] + itemYNspace.ObjectName) >= 0)
                return 1;
            return -1;
        }

        /// <summary>
        /// Maps a step to a numeric rank taken from its first item's key: environment settings 0,
        /// then SmartObject roots from 10, SharePoint settings from 20, SmartForms views and forms
        /// at 30 and 32, workflows at 40 and 42, categories at 50.
        /// </summary>
        private int GetSecondaryPriorityByNamespace(DeploymentStep dsItems)
        {
            // The switch returns on every path, so only the first item is examined and later items
            // never affect the rank.
            foreach (var currItem in dsItems)
            {
                var namespaceController = FormalNamespace.Parse(currItem.Item.Namespace);

                var nameX = string.Empty;
                // Uses the same SharePoint keying as GetPriorityByNamespace, but here the base
                // type is reached through casts to ComplexType and ModelItemBase.
                if (namespaceController.RootNamespace.Contains("urn:SourceCode/SharePoint"))
                    nameX = ((ModelItemBase)((ComplexType)currItem.Item).BaseType).Name;
                else
                    nameX = namespaceController.RootNamespace;

                // SmartForms roots are not merged here: only View and Form are ranked. Any other
                // key, including other SmartForms roots, gets 1000.
                switch (nameX)
                {
                    case "urn:SourceCode/EnvironmentSettings":
                    case "urn:SourceCode/EnvironmentSettings/Fields":
                        return 0;
                    case "urn:SourceCode/SmartObjects/ServiceInstance":
                        return 10;
                    case "urn:SourceCode/SmartObjects/ServiceObject":
                        return 11;
                    case "urn:SourceCode/SmartObjects/SmartObject":
                        return 12;
                    case "urn:SourceCode/SmartObjects/SmartObjectData":
                        return 14;
                    case "ListSetting":
                        return 20;
                    case "WorkflowSetting":
                        return 22;
                    case "EventReceiver":
                        return 24;
                    case "WorkflowEvent":
                        return 26;
                    case "ConditionalStartRule":
                        return 27;
                    case "urn:SourceCode/SmartForms/View":
                        return 30;
                    case "urn:SourceCode/SmartForms/Form":
                        return 32;
                    case "urn:SourceCode/Workflows":
                        return 40;
                    case "urn:SourceCode/WebWorkflows":
                        return 42;
                    case "urn:SourceCode/Categories":
                        return 50;
                    default:
                        return 1000;
                }
            }
            // Reached only when the step has no items, which gives the same rank as an unknown
            // key.
            return 1000;
        }
    }
}
