/*
 * Turns item references into a JSON payload and into a JSON schema property, both built on the
 * x-k2-metadata dictionary from BuildExtensionData. ToJson keys each reference by its name. Each
 * entry holds the metadata, one object per item keyed by item id, and xmlContent.
 * BuildItemReferencesProperty mirrors that layout as an internal object schema, with per-item
 * properties from ToJsonProperty. ToJson also writes generated ids back onto items that had none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Models;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>
    /// Defines extensions for <see cref="T:System.Collections.Generic.IEnumerable`1" /> objects of type <see cref="T:SourceCode.Web.Api.Workflow.Models.ItemReference" />.
    /// </summary>
    internal static class ItemReferencesExtensions
    {
        /// <summary>
        /// Converts this object into its equivalent <see cref="T:Newtonsoft.Json.Linq.JObject" /> representation.
        /// </summary>
        /// <param name="itemReferences">This object.</param>
        /// <param name="dataContext">The <see cref="T:SourceCode.Web.Api.Workflow.DataContext.IWorkflowDataContext" /> of the request.</param>
        /// <returns>The <see cref="T:Newtonsoft.Json.Linq.JObject" /> representation of this object.</returns>
        internal static JObject ToJson(this IEnumerable<ItemReference> itemReferences,
            IWorkflowDataContext dataContext)
        {
            // The context must be non-null even when there are no references, because this check
            // runs before the empty-input return.
            Requires.NotNull(dataContext, nameof(dataContext));

            var result = new JObject();

            // Null or empty input yields an empty object, never null.
            if (itemReferences == null || !itemReferences.Any())
                return result;

            // i is the 1-based position of the reference and serves as the fallback item key. It
            // advances once per reference, not per item: the first id-less item of the second
            // reference gets "2".
            var i = 1;
            foreach (var itemReference in itemReferences)
            {
                var itemRef = new JObject();
                // BuildExtensionData throws for a null reference. It also dereferences
                // Settings.Method and its ObjectTypes, so those must be set.
                var extensionData = BuildExtensionData(itemReference);
                // inject properties into root
                itemRef.Add("x-k2-metadata", JToken.FromObject(extensionData["x-k2-metadata"]));

                // A reference without items gets only its metadata, with no xmlContent entry.
                if (itemReference.Items?.Items != null)
                {
                    foreach (var item in itemReference.Items?.Items)
                    {
                        var itemObj = new JObject();
                        // Property names become keys in the item object. JObject.Add throws on a
                        // duplicate name, including one named "Parameters".
                        foreach (var itemProperty in item.ItemProperties)
                            itemObj.Add(new JProperty(itemProperty.Property.Name, itemProperty.Property.Value));

                        itemObj.Add(new JProperty("Parameters", item.ItemParameters ?? string.Empty));

                        if (string.IsNullOrWhiteSpace(item.Id))
                        {
                            // The generated key is stored on the item model itself, so later
                            // readers of item.Id see it too.
                            item.Id = i.ToString();
                            if (itemRef.Property(item.Id) != null)
                                item.Id = Guid.NewGuid().ToString();
                        }

                        // The first item without an Id in a reference gets the reference's key and
                        // later ones get a unique key; items whose own Id is already used are
                        // dropped without error.
                        if (itemRef.Property(item.Id) == null)
                            itemRef.Add(new JProperty(item.Id, JToken.FromObject(itemObj)));
                    }

                    itemRef.Add("xmlContent", itemReference.XmlContent);
                }

                // References are keyed by Name. Two references with the same name make JObject.Add
                // throw.
                result.Add(itemReference.Name, JToken.FromObject(itemRef));
                i++;
            }

            return result;
        }

        /// <summary>
        /// Builds a <see cref="T:NJsonSchema.JsonProperty" /> from an <see cref="T:System.Collections.Generic.IEnumerable`1"/> of type <see cref="T:SourceCode.Web.Api.Workflow.Models.ItemReference" />.
        /// </summary>
        /// <param name="itemReferences">This object.</param>
        /// <returns>The <see cref="T:NJsonSchema.JsonProperty" />.</returns>
        internal static JsonProperty BuildItemReferencesProperty(this IEnumerable<ItemReference> itemReferences)
        {
            // The root is an object-typed schema property with internal visibility. It is returned
            // empty for null or empty input.
            var result = FlowExtensions.BuildProperty(JsonObjectType.Object, VisibilityType.Internal);

            if (itemReferences == null || !itemReferences.Any())
                return result;

            foreach (var itemReference in itemReferences)
            {
                // Each reference becomes an object schema carrying the same metadata dictionary
                // that ToJson emits.
                var jsonProperty = new JsonProperty
                {
                    ExtensionData = itemReference.BuildExtensionData(),
                    Type = JsonObjectType.Object
                };

                if (itemReference.Items?.Items != null)
                    foreach (var item in itemReference.Items?.Items)
                    {
                        // Items are keyed by item.Id as it stands. This method does not fill
                        // missing ids the way ToJson does, and items whose schema comes back null
                        // are left out.
                        var flowNameGenerator = new ItemReferenceFlowNameGenerator(itemReference, item);
                        var jProp = item.ToJsonProperty(flowNameGenerator);
                        if (jProp != null)
                            jsonProperty.Properties.Add(item.Id, jProp);
                    }

                // xmlContent goes into the reference's extension data as a string schema. It is
                // added even when there are no items, unlike in ToJson.
                jsonProperty.ExtensionData.Add("xmlContent", FlowExtensions.BuildProperty(JsonObjectType.String));
                result.Properties.Add(itemReference.Name, jsonProperty);
            }

            return result;
        }

        /// <summary>
        /// Builds a <see cref="T:System.Collections.Generic.IDictionary`2"/> of type <see cref="T:System.String" />, <see cref="T:System.Object" /> from this <see cref="T:SourceCode.Web.Api.Workflow.Models.ItemReference" />.
        /// </summary>
        /// <param name="itemReference">This object.</param>
        /// <returns>The <see cref="T:System.Collections.Generic.IDictionary`2"/> of type <see cref="T:System.String" />, <see cref="T:System.Object" />.</returns>
        internal static IDictionary<string, object> BuildExtensionData(this ItemReference itemReference)
        {
            Requires.NotNull(itemReference, nameof(itemReference));

            // The nested shape is x-k2-metadata with name, display name, type, primary,
            // settings.method and definition. objectTypes becomes a list of one-key dictionaries
            // holding each type's string form.
            var result = new Dictionary<string, object>
            {
                {
                    "x-k2-metadata",
                    new Dictionary<string, object>
                    {
                        {"systemName", itemReference.Name},
                        {"displayName", itemReference.DisplayName},
                        {"type", itemReference.Type},
                        {"primary", itemReference.Primary},
                        {
                            "settings",
                            new Dictionary<string, object>
                            {
                                {
                                    "method",
                                    new Dictionary<string, object>
                                    {
                                        {"objectName", itemReference.Settings.Method.ObjectName},
                                        {
                                            "objectTypes",
                                            itemReference.Settings.Method.ObjectTypes.Select(
                                                    itemReferenceSettingsMethodType =>
                                                        new Dictionary<string, object>
                                                        {
                                                            {
                                                                "type",
                                                                itemReferenceSettingsMethodType.Type.ToString()
                                                            }
                                                        })
                                                .ToList()
                                        },
                                        {"methodName", itemReference.Settings.Method.MethodName},
                                        {"methodType", itemReference.Settings.Method.MethodType}
                                    }
                                }
                            }
                        },
                        {"definition", itemReference.Definition}
                    }
                }
            };

            new JsonProperty().ExtensionData = result;
            // A new dictionary is built on each call, so adding keys to it, as at the xmlContent
            // step, affects only that caller's copy.
            return result;
        }
    }
}
