/*
 * Ribbon content loaded on demand: a void GetXml taking a parameter, paired with a GetXmlCompleted
 * event.
 */
using System;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IRibbonBarOnDemand
    {
        void GetXml(string parameter);
        event EventHandler GetXmlCompleted;
    }
}
