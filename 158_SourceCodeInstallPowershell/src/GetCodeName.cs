/*
 * Defines a PowerShell cmdlet that writes the string returned by Codename.GetCodename to the
 * pipeline.
 */
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "CodeName")]
    [OutputType(typeof(string))]
    public class GetCodeName : Cmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(Codename.GetCodename());
        }
    }
}
