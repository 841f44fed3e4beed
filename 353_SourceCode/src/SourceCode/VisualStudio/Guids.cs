using System;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// K2Project and K2ProjectFactory are read from the Guid attributes of their types, so changing
	/// those attributes changes these values. Editor factory guids are used in registration
	/// attributes, so changing any value here breaks the registrations and lookups that depend on
	/// it. Values must stay identical to what the IDE and existing project files already use.
	/// </summary>
	public class Guids
	{
		#region Project type guids
		/// <summary>
		/// Guid of the C# language.
		/// </summary>
		internal static readonly Guid VSCSharpLanguage = new Guid("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC");

		/// <summary>
		/// Guid of the VB project type.
		/// </summary>
		internal static readonly Guid VSVisualBasicLanguage = new Guid("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}");

		/// <summary>
		/// The guid of the miscellaneous project (project Type field of the .vsprojx file)
		/// </summary>
		internal static readonly Guid MiscellaneousProject = new Guid("{A2FE74E1-B743-11d0-AE1A-00A0C90FFFC3}");

		/// <summary>
		/// Guid of the project node type implemented by this package.
		/// </summary>
		internal static readonly Guid K2Project = typeof(ProjectNode).GUID;

		/// <summary>
		/// This guid is the guid of the visual C# project factory
		/// </summary>
		internal static readonly Guid VsCSProject = new Guid("fae04ec1-301f-11d3-bf4b-00c04f79efbc");

		/// <summary>
		/// this guild is the guid of the visual basic project factory
		/// </summary>
		internal static readonly Guid VsVBProject = new Guid("164b10b9-b200-11d0-8c61-00a0c91e29d5");

		/// <summary>
		/// this guid identifies the K2 project factory for use in opening project files
		/// using the VisualStudioHelper class.
		/// </summary>
		public static readonly Guid K2ProjectFactory = typeof(K2ProjectFactory).GUID;

		/// <summary>
		/// The Guid of the editor factory for the K2 editor. It is used in package.cs in the
		/// RegisterEditorFactory attribute.
		/// </summary>
		internal static readonly Guid KPREditorsFactory = new Guid("{20fa1bbd-64cf-4e57-bd60-8fb447d397c2}");
		/// <summary>
		/// The Guid of the editor factory fro the soe editor. Is used in the package.cs file in the
		/// registereditor factory attribute.
		/// </summary>
		internal static readonly Guid SODEditorsFactory = new Guid("{8b749700-97a9-4de9-bd6c-2e960d8beca1}");
		/// <summary>
		/// the guid of the grm editors factory
		/// </summary>
		internal static readonly Guid GRMEditorsFactory = new Guid("{140eb8e7-a71a-4534-9f28-a99d62712bc1}");
		/// <summary>
		/// the guid of the sfd editors factory
		/// </summary>
		internal static readonly Guid SFDEditorsFactory = new Guid("{53af6662-18d2-4a5f-aba5-7e4a9c04897b}");
		/// <summary>
		/// the guid of the svd editors factory
		/// </summary>
		internal static readonly Guid SVDEditorsFactory = new Guid("{166bb2f8-3638-44de-a6b5-e9a306babe15}");
		/// <summary>
		/// The Guid of the editor factory for the K2 connect editor. It is used in package.cs in the
		/// RegisterEditorFactory attribute.
		/// </summary>
		internal static readonly Guid K2ConnectEditorsFactoryV1 = new Guid("{6bf7764f-d094-45a9-a5e7-86a00e504fa7}");

		/// <summary>
		/// this is a GUID string that points to the text editor factory that is used
		/// to embed a text editor in our various factory editors.
		/// </summary>
		public static Guid TextEditorFactory = new Guid("{8B382828-6202-11d1-8870-0000F87579D2}");

		/// <summary>
		/// guid used to show the object browser window
		/// </summary>
		public static Guid ObjectBrowserToolWindowGuid = new Guid("2827409B-AE81-4909-95D7-73E4B44360A9");
		/// <summary>
		/// guid used to show the toolbox window
		/// </summary>
		public static Guid ToolboxToolWindowGuid = new Guid("F8A61649-BA39-4fbc-8CB3-F4808D4252F6");
		/// <summary>
		/// guid for visual studios dummy tool window used to to get access to the property grid interfaces.
		/// </summary>
		public static Guid VirtualToolWindowGuid = new Guid("B30E8A49-1646-45f1-AFDD-8A030CFB132C");
		#endregion
	}
}
