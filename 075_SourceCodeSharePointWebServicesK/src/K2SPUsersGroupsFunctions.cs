/*
 * Manages SharePoint users, groups and permissions for a web service layer. It reads principals,
 * role assignments and role definitions from the web, list, folder or item held in an SPObject,
 * and it creates or removes users, groups and role assignments described by XML requests. The XML
 * handlers first bind a scope by writing SPList, SPFolder or SPListItem into the shared SPObject
 * (or by picking a target group), then resolve each login name through GetPrincipalID or
 * GetSPPrincipal, and finally add or remove role assignments at that scope. Name helpers drop
 * prefixes ending in ':', split "ID;#name" values and turn "issuer|type|value" claim text into
 * login names. Group lookups for a login may add the user to the web with EnsureUser and remove it
 * again when it was not already known.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using System.Xml;
using Microsoft.Office.Server.Audience;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.Office.Server;
using System.Globalization;
using SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses;
using Microsoft.SharePoint.Administration.Claims;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
#pragma warning disable 1591
	/// <summary>
	/// A holder of static helpers with no fields of its own. Most methods work on the SPObject
	/// passed in, whose SPWeb must be set, and several of them write SPList, SPFolder or SPListItem
	/// into it so that later steps on the same object see that binding.
	/// </summary>
	public static class K2SPUsersGroupsFunctions
	{
		#region Create
		/// <summary>
		/// Adds the user to the web's AllUsers, reads it back by login name to call Update, and
		/// then updates the web. AllowUnsafeUpdates is set first so that SharePoint accepts the
		/// write even when the request carries no form digest.
		/// </summary>
		public static void CreateNewSPUser(SPObject spObject, K2SPUser user)
		{
			spObject.SPWeb.AllowUnsafeUpdates = true;
			spObject.SPWeb.AllUsers.Add(user.LoginName, user.Email, user.Name, user.Notes);
			spObject.SPWeb.AllUsers[user.LoginName].Update();
			spObject.SPWeb.Update();
		}
		#endregion

		#region Read

		/// <summary>
		/// EnsureUser resolves the login and adds the user to the web when it is not there yet, so
		/// this read can create a web user as a side effect.
		/// </summary>
		public static K2SPPrincipal GetPrincipalFromLoginName(SourceCode.SharePoint.Common.SPObject spObject, string loginName)
		{
			SPUser spUser = spObject.SPWeb.EnsureUser(loginName);
			return SourceCode.SharePoint.WebServices.K2SPObjects.K2SPPrincipal.CreateObject(spUser, spUser);
		}

		/// <summary>
		/// Lists site-collection users, groups or both, taken from SiteUsers and SiteGroups, into a
		/// list sized from the two counts. Users are skipped when they are local STS accounts,
		/// contain "NT AUTHORITY" or equal "sharepoint\system" ignoring case. Groups are skipped
		/// only when their login is a local STS name. With Both, users come before groups.
		/// inlcudeCollections is not read, and every CreateObject call here passes false for child
		/// collections.
		/// </summary>
		public static K2SPPrincipal[] GetPrincipals(SPObject spObject, K2SPPrincipalType filter, bool includeObjects, bool inlcudeCollections)
		{
			int numbUsers = spObject.SPWeb.SiteUsers.Count;
			int numbGroups = spObject.SPWeb.SiteGroups.Count;
			List<K2SPPrincipal> alPrincipals = null;

			// The capacity follows the filter; for example, 10 users and 4 groups give a capacity
			// of 14 for Both.
			if (filter == K2SPPrincipalType.User)
				alPrincipals = new List<K2SPPrincipal>(numbUsers);
			else if (filter == K2SPPrincipalType.Group)
				alPrincipals = new List<K2SPPrincipal>(numbGroups);
			else if (filter == K2SPPrincipalType.Both)
				alPrincipals = new List<K2SPPrincipal>(numbUsers + numbGroups);

			if (filter == K2SPPrincipalType.User)
			{
				for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
				{
					SPUser spUser = spObject.SPWeb.SiteUsers[i];
					// ToLower is used for the comparison, so "SHAREPOINT\System" is skipped as
					// well.
					if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system")
						alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
				}
			}
			if (filter == K2SPPrincipalType.Group)
			{
				for (int i = 0; i < spObject.SPWeb.SiteGroups.Count; i++)
				{
					SPGroup spGroup = spObject.SPWeb.SiteGroups[i];
					if (!Security.IsLocalSTSUser(spGroup.LoginName))
						alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
				}
			}
			if (filter == K2SPPrincipalType.Both)
			{
				for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
				{
					SPUser spUser = spObject.SPWeb.SiteUsers[i];
					if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system")
						alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
				}
				for (int i = 0; i < spObject.SPWeb.SiteGroups.Count; i++)
				{
					SPGroup spGroup = spObject.SPWeb.SiteGroups[i];
					if (!Security.IsLocalSTSUser(spGroup.LoginName))
						alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
				}
			}
			return alPrincipals.ToArray();
		}

		/// <summary>
		/// Applies the same filtering as GetPrincipals, but over the web's own AllUsers and Groups
		/// instead of the site collection. Users flagged IsDomainGroup are also left out, so
		/// directory groups that were added as users do not appear in the user list.
		/// </summary>
		public static List<K2SPPrincipal> GetPrincipalsForWeb(SPObject spObject, K2SPPrincipalType filter, bool includeObjects, bool inlcudeCollections)
		{
			List<K2SPPrincipal> alPrincipals = new List<K2SPPrincipal>();
			switch (filter)
			{
				case K2SPPrincipalType.User:
					foreach (SPUser spUser in spObject.SPWeb.AllUsers)
					{
						// IsDomainGroup marks a directory group stored as an SPUser, and the check
						// keeps such entries out of the user results.
						if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system" && !spUser.IsDomainGroup)
							alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
					}
					break;
				case K2SPPrincipalType.Group:
					foreach (SPGroup spGroup in spObject.SPWeb.Groups)
					{
						if (!Security.IsLocalSTSUser(spGroup.LoginName))
							alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
					}
					break;
				case K2SPPrincipalType.Both:
					foreach (SPUser spUser in spObject.SPWeb.AllUsers)
					{
						//Checks for local AD & claims indentifiers
						if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system" && !spUser.IsDomainGroup)
							alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
					}
					foreach (SPGroup spGroup in spObject.SPWeb.Groups)
					{
						if (!Security.IsLocalSTSUser(spGroup.LoginName))
							alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
					}
					break;
			}
			return alPrincipals;
		}

		/// <summary>
		/// Binds the list into spObject.SPList, so later calls on the same SPObject see it, and
		/// returns one principal for each member of its role assignments, in collection order.
		/// Users pass the same three system-account filters as GetPrincipals, while groups pass
		/// only the local STS filter. includeCollections is not read.
		/// </summary>
		public static K2SPPrincipal[] GetPrincipalsForList(SPObject spObject, string listNameOrTitle, bool includeObjects, bool includeCollections)
		{
			spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
			List<K2SPPrincipal> alPrincipals = new List<K2SPPrincipal>(spObject.SPList.RoleAssignments.Count);

			for (int i = 0; i < spObject.SPList.RoleAssignments.Count; i++)
			{
				// A role assignment member is taken to be either a user or a group, so a member
				// that is not an SPUser is cast to SPGroup.
				SPUser spUser = spObject.SPList.RoleAssignments[i].Member as SPUser;
				SPGroup spGroup = null;
				if (spUser == null)
				{
					spGroup = spObject.SPList.RoleAssignments[i].Member as SPGroup;
					if (!Security.IsLocalSTSUser(spGroup.LoginName))
						alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
				}
				else
				{
					if (!spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system" && !Security.IsLocalSTSUser(spUser.LoginName))
					{
						alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
					}
				}
			}
			return alPrincipals.ToArray();
		}

		/// <summary>
		/// The folder is bound, and the principals come from the folder item's role assignments;
		/// the list's root folder has no item, so for it they come from the list.
		/// </summary>
		public static K2SPPrincipal[] GetPrincipalsForFolder(SPObject spObject, string listNameOrTitle, string relativeFolderURL, bool includeObjects, bool includeCollections)
		{
			spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
			// GetListFolder receives the Title of the list that was just bound, not the caller's
			// listNameOrTitle string.
			spObject.SPFolder = Shared.GetListFolder(spObject, spObject.SPList.Title, relativeFolderURL);
			SPRoleAssignmentCollection roleAssignments = spObject.SPFolder.Item == null ? spObject.SPList.RoleAssignments : spObject.SPFolder.Item.RoleAssignments;
			List<K2SPPrincipal> alPrincipals = new List<K2SPPrincipal>(roleAssignments.Count);

			for (int i = 0; i < roleAssignments.Count; i++)
			{
				SPUser spUser = roleAssignments[i].Member as SPUser;
				SPGroup spGroup = null;
				if (spUser == null)
				{
					spGroup = roleAssignments[i].Member as SPGroup;
					if (!Security.IsLocalSTSUser(spGroup.LoginName))
						alPrincipals.Add(K2SPPrincipal.CreateObject(spGroup, K2SPPrincipalType.Group, spGroup.Name, spGroup.Description, spGroup.DistributionGroupEmail, spGroup.Name, includeObjects, false));
				}
				else
				{
					if (!spUser.LoginName.Contains("NT AUTHORITY") && spUser.LoginName.ToLower() != @"sharepoint\system" && !Security.IsLocalSTSUser(spUser.LoginName))
					{
						alPrincipals.Add(K2SPPrincipal.CreateObject(spUser, K2SPPrincipalType.User, spUser.Name, spUser.Notes, spUser.Email, spUser.LoginName, includeObjects, false));
					}
				}
			}
			return alPrincipals.ToArray();
		}
		#endregion

		/// <summary>
		/// Searches by ID, first through SiteUsers and then through SiteGroups, so a user wins when
		/// both collections contain the ID. The found flag is needed because user still holds the
		/// last item examined when nothing matches; without the flag that item would be returned
		/// instead of null.
		/// </summary>
		public static SPPrincipal GetSPPrincipal(SPObject spObject, int ID)
		{
			SPPrincipal user = null;

			bool found = false;
			for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
			{
				user = spObject.SPWeb.SiteUsers[i];
				if (user.ID.Equals(ID))
				{
					found = true;
					break;
				}
			}
			// Groups are searched only when no site user has the ID.
			if (!found)
			{
				for (int i = 0; i < spObject.SPWeb.SiteGroups.Count; i++)
				{
					user = spObject.SPWeb.SiteGroups[i];
					if (user.ID.Equals(ID))
					{
						found = true;
						break;
					}
				}
			}
			return found ? user : null;
		}

		/// <summary>
		/// Treats 0 as "no principal" and returns null without searching.
		/// </summary>
		public static SPPrincipal GetSPPrincipalByID(SPObject spObject, int ID)
		{
			return ID != 0 ? GetSPPrincipal(spObject, ID) : null;
		}

		/// <summary>
		/// Resolves Name with EnsureUser, then looks for a site user whose login equals the
		/// resolved login, ignoring case. If no user matches, site group names are compared against
		/// that same resolved login. An empty Name returns null without any lookup.
		/// </summary>
		public static SPPrincipal GetSPPrincipalByName(SPObject spObject, string Name)
		{
			SPPrincipal user = null;
			bool found = false;

			if (Name.Length > 0)
			{
				// The name is uppercased before resolving, and each later comparison uppercases
				// both sides, so the case of the input does not matter.
				SPUser su = spObject.SPWeb.EnsureUser(Name.ToUpper());
				for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
				{
					SPUser us = spObject.SPWeb.SiteUsers[i];
					user = us;
					if (us.LoginName.ToUpper() == su.LoginName.ToUpper())
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					// The group fallback compares group Name with the login that EnsureUser
					// returned, not with the text the caller passed in.
					for (int i = 0; i < spObject.SPWeb.SiteGroups.Count; i++)
					{
						SPGroup sg = spObject.SPWeb.SiteGroups[i];
						user = sg;
						if (sg.Name.ToUpper() == su.LoginName.ToUpper())
						{
							found = true;
							break;
						}
					}
				}
			}
			if (!found)
			{
				user = null;
			}
			return user;
		}

		/// <summary>
		/// Matches Name against site group names, ignoring case; for example "owners" finds a group
		/// named "Owners". An empty Name or no match returns null.
		/// </summary>
		public static SPPrincipal GetSPPrincipalForGroupByName(SPObject spObject, string Name)
		{
			SPPrincipal user = null;
			bool found = false;

			if (Name.Length > 0)
			{
				for (int i = 0; i < spObject.SPWeb.SiteGroups.Count; i++)
				{
					SPGroup sg = spObject.SPWeb.SiteGroups[i];
					user = sg;
					if (sg.Name.ToUpper() == Name.ToUpper())
					{
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				user = null;
			}
			return user;
		}

		/// <summary>
		/// Returns the assignment whose member ID equals ID at the chosen scope, or null when none
		/// matches. Only Site, List and ListItem are mapped, and the matching SPObject property
		/// must already be bound by the caller.
		/// </summary>
		public static SPRoleAssignment GetSPRoleAssignment(SPObject spObject, K2SPObjectType k2SPObjectType, int ID)
		{
			SPRoleAssignment roleAssignment = null;
			SPRoleAssignmentCollection spRoleAssignments = null;

			if (k2SPObjectType == K2SPObjectType.Site)
				spRoleAssignments = spObject.SPWeb.RoleAssignments;
			else if (k2SPObjectType == K2SPObjectType.List)
				spRoleAssignments = spObject.SPList.RoleAssignments;
			else if (k2SPObjectType == K2SPObjectType.ListItem)
				spRoleAssignments = spObject.SPListItem.RoleAssignments;

			foreach (SPRoleAssignment ra in spRoleAssignments)
			{
				if (ra.Member.ID == ID)
				{
					roleAssignment = ra;
					break;
				}
			}
			return roleAssignment;
		}

		/// <summary>
		/// Works like GetSPRoleAssignment, but an ID of 0 returns null at once without reading any
		/// collection.
		/// </summary>
		public static SPRoleAssignment GetSPRoleAssignmentByID(SPObject spObject, K2SPObjectType k2SPObjectType, int ID)
		{
			SPRoleAssignment roleAssignment = null;
			if (ID != 0)
			{
				SPRoleAssignmentCollection spRoleAssignments = null;

				if (k2SPObjectType == K2SPObjectType.Site)
					spRoleAssignments = spObject.SPWeb.RoleAssignments;
				else if (k2SPObjectType== K2SPObjectType.List)
					spRoleAssignments = spObject.SPList.RoleAssignments;
				else if (k2SPObjectType== K2SPObjectType.ListItem)
					spRoleAssignments = spObject.SPListItem.RoleAssignments;

				foreach (SPRoleAssignment ra in spRoleAssignments)
				{
					if (ra.Member.ID.Equals(ID))
					{
						roleAssignment = ra;
						break;
					}
				}
			}
			return roleAssignment;
		}

		/// <summary>
		/// Finds the role assignment of a user at the given scope, or builds a new one. The
		/// uppercased name is resolved with EnsureUser and the assignment is matched by the member
		/// ID of the resolved user. The Folder scope reads the folder's list item, so SPFolder must
		/// be bound to a folder that has an item. An empty name returns null.
		/// </summary>
		public static SPRoleAssignment GetSPRoleAssignmentByName(SPObject spObject, K2SPObjectType k2SPObjectType, string name)
		{
			SPRoleAssignment roleAssignment = null;

			if (spObject == null)
			{
				throw new ArgumentNullException("spObject");
			}

			if (!String.IsNullOrEmpty(name))
			{
				SPRoleAssignmentCollection spRoleAssignments = null;

				if (k2SPObjectType == K2SPObjectType.Site)
					spRoleAssignments = spObject.SPWeb.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.List)
					spRoleAssignments = spObject.SPList.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.Folder)
					spRoleAssignments = spObject.SPFolder.Item.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.ListItem)
					spRoleAssignments = spObject.SPListItem.RoleAssignments;

				SPUser su = null;
				try
				{
					// Any resolution failure is replaced by a generic "not discoverable"
					// exception, so the original error text is not passed to the caller.
					su = spObject.SPWeb.EnsureUser(name.ToUpper(CultureInfo.CurrentCulture));
				}
				catch (Exception)
				{
					throw new Exception("The User/Group does not appear to be discoverable.");
				}

				foreach (SPRoleAssignment ra in spRoleAssignments)
				{
					if (ra.Member.ID == su.ID)
					{
						roleAssignment = ra;
						break;
					}
				}
				// With no existing assignment, a new one bound to the web's Reader role is
				// returned but not added to any collection; CreateSharePointUserOrGroupFromXml
				// then adds it to the scope's RoleAssignments.
				if (roleAssignment == null)
				{
					roleAssignment = new SPRoleAssignment(su.LoginName, su.Email, su.Name, su.Notes);
					roleAssignment.RoleDefinitionBindings.Add(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader));
				}
			}
			return roleAssignment;
		}

		/// <summary>
		/// Matches assignment members by display Name, ignoring case, and returns null for an empty
		/// Name or when nothing matches.
		/// </summary>
		public static SPRoleAssignment GetSPRoleAssignmentForGroupByName(SPObject spObject, K2SPObjectType k2SPObjectType, string Name)
		{
			SPRoleAssignment roleAssignment = null;

			if (Name.Length > 0)
			{
				SPRoleAssignmentCollection spRoleAssignments = null;

				if (k2SPObjectType == K2SPObjectType.Site)
					spRoleAssignments = spObject.SPWeb.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.List)
					spRoleAssignments = spObject.SPList.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.Folder)
					spRoleAssignments = spObject.SPFolder.Item.RoleAssignments;
				else if (k2SPObjectType == K2SPObjectType.ListItem)
					spRoleAssignments = spObject.SPListItem.RoleAssignments;

				// When the chosen scope has one assignment or none, the web's assignments are
				// searched instead; for example, an item whose collection holds a single entry is
				// searched through SPWeb.RoleAssignments.
				if (spRoleAssignments.Count <= 1)
					spRoleAssignments = spObject.SPWeb.RoleAssignments;

				foreach (SPRoleAssignment ra in spRoleAssignments)
				{
					if (ra.Member.Name.ToUpper() == Name.ToUpper())
					{
						roleAssignment = ra;
						break;
					}
				}
			}
			return roleAssignment;
		}

		/// <summary>
		/// Searches the web's role definitions by Id in order and returns null when none matches.
		/// </summary>
		public static SPRoleDefinition GetSPRoleDefinition(SPObject spObject, int  ID)
		{
			SPRoleDefinition roleDefinition = null;

			foreach (SPRoleDefinition rd in spObject.SPWeb.RoleDefinitions)
			{
				if (rd.Id.Equals(ID))
				{
					roleDefinition = rd;
					break;
				}
			}
			return roleDefinition;
		}

		/// <summary>
		/// Works like GetSPRoleDefinition, except that an ID of 0 returns null without searching.
		/// </summary>
		public static SPRoleDefinition GetSPRoleDefinitionByID(SPObject spObject, int ID)
		{
			SPRoleDefinition roleDefinition = null;

			if (ID != 0)
			{
				foreach (SPRoleDefinition rd in spObject.SPWeb.RoleDefinitions)
				{
					if (rd.Id.Equals(ID))
					{
						roleDefinition = rd;
						break;
					}
				}
			}
			return roleDefinition;
		}

		/// <summary>
		/// Compares the SPRoleType name of each definition with TypeName, ignoring case, so
		/// "reader" and "READER" both select the definition whose Type is Reader.
		/// </summary>
		public static SPRoleDefinition GetSPRoleDefinitionByTypedName(SPObject spObject, string TypeName)
		{
			SPRoleDefinition roleDefinition = null;

			if (TypeName.Length > 0)
			{
				foreach (SPRoleDefinition rd in spObject.SPWeb.RoleDefinitions)
				{
					if (rd.Type.ToString().ToUpper() == TypeName.ToUpper())
					{
						roleDefinition = rd;
						break;
					}
				}
			}
			return roleDefinition;
		}
		/// <summary>
		/// Matches the display Name of a definition, ignoring case; an empty Name returns null.
		/// </summary>
		public static SPRoleDefinition GetSPRoleDefinitionByName(SPObject spObject, string Name)
		{
			SPRoleDefinition roleDefinition = null;

			if (Name.Length > 0)
			{
				foreach (SPRoleDefinition rd in spObject.SPWeb.RoleDefinitions)
				{
					if (rd.Name.ToUpper() == Name.ToUpper())
					{
						roleDefinition = rd;
						break;
					}
				}
			}
			return roleDefinition;
		}

		/// <summary>
		/// Tries to remove loginName from the site users. If that throws, it tries the site groups
		/// with the same string, and if that also throws it reports the principal as missing from
		/// the site.
		/// </summary>
		public static void DeletePrincipal(SPObject spObject, string loginName)
		{
			spObject.SPWeb.AllowUnsafeUpdates = true;
			try
			{
				spObject.SPWeb.SiteUsers.Remove(loginName);
			}
			catch(Exception ex)
			{
				try
				{
					spObject.SPWeb.SiteGroups.Remove(loginName);
				}
				catch(Exception ex1)
				{
					throw new Exception("The selected user does not exist on the current site.");
				}
			}
			spObject.SPWeb.AllowUnsafeUpdates = false;
		}

		#region SharePoint Cross Site Group
		/// <summary>
		/// Creates site groups from XML shaped as
		/// Group/SharePointPeopleAndGroupsItem/SharePointGroup, where each group has a Name,
		/// Comment, Owner and membership settings. The owner is resolved first as a site user and
		/// then as a site group, and the request throws when neither is found. A group that already
		/// exists also throws, so existing settings are never overwritten. After Add, the group is
		/// read again by name to set the request, edit and view options, Update is called on each
		/// group, and the web is updated once at the end.
		/// </summary>
		public static void CreateSharePointCrossSiteGroupFromXml(SPObject spObject, string xml)
		{
			Logger logger = new Logger();
			SPSite spSite = spObject.SPWeb.Site;
			SPWeb spRootWeb = spObject.SPWeb.Site.RootWeb;
			string GroupName, Comment, OwnerName, AllowMembersEditMembers, AllowRequestsToJoinLeave, AutoAcceptRequestsToJoinLeave, AllowMembersViewMembers, RequestsToJoinLeaveEmail;

			// A web that is not provisioned is rejected before any XML is parsed.
			if (spObject.SPWeb.Provisioned == false)
			{
				logger.LogError(SourceTypes.Application, "The Web does not appear to be provisioned.");
				throw new Exception("The Web does not appear to be provisioned.");
			}

			XmlDocument xmlDoc = new XmlDocument();
			// Clearing XmlResolver stops LoadXml from fetching external DTDs or entities that the
			// request text might reference.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);

			spObject.SPWeb.AllowUnsafeUpdates = true;
			foreach (XmlNode spItemNode in xmlDoc.SelectNodes("Group/SharePointPeopleAndGroupsItem"))
			{
				foreach (XmlNode node in spItemNode.SelectNodes("SharePointGroup"))
				{
					XmlNode commentNode = node.SelectSingleNode("./Comment");
					XmlNode groupNameNode = node.SelectSingleNode("./Name");
					XmlNode ownerNameNode = node.SelectSingleNode("./Owner");

					SPUser owner = null;
					SPGroup ownerGroup = null;

					try
					{
						// GetPrincipalID accepts names in several formats. Errors here are
						// swallowed so that the group lookup below can try the same name.
						int userID = GetPrincipalID(spObject, ownerNameNode.InnerText.Trim());
						owner = spObject.SPWeb.SiteUsers.GetByID(userID);
					}
					catch { }

					if (owner == null)
					{
						// Runs only when no user was found, and any exception it raises is
						// swallowed as well; the check below turns the "both missing" case into an
						// error.
						try
						{
							int groupID = GetPrincipalID(spObject, ownerNameNode.InnerText.Trim());
							ownerGroup = spObject.SPWeb.SiteGroups.GetByID(groupID);
						}
						catch { }
					}

					if ((owner == null) && (ownerGroup == null))
					{
						logger.LogError(SourceTypes.Application, "The User/Group does not appear to be discoverable.");
						throw new Exception("The User/Group does not appear to be discoverable.");
					}

					SPGroup spGroup = null;
					// The indexer lookup is wrapped because a missing group is the expected case
					// here; only a group that is actually found stops the request.
					try
					{
						spGroup = spObject.SPWeb.SiteGroups[groupNameNode.InnerText];
					}
					catch { }
					if (spGroup != null)
					{
						logger.LogError(SourceTypes.Application, "The supplied SharePoint Group appears to exist in the Site");
						throw new Exception("The supplied SharePoint Group appears to exist in the Site");
					}
					else if (spGroup == null)
					{
						// A user owner also becomes the first default member, while a group owner
						// is set without any default user.
						if (owner != null)
							spObject.SPWeb.SiteGroups.Add(groupNameNode.InnerText, owner, owner, commentNode.InnerText);
						else if (ownerGroup != null)
							spObject.SPWeb.SiteGroups.Add(groupNameNode.InnerText, ownerGroup, null, commentNode.InnerText);
					}

					// The group is read again after Add so that the properties below are set on
					// the stored group.
					spGroup = spObject.SPWeb.SiteGroups[groupNameNode.InnerText];

					XmlNode allowMembersRequestsEditNode = node.SelectSingleNode("./AllowMembershipRequests");
					XmlNode autoAcceptRequestsJoinLeaveNode = node.SelectSingleNode("./AutoAcceptMembershipRequests");
					XmlNode allowMembershipEditNode = node.SelectSingleNode("./EditMembership");
					XmlNode requestsToJoinLeaveEmailNode = node.SelectSingleNode("./MembershipRequestEmail");
					XmlNode viewMembershipNode = node.SelectSingleNode("./ViewMembership");

					// Set Properties on SPGroup 
					spGroup.AllowRequestToJoinLeave = bool.Parse(allowMembersRequestsEditNode.InnerText);
					// bool.Parse accepts "true" or "false" in any case, with surrounding spaces
					// allowed. Any other text, or a missing node, throws after the group has
					// already been created.
					spGroup.AutoAcceptRequestToJoinLeave = bool.Parse(autoAcceptRequestsJoinLeaveNode.InnerText);
					// For EditMembership, GROUPMEMBERS lets members edit the membership and
					// GROUPOWNERS limits that to owners; any other value leaves the default in
					// place.
					if (allowMembershipEditNode.InnerText == "GROUPMEMBERS")
						spGroup.AllowMembersEditMembership = true;
					else if (allowMembershipEditNode.InnerText == "GROUPOWNERS")
						spGroup.AllowMembersEditMembership = false;
					// For ViewMembership, EVERYONE lets anyone see the members and GROUPMEMBERS
					// limits that to members; any other value leaves the setting unchanged.
					if (viewMembershipNode.InnerText == "EVERYONE")
						spGroup.OnlyAllowMembersViewMembership = false;
					else if (viewMembershipNode.InnerText == "GROUPMEMBERS")
						spGroup.OnlyAllowMembersViewMembership = true;
					spGroup.RequestToJoinLeaveEmailSetting = requestsToJoinLeaveEmailNode.InnerText;
					spGroup.Update();

				}
			}
			// A single web Update runs after every group, because each group's own changes were
			// already saved by spGroup.Update.
			spObject.SPWeb.Update();
		}

		/// <summary>
		/// Deletes the site groups named in the same XML shape. When RemoveUsersAndGroupsInGroup is
		/// true, the members are removed one by one before the group itself is removed by ID. A
		/// lookup that throws, or one that returns null, is reported as a group that does not
		/// exist.
		/// </summary>
		public static void DeleteSharePointCrossSiteGroupFromXml(SPObject spObject, string xml)
		{
			Logger logger = new Logger();
			SPSite spSite = spObject.SPWeb.Site;
			SPWeb spRootWeb = spObject.SPWeb.Site.RootWeb;

			if (spObject.SPWeb.Provisioned == false)
			{
				logger.LogError(SourceTypes.Application, "The Web does not appear to be provisioned.");
				throw new Exception("The Web does not appear to be provisioned.");
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);

			spObject.SPWeb.AllowUnsafeUpdates = true;
			foreach (XmlNode spItemNode in xmlDoc.SelectNodes("Group/SharePointPeopleAndGroupsItem"))
			{
				foreach (XmlNode node in spItemNode.SelectNodes("SharePointGroup"))
				{
					XmlNode groupNameNode = node.SelectSingleNode("./Name");
					XmlNode removeUsersFromGroupNode = node.SelectSingleNode("./RemoveUsersAndGroupsInGroup");

					SPGroup spGroup = null;
					try
					{
						spGroup = spObject.SPWeb.SiteGroups[groupNameNode.InnerText];
					}
					catch
					{
						logger.LogError(SourceTypes.Application, "The supplied SharePoint Group does not appear to exist in the Site");
						throw new Exception("The supplied SharePoint Group does not appear to exist in the Site");
					}

					if (spGroup != null)
					{
						// The flag is parsed with bool.Parse, so a missing node or non-boolean
						// text throws before anything is removed from this group.
						if (bool.Parse(removeUsersFromGroupNode.InnerText))
						{
							// The users are copied into a list first, because removing from
							// spGroup.Users while enumerating it would change the collection under
							// the loop.
							foreach (SPUser u in spGroup.Users.Cast<SPUser>().ToList())
							{
								spGroup.Users.RemoveByID(u.ID);
							}
						}
						spObject.SPWeb.SiteGroups.RemoveByID(spGroup.ID);
					}
					else
					{
						logger.LogError(SourceTypes.Application, "The supplied SharePoint Group does not appear to exist in the Site");
						throw new Exception("The supplied SharePoint Group does not appear to exist in the Site");
					}
				}
			}
			spObject.SPWeb.Update();
		}
		#endregion

		#region Users and Groups Methods
		/// <summary>
		/// Grants users or groups access as described by XML. Each SharePointPeopleAndGroupsItem
		/// names a scope in SharePointItemType, whether to break inheritance, and a
		/// UserOrGroupCollection. The scope is bound into spObject (SPList, SPFolder or
		/// SPListItem), or into localGroup for SHAREPOINTGROUP, and the switch at the end of each
		/// name reads that binding. Users are added to the web, optionally to the web's member
		/// group, and receive an assignment through GetSPRoleAssignmentByName. Groups receive a new
		/// Reader assignment.
		/// </summary>
		public static void CreateSharePointUserOrGroupFromXml(SPObject spObject, string xml)
		{
			if (spObject == null)
			{
				throw new ArgumentNullException("spObject");
			}

			if (spObject.SPWeb.Provisioned == false)
			{
				using (Logger logger = new Logger())
				{
					logger.LogError(SourceTypes.Application, "The Web does not appear to be provisioned.");
				}
				throw new Exception("The Web does not appear to be provisioned.");
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);

			spObject.SPWeb.AllowUnsafeUpdates = true;
			// localGroup lives across items and keeps the last group bound by a SHAREPOINTGROUP
			// item, while spGroup is reset for every login name.
			SPGroup spGroup = null;
			// Local
			SPGroup localGroup = null;
			foreach (XmlNode spItemNode in xmlDoc.SelectNodes("Group/SharePointPeopleAndGroupsItem"))
			{
				// The web's associated member group; users are added to it when
				// AssignSiteMemberPermission is true.
				SPGroup memberGroup = spObject.SPWeb.AssociatedMemberGroup;

				if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
				{
					// Errors from breaking inheritance on the web itself are swallowed, unlike in
					// the list, folder and item branches.
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
					{
						try
						{
							spObject.SPWeb.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
						}
						catch { }
					}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
				{
					// The list name is HTML-decoded before lookup, so "A &amp; B" becomes "A & B".
					spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
						spObject.SPList.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
				{
					spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
					spObject.SPFolder = Shared.GetListFolder(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText);
					// A folder's permissions belong to its list item, so inheritance is broken on
					// SPFolder.Item.
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
						spObject.SPFolder.Item.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
				{
					K2SPListItem spListItem = null;
					Int32 listItemId = 0;
					Boolean foundListItem = false;
					bool isFolderContent = false;
					// A non-empty SharePointFolder marks the item as lying inside a folder, which
					// switches the item lookup to queries scoped to that folder.
					if (spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText.Length > 0)
					{
						spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
						spObject.SPFolder = Shared.GetListFolder(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText);
						isFolderContent = true;
					}
					else
					{
						spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
						isFolderContent = false;
					}

					//bound for supplied SharePointListItem
					K2SPPermissionsFunctions.EvaluateListItem(spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, spObject.SPList);

					if (isFolderContent)
					{
						SPListItemCollection spListItems = null;
						string itemValue = spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText;
						// Inside a folder, text that parses as an integer is queried as ID. Other
						// text is tried as Title and then, if nothing matches, as the file name
						// (FileLeafRef), and the first row returned is used. For example, "12"
						// queries ID 12, while "Report.docx" tries Title first and then the file
						// name.
						if (Int32.TryParse(itemValue, out listItemId))
						{
							using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
							{
								List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
								K2SPQuery.Add(new K2SPQueryObject("ID", "Text", itemValue));
								// The query runs on the folder's parent list, found by
								// ParentListId, and is limited to the bound folder.
								spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
							}
							if (spListItems.Count > 0)
							{
								spListItem = K2SPListItem.CreateObject(spListItems[0]);
								foundListItem = true;
							}
						}
						else
						{
							using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
							{
								List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
								K2SPQuery.Add(new K2SPQueryObject("Title", "Text", itemValue));
								spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
							}
							if (spListItems.Count > 0)
							{
								spListItem = K2SPListItem.CreateObject(spListItems[0]);
								foundListItem = true;
							}
							else
							{
								using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
								{
									List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
									K2SPQuery.Add(new K2SPQueryObject("FileLeafRef", "File", itemValue));
									spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
								}
								if (spListItems.Count > 0)
								{
									spListItem = K2SPListItem.CreateObject(spListItems[0]);
									foundListItem = true;
								}
							}
						}

						if ((foundListItem) && (spListItem != null))
						{
							// The query row is mapped back to the list's item through its
							// UniqueID, so that role changes apply to the stored item.
							spObject.SPListItem = spObject.SPList.GetItemByUniqueId(spListItem.UniqueID);
							if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
							{
								spObject.SPListItem.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
							}
						}
						if (foundListItem == false)
						{
							using (Logger logger = new Logger())
							{
								logger.LogError(SourceTypes.Application, "Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
							}
							throw new Exception("Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
						}
					}
					else
					{
						// Outside folders, a numeric value is treated as an item ID and any other
						// text is looked up by item name. foundListItem is set on both paths, and
						// the try below turns a failure to bind the item or break its inheritance
						// into the "could not bind" error.
						if (Int32.TryParse(spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, out listItemId))
						{
							spListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemId(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, listItemId, K2SPObjects.ChildObjectTypes.None);
							foundListItem = true;
						}
						if (!foundListItem)
						{
							spListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemName(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, K2SPObjects.ChildObjectTypes.None);
							foundListItem = true;
						}

						try
						{

							spObject.SPListItem = spObject.SPList.GetItemByUniqueId(spListItem.UniqueID);
							if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
							{
								spObject.SPListItem.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
							}
						}
						catch
						{
							using (Logger logger = new Logger())
							{
								logger.LogError(SourceTypes.Application, "Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
							}
							throw new Exception("Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
						}
					}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTGROUP")
				{
					// A SHAREPOINTGROUP scope only selects the target group; users are added to it
					// in the switch below.
					localGroup = spObject.SPWeb.SiteGroups[spItemNode.SelectSingleNode("./Url/SharePointGroup").InnerText];
				}


				SPRoleAssignment spRoleAssignment = null;
				// iterate over all groups
				foreach (XmlNode userOrGroupNode in spItemNode.SelectNodes("./UserOrGroupCollection/UserOrGroup"))
				{
					//We need to support multiple properties
					//See Task: 26764
					foreach (string loginName in userOrGroupNode.SelectSingleNode("./LoginName").InnerText.Split(';'))
					{
						//Part of support multiple properties
						string principalLoginName = string.Empty;
						// principal and spGroup are cleared for every name, so the switch acts
						// only on what this name resolved to; for example, "CORP\a;CORP\b" is
						// processed as two separate names.
						SPUser principal = null;
						spGroup = null;

						// ** User **
						if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "USER", StringComparison.OrdinalIgnoreCase))
						{
							try
							{
								// A USER name must resolve to a site user. GetByID throws for an
								// ID that is not a site user, and every failure is reported as not
								// discoverable.
								int userID = GetPrincipalID(spObject, loginName.Trim());
								principal = spObject.SPWeb.SiteUsers.GetByID(userID);
							}
							catch
							{
								using (Logger logger = new Logger())
								{
									logger.LogError(SourceTypes.Application, "The User/Group does not appear to be discoverable.");
								}
								throw new Exception("The User/Group does not appear to be discoverable.");
							}

							// The user is added to AllUsers and the web updated before the
							// assignment is fetched, so GetSPRoleAssignmentByName can resolve the
							// login afterwards.
							spObject.SPWeb.AllUsers.Add(principal.LoginName, principal.Email, principal.Name, principal.Notes);
							spObject.SPWeb.Update();
							// Adding to the member group uses the login, email, name and notes of
							// the resolved user.
							if (Boolean.Parse(spItemNode.SelectSingleNode("AssignSiteMemberPermission").InnerText) == true)
							{
								memberGroup.Users.Add(principal.LoginName, principal.Email, principal.Name, principal.Notes);
							}
							principalLoginName = principal.LoginName;
						}
						// ** Group **
						else if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "GROUP", StringComparison.OrdinalIgnoreCase))
						{
							// GROUP names are XML-name decoded before lookup, so "My_x0020_Group"
							// becomes "My Group".
							spGroup = spObject.SPWeb.SiteGroups[XmlConvert.DecodeName(loginName)];
							spRoleAssignment = new SPRoleAssignment(spGroup);
							spRoleAssignment.RoleDefinitionBindings.Add(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader));


							// A SharePoint group cannot be put inside the member group, so asking
							// for member permission on a group is an error.
							if (Boolean.Parse(spItemNode.SelectSingleNode("AssignSiteMemberPermission").InnerText) == true)
							{
								using (Logger logger = new Logger())
								{
									logger.LogError(SourceTypes.Application, "SharePoint Groups cannot contain other SharePoint Groups.");
								}
								throw new Exception("SharePoint Groups cannot contain other SharePoint Groups.");
							}
						}
						// ** User Or Group **
						else if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "USERORGROUP", StringComparison.OrdinalIgnoreCase))
						{
							// USERORGROUP resolves the name through GetSPPrincipal and follows the
							// user or the group path according to the runtime type of the result;
							// a null result sets neither, so the switch below adds nothing for
							// that name.
							SPPrincipal principalUG = GetSPPrincipal(spObject, loginName.Trim());

							principal = principalUG as SPUser;
							spGroup = principalUG as SPGroup;

							// User
							if (principal != null)
							{
								spObject.SPWeb.AllUsers.Add(principal.LoginName, principal.Email, principal.Name, principal.Notes);
								spObject.SPWeb.Update();
								if (Boolean.Parse(spItemNode.SelectSingleNode("AssignSiteMemberPermission").InnerText) == true)
								{
									memberGroup.Users.Add(principal.LoginName, principal.Email, principal.Name, principal.Notes);
								}
								principalLoginName = principal.LoginName;
							}
							// SPGroup
							else if (spGroup != null)
							{
								spRoleAssignment = new SPRoleAssignment(spGroup);
								spRoleAssignment.RoleDefinitionBindings.Add(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader));

								if (Boolean.Parse(spItemNode.SelectSingleNode("AssignSiteMemberPermission").InnerText) == true)
								{
									using (Logger logger = new Logger())
									{
										logger.LogError(SourceTypes.Application, string.Format(CultureInfo.CurrentCulture, Resources.K2SPUsersAndGroupsResources.errorSharePointGroupCannotContainSharePointGroups, spGroup.Name));
									}
									throw new Exception(string.Format(CultureInfo.CurrentCulture, Resources.K2SPUsersAndGroupsResources.errorSharePointGroupCannotContainSharePointGroups, spGroup.Name));
								}
							}
						}
						// Add Logic
						switch (spItemNode.SelectSingleNode("./SharePointItemType").InnerText)
						{
							// At SHAREPOINTSITE, a user gets the assignment returned by
							// GetSPRoleAssignmentByName. A group is accepted only on a web with a
							// parent web, so the request throws on a top-level site.
							case "SHAREPOINTSITE":
								if (principal != null)
									spObject.SPWeb.RoleAssignments.Add(GetSPRoleAssignmentByName(spObject, K2SPObjectType.Site, principalLoginName));
								else if (spGroup != null)
								{
									// A ParentWeb with a non-empty ID identifies a subsite.
									if (spObject.SPWeb.ParentWeb != null && spObject.SPWeb.ParentWeb.ID != Guid.Empty)
									{
										spObject.SPWeb.RoleAssignments.Add(spRoleAssignment);
									}
									else
									{
										using (Logger logger = new Logger())
										{
											logger.LogError(SourceTypes.Application, "The SharePoint Group cannot be added to a Top Level Site with the Add Users And Group Feature");
										}
										throw new Exception("The SharePoint Group cannot be added to a Top Level Site with the Add Users And Group Feature");
									}
								}
								break;
							case "SHAREPOINTLIST":
								if (principal != null)
									spObject.SPList.RoleAssignments.Add(GetSPRoleAssignmentByName(spObject, K2SPObjectType.List, principalLoginName));
								else if (spGroup != null)
									spObject.SPList.RoleAssignments.Add(spRoleAssignment);
								break;
							case "SHAREPOINTFOLDER":
								if (principal != null)
									spObject.SPFolder.Item.RoleAssignments.Add(GetSPRoleAssignmentByName(spObject, K2SPObjectType.Folder, principalLoginName));
								else if (spGroup != null)
									spObject.SPFolder.Item.RoleAssignments.Add(spRoleAssignment);
								break;
							case "SHAREPOINTLISTITEM":
								if (principal != null)
									spObject.SPListItem.RoleAssignments.Add(GetSPRoleAssignmentByName(spObject, K2SPObjectType.ListItem, principalLoginName));
								else if (spGroup != null)
									spObject.SPListItem.RoleAssignments.Add(spRoleAssignment);
								break;
							// At SHAREPOINTGROUP, resolved groups are refused; any other name is
							// added as a user to the localGroup bound earlier from
							// Url/SharePointGroup.
							case "SHAREPOINTGROUP":
								if (spGroup != null)
								{
									using (Logger logger = new Logger())
									{
										logger.LogError(SourceTypes.Application, "SharePoint Groups cannot contain other SharePoint Groups.");
									}
									throw new Exception("SharePoint Groups cannot contain other SharePoint Groups.");
								}
								else
									localGroup.AddUser(principal);
								break;
						}
					}
				}
			}
			// A final web Update runs after every item and every name has been processed.
			spObject.SPWeb.Update();
		}

		/// <summary>
		/// Removes access using the same XML as CreateSharePointUserOrGroupFromXml. Each item binds
		/// a scope and may break inheritance; each ';'-separated login is then resolved, and its
		/// role assignment is removed from that scope, or for SHAREPOINTGROUP the user is removed
		/// from the group. A scope that has unique permissions but no assignments makes the request
		/// fail before anything is removed.
		/// </summary>
		public static void RemoveSharePointUserOrGroupFromXml(SPObject spObject, string xml)
		{
			Logger logger = new Logger();
			SPSite spSite = spObject.SPWeb.Site;
			if (spObject.SPWeb.Provisioned == false)
			{
				// Each Logger here is created and disposed in try/finally, which has the same
				// effect as a using block.
				Logger _logger = logger = new Logger();
				try
				{
					logger.LogError(SourceTypes.Application, "The Web does not appear to be provisioned.");
				}
				finally
				{
					if (_logger != null)
						((IDisposable)_logger).Dispose();
				}
				throw new Exception("The Web does not appear to be provisioned.");
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);

			spObject.SPWeb.AllowUnsafeUpdates = true;
			SPGroup localGroup = null;
			foreach (XmlNode spItemNode in xmlDoc.SelectNodes("Group/SharePointPeopleAndGroupsItem"))
			{
				if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
				{
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
					{
						try
						{
							spObject.SPWeb.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
						}
						catch { }
					}
					// Only a web with its own permissions is checked, and either zero role
					// assignments or zero site groups throws.
					if (spObject.SPWeb.HasUniqueRoleAssignments)
					{
						if (spObject.SPWeb.RoleAssignments.Count == 0)
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Users/Groups at this scope");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}
							throw new Exception("There does not appear to be any SharePoint Users/Groups at this scope");
						}
						if (spObject.SPWeb.SiteGroups.Count == 0)
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Groups at this scope");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}
							throw new Exception("There does not appear to be any SharePoint Groups at this scope");
						}
					}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
				{
					spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
						spObject.SPList.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
					// A list with unique permissions and no assignments throws before any removal.
					if (spObject.SPList.HasUniqueRoleAssignments)
						if (spObject.SPList.RoleAssignments.Count == 0)
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Users/Groups at this scope");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}
							throw new Exception("There does not appear to be any SharePoint Users/Groups at this scope");
						}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
				{
					spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
					spObject.SPFolder = Shared.GetListFolder(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText);
					if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
						spObject.SPFolder.Item.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
					// The check reads the folder's list item, where the folder's permissions are
					// stored.
					if (spObject.SPFolder.Item.HasUniqueRoleAssignments)
						if (spObject.SPFolder.Item.RoleAssignments.Count == 0)
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Users/Groups at this scope");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}
							throw new Exception("There does not appear to be any SharePoint Users/Groups at this scope");
						}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
				{
					K2SPListItem spListItem = null;
					Int32 listItemId = 0;
					Boolean foundListItem = false;
					bool isFolderContent = false;
					// Item binding follows the same steps as the create path: a folder-scoped
					// query by ID, then Title, then file name inside a folder, or a lookup by ID
					// or name otherwise.
					if (spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText.Length > 0)
					{
						spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
						spObject.SPFolder = Shared.GetListFolder(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointFolder").InnerText);
						isFolderContent = true;
					}
					else
					{
						spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(spItemNode.SelectSingleNode("./Url/SharePointList").InnerText));
						isFolderContent = false;
					}

					//bound for supplied SharePointListItem
					K2SPPermissionsFunctions.EvaluateListItem(spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, spObject.SPList);

					// Folder-scoped items are not checked for an empty permission set, unlike the
					// non-folder path below.
					if (isFolderContent)
					{
						SPListItemCollection spListItems = null;
						string itemValue = spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText;
						if (Int32.TryParse(itemValue, out listItemId))
						{
							using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
							{
								List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
								K2SPQuery.Add(new K2SPQueryObject("ID", "Text", itemValue));
								spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
							}
							if (spListItems.Count > 0)
							{
								spListItem = K2SPListItem.CreateObject(spListItems[0]);
								foundListItem = true;
							}
						}
						else
						{
							using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
							{
								List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
								K2SPQuery.Add(new K2SPQueryObject("Title", "Text", itemValue));
								spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
							}
							if (spListItems.Count > 0)
							{
								spListItem = K2SPListItem.CreateObject(spListItems[0]);
								foundListItem = true;
							}
							else
							{
								using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
								{
									List<K2SPQueryObject> K2SPQuery = new List<K2SPQueryObject>();
									K2SPQuery.Add(new K2SPQueryObject("FileLeafRef", "File", itemValue));
									spListItems = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, K2SPQuery);
								}
								if (spListItems.Count > 0)
								{
									spListItem = K2SPListItem.CreateObject(spListItems[0]);
									foundListItem = true;
								}
							}
						}

						if ((foundListItem) && (spListItem != null))
						{
							spObject.SPListItem = spObject.SPList.GetItemByUniqueId(spListItem.UniqueID);
							if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
								spObject.SPListItem.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
						}
						if (foundListItem == false)
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}
							throw new Exception("Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
						}
					}
					else
					{
						if (Int32.TryParse(spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, out listItemId))
						{
							spListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemId(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, listItemId, K2SPObjects.ChildObjectTypes.None);
							foundListItem = true;
						}
						if (!foundListItem)
						{
							spListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemName(spObject, spItemNode.SelectSingleNode("./Url/SharePointList").InnerText, spItemNode.SelectSingleNode("./Url/SharePointListItem").InnerText, K2SPObjects.ChildObjectTypes.None);
							foundListItem = true;
						}

						try
						{
							spObject.SPListItem = spObject.SPList.GetItemByUniqueId(spListItem.UniqueID);
							if (Boolean.Parse(spItemNode.SelectSingleNode("./BreakRoleInheritance").InnerText))
								spObject.SPListItem.BreakRoleInheritance(Boolean.Parse(spItemNode.SelectSingleNode("./CopyRoleAssignments").InnerText));
							// The empty-scope exception thrown here is caught by the catch below,
							// which logs the empty-scope text but throws the "could not bind"
							// message.
							if (spObject.SPListItem.HasUniqueRoleAssignments)
								if (spObject.SPListItem.RoleAssignments.Count == 0)
								{
									Logger _logger = logger = new Logger();
									try
									{
										logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Users/Groups at this scope");
									}
									finally
									{
										if (_logger != null)
											((IDisposable)_logger).Dispose();
									}
									throw new Exception("There does not appear to be any SharePoint Users/Groups at this scope");
								}
						}
						catch
						{
							Logger _logger = logger = new Logger();
							try
							{
								logger.LogError(SourceTypes.Application, "There does not appear to be any SharePoint Users/Groups at this scope");
							}
							finally
							{
								if (_logger != null)
									((IDisposable)_logger).Dispose();
							}

							throw new Exception("Could not bind to the ListItem. Please make sure that the ListItem exists on the Server.");
						}
					}
				}
				else if (spItemNode.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTGROUP")
				{
					// Binds the target group in the same way as the create path; only users are
					// removed from it later.
					localGroup = spObject.SPWeb.SiteGroups[spItemNode.SelectSingleNode("./Url/SharePointGroup").InnerText];
				}


				// iterate over all groups
				foreach (XmlNode userOrGroupNode in spItemNode.SelectNodes("./UserOrGroupCollection/UserOrGroup"))
				{
					foreach (string loginName in userOrGroupNode.SelectSingleNode("./LoginName").InnerText.Split(';'))
					{
						SPUser principalUser = null;
						SPGroup principalGroup = null;

						// The three Type checks are separate if statements, but the strings
						// differ, so at most one of them applies to a name.
						if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "USER", StringComparison.OrdinalIgnoreCase))
						{
							try
							{
								int userID = GetPrincipalID(spObject, loginName.Trim());
								principalUser = spObject.SPWeb.SiteUsers.GetByID(userID);
							}
							catch
							{
								Logger _logger = logger = new Logger();
								try
								{
									logger.LogError(SourceTypes.Application, "An Exception occurred attempting to bind the supplied SharePoint User/Group: " + loginName.Trim());
								}
								finally
								{
									if (_logger != null)
										((IDisposable)_logger).Dispose();
								}
								throw new Exception("An Exception occurred attempting to bind the supplied SharePoint User/Group: " + loginName.Trim());
							}
						}

						if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "GROUP", StringComparison.OrdinalIgnoreCase))
						{
							try
							{
								// The null check's exception is caught by the catch below, which
								// logs and throws the same message again.
								principalGroup = spObject.SPWeb.SiteGroups[loginName];
								if (principalGroup == null)
								{
									Logger _logger = logger = new Logger();
									try
									{
										logger.LogError(SourceTypes.Application, "The supplied SharePoint Group does not appear to exist in the Site");
									}
									finally
									{
										if (_logger != null)
											((IDisposable)_logger).Dispose();
									}
									throw new Exception("The supplied SharePoint Group does not appear to exist in the Site");
								}
							}
							catch
							{
								Logger _logger = logger = new Logger();
								try
								{
									logger.LogError(SourceTypes.Application, "The supplied SharePoint Group does not appear to exist in the Site");
								}
								finally
								{
									if (_logger != null)
										((IDisposable)_logger).Dispose();
								}
								throw new Exception("The supplied SharePoint Group does not appear to exist in the Site");
							}
						}

						if (string.Equals(userOrGroupNode.SelectSingleNode("./Type").InnerText, "USERORGROUP", StringComparison.OrdinalIgnoreCase))
						{
							// USERORGROUP goes through GetSPPrincipal; a null result throws with
							// the resource message formatted with the trimmed name.
							SPPrincipal principalUG = GetSPPrincipal(spObject, loginName.Trim());
							principalUser = principalUG as SPUser;
							principalGroup = principalUG as SPGroup;
							if (principalUG == null)
							{
								Logger _logger = logger = new Logger();
								try
								{
									logger.LogError(SourceTypes.Application, string.Format(Resources.K2SPUsersAndGroupsResources.errorUserOrGroupException, loginName.Trim()));
								}
								finally
								{
									if (_logger != null)
										((IDisposable)_logger).Dispose();
								}
								throw new Exception(String.Format(Resources.K2SPUsersAndGroupsResources.errorUserOrGroupException, loginName.Trim()));
							}
						}

						switch (spItemNode.SelectSingleNode("./SharePointItemType").InnerText)
						{
							// At SHAREPOINTSITE, a group can be removed only from a subsite; on a
							// top-level site the request throws.
							case "SHAREPOINTSITE":
								if (principalUser != null)
									spObject.SPWeb.RoleAssignments.Remove(principalUser);
								else if (principalGroup != null)
								{
									if (spObject.SPWeb.ParentWeb != null && spObject.SPWeb.ParentWeb.ID != Guid.Empty)
									{
										spObject.SPWeb.RoleAssignments.Remove(principalGroup);
									}
									else
									{
										Logger _logger = logger = new Logger();
										try
										{
											logger.LogError(SourceTypes.Application, "The SharePoint Group needs to be removed from the Parent Site with the Delete SharePoint Group Feature");
										}
										finally
										{
											if (_logger != null)
												((IDisposable)_logger).Dispose();
										}
										throw new Exception("The SharePoint Group needs to be removed from the Parent Site with the Delete SharePoint Group Feature");
									}
								}
								break;
							case "SHAREPOINTLIST":
								if (principalUser != null)
									spObject.SPList.RoleAssignments.Remove(principalUser);
								else if (principalGroup != null)
									spObject.SPList.RoleAssignments.Remove(principalGroup);
								break;
							case "SHAREPOINTFOLDER":
								if (principalUser != null)
									spObject.SPFolder.Item.RoleAssignments.Remove(principalUser);
								else if (principalGroup != null)
									spObject.SPFolder.Item.RoleAssignments.Remove(principalGroup);
								break;
							case "SHAREPOINTLISTITEM":
								if (principalUser != null)
									spObject.SPListItem.RoleAssignments.Remove(principalUser);
								else if (principalGroup != null)
									spObject.SPListItem.RoleAssignments.Remove(principalGroup);
								break;
							// Only users are removed from localGroup; a group principal is ignored
							// at this scope.
							case "SHAREPOINTGROUP":
								if (principalUser != null)
									localGroup.RemoveUser(principalUser);
								break;
						}
					}
				}
			}

			// The web is updated once, after every item has been processed.
			spObject.SPWeb.Update();
		}
		#endregion

		#region Utility Methods

		/// <summary>
		/// Returns true when Name matches a site user and that user's display name matches a member
		/// of the scope's role assignments. A user matches on display name, email or login,
		/// ignoring case, and accounts containing "NT AUTHORITY" or equal to "SHAREPOINT\SYSTEM"
		/// are skipped. Site, List, Folder and ListItem are mapped to their assignment collections.
		/// An empty Name returns false.
		/// </summary>
		public static bool IsContextualUserOrGroup(SPObject spObject, K2SPObjectType k2SPObjectType, string Name)
		{
			SPRoleAssignment roleAssignment = null;

			if (Name.Length > 0)
			{
				SPRoleAssignmentCollection spRoleAssignments = null;
				SPUser su = null;
				bool foundUser = false;
				for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
				{
					su = spObject.SPWeb.SiteUsers[i];
					if (!(su.LoginName.ToUpper().Contains("NT AUTHORITY") || su.LoginName.ToUpper() == @"SHAREPOINT\SYSTEM"))
					{
						if (su.Name.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
						if (su.Email.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
						if (su.LoginName.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
					}
				}
				if (foundUser)
				{
					if (k2SPObjectType == K2SPObjectType.Site)
						spRoleAssignments = spObject.SPWeb.RoleAssignments;
					else if (k2SPObjectType == K2SPObjectType.List)
						spRoleAssignments = spObject.SPList.RoleAssignments;
					else if (k2SPObjectType == K2SPObjectType.Folder)
						spRoleAssignments = spObject.SPFolder.Item.RoleAssignments;
					else if (k2SPObjectType == K2SPObjectType.ListItem)
						spRoleAssignments = spObject.SPListItem.RoleAssignments;

					foreach (SPRoleAssignment ra in spRoleAssignments)
					{
						if (ra.Member.Name.ToUpper() == su.Name.ToUpper())
						{
							roleAssignment = ra;
							break;
						}
					}
				}
			}
			if (roleAssignment == null)
			{ return false; }
			else
			{ return true; }
		}

		/// <summary>
		/// Uses the same user search as IsContextualUserOrGroup, but also skips local STS logins
		/// and checks no role assignments.
		/// </summary>
		public static bool IsContextualUser(SPObject spObject, string Name)
		{
			bool foundUser = false;
			if (Name.Length > 0)
			{
				SPUser su = null;
				for (int i = 0; i < spObject.SPWeb.SiteUsers.Count; i++)
				{
					su = spObject.SPWeb.SiteUsers[i];
					if (!(Security.IsLocalSTSUser(su.LoginName) || su.LoginName.ToUpper().Contains("NT AUTHORITY") || su.LoginName.ToUpper() == @"SHAREPOINT\SYSTEM"))
					{
						if (su.Name.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
						if (su.Email.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
						if (su.LoginName.ToUpper() == Name.ToUpper())
						{ foundUser = true; break; }
					}
				}
			}
			if (!foundUser)
			{ return false; }
			else
			{ return true; }
		}

		/// <summary>
		/// Normalises the login and returns the ID of the site user. Text up to the first ':' is
		/// dropped first. A value containing ";#" is read as "ID;#name", and that ID is checked
		/// with GetByID, returning -1 if the check fails. Other failures are thrown again with the
		/// login in the message.
		/// </summary>
		public static int GetUserId(SPObject spObject, string userLoginName)
		{
			try
			{
				if (userLoginName.Contains(":"))
				{ userLoginName = userLoginName.Substring(userLoginName.IndexOf(':') + 1); }
				if (userLoginName.Contains(";#"))
				{
					try
					{
						int userID = (int.Parse(System.Text.RegularExpressions.Regex.Split(userLoginName, ";#")[0]));
						return spObject.SPWeb.SiteUsers.GetByID(userID).ID;
					}
					catch
					{
						return -1;
					}
				}
				System.Array strB = userLoginName.Split('\\');
				if (strB.GetUpperBound(0) > 1)
				{ userLoginName = strB.GetValue(1).ToString().ToUpper() + @"\" + strB.GetValue(2).ToString().ToLower(); }
				return spObject.SPWeb.SiteUsers[userLoginName].ID;
			}
			catch (Exception ex) { throw new Exception("User: " + userLoginName + "\n" + ex.ToString()); }
		}

		/// <summary>
		/// Queries the collection of SPUser objects pertaining to the SPWeb context,
		/// and returns the one with the specified numeric identifier.
		/// </summary>
		/// <param name="spWeb">The SPWeb that contains the collection of SPUser objects to query.</param>
		/// <param name="itemID">The user ID for the SPUser object to return.</param>
		/// <returns>An SPUser object with an ID property that matches the specified itemID, or null if none could be found.</returns>
		internal static SPUser GetUserById(SPWeb spWeb, int itemID)
		{
			// Any exception from GetByID, including one for an unknown ID, results in null.
			try
			{
				return spWeb.SiteUsers.GetByID(itemID);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Drops everything up to the first ':' and looks the rest up in the site groups, so
		/// "SP:Owners" becomes "Owners". Failures are thrown again with the group name in the
		/// message.
		/// </summary>
		public static int GetGroupId(SPObject spObject, string groupName)
		{
			try
			{
				if (groupName.Contains(":"))
				{ groupName = groupName.Substring(groupName.IndexOf(':') + 1); }

				return spObject.SPWeb.SiteGroups[groupName].ID;
			}
			catch (Exception ex) { throw new Exception("Group: " + groupName + "\n" + ex.ToString()); }
		}

		/// <summary>
		/// Resolves a name to a user or group by its shape. An encoded claim goes straight to
		/// EnsureUser. A name with ':' is resolved to a user as a fully qualified name, falling
		/// back to the site group named by what follows the first '\' in the part after the first
		/// ':', so "SP:site\Owners" yields "Owners". A name with '\' but no ':' goes to EnsureUser,
		/// falling back to the group named after the '\'. Any other name is looked up as a site
		/// group, and null is returned if that fails.
		/// </summary>
		public static SPPrincipal GetSPPrincipal(SPObject spObject, string principalName)
		{
			if (principalName.Contains(";#"))
				return GetSPPrincipal(spObject, System.Text.RegularExpressions.Regex.Split(principalName, ";#")[1]);

			if (SPClaimProviderManager.IsEncodedClaim(principalName))
				return spObject.SPWeb.EnsureUser(principalName);

			if (principalName.Contains(":"))
			{
				try
				{
					return Security.GetSPUserFromK2FQN(principalName, spObject.SPWeb.Url);
				}
				catch
				{
					try
					{
						string groupName = principalName.Split(':')[1];
						groupName = groupName.Split('\\')[1];
						return spObject.SPWeb.SiteGroups[groupName];
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
			}
			else if (!principalName.Contains(":") && principalName.Contains(@"\"))
			{
				try
				{
					return spObject.SPWeb.EnsureUser(principalName);
				}
				catch (Exception ex)
				{
					try
					{
						string groupName = principalName.Split('\\')[1];
						return spObject.SPWeb.SiteGroups[groupName];
					}
					catch (Exception ex1)
					{
						throw ex1;
					}
				}
			}
			else
			{
				try
				{
					return spObject.SPWeb.SiteGroups[principalName];
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns an empty string when no principal resolves; exceptions from GetSPPrincipal pass
		/// through to the caller.
		/// </summary>
		public static string GetPrincipalLoginName(SPObject spObject, string principalName)
		{
			SPPrincipal principal = null;
			try
			{
				principal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, principalName);
				if (principal == null)
					return string.Empty;
				else
					return principal.LoginName;
			}
			finally
			{
				principal = null;
			}
		}

		/// <summary>
		/// Prefers GetSPPrincipal. Only a null result falls back, to GetUserId for names containing
		/// '\' and to GetGroupId otherwise. Exceptions from GetSPPrincipal are not caught here, and
		/// the XML handlers wrap their calls for that reason.
		/// </summary>
		public static int GetPrincipalID(SPObject spObject, string principalName)
		{
			SPPrincipal principal = null;
			try
			{
				principal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, principalName);
				if (principal == null)
				{
					if (principalName.Contains(@"\"))
						return K2SPUsersGroupsFunctions.GetUserId(spObject, principalName);
					else
						return K2SPUsersGroupsFunctions.GetGroupId(spObject, principalName);
				}
				else
				{
					return principal.ID;
				}
			}
			finally
			{
				principal = null;
			}
		}
		#endregion

		#region Shared Get User and Group List methods

		/// <summary>
		/// Only K2SPObjectType.Web produces a result, built from the site-collection users;
		/// DocumentLibrary, List, ListItem and every other type return null.
		/// </summary>
		public static K2SPUser[] GetUsers(SPObject spObject, K2SPObjectType spObjType, bool includeObjects, bool includeCollections)
		{
			K2SPUser[] arrUsers = null;

			switch (spObjType)
			{
				case K2SPObjectType.Web:
					arrUsers = GetUsers(spObject.SPWeb.SiteUsers, includeObjects, includeCollections);
					break;
				case K2SPObjectType.DocumentLibrary:
					break;
				case K2SPObjectType.List:
					break;
				case K2SPObjectType.ListItem:
					break;
			}
			return arrUsers;
		}

		/// <summary>
		/// Converts every site user without filtering system or STS accounts. includeCollections is
		/// not passed on; false is used in its place.
		/// </summary>
		public static List<K2SPUser> GetAllUsers(SPObject spObject, bool includeObjects, bool includeCollections)
		{
			SPUserCollection spUsers = spObject.SPWeb.SiteUsers;
			List<K2SPUser> alUsers = new List<K2SPUser>(spUsers.Count);
			foreach (SPUser spUser in spUsers)
			{
				alUsers.Add(K2SPUser.CreateObject(spUser, includeObjects, false));
			}
			return alUsers;
		}

		/// <summary>
		/// Reads XML whose root holds 'g' elements with an 'n' attribute, and returns a '&lt;c&gt;'
		/// element with one 'i' per 'g' that lists the members of the site group named by 'n' as
		/// 'ug' elements. Each 'ug' carries the login (n), the display name (d and ds),
		/// IsDomainGroup (idg), and the claim issuer and value (cioi, civ), which are empty when no
		/// claim info is built.
		/// </summary>
		public static string GetMembers(string identities, SPObject spObject)
		{
			StringBuilder xmlBuilder = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(xmlBuilder);
			writer.WriteStartElement("c");

			using (System.IO.StringReader identityReader = new System.IO.StringReader(identities))
			{
				using (XmlReader identitiesReader = XmlReader.Create(identityReader))
				{
					identitiesReader.MoveToContent();
					if (!identitiesReader.IsEmptyElement)
					{
						// Reading stops at the first end tag, so the 'g' elements are expected to
						// be self-closing children of the root.
						while (identitiesReader.Read() && (identitiesReader.NodeType != XmlNodeType.EndElement))
						{
							if ((identitiesReader.LocalName == "g") && (identitiesReader.NodeType == XmlNodeType.Element))
							{
								string nameAttribute = identitiesReader.GetAttribute("n");
								// Text up to the first '\' is removed for the group lookup, but
								// the original 'n' value is written back out. An unknown group
								// (SPException) produces an empty 'i' element.
								if (nameAttribute.Contains(@"\"))
								{
									nameAttribute = nameAttribute.Substring(nameAttribute.IndexOf(@"\") + 1);
								}
								SPGroup spGroup = null;
								try
								{
									spGroup = spObject.SPWeb.SiteGroups[nameAttribute];
								}
								catch (SPException) { }
								writer.WriteStartElement("i");
								writer.WriteStartAttribute("n");
								writer.WriteValue(identitiesReader.GetAttribute("n"));
								writer.WriteEndAttribute();
								if (spGroup != null)
									foreach (SPUser spUser in spGroup.Users)
									{
										// Local STS users and "sharepoint\system" are left out of
										// the member list.
										if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.ToLower().Equals(@"sharepoint\system"))
										{
											writer.WriteStartElement("ug");

											K2SPClaimInfo cInforObject = null;
											cInforObject = K2SPClaimInfo.CreateObject(spUser);
											writer.WriteStartAttribute("n");
											writer.WriteValue(spUser.LoginName);
											writer.WriteEndAttribute();
											writer.WriteStartAttribute("d");
											writer.WriteValue(spUser.Name);
											writer.WriteEndAttribute();
											writer.WriteStartAttribute("ds");
											writer.WriteValue(spUser.Name);
											writer.WriteEndAttribute();
											writer.WriteStartAttribute("idg");
											writer.WriteValue(spUser.IsDomainGroup);
											writer.WriteEndAttribute();
											writer.WriteStartAttribute("cioi");
											writer.WriteValue(cInforObject == null ? string.Empty : cInforObject.OriginalIssuer);
											writer.WriteEndAttribute();
											writer.WriteStartAttribute("civ");
											writer.WriteValue(cInforObject == null ? string.Empty : cInforObject.Value);
											writer.WriteEndAttribute();
											writer.WriteEndElement();
										}
									}
								writer.WriteEndElement();
							}
						}
					}
				}
			}

			writer.WriteEndElement();
			writer.Flush();

			return xmlBuilder.ToString();
		}

		/// <summary>
		/// Returns the members of the named site group, skipping local STS accounts and
		/// "sharepoint\system".
		/// </summary>
		public static List<K2SPUser> GetUsersInGroup(SPObject spObject, string GroupName, bool includeObjects, bool includeCollections)
		{
			SPUserCollection spUserCollection = spObject.SPWeb.SiteGroups[GroupName].Users;
			List<K2SPUser> users = new List<K2SPUser>();
			foreach (SPUser spUser in spUserCollection)
			{
				if (!Security.IsLocalSTSUser(spUser.LoginName) && !spUser.LoginName.ToLower().Equals(@"sharepoint\system"))
					users.Add(K2SPUser.CreateObject(spUser, includeObjects, includeCollections));
			}
			return users;
		}

		/// <summary>
		/// Returns every site user, unfiltered, in collection order.
		/// </summary>
		public static K2SPUser[] GetUsers(SPObject spObject, bool includeObjects, bool includeCollections)
		{
			SPUserCollection spUserCollection = spObject.SPWeb.SiteUsers;
			List<K2SPUser> users = new List<K2SPUser>(spUserCollection.Count);
			foreach (SPUser spUser in spUserCollection)
			{
				users.Add(K2SPUser.CreateObject(spUser, includeObjects, includeCollections));
			}
			return users.ToArray();
		}

		/// <summary>
		/// Converts any user collection; GetUsers and GetSiteUsers pass SiteUsers to it.
		/// </summary>
		public static K2SPUser[] GetUsers(SPUserCollection spUserCollection, bool includeObjects, bool includeCollections)
		{
			List<K2SPUser> users = new List<K2SPUser>(spUserCollection.Count);
			foreach (SPUser spUser in spUserCollection)
			{
				users.Add(K2SPUser.CreateObject(spUser, includeObjects, includeCollections));
			}
			return users.ToArray();
		}

		public static K2SPUser[] GetSiteUsers(SPObject spObject, bool includeObjects)
		{
			return GetUsers(spObject.SPWeb.SiteUsers, includeObjects, false);
		}

		public static K2SPUser GetUser(string LoginName, SPObject spObject, bool includeObjects)
		{
			try
			{
				System.Array strB = LoginName.Split('\\');
				if (strB.GetUpperBound(0) > 1)
				{ LoginName = strB.GetValue(1).ToString().ToUpper() + @"\" + strB.GetValue(2).ToString().ToLower(); }
				return K2SPUser.CreateObject(spObject.SPWeb.AllUsers[LoginName], includeObjects, false);
			}
			catch (Exception ex) { throw new Exception("User: " + LoginName + "\n" + ex.ToString()); }
		}

		/// <summary>
		/// Converts the site groups in index order, passing includeObjects and includeCollections
		/// through.
		/// </summary>
		public static K2SPGroup[] GetGroups(SPObject spObject, bool includeObjects, bool includeCollections)
		{
			SPGroupCollection spGroups = spObject.SPWeb.SiteGroups;
			List<K2SPGroup> groups = new List<K2SPGroup>(spGroups.Count);
			for (int j = 0; j < spGroups.Count; j++)
			{
				// dont include the local STS – groups – they need to be set up as users..
				if (!Security.IsLocalSTSUser(spGroups[j].LoginName))
					groups.Add(K2SPGroup.CreateObject(spGroups[j], includeObjects, includeCollections));
			}
			return groups.ToArray();
		}

		/// <summary>
		/// Compares ID with the decimal text of each definition's Id, so "42" finds the definition
		/// whose Id is 42; uppercasing leaves digits unchanged. An empty ID returns null.
		/// </summary>
		public static SPRoleDefinition GetSPRoleDefinitionByName2(SPObject spObject, string ID)
		{
			SPRoleDefinition roleDefinition = null;

			if (ID.Length > 0)
			{
				foreach (SPRoleDefinition rd in spObject.SPWeb.RoleDefinitions)
				{
					if (rd.Id.ToString() == ID.ToUpper())
					{
						roleDefinition = rd;
						break;
					}
				}
			}
			return roleDefinition;
		}

		public static K2SPGroup[] GetUserGroups(string LoginName, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			bool userEncodedClaim = false;
			userEncodedClaim = SPClaimProviderManager.IsEncodedClaim(LoginName);
			if (LoginName.Contains(":") && !userEncodedClaim)
			{ LoginName = LoginName.Substring(LoginName.IndexOf(':') + 1); }
			return GetUserGroups(LoginName, spObject);
		}

		/// <summary>
		/// Finds the SharePoint groups of a login. The user is read from the web's Users; if it is
		/// absent and the farm is not SharePoint Foundation, DoesUserExistOnManager decides whether
		/// the account counts as known. EnsureUser then supplies a user object when none was found.
		/// Domain-group accounts return no groups, and the other groups are deduplicated by name
		/// with local STS groups skipped.
		/// </summary>
		private static K2SPGroup[] GetUserGroups(string LoginName, SPObject spObject)
		{
			SPUser user = null;
			bool foundUser = false;
			try
			{
				user = spObject.SPWeb.Users[LoginName];
			}
			catch { }

			foundUser = user != null;

			try
			{
				// Attempt to find the user on the farm
				if (!foundUser && spObject.SPSite != null && !(new SharePointVersion().IsSharePointFoundation()))
					foundUser = Shared.DoesUserExistOnManager(spObject.SPSite, LoginName);

				if (user == null)
					user = spObject.SPWeb.EnsureUser(LoginName);
				// A resolved login that differs from the requested one, ignoring case, is treated
				// as not found, and an empty array is returned.
				if (0 != string.Compare(user.LoginName, LoginName, StringComparison.OrdinalIgnoreCase))
				{
					user = null;
				}
			}
			catch { }

			List<K2SPGroup> groups = new List<K2SPGroup>();
			if (user != null)
			{
				if (!user.IsDomainGroup)//IsDomainGroup is claims provider account, descending is not possible
				{
					foreach (SPGroup spGroup in user.Groups)
					{

						if (!Security.IsLocalSTSUser(spGroup.LoginName))
						{
							K2SPGroup k2Group = K2SPGroup.CreateObject(spGroup, false, false);
							if (groups.Find(p => p.Name.Equals(k2Group.Name, StringComparison.OrdinalIgnoreCase)) == null)
								groups.Add(k2Group);
						}
					}
				}
				// Removes a user that was neither in the web nor found on the manager, so the
				// lookup does not leave behind the entry that EnsureUser added.
				if (!foundUser)
				{
					spObject.SPWeb.Users.Remove(user.LoginName);
				}
			}
			else
				return groups.ToArray();

			return groups.ToArray();
		}

		/// <summary>
		/// Converts "issuer|type|value" text to a login name first; text that does not split into
		/// three non-empty '|' parts gives an empty array.
		/// </summary>
		public static K2SPGroup[] GetUserGroupsFromPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			string loginName = GetSPUersLoginNamePipeDelimetedLoginNameInfo(pipeDelimetedLoginNameInfo);
			if (loginName == null)
				return new List<K2SPGroup>().ToArray();
			return GetUserGroups(loginName, spObject);
		}

		/// <summary>
		/// Returns null for local STS groups and whenever the lookup throws.
		/// </summary>
		public static K2SPGroup GetGroup(string GroupName, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			try
			{
				SPGroup spGroup = spObject.SPWeb.SiteGroups[GroupName];
				if (Security.IsLocalSTSUser(spGroup.LoginName))
					return null;
				if (spGroup != null)
					return K2SPGroup.CreateObject(spGroup, includeObjects, includeCollections);
			}
			catch { }
			return null;
		}

		/// <summary>
		/// For each 'g' in the input, writes an 'i' element listing the web groups (local STS
		/// groups excluded) that have a member matching the identity. A member matches when its
		/// login equals the FQName's FullName (or its FQN, when the FQN contains '|') or when its
		/// display name equals the FQName's Name, all ignoring case. A group is written once for
		/// each matching member.
		/// </summary>
		public static string GetContainers(string identities, SPObject spObject)
		{
			StringBuilder xmlBuilder = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(xmlBuilder);
			writer.WriteStartElement("c");
			using (System.IO.StringReader identityReader = new System.IO.StringReader(identities))
			{
				using (XmlReader identitiesReader = XmlReader.Create(identityReader))
				{
					identitiesReader.MoveToContent();
					if (!identitiesReader.IsEmptyElement)
					{
						while (identitiesReader.Read() && (identitiesReader.NodeType != XmlNodeType.EndElement))
						{
							if ((identitiesReader.LocalName == "g") && (identitiesReader.NodeType == XmlNodeType.Element))
							{
								// The 'n' attribute is parsed as a fully qualified name so that
								// its FullName, FQN and Name parts can be compared separately
								// below.
								SourceCode.Hosting.Server.Interfaces.FQName n = new SourceCode.Hosting.Server.Interfaces.FQName(identitiesReader.GetAttribute("n"));

								writer.WriteStartElement("i");
								writer.WriteStartAttribute("n");
								writer.WriteValue(identitiesReader.GetAttribute("n"));
								writer.WriteEndAttribute();

								foreach (SPGroup spGroup in spObject.SPWeb.Groups)
								{
									if (!Security.IsLocalSTSUser(spGroup.LoginName))
										foreach (SPUser spUser in spGroup.Users)
										{
											// Claim-style names keep the whole FQN text, because
											// the '|' form is how such logins are stored.
											string userName = n.FullName;
											if (n.FQN.Contains("|"))
											{
												userName = n.FQN;
											}

											if (string.Equals(spUser.LoginName, userName, StringComparison.OrdinalIgnoreCase) || string.Equals(spUser.Name, n.Name, StringComparison.OrdinalIgnoreCase))
											{
												writer.WriteStartElement("g");
												writer.WriteStartAttribute("n");
												writer.WriteValue(spGroup.LoginName);
												writer.WriteEndAttribute();
												writer.WriteStartAttribute("d");
												writer.WriteValue(spGroup.Name);
												writer.WriteEndAttribute();
												writer.WriteStartAttribute("ds");
												writer.WriteValue(spGroup.Description);
												writer.WriteEndAttribute();
												writer.WriteEndElement();
											}
										}
								}

								writer.WriteEndElement();
							}
						}
					}
				}
			}

			writer.WriteEndElement();
			writer.Flush();

			return xmlBuilder.ToString();
		}

		/// <summary>
		/// Rewrites "issuer|type|value" names in the input to login names, then runs GetContainers
		/// on the result.
		/// </summary>
		public static string GetContainersFromClaimInfo(string identities, SPObject spObject)
		{
			return GetContainers(GetSPUsersLoginNamesPipeDelimetedLoginNameInfo(identities), spObject);
		}

		/// <summary>
		/// Uses the same resolve-and-clean-up steps as GetUserGroups, but only domain-group
		/// accounts return anything: their Groups are listed, deduplicated by name, with local STS
		/// groups skipped.
		/// </summary>
		public static K2SPGroup[] GetGroupContainers(string loginName, SPObject spObject)
		{
			List<K2SPGroup> containers = new List<K2SPGroup>();
			SPUser user = null;
			bool foundUser = false;
			try
			{
				user = spObject.SPWeb.Users[loginName];
			}
			catch { }

			foundUser = user != null;

			try
			{
				// Attempt to find the user on the farm
				if (!foundUser && spObject.SPSite != null && !(new SharePointVersion().IsSharePointFoundation()))
					foundUser = Shared.DoesUserExistOnManager(spObject.SPSite, loginName);

				if (user == null)
					user = spObject.SPWeb.EnsureUser(loginName);
				if (0 != string.Compare(user.LoginName, loginName, StringComparison.OrdinalIgnoreCase))
				{
					user = null;
				}
			}
			catch { }

			if (user != null)
			{
				// The condition is the reverse of GetUserGroups, where domain-group accounts are
				// the ones that return nothing.
				if (user.IsDomainGroup)
				{
					foreach (SPGroup spGroup in user.Groups)
					{
						if (!Security.IsLocalSTSUser(spGroup.LoginName))
						{
							K2SPGroup k2Group = K2SPGroup.CreateObject(spGroup, false, false);
							if (containers.Find(p => p.Name.Equals(k2Group.Name, StringComparison.OrdinalIgnoreCase)) == null)
								containers.Add(k2Group);
						}
					}
				}
				if (!foundUser)
				{
					spObject.SPWeb.Users.Remove(user.LoginName);
				}
			}
			return containers.ToArray();
		}

		/// <summary>
		/// Strips the text up to the first ':' unless the login is an encoded claim, then calls
		/// GetGroupContainers; the two flags are not used.
		/// </summary>
		public static K2SPGroup[] GetGroupContainers(string LoginName, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			bool userEncodedClaim = false;
			userEncodedClaim = SPClaimProviderManager.IsEncodedClaim(LoginName);
			if (LoginName.Contains(":") && !userEncodedClaim)
			{ LoginName = LoginName.Substring(LoginName.IndexOf(':') + 1); }
			return GetGroupContainers(LoginName, spObject);
		}

		/// <summary>
		/// For a domain-group account, scans every site group (except local STS ones) for a member
		/// whose login equals LoginName, and returns each such group once by name. The account is
		/// resolved and cleaned up with the same steps as GetGroupContainers.
		/// </summary>
		public static K2SPGroup[] GetGroupDirectContainers(string LoginName, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			bool userEncodedClaim = false;
			userEncodedClaim = SPClaimProviderManager.IsEncodedClaim(LoginName);
			if (LoginName.Contains(":") && !userEncodedClaim)
			{ LoginName = LoginName.Substring(LoginName.IndexOf(':') + 1); }

			List<K2SPGroup> groups = new List<K2SPGroup>();

			SPUser user = null;
			bool foundUser = false;
			try
			{
				user = spObject.SPWeb.Users[LoginName];
			}
			catch { }

			foundUser = user != null;

			try
			{
				// Attempt to find the user on the farm
				if (!foundUser && spObject.SPSite != null && !(new SharePointVersion().IsSharePointFoundation()))
					foundUser = Shared.DoesUserExistOnManager(spObject.SPSite, LoginName);

				if (user == null)
					user = spObject.SPWeb.EnsureUser(LoginName);
				if (0 != string.Compare(user.LoginName, LoginName, StringComparison.OrdinalIgnoreCase))
				{
					user = null;
				}
			}
			catch { }

			if (user != null)
			{
				if (user.IsDomainGroup)
				{
					foreach (SPGroup spGroup in spObject.SPWeb.SiteGroups)
					{
						if (!Security.IsLocalSTSUser(spGroup.LoginName))
						{
							foreach (SPUser spUser in spGroup.Users)
							{
								// This comparison is exact and case-sensitive, unlike the
								// ignore-case check against the resolved login above.
								if (spUser.LoginName == LoginName)
								{
									K2SPGroup k2Group = K2SPGroup.CreateObject(spGroup, false, false);
									if (groups.Find(p => p.Name.Equals(k2Group.Name, StringComparison.OrdinalIgnoreCase)) == null)
										groups.Add(k2Group);
								}
							}
						}
					}
				}
				if (!foundUser)
				{
					spObject.SPWeb.Users.Remove(user.LoginName);
				}
			}
			return groups.ToArray();
		}

		/// <summary>
		/// Returns an empty array when the text is not three non-empty '|' parts; otherwise it
		/// works like GetGroupContainers on the derived login.
		/// </summary>
		public static K2SPGroup[] GetGroupContainersFromPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo, SPObject spObject, bool includeObjects, bool includeCollections)
		{
			string loginName = GetSPUersLoginNamePipeDelimetedLoginNameInfo(pipeDelimetedLoginNameInfo);
			if (loginName == null)
				return new List<K2SPGroup>().ToArray();
			return GetGroupContainers(loginName, spObject);
		}

		/// <summary>
		/// Returns an empty string when no claim info is given; otherwise Security builds the login
		/// from the value, issuer and claim type.
		/// </summary>
		private static string GetSPUersLoginNameFromClaimInfo(K2SPClaimInfo claimInfo)
		{
			if (claimInfo != null)
				return Security.GetSPPrincipalLoginName(claimInfo.Value, claimInfo.OriginalIssuer, claimInfo.ClaimType);
			else
				return string.Empty;
		}

		/// <summary>
		/// Returns an empty string, not null, when the text has no '|' or does not split into
		/// exactly three non-empty parts. For example, "iss|type|val" passes issuer "iss", claim
		/// type "type" and value "val".
		/// </summary>
		public static string GetSPUersLoginNameFromPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo)
		{
			//format is 
			// orginalIssuer | IdentityClaim.ClaimType | IdentityClaim.Value;
			string[] delimetedProperties = null;
			if (pipeDelimetedLoginNameInfo.Contains("|"))
				delimetedProperties = pipeDelimetedLoginNameInfo.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			else
				return string.Empty;

			if (delimetedProperties.Length != 3)
				return string.Empty;

			// Part 1 is the claim type, part 0 the original issuer and part 2 the value, which
			// matches the constructor order used in DecodeClaimUser.
			return GetSPUersLoginNameFromClaimInfo(new K2SPClaimInfo(delimetedProperties[1], delimetedProperties[0], delimetedProperties[2], "http://www.w3.org/2001/XMLSchema#string")); //claim value types need to be converted to xml schema string format
		}

		// Claims Authentication
		public static K2SPClaimInfo DecodeClaimUser(SPObject spObject, string spClaimsUser)
		{
			// The trimmed text is resolved against the web, and the entity's Name becomes the
			// claim value.
			spClaimsUser = spClaimsUser.Trim();
			Security.Entity e = Security.ResolveEntity(spClaimsUser, spObject.SPWeb);

			return new K2SPClaimInfo(e.ClaimType, e.OriginalIssuer, e.Name, e.ValueType);
		}

		/// <summary>
		/// Resolves the fully qualified name against the web URL and returns that user's login.
		/// </summary>
		public static string GetSPUserLoginNameFromK2FQN(SPObject spObject, string k2FQN)
		{
			SPUser spUser = Security.GetSPUserFromK2FQN(k2FQN, spObject.SPWeb.Url);
			return spUser.LoginName;
		}

		/// <summary>
		/// Copies the input's 'g' elements into a new '&lt;c&gt;' document, replacing each 'n' that
		/// is valid "issuer|type|value" text with the matching login name and leaving other values
		/// unchanged.
		/// </summary>
		private static string GetSPUsersLoginNamesPipeDelimetedLoginNameInfo(string identities)
		{
			StringBuilder xmlBuilder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xmlBuilder))
			{
				writer.WriteStartElement("c");

				using (System.IO.StringReader identityReader = new System.IO.StringReader(identities))
				{
					using (XmlReader identitiesReader = XmlReader.Create(identityReader))
					{
						identitiesReader.MoveToContent();
						if (!identitiesReader.IsEmptyElement)
						{
							while (identitiesReader.Read() && (identitiesReader.NodeType != XmlNodeType.EndElement))
							{
								if ((identitiesReader.LocalName == "g") && (identitiesReader.NodeType == XmlNodeType.Element))
								{
									string nameAttribute = identitiesReader.GetAttribute("n");
									string[] pipeDelimeted = null;
									// A 'g' without an 'n' attribute is still written out, with
									// the value left null.
									if (nameAttribute != null && IsValidPipeDelimetedLoginNameInfo(nameAttribute, out pipeDelimeted))
									{
										nameAttribute = GetSPUersLoginNameFromClaimInfo(new K2SPClaimInfo(pipeDelimeted[1], pipeDelimeted[0], pipeDelimeted[2], "http://www.w3.org/2001/XMLSchema#string"));
									}

									writer.WriteStartElement("g");
									writer.WriteStartAttribute("n");
									writer.WriteValue(nameAttribute);
									writer.WriteEndAttribute();
									writer.WriteEndElement();
								}
							}
						}
					}
				}

				writer.WriteEndElement();
				writer.Flush();
			}

			return xmlBuilder.ToString();
		}

		/// <summary>
		/// Returns null rather than an empty string when the text is not valid, and its callers
		/// turn null into an empty group array.
		/// </summary>
		private static string GetSPUersLoginNamePipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo)
		{
			string[] loginNameInfo = null;
			if (!IsValidPipeDelimetedLoginNameInfo(pipeDelimetedLoginNameInfo, out loginNameInfo))
				return null;

			return GetSPUersLoginNameFromClaimInfo(new K2SPClaimInfo(loginNameInfo[1], loginNameInfo[0], loginNameInfo[2], "http://www.w3.org/2001/XMLSchema#string")); //claim value types need to be converted to xml schema string format
		}

		/// <summary>
		/// The text is valid when it contains '|' and splits into exactly three non-empty parts.
		/// Empty parts are dropped first, so "a||b" gives two parts and fails, while "a|b|c"
		/// passes.
		/// </summary>
		private static bool IsValidPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo, out string[] loginNameInfo)
		{
			loginNameInfo = null;

			if (pipeDelimetedLoginNameInfo.Contains("|"))
				loginNameInfo = pipeDelimetedLoginNameInfo.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			else
				return false;

			if (loginNameInfo.Length != 3)
				return false;

			return true;
		}
		#endregion


	}
#pragma warning restore 1591
}
