/*
 * Groups the per-session caches for forms services as get-only ICache properties: authoring forms
 * and views, management info, SmartObject property refs, images, the control type explorer and
 * sub-item lookups. It is IDisposable.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Condition = SourceCode.Forms.Authoring.Eventing.Condition;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using Handler = SourceCode.Forms.Authoring.Eventing.Handler;

namespace SourceCode.Runtime.Services.Forms
{
    public interface IFormsSessionCache : IDisposable
    {
        ICache<Form> AuthoringForm { get; }
        ICache<View> AuthoringView { get; }
        ICache<IEnumerable<PropertyRef>> SmartObjectPropertiesRef { get; }
        ICache<FormInfo> ManagementFormInfo { get; }
        ICache<ViewInfo> ManagementViewInfo { get; }
        ICache<Image> Image { get; }
        ICache<ControlTypeExplorer> ControlTypeExplorer { get; }
        /// <summary>
        /// Uses the same Guid and FormsArtifactType tuple shape that FindSourceArtifactTypeAndGuid
        /// returns.
        /// </summary>
        ICache<Tuple<Guid, FormsArtifactType>> SubItemLookup { get; }
    }
}
