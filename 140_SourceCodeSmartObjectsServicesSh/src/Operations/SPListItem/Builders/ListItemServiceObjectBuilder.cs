/*
 * Describes a SharePoint list as a service object. Properties are added one content type at a
 * time, with display names adjusted so that repeated titles stay distinguishable, and then the
 * base class adds its own. Methods come from the base class plus a list-item method builder fed
 * with the field properties. A separate attachment service object is produced only when the list
 * allows attachments. Derived builders filter K2Fields and call BuildFieldServiceProperties in
 * their constructors, which decides which fields can appear here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPAttachment.Builders;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
    internal class ListItemServiceObjectBuilder : ContentServiceObjectBuilder
    {
        internal ListItemServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IK2List k2List, IList<IK2Field> k2Fields) : base(operationContext, serviceSettings, logger, serviceObjectDefinition, k2List, k2Fields) { }

        public override void AddProperties(ServiceObject serviceObject)
        {
            // Runs before base.AddProperties so the content-type-ordered properties come first in
            // the service object.
            AddOrderedListProperties(serviceObject);
            base.AddProperties(serviceObject);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            base.AddMethods(serviceObject);

            // Takes a snapshot list of the field properties, including any display names already
            // changed on those Property instances.
            var lstMethodBuilder = new ListItemServiceObjectMethodBuilder(FieldServiceProperties.ToList(), K2List);
            IList<Method> methods = lstMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }

        private void AddOrderedListProperties(ServiceObject serviceObject)
        {
            IEnumerable<K2ContentType> contentTypes = K2List.ContentTypes.GetValidContentTypes(true);
            K2ContentType defaultContentType = K2List.ContentTypes.GetDefaultContentType(K2List);

            foreach (K2ContentType contentType in contentTypes)
            {
                foreach (IK2Field field in contentType.Fields)
                {
                    // Matches on internal name ignoring case. A field that appears in several
                    // content types finds the same Property instance each time, so it is only
                    // handled the first time.
                    Property fspField = FieldServiceProperties.FirstOrDefault(prop => prop.Name.Equals(field.GetProperty<string>(SharePointField.InternalName), StringComparison.OrdinalIgnoreCase));

                    // Skips fields that have no built property and fields whose property was
                    // already added by an earlier content type.
                    if (fspField != null && serviceObject.Properties.IndexOf(fspField) < 0)
                    {
                        // Content types are compared by name, ignoring case, to decide whether
                        // this is the list's default content type.
                        if (contentType.GetProperty<string>(SharePointContentType.Name).Equals(defaultContentType.GetProperty<string>(SharePointContentType.Name), StringComparison.OrdinalIgnoreCase))
                        {
                            //For default content types just make sure that the property name is unique
                            string displayName = fspField.MetaData.DisplayName;

                            // The query is lazy, so each Any() re-scans the properties as they are
                            // at that moment.
                            var result = serviceObject.Properties.Where(x => x.MetaData.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
                            var i = 0;

                            // i is incremented before it is used, so the first candidate always
                            // has a number. For example, if "Title" is taken, the next try is
                            // "Title" + " " + " 1", which is "Title  1" with two spaces. The loop
                            // then tries "... 2" and so on until no existing display name matches,
                            // ignoring case.
                            while (result.Any())
                            {
                                i++;
                                displayName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", fspField.MetaData.DisplayName, i == 0 ? string.Empty : " " + i);
                                result = serviceObject.Properties.Where(x => x.MetaData.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
                            }

                            fspField.MetaData.DisplayName = displayName;
                        }
                        else
                        {
                            //Check for repeated fields
                            string displayName = K2Field.GetFieldTitle(field);

                            // Counts field properties whose display name equals the field title,
                            // with case-sensitive matching.
                            int count = FieldServiceProperties.Count(prop => prop.MetaData.DisplayName.Equals(displayName));

                            // A title shared by more than one property gets the content type name
                            // as a prefix. For example, "Status" in content type "Task" becomes
                            // "Task Status".
                            if (count > 1)
                            {
                                if (!contentType.GetProperty<string>(SharePointContentType.Name).Equals(defaultContentType.GetProperty<string>(SharePointContentType.Name), StringComparison.OrdinalIgnoreCase))
                                { fspField.MetaData.DisplayName = $"{contentType.GetProperty<string>("Name")} {fspField.MetaData.DisplayName}"; }
                            }
                        }

                        serviceObject.AddProperty(fspField);

                        // For writable lookup, user and taxonomy fields, the matching
                        // "<name>_Value" property, if one was built, is added right after the main
                        // property. For example, "Assigned To" is followed by "Assigned To
                        // (Value)".
                        if (IsValueTypeProperty(field))
                        {
                            Property value = FieldServiceProperties.FirstOrDefault(prop => prop.Name.Equals(fspField.Name + "_Value"));

                            if (value != null)
                            {
                                value.MetaData.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0} (Value)", fspField.MetaData.DisplayName);
                                serviceObject.AddProperty(value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for fields that are not read-only and whose TypeAsString is one of six
        /// lookup, user or taxonomy types. The type match ignores case.
        /// </summary>
        private bool IsValueTypeProperty(IK2Field field)
        {
            return !field.GetProperty<bool>(SharePointField.ReadOnlyField)
                   && (field.GetProperty<string>(SharePointField.TypeAsString).Equals("Lookup", StringComparison.OrdinalIgnoreCase)
                    || field.GetProperty<string>(SharePointField.TypeAsString).Equals("LookupMulti", StringComparison.OrdinalIgnoreCase)
                    || field.GetProperty<string>(SharePointField.TypeAsString).Equals("User", StringComparison.OrdinalIgnoreCase)
                    || field.GetProperty<string>(SharePointField.TypeAsString).Equals("UserMulti", StringComparison.OrdinalIgnoreCase)
                    || field.GetProperty<string>(SharePointField.TypeAsString).Equals("TaxonomyFieldType", StringComparison.OrdinalIgnoreCase)
                    || field.GetProperty<string>(SharePointField.TypeAsString).Equals("TaxonomyFieldTypeMulti", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null when the list does not enable attachments, so callers must handle the
        /// absence of an attachment object.
        /// </summary>
        public override ServiceObject BuildAttachmentServiceObject()
        {
            if (K2List.GetProperty<bool>(SharePointList.EnableAttachments))
            {
                string listName = K2List.GetProperty<string>(SharePointList.Title);

                return CreateAttachmentServiceObject(listName);
            }

            return null;
        }

        private ServiceObject CreateAttachmentServiceObject(string listTitle)
        {
            string serverRelativeUrl = K2List.RootFolder.GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);
            string listEntityTypeName = K2List.GetProperty<string>(SharePointList.EntityTypeName);

            // The system name combines the site URL, the list title, the root folder URL and the
            // entity type name. The display name depends only on the title.
            var systemName = ConfigHelper.GenerateAttachmentsServiceObjectSystemName(SharePointService.Configuration.SiteUrl, listTitle, serverRelativeUrl, listEntityTypeName);
            var displayName = ConfigHelper.GenerateAttachmentsServiceObjectDisplayName(listTitle);

            var contentServiceObjectDefinition = new ContentServiceObjectDefinition(K2List, null, DescribeOperationContext.Context.SiteUrl, systemName, displayName, "Attachment");

            // Shares this builder's field properties with the attachment builder and returns only
            // the first service object it creates, or null if it creates none.
            return new AttachmentServiceObjectBuilder(DescribeOperationContext, ServiceSettings, Logger, contentServiceObjectDefinition, FieldServiceProperties).CreateServiceObjects().FirstOrDefault();
        }
    }
}
