// Stand-in for PowerShell's attribute that marks a command parameter.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ParameterAttribute : Attribute
    {
        public bool Mandatory { get; set; }

        public int Position { get; set; } = int.MinValue;

        public string HelpMessage { get; set; }

        /// <summary>
        /// Null by default here, whereas PowerShell defaults it to __AllParameterSets.
        /// </summary>
        public string ParameterSetName { get; set; }

        public bool ValueFromPipeline { get; set; }

        public bool ValueFromPipelineByPropertyName { get; set; }
    }
}
