/*
 * Keeps an ordered collection of send-to items and, when the owning CSendToBehaviour has a tree
 * node, shows each item as a child node grouped by kind. Add skips any item whose Name and Type
 * match a stored one. Otherwise it files the item under its Name key in one of eight SortedLists
 * chosen by lowercased Type. GetMyPlace then turns those lists into a child index: originators
 * first, then organizational units, groups, users, destq, datafield, xmlfield and unknown kinds,
 * each in SortedList key order. The same index places the item in the inner list. Remove takes the
 * item out of all three places, while ClearColls empties only the sorted lists.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;


namespace ADUM.InternalSharedClasses
{
    public class CSentToItems : CollectionBase
    {
        /// <summary>
        /// Owner whose _TreeObject, when set, receives the child nodes. Add reads it without a null
        /// check, so it must be assigned before the first Add.
        /// </summary>
        public CSendToBehaviour Parent;
        /// <summary>
        /// Each per-kind list maps item Name to item. Add fills these lists only when the parent
        /// has a tree node, and their counts and key indexes are what GetMyPlace turns into a
        /// position.
        /// </summary>
        public SortedList oSL_Orig;
        public SortedList oSL_OU;
        public SortedList oSL_Group;
        public SortedList oSL_User;
        public SortedList oSL_DestQ;
        public SortedList oSL_DataField;
        public SortedList oSL_XmlField;
        public SortedList oSL_Unknown;

        public CSentToItems()
        {
            this.oSL_Orig = new SortedList();
            this.oSL_OU = new SortedList();
            this.oSL_Group = new SortedList();
            this.oSL_User = new SortedList();
            this.oSL_DestQ = new SortedList();
            this.oSL_DataField = new SortedList();
            this.oSL_XmlField = new SortedList();
            this.oSL_Unknown = new SortedList();
        }

        /// <summary>
        /// Linear scan that returns the first stored item whose Name and Type both equal the given
        /// item's, or null when there is none.
        /// </summary>
        private CSendToItem Find(CSendToItem Item)
        {
            IEnumerator enumerator = default(IEnumerator);
            try
            {
                enumerator = this.List.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    CSendToItem m = (CSendToItem)enumerator.Current;
                    // CompareString with false does a binary, case-sensitive comparison, so "User"
                    // and "user" are different Types here. The non-short-circuit & evaluates both
                    // tests.
                    if (Operators.CompareString(m.Name, Item.Name, false) == 0 & Operators.CompareString(m.Type, Item.Type, false) == 0)
                    {
                        return m;
                    }
                }
            }
            finally
            {
                if (enumerator is IDisposable)
                {
                    ((IDisposable)enumerator).Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// The index is the sum of the counts of every kind that sorts before this item's kind,
        /// plus this item's own key index in its kind's list. For example, 2 originators, 3 OUs and
        /// a group whose key is second in oSL_Group give 2 + 3 + 1 = 6. The item must already be in
        /// its list, or IndexOfKey yields -1.
        /// </summary>
        private int GetMyPlace(CSendToItem Item)
        {
            // Lowercasing lets the mixed-case Type match the lowercase labels in GetThisKind.
            myNodeSortType ItemType = this.GetThisKind(Item.Type.ToLower());
            int intPlace = 0;
            switch (ItemType)
            {
                case myNodeSortType.originator:
                    // checked makes an overflowing sum throw OverflowException instead of
                    // wrapping. Add's try block catches it.
                    intPlace = checked(intPlace + this.oSL_Orig.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.organizationalunit:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.group:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.user:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.Count);
                    intPlace = checked(intPlace + this.oSL_User.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.destq:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.Count);
                    intPlace = checked(intPlace + this.oSL_User.Count);
                    intPlace = checked(intPlace + this.oSL_DestQ.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.datafield:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.Count);
                    intPlace = checked(intPlace + this.oSL_User.Count);
                    intPlace = checked(intPlace + this.oSL_DestQ.Count);
                    intPlace = checked(intPlace + this.oSL_DataField.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.xmlfield:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.Count);
                    intPlace = checked(intPlace + this.oSL_User.Count);
                    intPlace = checked(intPlace + this.oSL_DestQ.Count);
                    intPlace = checked(intPlace + this.oSL_DataField.Count);
                    intPlace = checked(intPlace + this.oSL_XmlField.IndexOfKey(Item.Name));
                    break;
                case myNodeSortType.unknown:
                    intPlace = checked(intPlace + this.oSL_Orig.Count);
                    intPlace = checked(intPlace + this.oSL_OU.Count);
                    intPlace = checked(intPlace + this.oSL_Group.Count);
                    intPlace = checked(intPlace + this.oSL_User.Count);
                    intPlace = checked(intPlace + this.oSL_DestQ.Count);
                    intPlace = checked(intPlace + this.oSL_DataField.Count);
                    intPlace = checked(intPlace + this.oSL_XmlField.Count);
                    intPlace = checked(intPlace + this.oSL_Unknown.IndexOfKey(Item.Name));
                    break;
            }
            return intPlace;
        }

        /// <summary>
        /// Returns the already stored matching item when one exists. Otherwise it returns the item
        /// passed in, after setting its Parent and, if a tree exists, giving it a node.
        /// </summary>
        public CSendToItem Add(CSendToItem Item)
        {
            int Index = 0;
            CSendToItem X = this.Find(Item);
            if (X == null)
            {
                Item.Parent = this;
                // Without a parent tree node, the item gets no node and goes into no sorted list.
                // Index then stays 0, so the item goes to the front of the inner list.
                if (this.Parent._TreeObject != null)
                {
                    TreeNode oTreeNode = new TreeNode(Item.Name);
                    int ImageIndex = 0;
                    int ImageIndex1 = 0;
                    string modopLower = Item.Type.ToLower();
                    switch (modopLower)
                    {
                        case "user":
                            // ImageIndex1 is always 0, so users get image 0.
                            ImageIndex = ImageIndex1;
                            // SortedList.Add throws on a duplicate Name key within the same kind,
                            // and nothing in this method catches it.
                            this.oSL_User.Add(Item.Name, Item);
                            break;
                        case "group":
                            ImageIndex = 1;
                            this.oSL_Group.Add(Item.Name, Item);
                            break;
                        case "organizationalunit":
                            ImageIndex = 2;
                            this.oSL_OU.Add(Item.Name, Item);
                            break;
                        case "destq":
                            ImageIndex = 6;
                            this.oSL_DestQ.Add(Item.Name, Item);
                            break;
                        case "datafield":
                            ImageIndex = 7;
                            this.oSL_DataField.Add(Item.Name, Item);
                            break;
                        case "xmlfield":
                            ImageIndex = 8;
                            this.oSL_XmlField.Add(Item.Name, Item);
                            break;
                        case "originator":
                            ImageIndex = 9;
                            this.oSL_Orig.Add(Item.Name, Item);
                            break;
                        default:
                            // Unknown kinds get an index equal to the image count, one past the
                            // last image in the list.
                            ImageIndex = this.Parent._TreeObject.TreeView.ImageList.Images.Count;
                            this.oSL_Unknown.Add(Item.Name, Item);
                            break;
                    }
                    oTreeNode.ImageIndex = ImageIndex;
                    oTreeNode.SelectedImageIndex = ImageIndex;
                    Item._TreeObject = oTreeNode;
                    oTreeNode.Tag = Item;
                    // GetMyPlace runs after the item is filed above, so its key index is valid. If
                    // GetMyPlace or Insert throws, the node is appended at the end instead.
                    try
                    {
                        Index = this.GetMyPlace(Item);
                        this.Parent._TreeObject.Nodes.Insert(Index, Item._TreeObject);
                    }
                    catch (Exception ex)
                    {
                        // The exception is recorded in the Visual Basic error state, then cleared,
                        // and otherwise swallowed.
                        ProjectData.SetProjectError(ex);
                        this.Parent._TreeObject.Nodes.Add(Item._TreeObject);
                        ProjectData.ClearProjectError();
                    }
                }
                // The tree position is reused so the inner list follows the tree's order. If Index
                // exceeds the list's Count, Insert throws and the item is appended instead.
                try
                {
                    this.List.Insert(Index, Item);
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    this.List.Add(Item);
                    ProjectData.ClearProjectError();
                }
                return Item;
            }
            else
            {
                return X;
            }
        }

        /// <summary>
        /// Kinds in the order their groups appear under the parent node, which is the order
        /// GetMyPlace adds up counts.
        /// </summary>
        private enum myNodeSortType
        {
            originator = 0,
            organizationalunit = 1,
            group = 2,
            user = 3,
            destq = 4,
            datafield = 5,
            xmlfield = 6,
            unknown = 7
        }
        /// <summary>
        /// Expects an already lowercased type string. Any value not listed, including other
        /// casings, maps to unknown.
        /// </summary>
        private myNodeSortType GetThisKind(string ThisKind)
        {
            string modopLower = ThisKind;
            switch (modopLower)
            {
                case "originator":
                    return myNodeSortType.originator;
                case "organizationalunit":
                    return myNodeSortType.organizationalunit;
                case "group":
                    return myNodeSortType.group;
                case "user":
                    return myNodeSortType.user;
                case "destq":
                    return myNodeSortType.destq;
                case "datafield":
                    return myNodeSortType.datafield;
                case "xmlfield":
                    return myNodeSortType.xmlfield;
                default:
                    return myNodeSortType.unknown;
            }
        }

        /// <summary>
        /// Only the sorted lists are emptied; the inner list and the tree nodes stay. GetMyPlace
        /// then counts only items added after the clear.
        /// </summary>
        public void ClearColls()
        {
            this.oSL_Orig.Clear();
            this.oSL_OU.Clear();
            this.oSL_Group.Clear();
            this.oSL_User.Clear();
            this.oSL_DestQ.Clear();
            this.oSL_DataField.Clear();
            this.oSL_XmlField.Clear();
            this.oSL_Unknown.Clear();
        }

        /// <summary>
        /// The tree node is detached first, then the item leaves the inner list, then its Name key
        /// leaves the sorted list for its kind.
        /// </summary>
        public void Remove(CSendToItem Item)
        {
            if (Item._TreeObject != null)
            {
                Item._TreeObject.Remove();
            }
            this.List.Remove(Item);
            // Lowercased for the same reason as in GetMyPlace, so the item is looked up in the
            // list Add filed it in.
            string modopLower = Item.Type.ToLower();
            switch (this.GetThisKind(modopLower))
            {
                case myNodeSortType.originator:
                    // The item may be missing from its sorted list, for example when no tree
                    // existed at add time or after ClearColls. Remove then does nothing.
                    this.oSL_Orig.Remove(Item.Name);
                    break;
                case myNodeSortType.organizationalunit:
                    this.oSL_OU.Remove(Item.Name);
                    break;
                case myNodeSortType.group:
                    this.oSL_Group.Remove(Item.Name);
                    break;
                case myNodeSortType.user:
                    this.oSL_User.Remove(Item.Name);
                    break;
                case myNodeSortType.destq:
                    this.oSL_DestQ.Remove(Item.Name);
                    break;
                case myNodeSortType.datafield:
                    this.oSL_DataField.Remove(Item.Name);
                    break;
                case myNodeSortType.xmlfield:
                    this.oSL_XmlField.Remove(Item.Name);
                    break;
                case myNodeSortType.unknown:
                    this.oSL_Unknown.Remove(Item.Name);
                    break;
            }
        }
    }
}
