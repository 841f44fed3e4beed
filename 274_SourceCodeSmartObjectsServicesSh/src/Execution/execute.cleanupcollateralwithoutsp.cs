/*
 * Removes everything that was provisioned for one site: artifacts filed under the site's
 * categories, a fixed set of management SmartObjects, the service instance, a matching label
 * security provider, and finally the category tree itself. CleanUpCollateralWithoutSP drives the
 * whole run. It reads the category tree once into a single collection, then passes that snapshot
 * to the helper methods, which locate categories, walk sub-site categories breadth-first, and
 * delete forms, views, processes, SmartObjects and category data. The steps run in a fixed order:
 * sub-site artifacts first, then SmartObjects before their service instance, then each category's
 * data before the category, and the main category last. Every failure is rethrown as a plain
 * Exception whose message holds the full original exception text.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Principal;
    using System.Web;
    using System.Xml.Linq;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
    using SourceCode.Data;
    using SourceCode.Hosting.Client;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Management;
    using SourceCode.Categories.Client;

    public partial class Execute
    {
        /// <summary>
        /// Runs as the process identity rather than the caller, and restores the thread principal
        /// and closes the connections whatever the outcome. If any step throws, the steps before it
        /// stay done and the rest are skipped.
        /// </summary>
        public void CleanUpCollateralWithoutSP(string site)
        {
            // Normalises the site address so that generated names and category display names
            // match. A trailing '/' is dropped and escapes are decoded, so "%20" becomes a space.
            var siteUrl = HttpUtility.UrlDecode(new Uri(site).AbsoluteUri.TrimEnd('/'));
            var siteUrlManager = new SiteUrlManager(siteUrl);
            var smartObjectManagementServer = new SmartObjectManagementServer();
            var categoryServer = new CategoryServer();
            var serviceManagementServer = new ServiceManagementServer();
            var userCreatedCategoryIdsList = new List<string>();
            var subMainCategoriesIds = new List<int>();
            var userCreatedSmartObjectSystemNames = new List<string>();

            var mainCategory = 0;
            var taxonomyCategory = 0;
            var mgmtCategory = 0;
            // Saved so the finally block can put back the caller's principal.
            var previousPrincipal = System.Threading.Thread.CurrentPrincipal;

            try
            {
                // Passing a zero token reverts the thread to the process's own Windows identity
                // until the using block ends.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Keeps Thread.CurrentPrincipal in line with the reverted identity so that
                    // code reading the principal sees the same account.
                    System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    smartObjectManagementServer = new SmartObjectManagementServer();
                    smartObjectManagementServer.CreateConnection();
                    smartObjectManagementServer.Connection.Open(_hostServerConnectionString);
                    // Uses the session cookie from _serverMarshalling's session manager context,
                    // so the connection runs in the current session's context.
                    smartObjectManagementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                    categoryServer = new CategoryServer();
                    // categoryServer, and later serviceManagementServer, reuse this one connection
                    // instead of opening their own.
                    categoryServer.Connection = smartObjectManagementServer.Connection;
                    // This snapshot is read once and reused by every later step. Deletions made
                    // during the run are not reflected in it.
                    var allCategories = categoryServer.GetCategoryManager(1, true).Categories;
                    // Finds the site's main category by its generated display name. If none
                    // matches, FirstOrDefault yields null and reading Id throws, so nothing is
                    // deleted.
                    mainCategory = allCategories.Where(x => x.Name.Equals(SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrl))).FirstOrDefault().Id;
                    // Both lookups throw if the main category has no direct child with that exact
                    // name.
                    taxonomyCategory = GetCategoryByNameInCollection(mainCategory, "Taxonomy", allCategories);
                    mgmtCategory = GetCategoryByNameInCollection(mainCategory, "Management", allCategories);

                    // Builds the service object names for the twelve management objects; each is
                    // then combined with the site URL to form the system names to delete.
                    var smoNameList = new List<string>
                    {
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management K2Application"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Event"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Group"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Library"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management List"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management ListTemplate"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management RecycleBin"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Role"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Site"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management SiteTemplate"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management User"),
                        SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateServiceObjectSystemName("Management Taxonomy")
                    };
                    userCreatedSmartObjectSystemNames = new List<string>();

                    foreach (var item in smoNameList)
                    {
                        var smoName = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, item);
                        userCreatedSmartObjectSystemNames.Add(smoName);
                    }

                    // Collects every descendant category except those named Management or
                    // Taxonomy, so the first cleanup pass covers only user and sub-site
                    // categories.
                    subMainCategoriesIds = GetCategoriesRecursivelyForSubSites(mainCategory, allCategories);
                    userCreatedCategoryIdsList = subMainCategoriesIds.ConvertAll(x => x.ToString());
                    // Artifacts in sub-site categories go first, while the categories that file
                    // them still exist.
                    DeleteCreatedArtifacts(userCreatedCategoryIdsList, allCategories);

                    System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    Guid serviceInstanceGuid = new Guid();
                    string serviceInstanceSytemName = SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper.GenerateInstanceSystemName(siteUrlManager.InstanceSiteUrl);
                    serviceManagementServer = new ServiceManagementServer();
                    serviceManagementServer.Connection = smartObjectManagementServer.Connection;

                    // Looks up the instance by the SharePoint service type ID and the generated
                    // system name. This has to happen before the SmartObjects built on it are
                    // removed.
                    serviceInstanceGuid = smartObjectManagementServer.GetServiceInstanceGuid(SourceCode.SmartObjects.Services.SharePoint15.Common.SharePointService.SharePointServiceTypeId, serviceInstanceSytemName);

                    // The management SmartObjects are deleted before their service instance is
                    // deleted on the next line.
                    DeleteManagementSmartObjects(userCreatedSmartObjectSystemNames, smartObjectManagementServer);
                    serviceManagementServer.DeleteServiceInstance(serviceInstanceGuid, false);
                    DeleteGroupProvider(siteUrlManager.InstanceSiteUrl);
                    // Each category's data entries are removed before the category itself is
                    // deleted.
                    DeleteCategoryDataFromID(mgmtCategory, allCategories, categoryServer);
                    DeleteCategoryFromID(mgmtCategory, categoryServer);

                    DeleteCategoryDataFromID(taxonomyCategory, allCategories, categoryServer);
                    DeleteCategoryFromID(taxonomyCategory, categoryServer);
                    // Sub-site categories are deleted only after Management and Taxonomy have been
                    // cleared.
                    DeleteUserCreatedSmartObjectCategories(subMainCategoriesIds, categoryServer);

                    // The main category's own artifacts are deleted last, then the main category.
                    // This leaves the category tree empty from the bottom up.
                    DeleteCreatedArtifacts(new List<string>() { mainCategory.ToString() }, allCategories);
                    DeleteCategoryFromID(mainCategory, categoryServer);
                }
            }
            catch (Exception ex)
            {
                // Wrapping with ex.ToString() keeps the original type, message and stack trace as
                // text, but callers can no longer catch the original exception type.
                throw new Exception(ex.ToString());
            }
            finally
            {
                // Runs even after a failure, so the thread never keeps the process identity's
                // principal.
                System.Threading.Thread.CurrentPrincipal = previousPrincipal;

                // All three servers may hold the same connection object, so Close can be called on
                // it more than once. The null checks cover servers whose connection was never
                // assigned.
                if (smartObjectManagementServer.Connection != null)
                {
                    smartObjectManagementServer.Connection.Close();
                }

                if (categoryServer.Connection != null)
                {
                    categoryServer.Connection.Close();
                }

                if (serviceManagementServer.Connection != null)
                {
                    serviceManagementServer.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the categories in descending ID order, for example [12, 20, 15] is deleted as
        /// 20, 15, 12. Where a child was created after its parent and has a larger ID, the child
        /// goes first.
        /// </summary>
        private void DeleteUserCreatedSmartObjectCategories(List<int> subMainCategoriesIds, CategoryServer categoryServer)
        {
            foreach (var item in subMainCategoriesIds.OrderByDescending(x => x))
            {
                categoryServer.DeleteCategory(item);
            }
        }

        private void DeleteCategoryFromID(int category, CategoryServer categoryServer)
        {
            categoryServer.DeleteCategory(category);
        }

        /// <summary>
        /// Removes every data link filed under the category, using the entries in the snapshot
        /// passed in. If the ID is not in the collection, FirstOrDefault returns null and reading
        /// DataList throws.
        /// </summary>
        private void DeleteCategoryDataFromID(int category, CategoryCollection categoryCollection, CategoryServer categoryServer)
        {
            var test = categoryCollection.Where(x => x.Id.Equals(category)).FirstOrDefault();
            var cats = test.DataList;
            foreach (var item in cats)
            {
                categoryServer.DeleteCategoryData(item.Data, item.DataType);
            }
        }

        /// <summary>
        /// Resolves the system names to GUIDs, republishes each definition with the Workflow type
        /// removed, and only then deletes each SmartObject by name. Names that GetSmartObjects does
        /// not return have no GUID, so they are not republished, but the final loop still tries to
        /// delete them.
        /// </summary>
        private void DeleteManagementSmartObjects(List<string> smartObjSystemNameList, SmartObjectManagementServer smartObjectManagementServer)
        {
            var setup = new SmartObjectDefinitionsPublish();
            var guidsList = new List<Guid>();
            foreach (SmartObjectInfo item in smartObjectManagementServer.GetSmartObjects((smartObjSystemNameList).ToArray()).SmartObjects)
            {
                guidsList.Add(item.Guid);
            }

            foreach (SmartObjectDefinition item in SmartObjectDefinitionsPublish.Create(smartObjectManagementServer.GetSmartObjectDefinitions(guidsList.ToArray())).SmartObjects.ToArray())
            {
                // Removing the Workflow type before republishing means the definition no longer
                // carries it when the delete loop runs.
                item.Types.Remove(SmartObjectDefinitionType.Workflow);
                smartObjectManagementServer.PublishSmartObject(item.ToXml());
            }

            foreach (var item in smartObjSystemNameList)
            {
                smartObjectManagementServer.DeleteSmartObject(item, false);
            }
        }

        /// <summary>
        /// Returns the ID of the first direct child of mainCategory whose name equals name exactly
        /// (case-sensitive). Both branches throw the same resource message, whether the parent or
        /// the child is missing.
        /// </summary>
        private int GetCategoryByNameInCollection(int mainCategory, string name, CategoryCollection categoryCollection)
        {
            if (categoryCollection.Where(x => x.Id.Equals(mainCategory)).Count() > 0)
            {
                var test = categoryCollection.Where(x => x.Id.Equals(mainCategory)).FirstOrDefault().GetChildCategories();
                if (test.Where(x => x.Name.Equals(name)).Count() > 0)
                {
                    return test.Where(x => x.Name.Equals(name)).FirstOrDefault().Id;
                }
                else
                {
                    throw new Exception(string.Format(Resources.error_UnableToFindCategoryID, name));
                }

            }
            else
            {
                throw new Exception(string.Format(Resources.error_UnableToFindCategoryID, name));
            }
        }

        /// <summary>
        /// Breadth-first walk starting at mainSiteCategory. Each pass gathers the children of the
        /// previous level, skipping children named Management or Taxonomy at any depth. The
        /// Contains check stops an ID from being added twice, and the root itself is never added.
        /// Example: root 10 has children Management(11), Taxonomy(12) and SubA(13), and SubA has
        /// child SubB(14). The first pass adds 13, the second adds 14, the third finds nothing, so
        /// the result is [13, 14].
        /// </summary>
        private List<int> GetCategoriesRecursivelyForSubSites(int mainSiteCategory, CategoryCollection categoryCollection)
        {
            var doIt = true;
            var mainCategroyList = new List<int> { mainSiteCategory };
            var subCategories = new List<int>();
            var mainCategoriesIdsList = new List<int>();

            while (doIt)
            {
                subCategories = new List<int>();
                foreach (var category in mainCategroyList)
                {
                    foreach (var subCategory in categoryCollection.Where(x => x.Id.Equals(category)).FirstOrDefault().GetChildCategories())
                    {
                        if (!mainCategoriesIdsList.Contains(subCategory.Id) && subCategory.Name != "Management" && subCategory.Name != "Taxonomy")
                        {
                            mainCategoriesIdsList.Add(subCategory.Id);
                            subCategories.Add(subCategory.Id);
                        }
                    }
                }

                // An empty level ends the walk; otherwise the new level becomes the parent list
                // for the next pass.
                if (subCategories.Count > 0)
                {
                    mainCategroyList = subCategories;
                }
                else
                {
                    doIt = false;
                }
            }

            return mainCategoriesIdsList;
        }
        /// <summary>
        /// As federated label security providers are based on the SP site url,
        /// checks whether a label security provider is associated with the SP site and deletes it accordingly.
        /// </summary>
        /// <param name="instanceSiteUrl"></param>
        private void DeleteGroupProvider(string instanceSiteUrl)
        {

            // Opens a separate connection, disposed by the using block. The connection is opened
            // with the same host connection string and session impersonation as the main run.
            var securityServer = new SecurityManagementAPI();
            using (securityServer.CreateConnection())
            {
                securityServer.Connection.Open(_hostServerConnectionString);
                securityServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                var groupProvidersSP = securityServer.GetLabelGroupProviders("SP");
                foreach (var item in groupProvidersSP)
                {
                    // The comparison is a case-insensitive substring test of the site URL within
                    // each provider's init data. Only the first matching provider is removed,
                    // because the loop breaks after it.
                    if (securityServer.GetGroupProviderInit("SP", item).ToLower().Contains(instanceSiteUrl.ToLower()))
                    {
                        securityServer.RemoveLabelSecurityProvider("SP", item);
                        break;
                    }
                }

            }

        }

        /// <summary>
        /// Deletes everything filed under the given category IDs, on its own connection that is
        /// closed in the finally block. IDs are compared as strings against each category's
        /// Id.ToString(). Categories missing from the collection are simply skipped.
        /// </summary>
        private void DeleteCreatedArtifacts(List<string> userCreatedCategoryIdsList, CategoryCollection categoryCollection)
        {
            //DAC wasn't coded to pass the connection string explicitely
            var dacSettings = new DacSettings();
            dacSettings.ConnectionString = _sqlConnectionString;
            var smartObjectManagementServer = new SmartObjectManagementServer();
            smartObjectManagementServer.CreateConnection();
            smartObjectManagementServer.Connection.Open(_hostServerConnectionString);

            try
            {
                smartObjectManagementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                var wfManagementServer = new WorkflowManagementServer();
                wfManagementServer.Connection = smartObjectManagementServer.Connection;
                var k2WebDesignerServer = new SourceCode.WebDesigner.Management.WebDesignerManagementServer();
                k2WebDesignerServer.Connection = smartObjectManagementServer.Connection;
                var formsManager = new SourceCode.Forms.Management.FormsManager();
                formsManager.Connection = smartObjectManagementServer.Connection;

                var designer = new SourceCode.Designer.Client.BeltaTiaManagementClient();
                designer.Connection = smartObjectManagementServer.Connection;
                var categoryServer = new CategoryServer();
                categoryServer.Connection = smartObjectManagementServer.Connection;

                var formGuids = new List<Guid>();
                var viewGuids = new List<Guid>();
                // Only categories present in the snapshot are visited; each one's DataList decides
                // what gets deleted.
                var catData = categoryCollection.Where(x => userCreatedCategoryIdsList.Contains(x.Id.ToString()));

                foreach (var category in catData)
                {
                    foreach (var item in category.DataList)
                    {

                        // Dispatches on the DataType's string form. Types not listed fall to
                        // default and are left in place.
                        switch (item.DataType.ToString())
                        {
                            case "Form":
                                {
                                    // A form that is checked out has its checkout undone as admin
                                    // first. It is then queued, and the queued forms are deleted
                                    // together after the category's data has been processed.
                                    if (formsManager.GetForm(item.Guid).IsCheckedOut)
                                    {
                                        UndoFormsCheckoutAsAdmin(new Guid[] { item.Guid }, "UndoCheckOutAsAdmin");
                                    }

                                    formGuids.Add(item.Guid);

                                    break;
                                }

                            case "SmartObject":
                                {
                                    smartObjectManagementServer.GetSmartObjectDefinition(item.Guid);
                                    smartObjectManagementServer.DeleteSmartObject(item.Guid, false);
                                    break;
                                }

                            case "View":
                                {
                                    if (formsManager.GetView(item.Guid).IsCheckedOut)
                                    {
                                        UndoViewsCheckoutAsAdmin(new Guid[] { item.Guid }, "UndoCheckOutAsAdmin");
                                    }

                                    viewGuids.Add(item.Guid);

                                    break;
                                }

                            // The process is first unlocked as administrator by its name. It is
                            // then deleted by name, passing the current Windows account name and
                            // two false flags.
                            case "HTML5Process":
                                {
                                    var frameworkMethodInfoUnLockK2Process = new SourceCode.Designer.Client.FrameworkMethodInfo(new object[] { item.Name })
                                    {
                                        Id = SourceCode.Designer.Client.FrameworkMethodInfoConstants.Id.Process,
                                        ClassId = SourceCode.Designer.Client.FrameworkMethodInfoConstants.ClassId.Processdataservice,
                                        Method = SourceCode.Designer.Client.FrameworkMethodInfoConstants.Method.UnlockProcessAsAdministrator,
                                        UICulture = string.Empty,
                                        Host = SourceCode.Designer.Client.HostEnvironment.K2ProcessDesigner.ToString()
                                };

                                    var frameworkMethodInfoDeleteK2ProcessByEmail = new SourceCode.Designer.Client.FrameworkMethodInfo(new object[] { item.Name, WindowsIdentity.GetCurrent().Name, false, false })
                                {
                                    Id = SourceCode.Designer.Client.FrameworkMethodInfoConstants.Id.Process,
                                    ClassId = SourceCode.Designer.Client.FrameworkMethodInfoConstants.ClassId.Processdataservice,
                                    Method = SourceCode.Designer.Client.FrameworkMethodInfoConstants.Method.DeleteProcessByName,
                                    UICulture = string.Empty,
                                    Host = SourceCode.Designer.Client.HostEnvironment.K2ProcessDesigner.ToString()
                                };

                                    var methodLockCheck = designer.ExecuteFrameworkMethod(frameworkMethodInfoUnLockK2Process);
                                    var methodResolve = designer.ExecuteFrameworkMethod(frameworkMethodInfoDeleteK2ProcessByEmail);

                                    break;
                                }

                            case "ThinClientProcess":
                                {
                                    // item.Data must hold an integer process ID; Convert.ToInt32
                                    // throws otherwise. The process XML is fetched for that ID,
                                    // and its first ProjectName element supplies the name that
                                    // DeleteProcess needs.
                                    var procName = XElement.Parse(k2WebDesignerServer.ExecuteFrameworkMethod("GetProcessXMLById", new object[] { Convert.ToInt32(item.Data), 0 }).ToString()).Descendants("ProjectName").FirstOrDefault().Value;
                                    var methodResolve = k2WebDesignerServer.ExecuteFrameworkMethod("DeleteProcess", new object[] { Convert.ToInt32(item.Data), procName });

                                    break;
                                }

                            case "Workflow":
                                {
                                    // The process definition is deleted first, then the workflow
                                    // is looked up by name. The data service delete runs only when
                                    // exactly one row comes back, using that row's Id as the
                                    // workflow GUID.
                                    wfManagementServer.DeleteProcessDefinition(item.Data, 0, false);
                                    var wfDetailsWithWorkflowName = ExecuteWorkflowLoadWithWorkflowNameInternal(item.Data);
                                    if (wfDetailsWithWorkflowName.Rows.Count == 1)
                                    {
                                        var wfWFGuid = Guid.Parse(wfDetailsWithWorkflowName.Rows[0]["Id"].ToString());
                                        _dataService.ProcessDeleteSharePointWorkflow(wfWFGuid, item.Data);
                                    }

                                    break;
                                }

                            case "StyleProfile":
                                {
                                    formsManager.DeleteStyleProfiles(new Guid[] { item.Guid });

                                    break;
                                }

                            default:
                                break;
                        }
                    }

                    // Queued forms and views are deleted in one call per category. The lists are
                    // cleared so that the next category starts empty.
                    if (formGuids.Count > 0)
                    {
                        formsManager.DeleteForms(formGuids);
                        formGuids.Clear();
                    }

                    if (viewGuids.Count > 0)
                    {
                        formsManager.DeleteViews(viewGuids);
                        viewGuids.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown with its full text, so CleanUpCollateralWithoutSP
                // wraps this text a second time.
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (smartObjectManagementServer != null)
                {
                    smartObjectManagementServer.Connection.Close();
                }
            }
        }
    }
}
