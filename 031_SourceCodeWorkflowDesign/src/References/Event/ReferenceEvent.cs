/*
 * Declares a serializable server event, drawn with ReferenceEventIcon, whose event item is a
 * ReferenceEventItem created on construction.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Configuration;
using SourceCode.Workflow.Authoring.Validation;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;
using SourceCode.Workflow.Common;
using SourceCode.ResolverFramework;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring.PropertyFramework;

namespace SourceCode.Workflow.Design.References.Event
{
    [Serializable()]
    [K2ImageAttribute(typeof(ReferenceEventIcon))]
    public class ReferenceEvent : ServerEvent
    {
        /// <summary>
        /// Hides the base EventItem with a typed view; the getter uses as, so it returns null if
        /// the base item was set to some other type.
        /// </summary>
        public new ReferenceEventItem EventItem
        {
            get { return base.EventItem as ReferenceEventItem; }
            set { base.EventItem = value; }
        }

        public ReferenceEvent()
        {
            base.EventItem = new ReferenceEventItem();
        }
    }
}
