/*
 * Reads and writes values in an XML document addressed by an XPath string, through a public
 * get/set pair that both funnel into XMLValueInternal with a method word (set, get, getnode or
 * getnodelist). The document lives in _oXMLDoc, usually loaded by assigning the XML property, and
 * edits happen in place, so reading XML afterwards returns the changed text. An XPath containing
 * "//" is evaluated as written, after the namespaces of all elements are registered; any other
 * path is rebuilt step by step, matching each step by local name and putting in prefixes the
 * namespace manager knows. Both routes share _oNSManager, which every lookup recreates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SourceCode.Xml;

namespace SourceCode.Workflow.Common.Utilities
{
    public class XmlFieldHelper
    {
        /// <summary>
        /// Target of get_XMLValue and set_XMLValue; it stays null until XML or XMLDocument is
        /// assigned, so one of those must come first.
        /// </summary>
        private XmlDocument _oXMLDoc;
        /// <summary>
        /// Replaced with a fresh manager at the start of every XMLValueInternal call, so a manager
        /// assigned through the property is not used for lookups and prefixes registered by one
        /// call do not carry into the next.
        /// </summary>
        private XmlNamespaceManager _oNSManager;

        public XmlFieldHelper()
        {
        }

        public XmlDocument XMLDocument
        {
            get { return this._oXMLDoc; }
            set { this._oXMLDoc = value; }
        }

        public XmlNamespaceManager XmlNamespaceManager
        {
            get { return this._oNSManager; }
            set { this._oNSManager = value; }
        }

        public string XML
        {
            // Serializes the current document, including edits made through set_XMLValue.
            get { return this._oXMLDoc.OuterXml; }
            set 
            { 
                // Assigning replaces the whole document; nodes taken from the previous one are no
                // longer reached by this helper.
                this._oXMLDoc = XmlHelper.CreateXmlDocument(value, false, null);
            }
        }

        #region XMLValueInternal Function
        /// <summary>
        /// Sets or Retreives the XML base on a xmldocument and xpath.
        /// </summary>
        /// <param name="poXMLDoc">An XMLDocument</param>
        /// <param name="psXPath">A string containing a valid XPath, the XPath can be an attribute, element full path etc.</param>
        /// <param name="pValue">The Value of the xpath</param>
        /// <param name="psMethod">The operation to perform either set, get or getnode</param>
        /// <returns node="XMLNode">Returns the subset of XML document based on the XPath</returns>
        private object XMLValueInternal(XmlDocument poXMLDoc, string psXPath, object pValue, string psMethod)
        {
            // Every failure inside, including the bare throws for an unknown method word or a path
            // that cannot be handled, is turned by the catch into one exception that names the
            // XPath.
            try
            {
                XmlNode oXMLNode = null;
                XmlNodeList oXMLNodeList = poXMLDoc.ChildNodes;
                string sXPath = psXPath;
                bool bExitFor = false;
                string sTempNS = "";
                XmlNameTable nt = poXMLDoc.NameTable;
                this._oNSManager = new XmlNamespaceManager(nt);
                // A path containing "//" anywhere, such as "//my:field" or "/a//b", takes this
                // branch and is handed to XPath unchanged, so its prefixes must be the ones the
                // document itself uses.
                if (Strings.InStr(sXPath, "//") > 0)
                {
                    // Registers each element's own prefix and URI; attributes are not walked, so
                    // an attribute prefix resolves here only if some element uses it too.
                    this.AddNameSpacePrefixIntoHolder(poXMLDoc);

                    if (StringType.StrCmp(psMethod.ToLower(), "getnodelist", false) == 0)
                    {
                        return poXMLDoc.SelectNodes(sXPath, this._oNSManager);
                    }
                    else
                    {
                        // On this branch set assigns the value as InnerText and get returns
                        // InnerText, whereas the step-by-step branch passes set values through
                        // General.EncodeHTMLRichValue and get returns InnerXml. A path matching
                        // nothing makes set with a value and get fail into the catch, while
                        // getnode returns null.
                        oXMLNode = poXMLDoc.SelectSingleNode(sXPath, this._oNSManager);
                        if (StringType.StrCmp(psMethod.ToLower(), "set", false) == 0)
                        {
                            if (pValue != null)
                            {
                                oXMLNode.InnerText = StringType.FromObject(pValue);
                            }
                            return poXMLDoc;
                        }
                        else if (StringType.StrCmp(psMethod.ToLower(), "get", false) == 0)
                        {
                            return oXMLNode.InnerText;
                        }
                        else if (StringType.StrCmp(psMethod.ToLower(), "getnode", false) == 0)
                        {
                            return oXMLNode;
                        }
                        else
                        {
                            //Throw error
                            throw new Exception("");
                        }
                    }
                }
                else // It's not a single node reference
                {
                    // One leading and one trailing slash are removed before splitting, so
                    // "/root/child/" gives the parts "root" and "child"; an XPath of just "/"
                    // becomes empty here but is not blank, so it ends in the exception further
                    // down.
                    if (sXPath.EndsWith("/"))
                        sXPath = Strings.Left(sXPath, sXPath.Length - 1);
                    if (sXPath.StartsWith("/"))
                        sXPath = Strings.Right(sXPath, sXPath.Length - 1);
                    //Loop round each part of the XPath string.
                    string[] sXPathParts = sXPath.Split('/');
                    string sXPathSearchString = "";
                    if (sXPath.Trim().Length > 0)
                    {
                        // Each pass resolves one step against the node found by the path built so
                        // far and appends the matching name with a known prefix. Example:
                        // "/my:myFields/my:field1" on a document whose root myFields is in
                        // namespace U. Step 0 matches the root, registers my0 for U and builds
                        // "my0:myFields/". Step 1 selects my0:myFields, finds field1 in U among
                        // its children, reuses my0 and builds "my0:myFields/my0:field1/". The
                        // prefix written in the XPath is dropped, and only local names are
                        // compared, case-sensitively.
                        for (int i = 0; i <= sXPathParts.GetUpperBound(0); i++)
                        {
                            bExitFor = false;
                            if (sXPathSearchString.Length > 0)
                            {
                                // Re-selects the parent from the path built so far, without its
                                // trailing slash, so each step searches only that node's
                                // attributes or children.
                                oXMLNode = poXMLDoc.SelectSingleNode(Strings.Mid(sXPathSearchString, 1, sXPathSearchString.Length - 1), this._oNSManager);
                                if (sXPathParts.GetValue(i).ToString().Trim().StartsWith("@") == true)
                                {
                                    if (oXMLNode != null)
                                    {
                                    }
                                    else
                                    {
                                        // With no parent node the loop stops early, here and in
                                        // the element case below; the search string keeps the
                                        // prefix built so far, and the final lookup runs on that.
                                        bExitFor = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (oXMLNode != null)
                                        oXMLNodeList = oXMLNode.ChildNodes;
                                    else
                                    {
                                        bExitFor = true;
                                        break;
                                    }
                                }
                            }

                            // Attribute steps are matched against the parent's attributes; at step
                            // 0 there is no parent node, so a path that starts with @ fails into
                            // the catch.
                            if (sXPathParts.GetValue(i).ToString().Trim().StartsWith("@") == true)
                            {
                                foreach (XmlAttribute zoXMLNode in oXMLNode.Attributes)
                                {
                                    //First strip out the @ symbol and get the pure name.
                                    if (Strings.InStr(StringType.FromObject(LateBinding.LateGet(sXPathParts.GetValue(i), (Type)null, "Trim", new object[0], (String[]) null, (bool[]) null)), ":", CompareMethod.Binary) > 0)
                                    {
                                        // Keeps only the text after the first colon (up to any
                                        // second one), so "@x:id" is compared as "id".
                                        sTempNS = sXPathParts.GetValue(i).ToString().Trim().Split(':').GetValue(1).ToString().Trim();
                                    }
                                    else
                                    {
                                        sTempNS = StringType.FromObject(LateBinding.LateGet(sXPathParts.GetValue(i), (Type)null, "Trim", new object[0], (String[]) null, (bool[]) null));
                                    }
                                    if (StringType.StrCmp(zoXMLNode.LocalName.Trim(), sTempNS, false) == 0)
                                    {
                                        if (StringType.StrCmp(Strings.Trim(zoXMLNode.NamespaceURI), "", false) != 0)
                                        {
                                            if (Information.IsNothing(this._oNSManager.LookupPrefix(zoXMLNode.NamespaceURI)))
                                            {
                                                // A namespace that has no prefix yet gets "my" plus
                                                // the step index, for example my2 at step 2; later
                                                // steps in the same namespace reuse it through
                                                // LookupPrefix.
                                                this._oNSManager.AddNamespace("my" + StringType.FromInteger(i), zoXMLNode.NamespaceURI);
                                                sXPathSearchString = sXPathSearchString + "@my" + StringType.FromInteger(i) + ":" + sTempNS + "/";
                                            }
                                            else
                                            {
                                                sXPathSearchString = sXPathSearchString + "@" + this._oNSManager.LookupPrefix(zoXMLNode.NamespaceURI).Trim() + ":" + sTempNS + "/";
                                            }
                                        }
                                        else
                                        {
                                            sXPathSearchString = sXPathSearchString + "@" + sTempNS + "/";
                                        }
                                        bExitFor = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                //loop through the first level of the xml document looking for the xpath while the current loop is processing
                                foreach (XmlNode zoXMLNode in oXMLNodeList)
                                {
                                    // Only element children are candidates; text, comment and
                                    // other node types are skipped, and the first element whose
                                    // local name matches wins.
                                    if (zoXMLNode.NodeType == XmlNodeType.Element)
                                    {
                                        //First strip out the : symbol and get the pure name.
                                        if (Strings.InStr(StringType.FromObject(LateBinding.LateGet(sXPathParts.GetValue(i), (Type)null, "Trim", new object[0], (String[]) null, (bool[]) null)), ":", CompareMethod.Binary) > 0)
                                        {
                                            sTempNS = sXPathParts.GetValue(i).ToString().Trim().Split(':').GetValue(1).ToString().Trim();
                                        }
                                        else
                                        {
                                            sTempNS = StringType.FromObject(LateBinding.LateGet(sXPathParts.GetValue(i), (Type)null, "Trim", new object[0], (String[]) null, (bool[]) null));
                                        }
                                        if (StringType.StrCmp(zoXMLNode.LocalName.Trim(), sTempNS, false) == 0)
                                        {
                                            if (StringType.StrCmp(Strings.Trim(zoXMLNode.NamespaceURI), "", false) != 0)
                                            {
                                                if (Information.IsNothing(this._oNSManager.LookupPrefix(zoXMLNode.NamespaceURI)))
                                                {
                                                    this._oNSManager.AddNamespace("my" + StringType.FromInteger(i), zoXMLNode.NamespaceURI);
                                                    sXPathSearchString = sXPathSearchString + "my" + StringType.FromInteger(i) + ":" + sTempNS + "/";
                                                }
                                                else
                                                {
                                                    sXPathSearchString = sXPathSearchString + this._oNSManager.LookupPrefix(zoXMLNode.NamespaceURI).Trim() + ":" + sTempNS + "/";
                                                }
                                            }
                                            else
                                            {
                                                sXPathSearchString = sXPathSearchString + sTempNS + "/";
                                            }
                                            bExitFor = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // When nothing matched, the step is appended exactly as written, so
                            // the final lookup still tries it; a prefix in it that the manager
                            // does not know makes XPath throw, and the catch reports that.
                            if (bExitFor == false)
                            {
                                if (ObjectType.ObjTst(LateBinding.LateGet(LateBinding.LateGet(sXPathParts.GetValue(i), (Type)null, "Trim", new object[0], (String[]) null, (bool[]) null), (Type)null, "Length", new object[0], (String[]) null, (bool[]) null), 0, false) > 0)
                                {
                                    sXPathSearchString = StringType.FromObject(ObjectType.AddObj(sXPathSearchString, ObjectType.StrCatObj(sXPathParts.GetValue(i), "/")));
                                }
                                else
                                {
                                    // A blank step, such as the middle part of "a/ /b", discards
                                    // everything built so far.
                                    sXPathSearchString = "";
                                }
                            }
                            else
                            {
                                bExitFor = false;
                            }
                        }
                    }
                    oXMLNode = null;
                    if (sXPathSearchString.Length > 0)
                    {
                        if (StringType.StrCmp(psMethod.ToLower(), "getnodelist", false) == 0)
                        {
                            return poXMLDoc.SelectNodes(Strings.Mid(sXPathSearchString, 1, sXPathSearchString.Length - 1), this._oNSManager);
                        }
                        else
                        {
                            // The built path without its trailing slash is evaluated; if it
                            // matches nothing, set with a value and get fail into the catch, and
                            // getnode returns null.
                            oXMLNode = poXMLDoc.SelectSingleNode(Strings.Mid(sXPathSearchString, 1, sXPathSearchString.Length - 1), this._oNSManager);
                            if (StringType.StrCmp(psMethod.ToLower(), "set", false) == 0)
                            {
                                if (pValue != null)
                                {
                                    oXMLNode.InnerText = General.EncodeHTMLRichValue(pValue.ToString());
                                }
                                return poXMLDoc;
                            }
                            else if (StringType.StrCmp(psMethod.ToLower(), "get", false) == 0)
                            {
                                return oXMLNode.InnerXml;
                            }
                            else if (StringType.StrCmp(psMethod.ToLower(), "getnode", false) == 0)
                            {
                                return oXMLNode;
                            }
                            else
                            {
                                //Throw error
                                throw new Exception("");
                            }
                        }
                    }
                    else
                    {
                        //Check if the XPath is nothing, if so return the whole document
                        if (psXPath.Trim().Length == 0)
                        {
                            // A blank XPath addresses the whole document: set reloads it from the
                            // value, get returns its OuterXml and getnode returns the first
                            // element child, which is the root.
                            if (StringType.StrCmp(psMethod.ToLower(), "set", false) == 0)
                            {
                                if (pValue != null)
                                {
                                    poXMLDoc.LoadXmlDocument(StringType.FromObject(pValue), false);
                                }
                                return poXMLDoc;
                            }
                            else if (StringType.StrCmp(psMethod.ToLower(), "get", false) == 0)
                            {
                                return poXMLDoc.OuterXml;
                            }
                            else if (StringType.StrCmp(psMethod.ToLower(), "getnode", false) == 0)
                            {
                                foreach (XmlNode zoXMLNode in poXMLDoc)
                                {
                                    if (zoXMLNode.NodeType == XmlNodeType.Element)
                                    {
                                        return zoXMLNode;
                                    }
                                }
                            }
                            else
                            {
                                //Throw error
                                throw new Exception("");
                            }
                        }
                        else
                        {
                            //Throw error
                            throw new Exception("");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Exception e = ex;
                //Throw an error
                throw new Exception("XPath : \"" + psXPath + "\" could not be resolved on this document.");
            }
            // Reached only when getnode is asked for a blank XPath and the document has no element
            // child.
            return poXMLDoc;
        }

        #endregion

        /// <summary>
        /// Walks the whole node tree, from the document's children down through FindNextNode,
        /// adding each namespaced node's prefix and URI to _oNSManager; a prefix that is already
        /// present is not added again, so the first URI seen for a prefix wins.
        /// </summary>
        private string AddNameSpacePrefixIntoHolder(XmlDocument poXMLDoc)
        {
            foreach (XmlNode n in poXMLDoc.ChildNodes)
            {
                //there is a possibility that childrens will have nodenames with prefixes but not properly defined
                if (n.NamespaceURI.Length > 0)
                {
                    if (!this._oNSManager.HasNamespace(n.Prefix))
                    {
                        this._oNSManager.AddNamespace(n.Prefix, n.NamespaceURI);
                    }

                    if (n.ChildNodes.Count > 0)
                    {
                        this.FindNextNode(poXMLDoc, n);
                    }
                }
                else if (n.ChildNodes.Count > 0)
                {
                    this.FindNextNode(poXMLDoc, n);
                }
            }
            return poXMLDoc.OuterXml;
        }


        /// <summary>
        /// Recursive step of that walk, one call per node that has children, so the recursion depth
        /// follows the document's nesting depth.
        /// </summary>
        private string FindNextNode(XmlDocument poXMLDoc, XmlNode oNode)
        {
            string retString = "";
            foreach (XmlNode n in oNode.ChildNodes)
            {
                //there is a possibility that childrens will have nodenames with prefixes but not properly defined
                if (n.NamespaceURI.Length > 0)
                {

                    if (!this._oNSManager.HasNamespace(n.Prefix))
                    {
                        this._oNSManager.AddNamespace(n.Prefix, n.NamespaceURI);
                    }

                    if (n.ChildNodes.Count > 0)
                    {
                        this.FindNextNode(poXMLDoc, n);
                    }
                }
                else if (n.ChildNodes.Count > 0)
                {
                    {
                        this.FindNextNode(poXMLDoc, n);
                    }
                }
            }
            return retString;
        }

        #region Function GetXMLValue
        private object GetXMLValue(XmlDocument poXMLDoc, string psXPath)
        {
            // The method word is lowercased before it is compared, so "GET" selects the get case.
            return this.XMLValueInternal(poXMLDoc, psXPath, null, "GET");
        }
        #endregion

        #region Function SetXMLValue
        private void SetXMLValue(XmlDocument poXMLDoc, string psXPath, object pValue)
        {
            this.XMLValueInternal(poXMLDoc, psXPath, RuntimeHelpers.GetObjectValue(pValue), "SET");
        }
        #endregion

        public string get_XMLValue(string XPath)
        {
            // Returns the inner XML of the node the XPath resolves to, or the whole document for a
            // blank XPath; failures surface as the exception from XMLValueInternal.
            return StringType.FromObject(this.GetXMLValue(this._oXMLDoc, XPath));
        }

        public void set_XMLValue(string XPath, string value)
        {
            // Changes _oXMLDoc in place; read the XML property afterwards to get the result.
            this.SetXMLValue(this._oXMLDoc, XPath, value);
        }



    }
}
