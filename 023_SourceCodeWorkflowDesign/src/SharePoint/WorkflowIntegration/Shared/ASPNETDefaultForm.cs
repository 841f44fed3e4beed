using System;
using System.Drawing;
 
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
 



namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// Represents a single ASP.NET single page for outcomes.
	/// </summary>
	public class ASPNETDefaultForm : IDisposable
	{
		#region Variables

		private bool _isDisposed;
		private string _name;
		private string _description;
		/// <summary>
		/// The form owns the bitmap it was given and disposes it on Dispose, so a caller must not
		/// keep using that bitmap after disposing the form.
		/// </summary>
		private Bitmap _thumbnail;

		#endregion

		#region Constructor

		/// <summary>
		/// Initialize a new instance of the ASPNETDefaultForm class.
		/// </summary>
		/// <param name="Name">Default name for single ASP.NET page for outcomes.</param>
		/// <param name="Description">Description for single ASP.NET page for outcomes.</param>
		/// <param name="Thumbnail">The thumbnail image.</param>
		public ASPNETDefaultForm(string Name, string Description, Bitmap Thumbnail)
		{
			this.Name = Name;
			this.Description = Description;
			// The bitmap is stored as given, not copied.
			this.Thumbnail = Thumbnail;
		}

		#endregion

		#region Finalize/Dispose Members

		~ASPNETDefaultForm()
		{
			this.Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose of the object.
		/// </summary>
		public void Dispose()
		{
			// A second call returns at once, so the bitmap is never disposed twice through this
			// method.
			if (_isDisposed == true)
				return;

			this.Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Implements the disposed design pattern.
		/// </summary>
		/// <param name="disposing">Are we disposing or finalizing.</param>
		/// <remarks>If we are disposing then call Dispose on all internal disposable members.  If we are
		/// //finalizing the dispose all unmanaged resources (i.e. handles owned by this class only).</remarks>
		protected virtual void Dispose(bool disposing)
		{
			// The bitmap is disposed only on the explicit Dispose path. The finalizer only drops
			// the reference, because the bitmap may already have been finalized.
			if (disposing)
			{
				if (_thumbnail != null)
					_thumbnail.Dispose();

				_thumbnail = null;
			}

			_name = null;
			_description = null;
			// All references are cleared on both paths, so Name, Description and Thumbnail return
			// null after disposal.
			_thumbnail = null;
		}

		/// <summary>
		/// Is the object disposed.  This member is thread safe.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Specifies the name of the ASP.NET single page for outcomes.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Specifies the description for the ASP.NET single page for outcomes.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Specifies the thumbnail image for the ASP.NET single page for outcomes.
		/// </summary>
		public Bitmap Thumbnail
		{
			get { return _thumbnail; }
			// Assigning a new bitmap does not dispose the old one.
			set { _thumbnail = value; }
		}


		#endregion
	}
}
