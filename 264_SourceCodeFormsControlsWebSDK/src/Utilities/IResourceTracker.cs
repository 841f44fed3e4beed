/*
 * Contract with a parameterless Synchronize call and a bulk AddRange of strings.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	public interface IResourceTracker
	{
		void Synchronize();
		void AddRange(IEnumerable<string> enumerable);
	}
}
