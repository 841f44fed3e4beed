/*
 * Builds the category tree, or a single category subtree, as API models and fills each form slot
 * from the forms manager. ConvertCategory walks the client categories recursively and registers,
 * in _lazyLoadForms, a placeholder Form that holds only its Guid for every form entry it meets.
 * LoadAllForms must then run once, fetching every registered form in a single GetForms call and
 * translating each into its placeholder. The controller instance owns the dictionary, so it
 * collects the forms from every conversion the request makes.
 */
using SourceCode.Categories.Client;
using SourceCode.Client;
using SourceCode.Forms.Management;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    [K2WebApiAuthenticationFilter]
    public class CategoryController : ApiController
    {
        private readonly Lazy<FormsManager> _formsManager;
        private readonly ITranslatorService _translatorService;
        private readonly Lazy<CategoryManager> _categoryManager;
        /// <summary>
        /// Maps a form Guid to the placeholder already placed in a category's Forms, so translating
        /// into it updates the tree being returned.
        /// </summary>
        private readonly Dictionary<Guid,Form> _lazyLoadForms = new Dictionary<Guid, Form>();

        public CategoryController(Lazy<CategoryManager> categoryManager, Lazy<FormsManager> formsManager, ITranslatorService translatorService)
        {
            _formsManager = formsManager;
            _translatorService = translatorService;
            _categoryManager = categoryManager;
        }

        /// <summary>
        /// Converts the whole tree from RootCategory and prunes any category that has no children
        /// and no forms once its own children have been pruned.
        /// </summary>
        public Category Get()
        {
            //allow for root categories that must be shown, even if no forms exist (custom categories).
            Category rootCategory = ConvertCategory(_categoryManager.Value.RootCategory, 
                                                    (x) => x.Children.Any() || x.Forms.Any());

            // Runs after conversion so every registered placeholder gets filled; a null root means
            // the root itself was pruned, which is reported as 404.
            LoadAllForms();
            if (rootCategory == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return rootCategory;
        }

        public Category Get(string id)
        {
             int intId;
             Category cat;
             // A numeric id is matched against Category.Id; any other text is treated as a system
             // name.
             if(int.TryParse(id, out intId))
             {
                cat = _categoryManager.Value.Categories.FirstOrDefault(x => x.Id == intId);
             }
            else //look up the category by the system name
            {
                //is id in = to the system name?
                cat = _categoryManager.Value.Categories.FirstOrDefault(x => string.Compare(x.Name, id, StringComparison.OrdinalIgnoreCase) == 0);
                //if not, try replacing the spaces with underscore and checking to see if the system name matches.
                if(cat == null)
                {
                    // Second attempt for names sent with spaces: My Forms is retried as My_Forms,
                    // still compared without regard to case.
                    id = id.Replace(" ", "_");
                    cat = _categoryManager.Value.Categories.FirstOrDefault(x => string.Compare(x.Name, id, StringComparison.OrdinalIgnoreCase) == 0);
                }
                
            }

            if (cat == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // No predicate is passed, so this subtree keeps empty categories.
            Category result = ConvertCategory(cat);
            LoadAllForms();
            return result;
        }

        private Category ConvertCategory(SourceCode.Categories.Client.Category category, Predicate<Category> isValid = null)
        {
            Category result = new Category();
            result.Id = category.Id;
            result.Name = category.Metadata.DisplayName;
            result.SystemName = category.Name;
            result.Description = category.Metadata.Description;
            result.Children = new CategoryCollection();
            
            // Children are converted depth first, before this category's own forms, and a child
            // that fails isValid comes back null and is left out.
            var categories = category.GetChildCategories();
            foreach (var cat in categories)
            {
                var newcat = ConvertCategory(cat, isValid);
                if (newcat != null)
                {
                    result.Children.Add(newcat);
                }
            }


            //Add Forms
            result.Forms = new FormCollection();
            
            foreach (var item in category.DataList)
            {
                // Only entries of the process-or-form data type become forms; their Data is parsed
                // as a Guid, and text that is not a Guid makes the constructor throw
                // FormatException.
                if (item.DataType == CategoryServer.dataType._processOrForm)
                {
                    var form = new Form()
                                {
                                    Id = new Guid(item.Data),
                                };

                    // Dictionary.Add throws ArgumentException if the same Guid is registered twice
                    // in one controller instance, for example when a form is listed under two
                    // categories.
                    _lazyLoadForms.Add(form.Id, form);
                    result.Forms.Add(form);
                }
            }

            // The predicate sees the category after its children were filtered, so a parent whose
            // children were all pruned and that has no forms is pruned too.
            if(isValid != null && !isValid(result))
            {
                return null;
            }


            return result;
        }

        private void LoadAllForms()
        {
            // One batched request for every registered Guid; each returned form is matched back to
            // its placeholder by Guid and translated into it.
            var allFormsResult = _formsManager.Value.GetForms(_lazyLoadForms.Keys);
            foreach (var form in allFormsResult.Forms)
            {
                var toPopulate = _lazyLoadForms[form.Guid];
                this._translatorService.Translate(form, toPopulate);
            }
        }
    }
}
