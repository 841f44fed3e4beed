/*
 * Groups constant schema identifiers for worklist, task, user, process, event, activity, framework
 * and core data, plus navigation variants for worklist and process.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class Uris
    {
        /// <summary>
        /// As const fields, these values are copied into each referencing assembly at compile time,
        /// so changing one requires rebuilding those callers.
        /// </summary>
        public const string Worklist = "http://schemas.k2.com/worklist/d1";
        public const string WorklistNavigation = "http://schemas.k2.com/worklist/d1:navigation";
        public const string Task = "http://schemas.k2.com/task/d1";
        public const string User = "http://schemas.k2.com/user/d1";
        public const string Process = "http://schemas.k2.com/process/d1";
        public const string ProcessNavigation = "http://schemas.k2.com/process/d1:navigation";
        public const string Event = "http://schemas.k2.com/event/d1";
        public const string Activity = "http://schemas.k2.com/activity/d1";
        public const string Framework = "http://schemas.k2.com/framework/d1";
        public const string Core = "http://schemas.k2.com/core/d1";
    }
}
