namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Filters;

    /// <summary>
    /// The Pair of expression and level for ordering
    /// </summary>
    public class MethodFilterPair
    {
        /// <summary>
        /// Initializes a new instance of the MethodFilterPair class.
        /// </summary>
        public MethodFilterPair()
        {
        }

        /// <summary>
        /// Initializes a new instance of the MethodFilterPair class.
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <param name="level">The level</param>
        public MethodFilterPair(MethodFilterItem filter, int level)
        {
            this.Exp = filter;
            this.Level = level;
        }

        /// <summary>
        /// Gets or sets the level of filter
        /// </summary>
        public int Level { get; set; }
        
        /// <summary>
        /// Gets or sets the Expression
        /// </summary>
        public MethodFilterItem Exp { get; set; }
    }

    /// <summary>
    /// MethodFilterParser Class
    /// </summary>
    internal class MethodFilterParser
    {
        /// <summary>
        /// Parse the MethodFilterItems to a PersistableObjectList according to their levels.
        /// </summary>
        /// <param name="items">list filter items</param>
        /// <returns>The MethodFilterItemCollection</returns>
        public MethodFilterItemCollection Parse(ObservableCollection<FilterItem> items)
        {
            // Each item becomes an operand pair, preceded by an operator pair when the item
            // carries a logic value, so the list alternates operand, operator, operand in infix
            // order.
            var unorderedList = new List<MethodFilterPair>();

            // initialize unordre list
            foreach (var item in items)
            {
                MethodFilterPair mfpNode;
                FilterValue filterValue;

                if (item.Logic.HasValue)
                {
                    mfpNode = new MethodFilterPair();
                    var filterOperatorItem = new FilterOperatorItem(item.Logic.Value);
                    mfpNode.Exp = filterOperatorItem;
                    // Every pair gets level zero, so OrderPairs never pushes or pops braces for
                    // input built here.
                    mfpNode.Level = 0;
                    unorderedList.Add(mfpNode);
                }

                mfpNode = new MethodFilterPair();
                filterValue = new FilterValue();
                // Left and right are cloned so the returned filter values do not share field
                // objects with the UI items.
                filterValue.Left = item.Left.Clone<K2Field>();
                filterValue.Operation = item.Operation;
                filterValue.Right = item.Right.Clone<K2Field>();
                mfpNode.Exp = filterValue;
                mfpNode.Level = 0;
                unorderedList.Add(mfpNode);
            }

            // order the unorderd list, and we get order list
            var orderedList = OrderPairs(unorderedList);

            var returnList = new MethodFilterItemCollection();

            foreach (var ordPair in orderedList)
            {
                returnList.Add(ordPair.Exp);
            }

            return returnList;
        }

        /// <summary>
        /// Order the given MethodFilterItems list
        /// </summary>
        /// <param name="infix">items to order</param>
        /// <returns>An ordered list represented in a suffix method</returns>
        private List<MethodFilterPair> OrderPairs(List<MethodFilterPair> infix)
        {
            var postfix = new List<MethodFilterPair>();
            var s = new Stack<object>();

            MethodFilterPair p = null;

            // cope with infix
            MethodFilterPair[] originalInfix = new MethodFilterPair[infix.Count + 1];
            // The copy is one slot longer than the input so the last slot can hold a sentinel pair
            // whose expression is null.
            infix.CopyTo(originalInfix, 0);

            //ensure stack is cleared
            originalInfix[originalInfix.Length - 1] = new MethodFilterPair(null, 0);

            foreach (var mfp in originalInfix)
            {
                // Operands go straight to the output; only operators and brace markers are held on
                // the stack.
                if (!(mfp.Exp is FilterOperatorItem))
                {
                    // check the level of p, figure out how many braces should be pushed into stack
                    if (mfp.Exp == null)
                    {
                        while (s.Count > 0)
                        {
                            var o = s.Pop();
                            if (o is MethodFilterPair)
                            {
                                postfix.Add(o as MethodFilterPair);
                            }
                        }

                        return postfix;
                    }

                    // number of braces
                    int dlevel = 0;

                    if (p != null)
                    {
                        // A rise in level from the previous pair pushes one "(" marker per level,
                        // e.g. from level 0 to 2 pushes two.
                        dlevel = mfp.Level - p.Level;
                    }
                    else
                    {
                        dlevel = mfp.Level;
                    }

                    for (int i = 0; i < dlevel; ++i)
                    {
                        s.Push("(");
                    }

                    postfix.Add(mfp);
                }
                else
                {
                    // check the level of p, figure out how many items should be poped out
                    int dlevel = 0;

                    if (p != null)
                    {
                        // A fall in level pops operators back to the nearest "(" marker once per
                        // level dropped.
                        dlevel = p.Level - mfp.Level;
                    }
                    else
                    {
                        dlevel = mfp.Level;
                    }

                    for (int i = 0; i < dlevel; ++i)
                    {
                        // pop out the reset of items within the level
                        while (s.Count > 0)
                        {
                            var t = s.Pop();

                            if (t is MethodFilterPair)
                            {
                                postfix.Add(t as MethodFilterPair);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // process the operator precedency
                    try
                    {
                        // Operators already on the stack are moved to the output while the
                        // incoming operator compares greater than the one on top; a "(" marker
                        // stops this.
                        while (s.Count != 0 && !(s.Peek() is string) &&
                            (mfp.Exp as FilterOperatorItem).Operator.CompareTo(((s.Peek() as MethodFilterPair).Exp as FilterOperatorItem).Operator) > 0)
                        {
                            postfix.Add((MethodFilterPair)s.Pop());
                        }
                    }
                    catch
                    {
                    }

                    s.Push(mfp);
                }

                p = mfp;
            }

            // Reached only if the loop ends without meeting the sentinel, which cannot happen
            // because the sentinel is always last.
            return null;
        }
    }
}
