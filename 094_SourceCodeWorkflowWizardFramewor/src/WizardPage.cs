using System;
using System.Windows.Controls;
using SourceCode.Framework;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// A page of a property wizard. The wizard activates a page when it moves onto it, validates
	/// and deactivates it when it moves on, and steps only through pages that are visible and
	/// enabled.
	/// </summary>
	public class WizardPage : UserControl, IWizardPage
	{
		private bool _visible = true;
		private bool _enabled = true;
		private bool _isDisposed;

		public event EventHandler VisibilityChanged;
		public event EventHandler EnabledChanged;

		public WizardPage()
		{
			IsTitleBarVisible = true;
			IsInfoBarVisible = true;
		}

		public WizardPage(PersistableContainerObject dataObject)
			: this()
		{
			DataObject = dataObject;
		}

		/// <summary>
		/// The object the page edits.
		/// </summary>
		public PersistableContainerObject DataObject { get; set; }

		/// <summary>
		/// The wizard whose page collection holds this page.
		/// </summary>
		public PropertyWizard Wizard { get; internal set; }

		public bool IsTitleBarVisible { get; set; }
		public object TitleBarContent { get; set; }
		public bool IsInfoBarVisible { get; set; }
		public object InfoBarContent { get; set; }
		public string PageHelpIndex { get; set; }

		public bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible == value)
					return;
				_visible = value;
				if (VisibilityChanged != null)
					VisibilityChanged(this, EventArgs.Empty);
			}
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		public bool Activate()
		{
			return OnActivate();
		}

		public bool Deactivate()
		{
			return OnDeactivate();
		}

		public bool Validate()
		{
			return OnValidate();
		}

		public void AfterPageDisplayed()
		{
			OnAfterPageDisplayed();
		}

		public void SetPluginContext()
		{
			OnSetPluginContext();
		}

		protected virtual bool OnActivate()
		{
			return true;
		}

		protected virtual bool OnDeactivate()
		{
			return true;
		}

		protected virtual bool OnValidate()
		{
			return true;
		}

		protected virtual void OnAfterPageDisplayed()
		{
		}

		protected virtual void OnSetPluginContext()
		{
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				VisibilityChanged = null;
				EnabledChanged = null;
				DataObject = null;
				Wizard = null;
			}
		}
	}
}
