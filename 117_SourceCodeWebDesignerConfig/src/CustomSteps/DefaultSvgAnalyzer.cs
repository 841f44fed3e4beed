using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Designer.Client.CustomSteps;

namespace SourceCode.WebDesigner.Config.CustomSteps
{
    /// <summary>
    /// A simple utility class to analyze the quality of an SVG image, and find any red flags with its content.
    /// </summary>
    [Serializable]
    public class DefaultSvgAnalyzer : ISvgAnalyzer
    {
        /// <summary>
        /// Accepts http or https, any four-digit year, and an optional trailing path, so any
        /// namespace beginning with the w3.org svg prefix passes. The caller lowercases the
        /// namespace before matching, which makes IgnoreCase redundant but harmless.
        /// </summary>
        private static readonly Regex _regexValidateSVG = new Regex(@"^http(s)?:\/\/www.w3.org\/(\d{4})\/svg", RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs on text with all whitespace already stripped, so each match is
        /// "selector{declarations}". The trailing "}" is always the last character, which the
        /// substring arithmetic in ExtractClassAndStyle relies on.
        /// </summary>
        private static readonly Regex RegexExtractCss = new Regex(@"([^{]+)\s*\{\s*([^}]+)\s*}", RegexOptions.Compiled);
        /// <summary>
        /// Matches ".name" tokens. A selector is used only when these tokens plus its commas
        /// account for every character, so compound or element selectors are skipped.
        /// </summary>
        private static readonly Regex RegexCls = new Regex(@"\.[a-zA-Z0-9-_]*", RegexOptions.Compiled);


        [Serializable]
        public class SvgAnalysisResult : ISvgAnalysisResult
        {
            private List<string> _warnings;
            private List<string> _errors;

            public SvgAnalysisResult()
            {
                _warnings = new List<string>();
                _errors = new List<string>();
            }

            public void AddWarning(string msg) { _warnings.Add(msg); }

            public void AddError(string msg) { _errors.Add(msg); }

            public IEnumerable<string> Warnings { get { return _warnings; } }

            public IEnumerable<string> Errors { get { return _errors; } }
        }

        /// <summary>
        /// Analyzes a byte array, and returns any error or warning flags based on the contents of the image.
        /// </summary>
        public ISvgAnalysisResult Analyze(byte[] byteArray)
        {
            // Error-validation and warning-validation results are never merged, because the
            // returned object is replaced below.
            var analysisResult = new SvgAnalysisResult();
            string svgContent = "";

            if (byteArray == null)
            {
                analysisResult.AddError(Properties.Resource.missing_file_error);
                return analysisResult;
            }

            try
            {
                svgContent = ReadContent(byteArray);
            }
            catch  //running global catch because any exception cannot be reported, as well as thrown in 
            {
                analysisResult.AddError(Properties.Resource.byte_array_cannot_be_read);
                return analysisResult;
            }

            //If there are errors then stop there because it's not safe to validate warning, because exception could occur due to these errors
            analysisResult = RunErrorValidation(svgContent);
            // Warnings are collected only when there are no errors, and then they replace the
            // error result, so a caller sees either errors or warnings, never both.
            if (!analysisResult.Errors.Any())
            {
                analysisResult = RunWarningValidation(svgContent);
            }

            return analysisResult;

        }

        /// <summary>
        /// Sanitizes a byte array, and returns filtered contents of the image.
        /// </summary>
        public byte[] Sanitize(byte[] byteArray)
        {
            string svgContent = ReadContent(byteArray);
            // Throws on malformed XML. Unlike Analyze, Sanitize does no checking first, so callers
            // are expected to run Analyze before it.
            XDocument xDoc = GetConfiguredXDocument(svgContent);

            var svgElement = xDoc.Root;

            // This is a lazy query. Each Where(...).Remove() below re-enumerates the current tree,
            // so earlier removals are reflected in later passes.
            var svgElements = svgElement.Descendants();

            //Solves the case in which the styles are written in class style section, so first copies to inline section and then remove the class style section
            CopyStylesInline(svgElements);

            // This selects only comment nodes (comments are normally already dropped by
            // IgnoreComments). Element text such as text content is kept.
            var comments = xDoc.DescendantNodes().OfType<XComment>();
            comments?.Remove();

            //Remove inline width and height elements from root svg element
            svgElement.SetAttributeValue("height", null);
            svgElement.SetAttributeValue("width", null);

            //Works for style attribute on the svg element
            var styleAttr = svgElement.Attribute("style");
            if (styleAttr != null)
            {
                // The whole style value is lowercased, so any case-sensitive values such as URLs
                // or font names come out lowercased.
                string styleContent = styleAttr.Value.ToString().ToLower();
                string newStyle = RemoveInlineHeightWidth(styleContent);
                svgElement.SetAttributeValue("style", newStyle);
            }

            // A name is matched on LocalName ignoring case, so prefixed or differently-cased
            // elements are removed too. Removing an element removes its subtree.
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "title", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "style", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "link", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "a", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "foreignObject", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "img", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "image", StringComparison.InvariantCultureIgnoreCase)).Remove();
            svgElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "script", StringComparison.InvariantCultureIgnoreCase)).Remove();

            //-In the traversal function
            //-Remove the values of the svg element's attributes whose name starts with "on" ("on" the name denotes an event for svg elements http://www.w3.org/TR/2011/REC-SVG11-20110816/svgdata.html) and of attributes holding javascript: addresses
            //-Removes "alert" in order to prevent the cross-site scripting and executing unautorized codes in the XHTML <script> tag https://www.owasp.org/index.php/XSS_%28Cross_Site_Scripting%29_Prevention_Cheat_Sheet
            svgElement = TraverseElements(svgElement);

            return Encoding.UTF8.GetBytes(svgElement.ToString());
        }

        void SetStyle(Dictionary<string, string> classStyles, string cls, string value)
        {
            // Drops the leading '.', so ".cls-1" is stored under "cls-1".
            string name = cls.Substring(1, cls.Length - 1);
            if (classStyles.ContainsKey(name))
            {
                // A class that appears in several rules gets its declarations concatenated in
                // document order. No separator is added, so this relies on each rule body ending
                // with ';'.
                classStyles[name] = classStyles[name] + value;
            }
            else
            {
                classStyles.Add(name, value);
            }
        }

        /// <summary>
        /// From http://www.w3.org/TR/SVGTiny12/styling.html :
        /// "style element: Indicates that the raw character data contents of the element are
        /// stylesheet information. If a "type" attribute is provided with the value "text/css", the
        /// character data content of the element shall be interpreted as Cascading Style Sheets
        /// (CSS) data."
        /// 
        /// In SVG Tiny and above, this element is no longer supported. All styles must specified using
        /// inline CSS style.
        /// </summary>
        /// <param name="descendants"> </param>
        void CopyStylesInline(IEnumerable<XElement> descendants)
        {
            var styleNodes = descendants.Where(x => string.Equals(x.Name.LocalName.ToString(), "style", StringComparison.InvariantCultureIgnoreCase));
            var classStyles = ExtractClassAndStyle(styleNodes);

            var classElements = descendants.Where(x => x.Attribute("class") != null);

            foreach (var style in classStyles)
            {
                foreach (var classElement in classElements)
                {
                    // This is a case-insensitive test against each whitespace-separated class name,
                    // so key "cls-1" does not match class "cls-10".
                    if (classElement.Attribute("class").Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Any(c => string.Equals(c, style.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        string classStyle = "";

                        if (classElement.Attribute("style") != null) // one element can have class and style attributes
                        {
                            var currentStyle = classElement.Attribute("style").Value;
                            // Ensures a separator between the existing inline style and the
                            // appended class style, for example "fill:red" + "stroke:blue" becomes
                            // "fill:red;stroke:blue".
                            if (!currentStyle.EndsWith(";"))
                                currentStyle += ";";
                            classStyle = currentStyle + style.Value;
                        }
                        else
                        {
                            classStyle = style.Value;
                        }

                        classElement.SetAttributeValue("style", classStyle);
                    }
                }
            }
        }

        Dictionary<string, string> ExtractClassAndStyle(IEnumerable<XElement> styleNodes)
        {
            Dictionary<string, string> classStyles = new Dictionary<string, string>();

            foreach (var styleNode in styleNodes)
            {
                // Removing every space also joins multi-word values, for example "font-family:Open
                // Sans" becomes "OpenSans".
                var cleanInner = styleNode.Value.ToString().Replace("\r\n", "").Replace("\n", "").Replace(" ", "").Replace("\t", ""); //clean all unneccessary chars

                var collections = RegexExtractCss.Matches(cleanInner);

                foreach (Match match in collections)
                {
                    var indexOfBrace = match.Value.IndexOf('{');
                    var cssClassPart = match.Value.Substring(0, indexOfBrace); //eg. .cls-1,.cls-2 or .cls-2
                    // Takes the part between the braces. For ".a{fill:red;}" the index of '{' is
                    // 2, which gives "fill:red;".
                    var cssStylePart = match.Value.Substring(indexOfBrace + 1, match.Value.Length - indexOfBrace - 2);

                    var collectionsClass = RegexCls.Matches(cssClassPart);

                    if (collectionsClass.Count != 0) // for some reason there were cases where regex did not find class in "cssClassPart"
                    {
                        int countComma = 0;
                        foreach (var c in cssClassPart)
                            if (c == ',')
                                countComma++;

                        int cssClassLength = 0;
                        foreach (Match matchClass in collectionsClass)
                        {
                            cssClassLength = cssClassLength + matchClass.Value.Length;
                        }

                        // For ".a,.b" the length is 5, there is 1 comma, and the matched tokens
                        // ".a" and ".b" total 4, so the rule is accepted. For "rect.a" the check
                        // gives 6 against 2, so it is rejected.
                        if (cssClassPart.Length - countComma == cssClassLength)
                        {
                            foreach (Match m in collectionsClass)
                                SetStyle(classStyles, m.Value, cssStylePart);
                        }
                    }
                }
            }
            return classStyles;
        }

        string RemoveInlineHeightWidth(string styleString)
        {

            // "height:" is also found inside "line-height:" or "max-height:", which would remove
            // that declaration instead. Only the first occurrence is removed.
            int heightIndex = styleString.IndexOf("height:", StringComparison.InvariantCultureIgnoreCase);
            if (heightIndex != -1)
            {
                string afterHeight = styleString.Substring(heightIndex);
                int firstSemicolon = afterHeight.IndexOf(";");
                if (firstSemicolon != -1)
                {
                    string heightValue = afterHeight.Substring(0, firstSemicolon + 1);
                    styleString = styleString.Remove(heightIndex, heightValue.Length);
                }
                else
                {
                    // With no ';' after it, the declaration runs to the end of the string, so
                    // everything from the index onward is dropped.
                    styleString = styleString.Remove(heightIndex);
                }
            }

            int widthIndex = styleString.IndexOf("width:", StringComparison.InvariantCultureIgnoreCase);
            if (widthIndex != -1)
            {
                string afterWidth = styleString.Substring(widthIndex);
                int firstSemicolon = afterWidth.IndexOf(";");
                if (firstSemicolon != -1)
                {
                    string widthValue = afterWidth.Substring(0, firstSemicolon + 1);
                    styleString = styleString.Remove(widthIndex, widthValue.Length);
                }
                else
                {
                    styleString = styleString.Remove(widthIndex);
                }
            }

            return styleString.TrimStart().TrimEnd();

        }

        /// <summary>
        /// Clears SVG Elements' event handler attributes (named 'on...') and javascript: addresses
        /// </summary>
        /// <param name="svg_Element"></param>
        /// <returns></returns>
        XElement TraverseElements(XElement svg_Element)
        {
            // Iterative depth-first walk over elements, so deep trees cannot overflow the call
            // stack.
            Stack<XNode> nodes = new Stack<XNode>();
            nodes.Push(svg_Element);
            while (nodes.Count > 0)
            {
                var node = nodes.Pop();
                if (node is XElement)
                {
                    var element = (XElement)node;
                    // The list is copied so that SetAttributeValue can run while iterating over
                    // the attributes.
                    foreach (var attr in element.Attributes().ToList())
                    {
                        //https://www.owasp.org/index.php/XSS_%28Cross_Site_Scripting%29_Prevention_Cheat_Sheet
                        //http://www.w3.org/TR/2011/REC-SVG11-20110816/svgdata.html
                        if (attr.Name.LocalName.StartsWith("on", StringComparison.OrdinalIgnoreCase) || ContainsScriptUri(attr.Value))
                        {
                            // The attribute is kept but emptied, not removed. The continue skips
                            // the later checks because the value is already cleared.
                            element.SetAttributeValue(attr.Name, "");
                            continue;
                        }

                        // These checks are case-sensitive and only look at the start of the value.
                        // Emptying happens only when both "(" and ")" are present.
                        if (attr.Value.StartsWith("on") || attr.Value.StartsWith("alert"))
                        {
                            if (attr.Value.Contains("(") && attr.Value.Contains(")")) //only the method execusions(eg.somemethod())
                            {
                                element.SetAttributeValue(attr.Name, "");
                            }
                        }

                        if (attr.Name.LocalName == "class")
                        {
                            // Classes are emptied because their styles were copied inline earlier.
                            // The class attribute remains with an empty value.
                            element.SetAttributeValue(attr.Name, "");
                        }
                    }

                    foreach (var childElement in ((XElement)node).Elements())
                    {
                        nodes.Push(childElement);
                    }
                }

            }
            return svg_Element;
        }

        private static bool ContainsScriptUri(string value)
        {
            // Whitespace and control characters are stripped first, so "java script:" or a value
            // with embedded tabs still counts as a match.
            var compact = new string(value.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
            return compact.IndexOf("javascript:", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        SvgAnalysisResult RunErrorValidation(string svgContent)
        {
            var analysisResult = new SvgAnalysisResult();

            bool validXML = IsValidXML(svgContent);
            if (!validXML)
            {
                analysisResult.AddError(Properties.Resource.invalid_xml);
            }

            // The SVG check is reported only when the XML parsed, so malformed input yields only
            // the invalid_xml error.
            if (!IsXMLValidSvg(svgContent) && validXML)
            {
                analysisResult.AddError(Properties.Resource.invalid_svg);
            }

            return analysisResult;
        }

        SvgAnalysisResult RunWarningValidation(string svgContent)
        {
            var analysisResult = new SvgAnalysisResult();

            XDocument xDoc = GetConfiguredXDocument(svgContent);

            // Descendants excludes the root element itself.
            var bunchElements = xDoc.Root.Descendants();

            var countStyle = bunchElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "style", StringComparison.InvariantCultureIgnoreCase)).Count();
            var countLink = bunchElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "link", StringComparison.InvariantCultureIgnoreCase)).Count();
            var countImage = bunchElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "img", StringComparison.InvariantCultureIgnoreCase)).Count();
            var countRawImage = bunchElements.Where(x => string.Equals(x.Name.LocalName.ToString(), "image", StringComparison.InvariantCultureIgnoreCase)).Count();

            if (countStyle > 0 || countLink > 0)
            {
                analysisResult.AddWarning(Properties.Resource.stylesheet_warning);
            }

            if (countImage > 0 || countRawImage > 0)
            {
                analysisResult.AddWarning(Properties.Resource.image_element_warning);
            }

            return analysisResult;
        }

        bool IsValidXML(string svgContent)
        {
            try
            {
                GetConfiguredXDocument(svgContent);
            }
            catch
            {
                return false;
            }
            return true;
        }

        bool IsXMLValidSvg(string svgContent)
        {
            try
            {
                XElement doc = GetConfiguredXDocument(svgContent).Root;
                string rootNameSpaceURL = doc.Name.Namespace.ToString().ToLower();

                if (_regexValidateSVG.IsMatch(rootNameSpaceURL) && doc.Name.LocalName.ToLower() == "svg")
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        XDocument GetConfiguredXDocument(string svgContent)
        {
            var stringReader = new StringReader(svgContent);
            // With a null resolver and DTDs ignored, no external entities or DTDs are fetched or
            // expanded. Comments are dropped while the document loads.
            var reader = XmlReader.Create(stringReader, new XmlReaderSettings { XmlResolver = null, IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore });
            var xDoc = XDocument.Load(reader);
            return xDoc;
        }

        string ReadContent(byte[] byteArray)
        {
            // A UTF-8 byte order mark, if present, becomes U+FEFF at the start of the string.
            // Invalid byte sequences decode to U+FFFD instead of throwing.
            return Encoding.UTF8.GetString(byteArray);
        }

    }
}
