/*
 * Marks a task failed because of an exception, becomes that task's result, and shows the
 * exception's full text in red under the task title.
 */
using SourceCode.Configuration.Checklist.View;
using System;
using System.Drawing;

namespace SourceCode.Configuration.Checklist.Model
{
	/// <summary>
	/// Summary description for ExceptionResult.
	/// </summary>
	public class ExceptionResult : Result
	{
		#region Exposed Members
		/// <summary>
		/// The exception that occurred.
		/// </summary>
		public Exception Exception;
		#endregion
		#region Constructors
		public ExceptionResult(Task parent, Exception exception) : base(parent,false)
		{
			Exception = exception;
			// Publishes this result on the parent task, so it runs only after Exception is set.
			Initialize();
		}
		#endregion
		public override void GenerateView(IDataView view)
		{
			base.GenerateView(view);
			view.CreateText(Exception.ToString()).ForeColor = Color.Red;
		}
	}
}
