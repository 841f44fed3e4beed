/*
 * Turns component metadata (modules, functions, parameters, structures and mappings) into CodeDOM
 * trees and compiles them into assemblies. GenerateService builds one main namespace and one types
 * namespace per module. It renders each namespace to C# and saves those sources beside the output
 * file. It then adds an assembly-info source, compiles everything in one batch and returns the
 * compiler errors as text. GenerateWebService builds the component assembly through
 * GenerateService, writes .asmx files and a Web.config, splices method text into a generated
 * web-service class, compiles that and registers the result. The _componentMetaData field is set
 * by GenerateService and read while custom method bodies are built.
 */
using System;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.CSharp;

namespace SourceCode.ServiceObjectModel.Core.CodeGenerator
{
	/// <summary>
	/// Keeps two fields between calls: the generator from the constructor and the component
	/// metadata of the latest GenerateService run. Concurrent generations on one instance would
	/// share _componentMetaData.
	/// </summary>
	public class Generator
	{
		private const string WSBindingName = "ServiceObjectModelDummy";

		/// <summary>
		/// Assigned once in the constructor from the project type.
		/// </summary>
		private ICodeGenerator _codeGenerator;
		/// <summary>
		/// Component currently being generated. It is assigned at the start of GenerateService and
		/// passed to CodeSnippetGenerator in GenerateCustomMethod, so custom methods depend on
		/// GenerateService having set it first.
		/// </summary>
		private Metadata.ComponentInformation _componentMetaData;

		#region Public
		/// <summary>
		/// Only the CSharp and VBNET project types choose a provider. Any other value leaves the
		/// provider null in CreateCodeGenerator, and the CreateGenerator call there then throws
		/// NullReferenceException.
		/// </summary>
		public Generator(Metadata.ProjectType ProjectType)
		{
			_codeGenerator = CreateCodeGenerator(ProjectType);
		}
		#endregion
		#region Code File Generation
		private ICodeGenerator CreateCodeGenerator(Metadata.ProjectType ProjectType)
		{
			CodeDomProvider CodeProvider = null;
			// No default branch: an unlisted project type keeps CodeProvider null.
			switch (ProjectType)
			{
				case Metadata.ProjectType.CSharp:
					CodeProvider = new Microsoft.CSharp.CSharpCodeProvider();
					break;
				case Metadata.ProjectType.VBNET:
					CodeProvider = new Microsoft.VisualBasic.VBCodeProvider();
					break;
			}
			return CodeProvider.CreateGenerator();
		}
		/// <summary>
		/// Writes the text as UTF-8 bytes with no byte-order mark and replaces any existing file.
		/// The stream is flushed and closed even when the write throws, so no file handle is left
		/// open.
		/// </summary>
		private void SaveCodeFile(string Filepath, string Code)
		{
			FileStream SourceStream = new FileStream(Filepath, FileMode.Create, FileAccess.ReadWrite);
			try
			{
				Byte[] encoded = System.Text.Encoding.UTF8.GetBytes(Code);
				SourceStream.Write(encoded, 0, encoded.Length);
			}
			finally
			{
				SourceStream.Flush();
				SourceStream.Close();
			}
		}
		/// <summary>
		/// Picks the parameters one asynchronous half exposes. Begin gets the selected In and InOut
		/// parameters (values sent); End gets the selected Out and InOut parameters (values
		/// returned), so an InOut parameter appears in both. Any other method type returns the
		/// function's own collection, unselected parameters included. Example with selected In a,
		/// Out b, InOut c: Begin yields a, c; End yields b, c.
		/// </summary>
		private Metadata.ReflectedParameters GetDummyParameters(Metadata.ReflectedFunction Function, eMethodType MethodType)
		{
			Metadata.ReflectedParameters Parameters = new Metadata.ReflectedParameters();
			switch (MethodType)
			{
				case eMethodType.Begin:
					foreach (Metadata.ReflectedParameter param in Function.Parameters)
					{
						if (param.IsSelected)
						{
							if (param.Direction == Metadata.Direction.In || param.Direction == Metadata.Direction.InOut)
							{
								Parameters.Add(param);
							}
						}
					}
					return Parameters;
				case eMethodType.End:
					foreach (Metadata.ReflectedParameter param in Function.Parameters)
					{
						if (param.IsSelected)
						{
							if (param.Direction == Metadata.Direction.Out || param.Direction == Metadata.Direction.InOut)
							{
								Parameters.Add(param);
							}
						}
					}
					return Parameters;
				default:
					return Function.Parameters;
			}

		}
		/// <summary>
		/// Finds the parameter named by Mapping.ParameterName in one function. A null FieldName
		/// selects the whole parameter. Otherwise, for a structure or table parameter, the field
		/// with that FieldName is looked up in the module structure the parameter points to. A flat
		/// parameter with a field name does not match and the search goes on. The first hit is
		/// returned; no hit returns null.
		/// </summary>
		private Metadata.ReflectedParameter GetParameterByMapping1(Metadata.ReflectedModule Module, Metadata.ReflectedFunction Function, Metadata.FunctionParameterMapping Mapping)
		{
			foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
			{
				if (Parameter.FriendlyName == Mapping.ParameterName)
				{
					if (Mapping.FieldName == null)
					{
						return Parameter;
					}
					else if (Parameter.TypeDeclarer != Metadata.Types.Flat)
					{
						foreach (Metadata.ReflectedParameter StructParameter in Module.Structures[Parameter.StructureIdentifier].Fields)
						{
							if (StructParameter.FriendlyName == Mapping.FieldName)
							{
								return StructParameter;
							}
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Resolves a mapping endpoint against a custom function. If the mapping names the custom
		/// function itself, its own parameters are searched; otherwise the first sub-function with
		/// that friendly name is searched. Returns null when neither matches, and the caller then
		/// emits no transformation method.
		/// </summary>
		private Metadata.ReflectedParameter GetParameterByMapping(Metadata.ReflectedModule Module, Metadata.CustomFunction Function, Metadata.FunctionParameterMapping Mapping)
		{
			if (Mapping.FunctionName == Function.FriendlyName)
			{
				return GetParameterByMapping1(Module, Function, Mapping);
			}
			foreach (Metadata.ReflectedFunction SubFunction in Function.ReflectedFunctions)
			{
				if (SubFunction.FriendlyName == Mapping.FunctionName)
				{
					return GetParameterByMapping1(Module, SubFunction, Mapping);
				}
			}
			return null;
		}
		#endregion
		#region Helper
		/// <summary>
		/// Returns source text for an InterfaceDirection value, which is pasted into generated
		/// attribute arguments. InOut becomes In for Begin and Out for End, matching
		/// GetDummyParameters and GetFieldDirection. Any unhandled direction yields an empty
		/// string.
		/// </summary>
		private string GetInterfaceDirection(Metadata.Direction Direction, eMethodType MethodType)
		{
			switch (Direction)
			{
				case Metadata.Direction.In:
					return "SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.In";
				case Metadata.Direction.Out:
					return "SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.Out";
				case Metadata.Direction.InOut:
					switch (MethodType)
					{
						case eMethodType.Begin:
							return "SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.In";
						case eMethodType.End:
							return "SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.Out";
						default:
							return "SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.InOut";
					}
			}
			return "";
		}
		/// <summary>
		/// CodeDOM counterpart of GetInterfaceDirection. InOut becomes In for Begin, Out for End
		/// and Ref otherwise, so a normal synchronous method takes InOut parameters by ref. Unknown
		/// directions default to In.
		/// </summary>
		private System.CodeDom.FieldDirection GetFieldDirection(Metadata.Direction Direction, eMethodType MethodType)
		{
			switch (Direction)
			{
				case Metadata.Direction.In:
					return System.CodeDom.FieldDirection.In;
				case Metadata.Direction.Out:
					return System.CodeDom.FieldDirection.Out;
				case Metadata.Direction.InOut:
					switch (MethodType)
					{
						case eMethodType.Begin:
							return System.CodeDom.FieldDirection.In;
						case eMethodType.End:
							return System.CodeDom.FieldDirection.Out;
						default:
							return System.CodeDom.FieldDirection.Ref;
					}
			}
			return System.CodeDom.FieldDirection.In;
		}
		/// <summary>
		/// Maps the backend package to the text placed in the generated communication-mode
		/// attribute. Both RFC package values share one indicator, and any other package gets a
		/// marker string.
		/// </summary>
		private string GetCommunicationModeIndicator(Server.Runtime.Backend.SupportedPackages Mode)
		{
			switch (Mode)
			{
				case Server.Runtime.Backend.SupportedPackages.RFC:
				case Server.Runtime.Backend.SupportedPackages.RFC_BACKEND:
					return "RFC";
				case Server.Runtime.Backend.SupportedPackages.QUERIES:
					return "QUERY";
				default:
					return "_UNKNOWN_MODE_";
			}
		}
		#endregion

		#region Generate Methods / Parameters
		/// <summary>
		/// Declares a scalar parameter named by FriendlyName, with its type from
		/// Converter.ToServiceObjectModelType using datatype, length and scale. Outside interfaces
		/// it adds a ServiceObjectModelMethodParameter attribute holding the backend Name, the Flat
		/// type and the direction, tying the C# parameter to its backend parameter.
		/// </summary>
		private void GenerateFlatParameter(bool bIsInterface, System.CodeDom.CodeMemberMethod Method, Metadata.ReflectedModule Module, Metadata.ReflectedParameter Parameter, eMethodType MethodType)
		{
			System.CodeDom.CodeParameterDeclarationExpression cCodeParameter = new System.CodeDom.CodeParameterDeclarationExpression(Core.Runtime.Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype, Parameter.FriendlyName);
			cCodeParameter.Direction = GetFieldDirection(Parameter.Direction, MethodType);
			if (!bIsInterface)
			{
				CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();

				CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter");
				// The backend Name is wrapped in quotes inside a raw snippet, so it is written
				// verbatim rather than escaped as a primitive string would be. FriendlyName names
				// the C# parameter, while Name goes into the attribute.
				CodeAttributeArgument argument = new CodeAttributeArgument(new CodeSnippetExpression("\"" + Parameter.Name  + "\""));
				attribute.Arguments.Add(argument);

				argument = new CodeAttributeArgument(new CodeSnippetExpression("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Flat, " + GetInterfaceDirection(Parameter.Direction, MethodType)));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);

				cCodeParameter.CustomAttributes = attributes;
			}
			Method.Parameters.Add(cCodeParameter);
		}

		/// <summary>
		/// Declares a parameter typed Types.&lt;module&gt;.&lt;structure&gt;. GenerateStructure
		/// gives the structure class that same name in the module's types namespace.
		/// </summary>
		private void GenerateStructureParameter(bool bIsInterface, System.CodeDom.CodeMemberMethod Method, Metadata.ReflectedModule Module, Metadata.ReflectedParameter Parameter, eMethodType MethodType)
		{
			Metadata.ReflectedStructure structure = Module.Structures[Parameter.StructureIdentifier];

			// For End methods and Out parameters, an assignment of a new structure object is added
			// to the method body, e.g. <param> = new Types.<module>.<structure>(). This gives
			// outbound structure parameters an object before any later statements fill or replace
			// it.
			if (MethodType == eMethodType.End || Parameter.Direction == Metadata.Direction.Out)
			{
				System.CodeDom.CodeVariableReferenceExpression var_ref = new CodeVariableReferenceExpression(Parameter.FriendlyName);
				Method.Statements.Add(new CodeAssignStatement(var_ref, new CodeObjectCreateExpression("Types." + Module.GeneratorInformation.Name + "." + structure.FriendlyName)));
			}

			System.CodeDom.CodeParameterDeclarationExpression cCodeParameter = new System.CodeDom.CodeParameterDeclarationExpression("Types." + Module.GeneratorInformation.Name + "." + structure.FriendlyName, Parameter.FriendlyName);
			cCodeParameter.Direction = GetFieldDirection(Parameter.Direction, MethodType);
			if (!bIsInterface)
			{
				CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();

				CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter");
				CodeAttributeArgument argument = new CodeAttributeArgument(new CodeSnippetExpression("\"" + Parameter.Name  + "\""));
				attribute.Arguments.Add(argument);

				argument = new CodeAttributeArgument(new CodeSnippetExpression("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Structure, " + GetInterfaceDirection(Parameter.Direction, MethodType)));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);

				cCodeParameter.CustomAttributes = attributes;
			}
			Method.Parameters.Add(cCodeParameter);
		}

		/// <summary>
		/// Works like the structure case, but the parameter type is the collection class
		/// Types.&lt;module&gt;.Collection&lt;structure&gt;. Outside interfaces it adds three
		/// attributes: ServiceObjectModelMethodParameter with TableStructure, XmlArray naming the
		/// collection type, and XmlArrayItem naming the element type. Both XML attributes set
		/// IsNullable to false.
		/// </summary>
		private void GenerateTableParameter(bool bIsInterface, System.CodeDom.CodeMemberMethod Method, Metadata.ReflectedModule Module, Metadata.ReflectedParameter Parameter, eMethodType MethodType)
		{
			Metadata.ReflectedStructure structure = Module.Structures[Parameter.StructureIdentifier];

			System.CodeDom.CodeParameterDeclarationExpression cCodeParameter = new System.CodeDom.CodeParameterDeclarationExpression("Types." + Module.GeneratorInformation.Name + ".Collection" + structure.FriendlyName, Parameter.FriendlyName);
			cCodeParameter.Direction = GetFieldDirection(Parameter.Direction, MethodType);
			if (!bIsInterface)
			{
				CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();

				CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter");
				CodeAttributeArgument argument = new CodeAttributeArgument(new CodeSnippetExpression("\"" + Parameter.Name  + "\""));
				attribute.Arguments.Add(argument);

				argument = new CodeAttributeArgument(new CodeSnippetExpression("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.TableStructure, " + GetInterfaceDirection(Parameter.Direction, MethodType)));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);

				cCodeParameter.CustomAttributes = attributes;

				// XmlArray and XmlArrayItem are written by short name; the generated file resolves
				// them through its System.Xml.Serialization import.
				attribute = new CodeAttributeDeclaration("XmlArray");

				argument = new CodeAttributeArgument(new CodeSnippetExpression("\"Types." + Module.GeneratorInformation.Name + ".Collection" + structure.FriendlyName + "\""));
				attribute.Arguments.Add(argument);

				argument = new CodeAttributeArgument("IsNullable", new CodeSnippetExpression("false"));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);


				attribute = new CodeAttributeDeclaration("XmlArrayItem");
				argument = new CodeAttributeArgument(new CodeSnippetExpression("\"Types." + Module.GeneratorInformation.Name + "." + structure.FriendlyName + "\""));
				attribute.Arguments.Add(argument);

				argument = new CodeAttributeArgument("IsNullable", new CodeSnippetExpression("false"));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);

				cCodeParameter.CustomAttributes = attributes;

			}

			// Outbound and End collection parameters start as a new empty collection: <param> =
			// new Types.<module>.Collection<structure>().
			if (MethodType == eMethodType.End || Parameter.Direction == Metadata.Direction.Out)
			{
				System.CodeDom.CodeVariableReferenceExpression var_ref = new CodeVariableReferenceExpression(Parameter.FriendlyName);
				Method.Statements.Add(new CodeAssignStatement(var_ref, new CodeObjectCreateExpression("Types." + Module.GeneratorInformation.Name + ".Collection" + structure.FriendlyName)));
			}

			Method.Parameters.Add(cCodeParameter);
		}
		/// <summary>
		/// Dispatches on the parameter's kind. A TypeDeclarer other than Flat, Structure or
		/// TableStructure adds no parameter.
		/// </summary>
		private void GenerateParameter(bool bIsInterface, System.CodeDom.CodeMemberMethod Method, Metadata.ReflectedModule Module, Metadata.ReflectedParameter Parameter, eMethodType MethodType)
		{
			switch (Parameter.TypeDeclarer)
			{
				case Metadata.Types.Flat:
					GenerateFlatParameter(bIsInterface, Method, Module, Parameter, MethodType);
					break;
				case Metadata.Types.Structure:
					GenerateStructureParameter(bIsInterface, Method, Module, Parameter, MethodType);
					break;
				case Metadata.Types.TableStructure:
					GenerateTableParameter(bIsInterface, Method, Module, Parameter, MethodType);
					break;
			}
		}
		#region GenerateStructure
		/// <summary>
		/// Emits two classes per structure into the module's types namespace. The structure class
		/// derives from ServiceObjectModelStructure and has a private backing field plus a public
		/// property for each selected field. The collection class Collection&lt;structure&gt;
		/// derives from ServiceObjectModelCollection and has a typed indexer. Both classes carry
		/// ServiceObjectModelObject and Serializable; unselected fields are left out entirely.
		/// </summary>
		private void GenerateStructure(System.CodeDom.CodeNamespace TypeNamespace, Metadata.ReflectedStructure Structure)
		{
			System.CodeDom.CodeTypeDeclaration cStructClass = new System.CodeDom.CodeTypeDeclaration(Structure.FriendlyName);
			cStructClass.Name = Structure.FriendlyName;
			cStructClass.Attributes = System.CodeDom.MemberAttributes.Public | System.CodeDom.MemberAttributes.Static;
			cStructClass.BaseTypes.Add("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure");

			// Documentation becomes an XML doc summary. Client builds, compiled with /doc, collect
			// these summaries into the .xml file next to the assembly.
			cStructClass.Comments.Add(new System.CodeDom.CodeCommentStatement(" <summary>", true));
			cStructClass.Comments.Add(new System.CodeDom.CodeCommentStatement(Structure.Documentation, true));
			cStructClass.Comments.Add(new System.CodeDom.CodeCommentStatement(" </summary>", true));

			CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();
			CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelObject");
			// The structure class's attribute carries the backend Name, while the collection
			// class's attribute further down carries the FriendlyName.
			CodeAttributeArgument argument = new CodeAttributeArgument(new CodeSnippetExpression("\"" + Structure.Name + "\""));
			attribute.Arguments.Add(argument);
			attributes.Add(attribute);

			attribute = new CodeAttributeDeclaration("Serializable");
			attributes.Add(attribute);

			cStructClass.CustomAttributes = attributes;

			foreach (Metadata.ReflectedParameter mField in Structure.Fields)
			{
				if (mField.IsSelected)
				{
					// The backing field is the friendly name with a leading underscore: field
					// Amount gives _Amount. The getter and setter snippets below refer to that
					// exact name, so the two must change together.
					System.CodeDom.CodeMemberField cField = new CodeMemberField(Core.Runtime.Converter.ToServiceObjectModelType(mField.Datatype, mField.Length, mField.NumericScale).Datatype, "_" + mField.FriendlyName);
					cField.Attributes = MemberAttributes.Private;
					cStructClass.Members.Add(cField);

					System.CodeDom.CodeMemberProperty cFieldProps = new System.CodeDom.CodeMemberProperty ();
					cFieldProps.Name = mField.FriendlyName;

					cFieldProps.Comments.Add(new System.CodeDom.CodeCommentStatement(" <summary>", true));
					cFieldProps.Comments.Add(new System.CodeDom.CodeCommentStatement(mField.Documentation, true));
					cFieldProps.Comments.Add(new System.CodeDom.CodeCommentStatement(" </summary>", true));
					cFieldProps.Attributes = MemberAttributes.Public;

					cFieldProps.Type = new CodeTypeReference(Core.Runtime.Converter.ToServiceObjectModelType(mField.Datatype, mField.Length, mField.NumericScale).Datatype);
					cFieldProps.HasGet = true;
					cFieldProps.HasSet = true;

					CodeAttributeDeclaration attr = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty");
					// This attribute uses a primitive expression, so the generator quotes and
					// escapes the backend name, unlike the snippet-built attributes elsewhere.
					attr.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(mField.Name)));
					attr.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Flat")));
					cFieldProps.CustomAttributes.Add(attr);

					// The snippet expressions carry no semicolon; the C# generator writes each as
					// an expression statement and appends one, giving return _X; and _X = value;.
					cFieldProps.GetStatements.Add(new CodeSnippetExpression("return _" + mField.FriendlyName));
					cFieldProps.SetStatements.Add(new CodeSnippetExpression("_" + mField.FriendlyName + " = value"));

					cStructClass.Members.Add(cFieldProps);
				}
			}

