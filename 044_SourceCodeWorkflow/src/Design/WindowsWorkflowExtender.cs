/*
 * Extender that produces Windows Workflow projects and their runtime data. Project file name,
 * template and content are chosen by Language, and content also depends on BuildVersion.Major.
 * Language is fixed from the process default on its first read with a process attached, and it is
 * persisted only once fixed or set. Runtime data is an XML fragment naming the context and
 * workflow assemblies and types, and it is empty when there is no non-blank code.
 */
namespace SourceCode.Workflow.Design
{
	using System;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Text;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using Microsoft.CSharp;
	using Microsoft.VisualBasic;
	using Microsoft.Build.Utilities;
	using SourceCode.Configuration;
	using System.CodeDom.Compiler;

	using Resources = SourceCode.Workflow.Authoring.Resources;

	public sealed class WindowsWorkflowExtender : Extender
	{
		private SupportedLanguages _language;
		private string[] _references;
		/// <summary>
		/// Becomes true once Language is assigned, loaded, or read while a process is attached.
		/// After that, the stored language is returned and saved.
		/// </summary>
		private bool _hasLanguageBeenSet;
		
		public WindowsWorkflowExtender()
		{
			this._hasLanguageBeenSet = false;
		}

		public string WorkflowType
		{
			get
			{
				// Joins namespace and class name with a dot; for example, "A.B" and "Flow" give
				// "A.B.Flow".
				return this.ItemRootNamespace + "." + this.ItemClassName;
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Language"))
			{
				this.Language = (SupportedLanguages) content.GetPropertyAsEnum("Language", typeof(SupportedLanguages));
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// Language is saved only once it has been fixed, so an extender still following the CS
			// fallback writes no Language property.
			if (this._hasLanguageBeenSet)
			{
				content.SetProperty("Language", this.Language);
			}
		}
		
		public override T Clone<T>()
		{
			WindowsWorkflowExtender extender = base.Clone<WindowsWorkflowExtender>();
			// Reading Language here can fix it on the source, and assigning it marks the clone as
			// set, so the clone always saves Language.
			extender.Language = this.Language;
			return extender as T;
		}

		protected override string OnGetRuntimeData()
		{
			// Code files without a context assembly name are an error. No code files, or only
			// whitespace content, gives an empty string instead of XML.
			if (this.ContextAssemblyName == null && this.CodeFiles.Count > 0)
			{
				throw new Exception(String.Format(Resources.ErrorExtenderProjectAssemblyMissing, typeof(WindowsWorkflowExtender).Name));
			}

			if (this.CodeFiles.Count == 0)
			{
				return string.Empty;
			}
			else
			{
				bool empty = true;
				if (this.CodeFiles.Count > 0)
				{
					for (int i = 0; i < this.CodeFiles.Count; i++)
					{
						if (this.CodeFiles[i].Content.Trim().Length > 0)
						{
							empty = false;
							break;
						}
					}
				}
				if (empty)
				{
					return string.Empty;
				}
			}

			StringBuilder strXmlData = new StringBuilder();
			strXmlData.Append("<Data>");

			strXmlData.Append("<ContextAssembly>");
			// Values are appended as they stand, with the context type built from its namespace, a
			// dot and the class name.
			strXmlData.Append(this.ContextAssemblyName.FullName);
			strXmlData.Append("</ContextAssembly>");

			strXmlData.Append("<WorkflowAssembly>");
			strXmlData.Append(this.WorkflowAssemblyName.FullName);
			strXmlData.Append("</WorkflowAssembly>");

			strXmlData.Append("<WorkflowType>");
			strXmlData.Append(this.WorkflowType);
			strXmlData.Append("</WorkflowType>");

			strXmlData.Append("<ContextType>");
			strXmlData.Append(ContextRootNamespace);
			strXmlData.Append(".");
			strXmlData.Append(ContextClassName);
			strXmlData.Append("</ContextType>");
			strXmlData.Append("</Data>");
			
			return strXmlData.ToString();
		}

		protected override string Name
		{
			get { return typeof(WindowsWorkflowExtender).Name; }
		}

		protected override string[] References
		{
			get
			{
				// The array of three workflow assembly names is built on first use and cached
				// until Dispose clears it.
				if (_references == null)
				{
					_references = new string[3]{"System.Workflow.ComponentModel", "System.Workflow.Runtime", "System.Workflow.Activities"};
				}

				return _references;
			}
		}

		public override string ExtenderProjectBaseName
		{
			get
			{
				// The returned name keeps a {0} placeholder for a later format call.
				if (this.Language == SupportedLanguages.VB)
				{
					return "VBWinWF-{0}.vbproj";
				}
				return "CSWinWF-{0}.csproj";
			}
		}

		public override string ExtenderProjectContent
		{
			get
			{
				if (this.Language == SupportedLanguages.VB)
				{
					// A major version of 4 or more uses the 2010 resource, 3 uses the 2008 one,
					// and 2 or less uses the 2005 one. Each replaces the $configurationfolder$
					// token with the configuration folder.
					if (BuildVersion.Major >= 4)
					{
						return Resources.WinWF2010ExtenderProjectContentVB.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
					else if (BuildVersion.Major > 2)
					{
						return Resources.WinWF2008ExtenderProjectContentVB.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
					else
					{
						return Resources.WinWF2005ExtenderProjectContentVB.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
				}
				else
				{
					if (BuildVersion.Major >= 4)
					{
						return Resources.WinWF2010ExtenderProjectContentCS.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
					else if (BuildVersion.Major > 2)
					{
						return Resources.WinWF2008ExtenderProjectContentCS.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
					else
					{
						return Resources.WinWF2005ExtenderProjectContentCS.Replace("$configurationfolder$", ConfigurationManager.ConfigurationFolder);
					}
				}
			}
		}

		public override string ExtenderProjectTemplate
		{
			get
			{
				if (this.Language == SupportedLanguages.VB)
				{
					return @"VisualBasic\EmptyWorkflowProject.zip";
				}

				return @"CSharp\EmptyWorkflowProject.zip";
			}
		}

		public override SupportedLanguages Language
		{
			get
			{
				// The first read with a process attached copies the process default language and
				// fixes it. Without a process, CS is returned but nothing is fixed, so a later
				// read with a process can still take the process default.
				if (this.Process != null && !_hasLanguageBeenSet)
				{
					this._hasLanguageBeenSet = true;
					this._language = this.Process.DefaultLanguage;
					return this._language;
				}
				else if (!_hasLanguageBeenSet)
				{
					return SupportedLanguages.CS;
				}
				else
				{
					return _language;
				}
			}
			set
			{
				// Marks the language as fixed even when the value is unchanged.
				_hasLanguageBeenSet = true;
				OnNotifyPropertyChanged<SupportedLanguages>("Language", ref _language, value);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Skips the clean-up when IsDisposed is already true.
			if (IsDisposed) return;
			_references = null;
			base.Dispose(disposing);
		}
	}
}
