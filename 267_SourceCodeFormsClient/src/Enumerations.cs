/*
 * Declares the integer codes the forms client uses for sources, views, sections, settings,
 * rendering, cache priority, event and rule actions, filter, group and sort keys, and styling. The
 * types hold no logic; each member's explicit value is what a cast or stored integer maps to, so
 * renumbering a member changes the meaning of existing numbers. Types marked [Flags] give one bit
 * per member so values combine with bitwise OR, while others number in sequence with occasional
 * gaps. Same-named members of different types do not always share a number.
 */
using System;

namespace SourceCode.Forms.Client
{
	#region SourceType
	public enum SourceType
	{
		SmartObject = 0,
		SQL = 1,
	}
	#endregion

	#region SourceParameterType
	public enum SourceParameterType
	{
		SourceParameter = 0,
		FilterValue = 1,
	}
	#endregion

	#region ParameterDataType
	/// <summary>
	/// Numbered apart from ExpressionType in Filters: Boolean is 1 in both, but Text is 0 here and
	/// 2 there, so a cast between the two does not keep names.
	/// </summary>
	public enum ParameterDataType
	{
		Text = 0,
		Boolean = 1,
		DateTime = 2,
		Number = 3,
	}
	#endregion

	#region ViewSourceType
	public enum ViewSourceType
	{
		Object = 0,
		Primary = 1,
		Process = 2,
		WorklistItem = 3,
	}
	#endregion

	#region ViewSourceContextType
	public enum ViewSourceContextType
	{
		Primary = 0,
		Association = 1,
		External = 2,
		View = 3,
		Local = 4,
		Remote = 5,
	}
	#endregion

	#region SectionType
	/// <summary>
	/// Body, at 0, is the default, and the values run 0 to 5 without gaps.
	/// </summary>
	public enum SectionType
	{
		Body = 0,
		Header = 1,
		Footer = 2,
		ToolBar = 3,
		Edit = 4,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		Template = 5,
	}
	#endregion

	#region SettingType
	/// <summary>
	/// No member has the value 2, so a cast from 2 gives an unnamed value that prints as "2".
	/// </summary>
	public enum SettingType
	{
		User = 0,
		Global = 1,
		Form = 3,
		View = 4,
	}
	#endregion

	#region ViewFlags
	/// <summary>
	/// One bit per member, so IsSystem | IsAnonymous is 1 + 4 = 5 and HasFlag(IsAnonymous) on 5 is
	/// true; bit 32 is unassigned and None is the empty set.
	/// </summary>
	[Flags()]
	public enum ViewFlags
	{
		None = 0,
		IsSystem = 1,
		IsInternal = 2,
		IsAnonymous = 4,
		AllowStandalone = 8,
		IsOffline = 16,
		IsGenerated = 64,
		IsUserModified = 128,
	}
	#endregion

	#region ViewType
	/// <summary>
	/// Not a flags type, so CaptureList is its own value 3 rather than Capture combined with List.
	/// </summary>
	public enum ViewType
	{
		Capture = 0,
		List = 1,
		Content = 2,
		CaptureList = 3,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		Canvas = 4,
	}
	#endregion

	#region SourcePermissions
	/// <summary>
	/// Values are not in ascending order: Customize is 512 and Manage is 4096, so View | Manage is
	/// 4098.
	/// </summary>
	[Obsolete()]
	[Flags()]
	public enum SourcePermissions
	{
		None = 0,
		Create = 1,
		View = 2,
		Design = 4,
		Delete = 8,
		Manage = 4096,
		Customize = 512,
	}
	#endregion

	#region StatePermissions
	/// <summary>
	/// Same values as SourcePermissions, without Customize.
	/// </summary>
	[Obsolete()]
	[Flags()]
	public enum StatePermissions
	{
		None = 0,
		Create = 1,
		View = 2,
		Design = 4,
		Delete = 8,
		Manage = 4096,
	}
	#endregion

	#region ViewPermissions
	/// <summary>
	/// Same values as SourcePermissions but a distinct type, so moving a value between them needs a
	/// cast.
	/// </summary>
	[Obsolete()]
	[Flags()]
	public enum ViewPermissions
	{
		None = 0,
		Create = 1,
		View = 2,
		Design = 4,
		Delete = 8,
		Manage = 4096,
		Customize = 512,
	}
	#endregion

	#region RenderVersion
	public enum RenderVersion
	{
		V0 = 0,
		V1 = 1,
		V2 = 2,
		V3 = 3,
	}
	#endregion

