using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// Gives access to the farm's administration web service and the local Central Administration
    /// web application.
    /// </summary>
    public class AdminService
    {
				private SPWebService _adminService;

				/// <summary>
				/// Gets the admin web application.
				/// </summary>
				/// <value>The admin web application.</value>
				public SPAdministrationWebApplication AdminWebApplication
				{
					get { return SPAdministrationWebApplication.Local; }
				}

				/// <summary>
				/// Inits this instance.
				/// </summary>
				public AdminService()
				{
					_adminService = SPWebService.AdministrationService;
				}

				/// <summary>
				/// Gets the web applications.
				/// </summary>
				/// <returns></returns>
				public SPWebApplicationCollection GetWebApplications()
				{
					return _adminService.WebApplications;
				}

				public void Test()
				{
					SPWebService.AdministrationService.Instances.GetValue<SPService>("");
				}

    }
}
