using System;
using System.IO;
using System.Runtime.Serialization;
using SourceCode.ComponentModel;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Deployment.Management
{
  /// <summary>
  /// Represents data that is contained within an open session.
  /// </summary>
  [Serializable]
  public class SessionData : ISerializable
  {
    /// <summary>
    /// The result collections are null when the options that built this object left them out.
    /// </summary>
    IValidationResults _valiResults;
    IComparisonResults _comResults;
    IDeploymentResults _depResults;
    /// <summary>
    /// Exactly one of _model and _definitionStream is set, chosen by IncludeDefinitions.
    /// </summary>
    IModel _model;
    MemoryStream _definitionStream;
    OpenSessionOptions _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionData"/> class.
    /// </summary>
    public SessionData()
    {
    }

    /// <summary>
    /// Captures a session for transfer. Each result collection is included only when its flag is
    /// set in options. The collections are taken by reference, not copied.
    /// </summary>
    public SessionData(Session session, OpenSessionOptions options):this()
    {
      SessionName = session.Name;
      SessionOwner = session.SessionOwner;
      _options = options;

      _valiResults = (options & OpenSessionOptions.ValidationResults) == OpenSessionOptions.ValidationResults
                 ? session.ValidationResults
                 : null;

      _comResults = (options & OpenSessionOptions.ComparisonResults) == OpenSessionOptions.ComparisonResults
                  ? session.ComparisonResults
                  : null;

      _depResults = (options & OpenSessionOptions.DeploymentResults) == OpenSessionOptions.DeploymentResults
                  ? session.DeploymentResults
                  : null;

      // With IncludeDefinitions the model is saved to a stream. The stream is left positioned at
      // its end, so readers must rewind it, as ClientSession does.
      if ((_options & OpenSessionOptions.IncludeDefinitions) == OpenSessionOptions.IncludeDefinitions)
      {
        _definitionStream = new MemoryStream();
        session.Model.Save(_definitionStream);
      }
      else
        _model = session.Model;
    }

    /// <summary>
    /// Deserialization constructor. The keys and the IncludeDefinitions branch must stay in step
    /// with GetObjectData.
    /// </summary>
    protected SessionData(SerializationInfo info, StreamingContext context)
    {
      SessionName = info.GetString("SessionName");
      SessionOwner = (FQName)info.GetValue("SessionOwner", typeof(FQName));
      _valiResults = (IValidationResults)info.GetValue("ValidationResults", typeof(IValidationResults));
      _comResults = (IComparisonResults)info.GetValue("ComparisonResults", typeof(IComparisonResults));
      _depResults = (IDeploymentResults)info.GetValue("DeploymentResults", typeof(IDeploymentResults));
      _options = (OpenSessionOptions)info.GetValue("Options", typeof(OpenSessionOptions));

      if ((_options & OpenSessionOptions.IncludeDefinitions) == OpenSessionOptions.IncludeDefinitions)
        _definitionStream = (MemoryStream)info.GetValue("ModelStream", typeof(MemoryStream));
      else
        _model = (Model)info.GetValue("Model", typeof(IModel));
    }

    /// <summary>
    /// Gets the session owner.
    /// </summary>
    public FQName SessionOwner { get; private set; }

    /// <summary>
    /// Gets the session name.
    /// </summary>
    public string SessionName { get; private set; }

    /// <summary>
    /// Gets the validation results.
    /// </summary>
    public IValidationResults ValidationResults { get { return _valiResults; } }

    /// <summary>
    /// Gets the comparison results.
    /// </summary>
    public IComparisonResults ComparisonResults { get { return _comResults; } }

    /// <summary>
    /// Gets the deployment results.
    /// </summary>
    public IDeploymentResults DeploymentResults { get { return _depResults; } }

    /// <summary>
    /// Gets the model.
    /// </summary>
    public IModel Model { get { return _model; } }

    /// <summary>
    /// Gets the defined options when the session was originally opened.
    /// </summary>
    public OpenSessionOptions Options { get { return _options; } }

    /// <summary>
    /// Gets the model stream.
    /// </summary>
    public MemoryStream ModelStream { get { return _definitionStream; } }

    #region Implementation of ISerializable

    /// <summary>
    /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
    /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
    /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.
    /// </exception>
    /// <PermissionSet>
    ///   <IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"/>
    ///   <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/>
    /// </PermissionSet>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("SessionName", SessionName);
      info.AddValue("SessionOwner", SessionOwner, typeof(FQName));
      info.AddValue("ValidationResults", _valiResults);
      info.AddValue("ComparisonResults", _comResults);
      info.AddValue("DeploymentResults", _depResults);
      // Options are written as well, because the reading constructor uses them to decide whether
      // to read ModelStream or Model.
      info.AddValue("Options", _options);

      if ((_options & OpenSessionOptions.IncludeDefinitions) == OpenSessionOptions.IncludeDefinitions)
        info.AddValue("ModelStream", _definitionStream);
      else
        info.AddValue("Model", _model);
    }

    #endregion
  }
}
