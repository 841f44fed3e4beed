/*
 * Describes one named, typed bundle of resource files: its items sit in a Sorter and are read back
 * in its enumeration order, and Merge folds another bundle's items and assemblies into this one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.Forms.Controls.Web.SDK
{
	public class BundleInfo
	{
		public BundleInfo()
		{
			AssembliesUsed = new List<Assembly>();
			SortedBundleItems = new Sorter();
		}

		public string BundleName { get; set; }
		public BundleType BundleType { get; set; }

		public List<Assembly> AssembliesUsed { get; set; }

		public Sorter SortedBundleItems { get; set; }

		public IEnumerable<BundleItem> BundleItems()
		{
			foreach (var kvp in SortedBundleItems)
				yield return kvp.Value;
		}

		internal void Merge(BundleInfo info)
		{
			// Merging a bundle into itself is skipped, so its items are not inserted a second
			// time.
			if (info == this)
				return;

			foreach (var kvp in info.SortedBundleItems)
			{
				SortedBundleItems.InsertSorted(kvp);
			}
			
			foreach (var asm in info.AssembliesUsed)
				if (!this.AssembliesUsed.Contains(asm))
					this.AssembliesUsed.Add(asm);
		}
	}

	public class BundleItem
	{

		public BundleItem()
		{
		}

		public string File { get; set; }
		public Type Type { get; set; }
	}
}
