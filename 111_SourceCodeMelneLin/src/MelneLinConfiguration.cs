using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Text;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using WSA = SourceCode.Workflow.Authoring;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.MelneLin.Resources;

namespace SourceCode.MelneLin
{
	#region Environment models

	[Serializable()]
	public class MelneLinConfiguration : IDisposable
	{
		#region Private Fields
		private TemplateCollection _templates;
		private Template _introGuide;
		private bool _disposed = false;
		#endregion

		public MelneLinConfiguration()
		{
			// Templates starts as an empty collection rather than null, so callers can add to it
			// right after construction.
			this.Templates = new TemplateCollection();
		}

		#region Public Methods
		/// <summary>
		/// An array of templates, still require to be deployed to the
		/// <c>USER\TEMPLATE</c> directory.
		/// </summary>
		public TemplateCollection Templates 
		{
			get{ return _templates; }
			set{ _templates = value; }
		}

		/// <summary>
		/// Guide that will be displayed the first time the MelneLin shell/IDE is started
		/// </summary>
		public Template IntroGuide 
		{
			get{ return _introGuide; }
			set{ _introGuide = value; }
		}

		/// <summary>
		/// Serializes this object to an XML string
		/// </summary>
		/// <returns>Returns an XML string</returns>
		public string Serialize()
		{
			string xml = ObjectsHelper.DoSerialization(this);
			return xml;
		}

		/// <summary>
		/// De-serializes an XML to an instance of itself
		/// </summary>
		/// <param name="SerializedXML">The serialized xml string</param>
		/// <returns>Returns an instance of <see cref="MelneLinConfiguration"/></returns>
		public MelneLinConfiguration DeSerialize(string SerializedXML)
		{
			// A null string throws NullReferenceException at Trim before reaching either branch;
			// only empty or whitespace text takes the error path.
			if (SerializedXML.Trim() != string.Empty)
			{
				// DoDeSerialization returns null on any parse failure, so a malformed XML string
				// yields null here instead of an exception.
				return (MelneLinConfiguration) ObjectsHelper.DoDeSerialization(SerializedXML, this); 
			}
			else
			{
				// The message box is shown before the throw, so the user sees the error even if
				// the caller catches the exception.
				Shared.ShowErrorMessage(Resource2.String_Exception_Title, Resource2.String_Exception_MelneLinConfigurationManagerXMLEmpty);
				throw new Exception(Resource2.String_Exception_MelneLinConfigurationManagerXMLEmpty);
			}
		}

		/// <summary>
		/// Builds the path of the configuration file on the local machine.
		/// </summary>
		public void Save()
		{
			string _path = Application.StartupPath + Resource2.String_Enviroment_ConfigFile;
		}

		/// <summary>
		/// Updates the list with the recently open projects
		/// </summary>
		/// <param name="ApplicationManager">Object instance of K2ApplicationManager</param>
		public void AddToRecentProjects(K2ApplicationManager ApplicationManager)
		{
			try
			{
				K2Environment _k2Env = (K2Environment)ApplicationManager.GetService(typeof(IK2Environment));

				if (_k2Env.ActiveProject == null)
					return;

				// The stamp is yyyyMMddHHmmss with zero padding, e.g. 2009-03-07 14:05:09 gives
				// "20090307140509", so stamps sort correctly as strings. Each part reads
				// DateTime.Now separately, so parts can come from different instants.
				string _date = DateTime.Now.Year.ToString() +
					DateTime.Now.Month.ToString("00") +
					DateTime.Now.Day.ToString("00") +
					DateTime.Now.Hour.ToString("00") +
					DateTime.Now.Minute.ToString("00") +
					DateTime.Now.Second.ToString("00");

				// ActiveProject is cast to two different types; if it is not both a
				// ProjectItemContainer and a BuildProject the cast throws an InvalidCastException.
				string _project = ((SourceCode.ProjectSystem.ProjectItemContainer)_k2Env.ActiveProject).FolderPath.Trim() + 
					"\\" + ((SourceCode.ProjectSystem.BuildProject)_k2Env.ActiveProject).Name.Trim() +
					Resource2.String_Enviroment_K2PrjExt;

				// Paths are compared case-insensitively, so the same project with different casing
				// is not added twice; an existing entry keeps its old timestamp and position.
				if (!HasRecentProject(ApplicationManager, _project))
				{
					RecentProject _rp = new RecentProject();
					_rp.TimeStamp = _date;
					_rp.Path = _project;

					ApplicationManager.MelneLinProfileConfiguration.RecentProject.Add(_rp);
					
				}
			}
			catch(Exception ex)
			{		
				// Rethrowing with "throw ex" resets the stack trace to this line.
				throw ex;
			}
		}

