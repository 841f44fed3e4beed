using System.Web.Http;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Wrappers;

namespace SourceCode.Web.Api.Workflow.Controllers
{
  [RoutePrefix(WorklistController.RouteV1)]
  public partial class WorklistController
  {
  }
}
