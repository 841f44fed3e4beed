/*
 * Converts a SmartObject service filter tree into the equivalent expression tree from the
 * authorization filter library, so that audit queries can be filtered on the authorization side.
 * The general FilterExp entry point unwraps any root filter and dispatches by runtime type.
 * Logical operators recurse into their operands through the same overloads. Leaf nodes become
 * typed value expressions or property expressions mapped to fixed audit fields, and Equals nodes
 * on enum-backed fields get their text values rewritten to enum numbers. Any node type, value type
 * or property name with no mapping raises NotImplementedException rather than being silently
 * dropped.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using SA = SourceCode.Authorization.Filters;
using SM = SourceCode.SmartObjects.Services.Service.Filters;
using ST = SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class FilterConverter
    {
        /// <summary>
        /// General entry point, also called recursively for every operand. A null filter yields a
        /// null expression, meaning no filtering; otherwise the node is dispatched to the specific
        /// overload for its runtime type.
        /// </summary>
        public static SA.Expression Convert(SM.FilterExp filter)
        {
            //no filter is ok
            if (filter == null) { return null; }

            //root filter is ok
            if (filter != null && filter.Filter != null)
            {
                // When a Filter property is set, that inner filter is converted and the outer node
                // is ignored, so a root wrapper converts to whatever its content converts to.
                return FilterConverter.Convert(filter.Filter);
            }

            //logical expression
            if (filter is SM.LogicalFilterExp)
            {
                // This check uses "is", so any subclass of LogicalFilterExp reaches the logical
                // dispatcher, which then needs an exact match of its own.
                return FilterConverter.Convert((SM.LogicalFilterExp)filter);
            }

            //value expression
            if (filter.GetType() == typeof(SM.ValueExp))
            {
                // Value and property nodes are matched by exact type, so a subclass of either
                // falls through to the exception below.
                return FilterConverter.Convert((SM.ValueExp)filter);
            }

            //property expression
            if (filter.GetType() == typeof(SM.PropertyExp))
            {
                return FilterConverter.Convert((SM.PropertyExp)filter);
            }

            //anything else, crash to let us know there is a new type to convert
            throw new NotImplementedException(String.Format("Filter type '{0}' conversion not implemented.", filter.GetType().Name));
        }

        /// <summary>
        /// Dispatches on the exact runtime type and casts before each call, so overload resolution
        /// picks the specific converter. The return type is the common base because StartsWith,
        /// EndsWith and Contains may come back as an equals expression instead.
        /// </summary>
        public static SA.LogicalExpression Convert(SM.LogicalFilterExp filter)
        {
            //and
            if (filter.GetType() == typeof(SM.And))
            {
                return FilterConverter.Convert((SM.And)filter);
            }

            //or
            if (filter.GetType() == typeof(SM.Or))
            {
                return FilterConverter.Convert((SM.Or)filter);
            }

            //equals
            if (filter.GetType() == typeof(SM.Equals))
            {
                return FilterConverter.Convert((SM.Equals)filter);
            }

            //GreaterThan
            if (filter.GetType() == typeof(SM.GreaterThan))
            {
                return FilterConverter.Convert((SM.GreaterThan)filter);
            }

            //LessThan
            if (filter.GetType() == typeof(SM.LessThan))
            {
                return FilterConverter.Convert((SM.LessThan)filter);
            }

            //StartsWith
            if (filter.GetType() == typeof(SM.StartsWith))
            {
                return FilterConverter.Convert((SM.StartsWith)filter);
            }

            //EndsWith
            if (filter.GetType() == typeof(SM.EndsWith))
            {
                return FilterConverter.Convert((SM.EndsWith)filter);
            }

            //Contains
            if (filter.GetType() == typeof(SM.Contains))
            {
                return FilterConverter.Convert((SM.Contains)filter);
            }

            //IsNull
            if (filter.GetType() == typeof(SM.IsNull))
            {
                return FilterConverter.Convert((SM.IsNull)filter);
            }

            //Not
            if (filter.GetType() == typeof(SM.Not))
            {
                return FilterConverter.Convert((SM.Not)filter);
            }


            //anything else, crash to let us know there is a new type to convert
            throw new NotImplementedException(String.Format("LogicalExpression type {0} conversion not implemented.", filter.GetType().Name));
        }

        public static SA.NotExpression Convert(SM.Not exp)
        {
            // Converts the single inner predicate recursively and wraps it. The inner predicate is
            // not adjusted here, so any enum rewriting happens only if it is itself an Equals.
            return new SA.NotExpression(FilterConverter.Convert(exp.Predicate));
        }

        public static SA.AndExpression Convert(SM.And exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            // The collection initializer adds to the Predicates collection the new object already
            // holds, keeping left before right. Nested Ands therefore form a binary tree rather
            // than one flattened list.
            var and = new SA.AndExpression()
            {
                Predicates =
                        {
                            left,
                            right,
                        },
            };

            return and;
        }

        public static SA.OrExpression Convert(SM.Or exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            // Built the same way as the And conversion, with exactly two predicates and left kept
            // first.
            var or = new SA.OrExpression()
            {
                Predicates =
                        {
                            left,
                            right,
                        },
            };

            return or;
        }

        public static SA.EqualsExpression Convert(SM.Equals exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            //adjust values for enum types
            AdjustForEnums(left, right);
            
            // Before this node is built, AdjustForEnums may already have changed both operands in
            // place. For example, ModifiedByType equal to "group" arrives here with the value
            // replaced by the number of IdentityType.Group and both sides marked Enum.
            var eq = new SA.EqualsExpression()
            {
                Left = left,
                Right = right,
            };

            return eq;

        }

        public static SA.GreaterThanExpression Convert(SM.GreaterThan exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            // Unlike Equals, no enum adjustment runs here, so a text value compared against an
            // enum-backed field is passed on unchanged.
            var eq = new SA.GreaterThanExpression()
            {
                Left = left,
                Right = right,
            };

            return eq;
        }

        public static SA.LessThanExpression Convert(SM.LessThan exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            var eq = new SA.LessThanExpression()
            {
                Left = left,
                Right = right,
            };

            return eq;
        }

        public static SA.LogicalExpression Convert(SM.StartsWith exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            //enum property type requires equals operator
            if (left.ExpressionType == SA.ExpressionType.Boolean
                || left.ExpressionType == SA.ExpressionType.Enum)
            {
                // A Boolean or Enum left side cannot be matched as text, so the operands are
                // rebuilt as an Equals from the original service nodes. That conversion
                // re-converts both sides and then applies the enum adjustment, which the
                // StartsWith path itself does not do.
                return FilterConverter.Convert(new SM.Equals(exp.Left, exp.Right));
            }

            // Text is the left operand, normally the property, and Pattern is the right operand,
            // normally the search value.
            return new SA.StartsWithExpression()
            {
                Text = left,
                Pattern = right,
            };
        }

        public static SA.LogicalExpression Convert(SM.EndsWith exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            //enum property type requires equals operator
            if (left.ExpressionType == SA.ExpressionType.Boolean
                || left.ExpressionType == SA.ExpressionType.Enum)
            {
                // Same fallback as StartsWith: Boolean or Enum fields are compared for exact
                // equality instead of a suffix match.
                return FilterConverter.Convert(new SM.Equals(exp.Left, exp.Right));
            }

            return new SA.EndsWithExpression()
            {
                Text = left,
                Pattern = right,
            };
        }

        public static SA.LogicalExpression Convert(SM.Contains exp)
        {
            var left = FilterConverter.Convert(exp.Left);
            var right = FilterConverter.Convert(exp.Right);

            //enum property type requires equals operator
            if (left.ExpressionType == SA.ExpressionType.Boolean
                || left.ExpressionType == SA.ExpressionType.Enum)
            {
                // Same fallback as StartsWith: Boolean or Enum fields are compared for exact
                // equality instead of a substring match.
                return FilterConverter.Convert(new SM.Equals(exp.Left, exp.Right));
            }

            return new SA.ContainsExpression()
            {
                Text = left,
                Pattern = right,
            };
        }

        public static SA.IsNullExpression Convert(SM.IsNull exp)
        {
            // The operand goes through the general converter, and the cast below throws
            // InvalidCastException if it turns out to be anything other than a property
            // expression.
            var prop = FilterConverter.Convert(exp.Property);

            var isnull = new SA.IsNullExpression()
            {
                Property = (SA.PropertyExpression)prop,
            };

            return isnull;
        }

        public static SA.ValueExpression Convert(SM.ValueExp exp)
        {
            // A null node or a null payload is rejected here, so every value expression produced
            // by this method carries a non-null Value, which AdjustForEnums relies on when it
            // calls ToString.
            if (exp == null)
            {
                throw new ArgumentNullException("exp");
            }
            if (exp.Value == null)
            {
                throw new ArgumentNullException("Value");
            }

            switch (exp.SoType)
            {
                case ST.SoType.Text:
                    // This is a direct cast rather than a parse, so a Text node whose payload is
                    // not a string throws InvalidCastException.
                    return new SA.ValueExpression((String)exp.Value);

                case ST.SoType.Number:
                    // Numbers are parsed as whole 64-bit integers from the payload's text. For
                    // example, "42" becomes 42L, while "12.5" or a value outside the Int64 range
                    // throws.
                    return new SA.ValueExpression(Int64.Parse(exp.Value.ToString()));

                case ST.SoType.DateTime:
                    // DateTime.Parse reads the text using the current culture's format rules, so
                    // the same string can give different dates on different server cultures.
                    return new SA.ValueExpression(DateTime.Parse(exp.Value.ToString()));

                case ST.SoType.Guid:
                    return new SA.ValueExpression(Guid.Parse(exp.Value.ToString()));

                case ST.SoType.Memo:
                case ST.SoType.Image:
                case ST.SoType.MultiValue:
                case ST.SoType.YesNo:
                case ST.SoType.Decimal:
                default:
                    // The listed types and any others share this exception, so adding support
                    // means adding a case above this group.
                    throw new NotImplementedException(String.Format("ValueExpression type '{0}' conversion not implemented.", exp.SoType));
            }
        }

        public static SA.PropertyExpression Convert(SM.PropertyExp exp)
        {
            // Matching is case-insensitive because the name is lowercased first; for example,
            // "ClassID" and "classid" both map to ClassId. A null Name throws before any case is
            // tried.
            switch (exp.Name.ToLowerInvariant())
            {

                case "auditid":
                    // Each case pairs a filter property with the SourceId string that
                    // AdjustForEnums compares against. Most cases also set SourceType to
                    // "AuditEntryMember"; this case and the rights case leave it unset.
                    return new SA.PropertyExpression(SA.FilterProperty.AuditId)
                    {
                        SourceId = "AuditId",
                    };

                case "logtimestamputc":
                    return new SA.PropertyExpression(SA.FilterProperty.AuditTimestamp)
                    {
                        SourceId = "AuditTimestamp",
                        SourceType = "AuditEntryMember",
                    };

                case "classid":
                    return new SA.PropertyExpression(SA.FilterProperty.ClassId)
                    {
                        SourceId = "ClassId",
                        SourceType = "AuditEntryMember",
                    };

                case "objectid":
                    return new SA.PropertyExpression(SA.FilterProperty.ObjectId)
                    {
                        SourceId = "ObjectId",
                        SourceType = "AuditEntryMember",
                    };

                case "actionid":
                    return new SA.PropertyExpression(SA.FilterProperty.ActionId)
                    {
                        SourceId = "ActionId",
                        SourceType = "AuditEntryMember",
                    };

                // The service name "rights" maps to the AuditRights field, and no SourceType is
                // set for it.
                case "rights":
                    return new SA.PropertyExpression(SA.FilterProperty.AuditRights)
                    {
                        SourceId = "AuditRights",
                    };

                case "modifiedby":
                    return new SA.PropertyExpression(SA.FilterProperty.IdentityName)
                    {
                        SourceId = "IdentityName",
                        SourceType = "AuditEntryMember",
                    };

                case "modifiedbytype":
                    return new SA.PropertyExpression(SA.FilterProperty.IdentityType)
                    {
                        SourceId = "IdentityType",
                        SourceType = "AuditEntryMember",
                    };

                case "auditactionname":
                    return new SA.PropertyExpression(SA.FilterProperty.AuditAction)
                    {
                        SourceId = "AuditAction",
                        SourceType = "AuditEntryMember",
                    };

                case "actionname":
                    return new SA.PropertyExpression(SA.FilterProperty.ActionName)
                    {
                        SourceId = "ActionName",
                        SourceType = "AuditEntryMember",
                    };

                case "classname":
                    return new SA.PropertyExpression(SA.FilterProperty.ClassName)
                    {
                        SourceId = "ClassName",
                        SourceType = "AuditEntryMember",
                    };

                case "objectname":
                    return new SA.PropertyExpression(SA.FilterProperty.ObjectName)
                    {
                        SourceId = "ObjectName",
                        SourceType = "AuditEntryMember",
                    };

                case "objectdisplayname":
                    return new SA.PropertyExpression(SA.FilterProperty.ObjectDisplayName)
                    {
                        SourceId = "ObjectDisplayName",
                        SourceType = "AuditEntryMember",
                    };

                case "affectedidentity":
                    return new SA.PropertyExpression(SA.FilterProperty.AffectedIdentityName)
                    {
                        SourceId = "AffectedIdentityName",
                        SourceType = "AuditEntryMember",
                    };

                case "affectedidentitytype":
                    return new SA.PropertyExpression(SA.FilterProperty.AffectedIdentityType)
                    {
                        SourceId = "AffectedIdentityType",
                        SourceType = "AuditEntryMember",
                    };


                default:
                    // Unknown property names are reported with the message text from the resource,
                    // formatted with the name as given, before lowercasing.
                    throw new NotImplementedException(String.Format(K2Management.Properties.Resources.ErrorInvalidFilterProperty, exp.Name));
            }
        }

        #region

        /// <summary>
        /// Rewrites a property/value pair in place so that Equals on enum-backed audit fields
        /// compares enum numbers rather than text. Pairs of two properties or two values are left
        /// untouched.
        /// </summary>
        private static void AdjustForEnums(SA.Expression left, SA.Expression right)
        {
            SA.PropertyExpression prop = null;
            SA.ValueExpression val = null;
            // The pair may appear in either order, so both orderings are checked; at most one of
            // the two conditions can hold.
            if (left is SA.PropertyExpression && right is SA.ValueExpression)
            {
                prop = (SA.PropertyExpression)left;
                val = (SA.ValueExpression)right;
            }
            if (right is SA.PropertyExpression && left is SA.ValueExpression)
            {
                prop = (SA.PropertyExpression)right;
                val = (SA.ValueExpression)left;
            }

            // Only three SourceIds are adjusted: AuditAction uses the AuditAction enum, and
            // IdentityType and AffectedIdentityType both use IdentityType. Any other property
            // keeps its original value and type.
            if (prop != null)
            {
                if (prop.SourceId == "AuditAction")
                {
                    SourceCode.Authorization.Interfaces.AuditAction enumVal;
                    // Parsing ignores case, and Enum.TryParse also accepts numeric strings. For
                    // example, "Read" and "read" give the same member, and "3" gives enum value 3
                    // whether or not it is defined.
                    if (!Enum.TryParse<SourceCode.Authorization.Interfaces.AuditAction>(val.Value.ToString(), true, out enumVal))
                    {
                        enumVal = SourceCode.Authorization.Interfaces.AuditAction.Unknown;
                    }

                    // Text that names no member becomes Unknown rather than failing, so a
                    // misspelled action filters on Unknown instead of raising an error.
                    val.Value = (int)enumVal;

                    val.ExpressionType = SA.ExpressionType.Enum;
                    prop.ExpressionType = SA.ExpressionType.Enum;
                }

                // Same rewrite as above, using the identity type enum for the ModifiedByType
                // field.
                if (prop.SourceId == "IdentityType")
                {
                    Hosting.Server.Interfaces.IdentityType enumVal;
                    if (!Enum.TryParse<Hosting.Server.Interfaces.IdentityType>(val.Value.ToString(), true, out enumVal))
                    {
                        enumVal = Hosting.Server.Interfaces.IdentityType.Unknown;
                    }

                    val.Value = (int)enumVal;

                    val.ExpressionType = SA.ExpressionType.Enum;
                    prop.ExpressionType = SA.ExpressionType.Enum;
                }

                // Same rewrite again for the AffectedIdentityType field, with the same fallback to
                // Unknown.
                if (prop.SourceId == "AffectedIdentityType")
                {
                    Hosting.Server.Interfaces.IdentityType enumVal;
                    if (!Enum.TryParse<Hosting.Server.Interfaces.IdentityType>(val.Value.ToString(), true, out enumVal))
                    {
                        enumVal = Hosting.Server.Interfaces.IdentityType.Unknown;
                    }

                    val.Value = (int)enumVal;

                    val.ExpressionType = SA.ExpressionType.Enum;
                    prop.ExpressionType = SA.ExpressionType.Enum;
                }
            }
        }

        #endregion

	}
}