		/// <summary>
		/// Updates the list with the recently open projects
		/// </summary>
		/// <param name="ApplicationManager">Object instance of K2ApplicationManager</param>
		/// <param name="ReArangeList">bool value containing weather or not the list needs to be 
		/// re-arranges</param>
		public void AddToRecentProjects(K2ApplicationManager ApplicationManager, bool ReArangeList)
		{
			try
			{
				K2Environment _k2Env = (K2Environment)ApplicationManager.GetService(typeof(IK2Environment));

				if (_k2Env.ActiveProject == null)
					return;

				string _date = DateTime.Now.Year.ToString() + 
					DateTime.Now.Month.ToString("00") + 
					DateTime.Now.Day.ToString("00") + 
					DateTime.Now.Hour.ToString("00") + 
					DateTime.Now.Minute.ToString("00") + 
					DateTime.Now.Second.ToString("00");

				string _project = ((SourceCode.ProjectSystem.ProjectItemContainer)_k2Env.ActiveProject).FolderPath.Trim() + 
					"\\" + ((SourceCode.ProjectSystem.BuildProject)_k2Env.ActiveProject).Name.Trim() +
					Resource2.String_Enviroment_K2PrjExt;

				/*only remove from list if you have it*/
				if (HasRecentProject(ApplicationManager, _project))
				{
					// Matching here is by file name only, not full path, so the first entry with
					// the same file name in any folder is removed, which may differ from the path
					// HasRecentProject matched.
					int index = 0;
					foreach (RecentProject _rp in ApplicationManager.MelneLinProfileConfiguration.RecentProject)
					{
						string[] splits = _rp.Path.Split('\\');
						if (splits[splits.Length - 1].ToLower() == ((SourceCode.ProjectSystem.BuildProject)_k2Env.ActiveProject).FileName.ToLower())
						{
							// The loop breaks right after RemoveAt because changing the list while
							// enumerating it would make the next MoveNext throw.
							ApplicationManager.MelneLinProfileConfiguration.RecentProject.RemoveAt(index);
							break;
						}
						index += 1;
					}
				}
								
				// The current project goes first and the remaining entries keep their order, so
				// after this call the active project always sits at index 0.
				List<RecentProject> _newList = new List<RecentProject>();
				RecentProject _newRec = new RecentProject();
				_newRec.TimeStamp = _date;
				_newRec.Path = _project;
				_newList.Add(_newRec);
				foreach (RecentProject _rp in ApplicationManager.MelneLinProfileConfiguration.RecentProject)
					_newList.Add(_rp);

				ApplicationManager.MelneLinProfileConfiguration.RecentProject.Clear();
				ApplicationManager.MelneLinProfileConfiguration.RecentProject.AddRange(_newList);
			}
			catch(Exception ex)
			{		
				throw ex;
			}
		}

		public bool HasRecentProject(K2ApplicationManager ApplicationManager, string _project)
		{
			foreach(RecentProject rp in ApplicationManager.MelneLinProfileConfiguration.RecentProject)
			{
				// A null Path in any entry throws NullReferenceException here.
				if (rp.Path.ToLower().Equals(_project.ToLower()))
					return true;
			}
			return false;
		}

		/// <summary>
		/// the method is used to soted the list of the 
		/// <see cref="System.Collections.Generic.List{FileInfo}"/>
		/// by <see cref="FileInfo.LastAccessTime"/>
		/// </summary>
		private List<FileInfo> SortRecentFiles(List<FileInfo> info)
		{
			try
			{
				List<FileInfo> _sortInfo = new List<FileInfo>();

				FileInfo nextInfo = null;
				// The loop always runs once, so an empty list throws from GetNextFileByDate; the
				// input list is emptied as a side effect.
				do
				{
					nextInfo = GetNextFileByDate(info);
					_sortInfo.Add(nextInfo);

					int i = 0;
					foreach (FileInfo f in info)
					{
						// Entries are removed by Name, so among several files with the same name
						// the first one in the list is removed, which may not be the one just
						// picked.
						if (f.Name == nextInfo.Name)
						{
							info.RemoveAt(i);
							break;
						}
						i++;
					}
				} while (info.Count > 0);

				return _sortInfo;
			}
			catch(Exception ex)
			{		
				throw ex;
			}
		}

		/// <summary>
		/// this method will collect the 
		/// <see cref="System.Collections.Generic.List{FileInfo}"/>
		/// and return the file with the latest 
		/// <see cref="FileInfo.LastAccessTime"/>
		/// </summary>
		private FileInfo GetNextFileByDate(List<FileInfo> info)
		{
			try
			{
				DateTime _date = info[0].LastAccessTime;
				FileInfo _file = info[0];
				foreach (FileInfo f in info)
				{
					// Using >= means that on equal access times the later entry in the list wins.
					if (f.LastAccessTime >= _date)
					{
						_date = f.LastAccessTime;
						_file = f;
					}
				}
				return _file;					
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
			}
		}
		#endregion
	}

