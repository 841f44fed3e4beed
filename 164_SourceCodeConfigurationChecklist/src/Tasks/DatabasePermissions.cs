/*
 * Checks that the product's configured database connection has a named server permission and
 * reports pass or fail. Repair does nothing but validate again.
 */
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class DatabasePermissions : Task
	{
		protected Resolver _username;
		protected string _permission;

		protected override void OnValidate()
		{
			// The DatabaseFunctions instance is not kept. The test itself is the static
			// TestServerPermissions call, using the connection string of the data structure
			// selected by DataStructureType.
			new DatabaseFunctions(Instances.SC_Product.SqlTimeout);
			if (DatabaseFunctions.TestServerPermissions(Instances.SC_Product.DataModel.DataStructures[Instances.SC_Product.DataStructureType].ConnectionString, _permission))
				new MyResult(this, true);
			else
				new MyResult(this, false);
		}

		protected override void OnRepair()
		{
			Validate();
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			_username = new Resolver(element.SelectSingleNode("@username") as XmlAttribute);

			XmlAttribute def = element.SelectSingleNode("@permission") as XmlAttribute;
			// Without a permission attribute, _permission stays null and is passed to the test
			// that way.
			if (def != null)
				_permission = def.Value;
		}

		private class MyResult : Result
		{
			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				DatabasePermissions task = (DatabasePermissions)Parent;

				if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					// {0} is the username resolver and {1} the permission name.
					view.CreateText(string.Format(TaskResources.DatabasePermissions_Pass, task._username, task._permission));
				}
				else
				{
					if (IsWarning)
						view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
					else
						view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
					view.CreateText(string.Format(TaskResources.DatabasePermissions_Fail, task._username, task._permission));
				}
			}
		}
	}
}
