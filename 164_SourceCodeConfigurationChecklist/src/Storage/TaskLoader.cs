using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Storage
{
    /// <summary>
    /// Reads the checklist's task file and hands the tasks of the chosen components to an execution.
    /// Each element names its task class as the resolvers do: its namespace is "TypeNamespace, Assembly"
    /// and its local name, prepared by PrepName, the class ("service-is-running" is ServiceIsRunning).
    /// Elements inside a task are its children; resource elements give the texts of TaskResources.
    /// A task whose comp attribute names none of the components is left out, and so is one that
    /// excludes itself (include="false").
    /// </summary>
    public class TaskLoader
    {
        public const string DefaultTaskFile = "Tasks.xml";

        /// <summary>
        /// The task file; by default Tasks.xml in the working folder, beside Product.config.
        /// </summary>
        public string TaskFile { get; set; } = Path.Combine(Environment.CurrentDirectory, DefaultTaskFile);

        public List<string> Components { get; } = new List<string>();

        /// <summary>
        /// The window the tasks show their messages in.
        /// </summary>
        public System.Windows.Forms.Form MessageForm { get; set; }

        /// <summary>
        /// Chooses the installed components of the product.
        /// </summary>
        public void AddProducts(SC_Product product)
        {
            Components.AddRange(product.Components.Where(c => c.ComponentInstalled).Select(c => c.Name));
        }

        public IAsyncResult BeginLoad(Execution execution, AsyncCallback callback, object state)
        {
            var result = new LoadResult(state);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    execution.Add(Load());
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                result.Complete();
                callback?.Invoke(result);
            });
            return result;
        }

        /// <summary>
        /// Waits for the load and throws what it failed with.
        /// </summary>
        public void EndLoad(IAsyncResult result)
        {
            var loadResult = (LoadResult)result;
            loadResult.AsyncWaitHandle.WaitOne();
            if (loadResult.Error != null)
                throw loadResult.Error;
        }

        public List<Task> Load()
        {
            var document = new XmlDocument();
            document.Load(TaskFile);
            foreach (XmlElement resource in document.DocumentElement.SelectNodes("//*[local-name()='resource']"))
                TaskResources.Add(resource.GetAttribute("name"), resource.GetAttribute("value"));
            return LoadTasks(document.DocumentElement);
        }

        private List<Task> LoadTasks(XmlElement parent)
        {
            var tasks = new List<Task>();
            foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName != "resource"))
            {
                string[] typeName = element.NamespaceURI.Split(',');
                var type = Type.GetType(typeName[0].Trim() + "." + PrepName(element.LocalName) + "," + string.Join(",", typeName.Skip(1)), true);
                var task = (Task)Activator.CreateInstance(type, true);
                try
                {
                    task.Load(element);
                }
                catch (ExcludeTaskException)
                {
                    continue;
                }
                if (task.Components.Count > 0 && !task.Components.Any(c => Components.Contains(c, StringComparer.OrdinalIgnoreCase)))
                    continue;
                task.MessageForm = MessageForm;
                task.Children.AddRange(LoadTasks(element));
                tasks.Add(task);
            }
            SC_Trace.Write("Loaded {0} checklist tasks from {1}", tasks.Count, TaskFile);
            return tasks;
        }

        /// <summary>
        /// "service-is-running" gives ServiceIsRunning.
        /// </summary>
        public static string PrepName(string name)
        {
            return string.Concat(name.Split('-').Where(p => p.Length > 0).Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
        }

        private class LoadResult : IAsyncResult
        {
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            public LoadResult(object state)
            {
                AsyncState = state;
            }

            public Exception Error;

            public object AsyncState { get; }

            public WaitHandle AsyncWaitHandle => _done;

            public bool CompletedSynchronously => false;

            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                _done.Set();
            }
        }
    }
}
