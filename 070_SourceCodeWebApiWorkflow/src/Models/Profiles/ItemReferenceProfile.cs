/*
 * Configures AutoMapper conversions between XML fields and lists of item references, in both
 * directions. In the reading direction, each field's Value is parsed with
 * Common.ExtractItemReferences and the results are appended to the destination list. In the
 * writing direction, references are merged back into existing field values through
 * Common.MergeItemReferencesWithPriority. All the work happens in AfterMap callbacks, so it runs
 * once AutoMapper has a destination instance.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    using AutoMapper;

    /// <summary>
    /// auto mapping configuration for definition section
    /// </summary>
    public class ItemReferenceProfile : ApiProfile
    {
        public ItemReferenceProfile()
        {
            //map object 
            CreateMap<IXmlField, XmlField>();

            CreateMap<IXmlField, List<ItemReference>>()
                .AfterMap((src, dest) =>
                {
                    // A null destination makes this a no-op; a null source passes a null value to
                    // ExtractItemReferences.
                    if (dest == null) return;
                    dest.AddRange(Common.ExtractItemReferences(src?.Value));
                });


            CreateMap<IXmlFields, List<ItemReference>>()
                .AfterMap((src, dest) =>
                {
                    if (src == null || dest == null) return;

                    // Blank or whitespace-only values are skipped, and references from the
                    // remaining fields are appended in field order, so two populated fields yield
                    // one combined list.
                    foreach (var s in src.Cast<IXmlField>().Where(xmlField => !string.IsNullOrWhiteSpace(xmlField.Value)))
                        dest.AddRange(Common.ExtractItemReferences(s.Value));
                });

            CreateMap<IEnumerable<XmlField>, List<ItemReference>>()
                .AfterMap((src, dest) =>
                {
                    if (src == null || dest == null) return;

                    foreach (var s in src.Where(xmlField => !string.IsNullOrWhiteSpace(xmlField.Value)))
                        dest.AddRange(Common.ExtractItemReferences(s.Value));
                });


            CreateMap<IEnumerable<ItemReference>, IXmlFields>()
                .AfterMap((src, dest) =>
                {
                    if (src == null || dest == null) return;

                    // Every destination field gets the whole source list merged into its current
                    // Value.
                    foreach (IXmlField xmlField in dest)
                        xmlField.Value = Common.MergeItemReferencesWithPriority(xmlField.Value, src.ToList());
                });

            CreateMap<ItemReference, IXmlField>()
                .AfterMap((src, dest) =>
                {
                    if (src == null || dest == null) return;

                    // Wraps the single reference in a one-element list to reuse the collection
                    // merge.
                    dest.Value = Common.MergeItemReferencesWithPriority(dest.Value, new List<ItemReference> { src });
                });

            CreateMap<ItemReference, string>()
                .AfterMap((src, dest) =>
                {
                    if (src == null || dest == null) return;

                    dest = Common.MergeItemReferencesWithPriority(dest, new List<ItemReference> { src });
                });
        }
    }
}
