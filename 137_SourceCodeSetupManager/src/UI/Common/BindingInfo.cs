/*
 * Models one row of a bindings grid: a site URL, whether it is used, whether it is the default,
 * and a display name built from a field template. One constructor makes a binding on an open port
 * for a site that does not exist yet; the other wraps an existing site URL and flags problem
 * bindings. UpdateTable writes the object into a new DataGridView row and tags the row with it.
 * UpdateInfo later reads the edited row back, records a lost default and raises InfoChanged so the
 * owning list can reconcile the other bindings.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SourceCode.Install.Common.Classes;
using System.Globalization;
using SourceCode.Configuration.Authoring;

namespace SourceCode.SetupManager.UI.Common {
  public sealed class BindingInfo {
    public event EventHandler InfoChanged;

    public bool Default {
      get;
      set;
    }

    public readonly bool Existing;
    public readonly bool SSL;
    public string Binding;
    public string FieldName;

    private readonly string _siteName;
    private readonly string _fieldTemplate = string.Empty;
    private string _action = string.Empty;
    private int _port;
    /// <summary>
    /// Set in UpdateInfo and read through WasDefault; it ends up true only when this binding was
    /// default before the update and is not after it.
    /// </summary>
    private bool _wasDefault;
    public readonly bool ProblemBinding;

    public bool DiscoveredValue;

    public BindingInfo(string siteName, string fieldTemplate, bool ssl, List<int> reservedPorts = null) {
      /////////////////////////////////////////////
      ////  This creates a new binding for a new site
      /////////////////////////////////////////////
      SC_Trace.Write("Create new binding for non existent site");
      _siteName = siteName;
      SSL = ssl;
      Binding = SSL
                  ? "https://{0}:{1}"
                  : "http://{0}:{1}";

      _port = IIS7WebFunctions.GetOpenPort(siteName, ssl, reservedPorts);

      Binding = string.Format(Binding, Environment.MachineName, Port);

      // The template's {0} receives the SSL suffix, so "Designer{0}" becomes "Designer SSL" or
      // "Designer".
      _fieldTemplate = string.Format(fieldTemplate, SSL ? " SSL" : string.Empty);

      Binding = IIS7WebFunctions.GetNormalizedUrl(Binding, _siteName);

      Existing = false;
    }

    public BindingInfo(string binding, string fieldTemplate, string siteName) {
      SC_Trace.Write("Create new binding for existing site");
      _siteName = siteName;
      Binding = binding;
      SSL = binding.StartsWith("https", StringComparison.OrdinalIgnoreCase);

      if (SSL) {
        // For SSL, the port word is moved so the name ends with the port and then SSL. For
        // example, "Web 443{0}" formats to "Web 443", removing "443" leaves "Web", and the result
        // is "Web 443 SSL".
        var nameElements = fieldTemplate.Split(' ');
        var port = string.Empty;
        foreach (var element in nameElements) {
          if ((element.Length > 0)
              && char.IsDigit(element[0])) {
            // The first word that starts with a digit is taken as the port, with trailing
            // placeholder characters stripped.
            port = element.TrimEnd('{', '0', '}');
            break;
          }
        }

        if (!string.IsNullOrEmpty(port)) {
          _fieldTemplate = string.Format(fieldTemplate, string.Empty)
                               .Replace(port, string.Empty);
          _fieldTemplate = _fieldTemplate.Trim() + " " + port + " SSL";
        } else {
          _fieldTemplate = string.Format(fieldTemplate, " SSL");
        }
      } else {
        _fieldTemplate = string.Format(fieldTemplate, string.Empty);
      }

      _port = new Uri(Binding).Port;

      Binding = IIS7WebFunctions.GetNormalizedUrl(Binding, _siteName);

      // ProblemBinding is computed only here, so bindings for new sites keep false.
      ProblemBinding = IIS7WebFunctions.BindingHasSpecificCertWithNoHostheader(
        IIS7WebFunctions.GetBindngForSiteUrl(siteName, Binding));

      Existing = true;
    }

    public int Port {
      get { return _port; }
      set {
        _port = value;
        Binding = Binding.Replace(new Uri(Binding).Port.ToString(CultureInfo.InvariantCulture), _port.ToString(CultureInfo.InvariantCulture));
      }
    }

    public bool Use {
      get { return _use; }
      set {
        SC_Trace.Write("Change Use from: {0} to {1} for {2}",
                       _use, value, Binding);
        _use = value;
      }
    }

    private bool _use;

    public bool WasDefault {
      // Read-once: it returns the flag and clears it, so a second read in the same update returns
      // false.
      get {
        var wasDefault = _wasDefault;
        _wasDefault = false;
        return wasDefault;
      }
    }

    /// <summary>
    /// Column order is fixed: 0 use, 1 binding, 2 field name, 3 default, 4 action. An unused
    /// binding cannot be default, so its default cell is cleared and made read-only.
    /// </summary>
    public void UpdateTable(DataGridView list) {
      var newRow = new DataGridViewRow();
      newRow.CreateCells(list);
      SC_Trace.Write("UpdateTable with binding: {0}", Binding);
      SC_Trace.Write("Use: {0}", Use);
      SC_Trace.Write("FieldName: {0}", FieldName);
      SC_Trace.Write("Default: {0}", Default);
      newRow.Cells[0].Value = Use;
      newRow.Cells[1].Value = Binding;
      if (Use) {
        FieldName = GetFieldName();
        _action = GetActions();
        newRow.Cells[3].ReadOnly = false;
      } else {
        Default = false;
        FieldName = string.Empty;
        _action = string.Empty;
        newRow.Cells[3].ReadOnly = true;
      }

      newRow.Cells[2].Value = FieldName;

      newRow.Cells[3].Value = Default;

      newRow.Cells[4].Value = _action;
      // The tag maps the row back to this object so UpdateInfo can later read the edits.
      newRow.Tag = this;

      TrimRows(list, newRow);

      list.Rows.Add(newRow);
    }

    internal void UpdateInfo(DataGridViewRow row) {
      Use = (bool)row.Cells[0].Value;
      _wasDefault = Default;
      if (Use) {
        FieldName = GetFieldName();
        // An empty default cell counts as not default.
        Default = row.Cells[3].Value != null && (bool)row.Cells[3].Value;
        _action = GetActions();
      } else {
        FieldName = string.Empty;
        Default = false;
        _action = string.Empty;
      }

      // A binding that is still default did not lose it, so the flag is cleared.
      if (_wasDefault && Default) {
        _wasDefault = false;
      }

      OnInfoChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Text cells are shortened two characters at a time until they fit the width of column 1. Then
    /// three more characters are replaced by an ellipsis, and the full text stays in the tooltip.
    /// </summary>
    private static void TrimRows(DataGridView list, DataGridViewRow row) {
      Graphics g = list.CreateGraphics();
      for (int i = 0; i < list.Columns.Count; i++) {
        if (row.Cells[i].GetType() == typeof(DataGridViewTextBoxCell))
        {
          DataGridViewCell cell = row.Cells[i];
          int width = (int)g.MeasureString(cell.Value.ToString(), list.Font).Width;
          bool trimmed = false;
          string value = cell.Value.ToString();
          cell.ToolTipText = value;

          while (width > list.Columns[1].Width) {
            value = value.Substring(0, value.Length - 2);
            trimmed = true;
            width = (int)list.CreateGraphics().MeasureString(value, list.Font).Width;
          }
          if (trimmed) {
            value = value.Substring(0, value.Length - 3) + "...";
          }
          cell.Value = value;
        }
      }
    }

    private string GetActions() {
      return "Configure binding";
    }

    private string GetFieldName() {
      return _fieldTemplate.Trim();
    }

    private void OnInfoChanged(EventArgs e) {
      EventHandler handler = InfoChanged;
      if (handler != null) handler(this, e);
    }
  }
}
