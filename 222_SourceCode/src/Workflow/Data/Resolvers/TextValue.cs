using System;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// This class represent a plain text value and it's HTML representation. It is mainly
    /// intended to be used in contexts where there is additional formatting opportunities
    /// for plain text, such as E-mail, but it works everywhere.
    /// 
    /// Instances of this class are immutable by design.
    /// 
    /// It is possible to construct a TextValue object may pass two eager stings, or two
    /// lazy delegates.
    /// </summary>
    public sealed class TextValue
    {
        Func<string> _plainTextGetter;
        Func<string> _htmlTextGetter;

        /// <summary>
        /// Gets the plain text representation of this instance.
        /// </summary>
        public string PlainText { get { return _plainTextGetter(); } }

        /// <summary>
        /// Gets the HTML representation of this instance.
        /// </summary>
        public string HtmlText { get { return _htmlTextGetter(); } }

        /// <summary>
        /// Initializes a new instance of the TextValue class.
        /// </summary>
        public TextValue(string plainText, string htmlText)
        {
            // Eager form: the getters return the captured strings, which may be null since they
            // are not checked.
            _plainTextGetter = () => plainText;
            _htmlTextGetter = () => htmlText;
        }

        /// <summary>
        /// Initializes a new instance of the TextValue class.
        /// </summary>
        public TextValue(Func<string> plainTextGetter, Func<string> htmlTextGetter)
        {
            if (plainTextGetter == null)
            {
                throw new ArgumentNullException("plainTextGetter");
            }
            if (htmlTextGetter == null)
            {
                throw new ArgumentNullException("htmlTextGetter");
            }

            // The first call runs the supplied getter and replaces this delegate with one
            // returning the result, so later reads neither call it again nor see later changes.
            // Concurrent first reads may each call the getter.
            _plainTextGetter = () =>
            {   // Lazy closure
                string value = plainTextGetter();
                _plainTextGetter = () => value; // Cache on the second invokation
                return value;
            };

            _htmlTextGetter = () =>
            {   // Lazy closure
                string value = htmlTextGetter();
                _htmlTextGetter = () => value;  // Cache on the second invokation
                return value;
            };
        }

        public override string ToString()
        {
            return PlainText;
        }
    }
}
