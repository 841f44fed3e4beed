using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using SourceCode.Forms.Client;
using SourceCode.Forms.Theming.Interfaces;
using SourceCode.Web.Less;


namespace SourceCode.Forms.Theming
{
	public class DynamicThemeHelper : IDynamicThemeHelper
	{
		public const string DYNAMIC_THEME = "_Dynamic";

		/// <summary>
		///     This is the CSS class we can use to dynamically control the colors of the background.
		///     We don't want to use the LESS variables directly because despite the fact that they're Dynamic, what css class
		///     gets applied to an element isn't changing a the client.
		///     The colors are applied to this class when Runtime Page Profiles gets loaded, or the themeing is changed from the kiwi theme tool
		///     As much as I don't like the "hardcoded" classes - this is the better way to go about it in this case.
		/// </summary>
		private const string DARK_BG_CSSCLASS = "dynamic-dark-background";

		private const string LIGHT_BG_CSSCLASS = "dynamic-light-background";

		private const string DYNAMIC_CONTENT_FILENAME = "Variables_Dynamic.less";

		private bool hasCompiledVariables;
		private string compiledVariables;
		private bool hasRetrievedLESSContent;
		private string dynamicThemeLESSContent;

		private static IDynamicThemeHelper helperInstance;

		string IDynamicThemeHelper.DYNAMIC_THEME => DYNAMIC_THEME;

		private DynamicThemeHelper() { }

		/// <summary>
		/// The singleton is created lazily without locking and is shared, so the compiled CSS and
		/// cached LESS template on it are shared across callers.
		/// </summary>
		public static IDynamicThemeHelper HelperInstance
		{
			get
			{
				if (helperInstance == null)
				{
					helperInstance = new DynamicThemeHelper();
				}

				return helperInstance;
			}
		}

		public bool IsDynamicTheme(Theme theme)
		{
			return theme != null && IsDynamicTheme(theme.Name);
		}

		public bool IsDynamicTheme(string themeName)
		{
			// Extra not null/string.empty check, because the dynamic theme loading chain isn't strictly controlled.
			return !String.IsNullOrEmpty(themeName) &&
			       themeName.ToLower() == DYNAMIC_THEME.ToLower();
		}

		/// <summary>
		///     This method acquires the Less source and the variable values, and generates the css
		///     to represent a Dynamic theme.
		///     We do not use LESS's "Modify-Vars" because - well it doesn't work for the scenario. its going to be evaled on
		///     the client, not the server.
		///     Hence we're doing string manipulation directly on the Less file.
		/// </summary>
		public string GetDynamicThemeVariablesCSS(string VariablesJSON)
		{
			List<VariableDeclaration> variables = GetThemeVariables(VariablesJSON);
			return this.CompileVariablesToCSS(variables);
		}

		public string GetDynamicThemeVariablesCSS(StyleProfile styleProfile)
		{
			List<VariableDeclaration> variables = GetThemeVariables(styleProfile);
			return CompileVariablesToCSS(variables);
		}

		private string GetVariableValue(ThemeElement themeElement)
		{
			return GetVariableValue(themeElement.VariableName);
		}

		private string GetVariableValue(string variableName)
		{
			if (!this.hasCompiledVariables)
			{
				// GetVariableValue reads the CSS from the last CompileVariablesToCSS call, so one
				// of the GetDynamicThemeVariablesCSS overloads must run first.
				throw new Exception("Attempted to get Theme Variable before variables were rendered.");
			}
			var cssVariableName = ConvertLESSVariableToCSSVariable(variableName);
			return this.GetCSSVariableValueFromCSS(this.compiledVariables, cssVariableName);
		}

		public string GetBackgroundCssClassForThemeElement(ThemeElement themeElement, string instanceBackgroundColor)
		{
			if (!String.IsNullOrEmpty(instanceBackgroundColor))
			{
				// An explicit instance colour takes precedence over the themed variable.
				return this.GetBackgroundCssClassForColor(ColorHelper.ParseColor(instanceBackgroundColor));
			}

			var themeElementColorValue = GetVariableValue(themeElement);
			return GetBackgroundCssClassForColor(ColorHelper.ParseColor(themeElementColorValue));
		}

		private string GetBackgroundCssClassForColor(string color)
		{
			var colorObject = ColorHelper.ParseColor(color);
			return this.GetBackgroundCssClassForColor(colorObject);
		}

