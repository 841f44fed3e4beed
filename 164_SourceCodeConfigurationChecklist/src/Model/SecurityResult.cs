using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.View;
using System;

namespace SourceCode.Configuration.Checklist.Model
{
	/// <summary>
	/// Summary description for SecurityResult.
	/// </summary>
	public class SecurityResult : Result
	{
		/// <summary>
		/// The exception that occurred.
		/// </summary>
		public Exception Exception;

		#region Constructors

		/// <summary>
		/// Always a failed result, shown with the fixed permission-check message. This constructor
		/// leaves Exception unset.
		/// </summary>
		public SecurityResult(Task parent) : base(parent, false)
		{
			Initialize();
		}
		#endregion
		public override void GenerateView(IDataView view)
		{
			base.GenerateView(view);
		    view.CreateText(Resources.Ex_Security);
		}
	}
}
