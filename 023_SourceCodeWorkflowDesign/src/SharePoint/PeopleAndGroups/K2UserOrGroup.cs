/*
 * Represents a user or group entry with an IsLockedForEdit flag, a K2Field and a collection of
 * SharePointPermission objects, kept in the K2UserOrGroupCollection of its
 * SharePointPeopleAndGroupsItem container. The constructors create an empty field and collection
 * built with this object. OnLoad overwrites the flag and field only when they are present, and
 * fills the existing collection from the stored list. OnSave always writes the flag and the list,
 * and writes the field only when it is not empty. Dispose and Clone both walk the permissions one
 * by one.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public class K2UserOrGroup : SourceCode.Framework.PersistableContainerObject
    {
        bool _bIsLockedForEdit;
        SourceCode.Workflow.Authoring.K2Field _k2Field;
        SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPermissionCollection _sharePointPermissionCollection;

        public K2UserOrGroup()
        {
            _bIsLockedForEdit = false;
            this.K2Field = new SourceCode.Workflow.Authoring.K2Field(this);
            // The collection is created through the setter so that it already exists when OnLoad
            // fills it.
            this.SharePointPermissionCollection = new SharePointPermissionCollection(this);
        }

        public K2UserOrGroup(SourceCode.Framework.PersistableContainerObject Parent) : this()
        {
            this.Container = Parent;
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("IsLockedForEdit"))
            {
                _bIsLockedForEdit = content.GetPropertyAsBoolean("IsLockedForEdit");
            }
            if (content.HasProperty("K2Field"))
            {
                this.K2Field = (SourceCode.Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject("K2Field");
            }
            if (content.HasProperty("SharePointPermissionCollection"))
            {
                // Loads into the current collection rather than replacing it, going through the
                // getter so a missing collection is created first.
                content.GetListProperty("SharePointPermissionCollection", this.SharePointPermissionCollection);
            }
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("IsLockedForEdit", _bIsLockedForEdit);
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(_k2Field))
            {
                content.SetProperty("K2Field", _k2Field);
            }
            // Written unconditionally, so an empty permission list is still saved.
            content.SetListProperty("SharePointPermissionCollection", _sharePointPermissionCollection);
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Same precondition as the other item type: a container that is not a
                // SharePointPeopleAndGroupsItem makes the as cast null and this access throw.
                return (this.Container as SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPeopleAndGroupsItem).K2UserOrGroupCollection;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // An empty collection is skipped; otherwise each permission is disposed before the
                // collection is emptied, so no disposed permission stays reachable through it.
                if (_sharePointPermissionCollection != null && _sharePointPermissionCollection.Count > 0)
                {
                    foreach (SharePoint.PeopleAndGroups.SharePointPermission Permission in _sharePointPermissionCollection)
                    {
                        Permission.Dispose();
                    }
                    _sharePointPermissionCollection.Clear();
                }

                if (_k2Field != null)
                {
                    _k2Field.Dispose();
                }

            }
            // References are cleared on both paths, while child disposal happens only when
            // disposing is true.
            _k2Field = null;
            _sharePointPermissionCollection = null;
            base.Dispose(disposing);
        }

        public bool IsLockedForEdit
        {
            get
            {
                return _bIsLockedForEdit;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsLockedForEdit", ref _bIsLockedForEdit, value);
            }
        }

        public SourceCode.Workflow.Authoring.K2Field K2Field
        {
            get
            {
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

        public SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPermissionCollection SharePointPermissionCollection
        {
            get
            {
                // Lazily recreates an empty collection for this object, so callers never receive
                // null.
                if (_sharePointPermissionCollection == null)
                {
                    this.SharePointPermissionCollection = new SharePointPermissionCollection(this);
                }
                return _sharePointPermissionCollection;
            }
            set
            {
                OnNotifyPropertyChanged<SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPermissionCollection>("SharePointPermissionCollection", ref _sharePointPermissionCollection, value);
            }
        }

        public override T Clone<T>()
        {
            SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2UserOrGroup K2UserOrGroup = base.Clone<K2UserOrGroup>();
            K2UserOrGroup.IsLockedForEdit = this._bIsLockedForEdit;
            if (!SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(this._k2Field))
            {
                K2UserOrGroup.K2Field = this._k2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }
            // Appends a clone of each source permission to the clone's collection, reached through
            // its getter so the collection is created if missing.
            foreach (SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.SharePointPermission SharePointPermission in this._sharePointPermissionCollection)
            {
                K2UserOrGroup.SharePointPermissionCollection.Add(SharePointPermission.Clone<SharePoint.PeopleAndGroups.SharePointPermission>());
            }
            // Null when T is not compatible with this type.
            return K2UserOrGroup as T;
        }
    }
}
