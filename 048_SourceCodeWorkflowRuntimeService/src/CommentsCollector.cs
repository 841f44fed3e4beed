/*
 * Kept only as a compile-time marker: the Obsolete attribute with error set to true makes any use
 * of this empty subclass a build error.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Workflow.Client;
using Common = SourceCode.Workflow.RuntimeServices.Functions.Common;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    [Obsolete("This class is obsolete. Use method SourceCode.Workflow.Common.CommentsCollector instead.", true)]
    public class CommentsCollector : SourceCode.Workflow.Common.CommentsCollector
    {

    }

}
