/*
 * Builds a Windows Forms console for browsing and editing services held by a SmartObject
 * management server. PopulateServices fetches the service explorer XML and AddNodeServiceType
 * turns it into treeView2; each service instance node carries its XmlNode in Tag. Selecting a
 * tagged node writes its XML to a file in the application base directory and points webBrowser1 at
 * that file. Right-clicking picks a context menu from the node's text prefix; those menus open
 * ServiceMeta or ServiceInstanceMeta dialogs, or delete an instance. After a change, the trees are
 * rebuilt and SetNode reselects the earlier node by matching its label text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Xml;

namespace BrokerManagement
{
	/// <summary>
	/// Summary description for BrokerConsole.
	/// </summary>
	public class BrokerConsole : System.Windows.Forms.Form
	{
        /// <summary>
        /// Mirrors the Disable Auto Refresh checkbox; it is passed to ServiceMeta and, when true,
        /// stops the tree rebuild after a service type update.
        /// </summary>
        private bool dontRefresh = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        /// <summary>
        /// Menu for serviceinstance nodes in treeView2, offering copy schema and delete.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copySchemaToClipboardToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem copySchemaToClipboardToolStripMenuItem1;
        private System.Windows.Forms.TreeView treeView1;
        /// <summary>
        /// Menu for nodes whose label starts with "servicetype", offering update and
        /// register-instance actions.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ServiceTypeStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        /// <summary>
        /// Menu for the root "services" node, offering registration of a new service type.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ServiceStrip;
        private System.Windows.Forms.ToolStripMenuItem registerNewServiceTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateServiceTypeToolStripMenuItem;
        /// <summary>
        /// Main services tree in the left split panel; the form's event handlers act on its
        /// selection.
        /// </summary>
        private System.Windows.Forms.TreeView treeView2;
        private System.Windows.Forms.ToolStripMenuItem deleteServiceInstanceToolStripMenuItem;
        private CheckBox disableAutoRefresh;

		public BrokerConsole()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

        private void SORegister(object sender, EventArgs e)
        {
            LoadSO();
        }

        /// <summary>
        /// Lets the user pick an XML file and loads it into an XmlDocument for RegisterSmartObject;
        /// a malformed file makes Load throw, and nothing here catches it.
        /// </summary>
        private void LoadSO()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Open Existing SmartObject";
            openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog1.Filter = "Xml files (*.xml)|*.xml|Xml files (*.xml)|*.xml";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                XmlDocument smartObjectXML = new XmlDocument();
                smartObjectXML.Load(openFileDialog1.FileName);
                RegisterSmartObject(smartObjectXML);
            }
        }

        private void RegisterSmartObject(System.Xml.XmlDocument SOXml)
        {
                
        }


        /// <summary>
        /// Rebuilds the view from scratch: both trees are cleared before PopulateServices adds
        /// fresh nodes, so earlier TreeNode references no longer belong to the tree.
        /// </summary>
        private void PopulateConsole()
        {
            XmlDocument xmlData = new XmlDocument();
            treeView1.Nodes.Clear();
            treeView2.Nodes.Clear();
                        
            PopulateServices();           
          
            // Navigating to an empty string clears the XML shown in the browser pane.
            this.webBrowser1.Navigate("");
         }

        /// <summary>
        /// Adds one tree node per child of inXmlNode, labelled with the child's name followed by
        /// the attributes of its ServiceXML/service element. Every child must contain that path.
        /// inTreeNode must have no children beforehand, because Nodes[i] is assumed to be the node
        /// just added.
        /// </summary>
        private void AddNode(System.Xml.XmlNode inXmlNode, TreeNode inTreeNode)
        {
            if (inXmlNode.HasChildNodes)
            {
                XmlNode tempxmlNode;
               
                XmlNodeList nodeList;
                int i;

                nodeList = inXmlNode.ChildNodes;
                for (i = 0; i <= nodeList.Count - 1; i++)
                {
                    tempxmlNode = inXmlNode.ChildNodes[i];
                    XmlNode ServiceXML = tempxmlNode.SelectSingleNode("ServiceXML/service");
                    string s = " ";
                    foreach (XmlAttribute a in ServiceXML.Attributes)
                    {
                        // Each attribute is appended as name="value" followed by a space, so a
                        // label reads like: item a="1" b="2" .
                        s = s + a.Name + "=\"" + a.Value + "\" ";
                    }
                    inTreeNode.Nodes.Add(new TreeNode(tempxmlNode.Name + s));
                    inTreeNode.Nodes[i].Tag = tempxmlNode;

                }
           }
            else
            {
                inTreeNode.Text = inXmlNode.OuterXml.Trim();
            }
        }
        
        /// <summary>
        /// Recursively mirrors the explorer XML into the tree. A serviceinstance element becomes a
        /// leaf whose Tag holds its XmlNode, and its own children are not expanded. Any other
        /// element recurses, and its tree node gets no Tag. Labels are the element name, a space,
        /// and its attributes as name="value" pairs.
        /// </summary>
        private void AddNodeServiceType(System.Xml.XmlNode inXmlNode, TreeNode inTreeNode)
        {
            if (inXmlNode.HasChildNodes)
            {
                XmlNode tempxmlNode;
                TreeNode childTreeNode;

                XmlNodeList nodeList;
                int i;

                nodeList = inXmlNode.ChildNodes;
                for (i = 0; i <= nodeList.Count - 1; i++)
                {
                    tempxmlNode = inXmlNode.ChildNodes[i];
                    string s = " ";
                    // Text and other non-element nodes have a null Attributes collection, so the
                    // label becomes just the node name plus a space.
                    if (tempxmlNode.Attributes != null)
                    {
                        foreach (XmlAttribute a in tempxmlNode.Attributes)
                        {
                            s = s + a.Name + "=\"" + a.Value + "\" ";
                        }
                    }
                    inTreeNode.Nodes.Add(new TreeNode(tempxmlNode.Name + s));
                    // Indexing by i relies on the freshly created inTreeNode having no children
                    // before this loop.
                    childTreeNode = inTreeNode.Nodes[i];
                    if (tempxmlNode.Name == "serviceinstance")
                    { 
                        childTreeNode.Tag = tempxmlNode; 
                    }
                    else
                    {
                        AddNodeServiceType(tempxmlNode, childTreeNode);
                    }
                }
            }
            else
            {
                // A childless node overwrites the label its parent gave it with its own markup,
                // for example <x a="1" /> or the raw text of a text node.
                inTreeNode.Text = inXmlNode.OuterXml.Trim();
            }
        }
        
        /// <summary>
        /// Same shape as AddNode, but it reads the attributes of SmartObjectXML/smartobjectroot;
        /// each child must contain that path.
        /// </summary>
        private void AddNodeSO(System.Xml.XmlNode inXmlNode, TreeNode inTreeNode)
        {
            if (inXmlNode.HasChildNodes)
            {
                XmlNode tempxmlNode;

                XmlNodeList nodeList;
                int i;

                nodeList = inXmlNode.ChildNodes;
                for (i = 0; i <= nodeList.Count - 1; i++)
                {
                    tempxmlNode = inXmlNode.ChildNodes[i];
                    XmlNode ServiceXML = tempxmlNode.SelectSingleNode("SmartObjectXML/smartobjectroot");
                    string s = " ";
                    foreach (XmlAttribute a in ServiceXML.Attributes)
                    {
                        s = s + a.Name + "=\"" + a.Value + "\" ";
                    }
                    inTreeNode.Nodes.Add(new TreeNode(tempxmlNode.Name + s));
                    inTreeNode.Nodes[i].Tag = tempxmlNode;

                }
            }
            else
            {
                inTreeNode.Text = inXmlNode.OuterXml.Trim();
            }
        }

        private void SBConsoleLoad(object sender, EventArgs e)
        {
            PopulateConsole();
        }

        /// <summary>
        /// Opens a management server connection, fetches the service explorer document and builds
        /// treeView2 from it. Errors appear in a message box, and the connection is closed in every
        /// case.
        /// </summary>
        private void PopulateServices()
        {
            SourceCode.SmartObjects.Management.SmartObjectManagementServer svrMgr = null;
            try
            {
                svrMgr = BrokerManagement.Tools.TestConsoleHelper.GetSmartObjectManagementServer();
                XmlDocument xmlData = svrMgr.GetServiceExplorer().CreateXmlDocument(false);    
                // An empty explorer result still yields a bare "services" root node without a Tag,
                // so a right-click can still open ServiceStrip to register the first service type.
                if (xmlData.InnerXml == "")
                {
                    treeView2.Nodes.Add("services");
                }
                else
                {
                    TreeNode rootNode = new TreeNode(xmlData.DocumentElement.Name);
                    // Expects the document element to be named services; the tree root takes its
                    // label from that element's name.
                    XmlNode xmlNode = xmlData.SelectSingleNode("services");
                    treeView2.Nodes.Add(rootNode);
                    AddNodeServiceType(xmlNode, rootNode);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(this, err.Message, "Error");
            }
            finally
            {
                if (svrMgr != null && svrMgr.Connection != null)
                {
                    svrMgr.Connection.Close();
                    svrMgr.Connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the inner XML of the selected treeView1 node by writing it to temp.xml and
        /// navigating there. A null selection or a Tag that is not an XmlElement throws, and the
        /// empty catch leaves the browser unchanged.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                XmlElement node = (XmlElement)treeView1.SelectedNode.Tag;
                if (node != null)
                {
                    string locationtemp = AppDomain.CurrentDomain.BaseDirectory + "temp.xml";
                    if (System.IO.File.Exists(locationtemp))
                    {
                        System.IO.File.Delete(locationtemp);
                    }
                    StreamWriter createxml = System.IO.File.CreateText(locationtemp);
                    createxml.WriteLine(node.InnerXml);
                    createxml.Close();
                    this.webBrowser1.Navigate(locationtemp);
                }
            }
            catch{}
        }

        /// <summary>
        /// The selection is captured before the rebuild because PopulateConsole clears the nodes;
        /// SetNode then finds the matching node in the new tree by its label text.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selected = this.treeView2.SelectedNode;
            this.PopulateConsole();
            SetNode(this.treeView2.Nodes, selected);
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// A right-click first selects the node under the cursor, so the copy action reads the
        /// clicked node rather than an older selection.
        /// </summary>
        private void treeView1_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    this.treeView1.SelectedNode = this.treeView1.GetNodeAt(e.X, e.Y);
                    this.contextMenuStrip2.Show(this.treeView1, new System.Drawing.Point(e.X, e.Y));
                }
            }
            catch{}
        }

        /// <summary>
        /// Walks the whole tree and selects every node whose Text equals the old selection's Text,
        /// so with duplicate labels the last match in traversal order ends up selected. A matching
        /// node that has children is not searched further. A matching leaf is also shown in the
        /// browser through NavigateTag.
        /// </summary>
        private void SetNode(TreeNodeCollection nodes, TreeNode selected)
        {
            if (selected == null)
            {
                return;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Nodes.Count > 0)
                {
                    if (nodes[i].Text == selected.Text)
                    {
                        this.ExpandNode(nodes[i]);
                        nodes[i].TreeView.SelectedNode = nodes[i];
                    }
                    else
                    {
                        this.SetNode(nodes[i].Nodes, selected);
                    }
                }
                else if (nodes[i].Text == selected.Text)
                {
                    this.ExpandNode(nodes[i]);
                    nodes[i].TreeView.SelectedNode = nodes[i];
                    this.NavigateTag(nodes[i].TreeView.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Expands the node and every ancestor up to the root, so that the selected node becomes
        /// visible.
        /// </summary>
        private void ExpandNode(TreeNode node)
        {
            if (node.Parent != null)
            {
                node.Expand();
                this.ExpandNode(node.Parent);
            }
            else
            {
                node.Expand();
            }
        }

        private void copySchemaToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // SelectSingleNode(".") returns the tagged node itself, so the clipboard gets the
                // full serviceinstance element markup.
                Clipboard.SetText(((XmlNode)(treeView2.SelectedNode.Tag)).SelectSingleNode(".").OuterXml);
            }
            catch{}
        }
  
        private void copySchemaToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                // Copies only the inner XML of the node's SmartObjectXML child, not the wrapper
                // element.
                Clipboard.SetText(((XmlNode)(treeView1.SelectedNode.Tag)).SelectSingleNode("SmartObjectXML").InnerXml);
            }
            catch{}
        }

        private void treeView2_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                NavigateTag(this.treeView2.SelectedNode);
            }
            catch{}
        }

        /// <summary>
        /// Writes a tagged node's outer XML to tempService.xml and opens it in the browser;
        /// untagged nodes leave the browser as it was. An error from the delete is ignored, and
        /// CreateText then overwrites the file.
        /// </summary>
        private void NavigateTag(TreeNode node)
        {
            XmlElement xmlele = (XmlElement)node.Tag;
            if (xmlele != null)
            {
                string locationtemp = AppDomain.CurrentDomain.BaseDirectory + "tempService.xml";
                if (System.IO.File.Exists(locationtemp))
                {
                    try{System.IO.File.Delete(locationtemp);}catch{}
                }
                
                StreamWriter createxml = System.IO.File.CreateText(locationtemp);
                createxml.WriteLine(xmlele.OuterXml);
                createxml.Close();
                this.webBrowser1.Navigate(locationtemp);
            }
        }


        /// <summary>
        /// Chooses the menu from the label prefix. "services" matches only the root, because
        /// "servicetype" differs at its eighth character. The trailing space in "serviceinstance "
        /// matches only elements named exactly serviceinstance, since every generated label has a
        /// space after the name. If no node is under the cursor, reading Text throws and the empty
        /// catch shows no menu.
        /// </summary>
        private void treeView2_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    this.treeView2.SelectedNode = this.treeView2.GetNodeAt(e.X, e.Y);
                    if (this.treeView2.SelectedNode.Text.StartsWith("services")) 
                    { 
                        this.ServiceStrip.Show(this.treeView2, new System.Drawing.Point(e.X, e.Y));
                    }
                    if (this.treeView2.SelectedNode.Text.StartsWith("servicetype"))
                    {
                        this.ServiceTypeStrip.Show(this.treeView2, new System.Drawing.Point(e.X, e.Y));
                    }
                    if (this.treeView2.SelectedNode.Text.StartsWith("serviceinstance "))
                    {
                        // Enable Authentication 
                        System.Xml.XmlNode serviceAuthenication = ((System.Xml.XmlNode)(this.treeView2.SelectedNode.Tag)).SelectSingleNode("serviceauthentication");
                        // A lookup by name returns null when the menu holds no item with that
                        // name, and the enable step is then skipped.
                        ToolStripItem serviceAuthenticationItem = this.contextMenuStrip1.Items["serviceAuthenticationToolStripMenuItem"];
                        if (serviceAuthenication != null && serviceAuthenticationItem != null)
                        {
                            // The authentication item is enabled only when the instance's
                            // serviceauthentication element has content.
                            if (serviceAuthenication.InnerXml.Length > 0)
                            {
                                serviceAuthenticationItem.Enabled = true;
                            }
                            else
                            {
                                serviceAuthenticationItem.Enabled = false;
                            }
                        }
                        this.contextMenuStrip1.Show(this.treeView2, new System.Drawing.Point(e.X, e.Y));
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// Opens ServiceMeta with false and a fresh Guid, then always rebuilds the tree. Unlike the
        /// update handler, it does not check dontRefresh.
        /// </summary>
        private void registerNewServiceTypeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Guid serviceTypeID = System.Guid.NewGuid();

            BrokerManagement.ServiceMeta sm = new BrokerManagement.ServiceMeta();
            sm.SetMode(false, serviceTypeID);
            sm.ShowDialog();

            TreeNode selected = this.treeView2.SelectedNode;
            this.PopulateConsole();
            SetNode(this.treeView2.Nodes, selected);
        }

        private void updateServiceTypeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string serviceTypeGUID;
            string tempnode = this.treeView2.SelectedNode.Text;
            // Takes the text after guid=" up to the last two characters, so guid must be the last
            // attribute in the label. For the label servicetype guid="ab" of length 22, IndexOf
            // gives 12, the start is 18 and the length is 22-20=2, which yields ab.
            serviceTypeGUID = tempnode.Substring(tempnode.IndexOf("guid=\"") + 6, tempnode.Length - (tempnode.IndexOf("guid=\"") + 8));
            BrokerManagement.ServiceMeta sm = new BrokerManagement.ServiceMeta();
            sm.dontRefresh = dontRefresh;
            sm.SetMode(true, new System.Guid(serviceTypeGUID));
            sm.ShowDialog();

            if (!dontRefresh)
            {
                TreeNode selected = this.treeView2.SelectedNode;
                this.PopulateConsole();
                SetNode(this.treeView2.Nodes, selected);
            }
        }

        /// <summary>
        /// Registers an instance under the right-clicked service type: the type Guid comes from the
        /// node label and the instance gets a fresh Guid.
        /// </summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            string serviceTypeGUID;
            string tempnode = this.treeView2.SelectedNode.Text;
            System.Guid serviceInstanceID = System.Guid.NewGuid();

            TreeNode selected = this.treeView2.SelectedNode;

            serviceTypeGUID = tempnode.Substring(tempnode.IndexOf("guid=\"") + 6, tempnode.Length - (tempnode.IndexOf("guid=\"") + 8));
            BrokerManagement.ServiceInstanceMeta sim = new BrokerManagement.ServiceInstanceMeta();
            sim.SetMode(false, new System.Guid(serviceTypeGUID), serviceInstanceID);
            sim.ShowDialog();
            this.PopulateConsole();
            SetNode(this.treeView2.Nodes, selected);
        }

        private void ServiceTypeStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// The handler actually wired to treeView2.AfterSelect. It blanks the browser first, so
        /// selecting an untagged node such as a service type shows an empty pane instead of the
        /// previous XML.
        /// </summary>
        private void treeView2_AfterSelect_1(object sender, TreeViewEventArgs e)
        {
            try
            {
                this.webBrowser1.Navigate("");
                XmlElement node = (XmlElement)treeView2.SelectedNode.Tag;
                if (node != null)
                {
                   string locationtemp = AppDomain.CurrentDomain.BaseDirectory + "tempService.xml";
                    if (System.IO.File.Exists(locationtemp))
                    { try{ System.IO.File.Delete(locationtemp);}catch{}}
                    StreamWriter createxml = System.IO.File.CreateText(locationtemp);                    
                    createxml.WriteLine(node.OuterXml);
                    createxml.Close();
                    this.webBrowser1.Navigate(locationtemp);
                }
            }
            catch{}
        }

        /// <summary>
        /// Works on a serviceinstance node. The service type Guid is parsed from the grandparent's
        /// label, so that node must be two levels above the instance. The instance Guid comes from
        /// its guid attribute, and the serviceconfig element is passed to the dialog as XML.
        /// </summary>
        private void forceConfigRefreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string serviceInstanceGUID;
            string serviceTypeGUID;

            TreeNode selected = this.treeView2.SelectedNode;
            XmlNode selectedxmlNode = (XmlNode)treeView2.SelectedNode.Tag;
            string tempnode = treeView2.SelectedNode.Parent.Parent.Text;
            serviceTypeGUID = tempnode.Substring(tempnode.IndexOf("guid=\"") + 6, tempnode.Length - (tempnode.IndexOf("guid=\"") + 8));

            serviceInstanceGUID = selectedxmlNode.SelectSingleNode(".").Attributes["guid"].Value;
            XmlNode serviceConfig = selectedxmlNode.SelectSingleNode("serviceconfig");
            BrokerManagement.ServiceInstanceMeta sim = new BrokerManagement.ServiceInstanceMeta();
            
            sim.SetMode(true, new System.Guid(serviceTypeGUID), new System.Guid(serviceInstanceGUID), serviceConfig.OuterXml);
            sim.ShowDialog();
            this.PopulateConsole();
            SetNode(this.treeView2.Nodes, selected);
        }

        /// <summary>
        /// Deletes the selected instance by the guid attribute in its Tag, passing false as the
        /// second argument, and then rebuilds the tree. Any failure, including a node without a
        /// Tag, is shown in a message box, and the connection is closed either way.
        /// </summary>
        private void deleteServiceInstanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SourceCode.SmartObjects.Services.Management.ServiceManagementServer svrMgr = null;
            try
            {
                string serviceInstanceGUID = ((XmlNode)(this.treeView2.SelectedNode.Tag)).SelectSingleNode(".").Attributes["guid"].Value;

                svrMgr = BrokerManagement.Tools.TestConsoleHelper.GetServiceManagementServer();
                svrMgr.DeleteServiceInstance(new Guid(serviceInstanceGUID), false);

                PopulateConsole();

                MessageBox.Show("Service Instance deleted.", "Delete Service Instance");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Delete of ServiceInstance failed.");
            }
            finally
            {
                if (svrMgr != null && svrMgr.Connection != null)
                {
                    svrMgr.Connection.Close();
                    svrMgr.Connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on every checkbox toggle, so the flag always matches the checkbox.
        /// </summary>
        private void disableAutoRefresh_CheckedChanged(object sender, EventArgs e)
        {
            dontRefresh = disableAutoRefresh.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires their events. treeView2.AfterSelect goes to
        /// treeView2_AfterSelect_1, the form's Load event goes to SBConsoleLoad for the first
        /// population, and each context menu item goes to its click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrokerConsole));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView2 = new System.Windows.Forms.TreeView();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copySchemaToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteServiceInstanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copySchemaToClipboardToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.ServiceTypeStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.updateServiceTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.ServiceStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.registerNewServiceTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableAutoRefresh = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.ServiceTypeStrip.SuspendLayout();
            this.ServiceStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.webBrowser1);
            this.splitContainer1.Panel2.Controls.Add(this.treeView1);
            this.splitContainer1.Size = new System.Drawing.Size(602, 305);
            this.splitContainer1.SplitterDistance = 201;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.Text = "splitContainer1";
            // 
            // treeView2
            // 
            this.treeView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView2.Location = new System.Drawing.Point(0, 0);
            this.treeView2.Name = "treeView2";
            this.treeView2.Size = new System.Drawing.Size(201, 305);
            this.treeView2.TabIndex = 3;
            this.treeView2.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView2_AfterSelect_1);
            this.treeView2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView2_MouseUp);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(397, 305);
            this.webBrowser1.TabIndex = 0;
            // 
            // treeView1
            // 
            this.treeView1.Location = new System.Drawing.Point(17, 206);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(49, 28);
            this.treeView1.TabIndex = 1;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseUp);
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.White;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(602, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("refreshToolStripMenuItem.Image")));
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(74, 20);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copySchemaToClipboardToolStripMenuItem,
            this.deleteServiceInstanceToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(217, 48);
            // 
            // copySchemaToClipboardToolStripMenuItem
            // 
            this.copySchemaToClipboardToolStripMenuItem.Name = "copySchemaToClipboardToolStripMenuItem";
            this.copySchemaToClipboardToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.copySchemaToClipboardToolStripMenuItem.Text = "Copy Schema to Clipboard";
            this.copySchemaToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copySchemaToClipboardToolStripMenuItem_Click);
            // 
            // deleteServiceInstanceToolStripMenuItem
            // 
            this.deleteServiceInstanceToolStripMenuItem.Name = "deleteServiceInstanceToolStripMenuItem";
            this.deleteServiceInstanceToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.deleteServiceInstanceToolStripMenuItem.Text = "Delete Service Instance";
            this.deleteServiceInstanceToolStripMenuItem.Click += new System.EventHandler(this.deleteServiceInstanceToolStripMenuItem_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copySchemaToClipboardToolStripMenuItem1});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(217, 26);
            // 
            // copySchemaToClipboardToolStripMenuItem1
            // 
            this.copySchemaToClipboardToolStripMenuItem1.Name = "copySchemaToClipboardToolStripMenuItem1";
            this.copySchemaToClipboardToolStripMenuItem1.Size = new System.Drawing.Size(216, 22);
            this.copySchemaToClipboardToolStripMenuItem1.Text = "Copy Schema to Clipboard";
            this.copySchemaToClipboardToolStripMenuItem1.Click += new System.EventHandler(this.copySchemaToClipboardToolStripMenuItem1_Click);
            // 
            // ServiceTypeStrip
            // 
            this.ServiceTypeStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateServiceTypeToolStripMenuItem,
            this.toolStripMenuItem3});
            this.ServiceTypeStrip.Name = "contextMenuStrip1";
            this.ServiceTypeStrip.Size = new System.Drawing.Size(231, 48);
            this.ServiceTypeStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ServiceTypeStrip_Opening);
            // 
            // updateServiceTypeToolStripMenuItem
            // 
            this.updateServiceTypeToolStripMenuItem.Name = "updateServiceTypeToolStripMenuItem";
            this.updateServiceTypeToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.updateServiceTypeToolStripMenuItem.Text = "Update Service Type";
            this.updateServiceTypeToolStripMenuItem.Click += new System.EventHandler(this.updateServiceTypeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(230, 22);
            this.toolStripMenuItem3.Text = "Register New Service Instance";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // ServiceStrip
            // 
            this.ServiceStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.registerNewServiceTypeToolStripMenuItem});
            this.ServiceStrip.Name = "contextMenuStrip1";
            this.ServiceStrip.Size = new System.Drawing.Size(213, 26);
            // 
            // registerNewServiceTypeToolStripMenuItem
            // 
            this.registerNewServiceTypeToolStripMenuItem.Name = "registerNewServiceTypeToolStripMenuItem";
            this.registerNewServiceTypeToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.registerNewServiceTypeToolStripMenuItem.Text = "Register New Service Type";
            this.registerNewServiceTypeToolStripMenuItem.Click += new System.EventHandler(this.registerNewServiceTypeToolStripMenuItem_Click);
            // 
            // disableAutoRefresh
            // 
            this.disableAutoRefresh.AutoSize = true;
            this.disableAutoRefresh.BackColor = System.Drawing.Color.White;
            this.disableAutoRefresh.Location = new System.Drawing.Point(75, 4);
            this.disableAutoRefresh.Name = "disableAutoRefresh";
            this.disableAutoRefresh.Size = new System.Drawing.Size(126, 17);
            this.disableAutoRefresh.TabIndex = 4;
            this.disableAutoRefresh.Text = "Disable Auto Refresh";
            this.disableAutoRefresh.UseVisualStyleBackColor = false;
            this.disableAutoRefresh.CheckedChanged += new System.EventHandler(this.disableAutoRefresh_CheckedChanged);
            // 
            // BrokerConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(602, 329);
            this.Controls.Add(this.disableAutoRefresh);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrokerConsole";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Manage Services";
            this.Load += new System.EventHandler(this.SBConsoleLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.ServiceTypeStrip.ResumeLayout(false);
            this.ServiceStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
