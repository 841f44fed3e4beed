using System;
using System.IO;

using SourceCode.EventBus.Utils;
using System.Reflection;
using SourceCode.EventBus.Configuration;

namespace SourceCode.EventBus.Utils.Reflection
{
    /// <summary>
    /// This class provides reflection functions, for dynamically
    /// loading objects.
    /// </summary>
    public class ReflectionUtils
    {
        /// <summary>
        /// GetAssemblyTypeInstance()
        /// Creates an instance of an Assembly type using the Assembly name and Assembly Type name as parameters.
        /// typed object instance.
        /// </summary>
        /// <param name="assemblyFullName">Assembly Full Name.  For Example: C:/EventBuilder/Event.dll</param>
        /// <param name="assemblyType">Assembly Type Name.  For example: Event.EventBuilderClass</param>
        /// <retunrs>An instance of the assembly type.</retunrs> 

        public static object GetAssemblyTypeInstance(string assemblyFullName, string assemblyType)
        {
            Assembly asm = null;
            object instance = null;

            // Rooted paths load from file; anything else is treated as an assembly display name.
            if (Path.IsPathRooted(assemblyFullName))
            {
                asm = Assembly.LoadFrom(assemblyFullName);
            }
            else
            {
                asm = Assembly.Load(assemblyFullName);
            }

            // CreateInstance uses the parameterless constructor and returns null when the type is
            // not found.
            instance = asm.CreateInstance(assemblyType);

            if (instance != null)
            {
                return instance;
            }
            else
            {
                throw new Exception(string.Format("{1} '{0}'", assemblyFullName + "," + assemblyType, SourceCode_EventBus_Utils.UnableToLoadType));
            }
        }

        /// <summary>
        /// GetAssembly()
        /// Loads an assembly based on the assembly name passed as parameters.
        /// </summary>
        /// <param name="assemblyFullName">Assembly Full Name.  For Example: C:/EventBuilder/Event.dll</param>
        /// <retunrs>An instance of the assembly.</retunrs> 
        /// 
        public static Assembly GetAssembly(string assemblyFullName)
        {
            Assembly asm = null;
            if (Path.IsPathRooted(assemblyFullName))
            {
                asm = Assembly.LoadFrom(assemblyFullName);
            }
            else
            {
                asm = Assembly.Load(assemblyFullName);
            }

            // Load and LoadFrom throw on failure rather than returning null, so the else branch is
            // not reached by a failed load.
            if (asm != null)
            {
                return asm;
            }
            else
            {
                throw new Exception(string.Format("{1} '{0}'", assemblyFullName, SourceCode_EventBus_Utils.UnableToLoadAssembly));
            }

        }

        /// <summary>
        /// GetAssemblyType()
        /// Loads an assembly and returns an instance of the type specified as part of the assembly.
        /// </summary>
        /// <param name="assemblyFullName">Assembly Full Name.  For Example: C:/EventBuilder/Event.dll</param>
        /// <param name="assemblyType">Assembly Type Name.  For example: Event.EventBuilderClass</param>
        /// <retunrs>An instance of the assemblies type.</retunrs> 
        /// 
        public static Type GetAssemblyType(string assemblyFullName, string assemblyType)
        {
            Assembly asm = null;
            if (Path.IsPathRooted(assemblyFullName))
            {
                asm = Assembly.LoadFrom(assemblyFullName);
            }
            else
            {
                asm = Assembly.Load(assemblyFullName);
            }
            if (asm != null)
            {
                // Returns null, without throwing, when the type is not in the assembly.
                return asm.GetType(assemblyType);
            }
            else
            {
                throw new Exception(string.Format("{1} '{0}'", assemblyFullName + "," + assemblyType, SourceCode_EventBus_Utils.UnableToLoadType));
            }
        }

        /// <summary>
        /// GetAssemblyExecutionPath()
        /// Caller Assembly's absolute execution path.
        /// </summary>
        /// <retunrs>The executing path of the Assembly.</retunrs> 
        /// 
        public static string GetAssemblyExecutionPath()
        {
            // Reports the assembly calling this method, not this utility assembly.
            return Assembly.GetCallingAssembly().Location as string;
        }

        /// <summary>
        /// GetAssemblyExecutionFolderPath()
        /// Caller Assembly's executioon path without the actual assembly file name.
        /// </summary>
        /// <retunrs>The executing path of the folder conatining the Assembly.</retunrs> 
        /// 
        public static string GetAssemblyExecutionFolderPath()
        {
            string assemblyReference = Assembly.GetCallingAssembly().Location as string;
            // Cuts at the last backslash, e.g. "C:\Svc\Bus.dll" gives "C:\Svc"; a path without a
            // backslash throws.
            assemblyReference = assemblyReference.Substring(0, assemblyReference.LastIndexOf('\\'));
            return assemblyReference;
        }

