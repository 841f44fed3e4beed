/*
 * One destination of an activity instance: ids that link it back to its activity and process
 * instance, data and XML fields keyed by name, timing, priority and status. Only ExpectedDuration
 * and Priority are settable. FinishDate is a plain DateTime rather than a nullable one, so an
 * unfinished destination still returns a value for it.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Client.Workflow
{
    public interface IActivityInstanceDestination
    {
        IDictionary<string, IDataField> DataFields { get; }

        IDictionary<string, IXmlField> XmlFields { get; }

        int ActivityId { get; }

        int ActivityInstanceId { get; }

        string Description { get; }

        TimeSpan ExpectedDuration { get; set; }

        int Id { get; }

        string Metadata { get; }

        string Name { get; }

        int Priority { get; set; }

        int ProcessInstanceId { get; }

        DateTime StartDate { get; }

        DateTime FinishDate { get; }

        WorkflowDestinationSatus Status { get; }
    }
}
