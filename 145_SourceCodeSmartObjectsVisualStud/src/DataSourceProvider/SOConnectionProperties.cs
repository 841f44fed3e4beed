/*
 * Decides whether two SmartObjects connection property sets describe the same connection, and
 * tests a connection by opening a live client. EquivalentTo checks Server, Port, SmartObjects,
 * AutoAlias, SecurityLabelName and UserID in that order, and returns false at the first
 * difference. It reads each key by indexer from both objects, so every key must be present, Port
 * must hold a boxed int and AutoAlias a boxed bool. Test uses only Server and Port.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using SourceCode.Common.Strings;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.VisualStudio.DataSourceProvider.Properties;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
  internal sealed class SOConnectionProperties : AdoDotNetConnectionProperties
  {
    public SOConnectionProperties()
      : this(null)
    { }

    public SOConnectionProperties(string connectionString)
      : base("SourceCode.Data.SmartObjectsClient", connectionString)
    { }

    public override bool IsExtensible
    {
      get { return false; }
    }

    public override string[] GetBasicProperties()
    {
      return new[] { "Server", "Port", "SmartObjects" };
    }

    public override bool EquivalentTo(DataConnectionProperties connectionProperties)
    {
      if (connectionProperties == null || !(connectionProperties is SOConnectionProperties))
        return false;

      // Server
      string server = this["Server"].ToString();
      string serverOther = connectionProperties["Server"].ToString();
      // A case-insensitive match in the current culture skips normalization. Otherwise both names
      // are upper-cased, and a "." or "(LOCAL)" alias is replaced by the machine name before a
      // second comparison.
      if (string.Compare(server, serverOther, StringComparison.CurrentCultureIgnoreCase) != 0)
      {
        if (!string.IsNullOrEmpty(server))
        {
          server = server.ToUpperInvariant();
          if (server.Equals(".", StringComparison.InvariantCulture) || server.StartsWith(@".\"))
          {
            // Example: on a machine named BOX, ".\inst" becomes ".\INST" and then "BOX\INST", so
            // it matches "box\inst" written out in full.
            server = Environment.MachineName.ToUpperInvariant() + server.Substring(".".Length);
          }
          else if (server.Equals("(LOCAL)", StringComparison.InvariantCulture) || server.StartsWith(@"(LOCAL)\"))
          {
            server = Environment.MachineName.ToUpperInvariant() + server.Substring("(LOCAL)".Length);
          }
        }

        if (!string.IsNullOrEmpty(serverOther))
        {
          serverOther = serverOther.ToUpperInvariant();
          if (serverOther.Equals(".", StringComparison.InvariantCulture) || serverOther.StartsWith(@".\"))
          {
            serverOther = Environment.MachineName.ToUpperInvariant() + serverOther.Substring(".".Length);
          }
          else if (serverOther.Equals("(LOCAL)", StringComparison.InvariantCulture) || serverOther.StartsWith(@"(LOCAL)\"))
          {
            serverOther = Environment.MachineName.ToUpperInvariant() + serverOther.Substring("(LOCAL)".Length);
          }
        }

        // Every non-empty side is upper-cased by now, so a case-sensitive invariant comparison
        // decides.
        if (string.Compare(server, serverOther, StringComparison.InvariantCulture) != 0)
          return false;
      }

      // Port
      int port = (int)this["Port"];
      int portOther = (int)connectionProperties["Port"];
      if (port != portOther)
        return false;

      // SmartObjects
      string[] smartObjects = Regex.Split(this["SmartObjects"].ToString(), @"\.");
      string[] smartObjectsOther = Regex.Split(connectionProperties["SmartObjects"].ToString(), @"\.");
      Array.Sort(smartObjects);
      Array.Sort(smartObjectsOther);
      if (new StringArrayComparer().Compare(smartObjects, smartObjectsOther) != 0)
        return false;

      // AutoAlias
      bool autoAlias = (bool)this["AutoAlias"];
      bool autoAliasOther = (bool)connectionProperties["AutoAlias"];
      if (autoAlias != autoAliasOther)
        return false;

      // Security Label
      string securityLabel = this["SecurityLabelName"].ToString();
      string securityLabelOther = connectionProperties["SecurityLabelName"].ToString();
      // The security label and the user ID both compare case-insensitively under the current
      // culture.
      if (string.Compare(securityLabel, securityLabelOther, StringComparison.CurrentCultureIgnoreCase) != 0)
        return false;

      string userId = this["UserID"].ToString();
      string userIdOther = connectionProperties["UserID"].ToString();
      if (string.Compare(userId, userIdOther, StringComparison.CurrentCultureIgnoreCase) != 0)
        return false;

      return true;
    }

    public override void Test()
    {
      // Only Server and Port build the test connection; the other properties play no part. If the
      // opened connection is not in the Open state, an InvalidOperationException carrying the
      // resource message reports the failure. Exceptions thrown by Open itself pass through
      // unchanged.
      var connection = new SOConnection(this["Server"].ToString(), (int)this["Port"]);
      connection.Open();
      if (connection.State == System.Data.ConnectionState.Open)
      {
        connection.Close();
        return;
      }
      throw new InvalidOperationException(Resources.Message_ConnectionFailed);
    }
  }
}
