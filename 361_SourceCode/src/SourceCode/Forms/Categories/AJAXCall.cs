/*
 * Serves XML fragments for a category tree browser. ProcessRequest reads its parameters from the
 * form body on POST and from the query string otherwise. With action "init" it builds the starting
 * tree: a fixed context root holding one collapsed root node per requested category system, plus
 * the current user's private system. For the system named by "system", when "category" is
 * positive, it instead writes the path from the root down to that category, built by
 * GetPersistedTreeXml and rewritten through an XSLT. Any other action lists one category's child
 * categories and data items. Exceptions become error XML, and the finally block always sends the
 * result as uncached text/xml.
 */
using System;
using System.Web;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Web.SessionState;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Categories
{
      [ValidateAntiXSRFToken]
    public class AJAXCall : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // The try block or the catch always assigns this value, and the finally block writes
            // whichever one was set.
            string result = "";
            try
            {
                // A missing or empty "private" means true. A value that is present must pass
                // bool.Parse ("true" or "false" in any case). Anything else throws a
                // FormatException, which the catch below turns into error XML.
                bool private_ = (GetHttpParameter(context, "private") != "") ? bool.Parse(GetHttpParameter(context, "private")) : true;
                bool persisted = (GetHttpParameter(context, "persisted") != "") ? bool.Parse(GetHttpParameter(context, "persisted")) : false;
                string datatype = (GetHttpParameter(context, "datatype") != "") ? GetHttpParameter(context, "datatype") : "";
                string objectid = (GetHttpParameter(context, "object") != "") ? GetHttpParameter(context, "object") : "";
                string path = (GetHttpParameter(context, "path") != "") ? GetHttpParameter(context, "path") : "";
                // The request key is spelled "delimeter", so a caller must send exactly that name
                // or the value stays empty.
                string delimiter = (GetHttpParameter(context, "delimeter") != "") ? GetHttpParameter(context, "delimeter") : "";
                // Both values default to 0. A category of 0 means no path is expanded. For
                // example, system=2&category=15 expands system 2 down to category 15.
                int systemid = (GetHttpParameter(context, "system") != "") ? int.Parse(GetHttpParameter(context, "system")) : 0;
                int catid = (GetHttpParameter(context, "category") != "") ? int.Parse(GetHttpParameter(context, "category")) : 0;
                // GetHttpParameter never returns null, so Trim is always safe. Every action other
                // than "init", including a missing one, falls through to GetCategoryData.
                string action = GetHttpParameter(context, "action").Trim();
                if (action == "init")
                {
                    List<int> systemids = new List<int>(0);
                    if (GetHttpParameter(context, "systems") != "")
                    {
                        // "systems" is a comma-separated list with empty entries dropped, so
                        // "1,,3" gives [1, 3]. An entry such as "a" makes int.Parse throw, and the
                        // catch handles it.
                        foreach (string id in GetHttpParameter(context, "systems").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            systemids.Add(int.Parse(id));
                        }
                    }

                    // When no systems are listed, system 1 is used, so the loop in GetInitTreeXml
                    // always has at least one id.
                    if (systemids.Count == 0) { systemids.Add(1); }

                    result = GetInitTreeXml(systemids.ToArray(), private_, datatype, persisted, systemid, catid, objectid, path, delimiter);
                }
                else
                {
                    // Expands a single node: the children and data of category catid in system
                    // systemid. An empty datatype lists subcategories only.
                    result = GetCategoryData(systemid, catid, datatype);
                }
            }
            catch (Exception ex)
            {
                result = SourceCode.Forms.AppFramework.ExceptionHandler.BuildError(ex, null, SourceCode.Forms.Utilities.LoggingCategoryType.Forms, true, SourceCode.Forms.Utilities.LogType.Error);
            }
            finally
            {
                // The finally block runs after both success and failure, so the client always gets
                // an XML response. NoCache makes the browser fetch the tree again on each request
                // instead of reusing a stale one.
                context.Response.ContentType = "text/xml";
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.Write(result);
            }
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a fresh handler instance for each request.
                return false;
            }
        }

        /// <summary>
        /// The method name is compared case-insensitively. A POST reads only Form fields and any
        /// other method reads only the query string, so on a POST the URL parameters are ignored. A
        /// missing key gives "" rather than null, which the != "" checks and Trim in ProcessRequest
        /// depend on.
        /// </summary>
        public string GetHttpParameter(HttpContext context, string param)
        {
            if (context.Request.HttpMethod.ToLower() == "post")
            {
                if (context.Request.Form[param] == null) { return ""; }
                return context.Request.Form[param];
            }
            else
            {
                if (context.Request.QueryString[param] == null) { return ""; }
                return context.Request.QueryString[param];
            }
        }

        /// <summary>
        /// Wraps every fragment in nodes/node id="contextroot". Each id in systemIds becomes a
        /// collapsed public root, except the one equal to systemId. That one is written as its
        /// expanded path when catId &gt; 0, and omitted when catId &lt;= 0. Example: systems 1,2
        /// with system=2 and category=15 gives a root for 1 and the path for 2; with category=0
        /// only system 1 appears.
        /// </summary>
        private string GetInitTreeXml(int[] systemIds, bool showPrivate, string dataType, bool persisted, int systemId, int catId, string objectId, string path, string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("nodes");
                    writer.WriteStartElement("node");
                        writer.WriteAttributeString("id", "contextroot");
                        writer.WriteAttributeString("text", Resources.Categories.ContextBrowserRootText);
                        writer.WriteAttributeString("open", "true");
                        writer.WriteAttributeString("root", "true");
                        writer.WriteAttributeString("readonly", "true");
                        writer.WriteAttributeString("haschildren", "true");

                        foreach (int id in systemIds)
                        {
                            if (id == systemId)
                            {
                                if (catId > 0)
                                {
                                    // WriteRaw inserts markup without escaping or checking, so
                                    // each fragment must already be well-formed XML.
                                    // GetInnerTransformedXML drops the transform's wrapper
                                    // element, so its children land directly under contextroot.
                                    writer.WriteRaw(GetInnerTransformedXML(GetPersistedTreeXml(systemId, catId, dataType), systemId));
                                }
                            }
                            else
                            {
                                writer.WriteRaw(GetPublicTreeRootXml(id));
                            }
                        }

                        if (showPrivate)
                        {
                            // GetPrivateSystemId opens a separate client connection for this
                            // comparison. If the requested system is the user's private one and
                            // catId > 0, the expanded path replaces the private root node.
                            // Otherwise GetPrivateTreeRootXml writes the root, creating the
                            // private system if it is missing.
                            if (systemId == GetPrivateSystemId())
                            {
                                if (catId > 0)
                                {
                                    writer.WriteRaw(GetInnerTransformedXML(GetPersistedTreeXml(systemId, catId, dataType), systemId));
                                }
                            }
                            else
                            {
                                writer.WriteRaw(GetPrivateTreeRootXml());
                            }
                        }
                    // Closes the contextroot node first and then nodes; the writer needs this
                    // nesting order.
                    writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one collapsed node for a public system's root category. It is readonly, and
        /// haschildren is always true, so the client can ask for its children with a non-init
        /// request carrying this catid and systemid.
        /// </summary>
        private string GetPublicTreeRootXml(int systemId)
        {
            StringBuilder sb = new StringBuilder();

            SourceCode.Categories.Client.CategoryServer categoryClient = ConnectionClass.GetCategoryClient();
            SourceCode.Categories.Client.Category root = categoryClient.GetCategoryManager(systemId, false).RootCategory;

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("node");
                writer.WriteAttributeString("catid", root.Id.ToString());
                writer.WriteAttributeString("systemid", systemId.ToString());
                writer.WriteAttributeString("name", root.Name);
                writer.WriteAttributeString("text", root.Metadata.DisplayName);
                writer.WriteAttributeString("readonly", "true");
                writer.WriteAttributeString("haschildren", "true");
                writer.WriteAttributeString("icon", "category");
                writer.WriteEndElement();
            }
            // The root's fields are read before the writer is disposed, so releasing the client
            // here comes after all data has been taken from it.
            ConnectionClass.Cleanup(categoryClient);
            return sb.ToString();
        }

        /// <summary>
        /// Looks up the current user's category system and treats an id below 1 as "none". In that
        /// case it creates a system named "root", with the localized private-tree text, and uses
        /// the id that comes back. The "user" icon sets this node apart from the public roots.
        /// </summary>
        private string GetPrivateTreeRootXml()
        {
            StringBuilder sb = new StringBuilder();

            SourceCode.Categories.Client.CategoryServer categoryClient = ConnectionClass.GetCategoryClient();
            int privateSystemId = categoryClient.GetCategorySystemId(ConnectionClass.GetCurrentUser());

            if (privateSystemId < 1)
            {
                privateSystemId = categoryClient.CreateCategorySystem(ConnectionClass.GetCurrentUser(), "root", Resources.Categories.PrivateTreeRootText, "");
            }
            
            SourceCode.Categories.Client.Category root = categoryClient.GetCategoryManager(privateSystemId, false).RootCategory;

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("node");
                writer.WriteAttributeString("catid", root.Id.ToString());
                writer.WriteAttributeString("systemid", privateSystemId.ToString());
                writer.WriteAttributeString("name", root.Name);
                writer.WriteAttributeString("text", root.Metadata.DisplayName);
                writer.WriteAttributeString("readonly", "true");
                writer.WriteAttributeString("haschildren", "true");
                writer.WriteAttributeString("icon", "user");
                writer.WriteEndElement();
            }
            ConnectionClass.Cleanup(categoryClient);
            return sb.ToString();
        }

        /// <summary>
        /// Only looks the id up and never creates a system, so for a user without a private system
        /// the returned value can be below 1.
        /// </summary>
        private int GetPrivateSystemId()
        {
            SourceCode.Categories.Client.CategoryServer categoryClient = ConnectionClass.GetCategoryClient();
            int privateSystemId = categoryClient.GetCategorySystemId(ConnectionClass.GetCurrentUser());

            ConnectionClass.Cleanup(categoryClient);
            return privateSystemId;
        }

        /// <summary>
        /// Subcategories come first. Each is marked readonly="false" and haschildren="true" whether
        /// or not it really has children. If catId matches no category and the lookup returns null,
        /// GetChildCategories throws, and ProcessRequest's catch returns error XML.
        /// </summary>
        private string GetCategoryData(int systemId, int catId, string dataType)
        {
            StringBuilder sb = new StringBuilder();
            SourceCode.Categories.Client.CategoryServer cs = ConnectionClass.GetCategoryClient();
            SourceCode.Categories.Client.Category cat = cs.GetCategoryManager(systemId, true).Categories.GetCategoryById(catId);

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("nodes");

                foreach (SourceCode.Categories.Client.Category c in cat.GetChildCategories())
                {
                    writer.WriteStartElement("node");
                    writer.WriteAttributeString("catid", c.Id.ToString());
                    writer.WriteAttributeString("systemid", systemId.ToString());
                    writer.WriteAttributeString("name", c.Name);
                    writer.WriteAttributeString("text", c.Metadata.DisplayName);
                    writer.WriteAttributeString("readonly", "false");
                    writer.WriteAttributeString("haschildren", "true");
                    writer.WriteAttributeString("icon", "category");
                    writer.WriteEndElement();
                }

                if (dataType != "")
                {
                    foreach (SourceCode.Categories.Client.CategoryData d in cat.DataList)
                    {
                        // "any" matches every item only in that exact lowercase form. Any other
                        // dataType is compared case-insensitively with the item's type name, so
                        // "Form" and "form" both match a type whose name is form. Each data node
                        // carries the item's Data as objid and the parent's catid.
                        if (dataType == "any" || dataType.ToLower() == d.DataType.ToString().ToLower())
                        {
                            writer.WriteStartElement("node");
                            writer.WriteAttributeString("objid", d.Data);
                            writer.WriteAttributeString("catid", cat.Id.ToString());
                            writer.WriteAttributeString("systemid", systemId.ToString());
                            writer.WriteAttributeString("name", d.Name);
                            writer.WriteAttributeString("text", d.Name);
                            writer.WriteAttributeString("datatype", d.DataType.ToString());
                            writer.WriteAttributeString("icon", d.DataType.ToString().ToLower());
                            writer.WriteEndElement();
                        }
                    }
                }

                writer.WriteEndElement();
            }
            
            ConnectionClass.Cleanup(cs);
            return sb.ToString();
        }

        /// <summary>
        /// Walks from catId up through each ParentCategory to the root, collecting ids, then
        /// reverses them so the list runs root first. Example: category 15 under 4 under root 1
        /// collects [15, 4, 1] and returns [1, 4, 15]. An unknown catId returns an empty list.
        /// </summary>
        private List<int> GetPersistedCategories(int systemId, int catId)
        {
            SourceCode.Categories.Client.CategoryServer categoryClient = ConnectionClass.GetCategoryClient();

            SourceCode.Categories.Client.CategoryManager cm = categoryClient.GetCategoryManager(systemId, false);
            SourceCode.Categories.Client.Category cat = null;
            List<int> categories = new List<int>(0);

            cat = cm.Categories.GetCategoryById(catId);
            if (cat != null)
            {
                categories.Add(cat.Id);
                while (cat.ParentCategory != null)
                {
                    categories.Add(cat.ParentCategory.Id);
                    cat = cm.Categories.GetCategoryById(cat.ParentCategory.Id);
                }
                categories.Reverse();
            }
            
            ConnectionClass.Cleanup(categoryClient);
            return categories;
        }

        /// <summary>
        /// Builds one XML document for the path from GetPersistedCategories, falling back to the
        /// root alone when the path is empty. The loop depends on the first entry being the root.
        /// That step creates doc from the root and marks its first child readonly; later entries
        /// are found in that same doc by their id attribute. Each node on the path gets
        /// open="true", and the requested one also gets selected="true".
        /// </summary>
        private XmlDocument GetPersistedTreeXml(int systemId, int catId, string dataType)
        {
            SourceCode.Categories.Client.CategoryServer categoryClient = ConnectionClass.GetCategoryClient();

            SourceCode.Categories.Client.CategoryManager cm = categoryClient.GetCategoryManager(systemId, true);
            SourceCode.Categories.Client.Category cat = null;  
            List<int> categories = GetPersistedCategories(systemId, catId);
            if (categories.Count == 0)
            {
                categories.Add(cm.RootCategory.Id);
            }

            XmlDocument doc = null;
            XmlNode n = null;
            XmlNodeList ns = null;
                
            for (int i = 0; i < categories.Count; i++)
            {
                cat = cm.Categories.GetCategoryById(categories[i]);

                if (cat.IsRoot)
                {
                    doc = cat.ToXmlDocument(true);
                    n = doc.DocumentElement.FirstChild;
                    n.Attributes.Append(doc.CreateAttribute("readonly"));
                    n.Attributes["readonly"].Value = "true";
                }
                else
                {
                    n = doc.SelectSingleNode("//category[@id='" + categories[i] + "']");
                }
                n.Attributes.Append(doc.CreateAttribute("open"));
                n.Attributes["open"].Value = "true";

                if (catId == cat.Id)
                {
                    n.Attributes.Append(doc.CreateAttribute("selected"));
                    n.Attributes["selected"].Value = "true";
                }
                // Adds each element child of the category's data document to the node by appending
                // its OuterXml to InnerXml. Each append re-parses the node's whole content.
                ns = categoryClient.GetCategoryData(cat, dataType).DocumentElement.SelectNodes("*");
                if (ns != null && ns.Count > 0 && n != null)
                {
                    for (int j = 0; j < ns.Count; j++)
                    {
                        n.InnerXml += ns[j].OuterXml;
                    }
                }
            }

            ConnectionClass.Cleanup(categoryClient);
            return doc;
        }

        /// <summary>
        /// Runs the transform, parses the result again, and returns only the inner markup of its
        /// document element. This drops the wrapper so the fragment can be written raw inside
        /// contextroot.
        /// </summary>
        private string GetInnerTransformedXML(XmlDocument doc, int systemId)
        {
            return XmlHelper.CreateXmlDocument(this.TransformCategoriesXML(doc, systemId)).DocumentElement.InnerXml;
        }

        #region TransformCategoriesXML()
        /* trasforms raw XML data from CategoryManager, into XML that can be read by Browser.aspx
         * */
        private string TransformCategoriesXML(string xml, int systemId)
        {
            XsltArgumentList xslArguments = new XsltArgumentList();
            xslArguments.AddParam("SystemID", "", systemId);

            // MapPath resolves "XSLT/CategoriesTree.xslt" relative to the current request's
            // directory, so this needs HttpContext.Current to be set.
            return XmlHelper.TransformToString(xml, HttpContext.Current.Server.MapPath("XSLT/CategoriesTree.xslt"));
        }

        private string TransformCategoriesXML(XmlDocument doc, int systemId)
        {
            // OuterXml of the document element drops the XML declaration and anything else outside
            // the root element.
            return this.TransformCategoriesXML(doc.DocumentElement.OuterXml, systemId);
        }
        #endregion
    }
}
