using System;
using System.Text;
using System.CodeDom.Compiler;

using Microsoft.CSharp;

namespace SourceCode.EventBus.Utils.ReflectionUtils
{
    [Serializable]
    public static class DynamicAssemblyUtils
    {
        /// <summary>
        /// Builds the assembly using the code passed in
        /// </summary>
        /// <param name="code">the source code for the assembly we will compile</param>
        /// <param name="outputPath">the physical path to save the assembly to repecting write acess for anonymous user</param>
        public static void BuildAssembly(string code, string outputPath)
        {
            //files must not be locked after this method ends
            using (CSharpCodeProvider csc = new CSharpCodeProvider())
            {
                CompilerParameters cp = null;
                CompilerResults cr = null;
            
                try
                {
                    //setup the compiler
                    cp = new CompilerParameters();

                    cp.OutputAssembly = outputPath;
                    cp.GenerateExecutable = false;
                    // Written to disk rather than kept in memory, so the output file must be
                    // writable at outputPath.
                    cp.GenerateInMemory = false;

                    cr = csc.CompileAssemblyFromSource(cp, code);

                    // Warnings alone do not fail the build; only errors throw.
                    if (cr.Errors.HasErrors)
                    {
                        StringBuilder error = new StringBuilder("Compiler Errors :\r\n");
                        foreach (CompilerError err in cr.Errors)
                        {
                            error.AppendFormat("Line {0},{1}\t: {2}\n", err.Line, err.Column, err.ErrorText);
                        }
                        throw new Exception(error.ToString());
                    }
                }
                finally
                {
                    cr = null;
                    cp = null;
                }
            }
        }
    }
}
