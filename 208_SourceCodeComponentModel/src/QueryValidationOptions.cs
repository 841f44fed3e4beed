/*
 * Pairs a ValidationResult with a set of QueryValidationOptionsFlags bits that mark which parts to
 * include. Instances come from the factories: CreateInclude takes the flags as given, and
 * CreateExclude starts from All and clears the named bits. After that, Include, Exclude and
 * Contains work on the bit set. Serialization stores the result and the flags as an int.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.ComponentModel
{
    [Serializable]
    public class QueryValidationOptions : ISerializable
    {
        [NonSerialized]
        public static readonly QueryValidationOptionsFlags Default = QueryValidationOptionsFlags.All;

        protected QueryValidationOptions()
        {

        }

        /// <summary>
        /// Rejects a null result, so every instance from the factories has a QueryResult.
        /// </summary>
        private QueryValidationOptions(ValidationResult result, QueryValidationOptionsFlags includeflags) : this()
        {
            if (result == null)
                throw new ArgumentNullException("result");

            this.QueryResult = result;
            this.IncludeFlags = includeflags;
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected QueryValidationOptions(SerializationInfo info, StreamingContext context) : this()
        {
            this.QueryResult = (ValidationResult)info.GetValue("QueryResult", typeof(ValidationResult));
            // The stored int is cast straight back to the flags type, so every stored bit is kept
            // as it was.
            this.IncludeFlags = (QueryValidationOptionsFlags)info.GetInt32("Flags");
        }

        public ValidationResult QueryResult { get; set; }

        public QueryValidationOptionsFlags IncludeFlags { get; set; }

        public static QueryValidationOptions CreateInclude(ValidationResult result, QueryValidationOptionsFlags includeFlags)
        {
            return new QueryValidationOptions(result, includeFlags);
        }

        public static QueryValidationOptions Create(ValidationResult result)
        {
            return QueryValidationOptions.CreateInclude(result, QueryValidationOptions.Default);
        }

        public static QueryValidationOptions CreateExclude(ValidationResult result, QueryValidationOptionsFlags options)
        {
            // For example, CreateExclude(r, X) begins with All, and Exclude then clears X's bits,
            // leaving everything except X.
            var vo = new QueryValidationOptions(result, QueryValidationOptionsFlags.All);
            vo.Exclude(options);

            return vo;
        }

        public void Include(QueryValidationOptionsFlags options)
        {
            // Bitwise OR: bits already set stay set.
            this.IncludeFlags |= options;
        }

        public void Exclude(QueryValidationOptionsFlags options)
        {
            // Clears exactly the given bits; bits not named stay as they were.
            this.IncludeFlags &= ~options;
        }

        public bool Contains(QueryValidationOptionsFlags flag)
        {
            // True only when every bit of flag is set, so a combined flag needs all of its parts.
            // A zero flag always returns true.
            return (this.IncludeFlags & flag) == flag;
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("QueryResult", this.QueryResult, typeof(ValidationResult));
            info.AddValue("Flags", (int)this.IncludeFlags);
        }

        /// <summary>
        /// Equal when the results match through IsEqual and the flag bits are identical.
        /// </summary>
        public override bool Equals(object obj)
        {
            var qvo = obj as QueryValidationOptions;
            return qvo != null && qvo.QueryResult.IsEqual(this.QueryResult) && qvo.IncludeFlags == this.IncludeFlags;
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(this.QueryResult, this.IncludeFlags);
        }
    }
}
