/*
 * Supplies a display name found through SR.GetString, with the constructor's string as the key. If
 * the lookup returns null, a debug assertion fires and the key itself is shown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SourceCode.VisualStudio
{

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited=false, AllowMultiple=false)]
	sealed internal class LocDisplayNameAttribute : DisplayNameAttribute
	{
		private string name;

		public LocDisplayNameAttribute(string name)
		{
			this.name = name;
		}

		public override string DisplayName
		{
			get
			{
				string result = SR.GetString(this.name);

				if (result == null) {
					Debug.Assert(false, "String resource '" + this.name + "' is missing");
					result = this.name;
				}

				return result;
			}
		}
	}
}
