/*
 * Turns SmartObject list and capture results into broker objects whose fields hold strings in
 * invariant formats, writing file and image content to a hash-named file cache along the way. For
 * list methods, ToListResults opens a reader, optionally paged, and converts each row with
 * ToObjectResults. Each property value comes from the reader-based ReturnPropertyValue, which
 * falls back to the SmartProperty-based overload for types it does not handle itself. For joins,
 * each row also gets one child object per join. Capture results go through ToCaptureResults, which
 * formats return properties straight from the executed method. Configuration flags are read lazily
 * from app settings and cached, so instance properties such as TargetControl and CurrentViewType
 * should be set before the first conversion.
 */
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.Xml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

namespace SourceCode.Forms.AppFramework
{
  /// <summary>
  /// Also serves as the ISmartObjectPropertyResolver, exposing property name and value formatting
  /// to callers outside this class.
  /// </summary>
  internal class FormsApiToXml : ISmartObjectPropertyResolver
  {
    /// <summary>
    /// Pool of hash algorithm instances shared by every caller of OutputFileAndReturnRuntimeValue.
    /// An instance is taken while hashing and returned afterwards, so concurrent requests never use
    /// the same HashAlgorithm at once.
    /// </summary>
    private static ConcurrentBag<HashAlgorithm> _hashers = new ConcurrentBag<HashAlgorithm>();

    /// <summary>
    /// Nullable backing fields act as "not read yet" markers. Each property fills its field on
    /// first access and keeps that value for the life of the instance.
    /// </summary>
    private bool? _outputFiles;
    /// <summary>
    /// Static, so the algorithm name is shared by every instance once it has been read or set.
    /// </summary>
    private static string _fileCacheHashAlgorithm;
    private bool? _listFileCacheEnabled;
    private bool? _lowercaseBooleanValuesInListMethodResults;

    internal const string TRUELOWER = "true";
    internal const string FALSELOWER = "false";

    internal static string FileCacheHashAlgorithm
    {
      // An empty or null value forces a fresh read of Forms.Runtime.FileCacheHashAlgorithm, with
      // SHA1 used when the setting is absent. Setting the property to empty therefore makes the
      // next get re-read configuration.
      get
      {
        if (string.IsNullOrEmpty(_fileCacheHashAlgorithm))
        {
          _fileCacheHashAlgorithm = ConfigurationManager.AppSettings["Forms.Runtime.FileCacheHashAlgorithm"] ?? "SHA1";
        }

        return _fileCacheHashAlgorithm;
      }
      set => _fileCacheHashAlgorithm = value;
    }

    internal bool ListFileCacheEnabled
    {
      get
      {
        if (!_listFileCacheEnabled.HasValue)
        {
          // The setting defaults to "true". It is lowercased because XmlConvert.ToBoolean accepts
          // only lowercase "true"/"false" or "1"/"0". For example, "True" parses, while a value
          // such as "yes" throws FormatException.
          _listFileCacheEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ListFileCacheEnabled"] ?? TRUELOWER).ToLowerInvariant());
        }

        return _listFileCacheEnabled.Value;
      }
      set => _listFileCacheEnabled = value;
    }

    internal bool LowercaseBooleanValuesInListMethodResults
    {
      get
      {
        if (!_lowercaseBooleanValuesInListMethodResults.HasValue)
        {
          // Same parsing as ListFileCacheEnabled. When true, YesNo values read from a list reader
          // are emitted as "true"/"false" instead of "True"/"False".
          _lowercaseBooleanValuesInListMethodResults = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.LowercaseBooleanValuesInListMethodResults"] ?? TRUELOWER).ToLowerInvariant());
        }

        return _lowercaseBooleanValuesInListMethodResults.Value;
      }
      set => _lowercaseBooleanValuesInListMethodResults = value;
    }

