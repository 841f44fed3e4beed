/*
 * Help service that adds no behaviour of its own; all of it comes from HelpServiceBase.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.MelneLin.Environment.Services
{
	public class K2HelpService : HelpServiceBase
	{
		public K2HelpService() : base()
		{
		}
    }
}
