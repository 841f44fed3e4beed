/*
 * Defines the item type that the user picker hands to its host, and a people editor subclass that
 * adds one special entry. PeoplePickerItem carries a name, email, security label and principal
 * type. The three-argument constructor sets the type to User. The editor subclass lets the
 * localized everyone keyword resolve as a role, and it records the description of every resolved
 * entity in SelectedUsers.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
	using System.Collections.Generic;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System.Web.UI.WebControls;

    public class PeoplePickerItems : List<PeoplePickerItem>{}

    public class PeoplePickerItem
    {
        public string Name = string.Empty;
        public string Email = string.Empty;
        public string SecurityLabel = string.Empty;
        public string Type = string.Empty;

        public PeoplePickerItem(string name, string email, string securitylabel)
        {
            Name = name;
            Email = email;
            SecurityLabel = securitylabel;
            Type = "User";
        }
        public PeoplePickerItem(string name, string email, string securitylabel, string type)
        {
            Name = name;
            Email = email;
            SecurityLabel = securitylabel;
            Type = type;
        }
    }

	public class K2PeoplePicker: Microsoft.SharePoint.WebControls.PeopleEditor
	{
    string _selectedUsers = string.Empty;
    public K2PeoplePicker(){}

    public string SelectedUsers
    {
        get
        {
            return _selectedUsers;
        }
    }

    /// <summary>
    /// The key is compared case-insensitively with the localized typeEveryone string. On a match it
    /// is forced to resolve, with PrincipalType set to Role. Each resolved call appends its
    /// description and ";" to SelectedUsers, so validating the same entity twice lists it twice.
    /// </summary>
    public override PickerEntity ValidateEntity(PickerEntity entity)
    {
        PickerEntity testEntity = base.ValidateEntity(entity);

        if (entity.Key.ToLower() == Resources.GetAvailableResources().GetString("typeEveryone").ToLower())
        {
            testEntity.Description = "A role thats contains all users within the selected security domain";
            testEntity.DisplayText = Resources.GetAvailableResources().GetString("typeEveryone");
            testEntity.IsResolved = true;
            testEntity.EntityData.Add("PrincipalType", "Role");
        }

        if (testEntity.IsResolved)
        {
            _selectedUsers = _selectedUsers + testEntity.Description + ";";
        }

        return testEntity;
    }

    protected override void Render(HtmlTextWriter writer)
    {
        base.Render(writer);
    }

    public override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection values)
    {
        return base.LoadPostData(postDataKey, values);
    }

    protected override void OnEntityDeserialized(PickerEntity pe)
    {
        base.OnEntityDeserialized(pe);
    }
	}
}
