/*
 * Builds a boolean filter string, either in T-SQL WHERE style or in LDAP prefix syntax, from the
 * list in ExpressionObjects. The list mixes BoolOp markers, Expression triples and nested
 * ExpressionObjectsCollection lists. Generate walks it through GenerateFromObjects, which recurses
 * into nested lists and joins each level's operands with that level's operator. BuildMethod
 * selects the syntax and is read on every call. ExpressionObjects must be read at least once
 * before Generate, because only that getter creates the list.
 */
using System.Text;
using System.Collections;
using Microsoft.VisualBasic;

namespace ADUM
{
    //ExpressionBuilder component

    public class ExpressionBuilder
    {

        /// <summary>
        /// Created lazily by the ExpressionObjects getter. Generate reads this field directly and
        /// does not create it.
        /// </summary>
        private ExpressionObjectsCollection m_ExpressionObjectsCollection;

        public ExpressionBuildMethodEnum BuildMethod;

        public enum ExpressionBuildMethodEnum
        {
            TSQL = 0,
            LDAP = 1
        }

        public enum BoolOpEnum
        {
            boAND = 0,
            boOR = 1,
            boNOT = 2
        }

        public interface IBoolOp
        {
            BoolOpEnum value { get; set; }
        }

        public interface IExpression
        {
            string operand1 { get; set; }
            string compOp { get; set; }
            string operand2 { get; set; }
        }

        public ExpressionBuilder() : base()
        {
            BuildMethod = ExpressionBuildMethodEnum.TSQL;
        }

        public ExpressionBuilder(ExpressionBuildMethodEnum tBuildMethod) : base()
        {
            BuildMethod = ExpressionBuildMethodEnum.TSQL;
            BuildMethod = tBuildMethod;
        }

        public ExpressionObjectsCollection ExpressionObjects
        {
            get
            {
                if (m_ExpressionObjectsCollection == null)
                {
                    m_ExpressionObjectsCollection = new ExpressionObjectsCollection();
                }
                return m_ExpressionObjectsCollection;
            }
        }

        /// <summary>
        /// Holds untyped entries. GenerateFromObjects acts only on IBoolOp, IExpression and nested
        /// ExpressionObjectsCollection entries; anything else is skipped but still counts toward
        /// Count.
        /// </summary>
        public class ExpressionObjectsCollection : CollectionBase
        {

            public void Add(object ExpressionObject)
            {
                List.Add(ExpressionObject);
            }

            public object this[int index]
            {
                get
                {
                    return List[index];
                }
                set
                {
                    List[index] = value;
                }
            }

        }

        public class BoolOp : IBoolOp
        {

            private BoolOpEnum m_value;

            //NEW FUNCTIONS

            public BoolOp() : base()
            {
            }

            public BoolOp(BoolOpEnum value) : base()
            {
                this.m_value = value;
            }

            //IBOOLOP FUNCTIONS

            public BoolOpEnum value
            {
                get
                {
                    return this.m_value;
                }
                set
                {
                    this.m_value = value;
                }
            }

        }

        public class Expression : IExpression
        {

            private string m_operand1;
            private string m_operand2;
            private string m_compOp;

            //NEW FUNCTIONS

            public Expression() : base()
            {
            }

            public Expression(string operand1, string compOp, string operand2) : base()
            {
                this.m_operand1 = operand1;
                this.m_operand2 = operand2;
                this.m_compOp = compOp;
            }

            //IEXPRESSION FUNCTIONS

            public string compOp
            {
                get
                {
                    return this.m_compOp;
                }

                set
                {
                    this.m_compOp = value;
                }
            }

            public string operand1
            {
                get
                {
                    return this.m_operand1;
                }

                set
                {
                    this.m_operand1 = value;
                }
            }

            public string operand2
            {
                get
                {
                    return this.m_operand2;
                }

                set
                {
                    this.m_operand2 = value;
                }
            }

        }

        /// <summary>
        /// Returns &amp;, | or ! in LDAP mode, and AND, OR or NOT in any other mode. An undefined
        /// enum value gives null.
        /// </summary>
        private string GetBoolOpText(BoolOpEnum value)
        {
            string strBoolOp = null;

            switch (BuildMethod)
            {
                case ExpressionBuildMethodEnum.LDAP:
                    switch (value)
                    {
                        case BoolOpEnum.boAND:
                            strBoolOp = "&";
                            break;
                        case BoolOpEnum.boOR:
                            strBoolOp = "|";
                            break;
                        case BoolOpEnum.boNOT:
                            strBoolOp = "!";
                            break;
                    }
                    break;
                default:
                    switch (value)
                    {
                        case BoolOpEnum.boAND:
                            strBoolOp = "AND";
                            break;
                        case BoolOpEnum.boOR:
                            strBoolOp = "OR";
                            break;
                        case BoolOpEnum.boNOT:
                            strBoolOp = "NOT";
                            break;
                    }
                    break;
            }

            return strBoolOp;
        }

