/*
 * Exposes an activity instance destination of a WorkflowTask's worklist item, reading each
 * property from the task only on first access and keeping it. Refresh must run before any getter,
 * because every getter goes through _task. Refresh swaps in a task and re-reads only the values
 * already cached. It also creates or updates the data and XML field wrappers for the destination.
 * ExpectedDuration and Priority setters pass their cached field by reference, the new value and a
 * setter delegate to the task's Change method.
 */
namespace SourceCode.Client.Workflow;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using SourceCode.Workflow.Client;

class ActivityInstanceDestination : IActivityInstanceDestination
{
    private readonly IDictionary<string, IDataField> _dataFields;
    private readonly IDictionary<string, IXmlField> _xmlFields;
    private int? _activityId;
    private int? _activityInstanceId;
    private string _description;
    private TimeSpan? _expectedDuration;
    private int? _id;
    private string _metadata;
    private string _name;
    private int? _priority;
    private int? _processInstanceId;
    private DateTime? _startDate;
    private WorkflowTask _task;

    public ActivityInstanceDestination()
    {
        // Field names are matched ignoring case, so "Amount" and "amount" share one entry.
        _dataFields = new Dictionary<string, IDataField>(StringComparer.OrdinalIgnoreCase);
        _xmlFields = new Dictionary<string, IXmlField>(StringComparer.OrdinalIgnoreCase);
    }

    public IDictionary<string, IDataField> DataFields => _dataFields;
    public IDictionary<string, IXmlField> XmlFields => _xmlFields;

    /// <summary>
    /// A null field means the value has not been read yet. The value is fetched once from the
    /// destination, stored, and the stored result is returned.
    /// </summary>
    public int ActivityId => _activityId ?? (_activityId = _task.WorklistItem.ActivityInstanceDestination.ActID).Value;

    public int ActivityInstanceId => _activityInstanceId ?? (_activityInstanceId = _task.WorklistItem.ActivityInstanceDestination.ActInstID).Value;

    public string Description => _description ?? (_description = _task.WorklistItem.ActivityInstanceDestination.Description);

    public TimeSpan ExpectedDuration
    {
        // The destination holds the duration as whole seconds. For example, 90 becomes 00:01:30.
        get => _expectedDuration ?? (_expectedDuration = TimeSpan.FromSeconds(_task.WorklistItem.ActivityInstanceDestination.ExpectedDuration)).Value;
        set
        {
            // The cache is filled first, so Change receives the current value through the ref
            // field. The delegate writes the new value truncated to whole seconds, so 2.7 seconds
            // is stored as 2.
            _expectedDuration ??= TimeSpan.FromSeconds(_task.WorklistItem.ActivityInstanceDestination.ExpectedDuration);
            _task.Change<TimeSpan?>(x => x.ActivityInstanceDestination.ExpectedDuration,
                                    x => x.WorklistItem.ActivityInstanceDestination.ExpectedDuration = (int)value.TotalSeconds,
                                    ref _expectedDuration, value, 20);
        }
    }

    public int Id => _id ?? (_id = _task.WorklistItem.ActivityInstanceDestination.ID).Value;

    public string Metadata => _metadata ?? (_metadata = _task.WorklistItem.ActivityInstanceDestination.MetaData);

    /// <summary>
    /// DisplayName wins unless it is null or empty, in which case the plain Name is used.
    /// </summary>
    public string Name => _name ?? (_name = string.IsNullOrEmpty(_task.WorklistItem.ActivityInstanceDestination.DisplayName) ? _task.WorklistItem.ActivityInstanceDestination.Name : _task.WorklistItem.ActivityInstanceDestination.DisplayName);

    public int Priority
    {
        get => _priority ?? (_priority = _task.WorklistItem.ActivityInstanceDestination.Priority).Value;
        set
        {
            // The cache is filled from the destination before Change receives the field by
            // reference, as in ExpectedDuration.
            _priority ??= _task.WorklistItem.ActivityInstanceDestination.Priority;
            _task.Change<int?>(x => x.ActivityInstanceDestination.Priority,
                               x => x.WorklistItem.ActivityInstanceDestination.Priority = value,
                               ref _priority, value, 20);
        }
    }

