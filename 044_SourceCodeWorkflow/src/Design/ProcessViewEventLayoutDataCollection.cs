using System;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Event layout collection class
	/// </summary>
	public class ProcessViewEventLayoutDataCollection : PersistableObjectCollectionBase<ProcessViewActivityLayoutData, ProcessViewEventLayoutData>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">Entity parent.</param>
		protected internal ProcessViewEventLayoutDataCollection(ProcessViewActivityLayoutData parent) : base(parent)
		{
		}

		/// <summary>
		/// Add event to collection
		/// </summary>
		/// <param name="item">Event layout to add</param>
		/// <returns>Inex added</returns>
		public override int Add(ProcessViewEventLayoutData item)
		{
			return base.Add(item);
		}

		/// <summary>
		///Add event to collection
		/// </summary>
		/// <param name="name">Name of event to add</param>
		/// <param name="item">Event layout to add</param>
		/// <returns>Inex added</returns>
		public int Add(string name, ProcessViewEventLayoutData item)
		{
			item.Name = name;
			return base.Add(item);
		}

		/// <summary>
		/// Remove event from layout data collection
		/// </summary>
		/// <param name="name">Name of event to remove</param>
		public void Remove(string name)
		{
			// Throws or removes nothing useful when no item has the name, depending on how the
			// indexer and base Remove deal with a missing name.
			base.Remove(this[name]);
		}

		/// <summary>
		/// Retrieve event from layout by name
		/// </summary>
		/// <param name="name">Event name</param>
		/// <returns>Event layout data</returns>
		public ProcessViewEventLayoutData GetItemByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				// Names compare case-insensitively, so Guid strings in upper or lower case match;
				// the first match is returned.
				if (String.Compare(((ProcessViewEventLayoutData)InnerList[i]).Name, name, true) == 0)
				{
					return (ProcessViewEventLayoutData)InnerList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// IndexOf
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public override int IndexOf(ProcessViewEventLayoutData item)
		{
			// Items are identified by name rather than by reference, so a different instance with
			// the same name counts as found.
			return GetItemIndexByName(item.Name);
		}

		/// <summary>
		/// IndexOf
		/// </summary>
		/// <param name="item"></param>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public override int IndexOf(ProcessViewEventLayoutData item, int startIndex, int count)
		{
			// The count argument is ignored; only the start index limits the result.
			return IndexOf(item, startIndex);
		}

		/// <summary>
		/// IndexOf
		/// </summary>
		/// <param name="item"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public override int IndexOf(ProcessViewEventLayoutData item, int startIndex)
		{
			int iIndex = GetItemIndexByName(item.Name);
			// The search always starts at the beginning: a match before startIndex gives -1 even
			// if a later item shares the name.
			if (iIndex < startIndex)
			{
				return -1;
			}
			else
			{
				return iIndex;
			}
		}

		/// <summary>
		///  GetItemIndexByName
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (String.Compare(((ProcessViewEventLayoutData)InnerList[i]).Name, name, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
