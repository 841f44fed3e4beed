/*
 * A smart field tagged as a SmartObject smart field, adding a filter type text and an optional
 * ordering flag.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeSmartObjectSmartField : ShapeSmartField
    {
        public ShapeSmartObjectSmartField()
            : base()
        {
            this.SmartFieldType = SmartFieldTypes.SmartObjectSmartField;
        }

        public string FilterType { get; set; }

        public bool? OrderedBy { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only null is skipped here, so an empty filter type is saved and reloads as an empty
            // string.
            if (FilterType != null)
                content.SetProperty("FilterType", FilterType);

            // Three states: null is not written and stays null on load, while true and false are
            // both stored.
            if (OrderedBy.HasValue)
                content.SetProperty("OrderedBy", OrderedBy.Value);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("FilterType"))
                this.FilterType = content.GetPropertyAsString("FilterType");

            if (content.HasProperty("OrderedBy"))
                this.OrderedBy = content.GetPropertyAsBoolean("OrderedBy");
        }
    }
}
