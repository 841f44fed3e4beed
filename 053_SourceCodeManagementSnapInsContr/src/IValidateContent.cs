using System.Collections.Generic;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// Defines the contract for a control that can load and save content, with support 
    /// for validating content as well as making it suitable to be hosted within a dialog.
    /// </summary>
    public interface IValidateContent
    {
        /// <summary>
        /// Loads content.
        /// </summary>
        void LoadData();

        /// <summary>
        /// Saves content.
        /// </summary>
        void SaveData();

        /// <summary>
        /// Validates the contents and returns a list of errors.
        /// </summary>
        /// <returns></returns>
        List<ValidationContentError> ValidateContent();

        /// <summary>
        /// Releases any resources and internal cached content so that if a container is loaded 
        /// again it will be as if it is brand new.
        /// </summary>
        void Deactivate();
    }
}
