/*
 * Builds a display name for one property of an item within an item reference. It fills a format
 * resource with the reference's display name, the item's Id and the property's name.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Resources;
using System.Globalization;

namespace SourceCode.Web.Api.Workflow
{
    internal class ItemReferenceFlowNameGenerator : IItemReferenceNameGenerator
    {
        private readonly ItemReference _itemReference;
        private readonly ItemReferenceItem _item;

        public ItemReferenceFlowNameGenerator(ItemReference itemReference, ItemReferenceItem item)
        {
            _itemReference = itemReference;
            _item = item;
        }

        public string GetName(ItemReferenceProperty property)
        {
            // The arguments fill placeholders 0, 1 and 2 in that order. The invariant culture
            // keeps the formatting the same whatever the server culture is. A null property throws
            // NullReferenceException.
            return string.Format(CultureInfo.InvariantCulture, Swagger.MicrosoftFlow_ItemReferenceNameFormat, _itemReference.DisplayName, _item.Id, property.Name);
        }
    }
}
