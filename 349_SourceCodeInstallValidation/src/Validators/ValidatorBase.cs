/*
 * Defines what every validator shares: XML-serializable settings plus three steps that concrete
 * classes supply. Tokenize resolves variables, Validate checks them and Commit stores results. By
 * default, the only output is OutputVariable.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public abstract class ValidatorBase : IValidator
    {
        public string Condition { get; set; }

        public ValidatorType InputType { get; set; }

        public string ExtraMessage { get; set; }

        public abstract string Message { get; set; }

        public string Label { get; set; }

        public bool MessageOnly { get; set; }

        public string OutputVariable { get; set; }

        public bool ShowAlways { get; set; }

        public abstract void Commit();
       
        public virtual string[] GetOutputVariables()
        {
            return new string[] { OutputVariable };
        }

        public abstract void Tokenize();

        public abstract bool Validate();
    }
}
