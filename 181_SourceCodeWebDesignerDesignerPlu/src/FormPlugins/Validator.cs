using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    /// <summary>
    /// Used to validate Processes or Snippets.
    /// </summary>
    /// <remarks>
    /// This class will not be instantiated until required. Also, instances of this class are
    /// kept only for the duration of the validation. The Designer Plugin may either instantiate
    /// a new Validator every iteration or cache the validator. Please take heed of any caching
    /// that may occur in the construction of the class instance.
    /// </remarks>
    public class Validator : IPluginProcessValidator
    {
        /// <summary>
        /// Provides validation for a complete Process.
        /// </summary>
        /// <param name="process">The Process object to validate.</param>
        /// <param name="xmlData">If the Process is already saved, this provides the previous plugin data.
        /// Alternatively, this will be an empty string.</param>
        /// <param name="message">Shown to the user when the validation fails or a message is reported from the validation process.</param>
        /// <returns>Whether the Process object is valid.</returns>
        public bool IsProcessValid(Process process, string xmlData, out string message)
        {
            // No check is made on process or xmlData. Every process passes, and the message is
            // always left empty.
            var hasErrors = false;

            message = string.Empty;

            return !hasErrors;
        }
    }
}
