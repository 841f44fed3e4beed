/*
 * Holds shared constants and enums for permissions, connection state and sort direction. It also
 * looks up the current user name and provides an in-place quicksort that orders the
 * EnvironmentField items of an ArrayList by FieldName.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Security.Principal;

	using SourceCode.Security.UserRoleManager.Client;

	public class EnvironmentSettingsHelper
	{
		public const string APPLICATION_NAME = "EnvironmentLibrary";
		public const string OBJECT_ACTION = "ObjectAction";
		public const string SYSTEM_ACTION = "SystemAction";

		internal const string PROVIDER_NAME = "SourceCode.Security.Providers.K2UMProvider.K2UMProvider";

		public enum ObjectPermissionTypes
		{
			ObjectAction_ReadOnly,
			ObjectAction_Modify
		}

		public enum ConnectionState
		{
			Online,
			Broken,
			HasErrors,
			Closed,
			AuthenticationRequired
		}

		public enum StatsSortOrder
		{
			Ascending,
			Descending
		}

		public static string GetLoggedInUser()
		{
			// Returns the name of the user associated with the current thread.
			return System.Environment.UserName;
		}

		# region Sorting & Quick Sort Helper Methods
		internal static void QuickSort(ArrayList metaCollection, StatsSortOrder sortOrder)
		{
            FrequencyQuickSortHelper(metaCollection, 0, metaCollection.Count - 1, sortOrder);
		}

        private static void FrequencyQuickSortHelper(ArrayList metaCollection, int left, int right, StatsSortOrder sortOrder)
		{
			int iLeftIndex = left;
			int iRightIndex = right;
            // Uses the first element of the range as pivot and fills the hole it leaves: it scans
            // from the right for an item that belongs left of the pivot, then from the left for
            // one that belongs right, until the indices meet where the pivot is written back.
            // Names compare case-insensitively with the invariant culture, and Descending just
            // flips the comparisons.
            EnvironmentField comparator = (EnvironmentField)metaCollection[left];
			while (left < right)
			{
				if (sortOrder == StatsSortOrder.Ascending)
				{
					while ((String.Compare((metaCollection[right] as EnvironmentField).FieldName, comparator.FieldName, StringComparison.InvariantCultureIgnoreCase) >= 0) && (left < right))
					{
						right--;
					}
				}
				else
				{
					while ((String.Compare((metaCollection[right] as EnvironmentField).FieldName, comparator.FieldName, StringComparison.InvariantCultureIgnoreCase) <= 0) && (left < right))
					{
						right--;
					}
				}
				if (left != right) // Move The Left Value To New Location
				{
					metaCollection[left] = metaCollection[right];
					left++;
				}
				if (sortOrder == StatsSortOrder.Ascending)
				{
					while ((String.Compare((metaCollection[left] as EnvironmentField).FieldName, comparator.FieldName, StringComparison.InvariantCultureIgnoreCase) <= 0) && (left < right))
					{
						left++;
					}
				}
				else
				{
					while ((String.Compare((metaCollection[left] as EnvironmentField).FieldName, comparator.FieldName, StringComparison.InvariantCultureIgnoreCase) >= 0) && (left < right))
					{	
						left++;
					}
				}
				if (left != right) //Move The Right value To New Location
				{
					metaCollection[right] = metaCollection[left];
					right--;
				}
			}
			// Example, ascending over names C, A, B: the pivot is C, B fills index 0, and left
			// advances to 2, where it meets right. C is written there, giving B, A, C, and only
			// the range 0..1 recurses.
			metaCollection[left] = comparator;
			int iPivot = left;
			left = iLeftIndex;
			right = iRightIndex;
            // Left subset of collection
			if (left < iPivot)
			{
                FrequencyQuickSortHelper(metaCollection, left, iPivot - 1, sortOrder);
			}
            // Right subset of collection
			if (right > iPivot)
			{
                FrequencyQuickSortHelper(metaCollection, iPivot + 1, right, sortOrder);
			}
		}
		#endregion
	}
}
