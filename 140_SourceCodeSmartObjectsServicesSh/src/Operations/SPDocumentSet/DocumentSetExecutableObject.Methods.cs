/*
 * Builds the document set service object's method definitions from the content type's fields. Each
 * builder starts from NewDocumentSetMethod and adds its key inputs, the writable fields from
 * AddDocumentSetInputProperties, and its return properties. Every field is looked up in
 * SmoSPFields by exact internal name. A missing LinkFilename, Folder, ID or LinkToItem field makes
 * First throw, so SmoSPFields must be filled before these builders run.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet
{
    using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;

    /// <summary>
    /// The document set methods that DefineMethods publishes, written like the others of the
    /// class: a set is named by LinkFilename and Folder, or by its ID.
    /// </summary>
    public partial class DocumentSetExecutableObject
    {
        private Method DefineCreateDocumentSetMethod()
        {
            var result = NewDocumentSetMethod("CreateDocumentSet", MethodType.Create, Resources.label_CreateDocumentSet);

            // Create requires a name but adds no Folder input of its own.
            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty();
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            AddDocumentSetInputProperties(result);

            // Create and both Get methods return every field, while the two Update methods return
            // only LinkToItem.
            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        private Method DefineGetDocumentSetMethod()
        {
            var result = NewDocumentSetMethod("GetDocumentSet", MethodType.Read, Resources.label_GetDocumentSet);

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty();
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            result.InputProperties.Add(this.SmoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty());

            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        private Method DefineGetDocumentSetByIdMethod()
        {
            var result = NewDocumentSetMethod("GetDocumentSetById", MethodType.Read, Resources.label_GetDocumentSetById);

            AddDocumentSetIdProperty(result);

            foreach (var prop in this.SmoSPFields)
            {
                result.ReturnProperties.Add(prop.GetProperty());
            }

            return result;
        }

        private Method DefineUpdateDocumentSetMethod()
        {
            var result = NewDocumentSetMethod("UpdateDocumentSet", MethodType.Update, Resources.label_UpdateDocumentSet);

            var linkFilename = this.SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty();
            result.Validation.RequiredProperties.Add(linkFilename);
            result.InputProperties.Add(linkFilename);
            AddDocumentSetInputProperties(result);
            result.ReturnProperties.Add(this.SmoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());

            return result;
        }

        private Method DefineUpdateDocumentSetByIdMethod()
        {
            var result = NewDocumentSetMethod("UpdateDocumentSetById", MethodType.Update, Resources.label_UpdateDocumentSetById);

            AddDocumentSetIdProperty(result);
            AddDocumentSetInputProperties(result);
            result.ReturnProperties.Add(this.SmoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());

            return result;
        }

        private static Method NewDocumentSetMethod(string name, MethodType type, string displayName)
        {
            var result = new Method(name) { Type = type };
            result.MetaData.DisplayName = displayName;

            // As in the document builders, every method gets a site URL parameter when the static
            // configuration is Dynamic; the method can be static because it reads only that
            // configuration.
            if (SharePointService.Configuration.Dynamic)
            {
                result.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            return result;
        }

        private void AddDocumentSetIdProperty(Method result)
        {
            var id = this.SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            result.Validation.RequiredProperties.Add(id);
            result.InputProperties.Add(id);
        }

        /// <summary>
        /// The writable fields of the set, as GetDocumentSets takes them, besides the name and
        /// the content type, which the set's own content type gives.
        /// </summary>
        private void AddDocumentSetInputProperties(Method result)
        {
            // This loop does not check existing inputs, unlike the document builders'
            // AddWritableInputProperties. Excluding LinkFilename by name keeps the required name,
            // added first by the callers, from appearing twice, and FileLeafRef and LinkToItem
            // never become inputs.
            foreach (var prop in this.SmoSPFields
                .Where(f => !f.ReadOnly)
                .Where(f => !f.InternalName.Equals("FileLeafRef"))
                .Where(f => !f.InternalName.Equals("LinkFilename"))
                .Where(f => !f.InternalName.Equals("ContentType"))
                .Where(f => !f.InternalName.Equals("ContentTypeId"))
                .Where(f => !f.InternalName.Equals("LinkToItem")))
            {
                result.InputProperties.Add(prop.GetProperty());
            }
        }
    }
}
