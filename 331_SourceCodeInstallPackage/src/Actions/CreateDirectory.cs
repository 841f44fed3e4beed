/*
 * Creates the folder named by the target's Destination parameter, including any missing parent
 * folders, and turns any exception into a logged false result. A folder that already exists counts
 * as success, because Directory.CreateDirectory leaves it as it is.
 */
using System;
using System.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
    public class CreateDirectory : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("Destination", true) { Required = true, DesiredvalueType = DesiredValueType.Folder }
        };

        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start CreateDirectory");
            bool success = false;
            try
            {
                Target t = target as Target;
                var dest = t.GetValue(TargetParameters["Destination"]);
                // A target that is not a Target makes t null; the resulting exception is caught
                // below like any I/O error.
                Directory.CreateDirectory(t.GetValue(TargetParameters["Destination"]));
                success = true;
                Log.Write("Directory created.");
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Could not create directory: {0}", ex));
            }
            Log.WriteUnindent(string.Format("End CreateDirectory, result: {0}", success));
            return success;
        }

        public CreateDirectory()
        {
        }
    }
}
