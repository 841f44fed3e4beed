/*
 * Describe input whose Configuration is an empty ExecuteInputModelCollection created once in the
 * constructor.
 */
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

public class DescribeInputModel : IDescribeInputModel
{
    public IExecuteInputModelCollection Configuration { get; }

    public DescribeInputModel()
    {
        Configuration = new ExecuteInputModelCollection(); 
    }
}
