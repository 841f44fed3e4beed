/*
 * Describes worklist queries and directory users and converts both to and from the ArchiveX wire
 * format. WorklistCriteria collects WCFilter and WCSort entries through its Add methods and paging
 * options through properties. Its Save and Load walk the same field order, so a change must be
 * made in both. User holds profile data fetched lazily from the server. The getters that call
 * LoadProperties, plus ManagedUsers and ManagedGroups, send a request through the stored
 * IInternalConnection on first use and cache the result behind a loaded flag.
 */
using System;
using System.Collections;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace SourceCode.Workflow.Client {
  using Runtime;

  /// <summary>
  /// One filter condition; the public properties are read-only, and internal code sets the fields.
  /// </summary>
  public class WCFilter {
    internal WCLogical m_Logical;
    internal WCField m_Field;
    internal string m_SubField;
    internal WCCompare m_Compare;
    internal object m_Value;

    internal WCFilter(WCLogical Logical) {
      m_Logical = Logical;
      m_Field = WCField.None;
      m_SubField = string.Empty;
      m_Compare = WCCompare.Equal;
      m_Value = null;
    }

    /// <summary>
    /// Defaults to And, no field, empty subfield and Equal with a null value; AddFilterField then
    /// overwrites every field.
    /// </summary>
    internal WCFilter() {
      m_Logical = WCLogical.And;
      m_Field = WCField.None;
      m_SubField = string.Empty;
      m_Compare = WCCompare.Equal;
      m_Value = null;
    }

    public WCLogical Logical {
      get {
        return m_Logical;
      }
    }

    public WCField Field {
      get {
        return m_Field;
      }
    }

    public string SubField {
      get {
        return m_SubField;
      }
    }

    public WCCompare Compare {
      get {
        return m_Compare;
      }
    }

    public object Value {
      get {
        return m_Value;
      }
    }
  }

  /// <summary>
  /// One sort key; AddSortField sets its fields, and Load rebuilds them from an archive.
  /// </summary>
  public class WCSort {
    internal WCField m_Field;
    internal string m_SubField;
    internal WCSortOrder m_SortOrder;

    public WCField Field {
      get {
        return m_Field;
      }
    }

    public WCSortOrder SortOrder {
      get {
        return m_SortOrder;
      }
    }

    public string SubField {
      get {
        return m_SubField;
      }
    }
  }

  public class WorklistCriteria {
    internal Boolean m_NoData;
    internal Int32 m_Count;
    internal Int32 m_StartIndex;
    internal string m_Platform;
    internal string m_ManagedUser;
    internal ArrayList m_Filters;
    internal ArrayList m_Sort;

    /// <summary>
    /// A new criteria has Count -1, StartIndex 0, empty Platform and ManagedUser, and no filters or
    /// sorts.
    /// </summary>
    public WorklistCriteria() {
      m_NoData = false;
      m_Count = -1;
      m_StartIndex = 0;
      m_Platform = string.Empty;
      m_ManagedUser = string.Empty;

      m_Filters = new ArrayList();
      m_Sort = new ArrayList();
    }

    /// <summary>
    /// Filters are kept in insertion order, which is the order Save writes them; nothing here
    /// checks or deduplicates the values.
    /// </summary>
    public void AddFilterField(WCLogical Logical, WCField Field, string SubField, WCCompare Compare, object Value) {
      WCFilter filter = new WCFilter();
      filter.m_Logical = Logical;
      filter.m_Field = Field;
      filter.m_SubField = SubField;
      filter.m_Compare = Compare;
      filter.m_Value = Value;
      m_Filters.Add(filter);
    }

    public void AddFilterField(WCLogical Logical, WCField Field, WCCompare Compare, object Value) {
      AddFilterField(Logical, Field, string.Empty, Compare, Value);
    }

    /// <summary>
    /// Shorthand for an And filter with an empty subfield.
    /// </summary>
    public void AddFilterField(WCField Field, WCCompare Compare, object Value) {
      AddFilterField(WCLogical.And, Field, string.Empty, Compare, Value);
    }

    public void AddSortField(WCField Field, string SubField, WCSortOrder SortOrder) {
      WCSort sort = new WCSort();
      sort.m_Field = Field;
      sort.m_SubField = SubField;
      sort.m_SortOrder = SortOrder;
      m_Sort.Add(sort);
    }


    /// <summary>
    /// Same result as the three-argument overload with an empty subfield.
    /// </summary>
    public void AddSortField(WCField Field, WCSortOrder SortOrder) {
      string subField = string.Empty;
      
      WCSort sort = new WCSort();
      sort.m_Field = Field;
      sort.m_SubField = subField;
      sort.m_SortOrder = SortOrder;
      m_Sort.Add(sort);
      
    }

    public int StartIndex {
      get {
        return m_StartIndex;
      }
      set {
        m_StartIndex = value;
      }
    }

    public int Count {
      get {
        return m_Count;
      }
      set {
        m_Count = value;
      }
    }

    public Boolean NoData {
      [return: MarshalAs(UnmanagedType.U1)]
      get {
        return m_NoData;
      }
      [param: MarshalAs(UnmanagedType.U1)]
      set {
        m_NoData = value;
      }
    }

    public string Platform {
      get {
        return m_Platform;
      }
      set {
        m_Platform = value;
      }
    }

    public string ManagedUser {
      get {
        return m_ManagedUser;
      }
      set {
        m_ManagedUser = value;
      }
    }

    public WCFilter[] Filters {
      get {
        // Returns a new typed array on each call, so changing the array does not alter the
        // criteria's list.
        return (WCFilter[]) m_Filters.ToArray(typeof (WCFilter));
      }
    }

    public WCSort[] Sorts {
      get {
        return (WCSort[]) m_Sort.ToArray(typeof (WCSort));
      }
    }

    /// <summary>
    /// Field order: platform, managed user, start index, count, filter count and NoData. Each
    /// filter then writes logical, field, subfield, compare and value, followed by the sort count
    /// and each sort's field, subfield and order. Enums are cast to one byte, so their values must
    /// lie in 0 to 255 to round-trip.
    /// </summary>
    internal void Save(Runtime.ArchiveX ar) {
      ar.AddString(m_Platform);
      ar.AddString(m_ManagedUser);
      ar.AddInt32(m_StartIndex);
      ar.AddInt32(m_Count);
      ar.AddInt32(m_Filters.Count);
      ar.AddBool(m_NoData);
      if (m_Filters.Count > 0) {
        foreach (WCFilter fil in m_Filters) {
          ar.AddByte((byte) fil.m_Logical);
          ar.AddByte((byte) fil.m_Field);
          ar.AddString(fil.m_SubField);
          ar.AddByte((byte) fil.m_Compare);
          ar.AddObject(fil.m_Value);
        }
      }
      ar.AddInt32(m_Sort.Count);
      if (m_Sort.Count > 0) {
        foreach (WCSort so in m_Sort) {
          ar.AddByte((byte) so.m_Field);
          ar.AddString(so.m_SubField);
          ar.AddByte((byte) so.m_SortOrder);
        }
      }
    }

    /// <summary>
    /// Mirrors Save but reads NoData only when the archive version is 5 or more, while Save always
    /// writes it. Entries are appended to the existing lists, which are not cleared first. The
    /// loops count down only to repeat the stated number of times, so the stored order is kept.
    /// </summary>
    internal void Load(Runtime.ArchiveX ar) {
      m_Platform = ar.GetString();
      m_ManagedUser = ar.GetString();
      m_StartIndex = ar.GetInt32();
      m_Count = ar.GetInt32();

      int fcount = ar.GetInt32();
      if (ar.Version >= 5) {
        m_NoData = ar.GetBool();
      }
      if (fcount > 0) {
        for (int i = fcount; i > 0; --i) {
          WCFilter fil = new WCFilter();
          fil.m_Logical = (WCLogical) ar.GetByte();
          fil.m_Field = (WCField) ar.GetByte();
          fil.m_SubField = ar.GetString();
          fil.m_Compare = (WCCompare) ar.GetByte();
          fil.m_Value = ar.GetObject();
          m_Filters.Add(fil);
        }
      }
      int scount = ar.GetInt32();
      if (scount > 0) {
        for (int i = scount; i > 0; --i) {
          WCSort so = new WCSort();
          so.m_Field = (WCField) ar.GetByte();
          so.m_SubField = ar.GetString();
          so.m_SortOrder = (WCSortOrder) ar.GetByte();
          m_Sort.Add(so);
        }
      }
    }
  }

  /// <summary>
  /// Directory user whose properties are fetched from the server on first access when a connection
  /// was supplied. Without one, every getter returns cached values, empty strings or empty lists.
  /// </summary>
  public class User {
    internal Boolean m_LoadedGroups;
    internal Boolean m_LoadedUsers;
    internal Boolean m_LoadedProperties;

    internal String m_Name;
    internal String m_FQN;
    internal String m_Descr;
    internal String m_Email;
    internal String m_Manager;
    internal String m_Label;
    internal GroupList m_ManagedGroups;
    internal UserList m_ManagedUsers;
    internal string m_DisplayName;
    internal int m_IdentityId;
    private IInternalConnection m_Connection;

    public string Name {
      get {
        LoadProperties();
        if (string.IsNullOrEmpty(m_Name)) {
          return string.Empty;
        }
        return m_Name;
      }
    }

    /// <summary>
    /// Unlike the other string getters, FQN never triggers LoadProperties.
    /// </summary>
    public string FQN {
      get {
        if (string.IsNullOrEmpty(m_FQN)) {
          return string.Empty;
        }
        return m_FQN;
      }
    }

    public string Description {
      get {
        LoadProperties();
        if (string.IsNullOrEmpty(m_Descr)) {
          return string.Empty;
        }
        return m_Descr;
      }
    }

    public string Email {
      get {
        LoadProperties();
        if (string.IsNullOrEmpty(m_Email)) {
          return string.Empty;
        }
        return m_Email;
      }
    }

    public string Manager {
      get {
        LoadProperties();
        if (string.IsNullOrEmpty(m_Manager)) {
          return string.Empty;
        }
        return m_Manager;
      }
    }

    /// <summary>
    /// On first access with a connection, sends "LoadManagedUsers", adding the FQN when the archive
    /// version is 21 or more, and loads the reply into the list. The loaded flag is set only after
    /// Load succeeds, so a failed call is retried next time; the request archive is disposed either
    /// way.
    /// </summary>
    public UserList ManagedUsers {
      get {
        if (m_ManagedUsers == null) {
          m_ManagedUsers = new UserList();
        }
        ArchiveX ar = null;

        try
        {
            if (!m_LoadedUsers && m_Connection != null)
            {
                ar = new ArchiveX();
                ar.AddVersion(m_Connection.Version);
                ar.AddString("LoadManagedUsers");
                if (ar.Version >= 21)
                {
                    ar.AddString(m_FQN);
                }
                ar.Update();
                m_ManagedUsers.Load(m_Connection.CallFunction(ar));
                m_LoadedUsers = true;
            }
        }
        finally
        {
            if (ar != null)
            {
                ((IDisposable)ar).Dispose();
            }
        }
        
        return m_ManagedUsers;
      }
    }

    /// <summary>
    /// Same pattern as ManagedUsers, using "LoadManagedGroups" and the m_LoadedGroups flag.
    /// </summary>
    public GroupList ManagedGroups {
      get {
        if (m_ManagedGroups == null) {
          m_ManagedGroups = new GroupList();
        }
        ArchiveX ar = null;
        try
        {
            if (!m_LoadedGroups && m_Connection != null)
            {
                ar = new ArchiveX();
                ar.AddVersion(m_Connection.Version);
                ar.AddString("LoadManagedGroups");
                if (ar.Version >= 21)
                {
                    ar.AddString(m_FQN);
                }
                ar.Update();
                m_ManagedGroups.Load(m_Connection.CallFunction(ar));
                m_LoadedGroups = true;
            }
        }
        finally
        {
            if (ar != null)
            {
                ((IDisposable)ar).Dispose();
            }
        }
        return m_ManagedGroups;
      }
    }

    public string UserLabel {
      get {
        LoadProperties();
        if (string.IsNullOrEmpty(m_Label)) {
          return string.Empty;
        }
        return m_Label;
      }
    }

    public string DisplayName
    {
      get
      {
          LoadProperties();
        if (string.IsNullOrEmpty(m_DisplayName))
        {
          return string.Empty;
        }
        return m_DisplayName;
      }
    }

    internal User() {
      m_LoadedGroups = false;
      m_LoadedUsers = false;
      m_LoadedProperties = false;
      m_Name = null;
      m_FQN = null;
      m_Descr = null;
      m_Email = null;
      m_Manager = null;
      m_Label = null;
      m_ManagedGroups = null;
      m_ManagedUsers = null;
      m_IdentityId = 0;
    }

    /// <summary>
    /// The connection enables the lazy server requests; without it the object only carries data set
    /// by Load.
    /// </summary>
    internal User(IInternalConnection connection) {
      m_LoadedGroups = false;
      m_LoadedUsers = false;
      m_LoadedProperties = false;
      m_Name = null;
      m_FQN = null;
      m_Descr = null;
      m_Email = null;
      m_Manager = null;
      m_Label = null;
      m_ManagedGroups = null;
      m_ManagedUsers = null;
      m_IdentityId = 0;
      m_Connection = connection;
    }

    /// <summary>
    /// Writes the layout Load reads, gated by archive version: the loaded flag from 21, display
    /// name from 22, identity id from 28 and a constant false from 50. A list that was never
    /// created is written as a zero count so the reader still finds an integer.
    /// </summary>
    internal void Save(ArchiveX ar) {
      if (ar.Version >= 21) {
        ar.AddBool(m_LoadedProperties);
      }
      ar.AddString(m_Label);
      ar.AddString(m_Name);
      ar.AddString(m_Descr);
      ar.AddString(m_Email);
      ar.AddString(m_Manager);

      ar.AddBool(m_LoadedUsers);
      if (m_ManagedUsers != null) {
        m_ManagedUsers.Save(ar);
      }
      else {
        ar.AddInt32(0);
      }
      ar.AddString(m_FQN);
      ar.AddBool(m_LoadedGroups);
      if (m_ManagedGroups != null) {
        m_ManagedGroups.Save(ar);
      } else {
        ar.AddInt32(0);
      }

      if (ar.Version >= 22)
      {
        ar.AddString(m_DisplayName);
      }

      if (ar.Version >= 28)
      {
          ar.AddInt32(m_IdentityId);
      }

      if (ar.Version >= 50)
      {
          ar.AddBool(false);
      }


    }

    /// <summary>
    /// Reads fields in Save's order, with gates for old versions: before 10 there is no label, and
    /// before 12 no group section. Before 15 the existing loaded flags decide whether a list or a
    /// bare count follows. A list already loaded is cleared first, so the reply replaces it rather
    /// than extending it.
    /// </summary>
    internal void Load(ArchiveX ar) {
      if (ar.Version >= 10) {
        if (ar.Version >= 21) {
          m_LoadedProperties = ar.GetBool();
        } else {
          m_LoadedProperties = false;
        }
        m_Label = ar.GetString();
      }

      m_Name = ar.GetString();
      m_Descr = ar.GetString();
      m_Email = ar.GetString();
      m_Manager = ar.GetString();
      if (m_LoadedUsers) {
        if (m_ManagedUsers != null) {
          m_ManagedUsers.Clear();
        }
      }
      if (ar.Version >= 15) {
        m_LoadedUsers = ar.GetBool();
      }
      if (m_LoadedUsers) {
        // The getter creates the list if needed; it sends no request here because m_LoadedUsers is
        // already true.
        ManagedUsers.Load(ar);
      } else {
        ar.GetInt32();
      }
      m_FQN = ar.GetString();
      if (ar.Version >= 12) {
        if (m_LoadedGroups) {
          if (m_ManagedGroups != null) {
            m_ManagedGroups.Clear();
          }
        }
        if (ar.Version >= 15) {
          m_LoadedGroups = ar.GetBool();
        }
        if (m_LoadedGroups) {
          ManagedGroups.Load(ar);
        } else {
          ar.GetInt32();
        }
      }

      if (ar.Version >= 22)
      {
        m_DisplayName = ar.GetString();
      }
      if (ar.Version >= 28)
      {
        m_IdentityId = ar.GetInt32();
      }
      // The trailing flag from version 50 is optional: it is read only when more data remains and
      // the next field is a bool, and its value is not kept.
      if (ar.Version >= 50 && ar.CheckNotEndOfBuffer() && ar.NextFieldType == ArchiveXDataType.Bool)
      {
          bool useAD = ar.GetBool();
      }
    }

    /// <summary>
    /// Sends "LoadUser" with the user's current state from Save, then overwrites this object from
    /// the reply. The flag is set after Load, so it ends true even if the reply carried false. A
    /// failure leaves it false, so a later call retries.
    /// </summary>
    internal void LoadProperties() {
      ArchiveX ar = null;
      try
      {
          if (!m_LoadedProperties && m_Connection != null)
          {
              ar = new ArchiveX();
              ar.AddVersion(m_Connection.Version);
              ar.AddString("LoadUser");
              Save(ar);
              ar.Update();
              Load(m_Connection.CallFunction(ar));
              m_LoadedProperties = true;
          }
      }
      finally
      {
          if (ar != null)
          {
              ((IDisposable)ar).Dispose();
          }
      }
      
    }
  }
}
