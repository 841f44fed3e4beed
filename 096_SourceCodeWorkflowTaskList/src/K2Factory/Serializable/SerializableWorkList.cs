/*
 * One page of work list items that converts itself to and from XML, sorts itself by a named
 * column, and records a total count and whether it holds the last row. Sorting delegates to a
 * private comparer that reads each item's text through that item's column lookup. Disposing the
 * list disposes every item, then clears and drops the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.Workflow.TaskList.Configuration;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableWorkList : IDisposable
	{
		private bool disposed = false;
		private int _totalCount;

		/// <summary>
		/// Each item is written as a SerializableWorkListItem element directly under the root.
		/// </summary>
		[XmlElement("SerializableWorkListItem", typeof(SerializableWorkListItem))]
		public List<SerializableWorkListItem> WorkList;

		#region Constructors

		~SerializableWorkList()
		{
			Dispose(false);
		}
		
		public SerializableWorkList()
		{
			WorkList = new List<SerializableWorkListItem>();
		}

		#endregion

		private static XmlSerializer _currentSerializer;
		private static XmlSerializer CurrentSerializer
		{
			get
			{
				if ((_currentSerializer == null))
				{
					_currentSerializer = new XmlSerializer(typeof(SerializableWorkList));
				}
				return _currentSerializer;
			}
		}

		private bool _lastRow = true;

		public static SerializableWorkList Deserialize(string pWorklist)
		{
			// Input of ten characters or fewer is rejected with ArgumentException; the length is
			// checked before trimming, so whitespace padding counts toward it.
			if (pWorklist.Length > 10)
			{
				TextReader textReader = new StringReader(pWorklist.Trim());
				return (SerializableWorkList) CurrentSerializer.Deserialize(textReader);
			}
			throw new System.ArgumentException("The Worklist Xml is empty.");
		}

		public string Serialize()
		{
			TextWriter textWriter = new StringWriter();
			CurrentSerializer.Serialize(textWriter, this);
			return	textWriter.ToString();
		}

		/// <summary>
		/// An empty column name leaves the order unchanged; otherwise List.Sort reorders the items
		/// in place with a ColumnComparer.
		/// </summary>
		public void Sort(string pSortColumn, string pSortType, TaskListConfigurationProperties pConfiguration)
		{
			if (!pSortColumn.Equals(string.Empty))
			{
				this.WorkList.Sort(new ColumnComparer(pSortColumn, pSortType));
			}
		}

		private class ColumnComparer : IComparer<SerializableWorkListItem>
		{
			private string mSortColumn;
			private string mSortType;

			public ColumnComparer()
			{
			}
			
			public ColumnComparer(string pSortColumn, string pSortType)
			{
				this.mSortColumn = pSortColumn;
				this.mSortType = pSortType;
			}

			/// <summary>
			/// Compares the column text of two items as strings with culture-aware comparison, so
			/// numbers order as text and Priority 10 sorts before 9 when ascending. Only the exact
			/// value "ASC" sorts ascending; any other sort type swaps the operands and sorts
			/// descending. An unknown column makes the lookup throw ArgumentException, which
			/// List.Sort rethrows wrapped in InvalidOperationException.
			/// </summary>
			public int Compare(SerializableWorkListItem x, SerializableWorkListItem y)
			{
				if (this.mSortType.Equals("ASC"))
				{
					// Passes a null configuration, so date columns compare by their default
					// ToString text.
					return x.TextForGivenColumn(this.mSortColumn, null).CompareTo(y.TextForGivenColumn(this.mSortColumn, null));
				}
				return y.TextForGivenColumn(this.mSortColumn, null).CompareTo(x.TextForGivenColumn(this.mSortColumn, null));
			}
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			// Set after cleanup, so a second call does nothing.
			this.disposed = true;
		}

		/// <summary>
		/// We are indicating if this is the last row of data in the data set
		/// </summary>
		public bool LastRow
		{
			get { return this._lastRow; }
			set { this._lastRow = value; }
		}

		public int TotalCount
		{
			get
			{
				return _totalCount;
			}
			set
			{
				_totalCount = value;
			}
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing && this.WorkList != null)
				{
					foreach (SerializableWorkListItem workItem in this.WorkList)
					{
						workItem.Dispose();
					}
					this.WorkList.Clear();
					this.WorkList = null;
				}
			}
		}
	}
}
