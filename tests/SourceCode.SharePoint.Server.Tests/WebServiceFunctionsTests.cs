/*
 * Exercises the server-side SharePoint web service functions, each test opening its own site
 * through OpenSite under a distinct host name and passing the resulting SPObject to the K2SP
 * function under test. AddList builds generic lists with titled items that the query, holds and
 * records tests then read back. The tests cover reading sub-webs, registering event receivers,
 * setting list permissions, looking up principals, reading user profile managers, encoding claims
 * login names, Word conversion and the Shared.GroupXml grouping helper, each checking either the
 * returned objects or the state the call leaves on the site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPFunctions;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class WebServiceFunctionsTests
    {
        private static SPObject OpenSite(string name)
        {
            // The web application reference is not kept; it is constructed for the host before
            // SPSite opens the same URL.
            new SPWebApplication(name, new Uri("http://" + name + ".test/"));
            SPSite site = new SPSite("http://" + name + ".test/");
            return new SPObject { SPSite = site, SPWeb = site.RootWeb };
        }

        /// <summary>
        /// Adds a generic list to the root web and one item per entry of itemTitles, in the given
        /// order; with no titles the list stays empty, as the event and permission tests need.
        /// </summary>
        private static SPList AddList(SPObject spObject, string title, params string[] itemTitles)
        {
            // Lists.Add returns the new list's ID, which the indexer then uses to fetch the SPList
            // itself.
            SPList list = spObject.SPWeb.Lists[spObject.SPWeb.Lists.Add(title, "", SPListTemplateType.GenericList)];
            foreach (string itemTitle in itemTitles)
            {
                SPListItem item = list.AddItem();
                item["Title"] = itemTitle;
                // Each item is saved with Update before the next one is added.
                item.Update();
            }
            return list;
        }

        [Fact]
        public void SubWebsAreReadWithTheirLists()
        {
            SPObject spObject = OpenSite("wsweb");
            SPWeb sub = spObject.SPWeb.Webs.Add("hr");
            sub.Lists.Add("Leave", "", SPListTemplateType.GenericList);

            // The sub-web hr is the only child of the root web, so exactly one K2SPWeb is
            // expected, carrying its single list, Leave.
            K2SPWeb[] webs = K2SPWebsFunctions.GetSubWebs(spObject, false, true);

            Assert.Equal("hr", Assert.Single(webs).Name);
            Assert.Equal("Leave", Assert.Single(webs[0].Lists).Title);
        }

        [Fact]
        public void ListItemsAreQueriedByColumnValue()
        {
            SPObject spObject = OpenSite("wsquery");
            AddList(spObject, "Orders", "A-1", "B-2");

            // Of the two items, only B-2 matches the Title value in the query, so exactly one item
            // comes back.
            List<K2SPListItem> items = K2SPSmartObjectsFunctions.GetListItemsFromListNameByQuery(spObject, "Orders",
                new List<K2SPColumn> { new K2SPColumn { Name = "Title", Title = "Title", Value = "B-2" } });

            Assert.Equal("B-2", Assert.Single(items).Title);
        }

        [Fact]
        public void EventReceiversAreAddedToAListOnce()
        {
            SPObject spObject = OpenSite("wsevents");
            SPList list = AddList(spObject, "Claims");
            // ItemAdded is given twice; the test expects the duplicate to add no second receiver,
            // leaving a count of one.
            K2SPEventReceiverType[] types = { K2SPEventReceiverType.ItemAdded, K2SPEventReceiverType.ItemAdded };

            K2SPEventsFunctions.AddEventsToList(spObject, "Claims", @"Claims\Approve", types);

            Assert.Equal(1, list.EventReceivers.Count);
        }

        [Fact]
        public void ListPermissionsBreakInheritanceAndBindTheRole()
        {
            SPObject spObject = OpenSite("wsperm");
            SPList list = AddList(spObject, "Budget");
            spObject.SPList = list;
            // ann first gets a role assignment on the web, which the list inherits; after the call
            // the list must have unique assignments and hold exactly one, hers, bound to Reader.
            spObject.SPWeb.RoleAssignments.Add(new SPRoleAssignment(spObject.SPWeb.EnsureUser(@"corp\ann")));
            K2SPPrincipal ann = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, @"corp\ann");
            K2SPRoleDefinition reader = K2SPRoleDefinition.CreateObject(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader), false, false);

            K2SPPermissionsFunctions.SetListPermissions(spObject, list.ID, ann, new[] { reader }, false);

            Assert.True(list.HasUniqueRoleAssignments);
            SPRoleAssignment assignment = Assert.Single(list.RoleAssignments.Cast<SPRoleAssignment>());
            Assert.Equal(@"corp\ann", assignment.Member.LoginName);
            Assert.True(assignment.RoleDefinitionBindings.Contains(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader)));
        }

        [Fact]
        public void ListPermissionsAreGrantedToAUserWithNoAssignmentYet()
        {
            SPObject spObject = OpenSite("wsgrant");
            SPList list = AddList(spObject, "Expenses");
            spObject.SPList = list;
            // Unlike the previous test, bob has no assignment anywhere beforehand, so the call
            // alone must create his single assignment on the list.
            K2SPPrincipal bob = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, @"corp\bob");
            K2SPRoleDefinition reader = K2SPRoleDefinition.CreateObject(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader), false, false);

            K2SPPermissionsFunctions.SetListPermissions(spObject, list.ID, bob, new[] { reader }, false);

            SPRoleAssignment assignment = Assert.Single(list.RoleAssignments.Cast<SPRoleAssignment>());
            Assert.Equal(@"corp\bob", assignment.Member.LoginName);
            Assert.True(assignment.RoleDefinitionBindings.Contains(spObject.SPWeb.RoleDefinitions.GetByType(SPRoleType.Reader)));
        }

        [Fact]
        public void APrincipalIdOfNoUserOrGroupFindsNoPrincipal()
        {
            SPObject spObject = OpenSite("wsprincipal");
            spObject.SPWeb.EnsureUser(@"corp\ann");
            spObject.SPWeb.SiteGroups.Add("Approvers", null, null, "");

            // The site holds one ensured user and one site group; 999 is used as an ID matching
            // neither, and the lookup returns null rather than throwing.
            Assert.Null(K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, 999));
        }

        [Fact]
        public void AUsersManagerIsReadFromTheProfiles()
        {
            SPObject spObject = OpenSite("wsprofile");
            UserProfileManager profiles = new UserProfileManager(ServerContext.GetContext(spObject.SPSite));
            profiles.CreateUserProfile(@"corp\boss");
            // ann's Manager profile field names boss, who also has a profile and is ensured as a
            // web user; the result must carry boss under both the LoginName and AccountName keys.
            profiles.CreateUserProfile(@"corp\ann")["Manager"].Value = @"corp\boss";
            spObject.SPWeb.EnsureUser(@"corp\boss");

            KeyValueCollection manager = K2SPUserProfileFunctions.GetUserManager(spObject, @"corp\ann");

            Assert.Contains(manager.KeyValuePairs, p => p.Key == "LoginName" && p.Value == @"corp\boss");
            Assert.Contains(manager.KeyValuePairs, p => p.Key == "AccountName" && p.Value == @"corp\boss");
        }

        [Fact]
        public void AClaimGivenAsIssuerTypeAndValueBecomesItsEncodedLoginName()
        {
            // Worked example: Windows|<claim type>|corp\ann becomes i:0#.w|corp\ann, while a plain
            // account with no pipe parts yields an empty string rather than the account.
            string loginName = K2SPUsersGroupsFunctions.GetSPUersLoginNameFromPipeDelimetedLoginNameInfo(
                @"Windows|http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname|corp\ann");

            Assert.Equal(@"i:0#.w|corp\ann", loginName);
            Assert.Equal(string.Empty, K2SPUsersGroupsFunctions.GetSPUersLoginNameFromPipeDelimetedLoginNameInfo(@"corp\ann"));
        }

        [Fact]
        public void AWordConversionRunsUpToTheFarmsConversionService()
        {
            SPObject spObject = OpenSite("wsword");

            // No converted file is checked; the test passes only if ConvertDocument ends in
            // SPFarmNotAvailableException for these URLs and the PDF format.
            Assert.Throws<SPFarmNotAvailableException>(() => K2SPWordConversionFunctions.ConvertDocument(spObject,
                "http://wsword.test/Shared Documents/a.docx", "http://wsword.test/Shared Documents/a.pdf", false, "PDF"));
        }

        [Fact]
        public void RecordHoldsAreReadFromTheHoldsList()
        {
            SPObject spObject = OpenSite("wsholds");
            AddList(spObject, "Holds", "Litigation", "Audit");

            // The items of Holds come back in the order they were added.
            List<K2SPListItem> holds = K2SPOfficialFilesFunctions.GetRecordHolds(spObject, false);

            Assert.Equal(new[] { "Litigation", "Audit" }, holds.Select(h => h.Title));
        }

        [Fact]
        public void AListQueryReturnsRecordFiles()
        {
            SPObject spObject = OpenSite("wsrecords");
            spObject.SPWeb.WebTemplate = "OFFILE";
            SPList list = AddList(spObject, "Filed", "r");
            // The stand-in joins no file to a list item, so the record's file is set on it here.
            typeof(SPListItem).GetProperty("File").SetValue(list.Items[0], list.RootFolder.Files.Add("Report_AB12CD.docx", new byte[0], null, true));

            // One list item with one attached file gives a single row, whose Item pair must hold
            // the file name.
            List<KeyValueCollection> rows = K2SPQueryFunctions.GetSiteData(spObject, "Filed", "", "Records", "", 0, "");

            Assert.Contains(Assert.Single(rows).KeyValuePairs, p => p.Key == "Item" && p.Value == "Report_AB12CD.docx");
        }

        [Fact]
        public void RowsMatchingAGroupJoinItUnlessTheyDuplicateARow()
        {
            XmlDocument doc = new XmlDocument();
            // Worked example: three Document rows, all with Site a, named x, y and then x again.
            doc.LoadXml("<Documents><Document><Site>a</Site><Name>x</Name></Document><Document><Site>a</Site><Name>y</Name></Document><Document><Site>a</Site><Name>x</Name></Document></Documents>");

            // Grouping on Site with Name as the uniqueness key puts x and y in the first group,
            // while the repeated x duplicates a row already there and starts a second group,
            // giving sizes 2 and 1.
            XmlNode groups = Shared.GroupXml(doc.DocumentElement, "Document", new List<string> { "Site" }, new List<string> { "Name" });

            Assert.Equal(new[] { 2, 1 }, groups.SelectNodes("Group").Cast<XmlNode>().Select(g => g.SelectNodes("Document").Count));
        }
    }
}
