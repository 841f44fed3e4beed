/*
 * Turns one filter clause (attribute path, operator, value) into the text of a C# boolean
 * expression over the parent type. For example, a string attribute compared with eq becomes a
 * null-guarded, case-insensitive Equals call. The constructor normalises the operator and resolves
 * the attribute from the path once, and ToLinqPath then builds the expression from those fixed
 * values. The value is inserted into the text exactly as given, so a string value must already
 * carry its quotes.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Models.Scim.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.Models.Scim.Patching
{
    public class ScimPathFilter : ScimPathBase
    {
        /// <summary>
        /// Only the ordering operators are mapped to symbols. eq, ne, sw, co, ew and pr stay as
        /// words and are handled by the switch in ToLinqPath.
        /// </summary>
        private readonly Dictionary<string, string> _operatorMapping = new Dictionary<string, string>()
        {
            { "gt", ">" },
            { "ge", ">=" },
            { "lt", "<" },
            { "le", "<=" }
        };
        /// <summary>
        /// The value text that makes eq and ne use == and != instead of string Equals.
        /// </summary>
        private const string _nullLiteral = "null";
        private readonly Type _parentType;
        private readonly IAttributeInfo _attributeInfo;

        public string PropertyPath { get; set; }

        public string OperatorPath { get; set; }

        public string Operator { get; set; }

        public string ValuePath { get; set; }

        public ScimPathFilter(string propertyPath, string operatorPath, string valuePath, Type parentType)
        {
            PropertyPath = propertyPath;
            // Lowercasing first lets "GT" and "gt" map alike. The operator must not be null.
            OperatorPath = operatorPath.ToLower();
            ValuePath = valuePath;
            Operator = ConvertOperator(OperatorPath);
            _parentType = parentType;
            // Resolves the attribute once at construction, so later changes to PropertyPath do not
            // change which attribute ToLinqPath uses.
            _attributeInfo = AttributeInfo.GetAttributeInfoFromPath(parentType, PropertyPath);
        }

        public string ToLinqPath()
        {
            // Prepended to the string operations so that a null attribute value yields false
            // instead of a call on null.
            var nullCheck = $"{_parentType.Name}.{_attributeInfo.Name} != null &&";
            
            // Default result, kept for operators without a case, i.e. the mapped ordering symbols.
            // For a parent type User, attribute Age, "gt" and value 5 it gives "User.Age > 5".
            var filterString = $"{_parentType.Name}.{_attributeInfo.Name} {Operator} {ValuePath}".Trim();
            switch (Operator.ToLower())
            {
                case ("eq"):
                    // For a string attribute UserName with value "x" this gives (User.UserName !=
                    // null && User.UserName.Equals("x",
                    // StringComparison.InvariantCultureIgnoreCase)). With the value null it
                    // becomes User.UserName == null.
                    if (_attributeInfo.Type == typeof(string) && ValuePath.ToLower() != _nullLiteral)
                    {
                        var eqSuffix = ".Equals(" + ValuePath + ", StringComparison.InvariantCultureIgnoreCase)";
                        filterString = $"({nullCheck} {_parentType.Name}.{_attributeInfo.Name}{eqSuffix})";
                    }
                    else
                    {
                        filterString = $"{_parentType.Name}.{_attributeInfo.Name} == {ValuePath}";
                    }
                    break;
                case ("ne"):
                    // Here the null guard sits outside the negation, so a null attribute makes the
                    // whole ne test false.
                    if (_attributeInfo.Type == typeof(string) && ValuePath.ToLower() != _nullLiteral)
                    {
                        var nePrefix = "!";
                        var neSuffix = ".Equals(" + ValuePath + ", StringComparison.InvariantCultureIgnoreCase)";
                        filterString = $"{nullCheck} {nePrefix}{_parentType.Name}.{_attributeInfo.Name}{neSuffix}";
                    }
                    else
                    {
                        filterString = $"({nullCheck} {_parentType.Name}.{_attributeInfo.Name} != {ValuePath})";
                    }
                    break;
                case ("sw"):
                    // sw, co and ew all wrap a case-insensitive string call in the same null
                    // guard. co tests IndexOf(...) >= 0.
                    var swSuffix = ".StartsWith(" + ValuePath + ", StringComparison.InvariantCultureIgnoreCase)";
                    filterString = $"({nullCheck} {_parentType.Name}.{_attributeInfo.Name}{swSuffix})";
                    break;
                case ("co"):
                    var coSuffix = ".IndexOf(" + ValuePath + ", StringComparison.InvariantCultureIgnoreCase) >= 0";
                    filterString = $"({nullCheck} {_parentType.Name}.{_attributeInfo.Name}{coSuffix})";
                    break;
                case ("ew"):
                    var ewSuffix = ".EndsWith(" + ValuePath + ", StringComparison.InvariantCultureIgnoreCase)";
                    filterString = $"({nullCheck} {_parentType.Name}.{_attributeInfo.Name}{ewSuffix})";
                    break;
                case ("pr"):
                    // pr takes no value. A string attribute is present when it is not null, empty
                    // or whitespace.
                    if (_attributeInfo.Type == typeof(string))
                    {
                        filterString = $"!string.IsNullOrWhiteSpace({_parentType.Name}.{_attributeInfo.Name})";
                    }
                    else
                    {
                        // Other types compare against their default: 0 for int gives "User.Count
                        // != 0", and reference or nullable types give "!= null".
                        var defaultValue = _attributeInfo.Type.GetDefault();
                        if (defaultValue == null)
                            filterString = _parentType.Name + "." + _attributeInfo.Name + " != null";
                        else
                            filterString = string.Format("{0}.{1} != {2}", _parentType.Name, _attributeInfo.Name, defaultValue);
                    }
                    break;
            }
            return filterString.Trim();
        }

        /// <summary>
        /// Maps, for example, "ge" to "&gt;=". Any text that is not a key passes through unchanged.
        /// </summary>
        private string ConvertOperator(string operatorPath)
        {
            return ApplyMapping(operatorPath, _operatorMapping);
        }
    }
}
