using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// This class is responsible for parsing an Svg Xelement. This xelement is the xelement represention of the SVG svgString
    /// </summary>
    internal class SvgParser
    {
        #region public methods

        /// <summary>
        /// Parse an Svg xelement and returns a symbol. Unlike the GenerateSymbolFileWithVariables, this method will not be cretae CSS variables for the Svg files. It has a small foot print and used for smaller svg images. 
        /// </summary>
        /// <param name="elSvg"></param>
        /// <returns></returns>
        public XElement ParseSimple(XElement elSvg)
        {
            XNamespace ns = "http://www.w3.org/2000/svg";
            XElement elSymbol = new XElement(ns + "symbol");
            // Compared against upper-cased qualified names, so only attributes without a namespace
            // match; other attributes of the root svg element are dropped.
            var lSvgAttributes = new[] { "VIEWBOX", "VIEWPORT", "FILL", "FILL-OPACITY", "FILL-RULE", "STROKE", "STROKE-OPACITY", "STROKE-WIDTH" };
            foreach (XAttribute attribute in elSvg.Attributes())
            {
                string s = attribute.Name.ToString().ToUpper();
                if (lSvgAttributes.Contains(s))
                {
                    elSymbol.SetAttributeValue(attribute.Name, attribute.Value);
                }
            }
            foreach (XElement element in elSvg.Elements())
            {
                // The child elements are added to the symbol, not cloned.
                elSymbol.Add(element);
            }
            return elSymbol;
        }


        /// <summary>
        /// Parses the Svg file, with Css 
        /// </summary>
        /// <param name="elSvg"></param>
        /// <param name="variables"></param>
        /// <returns></returns>
        public SvgSymbolResult Parse(XElement elSvg, SvgVariables variables)
        {
            SvgSymbolResult result = new SvgSymbolResult();
            XNamespace ns = "http://www.w3.org/2000/svg";
            // Creates a lower-case "symbol" element, like the one made by
            // ParseSimple.
            XElement elSymbol = new XElement(ns + "symbol");
            // handle Viewbox and viewport seperately - shouldn't create css variables for these values
            foreach (XAttribute attribute in elSvg.Attributes())
            {
                if (attribute.Name.LocalName.Equals("viewbox", StringComparison.OrdinalIgnoreCase))
                {
                    elSymbol.SetAttributeValue(attribute.Name, attribute.Value);
                }
                else if (attribute.Name.LocalName.Equals("viewport", StringComparison.OrdinalIgnoreCase))
                {
                    elSymbol.SetAttributeValue(attribute.Name, attribute.Value);
                }
            }

            // Rewrites the colours of the elements in place before the children are moved into the
            // symbol below.
            var generatedVariables = ReplaceVariables(elSvg, variables);
            foreach (XElement element in elSvg.Elements())
            {
                elSymbol.Add(element);
            }

            result.Symbol = elSymbol;
            result.GeneratedVariables = generatedVariables;
            return result;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Iterate over an xml branch looking for attribute values that should be replaced with css variable references instead.
        /// </summary>
        /// <param name="elSvg">The Svg Element that needs to be parsed.</param>
        /// <param name="lSvgVariables">KVPs of color CSS variable names and their original explicit color values</param>
        /// <returns>A list of KVPs allowing lookup of css variable value by name</returns>
        /// <remarks>While the root element can have a filter creating a color effects based off of fill and stroke colors, others cannot.
        /// As such, not all elements will translate seamlessly to be compatible with the "theming" capabilities that CSS support. To get
        /// around this limitation, we must look at elements that don't have a name of 'element', 'symbol', 'svg', or 'xlink:href' and append
        /// a "style" attribute to them that does declare the color values explicitly, essentially overriding the values of the parent.</remarks>
        private List<SvgVariableItem> ReplaceVariables(XElement elSvg, SvgVariables defaultVariables)
        {
            // collection of generated css variables and their color values
            List<SvgVariableItem> newVariables = new List<SvgVariableItem>();
            SvgVariables lSvgVariables = new SvgVariables();
            // Works on a copy, so the caller's defaults are not changed by new variables.
            lSvgVariables.Merge(defaultVariables);
            // iterate over an xml branch looking for attribute values that should be replaced with css variable references instead
            Stack<XElement> elements = new Stack<XElement>();
            elements.Push(elSvg);
            bool firstRootElement = true; // flag: is this our root element?
            while (elements.Count > 0)
            {
                XElement element = elements.Pop();
                // The root svg element is skipped, so only its descendants get variables.
                if (!firstRootElement)
                {
                    // don't modify the style attribute on our base svg element, it can modify and do highlighting/colour effects
                    // specifically for the dpm's stacked diagram it will create svg filters for our colour omnibar which determine
                    // colour tinting for the omnibar based off of element fill/stroke
                    var styleCssVariables = HandleStyleAttr(element, lSvgVariables);
                    if (styleCssVariables.Count > 0)
                        newVariables.AddRange(styleCssVariables);
                    // handle css 'presentation' attributes, typically fill and/or stroke coloring
                    var presentationCssVariables = HandleElement(element, lSvgVariables);
                    if (presentationCssVariables.Count > 0)
                        newVariables.AddRange(presentationCssVariables);
                }
                else
                {
                    firstRootElement = false;
                }
                foreach (XElement child in element.Elements())
                {
                    elements.Push(child);
                }
            }
            return newVariables;
        }

        /// <summary>
        /// Handle style attributes
        /// </summary>
        /// <param name="styleElement">The element that needs to be checked for "style" attributes</param>
        /// <param name="lSvgVariables">SVG variable to be modified</param>
        /// <returns>List of newly generated SVG variables.</returns>
        private List<SvgVariableItem> HandleStyleAttr(XElement styleElement, SvgVariables variables)
        {
            List<SvgVariableItem> list = new List<SvgVariableItem>();
            XAttribute styleAttr = styleElement.Attributes().Where((XAttribute x) => x.Name.LocalName.Equals("style", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (styleAttr != null)
            {
                foreach (string replaceName in ReplaceNames)
                {
                    if (styleAttr.Value.Contains(replaceName))
                    {
                        // Splits on ';', e.g. "fill:#fff;stroke:red" gives two declarations. A
                        // declaration without ':' would throw at the index 1 lookup.
                        var lStyleValues = styleAttr.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var val in lStyleValues)
                        {
                            if (val.Split(':')[0].Trim().Equals(replaceName, StringComparison.OrdinalIgnoreCase))
                            {
                                var variableValue = val.Split(':')[1].Trim();
                                // Values that already use var() are kept, so parsing the same
                                // markup again does not nest them.
                                if (!variableValue.ToUpper().StartsWith("VAR("))
                                {
                                    // Colour values that are equal share one variable; only an
                                    // unknown value creates a new one.
                                    var variableName = variables.GetVariableFromValue(variableValue);
                                    if (string.IsNullOrEmpty(variableName))
                                    {
                                        variableName = GenerateCssVariableName(variables);
                                        
                                        // New variable, needs to be scaped
                                        SvgVariableItem item = new SvgVariableItem() { Variable = variableName, Value = variableValue };
                                        list.Add(item);
                                        variables.Add(item);
                                    }
                                    // Plain text replacement, so every identical declaration in
                                    // the same style attribute changes together.
                                    styleAttr.Value = styleAttr.Value.Replace(val, $"{replaceName}:var(--{variableName})");
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Handle Svg elements attributes
        /// </summary>
        /// <param name="element"></param>
        /// <param name="lSvgVariables"></param>
        /// <returns></returns>
        private List<SvgVariableItem> HandleElement(XElement element, SvgVariables variables)
        {
            List<SvgVariableItem> list = new List<SvgVariableItem>();

            /////  Find all attributes to replace in this element
            IEnumerable<XAttribute> attributes = from x in element.Attributes()
                                                 where ReplaceNames.Contains(x.Name.LocalName)
                                                 select x;

            foreach (var name in ReplaceNames)
            {
                foreach (var att in attributes)
                {
                    if (att.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        var attributeValue = att.Value.Trim();
                        // Don't change in intance variables used
                        if (!attributeValue.ToUpper().StartsWith("VAR("))
                        {
                            // Create variable if it doesn't already exist
                            string variableName = variables.GetVariableFromValue(attributeValue);
                            if (string.IsNullOrEmpty(variableName))
                            {
                                variableName = GenerateCssVariableName(variables);
                                SvgVariableItem item = new SvgVariableItem() { Variable = variableName, Value = attributeValue };
                                list.Add(item);
                                variables.Add(item);
                            }

                            // Update attribute value
                            att.Value = $"var(--{variableName})";
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Generate the variable name. First, generate the baseName, check if that variable name has been used. If it has been used, tack on a counter to the variable name. Else, use the basename.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private string GenerateCssVariableName(SvgVariables config)
        {
            // Adds a counter each time a name collides while scanning in order, e.g. with existing
            // "k2-var-generated" then "k2-var-generated1" the result is "k2-var-generated2". A
            // collision that occurs earlier in the list than the one found is missed.
            int cCount = 1;
            string variableName = GeneratedBaseName;
            foreach (var item in config.Items)
            {
                if (variableName.Equals(item.Variable, StringComparison.OrdinalIgnoreCase))
                {
                    variableName = GeneratedBaseName + cCount.ToString();
                    cCount++;
                }
            }
            return variableName;
        }
        private readonly string[] ReplaceNames = new string[] { "fill", "stroke" };
        private const string GeneratedBaseName = "k2-var-generated";
        #endregion
    }
}
