/*
 * Wraps two browsers, one for RFC function metadata and one for the business object repository,
 * behind calls that return plain results. Both browsers get the login ticket and optional remoting
 * connection given at construction, and each is built on first use and then reused. Repository
 * nodes arrive with "X" flag strings, which become booleans on ObjectNode, so callers can walk the
 * tree by passing a node back to GetChildrenBusinessObjectUnits. The tree and object type reads
 * fill collections passed by reference and return only part of what they fill.
 */
using System.Collections;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Core.Remoting.Security;
using System.Net.Sockets;
using System.Runtime.Remoting.Lifetime;
using System.Xml.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Runtime.Remoting;
using SourceCode.ServiceObjectModel.Core.Platform;

namespace SourceCode.ServiceObjectModel.Development.SDK
{
    public class Reflector
    {
        private string strLoginticket;
        private RemotingConnection internalRemotingConnection;

        /// <summary>
        /// The remoting connection stays null, and both browsers then receive null for it.
        /// </summary>
        public Reflector(string _strLoginticket)
        {
            this.strLoginticket = _strLoginticket;
        }

        public Reflector(RemotingConnection rc, string _strLoginticket)
        {
            this.strLoginticket = _strLoginticket;
            this.internalRemotingConnection = rc;
        }

        /// <summary>
        /// A flat view of one repository node. Its objectType and objectID together identify the
        /// node when its children are requested.
        /// </summary>
        public class ObjectNode
        {
            private string _objectType;
            private string _objectID;
            private string _objectName;
            private bool _isBusinessObject;
            private bool _isFolder;

            public string objectType { get { return _objectType; } set { _objectType = value; } }
            public string objectID { get { return _objectID; } set { _objectID = value; } }
            public string objectName { get { return _objectName; } set { _objectName = value; } }
            public bool isBusinessObject { get { return _isBusinessObject; } set { _isBusinessObject = value; } }
            public bool isFolder { get { return _isFolder; } set { _isFolder = value; } }
        }

        private RFCBrowser.RFCBrowser _RfcReflector;
        /// <summary>
        /// Built on first access from the ticket and connection fixed at construction, so one
        /// browser serves the whole lifetime of this Reflector.
        /// </summary>
        private RFCBrowser.RFCBrowser RfcReflector
        {
            get
            {
                if (_RfcReflector == null)
                {
                    _RfcReflector = new RFCBrowser.RFCBrowser(strLoginticket, internalRemotingConnection);
                }

                return _RfcReflector;
            }

        }

        private BusinessObjects.BusinessObjects _BORReflector;
        /// <summary>
        /// Created on first access, like RfcReflector, and reused by every repository call.
        /// </summary>
        private BusinessObjects.BusinessObjects BORReflector
        {
            get
            {
                if (_BORReflector == null)
                {
                    _BORReflector = new BusinessObjects.BusinessObjects(strLoginticket, internalRemotingConnection);
                }

                return _BORReflector;
            }

        }

        /// <summary>
        /// Returns whatever collection the browser writes into the out argument. The name, group
        /// and language filters pass through unchanged.
        /// </summary>
        public collectionFunc GetRFCFuntions(string name, string group, string language)
        {
            collectionFunc funcs = null;
            RfcReflector.getRFCFunctions(name, group, language, out funcs);
            return funcs;
        }

        public collectionParameter GetFunctionInterface(string name, string language)
        {
            collectionParameter parameters = null;
            // The third argument is always "X" here, so callers cannot vary it.
            RfcReflector.getFunctionInterface(name, language, "X", out parameters);
            return parameters;
        }

        public void GetStructureDefinition(string tableName, out int tableLength, out collectionFields fields)
        {
            // These defaults are overwritten by the browser's out arguments. The length and field
            // list are whatever the browser reports for tableName.
            fields = null;
            tableLength = 0;
            RfcReflector.getStructureDefinition(tableName, out tableLength, out fields);
        }

