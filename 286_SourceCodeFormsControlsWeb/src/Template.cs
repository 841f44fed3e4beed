using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Text.RegularExpressions;
using SourceCode.Forms.Controls.Web.ControlPack.Common;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Represents a client-side template and all
    /// the tokens in the template
    /// </summary>
    public class Template
    {
        /// <summary>
        /// Matches a run of letters, digits and commas in braces. The token list keeps the text
        /// between the braces.
        /// </summary>
        private const string REGEX_TOKEN = "{[0-9,a-z,A-Z]*}";

        private string _content;
        private List<string> _tokens;

        internal Template(string name)
        {
            //This is for development purposes.  At runtime, the control
            //will not render if this template is found
            Name = "Failed";
            _content = string.Format("<div>[Could not load template]</div>", name);
            _tokens = new List<string>();
        }

        /// <summary>
        /// Initialize a new instance of <see cref="Template"/> using the name and content
        /// </summary>
        /// <param name="name">The name of the template</param>
        /// <param name="content">The template's content</param>
        public Template(string name, string content)
        {
            Name = name;
            _content = content;
            _tokens = new List<string>();
            ParseTokens();            
        }

        //For copy purposes
        public Template(Template copyFrom) : this(copyFrom.Name, copyFrom.Content)
        {
            File = copyFrom.File;
            Modifed = copyFrom.Modifed;
            Type = copyFrom.Type;
        }

        /// <summary>
        /// Determine if the template contains the specified token
        /// </summary>
        /// <param name="tokenName">The name of the token</param>
        /// <returns>True if token is found, false if not</returns>
        public bool HasToken(string tokenName)
        {
            return _tokens.Exists(t => string.Equals(t, tokenName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets a token with the specified token name to the new value specified
        /// </summary>
        /// <param name="tokenName">The name of the token</param>
        /// <param name="value">The new value of the token</param>
        public void SetToken(string tokenName, string value)
        {
            if (string.IsNullOrEmpty(tokenName))
            {
                throw new ArgumentException("Cannot be null or empty", "tokenName");
            }

            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            // tokenName is used as a regular expression pattern and every occurrence is replaced.
            // The token list is not updated.
            _content = Regex.Replace(_content, "{" + tokenName + "}", value, RegexOptions.CultureInvariant);
        }

        private void ParseTokens()
        {
            MatchCollection collection = Regex.Matches(_content, REGEX_TOKEN);
            for (int index = 0; index < collection.Count; index++)
            {
                Match match = collection[index];
                // Keeps tokens of two or more characters: "{ab}" is kept, while "{a}" and "{}" are
                // not.
                if (match.Value.Length > 3)
                {
                    _tokens.Add(match.Value.Substring(1, match.Value.Length -2));
                }
            } 
        }

        /// <summary>
        /// Two templates are equal when they come from the same file with the same write time; name
        /// and content are ignored. TemplateCache.Add relies on this to avoid listing the same file
        /// twice.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Template)
            {
                Template foo = (Template)obj;
                return foo.File == File && foo.Modifed == Modifed;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares.
            return (Modifed.ToString() + File).GetHashCode();
        }

        /// <summary>
        /// Gets the name of the template
        /// </summary>
        /// <value>The name of the template.</value>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets/Sets the contents of the template
        /// </summary>
        /// <value>The contents of the template.</value>
        public string Content
        {
            get
            {
                return _content;
            }
            // Setting the content reparses its tokens.
            internal set
            {
                _content = value;
                ParseTokens();
            }
        }

        /// <summary>
        /// Gets the contents which can be wrapped into a ASP.NET <see cref="LiteralControl"/>
        /// </summary>
        /// <value>The contents of the template.</value>
        public LiteralControl Literal
        {
            get
            {
                // A new LiteralControl on each read, holding the current content.
                return new LiteralControl(_content);
            }
        }

        internal string File
        {
            get;
            set;
        }

        internal DateTime Modifed
        {
            get;
            set;
        }

        internal TemplateBehaviour Type
        {
            get;
            set;
        }

        public List<string> Tokens
        {
            get
            {
                return _tokens;
            }
        }
    }
}
