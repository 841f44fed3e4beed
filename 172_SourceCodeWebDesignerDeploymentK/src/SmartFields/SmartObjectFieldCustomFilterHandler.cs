/*
 * Translates a configured SmartObject field method between the web designer model and the workflow
 * design objects, in both directions. DeployInternal writes the filter type, a MethodFilter built
 * from the configured expressions, the list options and the input mappings onto a
 * SmartObjectFieldPart, and records shape view items and quick references alongside them.
 * LoadInternal rebuilds the model filter from the same part. It reads back the view items and the
 * quick-reference keys that deployment wrote, such as "inputMappings:<name>", "property" and
 * "orderedByProperty". Both directions therefore depend on the same key strings, and a part loads
 * fully only if it was deployed with its view data.
 */
#region Using Statements

using System;
using System.Linq;
using SmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectField;
using SmartObjectFieldMethod = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectFieldMethod;
using SmartObjectListOptions = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.SmartObjectListOptions;
using Collections = SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using ConfiguredRules = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;

#endregion Using Statements

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class SmartObjectFieldCustomFilterHandler : HandlerBase
    {
        #region Constructors

        public SmartObjectFieldCustomFilterHandler(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, SourceCode.Workflow.Design.ShapesView shapesView, SourceCode.Workflow.Design.ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        #endregion Constructors

        #region Deployment and Load methods

        /// <summary>
        /// Deploys a configured method filter onto field in a fixed order. The filter type goes on
        /// the smart-field view data, the expressions become field.Filter, the list options are
        /// applied, and then each input mapping becomes a named Input plus a quick reference. A
        /// missing or wrongly typed ShapeSmartFieldData throws before anything is written to field.
        /// </summary>
        public void DeployInternal(SmartObjectFieldMethod configuredModel, SourceCode.Workflow.Design.SmartObjectFieldPart field, SourceCode.Workflow.Design.ShapeViewItem viewData)
        {
            if (configuredModel == null) throw new ArgumentNullException("configuredModel");
            if (field == null) throw new ArgumentNullException("field");
            if (viewData == null) throw new ArgumentNullException("viewData");

            string filterType = configuredModel.filter.filterType;

            // Deployment needs the SmartObject-specific view data, because FilterType and the
            // input quick references are written to it.
            var ssViewData = viewData.ShapeSmartFieldData as SourceCode.Workflow.Design.ShapeSmartObjectSmartField;
            if (ssViewData == null) throw new ArgumentNullException("ShapeSmartFieldData");

            ssViewData.FilterType = filterType;

            field.Filter = CreateSmartObjectFilter(configuredModel.filter.configuredFilter.expressions);

            ApplyListOptions(configuredModel.filter.configuredListOptions, field, viewData);

            // Each mapping entry holds a property-mapper row: its token reference is resolved to a
            // SmartObject property and its value becomes the input expression.
            foreach (var item in configuredModel.filter.inputMappings)
            {
                var propertyMapperRow = item.Value;
                var tokenReference = propertyMapperRow?.tokenReference;

                // The resolved property's system name keys both the Input and the quick reference,
                // so two mappings to the same property replace one another in Inputs.
                var smartObjectProperty = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(Controller, tokenReference);

                var input = new SourceCode.Workflow.Design.Input()
                {
                    Name = smartObjectProperty.systemName,
                    DisplayName = smartObjectProperty.displayName,
                    Values = { CreateAuthoringModel<SourceCode.Workflow.Authoring.K2Field>(propertyMapperRow.value) },
                    Type = smartObjectProperty.type,
                    IsRequired = smartObjectProperty.isRequired,
                };

                if (!field.Properties.Inputs.ContainsKey(smartObjectProperty.systemName))
                {
                    field.Properties.Inputs.Add(smartObjectProperty.systemName, input);
                }
                else
                {
                    field.Properties.Inputs[smartObjectProperty.systemName] = input;
                }

                // Token Reference Deploy
                ssViewData.QuickReferenceCollection.Add(new SourceCode.Workflow.Design.ShapeItemString(string.Format("{0}:{1}", "inputMappings", smartObjectProperty.systemName), tokenReference));
            }
        }

        /// <summary>
        /// Rebuilds configuredModel.method.filter from a deployed part, replacing any filter
        /// already there. Unlike DeployInternal, it returns quietly and leaves the model untouched
        /// when the view data is not a ShapeSmartObjectSmartField.
        /// </summary>
        public void LoadInternal(SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart, SmartObjectField configuredModel, SourceCode.Workflow.Design.ShapeViewItem viewData)
        {
            if (fieldPart == null) throw new ArgumentNullException("fieldPart");
            if (configuredModel == null) throw new ArgumentNullException("configuredModel");
            if (viewData == null) throw new ArgumentNullException("viewData");

            var ssViewData = viewData?.ShapeSmartFieldData as SourceCode.Workflow.Design.ShapeSmartObjectSmartField;
            if (ssViewData == null)
                return;


            SmartObjectFieldMethod configModel = configuredModel.method;

            configModel.filter = new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectFieldMethodFilter
            {
                filterType = ssViewData.FilterType,
                configuredFilter = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredFilter()
                {
                    expressions = LoadFilters(fieldPart)
                },
                configuredListOptions = LoadListOptions(fieldPart, viewData)
            };

            // Only inputs with a matching quick reference are restored; an input added without one
            // is skipped. For an input named ID, the key looked up is "inputMappings:ID".
            foreach (string fieldName in fieldPart.Properties.Inputs.Keys)
            {
                string tokenKey = string.Format("{0}:{1}", "inputMappings", fieldName);

                SourceCode.Workflow.Design.ShapeItemString tokenReference = null;

                if (ssViewData.QuickReferenceCollection.TryGetValue(tokenKey, out tokenReference))
                {
                    var input = fieldPart.Properties.Inputs[fieldName];
                    var fieldValue = input?.Values?.FirstOrDefault();

                    // Only the first value of the input is read back, and an input with no values
                    // becomes an empty Expression rather than being dropped.
                    var rhExpression = fieldValue != null ? CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(fieldValue, ShapesView, ProcessView) : new WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();

                    var propertyMapperRow = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection
                    {
                        tokenReference = tokenReference.Value,
                        value = rhExpression
                    };

                    configModel.filter.inputMappings[fieldName] = propertyMapperRow;
                }
            }
        }
        #endregion

        #region Custom Filter Creation and Loading

        /// <summary>
        /// Turns the flat expression list into MethodFilter items in list order, so filter,
        /// operator, filter yields value, operator item, value. Each created item also gets a shape
        /// view item carrying the model internalId, which LoadFilters later uses to find it again.
        /// </summary>
        private SourceCode.Workflow.Design.Filters.MethodFilter CreateSmartObjectFilter(SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<ConfiguredRules.ConfiguredExpression> expressions)
        {
            var filter = new SourceCode.Workflow.Design.Filters.MethodFilter();

            foreach (var item in expressions)
            {
                if (item is ConfiguredRules.ConfiguredFilterExpression filterExpr)
                {
                    var filterValue = new SourceCode.Workflow.Design.Filters.FilterValue();

                    var property = filterExpr.property;

                    // A filter expression with a blank property adds nothing at all: no filter
                    // item and no view item.
                    if (!string.IsNullOrWhiteSpace(property))
                    {
                        // A reference string is resolved to the property's system name for the
                        // design part, while filterExpr.property itself stays unchanged for the
                        // view item below.
                        if (Helper.IsReferenceString(filterExpr.property))
                        {
                            property = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(Controller, filterExpr.property).systemName;
                        }

                        var part = new SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart()
                        {
                            Name = property
                        };
                        // The property type must name a PropertyType member, matched ignoring
                        // case; any other text aborts the whole deployment with an exception.
                        if (!Enum.TryParse(filterExpr.propertyType, true, out SourceCode.SmartObjects.Client.PropertyType propertyType))
                        {
                            throw new Exception(string.Format(SourceCode.WebDesigner.Deployment.K2Process.Properties.Resource.ex_PropertyType_Not_Found, propertyType));
                        }

                        part.Type = propertyType;
                        filterValue.Left = new SourceCode.Workflow.Authoring.K2Field(part);
                        filterValue.Operation = ConvertModelOperatorToFilterOperator(filterExpr.configuredOperator);
                        // The right-hand side is built from the model expression and wrapped in a
                        // fresh K2Field.
                        filterValue.Right = new SourceCode.Workflow.Authoring.K2Field(CreateAuthoringModel<SourceCode.Workflow.Authoring.K2Field>(filterExpr.rightExpression));

                        filter.Items.Add(filterValue);

                        //
                        // Add Shape View Item
                        //
                        var viewItem = ShapesView.AddShapeViewItem("FilterValueViewItem", filterValue, filterExpr.internalId);
                        // The unresolved property string is stored under "property" so that
                        // LoadFilters returns the reference exactly as configured, not the
                        // resolved system name.
                        viewItem?.QuickReferenceCollection.Add(new SourceCode.Workflow.Design.ShapeItemString(string.Format("{0}", "property"), filterExpr.property));
                    }
                }
                else if (item is ConfiguredRules.ConfiguredGroupOperator filterOperator)
                {
                    var filterBoolOperator = new SourceCode.Workflow.Design.Filters.FilterOperatorItem();

                    // Only And maps to And; None, Or and any unlisted value all become Or.
                    switch (filterOperator.expressionOperator)
                    {
                        case ConfiguredRules.ComplexOperator.And:
                            filterBoolOperator.Operator = SourceCode.Workflow.Design.Filters.FilterOperator.And;
                            break;
                        default:
                        case ConfiguredRules.ComplexOperator.None:
                        case ConfiguredRules.ComplexOperator.Or:
                            filterBoolOperator.Operator = SourceCode.Workflow.Design.Filters.FilterOperator.Or;
                            break;
                    }
                    filter.Items.Add(filterBoolOperator);
                    // The internalId is read through a cast to the Component base type rather than
                    // through filterOperator.
                    ShapesView.AddShapeViewItem("GroupValueViewItem", filterBoolOperator, (item as SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.Component).internalId);
                }
            }
            return filter;
        }

        /// <summary>
        /// Reverses CreateSmartObjectFilter, producing one model expression per FilterValue or
        /// FilterOperatorItem in item order and ignoring other item types. Every item is expected
        /// to have a view item, since its InternalId, and for values its "property" quick
        /// reference, are read without a null check.
        /// </summary>
        private SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<ConfiguredRules.ConfiguredExpression> LoadFilters(SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart)
        {
            SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<ConfiguredRules.ConfiguredExpression> expressions = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<ConfiguredRules.ConfiguredExpression>();

            foreach (var item in fieldPart.Filter?.Items)
            {
                var fv = item as SourceCode.Workflow.Design.Filters.FilterValue;
                // The view item is looked up by the design item itself, which is the object passed
                // to AddShapeViewItem during deployment.
                var viewItem = ShapesView.ItemData.GetViewItem<SourceCode.Workflow.Design.ShapeViewItem>(item);

                if (fv != null)
                {
                    // Only the first part of each side is read. The left must be a
                    // SmartObjectPropertyFieldPart or loading throws, and the right is converted
                    // back into a model Expression.
                    var filterSOProperty = fv.Left.Parts[0] as SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart;

                    if (filterSOProperty == null)
                    {
                        throw new Exception(string.Format(SourceCode.WebDesigner.Deployment.K2Process.Properties.Resource.CustomSmartObjectFilter_Property_Not_Found_Load));
                    }

                    var filterRHExpression = fv.Right.Parts[0];

                    var modelExpression = new ConfiguredRules.ConfiguredFilterExpression
                    {
                        internalId = viewItem.InternalId,
                        configuredOperator = ConvertFilterOperatorToModelOperator(fv.Operation),
                        directive = "k2-filter-expression",
                        propertyType = filterSOProperty.Type.ToString(),
                        rightExpression = CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(filterRHExpression, ShapesView, ProcessView),
                        property = viewItem.QuickReferenceCollection["property"].Value
                    };
                    expressions.Add(modelExpression);
                }
                else
                {
                    var fo = item as SourceCode.Workflow.Design.Filters.FilterOperatorItem;

                    if (fo != null)
                    {
                        // Or loads as Or and every other operator as And, so a None operator,
                        // which was deployed as Or, comes back as Or.
                        var modelOperator = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredGroupOperator
                        {
                            internalId = viewItem.InternalId,
                            directive = "k2-group-boolean-operator-expression",
                            configureForFilterControl = true,
                            expressionOperator = fo.Operator == SourceCode.Workflow.Design.Filters.FilterOperator.Or ? SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ComplexOperator.Or : ConfiguredRules.ComplexOperator.And
                        };
                        expressions.Add(modelOperator);
                    }
                }
            }

            return expressions;
        }
        #endregion

        #region List Options

        /// <summary>
        /// When list options are null the field is left unmarked and no "orderedByProperty" entry
        /// is written. LoadListOptions then finds neither and returns null.
        /// </summary>
        private void ApplyListOptions(SmartObjectListOptions listOptions, SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart, SourceCode.Workflow.Design.ShapeViewItem viewData)
        {
            if (listOptions == null)
                return;

            // The marker is set even when no other option is present, so LoadListOptions still
            // returns options for this part.
            fieldPart.IsListOptionsSet = true;

            if (listOptions.orderedBy)
            {
                if (!string.IsNullOrWhiteSpace(listOptions.direction))
                {
                    // Only "ascending", in any case, gives ASC. Any other non-blank text gives
                    // DESC, and a blank direction leaves OrderBy as it was.
                    fieldPart.OrderBy = string.Equals(listOptions.direction, "ascending", StringComparison.OrdinalIgnoreCase) ? SourceCode.SmartObjects.Client.OrderByDirection.ASC : SourceCode.SmartObjects.Client.OrderByDirection.DESC;
                }
                var orderedByProperty = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(Controller, listOptions.orderedByProperty);

                // The resolved system name may itself be a reference string, so resolution repeats
                // until it is a plain name or equals listOptions.orderedByProperty.
                while (Helper.IsReferenceString(orderedByProperty.systemName) && orderedByProperty.systemName!=listOptions.orderedByProperty)
                    orderedByProperty = Helper.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField>(Controller, orderedByProperty.systemName);

                fieldPart.OrderByPropertyName = orderedByProperty.systemName;
            }

            fieldPart.SingleItemOption = ConvertModelFilterOption(listOptions);

            if (fieldPart.SingleItemOption == SourceCode.Workflow.Design.SingleItemOption.Index)
            {
                // The index is stored as a value part; LoadListOptions reads it back by casting
                // Parts[0].Value to int.
                fieldPart.SingleItemIndex = new SourceCode.Workflow.Authoring.K2Field(new SourceCode.Workflow.Design.ValueTypePart(listOptions.index));
            }

            (viewData.ShapeSmartFieldData as SourceCode.Workflow.Design.ShapeSmartObjectSmartField).OrderedBy = listOptions.orderedBy;
            // This runs even when orderedBy is false and stores the configured reference string,
            // not the resolved system name, so loading returns the reference as configured.
            viewData.QuickReferenceCollection.Add(new SourceCode.Workflow.Design.ShapeItemString("orderedByProperty", listOptions.orderedByProperty));
        }

        /// <summary>
        /// Rebuilds list options from the part. Direction is always written as "ascending" or
        /// "descending", whatever was deployed, and orderedBy defaults to false when the view data
        /// never recorded it.
        /// </summary>
        private SmartObjectListOptions LoadListOptions(SourceCode.Workflow.Design.SmartObjectFieldPart fieldPart, SourceCode.Workflow.Design.ShapeViewItem viewData)
        {
            var ssViewData = viewData.ShapeSmartFieldData as SourceCode.Workflow.Design.ShapeSmartObjectSmartField;
            if (ssViewData == null) throw new ArgumentNullException("ShapeSmartFieldData");

            var opt = new SmartObjectListOptions()
            {
                direction = fieldPart.OrderBy == SourceCode.SmartObjects.Client.OrderByDirection.ASC ? "ascending" : "descending",
                filterOption = ConvertFilterOptionToModel(fieldPart.SingleItemOption),
                orderedBy = ssViewData.OrderedBy.GetValueOrDefault(false)
            };

            // The index is read only for the Index option, and only when its first part is
            // present.
            if (fieldPart.SingleItemOption == SourceCode.Workflow.Design.SingleItemOption.Index && fieldPart.SingleItemIndex.Parts[0] != null)
            {
                opt.index = (int)fieldPart.SingleItemIndex.Parts[0].Value;
            }

            SourceCode.Workflow.Design.ShapeItemString orderedByPropertyReference = null;
            // A stored "orderedByProperty" entry always yields options. Without one, options are
            // returned only if ApplyListOptions marked the part.
            if (viewData.QuickReferenceCollection.TryGetValue("orderedByProperty", out orderedByPropertyReference))
                opt.orderedByProperty = orderedByPropertyReference.Value;
            else if (!fieldPart.IsListOptionsSet)
                return null;

            return opt;
        }

        /// <summary>
        /// A null or unparseable option gives None (all items), because TryParse sets option to default on
        /// failure and None is then returned only if it is that default.
        /// </summary>
        private static SourceCode.Workflow.Design.SingleItemOption ConvertModelFilterOption(SmartObjectListOptions options)
        {
            var option = SourceCode.Workflow.Design.SingleItemOption.None;

            if (options?.filterOption == null)
                return option;

            Enum.TryParse(options.filterOption, true, out option);

            return option;
        }

        /// <summary>
        /// Writes the option name in lower case, so Index becomes "index", except None, which is
        /// written as "all".
        /// </summary>
        private static string ConvertFilterOptionToModel(SourceCode.Workflow.Design.SingleItemOption option)
        {
            var value = option.ToString().ToLowerInvariant();
            if (option == SourceCode.Workflow.Design.SingleItemOption.None)
                value = "all";

            return value;
        }
        #endregion 

        #region Operator Conversion
        /// <summary>
        /// Maps a model operator string to a FilterOperation. Null or empty gives Equals, and a
        /// member name in any case parses directly. Strings that fail to parse are matched against
        /// "equal" and "notequal"; any other unparseable string leaves op at the default value that
        /// TryParse assigns on failure.
        /// </summary>
        private static SourceCode.Workflow.Design.Filters.FilterOperation ConvertModelOperatorToFilterOperator(string modelOperator)
        {
            var op = SourceCode.Workflow.Design.Filters.FilterOperation.Equals;

            if (string.IsNullOrEmpty(modelOperator))
                return op;

            if (!Enum.TryParse(modelOperator, true, out op))
            {
                switch (modelOperator.ToLowerInvariant())
                {
                    case "equal":
                        op = SourceCode.Workflow.Design.Filters.FilterOperation.Equals;
                        break;

                    case "notequal":
                        op = SourceCode.Workflow.Design.Filters.FilterOperation.NotEquals;
                        break;
                }
            }

            return op;
        }

        private static string ConvertFilterOperatorToModelOperator(SourceCode.Workflow.Design.Filters.FilterOperation filterOperator)
        {
            // "equals" is replaced on every path, so an Equals filter is saved as "equals", which
            // ConvertModelOperatorToFilterOperator accepts.
            var op = "equals";

            // NotEquals is written as "notequal", the form matched by the fallback switch when
            // loading; every other operation is written as its lower-cased member name.
            if (filterOperator == SourceCode.Workflow.Design.Filters.FilterOperation.NotEquals)
            {
                op = "notequal";
            }
            else
            {
                op = Enum.GetName(typeof(SourceCode.Workflow.Design.Filters.FilterOperation), filterOperator).ToLowerInvariant();
            }

            return op;
        }
        #endregion 
    }
}
