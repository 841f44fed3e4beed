/*
 * Extends a shape item with data-field settings: three flags and a control name. Each value is
 * written only when it differs from its default. On load, a missing key means the property keeps
 * its current value.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeDataField : ShapeItemBase
    {
        public bool SystemField { get; set; }

        public bool IsEmptyValue { get; set; }

        public bool ManuallySetEmptyCheckbox { get; set; }

        public string DataFieldControl { get; set; }

        public ShapeDataField() : base() { }
        /// <summary>
        /// Sets only the two given values; the other flags start false.
        /// </summary>
        public ShapeDataField(bool systemField, string dataFieldControl) 
        {
            this.SystemField = systemField;
            this.DataFieldControl = dataFieldControl;
        }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only true is written; a false flag is stored as a missing key.
            if (SystemField)
                content.SetProperty("SystemField", SystemField);

            if (IsEmptyValue)
                content.SetProperty("IsEmptyValue", IsEmptyValue);

            if (ManuallySetEmptyCheckbox)
                content.SetProperty("ManuallySetEmptyCheckbox", ManuallySetEmptyCheckbox);

            // Null and empty names are both skipped, so an empty name loads back as null.
            if (!String.IsNullOrEmpty(DataFieldControl))
                content.SetProperty("DataFieldControl", DataFieldControl);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Values are read back with the same keys that OnSave uses; renaming a key on one side
            // only loses that value.
            if (content.HasProperty("SystemField"))
                SystemField = content.GetPropertyAsBoolean("SystemField");

            if (content.HasProperty("IsEmptyValue"))
                IsEmptyValue = content.GetPropertyAsBoolean("IsEmptyValue");

            if (content.HasProperty("ManuallySetEmptyCheckbox"))
                ManuallySetEmptyCheckbox = content.GetPropertyAsBoolean("ManuallySetEmptyCheckbox");

            if (content.HasProperty("DataFieldControl"))
                DataFieldControl = content.GetPropertyAsString("DataFieldControl");
        }

        #endregion
    }
}
