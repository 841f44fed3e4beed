namespace SourceCode.Workflow.Management
{
    using System;
    using System.Web;
    using System.Security.Authentication;
    using System.Data.SqlClient;

    /// <summary>
    /// Represents a Management group instance.
    /// </summary>
    [Serializable]
    public class Group
    {
        private string _description;
        private string _name;

        /// <summary>
        /// Stays null until LoadPermissions succeeds or a caller sets it.
        /// </summary>
        private Permissions _permissions;

        /// <summary>
        /// Gets or sets the <see cref="Permissions"/> for this <see cref="Group"/>.
        /// </summary>
        /// <value>The permissions.</value>
        public Permissions Permissions
        {
            get { return _permissions; }
            set { _permissions = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Intializes a new instance of the Group object
        /// </summary>
        public Group()
        {
        }

        /// <summary>
        /// Loads the permissions.
        /// </summary>
        /// <param name="workflowManager">The workflow manager.</param>
        public void LoadPermissions(object workflowManager)
        {
            try
            {
                // Get group permissions from the server
                object[] parameters = new object[1];
                // The group is identified to the server by Name alone, so Name must be set first.
                parameters[0] = Name;

                // The argument must be a WorkflowManagementServer or the cast throws
                // InvalidCastException, which also clears Permissions.
                Permissions permissions = (Permissions)((WorkflowManagementServer)workflowManager).DoRemoteSessionCall("GetGroupPermissions", parameters);
                this.Permissions = permissions;
            }
            catch (Exception ex)
            {
                // Clearing on failure means a failed load never leaves permissions from an earlier
                // load in place.
                Permissions = null;
                // Rethrowing the caught variable resets the exception's stack trace to this
                // method.
                throw ex;
            }
        }

    }
}
