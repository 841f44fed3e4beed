/*
 * Holds a three-level tree of destination queues, their send-to behaviours and each behaviour's
 * send-to items, and converts the whole set to and from an XML string. When the root has a
 * WinForms tree view, each Add method also creates a TreeNode for the child, tags the node with
 * the child and sets the child's Parent back-reference. The XML setter clears the list and the
 * view, then rebuilds everything through those same Add methods, so the view is filled again as a
 * side effect. Items of directory types settle their stored names through DSHelper when they are
 * constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using System.Windows.Forms;
using System.Xml;
namespace ADUM
{
    namespace InternalSharedClasses
    {

        /// <summary>
        /// Typed CollectionBase list of CDestinationQueue objects and the root of the hierarchy. It
        /// is the only level that keeps a K2Context, and it passes that context to items built by
        /// the XML setter.
        /// </summary>
        public class CDestinationQueues : CollectionBase
        {

            public CDestinationQueue this[int Index]
            {
                get
                {
                    return (CDestinationQueue)List[Index];
                }
                set
                {
                    List[Index] = value;
                }
            }
            /// <summary>
            /// Captured at construction and passed to every CSendToItem that the XML setter builds.
            /// Items that callers add directly use whatever context they were built with.
            /// </summary>
            private DSHelper.K2Context m_K2Context;

            public CDestinationQueues(DSHelper.K2Context K2Context)
            {
                m_K2Context = K2Context;
            }

            public CDestinationQueue Add(CDestinationQueue Item)
            {
                // Parent is set even when no tree view is attached, so every queue added here
                // knows its owning collection.
                Item.Parent = this;
                // With a view attached, each queue becomes a root-level node with image 6. The
                // node's Tag points back at the queue so a selected node can be mapped to its
                // object, and the TreeView's own Tag is set to this collection on every add.
                if (_TreeObject != null)
                {
                    var treeNode = new TreeNode(Item.Name);
                    treeNode.Tag = Item;
                    treeNode.ImageIndex = 6;
                    treeNode.SelectedImageIndex = 6;
                    // The queue keeps its node so that a later Name change updates the node text
                    // and its behaviours can hang child nodes under it.
                    Item._TreeObject = treeNode;
                    _TreeObject.Nodes.Add(treeNode);
                    _TreeObject.Tag = this;
                }
                // The item is appended after its node is created, so list order and node order
                // match as long as every addition goes through this method.
                List.Add(Item);
                return Item;
            }

            /// <summary>
            /// Optional view. While it is null, the collections work without any UI and no nodes
            /// are created.
            /// </summary>
            public System.Windows.Forms.TreeView _TreeObject;

            /// <summary>
            /// Produces a DestinationQueues root with one DestinationQueue element per queue. Each
            /// queue holds SendToBehaviour elements with Name and Type attributes, and each
            /// behaviour holds SendToItem elements with Name, Type and Path attributes. The
            /// DestinationQueue element itself carries no attributes.
            /// </summary>
            public string XML
            {
                get
                {
                    var docRoot = new System.Xml.XmlDocument();
                    docRoot.LoadXml("<DestinationQueues></DestinationQueues>");

                    foreach (CDestinationQueue destQueue in this)
                    {
                        XmlNode xmlNode;
                        xmlNode = docRoot.CreateNode(XmlNodeType.Element, "DestinationQueue", "");
                        //BEHAVIOURS
                        foreach (CSendToBehaviour sendToBehaviour in destQueue.SendToBehaviours)
                        {
                            XmlNode xmlBehaviourNode;
                            xmlBehaviourNode = docRoot.CreateNode(XmlNodeType.Element, "SendToBehaviour", "");

                            // Each attribute is created empty through CreateNode, appended, then
                            // looked up by name to receive its value.
                            xmlBehaviourNode.Attributes.Append((XmlAttribute)docRoot.CreateNode(XmlNodeType.Attribute, "Name", ""));
                            xmlBehaviourNode.Attributes["Name"].Value = sendToBehaviour.Name;

                            xmlBehaviourNode.Attributes.Append((XmlAttribute)docRoot.CreateNode(XmlNodeType.Attribute, "Type", ""));
                            xmlBehaviourNode.Attributes["Type"].Value = sendToBehaviour.Type;

                            //SENDTOITEMS
                            foreach (CSendToItem sendToItem in sendToBehaviour.SendToItems)
                            {
                                XmlNode xmlItemNode;
                                xmlItemNode = docRoot.CreateNode(XmlNodeType.Element, "SendToItem", "");

                                xmlItemNode.Attributes.Append((XmlAttribute)docRoot.CreateNode(XmlNodeType.Attribute, "Name", ""));
                                xmlItemNode.Attributes["Name"].Value = sendToItem.Name;

                                xmlItemNode.Attributes.Append((XmlAttribute)docRoot.CreateNode(XmlNodeType.Attribute, "Type", ""));
                                xmlItemNode.Attributes["Type"].Value = sendToItem.Type;

                                xmlItemNode.Attributes.Append((XmlAttribute)docRoot.CreateNode(XmlNodeType.Attribute, "Path", ""));
                                xmlItemNode.Attributes["Path"].Value = sendToItem.Path;
                                //ADD TO BEHAVIOUR
                                xmlBehaviourNode.AppendChild(xmlItemNode);
                            }
                            //ADD TO DESTQUEUE
                            xmlNode.AppendChild(xmlBehaviourNode);
                        }
                        // A queue element is attached to the root only after all its behaviours
                        // are filled in, so the output follows the list order of queues,
                        // behaviours and items.
                        docRoot.DocumentElement.AppendChild(xmlNode);
                    }

                    // The template loaded above has no XML declaration, so the returned string
                    // starts with the root element.
                    return docRoot.OuterXml;
                }
                set
                {
                    var docRoot = new System.Xml.XmlDocument();
                    // LoadXml throws on malformed input before anything is cleared, so a bad
                    // string leaves the current contents and view as they were.
                    docRoot.LoadXml(value);
                    // Existing queues and their nodes are dropped before rebuilding. Clearing the
                    // view here keeps stale nodes from showing next to the new ones that Add
                    // creates.
                    this.List.Clear();
                    if (this._TreeObject != null)
                        this._TreeObject.Nodes.Clear();
                    // FirstChild is treated as the root, so the string is expected to begin with
                    // the root element. Every child of the root is read as one queue, whatever its
                    // element name.
                    foreach (XmlNode xmlnode in docRoot.FirstChild.ChildNodes)
                    {
                        //ADD NEW DQ OBJECT
                        var currentDQ = Add(new CDestinationQueue());

                        // Queues are created unnamed through Add, so each one gets a tree node
                        // when a view is attached. Every child of a queue element is read as a
                        // behaviour and must carry Name and Type attributes; otherwise the
                        // attribute lookup returns null and reading InnerText throws.
                        foreach (XmlNode xmlBehaviourNode in xmlnode.ChildNodes)
                        {
                            string name = xmlBehaviourNode.Attributes["Name"].InnerText;
                            string type = xmlBehaviourNode.Attributes["Type"].InnerText;
                            // Reading SendToBehaviours creates that collection lazily with this
                            // queue as Parent. The behaviour collection needs that Parent to find
                            // the queue's tree node.
                            var sendToBehaviour = currentDQ.SendToBehaviours.Add(new CSendToBehaviour(name, type));

                            foreach (XmlNode xmlItemNode in xmlBehaviourNode.ChildNodes)
                            {
                                // Each item element needs Path, Name and Type attributes. The name
                                // and type variables left over from the behaviour are overwritten
                                // for each item.
                                string path = xmlItemNode.Attributes["Path"].InnerText;
                                name = xmlItemNode.Attributes["Name"].InnerText;
                                type = xmlItemNode.Attributes["Type"].InnerText;
                                // Items are built with the root's stored context. For user, group
                                // and organizationalunit types the constructor creates a DSHelper
                                // per item and may call GetNetBiosNameFromDNS, so loading does
                                // directory work item by item.
                                sendToBehaviour.SendToItems.Add(new CSendToItem(name, path, type, this.m_K2Context));
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// One queue in the hierarchy: a name, a back-reference to its collection, an optional tree
        /// node and a lazily created list of behaviours.
        /// </summary>
        public class CDestinationQueue
        {
            private string mName;
            public string Name
            {
                get { return mName; }
                set
                {
                    mName = value;
                    // Keeps the node text in step with the name. Before the queue has been added
                    // to a viewed collection there is no node, so only the field changes; Add
                    // later uses the stored name as the node text.
                    if (_TreeObject != null)
                    {
                        _TreeObject.Text = value;
                    }
                }
            }
            public CDestinationQueues Parent;
            public System.Windows.Forms.TreeNode _TreeObject;

            private CSendToBehaviours mSendToBehaviours;
            public CSendToBehaviours SendToBehaviours
            {
                get
                {
                    // Created on first read so that Parent can be set to this queue.
                    // CSendToBehaviours.Add looks up the Parent's _TreeObject by name and depends
                    // on that Parent being present.
                    if ((mSendToBehaviours == null))
                    {
                        mSendToBehaviours = new CSendToBehaviours();
                        mSendToBehaviours.Parent = this;
                        if (_TreeObject != null)
                        {
                            // Re-tags the queue's node with the queue, the same value Add already
                            // set.
                            _TreeObject.Tag = this;
                        }
                    }
                    return mSendToBehaviours;
                }
                set
                {
                    // Assigning a collection here does not set its Parent, so a replacement
                    // collection must already point at this queue before behaviours are added to
                    // it.
                    mSendToBehaviours = value;
                }
            }


            public CDestinationQueue()
            {
            }

            public CDestinationQueue(string Name)
            {
                this.Name = Name;
            }

        }

        /// <summary>
        /// A behaviour entry: a Name, a Type string that selects its tree image, and its own item
        /// list.
        /// </summary>
        public class CSendToBehaviour
        {
            public string Name;
            public string Type;
            public CSentToItems SendToItems;
            public CSendToBehaviours Parent;
            public System.Windows.Forms.TreeNode _TreeObject;

            public void Remove()
            {
                // Works only after the behaviour has been added through CSendToBehaviours.Add,
                // which sets Parent. Removing it also detaches its tree node.
                Parent.Remove(this);
            }

            public CSendToBehaviour() : base()
            {
                // Both constructors create the item list and point it back at this behaviour, so
                // SendToItems is never null on a new behaviour.
                SendToItems = new CSentToItems();
                SendToItems.Parent = this;
            }

            public CSendToBehaviour(string Name, string Type) : base()
            {
                SendToItems = new CSentToItems();
                SendToItems.Parent = this;
                this.Name = Name;
                this.Type = Type;
            }

        }

        public class CSendToBehaviours : CollectionBase
        {
            /// <summary>
            /// Typed as object and read through late binding. Whatever is assigned must expose a
            /// _TreeObject member, as CDestinationQueue does, because Add looks that member up by
            /// name at run time.
            /// </summary>
            public object Parent;
            public CSendToBehaviours()
            {

            }

            public CSendToBehaviour Add(CSendToBehaviour Item)
            {
                Item.Parent = this;
                // A child node is made only when the parent already has a tree node. LateGet
                // resolves the _TreeObject member at run time.
                if (NewLateBinding.LateGet(Parent, null, "_TreeObject", new object[] { }, null, null, null) != null)
                {
                    var treeNode = new TreeNode(Item.Name);
                    Item._TreeObject = treeNode;
                    int imageIndex = 0;

                    // Maps Type to an image index: sendto 3, sendtomanager 4, sendtopeers 7,
                    // exclude 8. Any other string, including a different casing of these, keeps 0.
                    switch (Item.Type)
                    {
                        case "sendto":
                            {
                                imageIndex = 3;
                                break;
                            }

                        case "sendtomanager":
                            {
                                imageIndex = 4;
                                break;
                            }

                        case "sendtopeers":
                            {
                                imageIndex = 7;
                                break;
                            }

                        case "exclude":
                            {
                                imageIndex = 8;
                                break;
                            }
                    }
                    treeNode.SelectedImageIndex = imageIndex;
                    treeNode.ImageIndex = imageIndex;
                    treeNode.Tag = Item;
                    // Fetches the parent node's Nodes collection and calls Add on it late-bound.
                    // Because the argument is a TreeNode, the call resolves to the TreeNode
                    // overload.
                    object nodes = NewLateBinding.LateGet(NewLateBinding.LateGet(Parent, null, "_TreeObject", new object[] { }, null, null, null), null, "Nodes", new object[] { }, null, null, null);
                    object[] args = new object[] { Item._TreeObject };
                    bool[] copyBack = new bool[] { true };
                    NewLateBinding.LateCall(nodes, null, "Add", args, null, null, copyBack, true);
                    // When copyBack[0] is still true after the call, args[0] is converted to
                    // TreeNode and written back to Item._TreeObject.
                    if (copyBack[0])
                    {
                        Item._TreeObject = (TreeNode)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(args[0]), typeof(TreeNode));
                    }
                }
                List.Add(Item);
                return Item;
            }

            public void Remove(CSendToBehaviour Item)
            {
                // The node leaves the view first, then the behaviour leaves the list. A behaviour
                // with no node is only removed from the list.
                if (Item._TreeObject != null)
                {
                    Item._TreeObject.Remove();
                }
                List.Remove(Item);
            }
            public CSendToBehaviour this[int Index]
            {
                get
                {
                    return (CSendToBehaviour)List[Index];
                }
                set
                {
                    List[Index] = value;
                }
            }

        }

        /// <summary>
        /// One recipient entry of a behaviour, holding a name, a directory path and a type string.
        /// </summary>
        public class CSendToItem
        {
            private string m_Name;
            private string m_Path;
            private string m_Type;
            public CSentToItems Parent;

            public System.Windows.Forms.TreeNode _TreeObject;

            public void Remove()
            {
                // Delegates to the owning collection, so Parent must already be set.
                Parent.Remove(this);
            }

            public CSendToItem()
            {
            }

            /// <summary>
            /// The stored name depends on Type. Originator, xmlfield, datafield and destq keep Name
            /// as given. User, group and organizationalunit keep Name only if it begins with a
            /// known domain's name; otherwise it is prefixed with GetNetBiosNameFromDNS(Path,
            /// K2Context). Any other type leaves the name null. Path and Type are stored unchanged
            /// for every type.
            /// </summary>
            public CSendToItem(string Name, string Path, string Type, DSHelper.K2Context K2Context = DSHelper.K2Context.Studio)
            {

                switch (Type)
                {
                    case "originator":
                    case "xmlfield":
                    case "datafield":
                    case "destq":
                        {
                            m_Name = Name;
                            break;
                        }

                    case "user":
                    case "group":
                    case "organizationalunit":
                        {
                            // A new helper, set to the caller's running context, supplies the
                            // domain list. This happens once per item, unlike the overload that
                            // takes a shared helper.
                            DSHelper oDSH = new DSHelper(DSHelper.DSHelperNewOptionsEnum.None);
                            oDSH.K2RunningContext = K2Context;
                            bool isME = false;
                            foreach (Domain domain in oDSH.DomainHolder)
                            {
                                if (Name.ToLower().StartsWith(domain.Name.ToLower().Trim()))
                                {
                                    isME = true;
                                }
                            }
                            if (isME == true)
                            {
                                m_Name = Name;
                            }
                            else
                            {
                                m_Name = oDSH.GetNetBiosNameFromDNS(Path, K2Context) + Name;
                            }
                            break;
                        }
                }

                m_Path = Path;
                m_Type = Type;
            }

            /// <summary>
            /// Applies the same naming rules as the other constructor but uses a helper from the
            /// caller, so many items can share one domain list. The helper's K2RunningContext is
            /// left as the caller set it, while K2Context is still passed to GetNetBiosNameFromDNS.
            /// </summary>
            public CSendToItem(ref DSHelper oDSH, string Name, string Path, string Type, DSHelper.K2Context K2Context = DSHelper.K2Context.Studio)
            {

                switch (Type)
                {
                    case "originator":
                    case "xmlfield":
                    case "datafield":
                    case "destq":
                        {
                            m_Name = Name;
                            break;
                        }

                    case "user":
                    case "group":
                    case "organizationalunit":
                        {
                            bool isME = false;
                            foreach (Domain domain in oDSH.DomainHolder)
                            {
                                if (Name.ToLower().StartsWith(domain.Name.ToLower().Trim()))
                                {
                                    isME = true;
                                }
                            }
                            if (isME == true)
                            {
                                m_Name = Name;
                            }
                            else
                            {
                                m_Name = oDSH.GetNetBiosNameFromDNS(Path, K2Context) + Name;
                            }
                            break;
                        }
                }

                m_Path = Path;
                m_Type = Type;
            }

            public string Name
            {
                get
                {
                    return m_Name;
                }
                set
                {
                    if (value.IndexOf("\\") > 0)
                    {
                        m_Name = value;
                    }
                    else
                    {
                        m_Name = value;
                    }
                }
            }

            public string Path
            {
                get
                {
                    return m_Path;
                }
                set
                {
                    m_Path = value;
                }
            }

            public string Type
            {
                get
                {
                    return m_Type;
                }
                set
                {
                    m_Type = value;
                }
            }

            /// <summary>
            /// Builds an LDAP path for the item's domain; types outside the two groups below return
            /// null.
            /// </summary>
            public string domainDNS
            {
                get
                {
                    string rPath = null;
                    switch (Type)
                    {
                        case "originator":
                        case "xmlfield":
                        case "datafield":
                        case "destq":
                            {
                                string netBIOSName = "";
                                DSHelper adH = new DSHelper(DSHelper.DSHelperNewOptionsEnum.None);
                                if (Name.IndexOf("\\") > 0)
                                {
                                    netBIOSName = adH.GetDNSNameFromNetBios(Name.Substring(0, Name.IndexOf("\\")));
                                    rPath = "LDAP://" + netBIOSName;
                                }
                                else
                                {
                                    rPath = "LDAP://" + adH.GetDefaultLDAPDomain();
                                }

                                break;
                            }

                        case "user":
                        case "group":
                        case "organizationalunit":
                            {
                                string dcName = "";
                                DSHelper oDSH = new DSHelper(DSHelper.DSHelperNewOptionsEnum.None);
                                // User, group and organizationalunit derive the path from the
                                // stored Path through the static GetDCName; the oDSH instance
                                // above is not used for this.
                                dcName = DSHelper.GetDCName(m_Path);
                                rPath = "LDAP://" + dcName;
                                break;
                            }
                    }
                    return rPath;
                }
            }


        }

    }
}
