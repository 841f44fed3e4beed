using System.ComponentModel;
using System.Web.Http;
using Newtonsoft.Json;
using SourceCode.Categories.Client;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Controllers
{
    /// <summary>
    /// Category Controller
    /// </summary>
    [AuthorizeK2]
    public class CategoryController : ApiController
    {
        /// <summary>
        /// Gets or sets the CategoryDataProvider.
        /// </summary>
        public ICategoryDataProvider CategoryDataProvider { get; set; }

        /// <summary>
        /// Gets or sets CategoryManagementProvider
        /// </summary>
        public ICategoryManagementProvider CategoryManagementProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryController"/> class.
        /// </summary>
        /// <param name="categoryDataProvider">The Category Provider.</param>
        /// <param name="categoryManagementProvider">Category management provider.</param>
        public CategoryController(ICategoryDataProvider categoryDataProvider, ICategoryManagementProvider categoryManagementProvider)
        {
            CategoryDataProvider = categoryDataProvider;
            CategoryManagementProvider = categoryManagementProvider;
        }

        /// <summary>
        /// This service calls the getCategory API of the designer host server.
        /// </summary>
        /// <param name="systemId">System Id.</param>
        /// <param name="category">Category.</param>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <returns>Workflow Category.</returns>
        // GET api/Category/Category
        [HttpGet]
        [Route("api/category/category")]
        [ActionName("Category")]
        [Description("Retrieves a single category from the category store by id")]
        public string RetrieveCategory(int systemId = 1, string category = "", string host = "standAlone")
        {
            try
            {
                var categoryInt = 0;

                // A numeric category is looked up by id, and anything else, including the empty
                // default, is looked up by path.
                if (int.TryParse(category, out categoryInt))
                {
                    return this.CategoryDataProvider.GetCategoryById(categoryInt, systemId, host);
                }

                return this.CategoryDataProvider.GetCategoryByPath(category, systemId, host);
            }
            catch (System.Exception ex)
            {
                // Failures come back as a success response carrying the exception's message under
                // an "exception" property, so clients must check for it.
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }

        /// <summary>
        /// This service calls the getCategoryByData API of the designer host server.
        /// </summary>
        /// <param name="dataId">Data Id.</param>
        /// <param name="datatype">Data type.</param>
        /// <param name="systemId">System Id.</param>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <returns>Categories for the workflow.</returns>
        // GET api/Category/CategoryByData
        [HttpGet]
        [Route("api/category/categorybydata")]
        [ActionName("CategoryByData")]
        [Description("Retrieves a single category from the category store by data item")]
        public string RetrieveCategoryByData(string dataId, CategoryServer.dataType datatype, int systemId = 1, string host = "standAlone")
        {
            try
            {
                return this.CategoryDataProvider.GetCategoryByDataId(dataId, datatype, systemId, host);
            }
            catch (System.Exception ex)
            {
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }

        /// <summary>
        /// This service calls the Full path to the category API of the designer host server.
        /// </summary>
        /// <param name="systemId">System Id.</param>
        /// <param name="category">Category.</param>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <returns>Categories for the workflow.</returns>
        // GET api/Category/fullpath
        [HttpGet]
        [Route("api/category/fullpath")]
        [ActionName("FullPath")]
        [Description("Retrieves the full path based on the Id")]
        public string RetrieveFullPath(int systemId = 1, string category = "", string host = "standAlone")
        {
            try
            {
                // Unlike RetrieveCategory, category is passed as a string whether it is numeric or
                // not.
                return this.CategoryDataProvider.GetFullPath(category, systemId, host);
            }
            catch (System.Exception ex)
            {
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }

        /// <summary>
        /// Browse categories of the deployed workflows
        /// </summary>
        /// <param name="host">Host</param>
        /// <param name="hashes">Hashes</param>
        /// <param name="sourceItem">Source item</param>
        /// <returns>Category Object of JSON AND Data Node list of deployed workflows</returns>
        // GET api/Category/browseCategory
        [HttpGet]
        [Route("api/category/browseCategory")]
        [ActionName("BrowseCategory")]
        [Description("Browse categories for deployed workflows")]
        public string BrowseCategory(string host, string hashes, string sourceItem)
        {
            try
            {
                // hashes is accepted for the route but not forwarded.
                return CategoryDataProvider.BrowseCategory(host, sourceItem);
            }
            catch (System.Exception ex)
            {
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }

        /// <summary>
        /// This service calls the createCategory API of the designer host server.
        /// </summary>
        /// <param name="name">Category name.</param>
        /// <param name="systemId">System Id.</param>
        /// <param name="parentCategoryId">Category id.</param>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <returns>Categories for the workflow.</returns>
        // GET api/Category/createCategory
        [HttpGet]
        [Route("api/category/createCategory")]
        [ActionName("CreateCategory")]
        [Description("Create a category")]
        public string CreateCategory(string name, int systemId = 1, string parentCategoryId = "", string host = "standAlone")
        {
            try
            {
                // A failed TryParse sets the out value to 0, so a missing or non-numeric parent
                // becomes 0, not 1.
                var categoryId = 1;

                int.TryParse(parentCategoryId, out categoryId);
                return this.CategoryManagementProvider.CreateCategory(name, systemId, categoryId, host);
            }
            catch (System.Exception ex)
            {
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }

        /// <summary>
        /// This proxy service calls the getCategoryById API of the host server.
        /// </summary>
        /// <param name="host">SharePoint site on which the event needs to be called.</param>
        /// <param name="hashes">Hashes.</param>
        /// <param name="categoryId">Category Id.</param>
        /// <param name="siteUrl">Site Url.</param>
        /// <param name="listId">List Id.</param>
        /// <returns>Workflow Category.</returns>
        // GET api/Category/getCategoryById
        [HttpGet]
        [Route("api/category/getCategoryById")]
        [ActionName("GetCategoryById")]
        [Description("Retrieves the category")]
        public string GetCategoryById(string host, string hashes, int categoryId, string siteUrl, string listId)
        {
            try
            {
                // hashes is bound but not passed to the provider.
                return this.CategoryDataProvider.GetPrefixedCategoryNameById(host, categoryId, siteUrl, listId);
            }
            catch (System.Exception ex)
            {
                return JsonConvert.SerializeObject(new { exception = new { Message = ex.Message } });
            }
        }
    }
}
