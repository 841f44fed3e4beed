using System;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.FormsGeneration;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Represents an event (ClientEvent) that allows users to generate web forms for the current activity.
    /// </summary>
    [K2Image(typeof(FormsGenerationEventImage))]
    public class FormsGenerationEvent : ClientEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormsGenerationEvent"/> class.
        /// </summary>
        public FormsGenerationEvent()
        {
            // Marked as a client event so the designer treats this step as user-facing work rather
            // than a server-side action.
            Type = EventTypes.Client;
            // Starts with a fresh item so EventItem is never null for a new event, which Clone
            // relies on.
            EventItem = new FormsGenerationtEventItem();
        }

        /// <summary>
        /// Gets or sets the <see cref="FormsGenerationtEventItem"/> instance used to store developer-provided information to modify runtime behavior.
        /// </summary>
        /// <value></value>
        public FormsGenerationtEventItem EventItem
        {
            get { return base.EventItem as FormsGenerationtEventItem; }
            set { base.EventItem = value; }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T">The Type.</typeparam>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override T Clone<T>()
        {
            FormsGenerationEvent _copy = base.Clone<FormsGenerationEvent>();
            // The item is cloned separately so the copy and the original do not share settings
            // objects.
            _copy.EventItem = this.EventItem.Clone<FormsGenerationtEventItem>();

            return _copy as T;
        }
    }
}
