/*
 * A list of saved filter items that converts itself to and from XML text with one shared
 * XmlSerializer. Disposing it disposes every item, which in turn disposes that item's criteria,
 * and then clears and drops the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableFilter : IDisposable
	{
		private bool disposed = false;

		/// <summary>
		/// XmlElement writes each item as a SerializableFilterItem element directly under the root,
		/// with no wrapper element.
		/// </summary>
		[XmlElement("SerializableFilterItem", typeof(SerializableFilterItem))]
		public List<SerializableFilterItem> Filter;

		#region Constructors

		/// <summary>
		/// Passes false, so the finalizer does not touch the item list.
		/// </summary>
		~SerializableFilter()
		{
			this.Dispose(false);
		}

		public SerializableFilter()
		{
			this.Filter = new List<SerializableFilterItem>();
		}

		#endregion

		/// <summary>
		/// Created on the first read of CurrentSerializer and shared by every filter afterwards.
		/// </summary>
		private static XmlSerializer _currentSerializer;
		private static XmlSerializer CurrentSerializer
		{
			get
			{
				if ((_currentSerializer == null))
				{
					_currentSerializer = new XmlSerializer(typeof(SerializableFilter));
				}
				return _currentSerializer;
			}
		}

		public static SerializableFilter Deserialize(string pFilter)
		{
			// Only the exact empty string returns null; any other text is trimmed and parsed, and
			// the serializer throws if it is not a valid filter document.
			if (pFilter != string.Empty)
			{
				using (TextReader textReader = new StringReader(pFilter.Trim()))
				{
					return (SerializableFilter) CurrentSerializer.Deserialize(textReader);
				}
			}
			return null;
		}

		public string Serialize()
		{
			using (StringWriter textWriter = new StringWriter())
			{
				CurrentSerializer.Serialize(textWriter, this);
				return textWriter.ToString();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			// Set after cleanup, so a second Dispose call finds disposed true and does nothing.
			this.disposed = true;
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing && this.Filter != null)
				{
					foreach (SerializableFilterItem filter in this.Filter)
						filter.Dispose();
					this.Filter.Clear();
					this.Filter = null;
				}
			}
		}
	}
}
