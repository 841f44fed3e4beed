/*
 * Holds the design-time settings of a SharePoint group. These are a name, comment and owner as
 * K2Field values, view and edit membership choices, two membership-request flags with a request
 * e-mail field, and a flag for removing its users and groups. OnSave writes these settings to a
 * serialization store and OnLoad reads them back. Clone copies them to a new group, and Dispose
 * releases the K2Field values. Each K2Field is created with this group as its owner. The K2Field
 * getters rebuild a null field when it is read.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
  public class SharePointGroup : Framework.PersistableContainerObject
  {
    #region enums
    public enum eEditMembership
    {
      GROUPOWNERS = 1,
      GROUPMEMBERS = 2
    }

    public enum eViewMembership
    {
      GROUPMEMBERS = 1,
      EVERYONE = 2
    }
    #endregion
    #region Members

    /// <summary>
    /// Backing fields for the K2Field properties; Dispose sets them to null, and the getters
    /// replace a null value with a new K2Field.
    /// </summary>
    private K2Field _name;
    private K2Field _comment;
    private K2Field _owner;
    private eViewMembership _viewMembership;
    private eEditMembership _editMembership;
    private bool _bAllowMembershipRequests;
    private bool _bAutoAcceptMembershipRequests;
    private K2Field _membershipRequestEmail;
    private bool _bRemoveUsersAndGroupsInGroup;

    #endregion

    #region Constructors
    /// <summary>
    /// Each K2Field is built through its setter with this group as owner, so every field starts
    /// present and empty; the flags start false.
    /// </summary>
    public SharePointGroup()
      : base()
    {
      Name = new K2Field(this);
      Comment = new K2Field(this);
      Owner = new K2Field(this);
      // default gives 0 for both enums, and their named members start at 1, so a new group holds
      // an unnamed value until a setter or OnLoad assigns one.
      _viewMembership = default(eViewMembership);
      _editMembership = default(eEditMembership);
      _bAllowMembershipRequests = false;
      _bAutoAcceptMembershipRequests = false;
      MembershipRequestEmail = new K2Field(this);
      _bRemoveUsersAndGroupsInGroup = false;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so all fields exist before the container is
    /// set.
    /// </summary>
    public SharePointGroup(Framework.PersistableContainerObject Parent)
      : this()
    {
      // Only the base container is set here; the K2Field values built by the other constructor are
      // owned by this group, not by Parent.
      base.Container = Parent;
    }

    #endregion

    #region Protected Methods
    /// <summary>
    /// Each setting is read only when the store has an entry for it, so a missing entry keeps the
    /// constructor's value. For example, an empty Name that OnSave skipped loads back as the fresh
    /// K2Field made at construction. K2Field values go through their setters, while the enums and
    /// flags are written straight to their fields.
    /// </summary>
    protected override void OnLoad(Framework.ISerializationInfo content)
    {
      base.OnLoad(content);
      if (content.HasProperty("Name"))
      {
        Name = (K2Field)content.GetPropertyAsPersistableObject("Name");
      }
      if (content.HasProperty("Comment"))
      {
        Comment = (K2Field)content.GetPropertyAsPersistableObject("Comment");
      }
      if (content.HasProperty("Owner"))
      {
        Owner = (K2Field)content.GetPropertyAsPersistableObject("Owner");
      }
      if (content.HasProperty("ViewMembership"))
      {
        _viewMembership = (eViewMembership)content.GetPropertyAsEnum("ViewMembership", typeof(eViewMembership));
      }
      if (content.HasProperty("EditMembership"))
      {
        _editMembership = (eEditMembership)content.GetPropertyAsEnum("EditMembership", typeof(eEditMembership));
      }
      if (content.HasProperty("AllowMembershipRequests"))
      {
        _bAllowMembershipRequests = content.GetPropertyAsBoolean("AllowMembershipRequests");
      }
      if (content.HasProperty("AutoAcceptMembershipRequests"))
      {
        _bAutoAcceptMembershipRequests = content.GetPropertyAsBoolean("AutoAcceptMembershipRequests");
      }
      if (content.HasProperty("MembershipRequestEmail"))
      {
        MembershipRequestEmail = (K2Field)content.GetPropertyAsPersistableObject("MembershipRequestEmail");
      }
      if (content.HasProperty("RemoveUsersAndGroupsInGroup"))
      {
        _bRemoveUsersAndGroupsInGroup = content.GetPropertyAsBoolean("RemoveUsersAndGroupsInGroup");
      }
    }

    /// <summary>
    /// K2Field values are written only when they are neither null nor empty, but both enums and all
    /// three flags are written every time, so they round-trip even at their zero or false values.
    /// </summary>
    protected override void OnSave(Framework.ISerializationInfo content)
    {
      base.OnSave(content);
      if (!K2Field.IsNullOrEmpty(this._name))
      {
        content.SetProperty("Name", this._name);
      }
      if (!K2Field.IsNullOrEmpty(this._comment))
      {
        content.SetProperty("Comment", this._comment);
      }
      if (!K2Field.IsNullOrEmpty(this._owner))
      {
        content.SetProperty("Owner", this._owner);
      }
      content.SetProperty("ViewMembership", _viewMembership);
      content.SetProperty("EditMembership", _editMembership);
      content.SetProperty("AllowMembershipRequests", _bAllowMembershipRequests);
      content.SetProperty("AutoAcceptMembershipRequests", _bAutoAcceptMembershipRequests);
      if (!K2Field.IsNullOrEmpty(this._membershipRequestEmail))
      {
        content.SetProperty("MembershipRequestEmail", this._membershipRequestEmail);
      }
      content.SetProperty("RemoveUsersAndGroupsInGroup", _bRemoveUsersAndGroupsInGroup);
    }

    #endregion

    #region Properties

    /// <summary>
    /// When the backing field is null, the getter builds a new K2Field owned by this group and
    /// stores it through the setter before returning; the other K2Field properties follow the same
    /// pattern.
    /// </summary>
    public K2Field Name
    {
      get
      {
        if (this._name == null)
        {
          this.Name = new K2Field(this);
        }
        return this._name;
      }
      set
      {
        // Every setter in this class hands the property name, a reference to the backing field and
        // the new value to OnNotifyPropertyChanged.
        this.OnNotifyPropertyChanged<K2Field>("Name", ref this._name, value);
      }
    }

    public K2Field Comment
    {
      get
      {
        if (this._comment == null)
        {
          this.Comment = new K2Field(this);
        }
        return this._comment;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("Comment", ref this._comment, value);
      }
    }

    public K2Field Owner
    {
      get
      {
        if (this._owner == null)
        {
          this.Owner = new K2Field(this);
        }
        return this._owner;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("Owner", ref this._owner, value);
      }
    }

    /// <summary>
    /// Enum and flag getters return the stored value directly, with no lazy creation.
    /// </summary>
    public eViewMembership ViewMembership
    {
      get { return this._viewMembership; }
      set
      {
        this.OnNotifyPropertyChanged<eViewMembership>("ViewMembership", ref this._viewMembership, value);
      }
    }

    public eEditMembership EditMembership
    {
      get { return this._editMembership; }
      set
      {
        this.OnNotifyPropertyChanged<eEditMembership>("EditMembership", ref this._editMembership, value);
      }
    }

    public bool AllowMembershipRequests
    {
      get { return this._bAllowMembershipRequests; }
      set
      {
        this.OnNotifyPropertyChanged<Boolean>("AllowMembershipRequests", ref this._bAllowMembershipRequests, value);
      }
    }

    public bool AutoAcceptMembershipRequests
    {
      get { return this._bAutoAcceptMembershipRequests; }
      set
      {
        this.OnNotifyPropertyChanged<Boolean>("AutoAcceptMembershipRequests", ref this._bAutoAcceptMembershipRequests, value);
      }
    }

    public K2Field MembershipRequestEmail
    {
      get
      {
        if (this._membershipRequestEmail == null)
        {
          this.MembershipRequestEmail = new K2Field(this);
        }
        return this._membershipRequestEmail;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("MembershipRequestEmail", ref this._membershipRequestEmail, value);
      }
    }

    public bool RemoveUsersAndGroupsInGroup
    {
      get { return this._bRemoveUsersAndGroupsInGroup; }
      set
      {
        this.OnNotifyPropertyChanged<Boolean>("RemoveUsersAndGroupsInGroup", ref this._bRemoveUsersAndGroupsInGroup, value);
      }
    }

    #endregion

    #region Clone
    /// <summary>
    /// Starts from the base clone. Each K2Field that is neither null nor empty is copied as its own
    /// clone, and the enums and flags are copied as values. A null or empty field is skipped, so
    /// the result keeps whatever base.Clone produced for it. All values are assigned through the
    /// result's public setters.
    /// </summary>
    public override T Clone<T>()
    {
      SharePointGroup result = base.Clone<SharePointGroup>();

      if (!K2Field.IsNullOrEmpty(this._name))
      {
        result.Name = this._name.Clone<K2Field>();
      }

      if (!K2Field.IsNullOrEmpty(this._comment))
      {
        result.Comment = this._comment.Clone<K2Field>();
      }

      if (!K2Field.IsNullOrEmpty(this._owner))
      {
        result.Owner = this._owner.Clone<K2Field>();
      }

      result.ViewMembership = this._viewMembership;
      result.EditMembership = this._editMembership;
      result.AllowMembershipRequests = this._bAllowMembershipRequests;
      result.AutoAcceptMembershipRequests = this._bAutoAcceptMembershipRequests;
      if (!K2Field.IsNullOrEmpty(this._membershipRequestEmail))
      {
        result.MembershipRequestEmail = this._membershipRequestEmail.Clone<K2Field>();
      }
      result.RemoveUsersAndGroupsInGroup = this._bRemoveUsersAndGroupsInGroup;

      // The as cast yields null when the new group cannot be cast to T.
      return result as T;
    }
    #endregion

    /// <summary>
    /// Returns null, so this group reports no contained list of child objects.
    /// </summary>
    protected override System.Collections.IEnumerable ContainedList
    {
      get { return null; }
    }

    /// <summary>
    /// The four K2Field values are disposed only when disposing is true, but their references are
    /// cleared in both cases before the call goes on to the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this._name != null)
        {
          this._name.Dispose();
        }
        if (this._comment != null)
        {
          this._comment.Dispose();
        }
        if (this._owner != null)
        {
          this._owner.Dispose();
        }
        if (this._membershipRequestEmail != null)
        {
          this._membershipRequestEmail.Dispose();
        }
      }
      // Once these are null, reading a K2Field property makes its getter create a new field.
      this._name = null;
      this._comment = null;
      this._owner = null;
      this._membershipRequestEmail = null;
      base.Dispose(disposing);
    }
  }
}
