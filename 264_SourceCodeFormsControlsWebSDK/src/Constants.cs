/*
 * Holds the string constants for custom control property configuration, plus two lookup tables of
 * default property settings built from those constants. DefaultsById gives complete definitions
 * for the standard properties, keyed by property ID. DefaultsByType gives partial templates keyed
 * by property type. Every value the tables read from the sibling classes is a const fixed at
 * compile time, so the tables do not depend on the order in which the nested classes are
 * initialized. The IDs, category names and function names are written into configuration as plain
 * text, so renaming any of them changes what that configuration refers to.
 */
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK.Models;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// The constants are grouped as nested classes, so callers write Constants.Group.NAME. Only
	/// PropertyConfiguration holds objects rather than consts. Its two dictionaries are static
	/// fields shared by every user, so a lookup returns the same Property instance each time, and
	/// any change made to that instance is seen by every later lookup.
	/// </summary>
	public static class Constants
	{ 	/// <summary>
		/// The constant values for the 'configuration' element in the .json file
		/// <example><pre>
		/// Example:
		///	{
		///		"Events": [
		///			{
		///				"ID": "Keyup",
		///				"DisplayName": "Key up",
		///				"Description": "Raised when a key has been released"
		///			}
		///		],
		///		"Properties": [
		///			{
		///				"ID": "ButtonName",
		///				"FriendlyName": "Name",
		///				"Type": "string",
		///				"SetFunction": "SourceCode.Forms.Controls.Web.CustomControl.propertySetFunction",
		///				"InitialValue": "",
		///				"RefreshDisplay": true
		///			}
		///		]
		///	}
		///	</pre></example>
		///	</summary>
		public static class PropertyConfiguration
		{
			/// <summary>
			/// The dictionary of default property configs mapping the property ids.
			/// </summary>
			public static Dictionary<string, Models.Property> DefaultsById = new Dictionary<string, Models.Property>{
				{ PropertyIds.CONTROL_NAME,
					new Models.Property() {
						ID = PropertyIds.CONTROL_NAME,
						FriendlyName = PropertyNames.NAME,
						Type = PropertyTypes.STRING,
						Category = PropertyCategories.DETAIL,
						Mappable = false,
						ValidationPattern = PropertyValidation.VALIDATION_PATTERN_NAME,
						ValidationMessage = PropertyValidation.VALIDATION_MESSAGE_NAME,
						RefreshDisplay = false,
						DesignerValidate = PropertyValidation.DESIGNER_VALIDATE_NAME,
						InputLength = PropertyDefaults.INPUT_LENGTH_DEFAULT
					}
				},
				{
					PropertyIds.IS_VISIBLE,
					new Models.Property() {
						ID = PropertyIds.IS_VISIBLE,
						FriendlyName = PropertyNames.VISIBLE,
						Type = PropertyTypes.BOOL,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						InitialValue = PropertyDefaults.IS_VISIBLE_DEFAULT,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.IS_ENABLED,
					new Models.Property() {
						ID = PropertyIds.IS_ENABLED,
						FriendlyName = PropertyNames.ENABLED,
						Type = PropertyTypes.BOOL,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						InitialValue = PropertyDefaults.IS_ENABLED_DEFAULT,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.IS_READONLY,
					new Models.Property() {
						ID = PropertyIds.IS_READONLY,
						FriendlyName = PropertyNames.READONLY,
						Type = PropertyTypes.BOOL,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						InitialValue = PropertyDefaults.IS_READONLY_DEFAULT,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.WIDTH,
					new Models.Property() {
						ID = PropertyIds.WIDTH,
						FriendlyName = PropertyNames.WIDTH,
						Type = PropertyTypes.STRING,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.SET_WIDTH_FUNCTION,
						InitialValue = PropertyDefaults.WIDTH_DEFAULT,
						ValidationPattern = PropertyValidation.VALIDATION_PATTERN_WIDTH,
						ValidationMessage = PropertyValidation.VALIDATION_MESSAGE_WIDTH,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.HEIGHT,
					new Models.Property() {
						ID = PropertyIds.HEIGHT,
						FriendlyName = PropertyNames.HEIGHT,
						Type = PropertyTypes.STRING,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.SET_HEIGHT_FUNCTION,
						InitialValue = PropertyDefaults.HEIGHT_DEFAULT,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.STYLES,
					new Models.Property() {
						ID = PropertyIds.STYLES,
						FriendlyName = PropertyNames.FORMAT,
						Type = PropertyTypes.COMPLEX,
						Category = PropertyCategories.APPEARANCE,
						SetFunction = PropertyFunctions.SET_STYLES_FUNCTION,
						DesignerSet = PropertyFunctions.DESIGNER_SHOW_EDIT_STYLES,
						RefreshDisplay = true,
						Mappable = false,
						InitialValue = PropertyValues.STYLES
					}
				},
				{
					PropertyIds.CONTROL_STYLE,
					new Models.Property() {
						ID = PropertyIds.CONTROL_STYLE,
						FriendlyName = PropertyNames.STYLE,
						Type = PropertyTypes.DROP,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						RefreshDisplay = true,
						Mappable = false,
						GetDropItemsFunction = PropertyFunctions.GET_CONTROL_STYLES_DROPDOWNSOURCE
					}
				},
				{
					PropertyIds.TAB_INDEX,
					new Models.Property() {
						ID = PropertyIds.TAB_INDEX,
						FriendlyName = PropertyNames.TABINDEX,
						Type = PropertyTypes.SPIN,
						Category = PropertyCategories.GENERAL,
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						InitialValue = PropertyDefaults.TAB_INDEX,
						ValidationPattern = PropertyValidation.VALIDATION_PATTERN_TABINDEX,
						ValidationMessage = PropertyValidation.VALIDATION_MESSAGE_TABINDEX,
						GetSpinOptionsFunction = PropertyFunctions.GET_SPIN_OPTIONS_FUNCTION,
						RefreshDisplay = true
					}
				},
				{
					PropertyIds.CONTROL_EXPRESSION,
					new Models.Property() {
						ID = PropertyIds.CONTROL_EXPRESSION,
						FriendlyName = PropertyNames.EXPRESSION,
						Type = PropertyTypes.COMPLEX,
						Category = PropertyCategories.GENERAL,
						DesignerSet = PropertyFunctions.DESIGNER_SHOW_CONTROL_CALCULATION
					}
				}
			};

			/// <summary>
			/// The dictionary of default property configs mapping the property types.
			/// </summary>
			public static Dictionary<string, Models.Property> DefaultsByType = new Dictionary<string, Models.Property>{
				{ 
					PropertyTypes.ICON,
					new Models.Property() {
						SetFunction = PropertyFunctions.SET_ICON_PROPERTY,
						Type = PropertyTypes.DROP,
						GetDropItemsFunction = PropertyFunctions.GET_ICON_DROP_ITEMS
					}
				},
				{
					PropertyTypes.DROP,
					new Models.Property() {
						SetFunction = PropertyFunctions.STANDARD_PROPERTY_SET_FUNCTION,
						Type = PropertyTypes.DROP
					}
				},
				{
					PropertyTypes.INT,
					new Models.Property() {
						Type = PropertyTypes.INT,
						InitialValue = PropertyDefaults.INT_DEFAULT,
						ValidationMessage = PropertyValidation.VALIDATION_MESSAGE_INT,
						ValidationPattern = PropertyValidation.VALIDATION_PATTERN_INT
					}
				},
				{
					PropertyTypes.FILELISTDATA,
					new Models.Property() {
						ID = PropertyIds.FILELIST,
						Type = PropertyTypes.STRING,
						Category = PropertyCategories.DATASOURCE,
						Visibility = PropertyVisibility.NONE,
						ReadOnly = true,
						Mappable = false,
						RefreshDisplay = true
					}
				}
			};
		}
		/// <summary>
		/// Default values for specific cases.
		/// </summary>
		public class PropertyValues
		{
			/// <summary>
			/// The value of None for a number of cases where it is used as a default value.
			/// </summary>
			public const string NONE = "None";

			/// <summary>
			/// The value of SmartObject for a number of cases where it is used as a value.
			/// </summary>
			public const string SMARTOBJECT = "smartobject";

			/// <summary>
			/// The value of static for the datasource setting of the fixed list part.
			/// </summary>
			public const string STATIC = "static";

			/// <summary>
			/// The value of style for the datasource setting of the control style.
			/// </summary>
			public const string STYLES = @"<Style IsDefault='True'>
                    <Border>
                        <Right><Style/><Width/><Color/></Right>
                        <Left><Style/><Width/><Color/></Left>
                        <Default><Style/><Width/><Color/></Default>
                        <Top><Style/><Width/><Color/></Top>
                        <Bottom><Style/><Width/><Color/></Bottom>
                    </Border>
                    <Padding>
                        <Default/><Top/><Left/><Bottom/><Right/>
                    </Padding>
                    <Margin>
                        <Default/><Top/><Left/><Bottom/><Right/>
                    </Margin>
                    <Font><Family/><Size/><Color/><Style/><Weight/></Font>
                    <BackgroundColor/>
                    <Text><Decoration/><Align/></Text>
                    <Format/>
                </Style>";
		}
		/// <summary>
		/// Constants for the various AJAX methods developers needs to call to get the necessary files at runtime.
		/// </summary>
		public static class AjaxMethods
		{
			/// <summary>
			/// Used in CustomControl.js to get the runtime images.
			/// </summary>
			public const string IMAGES = "GETCUSTOMCONTROLIMAGEFILE";

			/// <summary>
			/// Used in CustomControl.js to get the runtime scripts.
			/// </summary>
			public const string SCRIPTS = "GETCUSTOMCONTROLSCRIPTFILE";

			/// <summary>
			/// Used in CustomControl.js to get the runtime styles.
			/// </summary>
			public const string STYLES = "GETCUSTOMCONTROLSTYLEFILE";
		}

		/// <summary>
		/// The version is kept as text rather than as a number.
		/// </summary>
		public static class ControlDefaults
		{
			/// <summary>
			/// The default control version is 1.0
			/// </summary>
			public const string VERSION = "1.0";
		}

		/// <summary>
		/// CUSTOM_CONTROLNAMESPACE uses the .NET assembly-qualified form, with the type name first
		/// and the assembly name after the comma.
		/// </summary>
		public static class CustomControlInstaller
		{
			public const string LOGTYPE = "ControlTypeInstaller";

			/// <summary>
			/// The server -namespace, assembly and class- which should be used.
			/// </summary>
			public const string CUSTOM_CONTROLNAMESPACE = "SourceCode.Forms.Controls.Web.CustomControl, SourceCode.Forms.Controls.Web";

			/// <summary>
			/// The file name of the control's manifest.
			/// </summary>
			public const string MANIFESTFILENAME = "manifest.json";
		}


		/// <summary>
		/// In the defaults tables, Name is filed under Detail, the style format under Appearance,
		/// the file list template under Data Source, and the other standard properties under
		/// General.
		/// </summary>
		public static class PropertyCategories
		{
			public const string DISPLAY = "Display";
			public const string DETAIL = "Detail";
			public const string DATA = "Data";
			/// <summary>
			/// This is the only category whose text contains a space.
			/// </summary>
			public const string DATASOURCE = "Data Source";
			public const string GENERAL = "General";
			public const string LAYOUT = "Layout";
			public const string SETTINGS = "Settings";
			public const string VALIDATION = "Validation";
			public const string APPEARANCE = "Appearance";
		}

		/// <summary>
		/// Every default is text, with booleans written as "true"/"false" and numbers as digit
		/// strings, because the tables assign them to InitialValue and InputLength as strings.
		/// </summary>
		public static class PropertyDefaults
		{
			// Default values for standard properties
			public const string IS_VISIBLE_DEFAULT = "true";
			public const string IS_ENABLED_DEFAULT = "true";
			public const string IS_READONLY_DEFAULT = "false";
			/// <summary>
			/// This value passes VALIDATION_PATTERN_WIDTH through its first alternative: 100
			/// followed by the optional percent sign.
			/// </summary>
			public const string WIDTH_DEFAULT = "100%";
			/// <summary>
			/// The Height entry has no ValidationPattern, so "auto" is never checked against the
			/// width pattern.
			/// </summary>
			public const string HEIGHT_DEFAULT = "auto";

			/// <summary>
			/// Only the ControlName entry uses this, as its InputLength.
			/// </summary>
			public const string INPUT_LENGTH_DEFAULT = "200"; // OOTB value
														// Default Values for Property Type
			public const string PROPERTY_TYPE_DEFAULT = "string";
			// Default values for ListPart property
			public const string LISTPART_DATASOURCETYPE_DEFAULT = "Property";

			/// <summary>
			/// "0" satisfies VALIDATION_PATTERN_INT through its single-digit \d alternative.
			/// </summary>
			public const string INT_DEFAULT = "0";
			/// <summary>
			/// "0" satisfies the tab-index pattern both as a one-digit number and as the literal 0.
			/// </summary>
			public const string TAB_INDEX = "0";
		}

		/// <summary>
		/// Most of these are fully qualified dotted names that begin with
		/// CUSTOMELEMENT_STATIC_CLASS or another namespace. The tables copy them verbatim into
		/// SetFunction, DesignerSet, GetDropItemsFunction or GetSpinOptionsFunction.
		/// </summary>
		public static class PropertyFunctions
		{
			/// <summary>
			/// The SetFunction's default static class (without the method).
			/// </summary>
			public const string CUSTOMELEMENT_STATIC_CLASS = "SourceCode.Forms.Controls.Web.CustomControl";
			/// <summary>
			/// This is the SetFunction for IsVisible, IsEnabled, IsReadOnly, ControlStyle and
			/// TabIndex, and for the drop type template. The icon template uses SET_ICON_PROPERTY
			/// instead.
			/// </summary>
			public const string STANDARD_PROPERTY_SET_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.propertySetFunction";
			public const string STANDARD_ATTRIBUTE_SET_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.attributeSetFunction";
			/// <summary>
			/// Width and Height each have their own set function instead of the standard one.
			/// </summary>
			public const string SET_WIDTH_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.setWidth";
			public const string SET_HEIGHT_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.setHeight";
			/// <summary>
			/// The Styles entry pairs this runtime setter with DESIGNER_SHOW_EDIT_STYLES as its
			/// DesignerSet.
			/// </summary>
			public const string SET_STYLES_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.setStyles";
			public const string DESIGNER_SHOW_EDIT_STYLES = "SourceCode.Forms.Designers.View.Styles._showEditStyles";
			/// <summary>
			/// ControlStyle is a drop property, and this function supplies its items.
			/// </summary>
			public const string GET_CONTROL_STYLES_DROPDOWNSOURCE = "SourceCode.Forms.ControlStyles.GetControlStylesDropDownSource";
			/// <summary>
			/// TabIndex is a spin property, and this function supplies its spinner options.
			/// </summary>
			public const string GET_SPIN_OPTIONS_FUNCTION = "SourceCode.Forms.Designers.Common._getTabIndexSpinnerOptions";
			//ListPart SetFunctions
			public const string SET_LIST_PART_CONFIG = "SourceCode.Forms.Controls.Web.CustomControl.setListPartConfig";
			public const string SET_LIST_SOURCETYPE = "SourceCode.Forms.Controls.Web.CustomControl.setListSourceType";
			public const string SET_FIXED_LISTITEMS = "SourceCode.Forms.Controls.Web.CustomControl.setFixedListItems";
			// Standard function names.
			public const string DESIGNER_SHOW_CONTROL_CALCULATION = "SourceCode.Forms.Designers.View.Conditions._showControlCalculation";
			/// <summary>
			/// These three names, unlike the others, carry no namespace or class prefix.
			/// </summary>
			public const string INIT_COMMON_DATASOURCE_CONFIG = "initCommonDataSourceConfig";
			public const string INIT_ASSOCIATION_PROPERTY_CONFIG = "initializeAssociationPropertyConfig";
			public const string CLEAR_COMPLEX_PROPERTY_CONFIG = "clearComplexPropertyConfig";
			/// <summary>
			/// The icon type template uses this setter together with GET_ICON_DROP_ITEMS, which is
			/// why it presents icons as a drop list.
			/// </summary>
			public const string SET_ICON_PROPERTY = "SourceCode.Forms.Controls.Web.CustomControl.setIconProperty";
			public const string GET_ICON_DROP_ITEMS = "SourceCode.Forms.Controls.Web.CustomControl.getIconDropItems";
			/// <summary>
			/// The static CustomControl execute method.
			/// </summary>
			public const string STANDARD_EXECUTE_FUNCTION = "SourceCode.Forms.Controls.Web.CustomControl.execute";
		}
		/// <summary>
		/// Identifiers for standard properties.
		/// </summary>
		public static class PropertyIds
		{
			/// <summary>
			/// DefaultsById has entries for ten of these IDs, each stored under its own ID. Those
			/// are ControlName, IsVisible, IsEnabled, IsReadOnly, Width, Height, Styles,
			/// ControlStyle, TabIndex and ControlExpression.
			/// </summary>
			public const string CONTROL_NAME = "ControlName";
			public const string IS_VISIBLE = "IsVisible";
			public const string IS_ENABLED = "IsEnabled";
			public const string IS_READONLY = "IsReadOnly";
			public const string VALUE = "Value";
			public const string WIDTH = "Width";
			public const string VALIDATE = "Validate";
			public const string HEIGHT = "Height";
			public const string STYLES = "Styles";
			public const string CONTROL_STYLE = "ControlStyle";
			/// <summary>
			/// The filelistdata type template sets its ID to this value. No DefaultsById entry uses
			/// it as a key.
			/// </summary>
			public const string FILELIST = "FileList";
			public const string TAB_INDEX = "TabIndex";
			public const string CONTROL_EXPRESSION = "ControlExpression";
			public const string TAG_NAME = "TagName";
			public const string DESIGNTIME_SCRIPT_FILE_NAMES = "DesigntimeScriptFileNames";
			public const string RUNTIME_SCRIPT_FILE_NAMES = "RuntimeScriptFileNames";
			public const string DESIGNTIME_STYLE_FILE_NAMES = "DesigntimeStyleFileNames";
			public const string RUNTIME_STYLE_FILE_NAMES = "RuntimeStyleFileNames";
			public const string IMAGE_FILE_NAMES = "ImageFileNames";
			// IDs for ListPart properties.
			public const string LISTPART_MAIN_CONFIG = "LISTPART_MainConfig";
			public const string DATA_SOURCE_TYPE = "DataSourceType";
			public const string FIXED_LIST_ITEMS = "FixedListItems";
			public const string DEFAULT_SO_PROPERTY = "DefaultSOProperty";
			public const string ASSOCIATION_SO = "AssociationSO";
			public const string ASSOCIATION_METHOD = "AssociationMethod";
			public const string VALUE_PROPERTY = "ValueProperty";
			public const string DISPLAY_SO = "DisplaySO";
			public const string DISPLAY_METHOD = "DisplayMethod";
			public const string ASSOCIATED_JOIN_PROPERTY = "AssociatedJoinProperty";
			public const string DISPLAY_JOIN_PROPERTY = "DisplayJoinProperty";
			public const string DISPLAY_TEMPLATE = "DisplayTemplate";
			public const string ORIGINAL_PROPERTY = "OriginalProperty";
		}
		/// <summary>
		/// Friendly names of standard properties.
		/// </summary>
		public static class PropertyNames
		{
			/// <summary>
			/// Friendly names can differ from their IDs. For example, IsReadOnly is shown as
			/// "Read-Only" and TabIndex as "Tab-Index".
			/// </summary>
			public const string NAME = "Name";
			public const string VISIBLE = "Visible";
			public const string ENABLED = "Enabled";
			public const string READONLY = "Read-Only";
			public const string WIDTH = "Width";
			public const string HEIGHT = "Height";
			public const string FORMAT = "Format";
			public const string STYLE = "Style";
			public const string TABINDEX = "Tab-Index";
			public const string EXPRESSION = "Expression";
			public const string ITEMS = "Items";
			public const string PROPERTY = "Property";
			/// <summary>
			/// This value is the same text as PropertyIds.DATA_SOURCE_TYPE.
			/// </summary>
			public const string DATA_SOURCE_TYPE = "DataSourceType";
			public const string SMART_OBJECT = "SmartObject";
			public const string LIST_METHOD = "List Method";
			public const string VALUE_PROPERTY = "Value Property";
			public const string LOOKUP_SMART_OBJECT = "Lookup SmartObject";
			public const string ASSOCIATED_JOIN_PROPERTY = "Associated Join Property";
			public const string DISPLAY_JOIN_PROPERTY = "Display Join Property";
			public const string DISPLAY_TEMPLATE = "Display Template";
			//ListPart ConfigIDs
			public const string LISTPART_CONFIG_ID = "LISTPART_{0}_Config";
			/// <summary>
			/// Each of these is a composite format template. For example,
			/// string.Format(LISTPART_DATASOURCE_TYPE_ID, "Display") yields
			/// "LISTPART_Display_DataSourceType".
			/// </summary>
			public const string LISTPART_DATASOURCE_TYPE_ID = "LISTPART_{0}_DataSourceType";
			public const string LISTPART_SMO_PROPERTY_ID = "LISTPART_{0}_SMOProperty";
			public const string LISTPART_PROPERTY_ID = "LISTPART_{0}_Property";
			public const string LISTPART_EXPRESSION_ID = "LISTPART_{0}_Expression";
			public const string LISTPART_STATICVALUE_ID = "LISTPART_{0}_StaticValue";
			public const string LISTPART_TYPE_ID = "LISTPART_{0}_Type";

			/// <summary>
			/// These three are function and class names rather than display names.
			/// FIELD_SERVER_CONTROL is assembly-qualified with no space after the comma.
			/// </summary>
			public const string FIELD_INIT_SERVER_CONTROL = "initializeFieldPropertyConfig";
			public const string FIELD_CLEAR_SERVER_CONTROL = "clearFieldConfig";
			public const string FIELD_SERVER_CONTROL = "SourceCode.Forms.Controls.Web.FieldConfiguration.FieldPropertyConfig,SourceCode.Forms.Controls.Web";
			
		}

		/// <summary>
		/// The values are lowercase. SMART_OBJECT has the same text as PropertyValues.SMARTOBJECT.
		/// </summary>
		public static class PropertyServerControlTypes
		{
			public const string PROPERTY = "property";
			public const string SMART_OBJECT = "smartobject";
			public const string LIST_METHOD = "listmethod";
		}

		/// <summary>
		/// The type names are lowercase. DefaultsByType has templates for icon, drop, int and
		/// filelistdata only. The icon template sets its own Type to drop, and the filelistdata
		/// template sets its own Type to string.
		/// </summary>
		public static class PropertyTypes
		{
			public const string BOOL = "bool";
			public const string COMPLEX = "complex";
			public const string DROP = "drop";
			public const string FILELISTDATA = "filelistdata";
			public const string ICON = "icon";
			public const string INT = "int";
			public const string JSON = "json";
			public const string LISTDATA = "listdata";
			public const string PICTURE = "picture";
			public const string SPIN = "spin";
			public const string STRING = "string";
			public const string VIEW = "view";
		}

		/// <summary>
		/// The patterns are verbatim strings, so their backslashes reach the regex engine
		/// unchanged. The Name pattern is unanchored, so any value that contains at least one
		/// non-whitespace character satisfies it when it is applied as a search. The int pattern
		/// accepts whole numbers from -5000000 to 5000000 without leading zeros. For example,
		/// "4999999" matches [1-4]\d{6} and "5000000" matches the literal, while "5000001" and
		/// "007" fail.
		/// </summary>
		public static class PropertyValidation
		{
			// Validation properties for the default 'Name' property.
			public const string VALIDATION_PATTERN_NAME = @"\S";
			public const string VALIDATION_MESSAGE_NAME = "InvalidName";
			public const string DESIGNER_VALIDATE_NAME = "SourceCode.Forms.Designers.validateControlName";

			//Validation for int type property
			public const string VALIDATION_PATTERN_INT = @"^-?(5000000|[1-4]\d{6}|[1-9]\d{5}|[1-9]\d{4}|[1-9]\d{3}|[1-9]\d{2}|[1-9]\d{1}|\d)$";
			//Validation for tabIndex Property
			public const string VALIDATION_PATTERN_TABINDEX = @"^$|^(12[0-6]|1[0-1]\d|\d{1,2}){1}$|^(\(None\)|\(Default\)|none|default|0|-1)$";
			/// <summary>
			/// The tab-index pattern has three alternatives. The first is an empty value. The
			/// second is 0 to 126, so "126" passes and "127" fails, and two-digit forms such as
			/// "05" pass through \d{1,2}. The third is one of (None), (Default), none, default, 0
			/// or -1.
			/// </summary>
			public const string VALIDATION_MESSAGE_TABINDEX = "InvalidTabIndex";
			
			/// <summary>
			/// The int type template pairs this message with VALIDATION_PATTERN_INT and the default
			/// "0".
			/// </summary>
			public const string VALIDATION_MESSAGE_INT = "InvalidValueInt";

			/// <summary>
			/// Width accepts either 0 to 100 with an optional percent sign, or 0 to 32767 with an
			/// optional px suffix. For example, "50" and "100%" pass the first alternative, and
			/// "150" and "32767px" pass the second. "150%" fails because the second alternative
			/// allows no percent sign, and "32768px" fails every pixel branch.
			/// </summary>
			public const string VALIDATION_PATTERN_WIDTH = @"^(100|[0-9]{1,2})%?$|^(3276[0-7]|327[0-5]\d|32[0-6]\d{2}|3[0-1]\d{3}|[1-2]\d{4}|[1-9]\d{0,3}|\d){1}(px)?$";
			public const string VALIDATION_MESSAGE_WIDTH = "InvalidWidth";
		}

		/// <summary>
		/// Standard Property's values for visibility.
		/// </summary>
		public static class PropertyVisibility
		{
			/// <summary>
			/// The filelistdata template sets Visibility to this value. It has the same text as
			/// PropertyValues.NONE.
			/// </summary>
			public const string NONE = "None";
		}

		/// <summary>
		/// The server -namespace and class- which should be used as the 'serverControl' for each property's config.
		/// </summary>
		public static class ServerControl
		{
			/// <summary>
			/// The server -namespace and class- which should be used.
			/// </summary>
			public const string ASSOCIATION_PROPERTY_CONFIG = "SourceCode.Forms.Controls.Web.PropertyConfiguration.AssociationPropertyConfig,SourceCode.Forms.Controls.Web";
		}

		/// <summary>
		/// The values are short camel-case option names, not the method names given in their
		/// summaries.
		/// </summary>
		public static class SupportOptions
		{
			/// <summary>
			/// The ValidateProperties method must be called to validate the properties.
			/// </summary>
			public const string VALIDATE = "validate";
			/// <summary>
			/// The GetProperties method must be called to get the values.
			/// </summary>
			public const string GET_VALUE = "getValue";
			/// <summary>
			/// The SetProperties method must be called to set the values.
			/// </summary>
			public const string SET_VALUE = "setValue";
		}
	}
}
