/*
 * Represents a SharePoint user-management event in the workflow designer. It stores which event it
 * integrates with, as a Guid, and how, as users and groups or permissions. OnLoad and OnSave
 * persist both values alongside the base event's data, and the event's settings live in a
 * UserManagementEventItem held by the base class. CreateEventIntegration copies another event's
 * item collection into this one and chooses the action from the current integration type, so
 * IntegrationType must be set before it is called.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
  using SourceCode.Framework;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;
  using System;
  using System.Web.Services;
  using SourceCode.Framework.Design;
  using SourceCode.Workflow.Design.SharePoint;

  [K2Image(typeof(PermissionsWizardIcon))]
  public class UserManagementEvent : SourceCode.Workflow.Authoring.Event
  {
    /// <summary>
    /// Guid of the source event; it stays Guid.Empty until an integration is created or loaded.
    /// </summary>
    private Guid _integrationID;
    /// <summary>
    /// Starts at the enum default, value 0, which is none of the named members.
    /// </summary>
    private eIntegrationType _integrationType;

    public UserManagementEvent()
    {
      base.EventItem = new UserManagementEventItem();
      this.Type = default(EventTypes);
      this._integrationID = System.Guid.Empty;
      this._integrationType = default(eIntegrationType);
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the item and fields are reset before the
    /// integration is copied.
    /// </summary>
    public UserManagementEvent(UserManagementEvent PeopleAndGroupsEvent)
        : this()
    {
      this.CreateEventIntegration(PeopleAndGroupsEvent);
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);
      // A missing property keeps the constructor default, and a malformed stored Guid string makes
      // the Guid constructor throw.
      if (content.HasProperty("IntegrationID"))
        this._integrationID = new Guid(content.GetPropertyAsString("IntegrationID"));
      if (!content.HasProperty("IntegrationType"))
        return;
      this._integrationType = (UserManagementEvent.eIntegrationType)content.GetPropertyAsEnum("IntegrationType", typeof(UserManagementEvent.eIntegrationType));
    }

    protected override void OnSave(ISerializationInfo content)
    {
      // Both values are always written, so the HasProperty checks in OnLoad only matter for
      // content saved without them.
      base.OnSave(content);
      content.SetProperty("IntegrationID", this._integrationID.ToString());
      content.SetProperty("IntegrationType", (Enum) this._integrationType);
    }

    public UserManagementEventItem EventItem
    {
      get
      {
        // Yields null when the base holds an item of another type.
        return base.EventItem as UserManagementEventItem;
      }
      set
      {
        base.EventItem = value;
      }
    }

    public Guid IntegrationID
    {
      get
      {
        return this._integrationID;
      }
      set
      {
        // The setters go through the notify helper, whereas the constructor and OnLoad assign the
        // fields directly.
        this.OnNotifyPropertyChanged<Guid>("IntegrationID", ref this._integrationID, value);
      }
    }

    public eIntegrationType IntegrationType
    {
      get
      {
        return this._integrationType;
      }
      set
      {
        this.OnNotifyPropertyChanged<eIntegrationType>("IntegrationType", ref this._integrationType, value);
      }
    }

    public void CreateEventIntegration(UserManagementEvent PeopleAndGroupsEvent)
    {
            // Items are appended to the existing collection rather than replacing it, and each one
            // is added as its Clone result, not as the source instance. Any integration type other
            // than Permissions or UsersAndGroups copies only the Guid.
            this._integrationID = PeopleAndGroupsEvent.Guid;
            if (this._integrationType == eIntegrationType.Permissions)
            {
                foreach (SharePointPeopleAndGroupsItem item in PeopleAndGroupsEvent.EventItem.SharePointPeopleAndGroupsItemCollection)
                {
                    this.EventItem.SharePointPeopleAndGroupsItemCollection.Add(item.Clone<SharePointPeopleAndGroupsItem>());
                }
                this.EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.MANAGEPERMISSIONS;
            }
            else if (this._integrationType == eIntegrationType.UsersAndGroups)
            {
                foreach (SharePointPeopleAndGroupsItem spItem in PeopleAndGroupsEvent.EventItem.SharePointPeopleAndGroupsItemCollection)
                {
                    this.EventItem.SharePointPeopleAndGroupsItemCollection.Add(spItem.Clone<SharePointPeopleAndGroupsItem>());
                }
                this.EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.ADDUSERSANDGROUPS;
            }
    }

    public override T Clone<T>()
    {
      UserManagementEvent peopleAndGroupsEvent = base.Clone<UserManagementEvent>();
      // Assigned through the properties, so the copy raises its change notification for both
      // values.
      peopleAndGroupsEvent.IntegrationID = this._integrationID;
      peopleAndGroupsEvent.IntegrationType = this._integrationType;
      // Returns null when T is not compatible with UserManagementEvent.
      return peopleAndGroupsEvent as T;
    }

    /// <summary>
    /// The values are explicit: UNDEF is 153, not 0.
    /// </summary>
    public enum eIntegrationType
    {
      UNDEF = 153,
      UsersAndGroups = 1,
      Permissions = 2,
    }
  }
}
