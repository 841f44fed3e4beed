/*
 * Models one people-and-groups entry of a user-management event as a tree of persistable objects,
 * along with the permission and user-or-group entries it owns and the collection types that hold
 * them. Each container class keeps its children in fields behind lazy getters, so reading a child
 * property never yields null. Every setter routes through OnNotifyPropertyChanged, including the
 * assignments made inside constructors, getters and OnLoad. OnSave writes state to an
 * ISerializationInfo, and OnLoad reads back only the properties that are present, so anything
 * missing keeps its constructor default. Clone builds copies by cloning each child in turn, and
 * Dispose disposes children, drops the references and then calls the base.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System;
using System.Collections.Generic;
using SourceCode.Workflow;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    /// <summary>
    /// Holds a target, which SharePointItemType picks as a site, list, folder, list item, process
    /// list item or group. It also holds the role-inheritance and permission flags and the users,
    /// groups and permissions tied to that target. ContainedList relies on Container being a
    /// UserManagementEventItem.
    /// </summary>
    public class SharePointPeopleAndGroupsItem : PersistableContainerObject
    {
        #region Private Fields

        /// <summary>
        /// A fresh Guid is made for every constructed instance. When the stored InternalID property
        /// is present, OnLoad replaces it, so a reloaded item keeps its saved identity rather than
        /// the one its constructor generated.
        /// </summary>
        private Guid _internalID;

        /// <summary>
        /// These flags are persisted under the same names as their properties. Their constructor
        /// defaults are false, except for BreakRoleInheritance, which starts true.
        /// </summary>
        private bool _bAssignSiteMemberPermission;
        private bool _bBreakRoleInheritance;
        private bool _bCopyRoleAssignments;
        private bool _bIsLockedForEdit;

        /// <summary>
        /// This child object is owned by the item. OnSave writes it only when non-null, and Dispose
        /// disposes it.
        /// </summary>
        private K2FieldIntegration _k2FieldIntegration;

        /// <summary>
        /// Each location field holds a K2Field parented to this item. OnSave and Clone skip any
        /// location field that K2Field.IsNullOrEmpty reports as empty.
        /// </summary>
        private K2Field _sharePointSite;
        private K2Field _sharePointList;
        private K2Field _sharePointFolder;
        private K2Field _sharePointListItem;

        /// <summary>
        /// Selects which kind of target this entry addresses. It starts as SHAREPOINTSITE and is
        /// written on every save.
        /// </summary>
        private eSharePointItemType _sharePointItemType;

        /// <summary>
        /// Three owned collections of child entries. Each is created with this item as its parent,
        /// saved as a list property, and emptied item by item in Dispose.
        /// </summary>
        private K2SharePointItemCollection _k2SharePointItemCollection;
        private K2UserOrGroupCollection _k2UserOrGroupCollection;
        private UserOrGroupCollection _userOrGroupCollection;

        private SharePointGroup _sharePointGroup;

        /// <summary>
        /// Permissions attached directly to this entry. The same collection type is also owned by
        /// UserOrGroup and K2UserOrGroup, which is why SharePointPermission.ContainedList checks
        /// three container types.
        /// </summary>
        private SharePointPermissionCollection _sharePointPermissionCollection;

        private bool _bResetRoleInheritance;
        private bool _bRevokeDefinitions; 

        #endregion

        /// <summary>
        /// Kinds of target an entry can address. OnSave stores the chosen value, and OnLoad
        /// restores it with GetPropertyAsEnum.
        /// </summary>
        public enum eSharePointItemType
        {
            SHAREPOINTSITE,
            SHAREPOINTLIST,
            SHAREPOINTFOLDER,
            SHAREPOINTLISTITEM,
            K2PROCESSLISTITEM,
            SHAREPOINTGROUP
        }

        #region Constructor & Destructor

        /// <summary>
        /// Object children are created through their property setters with this item as their
        /// parent, so a new item starts with every child non-null and empty.
        /// </summary>
        public SharePointPeopleAndGroupsItem()
            : base()
        {
            _internalID = Guid.NewGuid();

            // Scalar defaults and the item type are written straight to their fields, so unlike
            // the object children they do not pass through OnNotifyPropertyChanged.
            _bAssignSiteMemberPermission = false;
            _bBreakRoleInheritance = true;
            _bCopyRoleAssignments = false;
            _bIsLockedForEdit = false;

            K2FieldIntegration = new K2FieldIntegration(this);

            SharePointSite = new K2Field(this);
            SharePointList = new K2Field(this);
            SharePointFolder = new K2Field(this);
            SharePointListItem = new K2Field(this);

            _sharePointItemType = eSharePointItemType.SHAREPOINTSITE;

            K2SharePointItemCollection = new K2SharePointItemCollection(this);
            K2UserOrGroupCollection = new K2UserOrGroupCollection(this);
            UserOrGroupCollection = new UserOrGroupCollection(this);

            SharePointGroup = new SharePointGroup(this);

            SharePointPermissionCollection = new SharePointPermissionCollection(this);
            _bResetRoleInheritance = false;
            _bRevokeDefinitions = false;
        }

        /// <summary>
        /// The parameterless constructor runs first, so every default and child exists before
        /// Container is set. Those children were created with this item as their parent, not with
        /// Parent.
        /// </summary>
        public SharePointPeopleAndGroupsItem(PersistableContainerObject Parent)
            : this()
        {
            base.Container = Parent;
        }

        #endregion

        #region Persistance

        /// <summary>
        /// Each property is read only when present. For example, content saved without
        /// BreakRoleInheritance loads with it still true. Object properties replace the
        /// constructor-made child through the setter. List properties are read into the existing
        /// collection returned by the getter.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("InternalID"))
            {
                // new Guid(string) throws FormatException if the stored text is not in a Guid
                // format, and that stops the rest of the load.
                _internalID = new Guid(content.GetPropertyAsString("InternalID"));
            }

            if (content.HasProperty("AssignSiteMemberPermission"))
            {
                _bAssignSiteMemberPermission = content.GetPropertyAsBoolean("AssignSiteMemberPermission");
            }

            if (content.HasProperty("BreakRoleInheritance"))
            {
                _bBreakRoleInheritance = content.GetPropertyAsBoolean("BreakRoleInheritance");
            }

            if (content.HasProperty("CopyRoleAssignments"))
            {
                _bCopyRoleAssignments = content.GetPropertyAsBoolean("CopyRoleAssignments");
            }

            if (content.HasProperty("IsLockedForEdit"))
            {
                _bIsLockedForEdit = content.GetPropertyAsBoolean("IsLockedForEdit");
            }

            if (content.HasProperty("K2FieldIntegration"))
            {
                K2FieldIntegration = (K2FieldIntegration)content.GetPropertyAsPersistableObject("K2FieldIntegration");
            }

            if (content.HasProperty("SharePointSite"))
            {
                SharePointSite = (K2Field)content.GetPropertyAsPersistableObject("SharePointSite");
            }

            if (content.HasProperty("SharePointList"))
            {
                SharePointList = (K2Field)content.GetPropertyAsPersistableObject("SharePointList");
            }

            if (content.HasProperty("SharePointFolder"))
            {
                SharePointFolder = (K2Field)content.GetPropertyAsPersistableObject("SharePointFolder");
            }

            if (content.HasProperty("SharePointListItem"))
            {
                SharePointListItem = (K2Field)content.GetPropertyAsPersistableObject("SharePointListItem");
            }

            if (content.HasProperty("SharePointItemType"))
            {
                _sharePointItemType = (eSharePointItemType)content.GetPropertyAsEnum("SharePointItemType", typeof(eSharePointItemType));
            }

            if (content.HasProperty("K2SharePointItemCollection"))
            {
                // The property is passed here rather than the field, so the lazy getter supplies a
                // non-null collection even if the field had been nulled.
                content.GetListProperty("K2SharePointItemCollection", K2SharePointItemCollection);
            }

            if (content.HasProperty("K2UserOrGroupCollection"))
            {
                content.GetListProperty("K2UserOrGroupCollection", K2UserOrGroupCollection);
            }

            if (content.HasProperty("UserOrGroupCollection"))
            {
                content.GetListProperty("UserOrGroupCollection", UserOrGroupCollection);
            }

            if (content.HasProperty("SharePointGroup"))
            {
                SharePointGroup = (SharePointGroup)content.GetPropertyAsPersistableObject("SharePointGroup");
            }

            if (content.HasProperty("SharePointPermissionCollection"))
            {
                content.GetListProperty("SharePointPermissionCollection", SharePointPermissionCollection);
            }

            if (content.HasProperty("ResetRoleInheritance"))
            {
                _bResetRoleInheritance = content.GetPropertyAsBoolean("ResetRoleInheritance");
            }

            if (content.HasProperty("RevokeDefinitions"))
            {
                _bRevokeDefinitions = content.GetPropertyAsBoolean("RevokeDefinitions");
            }
        }

        /// <summary>
        /// Scalars, the item type, SharePointGroup and the four collections are always written.
        /// K2FieldIntegration is written only when non-null, and each location K2Field only when it
        /// is not empty. Because OnLoad leaves absent properties at their constructor defaults, an
        /// empty SharePointFolder saved this way reloads as a fresh empty K2Field.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty(String.Format("InternalID"), _internalID.ToString());

            content.SetProperty("AssignSiteMemberPermission", _bAssignSiteMemberPermission);
            content.SetProperty("BreakRoleInheritance", _bBreakRoleInheritance);
            content.SetProperty("CopyRoleAssignments", _bCopyRoleAssignments);
            content.SetProperty("IsLockedForEdit", _bIsLockedForEdit);

            if (_k2FieldIntegration != null)
            {
                content.SetProperty("K2FieldIntegration", _k2FieldIntegration);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointSite))
            {
                content.SetProperty("SharePointSite", _sharePointSite);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                content.SetProperty("SharePointList", _sharePointList);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                content.SetProperty("SharePointFolder", _sharePointFolder);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                content.SetProperty("SharePointListItem", _sharePointListItem);
            }

            content.SetProperty("SharePointItemType", _sharePointItemType);

            content.SetListProperty("K2SharePointItemCollection", _k2SharePointItemCollection);
            content.SetListProperty("K2UserOrGroupCollection", _k2UserOrGroupCollection);
            content.SetListProperty("UserOrGroupCollection", _userOrGroupCollection);

            content.SetProperty("SharePointGroup", _sharePointGroup);

            content.SetListProperty("SharePointPermissionCollection", _sharePointPermissionCollection);

            content.SetProperty("ResetRoleInheritance", _bResetRoleInheritance);
            content.SetProperty("RevokeDefinitions", _bRevokeDefinitions);
        }

        /// <summary>
        /// Tells the base class which list this item belongs to: the
        /// SharePointPeopleAndGroupsItemCollection of the containing UserManagementEventItem. If
        /// Container is any other type or null, the as-cast yields null and reading the collection
        /// throws NullReferenceException.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return (Container as UserManagementEventItem).SharePointPeopleAndGroupsItemCollection; }
        }

        /// <summary>
        /// Owned children are disposed only when disposing is true, following the standard dispose
        /// pattern. Each non-empty collection has its items disposed and is then cleared. The
        /// fields are nulled in either case, and base.Dispose runs last. Any later read of a child
        /// property builds a new empty child through the lazy getters.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_k2SharePointItemCollection != null &&
                    _k2SharePointItemCollection.Count > 0)
                {
                    foreach (K2SharePointItem item in _k2SharePointItemCollection)
                    {
                        item.Dispose();
                    }

                    // Clearing after the loop drops the collection's references to items that are
                    // now disposed. The Count check above skips both the loop and the Clear for
                    // empty collections.
                    _k2SharePointItemCollection.Clear();
                }

                if (_k2UserOrGroupCollection != null &&
                    _k2UserOrGroupCollection.Count > 0)
                {
                    foreach (K2UserOrGroup item in _k2UserOrGroupCollection)
                    {
                        item.Dispose();
                    }

                    _k2UserOrGroupCollection.Clear();
                }

                if (_userOrGroupCollection != null &&
                    _userOrGroupCollection.Count > 0)
                {
                    foreach (UserOrGroup item in _userOrGroupCollection)
                    {
                        item.Dispose();
                    }

                    _userOrGroupCollection.Clear();
                }

                if (_sharePointPermissionCollection != null &&
                    _sharePointPermissionCollection.Count > 0)
                {
                    foreach (SharePointPermission item in _sharePointPermissionCollection)
                    {
                        item.Dispose();
                    }

                    _sharePointPermissionCollection.Clear();
                }

                // Single child objects are disposed after the collections. This includes
                // SharePointGroup, which lives in no collection.
                if (_k2FieldIntegration != null)
                {
                    _k2FieldIntegration.Dispose();
                }

                if (_sharePointSite != null)
                {
                    _sharePointSite.Dispose();
                }

                if (_sharePointList != null)
                {
                    _sharePointList.Dispose();
                }

                if (_sharePointFolder != null)
                {
                    _sharePointFolder.Dispose();
                }

                if (_sharePointListItem != null)
                {
                    _sharePointListItem.Dispose();
                }

                if (_sharePointGroup != null)
                {
                    _sharePointGroup.Dispose();
                }
            }

            // This nulling sits outside the disposing check, so references are dropped even when
            // only the base cleanup path is taken.
            _k2FieldIntegration = null;
            _sharePointSite = null;
            _sharePointList = null;
            _sharePointFolder = null;
            _sharePointListItem = null;
            _sharePointGroup = null;
            _k2SharePointItemCollection = null;
            _k2UserOrGroupCollection = null;
            _userOrGroupCollection = null;
            _sharePointPermissionCollection = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Every setter in this class passes its backing field by ref to OnNotifyPropertyChanged,
        /// which stores the new value; no setter writes the field itself.
        /// </summary>
        public eSharePointItemType SharePointItemType
        {
            get { return _sharePointItemType; }
            set { OnNotifyPropertyChanged("SharePointItemType", ref _sharePointItemType, value); }
        }

        /// <summary>
        /// InternalID has a public setter, so a caller can replace the generated identity. OnLoad
        /// also overwrites it from stored content.
        /// </summary>
        public Guid InternalID
        {
            get { return _internalID; }
            set { OnNotifyPropertyChanged("InternalID", ref _internalID, value); }
        }

        public bool AssignSiteMemberPermission
        {
            get { return _bAssignSiteMemberPermission; }
            set { OnNotifyPropertyChanged("AssignSiteMemberPermission", ref _bAssignSiteMemberPermission, value); }
        }

        public bool BreakRoleInheritance
        {
            get { return _bBreakRoleInheritance; }
            set { OnNotifyPropertyChanged("BreakRoleInheritance", ref _bBreakRoleInheritance, value); }
        }

        public bool CopyRoleAssignments
        {
            get { return _bCopyRoleAssignments; }
            set { OnNotifyPropertyChanged("CopyRoleAssignments", ref _bCopyRoleAssignments, value); }
        }

        public bool IsLockedForEdit
        {
            get { return _bIsLockedForEdit; }
            set { OnNotifyPropertyChanged("IsLockedForEdit", ref _bIsLockedForEdit, value); }
        }

        /// <summary>
        /// If the field is null, for example after Dispose or after null was assigned, the getter
        /// builds a new child with this item as its parent and assigns it through the setter. The
        /// getter therefore never returns null. The other object-valued properties below follow the
        /// same pattern.
        /// </summary>
        public K2FieldIntegration K2FieldIntegration
        {
            get
            {
                if (_k2FieldIntegration == null)
                {
                    K2FieldIntegration = new K2FieldIntegration(this);
                }

                return _k2FieldIntegration;
            }
            set { OnNotifyPropertyChanged("K2FieldIntegration", ref _k2FieldIntegration, value); }
        }

        public K2Field SharePointSite
        {
            get
            {
                if (_sharePointSite == null)
                {
                    SharePointSite = new K2Field(this);
                }

                return _sharePointSite;
            }
            set { OnNotifyPropertyChanged("SharePointSite", ref _sharePointSite, value); }
        }

        public K2Field SharePointList
        {
            get
            {
                if (_sharePointList == null)
                {
                    SharePointList = new K2Field(this);
                }

                return _sharePointList;
            }
            set { OnNotifyPropertyChanged("SharePointList", ref _sharePointList, value); }
        }

        public K2Field SharePointFolder
        {
            get
            {
                if (_sharePointFolder == null)
                {
                    SharePointFolder = new K2Field(this);
                }

                return _sharePointFolder;
            }
            set { OnNotifyPropertyChanged("SharePointFolder", ref _sharePointFolder, value); }
        }

        public K2Field SharePointListItem
        {
            get
            {
                if (_sharePointListItem == null)
                {
                    SharePointListItem = new K2Field(this);
                }

                return _sharePointListItem;
            }
            set { OnNotifyPropertyChanged("SharePointListItem", ref _sharePointListItem, value); }
        }

        public SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.K2SharePointItemCollection K2SharePointItemCollection
        {
            get
            {
                if (_k2SharePointItemCollection == null)
                {
                    K2SharePointItemCollection = new K2SharePointItemCollection(this);
                }

                return _k2SharePointItemCollection;
            }
            set { OnNotifyPropertyChanged("K2SharePointItemCollection", ref _k2SharePointItemCollection, value); }
        }

        public K2UserOrGroupCollection K2UserOrGroupCollection
        {
            get
            {
                if (_k2UserOrGroupCollection == null)
                {
                    K2UserOrGroupCollection = new K2UserOrGroupCollection(this);
                }

                return _k2UserOrGroupCollection;
            }
            set { OnNotifyPropertyChanged("K2UserOrGroupCollection", ref _k2UserOrGroupCollection, value); }
        }

        public UserOrGroupCollection UserOrGroupCollection
        {
            get
            {
                if (_userOrGroupCollection == null)
                {
                    UserOrGroupCollection = new UserOrGroupCollection(this);
                }

                return _userOrGroupCollection;
            }
            set { OnNotifyPropertyChanged("UserOrGroupCollection", ref _userOrGroupCollection, value); }
        }

        public SharePointGroup SharePointGroup
        {
            get
            {
                if (_sharePointGroup == null)
                {
                    SharePointGroup = new SharePointGroup(this);
                }

                return _sharePointGroup;
            }
            set { OnNotifyPropertyChanged("SharePointGroup", ref _sharePointGroup, value); }
        }

        public SharePointPermissionCollection SharePointPermissionCollection
        {
            get
            {
                if (_sharePointPermissionCollection == null)
                {
                    SharePointPermissionCollection = new SharePointPermissionCollection(this);
                }

                return _sharePointPermissionCollection;
            }
            set { OnNotifyPropertyChanged("SharePointPermissionCollection", ref _sharePointPermissionCollection, value); }
        }

        public bool ResetRoleInheritance
        {
            get { return _bResetRoleInheritance; }
            set { OnNotifyPropertyChanged("ResetRoleInheritance", ref _bResetRoleInheritance, value); }
        }

        public bool RevokeDefinitions
        {
            get { return _bRevokeDefinitions; }
            set { OnNotifyPropertyChanged("RevokeDefinitions", ref _bRevokeDefinitions, value); }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Starts from base.Clone, then copies the flags and item type through the setters and
        /// deep-copies each child by calling its own Clone. An empty location K2Field is not
        /// copied, so the copy keeps the location field it already had. Cloned collection entries
        /// are appended to whatever the copy's collections already hold. If T is not compatible
        /// with this type, the as-cast returns null.
        /// </summary>
        public override T Clone<T>()
        {
            SharePointPeopleAndGroupsItem item = base.Clone<SharePointPeopleAndGroupsItem>();

            item.AssignSiteMemberPermission = _bAssignSiteMemberPermission;
            item.BreakRoleInheritance = _bBreakRoleInheritance;
            item.CopyRoleAssignments = _bCopyRoleAssignments;
            item.IsLockedForEdit = _bIsLockedForEdit;

            // Unlike the location fields, this child and SharePointGroup are cloned without a null
            // check. Clone therefore expects an item whose fields Dispose has not nulled.
            item.K2FieldIntegration = _k2FieldIntegration.Clone<K2FieldIntegration>();

            if (!K2Field.IsNullOrEmpty(_sharePointSite))
            {
                item.SharePointSite = _sharePointSite.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                item.SharePointList = _sharePointList.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                item.SharePointFolder = _sharePointFolder.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                item.SharePointListItem = _sharePointListItem.Clone<K2Field>();
            }

            item.SharePointItemType = _sharePointItemType;

            // Each entry is cloned on its own, so the copy and the original share no child objects
            // within these collections.
            foreach (K2SharePointItem K2sharePointitem in _k2SharePointItemCollection)
            {
                item.K2SharePointItemCollection.Add(K2sharePointitem.Clone<K2SharePointItem>());
            }

            foreach (K2UserOrGroup k2userogroup in _k2UserOrGroupCollection)
            {
                item.K2UserOrGroupCollection.Add(k2userogroup.Clone<K2UserOrGroup>());
            }

            foreach (UserOrGroup userorgroup in _userOrGroupCollection)
            {
                item.UserOrGroupCollection.Add(userorgroup.Clone<UserOrGroup>());
            }

            item.SharePointGroup = _sharePointGroup.Clone<SharePointGroup>();

            foreach (SharePointPermission sharepointpermission in _sharePointPermissionCollection)
            {
                item.SharePointPermissionCollection.Add(sharepointpermission.Clone<SharePointPermission>());
            }

            item.ResetRoleInheritance = _bResetRoleInheritance;
            item.RevokeDefinitions = _bRevokeDefinitions; 

            return item as T;
        }

        #endregion
    }

    /// <summary>
    /// Holds the entries of one UserManagementEventItem. Each entry's ContainedList resolves back
    /// to this collection through its Container.
    /// </summary>
    public class SharePointPeopleAndGroupsItemCollection : PersistableObjectCollectionBase<UserManagementEventItem, 
                                                                                                SharePointPeopleAndGroupsItem>
    {
        public SharePointPeopleAndGroupsItemCollection(UserManagementEventItem Parent)
            : base(Parent)
        {
        }

        protected override int GetItemIndexByName(string Name)
        {
            // not implemented...
            return -1;
        }
    }

    /// <summary>
    /// A single permission entry with a numeric ID, a name and a Type. It can sit in the permission
    /// collection of any of three owner types.
    /// </summary>
    public class SharePointPermission : PersistableContainerObject
    {
        #region Private Fields

        private int _id;
        private string _name;
        private ePermissionType _type;

        #endregion

        public enum ePermissionType { UNDEF = 153, ASSIGN = 1, REVOKE = 2 };

        #region Constructor & Destructor

        public SharePointPermission()
            : base()
        {
            // _type starts as default(ePermissionType), which is the enum's zero value.
            _type = default(ePermissionType);         
        }

        public SharePointPermission(PersistableContainerObject Parent)
            : this()
        {
            base.Container = Parent;
        }

        #endregion

        #region Persistance

        /// <summary>
        /// ID, Name and Type are read only when present. With no Name in the content, _name stays
        /// null.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ID"))
            {
                _id = content.GetPropertyAsInteger("ID");
            }

            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("Type"))
            {
                _type = (ePermissionType)content.GetPropertyAsEnum("Type", typeof(ePermissionType));
            }
        }

        /// <summary>
        /// ID and Type are always written. Name is written only when non-empty, so an entry named
        /// "" is saved without a Name and reloads with Name as null.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("ID", _id);

            if (!String.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }

            content.SetProperty("Type", _type);
        }

        /// <summary>
        /// Returns the permission collection of whichever container owns this entry: a
        /// SharePointPeopleAndGroupsItem, UserOrGroup or K2UserOrGroup. For any other container, or
        /// none, the result is null.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (Container is SharePointPeopleAndGroupsItem)
                {
                    return ((SharePointPeopleAndGroupsItem)Container).SharePointPermissionCollection;
                }
                else if (Container is UserOrGroup)
                {
                    return ((UserOrGroup)Container).SharePointPermissionCollection;
                }
                else if (Container is K2UserOrGroup)
                {
                    return ((K2UserOrGroup)Container).SharePointPermissionCollection;
                }

                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        public int ID
        {
            get { return _id; }
            set { OnNotifyPropertyChanged("ID", ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        public ePermissionType Type
        {
            get { return _type; }
            set { OnNotifyPropertyChanged("Type", ref _type, value); }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// ID and Type are always copied. Name is copied only when non-empty, mirroring OnSave, so
        /// an empty name leaves the copy's Name as it came from base.Clone.
        /// </summary>
        public override T Clone<T>()
        {
            SharePointPermission item = base.Clone<SharePointPermission>();

            item.ID = _id;

            if (!String.IsNullOrEmpty(_name))
            {
                item.Name = _name;
            }

            item.Type = _type;

            return item as T;
        }

        #endregion
    }

    /// <summary>
    /// Parent is typed as PersistableContainerObject because SharePointPeopleAndGroupsItem,
    /// UserOrGroup and K2UserOrGroup can each own a collection of this type.
    /// </summary>
    public class SharePointPermissionCollection : PersistableObjectCollectionBase<PersistableContainerObject, 
                                                                                            SharePointPermission>
    {
        public SharePointPermissionCollection(PersistableContainerObject Parent)
            : base(Parent)
        {
        }

        protected override int GetItemIndexByName(string Name)
        {
            // not implemented...
            return -1;
        }
    }

    /// <summary>
    /// One user or group assignment identified by LoginName. It carries its own permissions and a
    /// Type that tells what kind of principal or source it refers to.
    /// </summary>
    public class UserOrGroup : PersistableContainerObject
    {
        #region Private Fields

        private bool _bIsLockedForEdit;

        private K2Field _loginName;

        private SharePointPermissionCollection _sharePointPermissionCollection;

        private eUserOrGroupType _type;

        #endregion

        public enum eUserOrGroupType { UserOrGroup = 1, User = 2, Group = 3, K2Originator = 4
                                       , K2DestinationUsers = 5, K2ProcessUsersField = 6
                                       , K2NonParticipants = 7, K2Role = 8 };

        #region Constructor & Destructor

        /// <summary>
        /// LoginName and the permission collection are created through their setters with this
        /// entry as their parent. The flag and the type are written straight to their fields.
        /// </summary>
        public UserOrGroup()
            : base()
        {
            _bIsLockedForEdit = false;

            LoginName = new K2Field(this);

            SharePointPermissionCollection = new SharePointPermissionCollection(this);

            _type = default(eUserOrGroupType);
        }

        /// <summary>
        /// The parameterless constructor runs first, so LoginName and the permission collection
        /// exist before Container is set.
        /// </summary>
        public UserOrGroup(PersistableContainerObject Parent)
            : this()
        {
            base.Container = Parent;
        }
        #endregion

        #region Persistance

        /// <summary>
        /// Each property is read only when present, so missing ones keep their constructor
        /// defaults. Permissions are read into the collection returned by the lazy getter.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("IsLockedForEdit"))
            {
                _bIsLockedForEdit = content.GetPropertyAsBoolean("IsLockedForEdit");
            }

            if (content.HasProperty("LoginName"))
            {
                LoginName = (K2Field)content.GetPropertyAsPersistableObject("LoginName");
            }

            if (content.HasProperty("SharePointPermissionCollection"))
            {
                content.GetListProperty("SharePointPermissionCollection", SharePointPermissionCollection);
            }

            if (content.HasProperty("Type"))
            {
                _type = (eUserOrGroupType)content.GetPropertyAsEnum("Type", typeof(eUserOrGroupType));
            }
        }

        /// <summary>
        /// LoginName is written only when not empty. The permission collection is written only when
        /// its field is non-null, whereas SharePointPeopleAndGroupsItem writes its lists
        /// unconditionally.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("IsLockedForEdit", _bIsLockedForEdit);

            if (!K2Field.IsNullOrEmpty(_loginName))
            {
                content.SetProperty("LoginName", _loginName);
            }

            if (_sharePointPermissionCollection != null)
            {
                content.SetListProperty("SharePointPermissionCollection", _sharePointPermissionCollection);
            }

            content.SetProperty("Type", _type);
        }

        /// <summary>
        /// Expects Container to be a SharePointPeopleAndGroupsItem and returns its
        /// UserOrGroupCollection. Any other container makes the as-cast null, and the property read
        /// then throws NullReferenceException.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return (Container as SharePointPeopleAndGroupsItem).UserOrGroupCollection; }
        }

        /// <summary>
        /// When disposing, permissions are disposed and cleared first, then LoginName. Both fields
        /// are nulled either way before base.Dispose runs, and later reads rebuild them through the
        /// lazy getters.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sharePointPermissionCollection != null &&
                    _sharePointPermissionCollection.Count > 0)
                {
                    foreach (SharePointPermission item in _sharePointPermissionCollection)
                    {
                        item.Dispose();
                    }

                    _sharePointPermissionCollection.Clear();
                }

                if (_loginName != null)
                {
                    _loginName.Dispose();
                }
            }

            _loginName = null;
            _sharePointPermissionCollection = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        public bool IsLockedForEdit
        {
            get { return _bIsLockedForEdit; }
            set { OnNotifyPropertyChanged("IsLockedForEdit", ref _bIsLockedForEdit, value); }
        }

        /// <summary>
        /// If the field is null, the getter creates an empty K2Field parented to this entry and
        /// assigns it through the setter, so it never returns null.
        /// </summary>
        public K2Field LoginName
        {
            get
            {
                if (_loginName == null)
                {
                    LoginName = new K2Field(this);
                }

                return _loginName;
            }
            set { OnNotifyPropertyChanged("LoginName", ref _loginName, value); }
        }

        /// <summary>
        /// Uses the same lazy pattern. A new empty collection is created with this entry as its
        /// parent, so SharePointPermission.ContainedList finds it through the UserOrGroup branch.
        /// </summary>
        public SharePointPermissionCollection SharePointPermissionCollection
        {
            get
            {
                if (_sharePointPermissionCollection == null)
                {
                    SharePointPermissionCollection = new SharePointPermissionCollection(this);
                }

                return _sharePointPermissionCollection;
            }
            set { OnNotifyPropertyChanged("SharePointPermissionCollection", ref _sharePointPermissionCollection, value); }
        }

        public eUserOrGroupType Type
        {
            get { return _type; }
            set { OnNotifyPropertyChanged("Type", ref _type, value); }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// LoginName is cloned only when not empty. Each permission is cloned and appended to the
        /// copy's collection. The loop reads the field directly, so Clone expects an entry that has
        /// not been disposed.
        /// </summary>
        public override T Clone<T>()
        {
            UserOrGroup item = base.Clone<UserOrGroup>();

            item.IsLockedForEdit = _bIsLockedForEdit;

            if (!K2Field.IsNullOrEmpty(_loginName))
            {
                item.LoginName = _loginName.Clone<K2Field>();
            }

            item.Type = _type;

            foreach (SharePointPermission sharepointpermission in _sharePointPermissionCollection)
            {
                item.SharePointPermissionCollection.Add(sharepointpermission.Clone<SharePointPermission>());
            }
            
            return item as T;
        }
#endregion
    }

    /// <summary>
    /// Parent is typed as PersistableContainerObject. SharePointPeopleAndGroupsItem creates one
    /// with itself as the parent, and each UserOrGroup resolves back to it through ContainedList.
    /// </summary>
    public class UserOrGroupCollection : PersistableObjectCollectionBase<PersistableContainerObject, UserOrGroup>
    {
        public UserOrGroupCollection(PersistableContainerObject Parent)
            : base(Parent)
        {
        }

        protected override int GetItemIndexByName(string Name)
        {
            // not implemented...
            return -1;
        }
    }
}