        /// <summary>
        /// GetAssemblyFullname()
        /// Path to the assembly we want to get the FullName for
        /// </summary>
        /// <retunrs>The full name of the referenced assembly.</retunrs> 
        /// 
        public static string GetAssemblyFullname(string assemblyNamePath)
        {
            string fullName = "";
            if (Path.IsPathRooted(assemblyNamePath))
            {
                // GetAssemblyName reads the name from the file without loading the assembly into
                // the domain.
                fullName = AssemblyName.GetAssemblyName(assemblyNamePath).FullName;
            }
            else
            {
                fullName = Assembly.Load(assemblyNamePath).FullName;
            }
            return fullName;
        }

        /// <summary>
        /// GetMethodBySignature()
        /// Retrieve the specified method based on its signature
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="typeFullName">the name of the type to use</param>
        /// <param name="methodSignature">the method signature to get</param>
        /// <retunrs>A method info object representing the specified method.</retunrs> 
        /// 
        public static System.Reflection.MethodInfo GetMethodBySignature(string assemblyFullName, string typeFullName, string methodSignature)
        {
            return GetMethodBySignature(assemblyFullName, typeFullName, methodSignature, false, false);
        }

        /// <summary>
        /// GetMethodBySignature()
        /// Retrieve the specified method based on its signature
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="typeFullName">the name of the type to use</param>
        /// <param name="methodSignature">the method signature to get</param>
        /// <param name="publicOnly"> true to return on the public</param>
        /// <param name="staticOnly"> true to return on the static</param>
        /// <retunrs>A method info object representing the specified method.</retunrs> 
        /// 
        public static System.Reflection.MethodInfo GetMethodBySignature(string assemblyFullName, string typeFullName, string methodSignature, bool publicOnly, bool staticOnly)
        {
            System.Reflection.MethodInfo[] methods = null;
            System.Reflection.MethodInfo specifiedMi = null;

            try
            {
                Assembly asm = ReflectionUtils.GetAssembly(assemblyFullName);

                if (asm == null)
                {
                    throw new Exception(string.Format("{1} '{0}'", assemblyFullName, SourceCode_EventBus_Utils.UnableToLoadAssembly));
                }

                Type type = asm.GetType(typeFullName);
                if (type == null)
                {
                    throw new Exception(string.Format("{1} '{0}'", typeFullName, SourceCode_EventBus_Utils.UnableToLoadType));
                }

                // GetMethods returns only public methods, so publicOnly has no extra effect here.
                methods = type.GetMethods();
                if (type == null)
                {
                    throw new Exception(string.Format("{1} '{0}'", typeFullName, SourceCode_EventBus_Utils.UnableToLoadMethods));
                }

                foreach (System.Reflection.MethodInfo mi in methods)
                {
                    if (mi.ToString() == methodSignature)
                    {
                        if (!publicOnly || mi.IsPublic)
                        {
                            if (!staticOnly || mi.IsStatic)
                            {
                                specifiedMi = mi;
                                break;
                            }
                        }
                    }
                }

                if (specifiedMi == null)
                {
                    throw new Exception(string.Format("{1} '{0}'", methodSignature, SourceCode_EventBus_Utils.UnableToLoadMethod));
                }

                return specifiedMi;
            }
            catch
            {
                throw;
            }
            finally
            {
                specifiedMi = null;
                methods = null;
            }
        }

