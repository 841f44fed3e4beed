/*
 * Defines record classes that the service object model binds to three named external structures,
 * BOR_TREE, ERROR_SET and OBJECTTYPE_INFO, plus a typed collection for each. Every public property
 * carries a ServiceObjectModelProperty attribute that pairs it with an external field name, all
 * marked Flat, and the private field behind it simply holds the value. Each collection wraps the
 * base class's InnerList with a casting indexer and reports its element type through an override
 * of GetElementType. The tree collection also offers GetChildrenByID, which filters nodes by their
 * Parent link to return one level of a tree.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
    //--> Class for BOR_TREE
    [ServiceObjectModelObject("BOR_TREE")]
    public class TreeStructure : ServiceObjectModelStructure
    {
        /// <summary>
        /// The numeric tree fields are unsigned, so they start at 0 and can never hold a negative
        /// value; the string fields start as null until set.
        /// </summary>
        private uint _ID;
        private string _Type;
        private string _Name;
        private uint _Level;
        /// <summary>
        /// Parent, Child and Next hold the IDs of other nodes; among the code here only Parent is
        /// ever read, by collectionTreeStructure.GetChildrenByID.
        /// </summary>
        private uint _Parent;
        private uint _Child;
        private uint _Next;
        /// <summary>
        /// Expandable and all the Filter fields are strings, not bools, so whatever text the
        /// external field carries is kept as it is.
        /// </summary>
        private string _Expandable;
        private string _ObjectID;
        private string _ObjectName;
        private string _Text;
        private string _FilterObjectTypes;
        private string _FilterImplemented;
        private string _FilterReleased;
        private string _FilterObsolet;
        private string _FilterBusObject;
        private string _FilterGeneric;

        /// <summary>
        /// Leaves every field at its default, so a node built here and never filled has ID 0,
        /// Parent 0 and null strings, and GetChildrenByID(0) would count it as a child.
        /// </summary>
        public TreeStructure()
        {
        }

        /// <summary>
        /// The attribute string is the external field name for the property; the C# property name
        /// is set separately and need not match it.
        /// </summary>
        [ServiceObjectModelProperty("ID", ServiceObjectModelTypes.Flat)]
        public uint ID
        {
            get {return _ID;}
            set {_ID = value;}
        }
        [ServiceObjectModelProperty("TYPE", ServiceObjectModelTypes.Flat)]
        public string Type
        {
            get {return _Type;}
            set {_Type = value;}
        }
        [ServiceObjectModelProperty("NAME", ServiceObjectModelTypes.Flat)]
        public string Name
        {
            get {return _Name;}
            set {_Name = value;}
        }
        /// <summary>
        /// Level is stored, but GetChildrenByID relies on Parent alone, so a node's Level is never
        /// checked against its parent's.
        /// </summary>
        [ServiceObjectModelProperty("LEVEL", ServiceObjectModelTypes.Flat)]
        public uint Level
        {
            get {return _Level;}
            set {_Level = value;}
        }
        [ServiceObjectModelProperty("PARENT", ServiceObjectModelTypes.Flat)]
        public uint Parent
        {
            get {return _Parent;}
            set {_Parent = value;}
        }
        [ServiceObjectModelProperty("CHILD", ServiceObjectModelTypes.Flat)]
        public uint Child
        {
            get {return _Child;}
            set {_Child = value;}
        }
        /// <summary>
        /// Next is only held here; nothing in these classes follows it to walk sibling nodes.
        /// </summary>
        [ServiceObjectModelProperty("NEXT", ServiceObjectModelTypes.Flat)]
        public uint Next
        {
            get {return _Next;}
            set {_Next = value;}
        }
        [ServiceObjectModelProperty("EXPANDABLE", ServiceObjectModelTypes.Flat)]
        public string Expandable
        {
            get {return _Expandable;}
            set {_Expandable = value;}
        }
        /// <summary>
        /// The attribute names INT_ID while the property is called ObjectID, so the external name
        /// and the C# name differ for this property and for the properties that follow.
        /// </summary>
        [ServiceObjectModelProperty("INT_ID", ServiceObjectModelTypes.Flat)]
        public string ObjectID
        {
            get {return _ObjectID;}
            set {_ObjectID = value;}
        }
        [ServiceObjectModelProperty("EXT_NAME", ServiceObjectModelTypes.Flat)]
        public string ObjectName
        {
            get {return _ObjectName;}
            set {_ObjectName = value;}
        }
        [ServiceObjectModelProperty("SHORT_TEXT", ServiceObjectModelTypes.Flat)]
        public string Text
        {
            get {return _Text;}
            set {_Text = value;}
        }
        /// <summary>
        /// The Filter properties each bind to an IS_ field; FilterObjectTypes and IS_MODELLD are
        /// paired only by this attribute string.
        /// </summary>
        [ServiceObjectModelProperty("IS_MODELLD", ServiceObjectModelTypes.Flat)]
        public string FilterObjectTypes
        {
            get {return _FilterObjectTypes;}
            set {_FilterObjectTypes = value;}
        }
        [ServiceObjectModelProperty("IS_IMPLEM", ServiceObjectModelTypes.Flat)]
        public string FilterImplemented
        {
            get {return _FilterImplemented;}
            set {_FilterImplemented = value;}
        }
        [ServiceObjectModelProperty("IS_RELEASD", ServiceObjectModelTypes.Flat)]
        public string FilterReleased
        {
            get {return _FilterReleased;}
            set {_FilterReleased = value;}
        }
        /// <summary>
        /// FilterObsolet is bound to IS_OBSOLET; the property name is spelled differently from the
        /// field name.
        /// </summary>
        [ServiceObjectModelProperty("IS_OBSOLET", ServiceObjectModelTypes.Flat)]
        public string FilterObsolet
        {
            get {return _FilterObsolet;}
            set {_FilterObsolet = value;}
        }
        [ServiceObjectModelProperty("IS_BUSOBJ", ServiceObjectModelTypes.Flat)]
        public string FilterBusObject
        {
            get {return _FilterBusObject;}
            set {_FilterBusObject = value;}
        }
        [ServiceObjectModelProperty("IS_GEN", ServiceObjectModelTypes.Flat)]
        public string FilterGeneric
        {
            get {return _FilterGeneric;}
            set {_FilterGeneric = value;}
        }
    }

    /// <summary>
    /// Typed collection of tree nodes; the base class's InnerList holds the items, and this class
    /// adds typed access and the children lookup.
    /// </summary>
    public class collectionTreeStructure : ServiceObjectModelCollection
    {
        /// <summary>
        /// Nothing to set up; items are added through the base collection.
        /// </summary>
        public collectionTreeStructure()
        {
        }

        /// <summary>
        /// The getter casts the stored item, so an item that isn't a TreeStructure throws
        /// InvalidCastException on read, while a null item comes back as null; the setter replaces
        /// the slot at index in place.
        /// </summary>
        public TreeStructure this[int index]
        {
            get {return (TreeStructure) this.InnerList[index];}
            set {this.InnerList[index] = value;}
        }

        /// <summary>
        /// Overrides the base member so that code holding only a ServiceObjectModelCollection can
        /// learn that the items are TreeStructure; it has to agree with the cast in the indexer.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(TreeStructure);
        }

        //--> Method for returning all children of a specified parent
        public collectionTreeStructure GetChildrenByID(int ID)
        {
            // Builds a fresh collection for the result, so the collection being searched is left
            // unchanged, and an empty collection or a search with no match returns an empty
            // collection, not null.
            collectionTreeStructure tsc = new collectionTreeStructure();

            // Scans every node in enumeration order, so matches keep their original order; only
            // direct children are found, not grandchildren.
            foreach (TreeStructure ts in this)
            {
                // Parent is uint and ID is int, so C# compares both as long: a negative ID matches
                // nothing, and ID 0 also matches any node whose Parent was never set. Example: for
                // nodes with Parent 0, 1, 1 and 2, GetChildrenByID(1) returns the two nodes with
                // Parent 1.
                if (ts.Parent == ID) tsc.Add(ts);
            }

            return (tsc);
        }

    }

    //--> Class for ERROR_SET
    [ServiceObjectModelObject("ERROR_SET")]
    public class ErrorStructure : ServiceObjectModelStructure
    {
        /// <summary>
        /// Error record fields; MessageNumber is the only numeric one and starts at 0, and the rest
        /// start as null.
        /// </summary>
        private string _ObjectID;
        private string _ObjectType;
        private string _MessageID;
        private string _MessageType;
        private uint _MessageNumber;
        /// <summary>
        /// The four message variables are kept as separate fields, one for each of MSGVAR1 to
        /// MSGVAR4, not as an array.
        /// </summary>
        private string _MessageVariable1;
        private string _MessageVariable2;
        private string _MessageVariable3;
        private string _MessageVariable4;
        private string _ErrorClass;

        /// <summary>
        /// Leaves all fields at their defaults until the properties are set.
        /// </summary>
        public ErrorStructure()
        {
        }

        /// <summary>
        /// As in the tree node, the attribute gives the external name, for example MessageID pairs
        /// with MSGID and MessageNumber with MSGNUMBER.
        /// </summary>
        [ServiceObjectModelProperty("OBJECTID", ServiceObjectModelTypes.Flat)]
        public string ObjectID
        {
            get {return _ObjectID;}
            set {_ObjectID = value;}
        }
        [ServiceObjectModelProperty("OBJECTTYPE", ServiceObjectModelTypes.Flat)]
        public string ObjectType
        {
            get {return _ObjectType;}
            set {_ObjectType = value;}
        }
        [ServiceObjectModelProperty("MSGID", ServiceObjectModelTypes.Flat)]
        public string MessageID
        {
            get {return _MessageID;}
            set {_MessageID = value;}
        }
        [ServiceObjectModelProperty("MSGTYPE", ServiceObjectModelTypes.Flat)]
        public string MessageType
        {
            get {return _MessageType;}
            set {_MessageType = value;}
        }
        /// <summary>
        /// Unsigned, so a negative message number can't be stored, and an unset record reports 0.
        /// </summary>
        [ServiceObjectModelProperty("MSGNUMBER", ServiceObjectModelTypes.Flat)]
        public uint MessageNumber
        {
            get {return _MessageNumber;}
            set {_MessageNumber = value;}
        }
        [ServiceObjectModelProperty("MSGVAR1", ServiceObjectModelTypes.Flat)]
        public string MessageVariable1
        {
            get {return _MessageVariable1;}
            set {_MessageVariable1 = value;}
        }
        [ServiceObjectModelProperty("MSGVAR2", ServiceObjectModelTypes.Flat)]
        public string MessageVariable2
        {
            get {return _MessageVariable2;}
            set {_MessageVariable2 = value;}
        }
        [ServiceObjectModelProperty("MSGVAR3", ServiceObjectModelTypes.Flat)]
        public string MessageVariable3
        {
            get {return _MessageVariable3;}
            set {_MessageVariable3 = value;}
        }
        [ServiceObjectModelProperty("MSGVAR4", ServiceObjectModelTypes.Flat)]
        public string MessageVariable4
        {
            get {return _MessageVariable4;}
            set {_MessageVariable4 = value;}
        }
        /// <summary>
        /// ErrorClass is a plain string; nothing here checks or restricts its value.
        /// </summary>
        [ServiceObjectModelProperty("ERRORCLASS", ServiceObjectModelTypes.Flat)]
        public string ErrorClass
        {
            get {return _ErrorClass;}
            set {_ErrorClass = value;}
        }
    }

    /// <summary>
    /// Typed collection of error records, built like collectionTreeStructure but with no lookup
    /// method.
    /// </summary>
    public class collectionErrorStructure : ServiceObjectModelCollection
    {
        public collectionErrorStructure()
        {
        }

        /// <summary>
        /// Same casting indexer pattern: reading an item that isn't an ErrorStructure throws
        /// InvalidCastException, and a null item is returned as null.
        /// </summary>
        public ErrorStructure this[int index]
        {
            get {return (ErrorStructure) this.InnerList[index];}
            set {this.InnerList[index] = value;}
        }

        /// <summary>
        /// Reports ErrorStructure as the item type for code that sees only the base collection.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(ErrorStructure);
        }
    }

    //--> Class for OBJECTTYPE_INFO
    [ServiceObjectModelObject("OBJECTTYPE_INFO")]
    public class ObjectTypeInfo : ServiceObjectModelStructure
    {
        /// <summary>
        /// All fields but the four dates are strings; here the property names match the attribute
        /// names exactly.
        /// </summary>
        private string _OBJTYPE;
        private string _OBJTYPECLS;
        private string _PROGNAME;
        private string _LANGUAGE;
        private string _EDITELEM;
        private string _KEYWORD;
        private string _SHORTTEXT;
        private string _PARENT;
        private string _PARENTTEXT;
        private string _AGGREGTYPE;
        private string _AGGREGTEXT;
        private string _UDMENTID;
        private string _UDMENTTEXT;
        private string _CLASS_BO;
        private string _CLASS_ORG;
        private string _APPLIC;
        private string _DEFMETHOD;
        private string _DEFATTRIB;
        private string _DELEGTYPE;
        private string _DELEGTEXT;
        private string _GUIDELEG;
        private string _MODELONLY;
        /// <summary>
        /// The FST, LST, ACT and REL groups each pair a user with a date; FST, LST and ACT also
        /// have a time string, and FST, LST and REL end with a field suffixed REL.
        /// </summary>
        private string _FSTUSER;
        /// <summary>
        /// Each date is a DateTime while its matching time, here FSTTIME, is a separate string, so
        /// the date and time of one event are held apart; a date that is never set stays
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _FSTDATE;
        private string _FSTTIME;
        private string _FSTREL;
        private string _LSTUSER;
        private DateTime _LSTDATE;
        private string _LSTTIME;
        private string _LSTREL;
        private string _ACTUSER;
        private DateTime _ACTDATE;
        private string _ACTTIME;
        private string _OBSOLETE;
        private string _REL_USER;
        private DateTime _REL_DATE;
        private string _REL_REL;
        private string _DEVCLASS;

        /// <summary>
        /// Leaves every field at its default: strings null, dates DateTime.MinValue.
        /// </summary>
        public ObjectTypeInfo()
        {
        }

        /// <summary>
        /// Every property in this class is virtual, so a subclass can override a getter or setter,
        /// and a value set through the property might then never reach the private field.
        /// </summary>
        [ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string OBJTYPE
        {
            get {return _OBJTYPE;}
            set {_OBJTYPE = value;}
        }
        [ServiceObjectModelProperty("OBJTYPECLS", ServiceObjectModelTypes.Flat)]
        public virtual string OBJTYPECLS
        {
            get {return _OBJTYPECLS;}
            set {_OBJTYPECLS = value;}
        }
        [ServiceObjectModelProperty("PROGNAME", ServiceObjectModelTypes.Flat)]
        public virtual string PROGNAME
        {
            get {return _PROGNAME;}
            set {_PROGNAME = value;}
        }
        [ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
        public virtual string LANGUAGE
        {
            get {return _LANGUAGE;}
            set {_LANGUAGE = value;}
        }
        [ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
        public virtual string EDITELEM
        {
            get {return _EDITELEM;}
            set {_EDITELEM = value;}
        }
        [ServiceObjectModelProperty("KEYWORD", ServiceObjectModelTypes.Flat)]
        public virtual string KEYWORD
        {
            get {return _KEYWORD;}
            set {_KEYWORD = value;}
        }
        [ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string SHORTTEXT
        {
            get {return _SHORTTEXT;}
            set {_SHORTTEXT = value;}
        }
        [ServiceObjectModelProperty("PARENT", ServiceObjectModelTypes.Flat)]
        public virtual string PARENT
        {
            get {return _PARENT;}
            set {_PARENT = value;}
        }
        [ServiceObjectModelProperty("PARENTTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string PARENTTEXT
        {
            get {return _PARENTTEXT;}
            set {_PARENTTEXT = value;}
        }
        [ServiceObjectModelProperty("AGGREGTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string AGGREGTYPE
        {
            get {return _AGGREGTYPE;}
            set {_AGGREGTYPE = value;}
        }
        [ServiceObjectModelProperty("AGGREGTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string AGGREGTEXT
        {
            get {return _AGGREGTEXT;}
            set {_AGGREGTEXT = value;}
        }
        [ServiceObjectModelProperty("UDMENTID", ServiceObjectModelTypes.Flat)]
        public virtual string UDMENTID
        {
            get {return _UDMENTID;}
            set {_UDMENTID = value;}
        }
        [ServiceObjectModelProperty("UDMENTTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string UDMENTTEXT
        {
            get {return _UDMENTTEXT;}
            set {_UDMENTTEXT = value;}
        }
        [ServiceObjectModelProperty("CLASS_BO", ServiceObjectModelTypes.Flat)]
        public virtual string CLASS_BO
        {
            get {return _CLASS_BO;}
            set {_CLASS_BO = value;}
        }
        [ServiceObjectModelProperty("CLASS_ORG", ServiceObjectModelTypes.Flat)]
        public virtual string CLASS_ORG
        {
            get {return _CLASS_ORG;}
            set {_CLASS_ORG = value;}
        }
        [ServiceObjectModelProperty("APPLIC", ServiceObjectModelTypes.Flat)]
        public virtual string APPLIC
        {
            get {return _APPLIC;}
            set {_APPLIC = value;}
        }
        [ServiceObjectModelProperty("DEFMETHOD", ServiceObjectModelTypes.Flat)]
        public virtual string DEFMETHOD
        {
            get {return _DEFMETHOD;}
            set {_DEFMETHOD = value;}
        }
        [ServiceObjectModelProperty("DEFATTRIB", ServiceObjectModelTypes.Flat)]
        public virtual string DEFATTRIB
        {
            get {return _DEFATTRIB;}
            set {_DEFATTRIB = value;}
        }
        [ServiceObjectModelProperty("DELEGTYPE", ServiceObjectModelTypes.Flat)]
        public virtual string DELEGTYPE
        {
            get {return _DELEGTYPE;}
            set {_DELEGTYPE = value;}
        }
        [ServiceObjectModelProperty("DELEGTEXT", ServiceObjectModelTypes.Flat)]
        public virtual string DELEGTEXT
        {
            get {return _DELEGTEXT;}
            set {_DELEGTEXT = value;}
        }
        [ServiceObjectModelProperty("GUIDELEG", ServiceObjectModelTypes.Flat)]
        public virtual string GUIDELEG
        {
            get {return _GUIDELEG;}
            set {_GUIDELEG = value;}
        }
        [ServiceObjectModelProperty("MODELONLY", ServiceObjectModelTypes.Flat)]
        public virtual string MODELONLY
        {
            get {return _MODELONLY;}
            set {_MODELONLY = value;}
        }
        [ServiceObjectModelProperty("FSTUSER", ServiceObjectModelTypes.Flat)]
        public virtual string FSTUSER
        {
            get {return _FSTUSER;}
            set {_FSTUSER = value;}
        }
        /// <summary>
        /// A DateTime property, bound as Flat just like the string properties around it.
        /// </summary>
        [ServiceObjectModelProperty("FSTDATE", ServiceObjectModelTypes.Flat)]
        public virtual DateTime FSTDATE
        {
            get {return _FSTDATE;}
            set {_FSTDATE = value;}
        }
        [ServiceObjectModelProperty("FSTTIME", ServiceObjectModelTypes.Flat)]
        public virtual string FSTTIME
        {
            get {return _FSTTIME;}
            set {_FSTTIME = value;}
        }
        [ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
        public virtual string FSTREL
        {
            get {return _FSTREL;}
            set {_FSTREL = value;}
        }
        [ServiceObjectModelProperty("LSTUSER", ServiceObjectModelTypes.Flat)]
        public virtual string LSTUSER
        {
            get {return _LSTUSER;}
            set {_LSTUSER = value;}
        }
        [ServiceObjectModelProperty("LSTDATE", ServiceObjectModelTypes.Flat)]
        public virtual DateTime LSTDATE
        {
            get {return _LSTDATE;}
            set {_LSTDATE = value;}
        }
        [ServiceObjectModelProperty("LSTTIME", ServiceObjectModelTypes.Flat)]
        public virtual string LSTTIME
        {
            get {return _LSTTIME;}
            set {_LSTTIME = value;}
        }
        [ServiceObjectModelProperty("LSTREL", ServiceObjectModelTypes.Flat)]
        public virtual string LSTREL
        {
            get {return _LSTREL;}
            set {_LSTREL = value;}
        }
        [ServiceObjectModelProperty("ACTUSER", ServiceObjectModelTypes.Flat)]
        public virtual string ACTUSER
        {
            get {return _ACTUSER;}
            set {_ACTUSER = value;}
        }
        [ServiceObjectModelProperty("ACTDATE", ServiceObjectModelTypes.Flat)]
        public virtual DateTime ACTDATE
        {
            get {return _ACTDATE;}
            set {_ACTDATE = value;}
        }
        [ServiceObjectModelProperty("ACTTIME", ServiceObjectModelTypes.Flat)]
        public virtual string ACTTIME
        {
            get {return _ACTTIME;}
            set {_ACTTIME = value;}
        }
        [ServiceObjectModelProperty("OBSOLETE", ServiceObjectModelTypes.Flat)]
        public virtual string OBSOLETE
        {
            get {return _OBSOLETE;}
            set {_OBSOLETE = value;}
        }
        [ServiceObjectModelProperty("REL_USER", ServiceObjectModelTypes.Flat)]
        public virtual string REL_USER
        {
            get {return _REL_USER;}
            set {_REL_USER = value;}
        }
        /// <summary>
        /// REL_DATE is the only date in its group with no matching time field.
        /// </summary>
        [ServiceObjectModelProperty("REL_DATE", ServiceObjectModelTypes.Flat)]
        public virtual DateTime REL_DATE
        {
            get {return _REL_DATE;}
            set {_REL_DATE = value;}
        }
        [ServiceObjectModelProperty("REL_REL", ServiceObjectModelTypes.Flat)]
        public virtual string REL_REL
        {
            get {return _REL_REL;}
            set {_REL_REL = value;}
        }
        [ServiceObjectModelProperty("DEVCLASS", ServiceObjectModelTypes.Flat)]
        public virtual string DEVCLASS
        {
            get {return _DEVCLASS;}
            set {_DEVCLASS = value;}
        }
    }
    /// <summary>
    /// Carries the same OBJECTTYPE_INFO name as ObjectTypeInfo itself; the other two collections
    /// carry no object attribute.
    /// </summary>
    [ServiceObjectModelObject("OBJECTTYPE_INFO")]
    public class collectionObjectTypeInfo : ServiceObjectModelCollection
    {
        /// <summary>
        /// Nothing to set up; items are added through the base collection.
        /// </summary>
        public collectionObjectTypeInfo()
        {
        }

        /// <summary>
        /// A virtual indexer, so a subclass can change how items are read or stored; the cast
        /// accepts ObjectTypeInfo and any subclass of it, and throws InvalidCastException for
        /// anything else.
        /// </summary>
        public virtual ObjectTypeInfo this[int index]
        {
            get {return (ObjectTypeInfo) this.InnerList[index];}
            set {this.InnerList[index] = value;}
        }

        /// <summary>
        /// Returns ObjectTypeInfo even when the stored items are subclass instances, so callers
        /// learn only the base element type.
        /// </summary>
        public override Type GetElementType()
        {
            return typeof(ObjectTypeInfo);
        }
    }
}
