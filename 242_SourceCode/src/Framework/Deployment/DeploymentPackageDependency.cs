/*
 * Wraps the path of one dependency file and exposes the file-name part as its name. Disposal only
 * drops the path.
 */
using System;
using System.IO;
namespace SourceCode.Framework.Deployment
{
	public sealed class DeploymentPackageDependency : IDisposable
	{
		string _dependencyFile;

		public DeploymentPackageDependency(string dependencyFile)
		{
			_dependencyFile = dependencyFile;
		}

		public string DependencyName
		{
			get
			{
				// For example, a path ending in \lib\a.dll yields "a.dll".
				return Path.GetFileName(DependencyFile);
			}
		}

		public string DependencyFile
		{
			get
			{
				return _dependencyFile;
			}
			set
			{
				_dependencyFile = value;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			_dependencyFile = null;
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
