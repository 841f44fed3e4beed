/*
 * Runs a batch of SmartObject and workflow requests and returns their results.
 * WorkXmlToApi(Stream) reads the request XML into broker packages and decrypts the method and
 * process names they carry. It then runs each package in order, feeding values from earlier
 * results into later packages, encrypts the names in the results and writes them as JSON.
 * SmartObject runs resolve the SmartObject, map its inputs, and for list methods build joins,
 * filters and sorting. Instances share a lazily created server connection, a queue of fetched
 * SmartObjects that CleanupSOInstances must hand back to the cache, and recorded dependency
 * results. A static timer deletes old files from the application's Files folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;
using SourceCode.Json;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Management;
using SourceCode.Xml;
using SettingType = SourceCode.Forms.Client.SettingType;

namespace SourceCode.Forms.AppFramework
{
	#region FormRuntime Class

	/// <summary>
	/// K2 SmartObject Execution CLASS
	/// </summary>
	internal class FormRuntime : IRuntimeSecurityProvider, ISmartObjectIntegrator
	{
		#region Culture

		/// <summary>
		/// Holds the culture name from the "SmartObject.ExecutionCulture" app setting or from the
		/// setter. The two CultureInfo fields below are rebuilt from it each time the name is read
		/// or set.
		/// </summary>
		private string _executionCultureName;
		private CultureInfo _executionCulture;
		private CultureInfo _executionUICulture;

		/// <summary>
		/// Captured when the instance is built, so RevertCulture restores the creating thread's
		/// culture, not whatever culture was current when SetExecutionCulture ran.
		/// </summary>
		private readonly CultureInfo _actualCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
		private readonly CultureInfo _actualUICulture = (CultureInfo)Thread.CurrentThread.CurrentUICulture.Clone();

		/// <summary>
		/// The getter reads the app setting only while the field is empty, but it rebuilds both
		/// culture objects on every read. A neutral name such as "fr" gives a specific culture
		/// (fr-FR) from CreateSpecificCulture and the neutral "fr" from GetCultureInfo. A null or
		/// empty name sets both to null.
		/// </summary>
		internal string ExecutionCultureName
		{
			get
			{
				if (string.IsNullOrEmpty(_executionCultureName))
				{
					_executionCultureName = ConfigurationManager.AppSettings["SmartObject.ExecutionCulture"];
				}

				if (string.IsNullOrEmpty(_executionCultureName))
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
			set
			{
				_executionCultureName = value;
				if (string.IsNullOrEmpty(_executionCultureName))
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
		/// Changes only CurrentCulture, not CurrentUICulture. It does nothing when no execution
		/// culture is configured. SmartObjectExecution calls it before inputs are converted, so
		/// Number values are formatted in this culture, and pairs it with RevertCulture in a
		/// finally block.
		/// </summary>
		internal void SetExecutionCulture()
		{
			if (!string.IsNullOrEmpty(ExecutionCultureName))
			{
				Thread.CurrentThread.CurrentCulture = _executionCulture;
			}
		}

		/// <summary>
		/// Restores the culture captured at construction, but only when an execution culture is
		/// configured, which mirrors the condition in SetExecutionCulture.
		/// </summary>
		internal void RevertCulture()
		{
			if (!string.IsNullOrEmpty(ExecutionCultureName))
			{
				Thread.CurrentThread.CurrentCulture = _actualCulture;
			}
		}
		#endregion

		#region Feature toggles

		public bool ObfuscateProcessNames
		{
			get
			{
				if (!_obfuscateProcessNames.HasValue)
				{
					_obfuscateProcessNames = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ObfuscateProcessNames"] ?? "true").ToLowerInvariant());
				}

				return _obfuscateProcessNames.Value;
			}
			// Setting a value overrides the config and stops the lazy read.
			set => _obfuscateProcessNames = value;
		}
		private bool? _obfuscateProcessNames;

		public bool ObfuscateMethodNames
		{
			get
			{
				if (!_obfuscateMethodNames.HasValue)
				{
					_obfuscateMethodNames = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ObfuscateMethodNames"] ?? "true").ToLowerInvariant());
				}

				return _obfuscateMethodNames.Value;
			}
			set => _obfuscateMethodNames = value;
		}
		private bool? _obfuscateMethodNames;
		#endregion
		#region Encrpt/Decrypt

		/// <summary>
		/// Decrypts the SmartObject method names and process names
		/// obfuscated through <see cref="Encrypt"/>.
		/// </summary>
		/// <param name="packages">The packages.</param>
		internal void Decrypt(BrokerPackageCollection packages)
		{
			// Returns early when the collection is empty or both encryption flags are off, leaving
			// package names untouched.
			ThrowHelper.CheckNull(nameof(packages), packages);

			if (packages.Count == 0)
			{
				return;
			}

			if (!ObfuscateMethodNames && !ObfuscateProcessNames)
			{
				return;
			}

			// Both checks are computed once for the whole collection, so the per-package type
			// tests below run only when the batch can contain that kind of item.
			bool hasSOs = packages.HasSmartObjects;
			bool hasProcesses = packages.HasProcesses;
			try
			{
				foreach (BrokerPackage brokerPackage in packages)
				{
					if (ObfuscateMethodNames && hasSOs)
					{
						if (brokerPackage.Item is BrokerSmartObject brokerSmo)
						{
							DecryptSmartObjectMethodNames(brokerSmo);
						}
					}

					if (ObfuscateProcessNames && hasProcesses)
					{
						// The workflow metadata's Method is the value the decrypted process text
						// must be prefixed with. It stays null when there is no workflow metadata
						// or its Method is empty.
						string method = null;

						if (brokerPackage.MetaData is WorkflowBrokerMetaData metaData)
						{
							if (!string.IsNullOrEmpty(metaData.Method))
							{
								method = metaData.Method;
							}
						}

						if (brokerPackage.Item is BrokerProcess broker)
						{
							if (!string.IsNullOrEmpty(broker.Name))
							{
								// Both the process name and the instance full name were encrypted
								// together with the method in EncryptProcessName, so each is
								// checked against the same method here.
								broker.Name = DecryptProcessText(broker.Name, method);
							}

							if (broker.ProcessInstance != null && !string.IsNullOrEmpty(broker.ProcessInstance.FullName))
							{
								broker.ProcessInstance.FullName = DecryptProcessText(broker.ProcessInstance.FullName, method);
							}
						}
					}
				}
			}
			finally
			{
				// Get rid of any SOs that we may have created
				CleanupSOInstances();
			}
		}

		/// <summary>
		/// Looks up the SmartObject by Guid so its Guid and name can be checked against the
		/// decrypted prefix. It then decrypts the main method name and, for associations whose
		/// AssociationSO parses as a Guid, the association and display method names.
		/// </summary>
		public void DecryptSmartObjectMethodNames(BrokerSmartObject smartObject)
		{
			SmartObject smo = GetSmartObjectFromGuid(smartObject.Guid);
			if (smartObject.Method != null && !string.IsNullOrEmpty(smartObject.Method.Name))
			{
				smartObject.Method.Name = DecryptSmoMethodText(smartObject.Method.Name, smo.Guid, smo.Name);
			}

			foreach (BrokerAssociation assoc in smartObject.Associations)
			{
				if (GuidHelper.TryParse(assoc.AssociationSO, out Guid withAssocGuid))
				{
					if (!string.IsNullOrEmpty(assoc.AssociationMethod) || !string.IsNullOrEmpty(assoc.DisplayMethod))
					{
						SmartObject assocSmo = GetSmartObjectFromGuid(withAssocGuid);
						if (!string.IsNullOrEmpty(assoc.AssociationMethod))
						{
							assoc.AssociationMethod = DecryptSmoMethodText(assoc.AssociationMethod, assocSmo.Guid, assocSmo.Name);
						}
						if (!string.IsNullOrEmpty(assoc.DisplayMethod))
						{
							// The display method is checked against DisplaySO when that parses as
							// a Guid; otherwise it falls back to the association SmartObject.
							SmartObject displaySmo = GuidHelper.TryParse(assoc.DisplaySO, out Guid displayGuid) ? GetSmartObjectFromGuid(displayGuid) : assocSmo;
							assoc.DisplayMethod = DecryptSmoMethodText(assoc.DisplayMethod, displaySmo.Guid, displaySmo.Name);
						}
					}
				}
			}
		}
		/// <summary>
		/// Encrypts the SO Method names.
		/// </summary>
		/// <param name="collectionSet">The collection of broker results.</param>
		internal void Encrypt(BrokerCollectionSet collectionSet)
		{
			// This is the reverse of Decrypt for results going back to the client. Collections are
			// skipped when empty or when both flags are off.
			ThrowHelper.CheckNull(nameof(collectionSet), collectionSet);

			if (collectionSet.Count == 0)
			{
				return;
			}

			if (!ObfuscateMethodNames && !ObfuscateProcessNames)
			{
				return;
			}

			foreach (BrokerObjectCollection resultCollection in collectionSet)
			{
				// The SmartObject name and Guid are reset for each result collection but carry
				// over between items inside it, taken from each BrokerObject's Group.
				string smoName = null;
				Guid smoGuid = Guid.Empty;
				string method = null;

				if (resultCollection.MetaData is WorkflowBrokerMetaData metaData)
				{
					// The workflow method from the collection metadata is the prefix bound into
					// every process name in this collection.
					method = metaData.Method;
				}

				foreach (BrokerItem brokerItem in resultCollection)
				{
					if (ObfuscateMethodNames)
					{
						if (brokerItem is BrokerObject brokerObj && brokerObj.Group != null)
						{
							smoName = brokerObj.Group.Name;
							smoGuid = brokerObj.Group.ParentGuid;

							//server issue found in a view scenario where name and Method are empty for subform fields, so unable to set
							if (!string.IsNullOrEmpty(smoName) && !string.IsNullOrEmpty(brokerObj.Group.Method))
							{
								brokerObj.Group.Method = EncryptSmoMethod(brokerObj.Group.Method, smoGuid, smoName);
							}
						}
					}

					if (ObfuscateProcessNames)
					{
						if (brokerItem is BrokerProcess broker)
						{
							if (!string.IsNullOrEmpty(broker.Name))
							{
								broker.Name = EncryptProcessName(method, broker.Name);
							}
							if (broker.ProcessInstance != null && !string.IsNullOrEmpty(broker.ProcessInstance.FullName))
							{
								broker.ProcessInstance.FullName = EncryptProcessName(method, broker.ProcessInstance.FullName);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds the plaintext "id,method" and encrypts it under the "SMOMethodExecAuth" purpose.
		/// The id is the Guid string when the Guid is not empty, otherwise the SmartObject name.
		/// For Guid g and method "GetList" the plaintext is "g,GetList". A method name is required
		/// when the Guid is empty, and a Guid is required when the name is empty.
		/// </summary>
		internal string EncryptSmoMethod(string methodName, Guid smoGuid, string smoName)
		{
			if (smoGuid == Guid.Empty)
			{
				ThrowHelper.CheckNullOrEmpty(nameof(methodName), methodName);
			}

			if (string.IsNullOrEmpty(smoName))
			{
				ThrowHelper.CheckEmpty(nameof(smoGuid), smoGuid);
			}

			// The purpose array has to match the one used in DecryptSmoMethodText, or decryption
			// of this text fails.
			return MachineKeyUtility.Encrypt((smoGuid != Guid.Empty ? smoGuid.ToString() : smoName) + "," + methodName, true, new[] { "SMOMethodExecAuth" });
		}
		/// <summary>
		/// Encrypts "method,name" under WORKFLOWPROCESS_AUTH_PURPOSE. Note the parameter order: the
		/// workflow method comes first, then the text to protect. Both are required.
		/// </summary>
		internal string EncryptProcessName(string method, string name)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(method), method);
			ThrowHelper.CheckNullOrEmpty(nameof(name), name);

			return MachineKeyUtility.Encrypt(method + "," + name, true, new[] { WORKFLOWPROCESS_AUTH_PURPOSE });
		}

		/// <summary>
		/// Decrypts and splits at the first comma. The prefix must contain the expected Guid string
		/// or equal the SmartObject name, compared case-insensitively. The text after the comma is
		/// returned, so "g,Load" gives "Load", and a method name that itself contains commas
		/// survives intact.
		/// </summary>
		internal string DecryptSmoMethodText(string smartObjMethodText, Guid smoGuid, string smoName)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(smartObjMethodText), smartObjMethodText);

			try
			{
				string methodInfo = MachineKeyUtility.Decrypt(smartObjMethodText, true, new[] { "SMOMethodExecAuth" });
				if (!string.IsNullOrEmpty(methodInfo))
				{
					int splitPos = methodInfo.IndexOf(',');
					if (splitPos >= 0)
					{
						string id = methodInfo.Substring(0, splitPos);
						// A prefix for a different SmartObject raises an unauthorized exception,
						// so a method name encrypted for one SmartObject cannot be run against
						// another.
						if (id.Contains(smoGuid.ToString()) || (!string.IsNullOrEmpty(smoName) && id.Equals(smoName, StringComparison.InvariantCultureIgnoreCase)))
						{
							smartObjMethodText = methodInfo.Substring(splitPos + 1);
						}
						else
						{
							throw new SmartFormUnauthorizedAccessException("Decrypted SmartObject ID is not correct");
						}
					}
					else
					{
						throw new InvalidDataException("Decrypted SmartObject method text is not in the correct format");
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, whether decryption, a missing comma or a wrong prefix, is logged
				// and replaced by one generic unauthorized exception, so the caller never sees
				// which check failed.
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(FormRuntime), nameof(FormRuntime), "Error decrypting smartObjMethodText: " + ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.Error);
				throw new SmartFormUnauthorizedAccessException(RuntimeMessages.UnauthorisedSMOAccess);
			}

			return smartObjMethodText;
		}
		/// <summary>
		/// Purpose string shared by EncryptProcessName and DecryptProcessText. Both sides must use
		/// the same value.
		/// </summary>
		public const string WORKFLOWPROCESS_AUTH_PURPOSE = "WorkflowProcessExecAuth";

		/// <summary>
		/// Decrypts process text and requires the part before the first comma to equal
		/// processMethod, ignoring case. A process name issued for one workflow method is therefore
		/// rejected under another. As with SmartObject text, any failure becomes a generic
		/// unauthorized exception after logging.
		/// </summary>
		private string DecryptProcessText(string processText, string processMethod)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(processText), processText);
			ThrowHelper.CheckNullOrEmpty(nameof(processMethod), processMethod);

			try
			{
				var processInfo = MachineKeyUtility.Decrypt(processText, true, new[] { WORKFLOWPROCESS_AUTH_PURPOSE });
				if (!string.IsNullOrEmpty(processInfo))
				{
					int splitPos = processInfo.IndexOf(',');
					if (splitPos >= 0 && processInfo.Length > splitPos)
					{
						var method = processInfo.Substring(0, splitPos);
						if (string.Equals(method, processMethod, StringComparison.OrdinalIgnoreCase))
						{
							processText = processInfo.Substring(splitPos + 1);
						}
						else
						{
							throw new SmartFormUnauthorizedAccessException("Decrypted Process Method is not correct");
						}
					}
					else
					{
						throw new InvalidDataException("Decrypted Process text is not in the correct format");
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(FormRuntime), nameof(FormRuntime), "Error decrypting processText: " + ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.Error);
				throw new SmartFormUnauthorizedAccessException(RuntimeMessages.UnauthorisedProcessAccess);
			}

			return processText;
		}
		#endregion
		#region AppSettings ConfigurableVars

		//Get the web.config settings in the application
		internal bool ConnectAsAppPool
		{
			get
			{
				if (!_connectAsAppPool.HasValue)
				{
					_connectAsAppPool = ConnectionClass.ConnectAsAppPool;
				}

				return _connectAsAppPool.Value;
			}
			set => _connectAsAppPool = value;
		}
		private bool? _connectAsAppPool;

		/// <summary>
		/// Only the exact string "true" enables it; "True", "1" or a missing setting give false.
		/// ExecuteListMethod passes the value to the list parser.
		/// </summary>
		internal bool RuntimeListViewRowCount
		{
			get
			{
				if (!_runtimeListViewRowCount.HasValue)
				{
					var rowCount = ConfigurationManager.AppSettings["SmartObject.RuntimeListViewRowCount"];
					if (string.IsNullOrEmpty(rowCount))
					{
						_runtimeListViewRowCount = false;
					}
					else
					{
						_runtimeListViewRowCount = rowCount == "true";
					}
				}

				return _runtimeListViewRowCount.Value;
			}
			set => _runtimeListViewRowCount = value;
		}

		private bool? _runtimeListViewRowCount;
		#endregion
		#region DependencyResults

		/// <summary>
		/// Represents the list of dependency SmartObject results.
		/// </summary>
		public List<DependencyResult> DependencyResults
		{
			get
			{
				if (_dependencyResults == null)
				{
					_dependencyResults = new List<DependencyResult>();
				}
				return _dependencyResults;
			}
			set => _dependencyResults = value;
		}
		private List<DependencyResult> _dependencyResults;
		#endregion
		#region SmartObjectInstances

		/// <summary>
		/// Caches all the SmartObjects that we created, so we can dispose them later
		/// </summary>
		public Queue<SmartObject> SOInstances
		{
			get
			{
				if (_soInstances == null)
				{
					_soInstances = new Queue<SmartObject>();
				}

				return _soInstances;
			}
			set => _soInstances = value;
		}

		/// <summary>
		/// Dispose of all SmartObject instances
		/// </summary>
		public void CleanupSOInstances()
		{
			while (SOInstances.Count > 0)
			{
				Cache.PutSmartObjectInstance(SOInstances.Dequeue());
			}
		}
		private Queue<SmartObject> _soInstances;
		#endregion
		#region Server and SecondaryAuth

		/// <summary>
		/// Gets the smart object client server connection.
		/// </summary>
		/// <value>The smart object client server.</value>
		public SmartObjectClientServer SmoClientServer
		{
			get
			{
				if (_smoClientServer == null)
				{
					_smoClientServer = GetAuthenticatedSmartObjectClientServerForRuntime();
				}

				return _smoClientServer;
			}
			set => _smoClientServer = value;
		}
		private SmartObjectClientServer _smoClientServer;

		private SmartObjectClientServer GetAuthenticatedSmartObjectClientServerForRuntime()
		{
			SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
			// SmartObject caching on the client is turned off for runtime execution. Secondary
			// authentication runs only when the request supplied credentials.
			server.UseSmartObjectCaching = false;

			Controls.Web.Utilities.SecondaryAuthenticationCredentials secondaryCredentials = GetHttpRequestSecondaryAuthCredentials();
			if (secondaryCredentials != null)
			{
				ConnectionClass.AuthenticateSecondary(server.Connection, secondaryCredentials);
			}

			return server;
		}

		/// <summary>
		/// Parses the JSON object in the request header into secondary credentials. Key names are
		/// matched case-insensitively through ToUpperInvariant, and unknown keys are skipped. For
		/// {"Username":"u","CacheCredentials":true} only Username and CacheCredentials are set.
		/// Returns null outside an HTTP request, when the header is missing or empty, or when the
		/// reader yields nothing.
		/// </summary>
		internal Controls.Web.Utilities.SecondaryAuthenticationCredentials GetHttpRequestSecondaryAuthCredentials()
		{
			Controls.Web.Utilities.SecondaryAuthenticationCredentials secondaryCredentials = null;

			if (HttpContext.Current != null)
			{
				string secondaryCredentialsString = HttpContext.Current.Request.Headers["X-K2-2AUTH"]; // do not think I should put this in the SecondaryAuth class, since this is not a need from the API execution up stream

				if (!string.IsNullOrEmpty(secondaryCredentialsString))
				{
					using (JsonReader reader = new JsonReader(secondaryCredentialsString))
					{
						if (reader.Read())
						{
							secondaryCredentials = new Controls.Web.Utilities.SecondaryAuthenticationCredentials();
							reader.ReadStartObject(); // Start of object
							// Reads name/value pairs until the closing brace. Each branch consumes
							// exactly one value, so the reader stays aligned for the next name.
							while (reader.JsonType != JsonReaderTypes.ObjectEnd)
							{
								switch (reader.ReadName().ToUpperInvariant())
								{
									case "PROVIDERNAME":
										secondaryCredentials.ProviderName = reader.ReadString();
										break;
									case "USERNAME":
										secondaryCredentials.Username = reader.ReadString();
										break;
									case "PASSWORD":
										secondaryCredentials.Password = reader.ReadString();
										break;
									case "CACHECREDENTIALS":
										secondaryCredentials.CacheCredentials = reader.ReadBoolean();
										break;
									case "EXTRADATA":
										secondaryCredentials.AuthData = reader.ReadString();
										break;
									default:
										reader.Skip();
										break;
								}
							}
							reader.ReadEndObject(); // End of object
						}
					}
				}
			}

			return secondaryCredentials;
		}
		#endregion
		#region SmartObjectExecution

		/// <summary>
		/// Determines whether the K2 broker is executed from Server app.
		/// </summary>
		public bool IsServerExecution { get; set; }

		/// <summary>
		/// Executes a SmartObject Method
		/// </summary>
		public BrokerObjectCollection SmartObjectExecution(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData)
		{
			ThrowHelper.CheckNull(nameof(brokerSmo), brokerSmo);
			ThrowHelper.CheckNull(nameof(brokerMetaData), brokerMetaData);

			BrokerObjectCollection broker = null;
			try
			{
				Guid soGuid = brokerSmo.Guid;

				VerifyAnonymousRequestForSmartObject(soGuid);

				SmartObject sobj = GetSmartObjectFromGuid(soGuid);

				// The culture is set before ApplySmartMethodInputs because Number inputs are
				// formatted with the current culture.
				SetExecutionCulture();

				BrokerMethod brokerMethod = brokerSmo.Method;
				SmartMethodBase thisMethod = GetSmartMethodByName(sobj, brokerMethod.Name);

				if (thisMethod != null)
				{
					sobj.MethodToExecute = brokerMethod.Name;
					sobj.ResultName = brokerSmo.ResultName;

					ApplySmartMethodInputs(brokerSmo, thisMethod);

					if (thisMethod.Type == MethodType.list)
					{
						broker = ExecuteListMethod(brokerSmo, brokerMetaData, sobj, brokerMethod, thisMethod);
					}
					else
					{
						broker = ExecuteScalarMethod(brokerSmo, brokerMetaData, sobj, thisMethod);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(SmartObjectExecution), nameof(SmartObjectExecution), "Exception:" + ex, LogType.Error);
				throw;
			}
			finally
			{
				// Runs even when execution throws, so the thread never keeps the execution
				// culture.
				RevertCulture();
			}

			return broker ?? new BrokerObjectCollection();
		}

		/// <summary>
		/// Runs the SmartObject once and converts the returned object into a result collection.
		/// Results are cloned from the request so writing mapped values does not touch the request
		/// package. Result mappings are filled from rows without a counter. A DependencyResult is
		/// recorded when the result is not composite and dependencies cannot be excluded; it keeps
		/// this runtime so the dependent calls can be run later.
		/// </summary>
		internal BrokerObjectCollection ExecuteScalarMethod(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData, SmartObject sobj, SmartMethodBase thisMethod)
		{
			// Executes the SmartObject
			var soReturn = SmoClientServer.ExecuteScalar(sobj);
			var parser = new FormsApiToXml
			{
				SmartObjectToConvert = soReturn
			};

			// The metadata is cloned so the converter cannot change the request's metadata object.
			BrokerObjectCollection broker = parser.ToCaptureResults(sobj, (SmartObjectBrokerMetaData)brokerMetaData.Clone(), thisMethod);
			broker.Results = brokerSmo.Results.Clone();

			if (broker.Count > 0)
			{
				ReplaceResultMappings(broker, false);

				if (!parser.ContainsComposite && !CanDependenciesBeExcluded(brokerSmo.Associations, thisMethod.Type))
				{
					// Recorded only for non-empty results. AdaptDependenciesForBrokerObject later
					// finds this entry by the reference of the broker collection.
					DependencyResults.Add(new DependencyResult
					{
						BrokerSmo = brokerSmo,
						SmartObjectReturn = soReturn,
						Metadata = brokerMetaData?.ToJson(),
						Results = broker,
						RowCounter = brokerMetaData.RowCounter ?? 0,
						ExecutedMethodType = thisMethod.Type,
						SOIntegrator = this
					});
				}
			}

			return broker;
		}

		/// <summary>
		/// Returns true when there are no associations. For any method type other than create, it
		/// returns true when at least one association has a ParentControlID. A create method with
		/// associations always gives false. For example, a load with one association whose
		/// ParentControlID is "c1" gives true; the same association without a ParentControlID gives
		/// false.
		/// </summary>
		internal static bool CanDependenciesBeExcluded(BrokerAssociationCollection associations, MethodType methodType)
		{
			if (associations.Count == 0)
			{
				return true;
			}

			if (methodType != MethodType.create)
			{
				return associations.FirstOrDefault(association => !string.IsNullOrEmpty(association.ParentControlID)) != null;
			}

			return false;
		}

		/// <summary>
		/// TypeOfView is parsed case-insensitively from the metadata string, so "list" works but an
		/// unknown name throws. targetWithDisplayNotComposite is true when a target control is
		/// given and some non-composite association with a DisplaySO has a SourceControlID equal to
		/// it. Joins are built before the filter and sorting because both attach to the join
		/// details when joins exist.
		/// </summary>
		private BrokerObjectCollection ExecuteListMethod(BrokerSmartObject brokerSmo, SmartObjectBrokerMetaData brokerMetaData, SmartObject sobj, BrokerMethod brokerMethod, SmartMethodBase thisMethod)
		{
			string targetControl = brokerMetaData.IDOfControl ?? string.Empty;
			var typeOfView = (TypeOfView)Enum.Parse(typeof(TypeOfView), brokerMetaData.TypeOfView, true);
			bool targetWithDisplayNotComposite = (!string.IsNullOrEmpty(targetControl) && brokerSmo.Associations?.FirstOrDefault(association => !string.IsNullOrEmpty(association.DisplaySO) && !association.IsComposite && association.SourceControlID.Equals(targetControl, StringComparison.OrdinalIgnoreCase)) != null);

			JoinDetails joinDetailsForAssociatedSOs = ConstructJoinDetailsForAssociations(brokerSmo, sobj, targetWithDisplayNotComposite, typeOfView);

			ConstructFilterClause(brokerMethod, sobj, joinDetailsForAssociatedSOs);
			ConstructOrderByClauses(brokerMethod, sobj, joinDetailsForAssociatedSOs);

			// Executes the SmartObject
			var parser = new FormsApiToXml
			{
				Server = SmoClientServer,
				SmartObjectDefinition = sobj,
				JoinDetailsDefinition = joinDetailsForAssociatedSOs,
				IncludeSuccessMessage = true,
				PageNumber = brokerMetaData.PageNumber ?? 0,
				PageSize = brokerMetaData.PageSize ?? 0,
				TargetControl = targetControl,
				CurrentViewType = typeOfView,
				InstanceGuid = brokerMetaData.InstanceGuid,
				RuntimeListViewRowCount = RuntimeListViewRowCount
			};

			var broker = parser.ToListResults(thisMethod, false);

			SmartObjectBrokerMetaData outputMetaData = (SmartObjectBrokerMetaData)brokerMetaData.Clone();
			// When the parser flags ResetPageNumber, the returned metadata's PageNumber is
			// replaced by the parser's NumberOfPages. The request metadata stays unchanged because
			// a clone is edited.
			if (broker.ResetPageNumber == true)
			{
				outputMetaData.PageNumber = broker.NumberOfPages;
			}

			broker.Results = brokerSmo.Results.Clone();
			broker.MetaData = outputMetaData;

			// Result mappings are filled only for capture views with no target control.
			// ignoreCounter is true here, so rows with a Counter can supply values too.
			if (typeOfView == TypeOfView.Capture && string.IsNullOrEmpty(targetControl))
			{
				ReplaceResultMappings(broker, true);
			}

			return broker;
		}

		/// <summary>
		/// Collects the target SmartObject of every join so the filter parser can resolve
		/// properties on joined SmartObjects. Returns null when there are no joins.
		/// </summary>
		private SmartObjectList BuildAssociatedSmartObjectList(JoinDetails joinDetails)
		{
			SmartObjectList smoList = null;

			if (joinDetails.Joins.Count > 0)
			{
				smoList = new SmartObjectList();

				foreach (Join join in joinDetails.Joins)
				{
					smoList.SmartObjectsList.Add(join.To);
				}
			}

			return smoList;
		}

		/// <summary>
		/// Looks in Methods before ListMethods, so a name present in both resolves to the scalar
		/// method. Returns null when the name is in neither.
		/// </summary>
		private SmartMethodBase GetSmartMethodByName(SmartObject sobj, string methodName)
		{
			SmartMethodBase smartMethodBase = null;

			if (sobj.Methods.Contains(methodName))
			{
				smartMethodBase = sobj.Methods[methodName];
			}
			else if (sobj.ListMethods.Contains(methodName))
			{
				smartMethodBase = sobj.ListMethods[methodName];
			}

			return smartMethodBase;
		}

		/// <summary>
		/// Parameters are applied before properties. A property with a multi-value collection first
		/// has its Value overwritten by the collection's Value, which changes the broker property
		/// itself. File and image inputs are always applied here.
		/// </summary>
		private void ApplySmartMethodInputs(BrokerSmartObject brokerSmo, SmartMethodBase thisMethod)
		{
			// Loop through all of the parameters and map the values
			foreach (BrokerParameter brokerParameter in brokerSmo.Parameters)
			{
				SetInputPropertyValue(thisMethod, brokerParameter.Name, brokerParameter.Cleared, brokerParameter.Value, false);
			}

			// Loop through all of the properties and map the values
			foreach (BrokerProperty brokerProperty in brokerSmo.Properties)
			{
				if (brokerProperty.MultipleValues != null && brokerProperty.MultipleValues.hasCollection)
				{
					brokerProperty.Value = brokerProperty.MultipleValues.Value;
				}

				SetInputPropertyValue(thisMethod, brokerProperty.Name, brokerProperty.Cleared, brokerProperty.Value, false);
			}
		}

		/// <summary>
		/// Only mappings whose SourceType is "ObjectProperty" (any case) are filled from the result
		/// rows. Other mapping types are left for other code.
		/// </summary>
		private void ReplaceResultMappings(BrokerObjectCollection results, bool ignoreCounter)
		{
			var brokerMappings = new BrokerMappingCollection();
			foreach (BrokerMapping brokerResult in results.Results)
			{
				if (brokerResult.SourceType.Equals("ObjectProperty", StringComparison.OrdinalIgnoreCase))
				{
					brokerMappings.Add(brokerResult);
				}
			}

			if (brokerMappings.Count > 0)
			{
				ReplaceResultset(results, brokerMappings, ignoreCounter);
			}
		}

		/// <summary>
		/// For list views without the display-target case, joins are attempted only if some
		/// association has an OriginalProperty. Once that holds, every association is processed,
		/// not only those ones. Joins are reordered into chain order, and null is returned when no
		/// join survived, which the filter and sort builders treat as "no joins".
		/// </summary>
		private JoinDetails ConstructJoinDetailsForAssociations(BrokerSmartObject brokerSmo, SmartObject sobj, bool targetWithDisplayNotComposite, TypeOfView typeOfView)
		{
			var joinDetails = new JoinDetails
			{
				From = sobj
			};

			int assocCount = brokerSmo.Associations.Count;
			if (typeOfView == TypeOfView.List && !targetWithDisplayNotComposite)
			{
				assocCount = brokerSmo.Associations.Count(a => !string.IsNullOrEmpty(a.OriginalProperty));
			}

			if (assocCount > 0)
			{
				foreach (BrokerAssociation association in brokerSmo.Associations)
				{
					AddJoinsForAssociation(sobj, targetWithDisplayNotComposite, ref joinDetails, association);
				}

				joinDetails = ReOrderJoins(joinDetails);
			}

			if (joinDetails.Joins.Count == 0)
			{
				joinDetails = null;
			}

			return joinDetails;
		}

		/// <summary>
		/// Each resolved SmartObject gets the ResultName "ContextType_ContextID_SOId", for example
		/// "View_ctl1_&lt;guid&gt;". ReOrderJoins and the sorter lookup identify join members by
		/// this name. Normally the base joins to the associated SmartObject on OriginalProperty,
		/// and the associated one joins to the display SmartObject. In the display-target case the
		/// base joins straight to the display SmartObject on AssociatedJoinProperty.
		/// </summary>
		private void AddJoinsForAssociation(SmartObject sobj, bool targetWithDisplayNotComposite, ref JoinDetails joinDetails, BrokerAssociation association)
		{
			string selContextType = association.ContextType;
			string selContextID = association.ContextID;
			string selAssociatedSO = association.AssociationSO;
			string selOriginalProperty = association.OriginalProperty;
			string selAssociatedMethod = association.AssociationMethod;
			string selAssociatedMethodValue = association.ValueProperty;
			string selDisplaySO = association.DisplaySO;
			string selAssociatedMethodProperty = association.AssociatedJoinProperty;
			string selDisplayMethod = association.DisplayMethod;
			string selDisplayJoinProperty = association.DisplayJoinProperty;

			SmartObject finalAssociatedSmartObject = null;
			if (Guid.TryParse(selAssociatedSO, out Guid assocGuid))
			{
				finalAssociatedSmartObject = GetSmartObjectFromGuid(assocGuid);
				// This mutates the instance returned by GetSmartObjectFromGuid, which other
				// callers may share through the cache.
				finalAssociatedSmartObject.ResultName = selContextType + '_' + selContextID + '_' + selAssociatedSO;
			}

			SmartObject finalDisplaySmartObject = null;
			if (Guid.TryParse(selDisplaySO, out Guid displayGuid))
			{
				finalDisplaySmartObject = GetSmartObjectFromGuid(displayGuid);
				finalDisplaySmartObject.ResultName = selContextType + '_' + selContextID + '_' + selDisplaySO;
			}

			if (!targetWithDisplayNotComposite)
			{
				if (finalAssociatedSmartObject != null)
				{
					if (!string.IsNullOrEmpty(selOriginalProperty))
					{
						joinDetails = AddJoin(joinDetails, sobj, sobj.MethodToExecute, selOriginalProperty, finalAssociatedSmartObject, selAssociatedMethod, selAssociatedMethodValue);
					}

					if (finalDisplaySmartObject != null)
					{
						joinDetails = AddJoin(joinDetails, finalAssociatedSmartObject, selAssociatedMethod, selAssociatedMethodProperty, finalDisplaySmartObject, selDisplayMethod, selDisplayJoinProperty);
					}
				}
			}
			else
			{
				if (finalDisplaySmartObject != null)
				{
					joinDetails = AddJoin(joinDetails, sobj, sobj.MethodToExecute, selAssociatedMethodProperty, finalDisplaySmartObject, selDisplayMethod, selDisplayJoinProperty);
				}
			}
		}

		/// <summary>
		/// Does nothing when the method has no filter XML. With joins, the parsed filter becomes
		/// the join-wide filter and can reference the joined SmartObjects. Without joins, it is set
		/// on the list method being executed.
		/// </summary>
		private void ConstructFilterClause(BrokerMethod brokerMethod, SmartObject sobj, JoinDetails joinDetails)
		{
			// Filter
			if (!string.IsNullOrEmpty(brokerMethod.Filter))
			{
				var filterGet = new FormsGetFilterFromXml(brokerMethod.Filter)
				{
					SmartObjectToInspect = sobj
				};
				if (joinDetails != null)
				{
					filterGet.SmartObjectListToInspect = BuildAssociatedSmartObjectList(joinDetails);
					joinDetails.JoinFilter = (Filter)filterGet.ReturnManyFilters();
				}
				else
				{
					sobj.ListMethods[sobj.MethodToExecute].Filter = (Filter)filterGet.ReturnManyFilters();
				}
			}
		}

		/// <summary>
		/// Sorters with an empty OrderBy are skipped. Direction is DESC when the text starts with
		/// "D" in any case ("desc", "Descending"); anything else, including empty, is ASC. With
		/// joins, the SmartObject is looked up by OrderByResultName. A sorter is dropped silently
		/// when that lookup fails or the property is not on that SmartObject's MethodToExecute.
		/// </summary>
		private void ConstructOrderByClauses(BrokerMethod brokerMethod, SmartObject sobj, JoinDetails joinDetails)
		{
			bool hasJoinDetails = joinDetails != null;
			if (brokerMethod.Sorters.Count > 0)
			{
				foreach (BrokerSorter brokerSorter in brokerMethod.Sorters)
				{
					string orderByDirection = brokerSorter.Direction;
					string orderProperty = brokerSorter.OrderBy;
					string orderPropertyResultName = brokerSorter.OrderByResultName;

					if (string.IsNullOrEmpty(orderProperty))
					{
						continue;
					}

					var direction = OrderByDirection.ASC;
					if (!string.IsNullOrEmpty(orderByDirection))
					{
						if (orderByDirection.StartsWith("D", StringComparison.OrdinalIgnoreCase))
						{
							direction = OrderByDirection.DESC;
						}
					}

					SmartObject smartObject = sobj;
					if (hasJoinDetails)
					{
						smartObject = joinDetails.GetSmartObject(orderPropertyResultName);
					}

					if (smartObject != null && ValidateMethodAndPropertyValidityForJoin(smartObject, smartObject.MethodToExecute, orderProperty))
					{
						if (hasJoinDetails)
						{
							joinDetails.OrderBy.Add(smartObject.Properties[orderProperty], direction);
						}
						else
						{
							sobj.ListMethods[sobj.MethodToExecute].OrderBy.Add(sobj.Properties[orderProperty], direction);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies only to app-pool connections that are not server executions. The token from the
		/// request header is resolved to a secret and a form name. Their combination
		/// "secret_formName" must be a registered key, and when that key maps to a non-null set,
		/// the SmartObject Guid must be in it.
		/// </summary>
		internal void VerifyAnonymousRequestForSmartObject(Guid soGuid)
		{
			if (ConnectAsAppPool && !IsServerExecution)
			{
				AnonymousAuthorizationModule.CheckToken(HttpContext.Current.Request.Headers[AnonymousAuthorizationModule.TokenHeaderName], out string secret, out AnonymousAccessTokenType type, out string formName);
				string tokenKey = secret + "_" + formName;
				if (!AnonymousAuthorizationModule.AnonymousSMOs.ContainsKey(tokenKey))
				{
					throw new SmartFormUnauthorizedAccessException(String.Format(Resources.RuntimeMessages.UnauthorisedAnonymousSMOAccess, secret));
				}
				else
				{
					HashSet<Guid> soList = AnonymousAuthorizationModule.AnonymousSMOs[tokenKey];
					// A null set for a registered token places no restriction on which SmartObject
					// may run.
					if (soList != null && !soList.Contains(soGuid))
					{
						throw new SmartFormUnauthorizedAccessException(String.Format(Resources.RuntimeMessages.UnauthorisedAnonymousSMOAccess, soGuid.ToString()));
					}
				}
			}
		}

		/// <summary>
		/// Names that are not input properties of the method are ignored. Cleared takes precedence
		/// over any value, and a null value sets ValueBehaviour.None instead of a value. Any
		/// conversion failure is logged and leaves the property Value null instead of throwing.
		/// </summary>
		public void SetInputPropertyValue(SmartMethodBase thisMethod, string propertyName, bool cleared, string value, bool excludeFileImage)
		{
			if (thisMethod.InputProperties.Contains(propertyName))
			{
				SmartProperty thisProperty = thisMethod.InputProperties[propertyName];

				try
				{
					if (cleared)
					{
						thisProperty.ValueBehaviour = ValueBehaviour.Clear;
					}
					else if (value == null)
					{
						thisProperty.ValueBehaviour = ValueBehaviour.None;
					}
					else
					{
						switch (thisProperty.Type)
						{
							case PropertyType.Image: // SourceCode.SmartObjects.Client.PropertyType.Image = 7
							case PropertyType.File: // SourceCode.SmartObjects.Client.PropertyType.File = 8
								if (!excludeFileImage)
								{
									SetFileImageProperty(thisProperty, value);
								}
								break;
							case PropertyType.HyperLink: // SourceCode.SmartObjects.Client.PropertyType.HyperLink = 12
								SetHyperlinkProperty(thisProperty, value);
								break;
							case PropertyType.YesNo: // SourceCode.SmartObjects.Client.PropertyType.YesNo = 5
								// Converts through ReturnYesNo, so "YES", "true" and "1" become
								// "true" and every other string becomes "false".
								bool yesValue = ReturnYesNo(value);
								if (yesValue)
								{
									thisProperty.Value = "true";
								}
								else
								{
									thisProperty.Value = "false";
								}
								break;
							case PropertyType.Number: // SourceCode.SmartObjects.Client.PropertyType.Number = 3
								if (!string.IsNullOrEmpty(value))
								{
									// Incoming numbers use invariant format and are written in the
									// current (execution) culture. Under de-DE, "1234.5" becomes
									// "1234,5". Text that does not parse as invariant decimal goes
									// to the catch block.
									value = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.CurrentCulture);
								}

								thisProperty.Value = value;
								break;
							case PropertyType.DateTime: // SourceCode.SmartObjects.Client.PropertyType.DateTime = 6
								// Parsed with the current culture, shifted to local time, then
								// written in the DateFormatStrings.DateTimeLocal pattern.
								var dateTime = Convert.ToDateTime(value);
								dateTime = dateTime.ToLocalTime();
								thisProperty.Value = dateTime.ToString(DateFormatStrings.DateTimeLocal);
								break;
							default:
								thisProperty.Value = value;
								break;
						}
					}
				}
				catch (Exception ex)
				{
					Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(SmartObjectExecution), nameof(SmartObjectExecution), "Error in setting property value: " + thisProperty.Type + ": " + ex.Message, LogType.Error);
					thisProperty.Value = null;
				}
			}
		}

		/// <summary>
		/// An empty value clears the property. Otherwise the last anchor tag in the value supplies
		/// both parts, each HTML-decoded: "&lt;a href='/p?a=1&amp;amp;b=2'&gt;Go&lt;/a&gt;" gives
		/// Display "Go" and Link "/p?a=1&amp;b=2". Text with no anchor, or an anchor with empty
		/// text or href, clears the property.
		/// </summary>
		private void SetHyperlinkProperty(SmartProperty thisProperty, string hyperlinkValue)
		{
			if (hyperlinkValue.Length > 0) // if the hyperlink value has a length, we will pass the value
			{
				string hyperlinkText = string.Empty;
				string hyperlinkHref = string.Empty;

				// match on the <a> html tag so we can extract what is between the opening and closing tags
				foreach (Match match in Regex.Matches(hyperlinkValue, "<a.+?href=['\"](?<href>.*?)['\"].*?>(?<txt>.+?)</a>",
					RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline))
				{
					hyperlinkText = match.Groups["txt"].Value;
					hyperlinkHref = match.Groups["href"].Value;
				}

				// The cast relies on HyperLink-typed properties being SmartHyperlinkProperty
				// instances.
				var thisLinkProperty = (SmartHyperlinkProperty)thisProperty;

				if (hyperlinkText.Length > 0 && hyperlinkHref.Length > 0)
				{
					thisLinkProperty.Display = HttpUtility.HtmlDecode(hyperlinkText);
					thisLinkProperty.Link = HttpUtility.HtmlDecode(hyperlinkHref);
				}
				else
				{
					thisProperty.ValueBehaviour = ValueBehaviour.Clear;
				}
			}
			else
			{
				thisProperty.ValueBehaviour = ValueBehaviour.Clear;
			}
		}

		/// <summary>
		/// The value is XML of the form collection/object/fields/field with a value child.
		/// FileName, FilePath and FileDataURL are read from it. Content comes from the data URL
		/// when present, otherwise from the file path. The property is cleared unless a file name
		/// and non-empty content were both found.
		/// </summary>
		private void SetFileImageProperty(SmartProperty thisProperty, string value)
		{
			bool forceClear = true;
			if (!string.IsNullOrEmpty(value))
			{
				XPathDocument workXMLDoc = value.CreateXPathDocument(true);

				XPathNodeIterator nodeIter = workXMLDoc.CreateNavigator().Select("collection/object/fields/field");

				string fileName = string.Empty;
				string filePath = string.Empty;
				string dataUrl = string.Empty;
				while (nodeIter.MoveNext())
				{
					string fieldName = nodeIter.Current.GetAttribute("name", string.Empty);
					// The iterator's current node is moved to the value child to read it and moved
					// back afterwards, so MoveNext continues from the field element.
					nodeIter.Current.MoveToChild("value", string.Empty);
					switch (fieldName)
					{
						case "FileName":
							fileName = nodeIter.Current.Value;
							break;

						case "FilePath":
							filePath = nodeIter.Current.Value;
							break;

						case "FileDataURL":
							dataUrl = nodeIter.Current.Value;
							break;
					}

					nodeIter.Current.MoveToParent();
				}

				if (!string.IsNullOrEmpty(fileName))
				{
					string fileData = string.Empty;
					if (!string.IsNullOrEmpty(dataUrl))
					{
						// The greedy ".*," keeps only the text after the last comma.
						// "data:image/png;base64,AAAA" yields "AAAA", which is stored as the
						// content unchanged.
						Group group = Regex.Match(dataUrl, "data:.*,(?<data>.+)").Groups["data"];
						if (group != null && !string.IsNullOrEmpty(group.Value))
						{
							fileData = group.Value;
						}
					}
					else if (!string.IsNullOrEmpty(filePath))
					{
						// The file is read only when it resolves inside the Files folder and its
						// extension matches the file name's extension. Otherwise a warning is
						// logged and the property is cleared.
						if (!IsInFilesFolder(filePath))
						{
							Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(SmartObjectExecution), nameof(SmartObjectExecution), $"Not attempting to retrieve file as the filePath: '{filePath}' is not located in the files folder. Issue occured for property: '{thisProperty.Name}' with type : '{thisProperty.Type}'", LogType.Warning);
						}
						else if (Path.GetExtension(filePath).Equals(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
						{
							using (Stream fileStream = FileUtility.Open(filePath, FileMode.Open, FileAccess.Read, -1))
							{
								using (var ms = new MemoryStream())
								{
									fileStream.CopyTo(ms);
									if (ms.Length > 0)
									{
										// The file bytes are stored Base64-encoded, the same form
										// a data URL supplies. An empty file leaves fileData
										// empty, which clears the property.
										fileData = Convert.ToBase64String(ms.ToArray());
									}
								}
							}
						}
						else
						{
							Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(SmartObjectExecution), nameof(SmartObjectExecution), $"Not attempting to retrieve file as the file extension for filePath: '{filePath}' does not match the file extension for the fileName property: '{fileName}'. Issue occured for property: '{thisProperty.Name}' with type : '{thisProperty.Type}'", LogType.Warning);
						}
					}

					if (!string.IsNullOrEmpty(fileData))
					{
						switch (thisProperty.Type)
						{
							case PropertyType.Image:
								SmartImageProperty thisImageProperty = (SmartImageProperty)thisProperty;
								thisImageProperty.FileName = fileName;
								thisImageProperty.Content = fileData;
								forceClear = false;
								break;

							case PropertyType.File:
								SmartFileProperty thisFileProperty = (SmartFileProperty)thisProperty;
								thisFileProperty.FileName = fileName;
								thisFileProperty.Content = fileData;
								forceClear = false;
								break;
						}
					}
				}
			}

			if (forceClear)
			{
				thisProperty.ValueBehaviour = ValueBehaviour.Clear;
			}
		}

		/// <summary>
		/// Both paths are made absolute so ".." segments collapse before comparing. The trailing
		/// separator stops a sibling such as "Files2" from matching. With the app at C:\app\,
		/// "C:\app\Files\..\web.config" resolves to "C:\app\web.config" and gives false. The
		/// comparison ignores case.
		/// </summary>
		private static bool IsInFilesFolder(string filePath)
		{
			string filesFolder = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, "Files"));
			if (!filesFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				filesFolder += Path.DirectorySeparatorChar;
			}

			string fullPath = Path.GetFullPath(filePath);
			return fullPath.StartsWith(filesFolder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Takes an instance from the cache, or fetches the SmartObject from the server and caches
		/// it. Every returned instance is queued in SOInstances, so a CleanupSOInstances call must
		/// follow. Any failure is rethrown as a RuntimeException naming the SmartObject, with its
		/// name resolved from the Guid.
		/// </summary>
		public SmartObject GetSmartObjectFromGuid(Guid guid)
		{
			SmartObject so;

			try
			{
				so = Cache.GetSmartObjectInstance(guid);
				if (so == null)
				{
					// Nope, not found in the cache go and get it
					so = SmoClientServer.GetSmartObject(guid);
					// Cache it up

					Cache.SetSmartObject(so);
				}

				SOInstances.Enqueue(so);
			}
			catch (Exception ex)
			{
				var formsHelper = ConnectionClass.GetFormsHelper(Global.EnabledFeatures);
				var soName = formsHelper.ResolveGuidToName(guid, ItemType.SmartObject);

				throw new RuntimeException(String.Format(Resources.RuntimeMessages.SmartObjectNotFound, soName, ex.Message), ex);
			}

			return so;
		}

		/// <summary>
		/// Adds an inner join only when each end's method exists and has the given property as an
		/// input or return property. Otherwise joinDetails is returned unchanged. Setting
		/// MethodToExecute on both ends changes the SmartObject instances themselves. The condition
		/// compares the target property with the source property.
		/// </summary>
		public JoinDetails AddJoin(JoinDetails joinDetails, SmartObject fromSO, string fromMethodToExecute, string fromProperty, SmartObject toSO, string toMethodToExecute, string toProperty)
		{
			try
			{
				bool addJoin = ValidateMethodAndPropertyValidityForJoin(fromSO, fromMethodToExecute, fromProperty);

				if (addJoin)
				{
					addJoin = ValidateMethodAndPropertyValidityForJoin(toSO, toMethodToExecute, toProperty);
				}

				if (addJoin)
				{
					SmartProperty fromProp = fromSO.Properties[fromProperty];
					SmartProperty toProp = toSO.Properties[toProperty];
					var join = new Join { From = fromSO, To = toSO, Type = JoinType.inner };
					join.From.MethodToExecute = fromMethodToExecute;
					join.To.MethodToExecute = toMethodToExecute;

					join.AddCondition(toProp, fromProp);
					joinDetails.Joins.Add(join);
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, "addJoin: " + ex.Message, LogType.Error);
				throw;
			}

			return joinDetails;
		}

		internal bool ValidateMethodAndPropertyValidityForJoin(SmartObject smartObject, string methodName, string property)
		{
			// A null SmartObject or an empty method or property name fails before any lookup.
			bool isValid = smartObject != null && !string.IsNullOrEmpty(methodName) && !string.IsNullOrEmpty(property);
			if (isValid)
			{
				SmartMethodBase smartMethod = GetSmartMethodByName(smartObject, methodName);

				// Validating for Method Name existence and Property method valid or not
				isValid = smartMethod != null && (smartMethod.ReturnProperties.Contains(property) || smartMethod.InputProperties.Contains(property));
			}

			return isValid;
		}

		/// <summary>
		/// Rebuilds the join list in chain order. Joins from the root SmartObject come first, then
		/// joins whose From ResultName matches the To of an already placed join. Only From and
		/// JoinFilter are carried over, because this runs before sorting is attached. If anything
		/// throws, the original join details are returned.
		/// </summary>
		public JoinDetails ReOrderJoins(JoinDetails joinDetails)
		{
			JoinDetails returnDetail = joinDetails;
			var tempDetail = new JoinDetails();

			try
			{
				tempDetail.From = joinDetails.From;
				tempDetail.JoinFilter = joinDetails.JoinFilter;

				int counter = 0;
				bool addTempDetail = false;

				while (joinDetails.Joins.Count > 0)
				{
					bool foundJoin = false;

					// Reaching the end resets the index to the start and marks this step as a
					// retry. The join at the start is then dropped if it still links to nothing
					// placed, which lets the loop make progress.
					if (counter == joinDetails.Joins.Count)
					{
						counter = 0;
						foundJoin = true;
					}

					Join join = joinDetails.Joins[counter];

					// The root check uses reference equality with the root SmartObject instance;
					// later links compare ResultName strings. Example: with root A and joins [B→C,
					// A→B], A→B is placed first; after the wrap, B→C matches B and is placed,
					// giving [A→B, B→C].
					if (join.From == tempDetail.From)
					{
						tempDetail.Joins.Add(join);
						joinDetails.Joins.Remove(join);
						addTempDetail = true;
					}
					else
					{
						foreach (Join j in tempDetail.Joins)
						{
							if (join.From.ResultName == j.To.ResultName)
							{
								tempDetail.Joins.Add(join);
								joinDetails.Joins.Remove(join);
								addTempDetail = true;
								break;
							}
						}

						if (foundJoin && !addTempDetail)
						{
							joinDetails.Joins.Remove(join);
						}
					}

					// The index advances only when nothing was placed, because a placement removes
					// the current join and shifts the next one into this index.
					if (!addTempDetail)
					{
						counter += 1;
					}
					addTempDetail = false;
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, "ReOrderJoins: " + ex.Message, LogType.Error);
				tempDetail = returnDetail;
			}

			return tempDetail;
		}

		/// <summary>
		/// Builds a setter for every parameter, property and multi-value item that has a source
		/// mapping. It then fills each from the newest matching earlier result. Parameter and
		/// property setters also reset Cleared; multi-value item setters only set the value.
		/// Dictionary.Add throws if the same mapping key appears twice. Only non-null found values
		/// are applied.
		/// </summary>
		internal static void UpdatePackageValues(BrokerSmartObject brokerSmo, BrokerCollectionSet previousResults)
		{
			ThrowHelper.CheckNull(nameof(brokerSmo), brokerSmo);

			var parameters = new Dictionary<BrokerMapping, Action<string>>();
			foreach (BrokerParameter param in brokerSmo.Parameters)
			{
				if (param.Parameter != null)
				{
					BrokerParameter p = param;
					// p is a copy of the loop variable captured by the lambda, so each setter
					// writes to its own parameter.
					parameters.Add(p.Parameter, value =>
					{
						p.Value = value;
						p.Cleared = false;
					});
				}
			}

			foreach (BrokerProperty prop in brokerSmo.Properties)
			{
				if (prop.Parameter != null)
				{
					BrokerProperty p = prop;
					parameters.Add(p.Parameter, value =>
					{
						p.Value = value;
						p.Cleared = false;
					});
				}

				if (prop.MultipleValues != null && prop.MultipleValues.hasCollection)
				{
					foreach (BrokerComplexItem item in prop.MultipleValues)
					{
						if (item.Mapping != null)
						{
							//Adding this because prop is in a loop and being used inside a lambda.
							BrokerComplexItem brokerComplexItem = item;
							parameters.Add(brokerComplexItem.Mapping, value => brokerComplexItem.Value = value);
						}
					}
				}
			}

			foreach (KeyValuePair<BrokerMapping, Action<string>> pair in parameters)
			{
				BrokerMapping mapping = pair.Key;
				string sourceType = mapping.SourceType;
				string sourceId = mapping.SourceID;
				string sourcePath = mapping.SourcePath;
				Guid sourceInstanceGuid = mapping.SourceInstanceID;
				Guid sourceSubFormGuid = mapping.SourceSubFormID;
				// Loop through the previous results and look for the mapping
				string newValue = GetPreviousResultValue(previousResults, sourceType, sourceId, sourcePath, sourceInstanceGuid, sourceSubFormGuid);
				if (newValue != null)
				{
					pair.Value(newValue);
				}
			}
		}

		/// <summary>
		/// Searches the newest collection first and, inside each, the last mapping first, so a
		/// later package's value wins. For example, if packages 0 and 2 both target one control,
		/// package 2's value is returned. A match needs TargetType, TargetID and TargetPath equal
		/// ignoring case and both Guids equal. Returns null when nothing matches, and the caller
		/// treats that as "no value".
		/// </summary>
		internal static string GetPreviousResultValue(BrokerCollectionSet resultSet, string sourceType, string sourceId, string sourcePath, Guid sourceInstanceGuid, Guid sourceSubFormGuid)
		{
			// Results are list in the order they were for the original request (0 = first)
			// We want to find the most recent value so enumerate from the last to first

			for (int setIndex = resultSet.Count - 1; setIndex >= 0; setIndex--)
			{
				BrokerObjectCollection collection = resultSet[setIndex];

				if (collection.Results != null && collection.Results.Count > 0)
				{
					for (int resultIndex = collection.Results.Count - 1; resultIndex >= 0; resultIndex--)
					{
						BrokerMapping result = collection.Results[resultIndex];
						if (string.Equals(result.TargetType, sourceType, StringComparison.OrdinalIgnoreCase) && string.Equals(result.TargetID, sourceId, StringComparison.OrdinalIgnoreCase) && string.Equals(result.TargetPath, sourcePath, StringComparison.OrdinalIgnoreCase) && result.TargetInstanceID == sourceInstanceGuid && result.TargetSubFormID == sourceSubFormGuid)
						{
							// Found a match
							return result.Value;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// For each mapping, takes the value from the first BrokerObject row that has a field named
		/// SourceID (ignoring case). Rows with a Counter are skipped unless ignoreCounter is set.
		/// The first workflow item instead supplies the value through WFIntegration and stops the
		/// scan. An empty value leaves the mapping as it was.
		/// </summary>
		internal static void ReplaceResultset(BrokerObjectCollection executionResults, BrokerMappingCollection brokerResults, bool ignoreCounter = false)
		{
			foreach (BrokerMapping brokerResult in brokerResults)
			{
				string curValue = string.Empty;

				foreach (BrokerItem item in executionResults)
				{
					if (item is BrokerObject brokerObj)
					{
						if (!ignoreCounter && brokerObj.Counter.HasValue)
						{
							continue;
						}

						BrokerField resultField = brokerObj.Fields.FirstOrDefault(f => string.Equals(f.Name, brokerResult.SourceID, StringComparison.OrdinalIgnoreCase));
						if (resultField == null)
						{
							continue;
						}

						curValue = resultField.Value;
						break;
					}

					if (item is BrokerProcess brokerProcess)
					{
						curValue = WFIntegration.GetCurrentWorkflowInformation(brokerProcess, brokerResult.SourceType, brokerResult.SourceID);
						break;
					}
				}

				if (!string.IsNullOrEmpty(curValue))
				{
					brokerResult.Value = curValue;
					brokerResult.Cleared = false;
				}
			}
		}

		/// <summary>
		/// Parses with the invariant culture, converts to UTC and formats with the "u" universal
		/// sortable pattern, which ends in "Z". On failure the error is logged and the input is
		/// returned unchanged.
		/// </summary>
		internal static string ReturnDate(string value)
		{
			string result = value;

			try
			{
				result = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime().ToString("u");
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(FormRuntime), nameof(ReturnDate), "Exception:" + ex, LogType.Error);
			}

			return result;
		}

		/// <summary>
		/// True only for "TRUE" or "YES" in any case, or exactly "1". Null, empty, "0", "no" and
		/// everything else give false.
		/// </summary>
		internal static bool ReturnYesNo(string value)
		{
			bool result = false;

			if (!string.IsNullOrEmpty(value))
			{
				if (value.ToUpperInvariant() == "TRUE" || value.ToUpperInvariant() == "YES" || value == "1")
				{
					result = true;
				}
			}

			return result;
		}
		#endregion
		#region PersistUserSettings

		/// <summary>
		/// Persists the user setting.
		/// </summary>
		/// <param name="type">The type of setting to persist.</param>
		/// <param name="context">The context (like a sub form id).</param>
		/// <param name="name">The name/key of the setting.</param>
		/// <param name="value">The value for given key or the setting value.</param>
		public void PersistUserSetting(SettingType type, Guid context, string name, string value)
		{
			// A separate forms client is created for each call. It is released in finally whether
			// or not the setting was saved, and any error is logged and rethrown.
			FormsClient formsClient = null;

			try
			{
				formsClient = ConnectionClass.GetFormsClient();

				formsClient.SetUserSetting(type, context, name, value);
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, "PersistUserSetting: " + ex.Message, LogType.Error);
				throw;
			}
			finally
			{
				if (formsClient != null)
				{
					ConnectionClass.Cleanup(formsClient);
				}
			}
		}
		#endregion
		#region Broker Processing

		/// <summary>
		/// Reads the request packages (SmartObject and workflow) from the input stream,
		/// executes them and writes the results as JSON to the output stream.
		/// </summary>
		/// <param name="input">The request stream</param>
		/// <param name="output">The response stream</param>
		public void WorkXmlToApi(Stream input, Stream output)
		{
			string xml;
			// Disposing the StreamReader also closes the input stream, so the caller cannot read
			// it again.
			using (StreamReader reader = new StreamReader(input))
			{
				xml = reader.ReadToEnd();
			}

			// The lambda overload defers building the logged string, which may be large.
			Logging.Instance.WriteToLog(LoggingCategoryType.Application, () => "WorkXmlToApi xml: " + xml, LogType.Diagnostic);

			bool noOp;
			BrokerPackageCollection packages = BrokerPackageCollection.Get(xml, out noOp);
			SmartObjectClientServer server = null;
			try
			{
				if (packages.HasSmartObjects)
				{
					// Reading the property creates the connection now, so the finally block below
					// can release the same server.
					server = SmoClientServer;
				}
				// When the package parse reports no-op, names are neither decrypted nor written
				// back into the XML.
				if (!noOp)
				{
					Decrypt(packages);
					BrokerPackageCollection.Set(xml, packages);
				}
				BrokerCollectionSet resultSet = WorkXmlToApi(packages);

				// Names in the results are encrypted before serialization, so the client receives
				// only encrypted method and process names.
				Encrypt(resultSet);

				using (JsonWriter writer = new JsonWriter(output))
				{
					resultSet.WriteJson(writer);
				}
			}
			finally
			{
				if (server != null)
				{
					ConnectionClass.Cleanup(server);
				}
			}
		}

		/// <summary>
		/// Runs packages in request order. SmartObject packages after the first are cloned and
		/// filled from earlier results, which leaves the request package unchanged. Workflow
		/// packages are filled only when the batch also has SmartObjects. Dependency joins are
		/// attached after every package has run. SmartObject instances are released whether or not
		/// execution succeeds.
		/// </summary>
		internal BrokerCollectionSet WorkXmlToApi(BrokerPackageCollection packages)
		{
			ThrowHelper.CheckNull(nameof(packages), packages);

			bool hasSOs = packages.HasSmartObjects;
			var resultSet = new BrokerCollectionSet();
			try
			{
				for (int index = 0; index < packages.Count; index++)
				{
					BrokerPackage brokerPackage = packages[index];
					if (brokerPackage.Item is BrokerSmartObject smo)
					{
						if (index > 0)
						{
							smo = smo.Clone() as BrokerSmartObject;

							// Check for previous results
							UpdatePackageValues(smo, resultSet);
						}

						BrokerObjectCollection collection = SmartObjectExecution(smo, (SmartObjectBrokerMetaData)brokerPackage.MetaData);

						resultSet.Add(collection);
					}
					else if (brokerPackage.Item is BrokerProcess wf)
					{
						if (index > 0 && hasSOs)
						{
							WFIntegration.UpdateItemReferences(wf, resultSet);
							WFIntegration.UpdatePackageValues(wf, resultSet);
						}

						// Each workflow package gets its own WFIntegration, built around this
						// runtime.
						var intr = new WFIntegration(this);
						BrokerObjectCollection results = intr.HandleWorkflowMethods(wf, brokerPackage.MetaData as WorkflowBrokerMetaData);

						// Result mappings from the request replace the workflow handler's mappings
						// only when the request has some.
						if (wf.Results != null && wf.Results.Count > 0)
						{
							results.Results = wf.Results;
						}

						resultSet.Add(results);
					}
				}

				AdaptDependenciesForBrokerObject(resultSet);
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(FormRuntime), nameof(WorkXmlToApi), ex.Message, LogType.Error);
				throw;
			}
			finally
			{
				// Get rid of any SOs that we may have created
				CleanupSOInstances();
			}

			return resultSet;
		}

		/// <summary>
		/// Finds each recorded dependency's collection in the result set by reference, runs its
		/// dependent calls, and attaches any non-empty results as Joins on that collection's first
		/// item. This assumes the first item is a BrokerObject. Dependencies whose collection is
		/// not in the set are skipped.
		/// </summary>
		public void AdaptDependenciesForBrokerObject(BrokerCollectionSet resultSet)
		{
			if (DependencyResults != null)
			{
				foreach (DependencyResult dependencyResult in DependencyResults)
				{
					BrokerObjectCollection targetResults = dependencyResult.Results;
					int index = resultSet.IndexOf(targetResults);

					if (index > -1)
					{
						BrokerObjectCollection dependenciesResults = dependencyResult.ReturnDependencyResults();

						if (dependenciesResults.Count > 0)
						{
							(resultSet[index][0] as BrokerObject).Joins = dependenciesResults;
						}
					}
				}
			}
		}
		#endregion
		#region K2WCWrapper functions

		/// <summary>
		/// Gets the SmartObject property names that map to the specified SmartObject's method.
		/// Can also be used to get SmartObject method return property names.
		/// </summary>
		/// <param name="soGuid">SmartObject guid.</param>
		/// <param name="soMethod">SmartObject method name.</param>
		/// <param name="isList">if set to <c>true</c> [is list].</param>
		/// <param name="excludeComplexTypesFromFilter">For Collection select filter</param>
		/// <returns>List of SmartObject property names, otherwise NULL.</returns>
		public List<string> GetSmartObjectPropertyNamesForMethod(Guid soGuid, string soMethod, bool isList, bool excludeComplexTypesFromFilter)
		{
			List<string> properties = new List<string>();
			SmartObject smo = GetSmartObjectFromGuid(soGuid);

			if (smo != null)
			{
				try
				{
					PropertyReferenceCollection propRefs = null;

					if (isList)
					{
						if (smo.ListMethods.Contains(soMethod))
						{
							SmartListMethod method = smo.ListMethods[soMethod];
							propRefs = method.RequiredProperties;

							// if no properties are specified as required, then go ahead and
							// use all the return properties from the method
							if (propRefs == null || propRefs.Count == 0)
							{
								propRefs = method.ReturnProperties;
							}
						}
					}
					else
					{
						if (smo.Methods.Contains(soMethod))
						{
							propRefs = smo.Methods[soMethod].RequiredProperties;
						}
					}

					if (propRefs != null)
					{
						foreach (SmartProperty prop in propRefs)
						{
							if (isList && excludeComplexTypesFromFilter)
							{
								if (prop.Type != PropertyType.File && prop.Type != PropertyType.Image)
								{
									properties.Add(prop.Name);
								}
							}
							else
							{
								properties.Add(prop.Name);
							}
						}
					}
				}
				finally
				{
					// regardless of what happens, always remove the instance from the cache
					Cache.PutSmartObjectInstance(smo);
				}
			}

			if (properties.Count == 0)
			{
				properties = null;
			}

			return properties;
		}
		#endregion
		#region Delete temp files (timer)

		/// <summary>
		/// The timer that periodically scans the temp files for deletion.
		/// The age of a file is measured against <see cref="_deleteFilesAge"/>.
		/// </summary>
		internal static Timer DeleteFilesTimer;
		/// <summary>
		/// Set to 1 while a delete pass runs and back to 0 afterwards, using Interlocked
		/// operations.
		/// </summary>
		private static int _isDeletingFiles;
		private static readonly TimeSpan _deleteFilesAge;

		private static readonly Regex _cleanFileNameRegex;

		/// <summary>
		/// Removes every character that is invalid in a file name, or replaces each with
		/// replaceChar. "a:b?.txt" becomes "ab.txt" by default, or "a_b_.txt" with "_". A null
		/// filename makes Regex.Replace throw.
		/// </summary>
		public static string CleanFileName(string filename, string replaceChar = "")
		{
			return _cleanFileNameRegex.Replace(filename, replaceChar);
		}
		static FormRuntime()
		{
			// The interval defaults to 300 seconds and the age to 3600 seconds. A non-numeric
			// setting throws during type initialization and makes the whole class unusable.
			TimeSpan interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Interval"] ?? "300"));
			_deleteFilesAge = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Age"] ?? "3600"));

			// The first tick comes one interval after the class is initialized, then every
			// interval after that.
			DeleteFilesTimer = new Timer(OnDeleteTempFilesTimer, null, interval, interval);

			string invalid = new string(Path.GetInvalidFileNameChars());
			// All invalid file name characters are escaped into one character class, so a single
			// Replace call removes them all.
			_cleanFileNameRegex = new Regex($"[{Regex.Escape(invalid)}]", RegexOptions.Compiled);
		}

		/// <summary>
		/// Deletes the temp files that are older than <see cref="_deleteFilesAge"/>.
		/// </summary>
		public static void OnDeleteTempFilesTimer(object state)
		{
			// If a previous pass is still running when the timer fires again, this tick returns at
			// once instead of deleting in parallel.
			if (Interlocked.Exchange(ref _isDeletingFiles, 1) != 0)
			{
				return;
			}

			try
			{
				var filesFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "Files");
				var folder = new DirectoryInfo(filesFolder);
				// Items created before now minus the configured age are deleted. With the default
				// 3600 seconds, anything older than one hour goes.
				var cutOff = DateTime.Now.Subtract(_deleteFilesAge);

				foreach (System.IO.FileInfo file in folder.GetFiles())
				{
					// NotEmpty.txt is an ID file that we don't want to remove.
					if (file.Name.Equals("NotEmpty.txt", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					// Age is judged by CreationTime, so a file that was created long ago but
					// written recently is still deleted.
					if (file.CreationTime < cutOff)
					{
						file.Delete();
					}
				}

				// Not sure if directories within the files folder are used, so leave the support.
				foreach (DirectoryInfo folder2 in folder.GetDirectories())
				{
					if (folder2.CreationTime < cutOff)
					{
						// Old subdirectories are deleted together with their contents. Any
						// exception ends the pass early and is logged.
						folder2.Delete(true);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Application, nameof(FormRuntime), nameof(FormRuntime), "Error in delete temp files " + ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture), LogType.Error);
			}
			finally
			{
				Interlocked.Exchange(ref _isDeletingFiles, 0);
			}
		}
		#endregion
		#region SendMail

		/// <summary>
		/// Sends mail described by the given message XML.
		/// </summary>
		/// <param name="messageXml">The message XML.</param>
		/// <returns>The result message of the send operation</returns>
		internal string SendMail(string messageXml)
		{
			// The mail integration gets this runtime and a fresh value provider, and the text
			// returned by Send is passed back to the caller.
			var mailIntegration = new Runtime.Mail.MailIntegration(this, new Runtime.EnvField.ValueProvider(), messageXml);

			return mailIntegration.Send();
		}
		#endregion

		/// <summary>
		/// Parsed from the metadata's TypeOfView string ignoring case. List changes how
		/// associations are counted for joins, and Capture enables filling result mappings for list
		/// results.
		/// </summary>
		internal enum TypeOfView
		{
			UnknownErr = 0,
			List = 1,
			Capture = 2
		}
	}
	#endregion
}
