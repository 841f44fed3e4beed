/*
 * Records by name up to four handler methods a control has for resize and size-save events, and
 * calls them by reflection. A caller must first pass the owning control to SetOwningControl.
 * InvokeDelegate then finds the public method named for the event on the control's type. It checks
 * that the method fits the EventHandler signature and invokes it with the sender and empty event
 * args. Several instances may decorate one class, and they are inherited.
 */
namespace SourceCode.Management.Controls.Framework
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Attribute to designate SizeChanged event handling methods
    /// in UI Controls who inherit IUIResizeAssistanceAttribute as well.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class UISizeHandlerAttribute : Attribute
    {
        /// <summary>
        /// Selects which of the four stored method names HasEventMethod and InvokeDelegate look at.
        /// </summary>
        public enum UIResizeEventTypes
        {
            PreResize,
            PostResize,

            PreSizeSave,
            PostSizeSave
        }

        string preResizeMethodName;

        string postResizeMethodName;

        string preSaveSizeMethodName;

        string postSaveSizeMethodName;

        private Control owningControl;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="postResizeMethodName"></param>
        public UISizeHandlerAttribute(string postResizeMethodName) => this.postResizeMethodName = postResizeMethodName;

        /// <summary>
        /// Overloadded Constructor
        /// </summary>
        /// <param name="postResizeMethodName"></param>
        /// <param name="postSaveSizeMethodName"></param>
        public UISizeHandlerAttribute(string postResizeMethodName, string postSaveSizeMethodName)
        {
            this.postResizeMethodName = postResizeMethodName;
            this.postSaveSizeMethodName = postSaveSizeMethodName;
        }

        /// <summary>
        /// Arguments are stored in order as the pre-resize, post-resize, pre-save and post-save
        /// names; the shorter constructors leave the others null.
        /// </summary>
        public UISizeHandlerAttribute(string preResizeDelegate, string postResizeDelegate, string preSaveSizeDelegate, string postSaveSizeDelete)
        {
            this.preResizeMethodName = preResizeDelegate;
            this.postResizeMethodName = postResizeDelegate;
            this.preSaveSizeMethodName = preSaveSizeDelegate;
            this.postSaveSizeMethodName = postSaveSizeDelete;
        }

        /// <summary>
        /// A null or empty name counts as no handler, so unset names and unknown enum values both
        /// give false.
        /// </summary>
        public bool HasEventMethod(UIResizeEventTypes method)
        {
            switch (method)
            {
                case UIResizeEventTypes.PreResize:
                    return !string.IsNullOrEmpty(this.preResizeMethodName);
                case UIResizeEventTypes.PostResize:
                    return !string.IsNullOrEmpty(this.postResizeMethodName);
                case UIResizeEventTypes.PreSizeSave:
                    return !string.IsNullOrEmpty(this.preSaveSizeMethodName);
                case UIResizeEventTypes.PostSizeSave:
                    return !string.IsNullOrEmpty(this.postSaveSizeMethodName);
                default:
                    return false;
            }
        }

        public void InvokeDelegate(UIResizeEventTypes method, object sender)
        {
            // Nothing runs before SetOwningControl has been called, or when no name is stored for
            // the event.
            if (this.owningControl == null || !this.HasEventMethod(method))
            {
                return;
            }

            MethodInfo methodInfo = null;
            switch (method)
            {
                case UIResizeEventTypes.PreResize:
                    // GetMethod with only a name finds public methods and throws
                    // AmbiguousMatchException if the name is overloaded; a missing method gives
                    // null and the call is skipped.
                    methodInfo = this.owningControl.GetType().GetMethod(this.preResizeMethodName);
                    break;
                case UIResizeEventTypes.PostResize:
                    methodInfo = this.owningControl.GetType().GetMethod(this.postResizeMethodName);
                    break;
                case UIResizeEventTypes.PostSizeSave:
                    methodInfo = this.owningControl.GetType().GetMethod(this.postSaveSizeMethodName);
                    break;
                case UIResizeEventTypes.PreSizeSave:
                    methodInfo = this.owningControl.GetType().GetMethod(this.preSaveSizeMethodName);
                    break;
                default:
                    break;
            }

            if (methodInfo != null && this.IsValidDelegate( methodInfo ) )
            {
                methodInfo.Invoke(this.owningControl, new object[] { sender, EventArgs.Empty });
            }
        }

        public void SetOwningControl(Control control) => this.owningControl = control;

        /// <summary>
        /// With throwOnBindFailure false, CreateDelegate returns null instead of throwing when the
        /// method can't bind to EventHandler, such as a method with no parameters; instance methods
        /// are bound to the owning control.
        /// </summary>
        private bool IsValidDelegate(MethodInfo method)
        {
            if (method.IsStatic)
            {
                return Delegate.CreateDelegate(typeof(EventHandler), method, false) != null;
            }
            return Delegate.CreateDelegate(typeof(EventHandler), owningControl, method, false) != null;
        }
    }
}
