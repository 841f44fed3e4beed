/*
 * Loads an assembly by name, caches the control assets read from its types under that name, and
 * yields copies narrowed to the requested script and style bundles.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class ControlAssetResolver
    {
        static ConcurrentDictionary<string, IEnumerable<ControlAssets>> cache = new ConcurrentDictionary<string, IEnumerable<ControlAssets>>();
        static object syncRoot = new object();

        public static IEnumerable<ControlAssets> ResolveControlAssetsForBundle(string assemblyName, IEnumerable<string> scriptBundleNames, IEnumerable<string> styleBundleNames)
        {
            IEnumerable<ControlAssets> controlAssets = null;


            // One lock guards the check and the load, so concurrent first requests load an
            // assembly once; the cached value is GetEnumerable's lazy sequence, so attributes are
            // re-read and new entries built on every enumeration.
            lock (syncRoot)
            {
                if (cache.ContainsKey(assemblyName))
                {
                    controlAssets = cache[assemblyName];
                }
                else
                {
                    controlAssets = ControlAssets.GetEnumerable(System.Reflection.Assembly.Load(assemblyName).GetTypes());
                    cache[assemblyName] = controlAssets;
                }
            }

            foreach (var controlAsset in controlAssets)
            {
                var cls = controlAsset.CloneForBundleNames(scriptBundleNames, styleBundleNames);
                // Types with no script or style attribute in the requested bundles are dropped.
                if (cls.HasResources)
                {
                    yield return cls;
                }
            }
        }
    }
}
