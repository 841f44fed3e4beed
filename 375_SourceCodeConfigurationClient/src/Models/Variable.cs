/*
 * A system variable as a token name and its value, both plain strings under lower-camel keys.
 */
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract]
    public sealed class Variable
    {
        [DataMember(Name = "variableToken")]
        public string VariableToken { get; set; }

        [DataMember(Name = "variableValue")]
        public string VariableValue { get; set; }
    }
}