	#region StyleProfileFlags
	/// <summary>
	/// Uses the same bits 1 and 2 for IsSystem and IsInternal as ViewFlags, so tests for those two
	/// bits read the same in both.
	/// </summary>
	[Flags()]
	public enum StyleProfileFlags
	{
		None = 0,
		IsSystem = 1,
		IsInternal = 2,
	}
	#endregion

	#region ThemeFlags
	[Flags()]
	public enum ThemeFlags
	{
		None = 0,
		IsSystem = 1,
		IsInternal = 2,
		IsDisabled = 3,
	}
	#endregion
}

namespace SourceCode.Forms.Client.Caching
{
	#region CacheItemPriority
	/// <summary>
	/// Numbered from 1, so default(CacheItemPriority), which is 0, matches no member. Default
	/// aliases Normal at 3; the two compare equal, and a value of 3 may print as either name.
	/// </summary>
	internal enum CacheItemPriority
	{
		Low = 1,
		BelowNormal = 2,
		Normal = 3,
		AboveNormal = 4,
		High = 5,
		NotRemovable = 6,
		Default = 3,
	}
	#endregion
}

namespace SourceCode.Forms.Client.Eventing
{
	#region EventType
	public enum EventType
	{
		System = 0,
		User = 1,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		Subform = 2,
	}
	#endregion

	#region EventSourceType
	/// <summary>
	/// Starts at 1, so a zero value, the default of an unset field, names no source.
	/// </summary>
	public enum EventSourceType
	{
		Form = 1,
		View = 2,
		Control = 3,
		FormParameter = 4,
		ViewParameter = 5,
		Rule = 6,
	}
	#endregion

	#region ActionType
	/// <summary>
	/// No member is numbered 11; ExecuteWorkflow follows Validate at 12, and the members from 25 to
	/// 33 continue without gaps.
	/// </summary>
	public enum ActionType
	{
		Transfer = 0,
		Execute = 1,
		Open = 2,
		Popup = 3,
		Navigate = 4,
		Close = 5,
		Cancel = 6,
		List = 7,
		Focus = 8,
		Calculate = 9,
		Validate = 10,
		ExecuteWorkflow = 12,
		Prompt = 13,
		Enable = 14,
		Disable = 15,
		SendMail = 16,
		ShowMessage = 17,
		ExecuteSharePoint = 18,
		ApplyStyle = 19,
		ExecuteControl = 20,
		Continue = 21,
		Exit = 22,
		Handler = 23,
		PopulateControl = 24,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		OpenForm = 25,
		OpenView = 26,
		LaunchForm = 27,
		LoadProcess = 28,
		ExecuteMethod = 29,
		LoadWorklist = 30,
		ExecuteAction = 31,
		SetProcess = 32,
		Declarative = 33,
	}
	#endregion

	#region ActionExecutionType
	public enum ActionExecutionType
	{
		Synchronous = 0,
		Asynchronous = 1,
		Single = 2,
		Parallel = 3,
	}
	#endregion

	#region ActionItemState
	/// <summary>
	/// Unselected is 9, after Custom rather than beside Selected at 5; All is 0 and the default.
	/// </summary>
	public enum ActionItemState
	{
		All = 0,
		Unchanged = 1,
		Changed = 2,
		Added = 3,
		Removed = 4,
		Selected = 5,
		Checked = 6,
		Unchecked = 7,
		Custom = 8,
		Unselected = 9,
	}
	#endregion

	#region MappingSourceType
	/// <summary>
	/// Sparse numbers that match MappingTargetType for every member both types name up to 44, such
	/// as FormParameter 19 and ViewParameter 34. From 45 they part: 45 is RateTitlePath here but
	/// ServiceObject there, so a numeric cast between the two does not keep the meaning.
	/// </summary>
	public enum MappingSourceType
	{
		ViewField = 0,
		ObjectProperty = 1,
		MethodParameter = 2,
		Control = 3,
		ControlProperty = 4,
		ViewProperty = 5,
		ViewSelection = 6,
		SystemVariable = 8,
		WorkflowProcessProperty = 10,
		WorkflowProcessDataField = 11,
		WorkflowProcessXmlField = 12,
		WorkflowActivityProperty = 13,
		WorkflowActivityDataField = 14,
		WorkflowActivityXmlField = 15,
		WorkflowEventProperty = 16,
		PanelProperty = 17,
		FormProperty = 18,
		FormParameter = 19,
		Expression = 20,
		Value = 25,
		Result = 26,
		ProcessItemReference = 30,
		ViewSource = 31,
		ControlMethodResult = 33,
		ViewParameter = 34,
		EnvironmentField = 36,
		ControlField = 37,
		WorkflowActivity = 41,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		View = 42,
		Field = 43,
		Property = 44,
		RateTitlePath = 45,
		Xfn = 46,
		Method = 47,
		DataValue = 48,
		SpecialValue = 49,
	}
	#endregion

