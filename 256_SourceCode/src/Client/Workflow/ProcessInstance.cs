/*
 * Holds one process instance's values, either as lazily filled caches over a WorkflowTask's work
 * list item or as a snapshot of a client ProcessInstance. Each property getter reads its value
 * from the task on first access and keeps it; a null backing field means the value is not loaded.
 * Refresh with a task switches the source and re-reads only the values already loaded. Refresh
 * with a client process instance loads every value at once, without a task. The ExpectedDuration
 * and Priority setters hand changes to the task's Change method, while the Name, FullName,
 * Description and Folio setters only replace the cached value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using SourceCode.Workflow.Client;
using SourceCodeWorkflowClient = SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{
	internal class ProcessInstance : IProcessInstance
	{
		//-- IProcessInstance --//

		private IDictionary<string, IDataField> _dataFields;

		public IDictionary<string, IDataField> DataFields
		{
			get
			{
				if (_dataFields == null)
				{
					// Built on first access from the task's process instance; Refresh with a task
					// rebuilds it only if it has already been read.
					_dataFields = GetDataFields();
				}

				return _dataFields;
			}
		}

		private IDictionary<string, IXmlField> _xmlFields;

		public IDictionary<string, IXmlField> XmlFields
		{
			get
			{
				if (_xmlFields == null)
				{
					_xmlFields = GetXmlFields();
				}

				return _xmlFields;
			}
		}

		private string _name;

		public string Name
		{
			get
			{
				// Null also means not loaded, so if the source name is null it is read again on
				// every access.
				if (_name == null)
				{
					_name = _task.WorklistItem.ProcessInstance.Name;
				}

				return _name;
			}
			set { _name = value; }
		}

		private string _fullName;

		public string FullName
		{
			get
			{
				if (_fullName == null)
				{
					_fullName = _task.WorklistItem.ProcessInstance.FullName;
				}

				return _fullName;
			}
			set { _fullName = value; }
		}

		private DateTime? _startDate;

		public DateTime StartDate
		{
			get
			{
				// The value is read once and then served from the cache until a Refresh replaces
				// it.
				if (_startDate == null)
				{
					_startDate = _task.WorklistItem.ProcessInstance.StartDate;
				}

				return _startDate.Value;
			}
		}

		private string _description;

		public string Description
		{
			get
			{
				if (_description == null)
				{
					_description = _task.WorklistItem.ProcessInstance.Description;
				}

				return _description;
			}
			set { _description = value; }
		}

		private TimeSpan? _expectedDuration;

		public TimeSpan ExpectedDuration
		{
			get
			{
				if (_expectedDuration == null)
				{
					// The source keeps the duration in whole seconds, so 3600 becomes a one-hour
					// TimeSpan.
					_expectedDuration = TimeSpan.FromSeconds(_task.WorklistItem.ProcessInstance.ExpectedDuration);
				}

				return _expectedDuration.Value;
			}
			set
			{
				// HACK: Since we cannot observe automically any extrinsic state gets all contextual state.
				//       So we capture the state here when this field mutates...
				if (_expectedDuration == null)
				{
					_expectedDuration = TimeSpan.FromSeconds(_task.WorklistItem.ProcessInstance.ExpectedDuration);
				}

				// The new value is stored back as whole seconds by truncating TotalSeconds, so
				// 90.7 seconds becomes 90. The cached value is passed by ref together with the new
				// one.
				_task.Change(x => ExpectedDuration, x => x.WorklistItem.ProcessInstance.ExpectedDuration = (int)value.TotalSeconds, ref _expectedDuration, value);
			}
		}

		private Guid? _guid;

		public Guid Guid
		{
			get
			{
				if (_guid == null)
				{
					_guid = _task.WorklistItem.ProcessInstance.Guid;
				}

				return _guid.Value;
			}
		}

		private int? _id;

		public int Id
		{
			get
			{
				if (_id == null)
				{
					_id = _task.WorklistItem.ProcessInstance.ID;
				}

				return _id.Value;
			}
		}

		private string _formUrl;

		public string FormUrl
		{
			get
			{
				if (_formUrl == null)
				{
					_formUrl = _task.WorklistItem.ProcessInstance.MetaData;
				}

				return _formUrl;
			}
		}

		private int? _priority;

		public int Priority
		{
			get
			{
				if (_priority == null)
				{
					_priority = _task.WorklistItem.ProcessInstance.Priority;
				}

				return _priority.Value;
			}
			set
			{
				// HACK: Since we cannot observe automically any extrinsic state gets all contextual state.
				//       So we capture the state here when this field mutates...
				if (_priority == null)
				{
					_priority = _task.WorklistItem.ProcessInstance.Priority;
				}

				// Same pattern as ExpectedDuration: the cached value is loaded first, then passed
				// by ref with the new value to the task's Change method.
				_task.Change(x => x.ProcessInstance.Priority, x => x.WorklistItem.ProcessInstance.Priority = value, ref _priority, value);
			}
		}

		private ProcessInstanceStatus? _status;

		public ProcessInstanceStatus Status
		{
			get
			{
				if (_status == null)
				{
					_status = _task.WorklistItem.ProcessInstance.Status1;
				}

				return _status.Value;
			}
		}

		private string _folio;

		public string Folio
		{
			get
			{
				if (_folio == null)
				{
					_folio = _task.WorklistItem.ProcessInstance.Folio;
				}

				return _folio;
			}
			set
			{
				// Unlike Priority, a folio change is kept only in this object and is not passed to
				// the task.
				_folio = value;
			}
		}

		//-- Methods --//

		private WorkflowTask _task;

		/// <summary>
		/// Values never read stay unloaded and are read from the new task on first access. Cached
		/// data and XML field dictionaries are rebuilt, so their entries are replaced with new
		/// objects.
		/// </summary>
		public void Refresh(WorkflowTask task)
		{
			_task = task;

			if (_name != null)
			{
				_name = task.WorklistItem.ProcessInstance.Name;
			}

			if (_fullName != null)
			{
				_fullName = task.WorklistItem.ProcessInstance.FullName;
			}

			if (_startDate != null)
			{
				_startDate = task.WorklistItem.ProcessInstance.StartDate;
			}

			if (_description != null)
			{
				_description = task.WorklistItem.ProcessInstance.Description;
			}

			if (_expectedDuration != null)
			{
				_expectedDuration = TimeSpan.FromSeconds(task.WorklistItem.ProcessInstance.ExpectedDuration);
			}

			if (_guid != null)
			{
				_guid = task.WorklistItem.ProcessInstance.Guid;
			}

			if (_id != null)
			{
				_id = task.WorklistItem.ProcessInstance.ID;
			}

			if (_formUrl != null)
			{
				_formUrl = task.WorklistItem.ProcessInstance.MetaData;
			}

			if (_priority != null)
			{
				_priority = task.WorklistItem.ProcessInstance.Priority;
			}

			if (_status != null)
			{
				_status = task.WorklistItem.ProcessInstance.Status1;
			}

			if (_folio != null)
			{
				_folio = task.WorklistItem.ProcessInstance.Folio;
			}

			if (_dataFields != null)
			{
				_dataFields = GetDataFields();
			}

			if (_xmlFields != null)
			{
				_xmlFields = GetXmlFields();
			}
		}

		/// <summary>
		/// Keys are case-insensitive, so two source fields whose names differ only in case share
		/// one entry, which the later field refreshes again. Each entry's setter writes the value
		/// onto the work list item passed to it and then calls Update on that item's process
		/// instance.
		/// </summary>
		private IDictionary<string, IDataField> GetDataFields()
		{
			var output = new Dictionary<string, IDataField>(StringComparer.OrdinalIgnoreCase);
			foreach (SourceCodeWorkflowClient.DataField field in _task.WorklistItem.ProcessInstance.DataFields)
			{
				if (output.TryGetValue(field.Name, out IDataField local) == false)
				{
					local = new DataField(x => x.ProcessInstance.DataFields, (wli2, n, v) =>
						{
							wli2.ProcessInstance.DataFields[n].Value = v;
							wli2.ProcessInstance.Update();
						});
					output.Add(field.Name, local);
				}
				((DataField)local).Refresh(_task, field);
			}

			return output;
		}

		/// <summary>
		/// Same shape as GetDataFields, except that the setter reads the supplied XmlReader to its
		/// outer XML before assigning the value and calling Update.
		/// </summary>
		private IDictionary<string, IXmlField> GetXmlFields()
		{
			var output = new Dictionary<string, IXmlField>(StringComparer.OrdinalIgnoreCase);
			foreach (SourceCodeWorkflowClient.XmlField field in _task.WorklistItem.ProcessInstance.XmlFields)
			{
				if (output.TryGetValue(field.Name, out IXmlField local) == false)
				{
					local = new XmlField(x => x.ProcessInstance.XmlFields, (wli2, n, v) =>
						{
							using (XmlReader reader = v())
							{
								wli2.ProcessInstance.XmlFields[n].Value = reader.ReadOuterXml();
							}

							wli2.ProcessInstance.Update();
						});
					output.Add(field.Name, local);
				}
				((XmlField)local).Refresh(_task, field);
			}

			return output;
		}

		/// <summary>
		/// Replaces every cached value, including both field dictionaries, from the given client
		/// instance, and leaves _task as it was. Fields are refreshed with a null task. The data
		/// field setter built here assigns the value without calling Update, while the XML field
		/// setter still calls Update.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		public void Refresh(SourceCodeWorkflowClient.ProcessInstance pi)
		{
			_name = pi.Name;
			_fullName = pi.FullName;
			_startDate = pi.StartDate;
			_description = pi.Description;
			_expectedDuration = TimeSpan.FromSeconds(pi.ExpectedDuration);
			_guid = pi.Guid;
			_id = pi.ID;
			_formUrl = pi.MetaData;
			_priority = pi.Priority;
			_status = pi.Status1;
			_folio = pi.Folio;

			_dataFields = new Dictionary<string, IDataField>(StringComparer.OrdinalIgnoreCase);
			_xmlFields = new Dictionary<string, IXmlField>(StringComparer.OrdinalIgnoreCase);

			foreach (SourceCode.Workflow.Client.DataField field in pi.DataFields)
			{
				if (_dataFields.TryGetValue(field.Name, out IDataField local) == false)
				{
					local = new DataField(x => x.ProcessInstance.DataFields, (wli2, n, v) => wli2.ProcessInstance.DataFields[n].Value = v);
					_dataFields.Add(field.Name, local);
				}
				((DataField)local).Refresh(null, field);
			}

			foreach (SourceCode.Workflow.Client.XmlField field in pi.XmlFields)
			{
				if (_xmlFields.TryGetValue(field.Name, out IXmlField local) == false)
				{
					local = new XmlField(x => x.ProcessInstance.XmlFields, (wli2, n, v) =>
						{
							using (XmlReader reader = v())
							{
								wli2.ProcessInstance.XmlFields[n].Value = reader.ReadOuterXml();
							}

							wli2.ProcessInstance.Update();
						});
					_xmlFields.Add(field.Name, local);
				}
				((XmlField)local).Refresh(null, field);
			}
		}
	}
}
