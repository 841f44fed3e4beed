using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a code file that defines some code functionality. 
	/// </summary>
	/// <remarks>
	/// There are scenarios where the code file should be parsed in a special manner; specifically 
	/// a template code file, for example when the template implements the System.Xml.XmlResolver 
	/// then the namespace is fixed in the template, however in the extender itself the namespace 
	/// is an extender specific token; thus the template must first be 'untokenized' and then the 
	/// extender project namespaces etc. thus replaced with extender root namespace etc. The 
	/// following tokens are reserved; each should be handled when applicable:
	/// 
	/// $rootnamespace$ - the extender root namespace.
	/// $safeitemname$ - the safe class name of an extender item.
	/// </remarks>
	public class CodeFile : PersistableContainerObject
	{
		private string _projectFilePath;
		private IProjectFile _projectFile;
		private string _originalFileName;
		private bool _primary;
		private string _content;
		private CodeFileTemplate _template;
		private bool _shouldUntokenizeTemplate;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CodeFile()
		{
			this.IsPublicCreatable = false;
			// The first read of Content or call to Untokenize merges the template once; setting
			// Template turns this back on.
			_shouldUntokenizeTemplate = true;
			_template = null;
			// Filling in defaults must not count as a user edit, so a new code file starts
			// unmodified.
			SetModified(false);
		}

		/// <summary>
		/// This method can be overriden to customize disposal. It is not recomended to override the 
		/// <see cref="Dispose()"/> method, as this method provides a better control for what is 
		/// actually disposed. Note that when disposing is false, no references will be valid.
		/// </summary>
		/// <param name="disposing">Indicates whether the disposing call originated from a 
		/// call to Dispose() or from the GC finalize method.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				// The template is disposed only on an explicit Dispose; from the finalizer other
				// managed objects may already be gone.
				if (_template != null)
					_template.Dispose();
			}

			_projectFilePath = null;
			_projectFile = null;
			_template = null;
			_originalFileName = null;
			_content = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles additional processing when loading this code file.
		/// </summary>
		/// <param name="content">The serialization information content.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("OriginalFileName"))
				OriginalFileName = content.GetPropertyAsString("OriginalFileName");

			if (content.HasProperty("Content"))
				Content = content.GetPropertyAsString("Content");

			if (content.HasProperty("Primary"))
				Primary = content.GetPropertyAsBoolean("Primary");

			// Template is loaded after Content and its setter turns untokenizing back on, so the
			// loaded template is merged on the next Content read.
			if (content.HasProperty("Template"))
				Template = content.GetPropertyAsPersistableObject("Template") as CodeFileTemplate;

			// The flag is read after Template because the Template setter always resets it to
			// true; read in the other order, a stored false would be lost.
			if (content.HasProperty("ShouldUntokenizeTemplate"))
				_shouldUntokenizeTemplate = content.GetPropertyAsBoolean("ShouldUntokenizeTemplate");
		}

		/// <summary>
		/// Handles additional processing when saving this code file.
		/// </summary>
		/// <param name="content">The serialization information content.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(_originalFileName))
				content.SetProperty("OriginalFileName", _originalFileName);

			if (_primary)
				content.SetProperty("Primary", _primary);

			// When the file is in a project, the saved text comes from the live source: the open
			// editor window if there is one, else the file on disk, else the in-memory content.
			if (_projectFile != null && _projectFile.Project != null)
			{
				IDocumentService documentService = null;
				if (Extender.Process != null) documentService = Extender.Process.GetService(typeof(IDocumentService)) as IDocumentService;

				string content_ = string.Empty;
				if (documentService != null && File.Exists(_projectFile.FullFileName))
				{
					// An open editor may hold unsaved edits that the file on disk does not have
					// yet.
					if (!documentService.IsWindowOpen(_projectFile.FullFileName))
					{
						using (StreamReader stream = new StreamReader(_projectFile.FullFileName))
						{
							content_ = stream.ReadToEnd();
							stream.Close();
						}
					}
					else
					{
						using (TextReader stream = documentService.GetWindowContent(_projectFile.FullFileName))
						{
							content_ = stream.ReadToEnd();
						}
					}
				}
				else
				{
					content_ = (string) Content;
				}

				// Empty text is not written, so a file that reads empty keeps no Content property
				// and loads with none.
				if (!string.IsNullOrEmpty(content_))
					content.SetProperty("Content", content_, true);
			}
			else
			{
				content.SetProperty("Content", (string) Content, true);
			}

			if (_template != null)
				content.SetProperty("Template", _template);

			// Only false is written; a missing property means true, which matches the constructor
			// default.
			if (!_shouldUntokenizeTemplate)
				content.SetProperty("ShouldUntokenizeTemplate", _shouldUntokenizeTemplate);

			// After a save the object matches what was stored, so it is marked unmodified.
			SetModified(false);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <typeparam name="T">The type of persistable object to clone.</typeparam>
		/// <returns>A cloned instance.</returns>
		public override T Clone<T>()
		{
			CodeFile codeFile = base.Clone<CodeFile>();
			codeFile.OriginalFileName = OriginalFileName;
			codeFile.Primary = Primary;
			// The clone holds tokenized text, so it can be untokenized again against its own
			// extender's tokens and names.
			codeFile.Content = Tokenize((string) Content);

			if (_template != null)
				codeFile.Template = Template.Clone<CodeFileTemplate>();

			codeFile._shouldUntokenizeTemplate = this._shouldUntokenizeTemplate;
			return codeFile as T;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this Code File is primary.
		/// </summary>
		/// <value>true if primary; otherwise false.</value>
		public bool Primary
		{
			get { return _primary; }
			set
			{
				// Setting one file primary clears the flag on every other file in the extender, so
				// at most one stays primary.
				OnNotifyPropertyChanged("Primary", ref _primary, value);
				if (value == true && ContainedList != null)
				{
					foreach (CodeFile codeFile in ContainedList)
					{
						// we need to make sure no other code files are also primary; 
						if (codeFile != this)
							codeFile.Primary = false;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the file template if any.
		/// </summary>
		/// <value>A code file template.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CodeFileTemplate Template
		{
			get { return _template; }
			set
			{
				OnNotifyPropertyChanged("Template", ref _template, value);
				// A new template has not been merged into the content yet, so the next untokenize
				// must merge it.
				_shouldUntokenizeTemplate = true;
			}
		}

		/// <summary>
		/// Gets or sets the original file name.
		/// </summary>
		/// <value>The original file name.</value>
		public string OriginalFileName
		{
			get { return _originalFileName; }
			set { OnNotifyPropertyChanged("OriginalFileName", ref _originalFileName, value); }
		}

		/// <summary>
		/// Gets a path relative to a base path.
		/// </summary>
		/// <param name="fullPath">The path to make relative.</param>
		/// <param name="basePath">The base path used determine the relative path from.</param>
		/// <returns>The relative path.</returns>
		private string MakeRelativePath(string fullPath, string basePath)
		{
			// Worked example: full "c:\a\b\x.cs" with base "c:\a\c" gives "..\b\x.cs"; the compare
			// ignores case but the result keeps the case of the full path.
			string PS = Path.DirectorySeparatorChar.ToString();
			string PD = ".." + PS;

			string retVal = null, baseP = basePath, fullP = fullPath;

			// we need the base path to be a directory, 
			// so check if it has already got one
			if (!baseP.EndsWith(PS))
				baseP += PS;

			// get rid of case sensitivity
			fullP = fullP.ToLowerInvariant();
			baseP = baseP.ToLowerInvariant();

			// Each pass drops one trailing folder from the base and adds one "..\" until the base
			// is a prefix of the full path; with no common root the full path comes back
			// unchanged.
			while (baseP != String.Empty)
			{
				if (fullP.StartsWith(baseP))
				{
					// The case-folded base length is also used to cut the full path in its
					// original case.
					retVal += fullPath.Remove(0, baseP.Length);
					// special case where full path is same folder as base path:
					if (retVal == PS) retVal = "";

					return retVal;
				}
				else
				{
					// chop the last directory off
					baseP = baseP.Remove(baseP.Length - 1);
					int cutOff = baseP.LastIndexOf(PS);
					if (cutOff != -1)
					{
						// remove everything after the last backslash 
						// so we can do the comparison again
						baseP = baseP.Remove(cutOff + 1);
						retVal += PD;
					}
					else
					{
						// we reached the point where there is no more base path left so just return the original full path.
						return fullPath;
					}
				}
			}
			return fullPath;
		}

		/// <summary>
		/// Gets the full file name of the project file behind this code file.
		/// </summary>
		/// <value>The full file name.</value>
		public string FullFileName
		{
			get
			{
				if (Extender != null && ProjectFile != null)
					return ProjectFile.FullFileName;
				
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the file name applicable to this extender.
		/// </summary>
		/// <value>The original file name with the item class name substituted, else the 
		/// original file name.</value>
		public string FileName
		{
			get
			{
				if (Extender != null && Extender.Process != null)
					return OriginalFileName.Replace("@safeitemname@", Extender.ItemClassName);
				
				return OriginalFileName;
			}
		}

		/// <summary>
		/// Determines whether the code file is open in a seperate editor.
		/// </summary>
		/// <returns>true if the code file is open in an editor; otherwise false.</returns>
		private bool IsProjectFileOpenInDesigner()
		{
			if (_projectFile != null && Extender != null && Extender.Process != null)
			{
				IDocumentService documentService = Extender.Process.GetService(typeof(IDocumentService)) as IDocumentService;
				if (documentService != null)
					return documentService.IsWindowOpen(FullFileName);
			}
			return false;
		}

		/// <summary>
		/// Determines whether the operation is being undone.
		/// </summary>
		/// <returns>true if operation is being undone; otherwise false.</returns>
		private bool IsUndoing()
		{
			if (Extender != null && Extender.Process != null)
			{
				UndoEngine undoEngine = Extender.Process.GetService(typeof(UndoEngine)) as UndoEngine;
				if (undoEngine != null)
					return undoEngine.UndoInProgress;
			}
			return false;
		}

		/// <summary>
		/// Gets or sets the code file content.
		/// </summary>
		/// <value>The file content.</value>
		public string Content
		{
			// Reading untokenizes every time, so the result follows the extender's current tokens
			// and can merge a pending template.
			get
			{
				bool merging = Extender != null && _template != null && _shouldUntokenizeTemplate;
				string result = Untokenize(_content);
				if (merging)
					_content = result;
				return result;
			}
			set
			{
				// The template keeps the raw value so it can be merged into its "$content$" slot
				// on the next untokenize.
				if (_template != null)
					_template.TemplateContent = value;

				string content = Untokenize(value);

				OnNotifyPropertyChanged("Content", ref _content, content);

				if (_projectFile != null)
					if (_template != null && !IsProjectFileOpenInDesigner() || _template == null && !_projectFile.IsOpen || IsUndoing())
					{
						_projectFile.Content = content;
						if (File.Exists(_projectFile.FullFileName))
							_projectFile.Save();
					}

				content = null;
			}
		}

		/// <summary>
		/// Ensures the project file is available and up to date.
		/// </summary>
		private void EnsureProjectFile()
		{
			// This is true unless a path was already set with no project file, so a path that once
			// failed to resolve is not looked up again.
			if (string.IsNullOrEmpty(_projectFilePath) && _projectFile == null || _projectFile != null)
			{
				if (Extender != null && Extender.Process != null)
				{
					// The project path is worked out only once; later renames of the item class do
					// not change it.
					if (string.IsNullOrEmpty(_projectFilePath))
						_projectFilePath = OriginalFileName.Replace("@safeitemname@", Extender.ItemClassName);

					string subName = Path.GetFileNameWithoutExtension(Extender.ExtenderProjectName); //substituting the ExtenderProjectName
					// If the extender project is gone from the process, the link to the project
					// file is dropped.
					if (Extender.Process.ExtenderProjects.Contains(subName))
					{
						ISubProject sub = (ISubProject) Extender.Process.ExtenderProjects[subName];
						IProjectFolder fldr = sub.GetFolderFromPath(Path.GetDirectoryName(_projectFilePath));
						string pfName = Path.GetFileName(_projectFilePath);
						IProjectFile file = null;
						// A path with no matching folder falls back to the project's top-level
						// files.
						if (fldr != null)
						{
							if (fldr.Files.Contains(pfName))
								file = fldr.Files[pfName];
						}
						else
						{
							if (sub.Files.Contains(pfName))
								file = sub.Files[pfName];
						}
						if (file != null && _projectFile != file)
						{
							// The project file is locked to this code file only when the link
							// changes, and the fresh file is saved to disk under the same editor
							// rules as Content.
							file.HasLockingOwner = true;
							_projectFile = file;
							if ((_template != null && !IsProjectFileOpenInDesigner() || _template == null && !_projectFile.IsOpen) && File.Exists(_projectFile.FullFileName))
							{
								_projectFile.Save();
							}
						}
					}
					else
						_projectFile = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the project file for this code file.
		/// </summary>
		/// <value>The project file.</value>
		public IProjectFile ProjectFile
		{
			get
			{
				EnsureProjectFile();
				return _projectFile;
			}
			// The trailing true is passed to the change notice; what it does depends on the base
			// class.
			set { OnNotifyPropertyChanged("ProjectFile", ref _projectFile, value, true); }
		}

		/// <summary>
		/// Untokenizes any tokens in a template content.
		/// </summary>
		/// <param name="templateContent">The template content to untokenize.</param>
		/// <returns>The untokenized content.</returns>
		internal string Untokenize(string templateContent)
		{
			if (templateContent == null)
				return templateContent;

			// With no extender the text comes back unchanged, since no token values are available.
			StringBuilder retVal = new StringBuilder(templateContent);

			if (Extender != null)
			{
				// The template shell replaces the passed text entirely, with its "$content$" slot
				// filled by the last stored template content; this runs once, then the flag is
				// cleared.
				if (_template != null && _shouldUntokenizeTemplate)
				{
					StringBuilder templateBuilder = new StringBuilder(_template.Template);

					retVal = templateBuilder.Replace("$content$", _template.TemplateContent);
					_shouldUntokenizeTemplate = false;
				}

				// The token table is cloned before looping so a change to the extender's tokens
				// during the loop cannot break enumeration.
				foreach (DictionaryEntry entry in (Hashtable) Extender.Tokens.Clone())
				{
					retVal = retVal.Replace((string) entry.Key, (string) entry.Value);
				}
			}

			return retVal.ToString();
		}

		/// <summary>
		/// Tokenizes the content.
		/// </summary>
		internal void Tokenize()
		{
			_content = Tokenize(_content);
		}

		/// <summary>
		/// Untokenizes the content.
		/// </summary>
		internal void Untokenize()
		{
			Content = Untokenize(_content);
		}

		/// <summary>
		/// Tokenizes a template content.
		/// </summary>
		/// <param name="templateContent">The template content to tokenize.</param>
		/// <returns>The tokenized content.</returns>
		internal string Tokenize(string templateContent)
		{
			if (Extender != null && templateContent != null)
			{
				// The order matters: the most specific patterns go first, since the last, general
				// pattern would also match text inside the two before it.
				templateContent = Regex.Replace(templateContent, "(ExtenderProject_[0-9a-fA-F]{32})", "$rootnamespace$");
				templateContent = Regex.Replace(templateContent, "(Project_[0-9a-fA-F]{32}\\.[0-9a-zA-Z]+_[0-9a-fA-F]{32})", "$contexttype$");
				templateContent = Regex.Replace(templateContent, "([0-9a-zA-Z]+_[0-9a-fA-F]{32})", "$safeitemname$");
			}

			return templateContent;
		}

		/// <summary>
		/// Gets the owner extender instance.
		/// </summary>
		public Extender Extender
		{
			// The container must be an Extender or null; any other container makes this cast
			// throw.
			get { return (Extender) Container; }
		}

		/// <summary>
		/// Gets the contained list in which this instance lives.
		/// </summary>
		/// <value>The contained list.</value>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (Extender != null)
					return Extender.CodeFiles;
				return null;
			}
		}
	}
}