			System.CodeDom.CodeTypeDeclaration cTableStructClass = new System.CodeDom.CodeTypeDeclaration("Collection" + Structure.FriendlyName);
			cTableStructClass.BaseTypes.Add("SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection");

			attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelObject");
			attribute.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(Structure.FriendlyName)));
			cTableStructClass.CustomAttributes.Add(attribute);

			attribute = new CodeAttributeDeclaration("Serializable");
			cTableStructClass.CustomAttributes.Add(attribute);

			// XmlInclude makes the element type known to XML serialization when the collection is
			// serialized.
			attribute = new CodeAttributeDeclaration("XmlInclude");
			attribute.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(Structure.FriendlyName)));
			cTableStructClass.CustomAttributes.Add(attribute);

			// This override returns typeof(<structure>), which gives the base collection its
			// element type at run time.
			CodeMemberMethod cGetElementType = new CodeMemberMethod();
			cGetElementType.Name = "GetElementType";
			cGetElementType.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			cGetElementType.ReturnType = new CodeTypeReference("Type");
			cGetElementType.Statements.Add(new CodeMethodReturnStatement(new CodeTypeOfExpression(Structure.FriendlyName)));
			cTableStructClass.Members.Add(cGetElementType);


			// A property named Item with an int parameter is written by the C# generator as the
			// indexer this[int index]. It reads and writes InnerList and casts on read, so the
			// collection is strongly typed.
			System.CodeDom.CodeMemberProperty listItem = new System.CodeDom.CodeMemberProperty();
			listItem.Name = "Item";
			listItem.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Int32), "index"));
			listItem.Attributes = MemberAttributes.Public;
			listItem.HasSet = true;

			listItem.Type = new CodeTypeReference(Structure.FriendlyName);
			CodeIndexerExpression arrayIndexer = new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "InnerList"), new CodeSnippetExpression("index"));
			listItem.GetStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(Structure.FriendlyName, arrayIndexer)));
			listItem.SetStatements.Add(new CodeAssignStatement(arrayIndexer, new CodeArgumentReferenceExpression("value")));
											
			cTableStructClass.Members.Add(listItem);

			// Both classes go into the types namespace rather than the main one, which is why
			// parameters refer to them as Types.<module>.<name>.
			TypeNamespace.Types.Add(cStructClass);
			TypeNamespace.Types.Add(cTableStructClass);
		}
		#endregion
		#region GenerateAsyncMethod
		/// <summary>
		/// Builds static End&lt;function&gt;(IAsyncResult AsyncResult, ...), whose extra parameters
		/// are the End set from GetDummyParameters, declared out by GetFieldDirection. The body
		/// calls InvokeHandler.EndInvoke(AsyncResult), keeps the object[] as data, and casts
		/// data[i] into the i-th parameter in the same order. Example with Out b and InOut c: b =
		/// (type)data[0]; c = (type)data[1].
		/// </summary>
		private void GenerateAsyncEndMethod(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module, Metadata.ReflectedFunction Function)
		{
			Metadata.ReflectedParameters Parameters = GetDummyParameters(Function, eMethodType.End);

			System.CodeDom.CodeMemberMethod cMethod = new System.CodeDom.CodeMemberMethod();

			cMethod.Name = "End" + Function.FriendlyName;
			cMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;

			System.CodeDom.CodeParameterDeclarationExpression cInstanceParameter = new System.CodeDom.CodeParameterDeclarationExpression(typeof(System.IAsyncResult), "AsyncResult");
			cInstanceParameter.Direction = System.CodeDom.FieldDirection.In;
			cMethod.Parameters.Add(cInstanceParameter);

			foreach (Metadata.ReflectedParameter Parameter in Parameters)
			{
				// bIsInterface is true, so async parameters carry no
				// ServiceObjectModelMethodParameter attribute. Structure and table parameters
				// still get their new-object statements, and these come before the data
				// assignments.
				GenerateParameter(true, cMethod, Module, Parameter, eMethodType.End);
			}
			System.CodeDom.CodeExpression[] cHandlerParams = new System.CodeDom.CodeExpression[1];
			cHandlerParams[0] = new CodeSnippetExpression("AsyncResult");
			System.CodeDom.CodeMethodInvokeExpression handlerEndInvokation = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeSnippetExpression("SourceCode.ServiceObjectModel.Client.Runtime.Async.InvokeHandler"), "EndInvoke"), cHandlerParams);
			// A CodeTypeReference with rank 1 declares data as object[].
			System.CodeDom.CodeVariableDeclarationStatement varDeclaration = new System.CodeDom.CodeVariableDeclarationStatement(new System.CodeDom.CodeTypeReference(new System.CodeDom.CodeTypeReference(typeof(System.Object)), 1), "data", handlerEndInvokation);
			cMethod.Statements.Add(varDeclaration);

			int iParameterCounter = 0;
			foreach (Metadata.ReflectedParameter Parameter in Parameters)
			{
				System.CodeDom.CodeArrayIndexerExpression dataParameter = new CodeArrayIndexerExpression(new CodeVariableReferenceExpression("data"), new CodePrimitiveExpression(iParameterCounter));
				iParameterCounter++;
				CodeCastExpression castExpression = null;
				// Flat values are cast to the converted scalar type. Structure values are cast to
				// Types.<module>.<structure>, and any other kind, a table, to the Collection
				// class.
				switch (Parameter.TypeDeclarer)
				{
					case Metadata.Types.Flat:
						castExpression = new CodeCastExpression(Core.Runtime.Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype, dataParameter);
						break;
					default:
						Metadata.ReflectedStructure refStruct = Module.Structures[Parameter.StructureIdentifier];
						if (Parameter.TypeDeclarer == Metadata.Types.Structure)
							castExpression = new CodeCastExpression("Types." + Module.GeneratorInformation.Name + "." + refStruct.FriendlyName, dataParameter);
						else
							castExpression = new CodeCastExpression("Types." + Module.GeneratorInformation.Name + ".Collection" + refStruct.FriendlyName, dataParameter);
						break;
				}
				System.CodeDom.CodeAssignStatement assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(Parameter.FriendlyName), castExpression);
				cMethod.Statements.Add(assignStatement);
			}
			ModuleClass.Members.Add(cMethod);
		}

		/// <summary>
		/// Builds static Begin&lt;function&gt;(AsyncCallback CallbackFunc, I&lt;module&gt;
		/// _&lt;module&gt;, ...) with the Begin parameters declared as in. The body is one call:
		/// InvokeHandler.BeginInvoke(_&lt;module&gt;, "&lt;function&gt;", new object[] { values },
		/// CallbackFunc).
		/// </summary>
		private void GenerateAsyncBeginMethod(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module, Metadata.ReflectedFunction Function)
		{
			Metadata.ReflectedParameters Parameters = GetDummyParameters(Function, eMethodType.Begin);

			System.CodeDom.CodeMemberMethod cMethod = new System.CodeDom.CodeMemberMethod();

			cMethod.Name = "Begin" + Function.FriendlyName;
			cMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;

			System.CodeDom.CodeParameterDeclarationExpression cCallbackParameter = new System.CodeDom.CodeParameterDeclarationExpression(typeof(System.AsyncCallback), "CallbackFunc");
			cCallbackParameter.Direction = System.CodeDom.FieldDirection.In;
			cMethod.Parameters.Add(cCallbackParameter);

			System.CodeDom.CodeParameterDeclarationExpression cInterfaceParameter = new System.CodeDom.CodeParameterDeclarationExpression("I" + Module.GeneratorInformation.Name, "_" + Module.GeneratorInformation.Name);
			cCallbackParameter.Direction = System.CodeDom.FieldDirection.In;
			cMethod.Parameters.Add(cInterfaceParameter);

			foreach (Metadata.ReflectedParameter Parameter in Parameters)
			{
				GenerateParameter(true, cMethod, Module, Parameter, eMethodType.Begin);
			}

			// The four handler arguments are filled out of order: slot 2, the value array, is set
			// only after the loop below builds it. The final order must stay module instance,
			// function name, values, callback.
			System.CodeDom.CodeExpression[] cBeginHandlerParams = new System.CodeDom.CodeExpression[4];
			cBeginHandlerParams[0] = new CodeSnippetExpression("_" + Module.GeneratorInformation.Name);
			cBeginHandlerParams[1] = new CodeSnippetExpression("\"" + Function.FriendlyName + "\"");
			cBeginHandlerParams[3] = new CodeSnippetExpression("CallbackFunc");

			// Holds one snippet per Begin parameter, naming it by friendly name, in declaration
			// order. An empty Begin set is written as new object[0].
			System.CodeDom.CodeExpression[] cParameterInterface = new System.CodeDom.CodeExpression[Parameters.Count];
			int iCounter = 0;
			foreach (Metadata.ReflectedParameter Parameter in Parameters)
			{
				cParameterInterface[iCounter] = new System.CodeDom.CodeSnippetExpression(Parameter.FriendlyName);
				iCounter++;
			}
			cBeginHandlerParams[2] = new System.CodeDom.CodeArrayCreateExpression(typeof(object), cParameterInterface);

			System.CodeDom.CodeMethodInvokeExpression cBeginHandler = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeSnippetExpression("SourceCode.ServiceObjectModel.Client.Runtime.Async.InvokeHandler"), "BeginInvoke"), cBeginHandlerParams);
			cMethod.Statements.Add(cBeginHandler);
			ModuleClass.Members.Add(cMethod);
		}
		#endregion
		#region PrepareInternalNames / GenerateCustomMethodMapping
		/// <summary>
		/// Modifies the Parameter names of a custom function to be unique (function name + parameter name)
		/// </summary>
		/// <param name="Function"></param>
		/// <param name="Mode"></param>
		/// <returns></returns>
		private void PrepareInternalNames(Metadata.CustomFunction Function, int Mode)
		{
			// Mode 1 prefixes each sub-function parameter's FriendlyName with the sub-function's
			// FriendlyName and does the same to mapping endpoints that name a sub-function. Any
			// other mode strips that prefix by its length. Calls must pair exactly: for
			// sub-function Read and parameter Key, mode 1 gives ReadKey and mode 2 cuts four
			// characters back to Key. Two mode 1 calls in a row, or a rename in between, leave
			// wrong names after the restore.
			foreach (Metadata.ReflectedFunction SubFunction in Function.ReflectedFunctions)
			{
				foreach (Metadata.ReflectedParameter Parameter in SubFunction.Parameters)
				{
					if (Mode == 1)
					{
						Parameter.FriendlyName = SubFunction.FriendlyName + Parameter.FriendlyName;
					}
					else
					{
						Parameter.FriendlyName = Parameter.FriendlyName.Substring(SubFunction.FriendlyName.Length);
					}
				}
			}
			// Endpoints that name the custom function itself are skipped, because its own
			// parameters were not renamed above. This keeps mapping parameter names and parameter
			// FriendlyNames in step, so name lookups still match while the prefix is applied.
			foreach (Metadata.Mapping DataMapping in Function.Mappings)
			{
				if (Function.FriendlyName != DataMapping.FromFunction.FunctionName)
				{
					if (Mode == 1)
					{
						DataMapping.FromFunction.ParameterName = DataMapping.FromFunction.FunctionName + DataMapping.FromFunction.ParameterName;
					}
					else
					{
						DataMapping.FromFunction.ParameterName = DataMapping.FromFunction.ParameterName.Substring(DataMapping.FromFunction.FunctionName.Length);
					}
				}
				if (Function.FriendlyName != DataMapping.ToFunction.FunctionName)
				{
					if (Mode == 1)
					{
						DataMapping.ToFunction.ParameterName = DataMapping.ToFunction.FunctionName + DataMapping.ToFunction.ParameterName;
					}
					else
					{
						DataMapping.ToFunction.ParameterName = DataMapping.ToFunction.ParameterName.Substring(DataMapping.ToFunction.FunctionName.Length);
					}
				}
			}
		}

		/// <summary>
		/// For a mapping that carries transformation code, emits a private method named by a fresh
		/// GUID. Its two parameters are the resolved source, declared In, and destination, declared
		/// InOut unless it is already Out. Its body is the transformation text, verbatim. The GUID
		/// is stored on the mapping by SetMethodGuid and read back through GetMethodGuid. A mapping
		/// whose endpoints don't resolve gets no method and no GUID.
		/// </summary>
		private void GenerateCustomTransformationMethod(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module, Metadata.CustomFunction CustomFunction, Metadata.Mapping Mapping)
		{
			// The comparison is by value; a null Transformation differs from string.Empty and so
			// passes this check.
			if (Mapping.Transformation != string.Empty)
			{
				Metadata.ReflectedParameter sourceParam = GetParameterByMapping(Module, CustomFunction, Mapping.FromFunction);
				Metadata.ReflectedParameter destinationParam = GetParameterByMapping(Module, CustomFunction, Mapping.ToFunction);
				
				if (sourceParam != null && destinationParam != null)
				{
					// Guid.ToString() with no format gives 32 hex digits separated by hyphens,
					// without braces. The Replace calls strip hyphens and any braces, leaving a
					// 32-character name that is new on every run.
					Mapping.SetMethodGuid(System.Guid.NewGuid().ToString().Replace("-","").Replace("{","").Replace("}",""));

					System.CodeDom.CodeMemberMethod cMethod = new System.CodeDom.CodeMemberMethod();	
					cMethod.Name = Mapping.GetMethodGuid();
					cMethod.Attributes = System.CodeDom.MemberAttributes.Private;
				
					// Directions are changed on the shared metadata objects only while these two
					// parameters are declared, and finally restores them even if generation
					// throws. An In destination, for example, becomes a ref parameter here, while
					// GenerateCustomMethod still sees it as In.
					Metadata.Direction origSource = sourceParam.Direction;
					Metadata.Direction origDestination = destinationParam.Direction;
					try
					{
						sourceParam.Direction = Metadata.Direction.In;
						if (destinationParam.Direction != Metadata.Direction.Out)
						{
							destinationParam.Direction = Metadata.Direction.InOut;
						}
						// With bIsInterface true these parameters get no
						// ServiceObjectModelMethodParameter attribute. eMethodType.Normal turns
						// the InOut destination into ref.
						GenerateParameter(true, cMethod, Module, sourceParam, eMethodType.Normal);
						GenerateParameter(true, cMethod, Module, destinationParam, eMethodType.Normal);
					}
					finally
					{
						sourceParam.Direction = origSource;
						destinationParam.Direction = origDestination;
					}
					cMethod.Statements.Add(new CodeSnippetExpression(Mapping.Transformation));
					ModuleClass.Members.Add(cMethod);
				}
			}
		}
		#endregion
		#region GenerateCustomMethod
		/// <summary>
		/// Emits a public method for a custom function with its selected parameters and no
		/// parameter attributes. In a class it also emits, in order: an internal_ method per
		/// sub-function, a transformation method per mapping, and then the body. The body is built
		/// with sub-function parameter names temporarily prefixed. It invokes each sub-function and
		/// copies mapped results into the custom function's non-In parameters. Transformation GUIDs
		/// are set on the mappings before the body is built from those same mappings.
		/// </summary>
		private void GenerateCustomMethod(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module, Metadata.CustomFunction Function)
		{
			System.CodeDom.CodeMemberMethod cMethod = new System.CodeDom.CodeMemberMethod();
			cMethod.Name = Function.FriendlyName;
			cMethod.Attributes = System.CodeDom.MemberAttributes.Public;

			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" <summary>", true));
			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(Function.Documentation, true));
			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" </summary>", true));

			foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
			{
				if (Parameter.IsSelected)
				{
					cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" <param name=\"" + Parameter.FriendlyName + "\">" + Parameter.Documentation +"</param>", true));
				}
			}

			foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
			{
				if (Parameter.IsSelected)
				{
					GenerateParameter(true, cMethod, Module, Parameter, eMethodType.Normal);
				}
			}

			// Interfaces get only the signature: no sub-methods, no transformation methods and no
			// body.
			if (!ModuleClass.IsInterface)
			{
				foreach (Metadata.ReflectedFunction SubFunction in Function.ReflectedFunctions)
				{
					// Sub-functions go through GenerateMethod as internal_<name> with Family
					// (protected) access. This runs before the prefixing below, so they keep their
					// original parameter names.
					GenerateMethod(ModuleClass, Module, SubFunction, true);
				}

				foreach (Metadata.Mapping DataMapping in Function.Mappings)
				{
					GenerateCustomTransformationMethod(ModuleClass, Module, Function, DataMapping);
				}

				// The finally block restores the names with mode 2 even when snippet generation
				// throws. Otherwise the shared metadata would stay prefixed for the remaining
				// generation and for the metadata XML that GenerateService serializes afterwards.
				PrepareInternalNames(Function, 1);
				try
				{
					foreach (Metadata.ReflectedFunction SubFunction in Function.ReflectedFunctions)
					{
						// Sub-function calls follow the order of ReflectedFunctions. Each call
						// receives only the mappings whose target is that sub-function.
						cMethod.Statements.Add(new CodeSnippetExpression(CodeSnippetGenerator.CreateCustomMethodInvoke(_componentMetaData, Module, SubFunction, Function.Mappings.GetByFunctionNameTo(SubFunction.FriendlyName))));
					}

					// Mappings that target the custom function itself drive the copy-back. In
					// parameters are skipped, since nothing is returned through them.
					Metadata.Mappings DataMappings = Function.Mappings.GetByFunctionNameTo(Function.FriendlyName);
					foreach (Metadata.ReflectedParameter DestinationParameter in Function.Parameters)
					{
						if (DestinationParameter.IsSelected && DestinationParameter.Direction != Metadata.Direction.In)
						{
							Metadata.Mapping DataMapping = DataMappings.GetByFunctionNameTo(Function.FriendlyName, DestinationParameter.FriendlyName);
							// A whole-parameter mapping has a null FieldName. Field-level mappings
							// are handled in the structure branch below, so a structure parameter
							// can get a whole assignment followed by per-field assignments.
							if ((DataMapping != null) && (DataMapping.ToFunction.FieldName == null))
							{
								string sMapping = CodeSnippetGenerator.CreateCustomParameterMapping(DestinationParameter, DataMapping);
								cMethod.Statements.Add(new CodeSnippetExpression(sMapping));
							}
							if (DestinationParameter.TypeDeclarer == Metadata.Types.Structure)
							{
								Metadata.ReflectedStructure Structure = Module.Structures[DestinationParameter.StructureIdentifier];
								if (Structure != null)
								{
									foreach (Metadata.ReflectedParameter DestinationField in Structure.Fields)
									{
										if (DestinationField.IsSelected)
										{
											// The three-key lookup matches function, parameter and
											// field names. Only selected fields are tried, the
											// same fields GenerateStructure put into the class.
											Metadata.Mapping StructDataMapping = DataMappings.GetByFunctionNameTo(Function.FriendlyName, DestinationParameter.FriendlyName, DestinationField.FriendlyName);
											if (StructDataMapping != null)
											{
												string sMapping = CodeSnippetGenerator.CreateCustomParameterMapping(DestinationParameter, DestinationField, StructDataMapping);
												cMethod.Statements.Add(new CodeSnippetExpression(sMapping));
											}
										}
									}
								}
							}
						}
					}
				}
				finally
				{
					PrepareInternalNames(Function, 2);
				}
			}
			ModuleClass.Members.Add(cMethod);
		}
		#endregion
		#region GenerateMethod
		/// <summary>
		/// Emits one method per backend function, either as an interface signature or as a class
		/// method. With bInternalFunction the name gets an internal_ prefix and access becomes
		/// protected; the body passes that prefixed name to the runtime. In a class, custom-code
		/// functions take their code verbatim. Other functions get a body that sends the non-Out
		/// values and casts the returned object[] back into the Out and InOut parameters.
		/// </summary>
		private void GenerateMethod(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module, Metadata.ReflectedFunction Function, bool bInternalFunction)
		{
			System.CodeDom.CodeMemberMethod cMethod = new System.CodeDom.CodeMemberMethod();
			cMethod.Name = bInternalFunction ? "internal_" + Function.FriendlyName : Function.FriendlyName;
			cMethod.Attributes = bInternalFunction ? System.CodeDom.MemberAttributes.Family : System.CodeDom.MemberAttributes.Public;

			if (!ModuleClass.IsInterface)
			{
				CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();

				CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethod");
				// Web-method functions are identified to the runtime by AdditionalInformation, all
				// others by the backend Name. Either value is placed in quotes as written.
				CodeAttributeArgument argument = (Function.FunctionType == Server.Runtime.Backend.SupportedPackages.WEBMETHODS) ? new CodeAttributeArgument(new CodeSnippetExpression("\"" + Function.AdditionalInformation + "\"")) : new CodeAttributeArgument(new CodeSnippetExpression("\"" + Function.Name + "\""));
				attribute.Arguments.Add(argument);

				attributes.Add(attribute);
				cMethod.CustomAttributes = attributes;
			}

			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" <summary>", true));
			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(Function.Documentation, true));
			cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" </summary>", true));

			foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
			{
				if (Parameter.IsSelected)
				{
					 // Param tags are written only for selected parameters, the same set declared
					 // below, so the XML docs match the signature.
					 cMethod.Comments.Add(new System.CodeDom.CodeCommentStatement(" <param name=\"" + Parameter.FriendlyName + "\">" + Parameter.Documentation +"</param>", true));
				}
			}

			foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
			{
				if (Parameter.IsSelected)
				{
					// Passes the class's interface flag, so interface signatures carry no
					// parameter attributes while the implementing class does.
					GenerateParameter(ModuleClass.IsInterface, cMethod, Module, Parameter, eMethodType.Normal);
				}
			}

			if (!ModuleClass.IsInterface)
			{
				if (Function.IsCustomCode)
				{
					// Custom code replaces the whole generated body. It is emitted as one snippet
					// statement, after which the C# generator appends a semicolon.
					cMethod.Statements.Add(new System.CodeDom.CodeSnippetExpression(Function.Code));
				}
				else
				{
					// Handler arguments are this, the method's own quoted name (including any
					// internal_ prefix), base.GetCommunicationInformation(), and the value array
					// built below.
					System.CodeDom.CodeExpression[] cHandlerParams = new System.CodeDom.CodeExpression[4];
					cHandlerParams[0] = new CodeThisReferenceExpression();
					cHandlerParams[1] = new System.CodeDom.CodeSnippetExpression("\"" + cMethod.Name + "\"");
					cHandlerParams[2] = new CodeSnippetExpression("base.GetCommunicationInformation()");

					// The parameter array is filled in two passes, first a count and then a fill,
					// because its size must match the number of selected parameters that are not
					// Out. InOut parameters are sent here, and their returned values are also read
					// back below.
					int iCount = 0;
					foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
					{
						if (Parameter.IsSelected)
						{
							if (Parameter.Direction != Metadata.Direction.Out)
							{
								iCount++;
							}
						}
					}
						
					System.CodeDom.CodeExpression[] cParameterData = new System.CodeDom.CodeExpression[iCount];
					
					iCount = 0;
					foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
					{
						if (Parameter.IsSelected)
						{
							if (Parameter.Direction != Metadata.Direction.Out)
							{
								cParameterData[iCount] = new System.CodeDom.CodeSnippetExpression(Parameter.FriendlyName);
								iCount++;
							}
						}
					}
					cHandlerParams[3] = new System.CodeDom.CodeArrayCreateExpression(typeof(object), cParameterData);
					
					// The generated method first calls SetClientRemotingConnection with its own
					// name, then ServiceObjectModelInvoke on the server instance returned by
					// GetCommunicationInterface().
					System.CodeDom.CodeMethodInvokeExpression setRemotingInformation = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeSnippetExpression("base"), "SetClientRemotingConnection"), new System.CodeDom.CodeSnippetExpression("\"" + cMethod.Name + "\""));
					cMethod.Statements.Add(setRemotingInformation);
					System.CodeDom.CodeMethodInvokeExpression handlerInvokation = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeSnippetExpression("GetCommunicationInterface().GetServiceObjectModelServerInstance()"), "ServiceObjectModelInvoke"), cHandlerParams);
					// The invoke result is declared as object[] data, and every cast below reads
					// from it.
					System.CodeDom.CodeVariableDeclarationStatement varDeclaration = new System.CodeDom.CodeVariableDeclarationStatement(new System.CodeDom.CodeTypeReference(new System.CodeDom.CodeTypeReference(typeof(System.Object)), 1), "data", handlerInvokation);
					cMethod.Statements.Add(varDeclaration);

					// The pure Out parameters are read back from "data", numbered from 0, and the InOut
					// parameters follow them, as the backend returns them. For example, with parameters
					// InOut a, Out b and Out c, b reads data[0], c reads data[1] and a reads data[2]. An
					// InOut parameter keeps its value when the backend returns only the Out parameters.
					int iInOutCount = 0;
					foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
					{
						if (Parameter.IsSelected && Parameter.Direction == Metadata.Direction.Out)
						{
							iInOutCount++;
						}
					}
					iCount = 0;
					foreach (Metadata.ReflectedParameter Parameter in Function.Parameters)
					{
						if (Parameter.IsSelected)
						{
							
							if (Parameter.Direction == Metadata.Direction.Out || Parameter.Direction == Metadata.Direction.InOut)
							{
								int iIndex = (Parameter.Direction == Metadata.Direction.Out) ? iCount++ : iInOutCount++;
								System.CodeDom.CodeArrayIndexerExpression dataParameter = new CodeArrayIndexerExpression(new CodeVariableReferenceExpression("data"), new CodePrimitiveExpression(iIndex));
								CodeCastExpression castExpression = null;
								switch (Parameter.TypeDeclarer)
								{
									case Metadata.Types.Flat:
										// Casts use the same type rules as GenerateAsyncEndMethod:
										// the converted scalar type for Flat, otherwise the
										// structure or Collection class.
										castExpression = new CodeCastExpression(Core.Runtime.Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype, dataParameter);
										break;
									default:
										Metadata.ReflectedStructure refStruct = Module.Structures[Parameter.StructureIdentifier];
										if (Parameter.TypeDeclarer == Metadata.Types.Structure)
											castExpression = new CodeCastExpression("Types." + Module.GeneratorInformation.Name + "." + refStruct.FriendlyName, dataParameter);
										else
											castExpression = new CodeCastExpression("Types." + Module.GeneratorInformation.Name + ".Collection" + refStruct.FriendlyName, dataParameter);
										break;
								}
								System.CodeDom.CodeAssignStatement assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(Parameter.FriendlyName), castExpression);
								// Only InOut assignments are guarded by if (data.Length > index).
								// Out assignments are unconditional, so a result array too short
								// for the Out parameters throws IndexOutOfRangeException when the
								// generated code runs.
								if (Parameter.Direction == Metadata.Direction.InOut)
									cMethod.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("data"), "Length"), CodeBinaryOperatorType.GreaterThan, new CodePrimitiveExpression(iIndex)), assignStatement));
								else
									cMethod.Statements.Add(assignStatement);
							}
						}
					}
				}
			}
			// The method is added whether or not a body was built; for an interface, CodeDOM
			// writes only the signature.
			ModuleClass.Members.Add(cMethod);
		}
		#endregion
		#region GenerateClientGateway
		/// <summary>
		/// Adds to the client gateway a private field _&lt;module&gt; of type
		/// &lt;module&gt;.I&lt;module&gt;, initialised to null, and a read-only property
		/// &lt;module&gt;. The getter calls ProxyAssemblies.InitialRemotingClient with the
		/// interface type, the current field value, and the base class's RemoteConnectionInfo,
		/// Loginticket and SSPINetworkCredentials. It casts and stores the result, calls
		/// base.HookSponsor on it and returns it. Every get runs this sequence again.
		/// </summary>
		private void GenerateRemoteProperty(System.CodeDom.CodeTypeDeclaration GatewayClass, Metadata.ReflectedModule Module)
		{
			System.CodeDom.CodeMemberField cField = null;
			System.CodeDom.CodePrimitiveExpression cInitialization = null;

			cField = new System.CodeDom.CodeMemberField(Module.GeneratorInformation.Name + ".I" + Module.GeneratorInformation.Name, "_" + Module.GeneratorInformation.Name);
			cField.Attributes = System.CodeDom.MemberAttributes.Private;
			cInitialization = new System.CodeDom.CodePrimitiveExpression(null);
			cField.InitExpression = cInitialization;
			GatewayClass.Members.Add(cField);

			System.CodeDom.CodeMemberProperty ModuleProperty = new System.CodeDom.CodeMemberProperty();
			ModuleProperty.Name = Module.GeneratorInformation.Name;
			ModuleProperty.Comments.Add(new System.CodeDom.CodeCommentStatement(" <summary>", true));
			ModuleProperty.Comments.Add(new System.CodeDom.CodeCommentStatement("", true));
			ModuleProperty.Comments.Add(new System.CodeDom.CodeCommentStatement(" </summary>", true));
			ModuleProperty.Attributes = System.CodeDom.MemberAttributes.Public;
			ModuleProperty.Type = new System.CodeDom.CodeTypeReference(Module.GeneratorInformation.Name + ".I" + Module.GeneratorInformation.Name);
			ModuleProperty.HasGet = true;
			ModuleProperty.HasSet = false;

			System.CodeDom.CodeMethodInvokeExpression clientRemotingInvoke = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeSnippetExpression("SourceCode.ServiceObjectModel.Core.Configuration.ProxyAssemblies"), "InitialRemotingClient"), new System.CodeDom.CodeTypeOfExpression(ModuleProperty.Type), new System.CodeDom.CodeSnippetExpression("_" + Module.GeneratorInformation.Name), new System.CodeDom.CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "RemoteConnectionInfo"), new System.CodeDom.CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "Loginticket"), new System.CodeDom.CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "SSPINetworkCredentials"));
			ModuleProperty.GetStatements.Add(new System.CodeDom.CodeAssignStatement(new CodeSnippetExpression("_" + Module.GeneratorInformation.Name), new CodeCastExpression(Module.GeneratorInformation.Name + ".I" + Module.GeneratorInformation.Name, clientRemotingInvoke)));
			System.CodeDom.CodeMethodInvokeExpression hookSponsor = new System.CodeDom.CodeMethodInvokeExpression(new System.CodeDom.CodeMethodReferenceExpression(new System.CodeDom.CodeBaseReferenceExpression(), "HookSponsor"), new System.CodeDom.CodeSnippetExpression("_" + Module.GeneratorInformation.Name));
			ModuleProperty.GetStatements.Add(hookSponsor);
			ModuleProperty.GetStatements.Add(new CodeSnippetExpression("return _" + Module.GeneratorInformation.Name));
			GatewayClass.Members.Add(ModuleProperty);
		}
		/// <summary>
		/// Client builds only: a class named after the component, derived from
		/// ServiceObjectModelComponent. It has a parameterless constructor, a constructor that
		/// forwards a login ticket to the base, and one remote property per module.
		/// </summary>
		private void GenerateClientGateway(CodeNamespace ns, Metadata.ComponentInformation ComponentMetadata)
		{
			System.CodeDom.CodeTypeDeclaration cClass = new System.CodeDom.CodeTypeDeclaration(ComponentMetadata.GeneratorInformation.Name); cClass.BaseTypes.Add(typeof(SourceCode.ServiceObjectModel.Client.Runtime.ServiceObjectModelComponent));
			System.CodeDom.CodeConstructor cConstructor = new System.CodeDom.CodeConstructor();
			cConstructor.Name = ComponentMetadata.GeneratorInformation.Name;
			cConstructor.Attributes = System.CodeDom.MemberAttributes.Public;
			// An empty snippet as the only base argument is written as base(), calling the
			// parameterless base constructor.
			cConstructor.BaseConstructorArgs.Add(new CodeSnippetExpression());
			cClass.Members.Add(cConstructor);

			cConstructor = new System.CodeDom.CodeConstructor();
			cConstructor.Name = ComponentMetadata.GeneratorInformation.Name;
			cConstructor.Attributes = System.CodeDom.MemberAttributes.Public;
			cConstructor.Parameters.Add(new System.CodeDom.CodeParameterDeclarationExpression(typeof(string), "Loginticket"));
			cConstructor.BaseConstructorArgs.Add(new CodeSnippetExpression("Loginticket"));
			cClass.Members.Add(cConstructor);

			foreach (Metadata.ReflectedModule Module in ComponentMetadata.ReflectedModules)
			{
				GenerateRemoteProperty(cClass, Module);
			}
			ns.Types.Add(cClass);
		}
		#endregion
		#region GenerateRemoteClass
		/// <summary>
		/// Server builds only: a nested class Remote&lt;module&gt; that derives from ServiceItem
		/// and implements I&lt;module&gt;, tagged with the module's communication mode. Because it
		/// is not an interface, GenerateMethod and GenerateCustomMethod fill it with full method
		/// bodies.
		/// </summary>
		private void GenerateServiceRemoteClass(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module)
		{
			System.CodeDom.CodeTypeDeclaration cClass = new System.CodeDom.CodeTypeDeclaration("Remote" + Module.GeneratorInformation.Name);
			cClass.BaseTypes.Add("SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.ServiceItem");
			cClass.BaseTypes.Add("I" + Module.GeneratorInformation.Name);

			CodeAttributeDeclarationCollection attributes = new CodeAttributeDeclarationCollection();

			CodeAttributeDeclaration attribute = new CodeAttributeDeclaration("SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelCommunicationMode");
			CodeAttributeArgument argument = new CodeAttributeArgument(new CodeSnippetExpression("\"" + GetCommunicationModeIndicator(Module.PackageType) + "\""));
			attribute.Arguments.Add(argument);

			attributes.Add(attribute);

			cClass.CustomAttributes = attributes;

			System.CodeDom.CodeConstructor cConstructor = new System.CodeDom.CodeConstructor();
			// The C# generator writes a constructor under the declaring type's name, so these
			// constructors come out as Remote<module> whatever Name holds.
			cConstructor.Name = Module.GeneratorInformation.Name;
			cConstructor.Attributes = System.CodeDom.MemberAttributes.Public;
			cConstructor.BaseConstructorArgs.Add(new CodeSnippetExpression());
			cClass.Members.Add(cConstructor);

			cConstructor = new System.CodeDom.CodeConstructor();
			cConstructor.Name = Module.GeneratorInformation.Name;
			cConstructor.Attributes = System.CodeDom.MemberAttributes.Public;
			// The second constructor forwards a server-instance flag to the ServiceItem base.
			cConstructor.Parameters.Add(new System.CodeDom.CodeParameterDeclarationExpression(typeof(System.Boolean), "bIsServerInstance"));
			cConstructor.BaseConstructorArgs.Add(new CodeSnippetExpression("bIsServerInstance"));
			cClass.Members.Add(cConstructor);

			// Query modules get two public fields describing the first reflected query.
			// QueryInformation is built from its names, user group, workspace, variant and
			// documentation. SelectionFields is built from its selected selection fields. Only
			// index 0 is read, so this branch needs at least one query in the module.
			if (Module.PackageType == Server.Runtime.Backend.SupportedPackages.QUERIES)
			{
				Metadata.ReflectedQuery QueryData = Module.ReflectedQueries[0] as Metadata.ReflectedQuery;
				System.CodeDom.CodeMemberField cField = new CodeMemberField(typeof(Metadata.QueryInformation), "QueryInformation");
				cField.Attributes = MemberAttributes.Public;
				cField.InitExpression = new System.CodeDom.CodeObjectCreateExpression(typeof(Metadata.QueryInformation), 
					new CodeSnippetExpression("\"" + QueryData.Name + "\""), 
					new CodeSnippetExpression("\"" + QueryData.FriendlyName + "\""),
					new CodeSnippetExpression("\"" + QueryData.Usergroup + "\""),
					new CodeSnippetExpression("\"" + QueryData.Workspace + "\""),
					new CodeSnippetExpression("\"" + QueryData.Variant + "\""),
					new CodeSnippetExpression("\"" + QueryData.Documentation + "\""));

				cClass.Members.Add(cField);

				System.Collections.ArrayList selFields = new System.Collections.ArrayList();
				foreach (Metadata.ReflectedSelectionField selField in QueryData.SelectionFields)
				{
					if (selField.IsSelected)
					{
						// Each selected field becomes new SelectionOptions(friendly name, name,
						// datatype, length, scale, help value id, documentation,
						// SelectionTypes.<type>, radio group). The string values are placed inside
						// quotes as written.
						selFields.Add(new System.CodeDom.CodeObjectCreateExpression(typeof(SourceCode.ServiceObjectModel.Selections.Query.SelectionOptions),
							new CodeSnippetExpression("\"" + selField.FriendlyName + "\""),
							new CodeSnippetExpression("\"" + selField.Name + "\""),
							new CodeSnippetExpression(selField.Datatype.ToString()),
							new CodeSnippetExpression(selField.Length.ToString()),
							new CodeSnippetExpression(selField.NumericScale.ToString()),
							new CodeSnippetExpression("\"" + selField.Helpvalueidentifier + "\""),
							new CodeSnippetExpression("\"" + selField.Documentation + "\""),
							new CodeSnippetExpression("SourceCode.ServiceObjectModel.Selections.Query.SelectionTypes." + selField.SelectionType.ToString()),
							new CodeSnippetExpression("\"" + selField.RadiobuttonGroup + "\"")
							));
					}
				}

				// The ArrayList is copied into a CodeExpression[] because
				// CodeArrayCreateExpression takes its initializers as an array. With no selected
				// fields this produces new SelectionOptions[0].
				CodeExpression[] arrayInitializer = new CodeExpression[selFields.Count];
				int iCounter = 0;
				foreach (object o in selFields)
				{
					arrayInitializer[iCounter] = o as CodeExpression;
					iCounter++;
				}

				cField = new CodeMemberField(typeof(SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection), "SelectionFields");
				cField.Attributes = MemberAttributes.Public;
				cField.InitExpression = new System.CodeDom.CodeObjectCreateExpression(typeof(SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection),
					new System.CodeDom.CodeArrayCreateExpression(typeof(SourceCode.ServiceObjectModel.Selections.Query.SelectionOptions), arrayInitializer));

				cClass.Members.Add(cField);
			}

			// ReflectedFunctions and CustomFunctions may be null and are then skipped.
			// GenerateInterface runs the same checks, so the interface and the remote class
			// declare the same methods.
			if (Module.ReflectedFunctions != null)
			{
				foreach (Metadata.ReflectedFunction Function in Module.ReflectedFunctions)
				{
					GenerateMethod(cClass, Module, Function, false);
				}
			}
			if (Module.CustomFunctions != null)
			{
				foreach (Metadata.CustomFunction Function in Module.CustomFunctions)
				{
					GenerateCustomMethod(cClass, Module, Function);
				}
			}
			ModuleClass.Members.Add(cClass);
		}
		#endregion
		#region GenerateClientAsyncClass
		/// <summary>
		/// Client builds only: a nested class Async holding a Begin/End pair for each reflected
		/// function. Custom functions get no async pair.
		/// </summary>
		private void GenerateServiceClientAsyncClass(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module)
		{	
			System.CodeDom.CodeTypeDeclaration cClass = new System.CodeDom.CodeTypeDeclaration("Async");

			if (Module.ReflectedFunctions != null)
			{
				foreach (Metadata.ReflectedFunction Function in Module.ReflectedFunctions)
				{
					GenerateAsyncBeginMethod(cClass, Module, Function);
					GenerateAsyncEndMethod(cClass, Module, Function);
				}
			}
			ModuleClass.Members.Add(cClass);
		}
		#endregion
		#region GenerateInterface
		/// <summary>
		/// The interface I&lt;module&gt; extends IServiceItem and declares every reflected and
		/// custom function; both generators see IsInterface and emit signatures only. It is
		/// generated before the remote class, which lists it as a base type.
		/// </summary>
		private void GenerateInterface(System.CodeDom.CodeTypeDeclaration ModuleClass, Metadata.ReflectedModule Module)
		{
			System.CodeDom.CodeTypeDeclaration cClass = new System.CodeDom.CodeTypeDeclaration("I" + Module.GeneratorInformation.Name);
			cClass.IsInterface = true;
			cClass.BaseTypes.Add(typeof(SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.IServiceItem));
			if (Module.ReflectedFunctions != null)
			{
				foreach (Metadata.ReflectedFunction Function in Module.ReflectedFunctions)
				{
					GenerateMethod(cClass, Module, Function, false);
				}
			}
			if (Module.CustomFunctions != null)
			{
				foreach (Metadata.CustomFunction Function in Module.CustomFunctions)
				{
					GenerateCustomMethod(cClass, Module, Function);
				}
			}
			ModuleClass.Members.Add(cClass);
		}
		#endregion
		#region GenerateServiceNamespace / GenerateModuleService
		/// <summary>
		/// Builds the module's outer class, which implements IService, and fills the module's types
		/// namespace with a class pair per structure. The interface is always nested inside; server
		/// builds add Remote&lt;module&gt; and client builds add Async. The resulting nested names
		/// are &lt;module&gt;.I&lt;module&gt; and &lt;module&gt;.Remote&lt;module&gt;, which is why
		/// the gateway refers to &lt;module&gt;.I&lt;module&gt;.
		/// </summary>
		private void GenerateModuleService(bool bIsServer, CodeNamespace MainNamespace, Metadata.ReflectedModule Module, CodeNamespace TypeNamespace)
		{
			System.CodeDom.CodeTypeDeclaration ModuleClass = new System.CodeDom.CodeTypeDeclaration(Module.GeneratorInformation.Name);
			ModuleClass.BaseTypes.Add(typeof(SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.IService));

			foreach (Metadata.ReflectedStructure Structure in Module.Structures)
			{
				GenerateStructure(TypeNamespace, Structure);
			}
			GenerateInterface(ModuleClass, Module);
			if (bIsServer)
			{
				GenerateServiceRemoteClass(ModuleClass, Module);
			}
			else
			{
				GenerateServiceClientAsyncClass(ModuleClass, Module);
			}
			MainNamespace.Types.Add(ModuleClass);
		}
		#endregion
		#region GenerateWebService
		/// <summary>
		/// Returns the method source for one function, taken from
		/// CodeSnippetGenerator.CreateSnippet. When GenerateConnectionStringOverrides is set, a
		/// second overload is appended that takes the connection string as its first argument.
		/// </summary>
		private string GenerateWebServiceMethodInvoke(Metadata.ComponentInformation Entity, Metadata.ReflectedModule Module, Metadata.ReflectedFunction Function, Server.Repository.Information.WebServiceServices BEServiceInfos)
		{
			string fCode = CodeSnippetGenerator.CreateSnippet(Entity, Module, Function, false, 1, true);
			// For the GetResultSet function of a query module, the snippet is rewritten as text.
			// The result becomes a DataSet, each opening brace is followed by a DataTable local,
			// and each closing brace is preceded by a Tables.Add call. Replace acts on every
			// brace, so the snippet is assumed to contain a single brace pair.
			if (Module.ReflectedQueries.Count > 0 && Function.FriendlyName == "GetResultSet")
			{
				fCode = fCode.Replace("DataTable QueryResult", "DataSet ResultSet");
				fCode = fCode.Replace("{", "{\n\t\tResultSet = new System.Data.DataSet(\"QueryResults\");\n\t\tSystem.Data.DataTable QueryResult = null;");
				fCode = fCode.Replace("}", "\tResultSet.Tables.Add(QueryResult);\n\t}");
			}

			string fOverriddenClass = "";

			if(BEServiceInfos.GenerateConnectionStringOverrides)
			{
				//generate a properly formatted method to override connection strings by opening another connection
				int cIndex = fCode.IndexOf("(");
				if(cIndex > -1)
				{
					// The overload's name is the text up to the first parenthesis, trailing spaces
					// removed, plus Conn, and the new string parameter comes first. A comma
					// follows it only when the function has parameters. Example: public void Read
					// (int Key) becomes public void ReadConn (string <connection string>, int
					// Key).
					string cFirst = (Function.Parameters.Count == 0) ? "Conn (string SAPConnectionString" : "Conn (string SAPConnectionString, ";
					fOverriddenClass = fCode.Substring(0, cIndex).TrimEnd(' ') + cFirst + fCode.Substring(cIndex + 1);
					// In the overload, the fixed placeholder connection literal is replaced by the
					// new parameter. In the base method, the same literal is replaced later by an
					// appSettings lookup.
					fOverriddenClass =  "\n" + fOverriddenClass.Replace("\"USER=? PASSWD=?\"", "SAPConnectionString");
				}
			}
			
			return fCode + fOverriddenClass;
		}

		public void GenerateWebService(Server.Repository.Information.ComponentTemplate ComponentMetadata, string VirtualPath, string UriNamespace, Server.Repository.Information.WebServiceServices BEServiceInfos)
		{
			System.IO.Directory.CreateDirectory(VirtualPath);
			// ASP.NET loads a web application's assemblies from its bin folder; the path is built
			// with a backslash separator.
			System.IO.Directory.CreateDirectory(VirtualPath + "\\bin\\");

			string CodeFile = ComponentMetadata.Filename;
			CodeNamespace ns = GenerateWebService(ComponentMetadata, UriNamespace, BEServiceInfos);

			//.asmx file gen.
			string content = "";
			StreamWriter wsfile;

			foreach(Metadata.ReflectedModule mod in ComponentMetadata.Metadata.ReflectedModules)
			{
				// Modules with no entry in BEServiceInfos, or a disabled one, get no .asmx, no
				// appSettings key, no web-service class and no methods. Each loop repeats the same
				// test, keeping all four in step.
				Server.Repository.Information.WebServiceService serviceEntry = BEServiceInfos[mod.GeneratorInformation.Name];
				if(serviceEntry != null && serviceEntry.Enabled == true)
				{
					wsfile = new StreamWriter(System.IO.Path.Combine(VirtualPath, mod.GeneratorInformation.Name + ".asmx"));
					try
					{
						// The Class attribute names WebService<namespace>.<component>.WS<module>,
						// which must match the namespace and class that the private
						// GenerateWebService overload builds.
						content = string.Format("<%@ WebService Language=\"c#\" Class=\"WebService{0}.{1}.{2}\" %>", 
							ComponentMetadata.Metadata.GeneratorInformation.Namespace,
							ComponentMetadata.Metadata.GeneratorInformation.Name,
							"WS" + mod.GeneratorInformation.Name);
						wsfile.WriteLine(content);
					}
					finally
					{
						wsfile.Flush();
						wsfile.Close();
					}
				}
			}

			//web.config file gen.
			wsfile = new StreamWriter(System.IO.Path.Combine(VirtualPath, "Web.config"));
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");
			sb.Append("<configuration>\n");
			sb.Append("\t<appSettings>\n");

			foreach (Metadata.ReflectedModule mod in ComponentMetadata.Metadata.ReflectedModules)
			{
				Server.Repository.Information.WebServiceService serviceEntry = BEServiceInfos[mod.GeneratorInformation.Name];
				if(serviceEntry != null && serviceEntry.Enabled == true)
				{
					// The key <module>ConnectionString is the one the generated methods later read
					// through ConfigurationSettings.AppSettings.
					sb.Append(string.Format("\t\t<add key=\"{0}ConnectionString\" value=\"" + serviceEntry.ConnectionString + "\" />\n", mod.GeneratorInformation.Name));
				}
			}

			sb.Append("\t</appSettings>\n");
			sb.Append("\t<system.web>\n");
			// This Web.config turns off debug compilation and tracing, uses Windows authentication
			// and allows all users.
			sb.Append("\t\t<compilation defaultLanguage=\"c#\" debug=\"false\" />\n");
			sb.Append("\t\t<customErrors mode=\"RemoteOnly\" />\n");
			sb.Append("\t\t<authentication mode=\"Windows\" />\n");
			sb.Append("\t\t<authorization>\n");
			sb.Append("\t\t\t<allow users=\"*\" />\n");
			sb.Append("\t\t</authorization>\n");
			sb.Append("\t\t<trace enabled=\"false\" requestLimit=\"10\" pageOutput=\"false\" traceMode=\"SortByTime\" localOnly=\"true\" />\n");
			sb.Append("\t\t<sessionState mode=\"InProc\" stateConnectionString=\"tcpip=127.0.0.1:42424\" sqlConnectionString=\"data source=127.0.0.1;Trusted_Connection=yes\" cookieless=\"false\" timeout=\"20\" />\n");
			sb.Append("\t\t<globalization requestEncoding=\"utf-8\" responseEncoding=\"utf-8\" />\n");
			sb.Append("\t</system.web>\n");
			sb.Append("</configuration>\n");
			wsfile.Write(sb.ToString());
			wsfile.Close();

			//.cs file gen.
			string workingDir = Core.Configuration.Registry.ComponentRepository();
			string sCodeFile = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(workingDir, ComponentMetadata.Metadata.ParentGuid.ToString()), ComponentMetadata.Metadata.GeneratorInformation.Guid.ToString()), System.IO.Path.GetFileNameWithoutExtension(ComponentMetadata.Filename) + ".dll");
			// A client build with Simulate false, so the assembly is written to disk, carries the
			// embedded .svd metadata, and can be referenced by the web-service compile.
			string genError = GenerateService(false, ComponentMetadata.Metadata, sCodeFile, false);
			if (genError != string.Empty)
			{
				throw new Exception(genError);
			}


			// Copied, overwriting any existing file, into bin so the web application loads the
			// same assembly the WS code is compiled against.
			System.IO.File.Copy(sCodeFile, System.IO.Path.Combine(VirtualPath + "\\bin\\", System.IO.Path.GetFileName(sCodeFile)), true);
			
			Microsoft.CSharp.CSharpCodeProvider provider = new CSharpCodeProvider();
			// A C# compiler is used here whatever project type the constructor received, since the
			// web-service source is generated as C# and the .asmx declares c#.
			ICodeCompiler icc = provider.CreateCompiler();
			System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();
			cp.OutputAssembly = System.IO.Path.Combine(VirtualPath + "\\bin\\", "WS" + System.IO.Path.GetFileNameWithoutExtension(CodeFile) + ".dll");
			cp.ReferencedAssemblies.Add("System.dll");
			cp.ReferencedAssemblies.Add("System.Data.dll");
			cp.ReferencedAssemblies.Add("System.Xml.dll");
			cp.ReferencedAssemblies.Add("mscorlib.dll");
			cp.ReferencedAssemblies.Add("System.Web.dll");
			cp.ReferencedAssemblies.Add("System.Web.Services.dll");
			cp.ReferencedAssemblies.Add(System.IO.Path.Combine(Core.Configuration.Registry.CoreAssemblies(), "SourceCode.ServiceObjectModel.Core.dll"));
			cp.ReferencedAssemblies.Add(sCodeFile);

			cp.WarningLevel = 0;
			cp.CompilerOptions = "/target:library /optimize";
			cp.GenerateExecutable = false;
			cp.GenerateInMemory = false;

			System.CodeDom.Compiler.CompilerResults cr = new System.CodeDom.Compiler.CompilerResults(new System.CodeDom.Compiler.TempFileCollection(System.IO.Path.GetDirectoryName(VirtualPath), false));

			System.IO.StringWriter sw = new StringWriter();
			System.CodeDom.Compiler.ICodeGenerator cg = provider.CreateGenerator();
			// The namespace holds only the WebService classes, each with a constructor and a
			// private string placeholder field. Method code comes from snippet strings, so it is
			// spliced into this text rather than into the CodeDOM tree.
			cg.GenerateCodeFromNamespace(ns, sw, null);
			string code = sw.ToString();

			foreach(Metadata.ReflectedModule mod in ComponentMetadata.Metadata.ReflectedModules)
			{
				Server.Repository.Information.WebServiceService serviceEntry = BEServiceInfos[mod.GeneratorInformation.Name];
				if(serviceEntry != null && serviceEntry.Enabled == true)
				{
					// The C# generator writes an identifier that starts with two underscores with
					// a leading @, so the search text includes it. If the declaration is not
					// found, that module's class keeps the field and gets no methods.
					string declaredClass = string.Format("private string @__WebMethodPlaceHolder__{0};", mod.GeneratorInformation.Name);
					if(code.IndexOf(declaredClass) > -1)
					{
						//add methods in!
						string methodCode = "";
						// Custom functions come first, then reflected functions, each in
						// collection order, all concatenated into one string.
						if(mod.CustomFunctions != null)
						{
							foreach (Metadata.CustomFunction Function in mod.CustomFunctions)
							{
								methodCode += GenerateWebServiceMethodInvoke(ComponentMetadata.Metadata, mod, Function, BEServiceInfos);
							}
						}

						if(mod.ReflectedFunctions != null)
						{
							foreach (Metadata.ReflectedFunction Function in mod.ReflectedFunctions)
							{
								methodCode += GenerateWebServiceMethodInvoke(ComponentMetadata.Metadata, mod, Function, BEServiceInfos);
							}
						}

						// Each occurrence of the placeholder connection literal becomes
						// ConfigurationSettings.AppSettings["<module>ConnectionString"], the key
						// written to Web.config. The overloads were already rewritten to use their
						// parameter. Replace handles every occurrence, so the loop ends after one
						// pass.
						while(methodCode.IndexOf("\"USER=? PASSWD=?\"") > -1)
							methodCode = methodCode.Replace("\"USER=? PASSWD=?\"", string.Format("ConfigurationSettings.AppSettings[\"{0}ConnectionString\"]", mod.GeneratorInformation.Name));

						code = code.Replace(declaredClass, methodCode);
					}
				}
			}

			FileStream csFile = new FileStream(System.IO.Path.Combine(VirtualPath, "WS" + System.IO.Path.GetFileNameWithoutExtension(CodeFile) + ".cs"), FileMode.Create, FileAccess.ReadWrite);
			try
			{
				Byte[] encoded = System.Text.Encoding.UTF8.GetBytes(code);
				csFile.Write(encoded, 0, encoded.Length);
			}
			finally
			{
				csFile.Flush();
				csFile.Close();
			}

			genError = string.Empty;
			System.CodeDom.Compiler.CompilerResults cres = icc.CompileAssemblyFromSource(cp, code);
			foreach (System.CodeDom.Compiler.CompilerError err in cres.Errors)
			{
				// Errors are gathered into one message, each tagged with the code file name, and
				// thrown together below.
				genError += "ServiceObjectModel AutoCompiler error\n" + err.ErrorNumber + ": " + err.ErrorText + "\nOutput: " + CodeFile; 
			}
			if (genError != string.Empty)
			{
				throw new Exception("ServiceObjectModel WebService Compiler Error:\n" + genError);
			}

			// After a successful compile the service is registered. An application instance
			// WS<component> holding this component is registered for the local host name and
			// current user. The client remoting catalogue then gets an entry for the bin folder,
			// pointing at the repository server's name and port.
			Server.Repository.ServiceObjectModelComponentRepository repository = new Server.Repository.ServiceObjectModelComponentRepository();
			Server.Repository.Information.ServiceObjectModelServerInformation serverInfo = repository.GetComponentRepository(false, null, Server.Repository.RepositoryLoadTypes.ONLY_SERVER_INFO);
			Server.Repository.Information.ApplicationInstance appInstance = new Server.Repository.Information.ApplicationInstance();
			appInstance.Name = "WS" + ComponentMetadata.Metadata.GeneratorInformation.Name;
			appInstance.Components.Add(ComponentMetadata);
			repository.RegisterAppInstance(null, Core.Platform.Win32Api.GetHostIpAndName().HostName, ref appInstance, Core.Platform.Win32Api.GetCurrentUser(), null);

			Server.Repository.Information.ClientRemotingConfiguration crcCataloque = Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque();
			crcCataloque.RemotingClients.AddApplicationInstance(VirtualPath + "\\bin", serverInfo.Name, System.Convert.ToInt32(serverInfo.Port), appInstance);
			crcCataloque.SetClientRemotingCataloque();
		}
		/// <summary>
		/// Builds only the skeleton namespace WebService&lt;namespace&gt;.&lt;component&gt;, with
		/// one WS&lt;module&gt; class per enabled service entry. Each class derives from
		/// System.Web.Services.WebService and has the WebService namespace attribute, a
		/// WebServiceBinding conforming to Basic Profile 1.1, a public constructor, and the
		/// placeholder field that is later replaced by method text.
		/// </summary>
		private System.CodeDom.CodeNamespace GenerateWebService(Server.Repository.Information.ComponentTemplate ComponentMetadata, string UriNamespace, Server.Repository.Information.WebServiceServices BEServiceInfos)
		{
			System.CodeDom.CodeNamespace ns = new System.CodeDom.CodeNamespace("WebService" + ComponentMetadata.Metadata.GeneratorInformation.Namespace + "." + ComponentMetadata.Metadata.GeneratorInformation.Name);
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml.Serialization"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Text"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.IO"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Configuration"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Reflection"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Web"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Web.Services"));

			foreach (Metadata.ReflectedModule Module in ComponentMetadata.Metadata.ReflectedModules)
			{
				Server.Repository.Information.WebServiceService serviceEntry = BEServiceInfos[Module.GeneratorInformation.Name];
				if(serviceEntry != null && serviceEntry.Enabled == true)
				{
					System.CodeDom.CodeTypeDeclaration WebServiceClass = new System.CodeDom.CodeTypeDeclaration("WS" + Module.GeneratorInformation.Name);
					WebServiceClass.BaseTypes.Add("System.Web.Services.WebService");
					CodeAttributeDeclarationCollection attrs = new CodeAttributeDeclarationCollection();
					CodeAttributeDeclaration attr = new CodeAttributeDeclaration("System.Web.Services.WebService");
					// UriNamespace is placed in quotes as written and becomes the XML namespace of
					// the service's messages.
					CodeAttributeArgument arg = new CodeAttributeArgument("Namespace", new CodeSnippetExpression("\"" + UriNamespace + "\""));
					attr.Arguments.Add(arg);
					attrs.Add(attr);
					attr = new CodeAttributeDeclaration("WebServiceBinding");
					arg = new CodeAttributeArgument("ConformsTo", new CodeSnippetExpression("WsiProfiles.BasicProfile1_1"));
					attr.Arguments.Add(arg);
					attrs.Add(attr);
					WebServiceClass.CustomAttributes = attrs;

					CodeConstructor ctr = new CodeConstructor();
					ctr.Name = "WS" + Module.GeneratorInformation.Name;
					ctr.Attributes = MemberAttributes.Public;
					WebServiceClass.Members.Add(ctr);

					CodeMemberField cField = new CodeMemberField(typeof(string), string.Format("__WebMethodPlaceHolder__{0}", Module.GeneratorInformation.Name));
					cField.Attributes = MemberAttributes.Private;
					WebServiceClass.Members.Add(cField);

					ns.Types.Add(WebServiceClass);
				}
			}
			return ns;
		}
		#endregion
		#region GenerateService
		/// <summary>
		/// Generates and compiles the component into Filename and returns the compiler errors
		/// joined into one string, or an empty string on success. Sources for the main namespace,
		/// each types namespace and AssemblyInfo.cs are written beside the output. Client builds
		/// also produce XML documentation and embed an .svd resource holding the component metadata
		/// XML. Simulate makes the compiler build in memory.
		/// </summary>
		public string GenerateService(bool IsServer, Metadata.ComponentInformation ComponentMetadata, string Filename, bool Simulate)
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Filename));

			// Must be set before the CodeDOM walk, because GenerateCustomMethod passes it to
			// CodeSnippetGenerator.
			_componentMetaData = ComponentMetadata;
			CodeNamespace[] TypeNamespaces;
			System.CodeDom.CodeNamespace ns = GenerateService(IsServer, ComponentMetadata, out TypeNamespaces);

			CSharpCodeProvider provider = new CSharpCodeProvider();
			ICodeCompiler icc = provider.CreateCompiler();
			System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();
			
			cp.OutputAssembly = Filename;
			cp.ReferencedAssemblies.Add("System.dll");
			cp.ReferencedAssemblies.Add("System.Data.dll");
			cp.ReferencedAssemblies.Add("System.Xml.dll");
			cp.ReferencedAssemblies.Add("mscorlib.dll");
			cp.ReferencedAssemblies.Add(System.IO.Path.Combine(Core.Configuration.Registry.CoreAssemblies(), "SourceCode.ServiceObjectModel.Core.dll"));
			cp.WarningLevel = 0;
			cp.CompilerOptions = "/target:library /optimize";
			if (!IsServer)
			{
				cp.CompilerOptions = cp.CompilerOptions + " /doc:\"" + System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.GetFileNameWithoutExtension(Filename) + ".xml") + "\"";
				string metabag = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.GetFileNameWithoutExtension(Filename) + ".svd");
				// The metadata XML is taken after the CodeDOM walk, so any changes that generation
				// made to the metadata objects are present when it is serialized.
				Metadata.ComponentInformation.SetMetadata(metabag, System.Text.Encoding.UTF8.GetBytes(ComponentMetadata.GetXml()));
				cp.CompilerOptions = cp.CompilerOptions + " /res:\"" + metabag + "\"";
			}
			cp.GenerateExecutable = false;
			cp.GenerateInMemory = Simulate;

			System.CodeDom.Compiler.CompilerResults cr = new System.CodeDom.Compiler.CompilerResults(new System.CodeDom.Compiler.TempFileCollection(System.IO.Path.GetDirectoryName(Filename), false));

			System.IO.StringWriter sw = new StringWriter();
			System.CodeDom.Compiler.ICodeGenerator cg = provider.CreateGenerator();
			cg.GenerateCodeFromNamespace(ns, sw, null);
			// Code holds the main namespace at index 0, one source per types namespace at indexes
			// 1 to n, and AssemblyInfo at the last index. With two modules the array has 4
			// entries.
			string[] Code = new string[TypeNamespaces.Length + 2];
			Code[0] = sw.ToString();
		
			int iStart;
			for (int iCount = 0; iCount < TypeNamespaces.Length; iCount++)
			{
				CodeNamespace tns = TypeNamespaces[iCount];
				System.IO.StringWriter sw1 = new StringWriter();
				cg.GenerateCodeFromNamespace(tns, sw1, null);
				Code[iCount + 1] = sw1.ToString();
				// Each types namespace is saved under its namespace name plus .cs, e.g.
				// <namespace>.<component>.Types.<module>.cs.
				SaveCodeFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), tns.Name + ".cs"), Code[iCount + 1]);
			}

			iStart = 0;
			// Inserts a line break before each ServiceObjectModelMethodParameter attribute in the
			// main source, which would otherwise sit inline in the parameter list. Each search
			// restarts 5 characters past the last hit, beyond the 2 inserted characters, so the
			// loop always moves forward. The breaks affect layout only, not the compiled result.
			while ((iStart = Code[0].IndexOf("[SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter(", iStart + 5)) > -1)
			{
				Code[0] = Code[0].Insert(iStart, "\r\n");
			}

			SaveCodeFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.GetFileNameWithoutExtension(Filename) + ".cs"), Code[0]);

			string genError = string.Empty;

			// The AssemblyInfo source sets AssemblyVersion from the component documentation. It
			// adds AssemblyKeyFile for signing only when GetSNKKeyFile finds a file; otherwise the
			// assembly is built unsigned.
			Code[Code.Length - 1] = "using System.Reflection;\n";
			Code[Code.Length - 1] += "using System.Runtime.CompilerServices;\n\n";
			Code[Code.Length - 1] += "[assembly: AssemblyVersion(\"" + ComponentMetadata.ComponentDocumentation.Version + "\")]\n";
			string sSNK = GetSNKKeyFile();
			if(sSNK!=null)
				Code[Code.Length - 1] += "[assembly: AssemblyKeyFile(@\"" + sSNK + "\")]";
			SaveCodeFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), "AssemblyInfo.cs"), Code[Code.Length - 1]);

			// All sources compile in one batch into one assembly, since the main namespace refers
			// to Types.<module> classes defined in the other sources.
			System.CodeDom.Compiler.CompilerResults cres = icc.CompileAssemblyFromSourceBatch(cp, Code);
			foreach (System.CodeDom.Compiler.CompilerError err in cres.Errors)
			{
				genError += "ServiceObjectModel AutoCompiler error\r\n" + err.ErrorNumber + ": " + err.ErrorText + "\r\n";
				// Each error is both added to the returned text and written to the event log.
				Core.Reporting.EventLog.WriteEvent("ServiceObjectModel AutoCompiler error\n" + err.ErrorNumber + ": " + err.ErrorText + "\nOutput: " + Filename); 
			}

			return genError;
		}
		/// <summary>
		/// Reads the key file path from a LocalMachine registry value and returns it only if that
		/// file exists. A missing subkey or value, a non-string value, or any other exception leads
		/// to null.
		/// </summary>
		private string GetSNKKeyFile()
		{
			try
			{
				Microsoft.Win32.RegistryKey hklmKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);
				string cMainKey = @"Software\SourceCode\connect\configuration";
				Microsoft.Win32.RegistryKey ClientRemotingKey = hklmKey.OpenSubKey(cMainKey);
				object ClientRemotingValue = ClientRemotingKey.GetValue("SNKFileLocation");
				string cKeyLocation = "";
				if (ClientRemotingValue != null)
				{
					cKeyLocation = ((string)ClientRemotingValue).ToString();
				}
				if (System.IO.File.Exists(cKeyLocation))
				{
					return cKeyLocation;
				}
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// Builds the main namespace &lt;namespace&gt;.&lt;component&gt; and one types namespace
		/// &lt;namespace&gt;.&lt;component&gt;.Types.&lt;module&gt; per module, in module order,
		/// returned through TypeNamespaces. The gateway class is added only for client builds. Each
		/// module then gets its outer class in the main namespace and its structure classes in its
		/// own types namespace. Because the types namespaces sit under the main one, main-namespace
		/// code can refer to Types.&lt;module&gt;.&lt;name&gt;.
		/// </summary>
		private System.CodeDom.CodeNamespace GenerateService(bool bIsServer, Metadata.ComponentInformation ComponentMetadata, out System.CodeDom.CodeNamespace[] TypeNamespaces)
		{
			_componentMetaData = ComponentMetadata;

			System.CodeDom.CodeNamespace ns = new System.CodeDom.CodeNamespace(ComponentMetadata.GeneratorInformation.Namespace + "." + ComponentMetadata.GeneratorInformation.Name);
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml.Serialization"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Text"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.IO"));
			ns.Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Reflection"));

			if (!bIsServer)
				GenerateClientGateway(ns, ComponentMetadata);
			
			// Sized by the module count; iCount keeps each types namespace at the same index as
			// its module.
			TypeNamespaces = new CodeNamespace[ComponentMetadata.ReflectedModules.Count];
			int iCount = 0;

			foreach (Metadata.ReflectedModule Module in ComponentMetadata.ReflectedModules)
			{
				TypeNamespaces[iCount] = new System.CodeDom.CodeNamespace(ComponentMetadata.GeneratorInformation.Namespace + "." + ComponentMetadata.GeneratorInformation.Name + ".Types." + Module.GeneratorInformation.Name);
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System"));
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml"));
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Xml.Serialization"));
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Text"));
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System.IO"));
				TypeNamespaces[iCount].Imports.Add(new System.CodeDom.CodeNamespaceImport("System.Reflection"));

				GenerateModuleService(bIsServer, ns, Module, TypeNamespaces[iCount]);
				iCount++;
			}
			return ns;
		}
		#endregion
		#endregion
	}
}
