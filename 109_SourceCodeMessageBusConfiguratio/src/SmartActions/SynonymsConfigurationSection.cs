/*
 * Holds two independent synonym lists under messageBus/smartActions/synonyms, read from
 * actionsStandard and actionsConfigured into StandardActions and ConfiguredActions. Each
 * collection builds its own lookup maps, so a synonym listed in one is unknown to the other's
 * Match.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.SmartActions
{
  public class SynonymsConfigurationSection : ConfigurationSection
  {
    [ConfigurationProperty("actionsStandard", IsRequired = false)]
    public SynonymActionConfigurationElementCollection StandardActions
    {
      get
      {
        if (this["actionsStandard"] == null)
        {
          // A collection created here never passes through PostDeserialize, so its Match accepts
          // only a direct comparison that ignores case.
          this["actionsStandard"] = new SynonymActionConfigurationElementCollection();
        }
        return (SynonymActionConfigurationElementCollection)this["actionsStandard"];
      }
      set
      {
        this["actionsStandard"] = value;
      }
    }

    [ConfigurationProperty("actionsConfigured", IsRequired = false)]
    public SynonymActionConfigurationElementCollection ConfiguredActions
    {
      get
      {
        if (this["actionsConfigured"] == null)
        {
          this["actionsConfigured"] = new SynonymActionConfigurationElementCollection();
        }
        return (SynonymActionConfigurationElementCollection)this["actionsConfigured"];
      }
      set
      {
        this["actionsConfigured"] = value;
      }
    }
  }
}
