/*
 * Stores and reads per-web-part filter settings through one generic settings SmartObject, and also
 * passes list execution and SmartObject lookup straight through to the server. LoadFilter and
 * SaveFilter fill the same key properties, so a value saved with a given web part ID, user
 * identity and shared flag is the one loaded back with those arguments. Broker errors raised by
 * either call are flattened into a plain Exception whose message lists each broker entry.
 */
using System;
using System.Security.Principal;
using System.Text;

using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.TaskList
{
    public class SmartObjectClient : BaseClientWrapper<SmartObjectClientServer>
    {
        /// <summary>
        /// Every load and save uses this section name, with the web part ID as the setting key.
        /// </summary>
        private const string K2GENERICSETTINGSSECTIONNAME = "TaskList";
        private const string K2GENERICSETTINGSMARTOBJECTNAME = "K2_Generic_Settings_Personal_Setting";

        /// <summary>
        /// Names of the settings SmartObject properties that both LoadFilter and SaveFilter fill.
        /// </summary>
        private const string _propSectionName = "SectionName";
        private const string _propGenericID = "GenericID";
        private const string _propName = "Name";
        private const string _propSettingKey = "SettingKey";
        private const string _propSettingValue = "SettingValue";

        protected override string NullServer
        {
            get { return "Workflow Client Server is null"; }
        }

        public SmartObjectClient(string serverName, uint serverPort)
            : base(serverName, serverPort)
        { }

        public SmartObjectClient(string serverName, int serverPort)
            : base(serverName, serverPort)
        { }

        public SmartObjectClient(string connectionString)
            : base(connectionString)
        { }

        /// <summary>
        /// Throws with the NullServer text when Svr is null, which is the case after Dispose.
        /// </summary>
        public SmartObjectList ExecuteList(SmartObject so)
        {
            if (Svr != null)
                return Svr.ExecuteList(so);
            throw new Exception(NullServer);
        }

        public SmartObject GetSmartObject(Guid guid)
        {
            if (Svr != null)
                return Svr.GetSmartObject(guid);
            throw new Exception(NullServer);
        }

        public string LoadFilter(string WebPartID, string userIdentity, bool isShared)
        {
            SmartObject soGet = Svr.GetSmartObject(K2GENERICSETTINGSMARTOBJECTNAME);
            soGet.MethodToExecute = "Load";
            soGet.Properties[_propName].Value = null;
            soGet.Properties[_propSectionName].Value = K2GENERICSETTINGSSECTIONNAME;
            // Shared settings use the literal GenericID Shared instead of a user. For example,
            // isShared true with WebPartID wp1 loads the row keyed TaskList, Shared, wp1, whatever
            // userIdentity holds.
            if (isShared)
            {
                soGet.Properties[_propGenericID].Value = "Shared";
            }
            else
            {
                soGet.Properties[_propGenericID].Value = userIdentity;
            }
            soGet.Properties[_propSettingKey].Value = WebPartID;

            string s_Value = string.Empty;

            try
            {
                // ExecuteScalar runs the Load method and returns one object, which is disposed
                // when the block ends after its value has been copied out.
                using (SmartObject soResult = Svr.ExecuteScalar(soGet))
                {
                    // A null result and an empty SettingValue both return an empty string, so
                    // callers cannot tell a missing setting from an empty one.
                    if (soResult == null || string.IsNullOrEmpty(soResult.Properties[_propSettingValue].Value))
                    {
                        //This is normal when the web part will load for the first time.
                        return string.Empty;
                    }
                    s_Value = soResult.Properties[_propSettingValue].Value;
                }
            }
            catch (SmartObjectException err)
            {
                // Each broker entry adds its service name, service GUID, severity, message and
                // inner message in that order; only this text reaches the new Exception, not the
                // original exception object.
                StringBuilder strBlder = new StringBuilder();
                foreach (SmartObjectExceptionData brokerData in err.BrokerData)
                {
                    string message = brokerData.Message;
                    string servicename = brokerData.ServiceName;
                    string serviceguid = brokerData.ServiceGuid;
                    string serverity = brokerData.Severity.ToString();
                    string innermessage = brokerData.InnerExceptionMessage;

                    strBlder.Append(" Service: " + servicename);
                    strBlder.Append(" Service Guid: " + serviceguid);
                    strBlder.Append(" Severity: " + serverity);
                    strBlder.Append(" Error Message: " + message);
                    strBlder.Append(" InnerException Message: " + innermessage);
                }

                throw new Exception(strBlder.ToString());
            }
            return s_Value;
        }

        /// <summary>
        /// Uses the same key properties as LoadFilter plus SettingValue, so a later LoadFilter with
        /// identical arguments returns this value.
        /// </summary>
        public void SaveFilter(string value, string WebPartID, string userIdentity, bool isShared)
        {
            using (SmartObject soSave = Svr.GetSmartObject(K2GENERICSETTINGSMARTOBJECTNAME))
            {
                soSave.MethodToExecute = "Save";
                soSave.Properties[_propName].Value = null;
                soSave.Properties[_propSectionName].Value = K2GENERICSETTINGSSECTIONNAME;
                if (isShared)
                {
                    soSave.Properties[_propGenericID].Value = "Shared";
                }
                else
                {
                    soSave.Properties[_propGenericID].Value = userIdentity;
                }
                soSave.Properties[_propSettingKey].Value = WebPartID;
                soSave.Properties[_propSettingValue].Value = value;

                try
                {
                    // The returned object is not read; only a thrown SmartObjectException is
                    // handled, and it is converted the same way as in LoadFilter.
                    Svr.ExecuteScalar(soSave);
                }
                catch (SmartObjectException ex)
                {
                    StringBuilder strBlder = new StringBuilder();
                    foreach (SmartObjectExceptionData brokerData in ex.BrokerData)
                    {
                        string message = brokerData.Message;
                        string servicename = brokerData.ServiceName;
                        string serviceguid = brokerData.ServiceGuid;
                        string serverity = brokerData.Severity.ToString();
                        string innermessage = brokerData.InnerExceptionMessage;

                        strBlder.Append(" Service: " + servicename);
                        strBlder.Append(" Service Guid: " + serviceguid);
                        strBlder.Append(" Severity: " + serverity);
                        strBlder.Append(" Error Message: " + message);
                        strBlder.Append(" InnerException Message: " + innermessage);
                    }

                    throw new Exception(strBlder.ToString());
                }
            }
        }

    }
}
