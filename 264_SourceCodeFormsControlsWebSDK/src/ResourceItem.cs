/*
 * Describes one embedded file that is to be copied out of an assembly into the web application, as
 * read by ParseResourceNodes from the Resource elements of a definition XML. GetResourcePath
 * builds the manifest resource name to read from. GetFilePath and GetVirtualPath build the
 * physical and app-relative target locations from TargetPath and either TargetName or Name,
 * optionally prefixed with AssemblyNamespace.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;

namespace SourceCode.Forms.Controls.Web.SDK
{
    [DebuggerDisplay("Name={Name},Path={Path},TargetPath={TargetPath},TargetName={TargetName},Prefix={Prefix},StyleRealm={StyleRealm},Theme={Theme}")]
    public class ResourceItem
    {
        internal const string DEFAULT_THEME = "";

        private string _path;

        public string Path
        {
            get => _path;
            // Backslashes become dots so that the folder path matches manifest resource naming;
            // for example, "Scripts\Sub" is stored as "Scripts.Sub".
            set => _path = value.Replace("\\", ".");
        }

        public string AssemblyNamespace { get; set; }

        public string Name { get; set; }

        public string TargetPath { get; set; }

        public string TargetName { get; set; }

        public bool Prefix { get; set; }

        public StyleRealm StyleRealm { get; set; }

        public string Theme { get; set; }

        /// <summary>
        /// For example, namespace "A.B" and file "x.js" give "A.B.x.js".
        /// </summary>
        private string GetNameWithPrefix(string fileName) => string.Format("{0}.{1}", AssemblyNamespace, fileName);

        public string GetFilePath(string installPath)
        {
            // A null or empty TargetName falls back to Name.
            string fileName = string.IsNullOrEmpty(TargetName) ? Name : TargetName;
            if (Prefix)
            {
                fileName = GetNameWithPrefix(fileName);
            }
            return System.IO.Path.Combine(GetDirectory(installPath), fileName);
        }

        public string GetVirtualPath()
        {
            string fileName = string.IsNullOrEmpty(TargetName) ? Name : TargetName;
            // An empty path is returned only when both the file name and TargetPath are null.
            if (fileName == null && TargetPath == null)
            {
                return string.Empty;
            }
            if (Prefix)
            {
                fileName = GetNameWithPrefix(fileName);
            }
            // For example, TargetPath "Styles\Themes" and file "a.css" give "Styles/Themes/a.css"
            // and then "~/Styles/Themes/a.css"; no extra separator is added because "~/" already
            // ends with one.
            string virtualPath = System.IO.Path.Combine(TargetPath, fileName).Replace("\\", "/");
            virtualPath = System.IO.Path.Combine("~/", virtualPath);
            return virtualPath;
        }

        internal string GetDirectory(string installPath) => System.IO.Path.Combine(installPath, TargetPath);

        /// <summary>
        /// For example, AssemblyNamespace "A.B", Path "Scripts.Sub" and Name "x.js" give
        /// "A.B.Scripts.Sub.x.js". The regex replaces any literal triple slash in Path with a dot.
        /// </summary>
        internal string GetResourcePath() => string.Format("{0}.{1}.{2}", AssemblyNamespace, new Regex("///").Replace(Path, "."), Name);

        internal static List<ResourceItem> ParseResourceNodes(XmlNodeList resourceNodes, string assemblyNamespace)
        {
            List<ResourceItem> items = new List<ResourceItem>();
            if (resourceNodes == null || resourceNodes.Count == 0)
            {
                return items;
            }

            // Nodes that lack Name, Path or TargetPath are skipped without notice. The remaining
            // attributes are optional: TargetName and Theme default to empty strings.
            foreach (XmlNode resourceNode in resourceNodes)
            {
                XmlAttribute nameAttribute = resourceNode.Attributes["Name"];
                if (nameAttribute == null)
                {
                    continue;
                }
                XmlAttribute pathAttribute = resourceNode.Attributes["Path"];
                if (pathAttribute == null)
                {
                    continue;
                }
                XmlAttribute targetPathAttribute = resourceNode.Attributes["TargetPath"];
                if (targetPathAttribute == null)
                {
                    continue;
                }

                XmlAttribute targetNameAttribute = resourceNode.Attributes["TargetName"];
                XmlAttribute styleRealmAttribute = resourceNode.Attributes["StyleRealm"];
                XmlAttribute themeAttribute = resourceNode.Attributes["Theme"];

                bool prefix = false;
                XmlAttribute prefixAttribute = resourceNode.Attributes["Prefix"];
                if (prefixAttribute != null)
                {
                    // An unparsable Prefix leaves prefix as false, because TryParse writes false
                    // when it fails.
                    bool.TryParse(prefixAttribute.Value, out prefix);
                }

                SDK.StyleRealm styleRealm = SDK.StyleRealm.Default;
                if (styleRealmAttribute != null)
                {
                    // Matching is exact and case-sensitive, so any other value, such as "theme",
                    // keeps StyleRealm.Default. The post-processing in ControlResourceHandler may
                    // still change the realm to Theme.
                    switch (styleRealmAttribute.Value)
                    {
                        case "All":
                            styleRealm = SDK.StyleRealm.All;
                            break;
                        case "Designer":
                            styleRealm = SDK.StyleRealm.Designer;
                            break;
                        case "Theme":
                            styleRealm = SDK.StyleRealm.Theme;
                            break;
                    }
                }

                items.Add(new ResourceItem
                {
                    Name = nameAttribute.Value,
                    Path = pathAttribute.Value,
                    TargetPath = targetPathAttribute.Value,
                    TargetName = targetNameAttribute != null ? targetNameAttribute.Value : "",
                    StyleRealm = styleRealm,
                    Theme = themeAttribute != null ? themeAttribute.Value : "",
                    AssemblyNamespace = assemblyNamespace,
                    Prefix = prefix
                });
            }
            return items;
        }
    }
}
