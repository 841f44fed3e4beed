/*
 * Serves an AJAX endpoint that reads and writes the current user's forms settings as XML and
 * reports the current culture's first day of the week. ProcessRequest takes an action and its
 * arguments from the form body on POST or from the query string otherwise. It dispatches to
 * helpers that go through a FormsManager and writes the result as text/xml. The connection is
 * created lazily on first use and released in the finally block, so requests that never touch
 * settings open none. Errors become the XML from ExceptionHandler.BuildError instead of
 * propagating.
 */
using System;
using System.Web;
using System.Xml;
using System.Text;
using System.Web.SessionState;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;
using System.Globalization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    [ClientAjaxHandler("SettingsUtil.handler")]
    internal class SettingsUtilHandler : IHttpHandler
    {
        private BaseAPIConnection _connection;
        private FormsManager _formsManager;

        /// <summary>
        /// First access takes a FormsManager from ConnectionClass and keeps its connection for the
        /// rest of the request; later accesses reuse that connection.
        /// </summary>
        private BaseAPIConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _formsManager = ConnectionClass.GetFormsManager();
                    _connection = _formsManager.Connection;
                }

                return _connection;
            }
        }

        private FormsManager FormsManager
        {
            get
            {
                // Each access builds a new FormsManager on the shared connection and replaces the
                // field, so each User.Settings read in the helpers comes from its own manager.
                _formsManager = new FormsManager();
                _formsManager.Connection = this.Connection;
                return _formsManager;
            }
        }

        public bool IsReusable
        {
            // Not reusable, as per-request connection state is held in fields.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Get the data
            string result = String.Empty;
            string action = String.Empty;

            try
            {
                // Collect the needed data
                if (context.Request.HttpMethod == "POST")
                {
                    // A missing action becomes an empty string, which matches no case and leaves
                    // the response body empty.
                    action = context.Request.Form["action"] != null ? context.Request.Form["action"] : "";
                }
                else
                {
                    action = context.Request.QueryString["action"] != null ? context.Request.QueryString["action"] : "";
                }

                switch (action)
                {
                    case "setting":
                        {
                            string name = null;
                            string value = null;
                            string defaultValue = null;
                            // Arguments come from the same source as the action; absent ones stay
                            // null, and that decides the branch taken below.
                            if (context.Request.HttpMethod == "POST")
                            {
                                name = context.Request.Form["name"] != null ? context.Request.Form["name"] : null;
                                value = context.Request.Form["value"] != null ? context.Request.Form["value"] : null;
                                defaultValue = context.Request.Form["default"] != null ? context.Request.Form["default"] : null;

                            }
                            else
                            {
                                name = context.Request.QueryString["name"] != null ? context.Request.QueryString["name"] : null;
                                value = context.Request.QueryString["value"] != null ? context.Request.QueryString["value"] : null;
                                defaultValue = context.Request.QueryString["default"] != null ? context.Request.QueryString["default"] : null;
                            }

                            // A value takes priority over the other arguments. name=a&value=1 sets
                            // and echoes a; name=a&default=1 reads a and falls back to 1; name
                            // alone reads a; no name lists every setting. The final else pairs
                            // with the name check, because the inner if already has its else.
                            if (value != null)
                                result = SetFormsSetting(name, value);
                            else if (name != null)
                                if (defaultValue != null)
                                    result = GetFormsSetting(name, defaultValue);
                                else
                                    result = GetFormsSetting(name);
                            else
                                result = GetAllFormsSettings();
                        }
                        break;
                    case "firstdayofweek":
                        {
                            // The DayOfWeek is sent as its number, Sunday being 0 and Monday 1,
                            // taken from the culture of the thread serving the request.
                            result = ((int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek).ToString();
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // BuildError logs the exception and returns an XML error document, so the client
                // still receives XML.
                result = ExceptionHandler.BuildError(exception, null);
            }
            finally
            {
                // Only a connection that was actually opened is cleaned up, and clearing the field
                // keeps it from being used again afterward.
                if (_connection != null)
                {
                    ConnectionClass.Cleanup(_connection);
                    _connection = null;
                }

                // Create the response
                context.Response.ContentType = "text/xml";
                context.Response.SetNoCaching();
                context.Response.Write(result);
            }
        }

        /// <summary>
        /// Output is an XML fragment with no declaration, such as &lt;settings
        /// count="2"&gt;&lt;setting
        /// name="a"&gt;&lt;![CDATA[1]]&gt;&lt;/setting&gt;...&lt;/settings&gt;. Values go in CDATA,
        /// and Entitize makes the writer escape newline characters it would otherwise normalize.
        /// </summary>
        private string GetAllFormsSettings()
        {
            StringBuilder result = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                SettingCollection settingCollection = FormsManager.User.Settings;
                writer.WriteStartElement("settings");
                writer.WriteAttributeString("count", settingCollection.Count.ToString());
                for (int i = 0; i < settingCollection.Count; i++)
                {
                    writer.WriteStartElement("setting");
                    writer.WriteAttributeString("name", settingCollection[i].Name);
                    writer.WriteCData(settingCollection[i].Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            return result.ToString();
        }

        private string GetFormsSetting(string name)
        {
            StringBuilder result = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                SettingCollection settingCollection = FormsManager.User.Settings;
                // A setting with no value yields an empty <settings count="0"/> element instead of
                // a <setting> element, so the client can tell a missing setting from a present
                // one.
                if (settingCollection[name].Value != null)
                {
                    writer.WriteStartElement("setting");
                    writer.WriteAttributeString("name", settingCollection[name].Name);
                    writer.WriteCData(settingCollection[name].Value);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement("settings");
                    writer.WriteAttributeString("count", "0");
                    writer.WriteEndElement();                    
                }
            }

            return result.ToString();
        }

        private string GetFormsSetting(string name, string defaultValue)
        {
            StringBuilder result = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                SettingCollection settingCollection = FormsManager.User.Settings;
                // A missing value is filled with defaultValue on the setting before writing, so
                // the response always carries a <setting> element.
                if (settingCollection[name].Value == null)
                {
                    settingCollection[name].Value = defaultValue;
                }
                writer.WriteStartElement("setting");
                writer.WriteAttributeString("name", settingCollection[name].Name);
                writer.WriteCData(settingCollection[name].Value);
                writer.WriteEndElement();
            }

            return result.ToString();
        }

        private string SetFormsSetting(string name, string value)
        {
            // The write uses one FormsManager and the read-back in GetFormsSetting uses another on
            // the same connection, so the response reports the value as read after the set.
            FormsManager.User.Settings[name].Value = value;
            return GetFormsSetting(name);
        }
    }
}
