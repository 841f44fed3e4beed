using System;

namespace SourceCode.Hosting.Client
{
	/// <summary>
	/// The number of SmartObjects, workflows and forms counted against the licenses, as the
	/// license management server returns it.
	/// </summary>
	[Serializable]
	public class LicensedObjects
	{
		public LicensedObjects(int smartObjects, int workflows, int forms)
		{
			SmartObjects = smartObjects;
			Workflows = workflows;
			Forms = forms;
		}

		public int SmartObjects { get; private set; }
		public int Workflows { get; private set; }
		public int Forms { get; private set; }
	}
}
