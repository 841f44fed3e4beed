/*
 * Models a workflow user with name, FQN, label, email, manager, description and display name,
 * filled from JSON, from a workflow client User or from a bare name. DisplayName is lazy: when no
 * name is set it asks the static DisplayNameResolver with the FQN and caches the answer.
 * LookupPropertyValue reads one field by its exact property name, and WriteJson writes only the
 * non-empty fields as an object.
 */
using System;
using System.Diagnostics;
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
  [DebuggerDisplay("Name={Name}, DisplayName={DisplayName}, FQN={FQN}")]
  internal class BrokerProcessInstanceUser
  {
    private string _displayName;
    /// <summary>
    /// Non-null once the resolver has run, which stops further resolver calls even when it returned
    /// an empty string; a null result lets the next read call it again.
    /// </summary>
    private string _resolvedDisplayName;

    /// <summary>
    /// Called directly by the DisplayName getter whenever no display name is stored and nothing has
    /// been resolved yet.
    /// </summary>
    internal static Func<string, string> DisplayNameResolver { get; set; }

    public string DisplayName
    {
      get
      {
        // Example: with no display name and a resolver returning "Jo", both fields become "Jo" and
        // later reads return it without calling the resolver.
        if (string.IsNullOrEmpty(this._displayName) && this._resolvedDisplayName == null)
        {
          this._resolvedDisplayName = BrokerProcessInstanceUser.DisplayNameResolver(this.FQN);
          this._displayName =   this._resolvedDisplayName;
        }
        return this._displayName;
      }
      set
      {
        // Any assignment, even null, clears the resolved marker, so a later read with an empty
        // name calls the resolver again.
        this._displayName = value;
        this._resolvedDisplayName = null;
      }
    }

    public string FQN { get; set; }

    public string Label { get; set; }

    public string Email { get; set; }

    public string Manager { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    internal BrokerProcessInstanceUser()
    {
    }

    internal BrokerProcessInstanceUser(JsonReader reader)
    {
      this.ReadJson(reader);
    }

    /// <summary>
    /// This reader neither reads the opening brace nor the closing one: the caller must place the
    /// reader inside the object and read its end afterwards. Unknown names throw
    /// NotSupportedException.
    /// </summary>
    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        string str = reader.ReadName();
        switch (str.ToUpperInvariant())
        {
          case "FQN":
            this.FQN = reader.ReadString();
            break;
          case "LABEL":
            this.Label = reader.ReadString();
            break;
          case "EMAIL":
            this.Email = reader.ReadString();
            break;
          case "MANAGER":
            this.Manager = reader.ReadString();
            break;
          case "DISPLAYNAME":
            this.DisplayName = reader.ReadString();
            break;
          case "NAME":
            this.Name = reader.ReadString();
            break;
          case "DESCRIPTION":
            this.Description = reader.ReadString();
            break;
          default:
            throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", (object) this.GetType().FullName, (object) str));
        }
      }
    }

    /// <summary>
    /// Copying DisplayName goes through the getter, which can call the resolver on this instance,
    /// and then through the setter, which clears the clone's resolved marker.
    /// </summary>
    internal virtual object Clone()
    {
      BrokerProcessInstanceUser instanceUser = (BrokerProcessInstanceUser) this.MemberwiseClone();
      instanceUser.FQN = this.FQN;
      instanceUser.Label = this.Label;
      instanceUser.Email = this.Email;
      instanceUser.Manager = this.Manager;
      instanceUser.DisplayName = this.DisplayName;
      instanceUser.Name = this.Name;
      instanceUser.Description = this.Description;
      return (object) instanceUser;
    }

    #region Workflow Client

    internal virtual void LoadFromWorkflowClient(User user)
    {
      this.FQN = user.FQN;
      this.Label = user.UserLabel;
      this.Email = user.Email;
      this.Manager = user.Manager;
      this.DisplayName = user.DisplayName;
      this.Name = user.Name;
      this.Description = user.Description;
    }

    internal virtual void LoadFromWorkflowClient(string name)
    {
      this.Name = name;
    }

    #endregion

    /// <summary>
    /// Names match case-sensitively, unlike ReadJson; an unknown name gives null.
    /// </summary>
    internal string LookupPropertyValue(string propertyName)
    {
      switch (propertyName)
      {
        case "FQN":
          return this.FQN;
        case "Label":
          return this.Label;
        case "Email":
          return this.Email;
        case "Manager":
          return this.Manager;
        case "DisplayName":
          return this.DisplayName;
        case "Name":
          return this.Name;
        case "Description":
          return this.Description;
        default:
          return (string) null;
      }
    }

    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));
      writer.WriteStartObject();
      // Null or empty fields are left out, so an all-empty user is written as an empty object.
      if (!string.IsNullOrEmpty(this.FQN))
        writer.WriteNameValue("FQN", this.FQN);
      if (!string.IsNullOrEmpty(this.Label))
        writer.WriteNameValue("Label", this.Label);
      if (!string.IsNullOrEmpty(this.Email))
        writer.WriteNameValue("Email", this.Email);
      if (!string.IsNullOrEmpty(this.Manager))
        writer.WriteNameValue("Manager", this.Manager);
      if (!string.IsNullOrEmpty(this.DisplayName))
        writer.WriteNameValue("DisplayName", this.DisplayName);
      if (!string.IsNullOrEmpty(this.Name))
        writer.WriteNameValue("Name", this.Name);
      if (!string.IsNullOrEmpty(this.Description))
        writer.WriteNameValue("Description", this.Description);
      writer.WriteEndObject();
    }
  }
}
