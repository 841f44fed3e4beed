using System;
using System.IO;
using System.Linq;
using System.Web;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class File
    {
        /// <summary>
        /// Loads the SmartObject the request names (_SOID) through its read method, with the
        /// request's other values on the properties of the same name, and sends the file its
        /// _ReturnProperty holds.
        /// </summary>
        private void ExecuteSO(HttpContext context)
        {
            var server = new SmartObjectClientServer();
            using (server.CreateConnection())
            {
                server.Connection.Open(GetConnectionString(false));
                SmartObject smartObject = server.GetSmartObject(new Guid(_SOID));
                smartObject.MethodToExecute = smartObject.Default.DefaultMethods.Cast<DefaultMethod>().First(m => m.Type == DefaultsMethodType.Read).Method.Name;
                foreach (SmartProperty property in smartObject.Properties)
                {
                    string value = _SOInputProperties[property.Name.ToUpper()];
                    if (value != null)
                    {
                        property.Value = value;
                    }
                }

                var file = (SmartFileProperty)server.ExecuteScalar(smartObject).Properties[_ReturnProperty];
                using (var stream = new MemoryStream(Convert.FromBase64String(file.Content)))
                {
                    FlushFileToClient(stream, file.FileName, context);
                }
            }
        }
    }
}
