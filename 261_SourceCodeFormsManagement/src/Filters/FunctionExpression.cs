/*
 * Represents a named function call in a filter expression tree: a name plus an ordered list of
 * parameter expressions. Save writes a version number, the expression type, the name and a
 * parameter count, then each parameter. Load reads the type, name, count and parameters back in
 * that same order. ReadXml and WriteXml deal only with the parameters as child expressions, and
 * Translate hands the translator to each parameter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("{Name}")]
    public class FunctionExpression :
        Expression
    {
        #region Fields

        private string _name;
        /// <summary>
        /// Stays null until a parameter is added or Parameters is read, so Save and WriteXml test
        /// for null before iterating.
        /// </summary>
        private ExpressionCollection _parameters;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves the name and parameters unset, for Load to fill.
        /// </summary>
        internal FunctionExpression() {}

        public FunctionExpression(string name)
        {
            ThrowHelper.CheckNullOrEmpty("name", name);
            _name = name;
        }

        public FunctionExpression(string name, ExpressionType expressionType, params Expression[] parameters)
            : base(expressionType)
        {
            _name = name;
            // A null or empty parameter array leaves _parameters null, and the Parameters getter
            // creates the list on first access.
            if (parameters != null && parameters.Length > 0)
            {
                _parameters = new ExpressionCollection();
                foreach (var p in parameters) { _parameters.Add(p); }
            }
        }

        #endregion Constructors

        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public IList<Expression> Parameters
        {
            get
            {
                if (_parameters == null) { _parameters = new ExpressionCollection(); }
                return _parameters;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Drops the list entirely instead of keeping an empty one, so Load and ReadXml create a
        /// fresh list right after calling it.
        /// </summary>
        private void ClearParameters()
        {
            if (_parameters != null)
            {
                if (_parameters.Count > 0) { _parameters.Clear(); }

                _parameters = null;
            }
        }

        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.ExpressionType = (ExpressionType)ax.GetInt32();
            _name = ax.GetString();

            // The count drives the loop below. With 3, exactly three nested expressions are read
            // through Expression.Create, in the order Save wrote them.
            int numParams = ax.GetInt32();

            ClearParameters();
            _parameters = new ExpressionCollection();
            while (numParams-- > 0) { _parameters.Add(Expression.Create(ax)); }
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(4); // Version
            ax.AddInt32((int)this.ExpressionType);
            ax.AddString(_name);

            // Null entries are neither counted nor written, so the count matches the items that
            // follow.
            if (_parameters != null && _parameters.Count > 0)
            {
                int count = 0;
                foreach (var p in _parameters) { if (p != null) { count++; } }
                ax.AddInt32(count);
                foreach (var p in _parameters)
                {
                    if (p != null) { p.Save(ax); }
                }
            }
            else
            {
                ax.AddInt32(0);
            }
        }

        internal override void ReadXml(XmlReader reader)
        {
            ClearParameters();
            _parameters = new ExpressionCollection();

            string nodeName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (!isEmpty)
            {
                // Stops only at the end tag whose name matches this element, so end tags of
                // children that Expression.FromXml consumes do not end the loop. Null results are
                // dropped.
                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
                {
                    var e = Expression.FromXml(reader);
                    if (e != null) { _parameters.Add(e); }
                }

                reader.ReadEndElement();
            }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // Writes the non-null parameters as child nodes only; this method writes no element or
            // attribute of its own.
            if (_parameters != null && _parameters.Count > 0)
            {
                foreach (var e in _parameters)
                {
                    if (e != null) { e.ToXml(writer); }
                }
            }
        }

        internal override void Translate(Func<string, string> translate)
        {
            // With no parameter list there is nothing to translate; otherwise each parameter
            // translates itself.
            if (_parameters == null) { return; }

            foreach (var p in _parameters) { p.Translate(translate); }
        }

        #endregion Methods
    }
}
