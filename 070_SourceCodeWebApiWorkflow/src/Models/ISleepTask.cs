/*
 * A model can give a sleep as SleepFor, SleepUntil, or neither.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Models {

    public interface ISleepTask {

        int? SleepFor { get; set; }
        DateTime? SleepUntil { get; set; }

    }

}