        public string Generate()
        {
            string result = GenerateFromObjects(m_ExpressionObjectsCollection);
            if (BuildMethod == ExpressionBuildMethodEnum.TSQL)
            {

                // Each pass strips one outer pair of parentheses while the text both starts with
                // (( and ends with )). For example, ((a=1 AND b=2)) becomes (a=1 AND b=2). Left
                // drops the last character, then Right drops the first.
                while (Strings.Left(result, 2) == "((" && Strings.Right(result, 2) == "))")
                {
                    result = Strings.Left(result, Strings.Len(result) - 1);
                    result = Strings.Right(result, Strings.Len(result) - 1);

                }
            }

            return result;
        }

        /// <summary>
        /// Only the most recent BoolOp in a list is used. Its text is read at the moment a
        /// separator or prefix is written, so in T-SQL mode the marker must come before the
        /// operands it joins.
        /// </summary>
        private string GenerateFromObjects(ExpressionObjectsCollection pExpressionObjects)
        {
            StringBuilder strResult = new StringBuilder();
            int i = 0;
            int intBoolUpperBound = 0;
            IBoolOp oPO;
            IExpression oE;
            string strBoolOp = "";

            for (i = 0; i <= pExpressionObjects.Count - 1; i++)
            {

                if (pExpressionObjects[i] is IBoolOp)
                {
                    oPO = (IBoolOp)pExpressionObjects[i];
                    strBoolOp = GetBoolOpText(oPO.value);
                }
                else if (pExpressionObjects[i] is IExpression)
                {
                    // intBoolUpperBound counts the operands (expressions and nested lists) seen so
                    // far in this list.
                    intBoolUpperBound += 1;
                    oE = (IExpression)pExpressionObjects[i];
                    if (BuildMethod == ExpressionBuildMethodEnum.TSQL)
                    {
                        // The three parts are joined with no added spaces: Expression("cn", "=",
                        // "'x'") yields cn='x'. Any spacing has to be inside the parts themselves.
                        strResult.Append(oE.operand1);
                        strResult.Append(oE.compOp);
                        strResult.Append(oE.operand2);
                        // A separator follows each operand while the running count is below Count
                        // - 1. With one BoolOp and two expressions, Count is 3. The first
                        // expression (count 1) gets " AND " and the second (count 2) does not,
                        // giving a=1 AND b=2.
                        if (intBoolUpperBound < pExpressionObjects.Count - 1)
                        {
                            strResult.Append(" " + strBoolOp + " ");
                        }
                    }
                    else
                    {
                        // Each LDAP term is wrapped in parentheses and placed beside the others.
                        // The operator is added once for the whole list after the loop.
                        strResult.Append("(");
                        strResult.Append(oE.operand1);
                        strResult.Append(oE.compOp);
                        strResult.Append(oE.operand2);
                        strResult.Append(")");
                    }
                }
                else if (pExpressionObjects[i] is ExpressionObjectsCollection)
                {
                    intBoolUpperBound += 1;
                    // The nested list is generated with its own operator and wrapping, then
                    // counted as a single operand of this list.
                    strResult.Append(GenerateFromObjects((ExpressionObjectsCollection)pExpressionObjects[i]));
                    if (BuildMethod == ExpressionBuildMethodEnum.TSQL && intBoolUpperBound < pExpressionObjects.Count - 1)
                    {
                        strResult.Append(" " + strBoolOp + " ");
                    }
                }
            }
            if (BuildMethod == ExpressionBuildMethodEnum.LDAP)
            {

                // Two or more operands become, for example, (&(a=1)(b=2)), using the list's last
                // operator as the prefix. A single operand is returned as its own term with no
                // prefix, whatever operator was set.
                if (intBoolUpperBound > 1)
                {
                    strResult.Insert(0, "(" + strBoolOp);
                    strResult.Append(")");
                }
            }
            else
            {
                // Every T-SQL level is wrapped in parentheses, nested lists included. Generate
                // later strips doubled outer pairs at the top level.
                strResult.Insert(0, "(");
                strResult.Append(")");
            }

            return strResult.ToString();
        }

    }

}
