/*
 * FunctionExpression is an expression node that holds an ordered list of parameter expressions.
 * ReadXml fills that list from child XML elements and WriteXml writes it back, while Clone,
 * UpdateClonedGuids and Traverse each walk the same list. The list is created lazily, so every
 * member other than Parameters treats a null _parameters as having no parameters.
 */
using System;
using System.Xml;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a function.
    /// </summary>
    public class FunctionExpression : Expression
    {
        string _name;
        ExpressionCollection _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionExpression"/> class.
        /// </summary>
        protected FunctionExpression()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionExpression"/> class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        public FunctionExpression(string name)
            : base()
        {
            // Null and "" are rejected here, but a whitespace name such as " " passes, and the
            // Name setter itself does no check.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(SR.GetString("ErrorFunctionNameInvalid"), "name");

            this.Name = name;
        }

        /// <summary>
        /// Gets or sets the function's name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        /// <summary>
        /// Gets the function's parameters.
        /// </summary>
        public ExpressionCollection Parameters
        {
            get
            {
                // Created on first access with this instance as the parent.
                if (null == _parameters)
                    _parameters = new ExpressionCollection(this);

                return _parameters;
            }
        }

        /// <summary>
        /// Releases all resources used.
        /// </summary>
        /// <param name="disposing">Indicates are there any managed resources to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                _name = null;

                // The collection is disposed only on a managed dispose, but the reference is
                // dropped in both cases.
                if (disposing && _parameters != null)
                    _parameters.Dispose();
                _parameters = null;
            }

            base.Dispose(disposing);
        }

        internal override void ReadXml(XmlReader reader)
        {
            // Any existing parameters are disposed and replaced, so reading twice does not append
            // to the earlier list.
            if (_parameters != null)
                _parameters.Dispose();
            _parameters = new ExpressionCollection(this);

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    // Every attribute goes to the base reader, since no function-specific
                    // attribute is handled here.
                    base.ReadXmlAttribute(reader);
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // IsEmptyElement is captured before ReadStartElement moves the reader past the start
            // tag. An empty element leaves the parameter list empty.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Each child element is parsed by Expression.FromXml, and this loop depends on that
            // call advancing the reader. Null results are dropped.
            while (XmlNodeType.EndElement != reader.NodeType)
            {
                Expression parameter = Expression.FromXml(reader);

                if (parameter != null)
                {
                    _parameters.Add(parameter);
                }
            }
            reader.ReadEndElement();//Function
        }

        internal override void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, true);
        }

        /// <summary>
        /// Passing false lets a caller that has already written the attributes emit only the
        /// parameter elements.
        /// </summary>
        internal void WriteXml(XmlWriter writer, bool writeBaseAttributes)
        {
            if (writeBaseAttributes)
                base.WriteXmlAttributes(writer);

            if (_parameters != null && _parameters.Count > 0)
            {
                foreach (Expression parameter in _parameters)
                {
                    if (parameter != null)
                        parameter.ToXml(writer);
                }
            }
        }

        internal override void UpdateClonedGuids()
        {
            if (_parameters != null)
            {
                foreach (Expression parameter in _parameters)
                    parameter.UpdateClonedGuids();
            }
        }

        public override T Clone<T>()
        {
            FunctionExpression copy = base.Clone<FunctionExpression>();

            copy._name = this._name;

            if (null != this._parameters)
            {
                // Clearing first makes the copy hold only fresh clones of this instance's
                // parameters, so no parameter node is shared between the two trees.
                copy.Parameters.Clear();

                foreach (Expression parameter in this._parameters)
                {
                    copy.Parameters.Add(parameter.Clone<Expression>());
                }
            }

            return copy as T;
        }

        internal override void Traverse(IExpressionVisitor visitor)
        {
            // The visit is pre-order: the function is visited before its parameters, which follow
            // in collection order.
            visitor.Visit(this);
            if (null != _parameters)
            {
                foreach (Expression parameter in _parameters)
                    parameter.Traverse(visitor);
            }
        }
    }
}
