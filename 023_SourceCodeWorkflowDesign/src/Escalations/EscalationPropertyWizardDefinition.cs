/*
 * Property wizard definition for escalations that adds one AdvancedMode flag to the state the base
 * class already persists. The flag raises change notification when set through the property.
 * OnLoad restores it only when the stored content carries it. OnSave writes it only when true, so
 * a false value is stored by leaving it out and reads back as the field's false default.
 */
using SourceCode.Configuration;
using SourceCode.Framework.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Framework.Design.Collections;
using SourceCode.Framework.Serialization;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design.WorkingHours;
using SourceCode.Framework.Utilities;
using SourceCode.Workflow.Authoring.Framework.Design;

namespace SourceCode.Workflow.Design.Escalations
{
    [Framework.Design.K2Image(typeof(Escalations.EscalationImage))]
    public class EscalationPropertyWizardDefinition : Framework.PropertyWizardDefinition
    {
        #region Private fields

        private bool _advancedMode = false;

        #endregion Private fields

        #region Constructors

        public EscalationPropertyWizardDefinition()
        {
        }

        public EscalationPropertyWizardDefinition(PropertyWizardElement element)
            : base(element)
        {
        }

        #endregion Constructors

        #region Properties

        public bool AdvancedMode
        {
            get { return _advancedMode; }
            set { OnNotifyPropertyChanged("AdvancedMode", ref _advancedMode, value); }
        }

        #endregion Properties

        #region Data Handling

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Base content is loaded first. The field is assigned directly, so loading raises no
            // AdvancedMode change notification, and content without the property leaves the field
            // unchanged.
            if (content.HasProperty("AdvancedMode"))
                _advancedMode = content.GetPropertyAsBoolean("AdvancedMode");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only true is written; a missing property loads as the false default, so the round
            // trip still holds.
            if (_advancedMode != false)
                content.SetProperty("AdvancedMode", _advancedMode);
        }

        #endregion Data Handling

        #region Dispose

        /// <summary>
        /// Adds nothing beyond the base disposal, since the only field here is a bool.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion Dispose
    }
}
