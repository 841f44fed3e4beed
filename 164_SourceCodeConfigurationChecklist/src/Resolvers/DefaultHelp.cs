using SourceCode.Configuration.Checklist.Storage;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for DefaultHelp.
	/// </summary>
	public class DefaultHelp : Resolver
	{
		/// <summary>
		/// Overrides ToString, so child values are ignored. The current directory is checked before
		/// InstallDir\Help. The result is an empty string when the file is in neither place.
		/// </summary>
		public override string ToString()
		{
            // Check the local directory first (for Analysis Tool)
            string filePath = System.IO.Path.Combine(System.Environment.CurrentDirectory, TaskResources.Lookup("default-help-file"));
            if (!System.IO.File.Exists(filePath))
            {
                // It wasn't there, try looking in the Install Dir\Help
                filePath = System.IO.Path.Combine(System.IO.Path.Combine(Instances.SC_Product.InstallDir, "Help"), TaskResources.Lookup("default-help-file"));
                if (!System.IO.File.Exists(filePath))
                {
                    // Still won't find it?  I guess it's not there.
                    filePath = "";
                }
            }

            return filePath;
		}
	}
}