	#region MappingTargetType
	/// <summary>
	/// Has target-only members such as MailProperty 27, MessageProperty 28 and
	/// ControlMethodParameter 32, and lacks source-only ones such as Expression 20 and ControlField
	/// 37.
	/// </summary>
	public enum MappingTargetType
	{
		ViewField = 0,
		ObjectProperty = 1,
		MethodParameter = 2,
		Control = 3,
		ControlProperty = 4,
		ViewProperty = 5,
		ViewSelection = 6,
		SystemVariable = 8,
		WorkflowProcessProperty = 10,
		WorkflowProcessDataField = 11,
		WorkflowProcessXmlField = 12,
		WorkflowActivityProperty = 13,
		WorkflowActivityDataField = 14,
		WorkflowActivityXmlField = 15,
		WorkflowEventProperty = 16,
		PanelProperty = 17,
		FormProperty = 18,
		FormParameter = 19,
		Value = 25,
		Result = 26,
		MailProperty = 27,
		MessageProperty = 28,
		ProcessItemReference = 30,
		ViewSource = 31,
		ControlMethodParameter = 32,
		ViewParameter = 34,
		EnvironmentField = 36,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		View = 42,
		Field = 43,
		Property = 44,
		ServiceObject = 45,
		RuleParameter = 46,
		Request = 47,
		Process = 48,
	}
	#endregion

	#region HandlerType
	/// <summary>
	/// If through ForEach keep 0 to 3, and Then and ElseIf continue at 4 and 5.
	/// </summary>
	public enum HandlerType
	{
		If = 0,
		Else = 1,
		Error = 2,
		ForEach = 3,
		// Members the forms site's runtime definitions and server execution read; each has its own value.
		Then = 4,
		ElseIf = 5,
	}
	#endregion

	#region RenderMode
	public enum RenderMode
	{
		Normal = 0,
		Offline = 1,
	}
	#endregion

	#region StatePermissions
	/// <summary>
	/// Same name, members and values as StatePermissions in the root namespace but a separate type;
	/// a file importing both namespaces must qualify the name or the reference is ambiguous.
	/// </summary>
	[Obsolete()]
	[Flags()]
	public enum StatePermissions
	{
		None = 0,
		Create = 1,
		View = 2,
		Design = 4,
		Delete = 8,
		Manage = 4096,
	}
	#endregion
}

namespace SourceCode.Forms.Client.Filters
{
	#region FilterProperty
	/// <summary>
	/// Values 0 to 48 match GroupProperty and SortProperty. From 49 the style profile members
	/// diverge: Name is 49 here but Version is 49 there, DisplayName and CategoryPath exist only
	/// here, and the Link members 60 to 69 have no group or sort counterpart.
	/// </summary>
	public enum FilterProperty
	{
		FormGuid = 0,
		FormIsSystem = 1,
		FormIsInternal = 2,
		FormIsAnonymous = 3,
		FormIsApplication = 4,
		FormIsOffline = 5,
		FormIsGenerated = 6,
		FormIsUserModified = 7,
		FormFlags = 8,
		FormType = 9,
		FormName = 10,
		FormDisplayName = 11,
		FormDescription = 12,
		FormCategoryPath = 13,
		FormVersion = 14,
		FormCreatedBy = 15,
		FormCreatedDate = 16,
		FormModifiedBy = 17,
		FormModifiedDate = 18,
		FormIsCheckedOut = 19,
		FormCheckedOutBy = 20,
		ViewGuid = 21,
		ViewIsSystem = 22,
		ViewIsInternal = 23,
		ViewIsAnonymous = 24,
		ViewAllowStandalone = 25,
		ViewIsOffline = 26,
		ViewIsGenerated = 27,
		ViewIsUserModified = 28,
		ViewFlags = 29,
		ViewType = 30,
		ViewName = 31,
		ViewDisplayName = 32,
		ViewDescription = 33,
		ViewCategoryPath = 34,
		ViewVersion = 35,
		ViewCreatedBy = 36,
		ViewCreatedDate = 37,
		ViewModifiedBy = 38,
		ViewModifiedDate = 39,
		ViewIsCheckedOut = 40,
		ViewCheckedOutBy = 41,
		ProcessName = 42,
		ProcessMethod = 43,
		ObjectGuid = 44,
		StyleProfileGuid = 45,
		StyleProfileIsSystem = 46,
		StyleProfileIsInternal = 47,
		StyleProfileFlags = 48,
		StyleProfileName = 49,
		StyleProfileDisplayName = 50,
		StyleProfileDescription = 51,
		StyleProfileCategoryPath = 52,
		StyleProfileVersion = 53,
		StyleProfileCreatedBy = 54,
		StyleProfileCreatedDate = 55,
		StyleProfileModifiedBy = 56,
		StyleProfileModifiedDate = 57,
		StyleProfileIsCheckedOut = 58,
		StyleProfileCheckedOutBy = 59,
		LinkGuid = 60,
		LinkName = 61,
		LinkDisplayName = 62,
		LinkUrl = 63,
		LinkCategoryPath = 64,
		LinkVersion = 65,
		LinkCreatedBy = 66,
		LinkCreatedDate = 67,
		LinkModifiedBy = 68,
		LinkModifiedDate = 69,
	}
	#endregion

