/*
 * The static Invoke method only writes a console line, but calling it makes the runtime load this
 * assembly.
 */
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow
{
    public class PreLoadAssembly
    {
        public static void Invoke()
        {
            Console.WriteLine("CodeGen Workflow Assembly Pre-loaded");
        }
    }
}
