/*
 * Holds a component name, two class-name strings and a list of authoring-type strings, with no
 * behaviour of its own.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment
{
    public class DeploymentLookup
    {
        public string ComponentName { get; set; }
        public string DeploymentClass { get; set; }
        public string ObjectModelClass { get; set; }
        public List<string> AuthoringTypes { get; set; }
    }
}