    private bool OutputFiles
    {
      // Computed once and cached, so TargetControl and CurrentViewType must already be set when it
      // is first read; later changes are ignored. With the list file cache on, files are written
      // whenever no target control is given. With it off, files are written only for capture views
      // with no target control.
      get
      {
        if (!_outputFiles.HasValue)
        {
          if (this.ListFileCacheEnabled)
          {
            _outputFiles = string.IsNullOrEmpty(this.TargetControl);
          }
          else
          {
            _outputFiles = this.CurrentViewType == FormRuntime.TypeOfView.Capture && string.IsNullOrEmpty(this.TargetControl);
          }
        }

        return _outputFiles.Value;
      }
    }

    internal bool ContainsComposite { get; set; }
    internal SmartObject SmartObjectToConvert { get; set; }
    internal SmartObjectClientServer Server { get; set; }
    internal SmartObject SmartObjectDefinition { get; set; }
    internal JoinDetails JoinDetailsDefinition { get; set; }
    internal bool IncludeSuccessMessage { get; set; }
    internal int PageNumber { get; set; }
    internal int PageSize { get; set; }
    internal string TargetControl { get; set; }
    internal FormRuntime.TypeOfView CurrentViewType { get; set; }
    internal Guid InstanceGuid { get; set; }
    internal bool RuntimeListViewRowCount { get; set; }

    /// <summary>
    /// Returns the Reader for the datasource
    /// </summary>
    /// <returns>SmartObjectReader</returns>
    private SmartObjectReader GetSmartObjectReader(ExecuteListReaderOptions options)
    {
      // If it's a join, get the reader from the join details object
      if (this.JoinDetailsDefinition != null)
      {
        return this.Server.ExecuteListReader(this.JoinDetailsDefinition, options);
      }

      // SmartObject list method
      if (this.SmartObjectDefinition != null)
      {
        return this.Server.ExecuteListReader(this.SmartObjectDefinition, options);
      }

      throw new Exception(Resources.SOAPI.errSO);
    }

    /// <summary>
    /// Gets the SO property value
    /// </summary>
    private string ReturnPropertyValue(SmartObjectReader reader, SmartObject smartObjectdefinition, SmartProperty smartprop)
    {
      string resultName = smartObjectdefinition.ResultName;
      string propertyName = smartprop.Metadata.DisplayName;
      string result = string.Empty;

      // Join readers qualify column names with the owning object's result name. For example,
      // result name "Customer" and display name "Name" give the column "Customer.Name".
      if (!string.IsNullOrEmpty(resultName) && this.JoinDetailsDefinition != null)
      {
        propertyName = resultName + "." + smartprop.Metadata.DisplayName;
      }

      int ordinal = reader.GetOrdinal(propertyName);

      if (ordinal >= 0)
      {
        if (reader.IsDBNull(ordinal))
        {
          result = string.Empty;
        }
        else
        {
          switch (smartprop.Type)
          {
            // Strings
            case PropertyType.Text:
            case PropertyType.Memo:
              result = reader.GetString(ordinal);
              break;

            // Numbers
            case PropertyType.Decimal:
              result = reader.GetDecimal(ordinal).ToString(CultureInfo.InvariantCulture);
              break;
            case PropertyType.Number:
            case PropertyType.Autonumber:
              result = reader.GetInt64(ordinal).ToString(CultureInfo.InvariantCulture);
              break;

            // Boolean String
            case PropertyType.YesNo:
              // bool.ToString yields "True" or "False". These are lowercased only when
              // LowercaseBooleanValuesInListMethodResults is on.
              result = reader.GetBoolean(ordinal).ToString(CultureInfo.InvariantCulture);
              if (this.LowercaseBooleanValuesInListMethodResults)
              {
                result = result.ToLowerInvariant();
              }

              break;
            // Format Date
            case PropertyType.DateTime:
              DateTime rs = reader.GetDateTime(ordinal);
              // DateTime values are converted to UTC before formatting. Date values below are
              // formatted as read, so their calendar day is not shifted.
              rs = rs.ToUniversalTime();
              result = rs.ToString(DateFormatStrings.DateTime, CultureInfo.InvariantCulture);
              break;
            case PropertyType.Date:
              rs = reader.GetDateTime(ordinal);
              result = rs.ToString(DateFormatStrings.Date, CultureInfo.InvariantCulture);
              break;

            // Format Time
            case PropertyType.Time:
              // The raw value must be a TimeSpan; any other type throws InvalidCastException here.
              result = ((TimeSpan)reader.GetValue(ordinal)).ToString(TimeFormatStrings.Time, CultureInfo.InvariantCulture);
              break;

            // GUID
            case PropertyType.Guid:
            case PropertyType.AutoGuid:
              result = reader.GetGuid(ordinal).ToString();
              break;

            // Other types, such as File, Image, HyperLink and MultiValue, are read as a string and
            // stored in smartprop.Value. This overwrites the property's current value, and the
            // SmartProperty overload then does the type-specific formatting. OutputFiles decides
            // whether file content is written to the cache.
            default:
              smartprop.Value = reader.GetString(ordinal);
              result = ReturnPropertyValue(smartprop, this.OutputFiles);
              break;
          }
        }
      }
      else
      {
        result = null;
      }

      return result;
    }

