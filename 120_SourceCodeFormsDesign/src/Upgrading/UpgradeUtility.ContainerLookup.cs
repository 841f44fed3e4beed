/*
 * Fills in missing sub-form ids, instance ids, names and display names on view-typed mappings in a
 * form's state event actions, and releases the utility's held objects on Dispose.
 * AddMissingInfoToViewFieldMappings walks states, events, handlers and actions, and sends each
 * incomplete mapping to FindObjectOnAllRelevantContainers. That method searches the main
 * container, the view instances placed in form panels, and the sub-containers returned by
 * GetAllSubContainers. FindObjectOnContainer routes each search by runtime type to
 * FindObjectOnView or FindObjectOnForm. Lookups are cached per (ID, type) for one pass, so targets
 * and sources that share an ID reuse one search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Design.Upgrading
{
    using SourceCode.Hosting.Client.BaseAPI;

    internal partial class UpgradeUtility : IDisposable
    {
        #region Form\Container Manipulation/Validation

        /// <summary>
        /// Pairs a view with the Guid of the placement that holds it.
        /// </summary>
        private class AreaView
        {
            public View View { get; set; }

            public Guid InstanceId { get; set; }
        }

        /// <summary>
        /// Describes an object reference and where it sits: an empty SubFormID means the top-level
        /// container, and an empty InstanceID means the object is not inside a placed view
        /// instance.
        /// </summary>
        private class MappingReferenceInfo
        {
            public Guid SubFormID { get; set; }

            public Guid InstanceID { get; set; }

            public string ID { get; set; }

            public string Name { get; set; }

            public string DisplayName { get; set; }

            public string Type { get; set; }
        }

        /// <summary>
        /// Matches only a Type of CONTROL, in any letter case, against the form's controls; any
        /// other Type returns null. Controls with an empty Guid are skipped. The match compares
        /// Guid.ToString(), which is lower case, with ID while ignoring case, so an upper-case ID
        /// still matches. A hit copies ID and Type from the query, takes Name and DisplayName from
        /// the control, and sets InstanceID to empty because a control placed directly on the form
        /// has no view instance. Leaving containerSubFormId at its default of Guid.Empty marks the
        /// main form.
        /// </summary>
        private MappingReferenceInfo FindObjectOnForm(Form formToSearch, MappingReferenceInfo originalObjectInfo, 
            Guid containerSubFormId = new Guid())
        {
            if (formToSearch == null)
            {
                throw new ArgumentNullException(nameof(formToSearch));
            }
            if (originalObjectInfo == null)
            {
                throw new ArgumentNullException(nameof(originalObjectInfo));
            }
            if (string.IsNullOrEmpty(originalObjectInfo.Type))
            {
                return null;
            }
            switch (originalObjectInfo.Type.ToUpperInvariant())
            {
                case "CONTROL":
                {
                    if (formToSearch.Controls == null)
                    {
                        return null;
                    }
                    foreach (Control control in formToSearch.Controls)
                    {
                        if (control.Guid == Guid.Empty)
                        {
                            continue;
                        }
                        if (string.Equals(control.Guid.ToString(), originalObjectInfo.ID, StringComparison.OrdinalIgnoreCase))
                        {
                            var result = new MappingReferenceInfo
                            {
                                SubFormID = containerSubFormId,
                                InstanceID = Guid.Empty,
                                ID = originalObjectInfo.ID,
                                Name = control.Name,
                                DisplayName = control.DisplayName,
                                Type = originalObjectInfo.Type,
                            };
                            return result;
                        }
                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Dispatches on runtime type, checking View before Form. Any other container returns null
        /// rather than throwing. Only the view path receives containerInstanceId.
        /// </summary>
        private MappingReferenceInfo FindObjectOnContainer(IBaseNamedObject containerToSearch, MappingReferenceInfo originalObjectInfo,
            Guid containerSubFormId = new Guid(), Guid containerInstanceId = new Guid())
        {
            if (containerToSearch == null)
            {
                throw new ArgumentNullException(nameof(containerToSearch));
            }
            if (originalObjectInfo == null)
            {
                throw new ArgumentNullException(nameof(originalObjectInfo));
            }
            if (containerToSearch is View view)
            {
                return FindObjectOnView(view, originalObjectInfo, containerSubFormId, containerInstanceId);
            }
            if (containerToSearch is Form form)
            {
                return FindObjectOnForm(form, originalObjectInfo, containerSubFormId);
            }
            return null;
        }

        /// <summary>
        /// Walks Panels, then Areas, then Items, and skips any null collection. Each area item that
        /// holds a view is searched, with the item's Guid passed as the instance id. One view
        /// placed in two area items can therefore give two results that differ only in InstanceID.
        /// An item is also skipped when GetView returns null for its view Guid.
        /// </summary>
        private List<MappingReferenceInfo> FindObjectOnFormViewInstances(Form mainForm, MappingReferenceInfo originalObjectInfo,
            Guid containerSubFormId = new Guid())
        {
            if (mainForm == null)
            {
                throw new ArgumentNullException(nameof(mainForm));
            }
            if (originalObjectInfo == null)
            {
                throw new ArgumentNullException(nameof(originalObjectInfo));
            }
            var results = new List<MappingReferenceInfo>();
            if (mainForm.Panels != null)
            {
                foreach (Panel panel in mainForm.Panels)
                {
                    if (panel.Areas == null)
                    {
                        continue;
                    }
                    foreach (Area area in panel.Areas)
                    {
                        if (area.Items == null)
                        {
                            continue;
                        }
                        foreach (AreaItem areaItem in area.Items)
                        {
                            Guid viewId = areaItem.ViewGuid;
                            if (viewId == Guid.Empty)
                            {
                                continue;
                            }
                            // When a specific instance is requested, only search that instance
                            if (originalObjectInfo.InstanceID != Guid.Empty && originalObjectInfo.InstanceID != areaItem.Guid)
                            {
                                continue;
                            }
                            var view = GetView(viewId);
                            if (view == null)
                            {
                                continue;
                            }
                            var result = FindObjectOnView(view, originalObjectInfo, containerSubFormId, areaItem.Guid);
                            if (result != null)
                            {
                                results.Add(result);
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Accumulates results from up to three searches, so the list can hold several matches, or
        /// none. A query with both ids empty searches everywhere. A set InstanceID skips the direct
        /// container searches but still reaches the view-instance searches, which filter on that
        /// id. A set SubFormID skips the main form and goes only through GetAllSubContainers.
        /// </summary>
        private List<MappingReferenceInfo> FindObjectOnAllRelevantContainers(IBaseNamedObject mainContainer,
            MappingReferenceInfo originalObjectInfo)
        {
            if (mainContainer == null)
            {
                throw new ArgumentNullException(nameof(mainContainer));
            }
            if (originalObjectInfo == null)
            {
                throw new ArgumentNullException(nameof(originalObjectInfo));
            }
            var result = new List<MappingReferenceInfo>();
            if (originalObjectInfo.SubFormID == Guid.Empty && originalObjectInfo.InstanceID == Guid.Empty)
            {
                var mainResult = FindObjectOnContainer(mainContainer, originalObjectInfo);
                if (mainResult != null)
                {
                    result.Add(mainResult);
                }
            }
            // Try the view instances on the form
            if (originalObjectInfo.SubFormID == Guid.Empty)
            {
                if (mainContainer is Form form)
                {
                    var searchResults = FindObjectOnFormViewInstances(form, originalObjectInfo);
                    if (searchResults.Count != 0)
                    {
                        result.AddRange(searchResults);
                    }
                }
            }
            // and SubForms in SubForms in Subforms......
            if (mainContainer is IStateContainer parent)
            {
                // Each entry's Key is the sub-form id stamped onto results found in that
                // sub-container.
                var subContainers = GetAllSubContainers(parent, originalObjectInfo.SubFormID);
                if (subContainers.Count != 0)
                {
                    foreach (var subForm in subContainers)
                    {
                        if (subForm.Value == null)
                        {
                            continue;
                        }
                        // A direct search of the sub-container can only match objects without an
                        // instance, so it runs only when no instance is requested.
                        if (originalObjectInfo.InstanceID == Guid.Empty)
                        {
                            var mainResult = FindObjectOnContainer(subForm.Value, originalObjectInfo, subForm.Key);
                            if (mainResult != null)
                            {
                                result.Add(mainResult);
                            }
                        }
                        if (subForm.Value is Form subFormFormInstance)
                        {
                            var searchResults = FindObjectOnFormViewInstances(subFormFormInstance, originalObjectInfo, subForm.Key);
                            if (searchResults.Count != 0)
                            {
                                result.AddRange(searchResults);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs over the whole form in one pass and changes Mapping objects in place, never adding
        /// or removing any. Unknown events and reference actions are skipped. Action Results are
        /// examined on their target side and Parameters on their source side. Only view-typed
        /// mappings with a non-empty ID and no sub-form or instance id are completed.
        /// </summary>
        private void AddMissingInfoToViewFieldMappings(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException(nameof(form));
            }
            if (form.States == null)
            {
                return;
            }
            // The key omits sub-form and instance ids because only mappings where both are empty
            // reach the lookup. Their queries are therefore identical for the same ID and type.
            var mappingCache = new Dictionary<Tuple<string, string>, List<MappingReferenceInfo>>(); // used to avoid repeated container lookups
            foreach (State state in form.States)
            {
                if (state.Events == null)
                {
                    continue;
                }
                foreach (Event evt in state.Events)
                {
                    if (evt.EventType == EventType.Unknown)
                    {
                        continue;
                    }
                    if (evt.Handlers == null)
                    {
                        continue;
                    }
                    foreach (Handler handler in evt.Handlers)
                    {
                        if (handler.Actions == null)
                        {
                            continue;
                        }
                        foreach (Action action in handler.Actions)
                        {
                            if (action.IsReference)
                            {
                                continue;
                            }
                            if (action.Results != null)
                            {
                                foreach (Mapping mapping in action.Results)
                                {
                                    if (mapping.TargetType != MappingTargetType.View)
                                    {
                                        continue;
                                    }
                                    // Skip if there is already a unique association
                                    if (mapping.TargetInstanceGuid != Guid.Empty || mapping.TargetSubFormGuid != Guid.Empty ||
                                        string.IsNullOrEmpty(mapping.TargetID))
                                    {
                                        continue;
                                    }
                                    var originalTargetInfo = new MappingReferenceInfo
                                    {
                                        SubFormID = mapping.TargetSubFormGuid,
                                        InstanceID = mapping.TargetInstanceGuid,
                                        ID = mapping.TargetID,
                                        Name = mapping.TargetName,
                                        DisplayName = mapping.TargetDisplayName,
                                        Type = mapping.TargetType.ToString()
                                    };
                                    // Use cache if possible otherwise insert into cache
                                    var cacheKey = new Tuple<string, string>(mapping.TargetID, mapping.TargetType.ToString());
                                    if (!mappingCache.TryGetValue(cacheKey, out var cachedResults))
                                    {
                                        cachedResults = FindObjectOnAllRelevantContainers(form, originalTargetInfo);
                                        mappingCache[cacheKey] = cachedResults;
                                    }
                                    // Result was found, add or update the sub-form and instance ids
                                    if (cachedResults.Count <= 0)
                                    {
                                        continue;
                                    }
                                    // Ids are written only for an unambiguous match. With two
                                    // matches, such as one view placed twice, both ids stay empty,
                                    // but the name fields below still take the first result's
                                    // values.
                                    if (cachedResults.Count == 1)
                                    {
                                        if (mapping.TargetSubFormGuid == Guid.Empty)
                                        {
                                            mapping.TargetSubFormGuid = cachedResults[0].SubFormID;
                                        }
                                        if (mapping.TargetInstanceGuid == Guid.Empty)
                                        {
                                            mapping.TargetInstanceGuid = cachedResults[0].InstanceID;
                                        }
                                    }
                                    // Name and display name are filled even when the location is
                                    // ambiguous, and existing non-empty values are kept.
                                    if (string.IsNullOrEmpty(mapping.TargetName))
                                    {
                                        mapping.TargetName = cachedResults[0].Name;
                                    }
                                    if (string.IsNullOrEmpty(mapping.TargetDisplayName))
                                    {
                                        mapping.TargetDisplayName = cachedResults[0].DisplayName;
                                    }
                                }
                            }
                            if (action.Parameters == null)
                            {
                                continue;
                            }
                            foreach (Mapping mapping in action.Parameters)
                            {
                                if (mapping.SourceType != MappingSourceType.View)
                                {
                                    continue;
                                }
                                // Skip if there is already a unique association
                                if (mapping.SourceInstanceGuid != Guid.Empty || mapping.SourceSubFormGuid != Guid.Empty ||
                                    string.IsNullOrEmpty(mapping.SourceID))
                                {
                                    continue;
                                }
                                var originalSourceInfo = new MappingReferenceInfo
                                {
                                    SubFormID = mapping.SourceSubFormGuid,
                                    InstanceID = mapping.SourceInstanceGuid,
                                    ID = mapping.SourceID,
                                    Name = mapping.SourceName,
                                    DisplayName = mapping.SourceDisplayName,
                                    Type = mapping.SourceType.ToString()
                                };
                                var cacheKey = new Tuple<string, string>(mapping.SourceID, mapping.SourceType.ToString());
                                // The key type string also matches entries cached from Results, so
                                // a source can reuse a search made for a target with the same ID.
                                if (!mappingCache.TryGetValue(cacheKey, out var cachedResults))
                                {
                                    cachedResults = FindObjectOnAllRelevantContainers(form, originalSourceInfo);
                                    // Add cannot meet an existing key here, because this line runs
                                    // only after TryGetValue has missed.
                                    mappingCache.Add(cacheKey, cachedResults);
                                }
                                // Result was found, add or update the sub-form and instance ids
                                if (cachedResults.Count <= 0)
                                {
                                    continue;
                                }
                                if (cachedResults.Count == 1)
                                {
                                    if (mapping.SourceSubFormGuid == Guid.Empty)
                                    {
                                        mapping.SourceSubFormGuid = cachedResults[0].SubFormID;
                                    }
                                    if (mapping.SourceInstanceGuid == Guid.Empty)
                                    {
                                        mapping.SourceInstanceGuid = cachedResults[0].InstanceID;
                                    }
                                }
                                if (string.IsNullOrEmpty(mapping.SourceName))
                                {
                                    mapping.SourceName = cachedResults[0].Name;
                                }
                                if (string.IsNullOrEmpty(mapping.SourceDisplayName))
                                {
                                    mapping.SourceDisplayName = cachedResults[0].DisplayName;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            // References are dropped before any disposal, so the utility holds none of them
            // afterwards.
            _connection = null;
            _infoProvider = null;
            _upgraded = null;
            _subForms = null;
            _subViews = null;

            // _toDispose is set to null at the end, so a second Dispose call returns here without
            // disposing anything again.
            if (_toDispose == null)
                return;

            foreach (var obj in _toDispose)
            {
                if (obj is Form form)
                {
                    // Reads IsDisposed through the PersistableObject cast, and disposes each form
                    // only once.
                    if (!((PersistableObject)form).IsDisposed)
                    {
                        form.Dispose();
                    }
                    // Forms are finished here, so they never reach the View check below.
                    continue;
                }

                if (obj is View view && !view.IsDisposed)
                {
                    view.Dispose();
                }
            }

            _toDispose = null;
        }

        #endregion
    }
}
