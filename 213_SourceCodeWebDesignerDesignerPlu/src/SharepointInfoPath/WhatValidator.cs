/*
 * Checks that an activity's WhatData parses as XML whose root element's first attribute has a
 * non-empty value. Missing data, a parse error or an empty value all produce the no-view-selected
 * resource message and false.
 */
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public class WhatValidator: IPluginActivityValidator
    {
        #region IPluginActivityValidator Members

        public bool IsActivityValid(Designer.ObjectModel.Activity activity, out string message)
        {
            message = "";
            try
            {
                XDocument objectSelectDoc = null;
                if (!string.IsNullOrEmpty(activity.WhatData))
                {
                    objectSelectDoc = XDocument.Parse(activity.WhatData);
                }

                // First() throws when the root has no attributes. The empty catch below turns
                // that, like any parse error, into the failure message.
                string viewName = objectSelectDoc != null ? objectSelectDoc.Root.Attributes().First().Value : string.Empty;
                if (viewName.Length > 0)
                {
                    return true;
                }
            }
            catch
            {
            }

            message = Resources.Message_NoViewSelected;
            return false;
        }

        #endregion IPluginActivityValidator Members
    }
}
