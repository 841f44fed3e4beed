/*
 * Builds and lazily fills the explorer's tree of business objects, function filters, queries and
 * remote coordinators, and turns dragged tree nodes into drop data for the editor. Expansion is
 * routed through objectTree_BeforeExpand, which inspects each node's Tag or Text and calls the
 * matching loader. Loaders replace a single DUMMY_TAG placeholder child with real children, and a
 * placeholder left in place makes the expansion cancel. Loaders that query a destination first
 * resolve credentials with getUserCredentials and isLoginComplete, then build a RemotingConnection
 * marked as locally running with the destination's SQL id. Node Tags carry state between stages:
 * an RPYLBBT tag is replaced by the BORObjectInformation loaded for it, and the drag handler reads
 * those Tags to decide what to pass to DoDragDrop.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;
using Vsip.ServiceObjectModelComposer.Helper;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Routing;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics.Authentication;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using static SourceCode.ServiceObjectModel.Server.Runtime.Service.Information;
using SourceCode.ServiceObjectModel.UI.Shared.BPHelpers;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Security;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Development.SDK;
using static SourceCode.ServiceObjectModel.Development.SDK.Reflector;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects;
using Action = SourceCode.ServiceObjectModel.Development.SDK.Reflector.Action;
using Method = SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Methods;
using ABAPType = SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.ABAPtypes;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;
using SourceCode.ServiceObjectModel.Development.SDK.BWReflector;
using SourceCode.ServiceObjectModel.Development.SDK.BWReflector.Types;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Core.Platform;
using VsConstants = Vsip.ServiceObjectModelComposer.Helper.VsConstants;
using SourceCode.ServiceObjectModel;
using ManifestTypes = SourceCode.ServiceObjectModel.Core.Metadata.ManifestTypes;
using Task = System.Threading.Tasks.Task;
using _DTE = EnvDTE._DTE;

namespace ServiceObjectModelObjectExplorer
{
    public partial class ServiceObjectModelExplorer : UserControl
    {
        #region Business Objects

        #region AddRoot

        /// <summary>
        /// Loads the business object repository tree for a destination into the last child of node.
        /// The reflector is asked with true first, and only an empty result triggers a retry with
        /// false; only that fallback result is sorted. A null result at either step leaves the tree
        /// unchanged without a message, while an empty fallback result shows an error box.
        /// </summary>
        private void addBusinessObjects(DestinationDetails dd, TreeNode node, ObjectNode oNode)
        {
            // The wait cursor is restored in the finally block, so it is reset even when a
            // reflector call throws; the exception itself still reaches the caller.
            Cursor = Cursors.WaitCursor;

            try
            {
                // The connection is marked as locally running and bound to the destination's SQL
                // id before the reflector is built from it and the destination's connection
                // string; the other loaders below repeat this setup.
                RemotingConnection rc = new RemotingConnection();
                rc.isLocalRunning = true;
                rc.tmpDestinationId = dd.SqlId;

                Reflector reflector = new Reflector(rc, dd.GetConnectionString());

                collectionRPYLBBT treeStructure;

                treeStructure = reflector.GetBORTree(true);

                if (treeStructure != null)
                {
                    //no BO complexity found -> use Z.. Objects
                    if (treeStructure.Count < 1)
                    {
                        treeStructure = reflector.GetBORTree(false);
                        if (treeStructure != null)
                        {
                            //BO repository seems to be corrupted!
                            if (treeStructure.Count < 1)
                            {
                                MessageBox.Show("Error retrieving Business Object Repository", MessageBoxHeader,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                            else
                            {
                                //remove dummy node and populate the treeview
                                TreeNode nNode = node.Nodes[node.Nodes.Count - 1];
                                // AddRootChildren fills the last child in place; the sorted copy
                                // is made from it afterwards.
                                AddRootChildren(nNode, treeStructure);
                                //sort it
                                TreeView tv = new TreeView();
                                // Sorting happens on a clone inside a throwaway TreeView, and the
                                // next statements swap that sorted copy in for the original last
                                // child, so it still ends up at the end of node's children.
                                tv.Nodes.Add((TreeNode)nNode.Clone());
                                tv.Sort();

                                node.Nodes[node.Nodes.Count - 1].Remove();
                                node.Nodes.Add((TreeNode)tv.Nodes[0].Clone());
                                tv = null;
                            }
                        }
                    }
                    else
                    {
                        //remove dummy node and populate the treeview
                        AddRootChildren(node.Nodes[node.Nodes.Count - 1], treeStructure);
                    }
                }
                reflector = null;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Uses the first element of treeStructure as the root entry and builds its subtree
        /// recursively through addBusinessObjectChildren. An empty collection would make the index
        /// throw, but both calls in addBusinessObjects run only when Count is at least one.
        /// </summary>
        private void AddRootChildren(TreeNode node, collectionRPYLBBT treeStructure)
        {
            RPYLBBT rpylbbt = (RPYLBBT)treeStructure[0];

            string nodeText = rpylbbt.ShortText.Trim();
            // A blank short text falls back to the trimmed name, e.g. ShortText "   " with Name "
            // A " gives the label "A".
            if (nodeText == string.Empty)
            {
                nodeText = rpylbbt.Name.Trim();
            }

            TreeNode n = new TreeNode(nodeText, 10, 10);
            n.Tag = rpylbbt;

            addBusinessObjectChildren(treeStructure, n);

            //remove empty BOR-Subfolders
            deleteEmptyBORFolder(n);

            // Existing children, the placeholder included, are cleared only when the new root got
            // children of its own. An empty root is added beside them, so a DUMMY_TAG first child
            // stays and objectTree_BeforeExpand cancels the expansion.
            if (n.Nodes.Count > 0)
            {
                node.Nodes.Clear();
            }
            node.Nodes.Add(n);
        }
        #endregion AddRoot

        #region RFC Interfaces

        /// <summary>
        /// Rebuilds n's children from the reflector's children of leafnode, adding only folder
        /// entries, each with a DUMMY_TAG child so it can be expanded later. The return value
        /// counts every child returned, folders and non-folders alike: three children of which one
        /// is a folder add one node and return 3.
        /// </summary>
        public int addBusinessObjectChildren(Reflector reflector, ObjectNode leafnode, TreeNode n)
        {
            int res = 0;
            ArrayList children = reflector.GetChildrenBusinessObjectUnits(leafnode);

            // Clearing first removes the placeholder and any earlier result, so a repeated call
            // replaces rather than appends.
            if (n.Nodes.Count > 0) n.Nodes.Clear();

            foreach (ObjectNode temp in children)
            {
                if (temp.isFolder)
                {
                    TreeNode nodeTemp = new TreeNode(temp.objectName.Trim(), 10, 10);
                    nodeTemp.Tag = temp;

                    TreeNode dummyTemp = new TreeNode(DUMMY_TAG);
                    nodeTemp.Nodes.Add(dummyTemp);

                    n.Nodes.Add(nodeTemp);
                }
                res++;
            }
            return res;

        }

        /// <summary>
        /// Same folder handling as the Reflector overload, but it builds its own connection from
        /// the node's credentials and passes non-folder children to addBusinessObjectProperties.
        /// With an incomplete login it returns 0 and leaves the children, placeholder included,
        /// untouched, so objectTree_BeforeExpand cancels the expansion.
        /// </summary>
        public int addBusinessObjectChildren(ObjectNode leafnode, TreeNode node)
        {
            int res = 0;
            // Leaves here are loaded through addBusinessObjectProperties, which currently clears
            // only a lone dummy from the node and fetches data without adding any child nodes.
            DestinationDetails dd = getUserCredentials(node);

            if (isLoginComplete(dd))
            {
                RemotingConnection rc = new RemotingConnection();
                rc.isLocalRunning = true;
                rc.tmpDestinationId = dd.SqlId;

                Reflector reflector = new Reflector(rc, dd.GetConnectionString());
                ArrayList children = reflector.GetChildrenBusinessObjectUnits(leafnode);

                // Clearing comes after the reflector call, so if that call throws, the placeholder
                // stays and the node can be expanded again.
                if (node.Nodes.Count > 0) node.Nodes.Clear();

                foreach (ObjectNode temp in children)
                {
                    //if it is a folder (call fm to get the children)
                    if (temp.isFolder)
                    {
                        TreeNode nodeTemp = new TreeNode(temp.objectName.Trim(), 10, 10);
                        nodeTemp.Tag = temp;

                        TreeNode dummyTemp = new TreeNode(DUMMY_TAG);
                        nodeTemp.Nodes.Add(dummyTemp);

                        node.Nodes.Add(nodeTemp);
                    }
                    //if it is a bpr..
                    else
                    {
                        // Each non-folder child is passed with this same parent node rather than a
                        // node of its own, and it still counts toward the result.
                        addBusinessObjectProperties(temp, node);
                    }
                    res++;
                }
            }
            return res;
        }

        #endregion RFC Interfaces

        #region Generic BOR

        /// <summary>
        /// Recursively builds the generic BOR hierarchy below n from the flat treeStructure,
        /// looking children up by the Id of the RPYLBBT that n.Tag must hold. Entries of type "7"
        /// or "8" become folder nodes, and entries with all four flags equal to "X" become leaf
        /// nodes with a DUMMY_TAG child for later loading. Any other entry gets no node.
        /// </summary>
        public int addBusinessObjectChildren(collectionRPYLBBT treeStructure, TreeNode n)
        {
            RPYLBBT parentNode = (RPYLBBT)n.Tag;
            collectionRPYLBBT children = treeStructure.GetChildrenByID(parentNode.Id);

            foreach (RPYLBBT rpylbbt in children)
            {
                // Folder nodes are built and recursed into before they are attached, so a branch
                // whose recursive call returns zero is dropped as a whole instead of showing as an
                // expandable but empty folder.
                if (rpylbbt.Type.Trim() == "7" || rpylbbt.Type.Trim() == "8")
                {
                    string nodeText = rpylbbt.ShortText.Trim();
                    if (nodeText == string.Empty)
                    {
                        nodeText = rpylbbt.Name.Trim();
                    }

                    TreeNode t = new TreeNode(nodeText, 10, 10);
                    t.Tag = rpylbbt;
                    //we cannot continue if no child nodes are present:
                    //it is impossible to find out if the becomes a parent node when deeper levels are not evalute (no dummy will be added)
                    if (addBusinessObjectChildren(treeStructure, t) > 0)
                    {
                        n.Nodes.Add(t);
                    }
                }
                else if (rpylbbt.IsImplem.Trim() == "X" && rpylbbt.IsReleasd.Trim() == "X" && rpylbbt.IsGen == "X" &&
                         rpylbbt.IsBusobj == "X")
                {
                    string nodeText = rpylbbt.ShortText.Trim();
                    if (nodeText == string.Empty)
                    {
                        nodeText = rpylbbt.Name.Trim();
                    }

                    TreeNode t = new TreeNode(nodeText, 11, 11); //VS image-index in in ImageList-Mapper
                    t.Tag = rpylbbt;
                    //we cannot continue if no child nodes are present:
                    //it is impossible to find out if the becomes a parent node when deeper levels are not evaluted (no dummy will be added)
                    TreeNode propertyNode = new TreeNode(DUMMY_TAG);
                    t.Nodes.Add(propertyNode);

                    n.Nodes.Add(t);
                }
            }

            // The return value counts the entries at this level, not the nodes added. A type "0"
            // entry counts only when its implemented, released and generated flags are "X", and
            // every other type counts. For example, a type "7" child with no descendants plus a
            // type "0" child with those three flags returns 2, although the folder was not
            // attached.
            int countValidElems = 0;
            foreach (RPYLBBT rpylbbt in children)
            {
                if (rpylbbt.Type.Trim() == "0")
                {
                    //Count only if is it a functional BO
                    if (rpylbbt.IsImplem.Trim() == "X" && rpylbbt.IsReleasd.Trim() == "X" && rpylbbt.IsGen == "X")
                    {
                        countValidElems++;
                    }
                }
                else
                {
                    countValidElems++;
                }
            }

            return countValidElems;
        }

        /// <summary>
        /// Unlike the RPYLBBT overload, this keeps the node's children when they are more than the
        /// lone placeholder, and it never changes node.Tag. With an incomplete login it does
        /// nothing.
        /// </summary>
        private void addBusinessObjectProperties(ObjectNode leafnode, TreeNode node)
        {
            DestinationDetails dd = getUserCredentials(node);

            if (isLoginComplete(dd))
            {
                RemotingConnection rc = new RemotingConnection();
                rc.isLocalRunning = true;
                rc.tmpDestinationId = dd.SqlId;

                // Only a node whose sole child is the placeholder is cleared; real children stay.
                if (node.Nodes.Count == 1 && node.Nodes[0].Text == DUMMY_TAG) node.Nodes.Clear();

                Reflector reflector = new Reflector(rc, dd.GetConnectionString());
                BORObjectInformation objInfo = reflector.GetBORObjecttype(leafnode.objectID, "E");
            }
        }
        #endregion Generic BOR

        #region Find Business Object

        /// <summary>
        /// Replaces the RPYLBBT in node.Tag with the BORObjectInformation fetched by its Name, then
        /// builds an object-info group, a key-field group when key fields exist, and a methods
        /// group. If no method qualifies, all children are removed, the Tag is set to null and
        /// image index 24 is set; objectTree_ItemDrag checks for the null Tag and then starts no
        /// drag. A Tag of another type makes the cast throw.
        /// </summary>
        private void addBusinessObjectProperties(TreeNode node)
        {
            DestinationDetails dd = getUserCredentials(node);

            if (isLoginComplete(dd))
            {
                RemotingConnection rc = new RemotingConnection();
                rc.isLocalRunning = true;
                rc.tmpDestinationId = dd.SqlId;

                // The children are cleared before the fetch, so a failing reflector call leaves
                // the node with no children instead of the placeholder, and
                // objectTree_BeforeExpand then does not cancel the expansion.
                node.Nodes.Clear();

                RPYLBBT rpylbbt = (RPYLBBT)node.Tag;
                Reflector reflector = new Reflector(rc, dd.GetConnectionString());
                BORObjectInformation objInfo = reflector.GetBORObjecttype(rpylbbt.Name, "E");
                // The Tag is swapped before the children are built, so the RPYLBBT checks in
                // objectTree_BeforeExpand and objectTree_ItemDrag do not load this node a second
                // time.
                node.Tag = objInfo;

                //Add the infocategory
                if (objInfo.ObjectTypeInfo != null)
                {
                    // Any exception while building the info rows, such as a time string shorter
                    // than six characters reaching TimeFmt, is swallowed. Rows already added stay
                    // and the remaining rows are skipped; the group node was added before the
                    // first row.
                    try
                    {
                        TreeNode infoNode = new TreeNode("Object Info", 12, 12);
                        node.Nodes.Add(infoNode);

                        // Each date row shows the short date followed by the matching time through
                        // TimeFmt, e.g. a time of "093015" appears as "09:30:15".
                        TreeNode actNode = new TreeNode("ACTDATE : " + objInfo.ObjectTypeInfo.ACTDATE.ToShortDateString() + " - " + TimeFmt(objInfo.ObjectTypeInfo.ACTTIME), 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("ACTUSER : " + objInfo.ObjectTypeInfo.ACTUSER, 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("FSTDATE : " + objInfo.ObjectTypeInfo.FSTDATE.ToShortDateString() + " - " + TimeFmt(objInfo.ObjectTypeInfo.FSTTIME), 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("FSTUSER : " + objInfo.ObjectTypeInfo.FSTUSER, 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("LSTDATE : " + objInfo.ObjectTypeInfo.LSTDATE.ToShortDateString() + " - " + TimeFmt(objInfo.ObjectTypeInfo.LSTTIME), 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("LSTUSER : " + objInfo.ObjectTypeInfo.LSTUSER, 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("KEYWORD : " + objInfo.ObjectTypeInfo.KEYWORD, 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("APPLIC : " + objInfo.ObjectTypeInfo.APPLIC, 12, 12);
                        infoNode.Nodes.Add(actNode);

                        actNode = new TreeNode("OBSOLETE : " + objInfo.ObjectTypeInfo.OBSOLETE, 12, 12);
                        infoNode.Nodes.Add(actNode);
                    }
                    catch
                    {
                    }
                }
                //Add the keyfieldcategory
                if (objInfo.KeyFields.Count > 0)
                {
                    TreeNode keyFields = new TreeNode("Keyfields", 12, 12);
                    node.Nodes.Add(keyFields);

                    // Each entry is cast to KeyFields; an element of another type throws
                    // InvalidCastException, which is not caught in this method.
                    foreach (object kField in objInfo.KeyFields)
                    {
                        TreeNode keyF = new TreeNode(((KeyFields)kField).KEYFIELD, 13, 13);
                        keyFields.Nodes.Add(keyF);
                    }
                }
                //Add methods
                TreeNode methodsNode = new TreeNode("Methods", 22, 22);
                // The group is tagged with eTagInformation.isMethods, and each method row below
                // with isMethod, so code elsewhere can tell them apart by Tag.
                methodsNode.Tag = eTagInformation.isMethods;

                int countValidElems = 0;

                // A method is listed only when its trimmed ABAPTYPE is "f" in either case and its
                // trimmed ISAPI flag is "X". The label puts the ABAP name in parentheses after the
                // method name, e.g. METHOD "A" and ABAPNAME "B" give "A (B)".
                foreach (Method method in objInfo.Methods)
                {
                    if (method.ABAPTYPE.Trim().ToLower() == "f")
                    {
                        if (method.ISAPI.Trim() == "X")
                        {
                            TreeNode methodNode = new TreeNode(method.METHOD.Trim() + " (" + method.ABAPNAME.Trim() + ")", 23, 23);
                            methodNode.Tag = eTagInformation.isMethod;
                            methodsNode.Nodes.Add(methodNode);
                            countValidElems++;
                        }
                    }
                }

                node.Nodes.Add(methodsNode);

                // Only the methods count: when none qualifies, the info and key-field groups are
                // discarded along with the empty methods group.
                if (countValidElems == 0)
                {
                    node.Nodes.Clear();
                    node.Tag = null;
                    node.ImageIndex = 24;
                    node.SelectedImageIndex = 24;
                }
            }
        }

        #endregion Find Business Object

        /// <summary>
        /// Turns a six-character time string into hh:mm:ss by splitting after the second and fourth
        /// characters, e.g. "143005" becomes "14:30:05". Characters after the sixth are ignored. A
        /// shorter string throws ArgumentOutOfRangeException, and a null one throws
        /// NullReferenceException.
        /// </summary>
        private string TimeFmt(string TimeIn)
        {
            return (TimeIn.Substring(0, 2) + ":" + TimeIn.Substring(2, 2) + ":" + TimeIn.Substring(4, 2));
        }

        #endregion Business Objects

        #region Refresh the treeview

        /// <summary>
        /// The refresh and server buttons each exist as two controls that take turns being visible.
        /// Entering the first hides it and shows the second, and leaving the second reverses this,
        /// giving a hover effect. Clicks are handled on the second control, which is the visible
        /// one while the pointer is over it.
        /// </summary>
        private void refresh1_MouseEnter(object sender, System.EventArgs e)
        {
            this.refresh1.Visible = false;
            this.refresh2.Visible = true;
        }

        private void server1_MouseEnter(object sender, System.EventArgs e)
        {
            this.server1.Visible = false;
            this.server2.Visible = true;
        }

        private void refresh2_MouseLeave(object sender, System.EventArgs e)
        {
            this.refresh2.Visible = false;
            this.refresh1.Visible = true;
        }

        private void server2_MouseLeave(object sender, System.EventArgs e)
        {
            this.server2.Visible = false;
            this.server1.Visible = true;
        }

        private void refresh2_Click(object sender, System.EventArgs e)
        {
            // Reloads the whole tree, passing true to LoadAllItems.
            LoadAllItems(true);
        }

        #endregion Refresh the treeview

        #region Open categories/items section

        #region Function Filters

        /// <summary>
        /// Loads the queries for one usergroup node created by openFunctionsByFilter, whose parent
        /// must carry a FunctionFilter Tag. It works only while the sole child is the placeholder,
        /// so expanding the node again does not search again.
        /// </summary>
        private void openQueriesByUsergroup(TreeNode node)
        {
            DestinationDetails dd = getUserCredentials(node);

            if (isLoginComplete(dd))
            {
                if (node.Nodes.Count == 1 && node.Nodes[0].Text == DUMMY_TAG)
                {
                    RemotingConnection rc = new RemotingConnection();
                    rc.isLocalRunning = true;
                    rc.tmpDestinationId = dd.SqlId;

                    ServiceObjectModelFunctionApi Api = new ServiceObjectModelFunctionApi();
                    Api.SetConnection(rc, dd.GetConnectionString());

                    //Dummy Node
                    FunctionFilter container = node.Parent.Tag as FunctionFilter;

                    // The parent's filter object is borrowed: its Groupname is set to this node's
                    // text for the search and restored in finally, so sibling usergroup nodes and
                    // later searches see the original value even when the search throws.
                    string oldName = container.Groupname;

                    try
                    {
                        container.Groupname = node.Text;

                        // The placeholder is removed only after the search returns, so a failed
                        // search keeps it and objectTree_BeforeExpand cancels the expansion.
                        Usergroups findfunc = Api.SearchForQueries(container, QuerySearchDeep.Up);
                        node.Nodes.Clear(); // remove the dummy node
                        foreach (Usergroup group in findfunc)
                        {
                            foreach (QueryInformation query in group.Queries)
                            {
                                TreeNode t = new TreeNode(query.Name.Trim());
                                t.SelectedImageIndex = t.ImageIndex = 6;
                                t.Tag = query;
                                node.Nodes.Add(t);
                            }
                        }
                    }
                    finally
                    {
                        container.Groupname = oldName;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a filter node according to its FunctionFilter.Filtertype. A query filter adds one
        /// expandable node per usergroup, tagged isUsergroup so that expanding it goes to
        /// openQueriesByUsergroup. A function filter adds one leaf per function from the RFC
        /// browser, tagged isMethod with the description as tooltip. Other filter types, a Tag that
        /// is not a FunctionFilter, or a node that is already loaded keep their children.
        /// </summary>
        private void openFunctionsByFilter(TreeNode node)
        {
            DestinationDetails dd = getUserCredentials(node);

            if (isLoginComplete(dd))
            {
                if (node.Nodes.Count == 1 && node.Nodes[0].Text == DUMMY_TAG)
                {
                    //Dummy Node
                    FunctionFilter container = node.Tag as FunctionFilter;

                    if (container != null)
                    {
                        if (container.Filtertype == (int)FilterTypes.Query)
                        {
                            RemotingConnection rc = new RemotingConnection();
                            rc.isLocalRunning = true;
                            rc.tmpDestinationId = dd.SqlId;

                            ServiceObjectModelFunctionApi Api = new ServiceObjectModelFunctionApi();
                            Api.SetConnection(rc, dd.GetConnectionString());

                            Usergroups findfunc = Api.SearchForQueries(container, QuerySearchDeep.Nothing);
                            node.Nodes.Clear(); // remove the dummy node
                            foreach (Usergroup group in findfunc)
                            {
                                TreeNode t = new TreeNode(group.Name.Trim());
                                t.ImageIndex = t.SelectedImageIndex = 43;
                                t.Tag = eTagInformation.isUsergroup;
                                t.Nodes.Add(DUMMY_TAG);
                                node.Nodes.Add(t);
                            }
                        }
                        if (container.Filtertype == (int)FilterTypes.Function)
                        {
                            RemotingConnection rc = new RemotingConnection();
                            rc.isLocalRunning = true;
                            rc.tmpDestinationId = dd.SqlId;

                            RFCBrowser rfcbrowser = new RFCBrowser(dd.GetConnectionString(), rc);

                            collectionFunc collFunc = new collectionFunc();
                            // Functions are filtered by the filter's function name and group name,
                            // with "E" as the third argument; collFunc is replaced by the out
                            // value.
                            rfcbrowser.getRFCFunctions(container.Functionname, container.Groupname, "E", out collFunc);

                            node.Nodes.Clear();
                            foreach (Function f in collFunc)
                            {
                                TreeNode t = new TreeNode(f.name.Trim());
                                t.ImageIndex = t.SelectedImageIndex = 23;
                                t.Tag = eTagInformation.isMethod;
                                t.ToolTipText = f.description;
                                node.Nodes.Add(t);
                            }
                        }
                    }
                }
            }
        }
        #endregion Function Filters

        /// <summary>
        /// Connects a coordinator node that is neither the coordinator named in the registry nor
        /// already connected. It fetches that coordinator's component repository with the stored
        /// name, port and credentials, puts the returned information into the node's Tag and text,
        /// and shows its repository. Because the new Tag comes from a live connection, the
        /// IsConnected check can skip reconnecting on a later expansion.
        /// </summary>
        private void openForeigiNetCoordinator(TreeNode node)
        {
            ServiceObjectModelServerInformation info = (ServiceObjectModelServerInformation)node.Tag;
            if (info.Name != Registry.Coordinator())
            {
                if (!info.IsConnected)
                {
                    info = ServiceObjectModelComponentRepository.GetCoordinatorInstance(info.Name, info.Port, info.NetworkCredentials).GetComponentRepository(true, info.Name, ServiceObjectModelComponentRepository.LoadAllTypes);
                    node.Text = info.Name;
                    node.SelectedImageIndex = node.ImageIndex = 26;
                    node.Tag = info;

                    showRepository(node);
                }
            }
        }

        #region Functions for the local server

        /// <summary>
        /// Sends each expansion to the loader that matches the node's Tag type or Text. The checks
        /// are separate ifs, not an else chain, so one node can reach more than one of them. Any
        /// exception is shown in a message box instead of reaching the tree view.
        /// </summary>
        private void objectTree_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;

            OnStartProcessing();

            try
            {
                //check if dummy node should be deleted 
                //(generated for visualization purposes)

                if (node.Tag is Destination)
                {
                    DestinationDetails dd = getUserCredentials(node);
                    if (!isLoginComplete(dd))
                    {
                        // The expansion of a destination with an incomplete login is cancelled,
                        // but the remaining checks still run for the node.
                        e.Cancel = true;
                    }
                }

                //////////////////////////////////////////
                /// Function Filter

                if (node.Tag is FunctionFilter)
                {
                    openFunctionsByFilter(node);
                }

                // eTagInformation is tested as a flag set, so a Tag with the isUsergroup bit set
                // matches even when other bits are set too.
                if ((node.Tag is eTagInformation && ((eTagInformation)node.Tag & eTagInformation.isUsergroup) == eTagInformation.isUsergroup))
                {
                    openQueriesByUsergroup(node);
                }

                //////////////////////////////////////////
                /// Option Coordinator

                if (node.Tag is ServiceObjectModelServerInformation)
                {
                    openForeigiNetCoordinator(node);
                }


                //////////////////////////////////////////
                /// Add Business Objects
                if (node.Text == BOR_TAG && node.Nodes[0].Text == DUMMY_TAG)
                {
                    // Because of the && order, node.Nodes[0] is read only after the text matches;
                    // a matching node with no children would throw and end up in the catch below.
                    addBusinessRoot(node);
                }

                // The exact type is compared with GetType, so an instance of a type derived from
                // ObjectNode does not match.
                if (node.Tag != null && node.Tag.GetType() == typeof(ObjectNode) &&
                    node.Nodes[0].Text == DUMMY_TAG) //add DUMMY for (leaf) "Definition" closed node
                {
                    //get child nodes or types

                    addBusinessObjectChildren((ObjectNode)node.Tag, node);
                }


                //////////////////////////////////////////
                /// Add Objects
                if (node.Text == OBJ_TAG && node.Nodes[0].Text == DUMMY_TAG)
                {
                    addSAPObjectsRoot(node);
                }

                if (node.Tag != null && node.Tag.GetType() == typeof(RPYLBBT) && node.Nodes[0].Text == DUMMY_TAG)
                {
                    // Loading an RPYLBBT leaf replaces its Tag with a BORObjectInformation, so the
                    // same leaf does not match this check again.
                    addBusinessObjectProperties(node);
                }

                //////////////////////////////////////////
                /// Add SAP BW-Objects
                if (node.Text == "BW Objects" && node.Nodes[0].Text == DUMMY_TAG)
                {
                    addBWCatalogRoot(node);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Cancelling while the first child is still the placeholder keeps the node
                // collapsed when its loader declined, failed or had nothing to add, so the next
                // expansion tries again.
                OnEndProcessing();
                //if not cance closing 'cause adding nodes is not complete
                if (node.Nodes.Count > 0 && node.Nodes[0].Text == DUMMY_TAG)
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion Functions for the local server

        #endregion Open categories/items section

        /// <summary>
        /// Checks in order that a default coordinator is set and that the registry gives a
        /// non-empty SQL connection string, stopping with a message at the first failure. The
        /// development kit is reloaded only when the destination administration dialog returns
        /// true.
        /// </summary>
        private void server2_Click(object sender, System.EventArgs e)
        {
            if (!ServiceHelper.isCoordinatorSet())
            {
                MessageBox.Show("Default CALRELIO connect Server not set. Please add a CALRELIO connect Server as default.", MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // The check fails for a null or empty connection string.
            if (string.IsNullOrEmpty(Registry.GetSqlConnectionString()))
            {
                MessageBox.Show("Connectionstring not set or access to registry is denied", MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (Configure.AdministrateDestinations())
            {
                loadDevelopmentKit(true);
            }
        }

        /// <summary>
        /// Reports whether a source file declares a web service by searching its UTF-8 text.
        /// Language 1 looks for the C# base-class form ": System.Web.Services.WebService", and any
        /// other value looks for the Visual Basic "Inherits" form. A missing file returns false.
        /// The whole file is read into one buffer, and the stream is closed in finally even when
        /// reading throws.
        /// </summary>
        private bool IsWebService(string Filepath, int Language)
        {
            if (System.IO.File.Exists(Filepath))
            {
                FileStream fs = new FileStream(Filepath, FileMode.Open, FileAccess.Read);
                try
                {
                    byte[] byData = new byte[fs.Length];
                    fs.Read(byData, 0, byData.Length);
                    string strContent = Encoding.UTF8.GetString(byData);

                    return Language == 1 ? (strContent.IndexOf(": System.Web.Services.WebService") > -1) : (strContent.IndexOf("Inherits System.Web.Services.WebService") > -1);
                }
                finally
                {
                    fs.Close();
                }
            }

            return false;
        }

        #region Drag operations
        /// <summary>
        /// Decides what a drag from the tree carries. Query, tag-flag, reflected-function and
        /// business-object nodes drag the node itself, but only when the active editor window is
        /// the composer's EditorPane. Nodes below a component template of the local server can
        /// become a generated code snippet, and application instances and non-business component
        /// templates drag their Tag. The checks are separate ifs, so after one DoDragDrop returns,
        /// the later checks still run for the same node.
        /// </summary>
        private void objectTree_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            // The flag is reset at the start of every drag and set only for a component template
            // Tag, so its value always reflects the current drag.
            IsComponentDragging = false;

            TreeNode t = e.Item as TreeNode;

            if (t != null && t.Tag != null)
            {
                IsComponentDragging = t.Tag is ComponentTemplate;

                // Errors while reading the active document, for example a null ActiveDocument when
                // no document is open, are swallowed, so that branch then starts no drag.
                if (t.Tag is QueryInformation)
                {
                    try
                    {
                        if (((_DTE)application).ActiveDocument.ActiveWindow.Object is Vsip.ServiceObjectModelComposer.Editor.EditorPane)
                        {
                            this.DoDragDrop(t, System.Windows.Forms.DragDropEffects.Copy);
                        }
                    }
                    catch { }
                }

                if (t.Tag is eTagInformation || t.Tag is ReflectedFunction)
                {
                    try
                    {
                        if (((_DTE)application).ActiveDocument.ActiveWindow.Object is Vsip.ServiceObjectModelComposer.Editor.EditorPane)
                        {
                            this.DoDragDrop(t, System.Windows.Forms.DragDropEffects.Copy);
                        }
                    }
                    catch { }
                }

                if (t.Tag is RPYLBBT || t.Tag is BORObjectInformation)
                {
                    try
                    {
                        if (((_DTE)application).ActiveDocument.ActiveWindow.Object is Vsip.ServiceObjectModelComposer.Editor.EditorPane)
                        {
                            // A business object that is not loaded yet is loaded here, so the drop
                            // target receives the BORObjectInformation Tag rather than the raw
                            // RPYLBBT.
                            if (t.Tag is RPYLBBT && t.Nodes[0].Text == DUMMY_TAG)
                            {
                                try
                                {
                                    OnStartProcessing();
                                    addBusinessObjectProperties(t);
                                }
                                finally
                                {
                                    OnEndProcessing();
                                }
                            }
                            // addBusinessObjectProperties sets the Tag to null when no method
                            // qualifies. Returning here ends the whole handler, so none of the
                            // later checks run for that node.
                            if (t.Tag == null)
                                return;
                            this.DoDragDrop(t, System.Windows.Forms.DragDropEffects.Copy);
                        }
                    }
                    catch { }
                }

                if (((_DTE)application).ActiveDocument != null)
                {
                    // A snippet is considered only when TreeViewHelper finds server information
                    // for the node whose name matches this machine's host name case-insensitively,
                    // and a component template other than the business template.
                    ServiceObjectModelServerInformation soi = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(t, typeof(ServiceObjectModelServerInformation));

                    if (soi != null && soi.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                    {
                        ComponentTemplate ct = TreeViewHelper.GetTagTypeNode(t, typeof(ComponentTemplate)) as ComponentTemplate;

                        if (ct != null && ct.Metadata.GeneratorInformation.Guid != ComponentTemplate.BusinessTemplateGUID)
                        {
                            int lang = 0;
                            bool IsWebSVC = false;

                            // "CSharp" gives language 1 and "Basic" gives 2; any other document
                            // language leaves 0 and no snippet is made. The web service test reads
                            // the file on disk, not the editor buffer.
                            if (((_DTE)application).ActiveDocument.Language == "CSharp")
                            {
                                lang = 1;
                                IsWebSVC = IsWebService(((_DTE)application).ActiveDocument.FullName, lang);
                            }
                            if (((_DTE)application).ActiveDocument.Language == "Basic")
                            {
                                lang = 2;
                                IsWebSVC = IsWebService(((_DTE)application).ActiveDocument.FullName, lang);
                            }

                            if (lang > 0)
                            {
                                ComponentInformation metadata = ct.Metadata;
                                ReflectedModule rMod = TreeViewHelper.GetTagTypeNode(t, typeof(ReflectedModule)) as ReflectedModule;

                                if (metadata != null)
                                {
                                    // The snippet is built in collection form when the node text
                                    // starts with "Collection"; a null or empty snippet starts no
                                    // drag.
                                    string _snippet = CodeSnippetGenerator.CreateSnippet(metadata, rMod, t.Tag, t.Text.IndexOf("Collection") == 0, lang, IsWebSVC);

                                    if (_snippet != null && _snippet != "")
                                    {
                                        this.DoDragDrop(_snippet, System.Windows.Forms.DragDropEffects.Copy);
                                    }
                                }
                            }
                        }
                    }
                }

                if (t.Tag is ApplicationInstance)
                {
                    this.DoDragDrop(t.Tag, System.Windows.Forms.DragDropEffects.Copy);
                }
                if (IsComponentDragging)
                {
                    // IsComponentDragging was set from this same Tag, so this drags the template
                    // object itself unless it is the business template.
                    ComponentTemplate ct = t.Tag as ComponentTemplate;

                    if (ct != null && ct.Metadata.GeneratorInformation.Guid != ComponentTemplate.BusinessTemplateGUID)
                    {
                        this.DoDragDrop(t.Tag, System.Windows.Forms.DragDropEffects.Copy);
                    }
                }
            }
        }

        private void objectTree_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag entering the tree is accepted as a copy, whatever data it carries.
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Reads the Tag of the first child of the tree's second root node and relies on that
        /// position holding the local server. Any failure, such as too few nodes or a Tag of
        /// another type, is rethrown as a plain Exception whose message includes the original
        /// message; the original exception is not kept as the inner exception.
        /// </summary>
        private ServiceObjectModelServerInformation getLocalServerInfo()
        {
            try
            {
                return (ServiceObjectModelServerInformation)objectTree.Nodes[1].Nodes[0].Tag;
            }
            catch (Exception ex)
            {
                throw new Exception("The local Server Information could not be retrieved. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the user answers Yes in the question box.
        /// </summary>
        private bool UploadTemplateConfirmation(string MsgText)
        {
            return (MessageBox.Show(MsgText, MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }

        #endregion Drag operations
    }
}
