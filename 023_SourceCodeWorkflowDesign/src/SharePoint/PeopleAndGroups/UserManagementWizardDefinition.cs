/*
 * Holds the state of a user-management wizard: its configured flag and mode, two flags choosing
 * which integrations to create, and five K2Field values naming the SharePoint site, list, folder,
 * group and list item it works on. OnSave writes this state to a serialization store, and OnLoad
 * reads back whatever entries are present. Clone copies the state to a new definition, and Dispose
 * releases the five fields.
 */
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
  [SourceCode.Framework.Design.K2Image(typeof(PermissionsWizardImage))]
  public class UserManagementWizardDefinition : Framework.WizardDefinition
  {
    private bool _bIsWizardSelectionUpdated = false;
    private bool _bIsWizardConfigured = false;
    /// <summary>
    /// Starts at 0 by a cast of the literal; OnLoad replaces it only when the store has a
    /// WizardMode entry.
    /// </summary>
    private Framework.WizardModes _wizardMode = 0;
    private bool _bCreateUserOrGroupIntegration = false;
    private bool _bCreatePermissionIntegration = false;
    private K2Field _sharePointSite;
    private K2Field _sharePointList;
    private K2Field _sharePointFolder;
    private K2Field _sharePointGroup;
    private K2Field _sharePointListItem;

    /// <summary>
    /// Each constructor creates the five K2Field values itself, owned by this definition, since
    /// neither chains to the other; a field added to one must be added to both.
    /// </summary>
    public UserManagementWizardDefinition()
      : base()
    {
      this.SharePointSite = new K2Field(this);
      this.SharePointList = new K2Field(this);
      this.SharePointFolder = new K2Field(this);
      this.SharePointGroup = new K2Field(this);
      this.SharePointListItem = new K2Field(this);
    }

    /// <summary>
    /// Same field set-up as the parameterless constructor, done after the base class has taken the
    /// registered wizard element.
    /// </summary>
    public UserManagementWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard)
      : base(registeredWizard)
    {
      this.SharePointSite = new K2Field(this);
      this.SharePointList = new K2Field(this);
      this.SharePointFolder = new K2Field(this);
      this.SharePointGroup = new K2Field(this);
      this.SharePointListItem = new K2Field(this);
    }

    public bool IsWizardConfigured
    {
      get { return _bIsWizardConfigured; }
      set
      {
        this.OnNotifyPropertyChanged<bool>("IsWizardConfigured", ref this._bIsWizardConfigured, value);
      }
    }

    public Framework.WizardModes WizardMode
    {
      get { return this._wizardMode; }
      set
      {
        this.OnNotifyPropertyChanged<Framework.WizardModes>("WizardMode", ref this._wizardMode, value);
      }
    }

    /// <summary>
    /// Unlike the other settings, this flag is assigned without OnNotifyPropertyChanged and is left
    /// out of OnSave, OnLoad and Clone, so it lasts only for the life of this instance.
    /// </summary>
    public bool IsWizardSelectionUpdated
    {
      get { return this._bIsWizardSelectionUpdated; }
      set
      {
        this._bIsWizardSelectionUpdated = value;
      }
    }

    public bool CreateUserOrGroupIntegration
    {
      get { return this._bCreateUserOrGroupIntegration; }
      set
      {
        this.OnNotifyPropertyChanged<bool>("CreateUserOrGroupIntegration", ref this._bCreateUserOrGroupIntegration, value);
      }
    }

    public bool CreatePermissionIntegration
    {
      get { return this._bCreatePermissionIntegration; }
      set
      {
        this.OnNotifyPropertyChanged<bool>("CreatePermissionIntegration", ref this._bCreatePermissionIntegration, value);
      }
    }

    /// <summary>
    /// The getter rebuilds a null backing field, for instance after Dispose, as a new K2Field owned
    /// by this definition and assigned through the setter; the other four K2Field properties work
    /// the same way.
    /// </summary>
    public K2Field SharePointSite
    {
      get
      {
        if (this._sharePointSite == null)
        {
          this.SharePointSite = new K2Field(this);
        }
        return this._sharePointSite;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("SharePointSite", ref this._sharePointSite, value);
      }
    }

    public K2Field SharePointList
    {
      get
      {
        if (this._sharePointList == null)
        {
          this.SharePointList = new K2Field(this);
        }
        return this._sharePointList;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("SharePointList", ref this._sharePointList, value);
      }
    }

    public K2Field SharePointFolder
    {
      get
      {
        if (this._sharePointFolder == null)
        {
          this.SharePointFolder = new K2Field(this);
        }
        return this._sharePointFolder;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("SharePointFolder", ref this._sharePointFolder, value);
      }
    }

    public K2Field SharePointGroup
    {
      get
      {
        if (this._sharePointGroup == null)
        {
          this.SharePointGroup = new K2Field(this);
        }
        return this._sharePointGroup;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("SharePointGroup", ref this._sharePointGroup, value);
      }
    }

    public K2Field SharePointListItem
    {
      get
      {
        if (this._sharePointListItem == null)
        {
          this.SharePointListItem = new K2Field(this);
        }
        return this._sharePointListItem;
      }
      set
      {
        this.OnNotifyPropertyChanged<K2Field>("SharePointListItem", ref this._sharePointListItem, value);
      }
    }

    /// <summary>
    /// Only entries present in the store are applied, so absent ones keep the constructor's values.
    /// For example, an empty SharePointList that OnSave skipped reloads as the empty K2Field made
    /// at construction. The mode and flags bypass their setters and OnNotifyPropertyChanged, while
    /// the K2Field values go through their setters.
    /// </summary>
    protected override void OnLoad(Framework.ISerializationInfo content)
    {
      base.OnLoad(content);
      if (content.HasProperty("WizardMode"))
      {
        this._wizardMode = (Framework.WizardModes)content.GetPropertyAsEnum("WizardMode", typeof(Framework.WizardModes));
      }
      if (content.HasProperty("IsWizardConfigured"))
      {
        this._bIsWizardConfigured = content.GetPropertyAsBoolean("IsWizardConfigured");
      }
      if (content.HasProperty("CreateUserOrGroupIntegration"))
      {
        this._bCreateUserOrGroupIntegration = content.GetPropertyAsBoolean("CreateUserOrGroupIntegration");
      }
      if (content.HasProperty("CreatePermissionIntegration"))
      {
        this._bCreatePermissionIntegration = content.GetPropertyAsBoolean("CreatePermissionIntegration");
      }
      if (content.HasProperty("SharePointSite"))
      {
        this.SharePointSite = (K2Field)content.GetPropertyAsPersistableObject("SharePointSite");
      }
      if (content.HasProperty("SharePointList"))
      {
        this.SharePointList = (K2Field)content.GetPropertyAsPersistableObject("SharePointList");
      }
      if (content.HasProperty("SharePointFolder"))
      {
        this.SharePointFolder = (K2Field)content.GetPropertyAsPersistableObject("SharePointFolder");
      }
      if (content.HasProperty("SharePointGroup"))
      {
        this.SharePointGroup = (K2Field)content.GetPropertyAsPersistableObject("SharePointGroup");
      }
      if (content.HasProperty("SharePointListItem"))
      {
        this.SharePointListItem = (K2Field)content.GetPropertyAsPersistableObject("SharePointListItem");
      }
    }

    /// <summary>
    /// The mode and the three flags are written every time; each K2Field is written only when it is
    /// neither null nor empty.
    /// </summary>
    protected override void OnSave(Framework.ISerializationInfo content)
    {
      base.OnSave(content);
      content.SetProperty("IsWizardConfigured", this._bIsWizardConfigured);
      content.SetProperty("WizardMode", this._wizardMode);
      content.SetProperty("CreateUserOrGroupIntegration", this._bCreateUserOrGroupIntegration);
      content.SetProperty("CreatePermissionIntegration", this._bCreatePermissionIntegration);
      if (!K2Field.IsNullOrEmpty(this._sharePointSite))
      {
        content.SetProperty("SharePointSite", this._sharePointSite);
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointList))
      {
        content.SetProperty("SharePointList", this._sharePointList);
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointFolder))
      {
        content.SetProperty("SharePointFolder", this._sharePointFolder);
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointGroup))
      {
        content.SetProperty("SharePointGroup", this._sharePointGroup);
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointListItem))
      {
        content.SetProperty("SharePointListItem", this._sharePointListItem);
      }
    }

    /// <summary>
    /// WizardMode is copied along with the other settings; empty
    /// fields are not cloned.
    /// </summary>
    public override T Clone<T>()
    {
      UserManagementWizardDefinition result = base.Clone<UserManagementWizardDefinition>();
      // Settings go through the result's setters, so each assignment passes through
      // OnNotifyPropertyChanged on the clone. A null or empty field is skipped, and the clone
      // keeps what base.Clone produced for it.
      result.IsWizardConfigured = this._bIsWizardConfigured;
      result.WizardMode = this._wizardMode;
      result.CreateUserOrGroupIntegration = this._bCreateUserOrGroupIntegration;
      result.CreatePermissionIntegration = this._bCreatePermissionIntegration;
      if (!K2Field.IsNullOrEmpty(this._sharePointSite))
      {
        result.SharePointSite = this._sharePointSite.Clone<K2Field>();
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointList))
      {
        result.SharePointList = this._sharePointList.Clone<K2Field>();
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointFolder))
      {
        result.SharePointFolder = this._sharePointFolder.Clone<K2Field>();
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointGroup))
      {
        result.SharePointGroup = this._sharePointGroup.Clone<K2Field>();
      }
      if (!K2Field.IsNullOrEmpty(this._sharePointListItem))
      {
        result.SharePointListItem = this._sharePointListItem.Clone<K2Field>();
      }

      // Returns null when the clone cannot be cast to T.
      return result as T;
    }

    /// <summary>
    /// The five fields are disposed only when disposing is true, yet all five references are
    /// cleared either way before the base class runs its own Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this._sharePointSite != null)
        {
          this._sharePointSite.Dispose();
        }
        if (this._sharePointList != null)
        {
          this._sharePointList.Dispose();
        }
        if (this._sharePointFolder != null)
        {
          this._sharePointFolder.Dispose();
        }
        if (this._sharePointGroup != null)
        {
          this._sharePointGroup.Dispose();
        }
        if (this._sharePointListItem != null)
        {
          this._sharePointListItem.Dispose();
        }
      }
      // With the references cleared, a later read of any K2Field property makes its getter create
      // a new field instead of returning the disposed one.
      this._sharePointSite = null;
      this._sharePointList = null;
      this._sharePointFolder = null;
      this._sharePointGroup = null;
      this._sharePointListItem = null;
      base.Dispose(disposing);
    }

  }
}