	public static class ObjectsHelper
	{
		public static MemoryStream StringToStream(string StringToConvert)
		{
			try
			{
				// ASCIIEncoding.UTF8 is the static Encoding.UTF8, so the bytes are UTF-8. A null
				// string causes an exception, which is caught and turned into a null return.
				MemoryStream stream = new MemoryStream(ASCIIEncoding.UTF8.GetBytes(StringToConvert));
				stream.Seek(0, SeekOrigin.Begin);
				return stream;
			}
			catch
			{
				return null;
			}
		}

		public static System.Object DoDeSerialization(string SerializedXML, System.Object obj)
		{
			try
			{
				using(MemoryStream memStream = StringToStream(SerializedXML))
				{
					// The serializer is built from the runtime type of obj, so obj only supplies
					// the type and its own field values are not used.
					XmlSerializer ser = new XmlSerializer(obj.GetType());
					return ser.Deserialize(memStream);
				}
			}
			catch 
			{
				// Any failure, including bad XML or a null stream, is reported only as a null
				// return.
				return null;
			}
		}

		public static string DoSerialization(System.Object obj)
		{
			try
			{
				XmlSerializer x = new XmlSerializer(obj.GetType());
				using (MemoryStream memStream = new MemoryStream())
				{
					x.Serialize(memStream, obj);
					// The stream is rewound after writing so the reader starts at the beginning of
					// the XML.
					memStream.Seek(0, SeekOrigin.Begin);
					using (StreamReader reader = new StreamReader(memStream))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch
			{
				// A serialization failure returns an empty string, which
				// MelneLinConfiguration.DeSerialize then rejects as empty input.
				return string.Empty;
			}
		}

	}

	public class RecentProjectItems
	{
		private string _name;
		private string _path;
		private string _projectName;

		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}

		public string Path
		{
			get{ return _path; }
			set{ _path = value; }
		}

		public string ProjectName
		{
			get{ return _projectName; }
			set{ _projectName = value; }
		}
	}

	public class RecentProject
	{ 
		private string _name;
		private string _path;
		private string _timeStamp;
		private List<RecentProjectItems> _projectItems;

		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}

		public string Path
		{
			get{ return _path; }
			set{ _path = value; }
		}

		public string TimeStamp
		{
			get{ return _timeStamp; }
			set{ _timeStamp = value; }
		}

		public List<RecentProjectItems> ProjectItems
		{
			get { return _projectItems; }
			set { _projectItems = value; }
		}
	}

	[Serializable()]
	public class Template
	{
		private string _name;
		private string _guides;

		public Template()
		{
			_name = string.Empty;
			_guides = string.Empty;
		}

		public Template(string Name, string Guides)
		{
			_name = Name;
			_guides = Guides;
		}

		/// <summary>
		/// The name of the template instance
		/// </summary>
		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}

		/// <summary>
		/// Holds the series of guides that will be displayed in the Melnelin
		/// </summary>
		public string Guides
		{
			get{ return _guides; }
			set{ _guides = value; }
		}

		/// <summary>
		/// Serializes this object to an XML string
		/// </summary>
		/// <returns>Returns an XML string</returns>
		public string Serialize()
		{
			string xml = ObjectsHelper.DoSerialization(this);
			return xml;
		}

		/// <summary>
		/// De-serializes an XML to an instance of itself
		/// </summary>
		/// <param name="SerializedXML">The serialized xml string</param>
		/// <returns>Returns an instance to <see cref="Template"/></returns>
		public Template DeSerialize(string SerializedXML)
		{
			return (Template) ObjectsHelper.DoDeSerialization(SerializedXML, this); 
		}

	}

	[Serializable()]
	public class TemplateCollection : System.Collections.ReadOnlyCollectionBase
	{
		public TemplateCollection()
		{
		}

		public int Add(Template item)
		{
			return InnerList.Add(item);
		}

		public void AddRange(Template[] items)
		{
			InnerList.AddRange(items);
		}

		public void Remove(Template item)
		{
			InnerList.Remove(item);
		}

		public bool Contains(Template item)
		{
			return InnerList.Contains(item);
		}

		public Template this[int index]
		{
			get
			{
				// The "as" cast yields null instead of throwing if a non-Template object somehow
				// ends up in InnerList.
				return InnerList[index] as Template;
			}
		}

		/// <summary>
		/// to find a template with name name this = templates["Advanced"] including the tag
		/// </summary>
		public Template this[string name]
		{
			get
			{
				foreach (Template template in InnerList)
				{
					// The name lookup ignores case, uses invariant culture and returns the first
					// match; it returns null when there is no match.
					if (string.Compare(template.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return template;
					}
				}
				return null;
			}
		}

		public void Clear()
		{
			InnerList.Clear();
		}
	}
	#endregion
}
