using System;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    /// <summary>
    ///     Extensions to Object and String for dealing with Wizard functions.
    /// </summary>
    public static class StringFunc
    {
        /// <summary>
        ///     Trim the string of the input's object, returns <see cref="String.Empty" /> if invalid.
        /// </summary>
        /// <param name="input">The input to trim.</param>
        /// <returns>The trimmed input.</returns>
        public static string ToTrimmedString(this Object input)
        {
            // Null turns into an empty string rather than throwing, so callers can parse or
            // compare without a null check.
            return (input != null) ? input.ToString().Trim() : string.Empty;
        }

        /// <summary>
        ///     Get the content from an <see cref="XElement" /> as a string.
        /// </summary>
        /// <param name="element">The <see cref="XElement" /> to retrieve the contents of.</param>
        /// <returns>The string contents of the <paramref name="element" />.</returns>
        public static string GetContentXml(this XElement element)
        {
            // Child nodes are serialized and joined with single spaces, so markup inside the
            // element is kept, not just its text.
            return String.Join(" ", element.Nodes().Select(x => x.ToString()).ToArray());
        }

        /// <summary>
        ///     Get the value of the attribute, or <see cref="String.Empty" /> if it does not exist.
        /// </summary>
        /// <param name="element">The element which contains the attribute.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <returns>The value in the attribute.</returns>
        public static string GetWizardAttributeString(this XElement element, XName name)
        {
            // A missing attribute yields an empty string; a present one is trimmed.
            return (element.Attribute(name) != null) ? element.Attribute(name).Value.ToTrimmedString() : string.Empty;
        }

        /// <summary>
        ///     Get the value as a <see cref="Double" /> from the attribute on an element.
        /// </summary>
        /// <param name="element">The element which contains the attribute.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <returns>The value in the attribute.</returns>
        public static double GetWizardAttributeDouble(this XElement element, XName name)
        {
            // Unlike the string variant, a missing attribute throws, and parsing uses the current
            // culture, so "1.5" may fail under a culture with a decimal comma.
            return double.Parse(element.Attribute(name).Value);
        }

    }
}
