/*
 * Wraps a forms rule event as a view model. Its display name and location are looked up once, at
 * construction, through the RuleHelper.
 */
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    public class RuleModel : ModelBase
    {
        private Event _evt;

        public string Location { get; private set; }
        public RuleModel(Event evt, RuleHelper helper)
            : base(evt.DefinitionGuid)
        {
            _evt = evt;
            InitDisplayName(helper);
        }

        protected override void InitDisplayName(RuleHelper helper)
        {
            DisplayName = helper.GetEventFriendlyName(_evt, false);
            Location = helper.GetEventLocation(_evt);
        }

        internal Event InnerItem
        {
            get { return _evt; }
        }

        public string UID
        {
            // Joins ID with the event's instance and subform GUIDs using underscores, so events
            // that differ only in instance or subform get different values.
            get { return string.Format("{0}_{1}_{2}", ID, _evt.InstanceGuid, _evt.SubFormGuid); }
        }
    }
}
