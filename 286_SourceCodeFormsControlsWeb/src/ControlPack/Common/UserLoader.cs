using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using System;
using System.Xml;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    /// <summary>
    /// This class will be used to get the user(s) details from user FQN
    /// </summary>
    public class UserLoader
    {
        private static string _umUserSMOID = "c4b7ee28-59b4-4ce1-9038-eee9e670f727";
        private static string _getUsersByFQNMethodName = "Get_Users_By_FQN";

        /// <summary>
        /// Constructor
        /// </summary>
        public UserLoader()
        {
        }

        /// <summary>
        /// Loads user details by his/her name
        /// </summary>
        /// <param name="request">UserLoadRequest</param>
        /// <returns>UserLoadResponse</returns>
        public UserLoadResponse LoadUsersDetails(UserLoadRequest request)
        {
            UserLoadResponse result = new UserLoadResponse();
            result.Result = false;
            // These defaults are what the caller sees only if an exception is thrown before the
            // success assignment below. The catch block then replaces the message with the error
            // text.
            result.ResultMessage = Resources.NoResultsFound;
             
            try
            {
                Guid UMUserGuid = Guid.Parse(_umUserSMOID);
                var con = ConnectionClass.GetSmartObjectClient();
                SourceCode.SmartObjects.Client.SmartObject SMOObject = con.GetSmartObject(UMUserGuid);
                SourceCode.SmartObjects.Client.SmartListMethod SMOMethod = SMOObject.ListMethods[_getUsersByFQNMethodName];
                // The method to execute must be named on the object as well as looked up, because
                // ExecuteList runs whichever method is set here.
                SMOObject.MethodToExecute = _getUsersByFQNMethodName;

                string param = BuildXMLDocument(request);
                // All names travel as one XML string in a single input property, so one call
                // covers the whole request. For example, {"a","b"} becomes
                // <UserFQNs><UserFQN>a</UserFQN><UserFQN>b</UserFQN></UserFQNs>.
                SMOMethod.InputProperties["UserNames"].Value = param;

                using (SourceCode.SmartObjects.Client.SmartObjectList output = con.ExecuteList(SMOObject))
                {
                    //Though we are expecting only one SMO as part of response, always loop incase if WF/SO returns multiple instances
                    foreach (SourceCode.SmartObjects.Client.SmartObject SMO in output.SmartObjectsList)
                    {
                        UserDetails user = new UserDetails
                        {
                            FQDN = SMO.Properties["FQN"].Value,
                            Name = SMO.Properties["Name"].Value,
                            DisplayName = SMO.Properties["DisplayName"].Value,
                            Email = SMO.Properties["Email"].Value,
                        };

                        // A user counts as found only when the returned Name is non-empty. FQN,
                        // DisplayName and Email do not affect this flag.
                        user.Result = !string.IsNullOrEmpty(user.Name) ? true : false;
                        if (!user.Result)
                        {
                            user.ResultMessage = Resources.UserNotFound;
                        }

                        user.AvatarUrls = GetAvatarUrls(user);
                        result.UserDetails.Add(user);
                    }
                }

                // Success is set once the list call returns without throwing, even if it yields no
                // rows. In that case UserDetails stays empty while Result is true.
                result.Result = true;
                result.ResultMessage = Resources.Success;
            }
            catch (Exception ex)
            {
                // Any failure ends up here, so callers get a false Result rather than an
                // exception. This covers a bad GUID, a missing method or property name, a
                // connection error, or null Names.
                result.Result = false;
                result.ResultMessage = ExceptionHandler.BuildErrorException(ex).Message;
            }

            return result;
        }

        /// <summary>
        /// Retrieve user avatar URLs; currently returns an empty list
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<string> GetAvatarUrls(UserDetails details)
        {
            return new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Build XML document that will be sent to the SmartObject method
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        private string BuildXMLDocument(UserLoadRequest req)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // An empty Names array still produces a valid root element, <UserFQNs />.
            XmlElement element1 = xmlDoc.CreateElement("UserFQNs");

            //Loop here to append every user
            foreach (string getUserFQN in req.Names)
            {
                XmlElement element2 = xmlDoc.CreateElement("UserFQN");
                // InnerText escapes markup characters, so a name containing '<' or '&' cannot
                // break the document.
                element2.InnerText = getUserFQN;

                element1.AppendChild(element2); //UserFQN
            }

            xmlDoc.AppendChild(element1); //UserFQNs

            return xmlDoc.OuterXml;
        }
    }

    /// <summary>
    /// Request for the UserLoader
    /// </summary>
    public class UserLoadRequest
    {
        public string[] Names { get; set; }
        public string AvatarSize { get; set; }
        public string Locale { get; set; }
    }

    /// <summary>
    /// Response from the UserLoader
    /// </summary>
    public class UserLoadResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserLoadResponse()
        {
            // The list is created here so that callers can add to it and read it without checking
            // for null.
            UserDetails = new System.Collections.Generic.List<UserDetails>();
        }

        public bool Result { get; set; }

        public string ResultMessage { get; set; }

        public System.Collections.Generic.List<UserDetails> UserDetails { get; set; }
    }
}
