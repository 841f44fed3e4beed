// Stand-in for a PowerShell script block: keeps the script's text; running it needs the engine.
namespace System.Management.Automation
{
    public class ScriptBlock
    {
        ScriptBlock(string script)
        {
            Script = script;
        }

        public string Script { get; }

        public static ScriptBlock Create(string script)
        {
            return new ScriptBlock(script);
        }

        public override string ToString()
        {
            return Script;
        }
    }
}
