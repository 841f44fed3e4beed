/*
 * Holds one navigation link as a set of nullable properties and checks whether its target path is
 * acceptable when the link uses one particular target type.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;


    /// <summary>
    /// Data layer related to the Web Designer collection: NavigationLinkDataCollection
    /// </summary>
    public class NavigationLinkData
    {
        public Guid? ID { get; set; }
        public Guid? SchemeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tooltip { get; set; }
        public Guid? StyleID { get; set; }
        public string StyleName { get; set; }
        public int? Sequence { get; set; }
        public bool? IsVisible { get; set; }
        public string Icon { get; set; }
        public string IconName { get; set; }
        public Guid? IconID { get; set; }
        public Guid? TargetTypeID { get; set; }
        public string TargetTypeName { get; set; }
        public string TargetPath { get; set; }
        public bool? ForceRefresh { get; set; }

        public bool IsTargetPathValid()
        {
            // Trace: no TargetTypeID, or any other type ID, returns true without looking at the
            // path; for the matching type, a blank path is true, a bare word such as home is not
            // absolute and gives false, and an absolute URI with the file scheme parses but fails
            // the scheme list, so it also gives false.
            if (this.TargetTypeID.HasValue)
            {
                if (this.TargetTypeID.Value.Equals(new Guid("244035A4-7465-4101-80C6-F569534AE6EC")))
                {
                    if (string.IsNullOrWhiteSpace(this.TargetPath))
                    {
                        return true;
                    }

                    Uri tempUri;

                    // Only absolute http, https, ftp, mailto and news URIs pass.
                    if (!Uri.TryCreate(this.TargetPath, UriKind.Absolute, out tempUri) ||
                        (tempUri.Scheme != Uri.UriSchemeHttp && tempUri.Scheme != Uri.UriSchemeHttps && tempUri.Scheme != Uri.UriSchemeFtp && tempUri.Scheme != Uri.UriSchemeMailto && tempUri.Scheme != Uri.UriSchemeNews))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