    public int ProcessInstanceId => _processInstanceId ?? (_processInstanceId = _task.WorklistItem.ActivityInstanceDestination.ProcInstID).Value;

    public DateTime StartDate => _startDate ?? (_startDate = _task.WorklistItem.ActivityInstanceDestination.StartDate).Value;

    /// <summary>
    /// Values never read stay null and are fetched later from the new task. Only values that were
    /// already read are refreshed here.
    /// </summary>
    public void Refresh(WorkflowTask task)
    {
        _task = task;

        if (_name is not null)
            _name = string.IsNullOrEmpty(task.WorklistItem.ActivityInstanceDestination.DisplayName) ? task.WorklistItem.ActivityInstanceDestination.Name : task.WorklistItem.ActivityInstanceDestination.DisplayName;
        if (_activityId is not null)
            _activityId = task.WorklistItem.ActivityInstanceDestination.ActID;
        if (_activityInstanceId is not null)
            _activityInstanceId = task.WorklistItem.ActivityInstanceDestination.ActInstID;
        if (_description is not null)
            _description = task.WorklistItem.ActivityInstanceDestination.Description;
        if (_expectedDuration is not null)
            _expectedDuration = TimeSpan.FromSeconds(task.WorklistItem.ActivityInstanceDestination.ExpectedDuration);
        if (_id is not null)
            _id = task.WorklistItem.ActivityInstanceDestination.ID;
        if (_metadata is not null)
            _metadata = task.WorklistItem.ActivityInstanceDestination.MetaData;
        if (_priority is not null)
            _priority = task.WorklistItem.ActivityInstanceDestination.Priority;
        if (_processInstanceId is not null)
            _processInstanceId = task.WorklistItem.ActivityInstanceDestination.ProcInstID;
        if (_startDate is not null)
            _startDate = task.WorklistItem.ActivityInstanceDestination.StartDate;
        // Existing wrappers are reused, so references handed out earlier stay valid. An unknown
        // name gets a wrapper whose expression points at the destination's DataFields and whose
        // setter writes the value by field name. Every wrapper is then bound to the current task
        // and field.
        foreach (SourceCode.Workflow.Client.DataField dataField in task.WorklistItem.ActivityInstanceDestination.DataFields)
        {
            if (!_dataFields.TryGetValue(dataField.Name, out var df))
                _dataFields.Add(
                    dataField.Name,
                    df = new DataField(
                        (Expression<Func<IWorkflowTask, IDictionary<string, IDataField>>>)(x => x.ActivityInstanceDestination.DataFields),
                        (wli2, n, v) => wli2.ActivityInstanceDestination.DataFields[n].Value = v));
            ((DataField)df).Refresh(task, dataField);
        }
        // The XML fields are keyed by the destination's field names, and their getter and setter
        // point at the destination's XmlFields.
        foreach (SourceCode.Workflow.Client.XmlField xmlField in task.WorklistItem.ActivityInstanceDestination.XmlFields)
        {
            if (!_xmlFields.TryGetValue(xmlField.Name, out var xf))
                _xmlFields.Add(
                    xmlField.Name,
                    xf = new XmlField(
                        (Expression<Func<IWorkflowTask, IDictionary<string, IXmlField>>>)(x => x.ActivityInstanceDestination.XmlFields),
                        (wli2, n, v) =>
                        {
                            // The reader from v is disposed once its outer XML is copied into the
                            // field. The process instance is then updated, which the data field
                            // setter does not do.
                            using (var reader = v())
                                wli2.ActivityInstanceDestination.XmlFields[n].Value = reader.ReadOuterXml();
                            wli2.ProcessInstance.Update();
                        }));
            ((XmlField)xf).Refresh(task, xmlField);
        }
    }

    /// <summary>
    /// These two values are constants and are never read from the task.
    /// </summary>
    public DateTime FinishDate => DateTime.MinValue;

    public WorkflowDestinationSatus Status => WorkflowDestinationSatus.Active;
}
