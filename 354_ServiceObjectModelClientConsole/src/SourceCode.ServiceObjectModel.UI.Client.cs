/*
 * Shows, in a tree, the service object components this machine has registered with remote
 * coordinator servers, and lets the user add or remove servers, application instances and
 * components. loadLocalComponents rebuilds the tree from the local client remoting catalogue,
 * grouping each connection under a host node and then an instance node. A node's kind is known
 * only by its Tag type: null (root or unreachable host), server information (host), int id
 * (instance), or remoting connection (component); the menu, Delete key and drag handlers branch on
 * it. Changes are made on the server first, then written to the catalogue, then the tree is
 * reloaded.
 */
namespace ServiceObjectModelClientConsole { public class frmMain : System.Windows.Forms.Form {
private System.Windows.Forms.OpenFileDialog openFileDialog1;
private System.Windows.Forms.ContextMenu contextMenu1;
private SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier xpSoftBarrier1;
private System.Windows.Forms.TreeView treeView1;
private System.Windows.Forms.MenuItem menuItem4;
private System.Windows.Forms.ImageList imageList1;
private System.Windows.Forms.PictureBox pictureBox1;
private SteepValley.Windows.Forms.XPLinkedLabelIcon btnrefresh;
private System.Windows.Forms.PictureBox pictureBox8;
private System.Windows.Forms.MenuItem menuItem9;
private System.Windows.Forms.MenuItem menuItem10;
private System.Windows.Forms.MenuItem miAddCoordinator;
private System.Windows.Forms.MenuItem miChangePortOfCoordinator;
private System.Windows.Forms.MenuItem miNewApplicationInstance;
private System.Windows.Forms.MenuItem miAddComponent;
private System.Windows.Forms.MenuItem miRemoveComponent;
private System.Windows.Forms.MenuItem miRefreshAll;
private System.Windows.Forms.MenuItem miRemoteApplicationInstance;
private SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox1;
/// <summary>
/// Owns the designer components such as the image list; it is disposed with the form in Dispose.
/// </summary>
private System.ComponentModel.IContainer components;
/// <summary>
/// Destination login chosen in insertNewComponent and reused for the rest of one add operation; the
/// file dialog and drop handlers reset it to null so each operation prompts for a login once, even
/// when several files are dropped.
/// </summary>
private SourceCode.ServiceObjectModel.Core.Configuration.DestinationDetails DestinationDetails;
public frmMain() {
InitializeComponent();
}
protected override void Dispose(bool disposing) {
if(disposing && components != null) {
components.Dispose();
}
base.Dispose(disposing);
}
/// <summary>
/// Context menu items are added in a fixed order that contextMenu1_Popup addresses by index: 0
/// Refresh, 1 separator, 2 add server, 3 change port, 4 separator, 5 new instance, 6 remove
/// instance, 7 separator, 8 add component, 9 remove component. Image list slots 1, 2 and 3 are the
/// host, instance and component icons that the tree code assigns by number, so reordering either
/// list changes behaviour.
/// </summary>
void InitializeComponent()
{
    components = new System.ComponentModel.Container();
    var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
    var rootNode = new System.Windows.Forms.TreeNode("K2 connect Server");
    contextMenu1 = new System.Windows.Forms.ContextMenu();
    miRefreshAll = new System.Windows.Forms.MenuItem();
    menuItem4 = new System.Windows.Forms.MenuItem();
    miAddCoordinator = new System.Windows.Forms.MenuItem();
    miChangePortOfCoordinator = new System.Windows.Forms.MenuItem();
    menuItem9 = new System.Windows.Forms.MenuItem();
    miNewApplicationInstance = new System.Windows.Forms.MenuItem();
    miRemoteApplicationInstance = new System.Windows.Forms.MenuItem();
    menuItem10 = new System.Windows.Forms.MenuItem();
    miAddComponent = new System.Windows.Forms.MenuItem();
    miRemoveComponent = new System.Windows.Forms.MenuItem();
    openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
    xpSoftBarrier1 = new SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier();
    pictureBox1 = new System.Windows.Forms.PictureBox();
    xpTaskBox1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
    treeView1 = new System.Windows.Forms.TreeView();
    imageList1 = new System.Windows.Forms.ImageList(components);
    btnrefresh = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
    pictureBox8 = new System.Windows.Forms.PictureBox();
    xpSoftBarrier1.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
    xpTaskBox1.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(pictureBox8)).BeginInit();
    SuspendLayout();
    // 
    // contextMenu1
    // 
    contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {miRefreshAll, menuItem4, miAddCoordinator, miChangePortOfCoordinator, menuItem9, miNewApplicationInstance, miRemoteApplicationInstance, menuItem10, miAddComponent, miRemoveComponent});
    contextMenu1.Popup += contextMenu1_Popup;
    // 
    // miRefreshAll
    // 
    miRefreshAll.Index = 0;
    miRefreshAll.Text = "Refresh";
    miRefreshAll.Click += miRefreshAll_Click;
    // 
    // menuItem4
    // 
    menuItem4.Index = 1;
    menuItem4.Text = "-";
    // 
    // miAddCoordinator
    // 
    miAddCoordinator.Index = 2;
    miAddCoordinator.Text = "Add K2 connect Server";
    miAddCoordinator.Click += miAddCoordinator_Click;
    // 
    // miChangePortOfCoordinator
    // 
    miChangePortOfCoordinator.Index = 3;
    miChangePortOfCoordinator.Text = "Change port of K2 connect Server";
    miChangePortOfCoordinator.Click += miChangePortOfCoordinator_Click;
    // 
    // menuItem9
    // 
    menuItem9.Index = 4;
    menuItem9.Text = "-";
    // 
    // miNewApplicationInstance
    // 
    miNewApplicationInstance.Index = 5;
    miNewApplicationInstance.Text = "New Application Instance";
    miNewApplicationInstance.Click += miNewApplicationInstance_Click;
    // 
    // miRemoteApplicationInstance
    // 
    miRemoteApplicationInstance.Index = 6;
    miRemoteApplicationInstance.Text = "Remove Application Instance";
    miRemoteApplicationInstance.Click += miRemoteApplicationInstance_Click;
    // 
    // menuItem10
    // 
    menuItem10.Index = 7;
    menuItem10.Text = "-";
    // 
    // miAddComponent
    // 
    miAddComponent.Index = 8;
    miAddComponent.Text = "Add K2 connect Service Object";
    miAddComponent.Click += miAddComponent_Click;
    // 
    // miRemoveComponent
    // 
    miRemoveComponent.Index = 9;
    miRemoveComponent.Text = "Remove K2 connect Service Object";
    miRemoveComponent.Click += miRemoveComponent_Click;
    // 
    // openFileDialog1
    // 
    openFileDialog1.Filter = "K2 connect Client interface (*.dll)|*.dll";
    openFileDialog1.Title = "Add K2 connect Service Object";
    openFileDialog1.FileOk += openFileDialog1_FileOk;
    // 
    // xpSoftBarrier1
    // 
    xpSoftBarrier1.BackColor = System.Drawing.Color.Transparent;
    xpSoftBarrier1.Controls.Add(pictureBox1);
    xpSoftBarrier1.Controls.Add(xpTaskBox1);
    xpSoftBarrier1.Dock = System.Windows.Forms.DockStyle.Fill;
    xpSoftBarrier1.HeaderText = "       Configure Client Components";
    xpSoftBarrier1.Location = new System.Drawing.Point(0, 0);
    xpSoftBarrier1.Name = "xpSoftBarrier1";
    xpSoftBarrier1.Padding = new System.Windows.Forms.Padding(0, 48, 0, 0);
    xpSoftBarrier1.ShowHeader = true;
    xpSoftBarrier1.Size = new System.Drawing.Size(624, 301);
    xpSoftBarrier1.TabIndex = 0;
    xpSoftBarrier1.ThemeFormat.BottomBodyColor = System.Drawing.Color.White;
    xpSoftBarrier1.ThemeFormat.HeaderHeight = 48;
    xpSoftBarrier1.ThemeFormat.HeaderTextColor = System.Drawing.Color.Black;
    xpSoftBarrier1.ThemeFormat.HeaderTextFont = new System.Drawing.Font("Franklin Gothic Medium", 14F, System.Drawing.FontStyle.Bold);
    xpSoftBarrier1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.White;
    xpSoftBarrier1.ThemeFormat.RightHeaderColor = System.Drawing.Color.White;
    xpSoftBarrier1.ThemeFormat.TopBodyColor = System.Drawing.Color.White;
    // 
    // pictureBox1
    // 
    pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
    pictureBox1.Location = new System.Drawing.Point(9, 9);
    pictureBox1.Name = "pictureBox1";
    pictureBox1.Size = new System.Drawing.Size(32, 32);
    pictureBox1.TabIndex = 2;
    pictureBox1.TabStop = false;
    // 
    // xpTaskBox1
    // 
    xpTaskBox1.BackColor = System.Drawing.Color.Transparent;
    xpTaskBox1.Controls.Add(treeView1);
    xpTaskBox1.Controls.Add(btnrefresh);
    xpTaskBox1.Controls.Add(pictureBox8);
    xpTaskBox1.Dock = System.Windows.Forms.DockStyle.Fill;
    xpTaskBox1.HeaderText = "";
    xpTaskBox1.Location = new System.Drawing.Point(0, 48);
    xpTaskBox1.Name = "xpTaskBox1";
    xpTaskBox1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
    xpTaskBox1.Size = new System.Drawing.Size(624, 253);
    xpTaskBox1.TabIndex = 13;
    xpTaskBox1.ThemeFormat.BodyColor = System.Drawing.Color.White;
    xpTaskBox1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
    xpTaskBox1.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
    xpTaskBox1.ThemeFormat.BorderColor = System.Drawing.Color.White;
    xpTaskBox1.ThemeFormat.ChevronDown = (System.Drawing.Bitmap)resources.GetObject("resource.ChevronDown");
    xpTaskBox1.ThemeFormat.ChevronDownHighlight = (System.Drawing.Bitmap)resources.GetObject("resource.ChevronDownHighlight");
    xpTaskBox1.ThemeFormat.ChevronUp = (System.Drawing.Bitmap)resources.GetObject("resource.ChevronUp");
    xpTaskBox1.ThemeFormat.ChevronUpHighlight = (System.Drawing.Bitmap)resources.GetObject("resource.ChevronUpHighlight");
    xpTaskBox1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
    xpTaskBox1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
    xpTaskBox1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
    xpTaskBox1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
    xpTaskBox1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
    // 
    // treeView1
    // 
    treeView1.AllowDrop = true;
    treeView1.ContextMenu = contextMenu1;
    treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
    treeView1.ImageIndex = 0;
    treeView1.ImageList = imageList1;
    treeView1.Location = new System.Drawing.Point(4, 44);
    treeView1.Name = "treeView1";
    rootNode.Name = "";
    rootNode.Text = "K2 connect Server";
    treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {rootNode});
    treeView1.SelectedImageIndex = 0;
    treeView1.Size = new System.Drawing.Size(616, 205);
    treeView1.TabIndex = 1;
    treeView1.DragDrop += treeView1_DragDrop;
    treeView1.MouseDown += treeView1_MouseDown;
    treeView1.DragEnter += treeView1_DragEnter;
    treeView1.KeyDown += treeView1_KeyDown;
    treeView1.ItemDrag += treeView1_ItemDrag;
    treeView1.DragOver += treeView1_DragOver;
    // 
    // imageList1
    // 
    imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
    imageList1.TransparentColor = System.Drawing.Color.Transparent;
    imageList1.Images.SetKeyName(0, "");
    imageList1.Images.SetKeyName(1, "MyComputer16.png");
    imageList1.Images.SetKeyName(2, "");
    imageList1.Images.SetKeyName(3, "ServiceObject16.png");
    imageList1.Images.SetKeyName(4, "");
    // 
    // btnrefresh
    // 
    btnrefresh.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
    btnrefresh.BackColor = System.Drawing.Color.Transparent;
    btnrefresh.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
    btnrefresh.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
    btnrefresh.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
    btnrefresh.LinkColor = System.Drawing.Color.White;
    btnrefresh.Location = new System.Drawing.Point(545, 23);
    btnrefresh.Name = "btnrefresh";
    btnrefresh.Size = new System.Drawing.Size(44, 17);
    btnrefresh.TabIndex = 11;
    btnrefresh.Text = "Refresh";
    btnrefresh.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), 0, ((int)(((byte)(128)))));
    btnrefresh.LinkClicked += btnrefresh_LinkClicked;
    // 
    // pictureBox8
    // 
    pictureBox8.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
    pictureBox8.Image = (System.Drawing.Image)resources.GetObject("pictureBox8.Image");
    pictureBox8.Location = new System.Drawing.Point(528, 23);
    pictureBox8.Name = "pictureBox8";
    pictureBox8.Size = new System.Drawing.Size(14, 14);
    pictureBox8.TabIndex = 12;
    pictureBox8.TabStop = false;
    pictureBox8.Click += btnrefresh_LinkClicked;
    // 
    // frmMain
    //
    AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    ClientSize = new System.Drawing.Size(624, 301);
    Controls.Add(xpSoftBarrier1);
    Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
    Name = "frmMain";
    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    Text = "K2 connect Client Console";
    Load += frmMain_Load;
    xpSoftBarrier1.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
    xpTaskBox1.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(pictureBox8)).EndInit();
    ResumeLayout(false);

}
/// <summary>
/// Windows Forms, and the file dialog and drag-and-drop it uses, need a single-threaded apartment
/// on the UI thread.
/// </summary>
[System.STAThreadAttribute()]
static void Main()
{
    System.Windows.Forms.Application.Run(new frmMain());
}
private void btnClose_LinkClicked(object sender, System.EventArgs e) {
Close();
}
private void frmMain_Load(object sender, System.EventArgs e) {
// Fills the tree from the local catalogue at startup; an empty path means no component node is
// chosen for selection.
loadLocalComponents("");
}
/// <summary>
/// Returns the host node for the connection's host and port, creating it if needed. Matching
/// ignores case on the whole "host:port" text, so host "Srv1" with port 5555 matches an existing
/// node "srv1:5555".
/// </summary>
System.Windows.Forms.TreeNode getRemoteHostNode(SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection rc) {
 foreach (System.Windows.Forms.TreeNode hostNode in treeView1.Nodes[0].Nodes) {
string nodeText = hostNode.Text.ToLower();
string remoteHost = rc.RemoteHost.ToLower();
string separator = ":";
int port = rc.Port;
if(nodeText == remoteHost + separator + System.Convert.ToString(port)) {
return hostNode;
}
}
// A new host node is contacted once here; later connections for the same host reuse the node found
// by the loop above and make no further remote call.
System.Windows.Forms.TreeNode newNode = treeView1.Nodes[0].Nodes.Add(rc.RemoteHost + ":" + System.Convert.ToString(rc.Port));
System.Windows.Forms.TreeNode imageNode = newNode;
int imageIndex = 1;
imageNode.ImageIndex = imageIndex;
System.Windows.Forms.TreeNode selectedImageNode = newNode;
int selectedImageIndex = imageIndex;
selectedImageNode.SelectedImageIndex = selectedImageIndex;
// On success the server information becomes the node's Tag, which marks it as a host for the menu
// and for getInstanceNode. If the call throws, the Tag stays null and a placeholder child is added
// instead, so the node is treated like the root.
try {
SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository repository = SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository.GetCoordinatorInstance(rc.RemoteHost, rc.Port,((SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelNetworkCredential)(null)));
SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = new SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation();
serverInfo = repository.GetComponentRepository(false,((string)(null)), SourceCode.ServiceObjectModel.Server.Repository.RepositoryLoadTypes.LoadApplication);
newNode.Tag = serverInfo;
} catch {
newNode.Nodes.Add("Remote Host not available");
}
return newNode;
}
/// <summary>
/// Returns the instance node named by the connection under its host, creating it with the instance
/// id as Tag. The name match ignores case. Returns null when the host could not be reached, so
/// components of unreachable hosts are left out of the tree.
/// </summary>
System.Windows.Forms.TreeNode getInstanceNode(SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection rc) {
System.Windows.Forms.TreeNode hostNode = getRemoteHostNode(rc);
if(hostNode != null && hostNode.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation) {
 foreach (System.Windows.Forms.TreeNode instanceNode in hostNode.Nodes) {
if(instanceNode.Text.ToLower() == rc.ApplicationInstanceName.ToLower()) {
return instanceNode;
}
}
System.Windows.Forms.TreeNode newNode = hostNode.Nodes.Add(rc.ApplicationInstanceName);
System.Windows.Forms.TreeNode imageNode = newNode;
int imageIndex = 2;
imageNode.SelectedImageIndex = imageNode.ImageIndex = imageIndex;
newNode.Tag = rc.ApplicationInstanceID;
return newNode;
}
return null;
}
/// <summary>
/// Adds one component node, labelled with the codebase path and tagged with the connection, under
/// its instance. When strFilepath names the same path as the connection, the node is selected; this
/// is how a freshly added component ends up highlighted after the reload.
/// </summary>
void insertNode(SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection rc, string strFilepath) {
System.Windows.Forms.TreeNode instanceNode = getInstanceNode(rc);
if(instanceNode != null) {
System.Windows.Forms.TreeNode componentNode = new System.Windows.Forms.TreeNode(rc.CodebasePath,3,3);
componentNode.Tag = rc;
instanceNode.Nodes.Add(componentNode);
if(SourceCode.ServiceObjectModel.Core.Configuration.Check.EqualPaths(strFilepath, rc.CodebasePath)) {
treeView1.SelectedNode = componentNode;
}
}
}
/// <summary>
/// Clears every host node under the root and rebuilds them from the catalogue. Hosts added through
/// the menu and instances created locally that have no catalogued component therefore disappear on
/// the next reload.
/// </summary>
void loadLocalComponents(string strFilepath) {
treeView1.Nodes[0].Nodes.Clear();
 foreach (SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection connection in (System.Collections.ArrayList)SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque().RemotingClients) {
insertNode(connection,strFilepath);
}
}
/// <summary>
/// Selects the node under the mouse on any button press, so a right-click opens the context menu
/// for the clicked node and the menu handlers act on it through SelectedNode.
/// </summary>
private void treeView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
 System.Windows.Forms.TreeNode node = treeView1.GetNodeAt(e.X, e.Y);
 if (node != null)
	  treeView1.SelectedNode = node;
}
/// <summary>
/// Every item except Refresh is hidden first, then shown again according to the selected node's Tag
/// type, so only the actions that fit the node kind are offered. With nothing selected, only
/// Refresh remains.
/// </summary>
private void contextMenu1_Popup(object sender, System.EventArgs e) {
System.Windows.Forms.TreeNode node = treeView1.SelectedNode;
contextMenu1.MenuItems[1].Visible = false;
contextMenu1.MenuItems[2].Visible = false;
contextMenu1.MenuItems[3].Visible = false;
contextMenu1.MenuItems[4].Visible = false;
contextMenu1.MenuItems[5].Visible = false;
contextMenu1.MenuItems[6].Visible = false;
contextMenu1.MenuItems[7].Visible = false;
contextMenu1.MenuItems[8].Visible = false;
contextMenu1.MenuItems[9].Visible = false;
if(node == null) {
return;
}
if(node.Tag == null) {
contextMenu1.MenuItems[1].Visible = true;
contextMenu1.MenuItems[2].Visible = true;
}
// A host node shows the new instance action and hides any items the earlier null-Tag branch could
// not have set.
if(node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation) {
contextMenu1.MenuItems[1].Visible = false;
contextMenu1.MenuItems[3].Visible = false;
contextMenu1.MenuItems[4].Visible = true;
contextMenu1.MenuItems[5].Visible = true;
}
// Instance nodes, including new ones tagged 0, offer removing the instance and adding a component.
if(node.Tag is int) {
contextMenu1.MenuItems[4].Visible = true;
contextMenu1.MenuItems[6].Visible = true;
contextMenu1.MenuItems[7].Visible = true;
contextMenu1.MenuItems[8].Visible = true;
}
if(node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection) {
contextMenu1.MenuItems[7].Visible = true;
contextMenu1.MenuItems[9].Visible = true;
}
}
/// <summary>
/// Delete maps to the same removal handlers as the context menu, chosen by the selected node's Tag
/// type; those handlers ask for confirmation themselves. Other keys are ignored.
/// </summary>
private void treeView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
try {
System.Windows.Forms.Keys key = e.KeyCode;
switch(key) {
case System.Windows.Forms.Keys.Delete:

System.Windows.Forms.TreeNode node = treeView1.SelectedNode;
if(node != null) {
// A boxed int reports its type as int, so this matches instance nodes just as the is checks
// elsewhere do.
if(node.Tag != null && node.Tag.GetType() == typeof(int)) {
miRemoteApplicationInstance_Click(null,null);
}
if(node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection) {
miRemoveComponent_Click(null,null);
}
}
break;
}
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
}
private void miRefreshAll_Click(object sender, System.EventArgs e) {
loadLocalComponents("");
}
/// <summary>
/// The refresh link and the icon next to it both route here.
/// </summary>
private void btnrefresh_LinkClicked(object sender, System.EventArgs e) {
miRefreshAll_Click(null,null);
}
/// <summary>
/// Asks for a server name and port and selects the matching host node, contacting the server if the
/// node is new. The catalogue is not changed, so the host stays in the tree only until the next
/// reload unless a component is registered on it.
/// </summary>
private void miAddCoordinator_Click(object sender, System.EventArgs e) {
SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetServer serverForm = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetServer();
if(serverForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection connection = new SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection();
connection.RemoteHost = serverForm.ServerInfo.Name;
// Convert.ToInt32 throws if the dialog's port text is not a whole number; no handler here catches
// it.
connection.Port = System.Convert.ToInt32(serverForm.ServerInfo.Port);
treeView1.SelectedNode = getRemoteHostNode(connection);
}
}
/// <summary>
/// Opens the server dialog on the selected host's server information; the dialog result is ignored
/// and the tree is not reloaded.
/// </summary>
private void miChangePortOfCoordinator_Click(object sender, System.EventArgs e) {
SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetServer serverForm = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmiNetServer();
serverForm.ServerInfo = (SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation)treeView1.SelectedNode.Tag;
serverForm.ShowDialog();
}
/// <summary>
/// Adds an instance node only in the tree, under the selected node, with Tag 0 so it counts as an
/// instance for the menu and for dropping files. It is written to the catalogue only when a
/// component is registered under it.
/// </summary>
private void miNewApplicationInstance_Click(object sender, System.EventArgs e) {
SourceCode.ServiceObjectModel.Server.UI.Admin.frmAddApplicationInstance instanceForm = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmAddApplicationInstance();
if(instanceForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
System.Windows.Forms.TreeNode parentNode = treeView1.SelectedNode;
if(parentNode != null) {
System.Windows.Forms.TreeNode instanceNode = new System.Windows.Forms.TreeNode(instanceForm.AppicationName);
System.Windows.Forms.TreeNode imageNode = instanceNode;
int imageIndex = 2;
imageNode.SelectedImageIndex = imageNode.ImageIndex = imageIndex;
instanceNode.Tag = 0;
parentNode.Nodes.Add(instanceNode);
treeView1.SelectedNode = instanceNode;
}
}
}
/// <summary>
/// Only opens the dialog; the work happens in openFileDialog1_FileOk once the user confirms a file.
/// </summary>
private void miAddComponent_Click(object sender, System.EventArgs e) {
openFileDialog1.ShowDialog();
}
/// <summary>
/// Runs the server's delta check for one component and returns whether to go on. It returns true
/// when the check passes, the user's OK or cancel from the delta form when it fails, and true after
/// showing the message when any exception occurs. The Refresh calls repaint the form around the
/// progress window.
/// </summary>
bool CheckConsistency(SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository iNetCrApi, SourceCode.ServiceObjectModel.Core.Metadata.ComponentInformation BusinessEntity, SourceCode.ServiceObjectModel.Core.Configuration.DestinationDetails DestinationDetails) {
SourceCode.ServiceObjectModel.Server.UI.Admin.GeneralProgressBar progressBar;
string consistencyXml = null;
try {
this.Refresh();
progressBar = new SourceCode.ServiceObjectModel.Server.UI.Admin.GeneralProgressBar("Processing Delta Check. Please wait...");
this.Refresh();
try {
SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationComponent component = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationComponent();
component.Metadata = BusinessEntity;
if(!iNetCrApi.CheckConsistency(component, DestinationDetails, out consistencyXml)) {
progressBar.StopThread();
SourceCode.ServiceObjectModel.Server.UI.Admin.frmConsistencyCheck consistencyForm = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmConsistencyCheck();
consistencyForm.BindXml(consistencyXml, true);
// Returning from inside the try still runs the finally block below, which stops the progress
// window and brings the form back to the front.
return(consistencyForm.ShowDialog() == System.Windows.Forms.DialogResult.OK);
}
} finally {
progressBar.StopThread();
this.Refresh();
this.BringToFront();
}
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
return true;
}
/// <summary>
/// Yes/No prompt handed to the repository as its confirmation callback, so the server side can ask
/// the user during the upload.
/// </summary>
bool UploadTemplateConfirmation(string MsgText) {
return(System.Windows.Forms.MessageBox.Show(MsgText, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes);
}
/// <summary>
/// Registers one client interface assembly as a component of the given instance. The node must be
/// an instance under a reachable host, because its parent's Tag is cast to server information.
/// Order: check the server is alive, obtain a login, validate the file, optionally run the delta
/// check, register on the server, then write the catalogue and reload. If the server is not alive
/// or the login is cancelled, it returns without any message.
/// </summary>
void insertNewComponent(System.Windows.Forms.TreeNode AppInstanceNode, string strFilepath, bool NoConsistencyCheck) {
SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = (SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation)AppInstanceNode.Parent.Tag;
SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository repository = SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port, serverInfo.NetworkCredentials);
if(repository.IsAlive()) {
if(DestinationDetails == null) {
SourceCode.ServiceObjectModel.Server.UI.Admin.frmLoginToDestination loginForm = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmLoginToDestination();
loginForm.LoadDestinations(serverInfo.Name, serverInfo.Port);
loginForm.BindDestination(-1);
if(loginForm.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
DestinationDetails = loginForm.DestinationDetails;
}
this.Refresh();
}
if(DestinationDetails != null) {
if(SourceCode.ServiceObjectModel.Core.Configuration.Check.IsClientInterface(strFilepath)) {
SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance appInstance = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance();
appInstance.Name = AppInstanceNode.Text;
SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate template = new SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate();
// The template's file name is the assembly name with a .svd extension, so "C:\\bin\\Orders.dll"
// becomes "Orders.svd".
template.Filename = System.IO.Path.GetFileNameWithoutExtension(strFilepath) + ".svd";
template.Metadata = SourceCode.ServiceObjectModel.Core.Configuration.Framework.GetClientComponentResource(strFilepath);
template.Guid = template.Metadata.GeneratorInformation.Guid.ToString();
appInstance.Components.Add(template);
// When NoConsistencyCheck is true, the callers have seen the user decline the delta check, so
// CheckConsistency is skipped by short-circuit evaluation.
if(NoConsistencyCheck || CheckConsistency(repository, template.Metadata, DestinationDetails)) {
SourceCode.ServiceObjectModel.Server.Repository.ConfirmationRecognizerClient confirmation = new SourceCode.ServiceObjectModel.Server.Repository.ConfirmationRecognizerClient();
confirmation.OnConfirmationByUser = (SourceCode.ServiceObjectModel.Server.Repository.OnUserConfirmation)System.Delegate.Combine(confirmation.OnConfirmationByUser, new SourceCode.ServiceObjectModel.Server.Repository.OnUserConfirmation(UploadTemplateConfirmation));
repository.OnConfirmationByUser = confirmation;
// appInstance is passed by ref, and the same variable is then stored in the catalogue together
// with the assembly's directory, host and port.
repository.RegisterAppInstance((SourceCode.ServiceObjectModel.Server.DataStorage.ComponentTemplateCollection)null, SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetHostIpAndName().HostName, ref appInstance, SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetCurrentUser(), DestinationDetails);
SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration clientConfig = SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque();
clientConfig.RemotingClients.AddApplicationInstance(System.IO.Path.GetDirectoryName(strFilepath), serverInfo.Name, System.Convert.ToInt32(serverInfo.Port),appInstance);
clientConfig.SetClientRemotingCataloque();
// Reloading with the file path selects the new component node through insertNode.
loadLocalComponents(strFilepath);
}
} else {
// Thrown to the caller, which shows the message; for a drop this skips only the current file.
throw new System.Exception("The chosen Assembly is not a regular K2 connect Service Object.");
}
}
}
}
/// <summary>
/// Resets the cached login, asks once whether to check deltas, and adds the chosen file under the
/// selected node. Any failure, including a selection that is not an instance under a reachable
/// host, is shown as a message box.
/// </summary>
private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
try {
DestinationDetails = null;
System.Windows.Forms.TreeNode instanceNode = treeView1.SelectedNode;
System.Windows.Forms.DialogResult answer = System.Windows.Forms.MessageBox.Show("Do you want to check Deltas for Application Business Entities?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
insertNewComponent(instanceNode, openFileDialog1.FileName, answer == System.Windows.Forms.DialogResult.No);
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
}
/// <summary>
/// Expects a component node selected, whose parent is the instance and whose grandparent holds the
/// host's server information. The component is unregistered on the server by the connection's Guid
/// under the instance name, then its catalogue entry, found by codebase path, is removed and saved
/// before the tree is rebuilt.
/// </summary>
private void miRemoveComponent_Click(object sender, System.EventArgs e) {
try {
System.Windows.Forms.DialogResult answer = System.Windows.Forms.MessageBox.Show("Do you really want to delete the selected Application Instance Component?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
if(answer == System.Windows.Forms.DialogResult.Yes) {
System.Windows.Forms.TreeNode componentNode = treeView1.SelectedNode;
System.Windows.Forms.TreeNode instanceNode = componentNode.Parent;
SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = (SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation)instanceNode.Parent.Tag;
SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository repository = SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port,((SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelNetworkCredential)(null)));
SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance appInstance = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance();
appInstance.Name = instanceNode.Text;
SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection connection = (SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection)componentNode.Tag;
SourceCode.ServiceObjectModel.Server.Repository.Information.Component component = new SourceCode.ServiceObjectModel.Server.Repository.Information.Component();
((SourceCode.ServiceObjectModel.Server.Repository.Information.BaseInfo)component).Guid = connection.Guid;
appInstance.Components.Add(component);
repository.UnregisterAppInstance(SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetHostIpAndName().HostName, appInstance, SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetCurrentUser());
SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration clientConfig = SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque();
((System.Collections.ArrayList)clientConfig.RemotingClients).Remove(clientConfig.RemotingClients.GetRemotingConnectionByIdentifier(connection.CodebasePath));
clientConfig.SetClientRemotingCataloque();
loadLocalComponents("");
}
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
}
/// <summary>
/// Unregisters the whole instance on the server by name, then removes it from the catalogue by the
/// int id held in the node's Tag, saves, and rebuilds the tree.
/// </summary>
private void miRemoteApplicationInstance_Click(object sender, System.EventArgs e) {
try {
System.Windows.Forms.DialogResult answer = System.Windows.Forms.MessageBox.Show("Do you really want to delete the selected Application Instance?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
if(answer == System.Windows.Forms.DialogResult.Yes) {
System.Windows.Forms.TreeNode instanceNode = treeView1.SelectedNode;
SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = (SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation)instanceNode.Parent.Tag;
SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository repository = SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port,((SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelNetworkCredential)(null)));
SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance appInstance = new SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance();
appInstance.Name = instanceNode.Text;
repository.UnregisterAppInstance(SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetHostIpAndName().HostName, appInstance, SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetCurrentUser());
SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration clientConfig = SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque();
clientConfig.RemotingClients.RemoveApplicationInstance((int)instanceNode.Tag);
clientConfig.SetClientRemotingCataloque();
loadLocalComponents("");
}
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
}
/// <summary>
/// Accepts only file drops; DragOver then narrows this to instance nodes as the pointer moves.
/// </summary>
private void treeView1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
if(e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
e.Effect = System.Windows.Forms.DragDropEffects.Copy;
}
}
/// <summary>
/// Drops onto the node that DragOver last selected. The delta question is asked once for all files,
/// and the login reset means insertNewComponent prompts for it only on the first file that reaches
/// that step.
/// </summary>
private void treeView1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
System.Windows.Forms.TreeNode instanceNode = treeView1.SelectedNode;
if(instanceNode != null && e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
System.Array files = (System.Array)e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
if(files != null) {
DestinationDetails = null;
System.Windows.Forms.DialogResult answer = System.Windows.Forms.MessageBox.Show("Do you want to check Deltas for Application Business Entities?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
 for (int i = 0; i < files.GetLength(0); i++) {
string filePath = files.GetValue(i).ToString();
// Paths that are not existing files, such as dropped folders, are skipped. Each file has its own
// try so one failure shows a message and the loop goes on.
if(System.IO.File.Exists(filePath)) {
try {
insertNewComponent(instanceNode, filePath, answer == System.Windows.Forms.DialogResult.No);
} catch(System.Exception ex) {
System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
}
}
}
}
}
}
private void treeView1_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
}
/// <summary>
/// Drag coordinates are in screen space and are converted to tree coordinates before hit testing.
/// Only instance nodes (int Tag) accept the drop; hovering one selects it, and hovering anything
/// else clears the selection so DragDrop finds no target.
/// </summary>
private void treeView1_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
if(e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
System.Windows.Forms.TreeNode node = treeView1.GetNodeAt(treeView1.PointToClient(new System.Drawing.Point(e.X, e.Y)));
if(node != null && node.Tag is int) {
e.Effect = System.Windows.Forms.DragDropEffects.Copy;
treeView1.SelectedNode = node;
} else {
e.Effect = System.Windows.Forms.DragDropEffects.None;
treeView1.SelectedNode = null;
}
}
}
}
}
