/*
 * Resolves bracketed tokens into values computed by public static properties and methods marked
 * with the AvailableAsVariable attribute. On first access both lookup tables are filled by
 * scanning each assembly ReflectionHelper returns for the current folder, registering each member
 * under its name and aliases, with the first registration winning. GetSmartVariable substitutes
 * stored variables, then reads a matching property or splits off a "(args)" part and invokes the
 * matching method. Each argument is resolved recursively and converted to its parameter type
 * before the call. ClearSmartVarCache forces a rescan on the next access.
 */
using System.Collections.Generic;
using SourceCode.Install.Logging;
using Reflection = SourceCode.Install.Reflection;
using System.Reflection;
using SourceCode.Install.Windows;
using System;
using System.Linq;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute.AvailableAsVariable;

namespace SourceCode.Install.VariableStore
{
	public static class SmartVariables
	{

		private static Dictionary<string, MethodInfo> _accessibleMethodVars;
		public static Dictionary<string, MethodInfo> AccessibleMethodVars
		{
			get
			{
				// Load fills both tables, so reading either property populates the other too.
				if (_accessibleMethodVars == null)
				{
					Load();
				}

				return _accessibleMethodVars;
			}
			set => _accessibleMethodVars = value;
		}

		private static Dictionary<string, PropertyInfo> _accessiblePropertyVars;
		public static Dictionary<string, PropertyInfo> AccessiblePropertyVars
		{
			get
			{
				if (_accessiblePropertyVars == null)
				{
					Load();
				}

				return _accessiblePropertyVars;
			}
			set => _accessiblePropertyVars = value;
		}

		public static void ClearSmartVarCache()
		{
			// With both fields null, the next read of either property calls Load again, which
			// rescans the folder.
			_accessiblePropertyVars = null;
			_accessibleMethodVars = null;
		}

