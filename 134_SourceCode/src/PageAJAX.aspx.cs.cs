/*
 * Answers AJAX form posts for a management tree, and the posted field names choose a branch in
 * Page_Load. Each branch either loads plugins from the plugins configuration section or builds a
 * ManagementItem by reflection. It writes each node as XML, renders that XML with the compiled
 * renderPluginTree stylesheet and writes the resulting HTML straight to the response. The Get*
 * methods fill shared fields such as text, key, imageUrl and xData, and the Build*Xml methods read
 * them right afterwards, so each pair must run in that order for every node. Context-menu markup
 * collects in rootcxMenu and itemContextMenu and follows a CXMENUSTART: marker in the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using SourceCode.WorkSpace.Web.Xslt;
using System.Reflection;
using System.Web.Configuration;

using Managementplugins = SourceCode.Management.Plugins;

public partial class Management_PageAJAX : System.Web.UI.Page
{
    // context menus.
    protected List<string> _cxMenus = new List<string>();

    /// <summary>
    /// These are per-request scratch values for the node being written. GetPluginTreeRoot or the
    /// loop in GetPluginTreeItems sets them, and the next BuildPluginTreeRootXml or
    /// BuildPlugintItemXml call copies them into XML attributes, so they hold whatever the last
    /// node left.
    /// </summary>
    private string text = string.Empty;
    private string imageUrl = string.Empty;
    private string navigateUrl = string.Empty;
    private string navigateTarget = string.Empty;
    private string isExpanded = string.Empty;
    private string nodeId = string.Empty;
    private string key = string.Empty;
    private string hasItems = string.Empty;
    private string queryString = string.Empty;
    /// <summary>
    /// Holds serialized extension data as key!value* for each pair; for example {a:1, b:2} becomes
    /// "a!1*b!2*". Page_Load declares a local dictionary of the same name that hides this field.
    /// </summary>
    private string xData = string.Empty;
    private string assembly = string.Empty;
    private string type = string.Empty;
    private string data = string.Empty;
    private string width = string.Empty;
    private string treeIndent = string.Empty;
    private string tooltip = string.Empty;
    private string cxMenuRoot = string.Empty;
    private string cxMenuId = string.Empty;
    /// <summary>
    /// Collects BuildContextMenu markup for every item passed to GetPluginTreeRoot; only the
    /// pluginTreeRoot branch writes it to the response.
    /// </summary>
    private string rootcxMenu = string.Empty;
    /// <summary>
    /// Collects child context-menu markup across the whole request; every branch writes it after
    /// the CXMENUSTART: marker.
    /// </summary>
    private string itemContextMenu = string.Empty;
    /// <summary>
    /// Holds the last plugin instance created. CreateInstance and CreateHostedInstance build XML
    /// only while it is null, so a second call on the same page object returns null.
    /// </summary>
    private object plugin = null;
    /// <summary>
    /// This view type is assigned to every ManagementItem before its InitializeItem call.
    /// </summary>
    private Managementplugins.Management.ViewType thisViewType;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A posted ViewType is parsed by name with Enum.Parse. An unknown name throws here,
        // outside the try, so it does not produce the pageexception reply. When the field is
        // absent, the Editor view is used.
        if (Request.Form["ViewType"] != null)
            thisViewType = (Managementplugins.Management.ViewType)Enum.Parse(typeof(Managementplugins.Management.ViewType), Request.Form["ViewType"]);
        else
            thisViewType = Managementplugins.Management.ViewType.Editor;
        // Exactly one branch runs, chosen by the first of these form fields that is present, and
        // each branch writes its markup directly into the response.
        try
        {
            object mgmtItem = null;

            if (Request.Form["pluginTreeRoot"] != null)
            {

                // Builds the full tree: one node per configured plugin, then the fixed root menu,
                // the plugins' root menus, the marker and the item menus.
                XmlDocument xmlDoc = CreateInstance();
                string result = BuildPluginTreeRootXsl(xmlDoc);
                string root = buildRootContextMenu();
                Response.Write(result + root + rootcxMenu + "CXMENUSTART:" + itemContextMenu);
            }
            else if (Request.Form["hostServerRoot"] != null)
            {

                // Builds the host-server tree, where the children of the HostServers plugin's root
                // become top-level nodes. rootcxMenu is not written here, even though
                // GetPluginTreeRoot fills it.
                XmlDocument xmlDoc = CreateHostedInstance();
                string result = BuildPluginTreeRootXsl(xmlDoc);
                string root = buildRootContextMenu();
                Response.Write(result + root + "CXMENUSTART:" + itemContextMenu);

            }
            else if (Request.Form["pluginTreeRootClick"] != null)
            {
                // Expanding a root node: GetManagementItemType checks the posted assembly and type
                // before Activator builds the item.
                Type type = GetManagementItemType(Request.Form["assembly"], Request.Form["type"]);
                // With no xdata but a data value, the item is built with the (name, data) string
                // constructor. Otherwise xdata becomes a dictionary and the (name, dictionary)
                // constructor is used, so the type must offer whichever one is chosen.
                if (string.IsNullOrEmpty(Request.Form["xdata"]) && !string.IsNullOrEmpty(Request.Form["data"]))
                {
                    mgmtItem = Activator.CreateInstance(type, new string[] { Request.Form["Name"], Request.Form["Data"] });
                }
                else
                {
                    Dictionary<string, string> xData = new Dictionary<string, string>();
                    xData = Management.DeserializeQueryString(Request.Form["xdata"]);
                    mgmtItem = Activator.CreateInstance(type, new object[] { Request.Form["Name"], xData });
                }
                // The item receives the current view type and InitializeItem runs before its
                // children are expanded.
                Managementplugins.Management.ManagementItem temp = (Managementplugins.Management.ManagementItem)mgmtItem;
                temp.ManagementViewType = thisViewType;
                temp.InitializeItem();
                // width and treeIndent are kept in fields because BuildPluginItemXsl parses them
                // later when the item has sub-items. A non-integer value then throws, and the
                // reply becomes pageexception.
                width = Request.Form["width"];
                treeIndent = Request.Form["treeIndent"];
                string item = GetPluginTreeItems(temp);
                Response.Write(item + "CXMENUSTART:" + itemContextMenu);

            }
            else if (Request.Form["pluginTreeItemClick"] != null)
            {

                // Expanding a deeper node always uses the (name, data) string constructor. Unlike
                // the root-click branch, the item is neither given the view type nor initialized
                // before GetPluginTreeItems runs.
                Type type = GetManagementItemType(Request.Form["assembly"], Request.Form["type"]);
                mgmtItem = Activator.CreateInstance(type, new string[] { Request.Form["Name"], Request.Form["Data"] });
                Managementplugins.Management.ManagementItem temp = (Managementplugins.Management.ManagementItem)mgmtItem;
                width = Request.Form["width"];
                treeIndent = Request.Form["treeIndent"];
                string item = GetPluginTreeItems(temp);
                Response.Write(item + "CXMENUSTART:" + itemContextMenu);
            }
            else if (Request.Form["loadPage"] != null)
            {
            }
        }
        catch (Exception ex)
        {
            // Failures in the branches are reported as text rather than as an HTTP error. The
            // reply is the pageexception:~ prefix followed by the localized error text, the
            // exception source, the message and the stack trace, separated by ~.
            Response.Write("pageexception:~" + GetGlobalResourceObject("Management", "ex_Error") + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Returns an empty string when the item has no ContextMenuId or no entries. Otherwise it
    /// returns a hidden, absolutely positioned div whose id is the ContextMenuId, with one row per
    /// ContextMenuItem entry in dictionary enumeration order.
    /// </summary>
    private string BuildContextMenu(Managementplugins.Management.ManagementItem treeItem, bool isNew)
    {
        if (string.IsNullOrEmpty(treeItem.ContextMenuId))
        {
            return string.Empty;
        }
        else
        {

            StringBuilder cxMenu = new StringBuilder();
            cxMenu.Append("<div style=\"position: absolute; display: none; top: 0; left: 0; background-color:White;z-index:9100;\" id=\"" + treeItem.ContextMenuId + "\">");
            cxMenu.Append("<table class=\"context_menu_main\">");
            cxMenu.Append("<tr>");
            cxMenu.Append("<td class=\"context_menu_second\">");
            // Leaving the inner table closes the menu, which is located by that same id.
            cxMenu.Append("<table cellpadding=\"1\" cellspacing=\"0\" onmouseleave=\"closeDivView(this, '" + treeItem.ContextMenuId + "')\">");
            cxMenu.Append("<colgroup>");
            cxMenu.Append("<col width=\"25px\" />");
            cxMenu.Append("<col />");
            cxMenu.Append("</colgroup>");


            foreach (KeyValuePair<string, Managementplugins.Management.ManagementContextMenu> cxItem in treeItem.ContextMenuItem)
            {
                Managementplugins.Management.ManagementContextMenu contextMenu = cxItem.Value;
                cxMenu.Append("<tr>");
                // An entry without an Image gets an empty first cell, so its text stays in the
                // second column.
                if (!string.IsNullOrEmpty(contextMenu.Image))
                {
                    cxMenu.Append("<td><img src=\"" + contextMenu.Image + "\" /></td>");
                }
                else
                {
                    cxMenu.Append("<td></td>");
                }
                // Clicking runs the entry's Function script and then closes the menu by its id.
                cxMenu.Append("<td class=\"black_context_txt\" style=\"cursor: hand;\" onmouseover=\"showSelectedContextObj(this)\" onmouseout=\"hideSelectedContextObj(this)\" onclick=\"" + contextMenu.Function + "; closeDivView(this, '" + treeItem.ContextMenuId + "')\">");
                cxMenu.Append(contextMenu.DisplayName + "</td> ");
                cxMenu.Append("</tr>");

            }
            cxMenu.Append("</table>");
            cxMenu.Append("</td>");
            cxMenu.Append("</tr>");
            cxMenu.Append("</table>");
            cxMenu.Append("</div>");

            // The markup is built before the count is checked, so an item with a ContextMenuId but
            // no entries still yields an empty string.
            if (treeItem.ContextMenuItem.Count > 0)
            {
                return cxMenu.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }

    #region Xml/XSL plugin code

    /// <summary>
    /// Returns an empty string for an item without sub-items. Otherwise, after QueryItem, each
    /// child is initialized with the current view type, copied into the shared fields and written
    /// as an item element under a pluginitems root. Its context menu is appended to
    /// itemContextMenu, and the finished XML is rendered by BuildPluginItemXsl.
    /// </summary>
    private string GetPluginTreeItems(Managementplugins.Management.ManagementItem item)
    {
        try
        {
            string result = string.Empty;

            string resultFile = string.Empty;
            if (item.HasSubItems)
            {
                item.QueryItem();
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriter xWriter = GenerateRootXml("pluginitems", ms);

                    foreach (Managementplugins.Management.ManagementItem itemReplacement in item.Items.Values)
                    {
                        itemReplacement.ManagementViewType = thisViewType;

                        itemReplacement.InitializeItem();
                        string pluginName = itemReplacement.PluginName;
                        // A child with no PluginName stops the loop, and this message is returned
                        // in place of tree markup.
                        if (string.IsNullOrEmpty(pluginName))
                        {
                            return "PluginName property cannot be empty.";
                        }
                        text = itemReplacement.Name;
                        key = itemReplacement.Key;
                        // Only a null Image falls back to blank.gif; an empty string still
                        // produces a path ending in /Images/.
                        if (itemReplacement.Image != null)
                        {
                            imageUrl = "../Management/Plugins/" + pluginName + "/Images/" + itemReplacement.Image;
                        }
                        else
                        {
                            imageUrl = "../Management/Images/blank.gif";
                        }
                        if (itemReplacement.HasPage)
                        {
                            string paramsStr = string.Empty;
                            navigateUrl = "../Management/Plugins/" + pluginName + "/Pages/" + itemReplacement.Page;
                            // queryString is always the empty paramsStr here.
                            queryString = paramsStr;
                            navigateTarget = "../Management/ControlHost.aspx";
                        }
                        else
                        {
                            navigateTarget = "about:blank";
                            navigateUrl = "about:blank";
                        }
                        hasItems = itemReplacement.HasSubItems.ToString();
                        assembly = itemReplacement.Assembly;
                        type = itemReplacement.Type;
                        data = itemReplacement.Data;
                        // Each XData pair is appended as key!value*, and a null XData leaves xData
                        // empty.
                        if (itemReplacement.XData != null)
                        {
                            xData = "";
                            foreach (KeyValuePair<string, string> attrib in itemReplacement.XData)
                            {
                                xData = xData + attrib.Key + "!" + attrib.Value + "*";
                            }
                        }
                        else
                        {
                            xData = "";
                        }

                        // This call must follow the field assignments above, because the writer
                        // reads text, key, imageUrl and the rest from the fields.
                        BuildPlugintItemXml(ref xWriter, itemReplacement, itemReplacement.Name);
                        itemContextMenu += BuildContextMenu(itemReplacement, false);
                    }

                    XmlDocument xmlDoc = CloseRootXml(xWriter, ms);

                    string resultRoot = BuildPluginItemXsl(xmlDoc);


                    result = resultRoot;
                    xWriter.Close();
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Writes one item element. Most attributes come from the shared fields set just before the
    /// call, while hasPage, hasItems, tooltip, cxmenu and the script attributes are read from the
    /// item itself. hasPage and hasItems are lower-cased to "true" or "false".
    /// </summary>
    private void BuildPlugintItemXml(ref XmlWriter writer, Managementplugins.Management.ManagementItem item, string itemName)
    {
        try
        {
            writer.WriteStartElement("item", "");
            writer.WriteAttributeString("name", itemName);
            writer.WriteAttributeString("text", text);
            writer.WriteAttributeString("imageUrl", imageUrl);
            writer.WriteAttributeString("url", navigateUrl);
            writer.WriteAttributeString("querystring", queryString);
            writer.WriteAttributeString("isExpanded", isExpanded);
            writer.WriteAttributeString("nodeId", nodeId);
            writer.WriteAttributeString("hasPage", item.HasPage.ToString().ToLower());
            writer.WriteAttributeString("hasItems", item.HasSubItems.ToString().ToLower());
            // Hyphens are stripped from the key to form the id, so "ab-12-cd" becomes "ab12cd"; a
            // null key throws.
            writer.WriteAttributeString("id", key.Replace("-", ""));
            writer.WriteAttributeString("dropstate", "dropmenu");
            writer.WriteAttributeString("assembly", assembly);
            writer.WriteAttributeString("type", type);
            writer.WriteAttributeString("data", data);
            writer.WriteAttributeString("xdata", xData);
            writer.WriteAttributeString("tooltip", item.ToolTipText);
            writer.WriteAttributeString("cxmenu", item.ContextMenuId);
            // The script path is built relative to the plugin folder as
            // Plugins/<PluginName>/Script/<JScriptFile>.
            writer.WriteAttributeString("jscriptfile", "Plugins/" + item.PluginName + "/Script/" + item.JScriptFile);
            writer.WriteAttributeString("jscriptid", item.JScriptId);
            writer.WriteEndElement();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Starts an indented UTF-8 XML writer on the given stream and opens the root element.
    /// CloseRootXml must later be called with the same writer and stream to finish the document and
    /// parse it.
    /// </summary>
    private XmlWriter GenerateRootXml(string startElement, MemoryStream ms)
    {
        XmlWriterSettings writerSettings = new XmlWriterSettings();
        writerSettings.Indent = true;
        writerSettings.IndentChars = "   ";
        writerSettings.Encoding = Encoding.UTF8;
        XmlWriter xWriter = XmlWriter.Create(ms, writerSettings);
        xWriter.WriteStartElement(startElement);
        return xWriter;
    }

    /// <summary>
    /// Closes the root and flushes so the buffered output reaches the stream. It then rewinds to
    /// position 0, because the stream sits at its end after writing, and parses the text into an
    /// XmlDocument; without the flush or the seek, LoadXml would see incomplete or no XML.
    /// </summary>
    private XmlDocument CloseRootXml(XmlWriter writer, MemoryStream ms)
    {
        writer.WriteEndElement();
        writer.Flush();

        ms.Seek(0, SeekOrigin.Begin);
        StreamReader ssReader = new StreamReader(ms);
        StringBuilder xResult = new StringBuilder();
        string pos = ssReader.ReadToEnd();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(pos);
        writer.Close();
        return xmlDoc;
    }

    /// <summary>
    /// Renders top-level nodes with callType root and fixed width and increment parameters.
    /// </summary>
    private string BuildPluginTreeRootXsl(XmlDocument xmlDoc)
    {
        XsltArgumentList xArgs = new XsltArgumentList();
        xArgs.AddParam("imgIncrement", "", "40");
        xArgs.AddParam("nameIncrement", "", "40");
        xArgs.AddParam("nameWidth", "", "75");
        xArgs.AddParam("childNameWidth", "", "30");
        xArgs.AddParam("callType", "", "root");
        xArgs.AddParam("PageType", "", "");
        xArgs.AddParam("loc_expandPlugin", "", "");
        xArgs.AddParam("loc_selectItem", "", "");
        xArgs.AddParam("Expandable", "", "true");
        string result = WriteXslToString(xmlDoc, typeof(SourceCode.WorkSpace.Web.Xslt.renderPluginTree), xArgs);

        return result;
    }

    /// <summary>
    /// Renders child rows with callType children. imgIndent is the posted treeIndent string and
    /// pluginIndent is treeIndent + 40; for example, 20 gives 60.
    /// </summary>
    private string BuildPluginItemXsl(XmlDocument xmlDoc)
    {
        // Both posted values must parse as integers, or Int32.Parse throws.
        int iWidth = Int32.Parse(width);
        int treeIndentL = Int32.Parse(treeIndent);
        decimal nameWidth = calculateWidth(iWidth, treeIndentL);
        int pluginIndent = treeIndentL + 40;
        if (nameWidth < 40) nameWidth = 40;
        XsltArgumentList xArgs = new XsltArgumentList();
        xArgs.AddParam("imgIndent", "", treeIndent);
        xArgs.AddParam("pluginIndent", "", pluginIndent);
        xArgs.AddParam("imgIncrement", "", "40");
        xArgs.AddParam("nameIncrement", "", "40");
        xArgs.AddParam("nameWidth", "", "75");
        xArgs.AddParam("childNameWidth", "", 60);
        xArgs.AddParam("callType", "", "children");
        xArgs.AddParam("parentCat", "", "");
        xArgs.AddParam("loc_expandPlugin", "", "");
        xArgs.AddParam("loc_selectItem", "", "");
        xArgs.AddParam("Expandable", "", "true");
        string result = WriteXslToString(xmlDoc, typeof(SourceCode.WorkSpace.Web.Xslt.renderPluginTree), xArgs);
        return result;
    }

    /// <summary>
    /// Copies a root item into the shared fields and appends its context menu to rootcxMenu. The
    /// display text is Name, or PluginName when Name is empty. A PluginName is required in every
    /// case and its absence throws, while a null item leaves the fields unchanged.
    /// </summary>
    private void GetPluginTreeRoot(Managementplugins.Management.ManagementItem item)
    {
        try
        {
            if (item != null)
            {
                if (string.IsNullOrEmpty(item.Name))
                {
                    if (string.IsNullOrEmpty(item.PluginName))
                    {
                        throw new Exception("Plugin 'Name' Property can not be empty");
                    }
                    else
                    {
                        text = item.PluginName;
                    }
                }
                else
                {
                    text = item.Name;
                }
                key = item.Key;
                
                string pluginName = "";
                if (!string.IsNullOrEmpty(item.PluginName))
                {
                    pluginName = item.PluginName;
                }
                else
                {
                    throw new Exception("Plugin 'PluginName' Property can not be empty");
                }
                if (item.HasPage)
                {
                    string paramsStr = string.Empty;
                    navigateUrl = "../Management/Plugins/" + pluginName + "/Pages/" + item.Page;
                    navigateTarget = "../Management/ControlHost.aspx";
                }
                else
                {
                    navigateTarget = "about:blank";
                    navigateUrl = "about:blank";
                }
                // Unlike child items, root items have no blank.gif fallback, so a null Image
                // yields a path ending in /Images/.
                imageUrl = "../Management/Plugins/" + pluginName + "/Images/" + item.Image;
                assembly = item.Assembly;
                type = item.Type;
                data = item.Data;
                tooltip = item.ToolTipText;
                if (item.XData != null)
                {
                    xData = "";
                    foreach (KeyValuePair<string, string> attrib in item.XData)
                    {
                        xData = xData + attrib.Key + "!" + attrib.Value + "*";
                    }
                }
                else
                {
                    xData = "";
                }
                cxMenuId = "";
                cxMenuId = item.ContextMenuId;
                cxMenuRoot = BuildContextMenu(item, false);
                // Because this appends, with several plugins rootcxMenu holds all their root menus
                // in the order they are processed.
                rootcxMenu += BuildContextMenu(item, false);
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Walks the children of item, setting text, imageUrl and navigateUrl for each in turn, so
    /// after the loop the fields hold the last child's values. Children without a page leave
    /// navigateUrl as it was.
    /// </summary>
    private void GetManagementTreeClick(Managementplugins.Management.ManagementItem item, string pluginName)
    {
        try
        {
            foreach (Managementplugins.Management.ManagementItem itemReplacement in item.Items.Values)
            {
                text = itemReplacement.Name;
                if (itemReplacement.Image != null)
                {
                    imageUrl = "../Management/Plugins/" + pluginName + "/Images/" + itemReplacement.Image;
                }
                else
                {
                    imageUrl = "../Management/Images/blank.gif";
                }
                if (itemReplacement.HasPage)
                {
                    string paramsStr = string.Empty;
                    navigateUrl = "../Management/Plugins/" + pluginName + "/Pages/" + itemReplacement.Page + paramsStr;
                    navigateTarget = "../Management/ControlHost.aspx";
                }
                else
                {
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Writes one plugin element from the shared fields that GetPluginTreeRoot filled. hasitems is
    /// always "true", an empty newitem child is added, and name and text both carry the text field.
    /// </summary>
    private void BuildPluginTreeRootXml(ref XmlWriter writer)
    {
        writer.WriteStartElement("plugin", "");
        writer.WriteAttributeString("name", text);
        writer.WriteAttributeString("text", text);
        writer.WriteAttributeString("imageUrl", imageUrl);
        writer.WriteAttributeString("navigateUrl", navigateUrl);
        writer.WriteAttributeString("navigateTarget", navigateTarget);
        writer.WriteAttributeString("isExpanded", isExpanded);
        writer.WriteAttributeString("nodeId", nodeId);
        writer.WriteAttributeString("hasitems", "true");
        writer.WriteAttributeString("id", key.Replace("-", ""));
        writer.WriteAttributeString("dropstate", "dropmenu");
        writer.WriteAttributeString("assembly", assembly);
        writer.WriteAttributeString("type", type);
        writer.WriteAttributeString("data", data);
        writer.WriteAttributeString("xdata", xData);
        writer.WriteAttributeString("tooltip", tooltip);
        writer.WriteAttributeString("cxmenu", cxMenuId);
        writer.WriteStartElement("newitem", "");
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    #endregion

    /// <summary>
    /// Builds a plugins document with one plugin element for each configured plugin whose instance
    /// is a ManagementPlugin; instances of other types are created but skipped. Returns null when
    /// plugin is already set.
    /// </summary>
    private XmlDocument CreateInstance()
    {
        XmlDocument result = new XmlDocument();

        string resultFile = string.Empty;

        var plugins = (Managementplugins.PluginsSection)WebConfigurationManager.GetSection("plugins");
        if (plugin == null)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "   ";
            writerSettings.Encoding = Encoding.UTF8;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter xWriter = XmlWriter.Create(ms, writerSettings);
                xWriter.WriteStartElement("plugins");
                foreach (Managementplugins.PluginElement pluginElement in plugins.Plugins)
                {
                    string typeStr = pluginElement.Type;
                    string assemblyStr = pluginElement.Assembly;

                    // Assembly.Load throws for an assembly that cannot be loaded. GetType returns
                    // null for an unknown type name, in which case the instance creation below
                    // throws and the error reaches Page_Load's handler.
                    Assembly localAssembly = Assembly.Load(assemblyStr);
                    Type type = localAssembly.GetType(typeStr);

                    // If the first CreateInstance call throws, a second call with a null argument
                    // array is tried, and any exception from that call propagates.
                    try
                    {
                        plugin = Activator.CreateInstance(type as Type);
                    }
                    catch
                    {
                        plugin = Activator.CreateInstance(type as Type, null);
                    }

                    if(plugin is Managementplugins.Management.ManagementPlugin){
                        var greg = plugin as Managementplugins.Management.ManagementPlugin;
                        var itemReplacement = greg.Root;
                        itemReplacement.ManagementViewType = thisViewType;
                        // The root is initialized with the view type before GetPluginTreeRoot
                        // reads it, and BuildPluginTreeRootXml must follow at once to write the
                        // fields GetPluginTreeRoot filled.
                        itemReplacement.InitializeItem();
                        GetPluginTreeRoot(itemReplacement);
                        BuildPluginTreeRootXml(ref xWriter);
                    }
                }
                xWriter.WriteEndElement();
                xWriter.Flush();

                XmlDocument xmlDoc = new XmlDocument();

                // Rewinding after the flush lets the whole document be read back for parsing.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader xReader = new StreamReader(ms))
                {
                    string resultString = xReader.ReadToEnd();
                    xmlDoc.LoadXml(resultString);
                    xWriter.Close();
                }
                result = xmlDoc;
            }
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Works like CreateInstance, but uses only the plugin element named HostServers, and the
    /// children of its root, not the root itself, become plugin elements. The loop stops after that
    /// element, and if no element matches, the result is an empty plugins document.
    /// </summary>
    private XmlDocument CreateHostedInstance()
    {
        XmlDocument result = new XmlDocument();

        string resultFile = string.Empty;

        var plugins = (Managementplugins.PluginsSection)WebConfigurationManager.GetSection("plugins");
        if (plugin == null)
        {

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "   ";
            writerSettings.Encoding = Encoding.UTF8;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter xWriter = XmlWriter.Create(ms, writerSettings);
                xWriter.WriteStartElement("plugins");
                foreach (Managementplugins.PluginElement pluginElement in plugins.Plugins)
                {
                    string typeStr = pluginElement.Type;
                    string name = pluginElement.Name;

                    if (name == "HostServers")
                    {
                        string assemblyStr = pluginElement.Assembly;

                        Assembly localAssembly = Assembly.Load(assemblyStr);
                        Type type = localAssembly.GetType(typeStr);

                        try
                        {
                            plugin = Activator.CreateInstance(type as Type);
                        }
                        catch
                        {
                            plugin = Activator.CreateInstance(type as Type, null);
                        }

                        if (plugin is Managementplugins.Management.ManagementPlugin)
                        {
                            var greg = plugin as Managementplugins.Management.ManagementPlugin;
                            var rootItem = greg.Root;
                            rootItem.ManagementViewType = thisViewType;
                            rootItem.InitializeItem();
                            foreach (Managementplugins.Management.ManagementItem itemReplacement in rootItem.Items.Values)
                            {
                                itemReplacement.ManagementViewType = thisViewType;
                                itemReplacement.InitializeItem();
                                GetPluginTreeRoot(itemReplacement);
                                // Each child's menu goes to itemContextMenu here, as well as to
                                // rootcxMenu through GetPluginTreeRoot.
                                itemContextMenu += BuildContextMenu(itemReplacement, false);
                                BuildPluginTreeRootXml(ref xWriter);
                            }
                        }
                        break;
                    }

                }
                xWriter.WriteEndElement();
                xWriter.Flush();

                ms.Seek(0, SeekOrigin.Begin);
                XmlDocument xmlDoc = new XmlDocument();
                using (StreamReader xReader = new StreamReader(ms))
                {
                    StringBuilder xResult = new StringBuilder();
                    string resultString = xReader.ReadToEnd();
                    xmlDoc.LoadXml(resultString);
                    xWriter.Close();
                }
                result = xmlDoc;
            }
        }
        else
        {
            result = null;
        }
        return result;
    }
    /// <summary>
    /// Loads the compiled stylesheet class and transforms the document into a string. Any exception
    /// is caught and its message is returned as the result, so callers write it to the response as
    /// if it were markup.
    /// </summary>
    private string WriteXslToString(XmlDocument xdoc, Type xsltType, XsltArgumentList arguments)
    {
        try
        {
            var sb = new StringBuilder();
            var xslt = new XslCompiledTransform();
            xslt.Load(xsltType);
            StringWriter sw = new StringWriter(sb);
            xslt.Transform(xdoc, arguments, sw);
            sw.Flush();
            return sb.ToString();
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
    /// <summary>
    /// Loads the named assembly and returns the type only if it exists, is not abstract and is
    /// ManagementItem or derives from it. Anything else throws InvalidOperationException, so
    /// Activator.CreateInstance in Page_Load only ever receives such a type.
    /// </summary>
    private static Type GetManagementItemType(string assemblyName, string typeName)
    {
        Assembly localAssembly = Assembly.Load(assemblyName);
        Type type = localAssembly.GetType(typeName);
        if (type == null || type.IsAbstract || !typeof(Managementplugins.Management.ManagementItem).IsAssignableFrom(type))
        {
            throw new InvalidOperationException("The requested type is not a management item.");
        }
        return type;
    }

    /// <summary>
    /// Returns 44 minus the indent plus 20, taken as a percentage of half the width and rounded to
    /// three places. For example, width 600 and indent 40 give 60 / 300 = 0.2, so 44 - 20 = 24.000,
    /// while width 200 and indent 40 give -16. The halving is integer division, so a width of 0 or
    /// 1 divides by zero and throws.
    /// </summary>
    private decimal calculateWidth(int width, int currentIndent)
    {
        currentIndent = currentIndent + 20;
        width = width / 2;
        decimal relativeDec = decimal.Divide(currentIndent, width);
        decimal percentage = relativeDec * 100;
        percentage = Math.Round(44 - percentage, 3);
        return percentage;
    }

    /// <summary>
    /// Builds a fixed root menu with id rootMenu and two entries, Switch View and a localized
    /// Refresh, which call SwitchView() and RefreshTree() respectively.
    /// </summary>
    private string buildRootContextMenu()
    {
        StringBuilder cxMenu = new StringBuilder();
        cxMenu.Append("<div style=\"position: absolute; display: none; top: 0; left: 0; background-color:White;z-index:9100;\" id=\"rootMenu\">");
        cxMenu.Append("<table class=\"context_menu_main\">");
        cxMenu.Append("<tr>");
        cxMenu.Append("<td class=\"context_menu_second\">");
        cxMenu.Append("<table cellpadding=\"1\" cellspacing=\"0\" onmouseleave=\"closeDivView(this, 'rootMenu')\">");
        cxMenu.Append("<colgroup>");
        cxMenu.Append("<col width=\"25px\" />");
        cxMenu.Append("<col width=\"120px\" />");
        cxMenu.Append("</colgroup>");
        //Switch View
        cxMenu.Append("<tr>");
        cxMenu.Append("<td></td>");
        cxMenu.Append("<td id=\"SwitchDisplayView\" class=\"black_context_txt\" style=\"cursor: hand;\" onmouseover=\"showSelectedContextObj(this)\" onmouseout=\"hideSelectedContextObj(this)\" onclick=\"javascript:SwitchView();\"; closeDivView(this, 'rootMenu')\">");
        cxMenu.Append("Switch View</td> ");
        cxMenu.Append("</tr>");
        //Refresh
        cxMenu.Append("<tr>");
        cxMenu.Append("<td><img src=\"./Images/refresh_green2.gif\" /></td>");
        cxMenu.Append("<td class=\"black_context_txt\" style=\"cursor: hand;\" onmouseover=\"showSelectedContextObj(this)\" onmouseout=\"hideSelectedContextObj(this)\" onclick=\"javascript:RefreshTree();\"; closeDivView(this, 'rootMenu')\">");
        cxMenu.Append(GetGlobalResourceObject("Management", "cx_Refresh") + "</td> ");
        cxMenu.Append("</tr>");

        cxMenu.Append("</table>");
        cxMenu.Append("</td>");
        cxMenu.Append("</tr>");
        cxMenu.Append("</table>");
        cxMenu.Append("</div>");
        return cxMenu.ToString();
    }


}
