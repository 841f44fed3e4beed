/*
 * Wraps a free-text environment setting whose stored value is exposed unchanged as FieldValue.
 * InitializeCustomProperties copies the base Value into the backing field after the base
 * initialisation, and CreateValueFromCustomProperties returns that same field, so the two methods
 * mirror each other. Validation adds nothing to the base check.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class MiscellaneousField : EnvironmentField
    {
        public MiscellaneousField()
        {
        }

        /// <summary>
        /// This is the serialization constructor; it hands state restoration to the base class and
        /// sets no field of its own.
        /// </summary>
        private MiscellaneousField(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        [FieldDisplayable("FieldValue", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelFieldValue", typeof(MiscellaneousField))]
        public String FieldValue
        {
            get { return this._fieldValue; }
            set { this._fieldValue = value; }
        }

        public override string CreateValueFromCustomProperties()
        {
            return this._fieldValue;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            this._fieldValue = this.Value;
        }

        public override FieldValidationResult OnValidate()
        {
            return base.OnValidate();
        }

        protected override void Dispose(bool disposing)
        {
            // The backing string is cleared before the base dispose runs, whatever the value of
            // disposing.
            this._fieldValue = null;
            base.Dispose(disposing);
        }

        private String _fieldValue;
    }
}
