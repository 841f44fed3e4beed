/*
 * Describes one field-to-field mapping by a bind type, a source field part, a destination field
 * part and a data direction, each set through OnNotifyPropertyChanged so changes are reported.
 * Clone copies both enums and clones each field part. OnSave and OnLoad persist the four values
 * under fixed property names after the base class handles its own data. AddMappingParts flattens
 * the values into a runtime part list, and Dispose releases both field parts.
 */
using SourceCode.Framework;
using SourceCode.Framework.Collections;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    public class FieldMapping : Mapping
    {
        private BindFieldTypes _bindType;
        private K2FieldPart _sourceFieldName;
        private K2FieldPart _destinationFieldName;
        private DataDirections _bindDirection;

        public BindFieldTypes BindType
        {
            get { return _bindType; }
            set { OnNotifyPropertyChanged<BindFieldTypes>("BindType", ref _bindType, value); }
        }

        public K2FieldPart SourceFieldName
        {
            get { return _sourceFieldName; }
            set { OnNotifyPropertyChanged<K2FieldPart>("SourceFieldName", ref _sourceFieldName, value); }
        }

        public K2FieldPart DestinationFieldName
        {
            get { return _destinationFieldName; }
            // Unlike the other setters in this class, this one passes an extra true argument to
            // OnNotifyPropertyChanged.
            set { OnNotifyPropertyChanged<K2FieldPart>("DestinationFieldName", ref _destinationFieldName, value, true); }
        }

        public DataDirections BindDirection
        {
            get { return _bindDirection; }
            set { OnNotifyPropertyChanged<DataDirections>("BindDirection", ref _bindDirection, value); }
        }

        public override T Clone<T>()
        {
            // Starts from the base clone, then copies the enums by value and clones each field
            // part, so the clone does not hold this item's part objects; a null part stays null
            // through the null-conditional call.
            FieldMapping tempItem = base.Clone<FieldMapping>();
            tempItem.BindType = this.BindType;
            tempItem.SourceFieldName = this.SourceFieldName?.Clone<K2FieldPart>();
            tempItem.DestinationFieldName = this.DestinationFieldName?.Clone<K2FieldPart>();
            tempItem.BindDirection = this.BindDirection;
            return (tempItem as T);
        }

        #region GetRuntimeData

        /// <summary>
        /// Appends five parts in a fixed order: the literal "FieldMapping", the bind type as its
        /// integer in text, the source text, the destination text, then the direction as its
        /// integer in text. For example, a bind type with value 1 and a direction with value 2 give
        /// "FieldMapping", "1", source, destination, "2". Changing this order changes the runtime
        /// data produced.
        /// </summary>
        protected override internal void AddMappingParts(K2FieldPartCollection mappingParts)
        {
            mappingParts.Add("FieldMapping");
            mappingParts.Add(((int)BindType).ToString());
            mappingParts.Add(SourceFieldName.Text);
            mappingParts.Add(DestinationFieldName.Text);
            mappingParts.Add(((int)BindDirection).ToString());
        }

        #endregion

        #region Serialisation

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Both enums are read without a HasProperty check, while each field part is replaced
            // only when it was saved, so a missing part keeps its current value.
            this.BindType = (BindFieldTypes)content.GetPropertyAsEnum("BindType", typeof(BindFieldTypes));
            this.BindDirection = (DataDirections)content.GetPropertyAsEnum("BindDirection", typeof(DataDirections));
            if (content.HasProperty("SourceFieldName"))
            {
                this.SourceFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("SourceFieldName");
            }
            if (content.HasProperty("DestinationFieldName"))
            {
                this.DestinationFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("DestinationFieldName");
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Writes the backing fields directly, including a null field part, while OnLoad
            // assigns through the properties so the change notifications fire.
            content.SetProperty("BindType", this._bindType);
            content.SetProperty("SourceFieldName", this._sourceFieldName);
            content.SetProperty("DestinationFieldName", this._destinationFieldName);
            content.SetProperty("BindDirection", this._bindDirection);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SourceFieldName?.Dispose();
                this.DestinationFieldName?.Dispose();
            }
        }
    }
}
