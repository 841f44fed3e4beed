using System;

namespace SourceCode.Framework
{
    /// <summary>
    /// Attribute used to skip validation
    /// </summary>
    public sealed class SkipValidationAttribute : Attribute
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public SkipValidationAttribute(){}
    }
}
