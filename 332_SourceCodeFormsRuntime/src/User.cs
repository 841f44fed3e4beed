/*
 * Holds a user's identifier and preference string plus properties, settings, groups and roles
 * created on demand. Read fills the first two from the first row of a data reader, and Save writes
 * the whole state to an ArchiveX stream in a fixed order that any consumer has to follow value by
 * value.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class User
   {
      #region Properties

      /// <summary>
      /// Gets the properties of the user instance.
      /// </summary>
      /// <value>A collection containing the properties.</value>
      internal Dictionary<string, string> Properties
      {
         get
         {
            if (_properties == null)
            {
               _properties = new Dictionary<string, string>();
            }

            return _properties;
         }
      }

      /// <summary>
      /// Accessing this creates the collection, which makes Save write its presence flag as true
      /// from then on.
      /// </summary>
      internal SettingCollection Settings
      {
         get
         {
            if (_settings == null)
            {
               _settings = new SettingCollection(SettingType.User, System.Guid.Empty);
            }

            return _settings;
         }
      }

      public List<string> Groups
      {
         get
         {
            if (_groups == null)
            {
               _groups = new List<string>();
            }

            return _groups;
         }
      }

      public List<string> Roles
      {
         get
         {
            if (_roles == null)
            {
               _roles = new List<string>();
            }

            return _roles;
         }
      }

      #endregion

      #region Save

      internal void Save(ArchiveX ax)
      {
         ax.AddString(_fqn);
         ax.AddString(_preferences);

         // Properties and settings are preceded by a presence flag, so a dictionary that exists
         // but is empty still writes true followed by a zero count.
         ax.AddBool(_properties != null);

         if (_properties != null)
         {
            ax.AddInt32(_properties.Count);
            foreach (string key in _properties.Keys)
            {
               ax.AddString(key);
               // A constant 1 sits between each key and its value and is part of the layout.
               ax.AddInt32((int) 1);
               ax.AddString(_properties[key]);
            }
         }

         ax.AddBool(_settings != null);

         if (_settings != null)
         {
            _settings.Save(ax);
         }

         // Groups and roles carry no presence flag: a missing list is written as a count of 0, the
         // same as an empty one.
         if (_groups != null)
         {
            ax.AddInt32(_groups.Count);
            foreach (string group in _groups)
            {
               ax.AddString(group);
            }
         }

         else
         {
            ax.AddInt32(0);
         }

         if (_roles != null)
         {
            ax.AddInt32(_roles.Count);
            foreach (string role in _roles)
            {
               ax.AddString(role);
            }
         }

         else
         {
            ax.AddInt32(0);
         }
      }

      #endregion

      /// <summary>
      /// Only the first row is read. A null item is replaced by a new User only when a row exists,
      /// so with no rows the result is the item passed in, which may be null.
      /// </summary>
      internal static User Read(User item, IDataReader reader)
      {
         if (reader == null)
            throw new System.ArgumentNullException("reader");

         int xFQN = reader.GetOrdinal("UserID");
         int xPreferences = reader.GetOrdinal("Preferences");

         if (reader.Read())
         {
            if (item == null)
               item = new User();

            if (!reader.IsDBNull(xFQN))
               item._fqn = reader.GetString(xFQN);
            if (!reader.IsDBNull(xPreferences))
               item._preferences = reader.GetString(xPreferences);
         }

         return item;
      }

      #region Fields

      private string _fqn;
      private string _preferences;
      private Dictionary<string, string> _properties;
      private SettingCollection _settings;
      private List<string> _groups;
      private List<string> _roles;

      #endregion
   }
}
