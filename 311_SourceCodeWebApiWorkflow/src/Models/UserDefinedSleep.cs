/*
 * Sleep request body with a relative SleepFor that Range limits to at least 1, or an absolute
 * SleepUntil checked by ValidateDateRange.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Utils;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class UserDefinedSleep : SchemaProvider
    {
        [Range(1, int.MaxValue)]
        public int? SleepFor { get; set; }

        [ValidateDateRange]
        public DateTime? SleepUntil { get; set; }


        public override object CreateExample() => GetSwaggerExample<UserDefinedSleep>();
    }
}
