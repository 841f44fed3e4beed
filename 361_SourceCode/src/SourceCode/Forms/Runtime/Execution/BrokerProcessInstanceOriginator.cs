/*
 * Extends the process instance user with the users it manages, loaded from a workflow client User
 * after the base fields.
 */
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerProcessInstanceOriginator : BrokerProcessInstanceUser
  {
    public BrokerProcessInstanceManagedUserCollection ManagedUsers { get; set; }

    internal BrokerProcessInstanceOriginator()
    {
    }

    internal BrokerProcessInstanceOriginator(JsonReader reader)
      : base(reader)
    {
    }

    internal override object Clone()
    {
      var clone = (BrokerProcessInstanceOriginator)base.Clone();
      // ManagedUsers is cloned when present and stays null otherwise; the JSON constructor never
      // sets it.
      clone.ManagedUsers = ManagedUsers != null ? ManagedUsers.Clone() : null;
      return clone;
    }

    #region Workflow Client

    internal override void LoadFromWorkflowClient(User user)
    {
      base.LoadFromWorkflowClient(user);

      // A fresh collection replaces any earlier one before loading.
      ManagedUsers = new BrokerProcessInstanceManagedUserCollection();
      ManagedUsers.LoadFromWorkflowClient(user);
    }

    #endregion
  }
}
