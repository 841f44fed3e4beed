/*
 * Renders one of five configuration controls, picked by the posted type field, into HTML and
 * writes that markup as the response to an ajax request. An unrecognised or missing type produces
 * an empty response.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.ReportHeader
{
   using System.IO;
   using System.Web;
   using System.Web.UI;
   using System.Web.UI.WebControls;
   using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
   using SourceCode.Forms.Controls.Web.SDK.Attributes;
   using SourceCode.Forms.Controls.Web.SDK;

    [ClientAjaxHandler("ReportHeaderHandler.sdk")]
       internal class ReportHeaderHandler : IHttpHandler
       {
      

       /// <summary>
       /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
       /// </summary>
       /// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
       public bool IsReusable
       {
           get
           {
               // Returning true works because the handler has no fields, and every request builds
               // its own writers and control.
               return true;
           }
       }

       /// <summary>
       /// Processes the request.
       /// </summary>
       /// <param name="context">The context.</param>
       public void ProcessRequest(HttpContext context)
       {
        
           
           string controlType = context.Request.Form["type"];
           var writer = new StringWriter();
           // Markup is rendered into an in-memory StringWriter through the HtmlTextWriter and then
           // written to the response in one piece.
           var html = new HtmlTextWriter(writer);
           switch (controlType)
           {
               // The cases differ only in which control is created, and each type string must
               // match the value the client posts.
               case "workflowconfig":
                   new ProcessesComplexConfig().RenderControl(html);
                   // Response.Write receives the StringWriter object, whose text is the rendered
                   // markup.
                   context.Response.Write(writer);
                   html.Close();
                   writer.Close();
                   return;
               case "statusconfig":
                   new StatusControlProperty().RenderControl(html);
                   context.Response.Write(writer);
                   html.Close();
                   writer.Close();
                   return;
               case "activityconfig":
                   new WorkflowActivityComplexConfig().RenderControl(html);
                   context.Response.Write(writer);
                   html.Close();
                   writer.Close();
                   return;
               case "usersconfig":
                   new UsersComplexConfig().RenderControl(html);
                   context.Response.Write(writer);
                   html.Close();
                   writer.Close();
                   return;
               case "daterangeconfig":
                   new DateRangeConfig().RenderControl(html);
                   context.Response.Write(writer);
                   html.Close();
                   writer.Close();
                   return;
               // Other type values produce no output, so the client receives an empty body.
               default:
                   return;
           }
  
       }
   }
}
