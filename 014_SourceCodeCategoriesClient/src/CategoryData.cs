/*
 * Represents one data entry attached to a category: an object name, a category path, a data value
 * and type, the object's GUID and rights, and the owning category's id. The internal constructor
 * turns the data value into either a decimal integer string or a GUID string. ToXmlElement writes
 * every field as a child element, and ToXmlDocument and ToXml wrap that element in a datalist
 * root, the same root CategoryDataCollection uses for many entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using static SourceCode.Categories.Client.CategoryServer;

namespace SourceCode.Categories.Client {
    public class CategoryData {

        private String _data;
        private int _categoryId;
        private CategoryServer.dataType _dataType ;
        private Category _category;
        private string _name;
        private Guid _guid;
        private long _objectRights;                
        
        internal CategoryData() { }
        /// <summary>
        /// CategoryId and Category are not set here, so CategoryId stays 0 until it is assigned.
        /// </summary>
        internal CategoryData(string objectname, string categoryPath, string data, dataType dataType) {
            this.Name = objectname;
            this.CategoryPath = categoryPath;
            this.DataType = dataType;

            int number;
            // The integer parse is tried first, so "0042" is stored as "42".
            bool isNumber = Int32.TryParse(data, out number);
            
            if (!isNumber) {
                try {
                    //parse as guid
                    Guid guid = new Guid(data);
                    this.Data = guid.ToString();
                }
                catch (Exception ex) { throw new FormatException(ExceptionMessages.InvalidFormatException, ex); }
            }
            else {
                this.Data = number.ToString();
            }            
        }

        public String Data {
            get { return _data; }
            internal set { _data = value; }
        }
        public String CategoryPath { get; internal set; }
        internal int CategoryId {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        public Category Category {
            get { return _category; }
            internal set { _category = value; }
        }
        public CategoryServer.dataType DataType {
            get { return _dataType; }
            internal set { _dataType = value; }
        }
        public string Name {
            get { return _name; }
            internal set { _name = value; }
        }
        /// <summary>
        /// guid is the GUID of the object
        /// </summary>
        public Guid Guid {
            get { return _guid; }
            set { _guid = value; }
        }
       
        /// <summary>
        /// objectrights is the role assignment
        /// </summary>
        public long ObjectRights {
            get { return _objectRights; }
            set { _objectRights = value; }
        }
        

        public XmlDocument ToXmlDocument() {
            XmlDocument dataDoc = new XmlDocument();
            XmlElement rootNode = dataDoc.CreateElement("datalist");
            dataDoc.AppendChild(rootNode);
            rootNode.AppendChild(ToXmlElement(dataDoc));

            return dataDoc;
        }

        public string ToXml() {
            return ToXmlDocument().OuterXml;
        }

        /// <summary>
        /// Child elements are written in a fixed order. CategoryId, Guid and ObjectRights go
        /// through XmlConvert, so their text does not depend on the current culture, while DataType
        /// uses its own ToString.
        /// </summary>
        public XmlElement ToXmlElement(XmlDocument dataDoc) {
            #region To XML Element 
            XmlElement categorydataEl = dataDoc.CreateElement("categorydata");
            XmlElement el = dataDoc.CreateElement("categoryid");
            el.InnerText = XmlConvert.ToString(CategoryId);
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("categorypath");
            el.InnerText = CategoryPath;
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("data");
            el.InnerText = Data;
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("objectname");
            el.InnerText = Name;
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("datatype");
            el.InnerText = DataType.ToString();
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("guid");
            el.InnerText = XmlConvert.ToString(Guid);
            categorydataEl.AppendChild(el);

            el = dataDoc.CreateElement("objectrights");
            el.InnerText = XmlConvert.ToString(ObjectRights);
            categorydataEl.AppendChild(el);

            return categorydataEl;
            #endregion To XML Element 
        }
        
        public override string ToString() {
            return Data;
        }

        /// <summary>
        /// List that contains this item instance
        /// </summary>
        protected IEnumerable ContainedList {
            get {
                // Null until Category is set; after that it is the owning category's DataList,
                // which that getter creates if needed.
                return this.Category == null ? null : this.Category.DataList;
            }
        }
    }
}
