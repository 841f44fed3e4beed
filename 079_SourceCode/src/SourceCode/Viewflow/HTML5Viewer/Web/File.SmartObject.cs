using System;
using System.IO;
using System.Linq;
using System.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Viewflow.HTML5Viewer.Web.Identity;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class File
    {
        /// <summary>
        /// Loads the SmartObject the request names through its read method, as the request user,
        /// with the request's values on the properties of the same name, and sends the file the
        /// return property holds.
        /// </summary>
        private void ExecuteSO(HttpContext context)
        {
            using (var smartObjectServer = new SmartObjectServer())
            {
                SmartObjectClientServer server = smartObjectServer.Server;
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
