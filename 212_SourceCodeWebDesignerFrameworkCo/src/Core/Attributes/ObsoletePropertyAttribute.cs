using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The property is kept for saved models only; IsError makes its use an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObsoletePropertyAttribute : Attribute
    {
        public ObsoletePropertyAttribute(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }

        public string Message { get; }

        public bool IsError { get; }
    }
}
