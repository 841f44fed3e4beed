using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// The dependency analyzer: holds the definitions it has loaded (by type and guid, by type and
	/// name), the references found so far, and the resolvers registered by the reference types they
	/// support, which find what a reference points at.
	/// </summary>
	public class Analyzer : IDisposable
	{
		/// <summary>
		/// Stands for the guid, name or subtype of an item that has none of its own.
		/// </summary>
		public static readonly Guid NotApplicableGuid = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
		public const string NotApplicableName = "NotApplicable";
		public const string NotApplicableSubtype = "NotApplicable";

		private FormsManager _formsManager;
		private EnvironmentSettingsManager _environmentSettingsManager;

		public Analyzer(BaseAPIConnection connection, HashSet<string> enabledFeatures)
		{
			Connection = connection;
			EnabledFeatures = enabledFeatures ?? new HashSet<string>();
			ReferenceContext = new ReferenceContext();
			GuidLookup = new Dictionary<Authoring.Key<string, Guid>, object>();
			NameLookup = new Dictionary<Authoring.Key<string, string>, object>();
			ResolverTypes = new Dictionary<ReferenceTypeBase, Type>();
			ResolverInstances = new Dictionary<ReferenceTypeBase, IResolver>();
			SmartObjectProvider = new SmartObjectClientProvider(connection);

			Register(new SmartObjectResolver());
			Register(new EnvironmentLibraryResolver());
			Register(new StyleProfileResolver());
			Register(new SmartFormsAnalyzerResolver());
		}

		public BaseAPIConnection Connection { get; private set; }

		public HashSet<string> EnabledFeatures { get; private set; }

		/// <summary>
		/// Set while the analysis only looks for broken references.
		/// </summary>
		public bool IsErrorAnalysis { get; set; }

		public ReferenceContext ReferenceContext { get; private set; }

		internal Dictionary<Authoring.Key<string, Guid>, object> GuidLookup { get; private set; }

		internal Dictionary<Authoring.Key<string, string>, object> NameLookup { get; private set; }

		public Dictionary<ReferenceTypeBase, Type> ResolverTypes { get; private set; }

		public Dictionary<ReferenceTypeBase, IResolver> ResolverInstances { get; private set; }

		public ISmartObjectProvider SmartObjectProvider { get; set; }

		public FormsManager FormsManager
		{
			get { return _formsManager ?? (_formsManager = new FormsManager { Connection = Connection }); }
		}

		public EnvironmentSettingsManager EnvironmentSettingsManager
		{
			get { return _environmentSettingsManager ?? (_environmentSettingsManager = ConnectionClass.GetEnvironmentSettingsManagerInstance()); }
		}

		/// <summary>
		/// Registers the resolver for every reference type it supports; a later resolver for the same
		/// type replaces the earlier one.
		/// </summary>
		public void Register(IResolver resolver)
		{
			if (resolver == null)
				throw new ArgumentNullException(nameof(resolver));

			resolver.Initialize(this);
			foreach (var type in resolver.GetSupportedTypes() ?? Enumerable.Empty<ReferenceTypeBase>())
			{
				ResolverTypes[type] = resolver.GetType();
				ResolverInstances[type] = resolver;
			}
		}

		/// <summary>
		/// Finds what the reference points at through the resolver of its type, and marks the
		/// reference resolved or missing. Returns null when no resolver supports the type, leaving
		/// the reference as it was.
		/// </summary>
		public Item Resolve(Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			if (reference.ReferenceType == null || !ResolverInstances.TryGetValue(reference.ReferenceType, out var resolver))
			{
				if (reference.ReferenceType == null || !ResolverTypes.TryGetValue(reference.ReferenceType, out var resolverType))
					return null;

				Register((IResolver)Activator.CreateInstance(resolverType, true));
				resolver = ResolverInstances[reference.ReferenceType];
			}

			var item = resolver.Resolve(reference);
			reference.ReferenceStatus = item != null ? ReferenceStatus.Resolved : ReferenceStatus.Missing;
			return item;
		}

		/// <summary>
		/// Collects the references the form or view makes, finds what they point at (unless told
		/// not to), and marks the parts of the definition whose references are not found (unless
		/// the marks are bypassed).
		/// </summary>
		public ReferenceCollection Analyze(Authoring.BaseObject definition, bool resolveReferences = true, IControlAnalyzerProvider controlAnalyzerProvider = null, ControlTypeExplorer controlTypeExplorer = null, bool bypassMarks = false)
		{
			if (definition == null)
				throw new ArgumentNullException(nameof(definition));

			Reset();
			using (var resolver = new SmartFormsAnalyzerResolver())
			{
				resolver.Initialize(this);
				if (controlAnalyzerProvider != null)
					resolver.ControlAnalyzerProvider = controlAnalyzerProvider;
				if (controlTypeExplorer != null)
					resolver.ControlTypeExplorer = controlTypeExplorer;

				ReferenceCollection references = resolver.Analyze(definition);
				var all = new List<Reference>();
				Flatten(references, all, new HashSet<Reference>());

				if (resolveReferences)
				{
					foreach (var reference in all.Where(r => r.ReferenceStatus == ReferenceStatus.Unresolved))
						Resolve(reference);
				}

				if (!bypassMarks)
				{
					foreach (var reference in all.Where(IsBroken))
					{
						foreach (var referenceItem in reference.Items.Where(i => i.Item?.Target != null).ToList())
							resolver.GetAnnotator(referenceItem.Item.Target.GetType())?.Annotate(reference, referenceItem);
					}
					((IAnalyzer)resolver).FinalizeReferences(references);
				}

				return references;
			}
		}

		/// <summary>
		/// Whether the view holds an error of its own or a reference that is not found.
		/// </summary>
		public bool ContainsErrors(Authoring.View view)
		{
			var all = new List<Reference>();
			Flatten(Analyze(view), all, new HashSet<Reference>());
			return view.Validation.Status.HasFlag(SourceCode.Framework.ValidationStatus.Error)
				|| all.Any(IsBroken);
		}

		private static bool IsBroken(Reference reference)
		{
			switch (reference.ReferenceStatus)
			{
				case ReferenceStatus.Missing:
				case ReferenceStatus.NotFound:
				case ReferenceStatus.Invalid:
				case ReferenceStatus.Broken:
				case ReferenceStatus.Error:
					return true;
				default:
					return false;
			}
		}

		private static void Flatten(ReferenceCollection references, List<Reference> all, HashSet<Reference> seen)
		{
			foreach (var reference in references)
			{
				if (!seen.Add(reference))
					continue;
				all.Add(reference);
				Flatten(reference.Children, all, seen);
			}
		}

		/// <summary>
		/// Keeps a loaded definition, so the resolvers find it by its guid or name without asking
		/// the server again.
		/// </summary>
		public void EnsureCache(object source, Guid id, string name)
		{
			if (source == null)
				return;

			string typeName = source.GetType().FullName;
			if (id != Guid.Empty)
				GuidLookup[new Authoring.Key<string, Guid>(typeName, id)] = source;
			if (!string.IsNullOrEmpty(name))
				NameLookup[new Authoring.Key<string, string>(typeName, name)] = source;
		}

		/// <summary>
		/// Forgets the loaded definitions and the references found, so the next analysis starts anew.
		/// </summary>
		public void Reset()
		{
			GuidLookup.Clear();
			NameLookup.Clear();
			ReferenceContext.Clear();
			foreach (var resolver in ResolverInstances.Values.Distinct())
				resolver.Reset();
		}

		public void Dispose()
		{
			foreach (var resolver in ResolverInstances.Values.Distinct().OfType<IDisposable>())
				resolver.Dispose();
			ResolverInstances.Clear();
			_environmentSettingsManager = null;
			_formsManager = null;
		}
	}
}
