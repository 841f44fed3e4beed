/*
 * Internal contract with an Update method and a Validate method returning bool.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    internal interface IInitialValue
	{
		void Update();
		bool Validate();
	}
}
