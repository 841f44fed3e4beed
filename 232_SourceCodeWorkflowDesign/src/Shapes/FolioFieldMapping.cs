/*
 * Ties a bind type to a single source field part, with no destination or direction. Both setters
 * report changes through OnNotifyPropertyChanged. Clone copies the bind type and clones the part.
 * OnSave and OnLoad persist both values after the base data, and AddMappingParts writes them as a
 * marker followed by two text parts for runtime data.
 */
using SourceCode.Framework;
using SourceCode.Framework.Collections;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    public class FolioFieldMapping : Mapping
    {
        private BindFieldTypes _bindType;
        private K2FieldPart _sourceFieldName;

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

        public override T Clone<T>()
        {
            // The source part is cloned rather than shared, so Dispose on either copy releases
            // only its own part; a null part stays null.
            FolioFieldMapping tempItem = base.Clone<FolioFieldMapping>();
            tempItem.BindType = this.BindType;
            tempItem.SourceFieldName = this.SourceFieldName?.Clone<K2FieldPart>();
            return (tempItem as T);
        }

        #region GetRuntimeData

        /// <summary>
        /// Produces three parts in order: the literal "FolioFieldMapping", the bind type's integer
        /// value as text, then the source text. For example, a bind type with value 3 gives
        /// "FolioFieldMapping", "3", source text.
        /// </summary>
        protected override internal void AddMappingParts(K2FieldPartCollection mappingParts)
        {
            mappingParts.Add("FolioFieldMapping");
            mappingParts.Add(((int)BindType).ToString());
            mappingParts.Add(SourceFieldName.Text);
        }

        #endregion

        #region Serialisation

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // BindType is read unconditionally; SourceFieldName is replaced only when the content
            // holds it.
            this.BindType = (BindFieldTypes)content.GetPropertyAsEnum("BindType", typeof(BindFieldTypes));
            if (content.HasProperty("SourceFieldName"))
            {
                this.SourceFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("SourceFieldName");
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("BindType", this._bindType);
            content.SetProperty("SourceFieldName", this._sourceFieldName);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SourceFieldName?.Dispose();
            }
        }
    }
}
