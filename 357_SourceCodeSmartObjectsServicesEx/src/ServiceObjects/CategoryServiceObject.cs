/*
 * Exposes the mailbox's master category list as a service object with Name and ColorHex properties
 * and two read methods, Load and List. DescribeSchema registers that schema, and Execute takes the
 * table from the base class and fills it according to the executing method. Both methods fetch the
 * full list from the Graph client or the Exchange client, depending on the settings flag, and add
 * rows through one helper. List can narrow the rows with an XML filter, which AddExpression turns
 * recursively into a LINQ expression tree joined by PredicateBuilder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.Exchange.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal class CategoryServiceObject : ExchangeServiceObject<CategoryServiceObject.CategoryMethod>
    {
        #region Constructors

        public CategoryServiceObject(ExchangeServiceSettings serviceSettings) : base(serviceSettings) { }

        #endregion


        /// <summary>
        /// Describes one service object with two text properties and two methods; each method
        /// returns both properties, and Load also takes the name as its input.
        /// </summary>
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            var so = SoFactory.CreateServiceObject(
                    Constants.ServiceProps.ServiceObjectCategory,
                    CommonNameOf.ServiceObjectCategory,
                    true)
                .AddProperty(Constants.ServiceProps.PropName, CommonNameOf.PropName, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropColorHex, CommonNameOf.PropColorHex, SoType.Text);

            so.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(CategoryServiceObject).FullName);

            var loadMethod = SoFactory.CreateMethod(CategoryMethod.Load, CommonNameOf.MethodLoad, MethodType.Read);
            so.Methods.Create(loadMethod);

            loadMethod.AddInput(Constants.ServiceProps.PropName, true)
                .AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropColorHex);

            var listMethod = SoFactory.CreateMethod(CategoryMethod.List, CommonNameOf.MethodList, MethodType.List);
            so.Methods.Create(listMethod);

            listMethod.AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropColorHex);

            serviceInstance.ServiceObjects.Create(so);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            var resultTable = base.Execute(serviceObject);

            // Any other method value matches no case, and the table is returned as the base call
            // produced it.
            switch (ExecutingMethod)
            {
                case CategoryMethod.Load:
                    LoadCategory(resultTable);
                    break;

                case CategoryMethod.List:
                    ListCategories(resultTable);
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Builds the rows for List. A missing or empty category list is an error rather than an
        /// empty result, but a filter that matches nothing gives an empty table.
        /// </summary>
        private void ListCategories(DataTable resultTable)
        {
            // The filter is read from the first method of the executing service object.
            var listFilter = ExecutingServiceObject.Methods[0].Filter;
            List<CategoryItem> listOfCategories = null;
            if (ServiceSettings.IsMSGraph)
            {
                listOfCategories = MSGraphClient.GetMasterCategoryList();
            }
            else
            {
                listOfCategories = ExchangeClient.GetMasterCategoryList();
            }

            if (listOfCategories == null || listOfCategories.Count() < 1)
                throw new BrokerException(ExceptionMessage.CategoriesNotFound);

            if (!string.IsNullOrWhiteSpace(listFilter))
            {
                // AsQueryable over an in-memory list compiles the expression tree and runs it per
                // item, so the reflection inside the predicate runs here, once per category.
                var categoriesWithFilter = listOfCategories.AsQueryable().Where(BuildFilterPredicate(listFilter));
                foreach (var category in categoriesWithFilter)
                {
                    AddCategoryItemRow(resultTable, category);
                }

            }
            else
            {
                foreach (var category in listOfCategories)
                {
                    AddCategoryItemRow(resultTable, category);
                }
            }

        }

        /// <summary>
        /// Returns at most one row: the first category whose name matches the input
        /// case-insensitively, so input "red" matches "Red". If nothing matches, FirstOrDefault
        /// yields null and the table stays empty with no error; only a missing or empty list
        /// throws.
        /// </summary>
        private void LoadCategory(DataTable resultTable)
        {
            var filterItemName = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropName, true);

            List<CategoryItem> listOfCategories = null;
            if (ServiceSettings.IsMSGraph)
            {
                listOfCategories = MSGraphClient.GetMasterCategoryList();
            }
            else
            {
                listOfCategories = ExchangeClient.GetMasterCategoryList();
            }
            if (listOfCategories != null && listOfCategories.Count > 0)
            {
                var category = listOfCategories.FirstOrDefault(x => x.Name.Equals(filterItemName, StringComparison.OrdinalIgnoreCase));
                AddCategoryItemRow(resultTable, category);
            }
            else
            {
                throw new BrokerException(ExceptionMessage.CategoriesNotFound);
            }

        }

        /// <summary>
        /// Null items are skipped, which is how Load ends with an empty table when no name matches.
        /// The colour is written as the string GetHex returns.
        /// </summary>
        private void AddCategoryItemRow(DataTable resultTable, CategoryItem categoryItem)
        {
            if (categoryItem != null)
            {
                var row = resultTable.NewRow();

                row.SetValue(Constants.ServiceProps.PropName, categoryItem.Name);
                row.SetValue(Constants.ServiceProps.PropColorHex, categoryItem.Color.GetHex());

                resultTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Expects XML whose root element holds the filter tree as its first child; that child
        /// becomes the top of the predicate.
        /// </summary>
        private Expression<Func<CategoryItem, bool>> BuildFilterPredicate(string filter)
        {
            var xmlDoc = filter.CreateXmlDocument(false);
            var filterParentNode = xmlDoc.DocumentElement;
            var filterNode = filterParentNode.FirstChild;
            return AddExpression(filterNode);
        }

        /// <summary>
        /// Walks the filter XML recursively. Binary nodes carry left and right children: left wraps
        /// a propertyexp whose name attribute names a CategoryItem property, and right wraps a
        /// valueexp whose text is the value. The not flag is pushed down rather than wrapped around
        /// results, so each leaf builds its own negated test.
        /// </summary>
        private Expression<Func<CategoryItem, bool>> AddExpression(XmlNode node, bool not = false)
        {
            switch (node.Name)
            {
                case "not":
                    // "not" wraps its operand in a "predicate" element. The first child of that
                    // element is evaluated with negation flipped, so a "not" inside a negated
                    // and/or turns back into the plain comparison.
                    return AddExpression(node["predicate"].FirstChild, !not);

                case "left":
                case "right":
                    return AddExpression(node.FirstChild, not);

                // By De Morgan's law, not (a and b) becomes (not a) or (not b), so both children
                // are built negated and joined with Or.
                case "and":
                    return not ? AddExpression(node["left"], true).Or(AddExpression(node["right"], true)) : AddExpression(node["left"]).And(AddExpression(node["right"]));

                // Likewise, not (a or b) becomes (not a) and (not b).
                case "or":
                    return not ? AddExpression(node["left"], true).And(AddExpression(node["right"], true)) : AddExpression(node["left"]).Or(AddExpression(node["right"]));

                // Leaf comparisons read the named property by reflection on each item, call
                // ToString on it and compare it with the literal case-sensitively; for example,
                // Name startswith "Bl" matches "Blue" but not "blue".
                case "startswith":
                    var startswithPropertyname = GetPropertyFromExpressionNode(node["left"]);
                    var startswithValue = GetValueFromExpressionNode(node["right"]);

                    if (not)
                    {
                        return p => !p.GetType().GetProperty(startswithPropertyname).GetValue(p, null).ToString().StartsWith(startswithValue);
                    }

                    return p => p.GetType().GetProperty(startswithPropertyname).GetValue(p, null).ToString().StartsWith(startswithValue);

                case "equals":
                    var equalsPropertyname = GetPropertyFromExpressionNode(node["left"]);
                    var equalsValue = GetValueFromExpressionNode(node["right"]);

                    if (not)
                    {
                        return p => !p.GetType().GetProperty(equalsPropertyname).GetValue(p, null).ToString().Equals(equalsValue);
                    }

                    return p => p.GetType().GetProperty(equalsPropertyname).GetValue(p, null).ToString().Equals(equalsValue);

                case "endswith":
                    var endswithPropertyname = GetPropertyFromExpressionNode(node["left"]);
                    var endswithValue = GetValueFromExpressionNode(node["right"]);

                    if (not)
                    {
                        return p => !p.GetType().GetProperty(endswithPropertyname).GetValue(p, null).ToString().EndsWith(endswithValue);
                    }

                    return p => p.GetType().GetProperty(endswithPropertyname).GetValue(p, null).ToString().EndsWith(endswithValue);

                case "contains":
                    var containsPropertyName = GetPropertyFromExpressionNode(node["left"]);
                    var containsValue = GetValueFromExpressionNode(node["right"]);

                    if (not)
                    {
                        return p => !p.GetType().GetProperty(containsPropertyName).GetValue(p, null).ToString().Contains(containsValue);
                    }

                    return p => p.GetType().GetProperty(containsPropertyName).GetValue(p, null).ToString().Contains(containsValue);

                // Tests the raw property value against null without calling ToString; negation
                // flips the test to not null.
                case "isnull":
                    var isnullPropertyName = GetPropertyFromExpressionNode(node["left"]);

                    if (not)
                    {
                        return p => p.GetType().GetProperty(isnullPropertyName).GetValue(p, null) != null;
                    }

                    return p => p.GetType().GetProperty(isnullPropertyName).GetValue(p, null) == null;

                // Any other element name, including a comparison not listed here, ends the call
                // with an unsupported filter error.
                default:
                    throw new BrokerException(String.Format(ExceptionMessage.UnsupportedFilterType, node.Name));
            }
        }

        /// <summary>
        /// Takes the name attribute of the propertyexp child of the given left or right node.
        /// </summary>
        private string GetPropertyFromExpressionNode(XmlNode node)
        {
            return node["propertyexp"].Attributes["name"].Value.ToString();
        }

        private string GetValueFromExpressionNode(XmlNode node)
        {
            return node["valueexp"].InnerText;
        }

        /// <summary>
        /// These values serve both as method names in DescribeSchema and as the cases Execute
        /// dispatches on.
        /// </summary>
        internal enum CategoryMethod
        {
            Load,
            List
        }
    }
}
