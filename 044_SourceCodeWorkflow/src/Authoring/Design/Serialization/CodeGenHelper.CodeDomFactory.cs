/*
 * Builds CodeDOM trees and turns them into C# or Visual Basic source text. Each static factory
 * method creates one node (constructor, class, property, method, field, namespace, compile unit,
 * statement or expression) from the given names, types and member attributes, and most overloads
 * call a simpler one and then adjust its result. A caller builds members, adds them to a class
 * declaration, wraps that in a namespace and compile unit, and can pass any of these levels to
 * GenerateCode. GenerateCode picks a provider from the language value and writes the text into a
 * new StringWriter. The class holds no state, but some methods change objects passed into them.
 */
namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.IO;
    using Microsoft.CSharp;
    using SourceCode.Framework;
    using Microsoft.VisualBasic;

    internal sealed class CodeGenHelper
    {
        #region Constructors

        /// <summary>
        /// The result is public by default, with no parameters and an empty body until the caller
        /// adds statements.
        /// </summary>
        public static CodeConstructor CreateConstructor()
        {
            return CreateConstructor(MemberAttributes.Public);
        }

        public static CodeConstructor CreateConstructor(MemberAttributes attributes)
        {
            CodeConstructor constructor = new CodeConstructor();
            // This replaces the default attributes as a whole, so pass the full scope you want
            // rather than a flag to combine with the old value.
            constructor.Attributes = attributes;
            return constructor;
        }

        public static CodeConstructor CreateConstructor(params CodeParameterDeclarationExpression[] parameters)
        {
            return CreateConstructor(MemberAttributes.Public, parameters);
        }

        public static CodeConstructor CreateConstructor(MemberAttributes attributes, params CodeParameterDeclarationExpression[] parameters)
        {
            CodeConstructor constructor = CreateConstructor(attributes);
            // Parameters keep their array order, which is the order they appear in the generated
            // signature. An empty params array leaves the constructor parameterless.
            constructor.Parameters.AddRange(parameters);
            return constructor;
        }

        #endregion

        #region Create Class

        public static CodeTypeDeclaration CreateClass(string name)
        {
            // IsClass is set explicitly so the declaration is emitted as a class, not a struct,
            // interface or enum.
            return new CodeTypeDeclaration(name) { IsClass = true };
        }

        public static CodeTypeDeclaration CreateClass(string name, string comment)
        {
            CodeTypeDeclaration dec = CreateClass(name);
            // A non-doc CodeCommentStatement becomes a single-line comment placed above the class
            // declaration.
            dec.Comments.Add(new CodeCommentStatement(comment));
            return dec;
        }

        public static CodeTypeDeclaration CreateClass(string name, Type baseType)
        {
            return new CodeTypeDeclaration(name) { BaseTypes = { new CodeTypeReference(baseType) } };
        }

        public static CodeTypeDeclaration CreateClass(string name, Type baseType, string codeTypeReference)
        {
            CodeTypeDeclaration dec = new CodeTypeDeclaration(name);
            // Only the base type's short Name is used, without its namespace, so that namespace
            // must be imported for the output to compile. The string becomes the reference's one
            // type argument.
            dec.BaseTypes.Add(new CodeTypeReference(baseType.Name, new CodeTypeReference(codeTypeReference)));
            return dec;
        }

        public static CodeTypeDeclaration CreateClass(string name, string comment, Type baseType)
        {
            // The comment is added first, then the base type.
            CodeTypeDeclaration dec = CreateClass(name, comment);
            dec.BaseTypes.Add(new CodeTypeReference(baseType));
            return dec;
        }

        #endregion

        #region Create Property

        public static CodeMemberProperty CreateProperty(string name, Type type)
        {
            // This defaults to a public property with both accessors. The GetStatements and
            // SetStatements lists start empty and are left for the caller to fill.
            return CreateProperty(name, type, MemberAttributes.Public, true, true);
        }

        public static CodeMemberProperty CreateProperty(string name, Type type, MemberAttributes attributes, bool hasGet, bool hasSet)
        {
            return new CodeMemberProperty
            {
                Name = name,
                HasGet = hasGet,
                HasSet = hasSet,
                Type = new CodeTypeReference(type),
                Attributes = attributes
            };
        }

        public static CodeMemberProperty CreateProperty(string name, string type, MemberAttributes attributes, bool hasGet, bool hasSet)
        {
            // This matches the Type overload, but the type is given by name, so it can refer to a
            // type that exists only in generated code.
            return new CodeMemberProperty
            {
                Name = name,
                HasGet = hasGet,
                HasSet = hasSet,
                Type = new CodeTypeReference(type),
                Attributes = attributes
            };
        }

        /// <summary>
        /// This returns a private field and a public, non-overridable property backed by it. For
        /// example, ("System.String", "_name", "Name") yields a private field _name, a setter with
        /// this._name = value and a getter with return _name.
        /// </summary>
        public static CodeTypeMember[] CreateGlobalProperty(string type, string variableName, string propertyName)
        {
            // CreatePrivateField returns a one-element array whose only element is a
            // CodeMemberField, which is why the cast at index 0 holds.
            CodeMemberField field = (CodeMemberField)CreatePrivateField(type, variableName)[0];
            CodeMemberProperty prop = CreateProperty(propertyName, type, MemberAttributes.Public | MemberAttributes.Final, true, true);
            // "value" is built as an argument reference, which the generators emit as the setter's
            // implicit value parameter.
            CodeAssignStatement assignStatement = CreateFieldAssignment(field.Name, "value");
            prop.SetStatements.Add(assignStatement);
            // The getter reads the field through a plain name rather than this. It resolves to the
            // same field because the getter declares no local with that name.
            CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(field.Name));
            prop.GetStatements.Add(returnStatement);
            // The array holds the field first, then the property.
            return new CodeTypeMember[] { field, prop };
        }

        #endregion

        #region Create Method

        public static CodeMemberMethod CreateMethod(string name)
        {
            // Every CreateMethod overload ends up here, so a null name is rejected for all of
            // them. An empty name is not checked.
            if (name == null)
                throw new ArgumentNullException("name");

            // The method starts as Public and keeps CodeMemberMethod's default void return type
            // unless an overload sets one.
            return new CodeMemberMethod
            {
                Name = name,
                Attributes = MemberAttributes.Public
            };
        }

        public static CodeMemberMethod CreateMethod(string name, params CodeParameterDeclarationExpression[] parameters)
        {
            CodeMemberMethod method = CreateMethod(name);
            foreach (CodeParameterDeclarationExpression expression in parameters)
            {
                method.Parameters.Add(expression);
            }
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, MemberAttributes attributes, params CodeParameterDeclarationExpression[] parameters)
        {
            // Attributes are applied first, then the parameters are appended in array order.
            CodeMemberMethod method = CreateMethod(name, attributes);
            foreach (CodeParameterDeclarationExpression expression in parameters)
            {
                method.Parameters.Add(expression);
            }
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, MemberAttributes attributes)
        {
            CodeMemberMethod method = CreateMethod(name);
            // The given value replaces the Public default as a whole.
            method.Attributes = attributes;
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, CodeTypeReference typeRef)
        {
            if (typeRef == null)
                throw new ArgumentNullException("typeRef");

            CodeMemberMethod method = CreateMethod(name);
            method.ReturnType = typeRef;
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, string returnType)
        {
            // Unlike the Type and CodeTypeReference overloads, this one also rejects an empty
            // string. Both null and empty raise ArgumentNullException.
            if (string.IsNullOrEmpty(returnType))
                throw new ArgumentNullException("returnType");

            CodeMemberMethod method = CreateMethod(name);
            method.ReturnType = new CodeTypeReference(returnType);
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, Type returnType)
        {
            if (returnType == null)
                throw new ArgumentNullException("returnType");

            CodeMemberMethod method = CreateMethod(name);
            method.ReturnType = new CodeTypeReference(returnType);
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, Type returnType, MemberAttributes attributes)
        {
            // The returnType null check runs inside this call, before any attributes are applied.
            CodeMemberMethod method = CreateMethod(name, returnType);
            method.Attributes = attributes;
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, CodeTypeReference typeRef, MemberAttributes attributes)
        {
            CodeMemberMethod method = CreateMethod(name, typeRef);
            method.Attributes = attributes;
            return method;
        }

        public static CodeMemberMethod CreateMethod(string name, string returnType, MemberAttributes attributes)
        {
            CodeMemberMethod method = CreateMethod(name, returnType);
            method.Attributes = attributes;
            return method;
        }

        #endregion

        #region Create Code Compile Unit

        public static CodeCompileUnit CreateCompileUnit(CodeNamespace nameSpace)
        {
            return new CodeCompileUnit { Namespaces = { nameSpace } };
        }

        public static CodeCompileUnit CreateCompileUnit(string nameSpace, CodeTypeDeclaration code)
        {
            // This overload always adds exactly one import, the string passed here.
            return CreateCompileUnit(nameSpace, code, "SourceCode.KO");
        }

        public static CodeCompileUnit CreateCompileUnit(string nameSpace, CodeTypeDeclaration code, params string[] importNameSpaces)
        {
            // The namespace is created fresh here, so the given type becomes its only member.
            return CreateCompileUnit(CreateNamespace(nameSpace, importNameSpaces), code);
        }

        public static CodeCompileUnit CreateCompileUnit(CodeNamespace nameSpace, CodeTypeDeclaration code)
        {
            // The type is added to the caller's own namespace object, and the compile unit holds
            // that same instance, so later changes to it show up in every unit built from it.
            nameSpace.Types.Add(code);
            return new CodeCompileUnit { Namespaces = { nameSpace } };
        }

        #endregion

        #region Create Namespace

        public static CodeNamespace CreateNamespace(string name)
        {
            return new CodeNamespace(name);
        }

        public static CodeNamespace CreateNamespace(string name, params string[] importNameSpaces)
        {
            CodeNamespace nameSpace = CreateNamespace(name);
            // Imports are added in the given order, and an empty list adds none.
            foreach (string importNameSpace in importNameSpaces)
            {
                nameSpace.Imports.Add(new CodeNamespaceImport(importNameSpace));
            }
            return nameSpace;
        }

        #endregion

        #region Create Provider

        /// <summary>
        /// Helper method to set up the code generation provider, based on the language chosen in designer
        /// </summary>
        /// <param name="language">the scripting language (C#/VB) of the sourcecode</param>
        /// <returns>returns CodeDomProvider corresponding to given language</returns>
        private static CodeDomProvider CreateProvider(SupportedLanguages language)
        {
            // For any value other than CSharp or VBDotNet, the provider stays null and is returned
            // as null.
            CodeDomProvider provider = null;

            if (language == SupportedLanguages.CSharp)
                provider = new CSharpCodeProvider();
            else if (language == SupportedLanguages.VBDotNet)
                provider = new VBCodeProvider();

            return provider;
        }

        #endregion

        #region Generate Code

        public static StringWriter GenerateCode(CodeCompileUnit compileUnit, SupportedLanguages language)
        {
            CodeDomProvider provider = CreateProvider(language);
            StringWriter writer = new StringWriter();
            CodeGeneratorOptions options = new CodeGeneratorOptions();
            // "C" bracing puts each opening brace on its own line, instead of the default "Block"
            // style that keeps it on the same line.
            options.BracingStyle = "C";
            provider.GenerateCodeFromCompileUnit(compileUnit, writer, options);
            // The returned writer holds the generated text, and callers read it with ToString.
            return writer;
        }

        public static StringWriter GenerateCode(CodeNamespace nameSpace, SupportedLanguages language)
        {
            CodeDomProvider provider = CreateProvider(language);
            StringWriter writer = new StringWriter();
            CodeGeneratorOptions options = new CodeGeneratorOptions();
            options.BracingStyle = "C";
            // This writes just the namespace block with its imports and types, not a whole compile
            // unit.
            provider.GenerateCodeFromNamespace(nameSpace, writer, options);
            return writer;
        }

        public static StringWriter GenerateCode(CodeTypeMember member, SupportedLanguages language)
        {
            CodeDomProvider provider = CreateProvider(language);
            StringWriter writer = new StringWriter();
            CodeGeneratorOptions options = new CodeGeneratorOptions();
            options.BracingStyle = "C";
            // This writes a single member with no enclosing class or namespace, so the text is a
            // fragment rather than a compilable file.
            provider.GenerateCodeFromMember(member, writer, options);
            return writer;
        }

        #endregion

        #region Create Field

        public static CodeVariableDeclarationStatement CreateField(Type type, string name)
        {
            // FullName makes the declaration carry the namespace-qualified type name. The result
            // is a local-variable statement for a method body, not a class member.
            return CreateField(type.FullName, name);
        }

        public static CodeVariableDeclarationStatement CreateField(string type, string name)
        {
            return new CodeVariableDeclarationStatement(type, name);
        }

        public static CodeVariableDeclarationStatement CreateField(Type type, string name, object initValue)
        {
            return CreateField(type.FullName, name, initValue);
        }

        public static CodeVariableDeclarationStatement CreateField(string type, string name, object initValue)
        {
            // initValue is wrapped as a literal, and only primitives, strings and null can be
            // emitted that way. For example, (typeof(int), "count", 5) gives int count = 5; in C#.
            return new CodeVariableDeclarationStatement(type, name)
            {
                InitExpression = new CodePrimitiveExpression(initValue)
            };
        }

        public static CodeTypeMember[] CreatePrivateField(string type, string fieldName)
        {
            // The field is wrapped in a one-element array, and CreateGlobalProperty reads element
            // 0 of it.
            CodeMemberField field = CreateMemberField(type, fieldName, MemberAttributes.Private);

            return new CodeTypeMember[] { field };
        }

        #endregion

        #region Create Statement

        public static CodeConditionStatement CreateIfStatement(CodeExpression left, CodeBinaryOperatorType op, CodeExpression right, CodeStatement[] trueStatements)
        {
            // The condition is built as left op right. For example, (x, ValueEquality, 0) emits if
            // (x == 0) in C#.
            return new CodeConditionStatement(new CodeBinaryOperatorExpression(left, op, right), trueStatements);
        }

        public static CodeConditionStatement CreateIfStatement(CodeExpression left, CodeBinaryOperatorType op, CodeExpression right, CodeStatement[] trueStatements, CodeStatement[] falseStatements)
        {
            CodeConditionStatement statement = CreateIfStatement(left, op, right, trueStatements);
            // False statements are appended after the statement is built. An empty array leaves
            // FalseStatements empty, so no else branch appears in the output.
            statement.FalseStatements.AddRange(falseStatements);

            return statement;
        }

        public static CodeConditionStatement CreateIfStatement(CodeExpression condition, CodeStatementCollection trueStatements)
        {
            // The CodeConditionStatement constructor takes an array, so the collection is copied
            // element by element in the same order. The collection itself is not attached.
            CodeStatement[] trueStatement = new CodeStatement[trueStatements.Count];

            for (int i = 0; i < trueStatements.Count; i++)
                trueStatement[i] = trueStatements[i];


            return new CodeConditionStatement(condition, trueStatement);
        }

        public static CodeConditionStatement CreateIfStatement(CodeExpression condition, CodeStatementCollection trueStatements, CodeStatementCollection falseStatements)
        {
            CodeConditionStatement statement = CreateIfStatement(condition, trueStatements);
            statement.FalseStatements.AddRange(falseStatements);
            return statement;
        }
        /// <summary>
        /// Creates a while loop in the code with the condition and code statements.
        /// </summary>
        /// <param name="condition">The condition for this while statement.</param>
        /// <param name="executeStatements">The code statements to execute if the condition is true.</param>
        /// <returns>A CodeIterationStatement loop with the given condition and statements.</returns>
        public static CodeIterationStatement CreateWhileStatement(CodeExpression condition, CodeStatementCollection executeStatements)
        {
            // The generated loop declares a variable named testInt, so a body that declares its
            // own testInt in the same scope would clash with it.
            CodeVariableDeclarationStatement initExpression = new CodeVariableDeclarationStatement(typeof(int), "testInt", new CodePrimitiveExpression(0));
            CodeVariableReferenceExpression testInt = new CodeVariableReferenceExpression("testInt");
            CodeIterationStatement loop = new CodeIterationStatement();
            loop.InitStatement = initExpression;
            // The test testInt < 1 stays true while testInt is still 0.
            loop.TestExpression = new CodeBinaryOperatorExpression(testInt, CodeBinaryOperatorType.LessThan, new CodePrimitiveExpression(1));
            // Adding 0 leaves testInt unchanged, so only the else branch below can end the loop.
            // For example, if the condition is true twice and then false, passes 1 and 2 run the
            // body. Pass 3 sets testInt to 1, and the test 1 < 1 then fails.
            loop.IncrementStatement = new CodeAssignStatement(testInt, new CodeBinaryOperatorExpression(testInt, CodeBinaryOperatorType.Add, new CodePrimitiveExpression(0)));
            // When the condition is false, testInt is set to 1, so the test then fails and leaves
            // the loop. When it is true, the body runs, which gives while semantics: zero passes if
            // the condition is false at the start. No snippet is used, so this form suits every
            // output language.
            CodeConditionStatement check = CreateIfStatement(condition, executeStatements);
            check.FalseStatements.Add(new CodeAssignStatement(testInt, new CodePrimitiveExpression(1)));
            loop.Statements.Add(check);
            return loop;
        }

        #endregion

        #region Create Fields

        public static CodeMemberField CreateMemberField(Type fieldType, string fieldname, MemberAttributes scope)
        {
            // scope replaces CodeMemberField's default attributes as a whole.
            return new CodeMemberField(fieldType, fieldname) { Attributes = scope };
        }

        public static CodeMemberField CreateMemberField(string type, string fieldname, MemberAttributes scope)
        {
            return new CodeMemberField(type, fieldname) { Attributes = scope };
        }

        public static CodeAssignStatement CreateFieldAssignment(string assignTo, string assignFrom)
        {
            // This emits this.assignTo = assignFrom, with assignFrom taken as a parameter name.
            // For example, ("_id", "id") gives this._id = id;
            return new CodeAssignStatement(new CodeFieldReferenceExpression
                (new CodeThisReferenceExpression(), assignTo),
                new CodeArgumentReferenceExpression(assignFrom));

        }

        public static CodeAssignStatement CreateFieldAssignment(string assignTo, string assignFromArgumentName, string assignFromFieldNameOfArgument)
        {
            // This reads a field of a parameter. For example, ("_name", "other", "Name") gives
            // this._name = other.Name;
            return new CodeAssignStatement(new CodeFieldReferenceExpression
                (new CodeThisReferenceExpression(), assignTo),
                new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(assignFromArgumentName), assignFromFieldNameOfArgument));

        }

        public static CodeAssignStatement CreateAssignmentStatement(CodeExpression assignTo, CodeExpression expressionToAssign)
        {
            return new CodeAssignStatement(assignTo, expressionToAssign);
        }

        public static CodeAssignStatement CreateAssignmentStatement(string assignTo, CodeExpression expressionToAssign)
        {
            // The target is a plain name, so it can be a local, or a field written without this.
            return new CodeAssignStatement(new CodeVariableReferenceExpression(assignTo), expressionToAssign);
        }

        public static CodeAssignStatement AssignObjectCreateToMemberField(string assignTo, string memberType, string argumentName, string FieldNameOfArgument)
        {
            // This builds one constructor argument from a field of a parameter. For example,
            // ("_list", "Items", "src", "Data") gives this._list = new Items(src.Data);
            return new CodeAssignStatement(new CodeFieldReferenceExpression
                (new CodeThisReferenceExpression(), assignTo),
                new CodeObjectCreateExpression(memberType, new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(argumentName), FieldNameOfArgument)));
        }

        public static CodeAssignStatement AssignObjectCreateToMemberField(string assignTo, string memberType, params CodeExpression[] arguments)
        {
            // Unlike the other overload, the target here is a plain variable reference, not
            // this.field, and any number of constructor arguments is passed through, including
            // none.
            return new CodeAssignStatement(new CodeVariableReferenceExpression(assignTo),
                new CodeObjectCreateExpression(memberType, arguments));

        }

        #endregion

        #region Create Expression

        public static CodeVariableReferenceExpression CreateVariableReferenceExpression(string variableName)
        {
            return new CodeVariableReferenceExpression(variableName);
        }

        public static CodeBinaryOperatorExpression CreateBinaryOperatorExpression(CodeExpression left, CodeBinaryOperatorType operatorType, CodeExpression right)
        {
            return new CodeBinaryOperatorExpression(left, operatorType, right);
        }

        public static CodePrimitiveExpression CreatePrimitiveExpression(object value)
        {
            return new CodePrimitiveExpression(value);
        }

        public static CodeStatement CreateStatement(string statement)
        {
            // Snippet text is copied into the output verbatim. It must already be valid in the
            // target language, because it is not translated between C# and VB.
            return new CodeSnippetStatement(statement);
        }

        public static CodeStatement CreateStatementFromExpression(CodeExpression expression)
        {
            // This wraps an expression, such as a method call, as a standalone statement, and the
            // generator adds the terminator the language needs.
            return new CodeExpressionStatement(expression);
        }

        #endregion
    }
}
