/*
 * Converts between a semicolon-separated "key=value" setting string and an EnvironmentSetting
 * object. Parsing fills recognised keys into typed properties and marks the result as a connection
 * string when any of them appears, while unrecognised pairs are joined, in order, into Extra.
 * Formatting writes every recognised key back in a fixed order followed by Extra, or returns Extra
 * alone when the setting is not a connection string.
 */
using System;

namespace SourceCode.Install.Common
{
    public static class EnvironmentSettings
    {
        /// <summary>
        /// An empty string yields no entries and returns a setting with IsConnectionString false
        /// and Extra unset.
        /// </summary>
        public static EnvironmentSetting GetEnvironmentSetting(string sSetting)
        {
            EnvironmentSetting environmentSetting = new EnvironmentSetting
            {
                IsConnectionString = false
            };

            // Empty segments are skipped, so "A=1;;B=2" gives two pairs; entries are not trimmed,
            // so " Host=x" has key " Host" and lands in Extra.
            string[] array = sSetting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string text in array)
            {
                // Splitting at the first '=' keeps the rest of the text as the value, so
                // "Key=a=b" is read as key "Key" and value "a=b", and an empty value such as "Key="
                // leaves one part and is dropped.
                string[] array2 = text.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (array2.Length < 2)
                {
                    continue;
                }

                // Keys match case-sensitively, so "host=x" goes to Extra; a repeated key keeps its
                // last value, and Convert throws FormatException on text such as "yes" or "12a".
                switch (array2[0])
                {
                    case "Integrated":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.Integrated = Convert.ToBoolean(array2[1]);
                        break;
                    case "IsPrimaryLogin":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.IsPrimaryLogon = Convert.ToBoolean(array2[1]);
                        break;
                    case "Authenticate":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.Authenticate = Convert.ToBoolean(array2[1]);
                        break;
                    case "EncryptedPassword":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.EncryptedPassword = Convert.ToBoolean(array2[1]);
                        break;
                    case "Host":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.Host = array2[1];
                        break;
                    case "Port":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.Port = Convert.ToInt32(array2[1]);
                        break;
                    case "UserID":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.User = array2[1];
                        break;
                    case "Password":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.Password = array2[1];
                        break;
                    case "SecurityLabelName":
                        environmentSetting.IsConnectionString = true;
                        environmentSetting.SecurityLabelName = array2[1];
                        break;
                    default:
                        // Unrecognised pairs are rejoined in input order, e.g. "A=1;B=2" becomes
                        // Extra "A=1;B=2".
                        if (!string.IsNullOrEmpty(environmentSetting.Extra))
                        {
                            environmentSetting.Extra = environmentSetting.Extra + ";" + array2[0] + "=" + array2[1];
                        }
                        else
                        {
                            environmentSetting.Extra = array2[0] + "=" + array2[1];
                        }
                        break;
                }
            }

            return environmentSetting;
        }

        /// <summary>
        /// Booleans are written as "True" or "False", which Convert.ToBoolean reads back when this
        /// text is parsed again.
        /// </summary>
        public static string GetEnvironmentSetting(EnvironmentSetting eSetting)
        {
            if (eSetting.IsConnectionString)
            {
                string text = "Integrated=" + eSetting.Integrated;
                string text2 = text;
                // Every recognised key is written even when unset, so a null Host yields "Host=",
                // which the parser then drops as an empty value.
                text = (text2 + ";IsPrimaryLogin=" + eSetting.IsPrimaryLogon + ";Authenticate=" + eSetting.Authenticate + ";EncryptedPassword=" + eSetting.EncryptedPassword + ";Host=" + eSetting.Host + ";Port=" + eSetting.Port + ";SecurityLabelName=" + eSetting.SecurityLabelName + ";UserID=" + eSetting.User + ";Password=" + eSetting.Password);
                if (!string.IsNullOrEmpty(eSetting.Extra))
                {
                    text = text + ";" + eSetting.Extra;
                }

                return text;
            }

            // Returns null when no unrecognised pairs were ever stored.
            return eSetting.Extra;
        }
    }
}
