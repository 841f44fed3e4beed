/*
 * Checks that a named IIS application pool does not have 32-bit applications enabled, and turns
 * that setting off on repair. OnLoad reads the pool and site names. OnValidate looks the pool up
 * through ServerManager and posts a MyResult that passes only when Enable32BitAppOnWin64 is false.
 * OnRepair calls set32bitWorkspace and re-validates whatever happens, and MyResult's GenerateView
 * sets the repair flags from IsSuccess.
 */
using System;
using System.Xml;
using System.Text;

using Microsoft.Web.Administration;

using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Model;

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class AppPoolArchitecture : Task
	{
        protected string _pool;
        protected string _sitename;


		protected override void OnValidate()
		{          
            var iis = new ServerManager();

            SC_Trace.Write("Validate architecture");
            var appPool = iis.ApplicationPools[_pool];

            SC_Trace.Write("Architecture _pool: {0}", _pool);
            SC_Trace.Write("Architecture pool: {0}", appPool);

            // When no pool has that name, no result is created at all.
            if (appPool != null)
			{
                SC_Trace.Write("Architecture pool is not null: {0}", appPool.Name);
				if (appPool.Enable32BitAppOnWin64)
				{					
					SC_Trace.Write("Architecture pool has 32bit apps enabled: {0}", appPool.Name);
					new MyResult(this, false);
				}
				else
				{
					new MyResult(this, true);
					SC_Trace.Write("Architecture pool does not have 32bit apps enabled: {0}", appPool.Name);
				}
			}
		}

		protected override void OnRepair()
		{
			try
			{
                // Passing 3 as the retry count means the first exception is rethrown at once
                // instead of retried. The empty catch swallows it and finally still re-validates,
                // so a failed repair shows up as the pool's unchanged state.
                set32bitWorkspace(_pool,3);                
			}			
			catch
			{
			}
			finally
			{
				this.Validate();
			}
		}

		public class MyResult : Result
		{
			public const int MaxRetry = 3;

			public MyResult(Task parent, bool success)
                : base(parent, success)
			{
				Initialize();
			}
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

                AppPoolArchitecture task = (AppPoolArchitecture)Parent;

				// IsWarning is reset here and set again only in the failure branch, so it follows
				// IsSuccess each time the view is built.
				this.IsWarning = false;
				if (this.IsSuccess)
				{
					view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(String.Format(TaskResources.Enable_32bit_Apps_Success, task._pool));
				    this.CanRepair = false;
			    }
				else
				{
					view.CreateText(Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
					var message = new StringBuilder();
					message.AppendLine(String.Format(TaskResources.Enable_32bit_Apps_Failure, task._pool));					
					view.CreateText(message.ToString());
					this.CanRepair = true;
				    this.CanRepairAll = true;
				    this.IsWarning = true;
				}
			}
		}

	    /// <summary>
	    /// Sets Enable32BitAppOnWin64 to false on an existing pool and commits the change,
	    /// returning false when the pool doesn't exist. On an exception it waits one second and
	    /// calls itself with the count incremented. Starting from 0, the counts 0, 1, 2 and 3 give
	    /// four attempts before the last exception propagates out through every caller.
	    /// </summary>
	    public static bool set32bitWorkspace(string sAppPool, int retryCount = 0)
	    {
	        bool success = false;
	        try
	        {
                if (IIS7WebFunctions.AppPoolsExists(sAppPool))
	            {
                    using (var iis = new ServerManager())
	                {
	                    iis.ApplicationPools[sAppPool].Enable32BitAppOnWin64 = false;
	                    iis.CommitChanges();
	                    success = true;
	                }      
	            } 
	            else
                {
	                success = false;
	            }
            }
	        catch (Exception)
	        {
	            if (retryCount < 3)
	            {
	                retryCount++;
	                System.Threading.Thread.Sleep(1000);
	                success = set32bitWorkspace(sAppPool, retryCount);
	            }
	            else
                {
	                throw;
	            }
	        } 
	        return success;
	    }

	    protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
	    {
	        base.OnLoad(element, mgr);
	        _pool = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@pool"));
	        SC_Trace.Write("_pool from xml:" + _pool);
	        _sitename = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@site"));
	        SC_Trace.Write("_sitename from xml:" + _sitename);
        }
	}
}
