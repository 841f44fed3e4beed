/*
 * Defines the concrete node types of filter expressions: comparisons, text tests, null and blank
 * checks, boolean and bitwise combinators, and arithmetic. Each class fixes its operator kind, its
 * arity (Unary, Binary or Variadic) and the operand types it accepts by passing them to a
 * LogicalExpression or OperatorExpression base constructor. It then exposes named properties that
 * read and write the inherited Operands list by position. Single-operand setters reject null
 * through ThrowHelper.CheckNull and check types before storing. Variadic classes instead expose
 * Operands through Predicates or Items, with no per-item checks here.
 */
namespace SourceCode.Forms.Management.Filters
{
    using System;

    /// <summary>
    /// Binary text test in which Operands[0] is the text and Operands[1] is the pattern.
    /// </summary>
    public class Matches : LogicalExpression
    {
        public Matches()
            : base(OperatorExpression.OperatorType.Matches, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        /// <summary>
        /// Hands both operands to the base constructor. The Text checks in the setters below run
        /// only on later assignment, so any validation at construction is done by the base.
        /// </summary>
        public Matches(Expression text, Expression pattern)
            : base(OperatorExpression.OperatorType.Matches, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
        {
        }

        public Expression Text
        {
            get
            {
                return Operands[0];
            }

            // Rejects null, then any non-Text expression; for example, a Number expression throws
            // FilterException. The value is stored by index, so Operands must already have a slot
            // at position 0.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[0] = value;
            }
        }

        public Expression Pattern
        {
            get
            {
                return Operands[1];
            }

            // Same rule as Text. Each side is checked alone against Text, not against the other
            // side.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Same shape and rules as Matches, for the EndsWith operator: Text at index 0 and Pattern at
    /// index 1, both required to be Text.
    /// </summary>
    public class EndsWith : LogicalExpression
    {
        public EndsWith()
            : base(OperatorExpression.OperatorType.EndsWith, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        public EndsWith(Expression text, Expression pattern)
            : base(OperatorExpression.OperatorType.EndsWith, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
        {
        }

        public Expression Text
        {
            get
            {
                return Operands[0];
            }

            set
            {
                // Null is rejected first, so the ExpressionType read below never runs on null.
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[0] = value;
            }
        }

        public Expression Pattern
        {
            get
            {
                return Operands[1];
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Binary comparison whose declared operand types are All. The setters narrow this by requiring
    /// both sides to share one type once both are present.
    /// </summary>
    public class Equals : LogicalExpression
    {
        public Equals()
            : base(OperatorExpression.OperatorType.Equals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        /// <summary>
        /// The constructor does not compare the two operand types. The same-type rule applies only
        /// when Left or Right is reassigned.
        /// </summary>
        public Equals(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.Equals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {   
        }

        public Expression Left
        {
            get
            {
                return this.Operands[0];   
            }

            // Checked only against Right, and only if Right is set. For example, with Right a
            // Number, assigning a Text Left throws FilterException. Because null is rejected, one
            // side cannot be cleared to change both types, so a new expression is needed.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (this.Operands[1] != null)
                {
                    if (value.ExpressionType != this.Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                this.Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return this.Operands[1];   
            }

            // Mirror of Left. The check runs only if Left is already set, so whichever side is
            // assigned first fixes the type that the other must match.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (this.Operands[0] != null)
                {
                    if (value.ExpressionType != this.Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                this.Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as Equals for the NotEquals operator. Left is at index 0, Right at index 1, and
    /// both must share one type.
    /// </summary>
    public class NotEquals : LogicalExpression
    {
        public NotEquals()
            : base(OperatorExpression.OperatorType.NotEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        public NotEquals(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.NotEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {   
        }

        public Expression Left
        {
            get
            {
                return Operands[0];   
            }

            // Rejects a value whose type differs from a Right that is already present. The first
            // side assigned is unconstrained.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[1] != null)
                {
                    if (value.ExpressionType != Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return Operands[1];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[0] != null)
                {
                    if (value.ExpressionType != Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as Equals for GreaterThanEquals. The same-type rule holds for any type, not
    /// only Number.
    /// </summary>
    public class GreaterThanEquals : LogicalExpression
    {
        public GreaterThanEquals()
            : base(OperatorExpression.OperatorType.GreaterThanEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        public GreaterThanEquals(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.GreaterThanEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {   
        }

        public Expression Left
        {
            get
            {
                return this.Operands[0];   
            }

            // For example, with Right a DateTime, a Number Left throws FilterException. A DateTime
            // Left is stored.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[1] != null)
                {
                    if (value.ExpressionType != Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                this.Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return this.Operands[1];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[0] != null)
                {
                    if (value.ExpressionType != Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as Equals for LessThanEquals. Its operands must match in type once both are
    /// set.
    /// </summary>
    public class LessThanEquals : LogicalExpression
    {
        public LessThanEquals()
            : base(OperatorExpression.OperatorType.LessThanEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        public LessThanEquals(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.LessThanEquals, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {
        }

        public Expression Left
        {
            get
            {
                return this.Operands[0];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[1] != null)
                {
                    if (value.ExpressionType != Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return this.Operands[1];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[0] != null)
                {
                    if (value.ExpressionType != Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as Equals for GreaterThan. Left is at index 0 and Right at index 1.
    /// </summary>
    public class GreaterThan : LogicalExpression
    {
        public GreaterThan()
            : base(OperatorExpression.OperatorType.GreaterThan, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        public GreaterThan(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.GreaterThan, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {   
        }

        public Expression Left
        {
            get
            {
                return this.Operands[0];   
            }

            // The only check beyond null is equality with Right's type. Which types can be ordered
            // is not checked here.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[1] != null)
                {
                    if (value.ExpressionType != Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                this.Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return this.Operands[1];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[0] != null)
                {
                    if (value.ExpressionType != Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Unary test whose single operand sits at index 0 and is exposed as a PropertyExpression.
    /// </summary>
    public class IsNull : LogicalExpression
    {
        public IsNull()
            : base(OperatorExpression.OperatorType.IsNull, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All) 
        {
        }

        public IsNull(PropertyExpression property)
            : base(OperatorExpression.OperatorType.IsNull, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            // The direct cast returns null for an empty slot. It throws InvalidCastException if
            // the slot holds an Expression that is not a PropertyExpression.
            get
            {
                return (PropertyExpression)this.Operands[0];
            }

            // The parameter type already limits values to PropertyExpression, so only null needs
            // checking.
            set
            {
                ThrowHelper.CheckNull("value", value);

                this.Operands[0] = value;
            }
        }
    }

    /// <summary>
    /// Same shape as IsNull for the IsNotNull operator, with one property operand at index 0.
    /// </summary>
    public class IsNotNull : LogicalExpression
    {
        public IsNotNull()
            : base(OperatorExpression.OperatorType.IsNotNull, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All)
        {   
        }

        public IsNotNull(PropertyExpression property)
            : base(OperatorExpression.OperatorType.IsNotNull, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All, property)
        {   
        }

        public PropertyExpression Property
        {
            get
            {
                return (PropertyExpression)this.Operands[0];
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                this.Operands[0] = value;
            }
        }
    }

    /// <summary>
    /// Same shape as IsNull for the IsBlank operator. Any operand type is declared acceptable.
    /// </summary>
    public class IsBlank : LogicalExpression
    {
        public IsBlank() 
            : base(OperatorExpression.OperatorType.IsBlank, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All)
        {
        }

        public IsBlank(PropertyExpression property)
            : base(OperatorExpression.OperatorType.IsBlank, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            get
            {
                return (PropertyExpression)this.Operands[0];
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                this.Operands[0] = value;
            }
        }
    }

    /// <summary>
    /// Same shape as IsNull for the IsNotBlank operator, with the property at index 0.
    /// </summary>
    public class IsNotBlank : LogicalExpression
    {
        public IsNotBlank()
            : base(OperatorExpression.OperatorType.IsNotBlank, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All)
        {   
        }

        public IsNotBlank(PropertyExpression property)
            : base(OperatorExpression.OperatorType.IsNotBlank, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            get
            {
                return (PropertyExpression)this.Operands[0];
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                this.Operands[0] = value;
            }
        }
    }

    /// <summary>
    /// Same pattern as Equals for LessThan. Each setter compares against the opposite side when
    /// that side is set.
    /// </summary>
    public class LessThan : LogicalExpression
    {
        public LessThan()
            : base(OperatorExpression.OperatorType.LessThan, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All)
        {   
        }

        public LessThan(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.LessThan, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
        {   
        }

        public Expression Left
        {
            get
            {
                return this.Operands[0];   
            }

            // For example, with Right a Number, a Text Left throws FilterException and Operands
            // stays unchanged.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[1] != null)
                {
                    if (value.ExpressionType != Operands[1].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                this.Operands[0] = value;
            }
        }

        public Expression Right
        {
            get
            {
                return this.Operands[1];   
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (Operands[0] != null)
                {
                    if (value.ExpressionType != Operands[0].ExpressionType)
                    {
                        throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                    }
                }

                Operands[1] = value;
            }
        }
    }

    public class Not : LogicalExpression
    {
        /// <summary>
        /// Only code inside the assembly can build a Not without a predicate. Predicate must then
        /// be assigned through its setter.
        /// </summary>
        internal Not()
            : base(OperatorExpression.OperatorType.Not, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.Boolean, null)
        {
        }

        /// <summary>
        /// The base constructor runs before this body, so it receives the predicate before the
        /// checks below. A null or non-Boolean predicate throws FilterException, and no object is
        /// returned.
        /// </summary>
        public Not(Expression predicate)
            : base(OperatorExpression.OperatorType.Not, OperatorExpression.OperatorArity.Unary, Expression.ExpressionTypes.Boolean, predicate)
        {
            ThrowHelper.CheckNull("predicate", predicate);

            if (predicate.ExpressionType != ExpressionType.Boolean)
            {
                throw new FilterException(SR.GetString(SR.ErrorBooleanExpressionExpected));
            }
        }
        
        public Expression Predicate
        {
            get
            {
                return Operands[0];
            }
            
            // Same Boolean rule as the public constructor. A Number or Text expression throws
            // FilterException.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Boolean)
                {
                    throw new FilterException(SR.GetString(SR.ErrorBooleanExpressionExpected));
                }

                Operands[0] = value;
            }
        }
    }

    /// <summary>
    /// Variadic operator over Number operands. It has no per-operand setters.
    /// </summary>
    public class BitwiseNot : LogicalExpression 
    {
        public BitwiseNot()
            : base(OperatorExpression.OperatorType.BitwiseNot, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number)
        {
        }

        public BitwiseNot(params Expression[] predicates)
            : base(OperatorExpression.OperatorType.BitwiseNot, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number, predicates)
        {
        }

        /// <summary>
        /// The only access to the operands. Nothing in this class checks the type of items reached
        /// through it.
        /// </summary>
        public System.Collections.Generic.IList<Expression> Predicates
        {
            get
            {
                return Operands;
            }
        }
    }

    /// <summary>
    /// Variadic boolean combinator. The constructor accepts only LogicalExpression items, but
    /// Predicates is typed as IList of Expression.
    /// </summary>
    public class Or : LogicalExpression
    {
        public Or()
            : base(OperatorExpression.OperatorType.Or, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Boolean)
        {
        }
        
        public Or(params LogicalExpression[] predicates)
            : base(OperatorExpression.OperatorType.Or, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Boolean, predicates)
        {
        }

        public System.Collections.Generic.IList<Expression> Predicates
        {
             get
             {
                 return Operands;   
             }
        }
    }

    /// <summary>
    /// Variadic operator with declared operand type Number, built from LogicalExpression items.
    /// </summary>
    public class BitwiseOr : LogicalExpression
    {
        public BitwiseOr()
            : base(OperatorExpression.OperatorType.BitwiseOr, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number)
        {
        }

        public BitwiseOr(params LogicalExpression[] predicates)
            : base(OperatorExpression.OperatorType.BitwiseOr, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number, predicates)
        {
        }

        public System.Collections.Generic.IList<Expression> Predicates
        {
            get
            {
                return Operands;
            }
        }
    }

    /// <summary>
    /// Same shape as BitwiseOr for BitwiseExclusiveOr, with items exposed through Predicates.
    /// </summary>
    public class BitwiseExclusiveOr : LogicalExpression
    {
        public BitwiseExclusiveOr()
            : base(OperatorExpression.OperatorType.BitwiseExclusiveOr, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number)
        {
        }

        public BitwiseExclusiveOr(params LogicalExpression[] predicates)
            : base(OperatorExpression.OperatorType.BitwiseExclusiveOr, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number, predicates)
        {
        }

        public System.Collections.Generic.IList<Expression> Predicates
        {
            get
            {
                return Operands;
            }
        }
    }

    /// <summary>
    /// Same shape and rules as Matches for StartsWith, with Text at index 0 and Pattern at index 1.
    /// </summary>
    public class StartsWith : LogicalExpression
    {
        public StartsWith()
            : base(OperatorExpression.OperatorType.StartsWith, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        public StartsWith(Expression text, Expression pattern)
            : base(OperatorExpression.OperatorType.StartsWith, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
        {
        }

        public Expression Text
        {
            get
            {
                return Operands[0];
            }

            // For example, a Boolean expression throws FilterException with the text-expected
            // message.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[0] = value;
            }
        }

        public Expression Pattern
        {
            get
            {
                return Operands[1];
            }

            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString(SR.ErrorTextExpressionExpected));
                }

                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Arithmetic rather than logical node. The allowed operand types combine the Number and
    /// DateTime flags.
    /// </summary>
    public class Plus : OperatorExpression
    {
        public Plus()
            : base(OperatorExpression.OperatorType.Plus, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime)
        {
        }

        /// <summary>
        /// The result type is the type both sides share. For example, Number plus Number gives
        /// Number. A DateTime plus a Number throws Exception with the same-type message, after the
        /// base constructor has already run.
        /// </summary>
        public Plus(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.Plus, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, left, right)
        {
            if (left.ExpressionType == right.ExpressionType)
            {
                ExpressionType = left.ExpressionType;
                return;
            }

            throw new Exception(SR.GetString(SR.ErrorSameExpressionTypeExpected));
        }
        
        /// <summary>
        /// This variadic form does not compare operand types and sets no ExpressionType itself.
        /// </summary>
        public Plus(Expression[] operands)
            : base(OperatorExpression.OperatorType.Plus, OperatorExpression.OperatorArity.Variadic, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, operands)
        {
        }
        
        /// <summary>
        /// Exposes the operands for the variadic form. No type check applies to items here.
        /// </summary>
        public System.Collections.Generic.IList<Expression> Items
        {
            get
            {
                return Operands;
            }
        }
    }

    public class Minus : OperatorExpression
    {
        public Minus()
            : base(OperatorExpression.OperatorType.Minus, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// As with Plus, a matching pair sets ExpressionType to their shared type, and a mismatch
        /// throws Exception.
        /// </summary>
        public Minus(Expression left, Expression right)
            : base(OperatorExpression.OperatorType.Minus, OperatorExpression.OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, left, right)
        {
            if (left.ExpressionType == right.ExpressionType)
            {
                ExpressionType = left.ExpressionType;
                return;
            }

            throw new Exception(SR.GetString(SR.ErrorSameExpressionTypeExpected));
        }

        public Expression Left
        {
            get
            {
                return Operands[0];
            }
            
            set
            {
                ThrowHelper.CheckNull("value", value);

                // Each side may be Number or DateTime, and must match the right side's type once
                // the right side is set.
                if ((value.ExpressionType != ExpressionType.Number) && 
                    (value.ExpressionType != ExpressionType.DateTime))
                {
                    // For example, a Text value fails here with the allowed types named as
                    // DateTime|Number and the actual type appended.
                    throw new FilterException(SR.GetString(SR.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }

                // Both checks run before ExpressionType or Operands change, so a rejected value
                // leaves the expression untouched.
                if ((Operands[1] != null) && (Operands[1].ExpressionType != value.ExpressionType))
                {
                    throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                }

                // The expression's type is the type both sides share.
                ExpressionType = value.ExpressionType;
                Operands[0] = value;
            }
        }
        
        public Expression Right
        {
            get
            {
                return Operands[1];
            }
            
            set
            {
                ThrowHelper.CheckNull("value", value);
                
                if ((value.ExpressionType != ExpressionType.Number) &&
                    (value.ExpressionType != ExpressionType.DateTime))
                {
                    throw new FilterException(SR.GetString(SR.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }
                
                // For example, Left DateTime and Right Number is rejected, while DateTime on both
                // sides makes the expression DateTime.
                if ((Operands[0] != null) && (Operands[0].ExpressionType != value.ExpressionType))
                {
                    throw new FilterException(SR.GetString(SR.ErrorSameExpressionTypeExpected));
                }

                // As with Left, ExpressionType is the type both sides share.
                ExpressionType = value.ExpressionType;
                Operands[1] = value;
            }
        }
    }

    /// <summary>
    /// Unlike Plus and Minus, the result type is fixed as Number through the base constructor
    /// rather than taken from operands.
    /// </summary>
    public class Multiply : OperatorExpression
    {
        public Multiply()
            : base(OperatorExpression.OperatorType.Multiply, OperatorExpression.OperatorArity.Variadic, ExpressionType.Number, Expression.ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// Operands are passed to the base without checks in this class.
        /// </summary>
        public Multiply(Expression[] operands)
            : base(OperatorExpression.OperatorType.Multiply, OperatorExpression.OperatorArity.Variadic, ExpressionType.Number, Expression.ExpressionTypes.Number, operands)
        {
        }
        
        public System.Collections.Generic.IList<Expression> Items
        {
            get
            {
                return Operands;
            }
        }
    }

    /// <summary>
    /// Binary Number-only division with a fixed Number result. The dividend is at index 0 and the
    /// divisor at index 1.
    /// </summary>
    public class Divide : OperatorExpression
    {
        public Divide()
            : base(OperatorExpression.OperatorType.Divide, OperatorExpression.OperatorArity.Binary, ExpressionType.Number, Expression.ExpressionTypes.Number)
        {
        }

        public Divide(Expression dividend, Expression divisor)
            : base(OperatorExpression.OperatorType.Divide, OperatorExpression.OperatorArity.Binary, ExpressionType.Number, Expression.ExpressionTypes.Number, dividend, divisor)
        {
        }
        
        public Expression Dividend
        {
            get
            {
                return Operands[0];
            }
            
            // Only Number is accepted. For example, a DateTime dividend throws FilterException
            // with the number-expected message.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Number)
                {
                    throw new FilterException(SR.GetString(SR.ErrorNumberExpressionExpected));
                }
                
                Operands[0] = value;
            }
        }
        
        public Expression Divisor
        {
            get
            {
                return Operands[1];
            }
            
            // Same Number rule as Dividend. Each side is checked alone, not against the other.
            set
            {
                ThrowHelper.CheckNull("value", value);

                if (value.ExpressionType != ExpressionType.Number)
                {
                    throw new FilterException(SR.GetString(SR.ErrorNumberExpressionExpected));
                }

                Operands[1] = value;
            }
        }
    }
}
