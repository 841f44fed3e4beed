/*
 * Converts between a SmartObject filter stored as a workflow K2Field and a flat list of configured
 * filter expressions and group operators. Reading starts in LoadSmartObjectFilter. It flattens the
 * field into filter XML with BuildFilterXmlString, parses that XML with
 * FilterObjects.GetLogicalFilter, and walks the tree in LoadFilters, which emits property
 * expressions and And/Or operators in infix order. Value operands appear in the XML as GUIDs, and
 * _currentFieldPartData maps each GUID back to its field so that LoadPropertyExpression can
 * rebuild the right-hand expression. LoadSmartObjectFilter clears and fills that map before the
 * walk. Writing goes the other way in CreateSmartObjectFilter, which emits markup text parts that
 * SetFilterTextValueMetaData flags so a later read copies them verbatim.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
	#region Using Directives
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using SourceCode.Framework;
	using SourceCode.SmartObjects.Client.Filters;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.WebDesigner.Framework.ObjectModel.Core;
	using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
	using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
	using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
	using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
	using SourceCode.Workflow.Design.Shapes;
	using SourceCode.WebDesigner.Deployment.K2Process.Properties;
	
	#endregion Using Directives

	public partial class SmartObjectFilterHandler
	{
		/// <summary>
		/// Used to look up the view items that flag markup text parts as data fields, and passed
		/// along when right-hand expressions are rebuilt.
		/// </summary>
		private ShapesView _shapesView { get; set; }
		private HandlerBase _handler { get; set; }
		/// <summary>
		/// Set only by the four-argument constructor, as is _shapeEventItem;
		/// CreateSmartObjectFilter uses both when resolvePropertyReferences is true.
		/// </summary>
		private ComponentController _controller { get; set; }
		/// <summary>
		/// While this is null, LoadPropertyExpression skips the quick-reference lookup and keeps
		/// the property name as parsed.
		/// </summary>
		private ShapeEventItem _shapeEventItem { get; set; }

		/// <summary>
		/// Maps each GUID written into the filter XML to the field that holds that value, so a
		/// parsed value expression can be traced back to its field.
		/// </summary>
		internal Dictionary<Guid, K2Field> _currentFieldPartData;
		/// <summary>
		/// Maps filter node types to operator names. IsNull maps to equals because an is-null node
		/// is loaded as the equals comparison it wraps. LoadPropertyExpression also rejects any
		/// operator name not found among these values.
		/// </summary>
		internal static Dictionary<Type, string> _expressionOperatorLookup = new Dictionary<Type, string>()
		{
			{ typeof(Equals), "equals" },
			{ typeof(Not), "notEqual" },
			{ typeof(GreaterThan), "greaterThan" },
			{ typeof(LessThan), "lessThan" },
			{ typeof(StartsWith), "startsWith" },
			{ typeof(EndsWith), "endsWith" },
			{ typeof(Contains), "contains" },
			{ typeof(IsNull), "equals" },
		};
		/// <summary>
		/// And and Or nodes become group operators instead of property expressions.
		/// </summary>
		internal static Dictionary<Type, string> _logicalOperatorLookup = new Dictionary<Type, string>()
		{
			{ typeof(And), "and" },
			{ typeof(Or), "or" },
		};

		/// <summary>
		/// Caches the public properties of each filter type and is shared by all instances, so
		/// Left, Right and Predicate can be read by reflection without querying the type each time.
		/// </summary>
		private static Dictionary<Type, PropertyInfo[]> _filterPropertyCache = new Dictionary<Type, PropertyInfo[]>();

		/// <summary>
		/// Leaves the controller and shape event item unset, which fits reading a filter but not
		/// writing one with resolved property references.
		/// </summary>
		internal SmartObjectFilterHandler(HandlerBase handler, ShapesView view)
		{
			_handler = handler;
			_shapesView = view;
			_currentFieldPartData = new Dictionary<Guid, K2Field>();
		}

		internal SmartObjectFilterHandler(HandlerBase handler, ShapesView view, ComponentController controller, ShapeEventItem shapeEventItem)
		{
			_handler = handler;
			_shapesView = view;
			_controller = controller;
			_shapeEventItem = shapeEventItem;
			_currentFieldPartData = new Dictionary<Guid, K2Field>();
		}

		/// <summary>
		/// Returns an empty list for a null field or for a field that yields no XML text.
		/// </summary>
		internal VariantListCollection<ConfiguredExpression> LoadSmartObjectFilter(K2Field field)
		{
			VariantListCollection<ConfiguredExpression> expressions = new VariantListCollection<ConfiguredExpression>();

			if (field != null)
			{
				StringBuilder xmlStringBuilder = new StringBuilder();
				// Cleared first so that GUIDs from an earlier field cannot match values of this
				// one.
				_currentFieldPartData.Clear();
				BuildFilterXmlString(field, xmlStringBuilder, _currentFieldPartData);
				if (xmlStringBuilder.Length > 0)
				{
					// Parses the flattened XML into a filter tree, whose root LoadFilters then
					// walks.
					LogicalFilter filter = FilterObjects.GetLogicalFilter(xmlStringBuilder.ToString());
					LoadFilters(filter, expressions);
				}
			}

			return expressions;
		}

		internal void BuildFilterXmlString(K2Field k2Field, StringBuilder xmlStringBuilder, Dictionary<Guid, K2Field> fieldPartData)
		{
			if (k2Field == null)
			{
				throw new ArgumentNullException("k2Field");
			}

			if (xmlStringBuilder == null)
			{
				throw new ArgumentNullException("xmlStringBuilder");
			}

			if (fieldPartData == null)
			{
				throw new ArgumentNullException("fieldPartData");
			}

			// Walks the parts in order so markup and values join in the sequence they were added.
			// Data-flagged text is appended verbatim, and nested fields and decorator children are
			// flattened recursively. Any other part contributes the GUID of its container. For
			// example, an equals start tag, then a decorator whose child field holds a value part,
			// then the end tags give the markup with that value part's container GUID between the
			// tags.
			foreach (K2FieldPart part in k2Field.Parts)
			{
				bool processValueTypePart = true;

				ValueTypePart valueTypePart = part as ValueTypePart;
				if (valueTypePart != null)
				{
					ShapeViewItem shapeViewItem = _shapesView.ItemData.GetViewItem<ShapeViewItem>(valueTypePart);
					if (shapeViewItem != null && shapeViewItem.ShapeSmartFieldData.SmartFieldType == SmartFieldTypes.DataSmartField)
					{
						xmlStringBuilder.Append(valueTypePart.Text);
						processValueTypePart = false;
					}
				}

				K2Field nestedField = part as K2Field;
				if (nestedField != null)
				{
					BuildFilterXmlString(nestedField, xmlStringBuilder, fieldPartData);
					processValueTypePart = false;
				}

				DecoratorPart decoratorPart = part as DecoratorPart;
				if (decoratorPart != null)
				{
					BuildFilterXmlString(decoratorPart.DecoratorChildPart as K2Field, xmlStringBuilder, fieldPartData);
					processValueTypePart = false;
				}

				// Checking the dictionary first writes each container's GUID only once, so a value
				// expression holds a single GUID that Guid.TryParse in LoadPropertyExpression can
				// read.
				if (processValueTypePart && !fieldPartData.ContainsKey(part.Container.Guid))
				{
					fieldPartData.Add(part.Container.Guid, part.Container as K2Field);
					xmlStringBuilder.Append(part.Container.Guid.ToString());
				}
			}
		}

		internal Filter GetCachedPropertyInfoValue(Filter filter, string propertyName)
		{
			PropertyInfo[] propertyInfo = null;
			Type type = filter.GetType();

			// On the first lookup of a type its properties are cached; the second TryGetValue then
			// reads the cached array for new and known types alike.
			if (!_filterPropertyCache.TryGetValue(type, out propertyInfo))
			{
				PropertyInfo[] typeProperties = filter.GetType().GetProperties();
				_filterPropertyCache.Add(type, typeProperties);
			}

			_filterPropertyCache.TryGetValue(type, out propertyInfo);

			PropertyInfo leftProperty = propertyInfo.FirstOrDefault(p => p.Name.Equals(propertyName));
			// Yields null when the type has no property of that name, so callers test for null.
			return (Filter)leftProperty?.GetValue(filter);
		}

		/// <summary>
		/// Walks the parsed tree depth first and appends to expressions in infix order: left
		/// subtree, group operator, right subtree. Each item's internalId is its 1-based position,
		/// taken from the list count just before it is added. For (a and b) or c, the list is a,
		/// and, b, or, c with ids 1 to 5.
		/// </summary>
		internal void LoadFilters(Filter filter, VariantListCollection<ConfiguredExpression> expressions)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			if (expressions == null)
			{
				throw new ArgumentNullException("expressions");
			}

			// If this is a negated Equals predicate (ex: <not><predicate><equals>...</equals></predicate></not>), get a handle to the Equals predicate.
			Filter left = GetCachedPropertyInfoValue(filter, "Left");
			// Read generically here; the Not and IsNull cases below replace both operands.
			Filter right = GetCachedPropertyInfoValue(filter, "Right");

			// A Not wrapping Equals takes the operands of the inner Equals, while the Not type
			// itself still selects the notEqual operator below.
			Equals equalsPredicate = HandleNotEqualsPredicate(filter);
			if (equalsPredicate != null)
			{
				left = equalsPredicate.Left;
				right = equalsPredicate.Right;
			}

			// Handle IsNull predicate
			Equals isNullWithScriptPredicate = HandleIsNullPredicate(filter);
			if (isNullWithScriptPredicate != null)
			{
				left = isNullWithScriptPredicate.Left;
				right = isNullWithScriptPredicate.Right;
			}

			// Create a property expression.
			if (isNullWithScriptPredicate != null)
			{
				// An IsNull wrapping Equals becomes a single expression with the equals operator
				// and skips the operand checks of the other branch.
				ConfiguredFilterExpression expression = LoadPropertyExpression(LoadOperator(filter, _expressionOperatorLookup), left, right);
				if (expression != null)
				{
					expression.internalId = expressions.Count + 1;
					expressions.Add(expression);
				}
			}
			else
			{
				// Reached for And, Or and plain comparisons, where both operands must exist.
				if (left == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.SmartObjectFilter_PropertyNotFound, "Left"));
				}

				if (right == null && isNullWithScriptPredicate == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.SmartObjectFilter_PropertyNotFound, "Right"));
				}

				// A blank result means the node is neither And nor Or, so it is handled as a
				// comparison.
				string configuredLogicalOperator = LoadOperator(filter, _logicalOperatorLookup);
				if (!string.IsNullOrWhiteSpace(configuredLogicalOperator))
				{
					// This left, operator, right order is the one CreateSmartObjectFilter expects
					// when it rebuilds the markup.
					LoadFilters(left, expressions);
					ConfiguredGroupOperator configuredLogicalOperatorExpression = LoadConfiguredGroupOperator(configuredLogicalOperator);
					configuredLogicalOperatorExpression.internalId = expressions.Count + 1;
					expressions.Add(configuredLogicalOperatorExpression);
					LoadFilters(right, expressions);
				}
				else
				{
					// Node types found in neither lookup add nothing to the list.
					string configuredExpressionOperator = LoadOperator(filter, _expressionOperatorLookup);
					if (!string.IsNullOrWhiteSpace(configuredExpressionOperator))
					{
						ConfiguredFilterExpression expression = LoadPropertyExpression(configuredExpressionOperator, left, right);
						if (expression != null)
						{
							expression.internalId = expressions.Count + 1;
							expressions.Add(expression);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the inner Equals only for a Not. Any other filter, or a Not that wraps a
		/// different predicate, returns null. A Not without a predicate throws.
		/// </summary>
		internal Equals HandleNotEqualsPredicate(Filter filter)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}
			
			Equals equalsPredicate = null;
			if (filter is Not)
			{
				Filter notPredicate = GetCachedPropertyInfoValue(filter, "Predicate");
				if (notPredicate == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.SmartObjectFilter_PropertyNotFound, "Predicate"));
				}

				equalsPredicate = notPredicate as Equals;
			}

			return equalsPredicate;
		}

		internal Equals HandleIsNullPredicate(Filter filter)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			// An is-null predicate holds the equals comparison it was built from.
			IsNull isNullPredicate = filter as IsNull;
			return isNullPredicate == null ? null : isNullPredicate.Filter as Equals;
		}

		/// <summary>
		/// Returns null when the filter's runtime type is not a key of the lookup; the match is on
		/// the exact type.
		/// </summary>
		internal string LoadOperator(Filter filter, Dictionary<Type, string> targetLookup)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}
			if (targetLookup == null)
			{
				throw new ArgumentNullException("targetLookup");
			}

			// Find the operator.
			string configuredOperator = null;
			targetLookup.TryGetValue(filter.GetType(), out configuredOperator);

			return configuredOperator;
		}

		/// <summary>
		/// Builds one filter expression, or returns null when the left operand is not a named
		/// property expression. The right-hand value is set only when it parses as a GUID present
		/// in _currentFieldPartData, so this relies on LoadSmartObjectFilter having filled that
		/// map.
		/// </summary>
		internal ConfiguredFilterExpression LoadPropertyExpression(string configuredOperator, Filter left, Filter right)
		{
			if (string.IsNullOrWhiteSpace(configuredOperator))
			{
				throw new ArgumentNullException("configuredOperator");
			}

			if (!_expressionOperatorLookup.Any(x => x.Value.Equals(configuredOperator)))
			{
				throw new InvalidOperationException(Resource.SmartObjectFilter_Invalid_ExpressionOperator);
			}

			if (left == null)
			{
				throw new ArgumentNullException("left");
			}

			if (right == null)
			{
				throw new ArgumentNullException("right");
			}

			// Load the left property.
			PropertyExpression propertyExpression = left as PropertyExpression;
			if (propertyExpression != null && !string.IsNullOrWhiteSpace(propertyExpression.Name))
			{
				ConfiguredFilterExpression filterExpression = new ConfiguredFilterExpression();
				filterExpression.configuredOperator = configuredOperator;
				string propertyName = propertyExpression.Name;
				// Reverses the mapping that CreateSmartObjectFilter records when it resolves a
				// property reference: the key carries the system name, and the value is the
				// property as configured.
				string quickReferenceName = "Filter_" + propertyName + "_QP";
				if (_shapeEventItem != null && _shapeEventItem.QuickReferenceCollection.Contains(quickReferenceName))
				{
					propertyName = _shapeEventItem.QuickReferenceCollection[quickReferenceName].Value;
				}
				filterExpression.property = propertyName;

				filterExpression.propertyType = propertyExpression.Type.ToString();
				filterExpression.directive = "k2-filter-expression";

				// Load the expression.
				ValueExpression valueExpression = right as ValueExpression;
				// Values are expected to be field GUIDs written by BuildFilterXmlString; anything
				// else leaves rightExpression unset.
				if (valueExpression != null && valueExpression.Value != null && Guid.TryParse(valueExpression.Value.ToString(), out Guid valueExpReference))
				{
					K2Field internalField = null;
					if (_currentFieldPartData.TryGetValue(valueExpReference, out internalField))
					{
						filterExpression.rightExpression = _handler.CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(internalField, _shapesView, null);
					}
				}

				return filterExpression;
			}

			return null;
		}

		/// <summary>
		/// Parses the operator text into ComplexOperator without regard to case, so "or" from
		/// _logicalOperatorLookup becomes ComplexOperator.Or; text that does not parse throws.
		/// </summary>
		internal ConfiguredGroupOperator LoadConfiguredGroupOperator(string complexOperator)
		{
			if (string.IsNullOrWhiteSpace(complexOperator))
			{
				throw new ArgumentNullException("complexOperator");
			}

			// Create the expression.
			ConfiguredGroupOperator configuredGroupOperator = new ConfiguredGroupOperator();
			
			ComplexOperator operatorEnum = ComplexOperator.And;
			if (!Enum.TryParse<ComplexOperator>(complexOperator, true, out operatorEnum))
			{
				throw new InvalidOperationException(Resource.SmartObjectFilter_Invalid_ComplexOperator);
			} 

			configuredGroupOperator.expressionOperator = operatorEnum;
			configuredGroupOperator.directive = "k2-group-boolean-operator-expression";
			configuredGroupOperator.configureForFilterControl = true;

			return configuredGroupOperator;
		}

		/// <summary>
		/// Rebuilds filter markup from the flat infix list that LoadFilters produces. A group
		/// operator wraps the filter built so far as
		/// &lt;op&gt;&lt;left&gt;...&lt;/left&gt;&lt;right&gt;. The next filter expression or
		/// sub-group closes that wrapper. So a, and, b gives
		/// &lt;And&gt;&lt;left&gt;a&lt;/left&gt;&lt;right&gt;b&lt;/right&gt;&lt;/And&gt;, and
		/// longer chains nest to the left. Markup text parts are tagged as data fields so
		/// BuildFilterXmlString copies them verbatim when reading back.
		/// </summary>
		public K2Field CreateSmartObjectFilter(VariantListCollection<ConfiguredExpression> expressions, K2Field smartObjectFilter = null, bool resolvePropertyReferences = false)
		{
			if (expressions == null)
			{
				throw new ArgumentNullException("expressions");
			}

			// A field passed in acts as the seed. It becomes the left operand if the list opens
			// with a group operator, and it is replaced once the first filter expression is built.
			smartObjectFilter = (smartObjectFilter == null) ? new SourceCode.Workflow.Authoring.K2Field() : smartObjectFilter;
			SourceCode.Workflow.Authoring.K2Field decoratedField = null;
			SourceCode.Workflow.Authoring.K2Field booleanField = null;
			ConfiguredGroupOperator configuredGroupOperator = null;

			foreach (ConfiguredExpression expression in expressions)
			{
				if (expression is ConfiguredFilterExpression)
				{
					decoratedField = new K2Field();
					var cfe = expression as ConfiguredFilterExpression;

					// Not-equal is written as equals wrapped in not and predicate. LoadFilters
					// recognises that shape through HandleNotEqualsPredicate and maps the Not type
					// back to notEqual.
					if (cfe.configuredOperator.ToLowerInvariant().Equals("notequal"))
					{
						var property = cfe.property;
						// Puts the resolved system name into the markup and records a quick
						// reference from it to the configured property, which
						// LoadPropertyExpression uses on read to restore the original.
						if (resolvePropertyReferences)
						{
							var reference = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(_controller, property);
							if (reference != null)
							{
								property = reference.systemName;
								_shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("Filter_" + property + "_QP", cfe.property));
							}
						}
						ValueTypePart valueExpressionStartTagPart = new ValueTypePart(string.Format("<not><predicate><{0}><left><propertyexp name='{1}' sotype='{2}'/></left><right><valueexp sotype='{3}'>", "equals", property, cfe.propertyType, cfe.propertyType));
						decoratedField.Parts.Add(valueExpressionStartTagPart);
						SetFilterTextValueMetaData(valueExpressionStartTagPart, _handler.ShapesView);

						// The value is a decorator whose child field is built from the right
						// expression and resolved as text inside valueexp. On read, the GUID of
						// the field holding that value takes its place.
						var decoratedExpression = new DecoratorPart();
						decoratedExpression.DecoratorChildPart = (K2FieldPart)_handler.CreateAuthoringModel<K2Field>(cfe.rightExpression);
						decoratedExpression.DecoratorPartFormatOption = DecoratorPartFormatOptions.ResolveSmartFieldAsText;
						decoratedExpression.DecoratorPartOption = DecoratorPartOptions.FormatOptions;
						decoratedField.Parts.Add(decoratedExpression);

						valueExpressionStartTagPart = new ValueTypePart($@"</valueexp></right></{"equals"}></predicate></not>");
						decoratedField.Parts.Add(valueExpressionStartTagPart);
						SetFilterTextValueMetaData(valueExpressionStartTagPart, _handler.ShapesView);
					}
					else
					{
						var property = cfe.property;
						if (resolvePropertyReferences)
						{
							var reference = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(_controller, property);
							if (reference != null)
							{
								property = reference.systemName;
								_shapeEventItem.QuickReferenceCollection.Add(new ShapeItemString("Filter_" + property + "_QP", cfe.property));
							}
						}

						// Other operators use their lowercased name as the tag, so greaterThan is
						// written as a greaterthan element.
						ValueTypePart valueExpressionStartTagPart = new ValueTypePart(string.Format("<{0}><left><propertyexp name='{1}' sotype='{2}'/></left><right><valueexp sotype='{3}'>", cfe.configuredOperator.ToLowerInvariant(), property, cfe.propertyType, cfe.propertyType));
						decoratedField.Parts.Add(valueExpressionStartTagPart);
						SetFilterTextValueMetaData(valueExpressionStartTagPart, _handler.ShapesView);

						var decoratedExpression = new DecoratorPart();
						decoratedExpression.DecoratorChildPart = (K2FieldPart)_handler.CreateAuthoringModel<K2Field>(cfe.rightExpression);
						decoratedExpression.DecoratorPartFormatOption = DecoratorPartFormatOptions.ResolveSmartFieldAsText;
						decoratedExpression.DecoratorPartOption = DecoratorPartOptions.FormatOptions;
						decoratedField.Parts.Add(decoratedExpression);

						valueExpressionStartTagPart = new ValueTypePart($@"</valueexp></right></{cfe.configuredOperator.ToLowerInvariant()}>");
						decoratedField.Parts.Add(valueExpressionStartTagPart);
						SetFilterTextValueMetaData(valueExpressionStartTagPart, _handler.ShapesView);
					}

					// A pending group operator takes this expression as its right operand and is
					// closed; with no pending operator, this expression replaces the filter built
					// so far.
					if (booleanField != null)
					{
						smartObjectFilter = CloseGroupOperator(booleanField, decoratedField, configuredGroupOperator);
						booleanField = null;
					}
					else
					{
						smartObjectFilter = decoratedField;
					}
				}
				else if (expression is ConfiguredGroupOperator)
				{
					configuredGroupOperator = expression as ConfiguredGroupOperator;
					booleanField = new K2Field();

					// Opens the operator tag, named after the enum value such as And, and nests
					// the filter built so far as its left operand. The right side stays open until
					// the next expression or sub-group.
					ValueTypePart operatorStartvaluetTypePart = new ValueTypePart($@"<{configuredGroupOperator.expressionOperator.ToString()}><left>");
					booleanField.Parts.Add(operatorStartvaluetTypePart);
					SetFilterTextValueMetaData(operatorStartvaluetTypePart, _handler.ShapesView);

					booleanField.Parts.Add(smartObjectFilter);

					operatorStartvaluetTypePart = new ValueTypePart("</left><right>");
					booleanField.Parts.Add(operatorStartvaluetTypePart);
					SetFilterTextValueMetaData(operatorStartvaluetTypePart, _handler.ShapesView);
				}
				else if (expression is ConfiguredComplexLogicalGroupExpression)
				{
					// An operator left open before the group takes the sub-group as its right
					// operand and is closed after it.
					var groupExpressions = (expression as ConfiguredComplexLogicalGroupExpression).expressions;
					if (booleanField != null)
					{
						smartObjectFilter = CloseGroupOperator(booleanField, CreateSmartObjectFilter(groupExpressions, null, resolvePropertyReferences), configuredGroupOperator);
						booleanField = null;
					}
					else
					{
						// With no pending operator, the filter built so far is passed in as the
						// seed. A sub-group that opens with an operator nests it on the left;
						// otherwise the sub-group's result replaces it.
						smartObjectFilter = CreateSmartObjectFilter(groupExpressions, smartObjectFilter, resolvePropertyReferences);
					}
				}
			}

			return smartObjectFilter;
		}

		/// <summary>
		/// Appends the right operand and the closing tags, and returns the same operator field,
		/// which becomes the new root of the filter.
		/// </summary>
		private K2Field CloseGroupOperator(K2Field booleanField, K2Field rightOperand, ConfiguredGroupOperator configuredGroupOperator)
		{
			booleanField.Parts.Add(rightOperand);
			ValueTypePart operatorEndValueTypePart = new ValueTypePart($@"</right></{configuredGroupOperator.expressionOperator.ToString()}>");
			booleanField.Parts.Add(operatorEndValueTypePart);
			SetFilterTextValueMetaData(operatorEndValueTypePart, _handler.ShapesView);
			return booleanField;
		}

		/// <summary>
		/// Registers a view item for the part and flags it as a data smart field, which is the test
		/// BuildFilterXmlString uses to copy text verbatim. If no view item comes back, the part
		/// stays unflagged, and a later read writes its container's GUID instead of its text.
		/// </summary>
		public void SetFilterTextValueMetaData(ValueTypePart part, ShapesView shapesView)
		{
			var view = shapesView.AddShapeViewItem("SmartWizardSmartObjectFilterXmlString", part);
			if (view != null)
			{
				view.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.DataSmartField;
			}
		}
	}
}
