/*
 * Holds one type's client script and CSS attributes and the bundle names they belong to, and
 * registers the matching resources on a page. GetEnumerable builds one entry per type from its
 * attributes. CloneForBundleNames narrows an entry to the requested bundles and derives the bundle
 * names actually present, which RegisterAssets and RegisterThemeAssets rely on. RegisterAssets
 * registers styles, then scripts, then theme styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class ControlAssets
    {
        /// <summary>
        /// Used when the request has no "SFTheme" item.
        /// </summary>
        private const string DefaultTheme = "Platinum";

        public ControlAssets(Type controlType)
        {
            if (controlType == null)
            {
                throw new ArgumentNullException(nameof(controlType));
            }

            ControlType = controlType;
            ScriptAttributes = new List<ClientScriptAttribute>();
            CssAttributes = new List<ClientCssAttribute>();
        }

        public Type ControlType { get; }

        public IEnumerable<String> ScriptBundleNames { get; set; }
        public IEnumerable<String> StyleBundleNames { get; set; }

        public ICollection<ClientScriptAttribute> ScriptAttributes { get; set; }
        public ICollection<ClientCssAttribute> CssAttributes { get; set; }

        /// <summary>
        /// True when either list is non-null and non-empty; ControlAssetResolver uses it to drop
        /// types with nothing to register.
        /// </summary>
        public bool HasResources
        {
            get
            {
                return
                    ScriptAttributes != null && ScriptAttributes.Count > 0 ||
                    CssAttributes != null && CssAttributes.Count > 0;
            }
        }

        public ClientScriptAttribute GetScriptResource(string resourceName)
        {
            if (String.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            if (ScriptAttributes == null)
            {
                return null;
            }

            // SingleOrDefault returns null when no attribute has this full resource name and
            // throws InvalidOperationException when more than one does.
            return ScriptAttributes.SingleOrDefault(attr => attr.FullResourceName == resourceName);
        }

        public ClientCssAttribute GetCssResource(string resourceName)
        {
            if (String.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            if (CssAttributes == null)
            {
                return null;
            }

            return CssAttributes.SingleOrDefault(attr => attr.FullResourceName == resourceName);
        }

        /// <summary>
        /// Keeps only attributes whose BundleName is in the given lists. For example, requested
        /// script bundles "a" and "b" with attributes in bundles a, a and c leave two attributes.
        /// </summary>
        public ControlAssets CloneForBundleNames(IEnumerable<String> scriptBundleNames, IEnumerable<String> styleBundleNames)
        {
            var clone = new ControlAssets(this.ControlType)
            {
                ScriptAttributes = this.ScriptAttributes.Where(attr => scriptBundleNames.Contains(attr.BundleName)).ToList(),
                CssAttributes = this.CssAttributes.Where(attr => styleBundleNames.Contains(attr.BundleName)).ToList(),
                StyleBundleNames = styleBundleNames,
                ScriptBundleNames = scriptBundleNames,
            };
            // Replaces the requested names from the initializer with the distinct names of the
            // kept attributes, so the example above ends with ScriptBundleNames of just "a".
            clone.StyleBundleNames = clone.CssAttributes.GroupBy(g => g.BundleName).Select(g => g.Key);
            clone.ScriptBundleNames = clone.ScriptAttributes.GroupBy(g => g.BundleName).Select(g => g.Key);
            return clone;
        }

        public void RegisterAssets(System.Web.UI.Page page, bool useBundling)
        {
            IEnumerable<String> scriptResources, cssResources;
            if (useBundling)
            {
                // Pairs every known bundle entry with every bundle name of this asset and keeps
                // the entry's value when its key ends with that name, so one entry matching
                // several names is returned once per match.
                scriptResources = ControlUtils.Instance.ControlJsBundles.SelectMany(b => ScriptBundleNames, (bundle, searchBundle) => new { bundle, searchBundle })
                                                   .Where(g => g.bundle.Key.EndsWith(g.searchBundle))
                                                   .Select(g => g.bundle.Value);
                cssResources = ControlUtils.Instance.ControlCssBundles.SelectMany(b => StyleBundleNames, (bundle, searchBundle) => new { bundle, searchBundle })
                                              .Where(g => g.bundle.Key.EndsWith(g.searchBundle))
                                              .Select(g => g.bundle.Value);
            }
            else
            {
                scriptResources = ScriptAttributes.Select(attr => page.ClientScript.GetWebResourceUrl(ControlType, attr.FullResourceName));
                cssResources = CssAttributes.Select(attr => page.ClientScript.GetWebResourceUrl(ControlType, attr.FullResourceName));
            }

            // Null paths are skipped.
            foreach (string bundlePath in cssResources.Where(bundleName => bundleName != null))
            {
                ControlUtils.Instance.RegisterStyleSheet(page, bundlePath, true, false, false, true, ControlType);
            }

            foreach (string bundlePath in scriptResources.Where(bundleName => bundleName != null))
            {
                ControlUtils.Instance.RegisterJavaScript(page, bundlePath, true, false, true, ControlType);
            }

            RegisterThemeAssets(page);
        }

        private void RegisterThemeAssets(System.Web.UI.Page page)
        {
            // A missing item means the default theme, while an empty or whitespace value turns
            // theme styles off.
            var theme = (string)HttpContext.Current.Items["SFTheme"];
            if (theme == null)
            {
                theme = DefaultTheme;
            }

            if (String.IsNullOrWhiteSpace(theme))
            {
                return;
            }

            // On a clone every CSS attribute passes this filter, since StyleBundleNames came from
            // them; each becomes a page-resolved path under ../Styles/Themes/<theme>/ named by its
            // full resource name.
            foreach (var cssAttribute in CssAttributes.Where(attr => StyleBundleNames.Contains(attr.BundleName)))
            {
                string themeResource = string.Format("../Styles/Themes/{0}/{1}", theme, cssAttribute.FullResourceName);
                themeResource = page.ResolveUrl(themeResource);
                ControlUtils.Instance.RegisterStyleSheet(page, themeResource, true, true, ControlType);
            }
        }

        /// <summary>
        /// Lazily yields one entry per type. Types with no custom attributes produce an empty entry.
        /// </summary>
        public static IEnumerable<ControlAssets> GetEnumerable(IEnumerable<Type> types)
        {
            // Because this is an iterator, a null argument throws only when enumeration starts.
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            foreach (var type in types)
            {
                // Only attributes declared on the type itself are read; a type whose attributes
                // include neither kind still gets empty lists.
                object[] attributes = type.GetCustomAttributes(false);
                if (attributes == null || attributes.Length == 0)
                {
                    yield return new ControlAssets(type);
                    continue;
                }

                yield return new ControlAssets(type)
                {
                    ScriptAttributes = attributes.OfType<ClientScriptAttribute>().ToList(),
                    CssAttributes = attributes.OfType<ClientCssAttribute>().ToList()
                };
            }
        }
    }
}
