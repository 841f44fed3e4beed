using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Takes two validation results as the same when they are of one type, with one code and
    /// message, about the same item.
    /// </summary>
    internal class ValidationResultsComparer : IEqualityComparer<ValidationResult>
    {
        public static readonly ValidationResultsComparer Default = new ValidationResultsComparer();

        public bool Equals(ValidationResult x, ValidationResult y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Type == y.Type && x.Code == y.Code && string.Equals(x.Message, y.Message)
                && Equals(x.Source, y.Source);
        }

        public int GetHashCode(ValidationResult obj)
        {
            return (obj.Message ?? string.Empty).GetHashCode() ^ obj.Code;
        }
    }
}
