/*
 * Decides whether a file or directory matches a rule, testing either a path on disk or a
 * Zip.ZipEntry. Each concrete criterion implements both Evaluate overloads, so one tree of
 * criteria can be run against the filesystem or against archive entries. CompoundCriterion joins
 * two child criteria with a LogicalConjunction. SizeCriterion compares a byte length with a
 * threshold, and TypeCriterion tells directories from regular files. Setting a compound's Right
 * property also adjusts its Conjunction, so callers that want OR or XOR must set Right first and
 * Conjunction after it, or set the conjunction before Right.
 */
using System;
using System.Text;

namespace SourceCode.ComponentModel.Zip
{
    /// <summary>
    /// A SelectionCriterion determines whether a particular file or directory matches a set 
    /// of criteria, specified in terms of the file name, file attributes, or semantics.  This 
    /// is synthesized from DotNetZip to support directory traversal.
    /// </summary>
    internal abstract class SelectionCriterion
    {
        /// <summary>
        /// SizeCriterion and TypeCriterion read the filesystem in this overload, so the answer
        /// depends on what exists at that path when it is called.
        /// </summary>
        internal abstract bool Evaluate(string filename);
        /// <summary>
        /// Entry overloads work from the entry's own metadata (size, directory flag) rather than
        /// from disk.
        /// </summary>
        internal abstract bool Evaluate(Zip.ZipEntry entry);
        internal virtual bool Verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Calls to this method are dropped from builds that do not define the SelectorTrace
        /// symbol, and its body does nothing either way.
        /// </summary>
        [System.Diagnostics.Conditional("SelectorTrace")]
        protected static void CriterionTrace(string format, params object[] args)
        {
        }
    }

    /// <summary>
    /// Describes a compound criterion - spelled out it might read: (name = *.xls OR name = *.yards).
    /// </summary>
    internal class CompoundCriterion : SelectionCriterion
    {
        /// <summary>
        /// Right's setter rewrites this field, so its value depends on the order in which the two
        /// are assigned.
        /// </summary>
        internal LogicalConjunction Conjunction;
        internal SelectionCriterion Left;

        private SelectionCriterion _Right;

        internal SelectionCriterion Right
        {
            get
            {
                return _Right;
            }
            set
            {
                _Right = value;
                // Clearing Right forces NONE, and the filename Evaluate then throws. Setting a
                // non-null Right while the conjunction is NONE defaults it to AND, but an OR or
                // XOR chosen earlier is kept.
                if (value == null)
                {
                    Conjunction = LogicalConjunction.NONE;
                    return;
                }
                if (Conjunction == LogicalConjunction.NONE)
                {
                    Conjunction = LogicalConjunction.AND;
                }
            }
        }