    internal static BrokerObject BuildBrokerObject(int? counter, Guid smartObjectGuid, string smartObjectName, bool isJoin, string contextType, Guid contextGuid, Guid instanceGuid)
    {
      return new BrokerObject()
      {
        Group = BuildBrokerObjectGroup(smartObjectGuid, smartObjectName, isJoin, contextType, contextGuid, instanceGuid),
        Counter = counter
      };
    }

    /// <summary>
    /// ParentType is always "Object"; the join flag and context fields distinguish the different
    /// kinds of group.
    /// </summary>
    internal static BrokerObjectGroup BuildBrokerObjectGroup(Guid smartObjectGuid, string smartObjectName, bool isJoin, string contextType, Guid contextGuid, Guid instanceGuid)
    {
      return new BrokerObjectGroup()
      {
        ParentGuid = smartObjectGuid,
        ParentType = "Object",
        Name = smartObjectName,
        Join = isJoin,
        ContextType = contextType,
        ContextGuid = contextGuid,
        InstanceGuid = instanceGuid,
      };
    }

    /// <summary>
    /// Returns the values from the SO in a format that the broker is expecting
    /// </summary>
    /// <returns>The broker object holding the results</returns>
    private BrokerObject ToObjectResults(SmartObject smartObject, SmartObjectReader reader, ref BrokerObjectGroup objectGroup, int counter, bool isJoin, string[] context, PropertyReferenceCollection returnProperties)
    {
      if (objectGroup == null)
      {
        objectGroup = BuildBrokerObjectGroup(smartObject.Guid, smartObject.Name, isJoin, context[0], new Guid(context[1]), this.InstanceGuid);

        // The page number is recorded on the group only for paged requests.
        if (this.PageSize != 0)
        {
          objectGroup.PageNumber = this.PageNumber;
        }
      }

      BrokerObject result = new BrokerObject()
      {
        Group = objectGroup,
        Counter = counter,
      };

      // calculate all props
      // detect file/image types
      Dictionary<SmartProperty, string> props = new Dictionary<SmartProperty, string>();
      bool propContainsFile = false;
      foreach (SmartProperty smartprop in returnProperties)
      {
        string prop = this.ReturnPropertyValue(reader, smartObject, smartprop);
        if (prop != null)
        {
          props.Add(smartprop, prop);
          if (smartprop.Type == PropertyType.File || smartprop.Type == PropertyType.Image)
          {
            propContainsFile = true;
          }
        }
      }

      FileRequestData fileData = propContainsFile ? new FileRequestData(smartObject, props) : null;

      // parse prop values
      foreach (SmartProperty smartprop in returnProperties)
      {
        string propVal = this.ReturnPropertyValue(reader, smartObject, smartprop);
        if (propVal != null)
        {
          BrokerField field = new BrokerField()
          {
            Name = smartprop.Name,
            Value = propContainsFile ? fileData.AmendSmartPropertyHash(smartprop, propVal) : propVal,
            Type = "ObjectProperty",
          };
          result.Fields.Add(field);
        }
      }

      return result;
    }

    public string ReturnPropertyName(SmartProperty smartprop)
    {
      return smartprop.Name;
    }

