/*
 * Reads synonym lists in which each action element carries a key value and nested synonym
 * elements, and answers whether a word stands for an action. After the configuration reader fills
 * the collection, PostDeserialize walks each action and synonym once to build maps in both
 * directions that ignore case. Match then consults the map from actions to synonyms.
 */
using System;
using System.Configuration;
using System.Collections.Generic;

namespace SourceCode.MessageBus.Configuration
{
  /// <summary>
  /// An action entry is itself a collection: its value attribute is its key in the parent, and its
  /// children are synonym elements keyed by their own value.
  /// </summary>
  public class SynonymActionConfigurationElement : ConfigurationElementCollection
  {
    [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
    public string Value
    {
      get
      {
        return (string)this["value"];
      }
      set
      {
        this["value"] = value;
      }
    }

    private HashSet<string> _values;

    public SynonymActionConfigurationElement()
      : base()
    {
      AddElementName = "synonym";
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new SynonymConfigurationElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((SynonymConfigurationElement)element).Value;
    }
  }

  public class SynonymActionConfigurationElementCollection : ConfigurationElementCollection
  {
    public SynonymActionConfigurationElementCollection()
      : base()
    {
      // Child elements of the actionsStandard and actionsConfigured nodes are named action instead
      // of the default add.
      AddElementName = "action";
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new SynonymActionConfigurationElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((SynonymActionConfigurationElement)element).Value;
    }

    /// <summary>
    /// Both maps ignore case in their keys, and their sets ignore case too, so "OK" and "ok"
    /// collapse to one synonym.
    /// </summary>
    private Dictionary<string, HashSet<string>> _actionToSynonym = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, HashSet<string>> _synonymToAction = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    protected override void PostDeserialize()
    {
      base.PostDeserialize();
      foreach (SynonymActionConfigurationElement element in this)
      {
        foreach (SynonymConfigurationElement item in element)
        {
          FlyweightAdd(_actionToSynonym,
            element.Value,
            item.Value,
            delegate()
            {
              return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            });
          FlyweightAdd(_synonymToAction,
            item.Value,
            element.Value,
            delegate()
            {
              return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            });
        }
      }
    }

    /// <summary>
    /// Gets or creates the list for the key, then appends the value; a synonym listed under two
    /// actions ends up in both actions' sets.
    /// </summary>
    private static void FlyweightAdd<TKey, TValueList, TValue>(IDictionary<TKey, TValueList> dictionary, TKey key, TValue value, Func<TValueList> valueListFactory)
      where TValueList : ICollection<TValue>
    {
      TValueList valueList;
      if (!dictionary.TryGetValue(key, out valueList))
      {
        dictionary.Add(key, valueList = valueListFactory());
      }
      valueList.Add(value);
    }

    public bool Match(string expected, string value)
    {
      if (value != null)
      {
        value = value.Trim();
      }
      // Null or whitespace-only input never matches. Only value is trimmed, so expected must
      // already be trimmed, and it must be non-null here because the dictionary lookup rejects a
      // null key.
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }
      if (StringComparer.OrdinalIgnoreCase.Equals(value, expected))
      {
        return true;
      }
      HashSet<string> synonyms;
      // Example: with action approve listing synonym ok, Match("approve", " OK ") trims the input
      // to OK, fails the direct comparison, then finds ok in approve's set and returns true; an
      // action that has no listed synonyms returns false.
      if (_actionToSynonym.TryGetValue(expected, out synonyms))
      {
        return synonyms.Contains(value);
      }
      return false;
    }
  }

  public class SynonymConfigurationElement : ConfigurationElement
  {
    [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
    public string Value
    {
      get
      {
        return (string)this["value"];
      }
      set
      {
        this["value"] = value;
      }
    }
  }
}
