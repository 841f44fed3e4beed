/*
 * Two plain data holders of identical shape, each a Guid ID, a name and a display name: one for
 * activities, one for workflow processes.
 */
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class WorkflowActivityProcess
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
    public class WorkflowProcess
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
