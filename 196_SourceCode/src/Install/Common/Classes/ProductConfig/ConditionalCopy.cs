/*
 * Copies a file only when a configuration condition holds, as described by an XML node with
 * condition, source and dest attributes. The constructor splits the condition into a variable name
 * and an expected value. Resolve compares these against the configuration variables. On a match it
 * substitutes variables into both paths and copies with overwrite.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.IO;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class ConditionalCopy
    {
        private readonly string _condition;
        private readonly string _dest;
        private readonly string _source;
        private readonly string _value;

        public ConditionalCopy(XmlNode node)
        {
            // Only the first two '=' pieces are used, and single quotes are stripped from their
            // ends. For example, 'Mode'='Full' yields name Mode and value Full. A condition
            // without '=' throws IndexOutOfRangeException.
            string[] s = node.Attributes["condition"].Value.Split(new[] {'='});
            _condition = s[0].Trim(new[] {'\''});
            _value = s[1].Trim(new[] {'\''});
            _source = node.Attributes["source"].Value;
            _dest = node.Attributes["dest"].Value;
        }

        public void Resolve(Dictionary<string, string> configVars)
        {
            SC_Trace.WriteIndent("Start resolve condition: {0} = {1}", _condition, _value);
            if (configVars.ContainsKey(_condition))
            {
                if (configVars[_condition].Equals(_value, StringComparison.OrdinalIgnoreCase))
                {
                    SC_Trace.Write("Value match");
                    IOHelper.CopyFile(Helper.ReplaceVars(_source, configVars), Helper.ReplaceVars(_dest, configVars), true);
                }
                else
                {
                    SC_Trace.Write("Value mismatch {0} vs {1}", configVars[_condition], _value);
                }
            }
            else if (_condition.Equals(_value, StringComparison.OrdinalIgnoreCase))
            {
                SC_Trace.Write("Value match");
                IOHelper.CopyFile(Helper.ReplaceVars(_source, configVars), Helper.ReplaceVars(_dest, configVars), true);
            }
            else
            {
                SC_Trace.Write("No match found {0} != {1}", _condition, _value);
            }
            SC_Trace.WriteUnindent("Done resolve conditional copy.");
        }
    }
}
