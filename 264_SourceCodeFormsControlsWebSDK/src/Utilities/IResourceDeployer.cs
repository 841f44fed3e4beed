/*
 * Contract taking an install path, resource items and a type, and returning a sequence of strings.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	public interface IResourceDeployer
	{
		IEnumerable<string> Deploy(string installPath, IEnumerable<ResourceItem> resourceItems, Type type);
	}
}
