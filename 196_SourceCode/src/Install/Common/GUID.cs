/*
 * Builds GUID-shaped strings from product and release details: GenerateGuid joins truncated fields
 * into five dash-separated groups and hands them to GetStandardGuid, which maps every character
 * through GetChar and then pads or checks each group to the 8-4-4-4-12 lengths. Digits and A to F
 * survive, later letters become digits, and any other character such as a dot or space vanishes.
 */
using System;

namespace SourceCode.Install.Common
{
    public class GUID
    {
        /// <summary>
        /// Maps G to Z onto the digits 4 to 9 in runs of three or four letters and returns an empty
        /// string for unlisted characters, so those are dropped from the result.
        /// </summary>
        public static string GetChar(char cChar)
        {
            switch (cChar)
            {
                case 'A': return "A";
                case 'B': return "B";
                case 'C': return "C";
                case 'D': return "D";
                case 'E': return "E";
                case 'F': return "F";
                case 'G': return "4";
                case 'H': return "4";
                case 'I': return "4";
                case 'J': return "5";
                case 'K': return "5";
                case 'L': return "5";
                case 'M': return "6";
                case 'N': return "6";
                case 'O': return "6";
                case 'P': return "7";
                case 'Q': return "7";
                case 'R': return "7";
                case 'S': return "7";
                case 'T': return "8";
                case 'U': return "8";
                case 'V': return "8";
                case 'W': return "9";
                case 'X': return "9";
                case 'Y': return "9";
                case 'Z': return "9";
                case '0': return "0";
                case '1': return "1";
                case '2': return "2";
                case '3': return "3";
                case '4': return "4";
                case '5': return "5";
                case '6': return "6";
                case '7': return "7";
                case '8': return "8";
                case '9': return "9";
                case '-': return "-";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Converts a guid to a standard guid
        /// </summary>
        /// <param name="sNonStandardGuid">The guid to convert</param>
        /// <returns>Standard guid</returns>
        public static string GetStandardGuid(string sNonStandardGuid)
        {
            // Upper-casing first makes lower-case letters map like their upper-case forms.
            char[] cGuid = sNonStandardGuid.ToUpper().ToCharArray();
            string sGuid = string.Empty;
            foreach (char cChar in cGuid)
            {
                sGuid = sGuid + GetChar(cChar);
            }
            string sfinal = string.Empty;

            // Mapping must leave exactly five groups; a dash inside an input field adds one and
            // makes this throw.
            string[] sArray = sGuid.Split('-');
            if (sArray.Length != 5)
            {
                throw new Exception("Invalid guid structure");
            }
            if (sArray[0].Length > 8)
            {
                throw new Exception("First set of characters exceeds length");
            }
            // Short groups are left-padded with zeros: ABCXYZ maps to ABC999 and becomes 00ABC999.
            if (sArray[0].Length < 8)
            {
                sfinal = sArray[0];
                for (int iCount = sArray[0].Length; iCount < 8; iCount++)
                {
                    sfinal = "0" + sfinal;
                }
                sArray[0] = sfinal;
            }
            // The second and third groups are cut to four characters instead of throwing, unlike
            // the first, fourth and fifth groups.
            if (sArray[1].Length > 4)
            {
                sArray[1] = sArray[1].Replace(" ", string.Empty).Substring(0, 4);
            }
            sfinal = sArray[1];
            for (int iCount = sArray[1].Length; iCount < 4; iCount++)
            {
                sfinal = "0" + sfinal;
            }
            sArray[1] = sfinal;
            if (sArray[2].Length > 4)
            {
                sArray[2] = sArray[2].Replace(" ", string.Empty).Substring(0, 4);
            }
            sfinal = sArray[2];
            for (int iCount = sArray[2].Length; iCount < 4; iCount++)
            {
                sfinal = "0" + sfinal;
            }
            sArray[2] = sfinal;
            if (sArray[3].Length > 4)
            {
                throw new Exception("Fourth set of characters exceeds length");
            }
            sfinal = sArray[3];
            for (int iCount = sArray[3].Length; iCount < 4; iCount++)
            {
                sfinal = "0" + sfinal;
            }
            sArray[3] = sfinal;
            if (sArray[4].Length > 12)
            {
                throw new Exception("Last set of characters exceeds length");
            }
            sfinal = sArray[4];
            for (int iCount = sArray[4].Length; iCount < 12; iCount++)
            {
                sfinal = "0" + sfinal;
            }
            sArray[4] = sfinal;
            return sArray[0] + "-" + sArray[1] + "-" + sArray[2] + "-" + sArray[3] + "-" + sArray[4];
        }

        /// <summary>
        /// sVersion needs four dot-separated parts of lengths 1, 4, 1 and 1; fewer parts throw
        /// IndexOutOfRangeException before the length check can. The groups are product name (first
        /// 8 characters), release type (first 4), release, release number as four digits, then
        /// version joined to a five-character type.
        /// </summary>
        public static string GenerateGuid(string sProductName, string sReleaseType, string sRelease, int iReleaseNumber, string sVersion, string sType)
        {
            string[] sVersionArray = sVersion.Split('.');
            if (sVersionArray[0].Length != 1
                || sVersionArray[1].Length != 4
                || sVersionArray[2].Length != 1
                || sVersionArray[3].Length != 1)
            {
                throw new Exception("Invalid version number");
            }
            string sGuid = string.Empty;
            if (sProductName.Length > 8)
            {
                sGuid += sProductName.Substring(0, 8);
            }
            else
            {
                sGuid += sProductName;
            }
            if (sReleaseType.Length > 4)
            {
                sGuid = sGuid + "-" + sReleaseType.Substring(0, 4);
            }
            else
            {
                sGuid = sGuid + "-" + sReleaseType;
            }
            if (sRelease.Length > 8)
            {
                sGuid = sGuid + "-" + sRelease.Substring(0, 4);
            }
            else
            {
                sGuid = sGuid + "-" + sRelease;
            }
            if (iReleaseNumber > 9999)
            {
                throw new Exception("Release number is too high");
            }
            // Takes the last four characters of "000" followed by the number: 7 gives "0007", and
            // 42 gives "0042".
            string sTemp = "000" + iReleaseNumber.ToString();
            sGuid = sGuid + "-" + sTemp.Substring(sTemp.Length - 4, 4);
            // No dash goes between version and type, and GetChar drops the version's dots, so the
            // last group is 7 version digits plus 5 type characters: version 1.2345.6.7 with type
            // AB gives 1234567AB000.
            sGuid = sGuid + "-" + sVersion;
            // Right-padding means the next branch keeps a short type as padded, while a longer
            // type keeps its first five characters.
            if (sType.Length < 5)
            {
                sType = sType.PadRight(5, '0');
            }
            if (sType.Length <= 5)
            {
                sTemp = "00000000" + sType;
                sGuid += sTemp.Substring(sTemp.Length - 5, 5);
            }
            else
            {
                sGuid += sType.Substring(0, 5);
            }
            return GetStandardGuid(sGuid);
        }
    }
}
