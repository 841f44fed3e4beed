/*
 * Reports the Windows edition as a ProductType value by calling the native GetProductInfo function
 * through a private nested NativeMethods class. The parameterless overloads pass version 6.0 with
 * service pack 0.0, while the other overloads pass the caller's values through unchanged. When the
 * running OS has a major version below 6, no native call is made and Undefined is returned.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// This class holds all of the different SKU types for each Windows edition
    /// </summary>
    public class WindowsEdition
    {

        /// <summary>
        /// The numbers are the edition codes GetProductInfo writes into its out parameter, so the
        /// enum is filled straight from the native call; a code not listed still converts and
        /// prints as its number.
        /// </summary>
        public enum ProductType : uint
        {
            Undefined = 0,
            Business = 6,
            BusinessN = 16,
            ClusterServer = 18,
            DatacenterServer = 8,
            DatacenterServerCore = 12,
            Enterprise = 4,
            EnterpriseServer = 10,
            EnterpriseServerCore = 14,
            EnterpriseServerIa64 = 15,
            HomeBasic = 2,
            HomeBasicN = 5,
            HomePremium = 3,
            HomeServer = 19,
            ServerForSmallbusiness = 24,
            SmallbusinessServer = 9,
            SmallbusinessServerPremium = 25,
            StandardServer = 7,
            StandardServerCore = 13,
            Starter = 11,
            StorageEnterpriseServer = 23,
            StorageExpressServer = 20,
            StorageStandardServer = 21,
            StorageWorkgroupServer = 22,
            Unlicensed = 2882382797,
            Ultimate = 1,
            WebServer = 17

        }

        #region Windows API code

        /// <summary>
        /// This class contains all of the native methods that we need to access Windows functions.
        /// </summary>
        public class WindowsSystemInfo
        {
            /// <summary>
            /// Retrieves the product type of the operating system.
            /// </summary>
            /// <returns>
            /// The product type.
            /// </returns>
            public static ProductType GetProductType()
            {
                return GetProductType(6, 0, 0, 0);
            }

            public static ProductType GetProductType(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion)
            {
                var productType = ProductType.Undefined;

                // The check uses the running OS version, not the arguments; when it passes,
                // productType holds whatever the native call wrote.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    NativeMethods.GetProductInfo(osMajorVersion, osMinorVersion, spMajorVersion, spMinorVersion, out productType);
                }

                return productType;
            }

            public static int GetProductTypeNumber()
            {
                return GetProductTypeNumber(6, 0, 0, 0);
            }

            public static int GetProductTypeNumber(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion)
            {
                var productType = ProductType.Undefined;

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    NativeMethods.GetProductInfo(osMajorVersion, osMinorVersion, spMajorVersion, spMinorVersion, out productType);
                }

                // Same lookup as GetProductType, with the raw code returned after a cast to int.
                return (int) productType;
            }


            /// <summary>
            /// Keeps the P/Invoke declaration private, so callers reach the native function only
            /// through the public wrappers.
            /// </summary>
            private static class NativeMethods
            {

                /// <summary>
                /// This method returns the OS product type from the machine instead of the product type number that Windows
                /// returns normally.
                /// </summary>
                [DllImport("Kernel32.dll")]
                internal static extern bool GetProductInfo(
                     int osMajorVersion,
                     int osMinorVersion,
                     int spMajorVersion,
                     int spMinorVersion,
                     out ProductType edition);

            }
        }

        #endregion

    }
}
