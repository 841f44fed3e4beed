namespace SourceCode.Workflow.Management
{
    using System;
    using System.Web;
    using System.Data.SqlClient;
    using System.Security.Authentication;

    /// <summary>
    /// Represents a Management user instance.
    /// </summary>
    [Serializable]
    public class User
    {
        private string _name;
        private string _description;
        private string _emailAddress;

        /// <summary>
        /// Stays null until LoadPermissions succeeds or a caller sets it.
        /// </summary>
        private Permissions _permissions;

        /// <summary>
        /// Gets or sets the user <see cref="Permissions"/>.
        /// </summary>
        /// <value>The permissions.</value>
        public Permissions Permissions
        {
            get { return _permissions; }
            set { _permissions = value; }
        }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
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
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Intializes a new instance of the User object
        /// </summary>
        public User()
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
                // Get user permissions from the server
                object[] parameters = new object[1];
                // The user is identified to the server by Name alone, so Name must be set first.
                parameters[0] = Name;

                // The argument must be a WorkflowManagementServer or the cast throws
                // InvalidCastException, which also clears Permissions.
                Permissions perm = (Permissions)((WorkflowManagementServer)workflowManager).DoRemoteSessionCall("GetUserPermissions", parameters);
                this.Permissions = perm;
            }
            catch (Exception ex)
            {
                // Clearing on failure keeps earlier permissions from surviving a failed load.
                Permissions = null;
                // Rethrowing the caught variable resets the exception's stack trace to this
                // method.
                throw ex;
            }
        }
    }
}
