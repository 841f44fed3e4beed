namespace SourceCode.Install.Package.Repositories
{
	using System;
	using System.IO;

	/// <summary>
	/// Value type pairing a path relative to the repository root with that file's in-memory
	/// contents.
	/// </summary>
	public struct PathStreamPair
	{
		public string Path { get; set; }

		public MemoryStream Stream { get; set; }

		public PathStreamPair(string path, MemoryStream stream)
		{
			Path = path;
			Stream = stream;
		}

		#region Overriden Methods

		/// <summary>
		/// Shows the path alone, so a list of pairs prints as file names.
		/// </summary>
		public override string ToString() => Path;
		#endregion Overriden Methods
	}

	public static class RepositoryHelper
	{
		/// <summary>
		/// Set up the FileRepository's location and load it. This will look for the repository file
		/// in "[INSTALLDIR]\Setup", or in the current directory when no install directory is known.
		/// </summary>
		public static void InitializeFileRepository()
		{
			Logging.Log.Write("Start.");

			// Only a FileRepository gets a location and is loaded here; any other repository type
			// is left untouched.
			if (SystemMetadata.Repository is FileRepository)
			{
				var location = Path.Combine(Environment.CurrentDirectory, "InstallHistoryRepository.ihr");
				// An install directory, when known, overrides the working-directory default and
				// puts the file under its Setup folder.
				if (VariableStore.Store.VariableExists("[INSTALLDIR]"))
					location = Path.Combine(VariableStore.Store.GetVariable("[INSTALLDIR]"), @"Setup\InstallHistoryRepository.ihr");

				SystemMetadata.Repository.Location = location;
				SystemMetadata.Repository.Load();
			}

			Logging.Log.Write("Done.");
		}
	}
}
