/*
 * Describes a service object for one choice field of a SharePoint list. Its system name and
 * display name are built from list properties plus the field's internal name and title. It starts
 * from the content-type properties for type "Choice". It then adds two properties that carry the
 * field's internal name.
 */
using System.Globalization;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public class ChoiceFieldServiceObjectDefinition : ContentServiceObjectDefinition
    {
        private string _fieldTitle;
        private string _fieldInternalName;

        /// <summary>
        /// The base constructor runs first with a null content type and fills Name, DisplayName,
        /// Type and ServiceProperties. This constructor then replaces all of them except Type. The
        /// two fields must be assigned before GetName and GetDisplayName, which read them.
        /// </summary>
        public ChoiceFieldServiceObjectDefinition(
            IK2List k2List, string fieldInternalName, string fieldTitle, string siteUrl)
            : base(k2List, null, siteUrl)
        {
            this._fieldTitle = fieldTitle;
            this._fieldInternalName = fieldInternalName;
            this.Name = this.GetName();
            this.DisplayName = this.GetDisplayName();
            // This replaces ServiceProperties, so the choice-specific additions must come after it
            // or they would be lost.
            this.ServiceProperties = this.AddContentServiceObjectServiceProperties("Choice");
            AddChoiceSpecificServiceObjectProperties();
        }

        protected string GetName()
        {
            string listTitle = ((IK2Object)this.K2List).GetProperty<string>(SharePointList.Title);
            string rootFolderServerRelativeUrl = this.K2List.RootFolder.GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);
            string listEntityTypeName = ((IK2Object)this.K2List).GetProperty<string>(SharePointList.EntityTypeName);
            // Site URL, list title, root folder URL, entity type name and field internal name
            // together form the system name.
            return ConfigHelper.GenerateFieldObjectSystemName(this.SiteUrl, listTitle, rootFolderServerRelativeUrl, listEntityTypeName, this._fieldInternalName);
        }

        protected string GetDisplayName()
        {
            string listTitle = ((IK2Object)this.K2List).GetProperty<string>(SharePointList.Title);
            // For example, list "Tasks" and field title "Status" give "Tasks Status".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", listTitle, this._fieldTitle);
        }

        private void AddChoiceSpecificServiceObjectProperties()
        {
            // Both properties hold the field's internal name. They come from the shared cache, so
            // equal pairs are reused.
            IServicePropertyDefinition lookupparentfield = ServicePropertyDefinition.GetInstance("lookupparentfield", _fieldInternalName);
            IServicePropertyDefinition associationpropname = ServicePropertyDefinition.GetInstance("associationpropname", _fieldInternalName);

            this.ServiceProperties.Add(lookupparentfield);
            this.ServiceProperties.Add(associationpropname);
        }
    }
}
