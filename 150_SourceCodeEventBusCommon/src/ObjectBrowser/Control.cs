/*
 * Builds the data for an object-browser tree and serializes it to XML. Callers fill TreeData's
 * Lists with ListItem entries and its Properties with PropertyItem entries, may order the lists
 * with CompareListsByDisplayName, then call ToXml, which writes one data root holding an li
 * element per list item followed by a pi element per property item. Each element gets a new GUID
 * in its uiid attribute on every call, so two ToXml calls on the same data differ in their uiid
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace SourceCode.EventBus.Common.ObjectBrowser
{
    /// <summary>
    /// TreeData holds all the information to build a tree
    /// </summary>
    public class TreeData
    {
        /// <summary>
        /// Both lists are created empty by the constructor but have public setters, so they may be
        /// replaced or set to null; ToXml skips a list that is null or empty.
        /// </summary>
        private List<ListItem> _lists;
        private List<PropertyItem> _properties;
        public List<ListItem> Lists
        {
            get { return _lists; }
            set { _lists = value; }
        }
        public List<PropertyItem> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }
        public TreeData()
        {
            _lists = new List<ListItem>();
            _properties = new List<PropertyItem>();
        }

        /// <summary>
        /// Comparison&lt;ListItem&gt; for List.Sort: a null item sorts before any non-null one, two
        /// nulls compare equal, and otherwise DisplayName decides through string.CompareTo, which
        /// is culture-sensitive.
        /// </summary>
        public static int CompareListsByDisplayName(ListItem itemX, ListItem itemY)
        {
            if (itemX == null)
            {
                if (itemY == null)
                {
                    return 0;
                }
                return -1;
            }
            if (itemY == null)
            {
                return 1;
            }
            return itemX.DisplayName.CompareTo(itemY.DisplayName);
        }

        /// <summary>
        /// Returns the tree as an XML string. Example: one ListItem with DisplayName Orders and
        /// ListType EventData gives a declaration, then a data element containing an li with a
        /// fresh uiid, displayname Orders and listtype EventData.
        /// </summary>
        public string ToXml()
        {
            XmlWriter xmlWriter = null;
            StringBuilder stringBuilderXml;
            try
            {
                stringBuilderXml = new StringBuilder();
                // Writing into a StringBuilder makes the writer declare utf-16 in its XML
                // declaration, which is rewritten below.
                xmlWriter = XmlWriter.Create(stringBuilderXml);
                xmlWriter.WriteStartElement("data");
                if (_lists != null && _lists.Count > 0)
                {
                    foreach (ListItem li in _lists)
                    {
                        Guid myGUID = Guid.NewGuid();
                        xmlWriter.WriteStartElement("li");
                        xmlWriter.WriteAttributeString("uiid", myGUID.ToString());
                        xmlWriter.WriteAttributeString("displayname", li.DisplayName);
                        xmlWriter.WriteAttributeString("eventidentifier", li.EventIdentifier);
                        xmlWriter.WriteAttributeString("returndata", li.ReturnData);
                        xmlWriter.WriteAttributeString("imageclosed", li.ImageClosed);
                        xmlWriter.WriteAttributeString("imageopen", li.ImageOpen);
                        // Enum ToString writes the member name, such as EventIdentifier, not its
                        // number.
                        xmlWriter.WriteAttributeString("listtype", li.ListType.ToString());
                        xmlWriter.WriteEndElement();
                    }
                }
                if (_properties != null && _properties.Count > 0)
                {
                    foreach (PropertyItem pi in _properties)
                    {
                        Guid myGUID = Guid.NewGuid();
                        xmlWriter.WriteStartElement("pi");
                        xmlWriter.WriteAttributeString("id", pi.ID);
                        xmlWriter.WriteAttributeString("uiid", myGUID.ToString());
                        xmlWriter.WriteAttributeString("displayname", pi.DisplayName);
                        xmlWriter.WriteAttributeString("dataprovider", pi.DataProvider);
                        xmlWriter.WriteAttributeString("dataproviderdata", pi.DataProviderData);
                        xmlWriter.WriteAttributeString("image", pi.Image);
                        xmlWriter.WriteAttributeString("datatype", pi.DataType);
                        // bool.ToString gives True or False with a capital first letter.
                        xmlWriter.WriteAttributeString("islist", pi.isList.ToString());
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
                // Flushing pushes buffered output into the StringBuilder before it is edited and
                // read.
                xmlWriter.Flush();
                // Only the declared encoding text changes; the returned .NET string itself is
                // still UTF-16 in memory.
                stringBuilderXml.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
                return stringBuilderXml.ToString();
            }
            catch (Exception ex)
            {
                // Callers see a plain Exception carrying only the original message; the original
                // exception type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
            finally
            {
                xmlWriter.Close();
                xmlWriter = null;
                stringBuilderXml = null;
            }
        }
    }

    /// <summary>
    /// ListItem details
    /// </summary>
    public class ListItem
    {
        private string _displayName;
        private string _eventIdentifier;
        private string _returnData;
        private string _imageClosed;
        private string _imageOpen;
        private Enumerators.ListType _listType;

        /// <summary>
        /// The list kind, written by ToXml as its Enumerators.ListType member name.
        /// </summary>
        public Enumerators.ListType ListType
        {
            get { return _listType; }
            set { _listType = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string EventIdentifier
        {
            get { return _eventIdentifier; }
            set { _eventIdentifier = value; }
        }

        public string ReturnData
        {
            get { return _returnData; }
            set { _returnData = value; }
        }

        public string ImageClosed
        {
            get { return _imageClosed; }
            set { _imageClosed = value; }
        }

        public string ImageOpen
        {
            get { return _imageOpen; }
            set { _imageOpen = value; }
        }
    }

    /// <summary>
    /// PropertyItem details
    /// </summary>
    public class PropertyItem
    {
        /// <summary>
        /// Each property becomes one pi element in ToXml: ID goes to the id attribute and the other
        /// fields to their lower-case namesakes, with isList written as islist.
        /// </summary>
        private string _id;
        private string _displayName;
        private string _dataProvider;
        private string _dataProviderData;
        private string _image;
        private string _dataType;
        private bool _isList;

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string DataProvider
        {
            get { return _dataProvider; }
            set { _dataProvider = value; }
        }

        public string DataProviderData
        {
            get { return _dataProviderData; }
            set { _dataProviderData = value; }
        }

        public string Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public bool isList
        {
            get { return _isList; }
            set { _isList = value; }
        }
    }
}
