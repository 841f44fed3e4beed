/*
 * Runs form-runtime broker requests against SmartObject and workflow services and returns their
 * results as JSON. WorkXmlToApi parses the request XML into packages and decrypts SmartObject
 * method names and process names, unless the parsed collection came from the cache. It then runs
 * the packages in order, feeding earlier results into later inputs, attaches dependency results,
 * and encrypts names in the results before writing them out. List methods become filtered, sorted,
 * paged and possibly joined queries, while scalar methods run directly. Definitions fetched by
 * GetSmartObjectFromGuid are queued in SOInstances until CleanupSOInstances returns them to the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using System.Text.RegularExpressions;
using System.Web;
using SourceCode.Xml;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Utilities;
using WC = SourceCode.Forms.Controls.Web;
using AF = SourceCode.Forms.AppFramework;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.WebDesigner.Management;
using SourceCode.Data.SmartObjectsClient;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Text;
using System.Data;
using System.Configuration;
using System.Collections;
using SourceCode.Json;
using SourceCode.Forms.AppFramework.Runtime.EnvField;
using SourceCode.Forms.AppFramework.Runtime.Mail;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// Instance state lives for the lifetime of one instance: the culture copies, lazily read
	/// settings, client, dependency list and SmartObject queue. The temp-file timer, its age
	/// setting and the file-name regex are static and are set up once by the static constructor.
	/// </summary>
	internal class FormRuntime : IRuntimeSecurityProvider, ISmartObjectIntegrator
	{
		#region Properties

		/// <summary>
		/// Culture name taken from the SmartObject.ExecutionCulture app setting; while it is null
		/// or empty, SmartObjects run under the thread's own culture.
		/// </summary>
		private string _executionCultureName;
		/// <summary>
		/// Rebuilt by the ExecutionCultureName getter and setter. CreateSpecificCulture turns a
		/// neutral name such as "fr" into a region culture, which CurrentCulture needs.
		/// </summary>
		private CultureInfo _executionCulture;
		private CultureInfo _executionUICulture;

		internal string ExecutionCultureName
		{
			get
			{
				// The getter rereads the app setting while the name is empty and rebuilds both
				// culture objects on every read, so reading this property is what fills
				// _executionCulture before SetExecutionCulture assigns it.
				if (String.IsNullOrEmpty(_executionCultureName))
					_executionCultureName = ConfigurationManager.AppSettings["SmartObject.ExecutionCulture"];
				if (String.IsNullOrEmpty(_executionCultureName))
				{
					_executionCulture = null;
					_executionUICulture = null;
				}
				else
				{
					_executionCulture = CultureInfo.CreateSpecificCulture(_executionCultureName);
					_executionUICulture = CultureInfo.GetCultureInfo(_executionCultureName);
				}
				return _executionCultureName;
			}
			// Assigning null or empty turns the override off here, but the getter falls back to
			// the app setting again on its next read.
			set
			{
				_executionCultureName = value;
				if (String.IsNullOrEmpty(_executionCultureName))
				{
					_executionCulture = null;
					_executionUICulture = null;
				}
				else
				{
					_executionCulture = CultureInfo.CreateSpecificCulture(_executionCultureName);
					_executionUICulture = CultureInfo.GetCultureInfo(_executionCultureName);
				}
			}
		}

		/// <summary>
		/// Reading ExecutionCultureName both checks the setting and refreshes _executionCulture, so
		/// the assignment never uses a stale culture object. Only CurrentCulture changes;
		/// CurrentUICulture is left as it is.
		/// </summary>
		internal void SetExecutionCulture()
		{
			if (!String.IsNullOrEmpty(ExecutionCultureName))
				Thread.CurrentThread.CurrentCulture = _executionCulture;
		}

		/// <summary>
		/// Restores the culture captured when this instance was constructed, not whatever was
		/// current just before SetExecutionCulture. Like SetExecutionCulture, it does nothing when
		/// no execution culture is configured.
		/// </summary>
		internal void RevertCulture()
		{
			if (!String.IsNullOrEmpty(ExecutionCultureName))
				Thread.CurrentThread.CurrentCulture = _actualCulture;
		}

		/// <summary>
		/// Null means the setting has not been read yet, so each value is read from configuration
		/// at most once per instance unless a setter assigns it first.
		/// </summary>
		private bool? _obfuscateProcessNames;
		private bool? _obfuscateMethodNames;
		private bool? _runtimeListViewRowCount;

		public bool ObfuscateProcessNames
		{
			get
			{
				// A missing setting defaults to "true". The value is lower-cased because
				// XmlConvert.ToBoolean accepts only "true", "false", "1" and "0". Any other text,
				// such as "yes", throws FormatException from this getter.
				if (!_obfuscateProcessNames.HasValue)
					_obfuscateProcessNames = System.Xml.XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ObfuscateProcessNames"] ?? "true").ToLowerInvariant());
				return _obfuscateProcessNames.Value;
			}
			set
			{
				_obfuscateProcessNames = value;
			}
		}
		public bool ObfuscateMethodNames
		{
			get
			{
				// Same rules as the process-name switch: default "true", lower-cased, and
				// FormatException for any text XmlConvert.ToBoolean rejects.
				if (!_obfuscateMethodNames.HasValue)
					_obfuscateMethodNames = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ObfuscateMethodNames"] ?? "true").ToLowerInvariant());
				return _obfuscateMethodNames.Value;
			}
			set
			{
				_obfuscateMethodNames = value;
			}
		}

		/// <summary>
		/// Rewrites the encrypted method and process names in incoming packages, in place, into
		/// plain names, checking each one against the object or method it was issued for. The first
		/// failure from the decrypt helpers, a SmartFormUnauthorizedAccessException, ends the loop
		/// and propagates.
		/// </summary>
		internal void Decrypt(BrokerPackageCollection packages)
		{
			ThrowHelper.CheckNull(nameof(packages), packages);
			// Names are used exactly as sent when the collection is empty or when both encryption
			// switches are off.
			if (packages.Count == 0)
				return;
			if (!ObfuscateMethodNames && !ObfuscateProcessNames)
				return;
			// Read once before the loop; these flags only gate the per-package type checks below.
			bool smartObjectCall = packages.HasSmartObjects;
			bool processCall = packages.HasProcesses;
			try
			{
				foreach (BrokerPackage package in packages)
				{
					#region SmartObject
					if (ObfuscateMethodNames && smartObjectCall)
					{
						if (package.Item is BrokerSmartObject smartObject)
						{
							DecryptSmartObjectMethodNames(smartObject);
						}
					}
					#endregion SmartObject

					#region Process
					if (ObfuscateProcessNames && processCall)
					{
						//Handle method name obfuscation in item parameter.
						string processMethod = null;
						// The workflow method in the metadata is the prefix the process name was
						// paired with when it was encrypted. When it is absent, processMethod
						// stays null and DecryptProcessText's null-or-empty check rejects it.
						if (package.MetaData is WorkflowBrokerMetaData backgroundProperties)
							if (!String.IsNullOrEmpty(backgroundProperties.Method))
								processMethod = backgroundProperties.Method;

						//Handle the Process Node
						if (package.Item is BrokerProcess processInfo)
						{
							// Both the process name and the instance full name carry the same
							// method prefix, so both are checked against processMethod.
							if (!String.IsNullOrEmpty(processInfo.Name))
								processInfo.Name = DecryptProcessText(processInfo.Name, processMethod);
							if (processInfo.ProcessInstance != null && !String.IsNullOrEmpty(processInfo.ProcessInstance.FullName))
								processInfo.ProcessInstance.FullName = DecryptProcessText(processInfo.ProcessInstance.FullName, processMethod);
						}
					}
					#endregion Process
				}
			}
			finally
			{
				// DecryptSmartObjectMethodNames fetches definitions through
				// GetSmartObjectFromGuid, which queues them, so they are returned to the cache
				// here even when decryption throws.
				CleanupSOInstances();
			}
		}

		/// <summary>
		/// Association methods are checked against the associated object's guid and name, and
		/// display methods against the display object's, not the parent's.
		/// </summary>
		public void DecryptSmartObjectMethodNames(BrokerSmartObject smartObject)
		{
			// The fetched definition supplies the guid and name that the decrypted text must name.
			// A fetch failure throws RuntimeException, and the fetched instance is queued in
			// SOInstances.
			SmartObject so = GetSmartObjectFromGuid(smartObject.Guid);

			if (smartObject.Method != null && !String.IsNullOrEmpty(smartObject.Method.Name))
				smartObject.Method.Name = DecryptSmoMethodText(smartObject.Method.Name, so.Guid, so.Name);
			foreach (BrokerAssociation association in smartObject.Associations)
			{
				// Associations whose AssociationSO does not parse as a guid are left untouched,
				// including their display method.
				if (GuidHelper.TryParse(association.AssociationSO, out Guid assocGuid))
				{
					if (!String.IsNullOrEmpty(association.AssociationMethod) || !String.IsNullOrEmpty(association.DisplayMethod))
					{
						SmartObject assocSo = GetSmartObjectFromGuid(assocGuid);
						if (!String.IsNullOrEmpty(association.AssociationMethod))
							association.AssociationMethod = DecryptSmoMethodText(association.AssociationMethod, assocSo.Guid, assocSo.Name);
						if (!String.IsNullOrEmpty(association.DisplayMethod))
						{
							// Display methods are checked against DisplaySO when it parses as a
							// guid, otherwise against the associated object. Example: with
							// DisplaySO empty and AssociationSO set to guid A, the display method
							// must have been encrypted for A.
							SmartObject displaySo = GuidHelper.TryParse(association.DisplaySO, out Guid displayGuid) ? GetSmartObjectFromGuid(displayGuid) : assocSo;
							association.DisplayMethod = DecryptSmoMethodText(association.DisplayMethod, displaySo.Guid, displaySo.Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Counterpart of Decrypt for outgoing results. SmartObject group methods and process names
		/// are replaced in place with encrypted text, which the client sends back and Decrypt then
		/// ties to the same object or method.
		/// </summary>
		internal void Encrypt(BrokerCollectionSet collectionSet)
		{
			ThrowHelper.CheckNull(nameof(collectionSet), collectionSet);
			if (collectionSet.Count == 0)
				return;
			if (!ObfuscateMethodNames && !ObfuscateProcessNames)
				return;
			foreach (BrokerObjectCollection objectCollection in collectionSet)
			{
				string smoName = null;
				Guid smoGuid = Guid.Empty;
				// The workflow method comes from the collection's metadata and is shared by every
				// process item in it; EncryptProcessName rejects it when it is null or empty.
				string processMethod = null;

				if (objectCollection.MetaData is WorkflowBrokerMetaData workflowMetaData)
					processMethod = workflowMetaData.Method;

				foreach (BrokerItem item in objectCollection)
				{
					if (ObfuscateMethodNames)
					{
						if (item is BrokerObject smoItem)
						{
							if (smoItem.Group != null) // This should always succeed at this point
							{
								smoName = smoItem.Group.Name;
								smoGuid = smoItem.Group.ParentGuid;
								// Items whose group has no name keep their method name
								// unencrypted.
								if (!String.IsNullOrEmpty(smoName) && !String.IsNullOrEmpty(smoItem.Group.Method)) //Validate again... but just to be safe
									smoItem.Group.Method = EncryptSmoMethod(smoItem.Group.Method, smoGuid, smoName);
							}
						}
					}

					if (ObfuscateProcessNames)
					{
						if (item is BrokerProcess processInfo)
						{
							//Now handle the process node
							if (!String.IsNullOrEmpty(processInfo.Name))
								processInfo.Name = EncryptProcessName(processMethod, processInfo.Name);
							// The instance full name is encrypted with the same method prefix as
							// the process name, matching what Decrypt checks.
							if (processInfo.ProcessInstance != null && !String.IsNullOrEmpty(processInfo.ProcessInstance.FullName))
								processInfo.ProcessInstance.FullName = EncryptProcessName(processMethod, processInfo.ProcessInstance.FullName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Encrypts the text "identifier,method" under the SMOMethodExecAuth purpose. The
		/// identifier is the guid in its default lower-case form when the guid is set, otherwise
		/// the name. Example: Guid.Empty, name "Orders" and method "Load" encrypt "Orders,Load".
		/// </summary>
		internal string EncryptSmoMethod(string methodName, Guid smoGuid, string smoName)
		{
			if (smoGuid == Guid.Empty)
				ThrowHelper.CheckNullOrEmpty(nameof(methodName), methodName);
			if (String.IsNullOrEmpty(smoName))
				ThrowHelper.CheckEmpty(nameof(smoGuid), smoGuid);
			return MachineKeyUtility.Encrypt($"{(smoGuid != Guid.Empty ? smoGuid.ToString() : smoName)},{methodName}", true, "SMOMethodExecAuth");
		}

		/// <summary>
		/// Encrypts "method,name" under WORKFLOWPROCESS_AUTH_PURPOSE after both parts pass the
		/// null-or-empty checks. Example: method "Start" and name "Approval" encrypt
		/// "Start,Approval".
		/// </summary>
		internal string EncryptProcessName(string method, string name)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(method), method);
			ThrowHelper.CheckNullOrEmpty(nameof(name), name);
			return MachineKeyUtility.Encrypt($"{method},{name}", true, WORKFLOWPROCESS_AUTH_PURPOSE);
		}

		/// <summary>
		/// Decrypts under the same purpose EncryptSmoMethod uses and splits the text at the first
		/// comma, so the identifier cannot contain a comma but the method name may. Every failure,
		/// including an identifier mismatch or a missing comma, is logged and rethrown as
		/// SmartFormUnauthorizedAccessException with the generic unauthorised-access message.
		/// </summary>
		internal string DecryptSmoMethodText(string smartObjMethodText, Guid smoGuid, string smoName)
		{
			//Will throw and exception if not encrypted
			ThrowHelper.CheckNullOrEmpty(nameof(smartObjMethodText), smartObjMethodText);
			try
			{
				string decryptedText = MachineKeyUtility.Decrypt(smartObjMethodText, true, "SMOMethodExecAuth");
				if (!String.IsNullOrEmpty(decryptedText))
				{
					//Retrieves the index of the first String separator
					int separatorIndex = decryptedText.IndexOf(',');
					if (separatorIndex >= 0)
					{
						string smoID = decryptedText.Substring(0, separatorIndex);
						// Guid.ToString() gives the lower-case hyphenated form that
						// EncryptSmoMethod wrote, and Contains is case-sensitive. Example:
						// decrypted "Orders,Load" with smoName "orders" passes the name test and
						// yields "Load".
						if (smoID.Contains(smoGuid.ToString()) || (!String.IsNullOrEmpty(smoName) && smoID.Equals(smoName, StringComparison.InvariantCultureIgnoreCase)))
							smartObjMethodText = decryptedText.Substring(separatorIndex + 1);
						else
							throw new SmartFormUnauthorizedAccessException("Decrypted SmartObject ID is not correct");
					}
					else
						throw new InvalidDataException("Decrypted SmartObject method text is not in the correct format");
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "FormRuntime", "FormRuntime", "Error decrypting smartObjMethodText: " + ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.ErrorAndWarning);
				throw new SmartFormUnauthorizedAccessException(Resources.RuntimeMessages.UnauthorisedSMOAccess);
			}
			return smartObjMethodText;
		}

		/// <summary>
		/// Counterpart of EncryptProcessName: the text before the first comma must equal
		/// processMethod, ignoring case, and the rest becomes the name. Example: "Start,Approval"
		/// with processMethod "start" returns "Approval". Any failure is logged and rethrown as
		/// unauthorised process access.
		/// </summary>
		private string DecryptProcessText(string processText, string processMethod)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(processText), processText);
			ThrowHelper.CheckNullOrEmpty(nameof(processMethod), processMethod);
			try
			{
				string decryptedText = MachineKeyUtility.Decrypt(processText, true, WORKFLOWPROCESS_AUTH_PURPOSE);
				if (!String.IsNullOrEmpty(decryptedText))
				{
					int separatorIndex = decryptedText.IndexOf(',');
					if (separatorIndex >= 0 && decryptedText.Length > separatorIndex)
					{
						string method = decryptedText.Substring(0, separatorIndex);
						if (String.Equals(method, processMethod, StringComparison.OrdinalIgnoreCase))
							processText = decryptedText.Substring(separatorIndex + 1);
						else
							throw new SmartFormUnauthorizedAccessException("Decrypted Process Method is not correct");
					}
					else
						throw new InvalidDataException("Decrypted Process text is not in the correct format");
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "FormRuntime", "FormRuntime", "Error decrypting processText: " + ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.ErrorAndWarning);
				throw new SmartFormUnauthorizedAccessException(Resources.RuntimeMessages.UnauthorisedProcessAccess);
			}
			return processText;
		}

		private bool? _connectAsAppPool;
		/// <summary>
		/// Cached copy of ConnectionClass.ConnectAsAppPool. When it is true and the call is not
		/// server-side, VerifyAnonymousRequestForSmartObject checks the request's access token.
		/// </summary>
		internal bool ConnectAsAppPool
		{
			get
			{
				if (!_connectAsAppPool.HasValue)
					_connectAsAppPool = ConnectionClass.ConnectAsAppPool;
				return (bool)_connectAsAppPool;
			}
			set
			{
				_connectAsAppPool = value;
			}
		}

		internal bool RuntimeListViewRowCount
		{
			get
			{
				if (!_runtimeListViewRowCount.HasValue)
				{
					// Only the exact text "true" turns this on. "True", "1" or a missing setting
					// leave it off.
					string runtimeListViewRowCountSetting = System.Configuration.ConfigurationManager.AppSettings["SmartObject.RuntimeListViewRowCount"];
					//Default if not in the web.config file is false
					if (String.IsNullOrEmpty(runtimeListViewRowCountSetting))
						_runtimeListViewRowCount = false;
					else
						_runtimeListViewRowCount = (runtimeListViewRowCountSetting == "true");
				}
				return (bool)_runtimeListViewRowCount;
			}
			set
			{
				_runtimeListViewRowCount = value;
			}
		}
		/// <summary>
		/// ExecuteScalarMethod adds entries here and AdaptDependenciesForBrokerObject consumes
		/// them; each entry is matched against the result set by the identity of its Results
		/// collection.
		/// </summary>
		public List<DependencyResult> DependencyResults
		{
			get
			{
				if (_dependencyResults == null)
					_dependencyResults = new List<DependencyResult>();
				return _dependencyResults;
			}
			set
			{
				_dependencyResults = value;
			}
		}

		/// <summary>
		/// Holds every definition handed out by GetSmartObjectFromGuid until CleanupSOInstances
		/// returns each one to the cache with PutSmartObjectInstance.
		/// </summary>
		public Queue<SmartObject> SOInstances
		{
			get
			{
				if (_soInstances == null)
					_soInstances = new Queue<SmartObject>();
				return _soInstances;
			}
			set
			{
				_soInstances = value;
			}
		}

		// Access Token enabled requests must have their own client server instance that is setup and authenticed with the information contained in the token
		public SmartObjectClientServer SmoClientServer
		{
			get
			{
				// Created on first use by GetAuthenticatedSmartObjectClientServerForRuntime and
				// then reused by every execution on this instance.
				if (_smoClientServer == null)
					_smoClientServer = GetAuthenticatedSmartObjectClientServerForRuntime();
				return _smoClientServer;
			}
			set
			{
				_smoClientServer = value;
			}
		}

		/// <summary>
		/// When true, VerifyAnonymousRequestForSmartObject skips its token check even on app-pool
		/// connections.
		/// </summary>
		public bool IsServerExecution { get; set; }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Runs one SmartObject package in this order: token check, definition fetch, culture
		/// switch, inputs applied, then list or scalar execution. A method name the definition
		/// lacks produces an empty collection rather than an error. Exceptions are logged and
		/// rethrown, and the culture is reverted in every case.
		/// </summary>
		public BrokerObjectCollection SmartObjectExecution(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData)
		{
			ThrowHelper.CheckNull(nameof(brokerSmo), brokerSmo);
			ThrowHelper.CheckNull(nameof(brokerMetaData), brokerMetaData);

			BrokerObjectCollection results = null;
			try
			{
				//SmartObject Name, when querying by SmartObject Guid is being returned Guid, so store for comparison against
				Guid sobjGuid = brokerSmo.Guid;

				//If the request is made using an access token, verify that the guid matches what the token was created for
				VerifyAnonymousRequestForSmartObject(sobjGuid);

				//SmartObject Name, when querying by SmartObject Guid is being returned Guid, so store for comparison against
				SmartObject sobj = GetSmartObjectFromGuid(sobjGuid);

				//Set the culture for execution ok, though it might change for some methods
				SetExecutionCulture();

				BrokerMethod brokerMethod = brokerSmo.Method;
				// When called through WorkXmlToApi(Stream, Stream), this name is already plain
				// text, because Decrypt ran on the collection before it was cached.
				SmartMethodBase thisMethod = GetSmartMethodByName(sobj, brokerMethod.Name);
				if (thisMethod != null)
				{
					// Set before the list path runs because the join, filter and sort builders
					// read MethodToExecute from sobj.
					sobj.MethodToExecute = brokerMethod.Name;
					sobj.ResultName = brokerSmo.ResultName;

					//Apply Inputs
					ApplySmartMethodInputs(brokerSmo, thisMethod);

					//List or Scalar Execution based on MethodType
					if (thisMethod.Type == MethodType.List)
					{
						// Starts from the culture captured at construction; GetExecutingCulture
						// may replace it with a supported, default or fallback locale before
						// locale inputs are filled.
						string actualCulture = GetExecutingCulture(brokerMetaData, _actualCulture.Name);
						//Special case to handle locale filters
						ApplyLocaleFiltering(new SmartMethodWrapper(thisMethod), actualCulture);
						results = ExecuteListMethod(brokerSmo, brokerMetaData, sobj, brokerMethod, thisMethod);
					} 
					else
					{
						results = ExecuteScalarMethod(brokerSmo, brokerMetaData, sobj, thisMethod);
					}
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "SmartObjectExecution", "Exception:" + exc, LogType.ErrorAndWarning);
				throw;
			}
			finally
			{
				//Always revert to actual culture when done
				RevertCulture();
			}

			// A method that was not found leaves results null, so callers still receive an empty
			// collection.
			return results ?? new BrokerObjectCollection();
		}

		/// <summary>
		/// Chooses the locale given to localisation inputs. Translation applies only when the
		/// metadata ID resolves to a view or form and the matching feature is on: system
		/// translation in system context, or user translation plus the item's AllowTranslations
		/// otherwise. Every path that is not translatable, or has no acceptable locale, returns the
		/// system fallback.
		/// </summary>
		internal string GetExecutingCulture(SmartObjectBrokerMetaData brokerMetaData, string actualCulture)
		{
			string executingCulture = actualCulture;

			bool execTranslatable = false;

			bool isSystem = brokerMetaData.ContextIsSystem;
			var result = TryGetViewOrFormForSMO(brokerMetaData);
			// A view takes precedence over a form. A null tuple, meaning neither was found, leaves
			// both locals null, so translation is off.
			View view = result?.Item1;
			Form form = result?.Item2;

			if (view == null)
			{
				if (form == null)
					execTranslatable = false;
				else
					execTranslatable = (isSystem && Features.SystemTranslationEnabled()) || (!isSystem && Features.UserTranslationEnabled() && form.AllowTranslations);
			}
			else
				execTranslatable = (isSystem && Features.SystemTranslationEnabled()) || (!isSystem && Features.UserTranslationEnabled() && view.AllowTranslations);

			if (execTranslatable)
			{
				List<string> supportedCultures = GetSupportedLocales();

				if (isSystem)
				{
					// Example: in system context, a requested "fr-FR" with supported locales
					// ["en-US","de-DE"] returns the fallback, which is "en-US" unless the cache
					// holds another.
					if (!supportedCultures.Contains(executingCulture))
						return GetSystemFallback();

					return executingCulture;
				}
				else
				{
					List<string> userLocales = GetUserLocales();
					if (userLocales.Contains(executingCulture))
						return executingCulture;

					// Example: in user context, when "fr-FR" is not a user runtime language and
					// the default locale "de-DE" is supported, "de-DE" is returned.
					string defaultLocale = GetDefaultLocale();
					if (!supportedCultures.Contains(defaultLocale))
						return GetSystemFallback();

					return defaultLocale;
				}
			}

			return GetSystemFallback();
		}

		private string GetSystemFallback()
		{
			// When no fallback is cached, "en-US" is stored and returned, which seeds the cache on
			// first use.
			string systemFallbackLocale = Cache.GetSystemFallbackLocale();

			if (systemFallbackLocale != null)
				return systemFallbackLocale;

			systemFallbackLocale = "en-US";
			Cache.SetSystemFallbackLocale(systemFallbackLocale);

			return systemFallbackLocale;
		}

		private string GetDefaultLocale()
		{
			// Uses the cached default locale when it is not blank. Otherwise it takes the
			// LocaleCode of the first row of ManagementSite_DefaultLanguage.GetList. A failure is
			// logged and returns an empty string without caching it, so the next call queries
			// again. The client is cleaned up in every case.
			string defaultLocale = Cache.GetDefaultLocale();

			if (!string.IsNullOrWhiteSpace(defaultLocale))
				return defaultLocale;

			SmartObjectClientServer soClient = ConnectionClass.GetSmartObjectClient();
			try
			{
				SmartObject smo = soClient.GetSmartObject("ManagementSite_DefaultLanguage");
				SmartMethodBase getDefaultLanguagesMethod = GetSmartMethodByName(smo, "GetList");
				smo.MethodToExecute = getDefaultLanguagesMethod.Name;

				using (SmartObjectReader reader = soClient.ExecuteListReader(smo))
				{
					// Only the first row is read.
					reader.Read();

					string columnName = "LocaleCode";
					int columnOrdinal = reader.GetOrdinal(columnName);
					defaultLocale = reader.GetString(columnOrdinal);
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "GetDefaultLocale", "Exception:" + exc, LogType.ErrorAndWarning);
				return string.Empty;
			}
			finally
			{
				ConnectionClass.Cleanup(soClient);
			}

			Cache.SetDefaultLocale(defaultLocale);

			return defaultLocale;
		}

		private List<string> GetUserLocales()
		{
			// Uses the cached list when it is not null. Otherwise it collects every LocalCode from
			// TranslationService_TranslationLanguageChoice.GetRuntimeLanguageChoices. A failure
			// returns a new empty list that is not cached, while a successful empty result is
			// cached and reused.
			List<string> userLocales = Cache.GetUserLocales();

			if (userLocales != null)
				return userLocales;

			userLocales = new List<string>();

			SmartObjectClientServer soClient = ConnectionClass.GetSmartObjectClient();
			try
			{
				SmartObject smo = soClient.GetSmartObject("TranslationService_TranslationLanguageChoice");
				SmartMethodBase getRuntimeLanguagesMethod = GetSmartMethodByName(smo, "GetRuntimeLanguageChoices");
				smo.MethodToExecute = getRuntimeLanguagesMethod.Name;

				using (SmartObjectReader reader = soClient.ExecuteListReader(smo))
				{
					while (reader.Read())
					{
						string columnName = "LocalCode";
						int columnOrdinal = reader.GetOrdinal(columnName);
						string locale = reader.GetString(columnOrdinal);

						userLocales.Add(locale);
					}
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "GetUserLocales", "Exception:" + exc, LogType.ErrorAndWarning);
				return new List<string>();
			}
			finally
			{
				ConnectionClass.Cleanup(soClient);
			}

			Cache.SetUserLocales(userLocales);

			return userLocales;
		}

		private List<string> GetSupportedLocales()
		{
			// Same caching rules as GetUserLocales, but the data comes from the
			// GetManagementWorkspaceLanguage method, and these are the locales GetExecutingCulture
			// accepts.
			List<string> supportedLocales = Cache.GetSupportedLocales();

			if (supportedLocales != null)
				return supportedLocales;

			supportedLocales = new List<string>();

			SmartObjectClientServer soClient = ConnectionClass.GetSmartObjectClient();
			try
			{
				SmartObject smo = soClient.GetSmartObject("TranslationService_TranslationLanguageChoice");
				SmartMethodBase getMangementSupportedLanguagesMethod = GetSmartMethodByName(smo, "GetManagementWorkspaceLanguage");
				smo.MethodToExecute = getMangementSupportedLanguagesMethod.Name;

				using (SmartObjectReader reader = soClient.ExecuteListReader(smo))
				{
					while (reader.Read())
					{
						string columnName = "LocalCode";
						int columnOrdinal = reader.GetOrdinal(columnName);
						string locale = reader.GetString(columnOrdinal);

						supportedLocales.Add(locale);
					}
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "GetSupportedLocales", "Exception:" + exc, LogType.ErrorAndWarning);
				return new List<string>();
			}
			finally
			{
				ConnectionClass.Cleanup(soClient);
			}

			Cache.SetSupportedLocales(supportedLocales);

			return supportedLocales;
		}

		/// <summary>
		/// Treats the metadata ID as the guid of either a view or a form, trying the view first. It
		/// returns null for a null ID, a non-guid, an empty guid, neither item found, or any
		/// exception; every one of those cases except a null ID is logged.
		/// </summary>
		internal Tuple<View, Form> TryGetViewOrFormForSMO(SmartObjectBrokerMetaData brokerMetaData)
		{
			Tuple<View, Form> result = null;

			try
			{
				Guid guid;
				View view = null;
				Form form = null;

				if (brokerMetaData.ID == null)
					return result;

				if (Guid.TryParse(brokerMetaData.ID.ToUpperInvariant(), out guid))
				{
					if (guid == Guid.Empty)
					{
						Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "TryGetFormOrViewForSMO", "SmartObject not associated with any Form or View.", LogType.ErrorAndWarning);
						return null;
					}

					view = GetView(guid);
					if (view == null)
					{
						form = GetForm(guid);
						if (form == null)
						{
							Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "TryGetFormOrViewForSMO", "SmartObject not associated with any Form or View.", LogType.ErrorAndWarning);
							return null;
						}
						else
						{
							result = new Tuple<View, Form>(null, form);
							return result;
						}
					}
					else
					{
						result = new Tuple<View, Form>(view, null);
						return result;
					}
				}

				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "TryGetFormOrViewForSMO", "Provided ID is not valid Guid.", LogType.ErrorAndWarning);
				return null;
			}
			catch (Exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "SMOShouldTranslate", "Error retrieving View or Form associated with SmartObject", LogType.ErrorAndWarning);
				return result;
			}
		}

		/// <summary>
		/// A missing view is thrown only to reach the catch, so not-found and any other error are
		/// both logged and give null. The forms client is cleaned up whenever it was created.
		/// </summary>
		internal View GetView(Guid id)
		{
			FormsClient formsClient = null;
			try
			{
				formsClient = ConnectionClass.GetFormsClient();
				View view = formsClient.GetView(id);

				if (view == null)
					throw new ViewNotFoundException(id);

				return view as View;
			}
			catch (Exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "GetView", "Error retrieiving View associated with SmartObject", LogType.ErrorAndWarning);
				return null;
			}
			finally
			{
				if (formsClient != null)
					ConnectionClass.Cleanup(formsClient);
			}
		}

		/// <summary>
		/// Same pattern as GetView: not-found and errors give null after logging, and the client is
		/// cleaned up.
		/// </summary>
		internal Form GetForm(Guid id)
		{
			FormsClient formsClient = null;
			try
			{
				formsClient = ConnectionClass.GetFormsClient();
				Form form = formsClient.GetForm(id);

				if (form == null)
					throw new FormNotFoundException(id);

				return form as Form;
			}
			catch (Exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "GetForm", "Error retrieiving Form associated with SmartObject", LogType.ErrorAndWarning);
				return null;
			}
			finally
			{
				if (formsClient != null)
					ConnectionClass.Cleanup(formsClient);
			}
		}

		/// <summary>
		/// Executes the method on the request client, converts the returned object into capture
		/// results, and attaches the package's result mappings. When there are results,
		/// ObjectProperty mappings are filled from objects without a row counter. A
		/// DependencyResult is queued unless the conversion produced composite data or
		/// CanDependenciesBeExcluded allows skipping it.
		/// </summary>
		internal BrokerObjectCollection ExecuteScalarMethod(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData, SmartObject sobj, SmartMethodBase thisMethod)
		{
			SmartObject newSmartObject = SmoClientServer.ExecuteScalar(sobj);
			FormsApiToXml formsApiToXml = new FormsApiToXml { SmartObjectToConvert = newSmartObject };
			BrokerObjectCollection results = formsApiToXml.ToCaptureResults(sobj, (SmartObjectBrokerMetaData)brokerMetaData.Clone(), thisMethod); //We have to clone the MetaData because "ToCaptureResults" messes with the PageNumber property
			results.Results = brokerSmo.Results.Clone();

			if (results.Count > 0)
			{
				//We need to apply ResultMappings to fields defined as ObjectProperty so that the results are updated properly in the form
				ReplaceResultMappings(results, ignoreCounter: false);

				//Special case handling for dependencies
				if (!formsApiToXml.ContainsComposite && !CanDependenciesBeExcluded(brokerSmo.Associations, thisMethod.Type))
					DependencyResults.Add(new DependencyResult()
					{
						BrokerSmo = brokerSmo,
						SmartObjectReturn = newSmartObject,
						Metadata = brokerMetaData?.ToJson(),
						Results = results,
						RowCounter = brokerMetaData.RowCounter ?? 0,
						ExecutedMethodType = thisMethod.Type,
						SOIntegrator = this
					});
			}

			return results;
		}

		/// <summary>
		/// Dependencies are excluded when there are no associations, never for Create, and
		/// otherwise only when some association names a ParentControlID. Example: two associations,
		/// method type Read, and one with ParentControlID "ctl1" gives true.
		/// </summary>
		internal static bool CanDependenciesBeExcluded(BrokerAssociationCollection associations, MethodType methodType)
		{
			if (associations.Count == 0)
				return true;

			if (methodType == MethodType.Create)
				return false;

			return associations.FirstOrDefault(association => !String.IsNullOrEmpty(association.ParentControlID)) != null;
		}

		/// <summary>
		/// Builds and runs a list query. It decides whether the target control has a non-composite
		/// display association, builds joins, then adds the filter and the sorters, which go on the
		/// joins when there are any and on the list method otherwise. TypeOfView in the metadata
		/// must parse, case-insensitively, into TypeOfView, or Enum.Parse throws.
		/// </summary>
		private BrokerObjectCollection ExecuteListMethod(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData, SmartObject sobj, BrokerMethod brokerMethod, SmartMethodBase thisMethod)
		{
			string targetControl = brokerMetaData.IDOfControl ?? string.Empty;
			TypeOfView currentViewType = (TypeOfView)Enum.Parse(typeof(TypeOfView), brokerMetaData.TypeOfView, true);

			// Example: IDOfControl "ddl1" and an association with DisplaySO set, IsComposite false
			// and SourceControlID "DDL1" make this true. With no target control it is always
			// false.
			bool targetWithDisplayNotComposite = !string.IsNullOrEmpty(targetControl) && brokerSmo.Associations?.FirstOrDefault(association => !string.IsNullOrEmpty(association.DisplaySO) && !association.IsComposite && association.SourceControlID.Equals(targetControl, StringComparison.OrdinalIgnoreCase)) != null;

			JoinDetails jDetails = ConstructJoinDetailsForAssociations(brokerSmo, sobj, targetWithDisplayNotComposite, currentViewType);
			ConstructFilterClause(brokerMethod, sobj, jDetails);
			ConstructOrderByClauses(brokerMethod, sobj, jDetails);

			FormsApiToXml formsApiToXml = new FormsApiToXml
			{
				Server = SmoClientServer,
				SmartObjectDefinition = sobj,
				JoinDetailsDefinition = jDetails,
				IncludeSuccessMessage = true,
				PageNumber = brokerMetaData.PageNumber ?? 0,
				PageSize = brokerMetaData.PageSize ?? 0,
				TargetControl = targetControl,
				CurrentViewType = currentViewType,
				InstanceGuid = brokerMetaData.InstanceGuid,
				RuntimeListViewRowCount = RuntimeListViewRowCount
			};
			BrokerObjectCollection results = formsApiToXml.ToListResults(thisMethod, false);
			SmartObjectBrokerMetaData metaData = (SmartObjectBrokerMetaData)brokerMetaData.Clone();

			// When the result reports that the page was reset, the returned metadata takes
			// NumberOfPages as its page number.
			if (results.ResetPageNumber == true)
				metaData.PageNumber = results.NumberOfPages;

			results.Results = brokerSmo.Results.Clone();
			results.MetaData = metaData;

			// Only capture views with no target control get ObjectProperty mapping values, and
			// those take the first object holding each field regardless of row counter.
			if (currentViewType == TypeOfView.Capture && String.IsNullOrEmpty(targetControl))
			{
				//We need to apply ResultMappings to fields defined as ObjectProperty so that the results are updated properly in the form
				ReplaceResultMappings(results, ignoreCounter: true);
			}

			return results;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Returns null when there are no joins. Otherwise it lists each join's To object in join
		/// order, keeping repeats, so the filter parser can resolve properties on joined objects.
		/// </summary>
		private SmartObjectList BuildAssociatedSmartObjectList(JoinDetails joinDetails)
		{
			SmartObjectList associatedObjectList = null;
			if (joinDetails.Joins.Count > 0)
			{
				associatedObjectList = new SmartObjectList();
				foreach (Join soJoin in joinDetails.Joins)
					associatedObjectList.SmartObjectsList.Add(soJoin.To);
			}
			return associatedObjectList;
		}

		/// <summary>
		/// Scalar methods are searched before list methods, so a name present in both resolves to
		/// the scalar method; null means neither has it.
		/// </summary>
		private SmartMethodBase GetSmartMethodByName(SmartObject sobj, string methodName)
		{
			SmartMethodBase thisMethod = null;
			if (sobj.Methods.Contains(methodName))
			{
				thisMethod = sobj.Methods[methodName];
			}
			else if (sobj.ListMethods.Contains(methodName))
			{
				thisMethod = sobj.ListMethods[methodName];
			}
			return thisMethod;
		}

		/// <summary>
		/// Parameters are applied first, then properties, so a property mapped to the same input
		/// name as a parameter overwrites it. A property backed by a multi-select first takes the
		/// combined multi-select value.
		/// </summary>
		private void ApplySmartMethodInputs(BrokerSmartObject brokerSmo, SmartMethodBase thisMethod)
		{
			//Pass the Parameters
			foreach (BrokerParameter parameter in brokerSmo.Parameters)
			{
				SetInputPropertyValue(thisMethod, parameter.Name, parameter.Cleared, parameter.Value, false);
			}

			//Pass the Automatic Properties
			foreach (BrokerProperty property in brokerSmo.Properties)
			{
				//An automatic property might be mapped to a multiple select so we should check that
				if ((property.MultipleValues != null) && property.MultipleValues.hasCollection)
				{
					property.Value = property.MultipleValues.Value;
				}
				SetInputPropertyValue(thisMethod, property.Name, property.Cleared, property.Value, false);
			}
		}

		private void ReplaceResultMappings(BrokerObjectCollection results, bool ignoreCounter)
		{
			// Only mappings whose SourceType is ObjectProperty, in any case, are filled; nothing
			// happens when there are none.
			BrokerMappingCollection propResults = new BrokerMappingCollection();
			foreach (BrokerMapping result in results.Results)
			{
				if (result.SourceType.Equals("ObjectProperty", StringComparison.OrdinalIgnoreCase))
				{
					propResults.Add(result);
				}
			}

			if (propResults.Count > 0)
			{
				ReplaceResultset(results, propResults, ignoreCounter);
			}
		}

		/// <summary>
		/// For list views without a targeted display association, only associations with an
		/// OriginalProperty are counted; when none are, no joins are built. Otherwise every
		/// association is passed to AddJoinsForAssociation, counted or not, and the joins are
		/// reordered. A null return switches filtering and sorting to the plain list method.
		/// Example: a list view with two associations, neither with OriginalProperty, gives a count
		/// of 0 and null.
		/// </summary>
		private JoinDetails ConstructJoinDetailsForAssociations(BrokerSmartObject brokerSmo, SmartObject sobj, bool targetWithDisplayNotComposite, TypeOfView typeOfView)
		{
			JoinDetails joinDetails = new JoinDetails { From = sobj };

			Int32 associationCounter = brokerSmo.Associations.Count;
			if ((typeOfView == TypeOfView.List) && !targetWithDisplayNotComposite)
			{
				associationCounter = brokerSmo.Associations.Count(a => !string.IsNullOrEmpty(a.OriginalProperty));
			}

			if (associationCounter > 0)
			{
				foreach (BrokerAssociation association in brokerSmo.Associations)
				{
					AddJoinsForAssociation(sobj, targetWithDisplayNotComposite, ref joinDetails, association);
				}
				//Reorder the joins so the SmartObject are linked
				joinDetails = ReOrderJoins(joinDetails);
			}
			if (joinDetails.Joins.Count == 0)
			{
				joinDetails = null;
			}
			return joinDetails;
		}

		/// <summary>
		/// Fetches the associated and display objects when their IDs parse as guids. Normally it
		/// joins main to associated on OriginalProperty and ValueProperty, then associated to
		/// display. When the target control shows a non-composite display, it joins main directly
		/// to display using AssociatedJoinProperty.
		/// </summary>
		private void AddJoinsForAssociation(SmartObject sobj, bool targetWithDisplayNotComposite, ref JoinDetails joinDetails, BrokerAssociation association)
		{
			string contextType = association.ContextType;
			string contextID = association.ContextID;
			string assocSoID = association.AssociationSO;
			string originalProperty = association.OriginalProperty;
			string assocMethod = association.AssociationMethod;
			string valueProperty = association.ValueProperty;
			string displaySoID = association.DisplaySO;
			string associatedJoinProperty = association.AssociatedJoinProperty;
			string displayMethod = association.DisplayMethod;
			string displayJoinProperty = association.DisplayJoinProperty;

			SmartObject assocSo = null;

			if (Guid.TryParse(assocSoID, out Guid assocGuid))
			{
				assocSo = GetSmartObjectFromGuid(assocGuid);
				// The ResultName makes each joined instance distinguishable for ReOrderJoins and
				// sort lookups. Example: ContextType "View", ContextID "v1" and AssociationSO g
				// give "View_v1_g".
				assocSo.ResultName = contextType + "_" + contextID + "_" + assocSoID;
			}

			SmartObject displaySo = null;

			if (Guid.TryParse(displaySoID, out Guid displayGuid))
			{
				displaySo = GetSmartObjectFromGuid(displayGuid);
				displaySo.ResultName = contextType + "_" + contextID + "_" + displaySoID;
			}

			if (!targetWithDisplayNotComposite)
			{
				if (assocSo != null)
				{
					if (!String.IsNullOrEmpty(originalProperty))
					{
						joinDetails = AddJoin(joinDetails, sobj, sobj.MethodToExecute, originalProperty, assocSo, assocMethod, valueProperty);
					}
					if (displaySo != null)
					{
						joinDetails = AddJoin(joinDetails, assocSo, assocMethod, associatedJoinProperty, displaySo, displayMethod, displayJoinProperty);
					}
				}
			}
			else if (displaySo != null)
			{
				joinDetails = AddJoin(joinDetails, sobj, sobj.MethodToExecute, associatedJoinProperty, displaySo, displayMethod, displayJoinProperty);
			}
		}

		private void ConstructFilterClause(BrokerMethod brokerMethod, SmartObject sobj, JoinDetails joinDetails)
		{
			// No filter text means no filter. With joins, the filter goes on JoinFilter and may
			// reference joined objects; without joins, it is set on the list method being
			// executed.
			if (!String.IsNullOrEmpty(brokerMethod.Filter))
			{
				FormsGetFilterFromXml gftx = new FormsGetFilterFromXml(brokerMethod.Filter) { SmartObjectToInspect = sobj };
				if (joinDetails != null)
				{
					gftx.SmartObjectListToInspect = BuildAssociatedSmartObjectList(joinDetails);
					joinDetails.JoinFilter = (Filter)gftx.ReturnManyFilters();
				}
				else
				{
					sobj.ListMethods[sobj.MethodToExecute].Filter = (Filter)gftx.ReturnManyFilters();
				}
			}
		}

		/// <summary>
		/// A direction starting with "D" in either case, such as "Desc", sorts descending; anything
		/// else, including empty, sorts ascending. With joins, the sort object is looked up by
		/// OrderByResultName. Sorters whose object is not found, or whose property is not valid for
		/// that object's method, are skipped without error.
		/// </summary>
		private void ConstructOrderByClauses(BrokerMethod brokerMethod, SmartObject sobj, JoinDetails joinDetails)
		{
			bool isJoin = (joinDetails != null) ? true : false;
			if (brokerMethod.Sorters.Count > 0)
			{
				foreach (BrokerSorter sorter in brokerMethod.Sorters)
				{
					string direction = sorter.Direction;
					string orderByProperty = sorter.OrderBy;
					string resultName = sorter.OrderByResultName;

					if (!String.IsNullOrEmpty(orderByProperty))
					{
						OrderByDirection dir = OrderByDirection.Ascending;
						if (!String.IsNullOrEmpty(direction) && direction.StartsWith("D", StringComparison.OrdinalIgnoreCase))
						{
							dir = OrderByDirection.Descending;
						}
						SmartObject objectForOrderBy = sobj;
						if (isJoin)
						{
							objectForOrderBy = joinDetails.GetSmartObject(resultName);
						}
						if (objectForOrderBy != null)
						{
							if (ValidateMethodAndPropertyValidityForJoin(objectForOrderBy, objectForOrderBy.MethodToExecute, orderByProperty))
							{
								if (isJoin)
								{
									joinDetails.OrderBy.Add(objectForOrderBy.Properties[orderByProperty], dir);
								}
								else
								{
									sobj.ListMethods[sobj.MethodToExecute].OrderBy.Add(sobj.Properties[orderByProperty], dir);
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Methods

		#region Validation
		/// <summary>
		/// When going from an App Pool connection, the token is generated and sent to the server.  If that token does not contain an SO or the user cannot retrieve the correct SO, then return a message to the user.
		/// </summary>
		/// <param name="soGuid"></param>
		internal void VerifyAnonymousRequestForSmartObject(Guid soGuid)
		{
			// The token header is decoded into a user, token type and guid, and "user_guid" keys
			// the set of SmartObject guids that token allows. A missing key is refused; a null set
			// is treated as not yet populated and allowed; a populated set without soGuid is
			// refused.
			if (ConnectAsAppPool && IsServerExecution == false)
			{
				string user, guid;
				AnonymousAccessTokenType tokenType;
				AnonymousAuthorizationModule.CheckToken(HttpContext.Current.Request.Headers[AnonymousAuthorizationModule.TokenHeaderName], out user, out tokenType, out guid);
				string key = user + "_" + guid;

				//If the AnonymousAccess HashSet doesn't contain this Token, return message to user
				if (!AnonymousAuthorizationModule.AnonymousSMOs.ContainsKey(key))
				{
					throw new SmartFormUnauthorizedAccessException(String.Format(Resources.RuntimeMessages.UnauthorisedAnonymousSMOAccess, user));
				}

				//AnonymousSMOs is populated as it retrieves them, if an SO is looked for that should be, but isn't, perform a check to see if it hasn't been populated yet..
				HashSet<Guid> cachedSOList = AnonymousAuthorizationModule.AnonymousSMOs[key];
				if (cachedSOList != null && !cachedSOList.Contains(soGuid))
				{
					throw new SmartFormUnauthorizedAccessException(String.Format(Resources.RuntimeMessages.UnauthorisedAnonymousSMOAccess, soGuid.ToString()));
				}
			}
		}

		#endregion

		/// <summary>
		/// Unknown input names are ignored. cleared takes precedence over value, and a null value
		/// marks the input Ignored. Conversion errors are logged and leave Value null rather than
		/// propagating.
		/// </summary>
		public void SetInputPropertyValue(SmartMethodBase thisMethod, string propertyName, bool cleared, string value, bool excludeFileImage)
		{
			if (thisMethod.InputProperties.Contains(propertyName))
			{
				SmartProperty thisProperty = thisMethod.InputProperties[propertyName];
				try
				{
					if (cleared)
						thisProperty.ValueBehaviour = ValueBehaviour.Clear;
					else if (value == null)
						thisProperty.ValueBehaviour = ValueBehaviour.Ignored;
					else
					{
						switch (thisProperty.Type)
						{
							case PropertyType.Image:    //File later handled the same
							case PropertyType.File:     //Handled the same
								if (!excludeFileImage)
									SetFileImageProperty(thisProperty, value);
								break;
							case PropertyType.Hyperlink:
								SetHyperlinkProperty(thisProperty, value);
								break;
							case PropertyType.YesNo:       //YesNo property defined so XML no support for boolean... strange, we need to determine the value
								// Example: "Yes", "TRUE" or "1" become "true"; "no", "2" or empty
								// become "false".
								bool isYes = ReturnYesNo(value);
								thisProperty.Value = (isYes) ? "true" : "false";
								break;
							case PropertyType.Number:		//This property type causes localised values to be sent to the server, causing failures when under globalisation
								// Example: invariant "1234.5" under a de-DE thread culture becomes
								// "1234,5". Text that is not in invariant format throws, and the
								// catch sets Value to null.
								if (!String.IsNullOrEmpty(value))
									value = decimal.Parse(value, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture);
								thisProperty.Value = value;
								break;
							case PropertyType.DateTime:
								// The text is parsed with the current culture, converted to local
								// time, and written in the DateTimeLocal format.
								thisProperty.Value = Convert.ToDateTime(value).ToLocalTime().ToString(DateFormatStrings.DateTimeLocal);
								break;
							default:
								thisProperty.Value = value;
								break;
						}
					}
				}
				catch (Exception exc)
				{
					Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "SmartObjectExecution", "Error in setting property value: " + thisProperty.Type + ": " + exc.Message, LogType.ErrorAndWarning);
					thisProperty.Value = null;
				}
			}
		}

		/// <summary>
		/// Uses the last anchor match in the value and HTML-decodes its href and text. Example: an
		/// anchor with href "x.htm" and text "Go" sets Link "x.htm" and Display "Go". An empty
		/// value, or no match with both parts non-empty, clears the property.
		/// </summary>
		private void SetHyperlinkProperty(SmartProperty thisProperty, string hyperlinkValue)
		{
			if (hyperlinkValue.Length > 0)
			{
				string linkText = string.Empty;
				string linkHref = string.Empty;
				MatchCollection mackCol = Regex.Matches(hyperlinkValue, "<a.+?href=['\"](?<href>.*?)['\"].*?>(?<txt>.+?)</a>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

				foreach (Match m in mackCol)
				{
					linkText = m.Groups["txt"].Value;
					linkHref = m.Groups["href"].Value;
				}

				SmartHyperlinkProperty property = (SmartHyperlinkProperty)thisProperty;

				if (linkText.Length > 0 && linkHref.Length > 0)
				{
					property.Display = HttpUtility.HtmlDecode(linkText);
					property.Link = HttpUtility.HtmlDecode(linkHref);
				}
				else
				{
					thisProperty.ValueBehaviour = ValueBehaviour.Clear;
				}
			}
			else
				thisProperty.ValueBehaviour = ValueBehaviour.Clear;
		}

		/// <summary>
		/// Reads the FileName, FilePath and FileDataURL fields from the value's
		/// collection/object/fields/field XML. Content comes from the data URL when present,
		/// otherwise from a file under the Files folder whose extension matches FileName. The
		/// property is cleared unless a file name and non-empty content were both found.
		/// </summary>
		private void SetFileImageProperty(SmartProperty thisProperty, string value)
		{
			bool resetValue = true;
			if (!String.IsNullOrEmpty(value))
			{
				XPathNodeIterator nodes = value.CreateXPathDocument(true).CreateNavigator().Select("collection/object/fields/field");

				string fileName = string.Empty;
				string filePath = string.Empty;
				string fileDataUrl = string.Empty;
				string content;

				while (nodes.MoveNext())
				{
					string fieldName = nodes.Current.GetAttribute("name", string.Empty);
					// MoveToParent below undoes this move so the iterator can step on from the
					// field element.
					nodes.Current.MoveToChild("value", string.Empty);

					switch (fieldName)
					{
						case "FileName":
							fileName = nodes.Current.Value;
							break;
						case "FilePath":
							filePath = nodes.Current.Value;
							break;
						case "FileDataURL":
							fileDataUrl = nodes.Current.Value;
							break;
					}

					nodes.Current.MoveToParent();
				}

				if (!string.IsNullOrEmpty(fileName))
				{
					content = string.Empty;
					if (!string.IsNullOrEmpty(fileDataUrl))
					{
						// This has been sent as File Direct and the content is in the FileDataURL property.
						// FileDataURL contains the mime type and the base64 encoded data of the file so we need to extract just the data to send to SmartObject Server
						Group dataGroup = Regex.Match(fileDataUrl, @"data:.*,(?<data>.+)").Groups["data"];
						// The greedy pattern keeps only the text after the last comma. Example:
						// "data:text/plain;base64,AAAA" gives "AAAA".
						if (dataGroup != null && !String.IsNullOrEmpty(dataGroup.Value))
							content = dataGroup.Value;
					}
					else if (!string.IsNullOrEmpty(filePath))
					{
						// This has been sent as File Reference.  Build the content from the path in the FilePath Property.
						// When building the data for the file only include the path where the extension matches the extension sent in the FileName
						// This could provide an attack vector by including a mismatched path and name.
						if (!TryGetTempFilePath(filePath, out string tempFilePath))
						{
							Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "SmartObjectExecution", $"Not attempting to retrieve file as the filePath: '{filePath}' is outside the temporary files folder. Issue occured for property: '{thisProperty.Name}' with type : '{thisProperty.Type}'", LogType.Warning);
						}
						else if (Path.GetExtension(tempFilePath).Equals(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
						{
							// An empty file leaves content empty, which clears the property below.
							using (Stream file = FileUtility.Open(tempFilePath, FileMode.Open, FileAccess.Read, -1))
							{
								using (MemoryStream ms = new MemoryStream())
								{
									file.CopyTo(ms);
									if (ms.Length > 0)
										content = Convert.ToBase64String(ms.ToArray());
								}
							}
						}
						else
						{
							Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "SmartObjectExecution", "SmartObjectExecution", $"Not attempting to retrieve file as the file extension for filePath: '{filePath}' does not match the file extension for the fileName property: '{fileName}'. Issue occured for property: '{thisProperty.Name}' with type : '{thisProperty.Type}'", LogType.Warning);
						}
					}

					if (!String.IsNullOrEmpty(content))
					{
						switch (thisProperty.Type)
						{
							case PropertyType.Image:
								SmartImageProperty imageProperty = (SmartImageProperty)thisProperty;
								imageProperty.FileName = fileName;
								imageProperty.Content = content;
								resetValue = false;
								break;
							case PropertyType.File:
								SmartFileProperty fileProperty = (SmartFileProperty)thisProperty;
								fileProperty.FileName = fileName;
								fileProperty.Content = content;
								resetValue = false;
								break;
						}
					}
				}
			}

			if (resetValue)
				thisProperty.ValueBehaviour = ValueBehaviour.Clear;
		}

		/// <summary>
		/// Resolves filePath against the app's Files folder, with a trailing separator, and accepts
		/// it only when the full path still starts with that folder, ignoring case. Example:
		/// "abc/x.png" stays inside and passes, while "../web.config" resolves above Files and
		/// fails. The trailing separator stops a sibling folder such as "FilesOther" from matching
		/// the prefix.
		/// </summary>
		private static bool TryGetTempFilePath(string filePath, out string fullPath)
		{
			string basePath = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, "Files"));
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				basePath += Path.DirectorySeparatorChar;
			fullPath = Path.GetFullPath(Path.Combine(basePath, filePath));
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Get a Smart Object Definition by Guid, from the cache where available,
		/// otherwise from the Smart Object Server
		/// </summary>
		/// <param name="guid">guid:  Guid</param>
		/// <returns>SmartObject</returns>
		/// <exception cref="RuntimeException">
		/// When the SmartObject cannot be retrieved</exception>
		public SmartObject GetSmartObjectFromGuid(Guid guid)
		{
			SmartObject sobj;
			try
			{
				// Every returned instance, whether cached or fresh, is queued in SOInstances and
				// stays checked out until CleanupSOInstances. A freshly fetched definition is also
				// passed to Cache.SetSmartObject.
				sobj = Cache.GetSmartObjectInstance(guid);
				if (sobj == null)
				{
					sobj = SmoClientServer.GetSmartObject(guid);
					Cache.SetSmartObject(sobj);
				}
				SOInstances.Enqueue(sobj);
			}
			catch (Exception exc)
			{
				throw new RuntimeException(String.Format(Resources.RuntimeMessages.SmartObjectNotFound, ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(guid, ItemType.SmartObject), exc.Message), exc);
			}
			return sobj;
		}

		/// <summary>
		/// Check to see whether the property is a parameter to the method or a result and add in a join
		/// </summary>
		/// <param name="fromSO"></param>
		/// <param name="fromMethodToExecute"></param>
		/// <param name="fromProperty"></param>
		/// <param name="toSO"></param>
		/// <param name="toMethodToExecute"></param>
		/// <param name="toProperty"></param>
		/// <returns></returns>
		public JoinDetails AddJoin(JoinDetails joinDetails, SmartObject fromSO, string fromMethodToExecute, string fromProperty, SmartObject toSO, string toMethodToExecute, string toProperty)
		{
			try
			{
				// Both ends must name a method that has the property as an input or return
				// property; otherwise no join is added and joinDetails comes back unchanged.
				bool performJoin = ValidateMethodAndPropertyValidityForJoin(fromSO, fromMethodToExecute, fromProperty);
				if (performJoin)
				{
					performJoin = ValidateMethodAndPropertyValidityForJoin(toSO, toMethodToExecute, toProperty);
				}
				if (performJoin)
				{
					//Add the join(s) to this method object
					SmartProperty fromSoProperty = fromSO.Properties[fromProperty];
					SmartProperty toSoProperty = toSO.Properties[toProperty];

					Join join = new Join
					{
						From = fromSO,
						To = toSO,
						Type = JoinType.Inner
					};

					// MethodToExecute is set on the definitions themselves, so it also applies to
					// every other join and use of the same instances.
					join.From.MethodToExecute = fromMethodToExecute;
					join.To.MethodToExecute = toMethodToExecute;

					// The condition pairs the To property with the From property, in that argument
					// order.
					join.AddCondition(toSoProperty, fromSoProperty);
					joinDetails.Joins.Add(join);
				}

			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "addJoin: " + exc.Message, LogType.ErrorAndWarning);
				throw;
			}

			return joinDetails;
		}

		internal bool ValidateMethodAndPropertyValidityForJoin(SmartObject smartObject, string methodName, string property)
		{
			// True only for a non-null object, a non-empty method and property, a method that
			// GetSmartMethodByName finds, and a property among that method's return or input
			// properties. Example: "ID" returned by "GetList" gives true.
			bool retVal = (smartObject == null
				|| String.IsNullOrEmpty(methodName) || String.IsNullOrEmpty(property));
			if (!retVal)
			{
				SmartMethodBase thisMethod = GetSmartMethodByName(smartObject, methodName);
				retVal = (thisMethod == null ||
					(!thisMethod.ReturnProperties.Contains(property)
					&& !thisMethod.InputProperties.Contains(property)));
			}
			return !retVal;
		}


		/// <summary>
		/// Reorder the joins and return a new join details
		/// </summary>
		/// <param name="joinDetails">the original join details</param>
		/// <returns>a new and reordered join details</returns>
		public JoinDetails ReOrderJoins(JoinDetails joinDetails)
		{
			JoinDetails originalJoinDetails = joinDetails;
			JoinDetails reorderedJoins = new JoinDetails();
			try
			{
				reorderedJoins.From = joinDetails.From;
				reorderedJoins.JoinFilter = joinDetails.JoinFilter;

				// Places a join when its From is the root object, or when its From ResultName
				// equals the To ResultName of a join already placed. Reaching the end of the list
				// wraps countToTest to 0, and a join that cannot be placed on that wrap step is
				// dropped. Example, with root A and joins [B→C, A→B]: B→C is passed over, A→B is
				// placed, the scan wraps, and B→C is placed after it.
				int countToTest = 0;
				bool joinReordered = false;

				while (joinDetails.Joins.Count > 0)
				{
					bool countToTestReset = false;
					if (countToTest == joinDetails.Joins.Count)
					{
						countToTest = 0;
						countToTestReset = true;
					}
					Join tempJoin = joinDetails.Joins[countToTest];
					if (tempJoin.From == reorderedJoins.From)
					{
						reorderedJoins.Joins.Add(tempJoin);
						joinDetails.Joins.Remove(tempJoin);
						joinReordered = true;
					}
					else
					{
						foreach (Join jn in reorderedJoins.Joins)
						{
							if (tempJoin.From.ResultName == jn.To.ResultName)
							{
								reorderedJoins.Joins.Add(tempJoin);
								joinDetails.Joins.Remove(tempJoin);
								joinReordered = true;
								break;
							}
						}
						if (countToTestReset && !joinReordered)
						{
							//done that loop but have not placed the objec
							joinDetails.Joins.Remove(tempJoin);
						}
					}
					if (!joinReordered)
					{
						countToTest++;
					}
					joinReordered = false;
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "ReOrderJoins: " + exc.Message, LogType.ErrorAndWarning);
				// On an exception, the logged error is followed by returning the original details
				// object.
				reorderedJoins = originalJoinDetails;
			}
			return reorderedJoins;
		}
		#endregion

		#region Access Token Processes
		/// <summary>
		/// Fills a cloned package's inputs from earlier results. Each parameter, property and
		/// multi-select item with a source mapping gets a setter; each mapping is then looked up
		/// with GetPreviousResultValue and applied when a value is found. Parameters and properties
		/// also lose their Cleared flag, and inputs without an earlier value keep what they had.
		/// The same mapping on two inputs makes Dictionary.Add throw.
		/// </summary>
		internal static void UpdatePackageValues(BrokerSmartObject brokerSmo, BrokerCollectionSet previousResults)
		{
			ThrowHelper.CheckNull(nameof(brokerSmo), brokerSmo);

			Dictionary<BrokerMapping, Action<string>> updaters = new Dictionary<BrokerMapping, Action<string>>();

			//loop over all the brokerSmo.Parameters and brokerSMO.Properties ( however, if has a Multi-Select, loop over the multi-select items.
			foreach (BrokerParameter parameter in brokerSmo.Parameters)
			{
				if (parameter.Parameter != null)
				{
					// The local copy fixes the current item for the delegate, which runs after the
					// loop has finished.
					BrokerParameter localParameter = parameter;
					updaters.Add(localParameter.Parameter, delegate (string value)
					{
						//now set the value and change the cleared to false;
						localParameter.Value = value;
						localParameter.Cleared = false;
					});
				}
			}
			foreach (BrokerProperty property in brokerSmo.Properties)
			{
				if (property.Parameter != null)
				{
					BrokerProperty localProperty = property;
					updaters.Add(localProperty.Parameter, delegate (string value)
					{
						//now set the value and change the cleared to false;
						localProperty.Value = value;
						localProperty.Cleared = false;
					});
				}
				//An automatic property might be mapped to a multiple select so we should check that
				if ((property.MultipleValues != null) && property.MultipleValues.hasCollection)
				{
					foreach (BrokerComplexItem item in property.MultipleValues)
					{
						if (item.Mapping != null)
						{
							updaters.Add(item.Mapping, delegate (string value)
							{
								//now set the value of the complexItem;
								item.Value = value;
							});
						}
					}
				}
			}

			//now loop over the results looking for the correct values
			foreach (KeyValuePair<BrokerMapping, Action<string>> item in updaters)
			{
				BrokerMapping mapping = item.Key;
				string targetType = mapping.SourceType;
				string targetID = mapping.SourceID;
				string targetPath = mapping.SourcePath;
				Guid targetInstanceGuid = mapping.SourceInstanceID;
				Guid targetSubFormGuid = mapping.SourceSubFormID;
				string value = GetPreviousResultValue(previousResults, targetType, targetID, targetPath, targetInstanceGuid, targetSubFormGuid);
				if (value != null)
				{
					item.Value.Invoke(value);
				}
			}
		}

		public void CleanupSOInstances()
		{
			// Empties the queue, handing each instance back through Cache.PutSmartObjectInstance
			// so later lookups can reuse it.
			while (SOInstances.Count > 0)
			{
				Cache.PutSmartObjectInstance(SOInstances.Dequeue());
			}
		}

		/// <summary>
		/// Creates an authenticated client
		/// </summary>
		/// <returns></returns>
		private SmartObjectClientServer GetAuthenticatedSmartObjectClientServerForRuntime()
		{
			// Client-side SmartObject caching is turned off for this client. When the request
			// carries secondary credentials, the connection is also authenticated with them.
			SmartObjectClientServer smoClientServer = ConnectionClass.GetSmartObjectClient();
			smoClientServer.UseSmartObjectCaching = false;

			SecondaryAuthenticationCredentials secondaryAuthenticationCredentials = GetHttpRequestSecondaryAuthCredentials();
			if (secondaryAuthenticationCredentials != null)
				ConnectionClass.AuthenticateSecondary(smoClientServer.Connection, secondaryAuthenticationCredentials);

			return smoClientServer;
		}

		/// <summary>
		/// This method is inteded to allow you to create convert the JSON in the X-CALRELIO-2AUTH header into a SecondaryAuthenticationCredentials object.
		/// </summary>
		/// <returns></returns>
		internal SecondaryAuthenticationCredentials GetHttpRequestSecondaryAuthCredentials()
		{
			// Parses the header's JSON object, matching keys case-insensitively: ProviderName,
			// Username, Password, CacheCredentials, and ExtraData, which goes to AuthData. Other
			// keys are skipped. The result is null when there is no HTTP context, no header, or
			// nothing to read.
			SecondaryAuthenticationCredentials result = null;

			if (HttpContext.Current != null)
			{
				string auth2Json = HttpContext.Current.Request.Headers["X-CALRELIO-2AUTH"];

				if (!string.IsNullOrEmpty(auth2Json))
				{
					using (JsonReader jsonReader = new JsonReader(auth2Json, (JsonReaderSettings)null))
					{
						if (jsonReader.Read())
						{
							result = new SecondaryAuthenticationCredentials();
							jsonReader.ReadStartObject();

							while (jsonReader.JsonType != JsonReaderTypes.EndObject)
							{
								switch (jsonReader.ReadName().ToUpperInvariant())
								{
									case "PROVIDERNAME":
										result.ProviderName = jsonReader.ReadString();
										break;
									case "USERNAME":
										result.Username = jsonReader.ReadString();
										break;
									case "PASSWORD":
										result.Password = jsonReader.ReadString();
										break;
									case "CACHECREDENTIALS":
										result.CacheCredentials = jsonReader.ReadBoolean();
										break;
									case "EXTRADATA":
										result.AuthData = jsonReader.ReadString();
										break;
									default:
										jsonReader.Skip();
										break;
								}
							}

							jsonReader.ReadEndObject();
						}
					}
				}
			}

			return result;
		}
		#endregion

		#region DependantObjects

		/// <summary>
		/// For each queued dependency whose Results collection is found in resultSet by IndexOf,
		/// non-empty dependency results become the Joins of that collection's first item, cast to
		/// BrokerObject.
		/// </summary>
		public void AdaptDependenciesForBrokerObject(BrokerCollectionSet resultSet)
		{
			if (DependencyResults != null)
			{
				foreach (DependencyResult dependencyResult in DependencyResults)
				{
					// get current brokerobject
					BrokerObjectCollection srcBrokerObj = dependencyResult.Results;
					int indexOfBrokerobject = resultSet.IndexOf(srcBrokerObj);
					if (indexOfBrokerobject > -1)
					{
						BrokerObjectCollection brokedDependencies = dependencyResult.ReturnDependencyResults();
						if (brokedDependencies.Count > 0)
							((BrokerObject)resultSet[indexOfBrokerobject][0]).Joins = brokedDependencies;
					}
				}
			}
		}

		/// <summary>
		/// List methods use RequiredProperties, or ReturnProperties when none are required; scalar
		/// methods use only RequiredProperties. File and Image properties are left out only for
		/// list methods when excludeComplexTypesFromFilter is set. The method returns null, not an
		/// empty list, when no names are found.
		/// </summary>
		public List<string> GetSmartObjectPropertyNamesForMethod(Guid soGuid, string soMethod, bool isList, bool excludeComplexTypesFromFilter)
		{
			List<string> propertyNameList = new List<string>();
			SmartObject sobj = GetSmartObjectFromGuid(soGuid);
			if (sobj != null)
			{
				try
				{
					PropertyReferenceCollection thesePropertyReferences = null;
					if (isList)
					{
						if (sobj.ListMethods.Contains(soMethod))
						{
							//Retrieves and loads the SmartObject List Method
							SmartListMethod thisMethod = sobj.ListMethods[soMethod];
							//Gets the column definitions for the GetList or GetLookup method
							thesePropertyReferences = thisMethod.RequiredProperties;
							//Determines the column definitions, if not currently set, are set to the return properties of the SmartObject
							if (thesePropertyReferences == null || thesePropertyReferences.Count == 0)
								thesePropertyReferences = thisMethod.ReturnProperties;
						}
					}
					else
					{
						if (sobj.Methods.Contains(soMethod))
							thesePropertyReferences = sobj.Methods[soMethod].RequiredProperties;
					}
					if (thesePropertyReferences != null)
					{
						foreach (SmartProperty property in thesePropertyReferences)
						{
							if (isList && excludeComplexTypesFromFilter)
							{
								//Ideally, this logic should be handled on the UI.
								if (property.Type != PropertyType.File && property.Type != PropertyType.Image)
								{
									propertyNameList.Add(property.Name);
								}
							}
							else
							{
								//Will have to prepare all the different mappings and filters for SmartObject properties
								propertyNameList.Add(property.Name);
							}
						}
					}
				}
				finally
				{
					//Done with this SmartObject, release it so that it can be reused elsewhere
					Cache.PutSmartObjectInstance(sobj);
				}
			}

			if (propertyNameList.Count == 0)
				propertyNameList = null;

			return propertyNameList;
		}

		#endregion

		#region SmartMethod and SmartProperty Wrappers
		/// <summary>
		/// Fills empty localisation inputs with actualCulture, on the method itself and on every
		/// list method of its parent object's associated SmartObjects. Inputs that already have a
		/// value are left alone.
		/// </summary>
		internal static void ApplyLocaleFiltering(ISmartMethodWrapper thisMethod, string actualCulture)
		{
			FilterProperties(thisMethod.InputProperties, actualCulture);

			foreach (ISmartMethodWrapper assoc in thisMethod.GetAssociatedMethods())
				FilterProperties(assoc.InputProperties, actualCulture);
		}

		private static void FilterProperties(List<ISmartPropertyWrapper> props, string actualCulture)
		{
			foreach (ISmartPropertyWrapper prop in props)
			{
				if (IsLocalizeProperty(prop) && String.IsNullOrEmpty(prop.Value))
					prop.Value = actualCulture;
			}
		}

		/// <summary>
		/// A property counts when its display name is exactly "[{Localize}]", case-sensitive, or
		/// when its "languagefilter" service element is exactly "true".
		/// </summary>
		private static bool IsLocalizeProperty(ISmartPropertyWrapper prop)
		{
			if (prop.DisplayName.Equals("[{Localize}]"))
				return true;

			string languageFilter = "false";
			int index = prop.GetIndexByName("languagefilter");
			if (index != -1)
				languageFilter = prop.GetValueByIndex(index);

			return languageFilter == "true";
		}

		/// <summary>
		/// Adapter that lets the locale filtering work through ISmartPropertyWrapper; every member
		/// reads or writes the wrapped SmartProperty directly.
		/// </summary>
		internal class SmartPropertyWrapper : ISmartPropertyWrapper
		{
			private SmartProperty _propertyBase;

			public SmartPropertyWrapper(SmartProperty prop)
			{
				_propertyBase = prop;
			}

			public string Value
			{
				get
				{
					return _propertyBase.Value;
				}
				set
				{
					_propertyBase.Value = value;
				}
			}

			public int GetIndexByName(string name)
			{
				return _propertyBase.Metadata.ServiceElements.GetIndexByName(name);
			}

			public string GetValueByIndex(int index)
			{
				return _propertyBase.Metadata.ServiceElements[index].Value;
			}

			public string DisplayName
			{
				get
				{
					return _propertyBase.Metadata.DisplayName;
				}
			}
		}

		/// <summary>
		/// Adapter over a SmartMethodBase for the same locale filtering.
		/// </summary>
		internal class SmartMethodWrapper : ISmartMethodWrapper
		{
			private SmartMethodBase _methodBase;

			public SmartMethodWrapper(SmartMethodBase methodBase)
			{
				_methodBase = methodBase;
			}

			/// <summary>
			/// A new list of new wrappers is built on every read, so changes go through the wrapped
			/// properties, not the list.
			/// </summary>
			public List<ISmartPropertyWrapper> InputProperties
			{
				get
				{
					List<ISmartPropertyWrapper> retval = new List<ISmartPropertyWrapper>();

					foreach (SmartProperty prop in _methodBase.InputProperties)
						retval.Add(new SmartPropertyWrapper(prop));

					return retval;
				}
			}

			/// <summary>
			/// Wraps every list method of every associated SmartObject; the associations' scalar
			/// methods are not included.
			/// </summary>
			public List<ISmartMethodWrapper> GetAssociatedMethods()
			{
				List<ISmartMethodWrapper> retval = new List<ISmartMethodWrapper>();

				if (_methodBase.ParentObject?.Associations?.Count != 0)
				{
					foreach (Association association in _methodBase.ParentObject.Associations)
						foreach (SmartListMethod method in association.SmartObject.ListMethods)
							retval.Add(new SmartMethodWrapper(method));
				}

				return retval;
			}
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Reads the cleanup interval (default 300 seconds) and file age (default 3600 seconds),
		/// then starts a timer that first fires after one interval and repeats at that interval.
		/// Non-integer settings make int.Parse throw inside the type initializer. The regex matches
		/// any single character that is invalid in file names.
		/// </summary>
		static FormRuntime()
		{
			TimeSpan dueTime = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Interval"] ?? "300"));
			_deleteFilesAge = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Age"] ?? "3600"));
			DeleteFilesTimer = new System.Threading.Timer(OnDeleteTempFilesTimer, null, dueTime, dueTime);
			var invalids = new string(Path.GetInvalidFileNameChars());
			_cleanFileNameRegex = new Regex(String.Format("[{0}]", Regex.Escape(invalids)), RegexOptions.Compiled);
		}

		/// <summary>
		/// Example: "a:b?.txt" with "_" gives "a_b_.txt" on Windows, where ':' and '?' are invalid
		/// file-name characters.
		/// </summary>
		public static string CleanFileName(string filename, string replaceChar = "")
		{
			return _cleanFileNameRegex.Replace(filename, replaceChar);
		}

		public static void OnDeleteTempFilesTimer(object state)
		{
			// Interlocked.Exchange lets a timer callback that overlaps a running pass return at
			// once; the finally resets the flag.
			if (Interlocked.Exchange(ref _isDeletingFiles, 1) != 0)
				return;

			try
			{
				DirectoryInfo hostPath = new DirectoryInfo(Path.Combine(HttpRuntime.AppDomainAppPath, "Files"));
				// Files older than the age, by creation time, are deleted except NotEmpty.txt. Old
				// subfolders are deleted with their contents. Any error ends the pass and is
				// logged.
				DateTime deleteFilesOlderThanDate = DateTime.Now.Subtract(_deleteFilesAge);
				foreach (FileInfo file in hostPath.GetFiles())
				{
					if (!file.Name.Equals("NotEmpty.txt", StringComparison.OrdinalIgnoreCase) && file.CreationTime < deleteFilesOlderThanDate)
						file.Delete();
				}
				foreach (DirectoryInfo subDir in hostPath.GetDirectories())
				{
					if (subDir.CreationTime < deleteFilesOlderThanDate)
						subDir.Delete(true);
				}
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "FormRuntime", "FormRuntime", "Error in delete temp files " + exc.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.ErrorAndWarning);
			}
			finally
			{
				Interlocked.Exchange(ref _isDeletingFiles, 0);
			}
		}

		/// <summary>
		/// Entry point for a request body, where the raw XML is the cache key. A collection found
		/// in the cache is used as already decrypted. A freshly parsed one is decrypted first and
		/// cached only after that succeeds, so a decryption failure keeps it out of the cache.
		/// </summary>
		public void WorkXmlToApi(Stream input, Stream output)
		{
			string xml;
			using (StreamReader sr = new StreamReader(input))
			{
				xml = sr.ReadToEnd();
			}

			Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, () => "WorkXmlToApi xml: " + xml, LogType.Information);

			BrokerPackageCollection packages = BrokerPackageCollection.Get(xml, out bool deserializedFromCache);
			SmartObjectClientServer smoClientServer = null;
			try
			{
				// Reading SmoClientServer here creates the client, so the finally can clean it up;
				// every package below shares it.
				if (packages.HasSmartObjects)
					smoClientServer = SmoClientServer;

				#region Decrypt
				//If not deserialized decrypt and put package collection in cache
				if (!deserializedFromCache)
				{
					Decrypt(packages);
					BrokerPackageCollection.Set(xml, packages);
				}
				#endregion

				BrokerCollectionSet results = WorkXmlToApi(packages);
				// Results are encrypted after execution, so the names the client receives are the
				// encrypted forms that Decrypt expects on the next request.
				Encrypt(results);
				using (JsonWriter jsonWriter = new JsonWriter(output, (JsonWriterSettings)null))
				{
					results.WriteJson(jsonWriter);
				}
			}
			finally
			{
				if (smoClientServer != null)
					ConnectionClass.Cleanup(smoClientServer);
			}
		}

		/// <summary>
		/// Runs the packages in order. Each SmartObject package after the first is cloned before
		/// earlier results are written into it, so a cached collection is not changed by value
		/// passing. Process packages after the first get references and values updated only when
		/// the collection also has SmartObjects. Dependencies are attached after all packages have
		/// run, and instances return to the cache even on failure.
		/// </summary>
		internal BrokerCollectionSet WorkXmlToApi(BrokerPackageCollection packages)
		{
			ThrowHelper.CheckNull(nameof(packages), packages);

			bool hasSmartObjects = packages.HasSmartObjects;
			BrokerCollectionSet resultSet = new BrokerCollectionSet();
			try
			{
				for (int i = 0; i < packages.Count; i++)
				{
					BrokerPackage package = packages[i];
					#region SmartObject
					if (package.Item is BrokerSmartObject smartObject)
					{
						if (i > 0)
						{
							smartObject = (BrokerSmartObject)smartObject.Clone();
							UpdatePackageValues(smartObject, resultSet);
						}
						BrokerObjectCollection results = SmartObjectExecution(smartObject, (SmartObjectBrokerMetaData)package.MetaData);
						resultSet.Add(results);
					}
					#endregion SmartObject
					#region Process
					if (package.Item is BrokerProcess processInfo)
					{
						if (i > 0 && hasSmartObjects)
						{
							WFIntegration.UpdateItemReferences(processInfo, resultSet);
							WFIntegration.UpdatePackageValues(processInfo, resultSet);
						}

						WFIntegration wfIntegration = new WFIntegration(this);
						//package.Item will always be BrokerProcess at this point
						var results = wfIntegration.HandleWorkflowMethods(processInfo, package.MetaData as WorkflowBrokerMetaData);
						// A process's own result mappings, when present, replace those returned by
						// the workflow handler.
						if (processInfo.Results != null && processInfo.Results.Count > 0)
							results.Results = processInfo.Results;
						resultSet.Add(results);
					}
					#endregion Process
				}
				//Need to do this here, in collect the required metadata cannot travel to the broker object.
				AdaptDependenciesForBrokerObject(resultSet);
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "FormRuntime", "WorkXmlToApi", ex.Message, LogType.ErrorAndWarning);
				throw;
			}
			finally
			{
				CleanupSOInstances();
			}

			return resultSet;
		}

		#endregion

		#region General Methods
		/// <summary>
		/// Searches the newest collection first, and the last mapping first within each, so the
		/// most recent matching value wins. A match needs type, ID and path equal ignoring case,
		/// plus equal instance and subform guids. Null means no match, which UpdatePackageValues
		/// treats as leaving the input unchanged.
		/// </summary>
		internal static string GetPreviousResultValue(BrokerCollectionSet resultSet, string sourceType, string sourceId, string sourcePath, Guid sourceInstanceGuid, Guid sourceSubFormGuid)
		{
			for (int bci = resultSet.Count - 1; bci >= 0; bci--)
			{
				BrokerObjectCollection results = resultSet[bci];
				if ((results.Results != null) && (results.Results.Count > 0))
				{
					for (int i = results.Results.Count - 1; i >= 0; i--)
					{
						BrokerMapping result = results.Results[i];
						if (String.Equals(result.TargetType, sourceType, StringComparison.OrdinalIgnoreCase)
							&& String.Equals(result.TargetID, sourceId, StringComparison.OrdinalIgnoreCase)
							&& String.Equals(result.TargetPath, sourcePath, StringComparison.OrdinalIgnoreCase)
							&& (result.TargetInstanceID == sourceInstanceGuid)
							&& (result.TargetSubFormID == sourceSubFormGuid)
							)
							return result.Value;
					}
				}
			}
			return null;
		}

		/*
		 * When value of a SmartObject method execution live in a different broker
		 * Example 1, scalar methods:
		 *  Form has SmartObject "Cars" with ScalarMethod "CreateNew"
		 *  Form has an Association to a SmartObject "Makers" with a scalar method "Create"
		 *  The Association to makers can contain values - If this is the case a new broker object is created for the values in the builder
		 *  When the form is executed, the result of "Cars.CreateNew" will be several elements that might be mapped to the association - of the same form. It may not be mapped but for
		 *  simplicity we should still check.  When we look for the value for the association we look Cars - "MakerGuid" but it cannot be found as its under Makers (it was captured in a different object)
		 *  Similarly if the result was mapped to another field, that field would be stored under its own parent too.
		 *  With the code below we perform a search by looking under the other results for the 'root' (actual field) and use this to populate the require field
		 *
		 * Example 2, mapping field to activity map method results
		 *  Activity map is executed and then on an event of some automatic property exec the map on the results it may be captured in one broker but modified on another
		 */
		internal static void ReplaceResultset(BrokerObjectCollection executionResults, BrokerMappingCollection brokerResults, bool ignoreCounter = false)
		{
			// For each mapping, takes the field named by SourceID from the first object containing
			// it, considering only objects without a counter unless ignoreCounter is set. It stops
			// at the first process item, which supplies workflow information instead. An empty
			// result leaves the mapping as it was; a value sets it and clears Cleared.
			foreach (BrokerMapping brokerResult in brokerResults)
			{
				string result = String.Empty;

				foreach (BrokerItem item in executionResults)
				{
					if (item is BrokerObject brokerObject)
					{
						// if ignore counter, we take the first object holding the field, otherwise only objects without a counter are considered
						if (ignoreCounter || !brokerObject.Counter.HasValue)
						{
							BrokerField brokerField = brokerObject.Fields.FirstOrDefault(f => string.Equals(f.Name, brokerResult.SourceID, StringComparison.OrdinalIgnoreCase));
							if (brokerField == null)
								continue;
							result = brokerField.Value;
							break;
						}
					}
					else if (item is BrokerProcess brokerProcess)
					{
						result = WFIntegration.GetCurrentWorkflowInformation(brokerProcess, brokerResult.SourceType, brokerResult.SourceID);
						break;
					}
				}
				if (!String.IsNullOrEmpty(result))
				{
					brokerResult.Value = result;
					brokerResult.Cleared = false;
				}
			}
		}

		internal static string ReturnDate(string value)
		{
			string retVal = value;
			//First try to convert to date to do timezone conversion
			try
			{
				// Parses with the invariant culture, converts to UTC and formats with the "u"
				// sortable pattern ending in Z. On failure the error is logged and the input is
				// returned unchanged.
				retVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToUniversalTime().ToString("u");
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "FormRuntime", "ReturnDate", "Exception:" + exc, LogType.ErrorAndWarning);
			}
			return retVal;
		}

		internal static bool ReturnYesNo(string value)
		{
			// True for "true" or "yes" in any case, or exactly "1"; null or empty is false.
			return (!String.IsNullOrEmpty(value) && (value.ToUpperInvariant() == "TRUE" || value.ToUpperInvariant() == "YES" || value == "1"));
		}

		/// <summary>
		/// Saves one user setting through a fresh forms client. Errors are logged and rethrown, and
		/// the client is cleaned up either way.
		/// </summary>
		public void PersistUserSetting(SettingType type, Guid context, string name, string value)
		{
			FormsClient formsClient = null;

			try
			{
				formsClient = ConnectionClass.GetFormsClient();
				formsClient.SetUserSetting(type, context, name, value);
				return;
			}
			catch (Exception exc)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Exceptions, "PersistUserSetting: " + exc.Message, LogType.ErrorAndWarning);
				throw;
			}
			finally
			{
				if (formsClient != null)
					ConnectionClass.Cleanup(formsClient);
			}
		}

		internal string SendMail(string messageXml)
		{
			// The mail integration receives this instance and a new ValueProvider along with the
			// message XML.
			MailIntegration mailIntegration = new MailIntegration(this, new ValueProvider(), messageXml);
			return mailIntegration.Send();
		}

		#endregion

		//FORMS-1317 We observed this getting overwritten somewhere, so we're storing an additional copy of the actual culture, and reverting to that
		private readonly CultureInfo _actualCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
		/// <summary>
		/// Both fields clone the constructing thread's cultures, so the instance should be created
		/// on the thread whose culture RevertCulture must restore. GetExecutingCulture also starts
		/// from _actualCulture's name.
		/// </summary>
		private readonly CultureInfo _actualUICulture = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();
		/// <summary>
		/// EncryptProcessName and DecryptProcessText must use this same purpose value for process
		/// names to round-trip.
		/// </summary>
		public const string WORKFLOWPROCESS_AUTH_PURPOSE = "WorkflowProcessExecAuth";
		private SmartObjectClientServer _smoClientServer;
		/// <summary>
		/// Held in a static field so the timer stays referenced, and keeps firing, for the life of
		/// the app domain.
		/// </summary>
		internal static System.Threading.Timer DeleteFilesTimer;
		/// <summary>
		/// 0 when idle, 1 while a temp-file cleanup pass is running.
		/// </summary>
		private static int _isDeletingFiles;

		private List<DependencyResult> _dependencyResults;
		private Queue<SmartObject> _soInstances;
		private static readonly TimeSpan _deleteFilesAge;
		private static readonly Regex _cleanFileNameRegex;

		#region Nested Type: TypeOfView

		/// <summary>
		/// Parsed case-insensitively from the metadata's TypeOfView. List changes how associations
		/// are counted for joins, and Capture decides whether mappings are filled in
		/// ExecuteListMethod.
		/// </summary>
		internal enum TypeOfView
		{
			UnknownErr = 0,
			List = 1,
			Capture = 2
		}

		#endregion
	}
}
