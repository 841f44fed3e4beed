using System;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Client;
using ControlCollection = SourceCode.Forms.Authoring.ControlCollection;
using FormParameterCollection = SourceCode.Forms.Authoring.FormParameterCollection;
using ViewParameterCollection = SourceCode.Forms.Authoring.ViewParameterCollection;
 
 
namespace SourceCode.QA.SmartFormsTester.Helpers
{
    /// <summary>
    /// Plain settable property bag with no constructor and no checks, so every collection,
    /// DefaultState and Name stay null until a caller assigns them. Guid and Type are value types
    /// and default to Guid.Empty and the enum's zero value, so an unfilled instance cannot be told
    /// apart by those fields alone. Callers must not assume any member is populated.
    /// </summary>
    public class ContextInfo
    {
        /// <summary>
        /// Context ID
        /// </summary>
        /// <remarks>Currently form id or view id.</remarks>
        public Guid Guid { get; set; }

        /// <summary>
        /// List of state events
        /// </summary>
        public EventCollection Events { get; set; }

        /// <summary>
        /// List of controls
        /// </summary>
        public ControlCollection Controls { get; set; }

        /// <summary>
        /// View Instance (if applicable)
        /// </summary>
        public ViewInstanceCollection ViewInstances { get; set; }

        /// <summary>
        /// Default state information.
        /// </summary>
        public State DefaultState { get; set; }

        /// <summary>
        /// List of states.
        /// </summary>
        public StateCollection States { get; set; }

        /// <summary>
        /// Type of context (form / View)
        /// </summary>
        public ContextType Type { get; set; }

        /// <summary>
        /// Name of the context
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the view parameters collection.
        /// </summary>
        /// <value>The view parameters Collection.</value>
        public ViewParameterCollection ViewParameters { get; set; }

        /// <summary>
        /// Gets or sets the form parameters collection.
        /// </summary>
        /// <value>The form parameters Collection.</value>
        public FormParameterCollection FormParameters { get; set; }
    }
}
