/*
 * Lists target parameters and adds a case-insensitive name lookup that returns the first match, or
 * null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Install.Package.Actions
{
    public class TargetParameterCollection : List<TargetParameter>
    {
        public TargetParameter this[string valueName] => this.FirstOrDefault(t => t.Name.Equals(valueName, StringComparison.OrdinalIgnoreCase));
    }
}
