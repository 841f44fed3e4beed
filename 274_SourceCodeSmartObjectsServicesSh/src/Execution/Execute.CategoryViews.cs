/*
 * Collects the forms views filed under a category: the category server is opened with pass-through
 * impersonation, the category is found by ID, its FormViews data lists objects, and each object's
 * dataId is loaded as a view definition through a FormsManager connection. An empty list comes
 * back when the category is not found or the host connection string is empty. The category server
 * connection is disposed in the finally block, on success or failure.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Gets Category Views given catagoryId
        /// </summary>
        /// <param name="categoryId">Category Id</param>
        /// <returns>List of Views</returns>
        private List<View> GetCategoryViews(int categoryId)
        {
            List<View> views = new List<View>();
            Category category = null;
            XmlDocument categoryData;

            CategoryServer categoryServer = null;
            FormsManager formsManager = null;
            View objView = null;
            try
            {
                categoryServer = new CategoryServer();
                categoryServer.CreateConnection();
                categoryServer.Connection.Open(_hostServerConnectionString);
                categoryServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                category = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(categoryId);
                if (category != null)
                {
                    // The returned XML lists each object under /categories/objects/object with a
                    // dataId attribute.
                    categoryData = categoryServer.GetCategoryData(category, CategoryServer.dataType.FormViews.ToString());
                    if (!string.IsNullOrEmpty(_hostServerConnectionString))
                    {
                        // Both the manager and its connection are disposed when the loop finishes.
                        using (formsManager = new FormsManager())
                        {
                            using (formsManager.CreateConnection())
                            {
                                formsManager.Connection.Open(_hostServerConnectionString);
                                formsManager.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                                foreach (XmlNode node in categoryData.SelectNodes("/categories/objects/object"))
                                {
                                    // dataId must be a GUID string; the Guid constructor throws on
                                    // any other format, which ends the whole call.
                                    objView = new View(formsManager.GetViewDefinition(new Guid(node.Attributes["dataId"].Value)));
                                    if (objView != null)
                                    {
                                        views.Add(objView);
                                    };
                                }
                            }
                        }
                    }
                }
                return views;
            }
            finally
            {
                category = null;
                if (categoryServer != null && categoryServer.Connection != null)
                {
                    categoryServer.Connection.Dispose();
                }
                objView = null;
            }
        }
    }
}
