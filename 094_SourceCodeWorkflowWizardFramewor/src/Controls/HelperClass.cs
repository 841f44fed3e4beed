/*
 * Two extension helpers that turn values that may be missing into trimmed strings, returning an
 * empty string instead of null.
 */
using System;
using System.Dynamic;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Markup;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using System.Windows.Controls;
    
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public static class HelperClass
    {
        public static String ToTrimmedString(this Object input)
        {
            if (input != null)
                return input.ToString().Trim();

            return String.Empty;
        }

        public static String XMLAttributeToString(this XElement element, XName name)
        {

            // A missing attribute gives an empty string; a present one is trimmed, so an attribute
            // value of " a " becomes "a".
            if (element.Attribute(name) != null)
                return element.Attribute(name).Value.ToTrimmedString();

            return String.Empty;
        }
    }
}
