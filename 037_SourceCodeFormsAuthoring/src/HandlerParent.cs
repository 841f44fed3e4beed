using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// An event or action: an object that holds a collection of handlers.
    /// </summary>
    public abstract class HandlerParent : BaseObject
    {
        /// <summary>
        /// Gets the handlers of this object.
        /// </summary>
        public abstract HandlerCollection Handlers { get; }
    }
}
