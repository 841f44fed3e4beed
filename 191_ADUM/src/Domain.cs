/*
 * Bundles a domain's path and name with an optional user name and password into a value fixed at
 * construction; nothing here changes it afterwards.
 */
using SourceCode.Security.ADManager;

namespace ADUM
{
    public class Domain
    {
        private string m_Name;
        private string m_Path;
        private string m_UserName;
        private string m_Password;

        /// <summary>
        /// The two-argument form leaves both credential fields null, so UserName and Password
        /// return null for such domains.
        /// </summary>
        public Domain(string lPath, string lName)
        {
            m_Name = lName;
            m_Path = lPath;
            m_UserName = null;
            m_Password = null;
        }

        /// <summary>
        /// Arguments come path first, then name, though the fields are assigned name first.
        /// </summary>
        public Domain(string lPath, string lName, string lUserName, string lPassword)
        {
            m_Name = lName;
            m_Path = lPath;
            m_UserName = lUserName;
            m_Password = lPassword;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string Path
        {
            get
            {
                return m_Path;
            }
        }

        public string UserName
        {
            get
            {
                return m_UserName;
            }
        }

        public string Password
        {
            get
            {
                return m_Password;
            }
        }
    }
}
