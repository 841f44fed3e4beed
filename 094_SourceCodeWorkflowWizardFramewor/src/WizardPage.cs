using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Controls;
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
		private readonly List<K2Error> _errors = new List<K2Error>();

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
		public PropertyWizard Wizard { get; set; }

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

		public bool Finish()
		{
			return OnFinish();
		}

		public void AfterPageDisplayed()
		{
			OnAfterPageDisplayed();
		}

		/// <summary>
		/// The page's object as a stream for the host to drag out of the page; null when the page has nothing to drag.
		/// </summary>
		public virtual System.IO.Stream GetDataObject()
		{
			return null;
		}

		public void SetPluginContext()
		{
			OnSetPluginContext();
		}

		/// <summary>
		/// Runs once the page has joined its wizard.
		/// </summary>
		public void Initialize()
		{
			OnInitialize();
		}

		/// <summary>
		/// Marks a control of the page as in error, with the message (and header) its balloon shows.
		/// </summary>
		public void ShowK2Error(object applyToControl, string errorMessage)
		{
			ShowK2Error(applyToControl, errorMessage, "Error");
		}

		public void ShowK2Error(object applyToControl, string errorMessage, string header)
		{
			K2Error error = _errors.Find(e => e.PlacementControl == applyToControl);
			if (error == null)
			{
				error = new K2Error((UIElement)applyToControl);
				_errors.Add(error);
			}
			error.ErrorMessage = errorMessage;
			error.Header = header;
			error.Show();
		}

		public bool HasK2Error(object applyToControl)
		{
			return _errors.Exists(e => e.PlacementControl == applyToControl);
		}

		public void HideK2Error(object applyToControl)
		{
			K2Error error = _errors.Find(e => e.PlacementControl == applyToControl);
			if (error != null)
				error.Close();
		}

		protected virtual void OnInitialize()
		{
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

		/// <summary>
		/// Runs when the wizard finishes, for every visible page; a page that refuses keeps the wizard open.
		/// </summary>
		protected virtual bool OnFinish()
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
