/*
 * Holds the bindings offered for a site and keeps their Use and Default flags consistent. Each
 * item added through Add is subscribed to InfoChanged. When one item changes, UpdateListInfo turns
 * off other used bindings of the same protocol, clears or moves defaults, and picks a fallback
 * default when MustHaveDefault is set. It then raises ListUpdated.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SetupManager.UI.Common
{
  public sealed class BindingInfoList : List<BindingInfo> {
    public BindingInfoList(bool mustHaveDefault) {
      MustHaveDefault = mustHaveDefault;
    }

    public event EventHandler ListUpdated;

    public BindingInfo CurrentSelected {
      get { return this.FirstOrDefault(b => b.Use && !b.SSL); }
    }

    public BindingInfo CurrentSelectedSSL {
      get { return this.FirstOrDefault(b => b.Use && b.SSL); }
    }

    public BindingInfo Default {
      get { return this.FirstOrDefault(b => b.Default); }
    }

    public bool MustHaveDefault { get; set; }

    /// <summary>
    /// This hides List.Add, so only items added through this method are wired to the change
    /// handler.
    /// </summary>
    public new void Add(BindingInfo item) {
      item.InfoChanged += UpdateListInfo;
      base.Add(item);
    }

    private void OnListUpdated(EventArgs e) {
      var handler = ListUpdated;
      if (handler != null)
        handler(this, e);
    }

    private void UpdateListInfo(object sender, EventArgs e) {
      var changedItem = (BindingInfo)sender;
      // Captured once here, because reading WasDefault clears it.
      var wasDefault = changedItem.WasDefault;

      // Turning on one binding turns off any other used binding of the same protocol (SSL or not),
      // and the changed item takes that binding's default flag.
      foreach (var binding in
                   this.Where(b => b.SSL == changedItem.SSL)
                       .Where(info => info != changedItem)) {
        if (changedItem.Use && binding.Use) {
          binding.InfoChanged -= UpdateListInfo;
          binding.Use = false;
          binding.InfoChanged += UpdateListInfo;
          changedItem.Default = binding.Default;
        }
      }

      foreach (var info in this.Where(info => info != changedItem)) {
        info.InfoChanged -= UpdateListInfo;
        // If the changed item is default, every other binding loses its default. If the changed
        // item was unchecked while it was default, every other used binding is made default.
        if (changedItem.Default && info.Default) {
          info.Default = false;
        }

        if (!changedItem.Use && info.Use && wasDefault) {
          info.Default = true;
        }
        info.InfoChanged += UpdateListInfo;
      }

      // Fallback order: the changed item if it is used, then the first used SSL binding, then the
      // first used non-SSL binding.
      if (Default == null && MustHaveDefault) {
        if (changedItem.Use) {
          changedItem.Default = true;
        } else if (CurrentSelectedSSL != null) {
          CurrentSelectedSSL.Default = true;
        } else if (CurrentSelected != null) {
          CurrentSelected.Default = true;
        }
      }

      OnListUpdated(EventArgs.Empty);
    }

    public bool DiscoveredValueSelected {
      get {
        if ((CurrentSelected != null)
            && CurrentSelected.DiscoveredValue) {
          return true;
        }

        if ((CurrentSelectedSSL != null)
                 && CurrentSelectedSSL.DiscoveredValue) {
          return true;
        }

        return false;
      }
    }

    public bool ProblemBindingSelected {
      get {
        if ((CurrentSelected != null) 
            && CurrentSelected.ProblemBinding) {
          return true;
        }

        if ((CurrentSelectedSSL != null)
            && CurrentSelectedSSL.ProblemBinding) {
          return true;
        }

        return false;
      }
    }
  }
}
