/*
 * Declares one interface of 65 methods that together form the contract a host implements for the
 * designer's operations. All but one method return a string, so callers get results as text and
 * must parse them, and the interface fixes no format for that text. Every input travels as a
 * parameter, and most calls carry one or two connection strings. The contract therefore holds no
 * shared state and imposes no order of calls. Each implementation decides what a string result
 * means on success or on failure.
 */
using System;
using SourceCode.WebDesigner.UtilsForms;
namespace SourceCode.WebDesigner.FrameworkForms
{
    /// <summary>
    /// Every implementer must supply all 65 members, so adding a member here breaks each existing
    /// implementation until it adds the member too.
    /// </summary>
    public interface IFramework
    {
        /// <summary>
        /// Receives the caller's identity as a System.Security.Principal.IIdentity together with
        /// the raw query string, so an implementation may take the name from either source. The
        /// contract does not say which source takes precedence.
        /// </summary>
        string GetLoggedInUserName(System.Security.Principal.IIdentity userIdentity, string queryString);
        string GetOutcomeTemplates(string ConnectionString);
        string GetProcessTemplates(string UserName, string ConnectionString, string Type);
        string GetProcessEvents(string ConnectionString, string ContextType, string UserName);
        string GetFavorites(string UserName, string Type, string ConnectionString);
        string SaveFavorites(string Xml, string FullName, string UserName, string Type, string ConnectionString);
        /// <summary>
        /// Takes its Id as a long, as DeleteProcess does, while every other Id parameter in this
        /// contract is an int. Changing either type changes the range of values callers can pass.
        /// </summary>
        string DeleteFavorites(long Id, string UserName, string ConnectionString);
        string GetWelcomeScreen(string UserName, string ConnectionString);
        string SaveWelcomeScreen(string UserName, string ConnectionString, int Option);
        string GetProcessEventItem(int EventId, string ConnectionString, string wizardType);
        string GetContextData(string InputData, string ConnectionString, string Implementation);
        string DeleteProcessTemplates(int Id, string UserName, string ConnectionString);
        string SaveProcessTemplate(int Id, string UserName, string Template, string Description, string TemplateXML, string ConnectionString, string Type);
        string GetCategories(string ConnectionString);
        string AddCategory(string ConnectionString, int CategoryId, string CategoryName, string CategoryDescription);
        /// <summary>
        /// This method, DeployprocessWithStatus and Exportprocess share almost the same parameter
        /// list. Each takes separate SQL and host server connection strings alongside three
        /// authoring names passed as plain text. The deploy variant adds a trailing Status, and the
        /// other two differ only in the name of the last authoring parameter.
        /// </summary>
        string Buildprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringGenerateMethod);
        string DeployprocessWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod, string Status);
        string Exportprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod);
        string GetPersonalProcesses(string UserName, string InputData, string ConnectionString);
        string GetReusableProcesses(string UserName, string InputData, string ConnectionString);
        string GetSharedProcesses(string UserName, string InputData, string ConnectionString);
        string GetSmartObjectInputs(string InputData, string ExtraData);
        string GetSmartObjectFields(string InputData, string ExtraData);
        string GetProcessXML(int Id, string ConnectionString, int SaveVersion, string UserName, string ShareType);
        string GetProcessXMLById(int Id, string ConnectionString, int SaveVersion);
        string GetProcessXMLHistoryList(int Id, string ConnectionString, string InputData, string UserName);
        string GetProcessXMLHistoryXml(int Id, int HistoryId, string ConnectionString, string UserName);
        string DeleteProcess(long Id, string UserName, string ConnectionString);
        string SaveProcessXml(string UserName, int ProcessID, string ProcessName, string InputData, string ProcessXML, string Status, string ConnectionString);
        /// <summary>
        /// Unlike SaveProcessXml, this takes no user name, input data or status, so nothing about
        /// the caller reaches the implementation through this call.
        /// </summary>
        string SaveProcessXmlNoUserName(int ProcessID, string ProcessName, string ProcessXML, string ConnectionString);
        string SaveStartRights(string LocalHostServerConnectionString, string ProcessName, string InputData, string StartRights, string HostServerConnectionString, string UserName);
        /// <summary>
        /// One of the few members with no connection string and no input at all, so whatever it
        /// returns must come from the implementation itself.
        /// </summary>
        string OutcomeRuleDropdownData();
        string GetOutcomeXML(int templateId, string ConnectionString);
        string SaveProcessSharing(string UserName, int ProcessId, string xmlDocument, string ConnectionString, string ShareContext);
        string GetProcessSharing(int ProcessId, string ConnectionString, string InputData, string ShareContext);
        string GetProcessTemplate(int Id, string ConnectionString);
        string DestinationSearch(string SearchValue, string Type, string Label, string ExtraData, string ConnectionString, string queryString);
        string GetGuides(string Type, string Url);
        string SaveObjectsForLaterUse(string UserName, string Name, string Description, string ThinClientData, string ThickClientData, string ConnectionString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel);
        string GetObjectsForLaterUse(string UserName, string ConnectionString, int Type, string Client, string SecurityLabel);
        string GetObjectForLaterUse(string UserName, string ConnectionString, string Name, int Type, string SecurityLabel);
        string DeleteObjectForLaterUse(string UserName, string ConnectionString, string Name, int Type, string SecurityLabel);
        string GetSecurityToken(string HostserverConnectionString, string UserName, string Password, string SecurityLabel);
        string GetOnDemandContextData(string QueryString, string Data, string ConnectionString, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type);
        string GetOnDemandContextDataWithParameter(string QueryString, string Data, string ConnectionString, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter);
        /// <summary>
        /// Unlike the two GetOnDemandContextData members above, this one takes no query string,
        /// data, connection string, name or type. It receives only the three context names, the
        /// input data and the context parameter.
        /// </summary>
        string GetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter);
        /// <summary>
        /// The only member that takes an array. The contract says nothing about a null or empty
        /// array, so each implementation has to settle that case.
        /// </summary>
        string GetProcessStatus(int[] ProcessIds, string ConnectionString);
        string SaveWizardRestrictions(string SaveData, string ConnectionString);
        string GetWizardRestrictions(string ConnectionString);
        string SaveProcessStatus(string UserName, int ProcessID, string Status, string ConnectionString);
        string StartApprovalProcess(string UserName, int ProcessID, string QueryString, string InputData, string ProcessXML, string ConnectionString, string serviceUrl, string ApprovalComments);
        string UnlockSharedProcess(int ProcessID, string ConnectionString);
        /// <summary>
        /// The only member that returns a bool rather than a string. Its parameter is also
        /// camel-cased, unlike the rest of the contract.
        /// </summary>
        bool IsSmartActionsEnabled(string connectionString);
        string GetAllSmartObjects(string ConnectionString, string SqlConnectionString, string Scope);
        string GetSmartObjectByGuids(string ConnectionString, string SqlConnectionString, string SmartObjectGuids, string Scope);
        string GetSmartObjectAllSaved(string ConnectionString, string SqlConnectionString, string Scope);
        string GetSmartObjectMethodProperties(string ConnectionString, string SqlConnectionString, string SmartObjectXml, string Scope);
        string LinkSmartObject(string ConnectionString, string SqlConnectionString, string SmartObjectGuid, string Scope);
        string UnLinkSmartObject(string ConnectionString, string SqlConnectionString, string SmartObjectGuid, string Scope);
        string IsSmartObjectLinked(string SqlConnectionString, string SmartObjectGuid, string Scope);
        string GetExtendedEvents(string ConnectionString, string UserName, string Scope);
        /// <summary>
        /// SaveAll is the only bool parameter in the contract, and what it changes about the save
        /// is left to the implementation.
        /// </summary>
        string SaveSmartObjectsMethodsAndProperties(string ConnectionString, string SqlConnectionString, string SmOXml, string Scope, bool SaveAll);
        string SaveExtendedEvent(string ConnectionString, int Id, string Name, string Description, string Xml, string Image, string DropImage, string WizardImage, string TooltipImage, int ExtendType);
        string DeleteExtendedEvent(string ConnectionString, int Id);
        string ExcludeIncludeExtendedEvent(string ConnectionString, int Id);
    }
}
