using System;
using System.Collections;

namespace SourceCode.SharePoint.HelperClasses
{
	[Serializable]
	public class File : IComparable
	{
		public string FileName;
		public string Folder;
		public string FolderAndFileURL;
		public string FileFullURL;
		public string SiteUrl;
		public string ServerUrl;
		public string WorkflowDataXml;
		public string ReportDataXml;
		public Int32 ID;
		public string Image;
		//For sorting
		#region IComparable Members

		public int CompareTo(object obj)
		{
			// Sorts ascending by ID; subtraction only orders correctly while the difference fits
			// in Int32.
			return this.ID - ((File)obj).ID;
		}

		#endregion
	}

	[Serializable()]
	public class FileCollection : System.Collections.CollectionBase
	{
		public FileCollection() : base()
		{}

		/// <summary>
		/// Will return the index of the file in the arraylist and the value -1 if the file already exists
		/// </summary>
		public int Add(File item)
		{
			// Duplicates are matched case-insensitively on site, folder and file name; ID and URLs
			// are ignored, and a null in any of the three fields throws.
			foreach (File f in List)
			{
				if (f.SiteUrl.ToLower() == item.SiteUrl.ToLower() &&
					f.Folder.ToLower() == item.Folder.ToLower() &&
					f.FileName.ToLower() == item.FileName.ToLower())
				{
					//File exists, return -1
					return -1;
				}
			}
			//File does not exist, add it
			return InnerList.Add(item); 
		}

		public void RemoveAt(int index)
		{
			InnerList.RemoveAt(index);
		}

		public void Remove(File item)
		{
			// Removes only the first match, using the same key as Add.
			for (int i = 0; i < Count; i++)
			{
				File f = (File)this[i];
				if (f.SiteUrl.ToLower() == item.SiteUrl.ToLower() &&
					f.Folder.ToLower() == item.Folder.ToLower() &&
					f.FileName.ToLower() == item.FileName.ToLower())
				{
					RemoveAt(i);
					break;
				}
			}
		}

		public File this[int index]
		{
			get
			{
				return (File)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	}
}
