/*
 * Checks whether an activity's events contain a user task event and returns through index the
 * zero-based position of the first one, or the event count when there is none.
 */
using System.Collections;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
	public static class Extensions
	{
		public static bool HasUserTaskEvent(this Activity defaultActivity, out int index)
		{
			index = 0;
			foreach (var @event in (ICollection)defaultActivity.Events)
			{
				if (@event is UserTaskEvent)
				{
					return true;
				}

				index++;
			}

			return false;
		}
	}
}
