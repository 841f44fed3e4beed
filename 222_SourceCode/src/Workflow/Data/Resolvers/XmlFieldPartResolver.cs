/*
 * Reads and writes XML-typed workflow fields named by a comma-separated data string of the form
 * scope,fieldName[,xpath,extXpath[,isList[,listOption]]]. A read fetches the field's current text
 * from ResolverManager.Context and optionally selects and converts nodes with XPath. With the
 * destination scope and a list option of all or slots, it gathers one value per destination or
 * worklist slot into a typed array. A write formats the value as XML text and edits a parsed copy
 * of the document kept in _documentCache. OnCommit then copies every cached document back into its
 * field, so writes reach the fields only after OnCommit. Reads take field text from the context,
 * not from the cache.
 */
using System;
using System.Collections;
using System.Xml;
using SourceCode.Framework.Data;
using System.Collections.Generic;
using SourceCode.KO;

namespace SourceCode.Workflow.Data.Resolvers
{
	public sealed class XmlFieldPartResolver : RuntimeDataResolverBase
	{
		#region Fields (2) 

		/// <summary>
		/// Static, so one lock serializes cache population across every resolver instance.
		/// </summary>
		static object mutex = new object();
		/// <summary>
		/// All takes every destination or worklist slot; Completed keeps only those whose status is
		/// Completed.
		/// </summary>
		enum FilterCriteria
		{
			All,
			Completed
		}

        /// <summary>
        /// Keyed "scope,fieldName" by CreateCacheKey; holds the documents edited by OnSetValue
        /// until OnCommit writes them back.
        /// </summary>
        private Dictionary<String, XmlDocument> _documentCache;
		#endregion Fields 

		#region Constructors (1) 

		public XmlFieldPartResolver()
		{
			// Every read and write locates its field through ResolverManager.Context.
			this.RequiresContext = true;
		    _documentCache = new Dictionary<string, XmlDocument>();
        }

		#endregion Constructors 

		#region Properties (1) 

		public override string Id
		{
			get
			{
				return "39F80EC4-3609-4a43-A995-41F3EC4D042D";
			}
		}

		#endregion Properties 

        /// <summary>
        /// For example, "Process,Order,/Order/Id,,false" gives scope Process, field Order, xpath
        /// /Order/Id, an empty extXpath and isList false. Once more than two parts are present, at
        /// least four are required, or indexing dataParts[3] throws.
        /// </summary>
        public override object OnGetValue(string data)
        {
            string[] dataParts = data.Split(new char[] { ',' });
            string scope = dataParts[0];
            string fieldName = dataParts[1];
            string xpath = string.Empty;
            string extXpath = string.Empty;
            string listOption = string.Empty;
            bool isList = false;

            if (dataParts.Length > 2)
            {
                xpath = dataParts[2];
                extXpath = dataParts[3];
                if (dataParts.Length >= 5)
                {
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // on other text.
                    isList = bool.Parse(dataParts[4]);
                }
                if (dataParts.Length >= 6)
                {
                    listOption = dataParts[5];
                }
            } 

            return GetValueInternal(scope, fieldName, xpath, extXpath, isList, listOption);
        }

        public override void OnSetValue(string data, object value)
        {
            string[] dataParts = data.Split(new char[] { ',' });
            string scope = dataParts[0];
            string fieldName = dataParts[1];
            string xpath = string.Empty;
            string extXpath = string.Empty;
            bool isList = false;

            if (dataParts.Length > 2)
            {
                xpath = dataParts[2];
                extXpath = dataParts[3];
                if (dataParts.Length == 5)
                {
                    isList = bool.Parse(dataParts[4]);
                }
            }
            
            if (dataParts.Length == 5)
            {
                isList = bool.Parse(dataParts[4]);
            }

            // The value is formatted from the resolver's declared runtime type, so, for example,
            // true is written as "true" and a DateTime in XmlConvert form.
            String contents = ValueConverter.ToXmlString(value, RuntimeValueInfo.ValueType);
            SetValueInternal(scope, fieldName, xpath, extXpath, isList, ResolverManager.Context, contents);
        }

