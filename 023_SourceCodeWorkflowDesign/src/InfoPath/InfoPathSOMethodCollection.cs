/*
 * Holds the SmartObject methods of an InfoPath template in a persistable dictionary keyed by
 * string. OnSave and OnLoad store the dictionary under "Dictionary", and Clone copies each entry.
 * ExecuteForMainDataSourceMethods runs an action only on methods marked AddToMainDataSource.
 */
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Workflow.Design.InfoPath
{
	public class InfoPathSOMethodCollection : PersistableContainerObject
	{
		private PersistableObjectDictionary<InfoPathSOMethod> _dictionary;
		public InfoPathSOMethodCollection()
		{
			_dictionary = new PersistableObjectDictionary<InfoPathSOMethod>();
		}

		public PersistableObjectDictionary<InfoPathSOMethod> Dictionary
		{
			get { return _dictionary; }
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (_dictionary != null)
				content.SetListProperty("Dictionary", _dictionary);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Dictionary"))
				content.GetListOfNonPublicPersitableObject("Dictionary", Dictionary, PersistableObjectDictionary<InfoPathSOMethod>.GetInstanceHandler);
		}

		public override T Clone<T>()
		{
			var clonedObject = base.Clone<InfoPathSOMethodCollection>();
			if (_dictionary != null)
			{
				// The clone's dictionary is cleared first so that only the copied entries remain;
				// each method is cloned under its original key.
				clonedObject.Dictionary.Clear();
				foreach (string key in _dictionary.Keys)
				{
					clonedObject.Dictionary.Add(key, _dictionary[key].Clone<InfoPathSOMethod>());
				}
			}

			return clonedObject as T;
		}

		protected override IEnumerable ContainedList
		{
			// No contained list is exposed; the methods are reached only through Dictionary.
			get { return null; }
		}

		public void ExecuteForMainDataSourceMethods(Action<InfoPathSOMethod> action)
		{
			foreach (InfoPathSOMethod method in this.Dictionary.Values)
			{
				// Methods without AddToMainDataSource are skipped; a null action would throw only
				// once a flagged method is found.
				if (method.AddToMainDataSource)
				{
					action.Invoke(method);
				}
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (_dictionary != null)
				_dictionary.Dispose();
			_dictionary = null;

			base.Dispose(disposing);
		}
	}
}
