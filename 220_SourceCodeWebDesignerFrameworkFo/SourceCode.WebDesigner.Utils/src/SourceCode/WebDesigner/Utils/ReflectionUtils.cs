/*
 * Loads an assembly by file path or by display name, then creates objects in it or finds one of
 * its methods. A type name that cannot be found throws TypeLoadException naming both the assembly
 * and the type.
 */
using System;
using System.IO;
using System.Reflection;

namespace SourceCode.WebDesigner.Utils
{
    /// <summary>
    /// Creates the designer's plug-ins by assembly and type name: a rooted path is loaded from that file, anything
    /// else as an assembly display name.
    /// </summary>
    public static class ReflectionUtils
    {
        public static Assembly GetAssembly(string assemblyFullName)
        {
            // A rooted path such as C:\plugins\x.dll is loaded with LoadFrom; any other text is
            // taken as a display name for Load. A name that cannot be found throws from the
            // loader.
            return Path.IsPathRooted(assemblyFullName) ? Assembly.LoadFrom(assemblyFullName) : Assembly.Load(assemblyFullName);
        }

        public static object GetAssemblyTypeInstance(string assemblyFullName, string assemblyType)
        {
            // CreateInstance uses the type's public parameterless constructor and returns null
            // when no type has that name, which is turned into the exception below.
            object instance = GetAssembly(assemblyFullName).CreateInstance(assemblyType);
            if (instance == null)
                throw new TypeLoadException("Unable to load type : '" + assemblyFullName + "," + assemblyType + "'");
            return instance;
        }

        public static object GetAssemblyTypeInstance(string assemblyFullName, string assemblyType, object[] constructor)
        {
            Type type = GetAssembly(assemblyFullName).GetType(assemblyType);
            if (type == null)
                throw new TypeLoadException("Unable to load type : '" + assemblyFullName + "," + assemblyType + "'");
            // The constructor array holds the arguments, and the constructor chosen is the one
            // whose parameters fit them. A null array means the parameterless constructor.
            return Activator.CreateInstance(type, constructor);
        }

        public static MethodInfo GetMethodByType(Type assemblyType, string methodName)
        {
            // Returns null when no public method has that name, and throws AmbiguousMatchException
            // when the name is overloaded.
            return assemblyType.GetMethod(methodName);
        }
    }
}
