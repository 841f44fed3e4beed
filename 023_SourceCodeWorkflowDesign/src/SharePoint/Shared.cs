using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;

namespace SourceCode.Workflow.Design.SharePoint
{
    public class Shared : IDisposable
    {
        private bool _isDisposed;

        public Shared()
        {
        }

        ~Shared()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Returns the named setting of the named plugin, or an empty string when the plugin is not
        /// registered or the setting value is null or empty; callers never receive null from the
        /// plugin branch.
        /// </summary>
        public static string GetPluginSettings(string PlugInName, string Setting)
        {
            var ReturnValue = String.Empty;
            var PlugIn = ConfigurationManager.Plugins[PlugInName];
            if (PlugIn != null)
            {
                ReturnValue = PlugIn.Settings[Setting].Value;
                if (String.IsNullOrEmpty(ReturnValue)) { ReturnValue = String.Empty; }
            }

            return ReturnValue;
        }

        /// <summary>
        /// Create process data field
        /// </summary>
        public static void CreateProcessDataField(Process process, string fieldName, string metaData)
        {
            // The field name is not checked, so a null name reaches the collection lookup
            // unvalidated.
            if (process == null)
                throw new ArgumentNullException("process");

            //test if the field already exists.
            if (process.DataFields.Contains(fieldName))
            {
                //exists then just update its values
                process.DataFields[fieldName].MetaData = metaData;
                return;
            }

            // New fields are always Memo typed; an existing field keeps its current type and only
            // its metadata is replaced.
            var datafield = new DataField(DataTypes.Memo)
                {
                    Name = fieldName,
                    MetaData = metaData
                };

            process.DataFields.Add(datafield);
        }

        /// <summary>
        /// Create activity data field
        /// </summary>
        public static void CreateActivityDataField(Activity activity, string fieldName, string metaData)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            //test if the field already exists.
            if (activity.DataFields.Contains(fieldName))
            {
                //exists then just update its values
                activity.DataFields[fieldName].MetaData = metaData;
                return;
            }

            var datafield = new DataField(DataTypes.Memo)
            {
                Name = fieldName,
                MetaData = metaData
            };

            activity.DataFields.Add(datafield);
        }

        /// <summary>
        /// Create SharePoint item container xml field
        /// </summary>
        public static void CreateProcessXmlField(Process process, string fieldName, string schema, string xml, bool setAsSystem)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            //test if the xml already exists.
            if (process.XmlFields.Contains(fieldName))
            {
                //exists then just update its values
                process.XmlFields[fieldName].Value = xml;
                return;
            }

            // The field is added before the category and value are set, so those assignments apply
            // to the instance already held by the collection.
            var xmlfield = new XmlField(fieldName, schema);
            process.XmlFields.Add(xmlfield);

            if (setAsSystem)
                xmlfield.Category = "System";

            xmlfield.Value = xml;

        }

        /// <summary>
        /// Create process data field
        /// </summary>
        public static void CreateProcessDataField(Process process, string fieldName, string value, bool setAsSystem)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            //test if the field already exists.
            if (process.DataFields.Contains(fieldName))
            {
                //exists then just update its values
                process.DataFields[fieldName].Value = value;
                return;
            }

            // The value is assigned again after Add, so the field holds it once it is in the
            // collection.
            var datafield = new DataField(fieldName, value);

            process.DataFields.Add(datafield);

            datafield.Value = value;
        }

        /// <summary>
        /// Throws if the activity is null; the field must already exist, since nothing is created
        /// here.
        /// </summary>
        public static void SetActivityDataFieldMetaData(Activity CurrentActivity, string Field, string MetaData)
        {
            CurrentActivity.DataFields[Field].MetaData = MetaData;
        }

        /// <summary>
        /// Reads a text resource from the assembly that called this method, not from this one, so
        /// the resource name must be the caller's full manifest name.
        /// </summary>
        public static string GetResourceString(string ResourceName)
        {
            using (Stream S = Assembly.GetCallingAssembly().GetManifestResourceStream(ResourceName))
                try
                {
                    using (StreamReader sr = new StreamReader(S))
                        return sr.ReadToEnd();
                }
                catch (Exception _Exp)
                {
                    // A missing resource yields a null stream and fails inside the reader, and
                    // that failure is rewrapped here with the attempted name.
                    throw new Exception("Error retrieving from Resources. Tried '" + ResourceName + "'\r\n" + _Exp.ToString());
                }
        }

        /// <summary>
        /// Encodes url prior to publishin into process template.
        /// This is being performed in order to handle the '&' sybmbol being replaced with '&amp;'
        /// when the template is deployed to the server.
        /// </summary>
        /// <returns>The encoded url if there is any to encode</returns>
        public static K2Field EncodeURL(K2Field field)
        {
            if (field.DesignTimeValue.Contains("&"))
            {
                K2Field f = new K2Field();
                foreach (K2FieldPart part in field.Parts)
                {
                    if (part.DesignTimeValue.Contains("&") && part is ValueTypePart)
                    {
                        f.Parts.Add(new ValueTypePart(HttpUtility.UrlEncode(part.DesignTimeValue)));
                    }
                    else
                    {
                        f.Parts.Add(part);
                    }
                }
                return f;
            }
            else
            {
                return field;
            }
        }

        /// <summary>
        /// Wraps everything between "&lt;Value&gt;" and "&lt;/Value&gt;" parts in one decorator
        /// that makes it XML-safe and culture-invariant; the tag parts themselves are kept. For
        /// parts A, &lt;Value&gt;, B, C, &lt;/Value&gt; the result is A, &lt;Value&gt;,
        /// decorator(B, C), &lt;/Value&gt;.
        /// </summary>
        public static List<K2FieldPart> GetDecoratedMetaDataParts(K2Field metaDataDetail)
        {
            List<K2FieldPart> result = new List<K2FieldPart>();

            bool isValueType = false;
            K2Field valueDetail = new K2Field();

            using (K2Field clone = metaDataDetail.Clone<K2Field>())
            {
                foreach (K2FieldPart part in clone.Parts)
                {
                    // Inside a value block the parts go into the pending group rather than the
                    // result.
                    if (isValueType && !part.DesignTimeValue.Equals("</Value>"))
                    {
                        valueDetail.Parts.Add(part.Clone<K2FieldPart>());
                        continue;
                    }
                    if (part.DesignTimeValue.Equals("<Value>"))
                    {
                        isValueType = true;
                    }
                    else if (part.DesignTimeValue.Equals("</Value>"))
                    {
                        result.Add(new DecoratorPart(valueDetail, DecoratorPartOptions.InvariantCulture | DecoratorPartOptions.XMLSafe));
                        isValueType = false;
                        // Starts a new group so the next block does not pick up parts already
                        // emitted.
                        valueDetail = new K2Field();
                    }
                    result.Add(part.Clone<K2FieldPart>());
                }
            }
            // A "<Value>" without a closing tag leaves its trailing parts out of the result.
            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizing the <see cref="Shared"/> instance. <see cref="Dispose()"/> should be called 
        /// explicitly, but in the event that a consumer forgets
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the resources consumed by the <see cref="Shared"/> instance
        /// </summary>
        /// <param name="disposing">Indicates if the <see cref="Dispose()"/> was called explicitly or implicitly from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets a value indicating if this <see cref="Shared"/> instance is diposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion


    }
}
