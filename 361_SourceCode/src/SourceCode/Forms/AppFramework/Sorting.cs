/*
 * Orders mixed lists of views, forms, SmartObjects and workflow processes for display. Each
 * comparer pulls a key from whichever of the four item types it is given. The date comparer sorts
 * by modification time, the name comparer by a lower-cased name, and the type comparer by a fixed
 * type label, passing ties to its own name comparer. Each takes a ReverseOrder flag at
 * construction, and the flag flips the direction of the result.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Utilities;
using SM = SourceCode.SmartObjects.Management;
using FM = SourceCode.Forms.Management;
using WD = SourceCode.WebDesigner.Management;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// By default items sort newest first; setting ReverseOrder to true gives oldest first.
	/// </summary>
	class ItemModifiedDateComparer : IComparer<object>
	{
		public bool ReverseOrder { get; set; }

		public ItemModifiedDateComparer()
		{
			ReverseOrder = false;
		}

		public ItemModifiedDateComparer(bool reverse)
		{
			ReverseOrder = reverse;
		}

		public int Compare(object a, object b)
		{
			DateTime aTemp;
			DateTime bTemp;

			// Objects of any other type take the current time, so they sort as if they had just
			// been modified.
			if (a is FM.ViewInfo)
				aTemp = ((FM.ViewInfo)a).ModifiedDate;
			else if (a is FM.FormInfo)
				aTemp = ((FM.FormInfo)a).ModifiedDate;
			else if (a is SM.SmartObjectInfo)
				aTemp = ((SM.SmartObjectInfo)a).ModifiedDate;
			else if (a is WD.ProcessInfo)
				aTemp = ((WD.ProcessInfo)a).ModifiedDate;
			else
				aTemp = DateTime.Now;

			if (b is FM.ViewInfo)
				bTemp = ((FM.ViewInfo)b).ModifiedDate;
			else if (b is FM.FormInfo)
				bTemp = ((FM.FormInfo)b).ModifiedDate;
			else if (b is SM.SmartObjectInfo)
				bTemp = ((SM.SmartObjectInfo)b).ModifiedDate;
			else if (b is WD.ProcessInfo)
				bTemp = ((WD.ProcessInfo)b).ModifiedDate;
			else
				bTemp = DateTime.Now;

			// The default branch compares b to a, so when a is newer than b the result is negative
			// and a comes first.
			if (ReverseOrder)
				return aTemp.CompareTo(bTemp);
			else
				return bTemp.CompareTo(aTemp);
		}
	}

	/// <summary>
	/// Compares names case-insensitively by lower-casing both, and keys SmartObjects by their
	/// metadata display name. Unknown types get an empty string, which sorts before any non-empty
	/// name in ascending order.
	/// </summary>
	class ItemNameComparer : IComparer<object>
	{
		public bool ReverseOrder { get; set; }

		public ItemNameComparer()
		{
			ReverseOrder = false;
		}

		public ItemNameComparer(bool reverse)
		{
			ReverseOrder = reverse;
		}

		public int Compare(object a, object b)
		{
			string aTemp;
			string bTemp;
			if (a is FM.ViewInfo)
				aTemp = ((FM.ViewInfo)a).Name;
			else if (a is FM.FormInfo)
				aTemp = ((FM.FormInfo)a).Name;
			else if (a is SM.SmartObjectInfo)
				aTemp = ((SM.SmartObjectInfo)a).Metadata.DisplayName;
			else if (a is WD.ProcessInfo)
				aTemp = ((WD.ProcessInfo)a).Name;
			else
				aTemp = String.Empty;

			if (b is FM.ViewInfo)
				bTemp = ((FM.ViewInfo)b).Name;
			else if (b is FM.FormInfo)
				bTemp = ((FM.FormInfo)b).Name;
			else if (b is SM.SmartObjectInfo)
				bTemp = ((SM.SmartObjectInfo)b).Metadata.DisplayName;
			else if (b is WD.ProcessInfo)
				bTemp = ((WD.ProcessInfo)b).Name;
			else
				bTemp = String.Empty;

			// Special rule for categories.
			if (a is CategoryHelper.Category && b is CategoryHelper.Category)
			{
				// Category names are used only when both items are categories, so a category
				// compared with any other item is treated as having an empty name.
				aTemp = ((CategoryHelper.Category)a).Name;
				bTemp = ((CategoryHelper.Category)b).Name;
			}

			// If either name is null the two items count as equal.
			if (aTemp != null && bTemp != null)
			{
				if (ReverseOrder)
					return bTemp.ToLower().CompareTo(aTemp.ToLower());
				else
					return aTemp.ToLower().CompareTo(bTemp.ToLower());
			}
			else
				return 0;
		}
	}

	/// <summary>
	/// Groups items by a type label compared alphabetically, so ascending order is form,
	/// smartobject, view, workflow, with unrecognised objects first under their empty label.
	/// </summary>
	class ItemTypeComparer : IComparer<object>
	{
		public bool ReverseOrder { get; set; }

		ItemNameComparer _nameComparer;

		public ItemTypeComparer()
			: this(false)
		{
		}

		public ItemTypeComparer(bool reverse)
		{
			ReverseOrder = reverse;
			_nameComparer = new ItemNameComparer(ReverseOrder);
		}

		public int Compare(object a, object b)
		{
			string aTemp;
			string bTemp;

			if (a is FM.ViewInfo)
				aTemp = "view";
			else if (a is FM.FormInfo)
				aTemp = "form";
			else if (a is SM.SmartObjectInfo)
				aTemp = "smartobject";
			else if (a is WD.ProcessInfo)
				aTemp = "workflow";
			else
				aTemp = String.Empty;

			if (b is FM.ViewInfo)
				bTemp = "view";
			else if (b is FM.FormInfo)
				bTemp = "form";
			else if (b is SM.SmartObjectInfo)
				bTemp = "smartobject";
			else if (b is WD.ProcessInfo)
				bTemp = "workflow";
			else
				bTemp = String.Empty;

			if (aTemp != null && bTemp != null)
			{
				if (ReverseOrder)
				{
					// Items of the same type fall back to the name comparer, which was built with
					// the same direction flag, so names within a group run in the same direction
					// as the groups.
					if (bTemp.ToLower().CompareTo(aTemp.ToLower()) == 0)
						return _nameComparer.Compare(a, b);
					else
						return (bTemp.ToLower().CompareTo(aTemp.ToLower()));
				}
				else
				{
					if (aTemp.ToLower().CompareTo(bTemp.ToLower()) == 0)
						return _nameComparer.Compare(a, b);
					else
						return (aTemp.ToLower().CompareTo(bTemp.ToLower()));
				}
			}
			else
				return 0;
		}
	}
}