    /// <summary>
    /// This couples the formatting of values per SmartObject any per return parameter between the broker and the designer
    /// </summary>
    public string ReturnPropertyValue(SmartProperty smartprop, bool outputFileData)
    {
      string result = string.Empty;
      try
      {
        switch (smartprop.Type)
        {
          case PropertyType.Decimal:
            result = GetValueAsDecimal(smartprop);
            break;
          case PropertyType.DateTime:
            result = GetValueAsDateTime(smartprop);
            break;
          case PropertyType.Date:
            result = GetValueAsDate(smartprop);
            break;
          case PropertyType.Time:
            result = GetValueAsTime(smartprop);
            break;
          case PropertyType.YesNo:
            result = GetValueAsBoolean(smartprop);
            break;
          case PropertyType.File:
            result = GetValueAsFile(smartprop, outputFileData);
            break;
          case PropertyType.Image:
            result = GetValueAsImage(smartprop, outputFileData);
            break;
          case PropertyType.HyperLink:
            result = GetValueAsHyperLink(smartprop);
            break;
          case PropertyType.MultiValue:
            result = GetValueAsMultiValue(smartprop);
            break;
          default:
            result = smartprop.Value;
            break;
        }
      }
      catch (Exception e)
      {
        Logging.Instance.WriteToLog(LoggingCategoryType.Platform, "FormsAPIToXml", "returnPropertyValue", e.Message, LogType.Error);
      }

      return result;
    }

    /// <summary>
    /// Parses with NumberStyles.Any in the current culture by default and writes the result in
    /// invariant form. For example, under de-DE "1.234,5" becomes "1234.5". Text that does not
    /// parse gives an empty string.
    /// </summary>
    private static string GetValueAsDecimal(SmartProperty smartprop, bool fromCurrentCulture = true)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(smartprop.Value))
      {
        decimal value;
        var cultureInfo = (fromCurrentCulture) ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
        if (decimal.TryParse(smartprop.Value, NumberStyles.Any, cultureInfo, out value))
        {
          result = value.ToString(CultureInfo.InvariantCulture);
        }
      }