		private string GetBackgroundCssClassForColor(Color color)
		{
			if (!color.IsMostlyTransparent())
			{
				if (!color.IsDark())
				{
					// The leading space lets the result be appended directly to an existing class
					// attribute; an empty string adds nothing.
					return " " + LIGHT_BG_CSSCLASS;
				}
				else
				{
					return " " + DARK_BG_CSSCLASS;
				}
			}
			return "";
		}

		private string ConvertLESSVariableToCSSVariable(string lessVariableName)
		{
			// LESS and CSS are at odds with regards to making it easy to identify the value of a CSS variable
			// LESS Variables are named as @<Variable_Name> eg: @Kiwi-SystemBackground-Color: #fff;
			// However in CSS as used in this context - the lookup name must be prefixed with --, and the +background references can't be lost 
			//eg: --kiwi-systembackground-color
			return String.Format("--{0}", lessVariableName.ToLower());
		}

		private string GetCSSVariableValueFromCSS(string css, string cssVariableToFind)
		{
			// The variable name goes into the pattern unescaped and the match is case-sensitive,
			// so the CSS must use the lower-cased name; only the first occurrence is returned, and
			// a missing variable yields an empty string, which ParseColor then rejects.
			var regex = new Regex(String.Format(@"{0}[\s]*:[\s]*([a-zA-Z0-9\.\,#\s\""\)\(]+);", cssVariableToFind));
			var match = regex.Match(css);
			if (match.Success)
			{
				return match.Groups[1].Value;
			}
			return string.Empty;
		}


		/// <summary>
		///     The Variables to be generated to CSS
		/// </summary>
		private string CompileVariablesToCSS(List<VariableDeclaration> variables)
		{
			// Filtering happens before rendering, because RenderVariablesAsLESS looks up each name
			// in the allowed lists and would dereference null for an unknown one.
			variables = GetAllowedVariables(variables);

			string variablesAsLESS = RenderVariablesAsLESS(variables);

			string dynamicThemeLESSContent = GetDynamicThemeLESSContent();
			// The rendered declarations replace the marker comment in the template, so the
			// template must contain exactly that text for the values to take effect.
			dynamicThemeLESSContent = dynamicThemeLESSContent.Replace("//[[THEME_VARIABLES]]", variablesAsLESS + Environment.NewLine);

			string themeDirectory = this.GetThemeDirectory();

			var lessCompiler = new LessCompiler();
			// The theme directory is passed so imports in the template resolve relative to it.
			var compileResult = lessCompiler.LessToCss(dynamicThemeLESSContent, themeDirectory);

			if (!compileResult.IsSuccess)
			{
				throw new Exception("LESS Failed to compile for Dynamic Theme");
			}

			var css = compileResult.Css;
			// The result is stored for later GetVariableValue lookups; it is overwritten by each
			// compile.
			this.compiledVariables = css;
			this.hasCompiledVariables = true;
			return css;
		}

		private string GetDynamicThemeLESSContent()
		{
			// The template is read from disk once per helper instance; later edits to the file are
			// not picked up.
			if (this.hasRetrievedLESSContent) { return this.dynamicThemeLESSContent; }
			var lessContent = File.ReadAllText(Path.Combine(this.GetThemeDirectory(), DYNAMIC_CONTENT_FILENAME));
			this.dynamicThemeLESSContent = lessContent;
			this.hasRetrievedLESSContent = true;
			return this.dynamicThemeLESSContent;
		}

		private string GetThemeDirectory()
		{
			var localThemeDirectory = String.Format("~/Styles/Themes/{0}/", DYNAMIC_THEME);
			// Needs a current HTTP request; outside one HttpContext.Current is null.
			return HttpContext.Current.Server.MapPath(localThemeDirectory);
		}

