using System;
using System.Collections;
using System.Collections.Specialized;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// Tells a wizard host which pages were added to or removed from a wizard's page collection.
	/// </summary>
	public class WizardPageCollectionArgs : EventArgs
	{
		public WizardPageCollectionArgs(NotifyCollectionChangedAction action, IList items)
		{
			Action = action;
			Items = items;
		}

		public NotifyCollectionChangedAction Action { get; private set; }

		/// <summary>
		/// The pages concerned; on Reset, every page the collection held before it was cleared.
		/// </summary>
		public IList Items { get; private set; }
	}
}
