/*
 * Request body for putting a task to sleep, either for a number of minutes or until an absolute
 * time. Each value is validated independently by its attribute.
 */
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Utils;
using System;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class UserDefinedSleep : SchemaProvider
    {
        /// <summary>
        /// Duration time in minutes
        /// </summary>
        [Range(1, int.MaxValue)]
        public int? SleepFor { get; set; }

        /// <summary>
        /// Absolute datetime
        /// </summary>
        [ValidateDateRange]
        public DateTime? SleepUntil { get; set; }

        public override object CreateExample() => GetSwaggerExample<UserDefinedSleep>();
    }
}
