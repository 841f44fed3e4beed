using System;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.SmartWizards.Runtime
{
    /// <summary>
    /// Helpers the smart wizards share at design time and at run time.
    /// </summary>
    public static class SmartWizardUtils
    {
        /// <summary>
        /// The method of the SmartObject, scalar or list, whose system name matches the given name
        /// without regard to case; null when it has none.
        /// </summary>
        public static SmartMethodBase resolveSOMethod(string methodName, SmartObject smartObject)
        {
            foreach (SmartMethodBase method in smartObject.AllMethods)
            {
                if (String.Equals(method.Name, methodName, StringComparison.OrdinalIgnoreCase))
                    return method;
            }
            return null;
        }
    }
}