		/// <summary>
		///     This method returns the variables to be used from the user definable variable lists.
		///     This dynamic theme can only accept variables from those lists, hence this method will filter out ones which aren't
		///     permitted.
		///     It also will generate the child variables of which any valid main variables exist, inheriting their values
		///     from the parent variables if they themselves are not explicitly provided.
		/// </summary>
		private List<VariableDeclaration> GetAllowedVariables(List<VariableDeclaration> customizedVariables)
		{
			var allAllowedVariables = GetUserDefinableVariables();

			// A value passes only if empty or made of the characters the regex allows, which keeps
			// semicolons and braces from ending the declaration and injecting LESS.
			var allowedCustomVariables = customizedVariables.Where(customizedVariable => IsValidVariableValue(customizedVariable.Value) &&
				allAllowedVariables.Exists(allowedVariable =>
			{
				return String.Equals(customizedVariable.Name, allowedVariable.Name, StringComparison.OrdinalIgnoreCase);
			})).ToList();

			// Copy the Children Variables with the inherited values, because they're not going to be part of "allowedCustomVariables" 
			foreach (var childVariable in allAllowedVariables.Where(childVariable => !String.IsNullOrEmpty(childVariable.InheritsFrom) &&
											   allowedCustomVariables.Exists(parentVariable => parentVariable.Name == childVariable.InheritsFrom) &&
											   !allowedCustomVariables.Exists(variable => childVariable.Name == variable.Name)).ToList())
			{
				var parentVariable = allowedCustomVariables.Find(variable => variable.Name == childVariable.InheritsFrom);
				if (parentVariable != null)
				{
					var generatedChildVariable = new VariableDeclaration
					{
						Name = childVariable.Name,
						Value = parentVariable.Value
					};
					allowedCustomVariables.Add(generatedChildVariable);
				}
			}


			return allowedCustomVariables;
		}

		/// <summary>
		///     A variable value may only contain the characters that make up a single value in a variable declaration.
		/// </summary>
		private static bool IsValidVariableValue(string value)
		{
			// Empty and null values are accepted here and rendered as empty declarations later.
			return String.IsNullOrEmpty(value) || Regex.IsMatch(value, @"\A[a-zA-Z0-9\.\,#\s\""\)\(]+\z");
		}

		/// <summary>
		///     LESS Consists of CSS + "variables"
		///     LESS variables come through like this: @my-variable: #fff;
		/// </summary>
		private string RenderVariablesAsLESS(List<VariableDeclaration> variables)
		{
			var strbld = new StringBuilder();
			List<UserDefineableVariable> allowedVariables = this.GetUserDefinableVariables();

			variables.ForEach(x =>
			{
				if (String.IsNullOrEmpty(x.Value))
				{
					// Null becomes empty so AppendFormat writes "@Name: ;" rather than failing.
					x.Value = string.Empty;
				}

				UserDefineableVariable lessVarFromName = allowedVariables.FirstOrDefault(lessVar =>
					String.Equals(lessVar.Name, x.Name, StringComparison.OrdinalIgnoreCase));

				// The allowed list's spelling of the name is written out, so the casing of the
				// input name does not matter.
				strbld.AppendFormat("@{0}: {1};{2}", lessVarFromName.Name, x.Value, Environment.NewLine);
			});
			// Blank lines before and after separate the block from neighbouring template text.
			return String.Format("{0}{1}{0}", Environment.NewLine, strbld.ToString());
		}

		private string RenderVariablesAsCSS(List<VariableDeclaration> variables)
		{
			var strbld = new StringBuilder();
			variables.ForEach(x =>
			{
				if (string.IsNullOrEmpty(x.Value))
				{
					x.Value = string.Empty;
				}
				strbld.AppendFormat("--{0}: {1};{2}",x.Name, x.Value, Environment.NewLine);
			});


			return string.Format(":root{{{0}{1}{0}}}", Environment.NewLine, strbld.ToString());
		}

		private List<VariableDeclaration> GetThemeVariables(StyleProfile styleProfile)
		{
			List<VariableDeclaration> result = new List<VariableDeclaration>();

			// Variables with empty values are dropped here, so they fall back to template
			// defaults.
			if (styleProfile != null && styleProfile.Variables.Count > 0)
			{
				styleProfile.Variables.ToList().ForEach(variable =>
				{
					if (!String.IsNullOrEmpty(variable.Value))
					{
						result.Add(new VariableDeclaration
						{
							Name = variable.Name,
							Value = variable.Value
						});
					}
				});
			}
			return result;
		}

		private List<VariableDeclaration> GetThemeVariables(string jsonstring)
		{
			return GetThemeVariablesFromJSON(jsonstring);
		}

		private List<VariableDeclaration> GetThemeVariablesFromJSON(string json)
		{
			var parsedVariables = new List<VariableDeclaration>();
			if (!String.IsNullOrEmpty(json))
			{
				// The JSON must be an array of objects with "name" and "value" keys.
				parsedVariables = JsonConvert.DeserializeObject<List<VariableDeclaration>>(json);
			}
			return parsedVariables;
		}

		private List<UserDefineableVariable> GetUserDefinableVariables()
		{
			var customVariables = new List<UserDefineableVariable>();
			customVariables.AddRange(UserDefineableVariables.MainVariables);
			customVariables.AddRange(UserDefineableVariables.AdvancedVariables);
			return customVariables;
		}
	}
}
