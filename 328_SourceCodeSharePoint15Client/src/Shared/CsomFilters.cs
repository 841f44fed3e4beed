/*
 * Narrows SharePoint client collections (lists, list templates, groups, webs, web templates,
 * users, role definitions, recycle bin items and taxonomy terms) using query fields or name/value
 * dictionaries supplied by the caller. Each public filter walks the fields in order and
 * upper-cases the property name with the invariant culture. For each name it recognises, it wraps
 * the sequence in one more Where, so fields combine as AND and unknown names are ignored. Two
 * entry points read their inputs from an execution-plan context's dynamic PlanData and forward
 * them to the explicit overloads. Group filters take * wildcards from the value through
 * GetComparison, and term filters share one per-property helper and a boolean converter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using Term = Microsoft.SharePoint.Client.Taxonomy.Term;
using List = Microsoft.SharePoint.Client.List;

namespace SourceCode.SharePoint15.Client.Shared
{
    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// Holds only constants and keeps no state between calls. Several filters return lazy
    /// sequences, so their predicates run when the caller enumerates the result, not when the
    /// method returns.
    /// </summary>
    internal class CsomFilters
    {
        public const string BEGINSWITH = "BeginsWith";
        public const string ENDSWITH = "EndsWith";
        public const string CONTAINS = "Contains";
        public const string EQUALS = "Eq";

        /// <summary>
        /// Filter keys are compared with property names after those are upper-cased with the
        /// invariant culture, so these must stay in upper case; "title", "Title" and "TITLE" all
        /// reach the same branch.
        /// </summary>
        public const string FILTERKEY_TITLE = "TITLE";
        public const string FILTERKEY_DESCRIPTION = "DESCRIPTION";
        public const string FILTERKEY_OWNER = "OWNER";
        public const string FILTERKEY_OWNERTITLE = "OWNERTITLE";

        /// <summary>
        /// Words ConvertToBoolean accepts besides integers and "true"/"false"; it upper-cases its
        /// input first, so "yes" and "Yes" match as well.
        /// </summary>
        public const string SmartObjectBooleanYes = "YES";
        public const string SmartObjectBooleanNo = "NO";

        /// <summary>
        /// Pulls the list collection, query fields and both template sets out of the dynamic
        /// PlanData by member name. These members are resolved at run time rather than checked by
        /// the compiler. Both template sequences are copied to lists before the explicit overload
        /// is called.
        /// </summary>
        public IEnumerable<List> FilterLists(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IEnumerable<List> lists = planData.ListCollection;
            IList<QueryField> queryFields = planData.QueryFields;
            IEnumerable<ListTemplate> customListTemplates = planData.CustomListTemplates;
            IEnumerable<ListTemplate> sharePointListTemplates = planData.SharePointListTemplates;

            return FilterLists(lists, queryFields, sharePointListTemplates.ToList(), customListTemplates.ToList());
        }

        /// <summary>
        /// Each recognised field adds one Where, so a list must pass every field; for example TITLE
        /// "Tasks" followed by DESCRIPTION "Team tasks" keeps only lists with both that title and
        /// that description, in any case. Nothing is read from the lists until the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<List> FilterLists(IEnumerable<List> lists, IList<QueryField> queryFields, IList<ListTemplate> sharePointListTemplates, IList<ListTemplate> customListTemplates)
        {
            // With no fields there is nothing to narrow, and the same sequence object comes back
            // unchanged.
            if (queryFields == null || queryFields.Count < 1)
            {
                return lists;
            }

            foreach (var queryField in queryFields)
            {
                // Declared inside the loop body, so each lambda below captures its own value.
                // Because the Where predicates run only later, this keeps an earlier filter from
                // seeing a later field's value.
                var filterValue =  queryField.PropertyValue.ToString();
                switch (queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture))
                {
                    case FILTERKEY_TITLE: 
                        lists = lists.Where(list => list.Title.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "NAME":
                        // NAME is matched against the list's root folder name, not its display
                        // title.
                        lists = lists.Where(list => list.RootFolder.Name.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case FILTERKEY_DESCRIPTION:
                        lists = lists.Where(list => list.Description.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "DRAFTVERSIONVISIBILITY":
                        // The enumeration value is compared by its member name, so the filter
                        // value must spell that name, in any case.
                        lists = lists.Where(list => list.DraftVersionVisibility.ToString().Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "LISTTEMPLATE":
                        // The value names a template. SharePoint's own templates are searched
                        // first, and custom templates only when no built-in name matches, so a
                        // custom template that shares a built-in name is not used here.
                        var listTemplateFilter = sharePointListTemplates.FirstOrDefault(spLt => spLt.Name.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        if (listTemplateFilter != null)
                        {
                            // Both sides are integers written as invariant strings, so this is
                            // numeric equality: a template whose ListTemplateTypeKind is 100 keeps
                            // only lists whose BaseTemplate is 100.
                            lists = lists.Where(list => list.BaseTemplate.ToString(CultureInfo.InvariantCulture).Equals(listTemplateFilter.ListTemplateTypeKind.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            // Reached only when no SharePoint template has this name. If no custom
                            // template has it either, this field adds no filter and every list
                            // passes it.
                            var customListTemplateFilter = customListTemplates.FirstOrDefault(clt => clt.Name.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                            if (customListTemplateFilter != null)
                            {
                                lists = lists.Where(list => list.BaseTemplate.ToString(CultureInfo.InvariantCulture).Equals(customListTemplateFilter.ListTemplateTypeKind.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
                            }
                        }
                        break;
                }
            }
            return lists;
        }

        /// <summary>
        /// Filters ListTemplate data sets.
        /// </summary>
        /// <param name="allListTemplates">Assembled <see cref="ListTemplate"/> collection to be filtered.</param>        
        /// <param name="queryFields">Query field parameters.</param>        
        /// <param name="includedListIds">Included list identifiers.</param>
        /// <returns>Filtered <see cref="ListTemplate"/> collection.</returns>
        public IEnumerable<ListTemplate> FilterListTemplates(IEnumerable<ListTemplate> allListTemplates, IList<QueryField> queryFields, List<int> includedListIds)
        {
            // An empty field list skips the loop and returns the input as given. Most branches end
            // in ToList, so each field's predicate runs at once against the templates left by the
            // earlier fields.
            foreach (var queryField in queryFields)
            {
                // Shared by the boolean branches below. bool.TryParse ignores case, so "TRUE" and
                // "true" both count as true.
                bool returnValue;
                var queryFieldValue = queryField.PropertyValue.ToString();

                switch (queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture))
                {

                    case "NAME":
                        // Templates with a null Name are dropped before comparing, so a null name
                        // never matches.
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.Name != null && listTemplate.Name.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase)).ToList();
                        break;

                    case FILTERKEY_DESCRIPTION:
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.Description != null && listTemplate.Description.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase)).ToList();
                        break;

                    case "ALLOWSFOLDERCREATION":
                        // Only a value that parses as true keeps templates that allow folders.
                        // "false", "yes", "1" or any text that doesn't parse all fall to the else
                        // branch and keep the templates that don't allow them. HIDDEN,
                        // ISCUSTOMTEMPLATE, ONQUICKLAUNCH, UNIQUE, CREATABLE and ISLIBRARYTEMPLATE
                        // read their value the same way.
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.AllowsFolderCreation).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => !listTemplate.AllowsFolderCreation).ToList();
                        }

                        break;

                    case "BASETYPE":
                        // BaseType is compared by its enum member name, for example
                        // "DocumentLibrary", in any case.
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.BaseType.ToString().Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase)).ToList();
                        break;

                    case "FEATUREID":
                        // The Guid's default string form (lower-case hex with hyphens) is compared
                        // with case-sensitive Equals, so a value written in upper case or inside
                        // braces finds nothing.
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.FeatureId.ToString().Equals(queryFieldValue));
                        break;

                    case "HIDDEN":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.Hidden).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => !listTemplate.Hidden).ToList();
                        }

                        break;

                    case "IMAGEURL":
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.ImageUrl != null && listTemplate.ImageUrl.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase)).ToList();
                        break;

                    case "INTERNALNAME":
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.InternalName != null && listTemplate.InternalName.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase)).ToList();
                        break;

                    case "ISCUSTOMTEMPLATE":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.IsCustomTemplate).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => !listTemplate.IsCustomTemplate).ToList();
                        }

                        break;

                    case "LISTTEMPLATETYPEKIND":
                        int targetTypeKind;
                        // A value that isn't an integer leaves the templates unfiltered for this
                        // field rather than matching none.
                        if (!int.TryParse(queryFieldValue, out targetTypeKind))
                        {
                            break;
                        }

                        // For example "101" keeps only templates whose ListTemplateTypeKind equals
                        // 101.
                        allListTemplates = allListTemplates.Where(listTemplate => listTemplate.ListTemplateTypeKind.Equals(targetTypeKind)).ToList();
                        break;

                    case "ONQUICKLAUNCH":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.OnQuickLaunch).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => !listTemplate.OnQuickLaunch).ToList();
                        }

                        break;

                    case "UNIQUE":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.Unique).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => !listTemplate.Unique).ToList();
                        }

                        break;

                    case "CREATABLE":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            // Which templates count as creatable is decided by the predicate
                            // ListTemplateFunctions builds from includedListIds. A false or
                            // unreadable value applies the other predicate it builds from the same
                            // ids.
                            allListTemplates = allListTemplates.Where(ListTemplateFunctions.GetSupportedListTemplates(includedListIds)).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(ListTemplateFunctions.GetUnSupportedListTemplates(includedListIds)).ToList();
                        }

                        break;

                    case "ISLIBRARYTEMPLATE":
                        if (bool.TryParse(queryFieldValue, out returnValue) && returnValue)
                        {
                            // Library templates are those whose BaseType is DocumentLibrary; the
                            // false branch keeps every other base type.
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.BaseType == BaseType.DocumentLibrary).ToList();
                        }
                        else
                        {
                            allListTemplates = allListTemplates.Where(listTemplate => listTemplate.BaseType != BaseType.DocumentLibrary).ToList();
                        }

                        break;
                }
            }

            // Returns the templates left after every field; for an empty field list that is the
            // original sequence.
            return allListTemplates;
        }
        
        /// <summary>
        /// Unlike the other filters, a value here may carry * wildcards. GetComparison turns the
        /// value into an operator plus bare text, and each of the four keys has one branch per
        /// operator. queryFields must not be null, because Any is called on it directly.
        /// </summary>
        public IEnumerable<Group> FilterGroups(IEnumerable<Group> groups, IList<QueryField> queryFields)
        {
            if (!queryFields.Any())
                return groups;

            foreach (QueryField queryField in queryFields)
            {
                string returnValue;
                object propertyValue = queryField.PropertyValue;
                // For example "*admin*" gives Contains with "admin", "Site*" gives StartsWith with
                // "Site", and "Owners" without stars gives Equals with "Owners".
                QueryFieldOperator comparison = CsomFilters.GetComparison(propertyValue.ToString(), out returnValue);
                string propertyName = queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture);
                //group title filter comparison
                if (propertyName == CsomFilters.FILTERKEY_TITLE && comparison == QueryFieldOperator.Equals)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        // A group with no title never matches a title filter, whatever the
                        // operator.
                        if (group.Title != null)
                            return group.Title.Equals(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_TITLE && comparison == QueryFieldOperator.StartsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Title != null)
                            return group.Title.StartsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_TITLE && comparison == QueryFieldOperator.EndsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Title != null)
                            return group.Title.EndsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_TITLE && comparison == QueryFieldOperator.Contains)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        // Contains uses IndexOf with invariant-culture ignore-case, while the
                        // other three operators compare ordinally ignoring case. A bare "*"
                        // becomes Contains with an empty string, which IndexOf finds at 0, so
                        // every group with a title passes.
                        if (group.Title != null)
                            return group.Title.IndexOf(returnValue, StringComparison.InvariantCultureIgnoreCase) >= 0;
                        return false;
                    }));
                //group description filter comparison
                if (propertyName == CsomFilters.FILTERKEY_DESCRIPTION && comparison == QueryFieldOperator.Equals)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Description != null)
                            return group.Description.Equals(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_DESCRIPTION && comparison == QueryFieldOperator.StartsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Description != null)
                            return group.Description.StartsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_DESCRIPTION && comparison == QueryFieldOperator.EndsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Description != null)
                            return group.Description.EndsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_DESCRIPTION && comparison == QueryFieldOperator.Contains)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Description != null)
                            return group.Description.IndexOf(returnValue, StringComparison.InvariantCultureIgnoreCase) >= 0;
                        return false;
                    }));
                //group owner filter comparison
                if (propertyName == CsomFilters.FILTERKEY_OWNER && comparison == QueryFieldOperator.Equals)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        // Owner filters match the owner's LoginName, not its display name;
                        // OWNERTITLE compares text against the group's OwnerTitle.
                        if (group.Owner != null)
                            return group.Owner.LoginName.Equals(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNER && comparison == QueryFieldOperator.StartsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Owner != null)
                            return group.Owner.LoginName.StartsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNER && comparison == QueryFieldOperator.EndsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Owner != null)
                            return group.Owner.LoginName.EndsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNER && comparison == QueryFieldOperator.Contains)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.Owner != null)
                            return group.Owner.LoginName.IndexOf(returnValue, StringComparison.InvariantCultureIgnoreCase) >= 0;
                        return false;
                    }));
                //group ownerTitle filter comparison
                if (propertyName == CsomFilters.FILTERKEY_OWNERTITLE && comparison == QueryFieldOperator.Equals)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        // OwnerTitle is a property of the group itself, so it is null-checked on
                        // its own, apart from Owner.
                        if (group.OwnerTitle != null)
                            return group.OwnerTitle.Equals(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNERTITLE && comparison == QueryFieldOperator.StartsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.OwnerTitle != null)
                            return group.OwnerTitle.StartsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNERTITLE && comparison == QueryFieldOperator.EndsWith)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.OwnerTitle != null)
                            return group.OwnerTitle.EndsWith(returnValue, StringComparison.OrdinalIgnoreCase);
                        return false;
                    }));
                if (propertyName == CsomFilters.FILTERKEY_OWNERTITLE && comparison == QueryFieldOperator.Contains)
                    groups = groups.Where<Group>((Func<Group, bool>)(group =>
                    {
                        if (group.OwnerTitle != null)
                            return group.OwnerTitle.IndexOf(returnValue, StringComparison.InvariantCultureIgnoreCase) >= 0;
                        return false;
                    }));
            }
            // propertyName and comparison are single values, so at most one of the sixteen
            // branches adds a predicate per field. The result stays lazy until the caller
            // enumerates it.
            return groups;
        }

        /// <summary>
        /// Every path returns a materialised list, so the predicates have already run when the
        /// method returns.
        /// </summary>
        public IList<Web> FilterWebs(IEnumerable<Web> webs, IList<QueryField> queryFields)
        {
            if (queryFields == null || queryFields.Count < 1)
            {
                // Even with no fields the input is copied into a new list, so callers always get
                // an IList.
                return webs.ToList();
            }

            foreach (QueryField queryField in queryFields)
            {
                string value1 = queryField.PropertyValue.ToString();
                switch (queryField.PropertyName.ToUpperInvariant())
                {
                    case "RELATIVEURL":
                        // The value is first normalised by UrlFunctions and then also unescaped. A
                        // web passes if its server-relative URL ends, ignoring case, with either
                        // form. Because this is a suffix match, one value can match several webs
                        // whose URLs end the same way.
                        string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(value1, true);
                        string decodedRelativeUrl = UrlFunctions.UnescapeUrl(formattedRelativeUrl);
                        webs = webs.Where(web => web.ServerRelativeUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase) || web.ServerRelativeUrl.EndsWith(decodedRelativeUrl, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "ID":
                        // The Guid is built inside the predicate, so it is parsed once per web
                        // when the final ToList runs. A value that isn't a Guid throws
                        // FormatException at that point, and with no webs left it is never parsed.
                        webs = webs.Where((Func<Web, bool>)(web => web.Id.Equals(new Guid(value1))));
                        break;
                    case "TITLE":
                        // Titles are compared whole, without wildcards, ignoring case.
                        webs = webs.Where((Func<Web, bool>)(web => web.Title.Equals(value1, StringComparison.OrdinalIgnoreCase)));
                        break;
                }
            }

            return webs.ToList();
        }

        /// <summary>
        /// Fields combine as in the other filters. The result is materialised with ToList, so every
        /// predicate runs before the method returns.
        /// </summary>
        public IList<WebTemplate> FilterWebTemplates(IEnumerable<WebTemplate> webTemplates, IList<QueryField> queryFields)
        {
            if (queryFields == null || queryFields.Count < 1)
            {
                return webTemplates.ToList();
            }
            foreach (var queryField in queryFields)
            {
                var queryFieldValue = queryField.PropertyValue.ToString();

                bool value;
                switch (queryField.PropertyName.ToUpperInvariant())
                {
                    case "TITLE":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Title.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;

                    case "NAME":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Name.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;

                    case "DESCRIPTION":
                        // Description, DisplayCategory and ImageUrl are null-checked before
                        // comparing; Title and Name are read directly.
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Description != null && webTemplate.Description.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;

                    case "DISPLAYCATEGORY":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.DisplayCategory != null && webTemplate.DisplayCategory.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;

                    case "ID":
                        int id;
                        // A non-integer id leaves the templates unfiltered for this field.
                        if (!int.TryParse(queryFieldValue, out id))
                        {
                            break;
                        }

                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Id.Equals(id));
                        break;

                    case "IMAGEURL":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.ImageUrl != null && webTemplate.ImageUrl.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;

                    case "HIDDEN":
                    // HIDDEN and ISHIDDEN are two spellings of one filter. Only a value that
                    // parses as true keeps hidden templates; anything else keeps the visible ones.
                    case "ISHIDDEN":
                        if (bool.TryParse(queryFieldValue, out value) && value)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsHidden);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsHidden);
                        }

                        break;

                    case "ISROOTWEBONLY":
                        if (bool.TryParse(queryFieldValue, out value) && value)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsRootWebOnly);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsRootWebOnly);
                        }

                        break;

                    case "ISSUBWEBONLY":
                        // Root-only and subweb-only are separate flags, so ISROOTWEBONLY false
                        // does not by itself select templates that are subweb-only.
                        if (bool.TryParse(queryFieldValue, out value) && value)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsSubWebOnly);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsSubWebOnly);
                        }

                        break;

                    case "CREATABLE":
                        if (bool.TryParse(queryFieldValue, out value) && value)
                        {
                            // Which web templates count as creatable is decided by the predicates
                            // WebTemplateFunctions returns; unlike the list-template case, they
                            // take no list of included ids.
                            webTemplates = webTemplates.Where(WebTemplateFunctions.GetSupportedWebTemplates());
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(WebTemplateFunctions.GetUnSupportedWebTemplates());
                        }

                        break;
                }
            }

            return webTemplates.ToList();
        }

        /// <summary>
        /// Filters for comparisons.
        /// </summary>
        /// <param name="filterValue">The filter value.</param>
        /// <param name="returnValue">The return value.</param>
        /// <returns>
        /// The comparison operator indicated by the wildcards in the filter value.
        /// </returns>
        private static SourceCode.SharePoint15.Client.Objects.QueryFieldOperator GetComparison(string filterValue, out string returnValue)
        {
            // The both-ends case is tested first, because such a value also starts and ends with a
            // star and the single-sided checks below would otherwise claim it.
            if (filterValue.StartsWith("*", StringComparison.OrdinalIgnoreCase) && filterValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                // Replace strips every star, inner ones included, so "*a*b*" becomes Contains with
                // "ab".
                returnValue = filterValue.Replace("*", string.Empty);
                return SourceCode.SharePoint15.Client.Objects.QueryFieldOperator.Contains;
            }

            if (filterValue.StartsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                // A leading star means the text must end the property: "*Owners" gives EndsWith
                // with "Owners".
                returnValue = filterValue.Replace("*", string.Empty);
                return SourceCode.SharePoint15.Client.Objects.QueryFieldOperator.EndsWith;
            }

            if (filterValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                // A trailing star means the text must start the property: "Team*" gives StartsWith
                // with "Team".
                returnValue = filterValue.Replace("*", string.Empty);
                return SourceCode.SharePoint15.Client.Objects.QueryFieldOperator.StartsWith;
            }

            // With no star at either end, the value is kept as given, inner stars included, and
            // compared for equality.
            returnValue = filterValue;
            return SourceCode.SharePoint15.Client.Objects.QueryFieldOperator.Equals;
        }

        /// <summary>
        /// Reads UserCollection and QueryFields from the dynamic PlanData at run time and forwards
        /// them to the explicit overload.
        /// </summary>
        public IEnumerable<User> FilterUsers(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IEnumerable<User> users = planData.UserCollection;
            IList<QueryField> queryFields = planData.QueryFields;

            return FilterUsers(users, queryFields);
        }

        /// <summary>
        /// Filters users.
        /// </summary>
        /// <param name="queryFields">The query fields.</param>
        /// <returns>Filtered users.</returns>
        public IEnumerable<User> FilterUsers(IEnumerable<User> users, IList<QueryField> queryFields)
        {
            // No fields returns the input unchanged; otherwise each recognised field adds one lazy
            // Where.
            if (queryFields == null || queryFields.Count < 1)
            {
                return users;
            }
            foreach (var queryField in queryFields)
            {
                var queryFieldValue = queryField.PropertyValue.ToString();
                switch (queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture))
                {
                    case FILTERKEY_TITLE:
                    // TITLE and USERTITLE are aliases, as are EMAIL and USEREMAIL below; users
                    // with a null title or email never match.
                    case "USERTITLE":
                        users = users.Where(user => user.Title != null && user.Title.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "EMAIL":
                    case "USEREMAIL":
                        users = users.Where(user => user.Email != null && user.Email.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "ID":
                        // The id is compared as its invariant decimal string, so "12" matches user
                        // 12, but "012" or "12.0" match nobody.
                        users = users.Where(user => user.Id.ToString(CultureInfo.InvariantCulture).Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    // A value of false keeps users who are not site administrators. Any other
                    // value narrows the result to site administrators.
                    case "ISSITEADMIN":
                        bool isSiteAdmin;
                        users = bool.TryParse(queryFieldValue, out isSiteAdmin) && !isSiteAdmin ? users.Where(user => !user.IsSiteAdmin) : users.Where(user => user.IsSiteAdmin);
                        break;
                }
            }
            return users;
        }

        /// <summary>
        /// Filters roles.
        /// </summary>
        /// <param name="roles"><see cref="RoleDefinition"/> collection.</param>
        /// <param name="queryFields">Query field collection.</param>
        /// <returns>Filtered roles.</returns>
        public IEnumerable<RoleDefinition> FilterRoles(IEnumerable<RoleDefinition> roles, IList<QueryField> queryFields)
        {
            if (queryFields == null || queryFields.Count < 1)
            {
                return roles;
            }

            // Only NAME and DESCRIPTION are recognised. NAME reads role.Name directly, while
            // DESCRIPTION first drops roles whose description is null.
            foreach (var queryField in queryFields)
            {
                var queryFieldValue = queryField.PropertyValue.ToString();
                switch (queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "NAME":
                        roles = roles.Where(role => role.Name.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case FILTERKEY_DESCRIPTION:
                        roles = roles.Where(role => role.Description != null && role.Description.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }
            return roles;
        }

        /// <summary>
        /// Filters the recycle bin items.
        /// </summary>
        /// <param name="recycleBinItems">The recycle bin items.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <returns>Filtered recycle bin items.</returns>
        public IEnumerable<RecycleBinItem> FilterRecycleBinItems( IEnumerable<RecycleBinItem> recycleBinItems,
                                                                  IList<QueryField> queryFields)
        {
            if (queryFields == null || queryFields.Count < 1)
            {
                return recycleBinItems;
            }

            foreach (var queryField in queryFields)
            {
                // A field with no value is skipped before ToString is called, so it leaves the
                // items unfiltered.
                if (queryField.PropertyValue == null)
                {
                    continue;
                }

                var queryFieldValue = queryField.PropertyValue.ToString();
                switch (queryField.PropertyName.ToUpper(CultureInfo.InvariantCulture))
                {
                    case FILTERKEY_TITLE:
                        recycleBinItems = recycleBinItems.Where(item => item.Title != null && item.Title.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "LEAFNAME":
                        recycleBinItems = recycleBinItems.Where(item => item.Title != null && item.LeafName.Equals(queryFieldValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "DELETEDDATE":
                        DateTime dateValue;
                        // The text is parsed with the current culture's date formats. A value that
                        // doesn't parse adds no filter.
                        if (
                            DateTime.TryParse(queryFieldValue,
                                              out dateValue))
                        {
                            // Force UTC, as we are comparing to a UTC value.
                            dateValue = new DateTime(dateValue.Ticks, DateTimeKind.Utc);
                            // Only the Kind changes, not the clock value, so the time is taken as
                            // UTC exactly as written. DateTime.Equals compares ticks only, so the
                            // match is exact: a value with no time part matches only items deleted
                            // at midnight.
                            recycleBinItems = recycleBinItems.Where(item => item.DeletedDate.Equals(dateValue));
                        }
                        break;
                }
            }
            return recycleBinItems;
        }

        /// <summary>
        /// Filters the recycle bin.
        /// </summary>
        /// <param name="recycleBinItems">The recycle bin items.</param>
        /// <param name="filterFields">The filter fields.</param>
        /// <returns>
        /// Filtered recycle bin items.
        /// </returns>
        public IEnumerable<RecycleBinItem> FilterRecycleBin(IEnumerable<RecycleBinItem> recycleBinItems, Dictionary<string, string> filterFields)
        {
            // Applies the same TITLE and LEAFNAME matching as FilterRecycleBinItems, but takes a
            // string dictionary. There is no DELETEDDATE case here, so such a key is ignored.
            if (filterFields == null || filterFields.Count < 1)
            {
                return recycleBinItems;
            }

            foreach (var filter in filterFields)
            {
                // If the value is null, Equals returns false for every item, so that filter
                // empties the result.
                var filterValue = (string)filter.Value;
                switch (filter.Key.ToUpper(CultureInfo.InvariantCulture))
                {
                    case FILTERKEY_TITLE:
                        recycleBinItems = recycleBinItems.Where(item => item.Title != null && item.Title.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "LEAFNAME":
                        recycleBinItems = recycleBinItems.Where(item => item.Title != null && item.LeafName.Equals(filterValue, StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }

            return recycleBinItems;
        }

        /// <summary>
        /// Filters the terms.
        /// </summary>
        /// <param name="terms">The terms.</param>
        /// <param name="filterFields">The filter fields.</param>
        public IEnumerable<Term> FilterTerms(IEnumerable<Term> terms, Dictionary<string, string> filterFields)
        {
            // Applies each entry through FilteredTerms in the dictionary's enumeration order.
            // Every step only narrows the sequence, so the order changes the work done but not the
            // result.
            if (filterFields == null || filterFields.Count < 1)
                return terms;
            foreach (KeyValuePair<string, string> filterField in filterFields)
                terms = this.FilteredTerms(terms, filterField.Key, (string)filterField.Value);
            return terms;
        }

        /// <summary>
        /// Filters the terms.
        /// </summary>
        /// <param name="terms">The terms.</param>
        /// <param name="filterFields">The filter fields.</param>
        public IEnumerable<Term> FilterTerms(IEnumerable<Term> terms, List<QueryField> filterFields)
        {
            // Works like the dictionary overload, with each QueryField's value turned into a
            // string first.
            if (filterFields == null || filterFields.Count < 1)
                return terms;
            foreach (var queryField in filterFields)
                terms = this.FilteredTerms(terms, queryField.PropertyName, queryField.PropertyValue.ToString());
            return terms;
        }

        /// <summary>
        /// Converts to boolean.
        /// </summary>
        /// <param name="value">The value.</param>
        private bool ConvertToBoolean(object value)
        {
            // Integers are tried first: 0 is false and any other integer is true, so "1", "-1" and
            // "2" all give true.
            int result = -1;
            if (int.TryParse(value.ToString(), out result))
                return Convert.ToBoolean(result, CultureInfo.InvariantCulture);
            // Upper-cases with the current culture and accepts YES and NO. Any other text goes to
            // Convert.ToBoolean, which accepts "true" or "false" in any case and throws
            // FormatException for anything else.
            switch (value.ToString().ToUpper())
            {
                case CsomFilters.SmartObjectBooleanYes:
                    return true;
                case CsomFilters.SmartObjectBooleanNo:
                    return false;
                default:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Filters the terms by a single property.
        /// </summary>
        /// <param name="terms">The terms.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        private IEnumerable<Term> FilteredTerms(IEnumerable<Term> terms, string propertyName, string propertyValue)
        {
            // Applies one property filter and returns the narrowed sequence; an unknown name
            // returns it unchanged. The casts to TaxonomyItem reach the Id, Name and TermStore
            // that a term inherits.
            switch (propertyName.ToUpper(CultureInfo.InvariantCulture))
            {
                case "TERMID":
                    // The Guid is compared in its default hyphenated form, ignoring case, so
                    // braces or missing hyphens prevent a match.
                    terms = terms.Where(term => ((TaxonomyItem)term).Id.ToString().Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "TERMSTORENAME":
                    terms = terms.Where(term => ((TaxonomyItem)term).TermStore.Name.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "TERMSETNAME":
                    // TERMSETNAME matches the name of the term set the term belongs to.
                    terms = terms.Where(term => ((TaxonomyItem)term.TermSet).Name.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "LABEL":
                    terms = terms.Where(term => ((TaxonomyItem)term).Name.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "DEFAULTTERM":
                    // A term counts as default when its name equals, case-sensitively, the value
                    // of its first label flagged as default for its language. A term with no such
                    // label makes First throw when the result is enumerated. The value goes
                    // through ConvertToBoolean: YES, 1 or true keep these terms, NO, 0 or false
                    // keep the rest, and unreadable text throws right away.
                    terms = ConvertToBoolean(propertyValue) ? terms.Where(term => ((TaxonomyItem)term).Name.Equals(term.Labels.First(t => t.IsDefaultForLanguage).Value)) : terms.Where(term => !((TaxonomyItem)term).Name.Equals(term.Labels.First(t => t.IsDefaultForLanguage).Value));
                    break;
                case "HASCHILDTERMS":
                    // A term with TermsCount above zero counts as having children; a false value
                    // keeps the terms with none.
                    terms = ConvertToBoolean(propertyValue) ? terms.Where(term => term.TermsCount > 0) : terms.Where(term => term.TermsCount == 0);
                    break;
                case "PARENTTERMLABEL":
                    // IsRoot is tested first, so root terms are dropped before Parent is read,
                    // whatever the value. PARENTTERMID below relies on the same order.
                    terms = terms.Where(term => !term.IsRoot && ((TaxonomyItem)term.Parent).Name.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "PARENTTERMID":
                    terms = terms.Where(term => !term.IsRoot && ((TaxonomyItem)term.Parent).Id.ToString().Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
                case "PATH":
                    // PathOfTerm is compared whole, ignoring case, so the value must give the full
                    // path, not just part of it.
                    terms = terms.Where(term => term.PathOfTerm.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
                    break;
            }
            return terms;
        }
    }
}
