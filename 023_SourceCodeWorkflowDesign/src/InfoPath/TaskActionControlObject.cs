using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Workflow.Design.InfoPath
{
	/// <summary>
	/// Takes a <see cref="TaskActionControl"/> object and put it into a human object.
	/// </summary>
	public class TaskActionControlObject
	{
		private string _view;
		private string _dataSourcePath;
		private bool _updateControl;

		/// <summary>
		/// Initializes a new instance of <see cref="TaskActionControlObject"/>.
		/// </summary>
		/// <param name="item"><see cref="TaskActionControl"/>item to translate to an object.</param>
		public TaskActionControlObject(TaskActionControl item)
		{
			// Throws if item is null, since LoadData reads its members directly.
			LoadData(item);
		}

		/// <summary>
		/// Initializes a new instance of <see cref="TaskActionControlObject"/>.
		/// </summary>
		/// <param name="itemAsXml"><see cref="XmlElement"/>item to translate to an object.</param>
		internal TaskActionControlObject(XmlElement itemAsXml)
		{
			LoadData(itemAsXml);
		}

		/// <summary>
		/// View being targeted by this object.
		/// </summary>
		public string View
		{
			get { return _view; }
		}

		/// <summary>
		/// Data source path targeted by this object.
		/// </summary>
		public string DataSourcePath
		{
			get { return _dataSourcePath; }
		}

		/// <summary>
		/// Holds the value for whether of the control should be updated.
		/// </summary>
		public bool UpdateControl
		{
			get { return _updateControl; }
		}
		/// <summary>
		/// Loads the data from target object to itself.
		/// </summary>
		/// <param name="item"><see cref="TaskActionControl"/> object to load from.</param>
		private void LoadData(TaskActionControl item)
		{
			_view = item.View;
			//Ensure it has no forward slash starting it off.
			if (item.DataSourcePath != null)
			{
				// DataSourcePath stays null when the source path is null; otherwise it is
				// normalised through GetDataSourceXpath.
				_dataSourcePath = TaskActionControl.GetDataSourceXpath(item.DataSourcePath);
			}

			_updateControl = item.UpdateControl;
		}

		/// <summary>
		/// Loads the data from target object to itself.
		/// </summary>
		/// <param name="itemAsXml"><see cref="XmlElement"/> object to load from.</param>
		private void LoadData(XmlElement itemAsXml)
		{
			// The element is imported into a fresh document so tag lookups cover only this element
			// and its descendants.
			XmlDocument xDoc = new XmlDocument();
			xDoc.AppendChild(xDoc.ImportNode(itemAsXml, true));

			XmlNodeList nodeList = null;
			nodeList = xDoc.GetElementsByTagName("view");
			// A value is taken only when exactly one matching element exists; zero or duplicate
			// elements leave the field at its default (null or false).
			if (nodeList != null && nodeList.Count == 1)
			{
				_view = nodeList[0].InnerText;
			}

			nodeList = xDoc.GetElementsByTagName("dataSourcePath");
			if (nodeList != null && nodeList.Count == 1)
			{
				_dataSourcePath = nodeList[0].InnerText;
			}

			nodeList = xDoc.GetElementsByTagName("updateControl");
			if (nodeList != null && nodeList.Count == 1)
			{
				// Unparseable text leaves _updateControl false, since TryParse sets its out
				// argument to false on failure.
				bool.TryParse(nodeList[0].InnerText, out _updateControl);
			}
		}

		/// <summary>
		/// Returns itself as an xml element.
		/// </summary>
		/// <returns>Itself as an Xml element.</returns>
		internal XmlElement GetAsXml()
		{
			// Produces the same element names LoadData reads, so an object survives a round trip
			// through XML.
			XmlDocument xDoc = new XmlDocument();

			XmlElement rootElement = xDoc.CreateElement("taskActionControl");
			xDoc.AppendChild(rootElement);

			XmlElement tempElement = rootElement.AppendChild(xDoc.CreateElement("view")) as XmlElement;
			tempElement.InnerText = this._view;

			tempElement = rootElement.AppendChild(xDoc.CreateElement("dataSourcePath")) as XmlElement;
			tempElement.InnerText = this._dataSourcePath;

			tempElement = rootElement.AppendChild(xDoc.CreateElement("updateControl")) as XmlElement;
			// bool.ToString writes "True" or "False", which bool.TryParse accepts when reading
			// back.
			tempElement.InnerText = _updateControl.ToString();

			return rootElement;
		}

		/// <summary>
		/// Returns an object from the list given, using the same name.
		/// </summary>
		/// <param name="view">Name of the view to return.</param>
		/// <param name="list">List of <see cref="TaskActionControlObject"/> objects to search.</param>
		/// <returns>The object found, otherwise null.</returns>
		public static TaskActionControlObject GetObject(string view, List<TaskActionControlObject> list)
		{
			// An empty view is rejected the same way as null.
			if (string.IsNullOrEmpty(view))
			{
				throw new ArgumentNullException("view");
			}

			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			foreach (TaskActionControlObject item in list)
			{
				// Ordinal, case-sensitive match; an item with a null View throws here, and the
				// first match wins when views repeat.
				if (item.View.CompareTo(view) == 0)
				{
					return item;
				}
			}

			return null;
		}
	}
}
