/*
 * Declares the checklist's own Func and Action delegates and the abstract base for every checklist
 * task. A task carries child tasks, the identifiers it depends on, the components it belongs to,
 * and resolvers for its title, help and download texts. Load fills these from an XML element's
 * attributes and then hands the element to OnLoad. Validate and Repair wrap the abstract
 * OnValidate and OnRepair, so an exception, or a run that leaves no result, still ends with a
 * result on the task. Setting Result reports the task to the attached ITaskView.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Windows;


namespace SourceCode.Configuration.Checklist
{
    /// <summary>
    /// Code in this namespace and its child namespaces binds Func and Action to these delegates
    /// rather than to System's, because members of enclosing namespaces are looked up before
    /// file-level using directives.
    /// </summary>
    public delegate V Func<V>();
    public delegate V Func<U, V>(U parameter);
    public delegate void Action();
    public delegate void Action<T>(T parameter);
}

namespace SourceCode.Configuration.Checklist.Model
{
    public abstract class Task
    {
        private DateTime _execStartTime;
        private DateTime _execEndTime;
        private List<Task> _children;
        private List<string> _dependencies;
        private List<string> _components;
        private ITaskView _taskView;
        private string _identifier;
        private string _helpUrl;
        private Resolver _helpFile;
        private Resolver _downloadLink;
        private Resolver _downloadText;
        private Resolver _data;
        private bool _isChildDependant = true;
        public System.Windows.Forms.Form MessageForm;
        public string _helpfile_Text;

        public Task()
        {
            // Every task gets a NoResultResult when it is created, before any validation.
            new NoResultResult(this, false);
        }

        public TimeSpan ExecDuration
        {
            get
            {
                // Both times start at DateTime's default value, so the duration is zero until
                // Validate has run.
                return _execEndTime - _execStartTime;
            }
        }
        public List<Task> Children
        {
            get
            {
                // A double-checked lock on the task itself creates the list once. The getter never
                // returns null, so callers such as DependencyTree.Add can append without a check.
                if (_children == null) 
                {
                    lock (this)
                    {
                        if (_children == null)
                            _children = new List<Task>();
                    }
                }
                return _children;
            }
        }
        public List<string> Dependencies
        {
            get
            {
                if (_dependencies == null)
                {
                    lock (this)
                    {
                        if (_dependencies == null)
                            _dependencies = new List<string>();    
                    }
                }
                return _dependencies;
            }
        }
        public List<string> Components
        {
            get
            {
                if (_components == null)
                {
                    lock (this)
                    {
                        if (_components == null)
                            _components = new List<string>();
                    }
                }
                return _components;
            }
        }
        internal ITaskView TaskView
        {
            get {return _taskView;}
            set { _taskView = value;}
        }
        private Result _result;
        public virtual Resolver Title { get; set; }
        

        public string Identifier
        {
            get{return _identifier;}
            set{_identifier = value;}
        }
        public virtual bool IsChildDependant
        {
            get { return _isChildDependant; }
            set { _isChildDependant = value; }
        }
        public string HelpUrl
        {
            get {return _helpUrl; }
            set{_helpUrl = value;}
        }
        public Resolver HelpFile
        {
            get { return _helpFile; }
            set { _helpFile = value; }
        }
        public Resolver DownloadLink
        {
            get {return _downloadLink;}
            set{_downloadLink = value;}
        }
        public Resolver DownloadText
        {
            get {return _downloadText;}
            set{_downloadText = value;}
        }
        public Resolver Data
        {
            get {return _data;}
            set {_data = value;}
        }
        public Resolver FailureNote { get; set; }
        public Result Result 
        {
            get{return _result;}
            protected internal set
            {
                _result = value;
                // A null value leads to a new ExceptionResult for this task and returns without
                // notifying the view; any other value is reported to the attached view, if there
                // is one.
                if (value == null)
                {
                    new ExceptionResult(this, new ArgumentNullException(Exceptions.TaskDidNotReturnResult));
                    return;
                }
                if (_taskView != null)
                    _taskView.TaskUpdated(this);
            } 
        }

        public void Load(XmlElement element)
        {
            // Create the NamespaceManager.
            XmlNamespaceManager mgr =
                new XmlNamespaceManager(element.OwnerDocument.NameTable);

            // Add the namespace.
            mgr.AddNamespace("tasks", "http://www.vendor.example/configuration/tasks.xsd");

            // Attributes are read without a prefix, so the tasks prefix registered above only
            // serves OnLoad overrides.
            XmlNode dependecyNode = element.SelectSingleNode("@dep", mgr);
            XmlNode identifierNode = element.SelectSingleNode("@id", mgr);
            XmlNode childdependantNode = element.SelectSingleNode("@child", mgr);
            XmlNode componentNode = element.SelectSingleNode("@comp", mgr);
            XmlNode helpURLNode = element.SelectSingleNode("@help-url", mgr);
            XmlNode downloadURLNode = element.SelectSingleNode("@download-url", mgr);
            XmlNode downloadText = element.SelectSingleNode("@download-text", mgr);
            XmlNode help_Text = element.SelectSingleNode("@help-text", mgr);

            if (dependecyNode != null)
            {
                // Values are split on ';' and appended, not replaced: dep="A;B" adds A and B, and
                // "A;;B" also adds an empty identifier.
                string[] dependecies = dependecyNode.Value.Split(';');
                Dependencies.AddRange(dependecies);
            }
            if (componentNode != null)
            {
                string[] components = componentNode.Value.Split(';');
                Components.AddRange(components);
            }
            if (identifierNode != null)
                Identifier = identifierNode.Value;
            // XmlConvert.ToBoolean accepts true, false, 1 and 0, and throws FormatException for
            // any other text.
            if (childdependantNode != null)
                _isChildDependant = XmlConvert.ToBoolean(childdependantNode.Value);
            if (helpURLNode != null && !String.IsNullOrEmpty(helpURLNode.Value))
                _helpUrl = helpURLNode.Value;
            // Assigning a string to a Resolver field uses a conversion from string that Resolver
            // provides.
            if (downloadURLNode != null && !String.IsNullOrEmpty(downloadURLNode.Value))
                _downloadLink = downloadURLNode.Value;
            if (downloadText != null && !String.IsNullOrEmpty(downloadText.Value))
                _downloadText = downloadText.Value;
            if (help_Text != null && !String.IsNullOrEmpty(help_Text.Value))
                _helpfile_Text = help_Text.Value;
            // The include attribute defaults to true. Any other resolved text, compared
            // case-insensitively, throws ExcludeTaskException before the title, help file and
            // OnLoad are handled.
            if (new Resolver((XmlAttribute)element.SelectSingleNode("@include"), "true").ToString().ToLowerInvariant() != "true")
                throw new ExcludeTaskException();

            // Identifier has already been read above, so it can serve as the default title when no
            // title was set earlier.
            Title = new Resolver((XmlAttribute)element.SelectSingleNode("@title", mgr), Title ?? Identifier);
            HelpFile = new Resolver((XmlAttribute)element.SelectSingleNode("@help-file", mgr));
            FailureNote = new Resolver((XmlAttribute)element.SelectSingleNode("@failurenote"));
            
            // OnLoad runs last, so overrides see the base attributes already applied.
            OnLoad(element, mgr);
        }

        public void Validate()
        {
            _execStartTime = DateTime.Now;
            // The field is cleared directly, bypassing the setter, so the view gets no update for
            // the cleared state and a missing result from OnValidate can be detected.
            _result = null;
            try
            {
                OnValidate();
                if (_result == null)
                {
                    _execEndTime = DateTime.Now;
                    new ExceptionResult(this, new NullReferenceException(Exceptions.TaskDidNotReturnResult));
                }
            }
            catch (Exception exp)
            {
                _execEndTime = DateTime.Now;
                // Any exception from OnValidate becomes the task's result instead of reaching the
                // caller, such as the Execution worker.
                new ExceptionResult(this, exp);
            }
            _execEndTime = DateTime.Now;
        }

        public void Repair()
        {
            try
            {
                OnRepair();
                if (_result == null)
                    new ExceptionResult(this, new NullReferenceException(Exceptions.TaskDidNotReturnResult));
            }
            catch (UnauthorizedAccessException)
            {
                // A permission failure during repair becomes a SecurityResult rather than a
                // general exception result.
                new SecurityResult(this);
            }
            catch (Exception exp)
            {
                new ExceptionResult(this, exp);
            }
        }

        public void ValidateAndRepair()
        {
            ValidateAndRepair(false);
        }
        public void ValidateAndRepair(bool repairErrors)
        {                 
            Validate();            
            // Information results are never repaired. With repairErrors, any failure or warning is
            // repaired. Without it, only a failure whose result has CanRepairAll is repaired, so a
            // warning alone is left as it is.
            if (Result.IsInformation)
                return;
            if(repairErrors)
            {
                if (!Result.IsSuccess || Result.IsWarning)
                {
                    Repair();
                }
            }
            else if(!Result.IsSuccess && Result.CanRepairAll)
            {
                Repair();
            }
        }

        public void ValidateAndRepairAll()
        {
                Validate();
                if (Result.IsInformation)
                    return;
                if (!Result.IsSuccess || Result.IsWarning)
                {
                    // Result is read again after the first Repair, so the CanRepairAll check uses
                    // the repaired result and may lead to a second repair.
                    if (Result.CanRepair)
                        Repair();
                    if (Result.CanRepairAll)
                        Repair(); 
                }             
        }

        protected virtual void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {

        }

        protected abstract void OnValidate();
        protected abstract void OnRepair();

        public System.Windows.Forms.DialogResult ShowMessage(string text, string title, System.Drawing.Image img)
        {
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Abort;
            try
            {
                var messageForm = MessageForm;
                // Depends on a fixed control layout in MessageForm: the title goes in
                // Controls[0].Controls[1], the text in Controls[1].Controls[1],
                // Controls[2].Controls[1] is hidden, and a PictureBox sits at Controls[3].
                messageForm.Controls[0].Controls[1].Text = title;
                messageForm.Controls[2].Controls[1].Visible = false;
                messageForm.Controls[1].Controls[1].Text = text;
                ((System.Windows.Forms.PictureBox)messageForm.Controls[3]).Image = img;
                messageForm.TopMost = true;
                messageForm.BringToFront();
                messageForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

                // Shown modally, and returns the button the user chose.
                result = messageForm.ShowDialog();
            }
            catch (Exception ex)
            {

                // A null MessageForm or a different control layout ends up here: the error is
                // traced and Abort is returned.
                Install.Common.Classes.SC_Trace.Write("Could not show message popup: Exception: {0}", ex.ToString());
            }

            return result;
        }

        public string help_File_Text
        {
            get { return _helpfile_Text; }
            set { _helpfile_Text = value; }
        }

    }
}
