using System;
using SourceCode.Workflow.Authoring;
using System.Reflection;
using System.IO;

namespace SourceCode.WebDesigner.DynamicEvents;
public partial class DynamicEvents
{
    public partial class ReflectionUtils
    {
        /// <summary>
        /// Gets the instance of the given assembly name 
        /// to extract the methods from the selected assembly
        /// </summary>
        /// <param name="assemblyFullName">assemblyFullName</param>
        public static Assembly GetAssembly(String assemblyFullName)
        {
            Assembly retVal = null;

            if (Path.IsPathRooted(assemblyFullName))
            {
                //the full assembly name is an absolute path
                retVal = Assembly.LoadFrom(assemblyFullName);
            }
            else
            {
                //It's assumed the assembly name is a relative path
                retVal = Assembly.Load(assemblyFullName);
            }

            // Assembly.Load and Assembly.LoadFrom throw on failure rather than returning null, so
            // this exception is reached only if a load returns null.
            if (retVal != null)
                return retVal;

            throw new Exception(string.Format("Unable to load assembly : '{0}'", assemblyFullName));
        }

        /// <summary>
        /// Gets a method using reflection 
        /// </summary>
        /// <param name="assemblyType">assemblyType from where the method must be retrieved.</param>
        /// <returns>Returns the extract method (MethodInfo) or null if not found.</returns>
        public static MethodInfo GetMethodByType(Type assemblyType, string methodName)
        {
            // This throws AmbiguousMatchException when the type has overloads with this name.
            return assemblyType.GetMethod(methodName);
        }

        /// <summary>
        /// Gets a method using reflection
        /// </summary>
        public static MethodInfo GetMethodBySignature(String assemblyFullName, String typeFullName, String methodSignature)
        {
            MethodInfo retVal = null;
            try
            {
                Assembly asm = GetAssembly(assemblyFullName);
                // GetType returns null for an unknown type name, so the loop below would then
                // throw.
                Type type = asm.GetType(typeFullName);
                foreach (MethodInfo info in type.GetMethods())
                {
                    // Matches the exact MethodInfo.ToString() text, such as "Void
                    // Run(System.String)". If several methods match, the last one wins. The result
                    // stays null when none matches.
                    if (info.ToString() == methodSignature)
                        retVal = info;
                }
            }
            finally
            {
            }

            return retVal;
        }
    }
}