        internal override bool Evaluate(string filename)
        {
            // Left must be set, because it is always evaluated first. Right is evaluated only when
            // it can change the result.
            bool result = Left.Evaluate(filename);
            switch (Conjunction)
            {
                // Example: with AND and Left false, Right is skipped and false is returned. With
                // OR and Left true, Right is skipped and true is returned.
                case LogicalConjunction.AND:
                    if (result)
                    {
                        result = Right.Evaluate(filename);
                    }
                    break;
                case LogicalConjunction.OR:
                    if (!result)
                    {
                        result = Right.Evaluate(filename);
                    }
                    break;
                case LogicalConjunction.XOR:
                    // XOR always needs both sides, so Right is evaluated unconditionally.
                    result ^= Right.Evaluate(filename);
                    break;
                default:
                    // Reached when the conjunction is NONE, for instance after Right was set to
                    // null.
                    throw new ArgumentException("Conjunction");
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(")
                .Append((Left != null) ? Left.ToString() : "null")
                .Append(" ")
                .Append(Conjunction.ToString())
                .Append(" ")
                .Append((Right != null) ? Right.ToString() : "null")
                .Append(")");
            return sb.ToString();
        }

        internal override bool Evaluate(Zip.ZipEntry entry)
        {
            bool result = Left.Evaluate(entry);

            // Unlike the filename overload, a NONE conjunction here falls through and returns
            // Left's result alone, with no exception.
            switch (Conjunction)
            {
                case LogicalConjunction.AND:
                    if (result) result = Right.Evaluate(entry);
                    break;
                case LogicalConjunction.OR:
                    if (!result) result = Right.Evaluate(entry);
                    break;
                case LogicalConjunction.XOR:
                    result ^= Right.Evaluate(entry);
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// A Criterion that tests the size of the file to determine a match.
    /// </summary>
    internal class SizeCriterion : SelectionCriterion
    {
        internal ComparisonOperator Operator;
        internal Int64 Size;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("size ")
                .Append(EnumUtil.GetDescription(Operator))
                .Append(" ")
                .Append(Size.ToString());
            return sb.ToString();
        }

        internal override bool Evaluate(string filename)
        {
            // FileInfo.Length throws if the path does not exist or names a directory.
            System.IO.FileInfo fi = new System.IO.FileInfo(filename);
            return _Evaluate(fi.Length);
        }

        /// <summary>
        /// Example: Operator GreaterThan with Size 1024 gives true for a Length of 2048 and false
        /// for a Length of 1024.
        /// </summary>
        private bool _Evaluate(Int64 Length)
        {
            bool result = false;
            switch (Operator)
            {
                case ComparisonOperator.GreaterThanOrEqualTo:
                    result = (Length >= Size);
                    break;
                case ComparisonOperator.GreaterThan:
                    result = (Length > Size);
                    break;
                case ComparisonOperator.LesserThanOrEqualTo:
                    result = (Length <= Size);
                    break;
                case ComparisonOperator.LesserThan:
                    result = (Length < Size);
                    break;
                case ComparisonOperator.EqualTo:
                    result = (Length == Size);
                    break;
                case ComparisonOperator.NotEqualTo:
                    result = (Length != Size);
                    break;
                default:
                    throw new ArgumentException("Operator");
            }
            return result;
        }

        internal override bool Evaluate(Zip.ZipEntry entry)
        {
            // Uses the uncompressed size, so how well an entry compresses does not affect
            // matching.
            return _Evaluate(entry.UncompressedSize);
        }
    }




    /// <summary>
    /// A Criterion that tests whether a file is a Directory or a regular file.
    /// </summary>
    internal class TypeCriterion : SelectionCriterion
    {
        /// <summary>
        /// Holds 'D' or 'F' once AttributeString is set. Until then it is '\0', which Evaluate
        /// handles the same way as 'F'.
        /// </summary>
        private char ObjectType;

        internal string AttributeString
        {
            get
            {
                return ObjectType.ToString();
            }
            set
            {
                if (value.Length != 1 || (value[0] != 'D' && value[0] != 'F'))
                {
                    throw new ArgumentException("Specify a single character: either D or F");
                }
                ObjectType = value[0];
            }
        }

        internal ComparisonOperator Operator;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("type ")
                .Append(EnumUtil.GetDescription(Operator))
                .Append(" ")
                .Append(AttributeString);
            return sb.ToString();
        }

        internal override bool Evaluate(string filename)
        {
            bool result = (ObjectType == 'D')
                ? System.IO.Directory.Exists(filename)
                : System.IO.File.Exists(filename);

            // Any operator other than EqualTo inverts the test. Example: "type != D" on a regular
            // file gives Directory.Exists false, which is inverted to true.
            if (Operator != ComparisonOperator.EqualTo)
                result = !result;
            return result;
        }

        internal override bool Evaluate(Zip.ZipEntry entry)
        {
            // For an entry, 'F' simply means "not a directory", so no existence check is made.
            bool result = (ObjectType == 'D')
                ? entry.IsDirectory
                : !entry.IsDirectory;

            if (Operator != ComparisonOperator.EqualTo)
                result = !result;
            return result;
        }
    }
}
