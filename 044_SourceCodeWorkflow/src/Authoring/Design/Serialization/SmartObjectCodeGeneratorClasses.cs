/*
 * Builds CodeDom source for a process's executable items and writes it into each extender project
 * as one context source file. ProcessCodeGenerator owns a compile unit and a namespace. On
 * Generate it clears the namespace and lets every executable item in every execution layer add its
 * type declarations. Write then renders the unit in each extender project's language. Each
 * generator derived from ExecutableItemCodeGenerator declares a context class with rule-specific
 * members and nests an ExtenderConfig class, whose properties read and write configuration values
 * through the context's ResolverManager. Many CodeDom fragments live in static fields, are built
 * once, and the same object instances are then added to every generated class.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections;

using SourceCode.Workflow.Authoring;
using SourceCode.ProjectSystem;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    /// <summary>
    /// Base for generators that emit a context class for one executable item. The constructor adds
    /// a Configuration property backed by a nested ExtenderConfig instance. Generate either emits
    /// the class plus that nested class or, when the item has no extender, drops the class from the
    /// output collection.
    /// </summary>
    internal abstract class ExecutableItemCodeGenerator : ContextCodeGenerator
    {
        /// <summary>
        /// The item whose extender supplies the class name and the configuration entries.
        /// </summary>
        private ExecutableItem _executableItem;
        /// <summary>
        /// Emits the nested ExtenderConfig class. It is created in the constructor so it can insert
        /// that class into this generator's Class.
        /// </summary>
        private ExtenderCodeGenerator _extenderCodeGenerator;

        // Extender Configuration property fields
        private static CodeMemberField _configMemberField;
        /// <summary>
        /// Shared across all instances: each generated constructor receives the same statement
        /// object, "_config = new ExtenderConfig(this)".
        /// </summary>
        private static CodeAssignStatement _configNewAssignment;
        private static CodeArgumentReferenceExpression _configMemberFieldRefExp;

        /// <summary>
        /// Shared getter-only Configuration property that returns _config; the one instance is
        /// added to every generated class.
        /// </summary>
        private static CodeMemberProperty _configPropertyDec;

        /// <summary>
        /// Passes the extender's context class name to the base, so the item is expected to have an
        /// extender at construction. Generate refreshes the class name later.
        /// </summary>
        protected ExecutableItemCodeGenerator(ExecutableItem executableItem, string contextType)
            : base(executableItem.Extender.ContextClassName, contextType)
        {
            _executableItem = executableItem;
            _extenderCodeGenerator = new ExtenderCodeGenerator(this);

            // Extension Code generator begin
            if (_configMemberField == null)
            {
                _configMemberField = CodeGenHelper.CreateMemberField("ExtenderConfig", "_config", MemberAttributes.Private);
            }
            // The cached field declaration is added for each new instance, so every generated
            // class carries a private ExtenderConfig _config member.
            Class.Members.Add(_configMemberField);

            if (_configMemberFieldRefExp == null)
            {
                _configMemberFieldRefExp = new CodeArgumentReferenceExpression("_config");
            }

            if (_configNewAssignment == null)
            {
                _configNewAssignment = CodeGenHelper.CreateAssignmentStatement(_configMemberFieldRefExp
                    , new CodeObjectCreateExpression("ExtenderConfig", ThisExp));
            }
            // Adds the _config initialisation to the constructor body that the base class exposes.
            // It passes the generated context instance so that ExtenderConfig can reach it.
            Constructor.Statements.Add(_configNewAssignment);

            if (_configPropertyDec == null)
            {
                _configPropertyDec = CodeGenHelper.CreateProperty("Configuration"
                        , "ExtenderConfig", MemberAttributes.Public | MemberAttributes.Final, true, false);
                _configPropertyDec.GetStatements.Add(new CodeMethodReturnStatement(_configMemberFieldRefExp));
            }
            Class.Members.Add(_configPropertyDec);
            // Extension Code generator end
        }

        public ExecutableItem ExecutableItem
        {
            get
            {
                return _executableItem;
            }
        }

        /// <summary>
        /// With an extender, the class is renamed to the extender's current context class name
        /// before the base emits it, and the nested config class is filled afterwards. Without an
        /// extender, the class is removed from types if an earlier run added it, so no stale
        /// context class is written.
        /// </summary>
        internal protected override void Generate(CodeTypeDeclarationCollection types, GenerationOptions options)
        {
            if (_executableItem.Extender != (Extender)null)
            {
                this.SetClassName(_executableItem.Extender.ContextClassName);
                base.Generate(types, options);
                // Runs after base.Generate so the ExtenderConfig properties are rebuilt against
                // the class name set just above.
                _extenderCodeGenerator.Generate(types, options);
            }
            else
            {
                if (types.Contains(this.Class))
                {
                    types.Remove(this.Class);
                }
            }
        }

        #region Extender Code Generation
        /// <summary>
        /// Emits the ExtenderConfig class nested in the item's context class. It holds the context
        /// instance in _context and exposes one property per extender configuration entry. Each
        /// accessor rebuilds a key string in a StringBuilder and passes it to the context's
        /// ResolverManager.
        /// </summary>
        sealed class ExtenderCodeGenerator : CodeClassGeneratorBase
        {
            ExecutableItemCodeGenerator _item;
            /// <summary>
            /// Must match the type name used by the outer generator's _config field and
            /// Configuration property.
            /// </summary>
            internal const string ClassName = "ExtenderConfig";

            CodeMemberField _contextMemberField;
            CodeParameterDeclarationExpression _contextParameter;

            // Context Constructor field assignment
            static CodeArgumentReferenceExpression _contextArgRef;
            static CodeFieldReferenceExpression _contextFieldExp;
            /// <summary>
            /// Static statement "this._context = context", shared by every ExtenderConfig
            /// constructor.
            /// </summary>
            static CodeAssignStatement _contextAssignment;

            // Context reference field expression
            static CodeFieldReferenceExpression _resolverManagerRefExp;

            // Property statement partials
            static CodeVariableDeclarationStatement _declareStringBuider;
            static CodeMethodReferenceExpression _sbVarAppendExp;
            /// <summary>
            /// Produces "this._context.ResolverManager.GetValue(sb.ToString())". Getters cast its
            /// result to the property type.
            /// </summary>
            static CodeMethodInvokeExpression _invokeResManGetValueExp;
            /// <summary>
            /// Produces "this._context.ResolverManager.SetValue(sb.ToString(), value)", the last
            /// statement of each setter.
            /// </summary>
            static CodeMethodInvokeExpression _invokeResManSetValueExp;
            static CodeMethodInvokeExpression _sbToStringExp;

            // Constants required to generate the property full code
            const string sbVarName = "sb";
            const string sbVarAppend = "Append";
            const string rmMetGetValue = "GetValue";
            const string rmMetSetValue = "SetValue";
            const string sbMetToString = "ToString";

            // Known max stringbuilder string length
            const int maxStringLenth = 800;

            // Configuration entries
            List<CodeMemberProperty> _entries;

            /// <summary>
            /// The fragments that depend on the item's class, the _context field and the
            /// constructor parameter, are per instance. The rest are static and are built only
            /// while still null. Their order matters: _contextFieldExp must exist before
            /// _resolverManagerRefExp, that must exist before both ResolverManager invocations, and
            /// _sbToStringExp must exist before the SetValue call.
            /// </summary>
            public ExtenderCodeGenerator(ExecutableItemCodeGenerator item)
                :base(ClassName)
            {
                _item = item;
                // Nests ExtenderConfig inside the item's context class right away. Generate adds
                // it back if it has since been removed.
                _item.Class.Members.Add(this.Class);
                _entries = new List<CodeMemberProperty>();

                // Typed by the item's class name at construction. Generate updates this type
                // because the outer class may be renamed.
                _contextMemberField = CodeGenHelper.CreateMemberField(_item.Class.Name, "_context", MemberAttributes.Private);
                this.Class.Members.Add(_contextMemberField);
                _contextParameter = new CodeParameterDeclarationExpression(_item.Class.Name, "context");
                this.Constructor.Parameters.Add(_contextParameter);

                if (_contextArgRef == null)
                {
                    _contextArgRef = new CodeArgumentReferenceExpression("context");
                }

                if (_contextFieldExp == null)
                {
                    _contextFieldExp = new CodeFieldReferenceExpression(ThisExp, "_context");
                }

                if (_contextAssignment == null)
                {
                    _contextAssignment = CodeGenHelper.CreateAssignmentStatement(_contextFieldExp, _contextArgRef);
                }
                this.Constructor.Statements.Add(_contextAssignment);
                
                if (_declareStringBuider == null)
                {
                    _declareStringBuider = new CodeVariableDeclarationStatement(new CodeTypeReference(typeof(StringBuilder)),
                        sbVarName, new CodeObjectCreateExpression(typeof(StringBuilder)));
                }

                // Reference to sb.Append; each configuration chunk becomes a call
                // sb.Append("...").
                if (_sbVarAppendExp == null)
                {
                    _sbVarAppendExp = new CodeMethodReferenceExpression(new CodeVariableReferenceExpression(sbVarName), sbVarAppend);
                }

                if (_resolverManagerRefExp == null)
                {
                    _resolverManagerRefExp = new CodeFieldReferenceExpression(_contextFieldExp, "ResolverManager");
                }

                if (_invokeResManGetValueExp == null)
                {
                    _invokeResManGetValueExp = new CodeMethodInvokeExpression(_resolverManagerRefExp
                        , rmMetGetValue, new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(sbVarName), sbMetToString));
                }

                if (_sbToStringExp == null)
                {
                    _sbToStringExp = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(sbVarName), sbMetToString);
                }
                
                if (_invokeResManSetValueExp == null)
                {
                    _invokeResManSetValueExp = new CodeMethodInvokeExpression(_resolverManagerRefExp
                            , rmMetSetValue, new CodeExpression[] { _sbToStringExp, ValueExp });
                }
            }
            
            /// <summary>
            /// Rebuilds all configuration properties from the extender's current configuration.
            /// Each entry produces a property. Its getter appends the field's read string to sb in
            /// chunks and returns the ResolverManager value cast to the property type. Its setter
            /// does the same with the write string and then calls SetValue. With options other than
            /// Complete both strings stay empty, so the accessors contain no Append calls.
            /// </summary>
            internal protected override void Generate(CodeTypeDeclarationCollection types, GenerationOptions options)
            {
                // Set context member field type as new type
                this._contextMemberField.Type.BaseType = this._item.Class.Name;
                this._contextParameter.Type.BaseType = this._item.Class.Name;
                // The nested class may have been removed from the outer class, for example when
                // the outer Generate dropped it for lack of an extender, so it is added back once.
                if (!this._item.Class.Members.Contains(this.Class))
                {
                    this._item.Class.Members.Add(this.Class);
                }

                Extender extender = this._item.ExecutableItem.Extender;
                if( extender != null)
                {
                    // Configuration is prepared when the extender has code files or does not need
                    // compiling. The item is cast to IExtenderConfigProvider, so an item without
                    // that interface throws an InvalidCastException here.
                    if (extender.CodeFiles.Count > 0 || !extender.RequireCompilation)
                    {
                        ((IExtenderConfigProvider)this._item.ExecutableItem).PrepareConfigurationForBuild();
                    }

                    // Properties from the previous run are removed first, so repeated generation
                    // does not duplicate members.
                    foreach (CodeMemberProperty member in _entries)
                    {
                        this.Class.Members.Remove(member);
                    }
                    _entries.Clear();

                    // Entries whose field is null are skipped and produce no property.
                    foreach (KeyValuePair<string, K2Field> pair in extender.Configuration)
                    {
                        string name = pair.Key;
                        K2Field field = pair.Value;
                        if (field != null)
                        {
                            Type type = null;
                            // List fields map to array types: an IList of int becomes int[], and
                            // an IDictionary of int becomes int[][]. Other list types keep
                            // ValueType, or use string[] when it is null.
                            if (field.IsList)
                            {
                                switch (field.ListType)
                                {
                                    case ListType.IList:
                                        type = field.ValueType.MakeArrayType();
                                        break;

                                    case ListType.IDictionary:
                                        type = field.ValueType.MakeArrayType().MakeArrayType();
                                        break;

                                    default:
                                        type = field.ValueType;
                                        if (type == null)
                                        {
                                            type = typeof(string[]);
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // A scalar field with no ValueType falls back to string.
                                type = field.ValueType;
                                if (type == null)
                                {
                                    type = typeof(string);
                                }
                            }

                            CodeMemberProperty member = CodeGenHelper.CreateProperty(name, type,
                                    (System.CodeDom.MemberAttributes.Public | System.CodeDom.MemberAttributes.Final), true, false);

                            // Tracked so the next Generate can remove it.
                            _entries.Add(member);

                            string readString = string.Empty;
                            string writeString = string.Empty;
                            bool writeable = false;
                            bool readable = false;


                            // Readable fields always get a getter. The runtime read string is
                            // fetched only for Complete generation.
                            if (field.CanRead)
                            {
                                if (options == GenerationOptions.Complete)
                                {
                                    readString = ((IRuntimeDataProvider)field).GetGetRuntimeData();
                                }
                                readable = true;
                            }

                            // A setter is emitted only for writable fields made of exactly one
                            // part. A field with two parts gets a getter only, or no accessor when
                            // it is also unreadable.
                            if (field.Parts.Count == 1 && field.CanWrite)
                            {
                                if (options == GenerationOptions.Complete)
                                {
                                    writeString = ((IRuntimeDataProvider)field).GetSetRuntimeData();
                                }
                                writeable = true;
                            }

                            List<string> success = null;
                            if (readable)
                            {
                                // The same shared declaration, "StringBuilder sb = new
                                // StringBuilder()", opens every getter and setter.
                                member.GetStatements.Add(_declareStringBuider);
                                // Splitting keeps each emitted string literal at most 800
                                // characters long. A 1700-character read string becomes three
                                // Append calls of 800, 800 and 100 characters.
                                success = SplitString(readString, maxStringLenth);
                                readString = null;
                                for (int i = 0; i < success.Count; i++)
                                {
                                    member.GetStatements.Add(
                                        new CodeMethodInvokeExpression(_sbVarAppendExp,
                                                new CodePrimitiveExpression(success[i])));
                                }
                                success.Clear();
                                success = null;

                                // Casts to the property type worked out above, so a getter for an
                                // IList of int returns the resolved value cast to int[].
                                CodeCastExpression retExp =
                                    new CodeCastExpression(type, _invokeResManGetValueExp);
                                member.GetStatements.Add(new CodeMethodReturnStatement(retExp));
                                member.HasGet = true;
                            }

                            if (writeable)
                            {
                                member.SetStatements.Add(_declareStringBuider);
                                success = SplitString(writeString, maxStringLenth);
                                for (int i = 0; i < success.Count; i++)
                                {
                                    member.SetStatements.Add(
                                            new CodeMethodInvokeExpression(_sbVarAppendExp,
                                                new CodePrimitiveExpression(success[i])));
                                }
                                success.Clear();
                                success = null;
                                // Ends the setter by passing the assembled key and the incoming
                                // value to SetValue.
                                member.SetStatements.Add(_invokeResManSetValueExp);
                                member.HasSet = true;
                            }

                            // Added to the class whether or not an accessor was emitted above.
                            this.Class.Members.Add(member);
                        }
                    }
                }
            }

            /// <summary>
            /// Cuts a string into consecutive pieces of at most splitLength characters, in order.
            /// The loop continues while the last read filled the buffer. For 1600 characters with a
            /// length of 800, the reads return 800, 800 and 0, giving two pieces; an empty string
            /// gives an empty list. A null string makes the StringReader constructor throw.
            /// </summary>
            private List<string> SplitString(string stringToSplit, int splitLength)
            {
                char[] arr = new char[splitLength];
                int pass = splitLength;

                List<string> success = new List<string>();
                using (StringReader reader = new StringReader(stringToSplit))
                {
                    while (pass == splitLength)
                    {
                        pass = reader.Read(arr, 0, splitLength);
                        if (pass > 0)
                        {
                            success.Add(new string(arr, 0, pass));
                        }
                    }
                }
                return success;
            }
        }
        #endregion
    }

    /// <summary>
    /// Context class for a line rule. It adds a read-write bool LineRule property and a read-only
    /// LineInstance property, both forwarding to the same-named members reached through the base
    /// class's context reference.
    /// </summary>
    internal sealed class LineRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberProperty _lineRuleProperty;
        private static CodeMemberProperty _lineInstProperty;

        public LineRuleCodeGenerator(LineRule lineRule)
            : base(lineRule, "SourceCode.KO.LineRuleContext")
        {
            // LineRule property declaration
            if (_lineRuleProperty == null)
            {
                // Built once and shared. The getter returns ContextMemberFieldRefExp.LineRule, and
                // the setter assigns value to it.
                _lineRuleProperty = CodeGenHelper.CreateProperty("LineRule", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, true);

                //LineRule = value
                CodeFieldReferenceExpression setExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "LineRule");
                _lineRuleProperty.GetStatements.Add(new CodeMethodReturnStatement(setExp));
                _lineRuleProperty.SetStatements.Add(new CodeAssignStatement(setExp, ValueExp));
            }
            Class.Members.Add(_lineRuleProperty);

            // LineInstance property declaration
            if (_lineInstProperty == null)
            {
                // Getter-only: the generated code returns the context's LineInstance and has no
                // set statements.
                _lineInstProperty = CodeGenHelper.CreateProperty("LineInstance", "SourceCode.KO.LineInstance", MemberAttributes.Public | MemberAttributes.Final, true, false);
                _lineInstProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "LineInstance")));
            }
            Class.Members.Add(_lineInstProperty);
        }
    }

    /// <summary>
    /// Generates a CodeCompileUnit of code for a Process.
    /// </summary>
    internal class ProcessCodeGenerator : CodeGeneratorBase
    {
        /// <summary>
        /// The process whose execution layers and extender projects drive generation. It is also
        /// the lock object in Generate.
        /// </summary>
        private Process _process;
        private CodeNamespace _space;
        private CodeCompileUnit _unit;

        private static CodeAttributeArgument _assemblyVersionVal;
        private static string _assemblyAdditionalVersion;
        private static CodeAttributeDeclaration _assemblyVersionDecl;
        /// <summary>
        /// Created lazily on the first Write and shared by all instances, holding default
        /// CodeGeneratorOptions.
        /// </summary>
        private static CodeGeneratorOptions options = null;

        /// <summary>
        /// Builds the compile unit once per generator: an assembly-level InternalsVisibleTo
        /// attribute plus one namespace that Generate refills on each run.
        /// </summary>
        protected internal ProcessCodeGenerator(Process process)
        {
            _process = process;

            // The argument is a fixed assembly-name string with a value from the license provider
            // appended. Every new generator overwrites these static fields, but each unit keeps
            // the declaration it received here.
            _assemblyAdditionalVersion = "KO, PublicKey=00240000048000009400000006020000002400005253413100040000010001004B1A2225710FB53A9BF551C2ED84694255A561483A9C5590E5744E58844B649E8761559CB9FA2E59229EAF9FEF6A126497838D8CAFDB70114FA34842503C13A6B1F24D159595FF0D0E084AAD7286AD80201A281FA2ED1077BB83E5707FD6A24826B87B344AB949E79A72D7072AB569317CCC38D9208B" + K2LicenseProvider.GetLicenseKey();
            _assemblyVersionVal = new CodeAttributeArgument(new CodePrimitiveExpression(_assemblyAdditionalVersion));
            _assemblyVersionDecl = new CodeAttributeDeclaration("System.Runtime.CompilerServices.InternalsVisibleTo", _assemblyVersionVal);

            // The namespace name is prefixed with "Project_", so a process whose ExtenderNamespace
            // is "Orders" yields "Project_Orders". Generate recomputes it in case the process's
            // namespace has changed.
            _space = new CodeNamespace("Project_" + process.ExtenderNamespace);
            _unit = new CodeCompileUnit();
            _unit.AssemblyCustomAttributes.Add(_assemblyVersionDecl);
            _unit.Namespaces.Add(_space);
        }

        /// <summary>
        /// Locks on the process so concurrent runs for the same process do not interleave clearing
        /// and refilling the namespace's types.
        /// </summary>
        internal void Generate(GenerationOptions options)
        {
            lock (_process)
            {
                this._space.Name = "Project_" + _process.ExtenderNamespace;
                bool any = false;
                // Cleared first, so the unit holds only the types produced by this run's items.
                this._space.Types.Clear();
                foreach (ExecutionLayer layer in this._process.ExecutionLayers)
                {
                    foreach (ExecutableItem item in layer.ExecutableItems)
                    {
                        // Each item adds, renames or removes its own type declarations in the
                        // shared collection.
                        item.Generate(this._space.Types, options);
                        any = true;
                    }
                }

                // A process with no executable items writes nothing, leaving existing files in the
                // extender projects untouched.
                if (any)
                {
                    Write();
                }
            }
        }

        /// <summary>
        /// Renders the whole compile unit once per extender project and writes it into a single
        /// context file inside that project. Each project's Language MSBuild property picks the
        /// CodeDom provider.
        /// </summary>
        internal void Write()
        {
            if (options == null)
            {
                options = new CodeGeneratorOptions();
            }

            foreach(ExtenderProject extender in this._process.ExtenderProjects)
            {

                // Get the language from the extender project
                string language = extender.GetMSBuildProperty("Language");
                // A project without a language has no provider to choose, so Write throws and any
                // remaining projects are not written.
                if (String.IsNullOrEmpty(language))
                {
                    throw new Exception(String.Format(Resources.ErrorLanguageCannotBeRetrievedFromExtenderProject, extender.FileName));
                }

                // Generate code from the generated compile unit
                using (CodeDomProvider provider = CodeDomProvider.CreateProvider(language))
                {
                    // The file extension comes from the provider, so a C# provider yields a name
                    // ending in .cs.
                    string fileName = String.Format("KOServerContext.{0}", provider.FileExtension);
                    ProjectFile ctxFile = null;

                    // Check to see if the file already exists
                    if (extender.Files.Contains(fileName))
                    {
                        ctxFile = extender.Files[fileName];
                    }

                    // The file is created and added to the project only when it is not already
                    // listed; otherwise its contents are overwritten.
                    if (ctxFile == null)
                    {
                        ctxFile = extender.CreateNewFile() as ProjectFile;
                        ctxFile.FileName = fileName;
                        ctxFile.Type = FileTypes.File;
                        extender.Files.Add(ctxFile);
                    }

                    // Write Source to context extender file
                    using (TextWriter tw = ctxFile.GetWriter())
                    {
                        // The same shared options instance is used for every provider.
                        provider.GenerateCodeFromCompileUnit(_unit, tw, options);
                        tw.Flush();
                    }
                }

                // Saves only when the project reports changes, such as the new file added above.
                if (extender.Modified)
                {
                    extender.Save();
                }
            }
        }


        #region Properties
        protected internal CodeCompileUnit CompileUnit
        { get { return _unit; } }

        protected internal CodeNamespace Namespace
        { get { return _space; } }
        #endregion Properties
    }

    /// <summary>
    /// Escalation action context for a process. It adds two GotoActivity overloads, one taking a
    /// name and one taking a name and an expireActivity name. Each forwards its arguments to the
    /// context's GotoActivity.
    /// </summary>
    internal sealed class ProcessEscalationActionCodeGenerator : EscalationActionCodeGenerator
    {
        private static CodeMemberMethod _gotoActivityMethod;
        private static CodeMemberMethod _gotoActivityMethod2;
        private static CodeParameterDeclarationExpression _gotoNameArg;
        private static CodeMethodReferenceExpression _gotoActivityMetExpression;

        public ProcessEscalationActionCodeGenerator(EscalationAction escalationAction)
            : base(escalationAction, "SourceCode.KO.ProcessEscalationActionContext")
        {
            // The second block below reuses _gotoNameArg and _gotoActivityMetExpression, so this
            // block must run first; both are created only here.
            if (_gotoActivityMethod == null)
            {
                _gotoNameArg = new CodeParameterDeclarationExpression(typeof(string), "name");
                _gotoActivityMethod = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final, _gotoNameArg);

                _gotoActivityMetExpression = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "GotoActivity");
                _gotoActivityMethod.Statements.Add(new CodeMethodInvokeExpression(_gotoActivityMetExpression, new CodeArgumentReferenceExpression("name")));
            }
            Class.Members.Add(_gotoActivityMethod);

            // Add the other method call
            if (_gotoActivityMethod2 == null)
            {
                // Using the same method name with a second string parameter makes an overload. The
                // name parameter object is shared with the first method.
                CodeParameterDeclarationExpression arg = new CodeParameterDeclarationExpression(typeof(string), "expireActivity");
                _gotoActivityMethod2 = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final, _gotoNameArg, arg);

                _gotoActivityMethod2.Statements.Add(
                    new CodeMethodInvokeExpression(_gotoActivityMetExpression, 
                        new CodeArgumentReferenceExpression("name"), 
                        new CodeArgumentReferenceExpression("expireActivity")));
            }
            Class.Members.Add(_gotoActivityMethod2);
        }
    }

    /// <summary>
    /// Escalation rule context for a process. It adds nothing beyond the base generator apart from
    /// the context type name it passes.
    /// </summary>
    internal sealed class ProcessEscalationRuleCodeGenerator : EscalationRuleCodeGenerator
    {
        public ProcessEscalationRuleCodeGenerator(EscalationRule escalationRule)
            : base(escalationRule, "SourceCode.KO.ProcessEscalationRuleContext")
        { }
    }

    /// <summary>
    /// Finish rule context that adds one GotoActivity(name) method forwarding to the context.
    /// </summary>
    internal sealed class ProcessFinishRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberMethod _gotoActivityMethod;

        public ProcessFinishRuleCodeGenerator(ProcessFinishRule finishRule)
            : base(finishRule, "SourceCode.KO.ProcessFinishRuleContext")
        {
            if (_gotoActivityMethod == null)
            {
                CodeParameterDeclarationExpression argName = new CodeParameterDeclarationExpression(typeof(string), "name");
                _gotoActivityMethod = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final, argName);

                CodeMethodReferenceExpression gotoMethRef = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "GotoActivity");
                _gotoActivityMethod.Statements.Add(new CodeMethodInvokeExpression(gotoMethRef, new CodeArgumentReferenceExpression("name")));
            }
            Class.Members.Add(_gotoActivityMethod);
        }
    }

    /// <summary>
    /// Start rule context that adds read-write Start (bool) and Message (string) properties, both
    /// forwarding to the same-named context members.
    /// </summary>
    internal sealed class ProcessStartRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberProperty _startProperty;
        private static CodeMemberProperty _messageProperty;

        public ProcessStartRuleCodeGenerator(ProcessStartRule startRule)
            : base(startRule, "SourceCode.KO.ProcessStartRuleContext")
        {
            // Start property
            if (_startProperty == null)
            {
                // Setting Start in the generated class assigns the context's Start, and getting it
                // reads the same member.
                _startProperty = CodeGenHelper.CreateProperty("Start", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, true);

                CodeFieldReferenceExpression startRef = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Start");
                _startProperty.GetStatements.Add(new CodeMethodReturnStatement(startRef));
                _startProperty.SetStatements.Add(new CodeAssignStatement(startRef, ValueExp));
            }
            Class.Members.Add(_startProperty);

            // Message property
            if (_messageProperty == null)
            {
                _messageProperty = CodeGenHelper.CreateProperty("Message", typeof(string), MemberAttributes.Public | MemberAttributes.Final, true, true);

                CodeFieldReferenceExpression messageRef = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Message");
                _messageProperty.GetStatements.Add(new CodeMethodReturnStatement(messageRef));
                _messageProperty.SetStatements.Add(new CodeAssignStatement(messageRef, ValueExp));
            }
            Class.Members.Add(_messageProperty);
        }
    }
}
