using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation.Templates
{
    /// <summary>
    /// Base of the row-level security SQL templates: the text they write, the policy they write it
    /// for, the schema of the generated objects and the names of those objects.
    /// </summary>
    public abstract class RuntimeTextTemplateBase
    {
        /// <summary>
        /// The kinds of SQL object a policy generates.
        /// </summary>
        public enum ArtifactTypes
        {
            AclTable,
            SecurityPolicy,
            SecurityPredicate,
            PrimaryKeyConstraint,
            DefaultConstaint,
            ForeignKeyConstaint,
            UniqueIndex
        }

        /// <summary>
        /// SQL Server's longest identifier.
        /// </summary>
        private const int MaxNameLength = 128;

        private StringBuilder _generationEnvironment;
        private readonly ToStringInstanceHelper _toStringHelper = new ToStringInstanceHelper();

        /// <summary>
        /// The policy the template writes SQL for.
        /// </summary>
        internal readonly PolicyDefinition inputData;

        internal RuntimeTextTemplateBase(PolicyDefinition policy)
        {
            inputData = policy;
        }

        /// <summary>
        /// The schema of the generated ACL tables, predicates and policies.
        /// </summary>
        protected string RlsSchema => "Smartbox";

        /// <summary>
        /// The text written so far.
        /// </summary>
        protected StringBuilder GenerationEnvironment => _generationEnvironment ?? (_generationEnvironment = new StringBuilder());

        /// <summary>
        /// Formats values in the invariant culture.
        /// </summary>
        protected ToStringInstanceHelper ToStringHelper => _toStringHelper;

        /// <summary>
        /// Writes the template's text.
        /// </summary>
        public abstract string TransformText();

        /// <summary>
        /// Whether the template has the policy it writes for.
        /// </summary>
        public virtual bool ValidateInput()
        {
            return inputData != null;
        }

        /// <summary>
        /// Appends text to the output.
        /// </summary>
        protected void Write(string textToAppend)
        {
            if (!string.IsNullOrEmpty(textToAppend))
            {
                GenerationEnvironment.Append(textToAppend);
            }
        }

        /// <summary>
        /// The bracketed name of a generated object: its kind, the SmartObject it belongs to and the
        /// parts that tell it from the others of its kind, such as a second SmartObject or columns.
        /// A name longer than SQL Server allows keeps its kind and SmartObject, and a hash of the
        /// parts, so it stays the same for the same parts.
        /// </summary>
        protected string GenerateValidObjectName(ArtifactTypes artifactType, Guid smartObjectGuid, params object[] parts)
        {
            string prefix = artifactType + "_" + smartObjectGuid.ToString("N");
            string suffix = string.Concat(parts.Select(part => "_" + (part is Guid ? ((Guid)part).ToString("N") : _toStringHelper.ToStringWithCulture(part))));
            string name = prefix + suffix;

            if (name.Length > MaxNameLength)
            {
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(suffix));
                    name = prefix + "_" + BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
                }
            }

            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Formats the values written into the templates.
        /// </summary>
        public class ToStringInstanceHelper
        {
            /// <summary>
            /// The value as text in the invariant culture.
            /// </summary>
            public string ToStringWithCulture(object objectToConvert)
            {
                if (objectToConvert == null)
                {
                    throw new ArgumentNullException(nameof(objectToConvert));
                }

                var formattable = objectToConvert as IFormattable;
                return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : objectToConvert.ToString();
            }
        }
    }
}
