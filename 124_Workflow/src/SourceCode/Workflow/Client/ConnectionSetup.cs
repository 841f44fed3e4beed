using System;
using System.Text.RegularExpressions;

namespace SourceCode.Workflow.Client
{
    public partial class ConnectionSetup
    {
        /// <summary>
        /// Reads "key=value" pairs into the connection parameters, keys in any case. A leading
        /// "[x]" makes x the delimiter in place of ";". The password is taken whole first, since it
        /// may hold the delimiter. The old forms ("Anonymous", "Originator", "domain,user,password")
        /// are read too. The string itself is kept under ConnectionString.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public void ParseConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return;
            m_Params[ParamKeys.ConnectionString] = connectionString;
            if (UseOldConnection(connectionString))
                return;

            string text = connectionString;
            if (text.Length > 2 && text[0] == '[' && text[2] == ']')
            {
                m_Delimiter = text[1].ToString();
                text = text.Substring(3);
            }

            Match match = connectionStringExpression.Match(text);
            if (match.Success)
            {
                string token = match.Groups["PasswordToken"].Value;
                string password = token.Substring(token.IndexOf('=') + 1);
                if (password.EndsWith(m_Delimiter))
                    password = password.Substring(0, password.Length - m_Delimiter.Length);
                m_Params[ParamKeys.Password] = password;
                text = text.Remove(match.Index, token.Length);
            }

            foreach (string pair in text.Split(new string[] { m_Delimiter }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    m_Params[pair.Substring(0, equals).Trim().ToUpperInvariant()] = pair.Substring(equals + 1).Trim();
            }
        }
    }
}
