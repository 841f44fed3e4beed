/*
 * Answers an AJAX form post with a JSON description of one SmartObject: its name and GUID, and for
 * each property its name, type and, where the property names a service object, that object's GUID.
 * The SmartObject is picked by the AssociationSO form field, and the client connection is disposed
 * once the reply is written.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid
{
    [ClientAjaxHandler("ObjectTypeHandler1.sdk")]  
    class ObjectTypeHandler : IHttpHandler
    {

        #region IHttpHandler Members

        public bool IsReusable
        {
            get
            {
                // The handler keeps no instance fields, so one instance can serve successive
                // requests.
                return true;
            }
        }   

        public void ProcessRequest(HttpContext context)
        {
            var values = context.Request.Form;

            var selectedSoGuidAsso = values["AssociationSO"];                  // Association Service Object GUID = Method Parameter
            var selectedSoGuidAssoMethod = values["AssociationMethod"];       // Association ServiceObject List Method GUID
            var SoGuidd = values["ObjectTypeSO"];

            // The ObjectTypeSO value is overwritten, so the GUID always comes from AssociationSO.
            // When that field is missing or empty, nothing is written and the response body stays
            // empty.
            SoGuidd = selectedSoGuidAsso;
            
            if (!String.IsNullOrEmpty(SoGuidd))
            {
                SmartObjectClientServer cli = ConnectionClass.GetSmartObjectClient();
                using (cli.Connection)
                {
                    // A value that is not a valid GUID makes the Guid constructor throw a
                    // FormatException, which is not caught in this method.
                    Guid soGuidd = new Guid(SoGuidd);
                    SmartObject o = cli.GetSmartObject(soGuidd);
                    List<ServiceObjectProperty> SoProps = new List<ServiceObjectProperty>(); 
                    // Produces one entry per SmartObject property, in the order of o.Properties.
                    for (int j=0; j<o.Properties.Count; j++)
                    {
                        string tempServiceObjectName = o.Properties[j].ServiceObjectName;
                        Guid? tempSoGuid = null;
                        if (!String.IsNullOrEmpty(tempServiceObjectName))
                        {
                            // A failed lookup by name is swallowed and leaves SOGuidd null, so one
                            // unresolved reference does not stop the rest of the list.
                            try
                            {
                                SmartObject tempSo = cli.GetSmartObject(o.Properties[j].ServiceObjectName);
                                tempSoGuid = tempSo.Guid;
                            }
                            catch { }
                        }
                        SoProps.Add(new ServiceObjectProperty() { Name = o.Properties[j].Name, SOGuidd = tempSoGuid , Type = o.Properties[j].Type.ToString()});
                    }
                    ServiceObjectInfo soInfo = new ServiceObjectInfo() { ObjectTypeName = o.ServiceObjectName, ObjectTypeSOGuid = o.Guid, ObjectTypeProperties = SoProps };
                    
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The written JSON has the form
                    // {"ObjectTypeSOGuid":"…","ObjectTypeName":"…","ObjectTypeProperties":[{"Name":"…","SOGuidd":null,"Type":"…"}]}.
                    context.Response.Write(serializer.Serialize(soInfo));
                }
            }
        }
        #endregion

        /// <summary>
        /// Gives the JSON reply its shape; these property names are the keys the client receives.
        /// </summary>
        internal class ServiceObjectInfo   // BLock for serialization
        {
            public Guid ObjectTypeSOGuid { get; set; }
            public string ObjectTypeName { get; set; }
            public List<ServiceObjectProperty> ObjectTypeProperties { get; set; }
            
        }

        internal class ServiceObjectProperty
        {
            public string Name { get; set; }
            public Guid? SOGuidd { get; set; }
            public string Type { get; set; }
        }

        }
}
