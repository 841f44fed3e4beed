/*
 * Holds the four-part version strings of several product releases and compares a previously
 * installed version with one of them. IsValidUpgradePath parses both strings with System.Version,
 * applies the relation chosen by a VersionCompare value, logs the inputs and the result, and
 * returns false when either string is null or empty.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Windows.InstallChecking;
using System;

namespace SourceCode.Install.Windows
{
    public class VersionChecker
    {
        /// <summary>
        /// Within each product class the first two components stay fixed; pairs such as
        /// V469Dalrirex and V469 differ only in the revision, so V469Dalrirex compares as earlier.
        /// </summary>
        public class BelbeRaVersion
        {
            public const string V465 = "4.12060.1550.0";
            public const string V466 = "4.12060.1560.0";
            public const string V467RC = "4.12060.1580.0";
            public const string V467 = "4.12060.1590.0";
            public const string V468 = "4.12060.1600.0";
            public const string V469Dalrirex = "4.12060.1640.0";
            public const string V469 = "4.12060.1640.1";
            public const string V4610 = "4.12060.1690.0";
        }

        public class SmartFormsVersion
        {
            public const string V105 = "4.12165.1605.0";
            public const string V106RC = "4.12165.1615.0";
            public const string V106 = "4.12165.1625.0";

            public const string V107 = "4.12165.1635.0";
            public const string V469Dalrirex = "4.12165.1650.0";
            public const string V469 = "4.12165.1650.1";
            public const string V4610 = "4.12165.1700.0";
        }

        public class ControlPackVersion
        {
            public const string V469Dalrirex = "4.13180.1675.0";
            public const string V469 = "4.13180.1675.1";
            public const string V4610 = "4.13180.1710.0";
        }

        public class K2ForSharepointVersion
        {
            public const string V469Dalrirex = "4.13350.1700.0";
            public const string V469 = "4.13350.1700.1";
            public const string V4610 = "4.13350.1720.0";
        }

        /// <summary>
        /// Each member states how the installed version v must relate to the given version v2:
        /// Before means v &lt; v2, From means they are equal, After means v &gt; v2, and the Or
        /// members also accept equality.
        /// </summary>
        public enum VersionCompare
        {
            Before = 0,
            BeforeOrFrom = 1,
            From = 2,
            FromOrAfter = 3,
            After = 4,
        }

        public static bool IsValidUpgradePath(string previousInstalledVersionString, VersionCompare compare, string versionString)
        {
            Log.Write("Check if this is an upgrade from a certain version. ");
            bool validUpgrade = false;

            if (!string.IsNullOrEmpty(previousInstalledVersionString) && !string.IsNullOrEmpty(versionString))
            {
                Log.Write("Input string: {0}", previousInstalledVersionString);
                Log.Write("Compare string: {0}", versionString);
                Log.Write("Compare test: {0}", compare.ToString());
                // Parsing throws on malformed text, such as fewer than two components or a
                // non-numeric part; comparison then goes numerically component by component, so
                // 4.12060.1600.0 is later than 4.12060.1590.0.
                var v = new Version(previousInstalledVersionString);
                var v2 = new Version(versionString);
                // A value outside the five defined members matches no case, so validUpgrade stays
                // false.
                switch (compare)
                {
                    case VersionCompare.Before:
                        validUpgrade = v < v2;
                        break;
                    case VersionCompare.BeforeOrFrom:
                        // For example, an installed 4.12165.1615.0 checked BeforeOrFrom against
                        // V106 (4.12165.1625.0) gives true.
                        validUpgrade = (v <= v2);
                        break;
                    case VersionCompare.From:
                        validUpgrade = (v2 == v);
                        break;
                    case VersionCompare.FromOrAfter:
                        validUpgrade = (v >= v2);
                        break;
                    case VersionCompare.After:
                        validUpgrade = (v > v2);
                        break;
                }
            }
            else
            {
                Log.Write("Input version string is empty");
            }

            Log.Write("Comparison result: {0}", validUpgrade);
            return validUpgrade;
        }
    }
}
