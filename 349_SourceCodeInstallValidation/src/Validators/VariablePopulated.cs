/*
 * Passes exactly when the variable store holds a key equal to OutputVariable. Commit and Tokenize
 * do nothing, so Validate needs no setup.
 */
using System;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class VariablePopulated : IValidator
    {
        internal VariablePopulated()
        {
            InputType = ValidatorType.Message;
        }

        public string Condition { get; set; }

        public ValidatorType InputType { get; set; }

        public string ExtraMessage { get; set; }

        public string Label { get; set; }

        public string Message { get; set; }

        public string OutputVariable { get; set; }

        public bool MessageOnly { get; set; }

        public void Commit()
        {
            // Do nothing
        }

        public void Tokenize()
        {
            // Do nothing
        }

        public bool Validate()
        {
            // Only presence counts: the value is never read, so a key with an empty value still
            // passes.
            return Store.Variables.ContainsKey(OutputVariable);
        }
    }
}
