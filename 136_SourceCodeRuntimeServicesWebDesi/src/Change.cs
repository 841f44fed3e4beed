using System;

namespace SourceCode.Runtime.Services.WebDesigner
{
    /// <summary>
    /// Describes one rename or replacement to apply to the process XML. OldValue and NewValue are
    /// cast by the resolver according to Type, so both must hold the class that matches Type or the
    /// cast yields null.
    /// </summary>
    public class Change
    {
        public enum ChangeType
        {
            SmartObjectFieldPart,
            EnvironmentFieldPart,
            User,
            DataField,
            FormsPage,
            FormsRule,
            FormsHandler,
            Role,
            ActiveDirectory
        }
        /// <summary>
        /// Empty means the change applies to every activity and to the process settings. Otherwise
        /// it is compared with the activity displayname.
        /// </summary>
        public string ActivityName { get; set; }
        /// <summary>
        /// Every activity may contain custom xml properties, this allows us to know
        /// the location of the change in order to make a proper change in the backend xml.
        /// Therefore, the focus is narrowed to that location and the change only affects
        /// resources with the same properties path.
        /// </summary>
        public string SubSectionXPath { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public ChangeType Type { get; set; }
        /// <summary>
        /// Leaves SubSectionXPath empty, so the change is applied while walking the whole activity
        /// event rather than one property path.
        /// </summary>
        public Change(ChangeType type, object oldValue, object newValue, string activityName) : this(type, oldValue, newValue, activityName, string.Empty) { }
        public Change(ChangeType type, object oldValue, object newValue, string activityName, string subSectionXPath)
        {
            Type = type;
            OldValue = oldValue;
            NewValue = newValue;
            ActivityName = activityName;
            SubSectionXPath = subSectionXPath;
        }
        public Change(ChangeType type, object oldValue, object newValue) : this(type, oldValue, newValue, string.Empty) { }
    }
}
