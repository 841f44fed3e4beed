/*
 * Wraps a single K2Field as a persistable item kept in the K2SharePointItemCollection of a
 * SharePointPeopleAndGroupsItem container. The constructor creates a field for this object, and
 * OnLoad replaces it only when the stored content has one. OnSave writes the field only when it is
 * not empty, and Clone deep-copies it.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public class K2SharePointItem : SourceCode.Framework.PersistableContainerObject
    {
        SourceCode.Workflow.Authoring.K2Field _k2Field;

        public K2SharePointItem()
        {
            this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
        }

        public K2SharePointItem(SourceCode.Framework.PersistableContainerObject Parent) : this()
        {
            this.Container = Parent;
        }
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("K2Field"))
            {
                this.K2Field = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("K2Field");
            }
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                content.SetProperty("K2Field", _k2Field);
            }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // The container must be a SharePointPeopleAndGroupsItem. For any other container,
                // or none, the as cast gives null and reading the collection throws
                // NullReferenceException.
                return (this.Container as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem).K2SharePointItemCollection;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_k2Field != null)
                {
                    _k2Field.Dispose();
                }
            }
            // The reference is cleared on both paths, while the field itself is disposed only when
            // disposing is true.
            _k2Field = null;

            base.Dispose(disposing);
        }

        public SourceCode.Workflow.Authoring.K2Field K2Field
        {
            get
            {
                // Lazily recreates a field for this object after Dispose or a null assignment.
                if (_k2Field == null)
                {
                    this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
                }
                return _k2Field;
            }
            set
            {
                OnNotifyPropertyChanged<SourceCode.Workflow.Authoring.K2Field>("K2Field", ref _k2Field, value);
            }
        }

        public override T Clone<T>()
        {
            SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2SharePointItem K2SharePointItem = base.Clone<K2SharePointItem>();
            // Only a non-empty field is deep-cloned; otherwise the clone keeps the field that
            // base.Clone gave it.
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(this._k2Field))
            {
                K2SharePointItem.K2Field = this._k2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }
            return K2SharePointItem as T;
        }
    }
}