		private static void Load()
		{
			// The tables are assigned before scanning, so an exception part-way leaves what was
			// loaded so far, and no rescan happens until the cache is cleared.
			AccessiblePropertyVars = new Dictionary<string, PropertyInfo>();
			AccessibleMethodVars = new Dictionary<string, MethodInfo>();

			try
			{
				foreach (string dllPath in Reflection.ReflectionHelper.GetValidReflectionFiles(DefaultFolderPaths.CurrentFolder))
				{
					Log.Write($"Loading SmartVars for : {dllPath}");

					// Any exception here, including one from GetTypes, ends the whole scan through
					// the outer catch.
					foreach (var type in Assembly.LoadFile(dllPath).GetTypes())
					{
						foreach (PropertyInfo pInfo in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
						{
							if (pInfo.IsDefined(typeof(CommonAttribute), false))
							{
								// A duplicate property name is skipped, so the first assembly
								// scanned keeps that name.
								if (!AccessiblePropertyVars.ContainsKey(pInfo.Name)) AccessiblePropertyVars.Add(pInfo.Name, pInfo);
								Log.Write(string.Format("Loaded property type: {0}", pInfo.Name));
								// Add aliases:
								foreach (string ali in ((CommonAttribute[])pInfo.GetCustomAttributes(typeof(CommonAttribute), false)).Last().Alliases)
								{
									if (!AccessiblePropertyVars.ContainsKey(ali)) AccessiblePropertyVars.Add(ali, pInfo);
								}
							}
						}

						foreach (MethodInfo mInfo in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
						{
							if (mInfo.IsDefined(typeof(CommonAttribute), false))
							{
								bool methodLoaded = false;

								if (!AccessibleMethodVars.ContainsKey(mInfo.Name))
								{
									AccessibleMethodVars.Add(mInfo.Name, mInfo);
									Log.Write($"Loaded method type: {mInfo.Name}");
									methodLoaded = true;
								}

								foreach (string alias in ((CommonAttribute[])mInfo.GetCustomAttributes(typeof(CommonAttribute), false)).Last().Alliases)
								{
									if (!AccessibleMethodVars.ContainsKey(alias))
									{
										AccessibleMethodVars.Add(alias, mInfo);
										Log.Write($"Loaded method alias: {alias}");
										methodLoaded = true;
									}
								}

								// An error is logged only when neither the name nor any alias
								// could be added.
								if (!methodLoaded)
								{
									Log.WriteError($"SmartVariable method not added, since its name or aliases are not unique. Method name: {mInfo.DeclaringType}.{mInfo.Name}");
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteError($"Could not finish loading SmartVars. Exception: {ex.Message}");
			}
		}

		[CommonAttribute(new[] { "GetSmartVar" })]
		public static string GetSmartVariable(string token)
		{
			// A null or empty token gives an empty string without touching any store.
			if (string.IsNullOrEmpty(token)) return string.Empty;
			Log.WriteDebug($"Get smart variable: {token}");

			// The lookup below works on the output of this substitution, not on the raw token.
			string returnValue = Store.Variables.ReplaceVariables(token);

			if (token.StartsWith("["))
			{
				// Trim removes all outer brackets, so "[Add(1;;2)]" becomes "Add(1;;2)".
				string variableExpression = returnValue.Trim('[', ']');
				Log.WriteDebug($"Variable expression: {variableExpression}");

				if (AccessiblePropertyVars.ContainsKey(variableExpression))
				{
					Log.WriteDebug("Found matching property");
					returnValue = AccessiblePropertyVars[variableExpression].GetValue(null).ToString();
				}
				else
				{
					// Splits at the first '(' only, so "Add(a(b);;c)" gives the name "Add" and
					// "a(b);;c)" as the rest.
					string[] method = variableExpression.Split(new[] { '(' }, 2);
					variableExpression = method.First();

					if (AccessibleMethodVars.ContainsKey(variableExpression))
					{
						Log.WriteDebug("Found matching method");
						MethodInfo methodToInvoke = AccessibleMethodVars[variableExpression];
						ParameterInfo[] parameters = methodToInvoke.GetParameters();

						if (parameters.Length == 0)
						{
							Log.WriteDebug("No parameters required invoke.");
							// Properties and methods are static, so a null target is passed.
							returnValue = methodToInvoke.Invoke(null, null).ToString();
						}
						else
						{
							// Trim removes every leading and trailing ')', so "1;;2)" becomes
							// "1;;2".
							string parameterString = method.Last().Trim(')');
							// The whole text starts as one argument and is split only when the
							// method has several parameters or the text is not wrapped in
							// brackets, so "1;;2" becomes "1" and "2" while "[Var]" stays whole.
							object[] methodParameterValuesObjects = new[] { (object)parameterString };

							//not a special method that takes in a json parameter and uses it within a variable function
							if (methodToInvoke.Name != "If")
							{
								//split the parameter string into separate parameters on ";;"
								if (parameters.Length > 1 || !parameterString.StartsWith("[") || !parameterString.EndsWith("]"))
								{
									methodParameterValuesObjects = parameterString.Split(new[] {";;"}, StringSplitOptions.None).Select(value => (object) value).ToArray();
								}
							}

							Log.WriteDebug($"Parsing {methodParameterValuesObjects.Length} params.");

							for (int i = 0; i < methodParameterValuesObjects.Length; i++)
							{
								// Each argument is itself resolved, so nested expressions are
								// evaluated first; more arguments than parameters makes
								// parameters[i] throw.
								methodParameterValuesObjects[i] = Reflection.TypeConverter.ConvertToType(parameters[i].ParameterType, GetSmartVariable(methodParameterValuesObjects[i].ToString()));
							}

							Log.WriteDebug($"Invoke method '{methodToInvoke.Name}'");
							// A null result stays null instead of throwing; the log line below
							// shows it as empty.
							returnValue = methodToInvoke.Invoke(null, methodParameterValuesObjects)?.ToString();
						}
					}
				}

				// %NAME% sequences are expanded only for bracketed tokens.
				returnValue = ReplaceEnvironmentVariable(returnValue);
				Log.Write(string.Format("Return {0}: '{1}'", token, returnValue ?? string.Empty));
			}
			else
			{
				Log.WriteDebug("Not a variable, return value");
			}

			// A second substitution expands stored variables that appear in the resolved value.
			returnValue = Store.Variables.ReplaceVariables(returnValue);
			return returnValue;
		}

		public static string ReplaceEnvironmentVariable(string value)
		{
			// Values without '%' skip expansion; ExpandEnvironmentVariables leaves unknown %NAME%
			// sequences unchanged.
			if (string.IsNullOrEmpty(value) || !value.Contains("%")) return value;
			try
			{
				return Environment.ExpandEnvironmentVariables(value);
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("Could not replace environment variable. Exception: {0}", ex.Message));
			}

			return value;
		}
	}
}
