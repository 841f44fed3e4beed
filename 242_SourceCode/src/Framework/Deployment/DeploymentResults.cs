using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Represents the results of executing a package.
	/// </summary>
	[Serializable]
	public class DeploymentResults : IDisposable
	{
		#region Member Variables
		private StringCollection _output = null;
		private CompilerErrorCollection _errors = null;
		private bool _successful;
		private bool _isDisposed;
		#endregion

		#region Object Code
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentResults"/> class.
		/// </summary>
		public DeploymentResults()
		{
			// A new result starts as successful with no output and no errors.
			_output = new StringCollection();
			_errors = new CompilerErrorCollection();
			_successful = true;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the errors.
		/// </summary>
		/// <value>The errors.</value>
		public CompilerErrorCollection Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// Gets the output.
		/// </summary>
		/// <value>The output.</value>
		public StringCollection Output
		{
			get { return _output; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="DeploymentResults"/> was successful.
		/// </summary>
		/// <value>
		/// <c>true</c> if successful; otherwise, <c>false</c>.
		/// </value>
		public bool Successful
		{
			// Any error in the collection makes the result unsuccessful even when the flag is
			// still true.
			get { return !_errors.HasErrors && _successful; }
			internal set { _successful = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Merges the results with this instance.
		/// </summary>
		/// <param name="results">The results.</param>
		public void Merge(DeploymentResults results)
		{
			if (results == null)
				return;
			foreach (String output in results.Output)
			{
				Output.Add(output);
			}
			foreach (CompilerError error in results.Errors)
			{
				Errors.Add(error);
			}
			// One failed merged result makes this result fail for good; merging can never turn a
			// failure back into success.
			_successful &= results.Successful;
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing, and after disposal Output and Errors return null.
			if (_isDisposed) return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(_output != null) _output.Clear();
				if(_errors != null)_errors.Clear();
			}
			_output = null;
			_errors = null;
		}

		/// <summary>
		/// Gets a value indicating whether [is disposed].
		/// </summary>
		/// <value><c>true</c> if [is disposed]; otherwise, <c>false</c>.</value>
		public bool IsDisposed { get { return _isDisposed; } }
		#endregion
	}
}
