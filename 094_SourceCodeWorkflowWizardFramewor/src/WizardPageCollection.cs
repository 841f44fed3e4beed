/*
 * Keeps a property wizard's pages in order and binds each added page to the wizard given to the
 * constructor. Changes made through List pass through the CollectionBase hooks: OnValidate rejects
 * anything that is not a WizardPage, the complete hooks set the page's Wizard and raise
 * CollectionChanged, and a Clear reports every removed page in one Reset event.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using SourceCode.Framework;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// The pages of a property wizard, in the order the wizard steps through them. A page added
	/// here belongs to the wizard that owns the collection.
	/// </summary>
	public class WizardPageCollection : CollectionBase
	{
		private readonly PropertyWizard _wizard;
		/// <summary>
		/// Non-null only between OnClear and OnClearComplete, where it holds a copy of the pages
		/// being cleared.
		/// </summary>
		private ArrayList _clearing;

		public event EventHandler<WizardPageCollectionArgs> CollectionChanged;

		public WizardPageCollection(PropertyWizard wizard)
		{
			_wizard = wizard;
		}

		public WizardPage this[int index]
		{
			get { return (WizardPage)List[index]; }
			set { List[index] = value; }
		}

		public WizardPage this[string name]
		{
			get
			{
				foreach (WizardPage page in List)
					if (page.Name == name)
						return page;
				return null;
			}
		}

		public int Add(WizardPage page)
		{
			return List.Add(page);
		}

		public void Insert(int index, WizardPage page)
		{
			List.Insert(index, page);
		}

		public void Remove(WizardPage page)
		{
			List.Remove(page);
		}

		public bool Contains(WizardPage page)
		{
			return List.Contains(page);
		}

		public int IndexOf(WizardPage page)
		{
			return List.IndexOf(page);
		}

		public IWizardPage[] ToArray()
		{
			return (IWizardPage[])InnerList.ToArray(typeof(IWizardPage));
		}

		protected override void OnValidate(object value)
		{
			if (!(value is WizardPage))
				throw new ArgumentException("Only wizard pages can be added.", "value");
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((WizardPage)value).Wizard = _wizard;
			((WizardPage)value).Initialize();
			// Wizard is set before Initialize runs, and both happen before the Add event, so
			// handlers receive a page already bound to this wizard.
			OnCollectionChanged(NotifyCollectionChangedAction.Add, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnCollectionChanged(NotifyCollectionChangedAction.Remove, value);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			((WizardPage)newValue).Wizard = _wizard;
			// A replacement is reported as two events: Remove for the old page first, then Add for
			// the new one.
			OnCollectionChanged(NotifyCollectionChangedAction.Remove, oldValue);
			OnCollectionChanged(NotifyCollectionChangedAction.Add, newValue);
		}

		protected override void OnClear()
		{
			// The inner list is emptied between this hook and OnClearComplete, so this copy is the
			// only record of the removed pages; no per-page Remove events are raised.
			_clearing = new ArrayList(InnerList);
		}

		protected override void OnClearComplete()
		{
			ArrayList cleared = _clearing;
			_clearing = null;
			if (CollectionChanged != null)
				CollectionChanged(this, new WizardPageCollectionArgs(NotifyCollectionChangedAction.Reset, cleared));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, object page)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, new WizardPageCollectionArgs(action, new object[] { page }));
		}
	}
}
