using System;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.AppFramework.Runtime;
using SourceCode.Forms.AppFramework.Runtime.Mail;
using SourceCode.Forms.AppFramework;
using SourceCode.EnvironmentSettings.Client;
using System.Reflection;

namespace SourceCode.Forms.AppFramework
{
	#region internal interface IAlwaysPresentControlsProvider
	internal interface IAlwaysPresentControlsProvider
	{
		void Add(Type controlType);
		void UpdateAsAdded(Type controlType);
		void ProvideContent(IBundleInfoCollection controlBundles);
	}
	#endregion

	#region public interface IBundlingFileGenerator
	/// <summary>
	/// The <see cref="IBundlingFileGenerator"/> is the definition of a object that has functionality to verify and create bundling files on the file system
	/// </summary>
	public interface IBundlingFileGenerator
	{
		/// <summary>
		/// Get the path that bundling files should be created
		/// </summary>
		string BaseGenerationPath
		{
			get;
		}
		/// <summary>
		/// Check to see where, if needed, create physical bundle <see cref="IBundlingFileGenerator"/> object
		/// </summary>
		bool CheckCreatePhysicalBundle(string bundleName, List<Assembly> assemblies, Dictionary<string, string> assemblyFileHashes, bool isCssBundle, bool onlyVerifyFirstAssembly = false, string bundleIncludeDirectory = null, List<string> bundleIncludeDirectoryExclusions = null);
		/// <summary>
		/// Check to see where, if needed, create physical bundle <see cref="IBundlingFileGenerator"/> object
		/// </summary>
		bool CheckCreatePhysicalBundle(string bundleName, Assembly assembly, Dictionary<string, string> assemblyFileHashes, bool isCssBundle, string bundleIncludeDirectory = null, List<string> bundleIncludeDirectoryExclusions = null);
		/// <summary>
		/// Generate static <see cref="IBundlingFileGenerator"/>, on file system of the processing files
		/// </summary>
		void GenerateStaticBundleFiles(Dictionary<string, List<StaticBundleFileVersionInfo>> _bundleFilesToBeProcessed);
		/// <summary>
		/// Get generation assembly information for <see cref="IBundlingFileGenerator"/>
		/// </summary>
		List<StaticBundleFileVersionInfo> GetGenerationAssemblyVersionsForBundle(IEnumerable<Assembly> assembyList, Dictionary<string, string> assemblyFileHashes);
		/// <summary>
		/// Get generation assembly information for <see cref="IBundlingFileGenerator"/>
		/// </summary>
		List<StaticBundleFileVersionInfo> GetGenerationAssemblyVersionsForBundle(Assembly assembly, Dictionary<string, string> assemblyFileHashes);
		/// <summary>
		/// Get generation assembly information for <see cref="IBundlingFileGenerator"/>
		/// </summary>
		StaticBundleFileVersionInfo GetGenerationAssemblyVersionForBundle(Assembly assembly, Dictionary<string, string> assemblyFileHashes);
		/// <summary>
		/// Get static bundle path for <see cref="IBundlingFileGenerator"/>
		/// </summary>
		string GetStaticBundlePath(string bundleName, string fileExtension, bool isCssBundle);
	}
	#endregion

	#region internal interface IDefinitionProvider
	internal interface IDefinitionProvider
	{
		T GetInfoItem<T>(Guid guid) where T : IBaseNamedObject;
		T GetItem<T>(Guid guid) where T : IClientObject;
	}
	#endregion

	#region internal interface IEnvironmentFieldValueProvider
	internal interface IEnvironmentFieldValueProvider
	{
		SourceCode.EnvironmentSettings.Client.EnvironmentFieldCollection GetEnvironmentFields();
	}
	#endregion

	#region internal interface IMailResolver
	internal interface IMailResolver
	{
		BaseMail Resolve(MailType mailType);
	}
	#endregion

	#region internal interface IRuntimeSecurityProvider
	internal interface IRuntimeSecurityProvider
	{
		/// <summary>
		/// These two flags tell whether method and process names are sent in obscured form.
		/// DecryptSmartObjectMethodNames reverses the method names on a smart object.
		/// </summary>
		bool ObfuscateMethodNames { get; set; }
		bool ObfuscateProcessNames { get; set; }
		void DecryptSmartObjectMethodNames(BrokerSmartObject smartObject);
	}
	#endregion

	#region internal interface ISmartObjectIntegrator
	internal interface ISmartObjectIntegrator
	{
		/// <summary>
		/// SOInstances holds the smart object instances created during execution.
		/// CleanupSOInstances is meant to release them.
		/// </summary>
		Queue<SmartObject> SOInstances { get; set; }
		SmartObjectClientServer SmoClientServer { get; set; }
		bool IsServerExecution { get; set; }
		List<DependencyResult> DependencyResults { get; }
		BrokerObjectCollection SmartObjectExecution(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData);
		void AdaptDependenciesForBrokerObject(BrokerCollectionSet resultSet);
		void CleanupSOInstances();
		SmartObject GetSmartObjectFromGuid(Guid guid);
		JoinDetails ReOrderJoins(JoinDetails joinDetails);
		/// <summary>
		/// Adds a join between a property on one smart object method and a property on another, and
		/// returns the updated join details.
		/// </summary>
		JoinDetails AddJoin(JoinDetails joinDetails, SmartObject fromSO, string fromMethodToExecute, string fromProperty, SmartObject toSO, string toMethodToExecute, string toProperty);
		List<string> GetSmartObjectPropertyNamesForMethod(Guid soGuid, string soMethod, bool isList, bool excludeComplexTypesFromFilter);
		void SetInputPropertyValue(SmartMethodBase thisMethod, string propertyName, bool cleared, string value, bool excludeFileImage);
	}
	#endregion

	#region internal interface ISmartObjectPropertyResolver
	internal interface ISmartObjectPropertyResolver
	{
		string ReturnPropertyValue(SmartProperty smartprop, bool outputFileData);
		string ReturnPropertyName(SmartProperty smartprop);
	}
	#endregion

	#region internal interface IWorkflowIntegrator
	internal interface IWorkflowIntegrator
	{
		BrokerObjectCollection HandleWorkflowMethods(BrokerProcess process, WorkflowBrokerMetaData metaData);
	}
	#endregion

}
