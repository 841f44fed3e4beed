/*
 * Builds the keys, URLs and namespaces that identify SharePoint servers, sites, lists and fields,
 * reads environment field settings through an IQueryContext, and turns SmartObject exceptions into
 * text. The key builders form a chain: UrlValidForGetItem joins an absolute server URL with a
 * relative site path, GenerateServerSiteKey wraps that join, GenerateServerSiteListKey resolves a
 * list path against the site key, and GenerateServerSiteListFieldKey builds on the list key. The
 * list and field builders return the literal "notFound" instead of throwing when a URI cannot be
 * formed or a wildcard is not allowed. ExtractObjects walks a type's formal namespace from
 * outermost to innermost to fill a fixed set of object names and choose a base type from
 * BaseTypes. The nested Constants and SmartObjectNames classes hold the names and event codes
 * shared by these methods and their callers, and no member keeps any state beyond these readonly
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.Runtime.Services.SharePoint
{
    /// <summary>
    /// Stateless static helpers, several of which are extension-style, so any method can be called
    /// in any order without setup.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns the unescaped absolute site URL, or an empty string when UrlValidForGetItem
        /// rejects the pair (for example when either part holds "*"). The boolean result is not
        /// checked, so callers must test the returned string.
        /// </summary>
        public static string GenerateServerSiteKey(string serverURL, string siteURL)
        {
            if (string.IsNullOrEmpty(serverURL))
            {
                throw new ArgumentNullException("serverURL");
            }

            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            var fullURL = string.Empty;
            // fullURL keeps the empty string that UrlValidForGetItem assigns before any check, so
            // a rejected pair yields "" rather than null.
            UrlValidForGetItem(serverURL, siteURL, out fullURL);

            return fullURL;
        }

        /// <summary>
        /// Joins name and value with a colon using the invariant culture, e.g. ("Title", "Docs")
        /// gives "Title:Docs". A null part becomes an empty segment.
        /// </summary>
        public static string GenerateKeyForUniquePropery(string propertyName, string propertyValue)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", propertyName, propertyValue);
        }

        public static string GenerateServerSiteListKey(string serverURL, string siteURL, string listName, bool generateWildcard)
        {
            if (string.IsNullOrEmpty(serverURL))
            {
                throw new ArgumentNullException("serverURL");
            }

            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            if (string.IsNullOrEmpty(listName))
            {
                throw new ArgumentNullException("listName");
            }

            // A "*" list name is allowed only when the caller asks for wildcards and the site
            // itself is concrete. Otherwise the key is "notFound". A permitted "*" carries on into
            // the list part of the key.
            if (listName.Equals("*"))
            {
                if (siteURL.Contains("*") || generateWildcard == false)
                {
                    return "notFound";
                }
            }

            // The site path gets a trailing slash and then a leading one, so "sites/a" becomes
            // "/sites/a/". The leading slash makes the later relative path rooted at the host.
            if (!siteURL.EndsWith("/"))
            {
                siteURL = string.Format(CultureInfo.InvariantCulture, "{0}{1}", siteURL, "/");
            }

            if (!siteURL.StartsWith("/"))
            {
                siteURL = string.Format(CultureInfo.InvariantCulture, "{0}{1}", "/", siteURL);
            }

            //because we have the site already 
            listName = listName.Replace("/", string.Empty);
            // All slashes in the list name were dropped just above, so "Shared/Docs" becomes
            // "SharedDocs" before the site path is put in front of it.
            listName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", siteURL, listName);

            Uri uriServerSiteBase;

            // The site key is empty when either URL holds "*" or the join fails, and an empty
            // string is not an absolute URI, so this branch returns "notFound" in those cases.
            if (!Uri.TryCreate(GenerateServerSiteKey(serverURL, siteURL), UriKind.Absolute, out uriServerSiteBase))
            {
                return "notFound";
            }

            Uri uriServerSiteRelative;

            // The list path always begins with "/" here, so it is a rooted relative reference.
            // Resolving it against the base keeps only the base's scheme, host and port.
            if (!Uri.TryCreate(listName, UriKind.Relative, out uriServerSiteRelative))
            {
                return "notFound";
            }

            Uri uriServerSite;

            if (!Uri.TryCreate(uriServerSiteBase, uriServerSiteRelative, out uriServerSite))
            {
                return "notFound";
            }

            // The result is unescaped, so "%20" in any part comes back as a space and the key
            // matches the readable form of the URL.
            return Uri.UnescapeDataString(uriServerSite.AbsoluteUri);
        }

        public static string GenerateServerSiteListFieldKey(string serverURL, string siteURL, string listName, string fieldName, bool generateWildcard)
        {
            if (string.IsNullOrEmpty(serverURL))
            {
                throw new ArgumentNullException("serverURL");
            }

            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            if (string.IsNullOrEmpty(listName))
            {
                throw new ArgumentNullException("listName");
            }

            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException("fieldName");
            }

            // A "*" in either the list or the field name needs generateWildcard true and a
            // concrete site, or the key is "notFound".
            if (listName.Equals("*") || fieldName.Equals("*"))
            {
                if (siteURL.Contains("*") || generateWildcard == false)
                {
                    return "notFound";
                }
            }

            if (!siteURL.EndsWith("/"))
            {
                siteURL = string.Format(CultureInfo.InvariantCulture, "{0}{1}", siteURL, "/");
            }

            if (!siteURL.StartsWith("/"))
            {
                siteURL = string.Format(CultureInfo.InvariantCulture, "{0}{1}", "/", siteURL);
            }

            //because we have the site already 
            listName = listName.Replace("/", string.Empty);
            // The list name loses its slashes and is appended to the normalised site path, then
            // gets a trailing slash so the field name can be appended straight after it.
            listName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", siteURL, listName);
            if (!listName.EndsWith("/"))
            {
                listName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", listName, "/");
            }

            if (!listName.StartsWith("/"))
            {
                listName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", "/", listName);
            }

            // Slashes are stripped from the field name so it stays a single segment under the list
            // path, e.g. "/sites/a/Docs/" plus "Title".
            fieldName = fieldName.Replace("/", string.Empty);
            fieldName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", listName, fieldName);

            Uri uriSiteList;

            // The nested call receives the list path that is already built and wildcards turned
            // off, and it strips that path's slashes again. Its result serves as the absolute
            // base, and a serverURL holding "*" makes this step fail with "notFound".
            if (!Uri.TryCreate(GenerateServerSiteListKey(serverURL, siteURL, listName, false), UriKind.Absolute, out uriSiteList))
            {
                return "notFound";
            }

            Uri uriSiteListField;

            // fieldName starts with "/", so combining replaces the base's whole path and keeps
            // only its scheme, host and port. The field URL is therefore fixed by the site, list
            // and field names built above.
            if (!Uri.TryCreate(uriSiteList, fieldName, out uriSiteListField))
            {
                return "notFound";
            }

            return Uri.UnescapeDataString(uriSiteListField.AbsoluteUri);
        }

        public static string GenerateSiteListIdContentTypeIdKey(string siteUrl, Guid listId, string contentTypeId)
        {
            return string.Concat(siteUrl.TrimEnd('/'), "/", listId, "/", contentTypeId).ToUpper();
        }

        /// <summary>
        /// Finds the environment field named fieldName under the hinted base type ("*" when the
        /// hint is null), asks only for its text FieldValue property, and returns the first match's
        /// value reference or null when nothing matches.
        /// </summary>
        public static ValueRef SearchForEnvironmentFieldValue(IQueryContext context, string fieldName, string baseTypeHint)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The field type is nested under a base type in the EnvironmentSettings namespace, so
            // the query matches the name and the base type together.
            var fieldTypeRef = new TypeRef(fieldName, "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(baseTypeHint ?? "*", "urn:SourceCode/EnvironmentSettings"));

            var fieldValueRef = new PropertyRef(fieldTypeRef, "FieldValue", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(DataType.Text));

            var items = context.FindItems(QueryItemOptions.CreateInclude(fieldValueRef));

            // Only the first result is used, and any further matches are ignored.
            var firstItem = items.Result.FirstOrDefault();

            if (firstItem != null)
            {
                return firstItem.GetValueRefFromReference();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Searches every environment field of the hinted base type. It returns the first one
        /// marked IsDefault that has a value, and then sets the out parameter to null. If there is
        /// none, it returns null and firstNonEmptyField holds the first field that had a value, or
        /// null.
        /// </summary>
        public static ComplexType SearchForEnvironmentField(IQueryContext context, string baseTypeHint, out ComplexType firstNonEmptyField)
        {
            firstNonEmptyField = null;

            // "*" as the name matches every field whose base type chain is the hinted type over
            // the EnvironmentSettings "Field" type.
            var fieldType = new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(baseTypeHint ?? "*", "urn:SourceCode/EnvironmentSettings", new TypeRef("Field", "urn:SourceCode/EnvironmentSettings")));

            var items = context.FindItems(QueryItemOptions.CreateInclude(fieldType));

            if (items != null)
            {
                foreach (var item in items.Result)
                {
                    // Each search result is fetched again in full, because the search result on
                    // its own is not read for IsDefault and FieldValue. This costs one GetItem
                    // call per field.
                    var retrievedItem = context.GetItem(GetItemOptions.CreateInclude(item)).Result;
                    if (retrievedItem != null)
                    {
                        var isDefault = (retrievedItem as ComplexType).GetMember<Property>("IsDefault").GetValue();
                        var fieldValue = (retrievedItem as ComplexType).GetMember<Property>("FieldValue").GetValue();

                        // bool.Parse accepts only "true" or "false" (any case, with surrounding
                        // whitespace), and any other text makes it throw. Example: A (not default,
                        // "x"), B (default, ""), C (default, "y") returns C. Without C it returns
                        // null and gives A through the out parameter.
                        if (bool.Parse(isDefault) && !string.IsNullOrEmpty(fieldValue))
                        {
                            // The out parameter is cleared so a caller does not treat the fallback
                            // as the answer once a default has been found.
                            firstNonEmptyField = null;
                            return retrievedItem as ComplexType;
                        }

                        // Only the first field with a value is kept as the fallback, and later
                        // ones do not replace it.
                        if (firstNonEmptyField == null && !string.IsNullOrEmpty(fieldValue))
                        {
                            firstNonEmptyField = retrievedItem as ComplexType;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Extension that resolves a reference to its value and returns it as T, or null when the
        /// reference, the value ref or the value is null, or when conversion fails.
        /// </summary>
        public static T GetRefTypeFromReference<T>(this RefBase refBase)
            where T : class
        {
            if (refBase == null)
            {
                return default(T);
            }

            var valueRef = refBase.GetValueRefFromReference();

            if (valueRef == null || valueRef.Value == null)
            {
                return default(T);
            }

            // A value that is already a T is returned as it is. Otherwise Convert.ChangeType is
            // tried with the invariant culture, so an int 5 asked for as string gives "5".
            if (valueRef.Value is T)
            {
                return (T)valueRef.Value;
            }

            // Every conversion error is swallowed and turned into null, so callers cannot tell a
            // failed conversion from a missing value.
            try
            {
                var tmpValue = Convert.ChangeType(valueRef.Value, typeof(T), CultureInfo.InvariantCulture);
                return (T)tmpValue;
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Nests the item's namespace and name inside a "Property" atom, giving the namespace where
        /// that item's properties are addressed. options.Item must be non-null.
        /// </summary>
        public static FormalNamespace GetPropertyNamespace(GetItemOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            var propertyAtom = new FormalNamespaceAtom("Property");
            var namespaceSO1 = new FormalNamespace(options.Item.Namespace, options.Item.Name);
            return new FormalNamespace(namespaceSO1, propertyAtom);
        }

        /// <summary>
        /// Same construction as the GetItemOptions overload, but it takes the namespace and name
        /// directly and checks neither of them.
        /// </summary>
        public static FormalNamespace GetPropertyNamespace(string itemNamespace, string itemName)
        {
            var propertyAtom = new FormalNamespaceAtom("Property");
            var namespaceSO1 = new FormalNamespace(itemNamespace, itemName);
            return new FormalNamespace(namespaceSO1, propertyAtom);
        }

        /// <summary>
        /// Like GetPropertyNamespace, but it uses the "SPField" atom to address the item's
        /// SharePoint field members.
        /// </summary>
        public static FormalNamespace GetPropertySPFieldNamespace(GetItemOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            var propertyAtom = new FormalNamespaceAtom("SPField");
            var namespaceSO1 = new FormalNamespace(options.Item.Namespace, options.Item.Name);
            return new FormalNamespace(namespaceSO1, propertyAtom);
        }

        public static string GetSiteRelativeURL(string siteURL)
        {
            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            Uri absoluteSiteURL;
            if (!Uri.TryCreate(siteURL, UriKind.Absolute, out absoluteSiteURL) || absoluteSiteURL == null)
            {
                throw new ArgumentOutOfRangeException("siteURL");
            }

            return Uri.UnescapeDataString(absoluteSiteURL.AbsolutePath);
        }

        /// <summary>
        /// Resolves relativeURL against the root site and returns the path relative to the root. An
        /// invalid rootSiteURL throws UriFormatException from the Uri constructor.
        /// </summary>
        public static string GetSubSiteRelativeURL(string rootSiteURL, string relativeURL)
        {
            if (string.IsNullOrEmpty(rootSiteURL))
            {
                throw new ArgumentNullException("rootSiteURL");
            }

            if (string.IsNullOrEmpty(relativeURL))
            {
                throw new ArgumentNullException("relativeURL");
            }

            var baseURL = new Uri(rootSiteURL, UriKind.Absolute);
            // Standard URI resolution applies: without a trailing slash on the root, a non-rooted
            // relative URL replaces the root's last segment, while a rooted one replaces the whole
            // path.
            var combinedURL = new Uri(baseURL, relativeURL);

            // For a root at the host, the full combined path is returned as Uri gives it, without
            // unescaping.
            if (baseURL.AbsolutePath == "/")
            {
                return combinedURL.AbsolutePath;
            }

            return Uri.UnescapeDataString(combinedURL.AbsolutePath.Replace(baseURL.AbsolutePath, string.Empty));
        }

        public static string GetSiteHost(string siteURL)
        {
            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            Uri absoluteSiteURL;
            if (!Uri.TryCreate(siteURL, UriKind.Absolute, out absoluteSiteURL) || absoluteSiteURL == null)
            {
                throw new ArgumentOutOfRangeException("siteURL");
            }

            return Uri.UnescapeDataString(absoluteSiteURL.IsDefaultPort ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", absoluteSiteURL.Scheme, absoluteSiteURL.Host) : string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}", absoluteSiteURL.Scheme, absoluteSiteURL.Host, absoluteSiteURL.Port));
        }

        /// <summary>
        /// Splits a type's formal namespace into named parts (server, site, list, workflow setting,
        /// workflow event setting), records the root namespace and the type name, and picks a base
        /// type for the item through the out parameter, which may stay null.
        /// </summary>
        public static Dictionary<string, string> ExtractObjects(ITypedItem typeref, out TypeRef baseType)
        {
            if (typeref == null)
            {
                throw new ArgumentNullException("typeref");
            }

            // The namespace is parsed before baseType is reset, so a namespace that cannot be
            // parsed fails here before any output is set.
            var formalNamespace = FormalNamespace.Parse(typeref.Namespace);
            baseType = null;

            // An existing base type on a TypeRef or ComplexType is kept as the starting guess.
            // Other ITypedItem kinds start with none.
            if (typeref is TypeRef)
            {
                if (((TypeRef)typeref).BaseType != null)
                {
                    baseType = ((TypeRef)typeref).BaseType;
                }
            }
            else if (typeref is ComplexType)
            {
                if (((ComplexType)typeref).BaseType != null)
                {
                    baseType = ((ComplexType)typeref).BaseType;
                }
            }

            // The first namespace atom can override the base type: WFSetting and WFEventSetting
            // always do, while ConditionalStartRule replaces only a base type that is already
            // present.
            if (formalNamespace.AtomCount > 0)
            {
                var formalNamespaceAtom = formalNamespace[0];
                if (formalNamespaceAtom.PropertyName.Equals("WFSetting", StringComparison.OrdinalIgnoreCase))
                {
                    baseType = BaseTypes.WorkflowSettingItemTypeBase;
                }
                else if (formalNamespaceAtom.PropertyName.Equals("WFEventSetting", StringComparison.OrdinalIgnoreCase))
                {
                    baseType = BaseTypes.WorkflowEventSettingItemTypeBase;
                }
                else if (formalNamespaceAtom.PropertyName.Equals("ConditionalStartRule", StringComparison.OrdinalIgnoreCase))
                {
                    if (baseType != null)
                    {
                        baseType = BaseTypes.ConditionalStartRuleItemTypeBase;
                    }
                }
            }

            // The keys compare case-insensitively and all start empty, and an empty value is how
            // the loop below tells that a slot is still free.
            var objects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { Constants.ObjectNames.ServerURL, string.Empty },
                { Constants.ObjectNames.SiteURL, string.Empty },
                { Constants.ObjectNames.ListTitle, string.Empty },
                { Constants.ObjectNames.WorkflowSettingName, string.Empty },
                { Constants.ObjectNames.WorkflowEventSettingName, string.Empty },
                { Constants.ObjectNames.RootNamespace, string.Empty },
                { Constants.ObjectNames.TargetName, string.Empty }
            };

            // Each ObjectName is taken from the innermost level outward, moving to the parent
            // through RootNamespace until a level has no object name.
            var namespaceList = new List<string>();
            while (!string.IsNullOrEmpty(formalNamespace.ObjectName))
            {
                namespaceList.Add(formalNamespace.ObjectName);
                formalNamespace = FormalNamespace.Parse(formalNamespace.RootNamespace);
            }

            // After reversing, the outermost name comes first, so the first name fills ServerURL,
            // the second SiteURL, and so on.
            namespaceList.Reverse();

            // Names fill the five slots in order, and any name past the fifth is dropped. Loop
            // names are never empty, so each slot is filled at most once.
            foreach (var item in namespaceList)
            {
                if (objects[Constants.ObjectNames.ServerURL] == string.Empty)
                {
                    objects[Constants.ObjectNames.ServerURL] = item;
                }
                else if (objects[Constants.ObjectNames.SiteURL] == string.Empty)
                {
                    objects[Constants.ObjectNames.SiteURL] = item;
                }
                else if (objects[Constants.ObjectNames.ListTitle] == string.Empty)
                {
                    objects[Constants.ObjectNames.ListTitle] = item;
                }
                else if (objects[Constants.ObjectNames.WorkflowSettingName] == string.Empty)
                {
                    objects[Constants.ObjectNames.WorkflowSettingName] = item;
                }
                else if (objects[Constants.ObjectNames.WorkflowEventSettingName] == string.Empty)
                {
                    objects[Constants.ObjectNames.WorkflowEventSettingName] = item;
                }
            }

            // formalNamespace is now the level where the walk stopped, so RootNamespace comes from
            // the innermost parent that has no object name.
            objects[Constants.ObjectNames.RootNamespace] = formalNamespace.RootNamespace;
            objects[Constants.ObjectNames.TargetName] = typeref.Name;

            // A type named exactly "ListSetting" (case-sensitive) always gets the list setting
            // base, overriding any earlier choice.
            if (objects[Constants.ObjectNames.TargetName].Equals("ListSetting"))
            {
                baseType = BaseTypes.ListSettingItemTypeBase;
            }

            // Fallbacks apply only when nothing above chose a base. No namespace names means a
            // server item; server, site and target without a list means a list item; server and
            // target alone mean a site item; any other shape leaves baseType null.
            if (baseType == null)
            {
                if (namespaceList.Count == 0)
                {
                    baseType = BaseTypes.ServerItemTypeBase;
                    return objects;
                }

                var hasServerURL = !objects[Constants.ObjectNames.ServerURL].Equals(string.Empty);
                var hasSiteURL = !objects[Constants.ObjectNames.SiteURL].Equals(string.Empty);
                var hasListName = !objects[Constants.ObjectNames.ListTitle].Equals(string.Empty);
                var hasTargetName = !objects[Constants.ObjectNames.TargetName].Equals(string.Empty);

                // If the current item can be traced back to a site and targets a list.
                if (hasServerURL && hasSiteURL && hasTargetName && !hasListName)
                {
                    baseType = BaseTypes.ListItemTypeBase;
                    return objects;
                }

                // If the current item traces back to a site, but doesn't target a list.
                if (hasServerURL && hasTargetName && !hasSiteURL && !hasListName)
                {
                    baseType = BaseTypes.SiteItemTypeBase;
                    return objects;
                }
            }

            return objects;
        }

        /// <summary>
        /// Delegates naming to the shared ConfigHelper so system names are built the same way here
        /// as in the common SharePoint helpers.
        /// </summary>
        public static string GenerateSmartObjectSystemName(string siteUrl, string displayName)
        {
            return ConfigHelper.GenerateSmartObjectSystemName(siteUrl, displayName);
        }

        public static bool UrlValidForGetItem(string serverURL, string siteURL, out string fullURL)
        {
            // fullURL is set before the argument checks, so even callers that catch the exceptions
            // see an empty string.
            fullURL = string.Empty;
            if (string.IsNullOrEmpty(siteURL))
            {
                throw new ArgumentNullException("siteURL");
            }

            if (string.IsNullOrEmpty(serverURL))
            {
                throw new ArgumentNullException("serverURL");
            }

            Uri absoluteServerURL;

            // A "*" in either part, or a server that is not an absolute URI, skips the join
            // entirely.
            if (!serverURL.Contains("*") && Uri.TryCreate(serverURL, UriKind.Absolute, out absoluteServerURL) && absoluteServerURL != null && !siteURL.Contains("*"))
            {
                Uri relativeSiteURL;
                if (Uri.TryCreate(siteURL, UriKind.Relative, out relativeSiteURL) && relativeSiteURL != null)
                {
                    Uri absoluteSiteURL;
                    // A site path starting with "/" replaces any path in serverURL, while one
                    // without it resolves relative to the server's last segment.
                    if (Uri.TryCreate(absoluteServerURL, siteURL, out absoluteSiteURL) && absoluteSiteURL != null)
                    {
                        fullURL = Uri.UnescapeDataString(absoluteSiteURL.AbsoluteUri);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lazily yields the numeric codes of every Events member whose name matches the wildcard
        /// pattern, ignoring case. Because this is an iterator, the pattern is built only when
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<int> GetWildcardEvents(string eventName)
        {
            var wc = SourceCode.Text.RegularExpressions.Wildcard.Create(eventName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase | SourceCode.Text.RegularExpressions.WildcardOptions.CultureInvariant);
            // Enum.GetNames lists names in order of their values, so matches come out in ascending
            // code order.
            var temp = Enum.GetNames(typeof(Helper.Constants.EventNames.Events)).ToList();
            foreach (var val in temp.Where(x => wc.IsMatch(x)))
            {
                yield return (int)Enum.Parse(typeof(Helper.Constants.EventNames.Events), val);
            }
        }

        /// <summary>
        /// Builds the display name of a remote event receiver from the shared receiver name and the
        /// event. A known code shows its name, e.g. 10002 ends with " - ItemUpdated".
        /// </summary>
        public static string GetRemoteEventReceiverName(int eventType)
        {
            Helper.Constants.EventNames.Events evt;
            // The code is parsed from its numeric string, and a numeric string parses for any int.
            // An undefined code therefore still succeeds, and its ToString shows the number.
            if (Enum.TryParse<Helper.Constants.EventNames.Events>(eventType.ToString(CultureInfo.InvariantCulture), true, out evt))
            {
                return CultureInfo.InvariantCulture + Constants.EventNames.SharePointRemoteEventReceiverName + " - " + evt.ToString();
            }

            return CultureInfo.InvariantCulture + Constants.EventNames.SharePointRemoteEventReceiverName + " - " + eventType;
        }

        public static bool CompareListUri(Uri cacheUri, Uri currentSearchUri)
        {
            // The host must match exactly, and the search must have exactly one segment fewer, so
            // the cache's last segment is never compared.
            if (cacheUri.Host.Equals(currentSearchUri.Host) && currentSearchUri.Segments.Length == (cacheUri.Segments.Length - 1))
            {
                for (int i = 0; i < cacheUri.Segments.Length - 1; i++)
                {
                    // Segment text is compared without its slashes and ignoring case, so "Docs/"
                    // and "docs" are equal, and the root segment "/" compares as "" on both sides.
                    if (!currentSearchUri.Segments[i].TrimEnd('/').Equals(cacheUri.Segments[i].Trim('/'), StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the default of including inner exception messages.
        /// </summary>
        public static string HandleSmartObjectException(SmartObjectException smartObjectException)
        {
            return HandleSmartObjectException(smartObjectException, true);
        }

        public static string HandleSmartObjectException(SmartObjectException smartObjectException, bool includeInnerException)
        {
            return HandleSmartObjectException(smartObjectException, includeInnerException, false);
        }

        /// <summary>
        /// Writes two lines for each broker data entry: "Error Message: ..." and, when requested,
        /// "InnerException Message: ...". It returns an empty string when there are no broker
        /// entries.
        /// </summary>
        public static string HandleSmartObjectException(SmartObjectException smartObjectException, bool includeInnerException, bool stripOutErrorDetails)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < smartObjectException.BrokerData.Count; i++)
            {
                SmartObjectExceptionData data = (SmartObjectExceptionData)smartObjectException.BrokerData[i];
                string brokerExceptionMessage = data.Message;

                // When stripping, only the text from the "Error Details:" marker onward is kept,
                // with CRLF pairs removed. Messages without the marker are left whole.
                if (stripOutErrorDetails && brokerExceptionMessage.IndexOf("Error Details:") > -1)
                {
                    brokerExceptionMessage = brokerExceptionMessage.Substring(brokerExceptionMessage.IndexOf("Error Details:")).Replace("\r\n", "");
                }

                string brokerInnerExceptionMessage = data.InnerExceptionMessage;

                sb.AppendLine("Error Message: " + brokerExceptionMessage);

                if (includeInnerException)
                {
                    sb.AppendLine("InnerException Message: " + brokerInnerExceptionMessage);
                }
            }

            // The builder is empty only when BrokerData has no entries.
            if (sb.Length > 0)
            {
                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Formats the exception's own message and, if there is one, the message of its direct
        /// inner exception. Deeper inner exceptions are not included.
        /// </summary>
        public static string HandleSmartObjectNotFoundException(SmartObjectNotFoundException smartObjectNotFoundException)
        {
            var sb = new StringBuilder();

            string eMessage = smartObjectNotFoundException.Message;

            sb.AppendLine("Error Message: " + eMessage);

            // The first line is always appended, so the result is never empty.
            if (smartObjectNotFoundException.InnerException != null)
            {
                string innerMessage = smartObjectNotFoundException.InnerException.Message;

                sb.AppendLine("InnerException Message: " + innerMessage);
            }

            if (sb.Length > 0)
            {
                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Shared TypeRef instances for the SharePoint item kinds, which ExtractObjects hands out
        /// as base types. Every caller gets the same instance.
        /// </summary>
        public static class BaseTypes
        {
            public static readonly TypeRef SharePointItemTypeBase = new TypeRef("Item", "urn:SourceCode/SharePoint");
            public static readonly TypeRef GeneralSettingsItemTypeBase = new TypeRef("GeneralSetting", "urn:SourceCode/SharePoint");
            public static readonly TypeRef ListItemTypeBase = new TypeRef("List", "urn:SourceCode/SharePoint");
            public static readonly TypeRef ServerItemTypeBase = new TypeRef("Server", "urn:SourceCode/SharePoint");
            public static readonly TypeRef ListSettingItemTypeBase = new TypeRef("ListSetting", "urn:SourceCode/SharePoint");
            public static readonly TypeRef WorkflowSettingItemTypeBase = new TypeRef("WorkflowSetting", "urn:SourceCode/SharePoint");
            public static readonly TypeRef WorkflowEventSettingItemTypeBase = new TypeRef("WorkflowEvent", "urn:SourceCode/SharePoint");
            public static readonly TypeRef EventReceiverItemTypeBase = new TypeRef("EventReceiver", "urn:SourceCode/SharePoint");
            public static readonly TypeRef SiteItemTypeBase = new TypeRef("Site", "urn:SourceCode/SharePoint");
            public static readonly TypeRef FieldItemTypeBase = new TypeRef("Field", "urn:SourceCode/SharePoint");
            public static readonly TypeRef ConditionalStartRuleItemTypeBase = new TypeRef("ConditionalStartRule", "urn:SourceCode/SharePoint");
            /// <summary>
            /// The filter and filter group types reuse the conditional start rule's namespace, so
            /// changing that namespace moves them too.
            /// </summary>
            public static readonly TypeRef ConditionalStartRuleFilterItemTypeBase = new TypeRef("Filter", ConditionalStartRuleItemTypeBase.Namespace);
            public static readonly TypeRef ConditionalStartRuleFilterGroupItemTypeBase = new TypeRef("FilterGroup", ConditionalStartRuleItemTypeBase.Namespace);
            public static readonly TypeRef WebhookSubscriptionItemTypeBase = new TypeRef("WebhookSubscription", "urn:SourceCode/SharePoint");
        }

        /// <summary>
        /// Names shared across the SharePoint runtime service: property names, categories,
        /// environment fields, event codes and the keys used by ExtractObjects.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Holds the assembly file name as a string constant.
            /// </summary>
            public const string ClassName = "SourceCode.Runtime.Services.SharePoint.dll";

            /// <summary>
            /// Property names for SharePoint items. Nested classes group the names for event
            /// receivers, fields, list settings, shared database settings, workflow settings and
            /// sites.
            /// </summary>
            public static class Properties
            {
                public const string ID = "Id";
                public const string Title = "Title";
                public const string ListName = "ListName";
                public const string List = "List";
                public const string ListTemplate = "ListTemplate";
                public const string Site = "Site";
                public const string ConditionalStartRuleCSR = "CSR";
                public const string WorkflowSetting = "WFSetting";
                public const string CSRComponent = "CSRComponent";
                public const string CSRFilterProperty = "CSRFilterProperty";
                public const string WorkflowEventSetting = "WFEventSetting";
                public const string ListSettingId = "ListSettingId";
                public const string WorkflowSettingID = "WorkflowSettingID";
                public const string IsWebhookEvent = "IsWebhookEvent";
                public const string URL = "URL";

                public const string ListRelativeUrl = "ListRelativeUrl";
                public const string ListEntityTypeName = "ListEntityTypeName";
                public const string ListSiteRootwebUrl = "ListSiteRootwebUrl";
                public const string ListSetting = "ListSetting";
                public const string DefaultContentTypeId = "DefaultContentTypeId";
                public const string ContentTypeId = "ContentTypeId";
                public const string ListTemplateIdDocumentLibrary = "101";
                public const string DefaultContentTypeIdDocumentLibrary = "0x0101";
                public const string SharePointTypeProperty = "SharePointType";
                public const string SharePointBaseTemplateProperty = "SharePointBaseTemplate";
                public const string Type = "Type";
                public const string DocumentSetTypeValue = "DocumentSet";
                public const string ConditionalStartRule = "ConditionalStartRule";
                public const string WebhookSubscription = "WebhookSubscription";
                public class SPEventReceiver
                {
                    public const string HostID = "HostId";
                    public const string EventType = "EventType";
                    public const string SequenceNumber = "SequenceNumber";
                    public const string Synchronization = "Synchronization";
                    public const string SiteID = "SiteId";
                    public const string EventReceiverURL = "EventReceiverURL";
                }

                public class SPField
                {
                    public const string EntityPropertyName = "EntityPropertyName";
                    public const string FieldTypeAsString = "FieldTypeAsString";
                    public const string InternalName = "InternalName";
                    public const string FieldTitle = "FieldTitle";
                    public const string IsHidden = "IsHidden";
                }

                public class ListSettings
                {
                    public const string ListDisplayName = "ListDisplayName";
                    public const string CreateSmartObjects = "CreateSmartObjects";
                    public const string CreateForms = "CreateForms";
                    public const string CreateWorkflows = "CreateWorkflows";
                    public const string CreateEditForm = "CreateEditForm";
                    public const string CreateDisplayForm = "CreateDisplayForm";
                    public const string CreateStartForm = "CreateStartForm";
                    public const string FormSubmitted = "FormSubmitted";
                    public const string EventOccurred = "EventOccurred";
                    public const string Manual = "Manual";
                    public const string CategoryID = "CategoryID";
                    public const string FormResetVersion = "FormResetVersion";
                    public const string FormForSubmit = "FormForSubmit";
                    public const string StartFormURL = "StartFormURL";
                    public const string DisplayFormURL = "DisplayFormURL";
                    public const string FormPropertyAtom = "FormProperty";
                    public const string FormPropertyNew = "NewForm";
                    public const string FormPropertyEdit = "EditForm";
                    public const string FormPropertyDisplay = "DisplayForm";
                    public const string SubscriptionId = "SubscriptionId";
                }

                public class DBSettingsCommon
                {
                    public const string SiteURL = "SiteURL";
                    public const string EditFormURL = "EditFormURL";
                    public const string SmartObjectName = "SmartObjectName";
                    public const string IsDocumentLibrary = "IsDocumentLibrary";
                    public const string ListID = "ListID";
                }

                public class WorkflowSettings
                {
                    public const string WorkflowName = "WorkflowName";
                    public const string Status = "Status";
                    public const string StartType = "StartType";
                    public const string Folio = "Folio";
                }

                public class SPSite
                {
                    public const string URLType = "URLType";
                    public const string RelativePath = "RelativePath";
                    public const string RootWebURL = "RootWebURL";
                    public const string RelativeURL = "RelativeURL";
                }
            }

            /// <summary>
            /// Category names for grouping items, including the labels for lists, libraries, sites
            /// and document sets.
            /// </summary>
            public static class CategoryStructure
            {
                public const string Lists = "Lists";
                public const string Libraries = "Libraries";
                public const string Sites = "Sites";
                public const string SharePointRC = "SharePoint";
                public const string SharePoint2013 = "SharePoint 2013";
                public const string DocumentSet = "Document Set";
            }

            /// <summary>
            /// Property names of conditional start rule items, repeated in
            /// SmartObjectNames.PropertyCanonicalNames, so a change here changes those names too.
            /// </summary>
            internal static class ConditionalStartRules
            {
                internal const string LeftSourceFieldBeforeProperty = "LeftSourceFieldBeforeProperty";
                internal const string RightSourceFieldBeforeProperty = "RightSourceFieldBeforeProperty";
                internal const string LeftSourceFieldSmartObjectPropertyType = "LeftSourceFieldSmartObjectPropertyType";
                internal const string LeftSourceFieldTypeAsString = "LeftSourceFieldTypeAsString";
                internal const string RightSourceFieldSmartObjectPropertyType = "RightSourceFieldSmartObjectPropertyType";
                internal const string RightSourceFieldTypeAsString = "RightSourceFieldTypeAsString";
                internal const string RightSourceFieldInternalName = "RightSourceFieldInternalName";
                internal const string RightSourceFieldTitle = "RightSourceFieldTitle";
                internal const string RightValue = "RightValue";
                internal const string RightKey = "RightKey";
                internal const string Operator = "Operator";
                internal const string LogicalOperator = "LogicalOperator";
                internal const string LeftKey = "LeftKey";
                internal const string LeftValue = "LeftValue";
                internal const string LeftSourceFieldInternalName = "LeftSourceFieldInternalName";
                internal const string LeftSourceFieldFieldTitle = "LeftSourceFieldFieldTitle";
                internal const string RightSourceFieldFieldTitle = "RightSourceFieldFieldTitle";
                internal const string LeftSourceFieldTitle = "LeftSourceFieldTitle";
                internal const string Name = "Name";
                internal const string EventType = "EventType";
                internal const string Filter = "Filter";
                internal const string StartIndex = "StartIndex";
                internal const string StopIndex = "StopIndex";
            }

            /// <summary>
            /// Field names and field types for the environment settings queries. The web service
            /// field name and field type hold the same text.
            /// </summary>
            public static class EnvironmentFieldReferences
            {
                public const string SmartFormsRuntimeURLSSLFieldName = "SmartForms Runtime 1 SSL";
                public const string SmartFormsRuntimeURLFieldName = "SmartForms Runtime 1";
                public const string SmartFormsRuntimeFieldType = "SmartForms Runtime URL";

                public const string WebServiceRuntimeFieldName = "Web Service URL";
                public const string WebServiceUrlFieldType = "Web Service URL";
            }

            public static class EventNames
            {
                /// <summary>
                /// Prefix of every name built by GetRemoteEventReceiverName.
                /// </summary>
                public const string SharePointRemoteEventReceiverName = "CALRELIO Event Receiver";
                /// <summary>
                /// Event codes matched by name in GetWildcardEvents and resolved by number in
                /// GetRemoteEventReceiverName. The names are matched as text, so renaming a member
                /// changes which wildcards select it.
                /// </summary>
                public enum Events
                {
                    ItemAdded = 10001,

                    ItemUpdated = 10002,

                    ItemDeleted = 10003,

                    ItemCheckedIn = 10004,

                    ItemCheckedOut = 10005,

                    ItemUncheckedOut = 10006,

                    ItemAttachmentAdded = 10007,
                }
            }

            /// <summary>
            /// Keys of the dictionary ExtractObjects returns. BaseType is not among the keys
            /// ExtractObjects fills.
            /// </summary>
            public static class ObjectNames
            {
                public const string ServerURL = "ServerURL";
                public const string SiteURL = "SiteURL";
                public const string ListTitle = "ListTitle";
                public const string RootNamespace = "RootNamespace";
                public const string TargetName = "TargetName";
                public const string BaseType = "BaseType";
                public const string WorkflowSettingName = "WorkflowSettingName";
                public const string WorkflowEventSettingName = "WorkflowEventSettingName";
            }

            /// <summary>
            /// Names of SmartObjects used by the integration. Inside Helper, a bare
            /// SmartObjectNames refers to the sibling class below, not to this one.
            /// </summary>
            internal static class SmartObjectNames
            {
                internal const string SharePointIntegationHelper = "SharePoint_Integration_Workflow_Helper_Methods";
                internal const string SharePointIntegationSettings = "SharePointIntegrationSetting_SharePoint_Integration";
                internal const string SharePointIntegationWorkflow = "SharePoint_Integration_Workflow";
                internal const string SharePointIntegationWorkflowEvent = "SharePointIntegrationWorkflowEvent_SharePoint_Integration";
                internal const string SharePointIntegationPndMethods = "SharePoint_Package_and_Deployment_Methods";
                internal const string ManagementListDisplay = "Management_List";
                internal const string ManagementSiteDisplay = "Management_Site";
                internal const string ManagementEventDisplay = "Management_Event";
                internal const string ManagementLibraryDisplay = "Management_Library";
            }
        }

        /// <summary>
        /// The names the conditional start rule items are kept under: their type name, the items
        /// namespace, the namespace atoms of their parents and the canonical names of their
        /// properties.
        /// </summary>
        internal static class SmartObjectNames
        {
            /// <summary>
            /// Each name here points to a Constants value, so the two can never differ.
            /// </summary>
            internal const string CSR = Constants.Properties.ConditionalStartRuleCSR;
            internal const string ItemsNamespace = "urn:SourceCode/SharePoint/Items";
            internal const string NamespaceAtomWFSetting = Constants.Properties.WorkflowSetting;
            internal const string NamespaceAtomWFEventSetting = Constants.Properties.WorkflowEventSetting;
            internal const string NamespaceAtomConditionalStartRule = Constants.Properties.ConditionalStartRule;
            internal const string NamespaceAtomCSRFilterProperty = Constants.Properties.CSRFilterProperty;

            /// <summary>
            /// Canonical property names of conditional start rule items, each an alias of the
            /// matching Constants.ConditionalStartRules value.
            /// </summary>
            internal static class PropertyCanonicalNames
            {
                internal const string Name = Constants.ConditionalStartRules.Name;
                internal const string EventType = Constants.ConditionalStartRules.EventType;
                internal const string Operator = Constants.ConditionalStartRules.Operator;
                internal const string LogicalOperator = Constants.ConditionalStartRules.LogicalOperator;
                internal const string StartIndex = Constants.ConditionalStartRules.StartIndex;
                internal const string StopIndex = Constants.ConditionalStartRules.StopIndex;
                internal const string LeftKey = Constants.ConditionalStartRules.LeftKey;
                internal const string LeftValue = Constants.ConditionalStartRules.LeftValue;
                internal const string LeftSourceFieldBeforeProperty = Constants.ConditionalStartRules.LeftSourceFieldBeforeProperty;
                internal const string LeftSourceFieldFieldTitle = Constants.ConditionalStartRules.LeftSourceFieldFieldTitle;
                internal const string LeftSourceFieldInternalName = Constants.ConditionalStartRules.LeftSourceFieldInternalName;
                internal const string LeftSourceFieldSmartObjectPropertyType = Constants.ConditionalStartRules.LeftSourceFieldSmartObjectPropertyType;
                internal const string LeftSourceFieldTitle = Constants.ConditionalStartRules.LeftSourceFieldTitle;
                internal const string LeftSourceFieldTypeAsString = Constants.ConditionalStartRules.LeftSourceFieldTypeAsString;
                internal const string RightKey = Constants.ConditionalStartRules.RightKey;
                internal const string RightValue = Constants.ConditionalStartRules.RightValue;
                internal const string RightSourceFieldBeforeProperty = Constants.ConditionalStartRules.RightSourceFieldBeforeProperty;
                internal const string RightSourceFieldFieldTitle = Constants.ConditionalStartRules.RightSourceFieldFieldTitle;
                internal const string RightSourceFieldInternalName = Constants.ConditionalStartRules.RightSourceFieldInternalName;
                internal const string RightSourceFieldSmartObjectPropertyType = Constants.ConditionalStartRules.RightSourceFieldSmartObjectPropertyType;
                internal const string RightSourceFieldTitle = Constants.ConditionalStartRules.RightSourceFieldTitle;
                internal const string RightSourceFieldTypeAsString = Constants.ConditionalStartRules.RightSourceFieldTypeAsString;
            }
        }
    }
}
