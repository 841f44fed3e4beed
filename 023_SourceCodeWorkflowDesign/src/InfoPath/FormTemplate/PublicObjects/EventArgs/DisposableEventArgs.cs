/*
 * Empty event-argument class with only a parameterless constructor.
 */
using System;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.PublicObjects.EventArgs
{
	internal class DisposableEventArgs
	{
		public DisposableEventArgs()
		{
		}
	}
}
