/*
 * Serves workflow process definitions to a runtime model service. It finds processes, activities
 * and events by type reference, rebuilds process metadata from stored source archives, validates
 * and compares process items, and deploys them. Lookups go through an injected workflow data
 * service. GetItem and GetItemDefinition unpack the stored archive into a process (.kprx) stream
 * and a project (.k2proj) stream, and GetComplexType turns the process stream into a ComplexType,
 * either as a bare shell or shredded by the extender controller. The marker properties
 * GetComplexType adds (Supported, ProjectReferences, IsDynamicIPC, TargetFrameworkVersion,
 * CurrentView) are read back later by Validate, Compare and IsSupported, and a lock-guarded cache
 * holds feature activation lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Caching;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Support;
using SourceCode.Framework;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IO;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow.Extenders;
using SourceCode.Text.RegularExpressions;
using SourceCode.Workflow.Management;
using NS = SourceCode.Runtime.Services.Workflow.WorkflowDeploymentService.NameInfo;
using ValidationResult = SourceCode.ComponentModel.ValidationResult;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>
	/// Provides the definition for user provided workflow processes that are mofified or deployed.
	/// </summary>
	[RuntimeServiceExport]
	[HandlesType("urn:SourceCode/Workflows")]
	[HandlesType("urn:SourceCode/Workflow")]
	[HandlesType("Object", "urn:SourceCode/Workflow", "PersistableObject", "urn:SourceCode/ComponentModel")]
	[HandlesType("Activity", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow")]
	[HandlesType("EventItem", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow")]
	[HandlesType("K2Field", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
	[HandlesType("FieldPart", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow")]
	[HandlesType("PersistableObject", "urn:SourceCode/ComponentModel")]
	[HandlesType("PersistableObjectDictionaryEntry", "urn:SourceCode/Workflow")]
	[HandlesType("PropertyWizard", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow")]
	[HandlesType("Returns", "urn:SourceCode/Workflow")]
	[HandlesType("Inputs", "urn:SourceCode/Workflow")]
	[HandlesType("Escalation", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow")]
	[HandlesType("EscalationAction", "urn:SourceCode/Workflow")]
	[HandlesType("EscalationRule", "urn:SourceCode/Workflow")]
	[HandlesType("DestinationRule", "urn:SourceCode/Workflow")]
	[HandlesType("StartRule", "urn:SourceCode/Workflow")]
	[HandlesType("PrecedingRule", "urn:SourceCode/Workflow")]
	[HandlesType("SucceedingRule", "urn:SourceCode/Workflow")]
	[HandlesType("FormsRule", "urn:SourceCode/Workflow")]
	[HandlesType("FormsAction", "urn:SourceCode/Workflow")]
	[HandlesType("FormsHandler", "urn:SourceCode/Workflow")]
	[HandlesType("ActiveDirectoryEvent", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow")]
	[HandlesType("PersistableObject", "urn:SourceCode/ComponentModel")]
	[HandlesType("Object", "urn:SourceCode/Workflow")]
	[HandlesType("Process", "urn:SourceCode/Workflow", HandlesTypeFlags.Reference | HandlesTypeFlags.Value |
	                                                   HandlesTypeFlags.Provider | HandlesTypeFlags.Receiver)]
	public class WorkflowDeploymentService : RuntimeServiceBase, ISupportValidation, ISupportComparison,
		IUpgradeableRuntimeService, ISupportReferenceInfo, ISupportCacheExpiry, ISupportProductPlatform
	{
		// Extender controller filled by MEF composition. Deploy uses it to alter the process
		// document, GetComplexType uses it to shred a document into a model type, and GetBaseTypes
		// exposes its base types.
		[Import(typeof(WorkflowExtenderController))]
		private WorkflowExtenderController _controller;

		// Data access for process set, activity and event searches and for the stored process
		// source archives. It is set by composition or by the testing constructor.
		[Import(typeof(IWorkflowDataService))] private IWorkflowDataService _data;
		// Supplies the security manager context used by Deploy and the configuration manager
		// context used by GetFeatureStatus.
		[Import(typeof(IServiceMarshalling))] private IServiceMarshalling _serviceMarshalling;
		// Created lazily by GetEnvironment and disposed in Dispose.
		private IEnvironment _environment;
		// Caches feature activation flags by feature name. Each entry expires after
		// CacheDurationSeconds (120 s) without access, so a repeat lookup inside that window skips
		// the configuration manager.
		private Cache<string, bool> _cacheFeatureActivationStatus = new Cache<string, bool>(new CacheSettings { SlidingDuration = TimeSpan.FromSeconds(CacheDurationSeconds) });
		// Serializes the check-then-fill sequence in GetFeatureStatus, so two callers don't both
		// query and store the same feature.
		private object _lock = new object();
		private const int CacheDurationSeconds = 120;
		// Matches a "..\" sequence, or any of / : * ? " < > , | ( ) ' ; anywhere in a process
		// name, and Deploy rejects any name it matches. A plain backslash is allowed because it
		// separates folders: "Proj\Folder\Proc" passes, while "Proj\..\Proc" and "Proj\My:Proc"
		// are rejected.
		private static readonly System.Text.RegularExpressions.Regex InvalidProcessNameRegEx = new System.Text.RegularExpressions.Regex(@"(\.\.\\)|[/:*?""<>,|()';]", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

		// Makes RSA keys go to the machine key store instead of the user profile store, set once
		// before any instance exists.
		static WorkflowDeploymentService()
		{
			RSACryptoServiceProvider.UseMachineKeyStore = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowDeploymentService"/> class.
		/// </summary>
		public WorkflowDeploymentService()
		{
			// Sets the same machine key store flag again for each instance built through this
			// constructor.
			RSACryptoServiceProvider.UseMachineKeyStore = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowDeploymentService"/> class with the specified
		/// <paramref name="dataAccessLayer"/>. This constructor is available for testing purposes.
		/// </summary>
		/// <param name="dataAccessLayer">The <see cref="IWorkflowDataService"/> instance to be used by the service.
		/// </param>
		/// <exception cref="ArgumentNullException"><paramref name="dataAccessLayer"/> is <see langword="null"/>.
		/// </exception>
		public WorkflowDeploymentService(IWorkflowDataService dataAccessLayer)
		{
			// This constructor sets only the data service. The other imported fields are left to
			// composition.
			if (dataAccessLayer == null)
				throw new ArgumentNullException("dataAccessLayer");

			_data = dataAccessLayer;
		}

		/// <summary>
		/// Raises the <see cref="RuntimeServiceBase.Initialize"/> event.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();
		}

		// Only an Include query for a type reference yields results. Every other selection mode or
		// item type falls through to an empty result.
		public override FindItemsResult FindItems(QueryItemOptions options)
		{
			if (options == null)
				throw new ArgumentNullException("options");

			switch (options.SelectionMode)
			{
				case QueryItemSelectionMode.Include:
					switch (options.Item.ItemType)
					{
						case ItemTypes.TypeReference:
							return new FindItemsResult(FindTypeReferences(options));
					}

					break;
			}

			return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
		}

		// Decides whether the query targets process sets, activities or events, then yields the
		// matches lazily. Each kind is enabled by any of three tests: the shape of the parsed
		// formal namespace, a base type naming the system Process, Activity or EventItem type, or
		// the query namespace matching a wildcard pattern built on the user workflow namespace.
		// Several kinds can be enabled at once, and their results are yielded one after another.
		private IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
		{
			TypeRef itemRef = (TypeRef)options.Item;
			bool fetchProcesses = false;
			bool findActivities = false;
			bool findEvents = false;

			// Case-insensitive wildcard over the requested namespace. It is reused for the pattern
			// tests below and for filtering event namespaces.
			Wildcard ns = Wildcard.Create(itemRef.Namespace, WildcardOptions.MatchOver | WildcardOptions.IgnoreCase);

			FormalNamespace fns = null;

			try
			{
				// No atoms means a process set root. A single Activity atom with no item name asks
				// for activities. An Activity atom followed by an item-less Event atom asks for
				// events.
				fns = FormalNamespace.Parse(itemRef.Namespace);
				fetchProcesses = fns.AtomCount == 0;
				findActivities = fns.AtomCount == 1 && fns[0].PropertyName == "Activity" && fns[0].ItemName == null;
				findEvents = fns.AtomCount == 2 && fns[0].PropertyName == "Activity" && fns[1].PropertyName == "Event" && fns[1].ItemName == null;
			}
			catch
			{
				// Namespace is not in the correct format...
			}

			// A base type equal to the matching system type enables that search even when the
			// namespace didn't parse.
			fetchProcesses = fetchProcesses || ((itemRef.BaseType != null) && (itemRef.BaseType.Name == NS.NameProcess)
												&& (itemRef.BaseType.Namespace == NS.NamespaceWorkflowSystem));
			findActivities = findActivities || ((itemRef.BaseType != null) && (itemRef.BaseType.Name == NS.NameActivity)
												&& (itemRef.BaseType.Namespace == NS.NamespaceWorkflowSystem));
			findEvents = findEvents || ((itemRef.BaseType != null) && (itemRef.BaseType.Name == NS.NameEventItem)
										&& (itemRef.BaseType.Namespace == NS.NamespaceWorkflowSystem));

			// Last fallback: the query namespace wildcard is tested against patterns under the
			// user namespace, so a broad wildcard namespace can enable all three searches.
			fetchProcesses = fetchProcesses || ns.IsMatch(NS.NamespaceWorkflowUser + "?***");
			findActivities = findActivities || ns.IsMatch(NS.NamespaceWorkflowUser + "?***" + "#" + NS.NameActivity);
			findEvents = findEvents || ns.IsMatch(NS.NamespaceWorkflowUser + "?***" + "#" + NS.NameActivity + ".***" + "/" + NS.NameEvent);


			if (fetchProcesses)
			{
				// With no base type, any process qualifies. Otherwise the base type name, read as
				// a wildcard, has to match Process.
				Wildcard wc = (itemRef.BaseType != null) ? Wildcard.Create(itemRef.BaseType.Name, WildcardOptions.MatchOver | WildcardOptions.IgnoreCase) : null;

				if (wc == null || wc.IsMatch(NS.NameProcess))
				{
					if (ns.IsMatch(NS.NamespaceWorkflowUser))
					{
						// The data service narrows the search by name, and each full name is
						// matched again with the case-insensitive wildcard before it is yielded.
						Wildcard wcN = Wildcard.Create(itemRef.Name, WildcardOptions.MatchOver | WildcardOptions.IgnoreCase);

						foreach (ProcessSet processSet in _data.SearchProcSets(itemRef.Name))
						{
							if (wcN.IsMatch(processSet.FullName))
							{
								// Yields a reference typed Process, inheriting Object and then
								// PersistableObject, which is the same chain GetComplexType
								// builds.
								yield return new TypeRef(processSet.FullName, NS.NamespaceWorkflowUser,
									new TypeRef(NS.NameProcess, NS.NamespaceWorkflowSystem,
										new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem,
											new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));
							}
						}
					}
				}
			}

			if (findActivities)
			{
				// These are SQL LIKE filters. "%" matches everything when no process name was
				// parsed; otherwise the parsed object name wildcard is converted to LIKE syntax.
				// The item name filters activities only when the base type is the system Activity
				// type.
				string processNameFilter = fns == null || fns.ObjectName == null ? "%" : Wildcard.WildcardToSqlLike(fns.ObjectName, WildcardOptions.MatchOver);
				string activityNameFilter = (itemRef.BaseType != null) && (itemRef.BaseType.Name == NS.NameActivity)
											&& (itemRef.BaseType.Namespace == NS.NamespaceWorkflowSystem)
					? Wildcard.WildcardToSqlLike(itemRef.Name, WildcardOptions.MatchOver)
					: "%";

				foreach (Tuple<string, string> result in _data.SearchActivities(processNameFilter, activityNameFilter))
				{
					// The namespace is built from the user root, the process name from the search
					// and an Activity atom. The activity name from the search becomes the type
					// name.
					FormalNamespace fn = new FormalNamespace(NS.NamespaceWorkflowUser, result.Item1,
						new FormalNamespaceAtom(NS.NameActivity));

					yield return new TypeRef(result.Item2, fn.ToString(),
						new TypeRef(NS.NameActivity, NS.NamespaceWorkflowSystem,
							new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem,
								new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));
				}
			}

			if (findEvents)
			{
				// Same filter rules as for activities, except that the item name is applied only
				// for a system EventItem base type.
				string processNameFilter = fns == null || fns.ObjectName == null ? "%" : Wildcard.WildcardToSqlLike(fns.ObjectName, WildcardOptions.MatchOver);
				string eventNameFilter = (itemRef.BaseType != null) && (itemRef.BaseType.Name == NS.NameEventItem)
											&& (itemRef.BaseType.Namespace == NS.NamespaceWorkflowSystem)
					? Wildcard.WildcardToSqlLike(itemRef.Name, WildcardOptions.MatchOver)
					: "%";

				foreach (Tuple<string, string, string> result in _data.SearchEvents(processNameFilter, eventNameFilter))
				{
					// Each search row holds the process, activity and event names. The first two
					// build a namespace with an Activity atom carrying the activity name and a
					// plain Event atom.
					string name =
						new FormalNamespace(NS.NamespaceWorkflowUser, result.Item1, 
										new FormalNamespaceAtom(NS.NameActivity, result.Item2), new FormalNamespaceAtom(NS.NameEvent)).ToString();

					// Unlike processes and activities, each event namespace is checked again
					// against the query namespace wildcard before it is yielded.
					if (ns.IsMatch(name))
						yield return new TypeRef(result.Item3, name,
							new TypeRef(NS.NameEventItem, NS.NamespaceWorkflowSystem,
								new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem,
									new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));
				}
			}
		}

		// Only type references resolve; any other item type returns an empty result.
		public override GetItemResult GetItem(GetItemOptions options)
		{
			if (options == null)
				throw new ArgumentNullException("options");

			switch (options.Item.ItemType)
			{
				case ItemTypes.TypeReference:
					return new GetItemResult(GetTypeRef(options));

				default:
					return new GetItemResult();
			}
		}

		// Resolves a type reference to a model item. A top-level process is built from its stored
		// source. Anything else whose namespace is a formal namespace under the user root is found
		// by loading its owning process with all flags and searching that model for a ComplexType
		// with the same name and namespace.
		private MemberItemBase GetTypeRef(GetItemOptions options)
		{
			TypeRef typeRef = (TypeRef)options.Item;
			Stream procStream, projStream;

			// True only for a user-namespace reference whose archive holds both entries with
			// content. Both streams are disposed when the using block below exits, including
			// through the return inside it.
			if (GetFullItemDefinition(typeRef, out procStream, out projStream))
			{
				// MSBuild project XML namespace. The project file's elements are qualified with
				// it, so the element lookups below need it.
				XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/developer/msbuild/2003");
				string sha;

				using (procStream /* No ; to force the brackets */)
				using (projStream /* No ; to force the brackets */)
				{
					// Calculate the SHA hash
					procStream.Seek(0, SeekOrigin.Begin);
					// The hash covers the whole process file and becomes the identifier of the
					// FileItem built below.
					sha = procStream.ComputeSHA();

					// Get the framework version from the project file
					procStream.Seek(0, SeekOrigin.Begin);

					// The process stream was rewound after hashing so GetComplexType reads it from
					// the start. The version comes from the first
					// Project/PropertyGroup/TargetFrameworkVersion element, for example "v4.5".
					string frameworkVersion;

					using (XmlReader r = XmlReader.Create(projStream))
					{
						frameworkVersion = (string)XDocument.Load(r)
							.Elements(ns + "Project")
							.Elements(ns + "PropertyGroup")
							.Elements(ns + "TargetFrameworkVersion")
							.FirstOrDefault();

						// A project without that element, or with an empty one, gets the highest
						// framework version MSBuild supports here.
						if (String.IsNullOrEmpty(frameworkVersion))
							frameworkVersion = MSBuild.MaximumSupportedFrameworkVersion.FormatedString();
					}

					// Generate the  complex type and add the framework version
					ComplexType complexType = GetComplexType(options, procStream, frameworkVersion);

					// With FileDefinition requested, the file is named after the type and placed
					// in a "FileDefinitions" namespace nested under the type's own formal
					// namespace.
					if (options.Contains(GetOptionFlags.FileDefinition))
					{
						FormalNamespace fn = new FormalNamespace(new FormalNamespace(complexType.Namespace, complexType.Name), "FileDefinitions");

						complexType.Definition = new FileItem(complexType.Name, fn.ToString(), sha);
					}

					return complexType;
				}
			}

			// Example: an activity whose namespace names the process "Proj\Proc" leads to a lookup
			// of TypeRef("Proj\Proc", user namespace) and a search inside that process model.
			FormalNamespace fns = FormalNamespace.Parse(typeRef.Namespace);

			if ((fns.AtomCount != 0) && fns.ObjectName != null && (fns.RootNamespace == NS.NamespaceWorkflowUser))
			{
				GetItemOptions gopts = GetItemOptions.CreateInclude(new TypeRef(fns.ObjectName, fns.RootNamespace), GetOptionFlags.AllFlags);

				MemberItemBase modelItem = GetTypeRef(gopts);

				// If the owning process isn't found, the conditional access makes this return
				// null.
				return modelItem?.FindItems<ComplexType>(x =>
					((x != null) && (x.Name == typeRef.Name) && (x.Namespace == typeRef.Namespace))).FirstOrDefault();
			}

			return null;
		}

		// Unpacks the stored source archive of a user-namespace process. The first folder of the
		// name names the project file and the rest names the process file, so "Proj\Folder\Proc"
		// gives the entries "Folder/Proc.kprx" and "Proj.k2proj". A name without a backslash makes
		// length -1, and Substring(0, -1) then throws ArgumentOutOfRangeException.
		private bool GetFullItemDefinition(TypeRef typeRef, out Stream procStream, out Stream projStream)
		{
			// Both outputs are cleared first, so every false return leaves both streams null.
			procStream = projStream = null;

			if (typeRef == null)
				throw new ArgumentNullException("typeRef");

			if (string.Equals(typeRef.Namespace, NS.NamespaceWorkflowUser))
			{
				string processFullName = typeRef.Name;
				int length = processFullName.IndexOf('\\');

				// Generate file entry names
				string procName = (processFullName.Substring(length + 1) + ".kprx").Replace('\\', '/');
				string projName = processFullName.Substring(0, length) + ".k2proj";

				// Read process source
				byte[] procSource = _data.GetProcessSource(processFullName);

				// A missing source, a missing entry or an entry with zero compressed size all end
				// in false.
				if (procSource != null)
				{
					// Extract files from process source
					ProcessSourceFile psym = new ProcessSourceFile(new MemoryStream(procSource), true);
					ProcessSourceEntry psee = psym.Entries.Where(x => x.Name == procName).FirstOrDefault();
					ProcessSourceEntry psie = psym.Entries.Where(x => x.Name == projName).FirstOrDefault();

					if (psee != null && psie != null && psee.CompressedSize != 0 && psie.CompressedSize != 0)
					{
						// Export process definition
						procStream = new MemoryStream();
						// Each entry is copied into its own MemoryStream, so it stays readable
						// apart from the archive, and is rewound so callers read from the start.
						using (Stream epd = psym.GetStream(psee))
							epd.CopyTo(procStream);

						procStream.Seek(0, SeekOrigin.Begin);

						// Export project definition
						projStream = new MemoryStream();
						using (Stream epd = psym.GetStream(psie))
							epd.CopyTo(projStream);

						projStream.Seek(0, SeekOrigin.Begin);

						return true;
					}
				}
			}

			return false;
		}

		// Rebuilds the metadata of a process stored by an older host. Only a process ComplexType
		// with a definition qualifies. A missing HostVersion counts as 0.0, and a version at or
		// above the minimum is left alone and returns false.
		public bool Upgrade(UpgradeItemOptions upgradeOptions)
		{
			if (upgradeOptions == null)
				throw new ArgumentNullException("upgradeOptions");

			System.Version minVersion = new System.Version("4.12060.1595.0");

			ComplexType ctUpgrade = upgradeOptions.Item as ComplexType;

			if ((ctUpgrade != null) && (ctUpgrade.Definition != null)
				&& (ctUpgrade.BaseType != null) && (ctUpgrade.BaseType.Name == NS.NameProcess)
				&& (ctUpgrade.BaseType.Namespace == NS.NamespaceWorkflowSystem))
			{
				System.Version ctVersion = ctUpgrade.HostVersion ?? new System.Version("0.0");

				// Negative when the stored version is older, for example 0.0 against the minimum,
				// which triggers the rebuild.
				if (VersionComparer.MissingVersionSmaller.Compare(ctVersion, minVersion) < 0)
				{
					ComplexType ctNew;

					// Pick up metadata from '.kprx'
					using (Stream kprx = ctUpgrade.Definition.OpenRead())
					{
						kprx.Seek(0, SeekOrigin.Begin);

						string targetFrameworkVersion = String.Empty;

						// The framework version comes from the old metadata's
						// TargetFrameworkVersion property when that holds a string value, and
						// otherwise falls back to the highest supported version.
						Property targetFrameworkProperty = ctUpgrade.GetMember<Property>("TargetFrameworkVersion");

						if (targetFrameworkProperty != null && targetFrameworkProperty.Value != null && targetFrameworkProperty.Value is ValueRef)
							targetFrameworkVersion = ((ValueRef)targetFrameworkProperty.Value).Value as string;

						if (String.IsNullOrEmpty(targetFrameworkVersion))
							targetFrameworkVersion = MSBuild.MaximumSupportedFrameworkVersion.FormatedString();

						ctNew = GetComplexType(upgradeOptions, kprx, targetFrameworkVersion);

						if (ctNew == null)
							return false;

						// Stamps the rebuilt metadata with the current host version, so a later
						// Upgrade call compares that version against the minimum.
						ctNew.HostVersion = upgradeOptions.HostVersion; // Upgraded Metadata cache.

						// Without FileDefinition, the rebuilt item carries no definition.
						if (upgradeOptions.Contains(GetOptionFlags.FileDefinition))
						{
							// Include file definition
							ctNew.Definition = ctUpgrade.Definition.CreateClone();
							ctUpgrade.Definition = null; // Don't detach deployed item
						}
					}

					// Replace metadata
					Model model = ctUpgrade.Model;

					// Remove old metadata (let it be garbage collected)
					model.Members.Remove(ctUpgrade);

					// Add new
					model.Members.Add(ctNew);

					// Reached only after the old item has been swapped for the rebuilt one in the
					// same model.
					return true;
				}
			}

			return false;
		}

		// Builds one "..\" step for each folder between the first segment and the process name,
		// used to prefix the assembly paths that Deploy rewrites. "Proj\A\B\Proc" splits into 4
		// parts and the loop runs for i = 1 and 2, giving "..\..\". "Proj\Proc" (2 parts) gives an
		// empty string. Empty segments from doubled backslashes are dropped before counting.
		internal string GetRelativePathForProcess(string processFullName)
		{
			string[] pathParts = processFullName.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

			string relativePath = String.Empty;

			if (pathParts.Length > 2)
			{
				for (int i = 1; i < pathParts.Length - 1; i++)
				{
					relativePath = Path.Combine("..\\", relativePath);
				}
			}
			return relativePath;
		}

		// Turns a process file stream into a model ComplexType whose shape depends on the include
		// flags. The static ProcessExtender.Name holds the type name only for this call and is
		// restored in finally. Unsupported content and project references are not rethrown; they
		// become marker properties that Validate reports. Every non-null result gets
		// SupportsDefinition and a TargetFrameworkVersion property.
		internal ComplexType GetComplexType(GetItemOptions getOptions, Stream proc, string targetFrameworkVersion)
		{
			ComplexType complexType;
			TypeRef typeRef = (TypeRef)getOptions.Item;
			string originalName = ProcessExtender.Name;

			try
			{
				ProcessExtender.Name = typeRef.Name;

				// Light path for Process, None, or Process|Value: a bare process shell without
				// shredding. Any other flag combination takes the full shred below.
				if (getOptions.IncludeFlags == GetOptionFlags.Process || getOptions.IncludeFlags == GetOptionFlags.None ||
					getOptions.IncludeFlags == (GetOptionFlags.Process | GetOptionFlags.Value))
				{
					complexType = new ComplexType(typeRef.Name, typeRef.Namespace, new TypeRef(NS.NameProcess, NS.NamespaceWorkflowSystem, new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem, new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));

					// None skips this, so that shell has no CurrentView property.
					if (getOptions.IncludeFlags.HasFlag(GetOptionFlags.Process) && proc != null)
					{
						string view = string.Empty;
						// The stream position is saved and restored in finally, so the caller's
						// stream is left where it was.
						long position = proc.Position;

						try
						{
							proc.Seek(0, SeekOrigin.Begin);

							// Reads the CurrentView child of the root Process element. A file
							// without one gives null, and the property then holds null.
							using (XmlReader r = XmlReader.Create(proc))
								view = (string)XDocument.Load(r).Elements("Process").Elements("CurrentView").FirstOrDefault();

						}

						finally
						{
							proc.Seek(position, SeekOrigin.Begin);
						}

						complexType.Members.Add(new Property("CurrentView", complexType.CreateNamespace(), new TypeRef(DataType.String), AssignableModifiers.Read, new ValueRef(view)));
					}
				}
				else
				{
					// Full path: the document is loaded and shredded by the extender controller.
					// The cast gives null if the shred result isn't a ComplexType.
					PoDocument doc = PoDocument.Load(proc);
					complexType = _controller.Shred(typeRef.Namespace, doc, getOptions) as ComplexType;

					// Query if IPC event item exist or if any sub-processes are runned
					bool isDynamicIpc = false;
					// An IPC event counts as dynamic when the first Parts node under its
					// ProcessRuntime has more child nodes than ValueTypePart children. For
					// example, 2 nodes with 1 ValueTypePart is dynamic, while 1 node with 1
					// ValueTypePart is not. The first hit adds IsDynamicIPC and stops.
					foreach (PoObject ipcEventItem in doc.RootObject.DescendantProperties(NS.NameIPCEventItem))
					{
						// Count if processruntime has more than value type part
						var parts = ipcEventItem.DescendantProperties("ProcessRuntime").Properties("Parts");
						int valueTypePartCount = parts.Properties("ValueTypePart").Count();
						var enumerator = parts.GetEnumerator();
						enumerator.MoveNext();
						if (enumerator.Current.NodeCount > valueTypePartCount)
						{
							var isDynamicIpcProp = new Property(NS.NameIsDynamicIPC, NS.NamespaceWorkflowSystem,
								new TypeRef(DataType.Boolean), AssignableModifiers.Read, new ValueRef(true));
							complexType.Members.Add(isDynamicIpcProp);
							isDynamicIpc = true;
							break;
						}
					}

					// Sub-process events get the same test on their ProcessName parts, but only
					// when no IPC event matched, so IsDynamicIPC is added at most once.
					if (!isDynamicIpc)
					{
						foreach (PoObject subProcessEventItem in doc.RootObject.DescendantProperties(NS.NameSubProcessEventItem))
						{
							// Count if ProcessName have more than just the value type part
							var parts = subProcessEventItem.DescendantProperties("ProcessName").Properties("Parts");
							int valueTypePartCount = parts.Properties("ValueTypePart").Count();
							var enumerator = parts.GetEnumerator();
							enumerator.MoveNext();
							if (enumerator.Current.NodeCount > valueTypePartCount)
							{
								var isDynamicIpcProp = new Property(NS.NameIsDynamicIPC, NS.NamespaceWorkflowSystem,
									new TypeRef(DataType.Boolean), AssignableModifiers.Read, new ValueRef(true));
								complexType.Members.Add(isDynamicIpcProp);
								break;
							}
						}
					}
				}
			}
			catch (SkipException)
			{
				// A SkipException still yields a process shell, marked Supported = false, which
				// Validate reports as an error.
				complexType = new ComplexType(typeRef.Name, typeRef.Namespace, new TypeRef(NS.NameProcess, NS.NamespaceWorkflowSystem, new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem, new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));
				complexType.Members.Add(new Property("Supported", complexType.CreateNamespace(), new TypeRef(DataType.Boolean), AssignableModifiers.Read, new ValueRef(false)));
			}
			catch (ProjectRefException)
			{
				// A ProjectRefException yields a shell marked ProjectReferences = true, which
				// Validate also reports as an error.
				complexType = new ComplexType(typeRef.Name, typeRef.Namespace, new TypeRef(NS.NameProcess, NS.NamespaceWorkflowSystem, new TypeRef(NS.NameObject, NS.NamespaceWorkflowSystem, new TypeRef(NS.NamePersistableObject, "urn:SourceCode/ComponentModel", (TypeRef)null))));
				complexType.Members.Add(new Property("ProjectReferences", complexType.CreateNamespace(), new TypeRef(DataType.Boolean), AssignableModifiers.Read, new ValueRef(true)));
			}
			finally
			{
				// Restored on every exit path, so later calls don't see this type's name.
				ProcessExtender.Name = originalName;
			}

			// complexType is null only when the shred returned something other than a ComplexType.
			if (complexType != null)
			{
				complexType.Flags |= ComplexTypeFlags.SupportsDefinition;
				Property property = new Property(NS.NameTargetFrameworkVersion, complexType.CreateNamespace(), new TypeRef(DataType.String), AssignableModifiers.Read, new ValueRef(targetFrameworkVersion));

				complexType.Members.Add(property);
			}

			return complexType;
		}

		// Returns only the process file of a user-namespace process, or null for other references
		// or a missing source. The caller owns the returned stream.
		public override Stream GetItemDefinition(MemberRefBase memberRef)
		{
			if (memberRef == null)
				throw new ArgumentNullException("memberRef");

			switch (memberRef.ItemType)
			{
				case ItemTypes.TypeReference:
					return GetTypeRefDefinition((TypeRef)memberRef);

				default:
					return null;
			}
		}

		private Stream GetTypeRefDefinition(TypeRef typeRef)
		{
			Stream procStream, projStream;

			if (GetFullItemDefinition(typeRef, out procStream, out projStream))
			{
				// Only the process stream is handed out, so the project stream is disposed here.
				projStream.Dispose();

				return procStream;
			}

			return null;
		}

		// Deploys a process item. The name is checked, the definition is loaded into a PoDocument
		// and altered by the extender controller, copy-local assemblies are collected, form field
		// names are rewritten and category deployment is switched off. The document is then
		// written out inside the isolated deployment.
		public override void Deploy(IDeploymentContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			string processFullName;

			ComplexType process = (ComplexType)context.Item;

			// A blank name throws ArgumentNullException naming "Name". A name matched by
			// InvalidProcessNameRegEx throws NotSupportedException.
			if (String.IsNullOrWhiteSpace(process.Name))
				throw new ArgumentNullException("Name", Properties.Resources.Deployment_ProcessSystemNameNotSpecified);
			else if (InvalidProcessNameRegEx.IsMatch(process.Name))
				throw new NotSupportedException(Properties.Resources.Deployment_ProcessSystemNameContainsSpecialChars);
			else
				processFullName = process.Name;

			PoDocument doc;

			using (Stream procStream = process.Definition.OpenRead())
				doc = PoDocument.Load(procStream);

			// Impersonating the zero token runs this block under the process's own identity rather
			// than the thread's impersonated user. Disposing the context restores the previous
			// identity.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				// Force update because we'll be deploying process in this method which needs the new definition
				process.ForceUpdate();

				_controller.Alter(process, doc);
			}

			// Prefixes each assembly path rewritten into the document below.
			string relativePath = GetRelativePathForProcess(processFullName);

			List<AssemblyReferenceInfo> assemblyReferences = new List<AssemblyReferenceInfo>();

			// Reference rewriting, form field renaming and category disabling all need the process
			// to belong to a model. Without one, the document is deployed just as altered.
			if (process.Model != null)
			{
				foreach (PoObject assemblyElement in doc.Properties("Process").Properties("References").Properties("AssemblyReference"))
				{
					// A missing CopyLocal value counts as CopyLocal.True.
					int copyLocal = (int?)assemblyElement.PropertyValue("CopyLocal") ?? (int)CopyLocal.True;

					string path = (string)assemblyElement.PropertyValue("Path");
					int num = 0;
					if (copyLocal == (int)CopyLocal.True && !string.IsNullOrEmpty(path))
					{
						// The text after the last backslash, or the whole path if there is none:
						// "C:\libs\Foo.dll" gives "Foo.dll".
						string shortAssemblyName = path.Substring(path.LastIndexOf('\\') + 1);
						// Finds a process reference typed as an assembly in either workflow file
						// namespace with that short name. It resolves the reference through the
						// model and keeps the first one whose definition has content.
						FileItem assemblyFile = (from x in process.References.OfType<TypeRef>()
												 where (x.IsInheritedFrom("Assembly", "urn:SourceCode/Files/Workflow") || x.IsInheritedFrom("Assembly", "urn:SourceCode/Files/Workflow/Assembly"))
						 && x.Name == shortAssemblyName
												 select process.Model.GetItem(GetItemOptions.Create(x)).Result as ComplexType into ct
												 where ct != null && ct.Definition != null && ct.Definition.HasContent
												 select ct.Definition).FirstOrDefault();
						if (assemblyFile != null)
						{
							using (Stream input = assemblyFile.OpenRead())
							{
								input.Seek(0, SeekOrigin.Begin);
								byte[] content = new byte[input.Length];
								input.Read(content, 0, content.Length);

								// The stored path becomes "assem\<n>\<name>", and the document
								// path gets relativePath in front: for "Proj\Folder\Proc" that is
								// "..\assem\0\Foo.dll". The record keeps the unprefixed path
								// together with the file bytes.
								path = Path.Combine("assem", num++.ToString(), shortAssemblyName);
								((PoContainer)assemblyElement.Property("Path")).Clear();
								((PoContainer)assemblyElement.Property("Path")).Append(Path.Combine(relativePath, path));
								assemblyReferences.Add(new AssemblyReferenceInfo { OriginalPath = path, Source = content });
							}
						}
					}
				}

				//
				//  Below is specific code to change the values of Form part field names when forms are used.
				//
				(from fieldPart in doc.Properties("Process").Properties("ExecutionLayers").Properties("ExecutionLayer").Properties("ExecutableItems").Properties("ClientEventItem").Properties("Form").Properties("Parts").Properties("FormPart").Properties("RuntimeUrl").Properties("Parts").Properties("ArtifactLibraryFieldPart")
				 select new { fieldPart, newFieldName = (from itm in process.FindItems<ComplexType>(itm => itm.Name.Equals(fieldPart.Guid.ToString(), StringComparison.CurrentCultureIgnoreCase)) from sub in itm.FindItems<TypeRef>(sub => sub.Namespace.Equals("urn:SourceCode/EnvironmentSettings/Fields", StringComparison.CurrentCultureIgnoreCase)) select sub.Name).FirstOrDefault()

				 }).Where(fieldPart => !String.IsNullOrWhiteSpace(fieldPart.newFieldName)).ToList().ForEach(fieldPart => { ((PoContainer)fieldPart.fieldPart.Property("FieldName")).Clear();
																																				((PoContainer)fieldPart.fieldPart.Property("FieldName")).Append(fieldPart.newFieldName); });

				// Runs after the form rewrite above. For each ArtifactLibraryFieldPart under a
				// client event form's runtime URL, that rewrite finds the process ComplexType
				// named by the part's GUID and takes the first TypeRef in the environment settings
				// fields namespace. It then replaces the part's FieldName with that name, skipping
				// parts where no name is found.
				DisableDeployToCategory(doc);
			}

			// Writing is deferred: the document is serialized as XML into whichever stream the
			// isolated deployment passes in.
			Action<Stream> deploymentAction = x =>
			{
				using (XmlWriter j2 = XmlWriter.Create(x))
					doc.WriteTo(j2);
			};

			// Receives the document writer, the process, the collected assembly bytes, and the
			// security context, marshalling service and environment.
			IsolatedDeploymentController.IsolatedDeploy(deploymentAction, process, assemblyReferences,
				this._serviceMarshalling.GetSecurityManagerContext(), this._serviceMarshalling, this.GetEnvironment());

			// Reached only when the isolated deployment returns without throwing; failures surface
			// as exceptions, not as a result status.
			context.Result = new DeploymentResult(DeploymentResultStatus.Success);
		}

		// Empties each Process object's DeployToCategory child and sets it to false, or appends
		// one holding false if it is absent, so the deployed definition never asks for category
		// deployment.
		internal void DisableDeployToCategory(PoDocument doc)
		{
			foreach (PoObject process in doc.Properties("Process"))
			{
				PoObject deployToCategory = process.Properties("DeployToCategory").FirstOrDefault();
				if (deployToCategory != null)
				{
					((PoContainer)deployToCategory).Clear();
					((PoContainer)deployToCategory).Append(new PoValue(false));
				}
				else
				{
					process.Append(new PoObject("DeployToCategory", null, null, new PoValue(false)));
				}
			}
		}

		// Adds errors for a process marked unsupported, for a name without a folder and for
		// project references, plus a warning when dynamic IPC was detected. These markers are the
		// properties GetComplexType adds. Items that aren't processes are ignored.
		public void Validate(IValidationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			ComplexType complexType = context.Item as ComplexType;

			if ((complexType != null) && (complexType.IsInheritedFrom(NS.NameProcess, NS.NamespaceWorkflowSystem)))
			{
				Property supported = complexType.GetMember<Property>("Supported");

				if (supported != null && supported.Value != null)
				{
					ValueRef v = supported.Value.GetValueRefFromReference();

					// Only a boolean false counts; a missing property or a non-boolean value adds
					// nothing.
					if (v != null && v.Value is Boolean && (bool)v.Value == false)
					{
						context.Results.Add(new ValidationResult(complexType, WorkflowValidationCodes.UnsupportedEventTypes, Properties.Resources.Unsupported, ValidationResultType.Error));
					}
				}

				// IndexOf below 1 means no backslash (-1) or a leading one (0). "Proc" and "\Proc"
				// fail, while "Proj\Proc" passes.
				if (complexType.Name.IndexOf('\\') < 1)
				{
					context.Results.Add(new ValidationResult(complexType, WorkflowValidationCodes.InvalidSystemName, Properties.Resources.ProcessNameWithoutAtLeastOneFolder, ValidationResultType.Error));
				}

				Property projectReferences = complexType.GetMember<Property>("ProjectReferences");

				if (projectReferences != null && projectReferences.Value != null)
				{
					ValueRef v = projectReferences.Value.GetValueRefFromReference();

					if (v != null && v.Value is Boolean && (bool)v.Value == true)
					{
						context.Results.Add(new ValidationResult(complexType, WorkflowValidationCodes.ProjectReferences, Properties.Resources.ProjectReferences, ValidationResultType.Error));
					}
				}

				Property isDynamicIpc = complexType.GetMember<Property>(NS.NameIsDynamicIPC);
				// A null anywhere in the chain compares unequal to true, so an absent or unset
				// marker adds no warning.
				if (isDynamicIpc != null && (isDynamicIpc.Value?.GetValueRefFromReference()?.Value as bool?) == true)
				{
					context.Results.Add(new ValidationResult(complexType, WorkflowValidationCodes.ProjectReferences, Properties.Resources.WorkflowDynamicIPCEvenWarning, ValidationResultType.Warning));
				}
			}
		}

		// Checks a process against this server. A target framework above the highest supported
		// version is an error, and so is a name without a folder. Both assign the single Result,
		// so when both apply the name error is the one left.
		void ISupportComparison.Compare(IComparisonContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			ComplexType complexType = context.Item as ComplexType;

			if ((complexType != null) && (complexType.IsInheritedFrom(NS.NameProcess, NS.NamespaceWorkflowSystem)))
			{
				string targetFrameworkVersion = complexType.PropertyValue<string>(NS.NameTargetFrameworkVersion);

				// Only values starting with "v" are parsed: "v4.5" becomes Version 4.5. Any other
				// form skips the framework check.
				if (!string.IsNullOrEmpty(targetFrameworkVersion) && targetFrameworkVersion.StartsWith("v"))
				{
					System.Version processVersion = new System.Version(targetFrameworkVersion.Substring(1));


					// Validate the target version
					if (MSBuild.MaximumSupportedFrameworkVersion < processVersion)
						context.Result = new ComparisonResult(complexType.Id, WorkflowValidationCodes.UnsupportedFrameworkVersion, String.Format(Properties.Resources.ServerNotRunningCorrectFramework, processVersion), ValidationResultType.Error);
				}

				if (complexType.Name.IndexOf('\\') < 1)
					context.Result = new ComparisonResult(complexType.Id, WorkflowValidationCodes.InvalidSystemName, Properties.Resources.ProcessNameWithoutAtLeastOneFolder, ValidationResultType.Error);
			}
		}

		public override IEnumerable<ComplexType> GetBaseTypes()
		{
			return _controller.BaseTypes;
		}


		/// <summary>Returns the related validate result for model item.</summary>
		/// <param name="context">Context containing all information about the possible related items.</param>
		public void GetReferenceInfo(IReferenceInfoContext context)
		{
			// Returns without output when there is no query result to describe.
			if (context == null || context.Options == null || context.Options.QueryResult == null)
				return;

			// Validate source
			ValidationResult source = context.Options.QueryResult;

			// Validate information
			string eventName = null;
			string activityName = null;
			string propertyWizard = null;

			// Walks outward through the ComplexTypes enclosing the result's source. Each match
			// overwrites the earlier one of its kind, so for nesting of the same kind the
			// outermost display name (or name) is kept.
			ComplexType parentType = source.Source.GetParentOfType<ComplexType>();

			while (parentType != null)
			{
				if (parentType.IsInheritedFrom(NS.NameEventItem, NS.NamespaceWorkflowSystem))
					eventName = parentType.DisplayName ?? parentType.Name;
				else if (parentType.IsInheritedFrom(NS.NameActivity, NS.NamespaceWorkflowSystem))
					activityName = parentType.DisplayName ?? parentType.Name;
				else if (parentType.IsInheritedFrom(NS.NamePropertyWizard, NS.NamespaceWorkflowSystem))
					propertyWizard = parentType.DisplayName ?? parentType.Name;

				parentType = parentType.GetParentOfType<ComplexType>();
			}

			// Generate information
			string name;

			// An event alone, or an event whose activity has the same name, uses the event text;
			// otherwise the activity-event text is used. With no event, activity or wizard,
			// nothing is added.
			if (eventName != null)
			{
				if (activityName == null || activityName == eventName)
					name = Properties.Resources.WorkflowInformationEvent;
				else
					name = Properties.Resources.WorkflowInformationActivityEvent;
			}
			else if (activityName != null)
				name = Properties.Resources.WorkflowInformationActivity;
			else if (propertyWizard != null)
				name = Properties.Resources.WorkflowInformationPropertyWizard;
			else
				return;

			// The chosen text is formatted with the event, activity and wizard names in that
			// order, and uses whichever of them it needs.
			string info = string.Format(name, eventName, activityName, propertyWizard);

			// The added result keeps the source and code of the queried result but is reported as
			// Information.
			context.Results.Add(new ValidationResult(source.Source, source.Code, info, ValidationResultType.Information));
		}

		// Created on first use and reused until Dispose clears it.
		private IEnvironment GetEnvironment()
		{
			if (this._environment == null)
				this._environment = new WorkflowDeploymentEnvironmentServiceProvider();

			return this._environment;
		}

		#region IDisposable Members

		// Disposable members are disposed only when disposing is true, but the fields are set to
		// null on both paths.
		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (this._environment is IDisposable)
					((IDisposable)this._environment).Dispose();

				if (_cacheFeatureActivationStatus != null)
				{
					_cacheFeatureActivationStatus.Dispose();
				}
			}

			this._environment = null;
			_cacheFeatureActivationStatus = null;

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Holds the names of the designer features.
		/// </summary>
		public static class Features
		{
			/// <summary>
			/// These feature names are chosen in IsSupported from the process's CurrentView.
			/// </summary>
			public const string ThickClientFeature = "ThickClientDesignTools";
			public const string ThinClientFeature = "SilverlightDesignTools";
			public const string Html5Feature = "HTML5ENABLED";
		}


		// An empty name counts as activated. Otherwise the cached flag is returned, or the
		// configuration manager is asked and its answer is cached.
		internal bool GetFeatureStatus(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
				return true;

			lock (_lock)
			{
				bool isActivated = false;
				if (!_cacheFeatureActivationStatus.TryGetValue(featureName, out isActivated))
				{
					bool? result = _serviceMarshalling
						?.GetConfigurationManagerContext()
						?.GetFeatureStatus(featureName);
					isActivated = result.Value;
					// Stored even when false, so a deactivated feature isn't queried again until
					// its entry expires.
					_cacheFeatureActivationStatus.SetValue(featureName, isActivated);
				}

				return isActivated;
			}
		}

		/// <summary>
		/// Expire all cache entries
		/// </summary>
		public void ExpireAll()
		{
			_cacheFeatureActivationStatus.Clear();
		}

		/// <summary>
		/// Expire all cache entries when an item is given
		/// </summary>
		public void ExpireItem(ITypedItem item)
		{
			// Any non-null item clears the whole cache, because entries are keyed by feature name
			// and not by item.
			if (item != null)
			{
				_cacheFeatureActivationStatus.Clear();
			}
		}

		/// <summary>Determines whether the item is running on a supported platform.</summary>
		/// <param name="context">Platform context information.</param>
		void ISupportProductPlatform.IsSupported(IProductPlatformContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			ComplexType complexType;
			// An item that isn't a ComplexType makes this cast throw; a null item skips the check.
			complexType = (ComplexType)context.Item;

			if (complexType != null)
			{
				string name = string.Empty;

				string targetFrameworkVersion = complexType.PropertyValue<string>(NS.NameTargetFrameworkVersion);
				string currentView = complexType.PropertyValue<string>(NS.NameCurrentView);
				if (string.IsNullOrEmpty(currentView)) {
					using (Stream stream = complexType.Definition.OpenRead())
					{
						// Process-only flags take GetComplexType's light path, which reads just
						// CurrentView without shredding.
						GetItemOptions item = GetItemOptions.CreateInclude((TypeRef)complexType, GetOptionFlags.Process);
						using (ComplexType ct = this.GetComplexType(item, stream, targetFrameworkVersion))
						{
							currentView = ct.PropertyValue<string>(NS.NameCurrentView);
						}
					}
				}

				if (!string.IsNullOrEmpty(currentView))
				{

					var featureName = string.Empty;
					// For example, "ShapesView" checks the HTML5ENABLED feature and names the
					// HTML5 designer in the failure message.
					switch (currentView)
					{
						case "ProcessView":
							featureName = WorkflowDeploymentService.Features.ThickClientFeature;
							name = Properties.Resources.WorkflowDesignerPlatformThickClient;
							break;
						case "WebView":
							featureName = WorkflowDeploymentService.Features.ThinClientFeature;
							name = Properties.Resources.WorkflowDesignerPlatformThinClient;
							break;
						case "ShapesView":
							featureName = WorkflowDeploymentService.Features.Html5Feature;
							name = Properties.Resources.WorkflowDesignerPlatformHTML5;
							break;
					}

					if (!GetFeatureStatus(featureName))
					{
						context.Result = new ProductPlatformResult(context.Item.Id, WorkflowValidationCodes.IncompatibleWorkflow, string.Format(Properties.Resources.UnsupportedWorkflowDesigner, name), ProductPlatformResultStatus.Failure);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Holds the names and namespaces used by workflow items.
		/// </summary>
		public static class NameInfo
		{
			/// <summary>
			/// Root namespace of the system workflow types (Process, Activity, EventItem) that user
			/// items inherit from. It is used throughout through the NS alias.
			/// </summary>
			public const string NamespaceWorkflowSystem = "urn:SourceCode/Workflow";
			/// <summary>
			/// Root namespace of user process sets. GetFullItemDefinition, GetTypeRef and
			/// FindTypeReferences key on it.
			/// </summary>
			public const string NamespaceWorkflowUser = "urn:SourceCode/Workflows";
			public const string NameFormsHandler = "FormsHandler";
			public const string NameFormsAction = "FormsAction";
			public const string NameFormFieldPart = "FormFieldPart";
			public const string NameFormEventingItem = "FormEventingItem";
			public const string NameFormViewSourcePart = "FormViewSourcePart";
			public const string NameFormViewFieldPart = "FormViewFieldPart";
			public const string NameFormWorkflowRule = "FormWorkflowRule";
			public const string NameFormWorkflowAction = "FormWorkflowAction";
			public const string NameFormsRule = "FormsRule";
			public const string NameXmlFieldPartDestination = "XmlFieldPartDestination";
			public const string NameIPCEventItem = "IPCEventItem";
			public const string NameSubProcessEventItem = "SubProcessEventItem";
			public const string NameFormsClientEventItem = "FormsClientEventItem";
			public const string NameFormsClientEventItem2 = "FormsClientEventItem2";
			public const string NameSmartObjectEventItem = "SmartObjectEventItem";
			public const string NameFieldPart = "FieldPart";
			public const string NameArtifactFieldPart = "ArtifactFieldPart";
			public const string NameDestinationFieldPart = "DestinationFieldPart";
			public const string NameUserFieldPart = "UserFieldPart";
			public const string NameSmartObjectFieldPart = "SmartObjectFieldPart";
			public const string NameItemReferenceFieldPart = "ItemReferenceFieldPart";
			public const string NameObject = "Object";
			public const string NameProcess = "Process";
			public const string NameActivities = "Activities";
			public const string NameActivity = "Activity";
			public const string NameEvents = "Events";
			public const string NameEvent = "Event";
			public const string NameEventItem = "EventItem";
			public const string NameExecutionItem = "ExecutionItem";
			public const string NameOutcomes = "Outcomes";
			public const string NameOutcome = "Outcome";
			public const string NameLines = "Lines";
			public const string NameLine = "Line";
			public const string NamePropertyWizard = "PropertyWizard";
			public const string NameEscalations = "Escalations";
			public const string NameEscalation = "Escalation";
			public const string NameK2Field = "K2Field";
			public const string NameFolio = "Folio";
			public const string NameFormsIntegration = "FormsIntegration";
			public const string NameFormsIntegration2 = "FormsIntegration2";
			public const string NameSP15Integration = "SP15Integration";
			public const string NameLoadRule = "LoadRule";
			public const string NameNotificationMessage = "NotificationMessage";
			public const string NameEscalationRule = "EscalationRule";
			public const string NameEscalateAfterRule = "EscalateAfterRule";
			public const string NameEscalateOnRule = "EscalateOnRule";
			public const string NameEscalationAction = "EscalationAction";
			public const string NameGotoActivityAction = "GotoActivityAction";
			public const string NameDefaultAction = "DefaultAction";
			public const string NameExpireActivityAction = "ExpireActivityAction";
			public const string NameInputs = "Inputs";
			public const string NameReturns = "Returns";
			public const string NameMailAction = "MailAction";
			public const string NameIPCFieldMapping = "IPCFieldMapping";
			public const string NameIPCFieldMappings = "IPCFieldMappings";
			public const string NamePersistableObjectDictionary = "PersistableObjectDictionary";
			public const string NamePersistableObject = "PersistableObject";
			public const string NamePersistableObjectDictionaryEntry = "PersistableObjectDictionaryEntry";
			public const string NamePersistableObjectDictionaryEntryKey = "PersistableObjectDictionaryEntryKey";
			public const string NamePersistableObjectDictionaryEntryValue = "PersistableObjectDictionaryEntryValue";
			public const string NameDataFields = "DataFields";
			public const string NameDestinations = "Destinations";
			public const string NameDestinationRule = "DestinationRule";
			public const string NameDestinationSet = "DestinationSet";
			public const string NamePrecedingRule = "PrecedingRule";
			public const string NameStartRule = "StartRule";
			public const string NameSucceedingRule = "SucceedingRule";
			public const string NameDocumentEvent = "DocumentEvent";
			public const string NameActiveDirectoryEvent = "ActiveDirectoryEvent";
			/// <summary>
			/// Names of the marker properties that GetComplexType adds and that Validate, Compare
			/// and IsSupported read.
			/// </summary>
			public const string NameTargetFrameworkVersion = "TargetFrameworkVersion";
			public const string NameCurrentView = "CurrentView";
			public const string NameIsDynamicIPC = "IsDynamicIPC";
		}

		/// <summary>
		/// Holds the assembly and type names of the persistable object types.
		/// </summary>
		public static class PoTypes
		{
			public const string AssemblyWorkflowAuthoring = "SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string AssemblyWorkflowDesign = "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string AssemblyWorkflowDesignShapes = "SourceCode.Workflow.Design.Shapes, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string AssemblyFormsDesign = "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string AssemblySP15Design = "SourceCode.Workflow.Design.SharePoint15.ProcessDefinition, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string ActiveDirectoryDesign = "SourceCode.Workflow.Design.ActiveDirectory, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
			public const string TypeDefaultProcess = "SourceCode.Workflow.Design.DefaultProcess";
			public const string TypeSmartObjectEventItem = "SourceCode.Workflow.Design.SmartObjects.SmartObjectEventItem";
			public const string TypeFormsClientEventItem = "SourceCode.Workflow.Design.Forms.ClientEventItem";
			public const string TypeFormsFormPart = "SourceCode.Workflow.Design.Forms.FieldParts.FormPart";
			public const string TypeFormsViewSourcePart = "SourceCode.Workflow.Design.Forms.FieldParts.ViewSourcePart";
			public const string TypeFormsViewFieldPart = "SourceCode.Workflow.Design.Forms.FieldParts.ViewFieldPart";
			public const string TypeFormsEventingItem = "SourceCode.Workflow.Design.Forms.EventingItem";
			public const string TypeFormsWorkflowRule = "SourceCode.Workflow.Design.Forms.WorkflowRule";
			public const string TypeFormsWorkflowAction = "SourceCode.Workflow.Design.Forms.WorkflowAction";
			public const string TypeIPCEventItem = "SourceCode.Workflow.Design.IPC.IPCEventItem";
			public const string TypeSubProcessEventItem = "SourceCode.Workflow.Design.Shapes.SubProcessEventItem";
			public const string TypeArtifactFieldPart = "SourceCode.Workflow.Design.ArtifactLibraryFieldPart";
			public const string TypeDestinationFieldPart = "SourceCode.Workflow.Design.SimpleRules.Destination";
			public const string TypeUserFieldPart = "SourceCode.Workflow.Design.UserFieldPart";
			public const string TypeXmlFieldPart = "SourceCode.Workflow.Design.XmlFieldPart";
			public const string TypeSmartObjectFieldPart = "SourceCode.Workflow.Design.SmartObjectFieldPart";
			public const string TypeComplexTypeReferenceFieldPart = "SourceCode.Workflow.Design.ComplexTypeReferenceFieldPart";
			public const string TypeItemReferenceFieldPart = "SourceCode.Workflow.Design.ItemReferenceFieldPart";
			public const string TypeFormsItemReferencePart = "SourceCode.Workflow.Design.Forms.FieldParts.FormsItemReferencePart";
			public const string TypeDocumentEventItem = "SourceCode.Workflow.Design.SharePoint.Documents.DocumentEventItem";
			public const string TypeFormsPropertyWizard = "SourceCode.Workflow.Design.Forms.ProcessPropertyWizardDefinition";
			public const string TypeSP15ProcessDefinition = "SourceCode.Workflow.Design.SharePoint15.ProcessDefinition.SPProcessPropertyWizardDefinition";
			public const string TypeNotificationPropertyWizard = "SourceCode.Workflow.Authoring.NotificationMessage";
		}

		/// <summary>
		/// Holds the names of the designer views.
		/// </summary>
		public static class Views
		{
			/// <summary>
			/// The same strings IsSupported switches on to pick a feature.
			/// </summary>
			public const string ProcessView = "ProcessView";
			public const string WebView = "WebView";
			public const string ShapesView = "ShapesView";
		}
	}
}
