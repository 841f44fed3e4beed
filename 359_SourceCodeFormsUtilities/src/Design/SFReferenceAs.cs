/*
 * Provides role values that pair a namespace with a value through the base type. The static fields
 * are the shared predefined roles, built once and handed out by reference. The two constructors
 * let callers make other roles, either from separate parts or by splitting one full name.
 */
namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// The roles a reference plays for the item that holds it. Like the built-in reference types,
	/// the built-in roles carry no namespace; custom controls derive their own under theirs.
	/// </summary>
	public class SFReferenceAs : ReferenceAsBase
	{
		/// <summary>
		/// Every predefined role below passes this empty namespace, so a role built elsewhere with
		/// a non-empty namespace differs in namespace from each of these fields, even when its
		/// value is the same.
		/// </summary>
		private const string NAMESPACE = "";

		/// <summary>
		/// Builds a role from a full name, such as a role name joined with a reference type.
		/// </summary>
		public SFReferenceAs(string fullName)
		{
			// The base type's parameterless constructor runs before this line, so the namespace
			// and value come only from what Split makes of the full name.
			Split(fullName);
		}

		/// <summary>
		/// Hands both parts straight to the base constructor; the static fields below are all built
		/// this way.
		/// </summary>
		public SFReferenceAs(string @namespace, string value)
			: base(@namespace, value)
		{
		}

		/// <summary>
		/// These static readonly fields are created once, in declaration order, when the class is
		/// first used. NAMESPACE is a const, so its value is ready for every initializer whatever
		/// the order. Callers share these instances rather than building new ones per use.
		/// </summary>
		public static readonly SFReferenceAs ActionControl = new SFReferenceAs(NAMESPACE, "ActionControl");
		public static readonly SFReferenceAs ActionForm = new SFReferenceAs(NAMESPACE, "ActionForm");
		public static readonly SFReferenceAs ActionMethod = new SFReferenceAs(NAMESPACE, "ActionMethod");
		public static readonly SFReferenceAs ActionObject = new SFReferenceAs(NAMESPACE, "ActionObject");
		public static readonly SFReferenceAs ActionPanel = new SFReferenceAs(NAMESPACE, "ActionPanel");
		public static readonly SFReferenceAs ActionProcess = new SFReferenceAs(NAMESPACE, "ActionProcess");
		public static readonly SFReferenceAs ActionProcessActivity = new SFReferenceAs(NAMESPACE, "ActionProcessActivity");
		public static readonly SFReferenceAs ActionRule = new SFReferenceAs(NAMESPACE, "ActionRule");
		public static readonly SFReferenceAs ActionValidationGroup = new SFReferenceAs(NAMESPACE, "ActionValidationGroup");
		public static readonly SFReferenceAs ActionView = new SFReferenceAs(NAMESPACE, "ActionView");
		public static readonly SFReferenceAs AreaItemView = new SFReferenceAs(NAMESPACE, "AreaItemView");
		public static readonly SFReferenceAs ControlControlType = new SFReferenceAs(NAMESPACE, "ControlControlType");
		public static readonly SFReferenceAs EventMethod = new SFReferenceAs(NAMESPACE, "EventMethod");
		public static readonly SFReferenceAs EventSource = new SFReferenceAs(NAMESPACE, "EventSource");
		public static readonly SFReferenceAs EventView = new SFReferenceAs(NAMESPACE, "EventView");
		public static readonly SFReferenceAs FieldProperty = new SFReferenceAs(NAMESPACE, "FieldProperty");
		public static readonly SFReferenceAs FlowItemControl = new SFReferenceAs(NAMESPACE, "FlowItemControl");
		public static readonly SFReferenceAs FormTheme = new SFReferenceAs(NAMESPACE, "FormTheme");
		public static readonly SFReferenceAs GridCellControl = new SFReferenceAs(NAMESPACE, "GridCellControl");
		public static readonly SFReferenceAs GridColumnControl = new SFReferenceAs(NAMESPACE, "GridColumnControl");
		public static readonly SFReferenceAs GridRowControl = new SFReferenceAs(NAMESPACE, "GridRowControl");
		public static readonly SFReferenceAs ParameterMappingSource = new SFReferenceAs(NAMESPACE, "ParameterMappingSource");
		public static readonly SFReferenceAs ParameterMappingTarget = new SFReferenceAs(NAMESPACE, "ParameterMappingTarget");
		public static readonly SFReferenceAs PropertyAssociationObject = new SFReferenceAs(NAMESPACE, "PropertyAssociationObject");
		public static readonly SFReferenceAs PropertyExpressionSource = new SFReferenceAs(NAMESPACE, "PropertyExpressionSource");
		public static readonly SFReferenceAs ResultMappingSource = new SFReferenceAs(NAMESPACE, "ResultMappingSource");
		public static readonly SFReferenceAs ResultMappingTarget = new SFReferenceAs(NAMESPACE, "ResultMappingTarget");
		public static readonly SFReferenceAs SorterSource = new SFReferenceAs(NAMESPACE, "SorterSource");
		public static readonly SFReferenceAs SourceContext = new SFReferenceAs(NAMESPACE, "SourceContext");
		public static readonly SFReferenceAs SourceObject = new SFReferenceAs(NAMESPACE, "SourceObject");
		public static readonly SFReferenceAs ValidationGroupControlControl = new SFReferenceAs(NAMESPACE, "ValidationGroupControlControl");
	}
}
