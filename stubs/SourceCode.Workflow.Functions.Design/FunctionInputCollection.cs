// Stand-in for the function input list of SourceCode.Workflow.Functions.Design, which no part holds:
// the inputs of a function field part, in the order the function takes them.
using SourceCode.Framework;

namespace SourceCode.Workflow.Functions.Design
{
	public class FunctionInputCollection : PersistableObjectList<FunctionInput>
	{
		public FunctionInputCollection(PersistableContainerObject container)
			: base(container)
		{
		}
	}
}
