namespace SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.SharePoint.Fields;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;

    /// <summary>
    /// The steps the constructors fill the collection with. A field is added once, by internal
    /// name: the first add wins.
    /// </summary>
    public partial class SmoSPFields
    {
        private const string FolderContentTypePrefix = "0x0120";

        private void InitializeK2ListAndK2ContentTypeSmoSPFields()
        {
            // As for a list and content type: the content type's fields, then the list's own.
            this.AddValidFields(_k2ContentType.Fields.OfType<K2Field>().ToList());
            this.AddValidFields(K2List.GetValidK2ListFields(this._k2List).ToList());
            this.AddLinkToItemField();
            this.AddFolderField();
        }

        private void InitializeK2ContentTypeSmoSPFields()
        {
            this.AddValidFields(_k2ContentType.Fields.OfType<K2Field>().ToList());
            this.Sort(new SmoSPFieldComparer());
        }

        private void AddValidFields(List<Field> fields)
        {
            foreach (var field in fields.Where(f => !IgnoreFieldCreation(f)))
                AddField(new SmoSPField(field, _serviceSettings.UseInternalFieldNames));
        }

        private void AddValidFields(List<K2Field> fields)
        {
            foreach (var field in fields.Where(f => !IgnoreFieldCreation(f)))
                AddField(new SmoSPField(field, _serviceSettings.UseInternalFieldNames));
        }

        /// <summary>
        /// Fields of the list's other content types that the chosen one lacks; a folder content
        /// type gets no attachments.
        /// </summary>
        private void AddFilteredContentTypeFields()
        {
            bool isFolderContentType = _contentType.Id.ToString().StartsWith(FolderContentTypePrefix);
            foreach (var contentType in _list.ContentTypes)
            {
                AddValidFields(contentType.Fields.Where(f => !(isFolderContentType && f.InternalName.Equals("Attachments"))).ToList());
            }
        }

        /// <summary>
        /// The list's columns that its content types do not hold, which every item has whatever
        /// its content type.
        /// </summary>
        private void AddContentTypeDependantListFields()
        {
            var contentTypeFieldNames = new HashSet<string>(_list.ContentTypes.SelectMany(ct => ct.Fields).Select(f => f.InternalName));
            AddValidFields(_list.Fields.Where(f => !contentTypeFieldNames.Contains(f.InternalName)).ToList());
        }

        private void AddLinkToItemField()
        {
            AddField(new SmoSPField("LinkToItem", _serviceSettings.UseInternalFieldNames ? "LinkToItem" : "Link To Item", "Hyperlink") { ReadOnly = true });
        }

        private void AddFolderField()
        {
            AddField(new SmoSPField("Folder", "Folder", "Text"));
        }

        private void AddField(SmoSPField smoSPField)
        {
            if (!this.Any(f => f.InternalName.Equals(smoSPField.InternalName)))
                this.Add(smoSPField);
        }
    }
}
