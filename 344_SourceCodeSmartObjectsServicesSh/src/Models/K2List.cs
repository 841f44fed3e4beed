/*
 * Builds list models from SharePoint JSON replies and answers questions about their content types
 * and fields. Both CreateNew overloads walk each key of a list object, turning ParentWeb,
 * RootFolder, ContentTypes and Fields into typed children and storing every other key as a string
 * property. CreateLists feeds each element of a results array through the JObject overload. The
 * static helpers read those children: GetDefaultContentType pairs the first
 * RootFolder.ContentTypeOrder entry with a content type Id, and GetValidK2ListFields combines that
 * default with GetValidK2ContentTypes to align field flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class K2List : K2Object, IK2List
    {
        /// <summary>
        /// Starts both sets empty so the factories can add to them directly, and a list built with
        /// no ContentTypes or Fields key still enumerates as empty.
        /// </summary>
        public K2List()
        {
            ContentTypes = new HashSet<K2ContentType>();
            Fields = new HashSet<K2Field>();
        }

        [JsonProperty]
        public HashSet<K2ContentType> ContentTypes { get; set; }

        [JsonProperty]
        public HashSet<K2Field> Fields { get; private set; }

        [JsonProperty]
        public K2Web ParentWeb { get; set; }

        /// <summary>
        /// Its ContentTypeOrder is what GetDefaultContentType reads, and only the first entry is
        /// used.
        /// </summary>
        [JsonProperty]
        public K2RootFolder RootFolder { get; set; }

        #region Helpers

        /// <summary>
        /// Reads an already-parsed list object, such as one element of a results array. Values
        /// under other keys are stored with ToString, so a nested object ends up as its JSON text
        /// rather than a typed child. A null from either collection factory is treated as an empty
        /// sequence.
        /// </summary>
        public static K2List CreateNew(JObject jObject)
        {
            var list = new K2List();

            foreach (var pair in jObject)
                switch (pair.Key)
                {
                    case "ParentWeb":
                        list.ParentWeb = K2Web.CreateNew(pair.Value as JObject);
                        break;

                    case "RootFolder":
                        list.RootFolder = K2RootFolder.CreateNew(pair.Value as JObject);
                        break;

                    case "ContentTypes":
                        foreach (var ct in K2ContentType.CreateK2ContentTypes(pair.Value as JObject) ?? Enumerable.Empty<K2ContentType>())
                            list.ContentTypes.Add(ct);
                        break;

                    case "Fields":
                        foreach (var field in K2Field.CreateK2FieldsFromJson(pair.Value as JObject) ?? Enumerable.Empty<K2Field>())
                            list.Fields.Add(field);
                        break;

                    default:
                        list.SetProperty(pair.Key, pair.Value.ToString());
                        break;
                }

            return list;
        }

        /// <summary>
        /// Same dispatch as the JObject overload, but for a raw reply string: ParseJson keeps dates
        /// as plain strings, and the list object is read from under the top-level "d" key.
        /// </summary>
        public static K2List CreateNew(string jsonString)
        {
            var list = new K2List();
            var jObject = ParseJson(jsonString);
            foreach (var pair in jObject["d"].Value<JObject>())
                switch (pair.Key)
                {
                    case "ParentWeb":
                        list.ParentWeb = K2Web.CreateNew(pair.Value as JObject);
                        break;
                    case "RootFolder":
                        list.RootFolder = K2RootFolder.CreateNew(pair.Value as JObject);
                        break;
                    case "ContentTypes":
                        foreach (var ct in K2ContentType.CreateK2ContentTypes(pair.Value as JObject) ?? Enumerable.Empty<K2ContentType>())
                            list.ContentTypes.Add(ct);
                        break;
                    case "Fields":
                        foreach (var field in K2Field.CreateK2FieldsFromJson(pair.Value as JObject) ?? Enumerable.Empty<K2Field>())
                            list.Fields.Add(field);
                        break;
                    default:
                        list.SetProperty(pair.Key, pair.Value.ToString());
                        break;
                }

            return list;
        }


        /// <summary>
        /// Expects the results array at the top level of the string, with no "d" wrapper, unlike
        /// the single-list overload; lists come back in array order.
        /// </summary>
        public static IList<K2List> CreateLists(string listsJson)
        {
            var lists = ParseJson(listsJson);
            var rtnLists = new List<K2List>();

            //Retrieve the results
            var results = lists["results"].Value<JArray>();

            //Go through each list
            foreach (var jToken in results)
            {
                var list = jToken as JObject;

                rtnLists.Add(CreateNew(list));
            }

            return rtnLists;
        }

        /// <summary>
        /// Returns the List's default content type
        /// </summary>
        /// <param name="k2List"></param>
        /// <returns></returns>
        public static IK2ContentType GetDefaultContentType(IK2List k2List)
        {
            // A missing or empty content type set or order is reported as ArgumentNullException
            // even when the argument itself is not null.
            if (k2List.ContentTypes == null || 
                k2List.ContentTypes.Any() == false || 
                k2List.RootFolder == null || 
                k2List.RootFolder.ContentTypeOrder == null || 
                k2List.RootFolder.ContentTypeOrder.Any() == false)
            {
                throw new ArgumentNullException(nameof(k2List));
            }

            var defaultContentTypeId = k2List.RootFolder.ContentTypeOrder.First();

            foreach (var k2ContentType in k2List.ContentTypes)
            {
                // Compares the first order entry to each Id with ordinal, case-sensitive equality;
                // for an order of [B, A] and content types with Ids A and B, the one with Id B is
                // returned. GetProperty throws when a content type has no Id.
                if (defaultContentTypeId.Equals(k2ContentType.GetProperty<string>("Id")))
                {
                    return k2ContentType;
                }
            }

            // Reached when no content type carries the first order entry as its Id.
            throw new ArgumentException(nameof(k2List));
        }

        /// <summary>
        /// Will return true if a list contains atleast one additional content type other then the default one
        /// </summary>
        /// <param name="k2List"></param>
        /// <returns></returns>
        public static bool ListContainsAdditionalContentTypes(IK2List k2List)
        {
            if (k2List.ContentTypes == null || k2List.ContentTypes.Any() == false)
            {
                throw new ArgumentNullException(nameof(k2List));
            }

            // Only a flag, so several content types whose Id starts with 0x0120 still reduce the
            // count by just one.
            var containsSystemCt = false;

            foreach (var k2ContentType in k2List.ContentTypes)
            {
                if (k2ContentType.GetProperty<string>(SharePointField.Id).StartsWith("0x0120"))
                {
                    containsSystemCt = true;
                }
            }

            var k2ListContentTypesCount = k2List.ContentTypes.Count;
            if (containsSystemCt)
            {
                k2ListContentTypesCount--;
            }

            // Example: three content types, one with an Id starting 0x0120, leave a count of 2 and
            // give true; two content types with one such Id leave 1 and give false.
            return k2ListContentTypesCount > 1;
        }

        /// <summary>
        /// Check if a list supports the generation of forms
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsFormsGenerationSupported(IK2List list , out string invalidContentTypes)
        {
            // Each valid content type counts as invalid when it has no field that is visible,
            // writable and not named Attachments or ContentType.
            var validContentTypes = GetValidK2ContentTypes(list);
            var listOfNameFieldsCount = new List<string>();
            foreach (var contentType in validContentTypes)
            {
                // The projections only carry Hidden, ReadOnlyField and InternalName beside each
                // field; GetProperty throws if a field lacks any of them, and the name checks are
                // case-sensitive.
                if (contentType.Fields.Select(k2Field => new { k2Field, hidden = k2Field.GetProperty<bool>(SharePointField.Hidden) })
                        .Select(@t => new { @t, readOnly = @t.k2Field.GetProperty<bool>(SharePointField.ReadOnlyField) })
                        .Select(@t => new { @t, internalName = @t.t.k2Field.GetProperty<string>(SharePointField.InternalName) })
                        .Where(@t => @t.t.t.hidden == false && @t.t.readOnly == false && @t.internalName.Equals("Attachments") == false && @t.internalName.Equals("ContentType") == false)
                        .Select(@t => @t.t.t.k2Field).ToList().Any() == false)
                {
                    // The content type name is what gets reported.
                    var nameFieldInternalName = contentType.GetProperty<string>(SharePointContentType.Name);    
                    listOfNameFieldsCount.Add(nameFieldInternalName);
                }
            }
            // Joined with commas and no spaces; empty when every valid content type has an
            // editable field.
            invalidContentTypes = string.Join(",", listOfNameFieldsCount);
            // Two valid types with one invalid give 2 != 1, so true; no valid types at all give 0
            // != 0, so false.
            return validContentTypes.Count() != listOfNameFieldsCount.Count;
        }

        /// <summary>
        /// Returns all content types that appear on the menu
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IList<K2ContentType> GetValidK2ContentTypes(IK2List list)
        {
            var contentTypeValidator = new ValidFolderContentTypeMask(new List<ContentTypeExclusionMaskItem> { ContentTypeExclusionMaskItem.FolderContentType });
            return contentTypeValidator.GetValidK2ContentTypes(list);
        }

        /// <summary>
        /// Returns the fields that appear on the menu
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IList<K2Field> GetValidK2ListFields(IK2List list)
        {
            // GetDefaultContentType throws when the list lacks content types or a content type
            // order, so this method throws then too.
            var defaultContentType = GetDefaultContentType(list);
            var contentTypes = GetValidK2ContentTypes(list);

            var tempList = new List<K2Field>();

            // Flags are aligned only when at most one valid content type exists; with two or more,
            // the list fields are returned as they are in a new list.
            if (defaultContentType != null && contentTypes.Count() < 2)
            {
                foreach (var listField in list.Fields)
                {
                    var newField = listField;

                    // Read-only fields are passed through without looking at the default content
                    // type.
                    if (listField.GetProperty<bool>("ReadOnlyField"))
                    {
                        tempList.Add(newField);
                        continue;
                    }

                    foreach (var ctField in defaultContentType.Fields)
                    {
                        var ctObject = (IK2Object)ctField;
                        var defaultFieldInternalName = ctObject.GetProperty<string>("InternalName");
                        var defaultFieldRequired = ctObject.GetProperty<bool>("Required");
                        var defaultFieldHidden = ctObject.GetProperty<bool>("Hidden");

                        // Matched by InternalName ignoring case; the first match copies its
                        // Required and Hidden values onto the list field and ends the search, and
                        // a field with no match is added unchanged.
                        if (listField.GetProperty<string>("InternalName").Equals(defaultFieldInternalName, StringComparison.OrdinalIgnoreCase))
                        {
                            if (newField.GetProperty<bool>("Required") != defaultFieldRequired)
                            {
                                newField.SetProperty("Required", defaultFieldRequired);
                            }
                            if (newField.GetProperty<bool>("Hidden") != defaultFieldHidden)
                            {
                                newField.SetProperty("Hidden", defaultFieldHidden);
                            }

                            break;
                        }
                    }

                    tempList.Add(newField);
                }

                return tempList;
            }

            return list.Fields.ToList();
        }

        public static bool IsDocumentLibraryType(IK2List list)
        {
            // Prefix check on the BaseType text, so any value beginning with those three
            // characters counts; GetProperty throws when the list has no BaseType.
            if (list.GetProperty<string>(Constants.SharePointList.BaseType).StartsWith("101"))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