        public ObjectNode GetRootBusinessObjectUnit()
        {
            Node NODE = null;
            BORReflector.getRootBusinessObject(out NODE);
            // Only the flag value "X" maps to true, and a blank, null or any other string gives
            // false. For example, isFolder "X" with isBusinessObject " " yields a folder that is
            // not a business object.
            ObjectNode node = new ObjectNode()
            {
                objectID = NODE.objectKey,
                objectName = NODE.description,
                objectType = NODE.objectType,
                isBusinessObject = NODE.isBusinessObject == "X" ? true : false,
                isFolder = NODE.isFolder == "X" ? true : false
            };
            return node;
        }

        public ArrayList GetChildrenBusinessObjectUnits(ObjectNode root)
        {
            collectionChildren children = null; int cnt = 0;
            // The parent is identified by its type and key, so a node from
            // GetRootBusinessObjectUnit or from an earlier call here can be passed in.
            BORReflector.getChildrenBusinessObjects(root.objectType, root.objectID, out children, out cnt);
            // Children keep the order in which the browser returned them, and each is converted
            // with the same "X"-to-boolean rule as the root.
            ArrayList list = new ArrayList();
            foreach (Children item in children)
            {
                ObjectNode node = new ObjectNode();
                node.objectID = item.objectKey;
                node.objectName = item.description;
                node.objectType = item.objectType;
                node.isBusinessObject = item.isBusinessObject == "X" ? true : false;
                node.isFolder = item.isFolder == "X" ? true : false;
                list.Add(node);
            }

            return list;
        }

        public collectionRPYLBBT GetBORTree(bool CompFilter)
        {
            // filter for BORTree
            RPYLBBM Filter = new RPYLBBM();
            RPYLBBO Luw = new RPYLBBO();
            RPYLBBR WithStatical = new RPYLBBR();

            // output parameters
            collectionRPYLBBT BORTree = new collectionRPYLBBT();
            collectionRPYGSER Messages = new collectionRPYGSER();
            collectionRPYLBBI monikers = new collectionRPYLBBI();

            // Both of these options are always set. Only Filter.Comphier depends on CompFilter,
            // and WithStatical is sent with its default values.
            Luw.Allobjtyps = "X";
            Luw.WithIntf = "X";
            if (CompFilter)
            {
                // A true CompFilter sends "X", and false sends a single space rather than an empty
                // string.
                Filter.Comphier = "X";
            }
            else
            {
                Filter.Comphier = " ";
            }

            // call BAPI
            BORReflector.getBORTree(Filter, Luw, WithStatical, ref BORTree, ref Messages,
                                       ref monikers);
            // Callers receive the tree alone; the message and moniker collections are not exposed.
            return BORTree;
        }

        public BORObjectInformation GetBORObjecttype(string strObjTypeId, string strLanguage)
        {
            // This is set only through the out argument of the read call below.
            ObjectTypeInfo ObjectTypeInfo = null;

            collectionAttributes Attributes = new collectionAttributes();
            collectionKeyFields KeyFields = new collectionKeyFields();
            collectionMethodParameters MethodParameters = new collectionMethodParameters();
            collectionMethods Methods = new collectionMethods();
            collectionEventParameters EventParameters = new collectionEventParameters();
            collectionEvents Events = new collectionEvents();
            collectionFormattedDocumentation docField = new collectionFormattedDocumentation();
            collectionInterfaces Interfaces = new collectionInterfaces();
            collectionMethodExceptions Exceptions = new collectionMethodExceptions();
            collectionSapScriptDocumentation Documentation = new collectionSapScriptDocumentation();
            // call BAPI
            BORReflector.readBORObjecttype("R", "", strLanguage, strObjTypeId, " ",
                      "X", "X", " ", "X", "X",
                      out ObjectTypeInfo, ref  Attributes,
                      ref  EventParameters,
                      ref  Events,
                      ref  docField,
                      ref  Interfaces,
                      ref  KeyFields,
                      ref  Exceptions,
                      ref  MethodParameters,
                      ref  Methods,
                      ref  Documentation);

            // Only the type info, attributes, key fields, method parameters and methods are
            // copied. The events, event parameters, documentation, interfaces and exceptions
            // filled by the call stay local.
            BORObjectInformation boi = new BORObjectInformation();
            boi.ObjectTypeInfo = ObjectTypeInfo;
            boi.Attributes = Attributes;
            boi.KeyFields = KeyFields;
            boi.MethodParameters = MethodParameters;
            boi.Methods = Methods;
            return boi;
        }
    }
}
