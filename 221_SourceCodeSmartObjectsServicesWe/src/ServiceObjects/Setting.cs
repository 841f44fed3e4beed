/*
 * Exposes stored name/value settings as a service object with Load, GetList and Save methods
 * backed by IK2DbContext. Reads map each data model into a new Setting instance. Save builds a
 * data model from this instance's properties, stamps it with the current UTC time and attaches the
 * clear-property list from ServiceConfiguration. Each of the three service methods requires server
 * admin or the matching Read or Write permission.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Contexts;
  using Data.Models;
  using Interfaces;
  using ServiceSDK.Attributes;
  using ServiceSDK.Objects;
  using ServiceSDK.Types;
  using Extensions;
  using Security;

  [ServiceObject(ServiceObjectName, ServiceObjectDisplayName, null)]
  public class Setting : ISetting
  {
    internal const string ServiceObjectName = "com_K2_System_WebAPI_ServiceObject_Setting";
    internal const string ServiceObjectDisplayName = "Setting";
    private const string NameProperty = nameof(Name);
    private const string DescriptionProperty = nameof(Description);
    private const string ValueProperty = nameof(Value);
    private readonly IK2DbContext _k2DbContext;
    /// <summary>
    /// Backing field for LastModified, which always holds a value passed through EnsureUtc.
    /// </summary>
    private DateTime _lastModified;

    public Setting() : this(null) { }

    /// <summary>
    /// A null context is replaced with a new K2DbContext.
    /// </summary>
    public Setting(IK2DbContext k2DbContext) => _k2DbContext = k2DbContext ?? new K2DbContext();

    public ServiceConfiguration ServiceConfiguration { get; set; }

    [Property(NameProperty, SoType.Text, NameProperty, null)]
    public string Name { get; set; }

    [Property(DescriptionProperty, SoType.Text, DescriptionProperty, null)]
    public string Description { get; set; }

    [Property(ValueProperty, SoType.Text, ValueProperty, null)]
    public string Value { get; set; }

    [Property("LastModified", SoType.DateTime, "LastModified", null)]
    public DateTime LastModified
    {
      get => _lastModified;
      set => _lastModified = value.EnsureUtc();
    }

    [AccessMethod(RequiredPermissions = new[] { ActionName.Read }, CheckServerAdmin = true)]
    [Method("Load", MethodType.Read, "Load", null, new[] { NameProperty }, new[] { NameProperty }, new[] { NameProperty, DescriptionProperty, ValueProperty })]
    public ISetting Get() => MapToServiceObject(_k2DbContext.GetSetting(Name));

    [AccessMethod(RequiredPermissions = new[] { ActionName.Read }, CheckServerAdmin = true)]
    [Method("GetList", MethodType.List, "GetList", null, new string[] { }, new string[] { }, new[] { NameProperty, DescriptionProperty, ValueProperty })]
    public IList<ISetting> List() => MapToServiceObject(_k2DbContext.GetSettings());

    [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
    [Method("Save", MethodType.Update, "Save", null, new[] { NameProperty }, new[] { NameProperty, DescriptionProperty, ValueProperty }, new[] { NameProperty, DescriptionProperty, ValueProperty })]
    public void Update() => _k2DbContext.UpdateSetting(MapToDataModel());

    /// <summary>
    /// Two settings are equal when the other object is a Setting with the same Description, Name
    /// and Value. LastModified and ServiceConfiguration are not compared.
    /// </summary>
    public override bool Equals(object obj) => !(!(obj is Setting setting) || setting.Description != Description || setting.Name != Name || setting.Value != Value);

    /// <summary>
    /// A constant hash keeps every pair of equal instances hashing alike, whatever their field
    /// values.
    /// </summary>
    public override int GetHashCode() => 0;

    /// <summary>
    /// Each item is mapped on its own, so a null entry in the list stays null in the result.
    /// </summary>
    private IList<ISetting> MapToServiceObject(IList<Data.Models.Setting> settings) => settings?.Select(setting => MapToServiceObject(setting))?.ToList();

    private ISetting MapToServiceObject(Data.Models.Setting setting) =>
    setting == null ? null : new Setting { Name = setting.Name, Description = setting.Description, Value = setting.Value, LastModified = setting.LastModified };

    private Data.Models.Setting MapToDataModel()
    {
      // ClearProperties is read from ServiceConfiguration, so it must be set before Save. The
      // timestamp is always the save time.
      return new Data.Models.Setting
      {
        ClearProperties = ServiceConfiguration.GetClearProperties(),
        Description = Description,
        Name = Name,
        Value = Value,
        LastModified = DateTime.UtcNow
      };
    }
  }
}
