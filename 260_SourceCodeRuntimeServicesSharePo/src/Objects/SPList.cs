/*
 * Describes one list and defines equality on its id, title, site and entity type name only. Lists
 * that differ just in template, URLs, content type data or base type compare equal.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class SPList : STA.ISPList, IEquatable<STA.ISPList>
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public STA.ISPSite Site { get; set; }
        public string ListTemplate { get; set; }
        public bool IsDocumentLibrary { get; set; }
        public string RelativeURL { get; set; }
        public string EntityTypeName { get; set; }
        public string DefaultContentTypeId { get; set; }
        public string ListName { get; set; }
        public string ContentTypeId { get; set; }
        public string ContentTypesEnabled { get; set; }

        public string BaseType { get; set; }

        /// <summary>
        /// Title, Site and EntityTypeName are dereferenced on this instance and must be non-null.
        /// Site comparison defers to the site's own Equals, which for SPSite checks id, URL, URL
        /// type, relative path and server.
        /// </summary>
        public bool Equals(STA.ISPList list)
        {
            if (list == null)
            {
                return false;
            }

            bool condition1 = Id.Equals(list.Id);
            bool condition2 = Title.Equals(list.Title);
            bool condition3 = Site.Equals(list.Site);
            bool condition4 = EntityTypeName.Equals(list.EntityTypeName);

            return condition1 && condition2 && condition3 && condition4;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPList && Equals(obj as STA.ISPList);
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares, with the same non-null requirement.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^
                Title.GetHashCode() ^
                EntityTypeName.GetHashCode() ^
                Site.GetHashCode();
        }
    }
}
