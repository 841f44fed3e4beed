/*
 * Exposes SharePoint lists and document libraries as typed items, answering type lookups, property
 * lookups and full type descriptions, and turning a described list back into an SPList object.
 * FindTypeReferences, FindProperties and GetComplexType each unpack the incoming TypeRef with
 * Helper.ExtractObjects, require both the site URL and the server URL, and then query
 * SPDataService, sometimes cast to ISPCSOMDataService. ToTypeRef and ToComplexType share
 * GetParentNamespace, so a list's type name is its title and its namespace encodes its server and
 * site. ToObject reverses ToComplexType by resolving the site reference through the query context
 * and reading the Content properties back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.ComponentModel;
using SourceCode.Logging;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.Text.RegularExpressions;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Runtime.Services.SharePoint
{
    [RuntimeServiceExport]
    [HandlesType("List", "urn:SourceCode/SharePoint")]
    [HandlesType("DocLib", "urn:SourceCode/SharePoint")]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class SPListServiceRuntimeService : SharePointRuntimeService
    {
        /// <summary>
        /// Injected by composition when the parameterless constructor is used; the other
        /// constructor assigns it directly, and every lookup in this class depends on it being set.
        /// </summary>
        [Import(typeof(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPDataService))]
        internal SourceCode.Runtime.Services.SharePoint.Interfaces.ISPDataService SPDataService;

        /// <summary>
        /// Leaves SPDataService to the Import attribute, so the instance must be composed before
        /// any lookup runs.
        /// </summary>
        public SPListServiceRuntimeService()
            : base()
        {
        }

        public SPListServiceRuntimeService(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            // The base constructor has already received these arguments before these checks run,
            // because the base call executes first.
            if (spDataService == null)
            {
                throw new ArgumentException("spDataService");
            }

            if (queryContext == null)
            {
                throw new ArgumentException("queryContext");
            }

            if (logger == null)
            {
                throw new ArgumentException("logger");
            }

            this.SPDataService = spDataService;
        }

        /// <summary>
        /// Returns an empty sequence, never null, whenever the request is not a list or document
        /// library type under the SharePoint items namespace, or lacks a site or server URL.
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            TypeRef typeRef = (TypeRef)options.Item;

            // The context is disposed on every return path, including the early empty results
            // below.
            using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase | WildcardOptions.Compiled))
            {
                TypeRef baseTypeRef;

                var extractedObjects = Helper.ExtractObjects(typeRef, out baseTypeRef);

                string itemsNamespace = extractedObjects["RootNamespace"];

                // The base type name is compiled into a wildcard and tested against the literal
                // words List and DocLib.
                var wildcard = Wildcard.Create(baseTypeRef.Name);

                bool isListTypeRef = wildcard.IsMatch("List") || wildcard.IsMatch("DocLib");

                if (!isListTypeRef)
                {
                    return new List<TypeRef>();
                }

                bool isSpaceMatch = Wildcard.Create(baseTypeRef.Namespace).IsMatch("urn:SourceCode/SharePoint");

                bool isMatchNamespace = Wildcard.Create(itemsNamespace).IsMatch("urn:SourceCode/SharePoint/Items");

                if (!(isListTypeRef && isSpaceMatch && isMatchNamespace))
                {
                    return new List<TypeRef>();
                }

                var siteName = extractedObjects["TargetName"];

                var siteUrl = extractedObjects["SiteURL"];

                var serverUrl = extractedObjects["ServerURL"];

                if (String.IsNullOrEmpty(siteUrl) || String.IsNullOrEmpty(serverUrl))
                {
                    return new List<TypeRef>();
                }

                // The base type name is passed along with the target name and both URLs, so the
                // same pattern that was tested above also reaches the data service.
                var filteredLists = ((ISPCSOMDataService)this.SPDataService).GetSharePointLists(siteName, baseTypeRef.Name, siteUrl, serverUrl);

                var results = new List<TypeRef>();

                // add filtered lists to results
                filteredLists.ToList().ForEach(fiteredlist => results.Add(this.ToTypeRef(fiteredlist)));

                // Sorting by name gives callers a stable order however the data service returns
                // the lists.
                return results.OrderBy(x => x.Name);
            }
        }

        /// <summary>
        /// The returned type is named after the list title and placed in the namespace of its
        /// parent site, so lists on different sites or servers get distinct namespaces.
        /// </summary>
        public TypeRef ToTypeRef(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            var @namespace = this.GetParentNamespace(list);

            return new TypeRef(list.Title, @namespace.ToString(), Helper.BaseTypes.ListItemTypeBase);
        }

        /// <summary>
        /// Only properties named exactly Id or Title are resolved here, since the comparison is
        /// case-sensitive; anything else, or a list that cannot be found, falls through to the base
        /// implementation.
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            PropertyRef propertyRef = (PropertyRef)options.Item;

            if (propertyRef.Name.Equals("Id") || propertyRef.Name.Equals("Title"))
            {
                TypeRef baseTypedItemRef;
                // Rebuilds include options from the property's parent TypeRef, adding Kind and
                // Name to the caller's include flags, so the server and site URLs can be extracted
                // from that parent.
                var dic = Helper.ExtractObjects(QueryItemOptions.CreateInclude(
                                                propertyRef.FindParentTargetOfType<TypeRef>(), QueryItemOptionFlags.Kind | QueryItemOptionFlags.Name | options.IncludeFlags).Item, out baseTypedItemRef);

                if (!string.IsNullOrEmpty(dic["ServerURL"]) && !string.IsNullOrEmpty(dic["SiteURL"]))
                {
                    var serverUrl = dic["ServerURL"];
                    var siteUrl = dic["SiteURL"];
                    ISPList result = null;
                    Guid id;
                    string title = string.Empty;
                    if (propertyRef.Name.Equals("Id"))
                    {
                        // The stored value must be a Guid string; any other text makes the Guid
                        // constructor throw a FormatException instead of falling through to the
                        // base lookup.
                        id = new Guid(propertyRef.GetValueRefFromReference().Value.ToString());
                        // find list by id given
                        result = ((ISPCSOMDataService)this.SPDataService).GetListById(id, serverUrl, siteUrl);
                    }
                    else
                    {
                        title = propertyRef.GetValueRefFromReference().Value.ToString();
                        // find list by title given
                        result = ((ISPCSOMDataService)this.SPDataService).GetListByTitle(title, serverUrl, siteUrl);
                    }

                    if (result != null)
                    {
                        // Whether the list was found by Id or by Title, the answer is a single Id
                        // property carrying the list's actual Guid, so a Title lookup is
                        // normalized to an Id reference.
                        TypeRef target = this.ToTypeRef(result);

                        var @namespace = Helper.GetPropertyNamespace(target.Namespace, target.Name);

                        PropertyRef propertyRefNew = new PropertyRef(
                                                    target,
                                                    "Id",
                                                    @namespace.ToString(),
                                                    new TypeRef(DataType.Guid), new ValueRef(result.Id));

                        return new List<TypedItemRefBase> { propertyRefNew };
                    }
                }
            }

            return base.FindProperties(options);
        }

        /// <summary>
        /// Returns null when the name does not match List, so document libraries are not described
        /// here, and an empty GetItemResult for every other mismatch, missing URL or unknown list.
        /// </summary>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            TypeRef typeRef = (TypeRef)options.Item;

            TypeRef baseTypeRef;
            var extractedObjects = Helper.ExtractObjects(typeRef, out baseTypeRef);

            string itemsNamespace = extractedObjects["RootNamespace"];

            bool isMatch = Wildcard.Create(baseTypeRef.Name).IsMatch("List");
            if (!isMatch)
            {
                return null;
            }

            // A type with no base type is accepted; one with a base type must inherit from List in
            // the SharePoint namespace to pass the check below.
            bool isEmpty = typeRef.BaseType == null;

            bool isInherited = typeRef.BaseType.IsInheritedFrom("List", "urn:SourceCode/SharePoint");

            if (!itemsNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase)
                || (!isEmpty && !isInherited))
            {
                return new GetItemResult();
            }

            string siteKey = extractedObjects["TargetName"];

            var siteUrl = extractedObjects["SiteURL"];

            var serverUrl = extractedObjects["ServerURL"];

            if (String.IsNullOrEmpty(siteUrl) || String.IsNullOrEmpty(serverUrl))
            {
                return new GetItemResult();
            }

            // The target name from the type reference is used as the key for finding the single
            // list.
            var list = this.SPDataService.GetSharePointList(siteKey, siteUrl, serverUrl);

            if (list != null)
            {
                return new GetItemResult(ToComplexType(list, options));
            }

            return new GetItemResult();
        }

        /// <summary>
        /// Which members are filled depends on the requested option flags: Content adds values and
        /// field properties, Structure adds references, and both can apply in one call.
        /// </summary>
        public ComplexType ToComplexType(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPList list, GetItemOptions options)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            var @namespace = this.GetParentNamespace(list);

            ComplexType complexType = new ComplexType(list.Title, @namespace.ToString(), Helper.BaseTypes.ListItemTypeBase);

            if (options.Contains(GetOptionFlags.Content))
            {
                // Fixed list properties share this namespace; ToObject relies on that, since it
                // reads them all using the namespace of the first member.
                var listNamespace = Helper.GetPropertyNamespace(options);

                // Id is added first, both readable and writable, and it is the only property whose
                // last constructor argument is true.
                Property id = new Property("Id", listNamespace.ToString(), new TypeRef(DataType.Guid), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.Id), true);
                complexType.Members.Add(id);

                // ListName is input only and scoped as content, unlike the other fixed properties.
                Property listName = new Property("ListName", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input, new ValueRef(list.ListName), false);
                listName.Scope = MemberScope.Content;
                complexType.Members.Add(listName);

                Property listTemplate = new Property("ListTemplate", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.ListTemplate), false);
                complexType.Members.Add(listTemplate);

                Property listRelativeUrl = new Property("ListRelativeUrl", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.RelativeURL), false);
                complexType.Members.Add(listRelativeUrl);

                Property listEntityTypeName = new Property("ListEntityTypeName", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.EntityTypeName), false);
                complexType.Members.Add(listEntityTypeName);

                Property listSiteRootwebUrl = new Property("ListSiteRootwebUrl", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.Site.RootWebURL), false);
                complexType.Members.Add(listSiteRootwebUrl);

                Property defaultContentTypeId = new Property("DefaultContentTypeId", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.DefaultContentTypeId), false);
                complexType.Members.Add(defaultContentTypeId);

                Property contentTypeId = new Property("ContentTypeId", listNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Input | AssignableModifiers.Output, new ValueRef(list.ContentTypeId), false);
                complexType.Members.Add(contentTypeId);

                // The asterisk requests every field of the list, looked up by title on the list's
                // server and site.
                var fields = this.SPDataService.GetSharePointFields("*", list.Title, list.Site.Server.URL, list.Site.RelativeURL);

                var propertySPFieldNamespace = Helper.GetPropertySPFieldNamespace(options);

                foreach (var f in fields)
                {
                    // convert SMO type to DataType
                    DataType dataType = (DataType)Enum.Parse(typeof(DataType), f.SmoType.Replace("System.", String.Empty));

                    // Field properties use a separate namespace from the fixed list properties,
                    // carry no value and are input only.
                    Property propertyNew = new Property(f.Name, propertySPFieldNamespace.ToString(), new TypeRef(dataType), AssignableModifiers.Input, null, false);
                    complexType.Members.Add(propertyNew);
                }
            }

            if (options.Contains(GetOptionFlags.Structure))
            {
                // The site reference is named by the site's relative path inside the items
                // namespace for its server, so ToObject can find it again by its site base type.
                var siteNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", list.Site.Server.URL);
                var siteTypeRef = new TypeRef(list.Site.RelativePath, siteNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase); // add reference

                complexType.References.Add(siteTypeRef);

                string referencedNamespace = complexType.Namespace;

                // Fields are fetched again here, so a request for both Content and Structure
                // queries the data service twice.
                var fields = this.SPDataService.GetSharePointFields("*", list.Title, list.Site.Server.URL, list.Site.RelativeURL);

                foreach (var f in fields)
                {
                    // Each field reference lives in the list type's own namespace, marking the
                    // fields as children of this list.
                    TypeRef fieldTypeRef = new TypeRef(f.Name, referencedNamespace, Helper.BaseTypes.FieldItemTypeBase); // add reference
                    complexType.References.Add(fieldTypeRef);
                }
            }

            // clear structure-only flag
            complexType.Flags &= ~ComplexTypeFlags.IsStructureOnly;

            return complexType;
        }

        public override void Deploy(IDeploymentContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds an SPList from a list type as produced by ToComplexType, returning null when
        /// there are no members, no site reference, or the site cannot be converted.
        /// </summary>
        public static ISPList ToObject(ComplexType listComplexType, IQueryContext context, DeploymentResult deploymentResult)
        {
            if (listComplexType == null)
            {
                var x = new ArgumentNullException(String.Format(Resources.exception_argument_null, "ComplexType", "listComplexType"));
                if (deploymentResult == null)
                {
                    throw x;
                }
                else
                {
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed) { Message = x.Message };

                    return null;
                }
            }

            if (listComplexType.Members == null)
            {
                var x = new ArgumentNullException(String.Format(Resources.exception_argument_property_null, "ComplexType", "listComplexType", "Members"));

                if (deploymentResult == null)
                {
                    throw x;
                }
                else
                {
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed) { Message = x.Message };

                    return null;
                }
            }

            // A type with an empty member list has no values to read, so it yields null rather
            // than an error.
            if (listComplexType.Members != null && !listComplexType.Members.Any())
            {
                return null;
            }

            // Picks the first reference whose base type inherits from the site item base type,
            // which matches the site reference added under the Structure flag.
            var siteTypeRef = (TypeRef)listComplexType.References.FirstOrDefault(x => ((TypeRef)x).BaseType.IsInheritedFrom(Helper.BaseTypes.SiteItemTypeBase.Name, Helper.BaseTypes.SiteItemTypeBase.Namespace));

            if (siteTypeRef == null)
            {
                return null;
            }

            var referenceOptions = GetItemOptions.Create(siteTypeRef);
            // The site type is resolved through the query context and then converted by the site
            // service, so both services must be reachable from the same context.
            var itemResult = context.GetItem(referenceOptions);
            var complexType = (ComplexType)itemResult.Result;
            if (complexType == null)
            {
                var x = new NullReferenceException(String.Format(Resources.exception_cannot_find_reference_member, "Site", "List"));
                if (deploymentResult == null)
                {
                    throw x;
                }
                else
                {
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed) { Message = x.Message };

                    return null;
                }
            }

            var siteObject = SPSiteServiceRuntimeService.ToObject(complexType, context, deploymentResult);

            if (siteObject == null)
            {
                return null;
            }

            if (listComplexType.Members == null)
            {
                return null;
            }

            SPList list = new SPList();

            // The namespace of the first member is used for every lookup below; with
            // ToComplexType's ordering that member is Id, whose namespace all fixed properties
            // share.
            var namespaceFormal = listComplexType.Members[0].Namespace;

            list.Site = siteObject;
            list.DefaultContentTypeId = listComplexType.GetMember<Property>("DefaultContentTypeId", namespaceFormal).GetValue();
            list.ListName = listComplexType.GetMember<Property>("ListName", namespaceFormal).GetValue();
            // The title comes from the type name, mirroring ToComplexType, which names the type
            // after the list title.
            list.Title = listComplexType.Name;
            list.ListTemplate = listComplexType.GetMember<Property>("ListTemplate", namespaceFormal).GetValue();
            // The stored Id text is parsed back into a Guid, so it must keep the Guid format
            // written by ToComplexType.
            list.Id = new Guid(listComplexType.GetMember<Property>("Id", namespaceFormal).GetValue());

            return list;
        }

        /// <summary>
        /// Nests two formal namespaces: the items urn is first combined with the server URL, and
        /// that string is combined again with the site's relative path, giving one namespace per
        /// server and site pair.
        /// </summary>
        FormalNamespace GetParentNamespace(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPList list)
        {
            var serverUrl = list.Site.Server.URL;
            var siteRelativeUrl = list.Site.RelativePath;

            return new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", serverUrl, null).ToString(), siteRelativeUrl, null);
        }

        public override ComplexType Parse(Stream definition, TypeRef baseType)
        {
            throw new NotImplementedException();
        }

        #region Nop

        public override Stream Alter(IDeploymentContext context)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
