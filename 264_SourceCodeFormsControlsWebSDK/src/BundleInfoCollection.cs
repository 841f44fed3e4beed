/*
 * Keeps a list of bundles in which each bundle is identified by its name together with its type,
 * and adds files or whole bundles to it without creating a second entry for the same pair.
 * MergeList and AddBundleFile both look up an existing bundle through GetBundle and then either
 * extend that bundle or append a new one. AddBundleFile also records the assembly of the file's
 * type and places the file in the bundle's ordered item list. GetBundleList returns the bundles
 * lazily, either filtered by type or all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace SourceCode.Forms.Controls.Web.SDK
{
    public class BundleInfoCollection : List<BundleInfo>, IBundleInfoCollection
    {
        public void MergeList(IEnumerable<BundleInfo> list)
        {
            if (list == null)
            {
                return;
            }

            // When the collection is empty, the incoming bundles are appended as they are with no
            // lookup, so duplicates within the incoming list stay separate.
            if (Count == 0)
            {
                AddRange(list);
            }
            else
            {
                foreach (BundleInfo bundleInfo in list)
                {
                    string name = bundleInfo.BundleName;
                    BundleType type = bundleInfo.BundleType;

                    BundleInfo existingBundle = GetBundle(name, type);
                    if (existingBundle == null)
                    {
                        Add(bundleInfo);
                    }
                    else
                    {
                        existingBundle.Merge(bundleInfo);
                    }
                }
            }
        }

        public IEnumerable<BundleInfo> GetBundleList(BundleType bundleType)
        {
            foreach (BundleInfo bundleItem in this)
            {
                if (bundleItem.BundleType == bundleType)
                {
                    yield return bundleItem;
                }
            }
        }

        public IEnumerable<BundleInfo> GetBundleList() => this;

        /// <summary>
        /// Searches linearly and returns the first bundle whose type and name both match, with the
        /// name compared by ordinal string equality, or null if none does.
        /// </summary>
        private BundleInfo GetBundle(string bundleName, BundleType bundleType)
        {
            foreach (BundleInfo bundleItem in this)
            {
                if (bundleItem.BundleType == bundleType && bundleItem.BundleName == bundleName)
                {
                    return bundleItem;
                }
            }
            return null;
        }

        public void AddBundleFile(string bundleName, BundleType bundleType, Type type, string bundleFile, int order)
        {
            BundleItem item = new BundleItem();
            BundleInfo bundleInfo = GetBundle(bundleName, bundleType);
            if (bundleInfo == null)
            {
                bundleInfo = new BundleInfo
                {
                    BundleName = bundleName,
                    BundleType = bundleType
                };
                Add(bundleInfo);
            }

            item.File = bundleFile;

            if (type != null)
            {
                Assembly assembly = type.Assembly;
                // Each assembly is recorded once per bundle, however many files come from it.
                if (!bundleInfo.AssembliesUsed.Contains(assembly))
                {
                    bundleInfo.AssembliesUsed.Add(assembly);
                }
                item.Type = type;
            }

            // Items are kept in order by the order key; see Sorter for how equal keys are placed.
            bundleInfo.SortedBundleItems.InsertSorted(new KeyValuePair<int, BundleItem>(order, item));
        }

        void IBundleInfoCollection.Sort(Comparison<BundleInfo> comparison) => Sort(comparison);
    }
}
