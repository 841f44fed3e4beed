/*
 * Lazily builds one file-backed repository under the install directory's Setup folder on the first
 * read of Repository, then returns that same instance on later reads.
 */
using System.IO;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package
{
	public static class SystemMetadata
	{
		public static IRepository Repository
		{
			get
			{
				if (_repository == null) _repository = GetRepository();
				return _repository;
			}
		}
		static IRepository _repository;

		static IRepository GetRepository()
		{
			var registry = Path.Combine(DefaultFolderPaths.InstallDir, @"Setup\InstallHistoryRepository.ihr");
			return new FileRepository(registry, "1.0.0.1");
		}
	}
}
