/*
 * Shows fixed information text about Exchange dependencies. Validation always produces an
 * information result with no repair, and repair only validates again.
 */
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
	class ExchangeDependencies : Task
	{
		protected override void OnValidate()
		{
			new MyResult(this, false);
		}

		protected override void OnRepair()
		{
			Validate();
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
		}

		private class MyResult : Result
		{
			public MyResult(Task parent, bool success)
				 : base(parent, true)
			{
				IsInformation = true;
				IsWarning = false;
				CanRepair = false;
				CanRepairAll = false;
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Information).ForeColor = System.Drawing.Color.Blue;
				view.CreateText(TaskResources.Exchange_Dependencies_Info);
			}
		}
	}
}
