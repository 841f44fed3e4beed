using System;
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// A wizard that configures one object through a sequence of pages. The host calls Next, Back,
	/// Finish and Cancel; the wizard moves its current page over the pages that are visible and
	/// enabled, validating and deactivating a page before it leaves it forwards.
	/// </summary>
	public abstract class PropertyWizard : PersistableContainerObject, IPropertyWizard
	{
		private PropertyWizardDefinition _definition;
		private WizardPageCollection _pages;
		private IWizardPage _currentPage;
		private WizardModes _wizardMode;
		private bool _enabled = true;

		public event EventHandler WizardModeChanged;
		public event EventHandler EnabledChanged;

		protected PropertyWizard()
		{
			_pages = new WizardPageCollection(this);
		}

		#region Properties

		public PropertyWizardDefinition Definition
		{
			get { return _definition; }
			set { _definition = value; }
		}

		public WizardPageCollection Pages
		{
			get { return _pages; }
		}

		IWizardPage[] IPropertyWizard.Pages
		{
			// A new array each time: hosts clear the entries of the array they were given.
			get { return _pages.ToArray(); }
		}

		public IWizardPage CurrentPage
		{
			get { return _currentPage; }
			set { _currentPage = value; }
		}

		/// <summary>
		/// The page a host opens the wizard on; with none, the first page.
		/// </summary>
		public IWizardPage StartupPage { get; protected set; }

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

		public WizardModes WizardMode
		{
			get { return _wizardMode; }
		}

		/// <summary>
		/// The host the wizard runs in, from Execute on.
		/// </summary>
		public IWizardHostService Host { get; private set; }

		protected override IEnumerable ContainedList
		{
			get { return null; }
		}

		#endregion

		#region IPropertyWizard

		public bool CanConfigureInstance(object parent)
		{
			return OnCanConfigureInstance(parent);
		}

		public virtual void Initialize(WizardInitializeArgs args)
		{
		}

		public virtual void Execute(IWizardHostService host)
		{
			Host = host;
		}

		/// <summary>
		/// Completes the configuration once the wizard has finished. Declared before the page
		/// navigation members, whose signatures name WPF types, so that an override resolves
		/// without them.
		/// </summary>
		public virtual bool Complete()
		{
			return true;
		}

		/// <summary>
		/// Called by a host that runs the wizard on a drop without showing it, once it has executed.
		/// </summary>
		public virtual void WizardDroppedMustContinue(object parent, IWizardHostService host)
		{
		}

		public void Activated()
		{
			OnActivated();
		}

		public void Deactivated()
		{
			OnDeactivated();
		}

		public bool Next(IWizardHostService host)
		{
			Host = host;
			return OnNext(host);
		}

		public bool Back(IWizardHostService host)
		{
			Host = host;
			return OnBack(host);
		}

		public bool Finish(IWizardHostService host)
		{
			Host = host;
			return OnFinish(host);
		}

		public bool Cancel(IWizardHostService host)
		{
			Host = host;
			return OnCancel(host);
		}

		#endregion

		#region Overridables

		protected virtual bool OnCanConfigureInstance(object parent)
		{
			return true;
		}

		protected virtual void OnActivated()
		{
		}

		protected virtual void OnDeactivated()
		{
		}

		/// <summary>
		/// Moves to the next visible, enabled page once the current page validates.
		/// </summary>
		protected virtual bool OnNext(IWizardHostService host)
		{
			IWizardPage next = FindPage(_currentPage, 1);
			if (next == null || (_currentPage != null && !_currentPage.Validate()))
				return false;

			return OnNavigateToPage((WizardPage)next, Direction.Forward);
		}

		/// <summary>
		/// Moves to the previous visible, enabled page; the current page is not validated.
		/// </summary>
		protected virtual bool OnBack(IWizardHostService host)
		{
			IWizardPage previous = FindPage(_currentPage, -1);
			if (previous == null)
				return false;

			return OnNavigateToPage((WizardPage)previous, Direction.Backward);
		}

		/// <summary>
		/// Finishing needs the current page to validate, and deactivates it so that it saves.
		/// </summary>
		protected virtual bool OnFinish(IWizardHostService host)
		{
			if (_currentPage != null && !(_currentPage.Validate() && _currentPage.Deactivate()))
				return false;

			return _pages.Count == 0 || FinishPages();
		}

		/// <summary>
		/// Every visible page finishes; a page that refuses keeps the wizard open. Kept apart so that a wizard
		/// without pages finishes without loading the pages' window types.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool FinishPages()
		{
			foreach (WizardPage page in _pages)
				if (page.Visible && !page.Finish())
					return false;
			return true;
		}

		protected virtual bool OnCancel(IWizardHostService host)
		{
			return true;
		}

		/// <summary>
		/// Leaves the current page and activates the destination. A page that refuses to
		/// deactivate keeps the wizard where it is.
		/// </summary>
		protected virtual bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			if (destinationPage == null)
				return false;

			if (_currentPage != null && _currentPage != destinationPage && !_currentPage.Deactivate())
				return false;

			_currentPage = destinationPage;
			destinationPage.Activate();
			return true;
		}

		public void SetWizardMode(WizardModes mode)
		{
			if (_wizardMode == mode)
				return;

			_wizardMode = mode;
			OnWizardModeChanged();
		}


		protected virtual void OnWizardModeChanged()
		{
			if (WizardModeChanged != null)
				WizardModeChanged(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// The nearest visible, enabled page from the given one in the given direction; from no
		/// page, the first one.
		/// </summary>
		private IWizardPage FindPage(IWizardPage from, int step)
		{
			IList pages = _pages;
			int index = from == null ? (step > 0 ? -1 : pages.Count) : pages.IndexOf(from);
			for (int i = index + step; i >= 0 && i < pages.Count; i += step)
			{
				IWizardPage page = (IWizardPage)pages[i];
				if (page.Visible && page.Enabled)
					return page;
			}
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _pages != null)
			{
				foreach (IWizardPage page in _pages.ToArray())
					page.Dispose();
				_pages.Clear();
			}

			_currentPage = null;
			StartupPage = null;
			Host = null;

			base.Dispose(disposing);
		}
	}
}