        /// <summary>
        /// Split on the comma recovers the scope and field name from the cache key; a field no
        /// longer found in the context is skipped.
        /// </summary>
        public override void OnCommit()
        {
            foreach (String key in _documentCache.Keys)
            {
                String[] scopeFieldPair = key.Split(',');
                XmlField xmlField = KOHelper.GetXmlField(ResolverManager.Context, scopeFieldPair[0], scopeFieldPair[1]);
                if (xmlField != null)
                {
                    xmlField.Value = _documentCache[key].OuterXml;
                }
            }
        }

		#region Methods (7) 

        internal object GetValueFromXml(string xpath, string extXpath, bool isList, string xml, Type valueType)
        {
            return GetValueFromXml(xpath, extXpath, isList, xml, false, valueType);
        }

        /// <summary>
        /// extXpath wins over xpath when it is non-empty. An empty path or "/" returns the raw XML
        /// unparsed. In list mode every match is converted and packed into an array of valueType,
        /// unless selectFirstIfRepeating returns the first match's value alone. With no match, list
        /// mode gives an empty array and single mode gives String.Empty.
        /// </summary>
        internal object GetValueFromXml(string xpath, string extXpath, bool isList, string xml, bool selectFirstIfRepeating, Type valueType)
		{
			object retVal = String.Empty;
			string workXpath = string.Empty;
			if (!string.IsNullOrEmpty(extXpath))
			{
				workXpath = extXpath;
			}
			else
			{
				workXpath = xpath;
			}

			if (string.IsNullOrEmpty(workXpath) || workXpath.Equals("/"))
			{
				return xml;
			}

            XmlDocument xmldoc = XmlHelper.CreateXmlDocument(xml, false);

			if (xmldoc == null)
			{
                retVal = String.Empty;
			}
			else if (isList)
			{
                ArrayList values = new ArrayList();
                XmlNodeList nl = ((XmlNode)xmldoc).SelectNodes(workXpath);
                foreach (XmlNode node in nl)
				{
					values.Add(this.GetValueFromNode(node, xpath, extXpath, valueType));
					if (selectFirstIfRepeating == true)
					{
						return values[0];
					}
				}
				// ArrayList.ToArray(Type) copies into a typed array, so each converted value must
				// be of valueType.
				retVal = values.ToArray(valueType);
			}
			else
			{
                XmlNode node = ((XmlNode)xmldoc).SelectSingleNode(workXpath);

				if (node != null)
				{
					retVal = GetValueFromNode(node, xpath, extXpath, valueType);
				}
			}

			return retVal;
		}

		/// <summary>
		/// An attribute yields its converted value. An element whose first child is neither text
		/// nor CDATA yields its OuterXml, so &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;/a&gt; returns that
		/// markup as a string. Otherwise the InnerText is converted with XmlConvert:
		/// &lt;n&gt;42&lt;/n&gt; as int gives 42, and an empty &lt;n/&gt; gives "" and thus 0.
		/// </summary>
		internal object GetValueFromNode(XmlNode node, string xpath, string extXpath, Type valueType)
		{
            if (node == null)
			{
                throw new ArgumentNullException("node");
			}

			if (string.IsNullOrEmpty(xpath) && string.IsNullOrEmpty(extXpath))
			{
				throw new ArgumentNullException("xpath");
			}

            if (node is XmlAttribute)
			{
                return ValueConverter.ConvertTo(node.Value, valueType, true);
			}
			else if (node.HasChildNodes && !((node.FirstChild is XmlText) || (node.FirstChild is XmlCDataSection)))
            {
                return node.OuterXml;
            }
			else
			{
                return  ValueConverter.ConvertTo(node.InnerText, valueType, true);
            }
		}

		private object GetValueInternal(string scope, string fieldName, string xpath, string extXpath, bool isList, string listOption)
		{
			object retval = null;
            string lookUpKey = scope;

