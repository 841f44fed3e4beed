using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.Services.WebApi.Models
{
  /// <summary>
  /// Represents the Sleeping Parameter.
  /// </summary>
  [XmlRoot(ElementName = "SleepParameter", Namespace = Namespaces.WorklistItem), DataContract(Name = "SleepParameter", Namespace = Namespaces.WorklistItem)]
  public class SleepParameter
  {
    /// <summary>
    /// Gets or sets the type of the sleep period.
    /// </summary>
    /// <value>
    /// The type of the sleep period.
    /// </value>
    [XmlElement(ElementName = "SleepPeriodType", Namespace = Namespaces.WorklistItem), DataMember(Name = "SleepPeriodType")]
    public WellKnownSleepPeriod SleepPeriodType { get; set; }

    /// <summary>
    /// Gets or sets the current date and time.
    /// </summary>
    /// <value>
    /// The current date and time.
    /// </value>
    [XmlElement(ElementName = "CurrentDateTime", Namespace = Namespaces.WorklistItem), DataMember(Name = "CurrentDateTime")]
    public DateTime? CurrentDateTime { get; set; }

    /// <summary>
    /// Gets or sets the sleeping period.
    /// </summary>
    /// <value>
    /// Sleep until the assigned date and time.
    /// </value>
    [XmlElement(ElementName = "SleepUntil", Namespace = Namespaces.WorklistItem), DataMember(Name = "SleepUntil")]
    public DateTime SleepUntil { get; set; }

    /// <summary>
    /// Gets or sets the sleep time in seconds.
    /// </summary>
    /// <value>
    /// The sleep time in seconds.
    /// </value>
    [XmlElement(ElementName = "SleepTimeInSeconds", Namespace = Namespaces.WorklistItem), DataMember(Name = "SleepTimeInSeconds")]
    public int SleepTimeInSeconds { get; set; }
  }
}
