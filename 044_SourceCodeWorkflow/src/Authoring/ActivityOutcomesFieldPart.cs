using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Represents a Activity Outcomes Field Part.
    /// </summary>
    public class ActivityOutcomesFieldPart : K2FieldPart
    {
        private Activity _activity;

        /// <summary>
        /// Gets and sets the referenced activity.
        /// </summary>
        public Activity Activity
        {
            get
            {
                return _activity;
            }
            set
            {
                // The extra true argument is passed through to the base notification, unlike the
                // other setters.
                OnNotifyPropertyChanged("Activity", ref _activity, value, true);
            }
        }

        /// <summary>
        /// Gets the field's description.
        /// </summary>
        public override string Description
        {
            get
            {
                return (this.Activity != null) ? Activity.Name : String.Empty;
            }
        }

        #region Protected Properties

        /// <summary>
        /// Gets the Resolver ID of this field part.
        /// </summary>
        protected internal override string ResolverId
        {
            get
            {
                return "6a69c019-d4b0-4b97-aa1d-307c91700728";
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Called when the object is saved.
        /// </summary>
        /// <param name="content"> The ISerializationInfo to save the content to. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The activity is stored as a reference rather than as a nested copy; on load it is
            // only registered and is resolved later by the serializer.
            if ((_activity != null))
            {
                content.SetPropertyAsReference("Activity", _activity);
            }
        }

        /// <summary>
        /// Called when the object is loaded.
        /// </summary>
        /// <param name="content"> The ISerializationInfo to load the content from. </param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Activity"))
            {
                content.RegisterReferenceProperty("Activity");
            }
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <typeparam name="T"> The type of object to clone. </typeparam>
        /// <returns>  Returns a clone of the item as the specified object type. </returns>
        public override T Clone<T>()
        {
            // The clone shares the same Activity instance, because a reference to another item
            // must not be duplicated.
            ActivityOutcomesFieldPart part = base.Clone<T>() as ActivityOutcomesFieldPart;
            if (part != null && _activity != null)
            {
                part.Activity = _activity;
            }
            return part as T;
        }
        #endregion

        /// <summary>
        /// Runtime data is the activity name, or an empty string when no activity is set.
        /// </summary>
        public override string OnGetGetRuntimeData()
        {
            if (_activity != null)
                return _activity.Name;
            else
                return "";
        }
    }
}
