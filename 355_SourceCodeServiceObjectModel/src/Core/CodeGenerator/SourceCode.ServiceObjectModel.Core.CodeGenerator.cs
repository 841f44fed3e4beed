/*
 * Builds C# or VB.NET source text as strings from reflected component, module, function, structure
 * and selection-field metadata. Lang 1 produces C# and Lang 2 produces VB.NET, and every method
 * that takes Lang returns an empty string for any other value. CreateSnippet dispatches on the
 * kind of metadata object. For a web service, a function snippet is assembled from
 * CreateMethodStub, CreateGatewayInvoke and CreateMethodInvoke. GetDataTypeDeclarer resolves the
 * type name that all declaration builders write. CreateCustomMethodInvoke and the two
 * CreateCustomParameterMapping overloads emit C# only, declaring arguments, applying mappings and
 * calling an internal_ method, and all members are static with no shared state.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using SourceCode.ServiceObjectModel;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;

namespace SourceCode.ServiceObjectModel.Core.CodeGenerator
{
    /// <summary>
    /// Helps with the generation of the Data type declarations
    /// </summary>
    public class CodeSnippetGenerator
    {
        /// <summary>
        /// Resolves the fully qualified type name to write for a parameter. Both structure kinds
        /// live under Namespace.Name.Types.ModuleName, and a table structure adds a "Collection"
        /// prefix; for example namespace "A", name "B", module "M" and structure "Order" give
        /// "A.B.Types.M.CollectionOrder". Both structure kinds report ValueType true, so callers
        /// initialize them with new instead of null. Any other kind is mapped to a CLR type through
        /// the runtime Converter.
        /// </summary>
        public static DataTypeDeclarer GetDataTypeDeclarer(ComponentInformation Component, ReflectedModule Module, ReflectedParameter Parameter)
        {
            ReflectedStructure structure;

            switch (Parameter.TypeDeclarer)
            {
                case (Types.TableStructure):
                    structure = (ReflectedStructure)(Module.Structures[Parameter.StructureIdentifier]);
                    string strNamespaceName = Component.GeneratorInformation.Namespace + "." + Component.GeneratorInformation.Name +
                               ".Types." + Module.GeneratorInformation.Name + ".Collection" + structure.FriendlyName;
                    return new DataTypeDeclarer(strNamespaceName, true);

                case (Types.Structure):
                    structure = (ReflectedStructure)(Module.Structures[Parameter.StructureIdentifier]);
                    return new DataTypeDeclarer(Component.GeneratorInformation.Namespace + "." + Component.GeneratorInformation.Name +
                                ".Types." + Module.GeneratorInformation.Name + "." + structure.FriendlyName, true);
                default:
                    // The converter receives the declared datatype together with length and
                    // numeric scale, and its Datatype result is cast to System.Type.
                    System.Type t1 = (System.Type)(SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype);
                    // A by-ref type prints with a trailing '&' (for example "System.Int32&"), so
                    // the '&' is stripped from the name. IsValueType is read from the element type
                    // because a by-ref Type itself never reports being a value type.
                    return new DataTypeDeclarer(t1.ToString().Replace("&", ""), (t1.IsByRef ? t1.GetElementType() : t1).IsValueType);
            }
        }

        /// <summary>
        /// Subclass used for the GetDataTypeDeclarer
        /// </summary>
        public class DataTypeDeclarer
        {
            /// <summary>
            /// Type name exactly as written into generated declarations and signatures.
            /// </summary>
            public string Name;
            /// <summary>
            /// When true, declaration builders emit "= new Name()" as the initializer; otherwise
            /// they emit null (C#) or Nothing (VB).
            /// </summary>
            public bool ValueType;
            public DataTypeDeclarer(string Name, bool ValueType)
            {
                this.Name = Name;
                this.ValueType = ValueType;
            }
        }

        /// <summary>
        /// Helps with the generation of the method custom code mappings
        /// for a single field of a structure parameter
        /// </summary>
        internal static string CreateCustomParameterMapping(ReflectedParameter param, ReflectedParameter field, Mapping mapping)
        {
            // (char)9 is a tab; two of them indent the emitted statement, and (char)10 ends it
            // with a line feed.
            char cConstructedChar = (char)9;
            string strResult;
            // Unless Transformation equals the empty string, the target field is filled by calling
            // the generated method named by GetMethodGuid. The source is the mapped parameter, or
            // parameter.field when FieldName is set. For example, source "src" and target Order.Id
            // give "this.<guid>(src, ref Order.Id);" and without a transformation "Order.Id =
            // src;".
            if (mapping.Transformation != string.Empty)
                strResult = string.Format("this.{0}({1}, ref {2}.{3});",
                    mapping.GetMethodGuid(),
                    (mapping.FromFunction.FieldName == null) ? mapping.FromFunction.ParameterName : mapping.FromFunction.ParameterName + "." + mapping.FromFunction.FieldName, param.FriendlyName, field.FriendlyName);
            else
                strResult = string.Format("{0}.{1} = {2};", param.FriendlyName, field.FriendlyName, (mapping.FromFunction.FieldName == null) ? mapping.FromFunction.ParameterName : mapping.FromFunction.ParameterName + "." + mapping.FromFunction.FieldName);
			
            // The leading "" makes this string concatenation; without it, char + char would be
            // integer addition ('\t' + '\t' = 18).
            return "" + cConstructedChar + cConstructedChar + strResult + (char)10;
        }

        /// <summary>
        /// Helps with the generation of the method custom code mappings
        /// </summary>
        internal static string CreateCustomParameterMapping(ReflectedParameter param, Mapping mapping)
        {
            // Emits one C# line that fills a whole parameter from its mapping, branching on
            // whether the parameter is flat or a structure.
            char cConstructedChar = (char)9;

            string strResult;
            string strDirection = "";

            Types t1 = param.TypeDeclarer;
            switch ((int)t1)
            {
                // For a flat parameter with a transformation, the target is passed as "out" when
                // its direction is Out and as "ref" for InOut and every other direction. The
                // format places the modifier ({3}) before the name ({2}), giving "this.<guid>(src,
                // out p);".
                case ((int)Types.Flat):
                    if (mapping.Transformation != string.Empty)
                    {
                        switch (param.Direction)
                        {
                            case Direction.Out:
                                strDirection = "out";
                                break;

                            case Direction.InOut:
                                strDirection = "ref";
                                break;

                            default:
                                strDirection = "ref";
                                break;
                        }
                        strResult = string.Format("this.{0}({1}, {3} {2});",
                            mapping.GetMethodGuid(),
                            (mapping.FromFunction.FieldName == null) ? mapping.FromFunction.ParameterName : mapping.FromFunction.ParameterName + "." + mapping.FromFunction.FieldName,
                            param.FriendlyName,
                            strDirection);
                    }
                    else
                        strResult = string.Format("{0} = {1};",
                            param.FriendlyName,
                            (mapping.FromFunction.FieldName == null) ? mapping.FromFunction.ParameterName : mapping.FromFunction.ParameterName + "." + mapping.FromFunction.FieldName);
                    break;

                default:
                    // Non-flat parameters are first shallow-copied from the source parameter into
                    // the target; only ParameterName is used here, never FieldName. With a
                    // transformation, the generated-method call is appended on its own line. It is
                    // indented by its own two tabs, because the prefix added at return only
                    // indents the first line.
                    strResult = string.Format("SourceCode.ServiceObjectModel.Core.Runtime.Converter.ServiceObjectModelShallowCopy({0}, {1});", mapping.FromFunction.ParameterName, param.FriendlyName);
                    if (mapping.Transformation != string.Empty)
                    {
                        switch (param.Direction)
                        {
                            case Direction.Out:
                                strDirection = "out";
                                break;

                            case Direction.InOut:
                                strDirection = "ref";
                                break;

                            default:
                                strDirection = "ref";
                                break;
                        }

                        strResult += string.Format("\n{4}{4}this.{0}({1}, {3} {2});",
                            mapping.GetMethodGuid(),
                            mapping.FromFunction.ParameterName,
                            param.FriendlyName,
                            strDirection,
                            cConstructedChar);
                    }
                    break;
            }
            // The same two-tab prefix and line feed as the field overload, so both overloads can
            // be concatenated directly into a declarations block.
            return "" + cConstructedChar + cConstructedChar +
                strResult
                + (char)10;
        }

        /// <summary>
        /// Creates a piece of Visual C# or VB.Net code to get hold to a component instance 
        /// </summary>
        private static string CreateGatewayInvoke(ComponentInformation Component, int Lang)
        {
            // The component class is Namespace.Name.Name, and the local variable takes the
            // component name. CreateMethodInvoke then calls through that same name as
            // Name.ModuleName.Function.
            string strClassName = Component.GeneratorInformation.Namespace + "." + Component.GeneratorInformation.Name + "." + Component.GeneratorInformation.Name;
            string strVariableName = Component.GeneratorInformation.Name;

            // The C# form carries its own two-tab indent and semicolon. The VB form has neither,
            // because CreateWebServiceMethodInvoke prefixes it with tabs itself. Both pass the
            // fixed literal "USER=? PASSWD=?" to the constructor.
            if (Lang == 1)
                return String.Format("\t\t{0} {1} = new {0}(\"{2}\");\n", strClassName, strVariableName, "USER=? PASSWD=?");
            else if (Lang == 2)
                return String.Format("Dim {1} As {0} = New {0}(\"{2}\")\n", strClassName, strVariableName, "USER=? PASSWD=?");
            else
                return "";
        }

        /// <summary>
        /// Returns a piece of selection-field code for either VB.Net or C#
        /// </summary>
        public static string CreateSelectionFieldInit(ComponentInformation Component, ReflectedModule Module, ReflectedSelectionField Information, int Lang)
        {
            // Declares a local named "sel" plus the field's FriendlyName and reads it from the
            // SelectionFields indexer keyed by that same name. For example, "Region" gives
            // selRegion = SelectionFields["Region"].
            if (Lang == 1)
                return String.Format("\t\tSourceCode.ServiceObjectModel.Selections.Query.SelectionOptions sel{0} = SelectionFields[\"{0}\"];\n", Information.FriendlyName);
            else if (Lang == 2)
                return String.Format("Dim sel{0} As SourceCode.ServiceObjectModel.Selections.Query.SelectionOptions = SelectionFields(\"{0}\")\n", Information.FriendlyName);
            else
                return "";
        }

        /// <summary>
        /// Creates a piece of Visual C# or VB.Net code to initialize a Service Object Structure
        /// </summary>
        private static string CreateStructureInit(ComponentInformation Component, ReflectedModule Module, ReflectedStructure Structure, bool isStructureTable, int Lang)
        {
            // A table structure uses the Collection-prefixed class and a variable prefixed with
            // "Table". For example, structure "Order" gives "CollectionOrder TableOrder = new
            // ...CollectionOrder();", while a plain structure gives "...Order Order = new
            // ...Order();".
            string strClassName = Component.GeneratorInformation.Namespace + "." + Component.GeneratorInformation.Name +
                ".Types." + Module.GeneratorInformation.Name + "." + (isStructureTable ? "Collection" + Structure.FriendlyName : Structure.FriendlyName);

            if (Lang == 1)
                return String.Format("\t\t{1} {0} = new {1}();\n",
                    (isStructureTable ? "Table" + Structure.FriendlyName : Structure.FriendlyName),
                    strClassName);
            else if (Lang == 2)
                return String.Format("Dim {0} As {1} = New {1}()\n",
                    (isStructureTable ? "Table" + Structure.FriendlyName : Structure.FriendlyName),
                    strClassName);
            else
                return "";
        }

        /// <summary>
        /// Creates a method signature for either VB.Net or C#
        /// </summary>
        public static string CreateMethodStub(ComponentInformation Component, ReflectedModule Module, ReflectedFunction Function, int Lang)
        {
            // Selected parameters are counted first, so the ", " separator goes only between
            // selected parameters. With three selected, commas follow the first and second only,
            // and unselected parameters are skipped entirely.
            string ParameterCode = "";
            int ParametersSelected = 0;

            foreach (ReflectedParameter param in Function.Parameters)
                if (param.IsSelected)
                    ParametersSelected++;

            if (Lang == 1)
            {
                int Selected = 0;
                foreach (ReflectedParameter param in Function.Parameters)
                {
                    if (param.IsSelected)
                    {
                        // In C#, an In parameter is written bare, Out gets "out" and InOut gets
                        // "ref", each using the name resolved by GetDataTypeDeclarer.
                        if (param.Direction == Direction.In)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            ParameterCode += info.Name + " " + param.FriendlyName;
                        }
                        if (param.Direction == Direction.Out)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            ParameterCode += "out " + info.Name + " " + param.FriendlyName;
                        }
                        if (param.Direction == Direction.InOut)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            ParameterCode += "ref " + info.Name + " " + param.FriendlyName;
                        }

                        Selected++;
                        if (Selected < ParametersSelected)
                            ParameterCode += ", ";
                    }
                }
                // Returns only the signature line, with no body or semicolon; the web-service
                // builder adds the braces and body.
                return "public void " + Function.FriendlyName + " (" + ParameterCode + ")";
            }
            else if (Lang == 2)
            {
                int Selected = 0;
                foreach (ReflectedParameter param in Function.Parameters)
                {
                    if (param.IsSelected)
                    {
                        if (param.Direction == Direction.In)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            ParameterCode += String.Format("ByVal {0} As {1}", param.FriendlyName, info.Name);
                        }
                        if (param.Direction == Direction.Out)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            // VB has no out modifier, so Out and InOut parameters are both emitted
                            // as ByRef.
                            ParameterCode += String.Format("ByRef {0} As {1}", param.FriendlyName, info.Name);
                        }
                        if (param.Direction == Direction.InOut)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            ParameterCode += String.Format("ByRef {0} As {1}", param.FriendlyName, info.Name);
                        }

                        Selected++;
                        if (Selected < ParametersSelected)
                            ParameterCode += ", ";
                    }
                }
                // The VB signature is a Function with no As clause; CreateWebServiceMethodInvoke
                // closes it with "End Function".
                return "Public Function " + Function.FriendlyName + " (" + ParameterCode + ")";
            }
            else
                return "";
        }

        /// <summary>
        /// Creates a block of Visual C# or VB.net code to invoke a Server's method.
        /// </summary>
        private static string CreateWebServiceMethodInvoke(ComponentInformation Component, ReflectedModule Module, ReflectedFunction Function, int Lang)
        {
            if (Lang == 1)
            {
                // The C# web method consists of a [WebMethod] attribute, the signature, the
                // gateway instantiation and the call. Declarations are left out (WithDeclarations
                // false) because the arguments already come from the method's own parameters.
                string Signature = CreateMethodStub(Component, Module, Function, Lang);
                string GatewayInvoke = CreateGatewayInvoke(Component, Lang);
                string Body = CreateMethodInvoke(Component, Module, Function, Lang, false);
                return
                    "\t[WebMethod]\n\t" +
                    Signature +
                    "\n\t{\n" +
                    GatewayInvoke + "\n" +
                    Body + "\n\t}\n";
            }
            else if (Lang == 2)
            {
                string Signature = CreateMethodStub(Component, Module, Function, Lang);
                string GatewayInvoke = CreateGatewayInvoke(Component, Lang);
                string Body = CreateMethodInvoke(Component, Module, Function, Lang, false);
                // In VB, the attribute is followed by " _" as a line continuation so that it
                // applies to the Function on the next line.
                return
                    "\t<WebMethod()> _\n\t" + Signature + "\n\n" +
                    "\t\t" + GatewayInvoke + "\n\n" +
                    "\t\t" + Body + "\n" +
                    "\tEnd Function\n";
            }
            else
                return "";
        }

        /// <summary>
		/// Creates a block of generic code to be used in the end-result
		/// </summary>
		internal static string CreateCustomMethodInvoke(ComponentInformation Component, ReflectedModule Module, ReflectedFunction Function, Mappings CustomMappings)
		{
            // C# only: declares a local for each selected parameter and applies mappings to it. It
            // then calls this.internal_ plus the function name with the arguments in parameter
            // order, with the whole block wrapped in a #region.
            string Declarations = "";
            string Parameters = "";
            int ParametersSelected = 0;
            foreach (ReflectedParameter param in Function.Parameters)
                if (param.IsSelected)
                    ParametersSelected++;

            int Selected = 0;
            foreach (ReflectedParameter param in Function.Parameters)
            {
                if (param.IsSelected)
                {
                    // Looks up the mapping whose target is this function and parameter; a null
                    // result means the parameter gets no mapping line.
                    Mapping map = CustomMappings.GetByFunctionNameTo(Function.FriendlyName, param.FriendlyName);
                    if (param.Direction == Direction.In)
                    {
                        CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);


                        // Because GetDataTypeDeclarer reports structures as value types, structure
                        // inputs are created with new; this gives the field mappings emitted later
                        // an instance to write into.
                        Declarations += string.Format("\t\t{0} {1}{2}; //insert custom values?\n", info.Name, param.FriendlyName, info.ValueType ? " = new " + info.Name + "()" : " = null");

                        // Only mappings aimed at the whole parameter (no target FieldName) are
                        // applied here; field-level mappings are emitted further down.
                        if (map != null)
                            if (map.ToFunction.FieldName == null)
                            {
                                Declarations += CreateCustomParameterMapping(param, map);
                            }
                        
                        Parameters += param.FriendlyName;
                    }
                    if (param.Direction == Direction.Out)
                    {
                        CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                        // Primitive out parameters are declared without an initializer, because the call
                        // must assign them; structures are created so mappings can copy into them.
                        Declarations += string.Format("\t\t{0} {1}{2};\n", info.Name, param.FriendlyName, param.TypeDeclarer != Types.Flat ? " = new " + info.Name + "()" : "");
                        if (map != null)
                            if (map.ToFunction.FieldName == null)
                            {
                                Declarations += CreateCustomParameterMapping(param, map);
                            }
                                
                        Parameters += "out " + param.FriendlyName;
                    }
                    if (param.Direction == Direction.InOut)
                    {
                        CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                        Declarations += string.Format("\t\t{0} {1}{2}; //add related information?\n", info.Name, param.FriendlyName, info.ValueType ? " = new " + info.Name + "()" : " = null");
                      
                        if (map != null)
                            if (map.ToFunction.FieldName == null)
                            {
                                Declarations += CreateCustomParameterMapping(param, map);
                            }
                                
                        Parameters += "ref " + param.FriendlyName;
                    }
                    // Per-field mappings apply only to Types.Structure, not TableStructure. They
                    // are emitted after the parameter's declaration and whole-parameter mapping,
                    // so the instance already exists when fields are assigned.
                    if (param.TypeDeclarer == Types.Structure)
                    {
                        ReflectedStructure structure = (ReflectedStructure)Module.Structures[param.StructureIdentifier];
						if(structure != null)
						{
                            foreach (ReflectedParameter field in structure.Fields)
                            {
                                if (field.IsSelected)
                                {
                                    // The three-part lookup adds the field name, so each selected
                                    // field can carry its own mapping.
                                    Mapping map2 = CustomMappings.GetByFunctionNameTo(Function.FriendlyName, param.FriendlyName, field.FriendlyName);
                                    if (map2 != null)
                                    {
                                        Declarations += CreateCustomParameterMapping(param, field, map2);

                                    }
                                }
                            }
						}
                    }
                
                    Selected++;
                    if (Selected < ParametersSelected)
                        Parameters += ", ";
                }
            }


            // For example, function "GetOrder" with a selected In "id" and Out "result" ends with
            // "this.internal_GetOrder(id, out result);" inside "#region internal_GetOrder".
            return "\t\t#region internal_" + Function.FriendlyName + "\n" + Declarations + "\t\tthis." + "internal_" + Function.FriendlyName + "(" + Parameters + ");" + "\n\t\t#endregion\n";
        }

        /// <summary>
        /// Creates a block of generic code to be used in the end-result
        /// </summary>
        private static string CreateMethodInvoke(ComponentInformation Component, ReflectedModule Module, ReflectedFunction Function, int Lang, bool WithDeclarations)
        {
            // Builds a call to Name.ModuleName.Function on the component variable created by
            // CreateGatewayInvoke. Local declarations for the arguments are included only when
            // WithDeclarations is true.
            string Declarations = "";
            string Parameters = "";
            int ParametersSelected = 0;
            foreach (ReflectedParameter param in Function.Parameters)
                if (param.IsSelected)
                    ParametersSelected++;

            if (Lang == 1)
            {
                int Selected = 0;
                foreach (ReflectedParameter param in Function.Parameters)
                {
                    if (param.IsSelected)
                    {
                        if (param.Direction == Direction.In)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            Declarations += String.Format("\t\t{0} {1}{2}; //insert custom values?\n", info.Name, param.FriendlyName, info.ValueType ? " = new " + info.Name + "()" : " = null");
                            Parameters += param.FriendlyName;
                        }
                        if (param.Direction == Direction.Out)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            // C# out locals are declared without an initializer, because the
                            // called method must assign them.
                            Declarations += String.Format("\t\t{0} {1}{2};\n", info.Name, param.FriendlyName, "");
                            Parameters += "out " + param.FriendlyName;
                        }
                        if (param.Direction == Direction.InOut)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            Declarations += String.Format("\t\t{0} {1}{2}; //add related information?\n", info.Name, param.FriendlyName, info.ValueType ? " = new " + info.Name + "()" : " = null");
                            Parameters += "ref " + param.FriendlyName;
                        }
                    
                        Selected++;
                        if (Selected < ParametersSelected)
                            Parameters += ", ";
                    }
                }

                // The call is wrapped in a #region named after the function. CreateSnippet passes
                // true for WithDeclarations, and the web-service path passes false.
                return "\t\t#region " + Function.FriendlyName + "\n" + (WithDeclarations ? Declarations : "") + "\t\t" + Component.GeneratorInformation.Name + "." + Module.GeneratorInformation.Name + "." + Function.FriendlyName + "(" + Parameters + ");" + "\n\t\t#endregion\n";

            }
            else if (Lang == 2)
            {
                int Selected = 0;
                foreach (ReflectedParameter param in Function.Parameters)
                {
                    if (param.IsSelected)
                    {
                        if (param.Direction == Direction.In)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            Declarations += String.Format("Dim {0} As {1}{2} 'insert custom values?\n", param.FriendlyName, info.Name, info.ValueType ? " = new " + info.Name + "()" : " = Nothing");
                            Parameters += param.FriendlyName;
                        }
                        if (param.Direction == Direction.Out)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            // VB out locals start as Nothing, and VB arguments are passed without
                            // modifiers because ByRef is decided by the callee's signature.
                            Declarations += String.Format("Dim {0} As {1} = Nothing\n", param.FriendlyName, info.Name);
                            Parameters += param.FriendlyName;
                        }
                        if (param.Direction == Direction.InOut)
                        {
                            CodeSnippetGenerator.DataTypeDeclarer info = GetDataTypeDeclarer(Component, Module, param);
                            Declarations += String.Format("Dim {0} As {1}{2} 'add related information?\n", param.FriendlyName, info.Name, info.ValueType ? " = new " + info.Name + "()" : " = Nothing");
                            Parameters += param.FriendlyName;
                        }
                    
                        Selected++;
                        if (Selected < ParametersSelected)
                            Parameters += ", ";
                    }
                }

                // VB has no #region here, so the call is bracketed by begin and end comment lines
                // instead.
                return "'Begin of method: " + Function.FriendlyName + "\n" + (WithDeclarations ? Declarations : "") + Component.GeneratorInformation.Name + "." + Module.GeneratorInformation.Name + "." + Function.FriendlyName + "(" + Parameters + ")" + "\n'End of method: " + Function.FriendlyName + "\n";
            }
            else
                return "";
        }

        /// <summary>
        /// Creates a piece of code of the selected language for the given information.
        /// </summary>
        public static string CreateSnippet(ComponentInformation Component, ReflectedModule Module, object Information, bool isStructureTable, int Lang, bool IsWebService)
        {
            // Dispatches on the runtime type of Information: a function becomes a call (web-method
            // or plain), a structure an initialization and a selection field a lookup. Anything
            // else yields the gateway instantiation when Component is non-null, and an empty
            // string otherwise. isStructureTable matters only for structures.
            if (Information is ReflectedFunction)
            {
                if (IsWebService)
                    return CreateWebServiceMethodInvoke(Component, Module, (ReflectedFunction)Information, Lang);
                else
                    return CreateMethodInvoke(Component, Module, (ReflectedFunction)Information, Lang, true);
            }
            else if (Information is ReflectedStructure)
            {
                return CreateStructureInit(Component, Module, (ReflectedStructure)Information, isStructureTable, Lang);
            }
            else if (Information is ReflectedSelectionField)
            {
                return CreateSelectionFieldInit(Component, Module, (ReflectedSelectionField)Information, Lang);
            }
            else if (Component != null)
            {
                return CreateGatewayInvoke(Component, Lang);
            }
            else
                return String.Empty;
        }
    }
}
