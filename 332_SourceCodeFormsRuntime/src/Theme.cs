/*
 * Describes a theme by guid, name and flags. Themes are built from data reader rows, written to an
 * ArchiveX stream singly or as a counted ThemeCollection, and looked up by guid or by name through
 * the static Cache, which has to be assigned before either Get overload is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class Theme
   {
      internal Theme()
      {

      }

      internal System.Guid Guid
      {
         get { return _guid; }
      }

      internal string Name
      {
         get { return _name; }
      }

      internal ThemeFlags Flags
      {
         get { return _flags; }
      }

      internal void Save(ArchiveX ax)
      {
         if (ax == null)
            throw new System.ArgumentNullException("ax");

         ax.AddGuid(_guid);
         ax.AddString(_name);
         ax.AddInt32((int)_flags);
      }

      /// <summary>
      /// Reads every remaining row; DBNull columns leave the matching field at its default, and the
      /// flags integer is cast straight to ThemeFlags.
      /// </summary>
      internal static ThemeCollection Read(IDataReader reader)
      {
         if (reader == null)
            throw new System.ArgumentNullException("reader");

         int xID = reader.GetOrdinal("ID");
         int xName = reader.GetOrdinal("Name");
         int xFlags = reader.GetOrdinal("Flags");

         ThemeCollection items = new ThemeCollection();

         while (reader.Read())
         {
            Theme item = new Theme();

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xFlags))
               item._flags = (ThemeFlags)reader.GetInt32(xFlags);

            items.Add(item);
         }

         return items;
      }


      internal static Cache<System.Guid, string, Theme> Cache { get; set; }

      /// <summary>
      /// A null result from the cache is reported as an ArgumentException naming the guid instead
      /// of being returned to the caller; the name overload below does the same with the name.
      /// </summary>
      internal static Theme Get(System.Guid guid)
      {
         ThrowHelper.CheckCacheInitialized("SourceCode.Forms.Runtime.Theme.Cache", Cache);

         Theme item = Cache[guid];

         if (item == null)
            throw new ArgumentException(SR.GetString("ErrorThemeNotFound", guid));

         return item;
      }

      internal static Theme Get(string name)
      {
         ThrowHelper.CheckCacheInitialized("SourceCode.Forms.Runtime.Theme.Cache", Cache);

         Theme item = Cache[name];

         if (item == null)
            throw new ArgumentException(SR.GetString("ErrorThemeNotFound", name));

         return item;
      } 

      private System.Guid _guid;
      private string _name;
      private ThemeFlags _flags;
   }

   internal sealed class ThemeCollection : Collection<Theme>
   {
      internal ThemeCollection()
      {
      }

      internal void Save(ArchiveX ax)
      {
         if (ax == null)
            throw new System.ArgumentNullException("ax");

         // Count first, then each theme in list order, in the layout Theme.Save defines.
         ax.AddInt32(Count);

         foreach (Theme item in Items)
         {
            item.Save(ax);
         }
      }
   }
}
