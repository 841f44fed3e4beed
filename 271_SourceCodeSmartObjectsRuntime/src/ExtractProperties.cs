/*
 * A list of ExtractProperty items bound to the ExtractSmartObject given at construction; that
 * owner is exposed read-only and stays fixed for the list's lifetime.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Runtime
{
    internal class ExtractProperties : List<ExtractProperty>
    {
        #region ExtractProperties

        public ExtractProperties(ExtractSmartObject extractSmartObject)
        {
            _extractSmartObject = extractSmartObject;
        }

        #endregion

        #region Properties

        public ExtractSmartObject ExtractSmartObject
        {
            get
            {
                return _extractSmartObject;
            }
        }

        #endregion

        #region Fields

        private ExtractSmartObject _extractSmartObject;

        #endregion
    }
}