	#region GroupProperty
	/// <summary>
	/// Same members and values as SortProperty, 0 to 57, so a cast between the two keeps the name.
	/// </summary>
	public enum GroupProperty
	{
		FormGuid = 0,
		FormIsSystem = 1,
		FormIsInternal = 2,
		FormIsAnonymous = 3,
		FormIsApplication = 4,
		FormIsOffline = 5,
		FormIsGenerated = 6,
		FormIsUserModified = 7,
		FormFlags = 8,
		FormType = 9,
		FormName = 10,
		FormDisplayName = 11,
		FormDescription = 12,
		FormCategoryPath = 13,
		FormVersion = 14,
		FormCreatedBy = 15,
		FormCreatedDate = 16,
		FormModifiedBy = 17,
		FormModifiedDate = 18,
		FormIsCheckedOut = 19,
		FormCheckedOutBy = 20,
		ViewGuid = 21,
		ViewIsSystem = 22,
		ViewIsInternal = 23,
		ViewIsAnonymous = 24,
		ViewAllowStandalone = 25,
		ViewIsOffline = 26,
		ViewIsGenerated = 27,
		ViewIsUserModified = 28,
		ViewFlags = 29,
		ViewType = 30,
		ViewName = 31,
		ViewDisplayName = 32,
		ViewDescription = 33,
		ViewCategoryPath = 34,
		ViewVersion = 35,
		ViewCreatedBy = 36,
		ViewCreatedDate = 37,
		ViewModifiedBy = 38,
		ViewModifiedDate = 39,
		ViewIsCheckedOut = 40,
		ViewCheckedOutBy = 41,
		ProcessName = 42,
		ProcessMethod = 43,
		ObjectGuid = 44,
		StyleProfileGuid = 45,
		StyleProfileIsSystem = 46,
		StyleProfileIsInternal = 47,
		StyleProfileFlags = 48,
		StyleProfileVersion = 49,
		StyleProfileName = 50,
		StyleProfileDescription = 51,
		StyleProfileCreatedBy = 52,
		StyleProfileCreatedDate = 53,
		StyleProfileModifiedBy = 54,
		StyleProfileModifiedDate = 55,
		StyleProfileIsCheckedOut = 56,
		StyleProfileCheckedOutBy = 57,
	}
	#endregion

