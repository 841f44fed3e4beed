/*
 * Collects validation results. AddError appends an entry and sets hasFailed, which nothing resets.
 * The entry's Type stays at its default, ValidationType.Error.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public class ValidationResults
	{
		private bool _hasFailed = false;
		private List<ValidationResult> _results;

		public bool hasFailed { get { return _hasFailed; } }
		public List<ValidationResult> Results { get { return _results; } }

		public ValidationResults()
		{
			this._results = new List<ValidationResult>();
		}

		public void AddError(string message, string ID = "")
		{
			this._hasFailed = true;
			this._results.Add(new ValidationResult()
			{
				Message = message,
				ID = ID
			});
		}
	}
}
