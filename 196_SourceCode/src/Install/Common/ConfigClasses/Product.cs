/*
 * Holds one product name in static state shared by all callers; GetProductInfo always returns true
 * without reading it.
 */
using SourceCode.Install;

namespace SourceCode.Install.Common.ConfigClasses
{
	class Product
	{
        private static string _productName;

        public static string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }



        public static bool GetProductInfo()
        {
            return true;
        }

	}
}