            // Only the destination scope combines with a list option. "Destination" with "Slots"
            // becomes "Destination_Slots" and matches the destination_slots case; scopes matching
            // no case return null.
            if (string.Equals(scope, "destination", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(listOption))
            { 
                lookUpKey = scope + "_" + listOption; 
            }
            
			switch (lookUpKey.ToLowerInvariant())
			{
				case "process":
                case "process_none":
				case "activity":
                case "activity_none":
				case "destination":
                case "destination_none":
                    // The original scope, not lookUpKey, is passed, since the suffix only selects
                    // the branch.
                    XmlField xmlField = KOHelper.GetXmlField(ResolverManager.Context, scope, fieldName);
                    if (string.IsNullOrEmpty(xpath) && string.IsNullOrEmpty(extXpath))
                    {
                        retval = xmlField.Value;
                    }
                    else
                    {
                        retval = GetValueFromXml(xpath, extXpath, isList, xmlField.Value, this.ValueType);
                    }
                    break;
                case "destination_all":
                case "destination_slots":
                    ActivityInstance actInst = KOHelper.GetActivityInstance(ResolverManager.Context);
                    List<String> values = new List<String>();
                    FilterCriteria status = FilterCriteria.All;
                    if (String.Compare(lookUpKey, "destination_slots", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        status = FilterCriteria.Completed;
                    }
                    List<XmlField> xmlFields = GetXmlFields(actInst, fieldName, status);
                    foreach (XmlField field in xmlFields)
                    {
                        values.Add(field.Value);
                    }

                    ArrayList retList = new ArrayList();
                    foreach (String val in values)
                    {
                        // Passing true for selectFirstIfRepeating makes each destination
                        // contribute one value: its first match.
                        object retVal = GetValueFromXml(xpath, extXpath, isList, val, true, this.ValueType);
                        retVal = ValueConverter.ConvertTo(retVal, this.ValueType, true);//SmartObject, if any values are NULL, it throws an exception when the serializer do its stuff, converting this to an empty value of it to be valuetype seems to fix the problem
                        retList.Add(retVal);
                    }
                    // && binds tighter than ||. Here a slot-sized array is built for a
                    // single-instance worklist, or when fewer values than slots were completed.
                    // For example, with Slots 3 and two completed, the array has length 3: the two
                    // values go into positions 0 and 1 in list order, and position 2 keeps the
                    // zero-initialized default.
                    if (actInst.SingleInstance && actInst.WorklistSlots.Count > 0 || (status == FilterCriteria.Completed && retList.Count < actInst.Slots))
                    {
                        //If we have worklists & WL results are present we need to return all worklist slots since each slot can run the activity
                        //If not all activity instances in a slot is completed then we need to slice the list array into a full array of slots
                        Array arr = Array.CreateInstance(ValueType, actInst.Slots);
                        for (Int32 i= 0; i<retList.Count; i++)
                        {
                            arr.SetValue(retList[i], i);
                        }
                        retval = arr;
                    }
                    else
                    {
                        retval = retList.ToArray(ValueType);
                    }
                    break;
			}
			return retval;
		}

        private void SetValueInternal(string scope, string fieldName, string xpath, string extXpath, bool isList, object context, string value)
		{
            XmlDocument xmldoc = null;
            // extXpath takes priority here too, so reads and writes with the same data string
            // address the same node.
            String effectiveXpath = String.IsNullOrEmpty(extXpath) ? xpath : extXpath;
            xmldoc = EnsureDocumentCache(scope, fieldName, effectiveXpath);
		
            if (xmldoc == null)
                throw new Exception(String.Format("Xmlfield with name {0} cannot be found.", fieldName));
            
            SetValueOnNode(value, xmldoc, effectiveXpath);
		}

        /// <summary>
        /// An empty path or "/" replaces the whole document's content. Otherwise only the first
        /// node the path matches is written, and a path matching nothing changes nothing.
        /// </summary>
        internal void SetValueOnNode(String value, XmlDocument xmldoc, String xpathToUse)
        {
            if (String.IsNullOrEmpty(xpathToUse) || xpathToUse.Equals("/"))
            {
                XmlHelper.UpdateXmlDocument(xmldoc, value, false);
            }
            else
            {
                XmlNode node = ((XmlNode)xmldoc).SelectSingleNode(xpathToUse);

                if (node != null)
                {            
                    if (node is XmlAttribute)
                    {
                        node.Value = value;
                    }
                    else
                    {
                        System.Xml.XPath.XPathNavigator navigator = node.CreateNavigator();
                        // A non-empty value on an element marked xsi:nil would contradict the nil
                        // marker, so the attribute is removed first. DeleteSelf leaves the
                        // navigator on the owning element, so the SetValue that follows writes the
                        // element's text, not the deleted attribute.
                        if (!String.IsNullOrEmpty(value) && navigator.MoveToAttribute("nil",  "http://www.w3.org/2001/XMLSchema-instance"))
                        {
                            navigator.DeleteSelf();
                        }

                        navigator.SetValue(value);
                    }
                }
            }
        }


        /// <summary>
        /// The first write to a scope and field parses the field's current XML. A whole-document
        /// write or an empty field starts from a blank XmlDocument instead, because the content
        /// will be replaced wholesale. Later writes reuse the cached document, so successive edits
        /// accumulate until OnCommit.
        /// </summary>
        private XmlDocument EnsureDocumentCache(String scope, String fieldName, String xpath)
        {
            XmlDocument xmldoc = null;
            lock (mutex)
            {
                String xmlFieldKey = CreateCacheKey(scope, fieldName);
            
                if (!_documentCache.ContainsKey(xmlFieldKey))
                { 
                    XmlField xmlField = KOHelper.GetXmlField(ResolverManager.Context, scope, fieldName);
                    if (xmlField == null)
                        throw new Exception(String.Format("Xmlfield with name {0} cannot be found.", fieldName));

                    if (!String.IsNullOrEmpty(xpath) && !xpath.Equals("/") && !String.IsNullOrEmpty(xmlField.Value))
                    {
                        _documentCache[xmlFieldKey] = XmlHelper.CreateXmlDocument(xmlField.Value, false);
                    }
                    else
                    {
                        _documentCache[xmlFieldKey] = new XmlDocument();
                    }
                }

                xmldoc = _documentCache[xmlFieldKey];
            }
            return xmldoc;
        }
        
        /// <summary>
        /// OnCommit splits this key on its comma to recover the scope and field name.
        /// </summary>
        private String CreateCacheKey(String scope, String fieldName)
        {
            return String.Format("{0},{1}", scope, fieldName);
        }

        /// <summary>
        /// A single-instance activity with worklist slots reads each slot's copy of the field;
        /// otherwise each destination's copy is read. Both are kept in collection order, and
        /// Completed skips entries of any other status.
        /// </summary>
        private List<XmlField> GetXmlFields(ActivityInstance actInst, String xmlFieldName, FilterCriteria status)
        {
            List<XmlField> retVal = new List<XmlField>();
            
            bool singleInstanceWL = actInst.SingleInstance && actInst.WorklistSlots.Count > 0;

			if (singleInstanceWL)
			{
                for (Int32 i = 0; i < actInst.WorklistSlots.Count; i++)
			    {
			        if (status == FilterCriteria.All)
			        {
			            retVal.Add(actInst.WorklistSlots[i].XmlFields[xmlFieldName]);
			        }
			        else if (status == FilterCriteria.Completed && actInst.WorklistSlots[i].Status == ActInstSlotStatus.Completed)
			        {
			            retVal.Add(actInst.WorklistSlots[i].XmlFields[xmlFieldName]);
			        }
			    }
			}
			else
			{
                for (Int32 i = 0; i < actInst.Destinations.Count; i++)
			    {
			        if (status == FilterCriteria.All)
			        {
			            retVal.Add(actInst.Destinations[i].XmlFields[xmlFieldName]);
			        }
			        else if (status == FilterCriteria.Completed && actInst.Destinations[i].Status == ActInstDestStatus.Completed)
			        {
			            retVal.Add(actInst.Destinations[i].XmlFields[xmlFieldName]);
			        }
			    }
			}
            return retVal;
        }

		#endregion Methods 

    }
}
