/*
 * Describes one site, reading an empty relative path as "/" and exposing that value again as
 * RelativeURL. Equality and hashing use the id, URL, URL type, normalized relative path and
 * server; Title and RootWebURL are ignored.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class SPSite : STA.ISPSite, IEquatable<STA.ISPSite>
    {
        #region Members

        /// <summary>
        /// Stored path as set; it may be null or empty, which RelativePath reads back as "/".
        /// </summary>
        private string _relativePath;

        #endregion Members

        #region Properties

        public Guid Id { get; set; }
        public string URL { get; set; }
        public string URLType { get; set; }

        /// <summary>
        /// Because the getter normalizes, a site whose path was set to null equals one set to "" or
        /// "/" under Equals, and they hash alike.
        /// </summary>
        public string RelativePath
        {
            get
            {
                if (string.IsNullOrEmpty(_relativePath))
                {
                    return "/";
                }
                else
                {
                    return _relativePath;
                }
            }
            set
            {
                _relativePath = value;
            }
        }

        public STA.ISPServer Server { get; set; }
        public string Title { get; set; }

        public string RootWebURL { get; set; }

        public string RelativeURL
        {
            get
            {
                return RelativePath;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// URL, URLType and Server are dereferenced on this instance and must be non-null;
        /// RelativePath never is. Server comparison defers to the server's own Equals.
        /// </summary>
        public bool Equals(STA.ISPSite site)
        {
            if (site == null)
            {
                return false;
            }

            bool condition1 = Id.Equals(site.Id);
            bool condition2 = URL.Equals(site.URL);
            bool condition3 = URLType.Equals(site.URLType);
            bool condition4 = RelativePath.Equals(site.RelativePath);
            bool condition5 = Server.Equals(site.Server);

            return condition1 && condition2 && condition3 && condition4 && condition5;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPSite && Equals(obj as STA.ISPSite);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^
                URL.GetHashCode() ^
                RelativePath.GetHashCode() ^
                Server.GetHashCode() ^
                URLType.GetHashCode();
        }

        #endregion Methods
    }
}
