namespace SourceCode.SmartObjects.Runtime.Extensions
{
	using System.Linq;
	using SourceCode.SmartObjects.Authoring;

	/// <summary>
	/// Useful extension methods for authoring-types
	/// </summary>
	public static class AuthoringExtensions
	{
		/// <summary>
		/// Simple method to find the first service object in a foldercollection and returns the full displayname of a folder as a string
		/// Returns null if folder was not found.
		/// </summary>
		/// <param name="folderCollection">Foldercollection to search in</param>
		/// <param name="serviceObjectName">Name of the service object</param>
        /// <param name="parentFolder">Determines the parent folder</param>
		/// <returns>Full displayname of the folder the service object was found in</returns>
		public static string GetFolder(this FolderCollection folderCollection, string serviceObjectName, string parentFolder = null)
		{
			if (folderCollection.Count == 0)
				return null;
			// Searches this level first, so a shallower match wins over a deeper one.
			var folder = folderCollection.OfType<Folder>().SelectMany(f => f.ServiceObjects.OfType<ServiceObject>(), (f, s) => new
				{
					f,
					s
				}).Where(a => a.s.Name == serviceObjectName).Select(a => a.f).FirstOrDefault();
            // Adds a backslash separator, so "A" and "B" become "A\B"; an empty parent adds no
            // leading slash.
            if (!string.IsNullOrEmpty(parentFolder))
                parentFolder += "\\";
			if (folder != null)
				return parentFolder + folder.DisplayName;
			foreach (var folder1 in folderCollection.OfType<Folder>())
			{
				var folderName = parentFolder + folder1.DisplayName;
				// Depth-first search through each subfolder, in collection order.
				var result = GetFolder(folder1.Folders, serviceObjectName, folderName);
				if (result != null)
					return result;
			}
			return null;
		}

		/// <summary>
		/// Fills out a full displayname of a folder traversing the complete hierarchy upwards
		/// </summary>
		/// <param name="serviceObject">Serviceobject to use as a starting-point</param>
		/// <returns>Full displayname of the service object. Null if serviceobject was not found in the folders.</returns>
		public static string GetFolderFullDisplayName(this ServiceObject serviceObject)
		{
			// A null result means the object is not attached to an instance or is in no folder.
			var instance = serviceObject.ServiceInstance;
			if (instance == null)
				return null;
			var folderName = instance.Folders.GetFolder(serviceObject.Name);
			if (folderName == null)
				return null;
			return folderName;
		}
	}
}
