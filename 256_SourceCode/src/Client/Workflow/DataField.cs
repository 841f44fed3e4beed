/*
 * Wraps one workflow data field of a task, holding its name, value, hidden flag and type. Refresh
 * binds it to a WorkflowTask and copies values from a client data field. It has to run before
 * Value is set, since the setter calls Change on that task. Setting Value passes Change an
 * accessor built from the constructor's dictionary selector plus the field name, and an action
 * that forwards the new value through the setter delegate.
 */
using SourceCode.Workflow.Client;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SourceCode.Client.Workflow
{
	internal class DataField : IDataField
	{
		#region Constructors and Destructors

		public DataField(Expression<Func<IWorkflowTask, System.Collections.Generic.IDictionary<string, IDataField>>> dataFields, Action<WorklistItem, string, object> setter)
		{
			_dataFields = dataFields;
			_setter = setter;
		}

		#endregion

		#region Fields

		/// <summary>
		/// The dictionary's indexer is its only property that takes one index parameter.
		/// </summary>
		private static readonly PropertyInfo DictionaryIndexer = (typeof(System.Collections.Generic.IDictionary<string, IDataField>).GetProperties()).FirstOrDefault(x => x.GetIndexParameters().Length == 1);

		private readonly Expression<Func<IWorkflowTask, System.Collections.Generic.IDictionary<string, IDataField>>> _dataFields;

		private WorkflowTask _task;

		private bool _isHidden;
		private Action<WorklistItem, string, object> _setter;
		private string _name;
		private object _value;

		#endregion

			public string Name { get { return _name; } }

		public object Value
		{
			get { return _value; }
			set
			{
				_task.Change(CreateAccessor(_dataFields, _name), x => _setter(x.WorklistItem, Name, value), ref _value, value, 100);
			}
		}

		#region Public Methods and Operators


		public void Refresh(WorkflowTask task, SourceCode.Workflow.Client.DataField df)
		{
			_task = task;
			_name = df.Name;
			_value = df.Value;
			_isHidden = df.Hidden;
			_type = df.ValueType;

		}

		private static Expression<Func<IWorkflowTask, object>> CreateAccessor(Expression<Func<IWorkflowTask, System.Collections.Generic.IDictionary<string, IDataField>>> dataFields, string name)
		{
			Expression<Func<IWorkflowTask, System.Collections.Generic.IDictionary<string, IDataField>>> origin = dataFields;
			var parameter = origin.Parameters[0];
			// The new lambda reuses the selector's own parameter so its body stays bound; for the
			// name "Amount" it reads selector(task)["Amount"].Value.
			return Expression.Lambda<Func<IWorkflowTask, object>>(Expression.Property(Expression.MakeIndex(origin.Body, DictionaryIndexer, new Expression[] { Expression.Constant(name) }), "Value"), parameter);	
		}

		#endregion
		#region Public Properties


		public bool IsHidden
		{
			get
			{
				return _isHidden;
			}
			set
			{
				_isHidden = value;
			}
		}
		#endregion

		/// <summary>
		/// Stays String until Refresh copies the client field's type.
		/// </summary>
		private DataFieldType _type = DataFieldType.String;
		public DataFieldType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
	}
}
