using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using AutoMapper;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Management.Tools;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Resources;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    public static class Common
    {
        /// <summary>
        /// Extracts item references from a xml field value or any other xml body
        /// </summary>
        /// <param name="value">XmlField Body</param>
        /// <returns><see cref="IEnumerable{ItemReference}"/>if any item reference found is not null; otherwise, <see langword="null"/>.</returns>
        internal static IEnumerable<ItemReference> ExtractItemReferences(string value)
        {
            try
            {
                // The query is materialised with ToList, so parse errors surface here and are
                // wrapped rather than escaping later during enumeration.
                return string.IsNullOrWhiteSpace(value)
                           ? null
                           : (from ir in XDocument.Parse(value).Descendants(XName.Get("itemReference"))
                              select ExtractItemReference(ir.ToString())).ToList();
            }
            catch (System.Xml.XmlException ex)
            {
                // Malformed XML is reported as a parse error. Anything else, such as a failure
                // building one reference, becomes a 500.
                throw new ApiException(HttpResponses.XmlParseException, ex);
            }
            catch (Exception e)
            {
                throw new ApiException(
                    HttpResponses.ItemReferencesUnableToProcessItemReference, HttpStatusCode.InternalServerError, e);
            }
        }

        /// <summary>
        /// Extracts item reference from a xml field value or any other xml body.
        /// <para> When <paramref name="value"/> is null or an invalid ManagementSO <b>itemReference</b> element then, null is returned </para>
        /// </summary>
        /// <param name="value">XmlField Body</param>
        /// <returns><see cref="ItemReference"/>if item reference found is not null; otherwise, <see langword="null"/>.</returns>
        internal static ItemReference ExtractItemReference(string value)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }

                // Get root element for itemReference, this would be single xml peace of itemReference for one node in XmlField body,
                // thus we need to call this method again and again to get all item references
                XElement itemRefEl = XDocument.Parse(value).XPathSelectElement("itemReference");
                if (itemRefEl == null)
                {
                    return null;
                }

                ItemReference itemRef = new ItemReference
                {
                    Name = itemRefEl.Attribute("name")?.Value,
                    DisplayName = itemRefEl.Attribute("displayName")?.Value,
                    Type = itemRefEl.Attribute("type")?.Value,
                    Primary = itemRefEl.Attribute("primary")?.Value.ToNullable<bool>(),

                    Settings = new ItemReferenceSettings
                    {
                        Method = new ItemReferenceSettingsMethod
                        {
                            ObjectName =
                                itemRefEl.XPathSelectElement("settings/method/objectName")?.Value,
                            ObjectTypes =
                                itemRefEl.XPathSelectElements("settings/method/objectTypes/type")
                                    .Select(t => new ItemReferenceSettingsMethodType { Type = t.Value }),
                            MethodName =
                                itemRefEl.XPathSelectElement("settings/method/methodName")?.Value,
                            MethodType =
                                itemRefEl.XPathSelectElement("settings/method/methodType")?.Value
                        }
                    },

                    Items = new ItemReferenceItems
                    {
                        LastId = itemRefEl.XPathSelectElement("items")?.Attribute("lastId")?.Value
                    },

                    XmlContent = itemRefEl.ToString()
                };

                itemRef.Items.Items = new List<ItemReferenceItem>();
                foreach (XElement item in itemRefEl.XPathSelectElements("items/item"))
                {
                    itemRef.Items.Items.Add(new ItemReferenceItem
                    {
                        Id = item.Attribute("id")?.Value,
                        ItemProperties = (item.XPathSelectElements("properties/property").Select(p => new ItemReferenceItemProperties
                        {
                            Property = new ItemReferenceProperty
                            {
                                Name = p.Attribute("name")?.Value,
                                Value = p.Value
                            }
                        })),
                        ItemParameters = item.XPathSelectElement("parameters")?.Value,
                    });
                }

                XElement definition = itemRefEl.XPathSelectElement("definition");
                // A definition element is kept only when its text content is non-blank; an empty
                // or whitespace-only element leaves Definition unset.
                if (!string.IsNullOrWhiteSpace(definition?.Value))
                {
                    itemRef.Definition = definition.ToString();
                }

                return itemRef;
            }
            catch (System.Xml.XmlException xmlEx)
            {
                throw new ApiException(
                    HttpResponses.XmlParseException, xmlEx);
            }
            catch (Exception e)
            {
                throw new ApiException(
                    HttpResponses.ItemReferencesUnableToProcessItemReference, HttpStatusCode.InternalServerError, e);
            }
        }

        /// <summary>
        /// Updates the xml field item references.
        /// </summary>
        /// <param name="src">Source.</param>
        /// <param name="dest">Destination.</param>
        public static void UpdateXmlFieldItemReferences(IXmlFieldsItemReferencesDataFields src, IProcessInstance dest)
        {
            if (src.XmlFields == null || dest.XmlFields == null || src.ItemReferences == null)
            {
                return;
            }

            // Map out XmlFields to Item References
            List<ItemReference> fromXmlFields = Mapper.Map<List<UserDefinedXmlField>, List<ItemReference>>(src.XmlFields);

            // Add Item References from src.XmlFields to list of item references extracted from XmlField Value, this would give us all the parallel outgoing references
            List<ItemReference> parallelReferences = new List<ItemReference>();
            foreach (var item in ToItemReferences(src.ItemReferences).Select(itemRef => ExtractItemReferences(itemRef.XmlContent)).Where(ir => ir != null))
            {
                parallelReferences.AddRange(item);
            }

            // The first merge folds the references embedded in each JSON xmlContent under the
            // JSON-supplied ones. The second merge folds that result into the references mapped
            // from the source XmlFields. The order sets which side's items win.
            List<ItemReference> missingRef = MergeItemReferencesWithPriority(parallelReferences.ToList(), ToItemReferences(src.ItemReferences));

            // Merge then out to all the XmlFields
            ConvertIEnumerableIItemReferenceToIXmlFields(
                MergeItemReferencesWithPriority(fromXmlFields, missingRef), dest.XmlFields);
        }
        /// <summary>
        /// Runs the same two-step merge as UpdateXmlFieldItemReferences for one XmlField body, then
        /// writes each merged reference back into that body in turn. The body is re-parsed once per
        /// reference.
        /// </summary>
        internal static string MergeItemReferencesWithPriority(string xmlFieldBody, List<ItemReference> itemReferences)
        {
            // Null comes back for a blank body. MergeItemReferencesWithPriority treats null as an
            // empty list.
            List<ItemReference> fromXmlFieldBody = ExtractItemReferences(xmlFieldBody)?.ToList();

            List<ItemReference> parallelReferences = new List<ItemReference>();
            foreach (var item in itemReferences.Select(item => ExtractItemReferences(item.XmlContent)).Where(ir => ir != null))
            {
                parallelReferences.AddRange(item);
            }

            List<ItemReference> missingRef = MergeItemReferencesWithPriority(parallelReferences, itemReferences);

            // Aggregate threads the XML string through UpdateXmlWithItemReferences, so each
            // reference sees the edits made by the ones before it.
            return MergeItemReferencesWithPriority(fromXmlFieldBody, missingRef)
                .Aggregate(xmlFieldBody, UpdateXmlWithItemReferences);
        }

        /// <summary>
        /// Merges collection of itemr references with a priority
        /// </summary>
        /// <remarks>Priority is given to <paramref name="itemReferences"/>, if both present (i.e. <paramref name="itemReferences"/> and <paramref name="xmlFieldBodyList"/>); however, key Item sets where only <paramref name="xmlFieldBodyList"/> has information, that item propertys MUST be mixed in the <paramref name="itemReferences"/></remarks>
        /// <param name="xmlFieldBodyList">XmlField Body in the form of a <see cref="List{ItemReference}"/></param>
        /// <param name="itemReferences">Item Reference <see cref="List{ItemReference}"/> collection</param>
        /// <returns></returns>
        internal static List<ItemReference> MergeItemReferencesWithPriority(List<ItemReference> xmlFieldBodyList, List<ItemReference> itemReferences)
        {
            if (itemReferences == null) { itemReferences = new List<ItemReference>(); }
            if (xmlFieldBodyList == null) { xmlFieldBodyList = new List<ItemReference>(); }

            // all the unique sets of reference in one itemReferences collection
            List<ItemReference> allReferences = xmlFieldBodyList.Union(
                itemReferences, new ItemReferenceComparer()).ToList();

            // merge till the find all uniques key sets of items
            foreach (ItemReference itemRef in itemReferences)
            {
                // Names are matched by exact, case-sensitive equality, and only the first match is
                // updated. Since the list comes from a Union, duplicate names should already have
                // been collapsed by ItemReferenceComparer.
                var intoItem = allReferences.FirstOrDefault(f => f.Name == itemRef.Name);
                if (intoItem != null)
                {
                    // Incoming items replace the existing ones when the existing set is missing or
                    // empty, or when some existing item has no properties and some incoming item
                    // has them. The && binds tighter than ||, so the last two tests act as a
                    // single alternative.
                    if (intoItem.Items?.Items == null
                        || !intoItem.Items.Items.Any()
                        || intoItem.Items.Items.Any(i => i.ItemProperties == null)
                        && (itemRef.Items?.Items != null && itemRef.Items.Items.Any(i => i.ItemProperties != null)))
                    {
                        intoItem.Items = itemRef.Items;
                    }
                    else
                    {
                        // Properties are merged only when every item on both sides has a property
                        // list. Items are paired by Id, and the comparer decides which duplicate
                        // properties collapse; where both sides have a match, the entry from the
                        // existing item comes first in the union.
                        if (itemRef?.Items?.Items != null && !itemRef.Items.Items.Any(i => i.ItemProperties == null))
                        {
                            if (intoItem.Items?.Items != null && !intoItem.Items.Items.Any(i => i.ItemProperties == null))
                            {
                                foreach (var currentItem in intoItem.Items.Items)
                                {
                                    var keyItemProps = itemRef.Items.Items.FirstOrDefault(i => i.Id == currentItem.Id)?.ItemProperties;
                                    if (keyItemProps != null)
                                    {
                                        var unionOfProperties = currentItem.ItemProperties.Union(keyItemProps, new ItemReferencePropertiesComparer());
                                        currentItem.ItemProperties = unionOfProperties;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return allReferences.ToList();
        }
        internal static string UpdateXmlWithItemReferences(string xmlFieldValue, ItemReference itemReference)
        {
            // Do Nothing
            if (string.IsNullOrWhiteSpace(xmlFieldValue) || itemReference == null)
            {
                return xmlFieldValue;
            }
            var xDoc = XDocument.Parse(xmlFieldValue);
            // Only a root element named itemReferences is matched; a value without that root comes
            // back unchanged, so every item reference in the list is skipped for it.
            var irs = xDoc.XPathSelectElement("itemReferences");
            if (irs == null)
            {
                return xmlFieldValue;
            }

            // Locate Item reference; Note - Properties in Item Reference is used only if any on of the item within Items is present
            // This will handle priorities for first Item Reference key, and add non existing item references elsewhere
            var ir = irs.XPathSelectElement("itemReference[@name=\"" + itemReference.Name + "\"]");
            if (ir == null)
            {
                return xmlFieldValue;
            }

            // This assumes itemReference.Items and each item's ItemProperties are non-null. Every
            // reference produced by ToItemReferences or ExtractItemReference sets Items.
            foreach (ItemReferenceItem item in  itemReference.Items.Items)
            {
                // Properties are looked up within the item of the same Id; an item without an Id
                // uses the first item that has the property.
                string itemPath = string.IsNullOrWhiteSpace(item.Id) ? "items/item" : "items/item[@id=\"" + item.Id + "\"]";
                foreach (ItemReferenceItemProperties prop in item.ItemProperties)
                {
                    // If a key item or property key item is not present at all, then create it, Item of a type other that SO might not have property keys so it might cause problems but still dealing with d Item References
                    XElement existing = ir.XPathSelectElement(itemPath + "/properties/property[@name=\"" + prop?.Property?.Name + "\"]");
                    if (existing == null)
                    {
                        // CreateItemReferencesInXmlField changes ir in place within xDoc and
                        // returns the same element, so the edit shows up in the output.
                        ir = CreateItemReferencesInXmlField(ir, itemReference.Items);
                    }
                    else if (prop?.Property?.Value != null) // Update Item Reference
                    {
                        // Only the property with this name in the item is updated. A null value
                        // leaves the existing text untouched.
                        existing.SetValue(prop.Property.Value);
                    }
                }

            }

            return xDoc.ToString();
        }
        internal static XElement CreateItemReferencesInXmlField(XElement ir, ItemReferenceItems itemReferenceItems)
        {
            if (ir == null || itemReferenceItems == null)
            {
                return null;
            }

            // Creates the items element when it is absent, so the item lookups below always have a
            // parent.
            XElement items = ir.XPathSelectElement($"items");
            if (items == null)
            {
                ir.Add(new XElement("items"));
                items = ir.XPathSelectElement($"items");
            }

            // The lastId attribute is written only for a non-blank LastId. An existing attribute
            // is overwritten.
            if (items != null && !string.IsNullOrWhiteSpace(itemReferenceItems.LastId))
            {
                if (items.Attribute("lastId") == null)
                {
                    items.Add(new XAttribute("lastId", itemReferenceItems.LastId));
                }
                else
                {
                    items.Attribute("lastId").Value = itemReferenceItems.LastId;
                }
            }


            foreach (var item in itemReferenceItems.Items)
            {
                if (!string.IsNullOrWhiteSpace(item.Id))
                {
                    // The Id is compared as a quoted string. When no item has it, a new item
                    // element is appended.
                    XElement i = items.XPathSelectElement($"item[@id=\"" + item.Id + "\"]");
                    if (i == null)
                    {
                        i = new XElement("item");
                        i.Add(new XAttribute("id", item.Id));
                        items.Add(i);
                        i = ir.XPathSelectElement($"items/item" + "[@id=\"" + item.Id + "\"]");
                    }

                    // The properties lookup and the property lookups below search only within
                    // the item i.
                    XElement props = i.XPathSelectElement($"properties");
                    if (props == null)
                    {
                        i.Add(new XElement("properties"));
                        props = i.XPathSelectElement($"properties");
                    }

                    if (item.ItemProperties != null)
                    {
                        foreach (var p in item.ItemProperties)
                        {
                            XElement e = props.XPathSelectElement(
                                $"property[@name=\"{p.Property.Name}\"]");
                            if (e == null)
                            {
                                // For a null Value, the property element is created empty.
                                XElement property = new XElement("property", p.Property.Value);
                                property.Add(new XAttribute("name", p.Property.Name));

                                props.Add(property);
                            }
                            else if (p.Property.Value != null)
                            {
                                e.Value = p.Property.Value;
                            }
                        }
                    }
                }
            }

            return ir;
        }
        internal static IXmlFields ConvertIEnumerableIItemReferenceToIXmlFields(IEnumerable<ItemReference> itemReferences, IXmlFields xmlFields)
        {
            if (itemReferences == null || xmlFields == null)
            {
                return xmlFields;
            }

            foreach (IXmlField xmlField in xmlFields)
            {
                // Each field receives a fresh list copy, but the ItemReference objects are shared.
                // The merges inside then mutate them field after field.
                xmlField.Value = MergeItemReferencesWithPriority(xmlField.Value, itemReferences.ToList());
            }

            return xmlFields;
        }

        /// <summary>
        /// Converts JSON object to XmlField and/or directly to ItemReference collection.
        /// </summary>
        /// <param name="jObject">JObject – ItemReference and/or Valid XmlField JObject presentation</param>
        /// <returns>The item references found in <paramref name="jObject"/>; <see langword="null"/> when it is null or has no values.</returns>
        internal static List<ItemReference> ToItemReferences(this JObject jObject)
        {
            if (jObject == null || !jObject.HasValues)
            {
                return null;
            }

            List<ItemReference> itemRefs = new List<ItemReference>();
            // xmlContent is a reserved key holding the raw XML, so every other property is treated
            // as an item reference name.
            IEnumerable<JProperty> props = jObject.Properties().Where(s => !s.Name.Equals("xmlContent", StringComparison.InvariantCultureIgnoreCase));

            if (props.Children().Any())
            {
                foreach (var prop in props)
                {
                    var itemRef = new ItemReference
                    {
                        Name = prop.Name
                    };

                    List<ItemReferenceItem> items = new List<ItemReferenceItem>();
                    // This loop is for the keys in the item ref begins
                    foreach (var item in prop.Value.Children())
                    {
                        var ir = (JProperty)item;
                        List<ItemReferenceItemProperties> irFromJson = new List<ItemReferenceItemProperties>();
                        // A "Parameters" key, matched case-insensitively, is pulled out as
                        // ItemParameters instead of being stored as a property.
                        foreach (var p in ir.Value.Children().Where(p => !((JProperty)p).Name.Equals("Parameters", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            irFromJson.Add(new ItemReferenceItemProperties
                            {
                                Property = new ItemReferenceProperty()
                                {
                                    Name = ((JProperty)p).Name,
                                    Value = ((JValue)((JProperty)p).Value).Value?.ToString()
                                }
                            });
                        }

                        var itemRefItems = new ItemReferenceItem
                        {
                            Id = ir.Name,
                            ItemProperties = irFromJson,
                        };
                        var parametersProp = ir.Value.Children().FirstOrDefault(p => ((JProperty)p).Name.Equals("Parameters", StringComparison.InvariantCultureIgnoreCase));
                        if (parametersProp != null)
                        {
                            itemRefItems.ItemParameters = ((JProperty)parametersProp).Value?.Value<string>();
                        }

                        items.Add(itemRefItems);
                    } // This loop is for the keys in the item ref ENDS

                    itemRef.Items = new ItemReferenceItems()
                    {
                        Items = items
                    };

                    var xmlContentProp = jObject.SelectToken("xmlContent")?.Value<string>();
                    if (!string.IsNullOrWhiteSpace(xmlContentProp))
                    {
                        try
                        {
                            XDocument xDoc = XDocument.Parse(xmlContentProp);
                            // The matching itemReference element is located anywhere in
                            // xmlContent. When none has this name, the member access on null is
                            // caught and reported as a 400 parse error.
                            itemRef.XmlContent = xDoc.XPathSelectElement("//itemReference[@name='" + itemRef.Name + "']").OuterXml();
                        }
                        catch (Exception ex)
                        {
                            throw new ApiException(HttpResponses.XmlParseException, HttpStatusCode.BadRequest, ex);
                        }
                    }

                    itemRefs.Add(itemRef);
                }
            }
            else
            {
                // With no named properties, the references come only from xmlContent, with every
                // itemReference element at any depth.
                var xmlContentProp = jObject.SelectToken("xmlContent")?.Value<string>();
                if (!string.IsNullOrWhiteSpace(xmlContentProp))
                {
                    try
                    {
                        XDocument xDoc = XDocument.Parse(xmlContentProp);
                        IEnumerable<XElement> xe = xDoc.XPathSelectElements("//itemReference");

                        itemRefs.AddRange(xe.Select(elItemReference => ExtractItemReference(elItemReference.ToString())));
                    }
                    catch (Exception ex)
                    {
                        throw new ApiException(HttpResponses.XmlParseException, HttpStatusCode.BadRequest, ex);
                    }
                }
            }

            return itemRefs;
        }
        internal static bool UpdateFields(this IProcessInstance processInstance, IXmlFieldsItemReferencesDataFields instance)
        {
            if (instance == null || processInstance == null)
            {
                return false;
            }
            // Validations for DataFields
            if (instance.DataFields != null)
            {
                // Sending DataFields to a process that has none is a client error, even when the
                // JSON object is empty.
                if (processInstance.DataFields == null || processInstance.DataFields.Count == 0)
                {
                    throw new ApiException(HttpResponses.NoDataFields, HttpStatusCode.BadRequest);
                }
            }

            // Update Data Fields
            if (instance.DataFields != null && instance.DataFields.HasValues)
            {
                // Only names that exist on the process are copied, compared case-sensitively.
                // Unknown names are dropped silently.
                foreach (JProperty x in instance.DataFields.Properties().Where(@field => processInstance.DataFields.Cast<IDataField>().Any(p => p.Name.Equals(@field.Name, StringComparison.InvariantCulture))))
                {
                    // Each value must be a scalar JValue; objects or arrays throw
                    // InvalidCastException.
                    processInstance.DataFields[x.Name].Value = ((JValue)x.Value).Value;
                }
            }

            // Validations for Xml Fields and Item References
            if (instance.XmlFields != null || instance.ItemReferences != null)
            {
                // Validations
                if (processInstance?.XmlFields == null)
                {
                    throw new ApiException(HttpResponses.ItemReferenceNoXmlFields, HttpStatusCode.BadRequest);
                }
            }

            // Update Xml Field and Items Roles
            if (processInstance.XmlFields == null)
            {
                return true;
            }

            foreach (IXmlField destXmlField in processInstance.XmlFields)
            {
                // The request XmlField is matched to the process field by name, ignoring case.
                string xmlFieldValueUpdated = instance.XmlFields?.FirstOrDefault(x => x.Name.Equals(destXmlField.Name, StringComparison.OrdinalIgnoreCase))?.Value;

                // Handle ItemReferences XmlField separately
                if (destXmlField.Name.Equals("ItemReferences", StringComparison.OrdinalIgnoreCase))
                {
                    // All itemrefs in Xml field
                    List<ItemReference> itemRefsInsideXmlField = ExtractItemReferences(xmlFieldValueUpdated)?.ToList();
                    if (itemRefsInsideXmlField == null)
                    {
                        itemRefsInsideXmlField = new List<ItemReference>();
                    }

                    // Get the Json object presentation of the item references
                    List<ItemReference> itemRefs = instance.ItemReferences?.ToItemReferences();
                    List<ItemReference> parallelReferences = new List<ItemReference>();
                    if (itemRefs != null)
                    {
                        foreach (var item in itemRefs.Select(item => ExtractItemReferences(item.XmlContent)).Where(ir => ir != null))
                        {
                            parallelReferences.AddRange(item);
                        }
                    }

                    // Find and add missing reference
                    List<ItemReference> missingRef = MergeItemReferencesWithPriority(parallelReferences.ToList(), itemRefs);

                    // Merge item references having priority
                    List<ItemReference> mergedRef = MergeItemReferencesWithPriority(itemRefsInsideXmlField, missingRef);
                    // The merged result is applied to the process's existing value, not to the
                    // request body. When that value is blank or has no itemReferences root, it
                    // stays unchanged.
                    destXmlField.Value = mergedRef.Aggregate(destXmlField.Value, UpdateXmlWithItemReferences);
                }
                else // Update the normal xml field
                {
                    // A blank request value leaves the process field as it is, so it cannot be
                    // cleared through this path.
                    if (!string.IsNullOrWhiteSpace(xmlFieldValueUpdated))
                    {
                        destXmlField.Value = xmlFieldValueUpdated;
                    }
                }
            }

            return true;
        }
    }
}
