using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// Puts the contract into the generated model file at Path; IsModelRoot marks the root type of that model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Enum)]
    public sealed class GenerateCodeAttribute : Attribute
    {
        public GenerateCodeAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public bool IsModelRoot { get; set; }

        /// <summary>
        /// Names of generic parameters the generated type leaves out.
        /// </summary>
        public string IgnoredGenericParameters { get; set; }
    }
}
