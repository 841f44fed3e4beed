/*
 * Validates an XmlDocument and returns how many validation errors were reported. CheckXMLXSD first
 * replaces PageField.XML and PageField.XSD in the current directory with text taken from embedded
 * resources through FieldXML and FieldXSD. It then saves the document to a memory stream and reads
 * it to the end through a reader set to schema validation. XSDHandler receives each validation
 * event, appends its text to a shared StringBuilder, and increments the shared count that
 * CheckXMLXSD returns.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class XSDHelper : IDisposable
    {
        /// <summary>
        /// The count is cumulative because nothing resets it, so a second CheckXMLXSD on the same
        /// instance returns the total of both runs.
        /// </summary>
        private int MyErrorCount;
        StringBuilder MyErrorMessage = new StringBuilder();

        public XSDHelper()
        {
        }

        public int CheckXMLXSD(XmlDocument MyXml)
        {
            try
            {
                // Deleting first makes each call rewrite the file from the embedded resource
                // instead of keeping an older copy.
                if (File.Exists("PageField.XML"))
                {
                    File.Delete("PageField.XML");
                }
                if (!File.Exists("PageField.XML"))
                {
                    StreamWriter stwWriterXML = File.CreateText("PageField.XML");
                    stwWriterXML.Write(FieldXML());
                    stwWriterXML.Close();
                }

                if (File.Exists("PageField.XSD"))
                {
                    File.Delete("PageField.XSD");
                }
                if (!File.Exists("PageField.XSD"))
                {
                    StreamWriter stwWriterXSD = File.CreateText("PageField.XSD");
                    stwWriterXSD.Write(FieldXSD());
                    stwWriterXSD.Close();
                }

                Stream mystm = new MemoryStream();
                MyXml.Save(mystm);
                // Saving leaves the position at the end of the stream, so rewinding lets the
                // reader start from the first byte.
                mystm.Position = 0;

                XmlValidatingReader vreader = new XmlValidatingReader(new XmlTextReader(mystm));
                vreader.ValidationType = ValidationType.Schema;
                vreader.ValidationEventHandler += new ValidationEventHandler(XSDHandler);
                // The body is empty because Read itself drives validation, and looping until it
                // returns false walks the whole document so every error is raised.
                do
                {
                }
                while (vreader.Read());

                vreader.Close();
                // A new delegate for the same method equals the one added earlier, so this removes
                // that subscription.
                vreader.ValidationEventHandler -= new ValidationEventHandler(XSDHandler);

                return MyErrorCount;
            }
            catch
            {
                throw;
            }
        }

        public string FieldXSD()
        {
            // Looks up the resource by its full manifest name in the assembly that defines
            // PublishingServerEvent, reads the bytes in one call and decodes them as ASCII.
            Stream mystm = typeof(PublishingServerEvent).Assembly.GetManifestResourceStream("SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd");
            byte[] arrContent = new byte[mystm.Length];
            mystm.Read(arrContent, 0, (int)mystm.Length);
            mystm.Close();

            return Encoding.ASCII.GetString(arrContent);
        }
        public string FieldXML()
        {
            Stream mystm = typeof(PublishingServerEvent).Assembly.GetManifestResourceStream("SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xml");
            byte[] arrContent = new byte[mystm.Length];
            mystm.Read(arrContent, 0, (int)mystm.Length);
            mystm.Close();

            return Encoding.ASCII.GetString(arrContent);
        }

        private void XSDHandler(object sender, ValidationEventArgs ve)
        {
            // Each error is recorded as message[exception message] followed by CRLF.
            MyErrorMessage.Append(ve.Message);
            MyErrorMessage.Append("[");
            MyErrorMessage.Append(ve.Exception.Message);
            MyErrorMessage.Append("]\r\n");
            MyErrorCount++;
        }

        #region IDisposable Members
        private bool _isDisposed;

        /// <summary>
        /// Releases all resouces used by this object.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return at once, so Dispose(true) runs at most once through this method.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        ~XSDHelper()
        {
            Dispose(false);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases the accumulated error text on both the explicit and the finalizer path.
            MyErrorMessage = null;
        }

        /// <summary>
        /// Gets flag indicating if the resource has been disposed.
        /// </summary>
        /// <value>A flag indicating if the resource has been disposed.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
