/*
 * Reads and adds comments on the process instance behind a worklist item, which is addressed by
 * its serial number in the route. Both actions call the workflow connection and translate client
 * comment objects into API models through the translator service. A ClientException is logged and
 * turned into a 403 whose reason phrase is the exception message. Other exceptions are not caught
 * here.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Elmah;
using SourceCode.Client;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;
using SourceCode.Workflow.Client;
using Comment = SourceCode.Services.WebApi.Models.Comment;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    [K2WebApiAuthenticationFilter]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class CommentController : ApiController
    {
        private readonly ITranslatorService _translatorService;
        private readonly Lazy<Connection> _connection;

        public CommentController(
            ITranslatorService translatorService,
            Lazy<Connection> connection)
        {
            _translatorService = translatorService;
            _connection = connection;
        }

        [Route(ApiConstants.ApiConst + "worklistitem/{serialNumber}/comments")]
        [Route(ApiConstants.FedConst + "worklistitem/{serialNumber}/comments")]
        [HttpGet]
        public IEnumerable<Comment> GetComments(SerialNumber serialNumber)
        {
            // A serial number that failed binding or validation is answered with 404, not 400.
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            try
            {
                // Comments are read per process instance, so every worklist item of that instance
                // gets the same list.
                var comments = _connection.Value.GetComments(serialNumber.ProcessInstanceId);

                return _translatorService.Translate<IEnumerable<IComment>, IEnumerable<Comment>>(comments);
            }
            catch (ClientException ex)
            {
                // Logged through ELMAH before the response is replaced, so the original exception
                // stays on record.
                ErrorSignal.FromCurrentContext().Raise(ex);
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.Forbidden) { ReasonPhrase = ex.Message });
            }
            
        }

        [Route(ApiConstants.ApiConst + "worklistitem/{serialNumber}/comments")]
        [Route(ApiConstants.FedConst + "worklistitem/{serialNumber}/comments")]
        [HttpPost]
        public HttpResponseMessage PostComment(SerialNumber serialNumber, Comment comment)
        {
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            try
            {
                // The comment is attached using both the process and the activity instance id, and
                // only the message text from the posted body is used.
                var newComment = _connection.Value.AddComment(serialNumber.ProcessInstanceId, serialNumber.ActivityInstanceId, comment.Message);
                var createdComment = _translatorService.Translate<IComment, Comment>(newComment);
                
                // Answers 201 Created with the translated comment as the body.
                return Request.CreateResponse(HttpStatusCode.Created, createdComment);
            }
            catch (ClientException ex)
            {
                ErrorSignal.FromCurrentContext().Raise(ex);
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden) {ReasonPhrase = ex.Message});
            }
        }
    }
}
