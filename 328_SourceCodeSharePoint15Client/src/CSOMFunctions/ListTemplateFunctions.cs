/*
 * Gathers SharePoint list templates over the client object model and narrows them by name/value
 * filter fields. GetListTemplates merges the site's built-in and custom templates and sorts them
 * by Name. FilterListTemplates then applies each filter field in turn, so every field further
 * shrinks the result. The static predicate builders decide whether a template counts as creatable
 * by comparing it with a set of allowed ListTemplateTypeKind values. IsListTemplateCreatable
 * applies the same test to a single template.
 */
#region Using Directives

using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using BaseType = Microsoft.SharePoint.Client.BaseType;

#endregion

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListTemplateFunctions
    {
        #region Fields and Properties

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// ListTemplateTypeKind values that the "Creatable" filter treats as creatable. It is null
        /// unless the three-argument constructor sets it; a null list makes no template creatable.
        /// </summary>
        public IList<int> IncludedTemplateIds { get; private set; }
        #endregion

        #region Constructors

        public ListTemplateFunctions()
        { }

        public ListTemplateFunctions(Context context)
        {
            _context = context;
        }

        public ListTemplateFunctions(Context context, IList<int> validTemplateIds)
        {
            _context = context;
            IncludedTemplateIds = validTemplateIds;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Queues a load of the web's ListTemplates collection, fetching the properties named by
        /// the plan's retrieval expressions. It stores the collection on the plan data so that
        /// later steps can use it.
        /// </summary>
        public ListTemplateCollection GetSharePointListTemplates(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            var clientWeb = clientContext.Web;
            ListTemplateCollection listTemplateCollection = clientWeb.ListTemplates;
            Expression<Func<ListTemplateCollection, object>>[] sharePointListTemplates = planData.ListTemplateRetrievals;
            clientContext.Load<ListTemplateCollection>(listTemplateCollection, sharePointListTemplates);

            // Only the last step of a plan sends the batch. On earlier steps the returned
            // collection is registered but not yet filled from the server, so its items must not
            // be read until a terminal step has executed.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientContext.ExecuteQuery();
            }
            planData.SharePointListTemplates = listTemplateCollection;

            return listTemplateCollection;
        }

        /// <summary>
        /// Built-in templates are added before custom ones. OrderBy is a stable sort, so when two
        /// templates share a Name, the built-in one stays first.
        /// </summary>
        public IList<ListTemplate> GetListTemplates()
        {
            var listTemplates = new List<ListTemplate>();
            listTemplates.AddRange(GetSharePointListTemplates());
            listTemplates.AddRange(GetCustomListTemplates());
            return listTemplates
                .OrderBy(listTemplate => listTemplate.Name)
                .ToList();
        }

        public IList<ListTemplate> GetListTemplates(IList<RuntimeField> filterFields)
        {
            var listTemplates = GetListTemplates().ToList();

            // An empty source or a null filter list returns the full sorted list. An empty filter
            // list still goes through FilterListTemplates, which just sorts again.
            if (!listTemplates.Any() || filterFields == null)
            {
                return listTemplates;
            }

            return FilterListTemplates(listTemplates, filterFields, IncludedTemplateIds);
        }

        /// <summary>
        /// Each filter field is applied in order, and the matches are cumulative, like a logical
        /// AND. A repeated field is applied twice, and contradictory fields give an empty list. An
        /// InternalName not covered by the switch is ignored.
        /// </summary>
        private static IList<ListTemplate> FilterListTemplates(IList<ListTemplate> listTemplates, IList<RuntimeField> filterFields, IList<int> includedListTemplateIds)
        {
            foreach (RuntimeField field in filterFields)
            {
                bool filterBoolValue;
                switch (field.InternalName)
                {
                    // Templates with a null Name are dropped before the case-insensitive
                    // comparison.
                    case "Name":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Name != null
                                                                            && listTemplate.Name.Equals(field.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                                                    .ToList();
                        break;
                    case "Description":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.Description.Equals(field.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                                                    .ToList();
                        break;
                    // Boolean filters keep templates with the property set only when the value
                    // parses as true. Any other value, such as "False" or "yes", keeps templates
                    // with the property cleared.
                    case "AllowsFolderCreation":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.AllowsFolderCreation)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.AllowsFolderCreation)
                                                                    .ToList();
                        }
                        break;
                    // Compares the enum's text form, so a value of "documentlibrary" matches
                    // BaseType.DocumentLibrary.
                    case "BaseType":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.BaseType.ToString().Equals(field.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                                                    .ToList();
                        break;
                    // The value must be a GUID string; otherwise the Guid constructor throws a
                    // FormatException.
                    case "FeatureId":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.FeatureId.Equals(new Guid(field.Value.ToString())))
                                                                    .ToList();
                        break;
                    case "Hidden":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.Hidden)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.Hidden)
                                                                    .ToList();
                        }
                        break;
                    case "ImageUrl":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.ImageUrl.Equals(field.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                                                    .ToList();
                        break;
                    case "InternalName":
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.InternalName.Equals(field.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                                                                    .ToList();
                        break;
                    case "IsCustomTemplate":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.IsCustomTemplate)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.IsCustomTemplate)
                                                                    .ToList();
                        }
                        break;
                    // Unlike the boolean filters, a value that does not parse as an integer skips
                    // this filter and leaves the list unchanged.
                    case "ListTemplateTypeKind":
                        int targetTypeKind;
                        if (!Int32.TryParse(field.Value.ToString(), out targetTypeKind))
                        {
                            break;
                        }
                        listTemplates = listTemplates.Where(listTemplate => listTemplate.ListTemplateTypeKind.Equals(targetTypeKind))
                                                                    .ToList();
                        break;
                    case "OnQuickLaunch":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.OnQuickLaunch)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.OnQuickLaunch)
                                                                    .ToList();
                        }
                        break;
                    case "Unique":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.Unique)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => !listTemplate.Unique)
                                                                    .ToList();
                        }
                        break;
                    // The true branch keeps templates that pass GetSupportedListTemplates. Any
                    // other value keeps the exact complement, built by GetUnSupportedListTemplates
                    // from the same allowed ids.
                    case "Creatable":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(GetSupportedListTemplates(includedListTemplateIds))
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(GetUnSupportedListTemplates(includedListTemplateIds))
                                                                    .ToList();
                        }
                        break;
                    // Library templates are identified only by a BaseType of DocumentLibrary.
                    case "IsLibraryTemplate":
                        if (Boolean.TryParse(field.Value.ToString(), out filterBoolValue)
                            && filterBoolValue)
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.BaseType == BaseType.DocumentLibrary)
                                                                    .ToList();
                        }
                        else
                        {
                            listTemplates = listTemplates.Where(listTemplate => listTemplate.BaseType != BaseType.DocumentLibrary)
                                                                    .ToList();
                        }
                        break;
                }
            }
            // The result is re-sorted by Name, although each Where pass already keeps the incoming
            // order.
            return listTemplates
                .OrderBy(listTemplate => listTemplate.Name)
                .ToList();
        }

        /// <summary>
        /// Finds a template by case-insensitive exact name and returns the first match in name
        /// order. If nothing matches, including when no templates exist at all, it throws an
        /// exception built from the error_ListTemplateNotFound resource text and the requested
        /// name.
        /// </summary>
        public ListTemplate GetListTemplate(string listTemplateName)
        {
            var filterFields = new List<RuntimeField>
            {
                new RuntimeField("Name", listTemplateName)
            };

            IEnumerable<ListTemplate> templateCollection = GetListTemplates(filterFields).ToList();

            if (templateCollection.Any())
            {
                return templateCollection.First();
            }

            throw new Exception(String.Format(CultureInfo.InvariantCulture, Resources.error_ListTemplateNotFound, listTemplateName));
        }

        /// <summary>
        /// The integer is turned into text by the filter and parsed back with Int32.TryParse. Here
        /// it always parses, so only templates of that kind are kept. The false IsCustomTemplate
        /// value excludes custom templates. Returns null instead of throwing when nothing matches.
        /// </summary>
        public ListTemplate GetListTemplate(int listTemplateType)
        {
            var filterFields = new List<RuntimeField>
            {
                new RuntimeField("ListTemplateTypeKind", listTemplateType),
                new RuntimeField("IsCustomTemplate", false)
            };

            IEnumerable<ListTemplate> templateCollection = GetListTemplates(filterFields).ToList();

            if (templateCollection.Any())
            {
                return templateCollection.First();
            }
            return null;
        }

        /// <summary>
        /// Searches already-loaded collections without a new query. The built-in collection is
        /// checked first, so a built-in template wins over a custom one with the same
        /// case-insensitive name. Returns null if neither collection has a match.
        /// </summary>
        public static ListTemplate GetListTemplateFromAvailableTemplates(ListTemplateCollection sharePointListTemplates, ListTemplateCollection customListTemplates, string listTemplateName)
        {
            foreach (ListTemplate listTemplate in sharePointListTemplates)
            {
                if (listTemplate.Name.Equals(listTemplateName, StringComparison.OrdinalIgnoreCase))
                {
                    return listTemplate;
                }
            }

            foreach (ListTemplate listTemplate in customListTemplates)
            {
                if (listTemplate.Name.Equals(listTemplateName, StringComparison.OrdinalIgnoreCase))
                {
                    return listTemplate;
                }
            }

            return null;
        }
        /// <summary>
        /// Uses the same rule as GetSupportedListTemplates, but for one template. For example, a
        /// template of kind 100 that is not hidden, unique or custom, checked against ids {100,
        /// 101}, returns true. The same template checked against {101} returns false, and so does
        /// any template when the ids are null.
        /// </summary>
        public static bool IsListTemplateCreatable(ListTemplate listTemplate, IEnumerable<int> includedListTemplateIds)
        {
            if (listTemplate == null || includedListTemplateIds == null)
            {
                return false;
            }

            if (listTemplate.Hidden
                || listTemplate.Unique
                || listTemplate.IsCustomTemplate)
            {
                return false;
            }
            return includedListTemplateIds
                .Any(templateType => listTemplate.ListTemplateTypeKind == templateType);
        }

        /// <summary>
        /// The result is the base test AND (kind equals id1 OR kind equals id2 ...). With ids {100,
        /// 101}, a visible, non-unique, non-custom template of kind 101 passes, and one of kind 104
        /// fails.
        /// </summary>
        public static Func<ListTemplate, bool> GetSupportedListTemplates(IEnumerable<int> includedListTemplateIds)
        {
            Func<ListTemplate, bool> dynamicFilter = listTemplate => (!listTemplate.Unique
                                                                        && !listTemplate.Hidden
                                                                        && !listTemplate.IsCustomTemplate);

            // The chain stays null until the first id is seen; this is how an empty id list is
            // detected.
            Func<ListTemplate, bool> dynamicIncludedTemplates = null;
            foreach (int type in includedListTemplateIds ?? Enumerable.Empty<int>())
            {
                if (dynamicIncludedTemplates == null)
                {
                    dynamicIncludedTemplates = listTemplate => listTemplate.ListTemplateTypeKind == type;
                }
                else
                {
                    dynamicIncludedTemplates = OrElse(dynamicIncludedTemplates, listTemplate => listTemplate.ListTemplateTypeKind == type);
                }
            }
            // With no ids, the fallback is always false, so no template is treated as supported.
            dynamicFilter = AndAlso(dynamicFilter, dynamicIncludedTemplates ?? (listTemplate => false));
            return dynamicFilter;
        }

        /// <summary>
        /// The logical complement of GetSupportedListTemplates, built with De Morgan's rule: unique
        /// OR hidden OR custom OR (kind differs from id1 AND differs from id2 ...). With ids {100,
        /// 101}, a visible template of kind 104 is unsupported, while one of kind 100 is not unless
        /// it is unique, hidden or custom.
        /// </summary>
        public static Func<ListTemplate, bool> GetUnSupportedListTemplates(IEnumerable<int> includedListTemplateIds)
        {
            Func<ListTemplate, bool> dynamicFilter = listTemplate => (listTemplate.Unique
                                                                        || listTemplate.Hidden
                                                                        || listTemplate.IsCustomTemplate);

            Func<ListTemplate, bool> dynamicIncludedTemplates = null;
            foreach (int type in includedListTemplateIds ?? Enumerable.Empty<int>())
            {
                if (dynamicIncludedTemplates == null)
                {
                    dynamicIncludedTemplates = listTemplate => !(listTemplate.ListTemplateTypeKind == type);
                }
                else
                {
                    dynamicIncludedTemplates = AndAlso(dynamicIncludedTemplates, listTemplate => !(listTemplate.ListTemplateTypeKind == type));
                }
            }
            // With no ids, the fallback is always true, so every template counts as unsupported.
            // This keeps the set exactly opposite to the supported filter's empty result.
            dynamicFilter = OrElse(dynamicFilter, dynamicIncludedTemplates ?? (listTemplate => true));
            return dynamicFilter;
        }
        /// <summary>
        /// Combines two predicates. The second is evaluated only when the first returns true.
        /// </summary>
        private static Func<ListTemplate, bool> AndAlso(Func<ListTemplate, bool> predicate1, Func<ListTemplate, bool> predicate2)
        {
            return arg => predicate1(arg) && predicate2(arg);
        }
        /// <summary>
        /// Combines two predicates. The second is evaluated only when the first returns false, so
        /// in long chains built by the loops above, evaluation stops at the first matching id.
        /// </summary>
        private static Func<ListTemplate, bool> OrElse(Func<ListTemplate, bool> predicate1, Func<ListTemplate, bool> predicate2)
        {
            return arg => predicate1(arg) || predicate2(arg);
        }
        #endregion
    }
}
