/*
 * Lets parsers and tasks that are nested while resources load report the chain of stylesheets they
 * were loaded from. GetHierarchy walks Parent links up to the root and adds one indented line for
 * each CssTask ancestor, naming its CurrentUri. ResourceParser and CssTask set these links when
 * they create nested work.
 */
using System;
using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class ParseHierarchy : IParseHierarchy
    {
        public IParseHierarchy Parent { get; set; }
        public StringBuilder GetHierarchy()
        {
            StringBuilder returnValue = new StringBuilder();

            IParseHierarchy current = Parent;

            while (current != null)
            {
                // Only CssTask ancestors add a line. Other levels are passed through without
                // output.
                CssTask task = current as CssTask;
                if (task != null)
                {
                    returnValue.AppendFormat("    While loading resource: {0}{1}", task.CurrentUri.ToString(), Environment.NewLine);
                }

                IParseHierarchy temp = current as IParseHierarchy;
                if (temp != null)
                {
                    current = temp.Parent;
                }
                else
                {
                    current = null;
                }
                
            }

            return returnValue;

        }
    }
}
