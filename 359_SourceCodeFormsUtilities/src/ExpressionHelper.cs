using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.EnvironmentSettings.Client;
using ExpressionHelperResources = SourceCode.Forms.Utilities.Resources.ExpressionHelper;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Helper class providing Generation Methods and Resolve Methods for Forms Filters
	/// </summary>
	public class ExpressionHelper
	{
		#region Constructors

		/// <summary>
		/// Constructor taking database (SmartBox Label) as input parameter
		/// </summary>
		/// <param name="connectionString"></param>
		public ExpressionHelper(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Constructor that has an existing connection as input parameter
		/// </summary>
		/// <param name="connection"></param>
		public ExpressionHelper(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection)
		{
			_connection = connection;
		}

		#endregion

		#region Private Properties

		private string _connectionString;
		private SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _connection;
		private SourceCode.Forms.Management.FormsManager _wsManager;
		private SourceCode.SmartObjects.Client.SmartObjectClientServer _soClient;
		private FunctionCollection _functionCollection = null;
		private Dictionary<Guid, SourceCode.Forms.Authoring.View> _viewCache = null;
		private Dictionary<Guid, SourceCode.Forms.Authoring.Form> _formCache = null;
		private Dictionary<string, ControlTypeInfo> _controlTypeInfo = null;
		private EnvironmentFieldCollection _envFields = null;

		#endregion

		#region Public Properties

		/// <summary>
		/// List of Function objects
		/// </summary>
		public FunctionCollection Functions
		{
			get
			{
				if (_functionCollection == null)
				{
					// Functions are fetched once per helper and cached. A null result leaves the
					// field null, so the fetch repeats on each access.
					_functionCollection = GetFormsManager().GetFunctions().Functions;
				}

				return _functionCollection;
			}
		}

		/// <summary>
		/// Cache of view Guid and view that speeds up the generation/resolving process
		/// </summary>
		public Dictionary<Guid, SourceCode.Forms.Authoring.View> ViewCache
		{
			set { _viewCache = value; }
			get
			{
				if (_viewCache == null)
				{
					_viewCache = new Dictionary<Guid, View>();
				}

				return _viewCache;
			}
		}

		/// <summary>
		/// Cache of form Guid and form
		/// </summary>
		public Dictionary<Guid, SourceCode.Forms.Authoring.Form> FormCache
		{
			set { _formCache = value; }
			get
			{
				if (_formCache == null)
				{
					_formCache = new Dictionary<Guid, Form>();
				}

				return _formCache;
			}
		}

		/// <summary>
		/// Cache of control type info
		/// </summary>
		public Dictionary<string, ControlTypeInfo> ControlTypeInfo
		{
			get
			{
				if (_controlTypeInfo == null)
				{
					_controlTypeInfo = new Dictionary<string, ControlTypeInfo>();

					// Control types are keyed by Name. Dictionary.Add throws if the explorer
					// returns two types with the same name.
					foreach (ControlTypeInfo info in GetControlTypeExplorer().ControlTypes)
					{
						_controlTypeInfo.Add(info.Name, info);
					}
				}

				return _controlTypeInfo;
			}
		}

		/// <summary>
		/// Property exposing the Environment field collection
		/// </summary>
		public EnvironmentFieldCollection EnvironmentFields
		{
			get { return _envFields; }
			set { _envFields = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// generates Display Value for Expression
		/// </summary>
		/// <param name="expressions"></param>
		public void GenerateDisplayPreviewForExpressions(ControlExpressionCollection expressions)
		{
			foreach (ControlExpression controlExpression in expressions)
			{
				controlExpression.DisplayValue = GeneratePreview(controlExpression.Expression);
			}
		}


		/// <summary>
		/// Generates a display preview for an expression
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		public string GeneratePreview(SourceCode.Forms.Authoring.Filters.Expression expression)
		{
			string displayText = string.Empty;
			// Dispatch is by runtime type, checked in this order. Any other Expression subtype, or
			// null, gives an empty string.
			var funcExpression = expression as FunctionExpression;
			if (funcExpression != null)
			{
				displayText += GeneratePreviewForFunction(expression);
				return displayText;
			}

			var operExpression = expression as OperatorExpression;
			if (operExpression != null)
			{
				displayText += GeneratePreviewForOperator(expression);
				return displayText;
			}

			var propExpression = expression as PropertyExpression;
			if (propExpression != null)
			{
				displayText += GeneratePreviewForProperty(expression);
				return displayText;
			}

			var valExpression = expression as ValueExpression;
			if (valExpression != null)
			{
				displayText += GeneratePreviewForValue(expression);
				return displayText;
			}


			return displayText;
		}


		/// <summary>
		/// Resolves the filter XML document into human readable text
		/// </summary>
		/// <param name="filterXmlDoc">XMLDocument of filter expression</param>
		/// <param name="controls">Forms control key,value pair or guid list by reference - Mandatory</param>
		/// <param name="fields">Forms field view key,value pair list by reference - Mandatory</param>
		/// <param name="expressions">Forms expression key,value pair list by reference - Mandatory</param>
		/// <param name="envFields">Environment field list by reference</param>
		/// <param name="viewParameters">View parameter key, value pair by reference</param>
		/// <param name="formParameters">Form parameter key, value pair by reference</param>
		/// <param name="controlTypeCollection">Collection of control type guids and control type names</param>
		/// <returns>resolved filter expression</returns>
		public string ResolveFilters(XmlDocument filterXmlDoc, NameValueCollection controls, NameValueCollection fields, NameValueCollection expressions, EnvironmentFieldCollection envFields, NameValueCollection viewParameters, NameValueCollection formParameters, NameValueCollection controlTypeCollection)
		{
			// Each matching Item node is rewritten in place, so the returned InnerXml is the same
			// document with display text added. The caller's XmlDocument is changed, and calling
			// this twice on it re-resolves the nodes that the first pass already filled.
			foreach (XmlNode node in filterXmlDoc.SelectNodes("//Item"))
			{
				GetFilterDisplayValue(node, controls, fields, expressions, envFields, viewParameters, formParameters, controlTypeCollection);
			}

			return filterXmlDoc.InnerXml;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the filter display value
		/// </summary>
		/// <param name="item">XMLNode of type item. Node may be of type functionParamter, functionName, operator, etc</param>
		/// <param name="controls">Control name value pair list</param>
		/// <param name="fields">Field name value pair list</param>
		/// <param name="expressions">Expression name value pair list</param>
		/// <param name="envFields">Environment Field name value pair list</param>
		/// <param name="viewParameters">View Parameter Name value pair</param>
		/// <param name="formParameters">Form Parameter Name value pair</param>
		/// <param name="controlTypeCollection">Control Type Collection</param>
		/// <returns>Display value for the filter item</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S131:\"switch\" statements should have \"default\" clauses", Justification = "Mitigated: Covered through integration tests")]
		private string GetFilterDisplayValue(XmlNode item, NameValueCollection controls, NameValueCollection fields, NameValueCollection expressions, EnvironmentFieldCollection envFields, NameValueCollection viewParameters, NameValueCollection formParameters, NameValueCollection controlTypeCollection)
		{
			string displayValue = string.Empty;

			// SourceID is optional here, but SourceType is read without a null check, so an Item
			// without a SourceType attribute throws.
			string sourceId = item.Attributes["SourceID"] != null ? item.Attributes["SourceID"].Value : string.Empty;
			string sourceType = item.Attributes["SourceType"].Value;

			//Retrieve sourceId from Item sourcePath
			if (sourceId == string.Empty || GuidHelper.IsGuid(sourceId))
			{
				// For form and view parameters, the parameter name is carried as the item's text
				// rather than in SourceID. It is read from the first child before that text is
				// stripped below, so this step must stay ahead of the removal.
				if (sourceType.Equals("FormParameter") || sourceType.Equals("ViewParameter"))
				{
					if (item.FirstChild != null)
					{
						sourceId = item.FirstChild.Value;
					}

				}
			}

			if (item.FirstChild != null)
			{
				if (item.FirstChild.NodeType == XmlNodeType.Text || item.FirstChild.NodeType == XmlNodeType.CDATA)
				{
					// Earlier display text is dropped so that each case appends exactly one fresh
					// CDATA section. Value items keep their text because the Value case reads
					// item.InnerText as the value itself.
					if (!sourceType.Equals("Value"))
					{
						item.RemoveChild(item.FirstChild);
					}
				}
			}

			switch (sourceType)
			{
				case "ObjectProperty":
					{
						displayValue = item.Attributes["SourceID"] != null ? item.Attributes["SourceID"].Value : "";
						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = "[" + ExpressionHelperResources.UnresolvedObjectText.Replace("{0}", ExpressionHelperResources.ObjectProperty) + "]";
						}

						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "ViewField":
					{
						displayValue = fields[sourceId];
						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = "[" + ExpressionHelperResources.UnresolvedObjectTextViewFieldText + "]";
						}

						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "Control":
					{
						displayValue = controls[sourceId];
						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = "[" + ExpressionHelperResources.UnresolvedObjectTextControlText + "]";
						}
						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "ControlProperty":
					{
						Guid controlType = new Guid(item.Attributes["SourcePath"].Value);
						// controlTypeCollection maps the control type Guid, in the default "D"
						// format of Guid.ToString, to a type name. That name then keys the
						// ControlTypeInfo cache. A Guid missing from either map makes the
						// dictionary indexer throw rather than fall back to the unresolved text.
						ControlTypeInfo info = ControlTypeInfo[controlTypeCollection[controlType.ToString()]];
						if (info != null && info.Properties != null)
						{
							XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(info.Properties);
							// The property ID is XPath-encoded before it goes into the predicate,
							// so quotes in the ID cannot break the expression.
							XmlNode node = xmlDoc.SelectSingleNode($"Properties/Prop[@ID={XmlHelper.XPathParameterEncode(sourceId)}]");
							if (node != null)
							{
								displayValue = node.Attributes["friendlyname"].Value;
							}
						}

						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = "[" + ExpressionHelperResources.UnresolvedObjectTextControlPropertyText + "]";
						}

						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "Expression":
					{

						displayValue = expressions[sourceId];
						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = "[" + ExpressionHelperResources.UnresolvedObjectTextExpressionText + "]";
						}


						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "SystemVariable":
					{
						// The SourceID attribute is read directly, not the sourceId local. For a
						// SystemVariable without SourceID this dereferences null.
						string systemVariableType = GetSystemVariableTypeResourceText(item.Attributes["SourceID"].Value);
						item.AppendChild(item.OwnerDocument.CreateCDataSection(systemVariableType));
					}

					break;
				case "EnvironmentField":
					{
						// The collection is indexed twice. A missing field gives null and falls
						// through to the bracketed unresolved text.
						displayValue = envFields[sourceId] != null ? envFields[sourceId].DisplayName : "[" + ExpressionHelperResources.UnresolvedObjectTextEnvironmentFieldText + "]";
						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "ViewParameter":
					{
						displayValue = !string.IsNullOrEmpty(viewParameters[sourceId]) ? viewParameters[sourceId] : "[" + ExpressionHelperResources.UnresolvedObjectTextViewParameterText + "]";
						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "FormParameter":
					{
						displayValue = !string.IsNullOrEmpty(formParameters[sourceId]) ? formParameters[sourceId] : "[" + ExpressionHelperResources.UnresolvedObjectTextFormParameterText + "]";
						item.AppendChild(item.OwnerDocument.CreateCDataSection(displayValue));
					}

					break;
				case "Value":
					{

						XmlNode sourceValue = item.SelectSingleNode("SourceValue");

						//Solution for:
						//Standalone forms are sometimes opened with clear source values<item sourcetype="Value" datatype="Text"><sourcevalue /></item>, 
						//when loaded from a URL with query string this will cause a query string based filter to fail.
						//<sourcevalue> also persists in Studio authored forms when the old Studio VB export filter UI tool is used and removed in the users Studio session 
						//e.g. status = "approve" in Studio but saved as <item sourcetype="Value" datatype="Text"><sourcevalue /></item>
						if (sourceValue == null || ((string.IsNullOrEmpty(sourceValue.InnerText) && item.Attributes["DataType"] != null && item.Attributes["DataType"].Value == "Text") || (sourceValue.SelectSingleNode("Item") != null)))
						{
							if (sourceValue != null && sourceValue.SelectSingleNode("Item") != null)
							{
								// The recursion fills the nested Item in place. Its return value
								// is ignored, so this item's displayValue stays empty.
								GetFilterDisplayValue(sourceValue.SelectSingleNode("Item"), controls, fields, expressions, envFields, viewParameters, formParameters, controlTypeCollection);
							}
							else
							{
								//Append value to existing display value, if the value is not a child of source value.
								//Value may be as a child of the <item sourcetype="value"/> or child of the <sourceValue/>
								displayValue += item.InnerText;

								if (item.FirstChild != null)
								{
									if (item.FirstChild.NodeType == XmlNodeType.Text || item.FirstChild.NodeType == XmlNodeType.CDATA)
									{
										item.RemoveChild(item.FirstChild);
									}
								}

								// A plain text node is used here, not CDATA, unlike the other
								// source types.
								item.AppendChild(item.OwnerDocument.CreateTextNode(displayValue));
							}
						}
						else
						{
							//Append value to existing display value.
							displayValue += sourceValue.InnerText;

							if (item.FirstChild != null)
							{
								if (item.FirstChild.NodeType == XmlNodeType.Text || item.FirstChild.NodeType == XmlNodeType.CDATA)
								{
									item.RemoveChild(item.FirstChild);
								}
							}

							//Sanity check that we're not replacing a value with an empty string, do not replace the value if the computed display value is simply an empty string.
							if (!string.IsNullOrEmpty(displayValue))
							{
								// SourceValue.FirstChild is replaced. It is non-null here because
								// InnerText was non-empty.
								sourceValue.ReplaceChild(item.OwnerDocument.CreateTextNode(displayValue), sourceValue.FirstChild);
							}
						}
					}

					break;
			}

			return displayValue;
		}

		/// <summary>
		/// Gets Authoring view details for view Cache
		/// </summary>
		/// <param name="guid">Guid of view to be retrieved</param>
		/// <returns>View</returns>
		private View GetAuthoringViewDetails(Guid guid)
		{
			View view = null;
			// Only successful loads are cached. An empty definition returns null and the server is
			// asked again on the next call.
			if (!ViewCache.TryGetValue(guid, out view))
			{
				var viewDef = GetFormsManager().GetViewDefinition(guid);

				if (!string.IsNullOrEmpty(viewDef))
				{
					view = new View(viewDef);
					ViewCache.Add(guid, view);
				}
			}

			return view;
		}

		/// <summary>
		/// Gets Authoring Form for view forms cache
		/// </summary>
		/// <param name="guid">Guid of form to be retrieved</param>
		/// <returns>Form</returns>
		private Form GetAuthoringFormDetails(Guid guid)
		{
			Form form = null;
			// Same caching rule as views: an empty form definition is not cached and yields null.
			if (!FormCache.TryGetValue(guid, out form))
			{
				var formDef = GetFormsManager().GetFormDefinition(guid);

				if (!string.IsNullOrEmpty(formDef))
				{
					form = new Form(formDef);
					FormCache.Add(guid, form);
				}
			}

			return form;
		}

		/// <summary>
		/// Lazy load a dedicated SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection instance for this object
		/// </summary>
		/// <returns>SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection using the servicePackageLabelDatabase connection string</returns>
		private SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection GetConnection()
		{
			if (_connection == null)
			{
				// The connection is opened once and reused by both the FormsManager and the
				// SmartObject client. When one was passed to the constructor, the connection
				// string is never used.
				SourceCode.Hosting.Client.BaseAPI.BaseAPI api = new SourceCode.Hosting.Client.BaseAPI.BaseAPI();
				api.CreateConnection();
				api.Connection.Open(_connectionString);
				_connection = api.Connection;
			}

			return _connection;
		}

		/// <summary>
		/// Lazy load a dedicated SourceCode.Forms.Management.FormsManager instance for this object. 
		/// </summary>
		/// <returns></returns>
		private SourceCode.Forms.Management.FormsManager GetFormsManager()
		{
			if (_wsManager == null)
			{
				_wsManager = new SourceCode.Forms.Management.FormsManager();
				// The manager is bound to the shared lazily opened connection. The first call of
				// any lazy property can therefore open a server connection.
				_wsManager.Connection = GetConnection();
			}

			return _wsManager;
		}


		/// <summary>
		/// Lazy load a dedicated SourceCode.SmartObjects.Client.SmartObjectClientServer instance for this object
		/// </summary>
		/// <returns>SourceCode.SmartObjects.Client.SmartObjectClientServer</returns>
		private SourceCode.SmartObjects.Client.SmartObjectClientServer GetSmartObjectClient()
		{
			if (_soClient == null)
			{
				_soClient = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
				_soClient.Connection = GetConnection();
			}

			return _soClient;
		}

		/// <summary>
		/// Returns an ControlTypeExplorer object from lazy loaded FormsManager
		/// </summary>
		/// <returns>ControlTypeExplorer</returns>
		private SourceCode.Forms.Management.ControlTypeExplorer GetControlTypeExplorer()
		{
			return GetFormsManager().GetControlTypes();
		}

		/// <summary>
		/// Generates Preview for bracket expressions
		/// </summary>
		/// <param name="e">expression</param>
		/// <returns>Preview for bracket expression</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GeneratePreviewForBracket(Expression e)
		{
			string displayText = string.Empty;
			var funcExpression = e as FunctionExpression;

			if (funcExpression == null)
			{
				return string.Empty;
			}

			displayText += "( ";

			var paramNo = 0;
			// Parameters are joined with ", " inside "( ... )". A null parameter still gets its
			// separator, so for example (a, null, b) renders "( a, , b )".
			foreach (var item in funcExpression.Parameters)
			{
				if (paramNo > 0)
				{
					displayText += ", ";
				}

				if (item != null)
				{
					displayText += GeneratePreview(item);
				}
				paramNo += 1;
			}

			displayText += " )";
			return displayText;
		}


		/// <summary>
		/// Generates Preview for functions
		/// </summary>
		/// <param name="e">expression</param>
		/// <returns>Preview for function</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GeneratePreviewForFunction(Expression e)
		{
			var displayText = string.Empty;
			var funcExpression = e as FunctionExpression;

			if (funcExpression == null)
			{
				return string.Empty;
			}


			// Brackets take effect when passed as a function named "Bracket". They are rendered as
			// a bare parenthesised list before the function table is consulted.
			if (funcExpression.Name == "Bracket")
			{
				//ESCC-495: as operator precedence, as of now brackets are considered functions
				return GeneratePreviewForBracket(e);
			}


			// An unknown function name is shown as the raw name and not as an unresolved marker.
			if (Functions == null || Functions[funcExpression.Name] == null)
			{
				return funcExpression.Name;
			}


			Function fun = Functions[funcExpression.Name];

			//number of parameters required for the operator without fixed parameters included
			var paramCount = fun.Parameters.Count;

			//number of parameters in expression
			var actualParamCount = funcExpression.Parameters.Count;

			var funcName = Functions[funcExpression.Name].DisplayName;

			// Operator-style functions are rendered infix. This needs at least two parameters, and
			// only the first two are shown. For example, with ShortName "=" it gives "a = b".
			if (fun.IsOperator)
			{
				if (!string.IsNullOrEmpty(Functions[funcExpression.Name].ShortName))
				{
					funcName = Functions[funcExpression.Name].ShortName;
				}
				var e1 = funcExpression.Parameters[0];
				var e2 = funcExpression.Parameters[1];
				displayText += GeneratePreview(e1) + " " + funcName + " " + GeneratePreview(e2);
			}
			else
			{
				displayText += funcName + "( ";

				var paramNo = 0;
				foreach (var item in funcExpression.Parameters)
				{
					if (paramNo > 0)
					{
						displayText += ", ";
					}

					if (item != null)
					{
						displayText += GeneratePreview(item);
					}
					paramNo += 1;
				}

				// When the expression has fewer parameters than the definition declares, each
				// missing slot is shown as the literal "Text". For example, a definition with 3
				// parameters and an expression with 1 gives "Name( x, Text, Text )". If there are
				// more actual parameters than declared, nothing is added.
				var paramsLeft = paramCount - actualParamCount;

				if (paramsLeft > 0)
				{
					for (var i = 0; i < paramsLeft; i++)
					{
						if (paramNo > 0)
						{
							displayText += ", ";
						}

						displayText += "Text";

						paramNo += 1;
					}
				}

				displayText += " )";
			}

			return displayText;
		}

		/// <summary>
		/// Generates Preview for operator expressions
		/// </summary>
		/// <param name="e">Expression</param>
		/// <returns>Preview for operator expression</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GeneratePreviewForOperator(Expression e)
		{
			var displayText = string.Empty;
			var opExpression = e as OperatorExpression;

			if (opExpression == null)
			{
				return string.Empty;
			}


			if (opExpression.Operator.ToString() == "Bracket")
			{
				//ESCC-495: as of now brackets are considered operator as of now so return from here
				return GeneratePreviewForBracket(e);
			}

			// Operator names come from the enum's ToString. An operator with no matching function
			// renders as empty, unlike the function path, which returns the name.
			if (Functions == null || Functions[opExpression.Operator.ToString()] == null)
			{
				return string.Empty;
			}

			var fun = Functions[opExpression.Operator.ToString()];

			// An operator with no operands renders as an empty string.
			if (opExpression.Operands.Count > 0)
			{
				if (fun.IsOperator)
				{
					var e1 = opExpression.Operands[0];
					var e2 = opExpression.Operands[1];

					var operatorDisplayName = fun.ShortName;
					if (string.IsNullOrEmpty(operatorDisplayName))
					{
						operatorDisplayName = fun.DisplayName;
					}

					displayText += GeneratePreview(e1) + " " + operatorDisplayName + " " + GeneratePreview(e2);
				}
				else
				{
					var funcName = fun.DisplayName;
					displayText += funcName + "( ";

					foreach (var item in opExpression.Operands)
					{
						// The separator is decided with IndexOf, which finds the first equal item.
						// If the same operand instance appears twice, the second copy gets no
						// preceding comma.
						if (opExpression.Operands.IndexOf(item) > 0)
						{
							displayText += ", ";
						}

						displayText += GeneratePreview(item);
					}

					displayText += " )";
				}
			}

			return displayText;
		}

		/// <summary>
		/// Generates Preview for value expressions
		/// </summary>
		/// <param name="e">Expression</param>
		/// <returns>Preview for value expression</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GeneratePreviewForValue(Expression e)
		{
			var displayText = string.Empty;
			var valExpression = e as ValueExpression;

			if (valExpression == null)
			{
				return string.Empty;
			}


			// Child items take precedence over Value. When Items is empty, Value must be non-null,
			// or ToString throws.
			if (valExpression.Items.Count > 0)
			{
				foreach (Expression valItem in valExpression.Items)
				{
					displayText += GeneratePreview(valItem);
				}
			}
			else
			{
				// The value is shown with its default ToString, so the format of dates and numbers
				// follows the current culture.
				displayText = valExpression.Value.ToString();
			}

			return displayText;
		}

		/// <summary>
		/// Generates Preview for property expressions
		/// </summary>
		/// <param name="e">Expression</param>
		/// <returns>Preview for property expression</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GeneratePreviewForProperty(Expression e)
		{
			var displayText = string.Empty;
			var propExpression = e as PropertyExpression;

			if (propExpression == null)
			{
				return string.Empty;
			}


			switch (propExpression.SourceType)
			{
				case PropertyExpressionSourceType.SystemVariable:
					displayText = !string.IsNullOrEmpty(propExpression.SourceName) ? GetSystemVariableTypeResourceText(propExpression.SourceName) : GetUnresolvedResourceText(propExpression.SourceType);
					break;

				case PropertyExpressionSourceType.ViewField:
				case PropertyExpressionSourceType.Control:
				case PropertyExpressionSourceType.ControlProperty:
				case PropertyExpressionSourceType.Expression:
				case PropertyExpressionSourceType.ObjectProperty:
				case PropertyExpressionSourceType.EnvironmentField:
				case PropertyExpressionSourceType.ViewParameter:
				case PropertyExpressionSourceType.FormParameter:

					// Invalid or Missing expressions currently resolve through the same display
					// name, then name, then unresolved order as valid ones.
					if (propExpression.Validation.Status == SourceCode.Framework.ValidationStatus.Invalid ||
						propExpression.Validation.Status == SourceCode.Framework.ValidationStatus.Missing)
					{
						if (!string.IsNullOrEmpty(propExpression.SourceDisplayName))
						{
							displayText = propExpression.SourceDisplayName;
						}
						else if (!string.IsNullOrEmpty(propExpression.SourceName))
						{
							displayText = propExpression.SourceName;
						}
						else
						{
							// The unresolved text is returned here without the square brackets
							// that the XML path adds. ObjectProperty has no case in
							// GetUnresolvedResourceText and so yields an empty string.
							displayText = GetUnresolvedResourceText(propExpression.SourceType);
						}
					}
					else if (!string.IsNullOrEmpty(propExpression.SourceDisplayName))
					{
						displayText = propExpression.SourceDisplayName;
					}
					else if (!string.IsNullOrEmpty(propExpression.SourceName))
					{
						displayText = propExpression.SourceName;
					}
					else
					{
						displayText = GetUnresolvedResourceText(propExpression.SourceType);
					}

					break;
			}

			return displayText;
		}

		/// <summary>
		/// Gets system vairable language Resource value
		/// </summary>
		/// <param name="systemVariableType"></param>
		/// <returns>system variable language Resource</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S131:\"switch\" statements should have \"default\" clauses", Justification = "Mitigated: Covered through integration tests")]
		private string GetSystemVariableTypeResourceText(string systemVariableType)
		{
			var resourceString = string.Empty;

			// Matching is case-insensitive through ToLower, which uses the current culture. An
			// unknown name gives the bracketed unresolved text. A null name throws.
			switch (systemVariableType.ToLower())
			{
				case "currentdate":
					resourceString = ExpressionHelperResources.SystemVariableCurrentDate;
					break;
				case "currentdateonly":
					resourceString = ExpressionHelperResources.SystemVariableCurrentDateOnly;
					break;
				case "currenttime":
					resourceString = ExpressionHelperResources.SystemVariableCurrentTime;
					break;
				case "currentuser":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUser;
					break;
				case "currentusername":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserName;
					break;
				case "currentuserfqn":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserFQN;
					break;
				case "currentuserdisplayname":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserDisplayName;
					break;
				case "currentuserdescription":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserDescription;
					break;
				case "currentuseremail":
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserEmail;
					break;
				case "currentusermanagerid":
					// The "currentusermanagerid" key is mapped to the manager FQN resource.
					resourceString = ExpressionHelperResources.SystemVariableCurrentUserManagerFQN;
					break;
				case "screenheight":
					resourceString = ExpressionHelperResources.SystemVariableScreenHeight;
					break;
				case "screenwidth":
					resourceString = ExpressionHelperResources.SystemVariableScreenWidth;
					break;
				case "browserplatform":
					resourceString = ExpressionHelperResources.SystemVariablePlatform;
					break;
				case "browseruseragent":
					resourceString = ExpressionHelperResources.SystemVariableUserAgent;
					break;
				case "browserculture":
					resourceString = ExpressionHelperResources.SystemVariableBrowserCulture;
					break;
				case "rendermode":
					resourceString = ExpressionHelperResources.SystemVariableRenderMode;
					break;
				case "currentworkflowactivityname":
					resourceString = ExpressionHelperResources.SystemVariableCurrentWorkflowActivity;
					break;
				case "currentworkflowactivitydisplayname":
					resourceString = ExpressionHelperResources.SystemVariableCurrentWorkflowActivityDisplayName;
					break;
				case "currentworkflowactionname":
					resourceString = ExpressionHelperResources.SystemVariableCurrentWorkflowActionName;
					break;
				default:
					resourceString = $"[{ExpressionHelperResources.UnresolvedObjectTextSystemVariableText}]";
					break;
			}

			return resourceString;
		}

		/// <summary>
		/// Gets unresolved language resource value based on expression source type
		/// </summary>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Mitigated: Covered through integration tests")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S134:Control flow statements \"if\", \"for\", \"while\", \"switch\" and \"try\" should not be nested too deeply", Justification = "Mitigated: Covered through integration tests")]
		private string GetUnresolvedResourceText(PropertyExpressionSourceType sourceType)
		{
			var resourceString = string.Empty;

			// Source types without a case, ObjectProperty among them, return an empty string.
			switch (sourceType)
			{
				case PropertyExpressionSourceType.Control:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextControlText;
					break;

				case PropertyExpressionSourceType.ControlProperty:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextControlPropertyText;
					break;

				case PropertyExpressionSourceType.Expression:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextExpressionText;
					break;

				case PropertyExpressionSourceType.EnvironmentField:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextEnvironmentFieldText;
					break;

				case PropertyExpressionSourceType.ViewField:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextViewFieldText;
					break;

				case PropertyExpressionSourceType.ViewParameter:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextViewParameterText;
					break;

				case PropertyExpressionSourceType.FormParameter:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextFormParameterText;
					break;

				case PropertyExpressionSourceType.SystemVariable:
					resourceString = ExpressionHelperResources.UnresolvedObjectTextSystemVariableText;
					break;
			}

			return resourceString;
		}

		#endregion
	}
}
