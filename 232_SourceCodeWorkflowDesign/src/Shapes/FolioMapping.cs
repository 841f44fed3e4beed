/*
 * Wraps one K2Field that holds the folio for a mapping, and treats an empty field as absent
 * throughout. Clone does not copy an empty field, OnSave writes nothing for it, and Dispose skips
 * it. OnLoad fills a missing property with a new empty K2Field, so Folio is not null after
 * loading.
 */
using SourceCode.Framework;
using SourceCode.Framework.Collections;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    public class FolioMapping : Mapping
    {
        private K2Field _folio;

        public K2Field Folio
        {
            get { return _folio; }
            set { OnNotifyPropertyChanged<K2Field>("Folio", ref _folio, value); }
        }

        public override T Clone<T>()
        {
            FolioMapping tempItem = base.Clone<FolioMapping>();
            if (!K2Field.IsNullOrEmpty(this.Folio))
            {
                tempItem.Folio = this.Folio.Clone<K2Field>();
            }
            return (tempItem as T);
        }

        #region GetRuntimeData

        protected override internal void AddMappingParts(K2FieldPartCollection mappingParts)
        {
            // Adds the literal "FolioMapping", then the folio field itself as a part rather than
            // its text.
            mappingParts.Add("FolioMapping");
            mappingParts.Add(Folio);
        }

        #endregion

        #region Serialisation

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if(content.HasProperty("Folio"))
            {
                this.Folio = (K2Field)content.GetPropertyAsPersistableObject("Folio");
            }
            else
            {
                // OnSave omits an empty folio, so on load its absence is restored as an empty
                // field instead of null.
                this.Folio = new K2Field();
            }
            
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(this._folio))
            {
                content.SetProperty("Folio", this._folio);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!K2Field.IsNullOrEmpty(this.Folio))
                {
                    this.Folio.Dispose();
                }
            }
        }
    }
}
