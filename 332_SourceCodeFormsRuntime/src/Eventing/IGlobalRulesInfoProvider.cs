/*
 * Declares lookups that resolve a form or a view from its Guid.
 */
using System;

namespace SourceCode.Forms.Runtime.Eventing
{
	internal interface IGlobalRulesInfoProvider
	{
		Form GetForm(Guid guid);
		View GetView(Guid guid);
		View GetView(Guid guid, Boolean ignoreExecuteRights);
	}
}
