/*
 * Links a category definition to a SharePoint list setting through the category's numeric ID. When
 * category definitions are requested, Annotate looks up the ListSetting item whose CategoryID
 * equals the category's Id and adds a reference to it on the category type. After deployment,
 * Deployed takes the first required ListSetting reference on the category, reads that setting's Id
 * and SiteURL, and saves the category ID onto it through ISPDataService. The data service and
 * logger come from MEF imports, so they must be composed before either method runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;

namespace SourceCode.Runtime.Services.SharePoint.Annotations
{
    /// <summary>
    /// This is an annotation for the CategoriesRuntimeService
    /// </summary>
    [MemberAnnotationExport("SourceCode.Runtime.Services.Categories.CategoriesRuntimeService")]
    public class UpdateCategoryIDAnnotation : IMemberAnnotation
    {
        /// <summary>
        /// Supplied by MEF composition; Deployed uses it to save the category ID onto the list
        /// setting.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Supplied by MEF composition; Annotate writes lookup errors here instead of rethrowing
        /// them.
        /// </summary>
        [Import(typeof(ILogger))]
        internal ILogger _logger;

        /// <summary>
        /// Builds a connection string to the host server on the local machine, using integrated,
        /// primary-login authentication.
        /// </summary>
        private string LoopbackConnectionString
        {
            get
            {
                SCConnectionStringBuilder connectionString = new SCConnectionStringBuilder();
                connectionString.Host = System.Net.Dns.GetHostName();

                uint port;

                // Uses the Port app setting when it parses as an unsigned integer; a missing or
                // non-numeric value falls back to 5555.
                if (uint.TryParse(System.Configuration.ConfigurationManager.AppSettings["Port"], out port))
                    connectionString.Port = port;
                else
                    connectionString.Port = 5555;

                connectionString.Integrated = true;
                connectionString.IsPrimaryLogin = true;
                connectionString.Authenticate = true;

                return connectionString.ConnectionString;
            }
        }

        /// <summary>
        /// This is to populate missing references
        /// </summary>
        /// <param name="memberItem"></param>
        /// <param name="queryContext"></param>
        /// <param name="getOptions"></param>
        public void Annotate(MemberItemBase memberItem, IQueryContext queryContext, GetItemOptions getOptions)
        {
            // Only requests that include the CategoryDefinition flag get the extra list setting
            // lookup; other fetches pass through untouched.
            if (getOptions.Contains(GetOptionFlags.CategoryDefinition))
            {
                var type = memberItem as ComplexType;
                if ((type != null) && type.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                {
                    var categoryId = type.GetMember<Property>("Id");
                    // The Id property must hold a literal ValueRef whose text parses as an
                    // integer, for example "12" gives 12; only positive IDs go on to the lookup.
                    if ((categoryId != null) && (categoryId.Value != null) && (categoryId.Value is ValueRef))
                    {
                        int ID = int.Parse(((ValueRef)categoryId.Value).Value.ToString());
                        if (ID > 0)
                        {
                            ListSetting listSetting = new ListSetting();
                            listSetting.CategoryID = ID;
                            try
                            {
                                // Resolves the SharePoint runtime namespace with wildcard
                                // arguments, then queries ListSetting items whose Number-typed
                                // CategoryID equals the ID; only the first match is used.
                                FormalNamespace sharePointRuntimeNamespace = ListSettingsRuntimeService.GetParentNamespace("*", "*", "*");
                                var queryItemOptions = QueryItemOptions.Create(new PropertyRef(new TypeRef("ListSetting", sharePointRuntimeNamespace.ToString(), Helper.BaseTypes.ListSettingItemTypeBase), "CategoryID", new TypeRef(DataType.Number), new ValueRef(ID)));
                                var typedItemRefBase = queryContext.FindItems(queryItemOptions).Result.FirstOrDefault();
                                // The match's value is checked against the ID again before the
                                // owning ListSetting type reference is added to the category's
                                // references, where Deployed later looks for it.
                                if ((typedItemRefBase != null) && typedItemRefBase.GetValueRefFromReference().Value.Equals(ID))
                                {
                                    type.References.Add(typedItemRefBase.FindParentTargetOfType<TypeRef>());
                                }
                            }
                            catch (Exception exc)
                            {
                                // Errors are logged with message and stack trace and swallowed, so
                                // the category is still returned, just without the reference.
                                _logger.LogErrorMessage(exc.StackTrace, exc.Message);
                            }
                        }
                    }
                }
            }
        }

        public DeploymentResults Deploying(MemberItemBase memberItem, IQueryContext queryContext)
        {
            return null;
        }

        /// <summary>
        /// This is to save the CategoryID of the identifed list setting
        /// </summary>
        /// <param name="memberItem"></param>
        /// <param name="queryContext"></param>
        public DeploymentResults Deployed(MemberItemBase memberItem, IQueryContext queryContext)
        {
            // Results start empty; a non-category item, a missing or non-positive Id, or no
            // required ListSetting reference all yield an empty result set.
            var type = memberItem as ComplexType;
            var results = new DeploymentResults();

            if ((type != null) && type.IsInheritedFrom("Category", "urn:SourceCode/Category"))
            {
                var categoryId = type.GetMember<Property>("Id");

                if ((categoryId != null) && (categoryId.Value != null) && (categoryId.Value is ValueRef))
                {
                    int ID = int.Parse(((ValueRef)categoryId.Value).Value.ToString());

                    //we will update the CatergoryID
                    if (ID > 0)
                    {
                        // Picks ListSetting references in the SharePoint namespace, like the one
                        // Annotate adds; only the first is used, and it must be marked Required.
                        var reference = type.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"));

                        if ((reference != null) && (reference.Count() > 0) && (reference.FirstOrDefault() != null) && (reference.First()).Required)
                        {
                            var item = queryContext.GetItem(GetItemOptions.Create(reference.First())).Result;
                            // Reads the referenced setting's Guid Id and memo SiteURL properties;
                            // the save goes ahead only when Id holds a ValueRef.
                            var ID_property = queryContext.GetItem(GetItemOptions.Create(new PropertyRef(reference.First(), "Id", new TypeRef(DataType.Guid)))).Result as Property;
                            var SiteURL_property = queryContext.GetItem(GetItemOptions.Create(new PropertyRef(reference.First(), "SiteURL", new TypeRef(DataType.Memo)))).Result as Property;
                            if ((ID_property != null) && (ID_property.Value != null) && (ID_property.Value is ValueRef))
                            {
                                Guid Id = new Guid(((ValueRef)ID_property.Value).Value.ToString());
                                string SiteURL = ((ValueRef)SiteURL_property.Value).Value.ToString();

                                try
                                {
                                    // A new ListSetting carrying only Id, CategoryID and SiteURL
                                    // is passed to AddUpdateListSetting, for example the setting's
                                    // Guid with CategoryID 12.
                                    ListSetting listSetting = new ListSetting();
                                    listSetting.Id = Id;
                                    listSetting.CategoryID = ID;
                                    listSetting.SiteURL = SiteURL;
                                    SPDataService.AddUpdateListSetting(listSetting);
                                }
                                catch (Exception exc)
                                {
                                    // Save failures become a Failure result whose text puts the
                                    // exception message into CategoryIDUpdateFailed, instead of
                                    // propagating.
                                    results.Add(new DeploymentResult(DeploymentResultStatus.Failure, string.Format(Resources.CategoryIDUpdateFailed, exc.Message)));
                                }
                            }
                        }
                    }
                }
            }
            return results;
        }
    }
}
