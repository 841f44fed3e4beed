/*
 * Turns a set of remote functions into C# methods on a ServiceItem subclass. Attributes tag each
 * method with a remote function name and each parameter with a remote name, a kind (Flat,
 * Structure or TableStructure) and a direction. Every method builds an object array from its In
 * and InOut parameters in declaration order. It passes that array to ServiceObjectModelInvoke
 * together with this instance, its own C# method name and the base's communication information. It
 * then reads the returned array back by position into its Out and InOut parameters, again in
 * declaration order. BORObjectInformation only groups parts of one object-type read.
 */
using System;

using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;

using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects 
{
    /// <summary>
    /// The class is marked with a communication mode and declares no fields of its own, so all
    /// connection state lives in the ServiceItem base.
    /// </summary>
    [ServiceObjectModelCommunicationMode("RFC")]
    public class BusinessObjects : ServiceItem
    {
        /// <summary>
        /// The argument order is swapped on the way through: the login ticket comes first here but
        /// second in SetClientRemotingConnection. Because this runs in the constructor, the
        /// connection and ticket are set on the base before any method of the instance can issue a
        /// remote call.
        /// </summary>
        public BusinessObjects(String _loginticket, RemotingConnection rc)
        {
            this.SetClientRemotingConnection(rc,_loginticket);
        }
    
        #region method.SWO_TREE_GET_ROOT
        /// <summary>
        /// Has no In parameters, so the argument array sent below is empty, and the returned
        /// array's single used slot carries the ROOT structure.
        /// </summary>
        [ServiceObjectModelMethod("SWO_TREE_GET_ROOT")]
        public void getRootBusinessObject(
            [ServiceObjectModelMethodParameter(
                "ROOT", 
                ServiceObjectModelTypes.Structure, 
                InterfaceDirection.Out)]
            out Types.Node rootnode
        )
        {
            Object[] objServiceOjbectModelReturnParameters = null;;
            // An out parameter must hold a value on every normal return, so an empty Node is put
            // here first and then replaced by the returned one once the call completes.
            rootnode = new Types.Node();

            // The second argument repeats this method's C# name, not the SWO_TREE_GET_ROOT name
            // given in its attribute.
            objServiceOjbectModelReturnParameters = base.GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(
                this, 
                "getRootBusinessObject",
                base.GetCommunicationInformation(),
                new object[]{

                });

            // This is a direct cast. A null slot yields a null Node, and a slot of another type
            // throws InvalidCastException. An empty returned array throws
            // IndexOutOfRangeException, and a null array throws NullReferenceException.
            rootnode = (Types.Node)objServiceOjbectModelReturnParameters[0];
        }
        #endregion

        #region method.SWO_TREE_GET_CHILDREN
        /// <summary>
        /// Only OBJTYPE and OBJKEY travel to the server. The two Out parameters come back as slots
        /// 0 and 1, with the table first and the count second, matching their declaration order.
        /// </summary>
        [ServiceObjectModelMethod("SWO_TREE_GET_CHILDREN")]
        public void getChildrenBusinessObjects(
            [ServiceObjectModelMethodParameter(
                "OBJTYPE", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String objectType,
            [ServiceObjectModelMethodParameter(
                "OBJKEY", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String objectKey,
			[ServiceObjectModelMethodParameter(
                "CHILDREN", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.Out)]
            out Types.collectionChildren children,
			[ServiceObjectModelMethodParameter (
				"NUMBER_OF_CHILDREN",
				ServiceObjectModelTypes.Flat, 
				InterfaceDirection.Out)] 
			out System.Int32  childrenCounter
        )
        {
            Object[] objServiceOjbectModelReturnParameters = null;;
            // Both outs get defaults first because C# requires them to be assigned before a normal
            // return; the values read from the returned array overwrite them.
            children = new Types.collectionChildren();
            childrenCounter = 0;
            // The two strings are sent in declaration order. Node and Children both carry
            // properties with the same remote names, OBJTYPE and OBJKEY, so a node returned by one
            // call supplies the pair for the next.
            objServiceOjbectModelReturnParameters = base.GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(
                this, 
                "getChildrenBusinessObjects",
                base.GetCommunicationInformation(),
                new object[]{
                    objectType,
                    objectKey
                });

            // If slot 0 is null, the cast passes that null straight to the caller, so children may
            // be null on return rather than an empty collection.
            children = (Types.collectionChildren)objServiceOjbectModelReturnParameters[0];
            // The count arrives as an untyped object, and Convert.ToInt32 accepts any convertible
            // form. For example, 7 boxed as Int32 or the string "7" both give 7, and null gives 0.
            // A non-numeric string throws FormatException, and a value beyond Int32 range throws
            // OverflowException. The count is read on its own, apart from the size of children.
            childrenCounter = Convert.ToInt32(objServiceOjbectModelReturnParameters[1]);
       }
        #endregion
         
        #region method.RPY_BOR_TREE_INIT
        /// <summary>
        /// Every table is declared InOut and passed by ref; the returned array is read back in
        /// declaration order, so slots 0 to 2 replace the three tables the caller passed in.
        /// </summary>
        [ServiceObjectModelMethod("RPY_BOR_TREE_INIT")]
        public virtual void getBORTree(
            [ServiceObjectModelMethodParameter(
                "FILTER_MISCELLANEOUS", 
                ServiceObjectModelTypes.Structure, 
                InterfaceDirection.In)]
            Types.RPYLBBM FilterMiscellaneous,
            [ServiceObjectModelMethodParameter(
                "FILTER_OBJECT_TYPES", 
                ServiceObjectModelTypes.Structure, 
                InterfaceDirection.In)]
            Types.RPYLBBO FilterObjectTypes,
            [ServiceObjectModelMethodParameter(
                "FILTER_RELATIONSHIPS", 
                ServiceObjectModelTypes.Structure, 
                InterfaceDirection.In)]
            Types.RPYLBBR FilterRelationships, 
            [ServiceObjectModelMethodParameter(
                "BOR_TREE", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionRPYLBBT", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("RPYLBBT", IsNullable = false)]
            ref Types.collectionRPYLBBT BorTree, 
            [ServiceObjectModelMethodParameter(
                "ERROR_SET", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionRPYGSER", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("RPYGSER", IsNullable = false)]
            ref Types.collectionRPYGSER ErrorSet, 
            [ServiceObjectModelMethodParameter(
                "OBJECT_TYPE_ID_SET", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionRPYLBBI", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("RPYLBBI", IsNullable = false)]
            ref Types.collectionRPYLBBI ObjectTypeIdSet
        )
        {
            // The result is mapped back onto the ref tables; the method returns nothing of its own.
            Object[] objServiceOjbectModelReturnParameters = null;;

            // Six arguments go out: the three In filter structures, then the three InOut tables,
            // as declared. The filters are not read back, so result slots 0 to 2 line up with the
            // tables alone. Because the tables are ref, the caller's variables afterwards point at
            // whatever collections came back, which may be different instances from those sent.
            objServiceOjbectModelReturnParameters = base.GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(
                this, 
                "getBORTree",
                base.GetCommunicationInformation(),
                new object[]{
                    FilterMiscellaneous,
                    FilterObjectTypes,
                    FilterRelationships,
                    BorTree,
                    ErrorSet,
                    ObjectTypeIdSet
                });

            // Each cast throws InvalidCastException if its slot holds another type, and a null
            // slot sets the caller's variable to null.
            BorTree = (Types.collectionRPYLBBT)objServiceOjbectModelReturnParameters[0];
            ErrorSet = (Types.collectionRPYGSER)objServiceOjbectModelReturnParameters[1];
            ObjectTypeIdSet = (Types.collectionRPYLBBI)objServiceOjbectModelReturnParameters[2];
        }
        #endregion
        #region method.RPY_OBJECTTYPE_READ
        /// <summary>
        /// Twenty arguments go out: the ten In strings in declaration order, then the ten InOut
        /// tables. ObjectTypeInfo, being Out only, is not sent but comes back first. The method is
        /// virtual, so a subclass may replace the whole call.
        /// </summary>
        [ServiceObjectModelMethod("RPY_OBJECTTYPE_READ")]
        public virtual void readBORObjecttype(
            [ServiceObjectModelMethodParameter(
                "CICO_MODE", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String CicoMode,
            [ServiceObjectModelMethodParameter(
                "CICO_REQUEST_NO", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String CicoRequestNo,
            [ServiceObjectModelMethodParameter(
                "LANGUAGE", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String Language,
            [ServiceObjectModelMethodParameter(
                "OBJECTTYPE_ID", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String ObjectTypeId,
            [ServiceObjectModelMethodParameter(
                "WITH_EXCEPTIONS", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithExceptions,
            [ServiceObjectModelMethodParameter(
                "WITH_FORMATTED_DOCUMENTATION", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithFormattedDocumentation,
            [ServiceObjectModelMethodParameter(
                "WITH_PARAMETERS", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithParameters,
            [ServiceObjectModelMethodParameter(
                "WITH_SAPSCRIPT_DOCUMENTATION", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithSapScriptDocumentation,
            [ServiceObjectModelMethodParameter(
                "WITH_TEXTS", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithTexts,
            [ServiceObjectModelMethodParameter(
                "WITH_VERBS", 
                ServiceObjectModelTypes.Flat, 
                InterfaceDirection.In)]
            System.String WithVerbs,
            [ServiceObjectModelMethodParameter(
                "OBJECTTYPE_INFO", 
                ServiceObjectModelTypes.Structure, 
                InterfaceDirection.Out)]
            out Types.ObjectTypeInfo ObjectTypeInfo, 
			[ServiceObjectModelMethodParameter(
                "ATTRIBUTES", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionAttributes", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("Attributes", IsNullable = false)]
            ref Types.collectionAttributes Attributes, 
            [ServiceObjectModelMethodParameter(
                "EVENTPARAMS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionEventParameters", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("EventParameters", IsNullable = false)]
            ref Types.collectionEventParameters EventParameters, 
            [ServiceObjectModelMethodParameter(
                "EVENTS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionEvents", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("Events", IsNullable = false)]
            ref Types.collectionEvents Events, 
            [ServiceObjectModelMethodParameter(
                "FORMATTED_DOCUMENTATION", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionFormattedDocumentation", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("FormattedDocumentation", IsNullable = false)]
            ref Types.collectionFormattedDocumentation FormattedDocumentation, 
            [ServiceObjectModelMethodParameter(
                "INTERFACES", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionInterfaces", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("Interfaces", IsNullable = false)]
            ref Types.collectionInterfaces Interfaces, 
            [ServiceObjectModelMethodParameter(
                "KEYFIELDS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionKeyFields", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("KeyFields", IsNullable = false)]
            ref Types.collectionKeyFields KeyFields, 
            [ServiceObjectModelMethodParameter(
                "METHODEXCEPTIONS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionMethodExceptions", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("MethodExceptions", IsNullable = false)]
            ref Types.collectionMethodExceptions MethodExceptions, 
            [ServiceObjectModelMethodParameter(
                "METHODPARAMS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionMethodParameters", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("MethodParameters", IsNullable = false)]
            ref Types.collectionMethodParameters MethodParameters, 
            [ServiceObjectModelMethodParameter(
                "METHODS", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionMethods", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("Methods", IsNullable = false)]
            ref Types.collectionMethods Methods, 
            [ServiceObjectModelMethodParameter(
                "SAPSCRIPT_DOCUMENTATION", 
                ServiceObjectModelTypes.TableStructure, 
                InterfaceDirection.InOut)]
            [System.Xml.Serialization.XmlArray("collectionSapScriptDocumentation", IsNullable = false)]
            [System.Xml.Serialization.XmlArrayItem("SapScriptDocumentation", IsNullable = false)]
            ref Types.collectionSapScriptDocumentation SapScriptDocumentation
        )
        {
			// Assigned before the call so that the out parameter has a value on every normal
			// return path; the structure read from slot 0 overwrites it.
			ObjectTypeInfo = new Types.ObjectTypeInfo();
            // The ten In strings are passed exactly as the caller gives them; nothing here checks,
            // trims or converts their values before the call.
            Object[] objServiceOjbectModelReturnParameters = base.GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(
                this, 
                "readBORObjecttype",
                base.GetCommunicationInformation(),
                new object[]{
                    CicoMode,
                    CicoRequestNo,
                    Language,
                    ObjectTypeId,
                    WithExceptions,
                    WithFormattedDocumentation,
                    WithParameters,
                    WithSapScriptDocumentation,
                    WithTexts,
                    WithVerbs,
                    Attributes,
                    EventParameters,
                    Events,
                    FormattedDocumentation,
                    Interfaces,
                    KeyFields,
                    MethodExceptions,
                    MethodParameters,
                    Methods,
                    SapScriptDocumentation
                });
			// Slot 0 holds the out structure; slots 1 to 10 hold the ref tables in declaration
			// order and replace the references the caller passed in.
			ObjectTypeInfo = (Types.ObjectTypeInfo)objServiceOjbectModelReturnParameters[0];
			// The assignments run one by one. If a slot is missing or of the wrong type, the
			// exception leaves the ref tables assigned before it already replaced, while the later
			// ones still hold what the caller passed in.
			Attributes = (Types.collectionAttributes)objServiceOjbectModelReturnParameters[1];
			EventParameters = (Types.collectionEventParameters)objServiceOjbectModelReturnParameters[2];
			Events = (Types.collectionEvents)objServiceOjbectModelReturnParameters[3];
			FormattedDocumentation = (Types.collectionFormattedDocumentation)objServiceOjbectModelReturnParameters[4];
			Interfaces = (Types.collectionInterfaces)objServiceOjbectModelReturnParameters[5];
			KeyFields = (Types.collectionKeyFields)objServiceOjbectModelReturnParameters[6];
			MethodExceptions = (Types.collectionMethodExceptions)objServiceOjbectModelReturnParameters[7];
			MethodParameters = (Types.collectionMethodParameters)objServiceOjbectModelReturnParameters[8];
			Methods = (Types.collectionMethods)objServiceOjbectModelReturnParameters[9];
			SapScriptDocumentation = (Types.collectionSapScriptDocumentation)objServiceOjbectModelReturnParameters[10];
        }
        #endregion
    }

    /// <summary>
    /// Groups the object-type structure and four of the tables that readBORObjecttype returns as
    /// plain public fields. It has no behavior, and any of its fields may be null until set.
    /// </summary>
    public class BORObjectInformation
    {
        public Types.ObjectTypeInfo ObjectTypeInfo;
        public Types.collectionMethods Methods;
        public Types.collectionAttributes Attributes;
        public Types.collectionKeyFields KeyFields;
        public Types.collectionMethodParameters MethodParameters;
    }

	/// <summary>
	/// The NamespaceDoc class is solely for the purpose
	/// of providing an XML documentation comment 
	/// for the namespace
	/// </summary>
	class NamespaceDoc 
	{
	}
}
