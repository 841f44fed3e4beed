/*
 * Builds and describes the runtime web service that form templates submit to. The constructor
 * joins the site URL with two relative service paths and fixes the qualified name (prefix and
 * namespace URI) used for every operation. CreateSchema uses that namespace to emit an XML Schema
 * of request and response elements for the service's operations. GetSoapAction uses the same
 * namespace to form SOAP action strings. Namespace is cleared on Dispose, so schema and action
 * building must happen before the object is disposed.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;

namespace SourceCode.Workflow.Design.InfoPath
{
	public class InfoPathWebService: IDisposable
	{
		#region Fields

		/// <summary>
		/// Set by Dispose and by the finalizer, so repeated Dispose calls do nothing after the
		/// first.
		/// </summary>
		private bool _isDisposed = false;
		private string _siteUrl = string.Empty;
		private string _serviceUrl = string.Empty;
		private string _viewFlowUrl = string.Empty;
		/// <summary>
		/// Starts as the empty name and is replaced in the constructor. It is nulled again by
		/// Dispose(bool).
		/// </summary>
		private XmlQualifiedName _namespace = XmlQualifiedName.Empty;
		#endregion // Fields

		#region Constructors

		/// <summary>
		/// RelativeUrl and ViewFlowRelativeUrl are instance fields with initializers, so they
		/// already hold their values when this body runs. Changing those fields later does not
		/// update ServiceUrl or ViewFlowUrl, because both are computed only here.
		/// </summary>
		internal InfoPathWebService(string siteUrl)
		{
			// The prefix is the qualified name's Name and the URI is its Namespace. CreateSchema
			// and GetSoapAction both read them back through the Namespace property.
			_namespace = new XmlQualifiedName("tns", "http://www.vendor.example/webservices/RuntimeServices");
			_siteUrl = siteUrl;
			_serviceUrl = Utilities.CombineWebPaths(siteUrl, RelativeUrl);
			_viewFlowUrl = Utilities.CombineWebPaths(siteUrl, ViewFlowRelativeUrl);
		}
		#endregion // Constructors

		#region Destructor

		~InfoPathWebService()
		{
			// Passes false because the finalizer runs on the GC thread. The override here does the
			// same work whichever flag it gets.
			Dispose(false);
			_isDisposed = true;
		}
		#endregion // Destructor

		#region Schema methods

		/// <summary>
		/// Each call builds a fresh, uncompiled schema whose Items hold one top-level element per
		/// operation request and response, in declaration order. It reads Namespace, so calling it
		/// after Dispose fails on the null name.
		/// </summary>
		internal XmlSchema CreateSchema(SolutionFormatVersions formatVersion)
		{
			// Instance the XmlSchema
			XmlSchema schema = new XmlSchema();
			// Qualified element form puts local child elements such as CanIConnectResult in the
			// target namespace, not in no namespace.
			schema.ElementFormDefault = XmlSchemaForm.Qualified;
			schema.TargetNamespace = this.Namespace.Namespace;
			// Registering the prefix lets serialised type references to the target namespace use
			// it.
			schema.Namespaces.Add(Namespace.Name, Namespace.Namespace);
	
			// Add the default namespaces (needed for WSDL References inside the schema)
			foreach(XmlQualifiedName ns in Utilities.DefaultWebServiceNamespaces)
			{
				// The SOAP 1.2 namespace is left out for formats older than STW2003. For example,
				// a value below that enum member skips only this one entry, and every other
				// default namespace is still added.
				if(ns.Equals(Utilities.Soap12Namespace) && (formatVersion < SolutionFormatVersions.STW2003))
					continue;

				schema.Namespaces.Add(ns.Name, ns.Namespace);
			}

			// Create the SubmitInfoPathData element
			XmlSchemaComplexType submitInfoPathDataCT = null;
			// Several sequence variables are declared null and assigned just below. Only their
			// assignment before the Particle link matters.
			XmlSchemaSequence submitInfoPathDataSeq = null;
			submitInfoPathDataCT = new XmlSchemaComplexType();
			submitInfoPathDataSeq = new XmlSchemaSequence();
			XmlSchemaElement submitInfoPathDataEl = new XmlSchemaElement();
			submitInfoPathDataEl.Name = "SubmitInfoPathData";
			submitInfoPathDataEl.SchemaType = submitInfoPathDataCT;
			submitInfoPathDataCT.Particle = submitInfoPathDataSeq;
			schema.Items.Add(submitInfoPathDataEl);
			// Place infoPathFormXml (we don't care about the type because this becomes xsd:any O_o)
			XmlSchemaElement infoPathFormXmlEl = new XmlSchemaElement();
			infoPathFormXmlEl.Name = "infoPathFormXml";
			// An element with no SchemaType and no SchemaTypeName takes the XSD anyType, so any
			// form XML may appear here. It is optional and appears at most once.
			infoPathFormXmlEl.MinOccurs = 0;
			infoPathFormXmlEl.MaxOccurs = 1;
			submitInfoPathDataSeq.Items.Add(infoPathFormXmlEl);

			// Create the SubmitInfoPathDataResponse element
			XmlSchemaComplexType submitInfoPathDataResponseCT = null;
			XmlSchemaSequence submitInfoPathDataResponseSeq = null;
			submitInfoPathDataResponseCT = new XmlSchemaComplexType();
			submitInfoPathDataResponseSeq = new XmlSchemaSequence();
			XmlSchemaElement submitInfoPathDataResponseEl = new XmlSchemaElement();
			submitInfoPathDataResponseEl.Name = "SubmitInfoPathDataResponse";
			submitInfoPathDataResponseEl.SchemaType = submitInfoPathDataResponseCT;
			// No Particle is set on this complex type, so the response element is declared with
			// empty content.
			schema.Items.Add(submitInfoPathDataResponseEl);

			// Create the CanIConnect element
			XmlSchemaComplexType canIConnectCT = new XmlSchemaComplexType();
			XmlSchemaElement canIConnectEl = new XmlSchemaElement();
			canIConnectEl.Name = "CanIConnect";
			// The empty complex type means the CanIConnect request carries no child elements.
			canIConnectEl.SchemaType = canIConnectCT;
			schema.Items.Add(canIConnectEl);

			// Create the CanIConnectResponse element
			XmlSchemaComplexType canIConnectResponseCT = new XmlSchemaComplexType();
			XmlSchemaSequence canIConnectResponseSeq = null;
			XmlSchemaElement canIConnectResponseEl = new XmlSchemaElement();
			canIConnectResponseEl.Name = "CanIConnectResponse";
			canIConnectResponseEl.SchemaType = canIConnectResponseCT;
			canIConnectResponseSeq = new XmlSchemaSequence();
			canIConnectResponseCT.Particle = canIConnectResponseSeq;
			schema.Items.Add(canIConnectResponseEl);
			XmlSchemaElement canIConnectResultEl = new XmlSchemaElement();
			canIConnectResultEl.Name = "CanIConnectResult";
			canIConnectResultEl.MinOccurs = 1;
			canIConnectResultEl.MaxOccurs = 1;
			// MinOccurs 1 makes the boolean result mandatory in a valid response, unlike the
			// optional WhoAmIResult string below.
			canIConnectResultEl.SchemaTypeName = new XmlQualifiedName("boolean", Common.XmlSchemaNamespaceUri);
			canIConnectResponseSeq.Items.Add(canIConnectResultEl);

			// Create the WhoAmI element
			XmlSchemaComplexType whoAmICT = new XmlSchemaComplexType();
			XmlSchemaElement whoAmIEl = new XmlSchemaElement();
			whoAmIEl.Name = "WhoAmI";
			whoAmIEl.SchemaType = whoAmICT;
			schema.Items.Add(whoAmIEl);

			// Create the WhoAmIResponse element
			XmlSchemaComplexType whoAmIResponseCT = new XmlSchemaComplexType();
			XmlSchemaSequence whoAmIResponseSeq = null;
			XmlSchemaElement whoAmIResponseEl = new XmlSchemaElement();
			whoAmIResponseEl.Name = "WhoAmIResponse";
			whoAmIResponseEl.SchemaType = whoAmIResponseCT;
			whoAmIResponseSeq = new XmlSchemaSequence();
			whoAmIResponseCT.Particle = whoAmIResponseSeq;
			schema.Items.Add(whoAmIResponseEl);
			XmlSchemaElement whoAmIResultEl = new XmlSchemaElement();
			whoAmIResultEl.Name = "WhoAmIResult";
			whoAmIResultEl.MinOccurs = 0;
			whoAmIResultEl.MaxOccurs = 1;
			whoAmIResultEl.SchemaTypeName = new XmlQualifiedName("string", Common.XmlSchemaNamespaceUri);
			whoAmIResponseSeq.Items.Add(whoAmIResultEl);

			// Create CanISubmit
			XmlSchemaComplexType CanISubmitCT = new XmlSchemaComplexType();
			XmlSchemaSequence CanISubmitSeq = null;
			XmlSchemaElement CanISubmitEl = new XmlSchemaElement();
			CanISubmitEl.Name = "CanISubmit";
			CanISubmitEl.SchemaType = CanISubmitCT;
			CanISubmitSeq = new XmlSchemaSequence();
			CanISubmitCT.Particle = CanISubmitSeq;
			schema.Items.Add(CanISubmitEl);
			// This child and worklistItemSerialNumber have no type, so both accept any content.
			// Each is optional, and the sequence fixes their order.
			XmlSchemaElement CanISubmitWorkflowConnectionString = new XmlSchemaElement();
			CanISubmitWorkflowConnectionString.Name = "workflowConnectionString";
			CanISubmitWorkflowConnectionString.MinOccurs = 0;
			CanISubmitWorkflowConnectionString.MaxOccurs = 1;
			CanISubmitSeq.Items.Add(CanISubmitWorkflowConnectionString);
			XmlSchemaElement submitWorklistItemSerialNumber = new XmlSchemaElement();
			submitWorklistItemSerialNumber.Name = "worklistItemSerialNumber";
			submitWorklistItemSerialNumber.MinOccurs = 0;
			submitWorklistItemSerialNumber.MaxOccurs = 1;
			CanISubmitSeq.Items.Add(submitWorklistItemSerialNumber);

			// Create CanISubmitResponse
			XmlSchemaComplexType CanISubmitResponseCT = new XmlSchemaComplexType();
			XmlSchemaSequence CanISubmitResponseSeq = null;
			XmlSchemaElement CanISubmitResponseEl = new XmlSchemaElement();
			CanISubmitResponseEl.Name = "CanISubmitResponse";
			CanISubmitResponseEl.SchemaType = CanISubmitResponseCT;
			CanISubmitResponseSeq = new XmlSchemaSequence();
			CanISubmitResponseCT.Particle = CanISubmitResponseSeq;
			schema.Items.Add(CanISubmitResponseEl);
			XmlSchemaElement CanISubmitResultEl = new XmlSchemaElement();
			CanISubmitResultEl.Name = "CanISubmitResult";
			CanISubmitResultEl.MinOccurs = 1;
			CanISubmitResultEl.MaxOccurs = 1;
			CanISubmitResultEl.SchemaTypeName = new XmlQualifiedName("boolean", Common.XmlSchemaNamespaceUri);
			CanISubmitResponseSeq.Items.Add(CanISubmitResultEl);

			// Create GetInfoPathTaskActons
			XmlSchemaComplexType getInfoPathTaskActionsCT = new XmlSchemaComplexType();
			XmlSchemaSequence getInfoPathTaskActionsSeq = null;
			XmlSchemaElement getInfoPathTaskActionsEl = new XmlSchemaElement();
			getInfoPathTaskActionsEl.Name = "GetInfoPathTaskActions";
			getInfoPathTaskActionsEl.SchemaType = getInfoPathTaskActionsCT;
			getInfoPathTaskActionsSeq = new XmlSchemaSequence();
			getInfoPathTaskActionsCT.Particle = getInfoPathTaskActionsSeq;
			schema.Items.Add(getInfoPathTaskActionsEl);
			// This repeats the two optional, untyped children of the CanISubmit request under the
			// same names and in the same order.
			XmlSchemaElement getInfoPathTaskActionsConnectionStringEl = new XmlSchemaElement();
			getInfoPathTaskActionsConnectionStringEl.Name = "workflowConnectionString";
			getInfoPathTaskActionsConnectionStringEl.MinOccurs = 0;
			getInfoPathTaskActionsConnectionStringEl.MaxOccurs = 1;
			getInfoPathTaskActionsSeq.Items.Add(getInfoPathTaskActionsConnectionStringEl);
			XmlSchemaElement getItemSerialNumberEl = new XmlSchemaElement();
			getItemSerialNumberEl.Name = "worklistItemSerialNumber";
			getItemSerialNumberEl.MinOccurs = 0;
			getItemSerialNumberEl.MaxOccurs = 1;
			getInfoPathTaskActionsSeq.Items.Add(getItemSerialNumberEl);

			// Create GetInfoPathTaskActionsResponse
			XmlSchemaComplexType getInfoPathTaskActionsResponseCT = new XmlSchemaComplexType();
			XmlSchemaSequence getInfoPathTaskActionResponseSeq = null;
			XmlSchemaElement getInfoPathTaskActionsResponseEl = new XmlSchemaElement();
			getInfoPathTaskActionsResponseEl.Name = "GetInfoPathTaskActionsResponse";
			getInfoPathTaskActionsResponseEl.SchemaType = getInfoPathTaskActionsResponseCT;
			getInfoPathTaskActionResponseSeq = new XmlSchemaSequence();
			getInfoPathTaskActionsResponseCT.Particle = getInfoPathTaskActionResponseSeq;
			schema.Items.Add(getInfoPathTaskActionsResponseEl);
			XmlSchemaElement getInfoPathTaskActionsResultEl = new XmlSchemaElement();
			getInfoPathTaskActionsResultEl.Name = "GetInfoPathTaskActionsResult";
			getInfoPathTaskActionsResultEl.MinOccurs = 0;
			getInfoPathTaskActionsResultEl.MaxOccurs = 1;
			getInfoPathTaskActionResponseSeq.Items.Add(getInfoPathTaskActionsResultEl);
			XmlSchemaComplexType getInfoPathTaskActionsResultCT = new XmlSchemaComplexType();
			// Mixed content together with the xsd:any below lets the result hold text interleaved
			// with one element from any namespace. XmlSchemaAny defaults to exactly one
			// occurrence.
			getInfoPathTaskActionsResultCT.IsMixed = true;
			XmlSchemaSequence getInfoPathTaskActionsResultSeq = new XmlSchemaSequence();
			// The xsd:any is added to the sequence before the sequence is attached as the
			// Particle. The order of these two steps does not change the resulting schema.
			getInfoPathTaskActionsResultSeq.Items.Add(new XmlSchemaAny());
			getInfoPathTaskActionsResultEl.SchemaType = getInfoPathTaskActionsResultCT;
			getInfoPathTaskActionsResultCT.Particle = getInfoPathTaskActionsResultSeq;

			// Create ExecuteSmartObjectMethod
			XmlSchemaComplexType executeSmartObjectMethodCT = new XmlSchemaComplexType();
			XmlSchemaSequence executeSmartObjectMethodSeq = null;			
			XmlSchemaElement executeSmartObjectMethodEl = new XmlSchemaElement();
			// -- element details
			executeSmartObjectMethodEl.Name = "ExecuteSmartObjectMethod";
			executeSmartObjectMethodEl.SchemaType = executeSmartObjectMethodCT;
			// -- sequence details
			executeSmartObjectMethodSeq = new XmlSchemaSequence();
			executeSmartObjectMethodCT.Particle = executeSmartObjectMethodSeq;
			schema.Items.Add(executeSmartObjectMethodEl);
			XmlSchemaElement executeSmartObjectMethodInputEl = new XmlSchemaElement();
			executeSmartObjectMethodInputEl.Name = "ExecuteSmartObjectMethodInput";
			executeSmartObjectMethodInputEl.MinOccurs = 0;
			executeSmartObjectMethodInputEl.MaxOccurs = 1;
			// The input wrapper is optional. When present, its mixed type with a single xsd:any
			// carries an arbitrary payload.
			executeSmartObjectMethodSeq.Items.Add(executeSmartObjectMethodInputEl);
			XmlSchemaComplexType executeSmartObjectMethodInputCT = new XmlSchemaComplexType();
			executeSmartObjectMethodInputCT.IsMixed = true;
			XmlSchemaSequence executeSmartObjectMethodInputSeq = new XmlSchemaSequence();
			executeSmartObjectMethodInputSeq.Items.Add(new XmlSchemaAny());
			executeSmartObjectMethodInputEl.SchemaType = executeSmartObjectMethodInputCT;
			executeSmartObjectMethodInputCT.Particle = executeSmartObjectMethodInputSeq;

			// This response mirrors the request's structure. An optional mixed result element
			// wraps one xsd:any, matching GetInfoPathTaskActionsResult.
			XmlSchemaComplexType executeSmartObjectMethodResponseCT = new XmlSchemaComplexType();
			XmlSchemaSequence executeSmartObjectMethodResponseSeq = null;
			XmlSchemaElement executeSmartObjectMethodResponseEl = new XmlSchemaElement();
			executeSmartObjectMethodResponseEl.Name = "ExecuteSmartObjectMethodResponse";
			executeSmartObjectMethodResponseEl.SchemaType = executeSmartObjectMethodResponseCT;
			executeSmartObjectMethodResponseSeq = new XmlSchemaSequence();
			executeSmartObjectMethodResponseCT.Particle = executeSmartObjectMethodResponseSeq;
			schema.Items.Add(executeSmartObjectMethodResponseEl);
			XmlSchemaElement executeSmartObjectMethodResultEl = new XmlSchemaElement();
			executeSmartObjectMethodResultEl.Name = "ExecuteSmartObjectMethodResult";
			executeSmartObjectMethodResultEl.MinOccurs = 0;
			executeSmartObjectMethodResultEl.MaxOccurs = 1;
			executeSmartObjectMethodResponseSeq.Items.Add(executeSmartObjectMethodResultEl);
			XmlSchemaComplexType executeSmartObjectMethodResultCT = new XmlSchemaComplexType();
			executeSmartObjectMethodResultCT.IsMixed = true;
			XmlSchemaSequence executeSmartObjectMethodResultSeq = new XmlSchemaSequence();
			executeSmartObjectMethodResultSeq.Items.Add(new XmlSchemaAny());
			executeSmartObjectMethodResultEl.SchemaType = executeSmartObjectMethodResultCT;
			executeSmartObjectMethodResultCT.Particle = executeSmartObjectMethodResultSeq;
			return schema;
		}

		/// <summary>
		/// Joins the namespace URI and the operation name with Utilities.CombineWebPaths. The
		/// operation is meant to be one of the operation-name fields below. Like CreateSchema, it
		/// fails once Dispose has nulled Namespace.
		/// </summary>
		internal string GetSoapAction(string operation)
		{
			return Utilities.CombineWebPaths(Namespace.Namespace, operation);
		}
		#endregion // Schema methods

		#region Properties

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		public string SiteUrl
		{
			get
			{
				return _siteUrl;
			}
		}

		public string ServiceUrl
		{
			get
			{
				return _serviceUrl;
			}
		}

		public string ViewFlowUrl
		{
			get
			{
				return _viewFlowUrl;
			}
		}

		public XmlQualifiedName Namespace
		{
			get { return _namespace; }
			// Only code in the same assembly can replace the namespace. A replacement affects
			// schemas and SOAP actions built afterwards, not ones already returned.
			internal set { _namespace = value; }
		}

		/// <summary>
		/// These public, mutable fields must match the element names written by CreateSchema.
		/// Changing one without changing the schema leaves SOAP actions that name operations the
		/// schema does not declare.
		/// </summary>
		public string CanISubmitOperation = "CanISubmit";
		public string GetActionsOperation = "GetInfoPathTaskActions";
		public string SubmitWorkflowOperation = "SubmitInfoPathData";
		public string ExecuteSOMethodOperation = "ExecuteSmartObjectMethod";
		#endregion //Properties

		#region Relative URLs

		/// <summary>
		/// These paths are read once in the constructor and combined with the site URL.
		/// </summary>
		public string RelativeUrl = "RuntimeServices/InfoPathService.asmx";
		public string ViewFlowRelativeUrl = "RuntimeServices/K2ViewFlow.asmx";
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// The guard makes later calls return at once, so Dispose(true) and SuppressFinalize
			// run at most once through this path.
			if (_isDisposed)
			{
				return;
			}
			Dispose(true);
			// Suppressing finalization stops the finalizer from running Dispose(false) again
			// later.
			GC.SuppressFinalize(this);
			// The flag is set only after Dispose(true) returns. If that call throws, the object
			// still reports itself as not disposed.
			_isDisposed = true;
		}

		/// <summary>
		/// The disposing flag is ignored, and both paths clear the namespace. After this, Namespace
		/// returns null, while the URL properties keep their values.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_namespace = null;
		}
		#endregion // IDisposable Members
	}
}
