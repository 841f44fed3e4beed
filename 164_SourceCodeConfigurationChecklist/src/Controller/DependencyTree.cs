/*
 * Sorts tasks into levels so that each task sits in a later level than every placed task it
 * depends on, then enumerates those levels in order. Add walks each task and its descendants
 * breadth-first into a queue and turns child links into dependencies. Resolve then repeatedly
 * places queued tasks whose dependencies are already placed, with _positions mapping each
 * identifier to its level list. Dependencies named through SkipDependancy count as satisfied at
 * level 0, unless they are also named through RegisterDependency. All Add and skip calls must come
 * before Resolve, which throws CircularDependencyException when a pass places nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SourceCode.Configuration.Checklist.Model;

namespace SourceCode.Configuration.Checklist.Controller
{

    public class DependencyTree : IEnumerable<IEnumerable<Task>>
    {
        /// <summary>
        /// The index in this list is the level: tasks with no dependencies go to level 0, and a
        /// task whose deepest dependency is at level n goes to level n+1.
        /// </summary>
        private List<List<Task>> _tasks = new List<List<Task>>();
        /// <summary>
        /// Maps an identifier to its level list object rather than to an index, so dropping empty
        /// levels at the end of Resolve leaves these entries valid.
        /// </summary>
        private Dictionary<string, List<Task>> _positions = new Dictionary<string, List<Task>>();
        private Queue<Task> _unresolved = new Queue<Task>();

        private List<string> _skippedDependencies = new List<string>();
        private List<string> _registeredDependencies = new List<string>();

        public DependencyTree()
        {
        }

        public List<List<Task>> Tasks
        {
            get { return _tasks; }
        }
        public void Add(IEnumerable<Task> tasks)
        {
            foreach (var task in tasks)
                Add(task);
        }
        public void SkipDependancy(string dependancy)
        {
            _skippedDependencies.Add(dependancy);
        }
        public void RegisterDependency(string dependency)
        {
            _registeredDependencies.Add(dependency);
        }
        public void Add(Task task)
        {
            var wait = new List<Task>();
            wait.Add(task);

            // Breadth-first, so a parent is queued before its children. When IsChildDependant is
            // true, each child's identifier is appended to the parent's Dependencies, and Resolve
            // then places the parent above its children. Adding the same task twice appends those
            // identifiers again.
            while (wait.Count > 0)
            {
                var t = wait[0];
                wait.RemoveAt(0);

                _unresolved.Enqueue(t);
                foreach (var c in t.Children)
                {
                    wait.Add(c);
                    if (t.IsChildDependant)
                        t.Dependencies.Add(c.Identifier);
                }
            }
        }

        public void Resolve()
        {
            // A registered dependency wins over a skip: it comes off the skip list, so a task with
            // that identifier must then actually be found.
            foreach (var dependency in _registeredDependencies)
                if (_skippedDependencies.Contains(dependency))
                    _skippedDependencies.Remove(dependency);

            while (_unresolved.Count > 0)
            {
                // A pass handles exactly the tasks that were queued when it started; tasks
                // requeued during the pass wait for the next one.
                var count = _unresolved.Count;
                for (int i = 0; i < count; i++)
                {
                    var task = _unresolved.Dequeue();
                    int minLevel = 0;

                    foreach (var dependancy in task.Dependencies)
                    {
                        var dependendancyLevel = IndexOf(dependancy);

                        if (dependendancyLevel == -1)
                        {
                            if (_skippedDependencies.Contains(dependancy))
                                dependendancyLevel = 0;
                            else
                            {
                                minLevel = -1;
                                break;
                            }
                        }
                        // The level is one past the deepest dependency. With A at level 0 and B at
                        // level 1, a task needing A and B gets max(1, 2) = 2. A task with no
                        // dependencies keeps 0, and one with only a skipped dependency gets 1.
                        minLevel = minLevel > (dependendancyLevel + 1) ? minLevel : (dependendancyLevel + 1);
                    }

                    if (minLevel == -1)
                        _unresolved.Enqueue(task);
                    else
                    {
                        Add(task, minLevel);
                    }
                }
                // No task was placed in this pass, so no later pass could place one either. The
                // remaining tasks form a cycle or wait on an identifier that was neither added nor
                // skipped.
                if (_unresolved.Count == count)
                {
                    List<string> failures = new List<string>();
                    foreach (var task in _unresolved)
                        failures.Add(task.Identifier);
                    throw new CircularDependencyException(failures);
                }
            }

            // Empty levels come from the padding in Add(Task, int); removing them means
            // enumeration yields only non-empty levels.
            var removeArray = new List<List<Task>>();

            foreach (var level in _tasks)
            {
                if (level.Count == 0)
                {
                    removeArray.Add(level);
                }
            }

            foreach (var remItem in removeArray)
            {
                _tasks.Remove(remItem);    
            }

        }

        private void Add(Task t, int index)
        {
            // Index can lie past the end, such as level 1 when only skipped dependencies
            // exist; missing levels are added empty first.
            while (_tasks.Count <= index)
                _tasks.Add(new List<Task>());
            List<Task> level = _tasks[index];
            level.Add(t);
            // A second task with the same identifier makes Dictionary.Add throw ArgumentException
            // during Resolve.
            _positions.Add(t.Identifier, level);
        }
        private int IndexOf(string t)
        {
            if (t == null)
                return -1;
            List<Task> level;
            if (!_positions.TryGetValue(t, out level))
                return -1;
            // The level number comes from a reference search through _tasks, so it reflects the
            // list as it stands now.
            return _tasks.IndexOf(level);
        }

        IEnumerator<IEnumerable<Task>> IEnumerable<IEnumerable<Task>>.GetEnumerator()
        {
            foreach (var l in _tasks)
                yield return l;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IEnumerable<Task>>)this).GetEnumerator();
        }
    }

    [Serializable]
    public class CircularDependencyException : Exception
    {
        private List<string> _failures = new List<string>();

        public CircularDependencyException(IEnumerable<string> failures)
            : base(Exceptions.CircularDependencyMessage)
        {
            _failures.AddRange(failures);
            
        }

        /// <summary>
        /// Writes the message, then the details header, then each unresolved task identifier on its
        /// own line.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendLine(Message);
            result.AppendLine();
            result.AppendLine(Exceptions.CircularDependancyDetails);
            result.AppendLine();
            foreach (var fail in _failures)
            {
                result.AppendLine(fail);    
            }
            return result.ToString();
        }
    }
}
