using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;

namespace SourceCode.Install.VariableStore
{
    /// <summary>
    /// Variables in the order they were added, found by name without regard to case. A name usually carries its
    /// brackets, e.g. "[HOST]", and is the text that ReplaceVariables puts the value in place of.
    /// </summary>
    public class VariableCollection : List<Variable>
    {
        public Variable this[string name]
        {
            get { return this.First(v => Matches(v, name)); }
            set { this[FindIndex(v => Matches(v, name))] = value; }
        }

        public bool ContainsKey(string name)
        {
            return this.Any(v => Matches(v, name));
        }

        /// <summary>
        /// Sets the value and type of the variable with this name, or adds it.
        /// </summary>
        public void Update(string name, string value, VariableType type)
        {
            var variable = this.FirstOrDefault(v => Matches(v, name));
            if (variable == null)
            {
                Add(new Variable(name, value, type));
            }
            else
            {
                variable.Value = value;
                variable.Type = type;
            }
        }

        public void Add(string name, string value)
        {
            Add(new Variable(name, value));
        }

        /// <summary>
        /// Reads a variable file: a root element holding Variable elements with name, value and type attributes.
        /// </summary>
        public static VariableCollection LoadFile(string fileName)
        {
            var document = new System.Xml.XmlDocument();
            document.Load(fileName);
            return Load(document.DocumentElement);
        }

        public static VariableCollection Load(System.Xml.XmlElement element)
        {
            var collection = new VariableCollection();
            foreach (System.Xml.XmlElement node in element.SelectNodes("Variable"))
            {
                Enum.TryParse(node.GetAttribute("type"), true, out VariableType type);
                collection.Update(node.GetAttribute("name"), node.GetAttribute("value"), type);
            }
            return collection;
        }

        public void Update(Variable variable)
        {
            Update(variable.Name, variable.Value, variable.Type);
        }

        /// <summary>
        /// Sets or adds every variable of the collection, so its values win over the ones held here.
        /// </summary>
        public void Update(VariableCollection collection)
        {
            foreach (var variable in collection)
            {
                Update(variable.Name, variable.Value, variable.Type);
            }
        }

        /// <summary>
        /// Puts the value of each variable in place of its name in the text; names are matched without regard to
        /// case, and a null value counts as empty. With log set, each variable replaced is named in the debug log.
        /// </summary>
        public string ReplaceVariables(string text, bool log = true)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            foreach (var variable in this.Where(v => !string.IsNullOrEmpty(v.Name)).ToList())
            {
                if (text.IndexOf(variable.Name, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (log)
                {
                    Log.WriteDebug($"Replace variable: {variable.Name}");
                }
                var value = variable.Value ?? string.Empty;
                text = Regex.Replace(text, Regex.Escape(variable.Name), m => value, RegexOptions.IgnoreCase);
            }

            return text;
        }

        /// <summary>
        /// The variable names, e.g. "[HOST]", that the text refers to, each once.
        /// </summary>
        public static List<string> ParseRequiredVariables(string text)
        {
            return string.IsNullOrEmpty(text)
                ? new List<string>()
                : Regex.Matches(text, @"\[[^\[\]]+\]").Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// True when the value is empty or is still an unreplaced variable name such as "[HOST]".
        /// </summary>
        public static bool VariableEmpty(string value)
        {
            return string.IsNullOrEmpty(value) || Regex.IsMatch(value.Trim(), @"^\[[^\[\]]+\]$");
        }

        static bool Matches(Variable variable, string name)
        {
            return string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
