/*
 * A list of filter criteria items that converts itself to and from XML through one XmlSerializer
 * created on first use. A filter item holds one of these and disposes it along with itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml.Serialization;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableFilterCriteria : IDisposable
	{
		private bool disposed = false;

        /// <summary>
        /// Each criterion is written as its own SerializableFilterCriteriaItem element directly
        /// under the root.
        /// </summary>
        [XmlElement("SerializableFilterCriteriaItem", typeof(SerializableFilterCriteriaItem))]
		public List<SerializableFilterCriteriaItem> CriteriaItem;

		#region Constructors

		~SerializableFilterCriteria()
		{
			Dispose(false);
		}
		
		public SerializableFilterCriteria()
		{
			CriteriaItem = new List<SerializableFilterCriteriaItem>();
		}

		#endregion

		private static XmlSerializer _currentSerializer;
		private static XmlSerializer CurrentSerializer
		{
			get
			{
				if ((_currentSerializer == null))
				{
					_currentSerializer = new XmlSerializer(typeof(SerializableFilterCriteria));
				}
				return _currentSerializer;
			}
		}

		public static SerializableFilterCriteria Deserialize(string pCriteria)
		{
			// There is no empty check here: the trimmed text goes straight to the serializer,
			// which throws on empty or malformed input.
			TextReader textReader = new StringReader(pCriteria.Trim());
			return (SerializableFilterCriteria) CurrentSerializer.Deserialize(textReader);
		}

		public string Serialize()
		{
			TextWriter textWriter = new StringWriter();
			CurrentSerializer.Serialize(textWriter, this);
			return textWriter.ToString();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			this.disposed = true;
		}

		/// <summary>
		/// Unlike the other serializable types, this clears and drops the list whether it is
		/// reached from Dispose or from the finalizer.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (this.CriteriaItem != null)
				{
					this.CriteriaItem.Clear();
					this.CriteriaItem = null;
				}
			}
		}
	}
}