	#region SortProperty
	public enum SortProperty
	{
		FormGuid = 0,
		FormIsSystem = 1,
		FormIsInternal = 2,
		FormIsAnonymous = 3,
		FormIsApplication = 4,
		FormIsOffline = 5,
		FormIsGenerated = 6,
		FormIsUserModified = 7,
		FormFlags = 8,
		FormType = 9,
		FormName = 10,
		FormDisplayName = 11,
		FormDescription = 12,
		FormCategoryPath = 13,
		FormVersion = 14,
		FormCreatedBy = 15,
		FormCreatedDate = 16,
		FormModifiedBy = 17,
		FormModifiedDate = 18,
		FormIsCheckedOut = 19,
		FormCheckedOutBy = 20,
		ViewGuid = 21,
		ViewIsSystem = 22,
		ViewIsInternal = 23,
		ViewIsAnonymous = 24,
		ViewAllowStandalone = 25,
		ViewIsOffline = 26,
		ViewIsGenerated = 27,
		ViewIsUserModified = 28,
		ViewFlags = 29,
		ViewType = 30,
		ViewName = 31,
		ViewDisplayName = 32,
		ViewDescription = 33,
		ViewCategoryPath = 34,
		ViewVersion = 35,
		ViewCreatedBy = 36,
		ViewCreatedDate = 37,
		ViewModifiedBy = 38,
		ViewModifiedDate = 39,
		ViewIsCheckedOut = 40,
		ViewCheckedOutBy = 41,
		ProcessName = 42,
		ProcessMethod = 43,
		ObjectGuid = 44,
		StyleProfileGuid = 45,
		StyleProfileIsSystem = 46,
		StyleProfileIsInternal = 47,
		StyleProfileFlags = 48,
		StyleProfileVersion = 49,
		StyleProfileName = 50,
		StyleProfileDescription = 51,
		StyleProfileCreatedBy = 52,
		StyleProfileCreatedDate = 53,
		StyleProfileModifiedBy = 54,
		StyleProfileModifiedDate = 55,
		StyleProfileIsCheckedOut = 56,
		StyleProfileCheckedOutBy = 57,
	}
	#endregion

	#region SortDirection
	/// <summary>
	/// Ascending is 0, so an unset direction reads as ascending.
	/// </summary>
	public enum SortDirection
	{
		Ascending = 0,
		Descending = 1,
	}
	#endregion

	#region ExpressionType
	/// <summary>
	/// The members other than Unknown and Any are single bits, but without [Flags] a combination
	/// such as Text | Number (6) prints as "6" rather than as names; bitwise tests still work on
	/// the numbers.
	/// </summary>
	public enum ExpressionType
	{
		Unknown = 0,
		Boolean = 1,
		Text = 2,
		Number = 4,
		DateTime = 8,
		Guid = 16,
		Xml = 32,
		Date = 64,
		Time = 128,
		File = 256,
		Any = -63,
		// An expression as the value (the repeater's grid conditions send it); its own bit.
		Expression = 512,
	}
	#endregion
}

namespace SourceCode.Forms.Client.Styling
{
	#region FontStyle
	public enum FontStyle
	{
		Normal = 0,
		Italic = 1,
	}
	#endregion

	#region FontWeight
	/// <summary>
	/// Lighter is 0, so an unset weight is Lighter, not Normal.
	/// </summary>
	public enum FontWeight
	{
		Lighter = 0,
		Normal = 1,
		Bold = 2,
		Bolder = 3,
	}
	#endregion

	#region TextAlign
	/// <summary>
	/// Left is 0 and so the default; NotSet, at -1, has to be assigned explicitly.
	/// </summary>
	public enum TextAlign
	{
		Left = 0,
		Center = 1,
		Right = 2,
		Justify = 3,
		// The unset alignment, which the toolbar table (325) writes no style for.
		NotSet = -1,
	}
	#endregion

	#region TextDecoration
	public enum TextDecoration
	{
		None = 0,
		Underline = 1,
		Overline = 2,
		LineThrough = 3,
	}
	#endregion

	#region VerticalAlign
	/// <summary>
	/// Top is 0 and likewise the default for an unset field.
	/// </summary>
	public enum VerticalAlign
	{
		Top = 0,
		Middle = 1,
		Bottom = 2,
		// The unset alignment, which the toolbar table (325) writes no style for.
		NotSet = -1,
	}
	#endregion

	#region BorderStyle
	/// <summary>
	/// None is 0 and the default, and the values run 0 to 9 without gaps.
	/// </summary>
	public enum BorderStyle
	{
		None = 0,
		Dotted = 1,
		Dashed = 2,
		Solid = 3,
		Double = 4,
		Groove = 5,
		Ridge = 6,
		Inset = 7,
		WindowInset = 8,
		Outset = 9,
	}
	#endregion

	#region UnitType
	/// <summary>
	/// Numbered from 1, so the zero default names no unit and Enum.IsDefined returns false for it.
	/// </summary>
	public enum UnitType
	{
		Pixel = 1,
		Point = 2,
		Pica = 3,
		Inch = 4,
		Mm = 5,
		Cm = 6,
		Percentage = 7,
		Em = 8,
		Ex = 9,
	}
	#endregion
}
