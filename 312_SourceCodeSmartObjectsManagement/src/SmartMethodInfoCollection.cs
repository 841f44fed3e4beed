#region using directives

using System;
using System.Xml;
using System.Xml.XPath;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.Properties;
using System.Text;

#endregion Using directives

namespace SourceCode.SmartObjects.Management
{
    #region SmartMethodInfoCollection class

    /// <summary>A read-only collection of methods defined for a SourceCode.SmartObjects.Management.SmartObjectInfo object</summary>
    public class SmartMethodInfoCollection
        : ReadOnlyContainerCollectionBase<SmartObjectInfo, SmartMethodInfo>
    {
        #region Constructors

        /// <summary>Default constructor.</summary>
        /// <param name="smartObject">SourceCode.SmartObjects.Management.SmartObjectInfo</param>
        public SmartMethodInfoCollection(SmartObjectInfo smartObject)
            : base(smartObject)
        {
        }

        private SmartMethodInfoCollection()
            : base(null)
        {
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>Use this method to add server method information to a SmartMethodInfoCollection.</summary>
        /// <param name="item">SourceCode.SmartObjects.Management.SmartMethodInfo</param>
        /// <returns>The index.</returns>
        protected override int Add(SmartMethodInfo item)
        {
            // Method names must be unique regardless of case; a second "Load" after "load" throws
            // instead of being stored.
            if (GetItemIndexByName(item.Name) != -1)
            {
                throw new Exception(
                    String.Format(
                        Resources.ErrorNameUnique, item.Name));
            }
            return base.Add(item);
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>Returns an xml representation of the entire collection and contents of all SourceCode.SmartObjects.Management.SmartMethodInfo
        /// items contained within.</summary>
        /// <returns>The XML.</returns>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement methodsElement = doc.CreateElement("methods");
            doc.AppendChild(methodsElement);

            if (Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (SmartMethodInfo method in this)
                {
                    sb.Append(method.ToXml());
                }
                // The fragments are parsed together here, so one bad method fragment makes the
                // whole call throw.
                methodsElement.InnerXml = sb.ToString();
            }
            return doc.DocumentElement.OuterXml;
        }

        /// <summary>Use this method to get the methods element xml defined on a method.</summary>
        /// <param name="methods">The methods element as an xml.</param>
        public void GetMethods(XPathNavigator methods)
        {
            if (methods != null)
            {
                if (methods.HasChildren)
                {
                    // Every child element becomes a method, whatever its tag name, in document
                    // order.
                    foreach (XPathNavigator methodElement in methods.Select("*")) // Select all the method child nodes.
                    {
                        SmartMethodInfo method = new SmartMethodInfo();
                        method.GetMethod(methodElement);
                        // A duplicate name throws here, leaving the methods read before it in the
                        // collection.
                        this.Add(method);
                    }
                }
            }
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>Returns an indexed value.</summary>
        /// <param name="systemName">The name (Gets the value by the name.)</param>
        /// <returns>SourceCode.SmartObjects.Management.SmartMethodInfo</returns>
        public override SmartMethodInfo this[string systemName]
        {
            get
            {
                // Null or empty names return null, while an unknown name throws, so callers must
                // handle both outcomes.
                if (String.IsNullOrEmpty(systemName)) return null;

                int index = GetItemIndexByName(systemName);
                if (index == -1)
                    throw new System.Collections.Generic.KeyNotFoundException("Key not found in the collection.");

                return this[index];
            }
        }

        #endregion Public Properties

        #region Internal Methods

        internal int GetIndexByName(string methodName)
        {
            return GetItemIndexByName(methodName);
        }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                // Matching ignores case, in line with the uniqueness check in Add.
                if (String.Compare(((SmartMethodInfo)InnerList[i]).Name, name, true) == 0)
                    return i;
            }
            return -1;
        }

        #endregion Internal Methods
    }

    #endregion SmartMethodInfoCollection class
}
