/*
 * Walks a model like its base changes visitor and, for each visited property that IsForcedUpdate
 * accepts, also records a ForceUpdateChange; ForcedChanges lists the base changes first, then
 * these.
 */
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	internal class ForceUpdateVisitor : ChangesVisitor
	{
		private List<IModelChange> _items = new List<IModelChange>();

		public IEnumerable<IModelChange> ForcedChanges { get { return Combine(Changes, _items); } }

		protected override void OnVisit(Property item)
		{
			if (item.IsForcedUpdate())
			{
				_items.Add(new ForceUpdateChange(item));
			}

			base.OnVisit(item);
		}

		/// <summary>
		/// Lazy, so both sequences are read only when enumerated.
		/// </summary>
		private static IEnumerable<T> Combine<T>(IEnumerable<T> a, IEnumerable<T> b)
		{
			foreach (T item in a)
				yield return item;
			foreach (T item in b)
				yield return item;
		}
	}
}
