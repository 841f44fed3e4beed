/*
 * Workflow activity type that adds nothing to Activity except the designer image attribute naming
 * DefaultActivityImage.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using System.Windows;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(SourceCode.Workflow.Images.DefaultActivityImage))]
    public class DefaultActivity : Activity
    {
        public DefaultActivity() : base() { }
    }
}
