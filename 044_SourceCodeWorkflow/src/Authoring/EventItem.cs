using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Defines a base class for an "Event" such as a single activity event or a "Catch All" event.
    /// </summary>
    public abstract class EventItem : ExecutableItem
    {
        /// <summary>
        /// Holds serialization state information for the current thread.
        /// </summary>
        [ThreadStatic]
        internal static Stack<EventItemSerializationState> SerializationStates;

        #region Member Variables.

        /// <summary>
        /// Only true values are written on save, so a missing property on load means the field
        /// keeps its default of false.
        /// </summary>
        private bool _notification = false;

        private bool _allowAnyUserToFinishEvent = false;

        private bool _useCustomNotification = false;

        private NotificationMessage _notificationMessage;

        /// <summary>
        /// One entry is pushed per nested NotificationMessage load, so the inner object can read
        /// the custom-notification flag of the event item that owns it.
        /// </summary>
        internal class EventItemSerializationState
        {
            public bool HasUseCustomNotification;
            public bool UseCustomNotification;
        }

        #endregion Member Variables.

        #region Constructors.

        /// <summary>
        /// Defines a default constructor for <see cref="EventItem"/> objects.
        /// </summary>
        public EventItem()
        {
            // The base marks the object as modified when PropertyName is assigned, so the flag is
            // reset afterwards to leave a new item unmodified.
            PropertyName = "EventItem";
            SetModified(false);
        }

        #endregion Constructors.

        #region Public Properties.

        /// <summary>
        /// Gets and sets whether any user or only specific identities can finish the event.
        /// </summary>
        public bool AllowAnyUserToFinishEvent
        {
            get { return _allowAnyUserToFinishEvent; }
            set { OnNotifyPropertyChanged("AllowAnyUserToFinishEvent", ref _allowAnyUserToFinishEvent, value); }
        }

        /// <summary>
        /// Gets and sets whether a notification is sent to the user(s).
        /// </summary>
        public bool Notification
        {
            get { return _notification; }
            set { OnNotifyPropertyChanged("Notification", ref _notification, value); }
        }

        /// <summary>
        /// Gets and sets whether a custom notification is sent to the user(s).
        /// </summary>
        public bool UseCustomNotification
        {
            get { return _useCustomNotification; }
            set { OnNotifyPropertyChanged("UseCustomNotification", ref _useCustomNotification, value); }
        }

        /// <summary>
        /// Gets and sets the notification message.
        /// </summary>
        public NotificationMessage NotificationMessage
        {
            // Reading this property never returns null; the first read creates an empty message
            // through the setter, so change notification is raised.
            get
            {
                if (_notificationMessage == null)
                {
                    NotificationMessage = new NotificationMessage();
                }
                return _notificationMessage;
            }
            set { OnNotifyPropertyChanged("NotificationMessage", ref _notificationMessage, value); }
        }

        /// <summary>
        /// Gets the parent event.
        /// </summary>
        public Event Event
        {
            get { return Parent as Event; }
        }

        #endregion Public Properties.

        #region Internal Methods.

        /// <summary>
        /// Creates a code generator for this executable item.
        /// </summary>
        /// <returns>Returns an executable item code generator.</returns>
        internal override ExecutableItemCodeGenerator CreateGenerator()
        {
            return new EventItemCodeGenerator(this);
        }

        #endregion Internal Methods.

        #region Protected Methods.

        /// <summary>
        /// Called after the object has been saved.
        /// </summary>
        /// <param name="content">The content collection being saved.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only true flags are written, which keeps saved content small; OnLoad treats an
            // absent flag as false.
            if (_allowAnyUserToFinishEvent)
            {
                content.SetProperty("AllowAnyUserToFinishEvent", _allowAnyUserToFinishEvent);
            }

            if (_notification)
            {
                content.SetProperty("Notification", _notification);
            }

            if (_useCustomNotification)
            {
                content.SetProperty("UseCustomNotification", _useCustomNotification);
            }

            // Reading the property here would create an empty message, so the field is checked
            // directly to avoid saving one that was never used.
            if ((_notificationMessage != null))
            {
                content.SetProperty("NotificationMessage", _notificationMessage);
            }
        }

        /// <summary>
        /// Called after the object has been loaded.
        /// </summary>
        /// <param name="content">The content collection being loaded.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("AllowAnyUserToFinishEvent"))
            {
                AllowAnyUserToFinishEvent = content.GetPropertyAsBoolean("AllowAnyUserToFinishEvent");
            }

            if (content.HasProperty("Notification"))
            {
                Notification = content.GetPropertyAsBoolean("Notification");
            }

            if (content.HasProperty("UseCustomNotification"))
            {
                UseCustomNotification = content.GetPropertyAsBoolean("UseCustomNotification");
            }

            // The state is pushed before the message is deserialized and popped in finally, so a
            // failing load cannot leave a stale flag for the next event item on this thread. The
            // stack is dropped once empty, so later loads start clean.
            if (content.HasProperty("NotificationMessage"))
            {
                //This is quite nasty, but because the API to deserialize an object in IPersistable does not flow in any additional information to the 
                //PersistableObject we need to use thread static variables with flags set before calling the deserialization code. See NotificationMessage for the other end of this.
                //We need the else flags as well because we don't want to continue using the flags when deserializing other EventItems
                try
                {
                    //Initialise the object state
                    if (SerializationStates == null) SerializationStates = new Stack<EventItemSerializationState>();

                    //Store the objects state
                    EventItemSerializationState state = new EventItemSerializationState()
                                                        {
                                                            HasUseCustomNotification = content.HasProperty("UseCustomNotification"),
                                                            UseCustomNotification = content.HasProperty("UseCustomNotification") && content.GetPropertyAsBoolean("UseCustomNotification")
                                                        };

                    //We push the state
                    SerializationStates.Push(state);

                    //We deserialize
                    NotificationMessage = (NotificationMessage)content.GetPropertyAsPersistableObject("NotificationMessage");
                }
                finally
                {
                    //We pop the state data
                    SerializationStates.Pop();

                    //Removing the stack object from the thread
                    if (SerializationStates.Count == 0) SerializationStates = null;
                }
            }
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <typeparam name="T">The type of object to clone.</typeparam>
        /// <returns>A clone of the object.</returns>
        public override T Clone<T>()
        {
            // The fields are read directly, so an unused notification message is never created
            // just to be cloned; a message that exists is deep-cloned.
            EventItem clone = base.Clone<EventItem>();

            clone.AllowAnyUserToFinishEvent = _allowAnyUserToFinishEvent;
            clone.Notification = _notification;
            clone.UseCustomNotification = _useCustomNotification;
            if (_notificationMessage != null)
            {
                clone.NotificationMessage = _notificationMessage.Clone<NotificationMessage>();
            }

            return clone as T;
        }

        #endregion Protected Methods.
    }
}
