/*
 * Resolves a value by invoking a method named in an XML definition. OnGetValue splits MethodPath
 * into type, assembly and method name, loads that assembly from this resolver's directory, and
 * builds one argument per Input: a default value, or data resolved through ResolverManager and
 * coerced toward the declared parameter type. It then selects the method, through GetMethod when
 * inputs exist, invokes it without a target instance and converts the result by ValueType or
 * ReturnType. IsList reads an argument part's list flag. ExecuteFunction serves callers that
 * already hold argument values, resolving the type with Type.GetType and matching the method by
 * its full signature text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Collections;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Data.Resolvers.Properties;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Handles the resolving of values from a Method
    /// </summary>
    public class FunctionFieldPartResolver : RuntimeDataResolverBase
    {
        /// <summary>
        /// Creates an instance of the FunctionFieldPartResolver
        /// </summary>
        public FunctionFieldPartResolver()
        {
        }

        /// <summary>
        /// Handles the parsing of a Function and returns the result. The call to the Function is based on the end users setup of the method.
        /// The expected xml is as follows:
        /// <Parts>
        ///     <MethodPath><SourceCode.Workflow.Data.Resolvers.FunctionFieldPartResolver, SourceCode.Workflow.Data.Resolvers|Parse(valueToParse:String)></MethodPath>
        ///     <ReturnType>System.Object</ReturnType>
        ///     <Inputs>
        ///         <Input>
        ///             <Name>valueToParse</Name>
        ///             <Type>System.Object</Type>
        ///             <Value>
        ///                 <Parts>
        ///                     <Part>
        ///                         <PartType>10</PartType>
        ///                         <PartName>Step ID</PartName>
        ///                         <PartData><Properties order="1" islist="False" /></PartData>
        ///                     </Part>
        ///                 </Parts>
        ///             </Value>
        ///             <Optional>false</Optional>
        ///             <Deferred>false</Deferred>
        ///         </Input>
        ///     </Inputs>
        /// </Parts>
        /// </summary>
        /// <param name="data">The data to resolver, xml in a string.</param>
        /// <returns>The value from the invokation of a Method or an object array with results if this is a list.</returns>
        public override object OnGetValue(string data)
        {
            // The input is the root Parts element; malformed XML throws from Parse before any
            // lookup is made.
            XElement definition = XElement.Parse(data);
            // MethodPath is required: First throws InvalidOperationException when no direct child
            // has that name.
            XElement methodPath = definition.Elements().First(x => x.Name == "MethodPath");
            // Stays null unless a ValueType element resolves; when set, it overrides ReturnType
            // for the final conversion.
            Type coersionType = null;

            // The ValueType element is optional; when it is absent no coercion type is set.
            XElement methodValueResolverType = definition.Elements().FirstOrDefault(x => x.Name == "ValueType");
            // Type.GetType returns null for a name it cannot find, so an unresolvable ValueType
            // acts as if it were absent.
            if (methodValueResolverType != null)
                coersionType = Type.GetType(methodValueResolverType.Value);

            //Format: Namespace.Typenam, AssemblyName|Method(arg1:Type, arg2:Type)
            string[] parts = methodPath.Value.Split('|');
            // Example: "Ns.Util, Ns.Lib|Parse(x:String)" gives typeName "Ns.Util", assemblyName
            // "Ns.Lib" and methodSig "Parse(x:String)". A path without '|', or without a comma
            // before it, makes the indexing throw IndexOutOfRangeException.
            string typeName = parts[0].Split(',')[0].Trim();
            string assemblyName = parts[0].Split(',')[1].Trim();
            string methodSig = parts[1].Trim();

            //get the path of the assemblies - which for now will be all the in the same directory as the resolver
            string localAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName.Split(',')[0] + ".dll");
            //error if this is in the GAC
            if (localAssembly.Contains("SourceCode.Workflow.Data.Resolvers"))
            {
                // The test is a substring match on the whole file path, so it fires whenever the
                // resolver's own assembly name appears anywhere in the directory or file name, as
                // it does in a GAC folder.
                throw CreateException(Resources.Error_ResolverIsInGlobalAssemblyCache, "", "", null);
            }
            // The target must sit beside this resolver as AssemblyName.dll; otherwise the outer
            // else branch reports the full path that was probed.
            if (File.Exists(localAssembly))
            {
                //now load the method and type information
                Assembly asm = Assembly.LoadFile(localAssembly);
                if (asm != null)
                {
                    // Assembly.GetType needs the namespace-qualified name and returns null when
                    // the type is missing, which is reported as TypeNotFound.
                    Type type = asm.GetType(typeName);
                    if (type == null)
                        throw CreateException(Resources.Functions_TypeNotFound, methodSig, typeName, null);

                    // ReturnType is required, but a name that Type.GetType cannot find leaves
                    // outputType null, and the final ReturnType conversion is then skipped.
                    Type outputType = Type.GetType(definition.Elements().First(x => x.Name == "ReturnType").Value);
                    XElement inputs = definition.Elements().First(x => x.Name == "Inputs");
                    // These two lists grow in step, one entry per Input in document order.
                    // GetMethod compares types by position and Invoke passes values by position,
                    // so Inputs must follow the method's parameter order.
                    List<Type> methodInputTypes = new List<Type>();
                    List<object> inputValues = new List<object>();
                    foreach (XElement input in inputs.Elements())
                    {
                        string name = input.Elements().First(x => x.Name == "Name").Value;
                        // This is resolved with Type.GetType, so types outside the core library
                        // and this assembly need an assembly-qualified name.
                        Type methodInputType = Type.GetType(input.Elements().First(x => x.Name == "Type").Value);
                        methodInputTypes.Add(methodInputType);
                        // Value carries the inner Parts XML as escaped text; reading .Value
                        // unescapes it so that it can be parsed again below.
                        string pathInput = input.Elements().First(x => x.Name == "Value").Value;

                        // Convert.ToBoolean accepts "true" or "false" in any case and throws
                        // FormatException for any other text.
                        bool Optional = Convert.ToBoolean(input.Elements().First(x => x.Name == "Optional").Value);
                        bool Deferred = Convert.ToBoolean(input.Elements().First(x => x.Name == "Deferred").Value);

                        object value = null;
                        // && binds tighter than ||, so this reads (Optional && empty) || no child
                        // elements. An optional empty Value skips parsing, while a non-optional
                        // empty Value reaches XElement.Parse and throws. A Value of "<Parts/>" has
                        // zero children and so takes the default.
                        if (Optional && string.IsNullOrEmpty(pathInput) || XElement.Parse(pathInput).Elements().Count() == 0)
                        {
                            // As GetDefaultValue gives it: an empty array, a zero primitive, an
                            // empty string or null.
                            value = GetDefaultValue(methodInputType);
                        }
                        else
                        {
                            //data could array
                            bool IsList = false;
                            XElement pathResult = XElement.Parse(pathInput);
                            // Deferred inputs use only the first direct PartData child (First
                            // throws if there is none). The deferred result's Convert produces the
                            // parameter value and receives !IsList as its second argument.
                            if (Deferred)
                            {
                                XElement testValue = pathResult.Elements().First(x => x.Name == "PartData");
                                IsList = FunctionFieldPartResolver.IsList(testValue.Value);
                                value = ResolverManager.GetValueDeferred(testValue.Value).Convert(methodInputType, !IsList);
                            }
                            else
                            {
                                System.Collections.ArrayList arrData = new System.Collections.ArrayList();

                                // With exactly one child, only a PartData child is resolved; any
                                // other single child leaves value null.
                                if (pathResult.Elements().Count() == 1)
                                {
                                    XElement testValue = pathResult.Elements().FirstOrDefault(x => x.Name == "PartData");
                                    if (testValue != null)
                                    {
                                        IsList = FunctionFieldPartResolver.IsList(testValue.Value);
                                        object valueResult = ResolverManager.GetValue(testValue.Value);
                                        // A byte array passes through whole, so binary content is
                                        // never flattened. An array from a part not flagged islist
                                        // goes to K2FieldResolver.FlattenIfList. Anything else,
                                        // including arrays from list parts, passes through
                                        // unchanged.
                                        if (valueResult.GetType() == typeof(System.Byte[]))
                                        {
                                            value = valueResult;
                                        }
                                        else if (!IsList && valueResult.GetType().IsArray)
                                        {
                                            value = K2FieldResolver.FlattenIfList(valueResult);
                                        }
                                        else
                                        {
                                            value = valueResult;
                                        }
                                    }
                                }
                                else
                                {
                                    // With several children, each PartData is resolved on its own
                                    // and other elements are skipped, giving one arrData entry per
                                    // part in document order.
                                    foreach (XElement item in pathResult.Elements().Where(x => x.Name == "PartData"))
                                    {

                                        object fchVal = ResolverManager.GetValue(item.Value);
                                        // Strings bound for a DateTime parameter are parsed here
                                        // with DateTime.Parse under the current culture, which
                                        // throws FormatException on text it cannot parse.
                                        if (fchVal is string && methodInputType == typeof(System.DateTime))
                                        {
                                            fchVal = DateTime.Parse((string)fchVal);
                                        }

                                        arrData.Add(fchVal);
                                    }
                                    //for the input, check if the list flag is set, if the property is not an array and the return has multiple rows
                                    //peel back the array by one level
                                    value = K2FieldResolver.BuildReturnValue(arrData, methodInputType, methodInputType.IsArray, ListType.None);
                                }
                            }

                            //conversion
                            if (methodInputType == typeof(System.DateTime) && value is string)
                            {
                                // On failure TryParse leaves result at DateTime.MinValue, and that
                                // is the value passed on.
                                DateTime result;
                                DateTime.TryParse((string)value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces | System.Globalization.DateTimeStyles.AssumeLocal, out result);
                                value = result;
                            }
                            else if (methodInputType == typeof(bool) && value is string)
                            {
                                // bool.Parse accepts "True" or "false" in any case, with
                                // surrounding whitespace, and throws FormatException otherwise.
                                value = bool.Parse((string)value);
                            }
                            else if (methodInputType != typeof(object) && value.GetType() != methodInputType)
                            {
                                // Other mismatches try Convert.ChangeType: for example, "42" for
                                // an Int32 parameter becomes 42. If the conversion throws, as for
                                // "abc", the original value is kept and any mismatch surfaces at
                                // Invoke.
                                object originalValue = value;
                                try { value = Convert.ChangeType(value, methodInputType); }
                                catch { value = originalValue; }
                            }

                            //if the input is an array, is not getting an array, and the typecode is not an object
                            //okay, this is a messy hack ;-)
                            if (methodInputType.IsArray
                                && methodInputType.GetElementType() != typeof(object)
                                && value.GetType().IsArray && methodInputType != value.GetType())
                            {
                                // Rebuilds an array whose type differs from the parameter's array
                                // type, element by element. For example, object[] {"1","2"} for an
                                // int[] parameter becomes int[] {1, 2}. A failing element
                                // conversion throws, unlike the single-value case above, and
                                // object[] parameters are left as received.
                                Type targetType = methodInputType.GetElementType();
                                var list = new List<object>();
                                foreach (object item in (IEnumerable)value)
                                {
                                    list.Add(Convert.ChangeType(item, targetType));
                                }
                                // Array.CreateInstance yields an array of the exact element type;
                                // list.ToArray() would give object[], which would not bind to a
                                // typed array parameter.
                                Array array = Array.CreateInstance(targetType, list.Count);
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    array.SetValue(list[i], i);
                                }
                                value = array;
                            }
                        }
                        //coersion hack for methods that are expecting a single value
                        if (methodInputType.IsArray && !value.GetType().IsArray)
                        {
                            // This runs for both defaulted and resolved inputs. A lone value for
                            // an array parameter becomes a one-element array: "5" for int[] gives
                            // int[] {5}. This ChangeType is not guarded, so a value that cannot be
                            // converted throws.
                            Array retValue = Array.CreateInstance(methodInputType.GetElementType(), 1);
                            value = Convert.ChangeType(value, methodInputType.GetElementType());
                            retValue.SetValue(value, 0);
                            value = retValue;
                        }

                        // Multidimensional parameter types are rejected only here, after the value
                        // has been built, and with a plain Exception rather than CreateException.
                        if (methodInputType.IsArray && methodInputType.GetArrayRank() > 1)
                            throw new Exception(Resources.Functions_DoesNotSupportMultidimensionalArray);

                        inputValues.Add(value);
                    }

                    //execute with inputs if it exists
                    object methodResult = null;
                    // Only the name before '(' is used, so "Parse(x:String)" gives "Parse"; the
                    // parameter text in the signature plays no part in matching here.
                    string methodName = methodSig.Split('(')[0].Trim();
                    // Methods with parameters are matched by parameter types. Methods with none
                    // take the parameterless overload of that name.
                    if (inputValues.Count > 0)
                    {
                        // type.GetMethods() lists public methods; GetMethod chooses among those
                        // with this name using the Input types.
                        MethodInfo mi = GetMethod(methodInputTypes, type.GetMethods(), methodName);
                        if (mi == null)
                            throw CreateException(Resources.Functions_MethodNotFound, methodSig, null, null);
                        try
                        {
                            // A null target means only static methods can succeed. Exceptions
                            // raised inside the method arrive wrapped in
                            // TargetInvocationException, so that is usually the type name in the
                            // message, with the real error further down the inner-exception chain.
                            methodResult = mi.Invoke(null, inputValues.ToArray());
                        }
                        catch (Exception ex)
                        {
                            throw CreateException(Resources.Functions_MethodException, methodSig, ex.GetType().Name, ex);
                        }
                    }
                    else
                    {
                        //execute with no inputs
                        MethodInfo mi = type.GetMethod(methodName, Type.EmptyTypes);
                        // With no Inputs, only a public overload that takes no parameters is
                        // looked up, through Type.EmptyTypes.
                        if (mi == null)
                            throw CreateException(Resources.Functions_MethodNotFound, methodSig, null, null);
                        try
                        {
                            // The same null-target rule and exception wrapping apply as for the
                            // call with inputs.
                            methodResult = mi.Invoke(null, null);
                        }
                        catch (Exception ex)
                        {
                            throw CreateException(Resources.Functions_MethodException, methodSig, ex.GetType().Name, ex);
                        }
                    }

                    // For list results, the raw result is returned without conversion. Otherwise
                    // ValueType takes precedence over ReturnType. A null result with ReturnType
                    // set is returned as null.
                    if (base.IsList)
                        return methodResult;
                    else if (coersionType != null)
                        return Convert.ChangeType(methodResult, coersionType);
                    else if (outputType != null && methodResult != null && methodResult.GetType() != outputType)
                        return Convert.ChangeType(methodResult, outputType);
                    else
                        return methodResult;
                }
                else
                {
                    throw CreateException(Resources.Functions_AssemblyLoadFail, methodSig, assemblyName, null);
                }
            }
            else
            {
                // The message carries the full path that was probed, which lies beside the
                // executing assembly.
                throw CreateException(Resources.Functions_AssemblyNotFound, methodSig, localAssembly, null);
            }
        }

        /// <summary>
        /// Supplies the value for an input that has no data. Arrays get an empty array of their
        /// element type, primitives their zero value through Activator (0, false, '\0'), strings an
        /// empty string, and everything else null. DateTime and decimal are not primitives, so they
        /// get null.
        /// </summary>
        private static object GetDefaultValue(Type inputType)
        {
            object value;
            if (inputType.IsArray)
                value = Array.CreateInstance(inputType.GetElementType(), 0);
            else if (inputType.IsPrimitive)
                value = Activator.CreateInstance(inputType);
            else if (inputType == typeof(string))
                value = string.Empty;
            else
                value = null;
            return value;
        }

        /// <summary>
        /// The ID of the resolver
        /// </summary>
        public override string Id
        {
            get
            {
                // A constant string, so every instance reports the same Id.
                return "22d1b47c-1d4a-4a8f-9f7e-3cb991e144c6";
            }
        }

        /// <summary>
        /// Decides whether a PartData string marks a list. For data "&lt;Properties order='1'
        /// islist='True' /&gt;" the root has no text content, so the nested check is skipped and
        /// the islist attribute gives true; 'False' or a missing attribute gives false.
        /// </summary>
        internal static bool IsList(string data)
        {
            XElement definition = XElement.Parse(data);

            // Text content in the root is treated as a nested, escaped Properties element, and a
            // ListOptions child holding SingleItemOption forces false without reading islist.
            if (!string.IsNullOrEmpty(definition.Value))
            {
                try
                {
                    // Text that is not XML throws here; the empty catch ignores it, and control
                    // falls through to the attribute check.
                    XElement property = XElement.Parse(definition.Value);

                    //handles the case where parts are nested between properties
                    if (property.Name == "Properties")
                    {
                        if (property.Elements().Any(x => x.Name == "ListOptions"))
                        {
                            if (property.Elements().First(x => x.Name == "ListOptions").Elements().Any(x => x.Name == "SingleItemOption"))
                                return false;
                        }
                    }
                }
                catch
                {
                }
            }
            foreach (XAttribute attribute in definition.Attributes())
            {
                // Attribute names compare case-insensitively, so islist, IsList and ISLIST all
                // count. The first match decides, and Convert.ToBoolean throws on text other than
                // true or false.
                if (attribute.Name.ToString().Equals("islist", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToBoolean(attribute.Value);
            }

            return false;
        }

        /// <summary>
        /// Chooses which overload to call from the public methods of the type.
        /// </summary>
        private MethodInfo GetMethod(List<Type> inputTypes, MethodInfo[] methods, string name)
        {
            List<MethodInfo> methodCollection = new List<MethodInfo>();

            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name == name)
                    methodCollection.Add(methods[i]);
            }

            // A lone method with this name is returned without its parameters being checked, so
            // any type mismatch only surfaces at Invoke. When no method has this name, the loop
            // does nothing and null is returned.
            if (methodCollection.Count == 1)
                return methodCollection[0];

            List<Type> methodInputTypes = new List<Type>();
            foreach (MethodInfo mi in methodCollection)
            {
                // The list is reused for each candidate, so it is cleared before each one is read.
                methodInputTypes.Clear();
                foreach (ParameterInfo pi in mi.GetParameters())
                {
                    methodInputTypes.Add(pi.ParameterType);
                }
                if (methodInputTypes.Count == inputTypes.Count)
                {
                    bool found = true;
                    for (int i = 0; i < inputTypes.Count; ++i)
                    {
                        // Types must be identical: an Input declared System.Object does not match
                        // a String parameter. The first exact match in GetMethods order wins.
                        if (inputTypes[i] != methodInputTypes[i])
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                        return mi;
                }
            }
            //should never kick hopefully ;-)
            return null;
        }

        /// <summary>
        /// The format's {0} receives the method signature and {1} receives argumentTwo; a null
        /// argumentTwo formats as empty.
        /// </summary>
        private static Exception CreateException(string format, string methodName, string argumentTwo, Exception innerException)
        {
            return new Exception(string.Format(format, methodName, argumentTwo), innerException);
        }

        /// <summary>
        /// Executes a method
        /// </summary>
        /// <param name="methodPath"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object ExecuteFunction(string methodPath, object[] parameters)
        {
            // A null argument array is treated as a call with no arguments.
            parameters = parameters ?? new object[] { };

            // If there are any null arguments passed in then we should bail and needn't execute the method.
            for (var i = 0; i < parameters.Length; i++)
            {
                // A single null argument returns null before the type or method is looked up, so
                // even an unknown type raises no error in that case.
                if (parameters[i] == null)
                {
                    return null;
                }
            }

            // Unlike OnGetValue, the whole part before '|' goes to Type.GetType, so it may be an
            // assembly-qualified name such as "Ns.Util, Ns.Lib", and the assembly is found by
            // Type.GetType's normal resolution rather than by file path.
            string[] parts = methodPath.Split('|');
            string typeName = parts[0].Trim();
            string methodSig = parts[1].Trim();

            Type type = Type.GetType(typeName);

            if (type == null)
                throw CreateException(Resources.Functions_TypeNotFound, methodSig, typeName, null);

            // methodSig must equal MethodInfo.ToString() exactly, and that text includes the
            // return type and parameter types. Only public static methods are considered,
            // inherited ones included through FlattenHierarchy.
            var mii = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                .Where(x => x.ToString() == methodSig);

            //should handle overloads as well
            MethodInfo mi = mii.FirstOrDefault();

            if (mi == null)
            {
                throw CreateException(Resources.Functions_MethodNotFound, methodSig, typeName, null);
            }

            // The caller's array is converted in place, so its elements change after the call. It
            // must have at least as many entries as the method has parameters, or the indexing
            // throws; extra entries make Invoke throw, which is wrapped below.
            var sigParams = mi.GetParameters();
            for (int i = 0; i < sigParams.Length; ++i)
            {
                // Parameters are converted in place. For example, the string "3" becomes 3 for an
                // Int32 parameter. Only arguments that are not already instances of the parameter
                // type go through ChangeType.
                if (sigParams[i] != null && sigParams[i].ParameterType != typeof(object) && !sigParams[i].ParameterType.IsInstanceOfType(parameters[i]))
                {
                    parameters[i] = Convert.ChangeType(parameters[i], sigParams[i].ParameterType);
                }
            }

            try
            {
                // Errors from Invoke, including exceptions thrown inside the method, are rethrown
                // with the Functions_MethodException message, which names the exception type.
                return mi.Invoke(null, parameters);
            }
            catch (Exception ex)
            {
                throw CreateException(Resources.Functions_MethodException, methodSig, ex.GetType().Name, ex);
            }
        }
    }
}