        /// <summary>
        /// GetAssemblyPathFromConfiguration()
        /// </summary>
        /// <param name="assemblyDisplayName">The friendly 'Display Name' of the assembly to get</param>
        /// <retunrs>An instance of AssemblyInfo containing assembly information.</retunrs> 
        /// 
        public static AssemblyInfo GetAssemblyPathFromConfiguration(string assemblyDisplayName)
        {
            try
            {
                foreach (AssemblyConfigurationElement ace in Config.EventBusConfiguration.Assemblies)
                {
                    // An empty or null name ends the search with null on the first element.
                    if (!string.IsNullOrEmpty(assemblyDisplayName))
                    {
                        // Match ignores case and surrounding spaces on both sides.
                        if (assemblyDisplayName.ToLower().Trim() == ace.DisplayName.ToLower().Trim())
                        {
                            AssemblyInfo ai = new AssemblyInfo(ace.DisplayName, ace.FullName);
                            Assembly asm = ReflectionUtils.GetAssembly(ace.FullName);
                            // Loads the assembly to read its file's last write time, so an entry
                            // that cannot be loaded makes the call throw.
                            ai.LastUpdated = Formatting.DateToDateTimeString(new System.IO.FileInfo(asm.Location).LastWriteTime);
                            return ai;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
            catch
            {
                throw;
            }
            finally
            {

            }
        }

        /// <summary>
        /// GetAssemblies()
        /// </summary>
        /// <retunrs>A collection of Assemblies AssembliesInfo.</retunrs> 
        /// 
        public static AssembliesInfo GetAssemblies()
        {
            return GetAssemblies(string.Empty);
        }

        /// <summary>
        /// GetAssemblies()
        /// </summary>
        /// <param name="filter">filter for assembly display names</param>
        /// <retunrs>A collection of Assemblies AssembliesInfo.</retunrs> 
        /// 
        public static AssembliesInfo GetAssemblies(string filter)
        {
            AssembliesInfo ais = null;
            AssemblyInfo ai = null;

            try
            {
                ais = new AssembliesInfo();

                foreach (AssemblyConfigurationElement ace in Config.EventBusConfiguration.Assemblies)
                {
                    // Filter is a case-insensitive prefix on display name; names shorter than the
                    // filter are skipped.
                    if (!string.IsNullOrEmpty(filter))
                    {
                        int filterLengh = filter.Length;
                        if (filterLengh <= ace.DisplayName.Length)
                        {
                            if (filter.ToLower() == ace.DisplayName.ToLower().Substring(0, filterLengh))
                            {
                                ai = new AssemblyInfo(ace.DisplayName, ace.FullName);
                                Assembly asm = ReflectionUtils.GetAssembly(ace.FullName);
                                ai.LastUpdated = Formatting.DateToDateTimeString(new System.IO.FileInfo(asm.Location).LastWriteTime);
                                ais.Add(ai);
                            }
                        }
                    }
                    else
                    {
                        ai = new AssemblyInfo(ace.DisplayName, ace.FullName);
                        Assembly asm = ReflectionUtils.GetAssembly(ace.FullName);
                        ai.LastUpdated = Formatting.DateToDateTimeString(new System.IO.FileInfo(asm.Location).LastWriteTime);
                        ais.Add(ai);
                    }
                }

                return ais;
            }
            catch
            {
                throw;
            }
            finally
            {
                ai = null;
                // Clearing the locals in finally does not affect the value already returned.
                ais = null;
            }
        }

        /// <summary>
        /// GetAssemblyClasses()
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="publicOnly"> true to return on the public</param>
        /// <retunrs>A collection of classes TypesInfo.</retunrs> 
        /// 
        public static TypesInfo GetAssemblyClasses(string assemblyFullName, bool publicOnly)
        {
            return GetAssemblyClasses(assemblyFullName, publicOnly, "");
        }

        /// <summary>
        /// GetAssemblyClasses()
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="publicOnly"> true to return on the public</param>
        /// <param name="filter">filter for class names</param>
        /// <retunrs>A collection of classes TypesInfo.</retunrs> 
        /// 
        public static TypesInfo GetAssemblyClasses(string assemblyFullName, bool publicOnly, string filter)
        {
            TypesInfo tis = null;
            TypeInfo ti = null;

            try
            {
                tis = new TypesInfo();

                Assembly asm = ReflectionUtils.GetAssembly(assemblyFullName);

                if (asm == null)
                {
                    throw new Exception(string.Format("{1} '{0}'", assemblyFullName, SourceCode_EventBus_Utils.UnableToLoadAssembly));
                }

                // GetTypes throws ReflectionTypeLoadException if any type cannot be loaded, so the
                // null check never fires.
                Type[] types = asm.GetTypes();

                if (types == null)
                {
                    throw new Exception(string.Format("{0}", SourceCode_EventBus_Utils.UnableToLoadType));
                }

                foreach (Type t in types)
                {
                    if (!publicOnly || t.IsPublic)
                    {
                        // Only classes are listed; interfaces, structs and enums are skipped,
                        // while nested and compiler-generated classes are kept.
                        if (t.IsClass)
                        {
                            if (!string.IsNullOrEmpty(filter))
                            {
                                int filterLengh = filter.Length;
                                if (filterLengh <= t.Name.Length)
                                {
                                    if (filter.ToLower() == t.Name.ToLower().Substring(0, filterLengh))
                                    {
                                        ti = new TypeInfo(t.FullName, t.Module.Name, t.Namespace, t.Name);
                                        tis.Add(ti);
                                    }
                                }
                            }
                            else
                            {
                                ti = new TypeInfo(t.FullName, t.Module.Name, t.Namespace, t.Name);
                                tis.Add(ti);
                            }
                        }
                    }
                }

                return tis;
            }
            catch
            {
                throw;
            }
            finally
            {
                ti = null;
                tis = null;
            }
        }

        /// <summary>
        /// GetMethods()
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="typeFullName">the name of the type to use</param>
        /// <param name="publicOnly"> true to return on the public</param>
        /// <param name="staticOnly"> true to return on the static</param>
        /// <retunrs>A collection of MethodsInfo for the selected class.</retunrs> 
        /// 
        public static MethodsInfo GetMethods(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly)
        {
            return GetMethods(assemblyFullName, typeFullName, publicOnly, staticOnly, "");
        }

        /// <summary>
        /// GetMethods()
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="typeFullName">the name of the type to use</param>
        /// <param name="publicOnly"> true to return on the public</param>
        /// <param name="staticOnly"> true to return on the static</param>
        /// <param name="filter">filter for method names</param>
        /// <retunrs>A collection of MethodsInfo for the selected class.</retunrs> 
        /// 
        public static MethodsInfo GetMethods(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly, string filter)
        {
            MethodsInfo mis = null;
            MethodInfo mi = null;

            try
            {
                mis = new MethodsInfo();

                // Throws a NullReferenceException when the type is not found, unlike
                // GetMethodBySignature which reports it by name.
                System.Reflection.MethodInfo[] methods = GetAssembly(assemblyFullName).GetType(typeFullName).GetMethods();

                foreach (System.Reflection.MethodInfo m in methods)
                {
                    if (!publicOnly || m.IsPublic)
                    {
                        if (!staticOnly || m.IsStatic)
                        {
                            if (!string.IsNullOrEmpty(filter))
                            {
                                int filterLengh = filter.Length;
                                if (filterLengh <= m.Name.Length)
                                {
                                    // Same case-insensitive prefix rule as the assembly and class
                                    // filters.
                                    if (filter.ToLower() != m.Name.ToLower().Substring(0, filterLengh))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            string parametersDescription = "";
                            // By-ref parameters are shown with "ref" and the trailing "&" removed,
                            // e.g. "ref Int32 count, String name".
                            foreach (System.Reflection.ParameterInfo p in m.GetParameters())
                            {
                                if (p.ParameterType.IsByRef)
                                {
                                    parametersDescription +=
                                        string.Format("ref {0} {1}, ",
                                        p.ParameterType.Name.Replace("&", ""),
                                        p.Name);
                                }
                                else
                                {
                                    parametersDescription +=
                                        string.Format("{0} {1}, ",
                                        p.ParameterType.Name.Replace("&", ""),
                                        p.Name);
                                }
                            }
                            if (!string.IsNullOrEmpty(parametersDescription))
                            {
                                // Strip the trailing ", " left after the last parameter.
                                parametersDescription = parametersDescription.Substring(0, parametersDescription.Length - 2);
                            }

                            // The signature is kept as MethodInfo.ToString() so it can be passed
                            // back to GetMethodBySignature unchanged.
                            mi = new MethodInfo(m.Name, parametersDescription, m.ToString());
                            mis.Add(mi);
                        }
                    }
                }

                return mis;
            }
            catch
            {
                throw;
            }
            finally
            {
                mi = null;
                mis = null;
            }
        }

        /// <summary>
        /// GetParameters()
        /// </summary>
        /// <param name="assemblyFullName">the name of the assembly to use</param>
        /// <param name="typeFullName">the name of the type to use</param>
        /// <param name="methodSignature">the method signature to get</param>
        /// <retunrs>A collection of parameters ParametersInfo for the selected method.</retunrs> 
        /// 
        public static ParametersInfo GetParameters(string assemblyFullName, string typeFullName, string methodSignature)
        {
            ParametersInfo pis = null;
            ParameterInfo pi = null;

            try
            {
                pis = new ParametersInfo();

                // Only public static methods qualify here; an instance method's signature fails
                // with UnableToLoadMethod.
                System.Reflection.ParameterInfo[] parameters =
                    ReflectionUtils.GetMethodBySignature(assemblyFullName,
                    typeFullName, methodSignature, true, true).GetParameters();

                foreach (System.Reflection.ParameterInfo p in parameters)
                {
                    // The "&" is removed from by-ref type names, while DataType keeps the short
                    // name as reflection reports it.
                    pi = new ParameterInfo(p.Name, p.ParameterType.FullName.Replace("&", ""), p.IsOptional, p.ParameterType.IsByRef, p.ParameterType.Name, p.ParameterType.IsArray, p.ParameterType.IsValueType);
                    pis.Add(pi);
                }

                return pis;
            }
            catch
            {
                throw;
            }
            finally
            {
                pi = null;
                pis = null;
            }
        }
    }
}
