/*
 * Grants, revokes and resets SharePoint permissions on sites, lists, folders and list items,
 * taking either direct arguments or an XML description. The direct methods resolve a principal
 * through K2SPUsersGroupsFunctions, find or create its role assignment, add or remove role
 * definition bindings, and attach the assignment to the securable. SetSiteWidePermissionsFromXml
 * walks Group/SharePointPeopleAndGroupsItem nodes, picks the securable named by
 * SharePointItemType, and stores it on spObject as SPList, SPFolder or SPListItem.
 * AssignPermissionsToContext then reads that state to apply each ASSIGN or REVOKE entry, so the
 * securable must be set first. Several methods overwrite those spObject fields, so after a call
 * the object refers to the last target processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Microsoft.SharePoint;
using System.Xml;
using System.Web;



namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// All members are static and the class declares no fields, so an instance holds no state.
    /// Methods share data only through the SPObject argument, whose SPWeb, SPSite, SPList,
    /// SPListItem and SPFolder they read and in several cases overwrite.
    /// </summary>
    public class K2SPPermissionsFunctions
    {
        public K2SPPermissionsFunctions()
        {
        }

        #region SetPermissionForUsersForListItems function

        /// <summary>
        /// Set permissions for user for list items in SharePoint.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="usersLoginName">The users login name who need atleast read access to SharePoint.</param>
        /// <param name="RoleDefinitionId">The Role Definition Id for the usersLoginName.</param>
        public static void SetPermissionForUsersForListItems(SPObject spObject, string[] usersLoginName, int RoleDefinitionId)
        {
            //Assign permissions

            SPRoleDefinition tempRole = RetrieveSPRole(spObject.SPWeb, RoleDefinitionId);
            // The role is resolved once from spObject.SPWeb by numeric id and wrapped as a single
            // K2SPRoleDefinition. That one definition is reused for every login below, so all
            // users receive exactly the same permission level.
            List<K2SPRoleDefinition> roleDefs = new List<K2SPRoleDefinition>();
            roleDefs.Add(K2SPRoleDefinition.CreateObject(tempRole, false, false));
            // The item list holds only spObject's current item, so every login is granted access
            // to that one item. SetListItemPermissions later reassigns spObject.SPList and
            // spObject.SPListItem from this wrapper, which leaves them pointing at the same item.
            List<K2SPListItem> items = new List<K2SPListItem>();
            items.Add(K2SPListItem.CreateObject(spObject.SPListItem));
            // Each login is handled in turn: it is looked up, created if SharePoint reports it
            // missing, and then granted the role. An empty array makes the method return without
            // changing anything.
            foreach (string loginName in usersLoginName)
            {
                K2SPPrincipal principal = null;
                try
                {
                    //check if user exists on system
                    principal = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, loginName);
                }
                catch (Exception ex)
                {
                    // The message is lowercased before the search, so "User cannot be found"
                    // matches in any letter case. Only an exception carrying that phrase leads to
                    // the user being created.
                    if (ex.Message.ToLower().IndexOf("user cannot be found") > -1)
                    {
                        //user does not exists on system, create the user
                        K2SPUser user = new K2SPUser();
                        // The login also serves as the display name and the email is left empty.
                        // After creation the principal is looked up again, so it holds the ID that
                        // SharePoint assigned to the new user.
                        user.LoginName = loginName;
                        user.Email = "";
                        user.Name = loginName;
                        user.Notes = "User created by K2 BelbeRa";
                        K2SPUsersGroupsFunctions.CreateNewSPUser(spObject, user);
                        //now retrieve the new user object
                        principal = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, loginName);
                    }
                }

                // Passing true as CopyRoleAssignments makes the item keep the assignments it
                // inherited when its inheritance is broken, and the user's binding is added on top
                // of them. For example, an item inheriting Members:Contribute would still carry
                // that entry, plus the new user.
                SetListItemPermissions(spObject, items, principal, roleDefs.ToArray(), true);
            }
        }

        #endregion

        #region RetrievePermissions function

        /// <summary>
        /// Retreives a list of permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="type">The type of permission to be retrieved.</param>
        /// <returns>A List containing instances of K2 permission.</returns>
        public static List<K2SPPermission> RetrievePermissions(SPObject spObject, K2SPObjectType type)
        {
            List<K2SPPermission> k2SPPermissions = null;

            SPRoleDefinitionCollection roleDefinitions = spObject.SPWeb.RoleDefinitions;
            // The capacity is set to the full role definition count. That is an upper bound,
            // because Guest definitions are filtered out below.
            k2SPPermissions = new List<K2SPPermission>(roleDefinitions.Count);
            foreach (SPRoleDefinition roleDefinition in roleDefinitions)
            {
                // SPRoleType.Guest is SharePoint's Limited Access level. It is left out here and
                // is also the binding that RemoveLimitedRoleDefinition strips. Every other role
                // definition of spObject.SPWeb becomes one K2SPPermission, in collection order.
                if (roleDefinition.Type != SPRoleType.Guest)
                    k2SPPermissions.Add(K2SPPermission.CreateObject(roleDefinition));
            }
            return k2SPPermissions;
        }

        #endregion

        #region SetListItemPermissions function

        /// <summary>
        /// Sets list item permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="K2ListItems">A List containing K2SPListItem objects.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        /// <param name="CopyRoleAssignments">A boolean variable indicating whether or not to copy role assignments.</param>
	    public static void SetListItemPermissions(SPObject spObject, List<K2SPListItem> K2ListItems, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions, bool CopyRoleAssignments)
        {
            // The principal is resolved once from the K2 principal's ID and reused for every item
            // in the list.
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);

            foreach (K2SPListItem k2SPListItem in K2ListItems)
            {
                // The list and item are written onto spObject before the assignment lookup. That
                // lookup receives only spObject and K2SPObjectType.ListItem, so it can identify
                // its target only through these fields. The list is found by the parent list's ID,
                // and the item by UniqueID rather than by its integer ID.
                spObject.SPList = spObject.SPWeb.Lists[k2SPListItem.ParentList.ID];
                spObject.SPListItem = spObject.SPList.GetItemByUniqueId(k2SPListItem.UniqueID);
                SPRoleAssignment spRoleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignment(spObject, K2SPObjectType.ListItem, spPrincipal.ID);

                // With CopyRoleAssignments true, the item keeps copies of its inherited
                // assignments once it has unique permissions. With false, it is left only with
                // what is added next.
                spObject.SPListItem.BreakRoleInheritance(CopyRoleAssignments);
                foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
                {
                    SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);
                    // Two cases are handled. An existing assignment gets the definition added only
                    // when that definition resolved and is not already bound, so duplicates are
                    // skipped. Without an assignment, one is created for the first definition.
                    // Later iterations then take the first branch, because spRoleAssignment is no
                    // longer null. Example: definitions [A, B] and no existing assignment. A
                    // builds a new assignment and adds it to the item, then B is bound to it and
                    // the assignment is added again.
                    if (spRoleAssignment != null)
                    {
                        if (spRoleDefinition != null && !spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                        {
                            spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                            spObject.SPListItem.RoleAssignments.Add(spRoleAssignment);
                        }
                    }
                    else
                    {
                        spRoleAssignment = new SPRoleAssignment(spPrincipal);
                        spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                        spObject.SPListItem.RoleAssignments.Add(spRoleAssignment);
                    }
                }
            }
        }

        #endregion

        #region SetListPermissions function

        /// <summary>
        /// Sets list permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="ListID">The id of the list.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        /// <param name="CopyRoleAssignments">A boolean variable indicating whether or not to copy role assignments.</param>
        public static void SetListPermissions(SPObject spObject, Guid ListID, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions, bool CopyRoleAssignments)
        {
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);
            // The assignment is fetched before the list's inheritance is broken. Role definitions
            // are bound on it, and saved when it already exists, before it is added to the list.
            SPRoleAssignment spRoleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignment(spObject, K2SPObjectType.List, spPrincipal.ID);
            // newAssignment records whether the assignment came from the lookup. Only a looked-up
            // assignment is saved with Update after each new binding. Example: an existing
            // assignment already bound to A, given [A, B]. A is skipped as a duplicate, then B is
            // bound and Update runs once.
            bool newAssignment = spRoleAssignment == null;
            if (newAssignment)
                spRoleAssignment = new SPRoleAssignment(spPrincipal);
            foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
            {
                SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);

                // A definition ID that resolves to null, or one already bound, is skipped without
                // error.
                if (spRoleDefinition != null && !spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                {
                    spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                    if (!newAssignment)
                        spRoleAssignment.Update();
                }
            }
            // The target list is fetched by ListID from spObject.SPWeb, not from spObject.SPList,
            // and spObject is left unchanged. Inheritance is broken before the assignment is
            // added, and Update then saves the list.
            SPList spList = spObject.SPWeb.Lists[ListID];
            spList.BreakRoleInheritance(CopyRoleAssignments);
            spList.RoleAssignments.Add(spRoleAssignment);
            spList.Update();
        }

        #endregion

        #region SetSitePermissions function

        /// <summary>
        /// Sets site permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="WebID">The id of a site.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        public static void SetSitePermissions(SPObject spObject, Guid WebID, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions)
        {
            // This follows the same find-or-create and bind pattern as SetListPermissions, but
            // there is no inheritance-breaking step. The assignment lookup runs against spObject
            // with K2SPObjectType.Site.
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);
            SPRoleAssignment spRoleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignment(spObject, K2SPObjectType.Site, spPrincipal.ID);
            bool newAssignment = spRoleAssignment == null;
            if (newAssignment)
                spRoleAssignment = new SPRoleAssignment(spPrincipal);
            // Definitions that do not resolve, or are already bound, are skipped. Update runs per
            // new binding only when the assignment was found rather than created.
            foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
            {
                SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);

                if (spRoleDefinition != null && !spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                {
                    spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                    if (!newAssignment)
                        spRoleAssignment.Update();
                }
            }

            // The destination web is opened from spObject.SPSite by WebID. It can therefore be a
            // different web from spObject.SPWeb, which was used for the lookups above.
            SPWeb spWeb = spObject.SPSite.OpenWeb(WebID);
            spWeb.RoleAssignments.Add(spRoleAssignment);
            spWeb.Update();
        }

        #endregion

        #region RetrieveSPRole function

        /// <summary>
        /// Scans the web's role definitions in order and returns the first whose Id equals ID. When
        /// nothing matches, the result is a newly constructed SPRoleDefinition that is not part of
        /// the web, not null. Example: ID 1073741827 matches whichever definition carries that id
        /// in this web, and ID 0 with no match yields the empty new definition.
        /// </summary>
        public static SPRoleDefinition RetrieveSPRole(SPWeb spWeb, int ID)
        {
            SPRoleDefinition spRoleDefinition = new SPRoleDefinition();
            foreach (SPRoleDefinition sprole in spWeb.RoleDefinitions)
            {
                if (sprole.Id == ID)
                {
                    spRoleDefinition = sprole;
                    break;
                }
            }
            return spRoleDefinition;
        }

        #endregion

        #region RevokeListItemPermissions function

        /// <summary>
        /// Revokes list item permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="K2ListItems">A List containing K2SPListItem objects.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        /// <param name="CopyRoleAssignments">A boolean variable indicating whether or not to copy role assignments.</param>
        public static void RevokeListItemPermissions(SPObject spObject, List<K2SPListItem> K2ListItems, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions, bool CopyRoleAssignments)
        {
            // Undoes SetListItemPermissions: the principal is resolved once, then each item has
            // the given definitions unbound from that principal's assignment.
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);

            foreach (K2SPListItem k2SPListItem in K2ListItems)
            {
                // As in SetListItemPermissions, the list and item are stored on spObject so that
                // the following assignment lookup can find the item.
                spObject.SPList = spObject.SPWeb.Lists[k2SPListItem.ParentList.ID];
                spObject.SPListItem = spObject.SPList.GetItemByUniqueId(k2SPListItem.UniqueID);
                SPRoleAssignment spRoleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignment(spObject, K2SPObjectType.ListItem, spPrincipal.ID);

                // Inheritance is broken before any binding is removed, so a revoke always leaves
                // the item with unique permissions, whether or not anything was actually removed.
                // CopyRoleAssignments decides whether the inherited entries come along.
                spObject.SPListItem.BreakRoleInheritance(CopyRoleAssignments);
                foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
                {
                    SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);
                    // A binding is removed only when the assignment exists, the definition
                    // resolves and that definition is currently bound. Revoking a level the
                    // principal does not hold is a no-op. Each removal is saved at once with
                    // Update. Example: an assignment holding [Read, Contribute], revoked
                    // [Contribute, Design], loses Contribute with one Update, and Design is
                    // ignored.
                    if (spRoleAssignment != null && spRoleDefinition != null && spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                    {
                        spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDefinition);
                        spRoleAssignment.Update();
                    }
                }
            }
        }

        #endregion

        #region RevokeAllUsersListItemPermissions function

        /// <summary>
        /// Revokes all users list item permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="K2ListItems">A List containing K2SPListItem objects.</param>
        public static void RevokeAllUsersListItemPermissions(SPObject spObject, List<K2SPListItem> K2ListItems)
        {
            // Each item is fetched by its integer ID rather than by UniqueID, from the list named
            // by its parent list's ID. spObject's fields are not changed.
            foreach (K2SPListItem k2SPListItem in K2ListItems)
            {
                SPListItem spListItem = spObject.SPWeb.Lists[k2SPListItem.ParentList.ID].GetItemById(k2SPListItem.ID);
                // Breaking inheritance without copying and removing any remaining assignments
                // leaves the item with no role assignments at all. That is how every user's access
                // is revoked here.
                spListItem.BreakRoleInheritance(false);
                // The loop runs from the last index down. Removing index i then never shifts the
                // indexes still to be visited: with three assignments, it removes 2, then 1, then
                // 0.
                for (int i = spListItem.RoleAssignments.Count - 1; i >= 0; i--)
                    spListItem.RoleAssignments.Remove(i);
            }
        }

        #endregion

        #region RevokeListPermissions function

        /// <summary>
        /// Revokes list permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="ListID">The id of the list.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        public static void RevokeListPermissions(SPObject spObject, Guid ListID, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions)
        {
            // spObject.SPList is overwritten with the target list, so it refers to that list after
            // the call.
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);
            spObject.SPList = spObject.SPWeb.Lists[ListID];
            // The assignment is read before and again after inheritance is broken. Breaking with
            // copying keeps the existing assignments on the now unique list.
            SPRoleAssignment spRoleAssignment = spObject.SPList.RoleAssignments.GetAssignmentByPrincipal(spPrincipal);

            spObject.SPList.BreakRoleInheritance(true);
            spRoleAssignment = spObject.SPList.RoleAssignments.GetAssignmentByPrincipal(spPrincipal);
            // Each requested definition is resolved by ID. Unresolved definitions, unbound
            // definitions or a missing assignment are all skipped, so the call does not fail when
            // the principal holds none of them.
            foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
            {
                SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);
                if (spRoleAssignment != null && spRoleDefinition != null && spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                {
                    spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDefinition);
                    spRoleAssignment.Update();
                }
            }

            // The list is saved after all removals. Each removal was already saved through its
            // assignment's Update.
            spObject.SPList.Update();
        }

        #endregion

        #region RevokeSitePermissions function

        /// <summary>
        /// Revokes site permissions.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="WebID">The id of a site.</param>
        /// <param name="Principal">A K2SPPrincipal object.</param>
        /// <param name="RoleDefinitions">An array of K2SPRoleDefinition objects.</param>
        public static void RevokeSitePermissions(SPObject spObject, Guid WebID, K2SPPrincipal Principal, K2SPRoleDefinition[] RoleDefinitions)
        {
            // Site revocation neither breaks inheritance nor changes spObject. The web is opened
            // by WebID, and the principal's assignment is read straight from that web's
            // RoleAssignments.
            SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);
            SPWeb spWeb = spObject.SPSite.OpenWeb(WebID);
            SPRoleAssignment spRoleAssignment = spWeb.RoleAssignments.GetAssignmentByPrincipal(spPrincipal);
            foreach (K2SPRoleDefinition k2SPRoleDefinition in RoleDefinitions)
            {
                SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, k2SPRoleDefinition.ID);
                // The same filter as the other revoke methods applies. When the principal has no
                // assignment on the web, nothing is removed, but the web is still saved below.
                if (spRoleAssignment != null && spRoleDefinition != null && spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                {
                    spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDefinition);
                    spRoleAssignment.Update();
                }
            }
            spWeb.Update();
        }

        #endregion

        #region ResetListItemRoleInheritance function

        /// <summary>
        /// Reset role inheritance.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="K2ListItems">A List containing K2SPListItem objects.</param>
        public static void ResetListItemRoleInheritance(SPObject spObject, List<K2SPListItem> K2ListItems)
        {
            // For each item, the list and item are stored on spObject and the item's unique
            // permissions are discarded, so it inherits from its parent again. The item and its
            // list are saved per item.
            foreach (K2SPListItem k2SPListItem in K2ListItems)
            {
                spObject.SPList = spObject.SPWeb.Lists[k2SPListItem.ParentList.ID];
                spObject.SPListItem = spObject.SPList.GetItemByUniqueId(k2SPListItem.UniqueID);
                spObject.SPListItem.ResetRoleInheritance();
                spObject.SPListItem.Update();
                spObject.SPList.Update();
            }
        }

        #endregion

        #region ResetListRoleInheritance function

        /// <summary>
        /// Reset role inheritance.
        /// </summary>
        /// <param name="spObject">The SPObject object.</param>
        /// <param name="ListID">The id of the list.</param>
        public static void ResetListRoleInheritance(SPObject spObject, Guid ListID)
        {
            // Discards the list's unique permissions so it inherits from its site again.
            // spObject.SPList is left pointing at that list.
            spObject.SPList = spObject.SPWeb.Lists[ListID];
            spObject.SPList.ResetRoleInheritance();
            spObject.SPList.Update();
        }

        #endregion

        #region SetSiteWidePermissionsFromXml function

        /// <summary>
        /// Sets the role permisions defined in an xml structure.
        /// </summary>
        /// <param name="spObject">An SPObject object.</param>
        /// <param name="xml">An xml structure containing the role permissions.</param>
        public static void SetSiteWidePermissionsFromXml(SPObject spObject, string xml)
        {
            Logger logger = new Logger();
            SPSite spSite = spObject.SPWeb.Site;
            SPWeb spWebRoot = spObject.SPWeb.Site.RootWeb;
            // The web must be provisioned before any XML is read. Otherwise the error is logged
            // and thrown, and nothing is changed.
            if (!(spObject.SPWeb.Provisioned))
            {
                logger.LogError(SourceTypes.WS, "The Web does not appear to be provisioned.");
                throw new Exception("The Web does not appear to be provisioned.");
            }
            XmlDocument xmldoc = new XmlDocument();
            // A null XmlResolver stops LoadXml from fetching external DTDs or entities named in
            // the input.
            xmldoc.XmlResolver = null;
            SPGroup spGroup = null;
            SPGroup checkGroup = null;
            SPRole spRole = null;
            xmldoc.LoadXml(xml);

            // The same XML string goes to CreateSharePointUserOrGroupFromXml before any securable
            // is touched. That call finishes before permissions are applied to the principals
            // named in the nodes.
            K2SPUsersGroupsFunctions.CreateSharePointUserOrGroupFromXml(spObject, xml);

            // The document root must be named Group. If it is not, group is null and the
            // SelectNodes call below throws a NullReferenceException.
            XmlNode group = xmldoc.SelectSingleNode("Group");

            // Nodes are processed in document order, one securable per node. An exception stops
            // the loop, and changes made for earlier nodes are not rolled back.
            foreach (XmlNode node in group.SelectNodes("./SharePointPeopleAndGroupsItem"))
            {
                // SharePointItemType is compared case-sensitively with the exact upper-case
                // values. A node with any other type is skipped without error.
                if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
                {
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // for other text. A missing BreakRoleInheritance or CopyRoleAssignments
                    // element leads to a NullReferenceException.
                    if (bool.Parse(node.SelectSingleNode("./BreakRoleInheritance").InnerText))
                    {
                        try
                        {
                            // Any exception from breaking the web's inheritance is discarded, and
                            // processing continues with the unique-assignments check below.
                            spObject.SPWeb.BreakRoleInheritance(bool.Parse(node.SelectSingleNode("./CopyRoleAssignments").InnerText));
                        }
                        catch {
                            //catch is purposly empty...
                        }
                    }

                    // Once the web has unique permissions, it must still hold at least one role
                    // assignment and at least one site group. Otherwise the error naming the web
                    // is logged and thrown before AssignPermissionsToContext runs.
                    if (spObject.SPWeb.HasUniqueRoleAssignments)
                    {
                        if (spObject.SPWeb.RoleAssignments.Count == 0)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPWeb.Name));
                            throw new Exception(Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPWeb.Name));
                        }
                        if (spObject.SPWeb.SiteGroups.Count == 0)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorSharePointGroupCollectionIsEmpty.Replace("{0}", spObject.SPWeb.Name));
                            throw new Exception(Resources.K2SPPermissionsResources.errorSharePointGroupCollectionIsEmpty.Replace("{0}", spObject.SPWeb.Name));
                        }
                    }
                    AssignPermissionsToContext(node, spObject);
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
                {
                    // The list name from the XML is HTML-decoded before lookup, so a value such as
                    // "R&amp;D" finds the list "R&D".
                    spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(node.SelectSingleNode("./Url/SharePointList").InnerText));
                    if (bool.Parse(node.SelectSingleNode("./BreakRoleInheritance").InnerText))
                    {
                        spObject.SPList.BreakRoleInheritance(bool.Parse(node.SelectSingleNode("./CopyRoleAssignments").InnerText));
                    }
                    // After the optional break, a list with unique permissions but no role
                    // assignments is rejected before any principal is processed.
                    if (spObject.SPList.HasUniqueRoleAssignments)
                    {
                        if (spObject.SPList.RoleAssignments.Count == 0)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPList.Title));
                            throw new Exception(Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPList.Title));
                        }
                    }

                    AssignPermissionsToContext(node, spObject);
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
                {
                    spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(node.SelectSingleNode("./Url/SharePointList").InnerText));
                    // The folder is resolved within the list from the SharePointList and
                    // SharePointFolder texts and stored on spObject. AssignPermissionsToContext
                    // then targets spObject.SPFolder.Item.
                    spObject.SPFolder = Shared.GetListFolder(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointFolder").InnerText);
                    if (bool.Parse(node.SelectSingleNode("./BreakRoleInheritance").InnerText))
                    {
                        spObject.SPFolder.Item.BreakRoleInheritance(bool.Parse(node.SelectSingleNode("./CopyRoleAssignments").InnerText));
                    }
                    // The folder's underlying item carries its permissions, so the check and the
                    // optional break operate on SPFolder.Item.
                    if (spObject.SPFolder.Item.HasUniqueRoleAssignments)
                    {
                        if (spObject.SPFolder.Item.RoleAssignments.Count == 0)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPFolder.Name));
                            throw new Exception(Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPFolder.Name));
                        }
                    }
                    AssignPermissionsToContext(node, spObject);
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
                {
                    // For a list item, the target is found either inside a folder, through CAML
                    // queries, or at list level, through the helper lookups. The result ends up in
                    // spObject.SPListItem for AssignPermissionsToContext.
                    K2SPListItem item = null;
                    int intItemID = 0;
                    bool found = false;
                    bool spFolderExists = false;

                    // An empty SharePointFolder element means the item is searched at list level.
                    // Any non-empty value means it is searched inside that folder.
                    if (node.SelectSingleNode("./Url/SharePointFolder").InnerText.Length != 0)
                    {
                        spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(node.SelectSingleNode("./Url/SharePointList").InnerText));
                        spObject.SPFolder = Shared.GetListFolder(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointFolder").InnerText);
                        spFolderExists = true;
                    }
                    else
                    {
                        spObject.SPList = Shared.GetList(spObject, HttpUtility.HtmlDecode(node.SelectSingleNode("./Url/SharePointList").InnerText));
                        spFolderExists = false;
                    }
                    EvaluateListItem(node.SelectSingleNode("./Url/SharePointListItem").InnerText, spObject.SPList);

                    if (spFolderExists)
                    {
                        SPListItemCollection items = null;
                        string item_id = node.SelectSingleNode("./Url/SharePointListItem").InnerText;
                        // Numeric text is matched against ID. Other text is tried as Title first
                        // and then as FileLeafRef, and the first query that returns rows wins.
                        // Example: "42" queries ID only, while "Report.docx" tries Title =
                        // "Report.docx", then the file name. In each case, the first returned row
                        // is used.
                        if (Int32.TryParse(item_id, out intItemID))
                        {
                            using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                            {
                                List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                queryItems.Add(new K2SPQueryObject("ID", "Text", item_id));
                                // The query runs on the list named by the folder's ParentListId,
                                // within spObject.SPFolder. Its last argument, -1, is passed to
                                // GetSPQueryItems as it stands.
                                items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                            }

                            if (items.Count > 0)
                            {
                                item = K2SPListItem.CreateObject(items[0]);
                                found = true;
                            }
                        }
                        else
                        {
                            using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                            {
                                List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                queryItems.Add(new K2SPQueryObject("Title", "Text", item_id));
                                items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                            }

                            if (items.Count > 0)
                            {
                                item = K2SPListItem.CreateObject(items[0]);
                                found = true;
                            }
                            else
                            {
                                using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                                {
                                    List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                    queryItems.Add(new K2SPQueryObject("FileLeafRef", "File", item_id));
                                    items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                                }

                                if (items.Count > 0)
                                {
                                    item = K2SPListItem.CreateObject(items[0]);
                                    found = true;
                                }
                            }
                        }
                        if (found && item != null)
                        {
                            // The item is re-read from spObject.SPList by UniqueID, so
                            // spObject.SPListItem is a live item of that list rather than the
                            // query row.
                            spObject.SPListItem = spObject.SPList.GetItemByUniqueId(item.UniqueID);
                            if (bool.Parse(node.SelectSingleNode("./BreakRoleInheritance").InnerText))
                            {
                                spObject.SPListItem.BreakRoleInheritance(bool.Parse(node.SelectSingleNode("./CopyRoleAssignments").InnerText));
                            }
                        }
                        // When none of the ID, Title or FileLeafRef queries matched, the failure
                        // is logged and thrown with the raw SharePointListItem text in the
                        // message.
                        if (!found)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                            throw new Exception(Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                        }
                    }
                    else
                    {
                        // Numeric text is looked up as an item ID in the named list. Otherwise it
                        // is looked up by name. The last argument, 0, is passed to both helpers as
                        // it stands.
                        if (Int32.TryParse(node.SelectSingleNode("./Url/SharePointListItem").InnerText, out intItemID))
                        {
                            item = K2SPListItemsFunctions.GetListItemFromListNameListItemId(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, intItemID, 0);
                            found = true;
                        }
                        if (!found)
                        {
                            item = K2SPListItemsFunctions.GetListItemFromListNameListItemName(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointListItem").InnerText, 0);
                            found = true;
                        }
                        // Any exception in this block is logged and rethrown as the
                        // list-item-not-found error, carrying the raw item text. That covers a
                        // lookup that produced no item, a failed GetItemByUniqueId, and a failed
                        // bool.Parse.
                        try
                        {
                            spObject.SPListItem = spObject.SPList.GetItemByUniqueId(item.UniqueID);
                            if (bool.Parse(node.SelectSingleNode("./BreakRoleInheritance").InnerText))
                            {
                                spObject.SPListItem.BreakRoleInheritance(bool.Parse(node.SelectSingleNode("./CopyRoleAssignments").InnerText));
                            }
                            if (spObject.SPListItem.HasUniqueRoleAssignments)
                            {
                                if (spObject.SPListItem.RoleAssignments.Count == 0)
                                {
                                    logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPListItem.Name));
                                    throw new Exception(Resources.K2SPPermissionsResources.errorUserOrGroupCollectionIsEmpty.Replace("{0}", spObject.SPListItem.Name));
                                }
                            }
                        }
                        catch
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                            throw new Exception(Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                        }
                    }
                    AssignPermissionsToContext(node, spObject);
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTGROUP")
                {
                    // The group name is passed through XmlConvert.DecodeName, so escaped sequences
                    // such as _x0020_ become the characters they encode before the site group is
                    // looked up by name.
                    spGroup = spObject.SPWeb.SiteGroups[XmlConvert.DecodeName(node.SelectSingleNode("./Url/SharePointGroup").InnerText)];

                    foreach (XmlNode permissionLevelNode in node.SelectNodes("./SharePointPermissionCollection/SharePointPermission"))
                    {
                        if (spGroup != null)
                        {
                            // The permission level is looked up by its Name through the
                            // SPWeb.Roles collection. This branch grants by adding the group to
                            // the role, not through role definition bindings.
                            spRole = spObject.SPWeb.Roles[permissionLevelNode.SelectSingleNode("./Name").InnerText];

                            if (spRole != null)
                            {
                                switch (permissionLevelNode.SelectSingleNode("./Type").InnerText)
                                {
                                    // For both ASSIGN and REVOKE, membership is probed with
                                    // GetByID, and any exception from the probe counts as the
                                    // group not holding the role. ASSIGN adds the group only when
                                    // it is absent, and REVOKE removes it only when present, so
                                    // repeating the XML makes no duplicate change. Any other Type
                                    // value is ignored.
                                    case "ASSIGN":
                                        checkGroup = null;
                                        try
                                        {
                                            checkGroup = spRole.Groups.GetByID(spGroup.ID);
                                        }
                                        catch { }
                                        if (checkGroup == null)
                                        {
                                            spRole.AddGroup(spGroup);
                                        }
                                        break;
                                    case "REVOKE":
                                        checkGroup = null;
                                        try
                                        {
                                            checkGroup = spRole.Groups.GetByID(spGroup.ID);
                                        }
                                        catch { }
                                        if (checkGroup != null)
                                        {
                                            spRole.RemoveGroup(spGroup);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    // The group is saved once, after all of its permission entries have been
                    // processed.
                    spGroup.Update();
                }
            }
        }

        #endregion
        
        #region ResetRoleInheritanceFromXml function
        
        /// <summary>
        /// Reset's SharePoint role inheritance based on an xml structure.
        /// </summary>
        /// <param name="spObject">An SPObject object.</param>
        /// <param name="xml">An xml structure containing information regarding the role inheritance.</param>
        public static void ResetRoleInheritanceFromXml(SPObject spObject, string xml)
        {
            Logger logger = new Logger();
            SPSite spSite = spObject.SPWeb.Site;
            SPWeb spWebRoot = spObject.SPWeb.Site.RootWeb;
            if (!(spObject.SPWeb.Provisioned))
            {
                logger.LogError(SourceTypes.WS, "The Web does not appear to be provisioned.");
                throw new Exception("The Web does not appear to be provisioned.");
            }
            // The web is saved before the XML is parsed. AllowUnsafeUpdates is then set on
            // spObject.SPWeb before the loop, so the inheritance resets below are permitted on
            // this web.
            spObject.SPWeb.Update();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xml);
            spObject.SPWeb.AllowUnsafeUpdates = true;

            // Unlike SetSiteWidePermissionsFromXml, the item nodes are selected with a single path
            // from the document. A document without a Group root therefore just yields no nodes.
            foreach (XmlNode node in xmldoc.SelectNodes("Group/SharePointPeopleAndGroupsItem"))
            {
                if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
                {
                    // A web whose ParentWeb ID equals Guid.Empty is treated as a top-level site.
                    // It has nothing to inherit from, so the error is logged and thrown.
                    if (spObject.SPWeb.ParentWeb.ID != Guid.Empty)
                    {
                        spObject.SPWeb.ResetRoleInheritance();
                    }
                    else
                    {
                        logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::ResetRoleInheritanceFromXml", Resources.K2SPPermissionsResources.errorResetInheritanceTopLevelSite);
                        throw new Exception(Resources.K2SPPermissionsResources.errorResetInheritanceTopLevelSite);
                    }
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
                {
                    // Here the list name is passed to GetList as it appears in the XML, without
                    // HTML decoding.
                    spObject.SPList = Shared.GetList(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText);
                    spObject.SPList.ResetRoleInheritance();
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
                {
                    spObject.SPList = Shared.GetList(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText);
                    spObject.SPFolder = Shared.GetListFolder(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointFolder").InnerText);
                    // Folder permissions live on the folder's item, so inheritance is reset on
                    // SPFolder.Item.
                    spObject.SPFolder.Item.ResetRoleInheritance();
                }
                else if (node.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
                {
                    K2SPListItem item = null;
                    int intItemID = 0;
                    bool found = false;
                    bool spFolderExists = false;

                    // The item is located exactly as in SetSiteWidePermissionsFromXml: inside the
                    // folder by ID, Title, then FileLeafRef, or at list level through the ID or
                    // name helpers.
                    if (node.SelectSingleNode("./Url/SharePointFolder").InnerText.Length != 0)
                    {
                        spObject.SPList = Shared.GetList(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText);
                        spObject.SPFolder = Shared.GetListFolder(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointFolder").InnerText);
                        spFolderExists = true;
                    }
                    else
                    {
                        spObject.SPList = Shared.GetList(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText);
                        spFolderExists = false;
                    }
                    EvaluateListItem(node.SelectSingleNode("./Url/SharePointListItem").InnerText, spObject.SPList);

                    if (spFolderExists)
                    {
                        SPListItemCollection items = null;
                        string item_id = node.SelectSingleNode("./Url/SharePointListItem").InnerText;
                        if (Int32.TryParse(item_id, out intItemID))
                        {
                            using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                            {
                                List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                queryItems.Add(new K2SPQueryObject("ID", "Text", item_id));
                                items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                            }

                            if (items.Count > 0)
                            {
                                item = K2SPListItem.CreateObject(items[0]);
                                found = true;
                            }
                        }
                        else
                        {
                            using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                            {
                                List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                queryItems.Add(new K2SPQueryObject("Title", "Text", item_id));
                                items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                            }

                            if (items.Count > 0)
                            {
                                item = K2SPListItem.CreateObject(items[0]);
                                found = true;
                            }
                            else
                            {
                                using (K2SPQueryBuilder queryBuilder = new K2SPQueryBuilder())
                                {
                                    List<K2SPQueryObject> queryItems = new List<K2SPQueryObject>();
                                    queryItems.Add(new K2SPQueryObject("FileLeafRef", "File", item_id));
                                    items = queryBuilder.GetSPQueryItems(spObject.SPWeb.Lists[spObject.SPFolder.ParentListId], spObject.SPFolder, queryItems, -1);
                                }

                                if (items.Count > 0)
                                {
                                    item = K2SPListItem.CreateObject(items[0]);
                                    found = true;
                                }
                            }
                        }
                        if (found && item != null)
                        {
                            spObject.SPListItem = spObject.SPList.GetItemByUniqueId(item.UniqueID);
                        }
                        if (!found)
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::ResetRoleInheritanceFromXml", Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                            throw new Exception(Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                        }
                    }
                    else
                    {
                        if (Int32.TryParse(node.SelectSingleNode("./Url/SharePointListItem").InnerText, out intItemID))
                        {
                            item = K2SPListItemsFunctions.GetListItemFromListNameListItemId(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, intItemID, 0);
                            found = true;
                        }
                        if (!found)
                        {
                            item = K2SPListItemsFunctions.GetListItemFromListNameListItemName(spObject, node.SelectSingleNode("./Url/SharePointList").InnerText, node.SelectSingleNode("./Url/SharePointListItem").InnerText, 0);
                            found = true;
                        }
                        // A failure to re-read the located item from the list is logged and
                        // rethrown as the list-item-not-found error, carrying the raw item text.
                        try
                        {
                            spObject.SPListItem = spObject.SPList.GetItemByUniqueId(item.UniqueID);
                        }
                        catch
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::ResetRoleInheritanceFromXml", Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                            throw new Exception(Resources.K2SPPermissionsResources.errorListItemNotFound.Replace("{0}", node.SelectSingleNode("./Url/SharePointListItem").InnerText));
                        }
                    }
                    // The reset runs on whichever item the folder or list-level lookup stored on
                    // spObject.SPListItem.
                    spObject.SPListItem.ResetRoleInheritance();
                }
            }
        }

        #endregion

        #region private functions

        private static SPPrincipal GetSPPrincipal(SPObject spObject, XmlNode xmlSharePointPrincipal)
        {
            SPPrincipal spPrincipal = null;
            if (xmlSharePointPrincipal.SelectSingleNode("./Type").InnerText.ToUpper() == "USER" || xmlSharePointPrincipal.SelectSingleNode("./Type").InnerText.ToUpper() == "USERORGROUP")
            {
                SPUser spUser = null;
                try
                {
                    int intUserID = K2SPUsersGroupsFunctions.GetPrincipalID(spObject, xmlSharePointPrincipal.SelectSingleNode("./LoginName").InnerText.Trim());
                    spUser = spObject.SPWeb.SiteUsers.GetByID(intUserID);
                }
                catch
                {
                    throw new Exception("The User/Group does not appear to be discoverable.");
                }
                spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipalByName(spObject, spUser.LoginName);
            }
            else if (xmlSharePointPrincipal.SelectSingleNode("./Type").InnerText.ToUpper() == "GROUP")
            {
                spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipalForGroupByName(spObject, xmlSharePointPrincipal.SelectSingleNode("./LoginName").InnerText.Trim());
            }
            return spPrincipal;
        }

        /// <summary>
        /// Resolves a principal from a login string according to type, compared case-insensitively
        /// and with the login trimmed. USER goes from ID to site user to principal by login name.
        /// GROUP looks the group up by name. USERORGROUP uses the general lookup. Any other type
        /// returns null. Example: (" DOM\\ann ", "user") resolves DOM\\ann as a site user.
        /// </summary>
        private static SPPrincipal GetSPPrincipal(SPObject spObject, string principal, string type)
        {
            SPPrincipal spPrincipal = null;
            if (string.Equals(type, "USER", StringComparison.OrdinalIgnoreCase))
            {
                SPUser spUser = null;
                // Any failure while resolving the ID or reading the site user becomes a generic
                // exception, and the original cause is not included.
                try
                {
                    int intUserID = K2SPUsersGroupsFunctions.GetPrincipalID(spObject, principal.Trim());
                    spUser = spObject.SPWeb.SiteUsers.GetByID(intUserID);
                }
                catch
                {
                    throw new Exception("The User/Group does not appear to be discoverable.");
                }
                spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipalByName(spObject, spUser.LoginName);
            }
            else if (string.Equals(type, "GROUP", StringComparison.OrdinalIgnoreCase))
            {
                spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipalForGroupByName(spObject, principal.Trim());
            }
            else if (string.Equals(type, "USERORGROUP", StringComparison.OrdinalIgnoreCase))
            {
                spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, principal.Trim());
            }
            return spPrincipal;
        }

        /// <summary>
        /// Chooses the name used to find the assignment: LoginName for a user or group, otherwise
        /// the principal's Name. The lookup itself is delegated together with the securable type.
        /// </summary>
        private static SPRoleAssignment GetSPRoleAssignment(SPObject spObject, K2SPObjectType k2SPObjectType, SPPrincipal spPrincipal)
        {
            SPRoleAssignment spRoleAssignment = null;

            string name = string.Empty;

            if (spPrincipal is SPUser)
                name = ((SPUser)spPrincipal).LoginName;
            else if (spPrincipal is SPGroup)
                name = ((SPGroup)spPrincipal).LoginName;
            else
                name = spPrincipal.Name;

            spRoleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignmentByName(spObject, k2SPObjectType, name);
            return spRoleAssignment;
        }

        /// <summary>
        /// Passes the group's name and the securable type straight to the K2SPUsersGroupsFunctions
        /// lookup.
        /// </summary>
        private static SPRoleAssignment GetSPRoleAssignmentForGroupByName(SPObject spObject, K2SPObjectType k2SPObjectType, string Name)
        {
            return K2SPUsersGroupsFunctions.GetSPRoleAssignmentForGroupByName(spObject, k2SPObjectType, Name);
        }

        /// <summary>
        /// The definition is found by the text of the permission node's Name child, for example
        /// "Contribute", rather than by an ID.
        /// </summary>
        private static SPRoleDefinition GetSPRoleDefinition(SPObject spObject, XmlNode xmlSharePointPermission)
        {
            return K2SPUsersGroupsFunctions.GetSPRoleDefinitionByName(spObject, xmlSharePointPermission.SelectSingleNode("./Name").InnerText);
        }

        /// <summary>
        /// Removes the Guest binding, SharePoint's Limited Access level, when the assignment
        /// carries it. The change is made only to the in-memory binding collection, and the caller
        /// saves it when it adds the assignment to the securable.
        /// </summary>
        private static void RemoveLimitedRoleDefinition(SPObject spObject, SPRoleAssignment spRoleAssignment)
        {
            if (spRoleAssignment.RoleDefinitionBindings.Contains(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Guest)))
            {
                spRoleAssignment.RoleDefinitionBindings.Remove(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Guest));
            }
        }

        /// <summary>
        /// Applies one permission node to an assignment. Type must be exactly "ASSIGN" or "REVOKE",
        /// and any other value changes nothing. The assignment is saved with Update only when a
        /// binding was actually added or removed. A null assignment or definition also makes the
        /// call a no-op.
        /// </summary>
        private static void SetSPRoleAssignments(XmlNode xmlSharePointPermission, SPRoleAssignment spRoleAssignment, SPRoleDefinition spRoleDefinition)
        {
            string type = xmlSharePointPermission.SelectSingleNode("./Type").InnerText;

            if (spRoleAssignment != null && spRoleDefinition != null)
            {
                if (type == "ASSIGN")
                {
                    if (!spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                    {
                        spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                        spRoleAssignment.Update();
                    }
                }
                else if (type == "REVOKE")
                {
                    if (spRoleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
                    {
                        spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDefinition);
                        spRoleAssignment.Update();
                    }
                }
            }
        }

        /// <param name="listItem">The ID or name of the list item.</param>
        /// <param name="spList">The SPList object.</param>
        public static void EvaluateListItem(string listItem, SPList spList)
        {
        }

        /// <summary>
        /// Applies every UserOrGroup entry of a context node to the securable that the caller has
        /// already stored on spobject. For each principal, the existing assignment is found, ASSIGN
        /// or REVOKE bindings are applied, Limited Access is stripped, and the assignment is added
        /// back to the securable. A principal with no assignment stops the whole call with an
        /// exception.
        /// </summary>
        private static void AssignPermissionsToContext(XmlNode xmlsharepointcontext, SPObject spobject)
        {
            SPPrincipal spprincipal = null;
            SPRoleAssignment sproleassignment = null;
            SPRoleDefinition sproledefinition = null;

            foreach (XmlNode xmluserorgroup in xmlsharepointcontext.SelectNodes("./UserOrGroupCollection/UserOrGroup"))
            {
                // One entry can name several principals separated by semicolons, and all of them
                // share the entry's Type and permissions. Example: "DOM\\ann;DOM\\bob" is
                // processed as two principals.
                string[] logins = xmluserorgroup.SelectSingleNode("./LoginName").InnerText.Split(';');
                foreach (string cu in logins)
                {
                    spprincipal = GetSPPrincipal(spobject, cu, xmluserorgroup.SelectSingleNode("./Type").InnerText);
                    sproleassignment = null;
                    // Users are matched to their assignment by login name, and groups by their
                    // Name through the group-specific lookup. An unrecognised SharePointItemType
                    // leaves the assignment null.
                    if (spprincipal is SPUser)
                    {
                        if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
                        {
                            sproleassignment = GetSPRoleAssignment(spobject, K2SPObjectType.Site, spprincipal);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
                        {
                            sproleassignment = GetSPRoleAssignment(spobject, K2SPObjectType.List, spprincipal);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
                        {
                            sproleassignment = GetSPRoleAssignment(spobject, K2SPObjectType.Folder, spprincipal);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
                        {
                            sproleassignment = GetSPRoleAssignment(spobject, K2SPObjectType.ListItem, spprincipal);
                        }
                    }
                    else if (spprincipal is SPGroup)
                    {
                        if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
                        {
                            sproleassignment = GetSPRoleAssignmentForGroupByName(spobject, K2SPObjectType.Site, spprincipal.Name);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
                        {
                            sproleassignment = GetSPRoleAssignmentForGroupByName(spobject, K2SPObjectType.List, spprincipal.Name);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
                        {
                            sproleassignment = GetSPRoleAssignmentForGroupByName(spobject, K2SPObjectType.Folder, spprincipal.Name);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
                        {
                            sproleassignment = GetSPRoleAssignmentForGroupByName(spobject, K2SPObjectType.ListItem, spprincipal.Name);
                        }
                    }

                    int xmlnodecount = xmluserorgroup.SelectNodes("./SharePointPermissionCollection/SharePointPermission").Count;

                    // Permissions listed on the UserOrGroup entry take precedence over the
                    // context-level list. The context list is used only when the entry has none.
                    // Example: an entry with no permissions of its own inside a list node carrying
                    // ASSIGN Read gets Read.
                    if (int.Parse(xmlnodecount.ToString()) > 0)
                    {
                        foreach (XmlNode xmlsharepointpermission in xmluserorgroup.SelectNodes("./SharePointPermissionCollection/SharePointPermission"))
                        {
                            // A null assignment skips every permission node. The error is raised
                            // afterwards, once per principal.
                            if (sproleassignment != null)
                            {
                                sproledefinition = GetSPRoleDefinition(spobject, xmlsharepointpermission);
                                SetSPRoleAssignments(xmlsharepointpermission, sproleassignment, sproledefinition);
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlNode xmlsharepointpermission in xmlsharepointcontext.SelectNodes("./SharePointPermissionCollection/SharePointPermission"))
                        {
                            if (sproleassignment != null)
                            {
                                sproledefinition = GetSPRoleDefinition(spobject, xmlsharepointpermission);
                                SetSPRoleAssignments(xmlsharepointpermission, sproleassignment, sproledefinition);
                            }
                        }
                    }

                    // Limited Access is stripped before the assignment is added to the securable
                    // chosen by SharePointItemType, which is the web, list, folder item or list
                    // item that the caller stored on spobject.
                    if (sproleassignment != null)
                    {
                        RemoveLimitedRoleDefinition(spobject, sproleassignment);

                        if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTSITE")
                        {
                            spobject.SPWeb.RoleAssignments.Add(sproleassignment);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLIST")
                        {
                            spobject.SPList.RoleAssignments.Add(sproleassignment);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTFOLDER")
                        {
                            spobject.SPFolder.Item.RoleAssignments.Add(sproleassignment);
                        }
                        else if (xmlsharepointcontext.SelectSingleNode("./SharePointItemType").InnerText == "SHAREPOINTLISTITEM")
                        {
                            spobject.SPListItem.RoleAssignments.Add(sproleassignment);
                        }
                    }
                    else
                    {
                        // The error is logged under SetSiteWidePermissionsFromXml's name and then
                        // thrown. Principals named later in the XML are then not processed.
                        using (Logger logger = new Logger())
                        {
                            logger.LogError(SourceTypes.WS, "K2SPPermissionsFunctions::SetSiteWidePermissionsFromXml", Resources.K2SPPermissionsResources.errorSharePointRoleAssignmentBind.Replace("{0}", spprincipal.Name));
                        }
                        throw new Exception(Resources.K2SPPermissionsResources.errorSharePointRoleAssignmentBind.Replace("{0}", spprincipal.Name));
                    }
                }
            }
        }

        #endregion
    }
}
