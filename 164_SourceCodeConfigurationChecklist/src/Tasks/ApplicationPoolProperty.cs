/*
 * Checks that one named setting of an IIS application pool holds an expected value, and repairs it
 * by writing that value and validating again. OnLoad reads the pool, site, setting name and
 * expected value, and checks once whether the site and pool exist. OnValidate relies on those
 * stored flags rather than checking again, so a pool created later is still reported missing until
 * the task is loaded again. MyResult.GenerateView turns the stored flags, the value and any error
 * into a pass, a repairable warning or a failure.
 */
#region using

using System;
using System.Drawing;
using System.Text;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Web;
#endregion

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class ApplicationPoolProperty : Model.Task
	{
		#region Private Members

		/// <summary>
		/// The error encountered while validating or repairing
		/// </summary>
		protected string _errorMessage = null;
		/// <summary>
		/// Pool name, site name, setting name and expected value come from the XML in OnLoad;
		/// _propertyValue holds the value last read in OnValidate.
		/// </summary>
		protected string _appPool = null;
		protected string _site = null;
		protected string _property = null;
		protected string _propertyValue = null;
		protected string _expectedPropertyValue = null;
		protected bool _siteNameExists;
		protected bool _appPoolExists;


		#endregion

		#region Overrides of Model.Task


		/// <summary>
		/// This method deals with repairs
		/// </summary>
		protected override void OnRepair()
		{
			SC_Trace.WriteIndent("Start ApplicationPool {0} Repair", _property);
			try
			{
				SC_Trace.Write("Try to set property {0} to {1} for appPool '{2}'", _property, _expectedPropertyValue, _appPool);
				// Writes the expected value without checking the existence flags; if the write
				// throws, the exception is only logged.
				AppPool.SetAppPoolSetting(_appPool, _property, _expectedPropertyValue);
			}
			catch (Exception e)
			{
				SC_Trace.Write("Error occurred trying to set property {0} to {1} for appPool '{2}'", _property, _expectedPropertyValue, _appPool);
				SC_Trace.Write("Exception Message: {0}", e.Message);
			}
			finally
			{
				// Always revalidates, so the view shows the setting's state after the attempt
				// whether or not the write succeeded.
				Validate();
			}
			SC_Trace.WriteUnindent("End ApplicationPool {0} Repair", _property);
		}

		/// <summary>
		/// Quickly determine if the task is a success,
		/// and if not, show information to the user and offer them the option to repair.
		/// </summary>
		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start ApplicationPool {0} Validate", _property);

			_errorMessage = String.Empty;
			// The site is checked before the pool, so a missing site is reported even when the
			// pool is also missing.
			if (!_siteNameExists)
			{
				SC_Trace.Write("{0} site not detected.", _site);
				new MyResult(this, false);
			}
			else if (!_appPoolExists)
			{
				SC_Trace.Write("{0} appPool not detected.", _appPool);
				new MyResult(this, false);
			}
			else
			{
				//appPool exists...
				try
				{
					SC_Trace.Write("appPool exists: {0}", _appPool);
					// The value is read as text through ToString; a null value throws here and is
					// reported through _errorMessage like any other read error.
					_propertyValue = AppPool.GetAppPoolSettingValue(_appPool, _property).ToString();
				}
				catch (Exception e)
				{
					SC_Trace.Write("Error occurred trying to see if appPool '{0}' exists", _appPool);
					SC_Trace.Write("Exception Message: {0}", e.Message);
					_errorMessage = e.Message;
					new MyResult(this, false);
					return;
				}

				// The comparison is on text, so the expected attribute must be written in the form
				// the setting's ToString produces; for example, if the setting comes back as a
				// bool, ToString gives "True" or "False".
				if (_propertyValue.EqualsIgnoreCase(_expectedPropertyValue))
				{
					SC_Trace.Write("The value for {0} is correct on the application pool: {1},it should be {2}", _property, _appPool, _expectedPropertyValue);
					new MyResult(this, true);
				}
				else
				{
					SC_Trace.Write("The value for {0} is incorrect on the application pool: {1}", _property, _appPool);
					new MyResult(this, false);
				}
			}
			SC_Trace.WriteUnindent("End ApplicationPool {0} Validate",_property);
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
			SC_Trace.Write("loading from xml");

			_appPool = (string) new Resolver(element.SelectSingleNode("@pool") as XmlAttribute);
			_site = (string) new Resolver(element.SelectSingleNode("@site") as XmlAttribute);
			_property = (string) new Resolver(element.SelectSingleNode("@propertyname") as XmlAttribute);
			_expectedPropertyValue = (string) new Resolver(element.SelectSingleNode("@expectedvalue") as XmlAttribute);

			// Existence is determined once here and cached in the two flags used by OnValidate and
			// the view.
			_siteNameExists = Website.Exists(_site);
			_appPoolExists = AppPool.AppPoolExists(_appPool);
			SC_Trace.Write("Application Pool: {0}", _appPool);
			SC_Trace.Write("Site: {0}", _site);
			SC_Trace.Write("Property: {0}", _property);
			SC_Trace.Write("Expected Property Value: {0}", _expectedPropertyValue);
			SC_Trace.Write("Done loading from xml");
		}

		#endregion

		#region Nested type: MyResult

		private class MyResult : Model.Result
		{
			public MyResult(Model.Task parent, bool success) : base(parent, success)
			{
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				ApplicationPoolProperty tsk = Parent as ApplicationPoolProperty;
				IsWarning = false;
				#region detect success
				if (IsSuccess)
				{

					view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
					var builder = new StringBuilder();
					// Only the "processModel.loadUserProfile" setting gets a detail line; for any
					// other setting name only the pass header is shown.
					switch (tsk._property)
					{
						case "processModel.loadUserProfile":
							builder.AppendLine(String.Format(TaskResources.AppPoolLoadUserProfile_Success, tsk._appPool, tsk._propertyValue));
							view.CreateText(builder.ToString());
							break;
					}
					
					return;
				}
				#endregion
				if (tsk._siteNameExists)
				{
					SC_Trace.Write("Site found {0}", tsk._site);
					if (tsk._appPoolExists)
					{
						SC_Trace.Write("Pool found {0}", tsk._appPool);
						IsWarning = true;
						view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
						// An empty error means the value was read but differs, which is
						// repairable; a non-empty error shows the read failure and offers no
						// repair.
						if (string.IsNullOrEmpty(tsk._errorMessage))
						{
							var builder = new StringBuilder();
							switch (tsk._property)
							{
								case "processModel.loadUserProfile":
									builder.AppendLine(String.Format(TaskResources.AppPoolLoadUserProfile_Fail, tsk._appPool, tsk._propertyValue,tsk._expectedPropertyValue));
									view.CreateText(builder.ToString());
									break;
							}
							// Repair is offered for any setting name, even when no description
							// line was written above.
							view.CreateButtonList().Add(Properties.Resources.Repair, () => Parent.Repair());
							CanRepair = true;
							return;
						}

						view.CreateText(tsk._errorMessage).ForeColor = Color.Red;
						CanRepair = false;
						return;
					}
					SC_Trace.Write("pool not found {0}", tsk._appPool);
					view.CreateText(string.Format(TaskResources.AppPool_DoesNotExist, tsk._appPool));
					CanRepair = false;
					return;
				}
				// With no site, only a red failure header is written and repair stays off.
				SC_Trace.Write("Site not found {0}", tsk._site);
				IsWarning = false;
				view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
				CanRepair = false;
			}
		}

		#endregion
	}
}
