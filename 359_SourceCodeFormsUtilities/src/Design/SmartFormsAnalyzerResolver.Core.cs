/*
 * Walks a form or view definition in one of two modes: GetReferences, which gathers the references
 * it makes, or ResolveReferences, which builds the item a single reference points at. Analyze and
 * Resolve both save Mode, call Reset to clear the per-visit state, switch mode, visit, and restore
 * Mode in a finally block. Definitions come from the analyzer's caches first and from the forms
 * manager second, so Initialize must run before any visit. Analyzers for control types live across
 * visits and are dropped only by Dispose. Annotate and AnnotateParent mark unresolved references
 * on the definition objects with Error and Warning states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using FormParameter = SourceCode.Forms.Authoring.FormParameter;
using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;
using ViewParameter = SourceCode.Forms.Authoring.ViewParameter;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Design
{
	using Property = SourceCode.Forms.Authoring.Property;
	using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

	/// <summary>
	/// The form and view resolver: visits a form or view definition and collects the references it
	/// makes (views, SmartObjects, controls, rules and what they name), and, as a resolver, builds
	/// the items a form or view reference points at from its definition.
	/// </summary>
	public partial class SmartFormsAnalyzerResolver
	{
		// Names of the properties and tokens the definitions carry.
		private const string NAME = "Name";
		private const string FORM = "Form";
		private const string VIEW = "View";
		private const string CLOSED = "Closed";
		private const string SERVER_PRE_RENDER = "ServerPreRender";
		private const string WORKFLOW_SUBMIT = "WorkflowSubmit";
		private const string SMARTOBJECT_ITEM = "SmartObjectItem";
		private const string CONTROL_METHOD_RESULT = "Result";
		private const string SOURCE_VALUE_START_TAG = "<Source";
		private const string VALIDATION_ERROR_NAME_TOKEN = "ValidationError";
		private const string VALIDATION_REQUIRED_TOKEN = "Required";
		private const string INVALID_CONFIG_TOKEN = "InvalidConfig";
		private const string ACTIVITY_FULL_NAME_PROPERTY_NAME = "ActivityFullName";
		private const string CONTROL_EXPRESSION_PROPERTY_NAME = "ControlExpression";
		private const string CONTROL_ID_PROPERTY_NAME = "ControlID";
		private const string CONTROL_NAME_PROPERTY_NAME = "ControlName";
		private const string EVENT_ID_PROPERTY_NAME = "EventID";
		private const string FIELD_PROPERTY_NAME = "Field";
		private const string FILTER_PROPERTY_NAME = "Filter";
		private const string FORM_ID_PROPERTY_NAME = "FormID";
		private const string GROUP_ID_PROPERTY_NAME = "GroupID";
		private const string HEADING_PROPERTY_NAME = "Heading";
		private const string METHOD_PROPERTY_NAME = "Method";
		private const string OBJECT_ID_PROPERTY_NAME = "ObjectID";
		private const string ORDER_PROPERTY_NAME = "Order";
		private const string PANEL_PROPERTY_NAME = "PanelID";
		private const string PROCESS_NAME_PROPERTY_NAME = "ProcessName";
		private const string RULE_FRIENDLY_NAME_PROPERTY_NAME = "RuleFriendlyName";
		private const string RULE_NAME_PROPERTY_NAME = "RuleName";
		private const string SERIAL_NUMBER_PROPERTY_NAME = "SerialNumber";
		private const string SUBFORM_HEIGHT_PROPERTY_NAME = "Height";
		private const string SUBFORM_WIDTH_PROPERTY_NAME = "Width";
		private const string TARGET_PROPERTY_NAME = "Target";
		private const string TITLE_PROPERTY_NAME = "Title";
		private const string VIEW_ID_PROPERTY_NAME = "ViewID";

		/// <summary>
		/// Reset replaces this collection rather than clearing it, so a collection returned by an
		/// earlier Analyze keeps its contents after the next visit.
		/// </summary>
		private ReferenceCollection _references = new ReferenceCollection();
		private Reference _rootReference;
		/// <summary>
		/// This field, _rootReference and _eventGuidsFriendlyNameRegenerated are per-visit state
		/// that Reset puts back before every Analyze and Resolve.
		/// </summary>
		private bool _subItemsEnsured;
		/// <summary>
		/// These analyzer and annotator tables are not touched by Reset and persist across visits
		/// until Dispose sets them to null.
		/// </summary>
		private Dictionary<string, ControlAnalyzer> _controlAnalyzers;
		private ControlAnalyzer _defaultControlAnalyzer;
		private Dictionary<Type, IAnalyzer> _controlAnnotators;
		/// <summary>
		/// Emptied whenever a new ControlTypeExplorer is assigned, so the items cached here never
		/// outlive the explorer they came from.
		/// </summary>
		private Dictionary<string, ItemCollection> _controlTypeItems = new Dictionary<string, ItemCollection>();
		private HashSet<Guid> _eventGuidsFriendlyNameRegenerated;
		/// <summary>
		/// Reset clears this dictionary in place instead of replacing it.
		/// </summary>
		private Dictionary<Guid, IDictionary<Tuple<Guid, GlobalRule>, Authoring.Eventing.Event>> _stateEvents = new Dictionary<Guid, IDictionary<Tuple<Guid, GlobalRule>, Authoring.Eventing.Event>>();
		private ControlTypeExplorer _controlTypeExplorer;
		private SourceCode.Forms.Management.Filters.FunctionExplorer _functions;
		private ThemeExplorer _themes;
		private ValidationPatternExplorer _validationPatterns;

		public SmartFormsAnalyzerResolver()
		{
			Items = new ItemCollection();
			// The lambda only reads ControlTypeExplorer when it is invoked, so the constructor
			// does not touch Analyzer, which is still null here.
			ControlAnalyzerProvider = new ControlTypeAnalyzerProvider(() => this.ControlTypeExplorer);
		}

		public VisitorMode Mode { get; set; }

		public Analyzer Analyzer { get; private set; }

		public IControlAnalyzerProvider ControlAnalyzerProvider { get; set; }

		/// <summary>
		/// Names rules anew when the analysis asks for it: the rule helper on the analyzer's connection.
		/// </summary>
		internal IRuleNamer RuleHelper { get; set; }

		internal interface IRuleNamer
		{
			string GetEventFriendlyName(Authoring.Eventing.Event ev, bool? useExistingValue = false);
		}

		/// <summary>
		/// The items the last visit built, the visited form or view first.
		/// </summary>
		public ItemCollection Items { get; private set; }

		/// <summary>
		/// The control types the forms server knows, read from it once unless handed in.
		/// </summary>
		public ControlTypeExplorer ControlTypeExplorer
		{
			// The first get reads the control types from the forms manager and keeps them; with no
			// explorer handed in, it needs Initialize to have set Analyzer, or the get throws a
			// NullReferenceException.
			get { return _controlTypeExplorer ?? (_controlTypeExplorer = this.Analyzer.FormsManager.GetControlTypes()); }
			set { _controlTypeExplorer = value; _controlTypeItems = new Dictionary<string, ItemCollection>(); }
		}

		public void Initialize(Analyzer analyzer)
		{
			// A null analyzer throws before any state changes; RuleHelper is then built afresh on
			// every call.
			this.Analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
			this.RuleHelper = new Utilities.RuleHelper(analyzer.Connection, analyzer.EnabledFeatures);
		}

		public void Reset()
		{
			_references = new ReferenceCollection();
			_rootReference = null;
			_subItemsEnsured = false;
			_stateEvents.Clear();
			_eventGuidsFriendlyNameRegenerated = null;
			Items = new ItemCollection();
		}

		/// <summary>
		/// Collects the references the form or view makes. The references are left unresolved but
		/// for the parts of the definition itself.
		/// </summary>
		public ReferenceCollection Analyze(BaseObject instance)
		{
			if (instance == null)
				throw new ArgumentNullException(nameof(instance));

			// The caller's mode is saved and restored in finally, so Analyze always visits in
			// GetReferences mode yet leaves Mode as it found it, even when the visit throws.
			var mode = this.Mode;
			this.Reset();
			this.Mode = VisitorMode.GetReferences;
			try
			{
				// Form is tried before View; any other BaseObject throws NotSupportedException
				// naming its type, and Mode is still restored.
				var form = instance as Form;
				if (form != null)
					this.Visit(form);
				else
				{
					var view = instance as View;
					if (view == null)
						throw new NotSupportedException(instance.GetType().FullName);
					this.Visit(view);
				}
			}
			finally
			{
				this.Mode = mode;
			}

			return _references;
		}

		/// <summary>
		/// Writes the content the item holds back into the control property it stands for, through
		/// the analyzer of the property's control type.
		/// </summary>
		public void SetItemContent(Item item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Only an item whose target is a Property inside a Control is written back; any other
			// target, or an item with null content, is skipped without error.
			var property = item.Target as Property;
			var control = property?.FindContainerOfType<Control>();
			if (control == null || item.Content == null)
				return;

			this.GetControlAnalyzer(control.Type).SetItemContent(property, item.Content);
		}

		#region IResolver

		IEnumerable<ReferenceTypeBase> IResolver.GetSupportedTypes()
		{
			return new ReferenceTypeBase[]
			{
				ReferenceType.Form, ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm,
				ReferenceType.Control, ReferenceType.ControlEvent, ReferenceType.ControlMethod, ReferenceType.ControlType,
				ReferenceType.ControlProperty, ReferenceType.ControlTypeProperty, ReferenceType.ControlTypeMethodParameter,
				ReferenceType.ControlTypeMethodResult, ReferenceType.ControlExpression, ReferenceType.FormEvent,
				ReferenceType.Function, ReferenceType.SourceField, ReferenceType.SystemVariable, ReferenceType.Theme,
				ReferenceType.ValidationPattern, ReferenceType.ViewEvent, ReferenceType.ViewMethod, ReferenceType.FormMethod
			};
		}

		/// <summary>
		/// Builds the item the reference points at from the definition it names; null when it
		/// cannot be found.
		/// </summary>
		public Item Resolve(Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			var mode = this.Mode;
			this.Reset();
			this.Mode = VisitorMode.ResolveReferences;
			try
			{
				var type = reference.ReferenceType;
				// View, Form, ViewInstance and SubForm fill Items by visiting and fall through to
				// the last return; the other types return their item directly. A type not listed
				// leaves Items empty, so null is returned.
				if (type == ReferenceType.View)
					this.ResolveView(reference);
				else if (type == ReferenceType.Form)
				{
					// When neither the guid nor the name finds a form, nothing is visited, Items
					// stays empty and Resolve returns null.
					var form = this.GetFormDefinition(reference.Guid, reference.Name);
					if (form != null)
						this.Visit(form);
				}
				else if (type == ReferenceType.ViewInstance)
					this.ResolveViewInstance(reference);
				else if (type == ReferenceType.SubForm)
					this.ResolveSubForm(reference);
				else if (type == ReferenceType.Control)
					return this.ResolveControl(reference);
				else if (type == ReferenceType.ControlEvent)
					return this.ResolveControlEvent(reference);
				else if (type == ReferenceType.ControlMethod)
					return this.ResolveControlMethod(reference);
				else if (type == ReferenceType.ControlType)
					return this.ResolveControlType(reference);
				else if (type == ReferenceType.ControlProperty)
					return this.ResolveControlProperty(reference);
				else if (type == ReferenceType.ControlTypeProperty)
					return this.ResolveControlTypeProperty(reference);
				else if (type == ReferenceType.ControlTypeMethodParameter)
					return this.ResolveControlTypeMethodParameter(reference);
				else if (type == ReferenceType.ControlTypeMethodResult)
					return this.ResolveControlTypeMethodResult(reference);
				else if (type == ReferenceType.ControlExpression)
					return this.ResolveControlExpression(reference);
				else if (type == ReferenceType.FormEvent)
					return this.ResolveFormEvent(reference);
				else if (type == ReferenceType.Function)
					return this.ResolveFunction(reference);
				else if (type == ReferenceType.SourceField)
					return this.ResolveSourceField(reference);
				else if (type == ReferenceType.SystemVariable)
					return this.ResolveSystemVariable(reference);
				else if (type == ReferenceType.Theme)
					return this.ResolveTheme(reference);
				else if (type == ReferenceType.ValidationPattern)
					return this.ResolveValidationPattern(reference);
				else if (type == ReferenceType.ViewEvent)
					return this.ResolveViewEvent(reference);
				else if (type == ReferenceType.ViewMethod)
					return this.ResolveViewMethod(reference);
				else if (type == ReferenceType.FormMethod)
					return this.ResolveFormMethod(reference);

				// After a visit the visited form or view is the first item.
				return this.Items.Count > 0 ? this.Items[0] : null;
			}
			finally
			{
				this.Mode = mode;
			}
		}

		#endregion

		#region IAnalyzer

		IEnumerable<Type> IAnalyzer.GetSupportedTypes()
		{
			return new[]
			{
				typeof(Form), typeof(View), typeof(FormParameter), typeof(ViewParameter), typeof(Panel), typeof(Area), typeof(AreaItem),
				typeof(Control), typeof(Source), typeof(Field), typeof(ControlExpression), typeof(ValidationGroup),
				typeof(ValidationGroupControl), typeof(Property), typeof(Authoring.Eventing.Event), typeof(Authoring.Eventing.Handler),
				typeof(Authoring.Eventing.Action), typeof(Authoring.Eventing.Condition), typeof(Authoring.Eventing.Mapping)
			};
		}

		/// <summary>
		/// Marks the object that holds a reference that is not resolved, and the objects above it.
		/// </summary>
		public void Annotate(Reference reference, ReferenceItem item)
		{
			// A null reference, or an item that wraps no item, marks nothing.
			if (reference == null || item?.Item == null)
				return;

			var instance = item.Item.Target as BaseObject;
			if (instance != null)
			{
				instance.Validation.AddState(ValidationStatus.Error);
				instance.Validation.AddMessage(BuildReferenceErrorMessage(item.ReferenceAs, reference));
			}

			// The referenced object itself gets the Error state and message; its parents are then
			// handled by status.
			this.AnnotateParent(reference, reference.ReferenceStatus, item.Item.Parent);
		}

		/// <summary>
		/// Hands the references to the control analyzers that are annotators too, to tidy what they
		/// added.
		/// </summary>
		public void FinalizeReferences(ReferenceCollection references)
		{
			if (_controlAnnotators == null)
				return;

			// Distinct runs each annotator once, even when it is registered under several types.
			foreach (var annotator in _controlAnnotators.Values.Distinct())
				annotator.FinalizeReferences(references);
		}

		internal IAnalyzer GetAnnotator(Type type)
		{
			// A registered annotator wins; otherwise this resolver answers for any type assignable
			// to a supported one. A null type returns null, because IsAssignableFrom(null) is
			// false.
			if (_controlAnnotators != null && type != null && _controlAnnotators.TryGetValue(type, out var annotator))
				return annotator;
			return ((IAnalyzer)this).GetSupportedTypes().Any(t => t.IsAssignableFrom(type)) ? this : null;
		}

		#endregion

		/// <summary>
		/// Marks the objects above an item whose own part of the definition holds an error, up to
		/// the form or view, with a validation error.
		/// </summary>
		private void AnnotateParent(Reference reference, ReferenceStatus status, Item item)
		{
			// A resolved reference leaves the parents unmarked.
			if (status == ReferenceStatus.Resolved)
				return;

			// Walks from the given item up to the root; objects already in Error are skipped, and
			// every other object on the way gets a Warning.
			for (var current = item; current != null; current = current.Parent)
			{
				var instance = current.Target as BaseObject;
				if (instance != null && instance.Validation.Status != ValidationStatus.Error)
					instance.Validation.AddState(ValidationStatus.Warning);
			}
		}

		private Form GetFormDefinition(Guid guid, string name)
		{
			// Pairs the forms manager's by-guid and by-name calls with the constructor that builds
			// a Form from the returned text; GetViewDefinition does the same for views.
			return this.GetDefinition(guid, name, g => this.Analyzer.FormsManager.GetFormDefinition(g), n => this.Analyzer.FormsManager.GetFormDefinition(n), d => new Form(d));
		}

		private View GetViewDefinition(Guid guid, string name)
		{
			return this.GetDefinition(guid, name, g => this.Analyzer.FormsManager.GetViewDefinition(g), n => this.Analyzer.FormsManager.GetViewDefinition(n), d => new View(d));
		}

		/// <summary>
		/// The form or view the analyzer has loaded already, else read from the forms server and
		/// kept; null when the server has none.
		/// </summary>
		private T GetDefinition<T>(Guid guid, string name, Func<Guid, string> byGuid, Func<string, string> byName, Func<string, T> load) where T : class
		{
			object cached = null;
			string typeName = typeof(T).FullName;
			// The keys include the type's full name, so a form and a view sharing a guid or name
			// never take each other's cached entry; guid is tried before name.
			if (guid != Guid.Empty && this.Analyzer.GuidLookup.TryGetValue(new Authoring.Key<string, Guid>(typeName, guid), out cached))
				return (T)cached;
			if (!string.IsNullOrEmpty(name) && this.Analyzer.NameLookup.TryGetValue(new Authoring.Key<string, string>(typeName, name), out cached))
				return (T)cached;

			string definition = null;
			try
			{
				// A non-empty guid is always used in preference to the name, and with neither the
				// result is null. NotFoundException counts as absent; any other exception
				// propagates.
				definition = guid != Guid.Empty ? byGuid(guid) : !string.IsNullOrEmpty(name) ? byName(name) : null;
			}
			catch (SourceCode.Forms.Management.NotFoundException)
			{
			}

			if (string.IsNullOrEmpty(definition))
				return null;

			T result = load(definition);
			var named = result as IBaseNamedObject;
			// The definition is cached under its own guid and name where it is a named object,
			// falling back to the requested ones. A lookup by name with an empty guid is thus
			// stored with the real guid, so a later lookup by that guid hits the cache.
			this.Analyzer.EnsureCache(result, named?.Guid ?? guid, named?.Name ?? name);
			return result;
		}

		public void Dispose()
		{
			// Dispose clears visit state and drops the analyzers; the ControlTypeExplorer and its
			// item cache are kept.
			this.Reset();
			_controlAnalyzers = null;
			_controlAnnotators = null;
			_defaultControlAnalyzer = null;
		}
	}
}
