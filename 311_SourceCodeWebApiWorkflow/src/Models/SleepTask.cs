/*
 * Optional sleep settings: a duration count, or a time to sleep until.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class SleepTask : ISleepTask
    {
        public int? SleepFor { get; set; }
        public DateTime? SleepUntil { get; set; }
    }
}
