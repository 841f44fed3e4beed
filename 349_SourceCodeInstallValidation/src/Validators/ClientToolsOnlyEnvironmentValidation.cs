/*
 * Blocks installation when server or web components are present, reading two installer flags once
 * and caching the answer. It only shows a message, so it has nothing to tokenize or commit.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using System;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class ClientToolsOnlyEnvironmentValidation : ValidatorBase
    {
        private bool? _valid;

        public override string Message { get; set; } = $"This installer cannot be run on an environment that contains server or web components.";

        internal ClientToolsOnlyEnvironmentValidation()
        {
            InputType = ValidatorType.Message;
						MessageOnly = true;
        }

        public override void Commit()
        {
           
        }

        public override void Tokenize()
        {
           
        }

        public override bool Validate()
        {
            Log.Write("Start.");

            if (!_valid.HasValue)
            {
                // bool.Parse accepts only "True" or "False" in any case, so any other value throws
                // and leaves _valid unset for the next call.
                bool serverInstalled = bool.Parse(SmartVariables.GetSmartVariable("[ServerInstalled]"));
                bool webInstalled = bool.Parse(SmartVariables.GetSmartVariable("[WebInstalled]"));
                _valid = !(serverInstalled || webInstalled);
            }

            Log.Write($"Valid: {_valid}");
            return _valid.Value;
           
        }
    }
}
