using SourceCode.Authorization.Interfaces;
using SourceCode.Data;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation;
using SourceCode.SmartObjects.Runtime.Properties;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SourceCode.SmartObjects.ServiceBroker;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{

  internal class DataAccessStore : IDataAccessStore
  {
    private const string dbName = "HostserverDB";

    #region [ Utility Stored Procedures ]

    public int GetDatabaseCompatibilityLevel()
    {
      int currentCompatibilityLevel = 0;

      using (Dac dac = new Dac(dbName))
      {
        // The scalar is read as an int, so the procedure must return an integer first column.
        currentCompatibilityLevel = dac.ExecuteScalar<int>("[Utility].[GetDatabaseCompatibilityLevel]");
      }

      return currentCompatibilityLevel;
    }

    #endregion

    #region [ Policy Stored Procedures ]

    /// <summary>
    /// Gets the policy for smart object.
    /// </summary>
    /// <param name="smartObjectGuid">The smart object unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <returns>The Policy object if found, otherwise returns null</returns>
    public Policy GetPolicyForSmartObject(Guid smartObjectGuid, string userFqn)
    {
      Policy policy = null;

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[Smartbox].[GetPolicyInfo]",
          "SecuredSmartObjectGuid", smartObjectGuid,
          "PolicyID", null,
          "UserFqn", userFqn))
        {
          // Only the first row is read. If more than one policy matched, the rest are ignored.
          if (reader.Read())
          {
            policy = new Policy
            {
              SmartObjectGuid = smartObjectGuid,
              PolicyGuid = reader.GetGuid(reader.GetOrdinal("ID")),
              Moniker = reader.GetString(reader.GetOrdinal("Moniker")),
              Enabled = reader.GetBoolean(reader.GetOrdinal("Enabled")),
              IsSmartObjectSecured = reader.GetBoolean(reader.GetOrdinal("IsSmartObjectSecured")),
              SmartBoxGuid = reader.GetGuid(reader.GetOrdinal("SecuredSmartBoxGuid")),
              CreatedDate = reader.GetDateTime(reader.GetOrdinal("__CreatedUtc")),
              CreatedBy = reader.GetString(reader.GetOrdinal("__CreatedBy")),
              ModifiedDate = reader.GetDateTime(reader.GetOrdinal("__ModifiedUtc")),
              ModifiedBy = reader.GetString(reader.GetOrdinal("__ModifiedBy")),
              AclDisplayTemplate = reader.GetString(reader.GetOrdinal("AclDisplayTemplate")),
            };
          }
        }
      }
      return policy;
    }

    /// <summary>
    /// Gets the policy by unique identifier.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <returns>The Policy object if found, otherwise returns null</returns>
    public Policy GetPolicy(Guid policyGuid, string userFqn)
    {
      Policy policy = null;

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[Smartbox].[GetPolicyInfo]",
          "SecuredSmartObjectGuid", null,
          "PolicyID", policyGuid,
          "UserFqn", userFqn))
        {
          // A missing or unauthorized policy comes back as null rather than throwing, and
          // DeletePolicy depends on that.
          if (reader.Read())
          {
            policy = new Policy
            {
              PolicyGuid = policyGuid,
              SmartObjectGuid = reader.GetGuid(reader.GetOrdinal("SecuredSmartObjectGuid")),
              Moniker = reader.GetString(reader.GetOrdinal("Moniker")),
              Enabled = reader.GetBoolean(reader.GetOrdinal("Enabled")),
              IsSmartObjectSecured = reader.GetBoolean(reader.GetOrdinal("IsSmartObjectSecured")),
              SmartBoxGuid = reader.GetGuid(reader.GetOrdinal("SecuredSmartBoxGuid")),
              CreatedDate = reader.GetDateTime(reader.GetOrdinal("__CreatedUtc")),
              CreatedBy = reader.GetString(reader.GetOrdinal("__CreatedBy")),
              ModifiedDate = reader.GetDateTime(reader.GetOrdinal("__ModifiedUtc")),
              ModifiedBy = reader.GetString(reader.GetOrdinal("__ModifiedBy")),
              AclDisplayTemplate = reader.GetString(reader.GetOrdinal("AclDisplayTemplate")),
            };
          }
        }
      }
      return policy;
    }

    /// <summary>
    /// Creates a new policy and new tables for the policy.
    /// </summary>
    /// <param name="policyDefinition">The PolicyDefinition object </param>
    /// <param name="smartObjectGuid">The unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <returns>The policy unique identifier.</returns>
    public Guid CreatePolicy(PolicyDefinition policyDefinition, Guid smartObjectGuid, string userFqn)
    {
      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
        {
          // The lookup runs inside the new transaction but through a separate Dac it opens itself,
          // so it is not guaranteed to see uncommitted work from this transaction. Its userFqn is
          // also applied, so an unauthorized caller can fail here before anything is created.
          Policy policy = GetPolicyForSmartObject(smartObjectGuid, userFqn);

          // When a policy already exists for the object, its id is reused and no tables are
          // generated. Calling CreatePolicy twice therefore returns the same guid instead of
          // creating a duplicate.
          if (policy != null)
          {
            //the policy already exists.
            policyDefinition.PolicyGuid = policy.PolicyGuid;
          }
          else
          {
            // The row is inserted first so that the returned guid is on policyDefinition before
            // compilation; GenerateCreatePolicy reads the definition including that guid.
            policyDefinition.PolicyGuid = dac.ExecuteScalar<Guid>("[Smartbox].[CreatePolicy]",
              "CreatedBy", userFqn,
              "SecuredSmartObjectGuid", policyDefinition.SecuredObject.SmartObjectGuid,
              "SecuredSmartBoxGuid", policyDefinition.SmartBoxSmartObjectGuid,
              "SmoSchema", policyDefinition.SecuredObject.Schema,
              "Moniker", policyDefinition.Moniker);

            IPolicyCompiler compiler = new PolicyCompiler();
            List<string> sqlStatements = new List<string>();

            try
            {
              sqlStatements.AddRange(compiler.GenerateCreatePolicy(policyDefinition));
            }
            catch (Exception ex)
            {
              // Compiler errors are wrapped with the step name so the message shows which
              // generation step failed. The original exception is kept as InnerException.
              throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateCreatePolicy"), ex);
            }

            // Statements run in the order the compiler returned them, since later ones can depend
            // on objects created by earlier ones. The first failure aborts the loop, and because
            // Commit is never reached the policy row is not committed either.
            foreach (string strSql in sqlStatements)
            {
              try
              {
                dac.ExecuteNonQuery(CommandType.Text, strSql);
              }
              catch (Exception ex)
              {
                // Unlike the other methods, this wraps every execution error, including
                // authorization exceptions, so callers of CreatePolicy see only the generic
                // compiled-SQL error.
                throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateCreatePolicy"), ex);
              }
            }
          }
          // Commit is reached on both branches, including when the policy already existed and
          // nothing was written.
          trans.Commit();
        });
      }
      return policyDefinition.PolicyGuid;
    }

    /// <summary>
    /// Deletes the policy.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <param name="deletedByFqn">The user who is causing the deletion of a policy.</param>
    /// <param name="resetAssociationProtectionState">Action to reset association protection state</param>
    public void DeletePolicy(Guid policyGuid, string deletedByFqn, Action resetAssociationProtectionState)
    {
      // Checked before any database work so a missing callback can never leave a deleted policy
      // with its association protection state unreset.
      if (resetAssociationProtectionState == null)
      {
        throw new ArgumentNullException(nameof(resetAssociationProtectionState));
      }

      // The lookup uses deletedByFqn, so a caller who cannot see the policy gets no deletion and
      // no error; the method silently does nothing. A null deletedByFqn bypasses that check, as
      // documented on GetPolicy.
      var policy = GetPolicy(policyGuid, deletedByFqn);
      if (policy != null)
      {
        using (Dac dac = new Dac(dbName))
        {
          dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
          {
            dac.ExecuteNonQuery("[Smartbox].[DeletePolicy]",
              "PolicyID", policyGuid,
              "DeletedBy", deletedByFqn);

            // Reset runs after the delete and inside the same transaction. If it throws, the
            // delete is not committed.
            resetAssociationProtectionState();

            trans.Commit();
          });
        }
      }
    }

    /// <summary>
    /// Sets the policy status.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <param name="enabled">if set to <c>true</c> then policy is to be enabled.</param>
    /// <param name="updatedby">The fully qualified name of the user updating the Policy</param>
    public void SetPolicyStatus(Guid policyGuid, bool enabled, string updatedby)
    {
      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteNonQuery("[Smartbox].[SetPolicyStatus]",
          "PolicyID", policyGuid,
          "Enabled", enabled,
          "UpdatedBy", updatedby);
      }
    }

    /// <summary>
    /// Set the status of a policy to mark if the smartobject is secured by it or not.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="policyGuid">The policy guid.</param>
    /// <param name="isSmartObjectSecured">if set to true, the policy  smartobject is protected. </param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    public void SetSmartObjectSecured(PolicyDefinition policyDefinition, Guid policyGuid, bool isSmartObjectSecured, string userFqn)
    {
      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
        {
          try
          {
            dac.ExecuteNonQuery("[Smartbox].[SetSmartObjectSecured]",
              "PolicyID", policyGuid,
              "IsSmartObjectSecured", isSmartObjectSecured,
              "UpdatedBy", userFqn);
          }
          catch (Exception ex)
          {
            // Authorization and identity errors are rethrown unchanged so callers can tell a
            // permission problem apart from a data problem.
            if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
            {
              throw;
            }

            // The procedure reports a wrong number of extend objects only through its message
            // text, so it is matched by substring. If that text changes in the database, this
            // branch silently stops applying and the raw error propagates instead.
            if (ex.Message.IndexOf("InvalidExtendObjectCount") >= 0)
            {
              throw new Exception(Resources.ErrorGenerateIncludeExludeSecuredObject, ex);
            }
            throw;
          }

          // The compiled SQL is generated only after the status row is updated, inside the same
          // transaction, so a compilation or execution failure leaves the stored flag unchanged as
          // well.
          IPolicyCompiler compiler = new PolicyCompiler();
          List<string> sqlStatements = new List<string>();

          try
          {
            sqlStatements.AddRange(compiler.GenerateIncludeExludeSecuredObjectInPolicy(policyDefinition, isSmartObjectSecured));
          }
          catch (Exception ex)
          {
            throw new Exception(String.Format(Resources.ErrorSqlCompilation, "SetSmartObjectSecured"), ex);
          }

          foreach (string strSql in sqlStatements)
          {
            try
            {
              dac.ExecuteNonQuery(CommandType.Text, strSql);
            }
            catch (Exception ex)
            {
              if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
              {
                throw;
              }
              throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "SetSmartObjectSecured"), ex);
            }
          }
          trans.Commit();
        });
        //Attempt to resolve the SQL object to flush the SQL plan cache.
        //NB. this is not guaranteed to succeed due to privilege issues, 
        //but should in future releases of SQL Server due to clean-up.
        try
        {
          // This runs after the transaction has committed, on the same Dac, so a failure here
          // cannot roll back the policy change. Any exception is swallowed on purpose; the
          // statement exists only to make SQL Server resolve the secured object again, and the
          // caller must not depend on it succeeding.
          dac.ExecuteNonQuery(CommandType.Text,
            $"select top 1 1 from [{QuoteIdentifier(policyDefinition.SecuredObject.Schema)}].[{QuoteIdentifier(policyDefinition.SecuredObject.Name)}]");
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Gets the SmartBox info by table name.
    /// </summary>
    /// <param name="smartboxTableName">Name of the smartbox table.</param>
    /// <returns>The SmartBoxInfo object if found, otherwise returns null</returns>
    public SmartBoxInfo GetSmartBoxInfoByTableName(string smartboxTableName)
    {
      SmartBoxInfo smartBoxInfo = null;

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[Smartbox].[GetSmartboxInfoByTableName]",
          "TableName", smartboxTableName))
        {
          if (reader.Read())
          {
            smartBoxInfo = new SmartBoxInfo
            {
              SmartBoxObjectGuid = reader.GetGuid(reader.GetOrdinal("SmartboxObjectGuid")),
              TableName = smartboxTableName,
              SmartBoxXmlString = reader.GetString(reader.GetOrdinal("SmartboxObjectXml")),
              SchemaName = reader.GetString(reader.GetOrdinal("SchemaName")),
            };
          }
        }
      }

      return smartBoxInfo;
    }

    /// <summary>
    /// Determines whether the smart object is extended by another already existing policy.
    /// </summary>
    /// <param name="smartObjectGuid">The smart object unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <returns>policy id if extended otherwise Guid.Empty</returns>
    public Guid IsExtendedObject(Guid smartObjectGuid, string userFqn)
    {
      Guid extenderPolicyId = Guid.Empty;

      using (Dac dac = new Dac(dbName))
      {
        // ExecuteScalar is expected to yield Guid.Empty when no extender policy exists, which is
        // the "not extended" result documented above.
        extenderPolicyId = dac.ExecuteScalar<Guid>("[Smartbox].[IsExtendedObject]",
          "SmartObjectGuid", smartObjectGuid,
          "UserFqn", userFqn);
      }
      return extenderPolicyId;
    }

    /// <summary>
    /// Get Secured By of SmartObject, will iterate through all parents(Ancestors).
    /// </summary>
    /// <param name="smartObjectGuid">The smart object unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <returns>List of AssociatedSmartObject</returns>
    public IEnumerable<AssociatedSmartObject> GetSecuredByParents(Guid smartObjectGuid, string userFqn)
    {
      List<AssociatedSmartObject> associatedSmartObjects = new List<AssociatedSmartObject>();
      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[SmartBroker].[GetAncestorSmartObjects]",
          "SmartObjectGuid", smartObjectGuid,
          "SessionUserFqn", userFqn))
        {
          int index_ID = reader.GetOrdinal("ID");
          int index_AssociationName = reader.GetOrdinal("AssociationName");
          int index_AssociationDisplayName = reader.GetOrdinal("DisplayName");
          int index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGUID");
          int index_SmartObjectName = reader.GetOrdinal("SmartObjectName");
          int index_SmartObjectDisplayName = reader.GetOrdinal("SmartObjectDisplayName");
          int index_RefSmartObjectGuid = reader.GetOrdinal("RefSmartObjectGUID");
          int index_RefSmartObjectName = reader.GetOrdinal("RefSmartObjectName");
          int index_RefSmartObjectDisplayName = reader.GetOrdinal("RefSmartObjectDisplayName");
          int index_AssociationType = reader.GetOrdinal("AssociationType");
          int index_AssociationProperty = reader.GetOrdinal("Property");
          int index_AssociationRefProperty = reader.GetOrdinal("RefProperty");

          while (reader.Read())
          {
            associatedSmartObjects.Add(new AssociatedSmartObject
            {
              AssociationId = reader.GetInt64(index_ID),
              AssociationName = reader.GetString(index_AssociationName),
              AssociationDisplayName = reader.GetString(index_AssociationDisplayName),
              SmartObjectGuid = reader.GetGuid(index_SmartObjectGuid),
              SmartObjectSystemName = reader.GetString(index_SmartObjectName),
              SmartObjectDisplayName = reader.GetString(index_SmartObjectDisplayName),
              RefSmartObjectGuid = reader.GetGuid(index_RefSmartObjectGuid),
              RefSmartObjectSystemName = reader.GetString(index_RefSmartObjectName),
              RefSmartObjectDisplayName = reader.GetString(index_RefSmartObjectDisplayName),
              AssociationType = reader.GetString(index_AssociationType),
              Property = reader.GetString(index_AssociationProperty),
              RefProperty = reader.GetString(index_AssociationRefProperty)
            });
          }
        }
      }
      return associatedSmartObjects;
    }

    /// <summary>
    /// Gets the secured by object.
    /// </summary>
    /// <param name="smartObjectGuid">The smart object unique identifier.</param>
    /// <returns>Always returns null</returns>
    public SecuredByObject GetSecuredByObject(Guid smartObjectGuid)
    {
      // Always returns null whatever the guid; callers must treat null as "no secured-by object".
      return null;
    }

    /// <summary>
    /// Gets the secured by objects for a policy.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <returns>The List of PolicySmartObject objects that contain the SecuredBy information if found, otherwise returns empty list</returns>
    public IList<PolicySmartObject> GetSecuredByObjectsForPolicy(Guid policyGuid)
    {
      List<PolicySmartObject> securedByObjects = new List<PolicySmartObject>();

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[Smartbox].[GetSecuredByObjects]",
          "PolicyID", policyGuid))
        {
          int index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGuid");
          int index_AssociationID = reader.GetOrdinal("AssociationID");
          int index_IsExtendedToObject = reader.GetOrdinal("IsExtendedToObject");
          int index_IsSecuredByObject = reader.GetOrdinal("IsSecuredByObject");
          int index_IsSecuredObject = reader.GetOrdinal("IsSecuredObject");
          int index_ID = reader.GetOrdinal("ParentID");

          while (reader.Read())
          {
            securedByObjects.Add(new PolicySmartObject
            {
              SmartObjectGuid = reader.GetGuid(index_SmartObjectGuid),
              AssociationID = reader.IsDBNull(index_AssociationID) ? 0 : reader.GetInt64(index_AssociationID),
              IsExtendedToObject = reader.GetBoolean(index_IsExtendedToObject),
              IsSecuredByObject = reader.GetBoolean(index_IsSecuredByObject),
              IsSecuredObject = reader.GetBoolean(index_IsSecuredObject),
              ParentID = reader.IsDBNull(index_ID) ? (Guid?)Guid.Empty : reader.GetGuid(index_ID),
            });
          }
        }
      }

      return securedByObjects;
    }

    /// <summary>
    /// Gets the extended to objects for a policy.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <returns>The List of PolicySmartObject objects that contain the SecuredBy information if found, otherwise returns empty list</returns>
    public IList<PolicySmartObject> GetExtendedToObjectsForPolicy(Guid policyGuid)
    {
      List<PolicySmartObject> extendedToObjects = new List<PolicySmartObject>();

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[Smartbox].[GetExtendedToObjects]",
          "PolicyID", policyGuid))
        {
          int index_ID = reader.GetOrdinal("ID");
          int index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGuid");
          int index_AssociationID = reader.GetOrdinal("AssociationID");
          int index_IsExtendedToObject = reader.GetOrdinal("IsExtendedToObject");
          int index_IsSecuredByObject = reader.GetOrdinal("IsSecuredByObject");
          int index_IsSecuredObject = reader.GetOrdinal("IsSecuredObject");
          int index_ParentID = reader.GetOrdinal("ParentID");
          while (reader.Read())
          {
            extendedToObjects.Add(new PolicySmartObject
            {
              ID = reader.GetGuid(index_ID),
              SmartObjectGuid = reader.GetGuid(index_SmartObjectGuid),
              AssociationID = reader.IsDBNull(index_AssociationID) ? 0 : reader.GetInt64(index_AssociationID),
              IsExtendedToObject = reader.GetBoolean(index_IsExtendedToObject),
              IsSecuredByObject = reader.GetBoolean(index_IsSecuredByObject),
              IsSecuredObject = reader.GetBoolean(index_IsSecuredObject),
              ParentID = reader.IsDBNull(index_ParentID) ? (Guid?)Guid.Empty : reader.GetGuid(index_ParentID)
            });
          }
        }
      }

      return extendedToObjects;
    }

    /// <summary>
    /// Set the User's selection of immediate secure-by objects.
    /// When setting security on the immediate children, it will delete all existing child  
    /// security at every level below the specified one.
    /// </summary>
    /// <param name="securedByObjects">List of Secured By objects with association information thastr need to be set for a policy.</param>    
    /// <param name="policyDefinition">Definition of the Policy</param>    
    /// <param name="aclDisplayTemplate">Template for AclDisplay</param>
    /// <param name="updatedByFqn">The fully qualified name of the user updating the Policies.</param>
    /// <param name="isSmartObjectSecured">Whether the user has chosen to 'Secure the selected object by itself'</param>
    /// <param name="setAssociationProtectionState">Action to set association protection state</param>
    public void SetSecuredByObjects(IList<PolicySmartObject> securedByObjects, PolicyDefinition policyDefinition,
      string aclDisplayTemplate, string updatedByFqn, bool isSmartObjectSecured, Action setAssociationProtectionState)
    {
      if (setAssociationProtectionState == null)
      {
        throw new ArgumentNullException(nameof(setAssociationProtectionState));
      }

      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
        {
          // The secured-by chain is replaced in the database before SQL generation. Per the
          // summary, this clears existing child security below the given level, and it is
          // committed only together with the generated statements and the callback.
          dac.ExecuteNonQuery("[Smartbox].[SetSecuredByObject]",
            "ObjectsInChain", new PolicySmartObjectDbArray(securedByObjects),
            "PolicyID", policyDefinition.PolicyGuid,
            "UpdatedBy", updatedByFqn,
            "AclDisplayTemplate", aclDisplayTemplate);

          IPolicyCompiler compiler = new PolicyCompiler();
          List<string> sqlStatements = new List<string>();

          try
          {
            sqlStatements.AddRange(compiler.GenerateSetSecuredBy(policyDefinition, isSmartObjectSecured));
          }
          catch (Exception ex)
          {
            throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateSetSecuredBy"), ex);
          }

          foreach (string strSql in sqlStatements)
          {
            try
            {
              dac.ExecuteNonQuery(CommandType.Text, strSql);
            }
            catch (Exception ex)
            {
              if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
              {
                throw;
              }

              throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateSetSecuredBy"), ex);
            }
          }

          // Runs after all statements succeed. An exception here keeps the transaction
          // uncommitted, so the database and association protection state change together or not
          // at all.
          setAssociationProtectionState();

          trans.Commit();
        });
        //Attempt to resolve the SQL object to flush the SQL plan cache.
        //NB. this is not guaranteed to succeed due to privilege issues, 
        //but should in future releases of SQL Server due to clean-up.
        try
        {
          // Same post-commit touch of the secured object as in SetSmartObjectSecured. It sits
          // outside the transaction so a missing privilege or a renamed object never undoes the
          // secured-by change that was just committed.
          dac.ExecuteNonQuery(CommandType.Text,
            $"select top 1 1 from [{QuoteIdentifier(policyDefinition.SecuredObject.Schema)}].[{QuoteIdentifier(policyDefinition.SecuredObject.Name)}]");
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Sets the ACL display template for a Policy
    /// </summary>
    /// <param name="policyID">Policy id.</param>
    /// <param name="aclDisplayTemplate">Template for AclDisplay</param>
    /// <param name="updatedByFqn">The fully qualified name of the user updating the Policies</param>
    public void SetAclDisplayFields(Guid policyID, string aclDisplayTemplate, string updatedByFqn)
    {
      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteNonQuery("[Smartbox].[SetAclDisplayFields]",
          "PolicyID", policyID,
          "AclDisplayTemplate", aclDisplayTemplate,
          "UpdatedBy", updatedByFqn);
      }
    }

    /// <summary>
    /// Gets all the items list which are secured by the user for a policy.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="userFqn">The fully qualified name of the user </param>
    /// <returns>List of Item</returns>
    public IEnumerable<SecuredByItem> GetSecuredByItems(PolicyDefinition policyDefinition, string userFqn)
    {
      List<SecuredByItem> securedByItems = new List<SecuredByItem>();

      IPolicyCompiler compiler = new PolicyCompiler();

      string sql = string.Empty;
      try
      {
        sql = compiler.GenerateGetSmartObjectItemsWithUserCount(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateGetSmartObjectItemsWithUserCount"), ex);
      }

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          CommandType.Text, sql,
          "ExecutedBy", userFqn))
        {
          // The column list is materialised with ToList once, before rows are read, so ordinals
          // are resolved a single time. A primary key column missing from the generated result set
          // throws IndexOutOfRangeException here, before any row is read.
          var index_PrimaryKeys = policyDefinition.SecuredByObject.PrimaryKeyFields.Select(kvp => new { Ordinal = reader.GetOrdinal(kvp.Key), kvp.Key }).ToList();
          // This query is lazy and is enumerated again for every row, so each row calls GetOrdinal
          // once per display field. Display values keep the order of DisplayFields.
          var index_DisplayProperties = policyDefinition.SecuredByObject.DisplayFields.Select(c => reader.GetOrdinal(c));

          int index_TotalUsersAssigned = reader.GetOrdinal("TotalUsersAssigned");
          while (reader.Read())
          {
            var _columNameValues = index_PrimaryKeys.Select(o => new PrimaryKeyValue
            {
              ColumnName = o.Key,
              ColumnValue = reader.IsDBNull(o.Ordinal) ? string.Empty : reader.GetValue(o.Ordinal).ToString()
            }).ToList();
            var _displayProperties = index_DisplayProperties.Select(o => reader.IsDBNull(o) ? String.Empty : reader.GetValue(o).ToString()).ToList();
            securedByItems.Add(new SecuredByItem
            {
              ColumnNameValues = _columNameValues,
              DisplayProperties = _displayProperties,
              MembershipCount = reader.GetInt32(index_TotalUsersAssigned)
            });
          }
        }
        // Returning inside the using still disposes the Dac, because the list is already fully
        // built by then.
        return securedByItems;
      }
    }

    /// <summary>
    /// Gets items secured for a particular user belonging to the policy.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="userId">The user id.</param>
    /// <param name="executedByFqn">The fully qualified name of the user making this request</param>
    /// <returns>List of Item</returns>
    public IEnumerable<SecuredByItem> GetItemsSecuredBy(PolicyDefinition policyDefinition, int userId, string executedByFqn)
    {
      List<SecuredByItem> securedByItems = new List<SecuredByItem>();

      IPolicyCompiler compiler = new PolicyCompiler();

      string sql = string.Empty;
      try
      {
        sql = compiler.GenerateACLTableGetSMOItemsByAssignedUser(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateACLTableGetSMOItemsByAssignedUser"), ex);
      }

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          CommandType.Text, sql,
          "IdentityID", userId,
          "ExecutedBy", executedByFqn))
        {
          var index_PrimaryKeys = policyDefinition.SecuredByObject.PrimaryKeyFields.Select(kvp => new { Ordinal = reader.GetOrdinal(kvp.Key), kvp.Key }).ToList();
          var index_DisplayProperties = policyDefinition.SecuredByObject.DisplayFields.Select(c => reader.GetOrdinal(c));

          int index_IsSelected = reader.GetOrdinal("IsSelected");
          while (reader.Read())
          {
            var _columNameValues = index_PrimaryKeys.Select(o => new PrimaryKeyValue
            {
              ColumnName = o.Key,
              ColumnValue = reader.IsDBNull(o.Ordinal) ? string.Empty : reader.GetValue(o.Ordinal).ToString()
            }).ToList();
            var _displayProperties = index_DisplayProperties.Select(o => reader.IsDBNull(o) ? String.Empty : reader.GetValue(o).ToString()).ToList();
            securedByItems.Add(new SecuredByItem
            {
              ColumnNameValues = _columNameValues,
              DisplayProperties = _displayProperties,
              IsSecured = reader.GetInt32(index_IsSelected) == 1
            });
          }
        }
        return securedByItems;
      }
    }

    /// <summary>
    /// Clears all the security data for all users for a particular policy on the root level.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="updatedByFqn">The fully qualified name of the user updating the Policies.</param>
    /// <param name="isSmartObjectSecured">Whether the user has chosen to 'Secure the selected object by itself'</param>
    /// <param name="setAssociationProtectionState">Action to set association protection state</param>
    public void SetSecuredByToNone(PolicyDefinition policyDefinition, string updatedByFqn, bool isSmartObjectSecured, Action setAssociationProtectionState)
    {
      if (setAssociationProtectionState == null)
      {
        throw new ArgumentNullException(nameof(setAssociationProtectionState));
      }

      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
        {
          // Clears the stored secured-by selection first; the compiled statements and the callback
          // must all succeed before any of it is committed.
          dac.ExecuteNonQuery("[Smartbox].[SetSecuredByObjectToNone]",
            "PolicyID", policyDefinition.PolicyGuid,
            "UpdatedBy", updatedByFqn);

          IPolicyCompiler compiler = new PolicyCompiler();

          IList<string> sqlStatements = null;
          try
          {
            // GenerateForSetSecuredByToNone returns the list itself rather than being copied into
            // a new list. A null return would throw at the foreach.
            sqlStatements = compiler.GenerateForSetSecuredByToNone(policyDefinition, isSmartObjectSecured);
          }
          catch (Exception ex)
          {
            throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateForSetSecuredByToNone"), ex);
          }

          foreach (string strSql in sqlStatements)
          {
            try
            {
              dac.ExecuteNonQuery(CommandType.Text, strSql);
            }
            catch (Exception ex)
            {
              if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
              {
                throw;
              }

              throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateForSetSecuredByToNone"), ex);
            }
          }

          // Same ordering rule as SetSecuredByObjects: the callback runs last, inside the
          // transaction.
          setAssociationProtectionState();

          trans.Commit();
        });
      }
    }

    /// <summary>
    /// Gets the list of users with the row access to a particulare item in a policy
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="primaryKeyValues">The PrimaryKey values for a row</param>
    /// <returns>List of RowAccess for the users with access to the item</returns>
    public IEnumerable<RowAccess> GetItemAccessList(PolicyDefinition policyDefinition, IEnumerable<PrimaryKeyValue> primaryKeyValues)
    {
      List<object> params_item_id = new List<object>();

      foreach (PrimaryKeyValue primaryKeyValue in primaryKeyValues)
      {
        // Every supplied column must be a declared primary key, so the generated SQL only ever
        // receives known parameter names. Missing keys are not detected, and an empty
        // primaryKeyValues sends no key parameters at all.
        if (!policyDefinition.SecuredByObject.PrimaryKeyFields.ContainsKey(primaryKeyValue.ColumnName))
        {
          throw new Exception(String.Format(Resources.ErrorUnrecognizedFieldName, primaryKeyValue.ColumnName));
        }

        // The parameter list alternates name then value, for example ["Id", "42", "Region", "EU"]
        // for a two-part key. Dac reads it in pairs, so the order must be kept.
        params_item_id.Add(primaryKeyValue.ColumnName);
        params_item_id.Add(primaryKeyValue.ColumnValue);
      }

      IPolicyCompiler compiler = new PolicyCompiler();

      string sql = string.Empty;
      try
      {
        sql = compiler.GenerateGetAclUsersByKeys(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateGetAclUsersByKeys"), ex);
      }

      List<RowAccess> usersWithRowaccess = new List<RowAccess>();

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(CommandType.Text, sql, params_item_id))
        {
          var index_Id = reader.GetOrdinal("ID");
          var index_Fqn = reader.GetOrdinal("FQN");
          var index_Name = reader.GetOrdinal("Name");
          var index_Type = reader.GetOrdinal("Type");

          while (reader.Read())
          {
            string id = string.Empty;
            object value_Id = reader.GetValue(index_Id);
            // GetValue returns DBNull rather than null for SQL NULL, so the DBNull test is the one
            // that matters. Null identities and types become empty strings.
            if (value_Id != null)
            {
              if (!(value_Id is DBNull))
              {
                id = value_Id.ToString();
              }
            }

            string type = string.Empty;
            object value_Type = reader.GetValue(index_Type);
            if (value_Type != null)
            {
              if (!(value_Type is DBNull))
              {
                type = value_Type.ToString();
              }
            }

            usersWithRowaccess.Add(new RowAccess()
            {
              Id = id,
              Identifier = reader.GetString(index_Fqn),
              DisplayName = reader.GetString(index_Name),
              GroupType = type
            });
          }
        }
      }
      return usersWithRowaccess;
    }

    /// <summary>
    /// Add access/permission to an item in a policy to a list of users.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="primaryKeyValues">The PrimaryKey values for a row</param>
    /// <param name="usersToAdd">List of Users in the form of AccessorList</param>
    /// <param name="executedByFQN">The user request this Action</param>
    public void AddRowAccess(PolicyDefinition policyDefinition, IEnumerable<PrimaryKeyValue> primaryKeyValues, IEnumerable<RowAccess> usersToAdd, string executedByFQN)
    {
      List<object> SQLparameters = new List<object>();
      // Fixed parameters come first, key pairs after, and the user list last, all as name/value
      // pairs. The generated SQL binds them by name, so the set of names matters more than their
      // positions.
      SQLparameters.Add("UpdatedBy");
      SQLparameters.Add(executedByFQN);
      SQLparameters.Add("PolicyID");
      SQLparameters.Add(policyDefinition.PolicyGuid);

      foreach (PrimaryKeyValue primaryKeyValue in primaryKeyValues)
      {
        if (!policyDefinition.SecuredByObject.PrimaryKeyFields.ContainsKey(primaryKeyValue.ColumnName))
        {
          throw new Exception(String.Format(Resources.ErrorUnrecognizedFieldName, primaryKeyValue.ColumnName));
        }

        SQLparameters.Add(primaryKeyValue.ColumnName);
        SQLparameters.Add(primaryKeyValue.ColumnValue);
      }

      SQLparameters.Add("FQNList");
      // The users go in as one structured array parameter, so the whole list is inserted by a
      // single statement with no explicit transaction here.
      SQLparameters.Add(new PolicyUserAccessListDbArray(usersToAdd));

      IPolicyCompiler compiler = new PolicyCompiler();

      string sql = string.Empty;
      try
      {
        sql = compiler.GenerateInsertUsers_view1(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateInsertUsers_view1"), ex);
      }

      try
      {
        // The Dac is created inside the try, so a failure opening the connection is also wrapped
        // as a compiled-SQL error unless it is one of the rethrown authorization types.
        using (Dac dac = new Dac(dbName))
        {
          dac.ExecuteNonQuery(CommandType.Text, sql, SQLparameters);
        }
      }
      catch (Exception ex)
      {
        if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
        {
          throw;
        }

        throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateInsertUsers_view1"), ex);
      }
    }

    /// <summary>
    /// Deletes the access/permission for a group of users to an item in the policy.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="primaryKeyValues">The PrimaryKey values for a row</param>
    /// <param name="usersToDelete">List of Users in the form of AccessorList</param>
    /// <param name="executedByFQN">The user request this Action</param>
    public void DeleteRowAccess(PolicyDefinition policyDefinition, IEnumerable<PrimaryKeyValue> primaryKeyValues, IEnumerable<RowAccess> usersToDelete, string executedByFQN)
    {
      List<object> SQLparameters = new List<object>();
      SQLparameters.Add("UpdatedBy");
      SQLparameters.Add(executedByFQN);
      SQLparameters.Add("PolicyID");
      SQLparameters.Add(policyDefinition.PolicyGuid);

      foreach (PrimaryKeyValue primaryKeyValue in primaryKeyValues)
      {
        if (!policyDefinition.SecuredByObject.PrimaryKeyFields.ContainsKey(primaryKeyValue.ColumnName))
        {
          throw new Exception(String.Format(Resources.ErrorUnrecognizedFieldName, primaryKeyValue.ColumnName));
        }

        SQLparameters.Add(primaryKeyValue.ColumnName);
        SQLparameters.Add(primaryKeyValue.ColumnValue);
      }

      SQLparameters.Add("FQNList");
      SQLparameters.Add(new PolicyUserAccessListDbArray(usersToDelete));

      IPolicyCompiler compiler = new PolicyCompiler();
      string sql = null;
      try
      {
        sql = compiler.GenerateDeleteUsers_view1(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateDeleteUsers_view1"), ex);
      }

      // Unlike AddRowAccess, the Dac is created outside the try, so connection errors here
      // propagate unwrapped.
      using (Dac dac = new Dac(dbName))
      {
        try
        {
          dac.ExecuteNonQuery(CommandType.Text, sql, SQLparameters);
        }
        catch (Exception ex)
        {
          if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
          {
            throw;
          }

          throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateDeleteUsers_view1"), ex);
        }
      }
    }

    /// <summary>
    /// Gets the list of all the users along with number of items they have permissions to, for a policy.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>
    /// <param name="executedByFqn">The fully qualified name of the user making this request</param>
    /// <returns>a list of RowAccess containing the users assigned the access list</returns>
    public IEnumerable<RowAccess> GetPolicyRowAccessList(PolicyDefinition policyDefinition, string executedByFqn)
    {
      IPolicyCompiler compiler = new PolicyCompiler();
      string sql = string.Empty;

      try
      {
        sql = compiler.GenerateGetUsersWithAssignedSMOItemsCount(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateGetUsersWithAssignedSMOItemsCount"), ex);
      }

      List<RowAccess> usersWithRowaccess = new List<RowAccess>();

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          CommandType.Text, sql,
          "ExecutedBy", executedByFqn))
        {
          var index_IdentityID = reader.GetOrdinal("IdentityID");
          var index_Fqn = reader.GetOrdinal("FQN");
          var index_Name = reader.GetOrdinal("Name");
          var index_Type = reader.GetOrdinal("Type");
          var index_TotalAmountOfRowAssigned = reader.GetOrdinal("TotalAmountOfRowsAssigned");
          while (reader.Read())
          {
            string id = string.Empty;
            object value_Id = reader.GetValue(index_IdentityID);
            if (value_Id != null)
            {
              if (!(value_Id is DBNull))
              {
                id = value_Id.ToString();
              }
            }

            string type = string.Empty;
            object value_Type = reader.GetValue(index_Type);
            if (value_Type != null)
            {
              if (!(value_Type is DBNull))
              {
                type = value_Type.ToString();
              }
            }

            // The count is read through Convert.ToInt32 so it works whether the column comes back
            // as int or bigint. A value above Int32.MaxValue throws OverflowException, and null
            // becomes 0.
            int totalUserAssigned = 0;
            object value_TotalUserAssigned = reader.GetValue(index_TotalAmountOfRowAssigned);
            if (value_TotalUserAssigned != null)
            {
              if (!(value_TotalUserAssigned is DBNull))
              {
                totalUserAssigned = Convert.ToInt32(value_TotalUserAssigned);
              }
            }

            usersWithRowaccess.Add(new RowAccess()
            {
              Id = id,
              Identifier = reader.GetString(index_Fqn),
              DisplayName = reader.GetString(index_Name),
              GroupType = type,
              SecuredItemCount = totalUserAssigned
            });
          }
        }
      }
      return usersWithRowaccess;
    }

    /// <summary>
    /// Gets all the smartobjects that are part of a policy or all smartojects in the system.
    /// </summary>
    /// <param name="policyGuid">The policy unique identifier.</param>
    /// <returns>List of all the policy smartobjects.</returns>
    public List<PolicySmartObject> GetPolicySmartObjects(Guid? policyGuid = null)
    {
      List<PolicySmartObject> policySmartObjects = new List<PolicySmartObject>();

      using (Dac dac = new Dac(dbName))
      {
        // A null policyGuid is passed through as the parameter value; per the summary, the
        // procedure then returns the smart objects of all policies.
        using (IDataReader reader = dac.ExecuteReader(
          "[SmartBox].[GetPolicySmartObjects]",
          "PolicyId", policyGuid))
        {
          var index_ID = reader.GetOrdinal("ID");
          var index_PolicyID = reader.GetOrdinal("PolicyID");
          var index_AssociationID = reader.GetOrdinal("AssociationID");
          var index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGuid");
          var index_ParentID = reader.GetOrdinal("ParentID");
          var index_IsSecuredObject = reader.GetOrdinal("IsSecuredObject");
          var index_IsExtendedToObject = reader.GetOrdinal("IsExtendedToObject");
          var index_IsIntermediateExtendedToObject = reader.GetOrdinal("IsIntermediateExtendedToObject");
          var index_IsSecuredByObject = reader.GetOrdinal("IsSecuredByObject");
          var index_IsIntermediateSecuredByObject = reader.GetOrdinal("IsIntermediateSecuredByObject");

          while (reader.Read())
          {
            PolicySmartObject policySmartObject = new PolicySmartObject
            {
              ID = reader.GetGuid(index_ID),
              PolicyGuid = reader.GetGuid(index_PolicyID),
              SmartObjectGuid = reader.GetGuid(index_SmartObjectGuid),
              IsSecuredObject = reader.GetBoolean(index_IsSecuredObject),
              IsSecuredByObject = reader.GetBoolean(index_IsSecuredByObject),
              IsIntermediateSecuredByObject = reader.GetBoolean(index_IsIntermediateSecuredByObject),
              IsExtendedToObject = reader.GetBoolean(index_IsExtendedToObject),
              IsIntermediateExtendedToObject = reader.GetBoolean(index_IsIntermediateExtendedToObject)
            };

            // AssociationID and ParentID are set only when present, so rows without them keep the
            // PolicySmartObject defaults. The readers for secured-by and extended-to objects
            // instead write 0 and Guid.Empty.
            if (!reader.IsDBNull(index_AssociationID))
            {
              policySmartObject.AssociationID = reader.GetInt64(index_AssociationID);
            }

            if (!reader.IsDBNull(index_ParentID))
            {
              policySmartObject.ParentID = reader.GetGuid(index_ParentID);
            }

            policySmartObjects.Add(policySmartObject);
          }
        }
      }

      return policySmartObjects;
    }

    /// <summary>
    /// Gets the list of the smart object guids that are invalid for adding to the policy.
    /// </summary>
    /// <param name="policyId">The policy id.</param>
    /// <param name="smartObjects">The list of smart objects to evaluate.</param>
    /// <returns>List of the invalid smart object guids</returns>
    public IEnumerable<Guid> GetInvalidPolicyParticipants(Guid policyId, IEnumerable<AssociatedSmartObject> smartObjects)
    {
      List<Guid> invalidSmartObjectGuids = new List<Guid>();
      List<PolicySmartObject> policySmartObjects = new List<PolicySmartObject>();
      foreach (AssociatedSmartObject smartObject in smartObjects)
      {
        // Only the smart object guid is sent; the procedure checks each guid against the policy
        // and returns those it cannot accept. An empty input list still calls the procedure.
        policySmartObjects.Add(new PolicySmartObject { SmartObjectGuid = smartObject.SmartObjectGuid });
      }

      using (Dac dac = new Dac(dbName))
      {

        using (IDataReader reader = dac.ExecuteReader(
          "[SmartBox].[GetInvalidAssocationsForSetSecured]",
          "PolicyGuid", policyId,
          "SmartObjects", new PolicySmartObjectDbArray(policySmartObjects)))
        {
          var index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGuid");

          while (reader.Read())
          {
            // Duplicates in the input are not removed here, so the result may repeat a guid if the
            // procedure returns it more than once.
            invalidSmartObjectGuids.Add(reader.GetGuid(index_SmartObjectGuid));
          }
        }
      }

      return invalidSmartObjectGuids;
    }

    /// <summary>
    /// Gets the immediate family secureable objects for a smartobject.
    /// </summary>
    /// <param name="smartObjectGuid">The smart object unique identifier.</param>
    /// <param name="userFqn">The fully qualified name of the user (Used for authorization purposes/actions).
    /// Passing a null to this parameter, will bypass security.</param>
    /// <param name="level">0 is the immediate family/1, 2, 3 as relevant.</param>
    /// <returns>List of AssociatedSmartObject</returns>
    public IEnumerable<AssociatedSmartObject> GetSecureableObjects(Guid smartObjectGuid, string userFqn, int level = 0)
    {
      List<AssociatedSmartObject> associatedSmartObjects = new List<AssociatedSmartObject>();

      using (Dac dac = new Dac(dbName))
      {
        using (IDataReader reader = dac.ExecuteReader(
          "[SmartBroker].[GetDescendantSmartObjects]",
          "SmartObjectGUID", smartObjectGuid,
          "SessionUserFqn", userFqn,
          "Level", level))
        {
          var index_ID = reader.GetOrdinal("ID");
          var index_AssociationName = reader.GetOrdinal("AssociationName");
          var index_AssociationDisplayName = reader.GetOrdinal("DisplayName");
          var index_AssociationPath = reader.GetOrdinal("AssociationPath");
          var index_SmartObjectGuidPath = reader.GetOrdinal("SmartObjectGUIDPath");
          var index_SmartObjectGuid = reader.GetOrdinal("SmartObjectGUID");
          var index_SmartObjectName = reader.GetOrdinal("SmartObjectName");
          var index_SmartObjectDisplayName = reader.GetOrdinal("SmartObjectDisplayName");
          var index_RefSmartObjectGuid = reader.GetOrdinal("RefSmartObjectGUID");
          var index_RefSmartObjectName = reader.GetOrdinal("RefSmartObjectName");
          var index_RefSmartObjectDisplayName = reader.GetOrdinal("RefSmartObjectDisplayName");
          var index_SmartObjectNamePath = reader.GetOrdinal("SmartObjectNamePath");
          var index_AssociationType = reader.GetOrdinal("AssociationType");
          var index_AssociationProperty = reader.GetOrdinal("Property");
          var index_AssociationRefProperty = reader.GetOrdinal("RefProperty");
          var index_Level = reader.GetOrdinal("Level");
          var index_AssociationIdPath = reader.GetOrdinal("AssociationPathIds");
          var index_SmartObjectDisplayNamePath = reader.GetOrdinal("SmartObjectDisplayNamePath");

          while (reader.Read())
          {
            var associatedSmartObject = new AssociatedSmartObject
            {
              AssociationId = reader.GetInt64(index_ID),
              AssociationName = reader.GetString(index_AssociationName),
              AssociationDisplayName = reader.GetString(index_AssociationDisplayName),
              AssociationPath = reader.GetString(index_AssociationPath),
              SmartObjectGuidPath = reader.GetString(index_SmartObjectGuidPath),
              SmartObjectGuid = reader.GetGuid(index_SmartObjectGuid),
              SmartObjectSystemName = reader.GetString(index_SmartObjectName),
              SmartObjectDisplayName = reader.GetString(index_SmartObjectDisplayName),
              RefSmartObjectGuid = reader.GetGuid(index_RefSmartObjectGuid),
              RefSmartObjectSystemName = reader.GetString(index_RefSmartObjectName),
              RefSmartObjectDisplayName = reader.GetString(index_RefSmartObjectDisplayName),
              SmartObjectNamePath = reader.GetString(index_SmartObjectNamePath),
              AssociationType = reader.GetString(index_AssociationType),
              Property = reader.GetString(index_AssociationProperty),
              RefProperty = reader.GetString(index_AssociationRefProperty),
              Level = reader.GetInt32(index_Level),
              AssociationIdPath = reader.GetString(index_AssociationIdPath),
              SmartObjectDisplayNamePath = reader.GetString(index_SmartObjectDisplayNamePath)
            };
            associatedSmartObjects.Add(associatedSmartObject);
          }
        }
      }

      return associatedSmartObjects;
    }

    /// <summary>
    /// Gives a given user access to a specific item in an Acl rule.
    /// </summary>
    /// <param name="policyDefinition">The policy definition.</param>
    /// <param name="userIdToAddAccessTo">The users id to grant access to.</param>
    /// <param name="primaryKeyValuesJson">The primary keys ids of the item.</param>
    /// <param name="executedByFqn">The execute by FQN, ie the authenticated user.</param>
    public void AddRowAccessRoleView(PolicyDefinition policyDefinition, int userIdToAddAccessTo, string primaryKeyValuesJson, string executedByFqn)
    {
      IPolicyCompiler compiler = new PolicyCompiler();
      string sql = string.Empty;

      try
      {
        sql = compiler.GenerateAClTableInsertUsers_View2(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateAClTableInsertUsers_View2"), ex);
      }

      var SQLparameters = new List<object>();
      SQLparameters.Add("UpdatedBy");
      SQLparameters.Add(executedByFqn);
      SQLparameters.Add("PolicyID");
      SQLparameters.Add(policyDefinition.PolicyGuid);
      // The item is identified by a single JSON string of its key values rather than one parameter
      // per key column, and it is passed through unchecked. The generated SQL is responsible for
      // parsing and matching it.
      SQLparameters.Add("JSON");
      SQLparameters.Add(primaryKeyValuesJson);
      SQLparameters.Add("IdentityID");
      SQLparameters.Add(userIdToAddAccessTo);

      using (Dac dac = new Dac(dbName))
      {
        try
        {
          dac.ExecuteNonQuery(CommandType.Text, sql, SQLparameters);
        }
        catch (Exception ex)
        {
          if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
          {
            throw;
          }

          throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateAClTableInsertUsers_View2"), ex);
        }
      }
    }

    /// <summary>
    /// Takes away specific users access to a specific item in an Acl rule.
    /// </summary>
    /// <param name="policyDefinition">The policy definition.</param>
    /// <param name="userIdToRevokeAccessFrom">The user id to revoke permissions from.</param>
    /// <param name="primaryKeyValuesJson">The primary keys ids of the item.</param>
    /// <param name="executedByFqn">The executed by FQN, ie the authenticated user.</param>
    public void RemoveRowAccessRoleView(PolicyDefinition policyDefinition, int userIdToRevokeAccessFrom, string primaryKeyValuesJson, string executedByFqn)
    {
      IPolicyCompiler compiler = new PolicyCompiler();
      string sql = string.Empty;
      try
      {
        sql = compiler.GenerateACLTableDeleteUsers_View2(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateACLTableDeleteUsers_View2"), ex);
      }

      var SQLparameters = new List<object>();
      SQLparameters.Add("UpdatedBy");
      SQLparameters.Add(executedByFqn);
      SQLparameters.Add("PolicyID");
      SQLparameters.Add(policyDefinition.PolicyGuid);
      SQLparameters.Add("JSON");
      // The same parameter shape as AddRowAccessRoleView, so one compiler convention serves both
      // grant and revoke.
      SQLparameters.Add(primaryKeyValuesJson);
      SQLparameters.Add("IdentityID");
      SQLparameters.Add(userIdToRevokeAccessFrom);

      using (Dac dac = new Dac(dbName))
      {
        try
        {
          dac.ExecuteNonQuery(CommandType.Text, sql, SQLparameters);
        }
        catch (Exception ex)
        {
          if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
          {
            throw;
          }

          throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateACLTableDeleteUsers_View2"), ex);
        }
      }
    }

   
    /// <summary>
    /// Deletes the access/permission for a list of users to all the items in the policy.
    /// </summary>
    /// <param name="policyDefinition">Definition of the Policy</param>    
    /// <param name="usersToDelete">List of Users in the form of AccessorList</param>
    /// <param name="executedByFqn">The fully qualified name of the user making this request</param>
    public void DeleteAllRowAccessForUsers(PolicyDefinition policyDefinition, IEnumerable<RowAccess> usersToDelete, string executedByFqn)
    {
      List<object> SQLparameters = new List<object>();
      SQLparameters.Add("UpdatedBy");
      SQLparameters.Add(executedByFqn);
      SQLparameters.Add("PolicyID");
      SQLparameters.Add(policyDefinition.PolicyGuid);
      // No item keys are sent, so the generated statement removes the listed users from every item
      // in the policy, as the summary states.
      SQLparameters.Add("FQNList");
      SQLparameters.Add(new PolicyUserAccessListDbArray(usersToDelete));

      IPolicyCompiler compiler = new PolicyCompiler();
      string sql = null;
      try
      {
        sql = compiler.GenerateACLTableDeleteUsersWithAllData(policyDefinition);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format(Resources.ErrorSqlCompilation, "GenerateACLTableDeleteUsersWithAllData"), ex);
      }

      using (Dac dac = new Dac(dbName))
      {
        try
        {
          // It runs as a single statement outside any explicit transaction, so it succeeds or
          // fails as one unit only to the extent the generated SQL itself does.
          dac.ExecuteNonQuery(CommandType.Text, sql, SQLparameters);

        }
        catch (Exception ex)
        {
          if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
          {
            throw;
          }

          throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "GenerateACLTableDeleteUsersWithAllData"), ex);
        }
      }
    }

    /// <summary>
    /// Adds immediate extended to objects based on the user's selected immediate extended to parents. 
    /// It also sets the immediate Secured By to none. Any child extended to object must follow the enforced rules.
    /// </summary>
    /// <param name="securedByObjects">List of Secured By objects with association information thastr need to be set for a policy.</param>    
    /// <param name="policyDefinition">Definition of the Policy</param>    
    /// <param name="updatedByFqn">The fully qualified name of the user updating the Policies.</param>
    /// <param name="isPolicyEnabled">if set to <c>true</c> [is policy enabled].</param>
    /// <param name="setAssociationProtectionState">Action to set association protection state</param>
    /// <param name="isAdding">if set to <c>true</c> [is adding].</param>
    public void SetExtendedObjects(IList<PolicySmartObject> securedByObjects, PolicyDefinition policyDefinition,
      string updatedByFqn, bool isPolicyEnabled, Action setAssociationProtectionState, bool isAdding = true)
    {
      if (setAssociationProtectionState == null)
      {
        throw new ArgumentNullException(nameof(setAssociationProtectionState));
      }
      // The non-short-circuit "&" evaluates both operands, which is harmless here because both are
      // side-effect free. The check throws only when adding with no children; a removal (isAdding
      // false) with null children still proceeds and only updates the stored tree.
      if (policyDefinition.SecuredObject.ImmediateChildren == null & isAdding)
      {
        throw new Exception("No SecuredObject children found");
      }
      
      using (Dac dac = new Dac(dbName))
      {
        dac.ExecuteInTransaction(AmbientTransactionOption.New, (trans) =>
        {
          // The second constructor argument "true" marks the array as an extend-to tree.
          // SetSecuredByObjects builds the same array type without it, so the two calls are not
          // interchangeable.
          dac.ExecuteNonQuery("[Smartbox].[SetExtendedToObjects]",
            "ExtendToObjectTree", new PolicySmartObjectDbArray(securedByObjects, true),
            "PolicyID", policyDefinition.PolicyGuid,
            "UpdatedBy", updatedByFqn);
          // Compiled SQL is generated only when there are children to extend to. Otherwise the
          // stored procedure call alone updates the policy's extended-to rows, and the
          // protection-state callback still runs.
          if (policyDefinition.SecuredObject.ImmediateChildren != null)
          {
            IPolicyCompiler compiler = new PolicyCompiler();
            List<string> sqlStatements = new List<string>();

            try
            {
              sqlStatements.AddRange(compiler.GenerateSetExtendedTo(policyDefinition, isPolicyEnabled));
            }
            catch (Exception ex)
            {
              throw new Exception(String.Format(Resources.ErrorSqlCompilation, "CreateExtendedObjects"), ex);
            }

            foreach (string strSql in sqlStatements)
            {
              try
              {
                dac.ExecuteNonQuery(CommandType.Text, strSql);
              }
              catch (Exception ex)
              {
                if ((ex is AuthorizationException) || (ex is UnauthorizedActionException) || (ex is IdentityNotFoundException))
                {
                  throw;
                }

                throw new Exception(String.Format(Resources.ErrorCompiledSqlExecution, "CreateExtendedObjects"), ex);
              }
            }
          }

          // The callback runs inside the transaction after all SQL has succeeded. If it throws,
          // Commit is never reached and the database changes are not committed.
          setAssociationProtectionState();

          trans.Commit();
        });
        if (policyDefinition.SecuredObject.ImmediateChildren != null)
        {
          // Runs only after the commit, and only when the secured object has children, matching
          // the check inside the transaction. It walks the whole tree of extended objects, not
          // just the immediate children.
          CallAllExtendedToObjects(policyDefinition.SecuredObject.ImmediateChildren, dac);
        }
      }
    }
    
    /// <summary>
    /// Call all the extended to objects.  Simply used to populate the SQL engine's execution plan cache.
    /// </summary>
    /// <param name="extendedToObjects">The extended to objects.</param>
    /// <param name="dac">The dac.</param>
    private void CallAllExtendedToObjects(IList<PolicyObject> extendedToObjects, Dac dac)
    {
      foreach (var extendedToObject in extendedToObjects)
      {
        //Attempt to resolve the SQL object to flush the SQL plan cache.
        //NB. this is not guaranteed to succeed due to privilege issues, 
        //but should in future releases of SQL Server due to clean-up.
        try
        {
          // Each object is touched independently, so one failure, for example a permission error
          // on a single view, does not stop the rest of the tree from being visited.
          dac.ExecuteNonQuery(CommandType.Text,
            $"select top 1 1 from [{QuoteIdentifier(extendedToObject.Schema)}].[{QuoteIdentifier(extendedToObject.Name)}]");
        }
        catch (Exception) { }
        if (extendedToObject.ImmediateChildren != null)
        {
          // Recursion depth equals the depth of the extended-to tree. Shared children are visited
          // again each time they appear, because nothing here records visited objects.
          CallAllExtendedToObjects(extendedToObject.ImmediateChildren, dac);
        }
      }
    }

    /// <summary>
    /// Escapes a name for use inside a bracket-delimited SQL identifier.
    /// </summary>
    /// <param name="name">The schema or object name.</param>
    /// <returns>The name with closing brackets doubled.</returns>
    private static string QuoteIdentifier(string name)
    {
      // Doubling "]" keeps a name inside the bracket-delimited identifier it is placed in, so a
      // name such as "a]b" becomes "a]]b" and cannot close the bracket early. A null name becomes
      // an empty string rather than throwing, which yields "[]" in the generated SQL and makes the
      // cache-warming select fail inside its own empty catch.
      return (name ?? string.Empty).Replace("]", "]]");
    }
    #endregion
  }
}
