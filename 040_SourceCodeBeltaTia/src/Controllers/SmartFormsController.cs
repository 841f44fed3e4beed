namespace SourceCode.BeltaTia.Controllers
{
	using System;
	using System.ComponentModel;
	using System.Web.Http;
	using Model;
	using Newtonsoft.Json;
	using Pipeline.Http;
	using SourceCode.WebDesigner.Interfaces.Providers;

	/// <summary>
	/// SmartForms Controller class.
	/// </summary>
	[AuthorizeK2]
	public class SmartFormsController : ApiController
	{
		/// <summary>
		/// These constants are not read by any action in this class.
		/// </summary>
		const string ID = "config";
		const string CLASS_ID = "smartForms";

		/// <summary>
		/// Gets or sets the smartForms data provider.
		/// </summary>
		public ISmartFormsDataProvider SmartFormsDataProvider { get; set; }

		/// <summary>
		/// Gets or sets the smartForms management provider.
		/// </summary>
		public ISmartFormsManagementProvider SmartFormsManagementProvider { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartFormsController"/> class.
		/// </summary>
		/// <param name="smartFormsDataProvider">The smartFormsDataProvider instance.</param>
		/// <param name="smartFormsManagementProvider">The smartFormsManagementProvider instance.</param>
		public SmartFormsController(ISmartFormsDataProvider smartFormsDataProvider, ISmartFormsManagementProvider smartFormsManagementProvider)
		{
			// Both providers are supplied through the constructor. Every action dereferences one
			// of them without a null check, so neither may be null.
			this.SmartFormsDataProvider = smartFormsDataProvider;
			this.SmartFormsManagementProvider = smartFormsManagementProvider;
		}

		/// <summary>
		/// Gets the category with the forms inside & the path to the sourceItem if specified.
		/// </summary>
		/// <param name="host">
		/// The host string
		/// </param>
		/// <param name="hashes">
		/// json array of ETags
		/// </param>
		/// <param name="sourceItem">
		/// path specified to a specific form
		/// </param>
		/// <returns>
		/// a json object
		/// </returns>
		[HttpGet]
		[Route("api/smartforms/getcategoryforms")]
		[ActionName("GetCategoryForms")]
		[Description("Get the category with the forms inside & the path to the sourceItem if specified")]

		public string GetCategoryForms(string host, string hashes, string sourceItem)
		{
			// Every action in this controller rejects a null or empty host before it calls a
			// provider. The hashes argument is bound from the query string but is not passed on to
			// the provider.
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// A null or empty sourceItem is passed through unchanged, and the provider decides
			// what it means.
			return this.SmartFormsDataProvider.GetCategoryForms(host, sourceItem);
		}

		/// <summary>
		/// Get the itemreferences that is found on the form.
		/// </summary>
		/// <param name="host">host string</param>
		/// <param name="hashes">json array of etags</param>
		/// <param name="formId">form id</param>
		/// <param name="fqn">fully qualified name</param>
		/// <param name="isStartForm">is Start form</param>
		/// <param name="ruleId">rule id</param>
		/// <returns>a json structure of all the controls</returns>
		[HttpGet]
		[Route("api/smartforms/getformcontent")]
		[ActionName("GetFormContent")]
		[Description("Get the itemreferences that is found on the form.")]
		public string GetFormContent(string host, string hashes, string formId, string fqn, bool isStartForm, string ruleId)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// isStartForm is a non-nullable bool. Web API model binding needs it in the query
			// string, so a request without it does not bind.
			return this.SmartFormsDataProvider.GetFormContent(host, formId, fqn, isStartForm, ruleId);
		}

		/// <summary>
		/// Get the form parameters.
		/// </summary>
		/// <param name="host">host string</param>
		/// <param name="hashes">json array of etags</param>
		/// <param name="formId">form id</param>
		/// <returns>returns the parameters</returns>
		[HttpGet]
		[Route("api/smartforms/getformparameters")]
		[ActionName("GetFormParameters")]
		[Description("Get the form parameters.")]
		public string GetFormParameters(string host, string hashes, string formId)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			return this.SmartFormsDataProvider.GetFormParameters(host, formId);
		}

		/// <summary>
		/// Get the states on the form.
		/// </summary>
		/// <param name="host">host string</param>
		/// <param name="hashes">json array of etags</param>
		/// <param name="formId">form id</param>
		/// <returns>returns the states</returns>
		[HttpGet]
		[Route("api/smartforms/getformstates")]
		[ActionName("GetFormStates")]
		[Description("Get the states on the form.")]
		public string GetFormStates(string host, string hashes, string formId)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			return this.SmartFormsDataProvider.GetFormStates(host, formId);
		}

		/// <summary>
		/// Get the rules on the form.
		/// </summary>
		/// <param name="host">host<see cref="string"/>.</param>
		/// <param name="hashes">hashes<see cref="string"/>.</param>
		/// <param name="formId">formId<see cref="string"/>.</param>
		/// <param name="stateId">stateId<see cref="string"/>.</param>
		/// <param name="isStartEvent">isStartEvent<see cref="bool"/>.</param>
		/// <returns>returns the rules.</returns>
		[HttpGet]
		[Route("api/smartforms/getformrules")]
		[ActionName("GetFormRules")]
		[Description("Get the rules on the form.")]
		public string GetFormRules(string host, string hashes, string formId, string stateId, bool isStartEvent)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// isStartEvent is a required query value, just like isStartForm on the form content
			// action.
			return this.SmartFormsDataProvider.GetFormRules(host, formId, stateId, isStartEvent);
		}

		/// <summary>
		/// Get the handler conditions and actions on the form.
		/// </summary>
		/// <param name="host">host<see cref="string"/>.</param>
		/// <param name="hashes">hashes<see cref="string"/>.</param>
		/// <param name="formId">formId<see cref="string"/>.</param>
		/// <param name="stateId">stateId<see cref="string"/>.</param>
		/// <param name="ruleId">ruleId<see cref="string"/>.</param>
		/// <param name="ruleName">ruleName<see cref="string"/>.</param>
		/// <param name="instanceId">instanceId<see cref="string"/>.</param>
		/// <param name="fqn">fqn<see cref="string"/>.</param>
		/// <param name="isStartEvent">isStartEvent<see cref="bool"/>.</param>
		/// <returns>returns the conditions and actions.</returns>
		[HttpGet]
		[Route("api/smartforms/getrulehandlersconditionsandactions")]
		[ActionName("GetRuleHandlersConditionsAndActions")]
		[Description("Get the handler conditions and actions on the form.")]
		public string GetRuleHandlersConditionsAndActions(string host, string hashes, string formId, string stateId, string ruleId, string ruleName, string instanceId, string fqn, bool isStartEvent)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// All eight values go to the provider in the same order as the route's parameters,
			// apart from hashes, which is dropped.
			return this.SmartFormsDataProvider.GetRuleHandlersConditionsAndActions(host, formId, stateId, ruleId, ruleName, instanceId, fqn, isStartEvent);
		}

		/// <summary>
		/// Get the selected form name, display name and category.
		/// </summary>
		/// <param name="host">The host string.</param>
		/// <param name="hashes">The hashes json array of etags.</param>
		/// <param name="form">The selected form name.</param>
		/// <returns>
		/// Returns the Category, Name & DisplayName.
		/// </returns>
		[HttpGet]
		[Route("api/smartforms/getformcategoryandname")]
		[ActionName("GetFormCategoryAndName")]
		[Description("Get the selected form name, display name and category.")]
		public string GetFormCategoryAndName(string host, string hashes, string form)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			return this.SmartFormsDataProvider.GetFormCategoryAndName(host, form);
		}

		/// <summary>
		/// Method to get the forms that start the current workflow.
		/// </summary>
		/// <param name="host">host URL</param>
		/// <param name="hashes">hashes</param>
		/// <param name="processName">the full process name</param>
		/// <param name="intendedForms">json object that needs to be parsed</param>
		/// <returns>returns a string</returns>
		[HttpGet]
		[Route("api/smartforms/getstartworkflowforms")]
		[ActionName("GetStartWorkflowForms")]
		[Description("Method to get the forms that start the current workflow.")]
		public string GetStartWorkflowForms(string host, string hashes, string processName, string intendedForms)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// intendedForms must be a JSON array of strings, for example ["FormA","FormB"]. A null
			// value makes JsonConvert throw. The literal "null" gives a null array.
			var intendedFormArray = JsonConvert.DeserializeObject<string[]>(intendedForms);
			return this.SmartFormsDataProvider.GetStartWorkflowForms(host, processName, intendedFormArray);
		}

		/// <summary>
		/// Method to remove the action action/state that was added.
		/// </summary>
		/// <param name="host">The host / machine name.</param>
		/// <param name="hashes">json array of etags.</param>
		/// <param name="formId">The form guid.</param>
		/// <param name="actionId">The action guid.</param>
		/// <param name="stateId">The state guid.</param>
		/// <param name="deleteAction">Indicator that the action needs to be delete, otherwise just uncheck the post action.</param>
		/// <param name="deleteState">Indicator that the state needs to be deleted or not.</param>
		/// <param name="deleteItemReferenceMappings">Indicator that the itemreference mappings needs to be deleted or not.</param>
		/// <param name="workflowname">The process fullname.</param>
		/// <returns>
		/// Return a string back.
		/// </returns>
		[HttpGet]
		[Route("api/smartforms/removeworkflowintegration")]
		[ActionName("RemoveWorkflowIntegration")]
		[Description("Method to remove the action action/state that was added.")]
		public string RemoveWorkflowIntegration(string host, string hashes, string formId, string actionId, string stateId, bool deleteAction, bool deleteState, bool deleteItemReferenceMappings, string workflowname)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// This runs through a GET route but changes form data. deleteAction, deleteState and
			// deleteItemReferenceMappings each control one part of the removal on their own.
			return this.SmartFormsManagementProvider.RemoveWorkflowIntegration(host, formId, actionId, stateId, deleteAction, deleteState, deleteItemReferenceMappings, workflowname);
		}

		/// <summary>
		/// Method to check if an integration can be done on the form.  This will make sure we don't allow multiple integration settings.
		/// </summary>
		/// <param name="host">The host / machine name.</param>
		/// <param name="hashes">json array of etags.</param>
		/// <param name="formGuid">The form guid.</param>
		/// <param name="workflowName">The process fullname.</param>
		/// <returns>
		/// Return a boolean value.
		/// </returns>
		[HttpGet]
		[Route("api/smartforms/canIntegrateWithForm")]
		[ActionName("CanIntegrateWithForm")]
		[Description("Method to check if an integration can be done on the form.  This will make sure we don't allow multiple integration settings.")]
		public string CanIntegrateWithForm(string host, string hashes, string formGuid, string workflowName)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// The checks run in order, so when several values are missing the error names host
			// first, then formGuid, then workflowName.
			if (string.IsNullOrEmpty(formGuid))
			{
				throw new ArgumentNullException("formGuid");
			}

			if (string.IsNullOrEmpty(workflowName))
			{
				throw new ArgumentNullException("workflowName");
			}

			// We just want to send back the boolean, stringified so it doesn't just 'return boolean;'
			return this.SmartFormsManagementProvider.CanIntegrateWithForm(host, formGuid, workflowName).ToString();
		}

		/// <summary>
		/// Method to check if an Integration.ProcessSharePointWorkflow exists.  This will make sure we don't allow multiple integration settings.
		/// </summary>
		/// <param name="host">The host / machine name.</param>
		/// <param name="hashes">json array of etags.</param>
		/// <param name="workflowName">The process fullname.</param>
		/// <returns>
		/// Return a boolean value.
		/// </returns>
		[HttpGet]
		[Route("api/smartforms/checkIfSharePointIntegrationExists")]
		[ActionName("CheckIfSharePointIntegrationExists")]
		[Description("Method to check if an Integration.ProcessSharePointWorkflow exists.  This will make sure we don't allow multiple integration settings.")]
		public string CheckIfSharePointIntegrationExists(string host, string hashes, string workflowName)
		{
			if (string.IsNullOrEmpty(host))
			{
				throw new ArgumentNullException("host");
			}

			// Only host and workflowName are required here, because this check has no form.
			if (string.IsNullOrEmpty(workflowName))
			{
				throw new ArgumentNullException("workflowName");
			}

			// We just want to send back the boolean, stringified so it doesn't just 'return boolean;'
			return this.SmartFormsManagementProvider.CheckIfSharePointIntegrationExists(host, workflowName).ToString();
		}

		/// <summary>
		/// Update the smartform details
		/// </summary>
		/// <param name="smartFormsObj">smartform object to be updated</param>
		/// <returns>an empty string, success etc</returns>
		[HttpPost]
		[Route("api/smartforms/updateform")]
		[ActionName("UpdateForm")]
		[Description("Update the smartform details")]
		public string UpdatingForm(SmartFormsObj smartFormsObj)
		{
			// The body is bound to SmartFormsObj. A missing body leaves smartFormsObj null, and
			// reading host on it throws a NullReferenceException. An empty string is returned on
			// success.
			this.SmartFormsManagementProvider.UpdateForm(smartFormsObj.host, smartFormsObj.toSerialize);
			return "";
		}

		/// <summary>
		/// Publish the client event to a smartform
		/// </summary>
		/// <param name="smartFormObj">smartform object that the client event will be added to</param>
		/// <returns>an empty string, success etc</returns>
		[HttpPost]
		[Route("api/smartforms/publishclientevent")]
		[ActionName("PublishClientEvent")]
		[Description("Publish the client event")]
		public string PublishingClientEvent(SmartFormsObj smartFormObj)
		{
			// Same contract as UpdatingForm. The provider receives the serialized payload as it
			// came in, and no result is sent back.
			this.SmartFormsManagementProvider.PublishClientEvent(smartFormObj.host, smartFormObj.toSerialize);
			return "";
		}
	}
}
