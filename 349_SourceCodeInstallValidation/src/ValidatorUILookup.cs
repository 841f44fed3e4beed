/*
 * Builds the WinForms control that edits a validator. The control class is chosen from the
 * validator's InputType, and the control is given the validator after its tokens are resolved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SourceCode.Install.Validation.UI;
using SourceCode.Install.Validation.UI.Winforms;

namespace SourceCode.Install.Validation
{
    public static class ValidatorUILookup
    {
        public static Dictionary<ValidatorType, Type> WinFormsLookup = new Dictionary<ValidatorType, Type>()
        {
            { ValidatorType.ConnectionString, typeof(ConnectionStringValidator) },
            { ValidatorType.Directory, typeof(DirectoryValidator) },
            { ValidatorType.UserAndPassword, typeof(UserValidator) },
            { ValidatorType.Password, typeof(WinFormsPasswordValidator) },
            { ValidatorType.Message, typeof(UI.MessageValidator) },
            { ValidatorType.LicenseKey, typeof(LicenseValidator) },
        };
        public static ValidatorControlBase GetUserControlFor(IValidator validator)
        {
            // Resolves variables first so the control loads final values rather than raw tokens.
            validator.Tokenize();
            // An InputType missing from WinFormsLookup throws KeyNotFoundException. A mapped type
            // that is not a ValidatorControlBase yields null here.
            ValidatorControlBase control = Activator.CreateInstance(WinFormsLookup[validator.InputType]) as ValidatorControlBase;

            control.LoadValidator(validator);


            control.BorderStyle = BorderStyle.FixedSingle;
            return control;
        }
    }
}
