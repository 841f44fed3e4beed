/*
 * Exposes the form designer's form, state, rule and SmartObject queries as ASMX web methods that
 * always return a string. Each method builds a fresh Methods instance, turns the string ids it was
 * given into Guid values, forwards the call and returns the result as text. Nothing is kept
 * between calls. Any exception, including a malformed id that Guid cannot parse, is caught and
 * returned as an Error XML element holding only the exception message, so callers must check the
 * returned string's root element rather than expect a SOAP fault. The state-based methods share
 * one rule: a state is found by name when no state id is given, and the default form rules are
 * used when no state is found.
 */
using System.ComponentModel;
using System.Data;
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Xml.Linq;
using  System.Xml.XPath;
using System.Web.Configuration;

namespace SourceCode.WebDesigner.Forms.WebServices
{
	/// <summary>
	/// The WS-I Basic Profile 1.1 binding limits the SOAP shapes the methods may use, and
	/// ToolboxItem(false) keeps the class out of the designer toolbox.
	/// </summary>
	[WebService(Namespace="http://tempuri.org/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class FormsWebService : System.Web.Services.WebService
	{
		[WebMethod]
		public string DoStateRulesContainWorkflowAllocateForActivity(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName)
				{
			// Every parse and lookup sits inside this try, so a null or empty FormId makes new
			// Guid throw and the caller gets an Error element instead of a boolean-style answer.
			try {
				Methods ws = new Methods();
						// An empty StateGuid means the caller knows the state only by name, or not
						// at all.
						if (string.IsNullOrEmpty(StateGuid)) {
								// Guid.Empty is passed as the state id, so the lookup has to match
								// on StateName.
								SourceCode.Forms.Authoring.Eventing.State state = ws.GetState(new Guid(FormId), FormName, Guid.Empty, StateName, SmartObjectService);
								if (state == null) {
										// No state matched the name, so the question is asked of
										// the form's default rules, and ActivityName is the only
										// activity input.
										return ws.DoDefaultFormRulesContainWorkflowAllocateForActivity(new Guid(FormId), FormName, SmartObjectService, ActivityName).ToString();
								} else {
										// The state that was found supplies its own Guid and Name,
										// so the caller's StateName is not forwarded as given.
										return ws.DoStateRulesContainWorkflowAllocateForActivity(new Guid(FormId), FormName, state.Guid, state.Name, SmartObjectService, ActivityName).ToString();
								}
						} else {
								// When a StateGuid is supplied, it and StateName are forwarded
								// together without any lookup, so a bad StateGuid fails in new
								// Guid and comes back as an Error element.
								return ws.DoStateRulesContainWorkflowAllocateForActivity(new Guid(FormId), FormName, new Guid(StateGuid), StateName, SmartObjectService, ActivityName).ToString();
						}
						} catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve the form states XML.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetFormStatesXml(string FormId, string FormName, string SmartObjectService)
				{
			try {
				Methods ws = new Methods();
				// The result is forwarded unchanged; only FormId is parsed here.
				return ws.GetFormStatesXml(new Guid(FormId), FormName, SmartObjectService);
						}
						catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve the state rules XML.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetFormStateRulesXml(string FormId, string FormName, string StateGuid, string StateName,
															string SmartObjectService, bool IsStartForm)
				{
			try {
				Methods ws = new Methods();
						
            // Resolves the state in the same way as
            // DoStateRulesContainWorkflowAllocateForActivity: empty id, then lookup by name, then
            // the default rules as the fallback.
            if (string.IsNullOrEmpty(StateGuid))
						{
							SourceCode.Forms.Authoring.Eventing.State state = ws.GetState(new Guid(FormId), FormName, Guid.Empty, StateName, SmartObjectService);
							if (state == null)
								{
									// IsStartForm is passed down on both the default path and the
									// state path, so every branch receives the same flag.
									return ws.GetDefaultFormRulesXml(new Guid(FormId), FormName, SmartObjectService, IsStartForm);	
								} 
							else {
                    return ws.GetFormStateRulesXml(new Guid(FormId), FormName, state.Guid, state.Name, SmartObjectService, IsStartForm);
							}				
        }
        else {
            return ws.GetFormStateRulesXml(new Guid(FormId), FormName, new Guid(StateGuid), StateName, SmartObjectService, IsStartForm);
        }
						}
						catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve just the default rule, the.
				/// backend method will either return back the default rule, or a new rule.
				/// if there was no default found within the Form.
				///
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetFormDefaultStateRuleXml( string FormId, string FormName, string StateGuid, string StateName,
															string SmartObjectService, bool IsStartForm) {
			try {
				Methods ws = new Methods();
				// elem holds the parsed rule list from whichever branch ran, and Retval holds the
				// default rule picked out of it.
				XElement elem = null;
				XElement Retval = null;

				
				
						// Uses the same three-way choice as GetFormStateRulesXml, but the returned
						// XML is parsed here so that a single rule can be picked from it.
						if (string.IsNullOrEmpty(StateGuid)) {
					SourceCode.Forms.Authoring.Eventing.State state = ws.GetState(new 
Guid(FormId), FormName, Guid.Empty, StateName, SmartObjectService);
						if (state == null)
						{
								// XElement.Parse throws when the returned string is not
								// well-formed XML, and the catch below then turns that into an
								// Error element.
								elem = XElement.Parse(ws.GetDefaultFormRulesXml(new Guid(FormId), FormName, SmartObjectService, IsStartForm));
						}
						else
						{
								elem = XElement.Parse(ws.GetFormStateRulesXml(new Guid(FormId), FormName, state.Guid, state.Name, SmartObjectService, IsStartForm));
						}
						}
        else
						{
								elem = XElement.Parse(ws.GetFormStateRulesXml(new Guid(FormId), FormName, new Guid(StateGuid), StateName, SmartObjectService, IsStartForm));
						}
			
								
								// Looks for a Rule element whose default attribute is exactly
								// 'true'; 'True' or any other value does not match.
								Retval = elem.XPathSelectElement("/Rule[@default='true']");

								// When a default rule is found, the list's spForm value is copied
								// onto it, so the single rule the caller receives still carries
								// that value.
								if (Retval != null && elem.Elements().Count() > 0 )
								{
										// A missing spForm attribute on the list makes .Value
										// throw a NullReferenceException, which the catch returns
										// as an Error element.
										Retval.Add(new XAttribute("spForm", elem.Attribute("spForm").Value));
										string s = Retval.ToString();
										return s;
								}
								else if (elem.Elements().Count() > 0)
								{
										// With no rule marked default, the first child element is
										// used instead; for example, in a list of three rules
										// where none has default='true', the first rule is
										// returned with spForm added.
										XElement defRule = elem.Elements().First();
										defRule.Add(new XAttribute("spForm", elem.Attribute("spForm").Value));
										string s = defRule.ToString();
										return s;
								}
								
								else
								{
										// With no child elements at all, the whole parsed element
										// is returned unchanged, spForm included.
										string s = elem.ToString();
										return s;
								}
						}
						catch (Exception ex)
						{
								return new XElement("Error", ex.Message).ToString();
						}
				}

				
/// <summary>
/// Gets called by the Form Designer to retrieve a Rule Action XML.
/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
/// </summary>
[WebMethod]
public string GetFormStateActionXml(string FormId, string FormName, 
							string StateGuid, string StateName, string SmartObjectService, 
							DateTime ModifiedDate, string ActivityName)
		{
	try {
		Methods ws = new Methods();

								// StateGuid is passed on as a raw string and not parsed, so an
								// empty or missing state id is not rejected by a Guid check here.
								return ws.GetFormStateActionXml(new Guid(FormId), FormName, StateGuid, StateName, SmartObjectService, ModifiedDate, ActivityName);
						}
						catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve the rule handlers XML.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetRuleHandlersXml(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName,
						string InstanceGuid, string SmartObjectService, string ProcessFQN)
				{
			try {
				Methods ws = new Methods();
        // A non-empty StateGuid selects the state's handlers; otherwise the default rule's
        // handlers are fetched.
        if (!string.IsNullOrEmpty(StateGuid))
        {
            // RuleGuid and InstanceGuid are parsed on both paths, so each must be a valid Guid
            // string even when no state is given, and string.Empty is sent as the activity display
            // name.
            return ws.GetRuleHandlersXml(new Guid(FormId), FormName, new Guid(StateGuid), StateName, new Guid(RuleGuid), RuleName, new Guid(InstanceGuid), SmartObjectService, ProcessFQN, string.Empty);
						}
						else {
				return ws.GetDefaultRuleHandlersXml(new Guid(FormId), FormName, new Guid(RuleGuid), RuleName, new Guid(InstanceGuid), SmartObjectService, ProcessFQN, string.Empty);
				}
						}
						catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}
				/// <summary>
				/// Gets called by the Form Designer to retrieve the rule handlers XML.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				/// <param name="activityDisplayName">the name give to the activity when the activity was added</param>
				[WebMethod]
				public string GetRuleHandlersActivityNameXml(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, 
						string RuleName, string InstanceGuid, string SmartObjectService, string ProcessFQN, string activityDisplayName)
				{
			try
			{
				Methods ws = new Methods();
				// Branches exactly as GetRuleHandlersXml does; the only difference is that the
				// caller's activityDisplayName is forwarded in place of string.Empty.
				if (!string.IsNullOrEmpty(StateGuid))
				{
					return ws.GetRuleHandlersXml(new Guid(FormId), FormName, new Guid(StateGuid), StateName,
							new Guid(RuleGuid), RuleName, new Guid(InstanceGuid), SmartObjectService, ProcessFQN, activityDisplayName);
				}
				else
				{
					return ws.GetDefaultRuleHandlersXml(new Guid(FormId), FormName, new Guid(RuleGuid), RuleName,
							new Guid(InstanceGuid), SmartObjectService, ProcessFQN, activityDisplayName);
				}
			}
			catch (Exception ex)
			{
				return new XElement("Error", ex.Message).ToString();
			}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve a list of parameters for a given Form.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetFormParameters(string FormId, string FormName, string SmartObjectService)
				{
			try {
				Methods ws = new Methods();
				// The returned value is converted with ToString before it is sent, whereas
				// GetFormDetails below returns its call's string directly.
				return ws.GetFormParametersXml(new Guid(FormId), FormName, SmartObjectService).ToString();
						}
						catch (Exception ex) {
				return new XElement("Error", ex.Message).ToString();
						}
				}
				/// <summary>
		/// Gets called by the Form Designer to retrieve the form details and items.
		/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
		/// </summary>
		[WebMethod]
		public string GetFormDetails(string FormId, string FormName, string SmartObjectService)
		{
	try {
		Methods ws = new Methods();
		return ws.GetFormDetailsXml(new Guid(FormId), FormName, SmartObjectService);
					}
					catch (Exception ex) {
			return new XElement("Error", ex.Message).ToString();
					}
			}

			/// <summary>
	/// Gets called by the Form Designer to retrieve the form's Views and Events.
	/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
	/// </summary>
	[WebMethod]
	public string GetFormViewsActions(string FormId, string FormName, string SmartObjectService)
	{
try {
	    Methods ws = new Methods();
        return ws.GetFormViewsActionsXml(new Guid(FormId), FormName, SmartObjectService);
            }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to retrieve the form's Views and Fields.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetFormViewsFieldsXml(string FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectService)
				{
			try {
				Methods ws = new Methods();
						        // fieldNameFilter and viewIdFilter are passed through unparsed, so
						        // their format is not checked at this layer.
						        return ws.GetFormViewsFieldsXml(new Guid(FormId), FormName, fieldNameFilter, viewIdFilter, SmartObjectService);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				[WebMethod]
				// called by JQ file
				public string GetFormsSmartObjects(string FormIds, string SmartObjectService)
				{
			try {
				Methods ws = new Methods();
						        // FormIds arrives as one string and is forwarded as is; unlike the
						        // single-form methods, no Guid parsing happens here.
						        return ws.GetFormsSmartObjectsXml(FormIds, SmartObjectService);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets (from the SmartObject server) the properties of a SmartObject.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetSmartObjectDetails(string SmartObjectGuid, string MethodName, string SmartObjectServer)
				{
			try {
				Methods ws = new Methods();
						        // The SmartObject id is passed on as a string, so no Guid check
						        // happens before the call.
						        return ws.GetSmartObjectDetailsXml(SmartObjectGuid, MethodName, SmartObjectServer);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets called by the Form Designer to validate a given (Event-Action) XML.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string ValidateProcessXml(XElement ProcessValidationElement, string SmartObjectServer)
				{
			try {
				Methods ws = new Methods();
						        // The XElement parameter is built by the web service serializer
						        // from the request body, and the validation result is returned as
						        // text.
						        return ws.ValidateProcessXml(ProcessValidationElement, SmartObjectServer).ToString();
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets the forms known by the end user, their 'View' and 'New' Forms.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// </summary>
				[WebMethod]
				public string GetCategoryForms(string ConnectionString)
				{
			try {
				Methods ws = new Methods();
						        // Only the connection string is forwarded; GetCategoryFormsDynamic
						        // calls the overload that also takes filters.
						        return ws.GetCategoryFormsXml(ConnectionString).ToString();
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}


				/// <summary>
				/// Gets the forms known by the end user, their 'View' and 'New' Forms.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js
				/// Used when this method needs a filter
				/// </summary>
				[WebMethod]
				public string GetCategoryFormsDynamic(string ConnectionString,
						int categoryID, string formID, int selectedCategory)
				{
			try {
				Methods ws = new Methods();
						        // categoryID, formID and selectedCategory are forwarded in the
						        // order received, and the result is turned into text with
						        // ToString.
						        return ws.GetCategoryFormsXml(ConnectionString, categoryID, formID,
								selectedCategory).ToString();
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets the forms information the SmartObjects it uses and the properties for each SmartObject.
				/// Called by the JQ file located in: /WorkflowWS/resources/script/WorkflowWS.js.
				/// </summary>
				[WebMethod]
				public string GetSecondaryItemReferences(string ConnectionString, string formId)
				{
			try {
				Methods ws = new Methods();
				// Methods.GetSecondaryItemReferences takes the form id before the connection
				// string, the reverse of this web method's parameter order.
				return ws.GetSecondaryItemReferences(formId, ConnectionString).ToString();
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets the Workflow Category for the given Process.
				/// </summary>
				[WebMethod]
				public string GetWorkflowCategory(string ConnectionString, int ProcessID)
				{
			try {
				Methods ws = new Methods();
						        // ProcessID is a value-typed int, so a non-numeric value is
						        // rejected when the request is read and does not reach this try.
						        return ws.GetWorkflowCategoryString(ConnectionString, ProcessID);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets the SmartObject for a form based on the SO Data Source by Item Reference.
				/// </summary>
				[WebMethod]
				public string GetFormSmartObjectForItemReference(string ConnectionString, string FormID, string FormName)
				{
			try {
				Methods ws = new Methods();
						        // FormID is forwarded as a string, not a Guid, so no format check
						        // happens here.
						        return ws.GetFormSmartObjectForItemReferenceXML(ConnectionString, FormID, FormName);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}

				/// <summary>
				/// Gets the Unique SmartObject's Properties.
				/// </summary>
				[WebMethod]
				public string GetUniqueSMOProperties(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string ConnectionString)
				{
			try {
				Methods ws = new Methods();
						        // All four arguments are forwarded as strings in the order
						        // received.
						        return ws.getUniqueSMOProperties(SmartObjectID, SmartObjectMethod, SmartObjectMethodType, ConnectionString);
						    }
						catch (Exception ex)
						{
				return new XElement("Error", ex.Message).ToString();
						}
				}
		}
}
