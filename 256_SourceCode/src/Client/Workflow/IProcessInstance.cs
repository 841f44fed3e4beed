/*
 * A process instance with its name, description, data and XML fields keyed by name, Guid and id,
 * form URL, timing, status and folio. Only ExpectedDuration and Priority are settable; both the
 * connection's StartProcessInstance and the set's Start take one instance and return one.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Client.Workflow
{
    public interface IProcessInstance
    {
        IDictionary<string, IDataField> DataFields { get; }

        IDictionary<string, IXmlField> XmlFields { get; }

        string Name { get; }

        string FullName { get; }

        string Description { get; }

        TimeSpan ExpectedDuration { get; set; }

        Guid Guid { get; }

        int Id { get; }

        string FormUrl { get; }

        int Priority { get; set; }

        DateTime StartDate { get; }

        ProcessInstanceStatus Status { get; }

        string Folio { get; }
    }
}