      return result;
    }

    /// <summary>
    /// Convert.ToDateTime throws on text it cannot parse, and the caller logs that. The "u" format
    /// writes the UTC value as "yyyy-MM-dd HH:mm:ssZ".
    /// </summary>
    private static string GetValueAsDateTime(SmartProperty smartprop)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(smartprop.Value))
      {
        DateTime rs = Convert.ToDateTime(smartprop.Value, CultureInfo.InvariantCulture);
        rs = rs.ToUniversalTime();
        result = rs.ToString("u");
      }

      return result;
    }

    private static string GetValueAsDate(SmartProperty smartprop)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(smartprop.Value))
      {
        // Unlike GetValueAsDateTime, there is no UTC conversion, so only the date part is
        // formatted as parsed.
        result = Convert.ToDateTime(smartprop.Value, CultureInfo.InvariantCulture).ToString(DateFormatStrings.Date, CultureInfo.InvariantCulture);
      }

      return result;
    }

    private static string GetValueAsTime(SmartProperty smartprop, bool fromCurrentCulture = true)
    {
      return GetValueAsTime(smartprop.Value, fromCurrentCulture);
    }

    /// <summary>
    /// Text that TimeSpan.TryParse rejects gives an empty string, not an exception. Parsing uses
    /// the current culture unless fromCurrentCulture is false.
    /// </summary>
    private static string GetValueAsTime(string value, bool fromCurrentCulture = true)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(value))
      {
        TimeSpan ts;
        var cultureInfo = (fromCurrentCulture) ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
        if (TimeSpan.TryParse(value, cultureInfo, out ts))
        {
          result = ts.ToString(TimeFormatStrings.Time, CultureInfo.InvariantCulture);
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the value as multi value.
    /// </summary>
    /// <param name="smartprop">The smartproperty.</param>
    /// <returns>string</returns>
    private static string GetValueAsMultiValue(SmartProperty smartprop)
    {
      var result = smartprop.Value;
      if (!string.IsNullOrEmpty(result))
      {
        // Decoding repeats while the text still starts with "&lt;". For example, "&lt;x/&gt;"
        // becomes "<x/>" after one pass, and decoding stops once the leading "<" appears.
        while (result.StartsWith("&lt;"))
        {
          result = XmlHelper.XmlDecode(result);
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the value as hyper link.
    /// </summary>
    /// <param name="smartprop">The smartproperty.</param>
    /// <returns>string</returns>
    private static string GetValueAsHyperLink(SmartProperty smartprop)
    {
      string result = string.Empty;
      // The cast throws InvalidCastException for non-hyperlink properties; the caller logs that
      // and returns an empty string.
      SmartHyperlinkProperty hpSmartProperty = (SmartHyperlinkProperty)smartprop;

      // A hyperlink with no Link gives an empty string even when Display is set. Both parts are
      // HTML-encoded before being placed in the anchor.
      if (!string.IsNullOrEmpty(hpSmartProperty.Link))
      {
        result = string.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlEncode(hpSmartProperty.Link), HttpUtility.HtmlEncode(hpSmartProperty.Display));
      }

      return result;
    }

    internal static string GetValueAsFile(SmartProperty smartprop, bool outputFileData)
    {
      string result = string.Empty;
      var filePropertyValue = (SmartFileProperty)smartprop;

      // Without a file name the result is empty and no file is written. Otherwise the content is
      // expected to be base64 text, decoded in OutputFileAndReturnRuntimeValue.
      if (!string.IsNullOrEmpty(filePropertyValue.FileName))
      {
        result = OutputFileAndReturnRuntimeValue(filePropertyValue.FileName, filePropertyValue.Content, outputFileData);
      }

      return result;
    }

    internal static string GetValueAsImage(SmartProperty smartprop, bool outputFileData)
    {
      string result = string.Empty;
      var imagePropertValue = (SmartImageProperty)smartprop;

      if (!string.IsNullOrEmpty(imagePropertValue.FileName))
      {
        result = OutputFileAndReturnRuntimeValue(imagePropertValue.FileName, imagePropertValue.Content, outputFileData);
      }

      return result;
    }

    /// <summary>
    /// Gets the value as boolean.
    /// </summary>
    /// <param name="smartprop">The smartproperty.</param>
    /// <returns>string</returns>
    private static string GetValueAsBoolean(SmartProperty smartprop)
    {
      string result = string.Empty;

      if (!string.IsNullOrEmpty(smartprop.Value))
      {
        // "0" and any casing of "false" map to "false", and any other non-blank text maps to
        // "true". For example, "FALSE" gives "false", "1" or "yes" gives "true", and whitespace
        // alone gives an empty string.
        if (smartprop.Value == "0" || String.Equals(smartprop.Value, FALSELOWER, StringComparison.OrdinalIgnoreCase))
        {
          result = FALSELOWER;
        }
        else if (!string.IsNullOrEmpty(smartprop.Value.Trim()))
        {
          result = TRUELOWER;
        }
      }

      return result;
    }

    /// <summary>
    /// Reads one page of rows, or all rows when PageSize is 0, into broker objects. If a page past
    /// the end comes back empty, the method calls itself once with overrideListCount set, after
    /// moving PageNumber to the last page.
    /// </summary>
    internal BrokerObjectCollection ToListResults(SmartMethodBase executedMethod, bool overrideListCount = false)
    {
      var collection = new BrokerObjectCollection();

      // For joins, the main row object is the join's From object; the joined objects are added per
      // row below.
      var objectDefinition = (this.JoinDetailsDefinition != null) ?
        this.JoinDetailsDefinition.From :
        this.SmartObjectDefinition;

      bool hasPagingInfo = this.PageSize > 0;
      // A total record count is requested from the reader only for paged lists that ask for a
      // runtime row count.
      bool includePageTotal = hasPagingInfo && RuntimeListViewRowCount;
      int numberOfRecords = -1;
      int numberOfPages = -1;
      bool willBlowPastAvailablePages = false;

      VerifyPagingForListCount(overrideListCount, hasPagingInfo, ref numberOfRecords, ref numberOfPages);

      var readerOptions = new ExecuteListReaderOptions() { PageNumber = this.PageNumber, PageSize = this.PageSize, IncludeTotalRecordCount = includePageTotal, };

      int recordsAffected;
      using (var reader = this.GetSmartObjectReader(readerOptions))
      {
        recordsAffected = reader.RecordsAffected;
        if (includePageTotal)
        {
          numberOfRecords = reader.TotalRecordCount;
          // Pages are rounded up. For example, 25 records at PageSize 10 give Math.Ceiling(2.5) =
          // 3 pages.
          numberOfPages = (int)Math.Ceiling(1d * numberOfRecords / this.PageSize);
        }

        PropertyReferenceCollection smartproperties = executedMethod.ReturnProperties;
        string[] context = objectDefinition.ResultName.Split('_');
        BrokerObjectGroup objectGroup = null;

        string[][] joinContext = null;
        BrokerObjectGroup[] joinGroups = null;
        PropertyReferenceCollection[] joinReturnProperties = null;
        ApplyJoinDetailsForList(ref joinContext, ref joinGroups, ref joinReturnProperties);

        // Detected only when no total count was requested: paging is on, no rows came back, and
        // the page is beyond the first.
        willBlowPastAvailablePages = hasPagingInfo && recordsAffected == 0 && this.PageNumber > 1 && !includePageTotal;

        var counter = 0;
        if (this.PageSize != 0)
        {
          // Counters continue across pages. For example, page 3 with PageSize 10 starts at 20, and
          // the loop stops after 10 rows, at counters 20 through 29.
          counter = (this.PageNumber - 1) * this.PageSize;
        }

        int originalCounter = counter;
        while ((this.PageSize == 0 || ((counter - originalCounter) < this.PageSize)) && reader.Read())
        {
          BrokerObject smartList = this.ToObjectResults(objectDefinition, reader, ref objectGroup, counter, false, context, smartproperties);

          AddBrokerObjectJoinsForList(counter, reader, joinContext, joinGroups, joinReturnProperties, smartList);
          collection.Add(smartList);
          counter++;
        }
      }

      // The recursion runs at most once because the second call passes overrideListCount true. The
      // reader has already been disposed by the using block at this point.
      if (willBlowPastAvailablePages && !overrideListCount)
      {
        return ToListResults(executedMethod, overrideListCount: true);
      }

      ApplyCollectionProperties(overrideListCount, collection, includePageTotal, numberOfPages, recordsAffected);
      return collection;
    }

    /// <summary>
    /// Only the retry call does anything here. It asks the server for the total record count and
    /// moves PageNumber to the last page. For example, page 5 with 25 records at PageSize 10
    /// becomes page 3. With zero records, PageNumber stays unchanged.
    /// </summary>
    private void VerifyPagingForListCount(bool overrideListCount, bool hasPagingInfo, ref int numberOfRecords, ref int numberOfPages)
    {
      if (overrideListCount && hasPagingInfo)
      {
        numberOfRecords = (this.JoinDetailsDefinition != null) ? this.Server.GetNumberOfRecords(this.JoinDetailsDefinition) : this.Server.GetNumberOfRecords(this.SmartObjectDefinition);
        numberOfPages = (int)Math.Ceiling(1d * numberOfRecords / this.PageSize);
        if (this.PageNumber > 1 && numberOfRecords > 0 && numberOfPages > 0)
        {
          this.PageNumber = numberOfPages;
        }
      }
    }

    private void ApplyCollectionProperties(bool overrideListCount, BrokerObjectCollection collection, bool includePageTotal, int numberOfPages, int recordsAffected)
    {
      collection.MethodTypeExecuted = "ToXmlList()";
      collection.RecordsAffected = recordsAffected;
      if (includePageTotal)
      {
        collection.NumberOfPages = numberOfPages;
        collection.HasRowCount = true;
      }
      else
      {
        // Without a total count, more pages are assumed whenever the reader affected at least a
        // full page of records. For example, 10 records at PageSize 10 set HasMorePages to true.
        collection.HasMorePages = recordsAffected >= this.PageSize;
        collection.HasRowCount = false;
        // On the retry pass, the computed page count is reported and ResetPageNumber is set
        // alongside it.
        if (overrideListCount)
        {
          collection.NumberOfPages = numberOfPages;
          collection.ResetPageNumber = true;
        }
      }
    }

    /// <summary>
    /// Each join's child object is built from the same reader row as the parent. The join index
    /// lines up with the arrays built by ApplyJoinDetailsForList, because both iterate Joins in the
    /// same order.
    /// </summary>
    private void AddBrokerObjectJoinsForList(int counter, SmartObjectReader reader, string[][] joinContext, BrokerObjectGroup[] joinGroups, PropertyReferenceCollection[] joinReturnProperties, BrokerObject @object)
    {
      if (this.JoinDetailsDefinition != null && joinGroups != null)
      {
        int joinIndex = 0;
        foreach (Join joinInstance in JoinDetailsDefinition.Joins)
        {
          // joinGroups[joinIndex] is passed by ref so each join's group is created on the first
          // row and shared by all later rows.
          BrokerObject joinObject = this.ToObjectResults(joinInstance.To, reader, ref joinGroups[joinIndex], counter, isJoin: true, context: joinContext[joinIndex], returnProperties: joinReturnProperties[joinIndex]);
          @object.Joins.Add(joinObject);
          joinIndex++;
        }
      }
    }

    /// <summary>
    /// Leaves all three arrays null when there is no join. Otherwise joinGroups is allocated with
    /// null entries that ToObjectResults fills lazily. Return properties come from each joined
    /// object's list method named by MethodToExecute.
    /// </summary>
    private void ApplyJoinDetailsForList(ref string[][] joinContext, ref BrokerObjectGroup[] joinGroups, ref PropertyReferenceCollection[] joinReturnProperties)
    {
      if (this.JoinDetailsDefinition != null)
      {
        int numberOfJoins = this.JoinDetailsDefinition.Joins.Count;
        joinContext = new string[numberOfJoins][];
        joinReturnProperties = new PropertyReferenceCollection[numberOfJoins];
        joinGroups = new BrokerObjectGroup[numberOfJoins];
        var joinIndex = 0;
        foreach (Join joinInstance in JoinDetailsDefinition.Joins)
        {
          joinContext[joinIndex] = joinInstance.To.ResultName.Split('_');
          joinReturnProperties[joinIndex] = joinInstance.To.ListMethods[joinInstance.To.MethodToExecute].ReturnProperties;
          joinIndex++;
        }
      }
    }

    /// <summary>
    /// Builds a single broker object for a non-list method. As a side effect it sets
    /// ContainsComposite from SmartObjectToConvert. The group uses Guid.Empty as the instance GUID,
    /// unlike list results, which use InstanceGuid.
    /// </summary>
    internal BrokerObjectCollection ToCaptureResults(SmartObject smo, SmartObjectBrokerMetaData brokerMetaData, SmartMethodBase executedMethod)
    {
      if (this.SmartObjectToConvert == null)
      {
        throw new Exception(Resources.SOAPI.errSOList);
      }

      this.ContainsComposite = SmartObjectToConvert.Types.Contains(SmartObjectType.Composite);

      // determine if it is an association 
      string[] context = SmartObjectToConvert.ResultName.Split('_');
      // The group is flagged as a join only for composite objects whose result name prefix is
      // "ASSOCIATION", compared case-insensitively.
      bool isComposite = this.ContainsComposite && string.Equals(context[0], "ASSOCIATION", StringComparison.OrdinalIgnoreCase);

      // Create a new BrokerObject Structure 
      SmartObjectBrokerMetaData objMetadata = (SmartObjectBrokerMetaData)brokerMetaData.Clone();
      BrokerObjectGroup objGroup = BuildBrokerObjectGroup(SmartObjectToConvert.Guid, SmartObjectToConvert.Name, isComposite, context[0], new Guid(context[1]), Guid.Empty);
      var objectInstance = new BrokerObject()
      {
        Group = objGroup,
        Counter = objMetadata.RowCounter,
      };

      string controlId = objMetadata.IDOfControl;
      // For composite objects, the control ID moves from IDOfControl onto the group and into
      // CompositeResult, and IDOfControl is cleared.
      if (this.ContainsComposite && !string.IsNullOrEmpty(controlId))
      {
        objGroup.ControlID = controlId;
        objMetadata.CompositeResult = controlId;
        objMetadata.IDOfControl = null;
      }

      this.AddReturnPropertiesToBrokerObject(smo, executedMethod, objectInstance);

      var collection = new BrokerObjectCollection();
      collection.MetaData = objMetadata;
      collection.MethodTypeExecuted = EnumParser<MethodType>.ToString(executedMethod.Type);
      collection.Add(objectInstance);
      return collection;
    }

    private void AddReturnPropertiesToBrokerObject(SmartObject smo, SmartMethodBase executedMethod, BrokerObject objectInstance)
    {
      // Process all the Return properties, if there are any
      foreach (SmartProperty returnProp in executedMethod.ReturnProperties)
      {
        // Capture results always pass true for outputFileData, so file and image content is
        // written to the cache regardless of OutputFiles.
        string propertyvalue = ReturnPropertyValue(returnProp, true);
        BrokerField bField = new BrokerField()
        {
          Name = returnProp.Name,
          Value = propertyvalue,
          Type = "ObjectProperty",
        };

        if (returnProp.Type == PropertyType.File || returnProp.Type == PropertyType.Image)
        {
          // Each file or image property gets its own FileRequestData built from just that property
          // and its value.
          Dictionary<SmartProperty, string> properties = new Dictionary<SmartProperty, string>()
          {
            { returnProp, propertyvalue },
          };
          var fileData = new FileRequestData(smo, properties);
          bField.Value = fileData.AmendSmartPropertyHash(returnProp, propertyvalue);
        }

        objectInstance.Fields.Add(bField);
      }
    }

    /// <summary>
    /// Stores the decoded content under a path made of the base64 content hash, a backslash and the
    /// cleaned file name, so the same content with the same name reuses one cache entry. The file
    /// is written only if that path does not already exist. If outputFileData is false or base64
    /// decoding fails, the returned path is "NOPATH". A failure after the path is computed still
    /// returns that path.
    /// </summary>
    internal static string OutputFileAndReturnRuntimeValue(string filename, string content, bool outputFileData)
    {
      string path = "NOPATH";

      if (outputFileData)
      {
        try
        {
          HashAlgorithm hasher;
          if (!_hashers.TryTake(out hasher))
          {
            // A new instance is created only when the pool is empty. HashAlgorithm.Create returns
            // null for an unrecognised name, and the resulting exception is logged below.
            hasher = HashAlgorithm.Create(FileCacheHashAlgorithm);
          }

          var binaryContent = Convert.FromBase64String(content);
          path = Convert.ToBase64String(hasher.ComputeHash(binaryContent)) + @"\" + FormRuntime.CleanFileName(filename, "");
          if (!FileUtility.Exists(path))
          {
            using (var sourceStream = new MemoryStream(binaryContent))
            using (var output = FileUtility.Open(path, FileMode.Create, FileAccess.Write, -1))
            {
              sourceStream.CopyTo(output);
            }
          }

          if (hasher != null)
          {
            _hashers.Add(hasher);
          }

        }
        catch (Exception e)
        {
          Logging.Instance.WriteToLog(LoggingCategoryType.Platform, "FormsAPIToXml", "outputFileAndReturnPath", e.Message, LogType.Error);
        }
      }

      // Both values are XML-encoded into a fixed collection fragment. The FileRequestData field
      // carries the literal marker [RDATA]; this method never fills it.
      return string.Format("<collection>"
        + "<object>"
        + "<fields>"
        + "<field name='FileName'><value>{0}</value></field>"
        + "<field name='FilePath'><value>{1}</value></field>"
        + "<field name='FileRequestData'><value>[RDATA]</value></field>"
        + "</fields>"
        + "</object>"
        + "</collection>",
                           XmlHelper.XmlEncode(filename),
                           XmlHelper.XmlEncode(path));
    }
  }
}
