using SourceCode.BeltaTia.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;



namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// Creates The Svg Symbol Xelements, which will then be written to the CustomWizardIcon.svg file
    /// </summary>
    internal class SvgSymbolGenerator : ISvgSymbolGenerator
    {
        #region constants
        /// <summary>
        /// The root for our Symbol element creation
        /// </summary>
        internal const string SVG_ROOT = @"<?xml version=""1.0"" encoding=""iso-8859-1""?>
                                          <!DOCTYPE svg PUBLIC ""-//W3C//DTD SVG 1.0//EN"" ""http://www.w3.org/TR/2001/REC-SVG-20010904/DTD/svg10.dtd"">
                                          <svg version=""1.0"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px""></svg>";



        /// <summary>
        /// If the Svg Xelement is wrongly formatted, we fallBack on this icon
        /// </summary>
        internal const string fallbackIcon = @"<svg version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" x=""0px"" y=""0px"" viewBox=""0 0 24 24"" xml:space=""preserve""><g>
	                                     <path fill=""#CECFCF"" d=""M13.4,16.2c-0.1-0.8,0.1-1.7,0.5-2.4c0.5-0.7,1.2-1.4,1.9-1.9c0.8-0.7,1.6-1.5,2.2-2.4c0.6-1,0.9-2.1,0.8-3.3
		                                 c0.1-1.7-0.6-3.4-1.9-4.6c-1.3-1.1-3-1.7-4.7-1.6c-1.7,0-3.4,0.6-4.7,1.7C6.2,2.8,5.4,4.4,5.2,6.2l3.1,0.4c0.1-1,0.5-1.9,1.1-2.6
		                                 C10.1,3.3,11,2.9,12,2.9c1,0,1.9,0.3,2.7,0.9c0.7,0.7,1.1,1.6,1.1,2.5c0,0.7-0.2,1.3-0.5,1.9c-0.3,0.5-0.8,1-1.3,1.4l-1.3,1.2
		                                 c-0.7,0.6-1.3,1.3-1.8,2.1c-0.4,0.9-0.7,1.8-0.6,2.8v1.6h3.1L13.4,16.2""/><path fill=""#CECFCF"" d=""M14.2,21.8c0-0.6-0.2-1.1-0.6-1.6c-0.8-0.9-2.2-0.9-3.1,0c0,0,0,0,0,0c-0.4,0.4-0.6,1-0.6,1.6
		                                 c0,0.6,0.2,1.1,0.6,1.5c0.4,0.4,1,0.7,1.5,0.7c0.6,0,1.1-0.2,1.5-0.7C13.9,22.9,14.2,22.3,14.2,21.8""/></g></svg>";
        #endregion

        #region private variables
        private SvgParser _parser;
        #endregion
        #region public methods
        /// <summary>
        /// Generates the <abbr title="Scalable Vector Graphics">svg</abbr> schema for a collection of custom wizard steps.
        /// Each element in the collection creates a symbol element containing the corresponding wizard step icon.
        /// A fallback icon symbol is added to the document as well.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public XDocument GenerateSymbolFile(IEnumerable<SvgSymbolItem> items)
        {
            SvgSymbolResult result = new SvgSymbolResult();
            // A new parser per call; the instance field is shared, so concurrent calls on one
            // generator are not supported.
            _parser = new SvgParser();
            SvgVariables variables = new SvgVariables();
            // root document
            XDocument xSvg = XDocument.Parse(SVG_ROOT);
            // A null item list gives a document with only the fallback symbol.
            if (items != null)
            {
                foreach (SvgSymbolItem item in items)
                {
                    XElement symbol = CreateSimpleSymbol(item);
                    xSvg.Root.Add(symbol);
                }
            }
            // Add a fallback icon to the document
            CreateFallbackIcon(xSvg);

            return xSvg;
        }

        /// <summary>
        /// Creates a simple Symbol XElement from xml string without creating css variables. This method does not create CSS Variables. For symbol svg xelement with CSS variables, use
        /// <see cref="GenerateSymbolFileWithVariables"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private XElement CreateSimpleSymbol(SvgSymbolItem item)
        {
            XElement root = null;
            string name = item.Id;
            try
            {
                // Any parse failure silently falls back to the fallback icon while keeping the
                // item's id.
                root = XElement.Parse(item.SvgXml);
            }
            catch
            {
                root = XElement.Parse(fallbackIcon);
            }

            XElement symbol = _parser.ParseSimple(root);
            symbol.SetAttributeValue("id", name);

            return symbol;
        }

        /// <summary>
        /// Handles F1 icons by returning a Symbol with CSS Variables.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="defaultVariables"></param>
        /// <returns></returns>
        internal SvgSymbolResult GenerateSymbolFileWithVariables(IEnumerable<SvgSymbolItem> items, SvgVariables defaultVariables)
        {
            if(items == null)
            {
                throw new ArgumentNullException("items");
            }

            if(defaultVariables == null)
            {
                throw new ArgumentNullException("defaultVariables");
            }

            // Generated result
            SvgSymbolResult result = new SvgSymbolResult();
            _parser = new SvgParser();
            SvgVariables variables = new SvgVariables();
            // document for our combined svg symbol collection
            XDocument xSvg = XDocument.Parse(SVG_ROOT);
            foreach (SvgSymbolItem item in items)
            {
                // Create symbol. 
                SvgSymbolResult sr = CreateSymbol(item, defaultVariables);
                // Update our global variables
                variables.MergeItems(sr.GeneratedVariables);
                xSvg.Root.Add(sr.Symbol);
            }
            // Set out result to return
            result.Symbol = xSvg;
            result.GeneratedVariables = variables.Items;
            // Return result
            return result;
        }

        /// <summary>
        /// Create the Symbol and Css Variables that's returned in the SvgSymbolResult
        /// </summary>
        /// <param name="item"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        private SvgSymbolResult CreateSymbol(SvgSymbolItem item, SvgVariables config)
        {
            // This creates a wrapper Symbol around our Svg element
            XElement root = XElement.Parse(item.SvgXml);
            SvgSymbolResult data = _parser.Parse(root, config);
            ((XElement)data.Symbol).SetAttributeValue("id", item.Id);
            return data;
        }

        /// <summary>
        /// Adds a fallback icon to the document.
        /// </summary>
        /// <param name="xSvg"></param>
        private void CreateFallbackIcon(XDocument xSvg)
        {
            SvgSymbolItem item = new SvgSymbolItem();
            item.Id = "fallbackIcon";
            item.SvgXml = fallbackIcon;
            XElement symbol = CreateSimpleSymbol(item);
            xSvg.Root.Add(symbol);
        }
        #endregion
    }
}
