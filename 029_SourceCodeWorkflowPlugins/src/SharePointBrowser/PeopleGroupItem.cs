/*
 * Represents a node of the SharePoint browser tree for people and groups, with its role fixed by
 * the PeopleGroupType given at construction. Root nodes list site people or groups, group nodes
 * expand to their members, and person and domain-group nodes are leaves. OnLoadItems builds
 * children and passes each the parent's smart object, label and group provider, so these values
 * flow down the tree. Dragging a person or group makes DragData build a serialized user field
 * part. That part is bound to the smart object's get-user or group-users method, with an FQN
 * derived from the principal's claim issuer or the label. Two static dictionaries, shared by all
 * nodes, cache a security label and a display tag per claim issuer; OnLoadItems fills them before
 * display names and labels are read from them.
 */
namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Linq;
	using System.Text;

	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Serialization;
	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.Hosting.Server.Interfaces;
	using SourceCode.SharePoint.WebServices;
	using SourceCode.SmartObjects.Client;
	using SourceCode.SmartObjects.Client.BaseClasses;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Common;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.EnvironmentSettings;
	using SourceCode.Workflow.Plugins.ObjectBrowser;
	using SourceCode.Workflow.Plugins.Properties;
	using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
	using SourceCode.Workflow.Plugins.UserBrowser;
	using SourceCode.Workflow.Serialization;
	using SourceCode.Workflow.SharePoint.Common;
	using SourceCode.Workflow.VisualDesigners.WizardHost;

  public class PeopleGroupItem : ObjectBrowserItem
  {
		#region Members
    /// <summary>
    /// Owning plugin, passed to every child created in OnLoadItems and used for the error dialog's
    /// window handle.
    /// </summary>
    public SharePointBrowserPlugin _sharepointPlugin;
    private Browser _spBrowser;
    /// <summary>
    /// Fixed at construction; it selects the icon, text, queryability, menu, child loading and drag
    /// behaviour.
    /// </summary>
    private PeopleGroupType _nodeType;
    /// <summary>
    /// Set for children of root nodes through the K2SPPrincipal setter.
    /// </summary>
    private K2SPPrincipal _spPrincipal;
    /// <summary>
    /// Set for members of a group node through the K2SPUser setter; DragData checks it before
    /// _spPrincipal.
    /// </summary>
    private K2SPUser _spUser;
    private ObjectBrowserVerb _refreshMenuItem;
    /// <summary>
    /// Supplies the get-user and group-users methods whose input values are copied into drag parts;
    /// root nodes built with the first constructor have none and pass null to their children.
    /// </summary>
    private SmartObject _groupUserSmartObject;
    /// <summary>
    /// Security label used in FQNs; SetSecurityLabel overwrites it on drag and during root loading,
    /// so it reflects the most recent principal handled by this node.
    /// </summary>
    private string _label;
    private string _groupProvider;
    /// <summary>
    /// Static and keyed by claim OriginalIssuer, so every node shares the labels looked up so far.
    /// </summary>
    private static Dictionary<string, string> _securityLabelFromConfigMappings;
    /// <summary>
    /// Static map from claim OriginalIssuer to the bracketed tag appended to display names on
    /// claims sites.
    /// </summary>
    private static Dictionary<string, string> _originalIssuerToPrincipalDesc;
    /// <summary>
    /// Cached default label returned by the role manager server, used for principals without claim
    /// info.
    /// </summary>
    private static string _defaultLabel;
		#endregion
		
		#region Constructors
    /// <summary>
    /// Used for root nodes; smart object, label and provider are left null here.
    /// </summary>
    public PeopleGroupItem(SharePointBrowserPlugin Plugin, Browser Browser, PeopleGroupType nodeType)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;
      _nodeType = nodeType;
      _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));

      this.InitializeNameImage();
    }

    /// <summary>
    /// Used for children in OnLoadItems so that the label and provider carry over from the parent.
    /// </summary>
    public PeopleGroupItem(SharePointBrowserPlugin Plugin, Browser Browser, PeopleGroupType nodeType, SmartObject groupUserSmartObject, string label, string groupProvider)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;
      _nodeType = nodeType;
      _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));
      _groupUserSmartObject = groupUserSmartObject;
      _label = label;
      _groupProvider = groupProvider;
      this.InitializeNameImage();
    }

    public PeopleGroupItem(SharePointBrowserPlugin Plugin, Browser Browser, PeopleGroupType nodeType, SmartObject groupUserSmartObject)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;
      _nodeType = nodeType;
      _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));
      _groupUserSmartObject = groupUserSmartObject;
      this.InitializeNameImage();
    }
		#endregion

		#region Properties
    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    public override object DragData
    {
      get
      {
        try
        {
          // Person nodes are handled first and produce a single-user part; group members live in
          // _spUser, root children in _spPrincipal.
          if (_spUser != null && _spUser.Type == K2SPPrincipalType.User)
          {
            // Must run before building the part, because GetEntityFQNFromPrincipal falls back to
            // _label when the issuer has no mapping.
            SetSecurityLabel(_spUser);
            return GetUserDragDataObject(GetEntityFQNFromPrincipal(_spUser));
          }
          if (_spPrincipal != null && _spPrincipal.Type == K2SPPrincipalType.User)
          {
            SetSecurityLabel(_spPrincipal);
            return GetUserDragDataObject(GetEntityFQNFromPrincipal(_spPrincipal));              
          }

          // A SharePoint group node becomes a list-valued group part with FQN label:provider\name,
          // bound to the group-users list method.
          if (_nodeType == PeopleGroupType.GroupInstance)
          {
            UserFieldPart groupFieldPart = new UserFieldPart(BuildGroupFqn(this.Text), UserFieldPart.UserPartTypes.Group);
            groupFieldPart.IsList = true;

            groupFieldPart.SmartObjectFieldPart.Initialize(this._groupUserSmartObject, UserBrowserHelper.cGetGroupUsersMethod, true);
            //Request that the Default Smartobject server to be assigned so that we can get a reference return from the SmartObjectPart
            groupFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SmartObjectField));

            // Copies each input property value already set on the smart object's group-users
            // method into slot 0 of the matching part input.
            foreach (SmartProperty property in this._groupUserSmartObject.ListMethods[UserBrowserHelper.cGetGroupUsersMethod].InputProperties)
            {
              groupFieldPart.SmartObjectFieldPart.Properties.Inputs[property.Name].Values[0] = new K2Field(new ValueTypePart(property.Value));
            }
            // Set the group label
            groupFieldPart.Properties.Inputs[UserBrowserHelper.cGroupLabelNameProperty].Values[0] = new K2Field(new ValueTypePart(_label));

            // Set the group name
            groupFieldPart.Properties.Inputs[UserBrowserHelper.cGroupNameProperty].Values[0] = new K2Field(new ValueTypePart(this.Text));          

            // Selects the FQN return so that the part resolves to member FQNs.
            groupFieldPart.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;

            return groupFieldPart.CloneToStream();
          }

          // A domain group found inside a SharePoint group: its FQN comes from the claim or login
          // name rather than from BuildGroupFqn.
          if (_spUser != null && _nodeType == PeopleGroupType.GroupInstanceNoExpand)
          {
            SetSecurityLabel(_spUser);
            var groupUserFieldPart = new UserFieldPart(GetEntityFQNFromPrincipal(this._spUser), UserFieldPart.UserPartTypes.Group);
            groupUserFieldPart.IsList = true;

            groupUserFieldPart.SmartObjectFieldPart.Initialize(this._groupUserSmartObject, UserBrowserHelper.cGetGroupUsersMethod, true);
            //Request that the Default Smartobject server to be assigned so that we can get a reference return from the SmartObjectPart
            groupUserFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SmartObjectField));

            foreach (SmartProperty property in this._groupUserSmartObject.ListMethods[UserBrowserHelper.cGetGroupUsersMethod].InputProperties)
            {
              groupUserFieldPart.SmartObjectFieldPart.Properties.Inputs[property.Name].Values[0] = new K2Field(new ValueTypePart(property.Value));
            }
            // Set the group label
            groupUserFieldPart.Properties.Inputs[UserBrowserHelper.cGroupLabelNameProperty].Values[0] = new K2Field(new ValueTypePart(this._label));

            // Set the group name
            string groupName = this.Text;
            string issuerTag;
            // Text carries the issuer tag that SetPrincipalDisplayValue appended, so it is
            // stripped here, e.g. Sales [Active Directory] has length 24 and tag length 18, so
            // Substring(0, 24 - 18 - 1) gives Sales.
            if (BrowserInstance.IsClaimsSite && this._spUser.ClaimInfo != null && this.OriginalIssuerToPrincipalDesc.TryGetValue(this._spUser.ClaimInfo.OriginalIssuer, out issuerTag) && groupName.EndsWith(" " + issuerTag))
            {
              groupName = groupName.Substring(0, groupName.Length - issuerTag.Length - 1);
            }
            groupUserFieldPart.Properties.Inputs[UserBrowserHelper.cGroupNameProperty].Values[0] = new K2Field(new ValueTypePart(groupName));

            groupUserFieldPart.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;

            return groupUserFieldPart.CloneToStream();
          }

        }
        catch (Exception err)
        {
          // Errors are shown in a modal error box, and the getter then falls through to return
          // null.
          ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, err.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }
        // Also reached by root nodes and by any node whose type matches none of the cases above.
        return null;  
      }
    }

    /// <summary>
    /// Builds label:provider\groupName, e.g. label L, provider P and group Sales give L:P\Sales.
    /// </summary>
    private string BuildGroupFqn(string groupName)
    {
      var sb = new StringBuilder();
      sb.Append(this._label);
      sb.Append(":");
      sb.Append(this._groupProvider);
      sb.Append("\\");
      sb.Append(groupName);
      return sb.ToString();
    }

    /// <summary>
    /// Builds a single-user part whose value and display are both the fqn, bound to the smart
    /// object's get-user method. The FQN return is selected; on error, a message box is shown and
    /// null is returned.
    /// </summary>
    private object GetUserDragDataObject(string fqn)
    {
      try
      {
        // Create new field part
        UserFieldPart part = new UserFieldPart(fqn, fqn, UserFieldPart.UserPartTypes.User);
        part.IsValueType = true; // Dragged user should always have a set value

        //Call Smartobject get user by fqn 
        part.SmartObjectFieldPart.Initialize(this._groupUserSmartObject, UserBrowserHelper.cGetUserMethod, false);

        //Request that the Default Smartobject server to be assigned so that we can get a reference to connection
        part.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SmartObjectField));

        // Get-user is read from Methods, while group parts read the group-users method from
        // ListMethods.
        foreach (SmartProperty prop in this._groupUserSmartObject.Methods[UserBrowserHelper.cGetUserMethod].InputProperties)
        {
          part.SmartObjectFieldPart.Properties.Inputs[prop.Name].Values[0] = new K2Field(new ValueTypePart(prop.Value));
        }
        part.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;

        return part.CloneToStream();
      }
      catch (Exception err)
      {
        ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, err.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        return null;
      }
    }

    internal Browser BrowserInstance
    {
      get
      {
        return _spBrowser;
      }
    }

    public K2SPUser K2SPUser
    {
      get
      {
        return this._spUser;
      }
      // A non-null user also becomes the node text, so SetPrincipalDisplayValue has to run before
      // assignment for the issuer tag to show.
      set
      {
        this._spUser = value;
        if (this._spUser != null)
        {
          Text = this._spUser.Name;
        }
      }
    }

    public K2SPPrincipal K2SPPrincipal
    {
      get
      {
        return this._spPrincipal;
      }
      // Same text rule as K2SPUser; a null value leaves the previous text.
      set
      {
        this._spPrincipal = value;
        if (this._spPrincipal != null)
        {
          Text = this._spPrincipal.Name;
        }
      }
    }

    public Dictionary<string, string> SecurityLabelFromConfigMappings
    {
      get
      {
        // Created on first access and then shared by every node through the static field.
        if (_securityLabelFromConfigMappings == null)
        {
          _securityLabelFromConfigMappings = new Dictionary<string, string>();
        }

        return _securityLabelFromConfigMappings;
      }
    }

    public string DefaultLabelName
    {
      get
      {
        // Fetched from the role manager server on first use; an empty result is fetched again on
        // the next access, because the check is IsNullOrEmpty.
        if (String.IsNullOrEmpty(_defaultLabel))
        {
          _defaultLabel = UserBrowserHelper.InitializeRoleManagerServer().GetDefaultLabelName();
        }

        return _defaultLabel;
      }
    }

    public Dictionary<string, string> OriginalIssuerToPrincipalDesc
    {
      get
      {
        if (_originalIssuerToPrincipalDesc == null)
        {
          _originalIssuerToPrincipalDesc = new Dictionary<string, string>();
        }

        return _originalIssuerToPrincipalDesc;
      }
    }
		#endregion

		#region Methods
    /// <summary>
    /// Only root types receive fixed text here; instance nodes get their text later from the
    /// K2SPUser or K2SPPrincipal setter.
    /// </summary>
    private void InitializeNameImage()
    {
      // Get the label
      switch (_nodeType)
      {
        case PeopleGroupType.GroupRoot:
          this.Text = Resource.labelGroups;
          this.Image = new ObjectBrowserImage(Properties.Resources.People_and_Groups_closed);
          break;
        // Same look as GroupRoot but not queryable, so it never loads children.
        case PeopleGroupType.GroupRootNoExpand:
          this.Text = Resource.labelGroups;
          this.Image = new ObjectBrowserImage(Properties.Resources.People_and_Groups_closed);
          this.AllowQuery = false;
          break;
        case PeopleGroupType.PeopleRoot:
          this.Text = Resource.labelPeople;
          this.Image = new ObjectBrowserImage(Properties.Resources.People);
          break;
        case PeopleGroupType.GroupInstance:
          this.Image = new ObjectBrowserImage(Properties.Resources.Group);
          this.AllowDrag = true;
          break;
        case PeopleGroupType.PersonInstance:
          this.Image = new ObjectBrowserImage(Properties.Resources.user1);
          this.AllowQuery = false;
          this.AllowDrag = true;
          break;
        // Domain groups are leaves: they can be dragged as a group but not expanded.
        case PeopleGroupType.GroupInstanceNoExpand:
          this.Image = new ObjectBrowserImage(Properties.Resources.UserBrowserGroup);
          this.AllowQuery = false;
          this.AllowDrag = true;
          break;
      }
    }

    private void Refresh_Click(object sender, EventArgs e)
    {
      this.Refresh();
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      // Person nodes are leaves, so they get no refresh verb.
      if (_nodeType != PeopleGroupType.PersonInstance)
        e.Verbs.Add(this._refreshMenuItem);
    }

    protected override void OnLoadItems()
    {
      try
      {	
        
        // Loads only while the node has no children, so repeated expansion does not add
        // duplicates.
        if (Items.Count <= 0)
        {
          if (_nodeType == PeopleGroupType.GroupInstance)
          {
            // Group nodes created under a root are given no issuer tag, so Text is the raw group
            // name used for this lookup.
            var users = _spBrowser.GetUsersOfGroup(Text);

            if (users != null)
            {
              // Ordering by !IsDomainGroup puts domain groups first, because false sorts before
              // true; names then order each block.
              foreach (var success in users.OrderBy(x => !x.IsDomainGroup).ThenBy(x => x.Name))
              {
                // Both dictionaries are filled before SetPrincipalDisplayValue and DragData index
                // them by issuer.
                EnsureIssuerInLabelDictionary(success);
                EnsureIssuerInPrincipalDescDictionary(success);
                PeopleGroupType t;
                
                if (success.IsDomainGroup)
                {
                  t = PeopleGroupType.GroupInstanceNoExpand;
                  // Retyping to Group makes DragData skip its user branches and use the
                  // GroupInstanceNoExpand branch.
                  success.Type = K2SPPrincipalType.Group;
                }
                else
                {
                  t = PeopleGroupType.PersonInstance;
                }
                PeopleGroupItem pgi = new PeopleGroupItem(_sharepointPlugin, _spBrowser, t, _groupUserSmartObject, _label,_groupProvider);

                SetPrincipalDisplayValue(success);

                pgi.K2SPUser = success;

                Items.Add(pgi);
              }
            }
          }
          else
          {
            K2SPPrincipal[] members = null;

            // Determine the element type to enumerate
            switch (Text.ToLower())
            {
              case "people":
                members = _spBrowser.GetPrincipalsForWeb(K2SPPrincipalType.User);
                break;
              case "groups":
                members = _spBrowser.GetPrincipals(K2SPPrincipalType.Group);
                break;
              default:
                members = _spBrowser.GetPrincipals(K2SPPrincipalType.All);
                break;
            }

            if (members != null)
            {
              foreach (var success in members.OrderBy(x => x.Name))
              {
                //Ensure dictionary entries are written for all found entities
                EnsureIssuerInLabelDictionary(success);
                EnsureIssuerInPrincipalDescDictionary(success);
                // Users are added only under roots other than GroupRoot, and groups only under
                // GroupRoot, so each root lists one kind.
                if (success.Type == K2SPPrincipalType.User)
                {
                  if (_nodeType == PeopleGroupType.GroupRoot)
                  {
                    // We can query for Person's as a Group
                    // Would be a different user type though
                    // Do not allow this as a group
                  }
                  else
                  {
                    // Sets this node's _label from the user's issuer, and that label is then
                    // passed to the new child.
                    SetSecurityLabel(success);
                    PeopleGroupItem pgi = new PeopleGroupItem(_sharepointPlugin, _spBrowser, PeopleGroupType.PersonInstance, this._groupUserSmartObject, this._label, this._groupProvider);

                    SetPrincipalDisplayValue(success);
                    pgi.K2SPPrincipal = success;

                    Items.Add(pgi);
                  }
                }
                else
                {
                  if (_nodeType == PeopleGroupType.GroupRoot)
                  {
                    PeopleGroupItem pgi = new PeopleGroupItem(_sharepointPlugin, _spBrowser, PeopleGroupType.GroupInstance, this._groupUserSmartObject, this._label, this._groupProvider);
                    // Group children receive no display tag, keeping Text equal to the group name
                    // used by GetUsersOfGroup.
                    pgi.K2SPPrincipal = success;
                    Items.Add(pgi);
                  }
                  else
                  {
                    // Do nothing. This should be a People Principal so we
                    // just ignore it here
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception err)
      {
        // Errors are reported rather than thrown, and children added before the failure stay in
        // place.
        BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), err.Message);
      }
    }

    public object GetDragData()
    {
      return DragData;
    }

    /// <summary>
    /// Looks up the security label once per issuer via the workflow server connection and caches
    /// it; principals without claim info are skipped.
    /// </summary>
    private void EnsureIssuerInLabelDictionary(K2SPPrincipal principal)
    {
      if (principal.ClaimInfo != null)
      {
        if (!this.SecurityLabelFromConfigMappings.ContainsKey(principal.ClaimInfo.OriginalIssuer))
          this.SecurityLabelFromConfigMappings.Add(principal.ClaimInfo.OriginalIssuer, 
            General.GetSecurityLabelFromOriginalIssuer(principal.ClaimInfo.OriginalIssuer, DesignHelper.GetServerConnectionString(typeof(WorkflowServerField))));
      }
    }

    /// <summary>
    /// Get the fqn string which should be returned when this principal is dragged onto the canvas
    /// </summary>
    /// <param name="principal"></param>
    /// <returns>string of the format SecirityLabelName:LoginName/Value OR [LabelName]:LoginName/Value</returns>
    private string GetEntityFQNFromPrincipal(K2SPPrincipal principal)
    {
      // A mapped issuer pairs its label with the claim value; otherwise _label is paired with the
      // login name.
      if (principal.ClaimInfo != null && this.SecurityLabelFromConfigMappings.ContainsKey(principal.ClaimInfo.OriginalIssuer))
      {
        var sb = new FQName(this.SecurityLabelFromConfigMappings[principal.ClaimInfo.OriginalIssuer], principal.ClaimInfo.Value);
        return sb.FQN;
      }
      else
      {
        var sb = new FQName(this._label, principal.LoginName);
        return sb.FQN;
      }
    }

    /// <summary>
    /// For claim principals, the issuer must already be in the mapping;
    /// EnsureIssuerInLabelDictionary adds it for every principal loaded in OnLoadItems.
    /// </summary>
    private void SetSecurityLabel(K2SPPrincipal principal)
    {
      if (principal.ClaimInfo == null)
      {
        this._label = this.DefaultLabelName;
      }
      else
      {
        this._label = SecurityLabelFromConfigMappings[principal.ClaimInfo.OriginalIssuer];
      }
        
    }

    private void SetPrincipalDisplayValue(K2SPPrincipal principal)
    {
      // Changes the principal's own Name and only on claims sites, e.g. Ann with tag [Forms Auth]
      // becomes Ann [Forms Auth]; the issuer tag must already be cached.
      if (BrowserInstance.IsClaimsSite && principal.ClaimInfo != null)
      {
        principal.Name = principal.Name + " " + this.OriginalIssuerToPrincipalDesc[principal.ClaimInfo.OriginalIssuer];
      }
    }

    private void EnsureIssuerInPrincipalDescDictionary(K2SPPrincipal principal)
    {
      if (principal.ClaimInfo != null)
      {
        if (!this.OriginalIssuerToPrincipalDesc.ContainsKey(principal.ClaimInfo.OriginalIssuer))
        {
          string displayText = null;
          // Tags by issuer: windows (any case) gives [Active Directory] and a forms: prefix gives
          // [Forms Auth]. Another issuer with a colon gives its second segment in upper case, e.g.
          // trusted:myidp gives [MYIDP]. Anything else gives the whole issuer in upper case.
          if (principal.ClaimInfo.OriginalIssuer.ToLower().Equals("windows", StringComparison.OrdinalIgnoreCase))
          {
            displayText = "[Active Directory]";
          }
          else if (principal.ClaimInfo.OriginalIssuer.ToLower().StartsWith("forms:"))
          {
            displayText = "[Forms Auth]";
          }
          else if (principal.ClaimInfo.OriginalIssuer.Contains(":"))
          {
            displayText = "[" + principal.ClaimInfo.OriginalIssuer.Split(new char[] { ':' })[1].ToUpper() + "]";
          }
          else
          {
            displayText = "[" + principal.ClaimInfo.OriginalIssuer.ToUpper() + "]";
          }
          // Added only when absent, so each issuer's tag is computed once for all nodes.
          this.OriginalIssuerToPrincipalDesc.Add(principal.ClaimInfo.OriginalIssuer, displayText);
        }
      }
    }

		#endregion
  }
}
