#region Imports

using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.SharePoint.Administration;

#endregion

namespace SourceCode.SharePoint.Configuration
{
    /// <summary>
    /// Creates, updates and deletes application pools registered with the farm's content web
    /// service.
    /// </summary>
    public class SPApplicationPoolConfig
    {
				/// <summary>
				///     Creates a SP Application Pool
				/// </summary>
				/// <param name="appPoolName">Name of the app pool.</param>
				/// <param name="username">The username.</param>
				/// <param name="password">The password.</param>
				/// <exception cref = "Exception">The specified application pool already exist. Please remove the application pool.</exception>
				public void CreateSPApplicationPool(string appPoolName, string username, SecureString password)
				{
					// The check ignores case, so a pool named differently only by case also counts
					// as existing.
					if (HasSPAppPool(appPoolName))
						//if the app pool already exists the throw an exception
						//app pool should be deleted
						throw new Exception("The specified application pool already exist. Please remove the application pool.");

					var appPool = new SPApplicationPool(appPoolName, SPWebService.ContentService);
					appPool.Name = appPoolName;
					appPool.CurrentIdentityType = IdentityType.SpecificUser;
					appPool.Username = username;
					appPool.SetPassword(password);
					// The pool must be added and the service persisted before it is provisioned
					// and deployed to the servers.
					SPWebService.ContentService.ApplicationPools.Add(appPool);
					SPWebService.ContentService.Update();
					appPool.Provision();
					appPool.Deploy();
				}

				/// <summary>
				/// Creates the SP application pool.
				/// </summary>
				/// <param name="pool">The pool.</param>
				/// <param name="update">if set to <c>true</c> [update].</param>
				public void CreateSPApplicationPool(SPApplicationPool pool, bool update)
				{
					//If the app pool already exists
					//if the update flag is set to true then update the app pool
					if (!HasSPAppPool(pool.Name))
					{
						SPWebService.ContentService.ApplicationPools.Add(pool);
						SPWebService.ContentService.Update();
						pool.Provision();
						pool.Deploy();
					}
					else if (update)
						UpdateSPApplicationPool(pool);
				}
				
				/// <summary>
				/// Creates the SP application pool.
				/// </summary>
				/// <param name="appPoolName">Name of the app pool.</param>
				/// <param name="username">The username.</param>
				/// <param name="password">The password.</param>
				/// <param name="update">if set to <c>true</c> [update].</param>
				public void CreateSPApplicationPool(string appPoolName, string username, SecureString password, bool update)
				{
					if (!HasSPAppPool(appPoolName))
						CreateSPApplicationPool(appPoolName, username, password);
					else if (update)
						//app pool should be updated
						UpdateSPApplicationPool(appPoolName, username, password);
				}

				/// <summary>
				/// Updates the SP application pool.
				/// </summary>
				/// <param name="appPoolName">Name of the app pool.</param>
				/// <param name="username">The username.</param>
				/// <param name="password">The password.</param>
				public void UpdateSPApplicationPool(string appPoolName, string username, SecureString password)
				{
					if (HasContentSPAppPool(appPoolName))
					{
						//update the app pool
						var oldAppPool = SPWebService.ContentService.ApplicationPools.GetValue<SPApplicationPool>(appPoolName);
						// The new identity is persisted with Update, then UpdateCredentials and
						// Provision push it to the servers.
						oldAppPool.Username = username;
						oldAppPool.SetPassword(password);
						oldAppPool.Update();
						oldAppPool.UpdateCredentials("");
						oldAppPool.Provision();
					}
				}

				/// <summary>
				/// Updates the SP application pool.
				/// </summary>
				/// <param name="pool">The pool.</param>
				public void UpdateSPApplicationPool(SPApplicationPool pool)
				{
					// A pool that is not registered is silently ignored.
					if (HasContentSPAppPool(pool.Name))
					{
						//update the app pool
						var oldAppPool = pool;
						oldAppPool.Update();
						oldAppPool.UpdateCredentials("");
						oldAppPool.Provision();
					}
				}

				/// <summary>
				/// Deletes the SP application pool.
				/// </summary>
				/// <param name="appPoolName">Name of the app pool.</param>
				/// <exception cref = "Exception">The specified application pool does not exist and cannot be deleted.</exception>
				public void DeleteSPApplicationPool(string appPoolName)
				{
					if (!HasSPAppPool(appPoolName))
						//if the app pool doesnt exist the throw an exception
						//specifying that the app pool doesnt exist and cant be deleted
						throw new Exception("The specified application pool does not exist and cannot be deleted.");

					var oldAppPool = SPWebService.ContentService.ApplicationPools.GetValue<SPApplicationPool>(appPoolName);
					// The pool is uncached and unprovisioned from the servers before its
					// configuration object is deleted and removed from the collection.
					oldAppPool.Uncache();
					oldAppPool.Unprovision();
					oldAppPool.Delete();
					SPWebService.ContentService.ApplicationPools.Remove(oldAppPool.Id);
				}

				/// <summary>
				/// Determines whether [has SP app pool] [the specified app pool name].
				/// </summary>
				/// <param name="appPoolName">Name of the app pool.</param>
				/// <returns>
				/// 	<c>true</c> if [has SP app pool] [the specified app pool name]; otherwise, <c>false</c>.
				/// </returns>
				public bool HasSPAppPool(string appPoolName)
				{
					//Check Content Application Pool
					if (HasContentSPAppPool(appPoolName))
						return true;
					else
						return false;
				}

				/// <summary>
				/// Check if the specified app pool name is a valid web application pool
				/// </summary>
				/// <param name="appPoolName"></param>
				/// <returns></returns>
				private bool HasContentSPAppPool(string appPoolName)
				{
					foreach (SPApplicationPool appPool in SPWebService.ContentService.ApplicationPools)
					{
						// Names are compared ignoring case with the invariant culture.
						if (appPool.Name.Equals(appPoolName, StringComparison.InvariantCultureIgnoreCase))
						{
							return true;
						}
					}
					return false;
				}
    }
}
